// Stand-in for the maker's maths library (telmeren.Math), which is not available here.
// Only the members that src/ calls, written from those callers.
namespace telmeren.Math
{
    /// <summary>
    /// Average of the last window values added.
    /// </summary>
    public class MovingAverage
    {
        private readonly int window;
        private readonly Queue<double> values = new();

        public MovingAverage(int window)
        {
            this.window = window;
        }

        public void AddValue(double value)
        {
            values.Enqueue(value);
            while (values.Count > window)
                values.Dequeue();
        }

        public double Average => values.Count == 0 ? 0 : values.Average();
    }

    public class DoubleRange
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }
}

namespace telmeren.Math.Numerics.Interpolation
{
    /// <summary>
    /// c[0] + c[1] x + c[2] x² + ...
    /// </summary>
    public class Polynomial
    {
        private readonly double[] coefficients;

        public Polynomial(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        public double Evaluate(double x)
        {
            double result = 0;
            for (int i = coefficients.Length - 1; i >= 0; i--)
                result = result * x + coefficients[i];
            return result;
        }

        /// <summary>
        /// The coefficients joined by ';', as DataFile reads them back.
        /// </summary>
        public override string ToString() => string.Join(";", coefficients);
    }
}

namespace telmeren.Math.Geometry.D2
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double DistanceTo(Point p) => System.Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
    }

    /// <summary>
    /// The line through a point in a direction.
    /// </summary>
    public class Line
    {
        private readonly Point origin;
        private readonly double dx, dy;

        private Line(Point origin, double dx, double dy)
        {
            this.origin = origin;
            this.dx = dx;
            this.dy = dy;
        }

        public static Line FromPoints(Point a, Point b) => new(a, b.X - a.X, b.Y - a.Y);

        /// <summary>
        /// The point of the line nearest to p.
        /// </summary>
        public Point ClosestPoint(Point p)
        {
            double t = ((p.X - origin.X) * dx + (p.Y - origin.Y) * dy) / (dx * dx + dy * dy);
            return new Point(origin.X + t * dx, origin.Y + t * dy);
        }

        /// <summary>
        /// The x of the line at height y.
        /// </summary>
        public double EvalutateY(double y) => origin.X + (y - origin.Y) * dx / dy;
    }
}

using System;

// Maths library
using telmeren.Math;
using telmeren.Math.Numerics.Interpolation;

namespace telmeren.Ikelo.Core
{
    /// <summary>
    /// Class encapsulating the functions for edge points in xy metric space
    /// </summary>
    public class EdgePolyLine
    {
        /// <summary>
        /// The range of y values the poly func is defined
        /// </summary>
        public DoubleRange Range { get; private set; }

        /// <summary>
        /// The polynomial describing the function
        /// </summary>
        public Polynomial PolyLine { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="polyCoeff">Polynomial coefficients</param>
        /// <param name="min">Range min</param>
        /// <param name="max">Range max</param>
        public EdgePolyLine(double[] polyCoeff, double min, double max)
        {
            // The bounds are ordered so Range.Min never exceeds Range.Max, whatever order the
            // caller passes.
            Range = new DoubleRange(System.Math.Min(min, max), System.Math.Max(min, max));
            PolyLine = new Polynomial(polyCoeff);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="poly">Polynomial</param>
        /// <param name="min">Range min</param>
        /// <param name="max">Range max</param>
        public EdgePolyLine(Polynomial poly, double min, double max)
        {
            Range = new DoubleRange(System.Math.Min(min, max), System.Math.Max(min, max));
            PolyLine = poly;
        }

        public double getValueX(double y)
        {
            // y is scaled by 1/1000 with its sign flipped before evaluation, and the result is
            // halved and scaled by 1000. Example: y = 500 evaluates at -0.5, and a polynomial
            // value of 0.2 gives x = 100.
            return PolyLine.Evaluate(0.0 - (y / 1000.0)) / 2.0 * 1000.0;
        }

        /// <summary>
        /// Sample the values fo the polynom several points
        /// </summary>
        /// <param name="samples">Number of samples</param>
        /// <returns>Coordinates of polynom values</returns>
        public System.Drawing.PointF[] getPoints(int samples)
        {
            System.Drawing.PointF[] result = new System.Drawing.PointF[samples];
            // Example: a range of 0..100 with 5 samples gives y = 0, 25, 50, 75, 100. With samples
            // = 1 the step is infinite or NaN and the single point is NaN; with 0 the result is
            // empty.
            double dy = (Range.Max - Range.Min) / (samples - 1);
            for (int i = 0; i < samples; ++i)
            {
                double y = Range.Min + i * dy;
                double x = getValueX(y);
                result[i] = new System.Drawing.PointF((float)x, (float)y);
            }

            return result;
        }
    }
}

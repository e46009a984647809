// Stand-in for the AForge.NET imaging library, which no package registry here serves.
// Only the members that src/ calls, written from those callers: ranges, histograms, image
// statistics, cloning, cropping and BT709 grey conversion.
using System.Drawing.Imaging;

namespace AForge
{
    public struct IntRange
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }

    public struct Range
    {
        public float Min { get; set; }
        public float Max { get; set; }

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}

namespace AForge.Math
{
    /// <summary>
    /// Statistics of integer bins: values[i] counts how often i occurs.
    /// </summary>
    public class Histogram
    {
        public int[] Values { get; }
        public double Mean { get; }
        public double StdDev { get; }
        public int Median { get; }

        public Histogram(int[] values)
        {
            Values = values;
            long total = values.Sum(v => (long)v);
            if (total == 0)
                return;
            double sum = 0;
            for (int i = 0; i < values.Length; i++)
                sum += (double)i * values[i];
            Mean = sum / total;
            double var = 0;
            for (int i = 0; i < values.Length; i++)
                var += values[i] * (i - Mean) * (i - Mean);
            StdDev = System.Math.Sqrt(var / total);
            long half = total / 2, run = 0;
            for (int i = 0; i < values.Length; i++)
            {
                run += values[i];
                if (run > half)
                {
                    Median = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A histogram whose bins spread evenly over a range of real values.
    /// </summary>
    public class ContinuousHistogram
    {
        public float Mean { get; }
        public float StdDev { get; }
        public float Median { get; }

        public ContinuousHistogram(int[] values, Range range)
        {
            var h = new Histogram(values);
            float step = values.Length > 1 ? (range.Max - range.Min) / (values.Length - 1) : 0;
            Mean = range.Min + (float)h.Mean * step;
            StdDev = (float)h.StdDev * step;
            Median = range.Min + h.Median * step;
        }
    }
}

namespace AForge.Imaging
{
    using AForge.Math;

    public static class Image
    {
        /// <summary>
        /// A copy of the bitmap in the given pixel format.
        /// </summary>
        public static Bitmap Clone(Bitmap source, PixelFormat format)
        {
            var copy = new Bitmap(source.Width, source.Height, format);
            using (var g = Graphics.FromImage(copy))
                g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            return copy;
        }

        internal static Color[] Pixels(Bitmap b)
        {
            var pixels = new Color[b.Width * b.Height];
            for (int y = 0; y < b.Height; y++)
                for (int x = 0; x < b.Width; x++)
                    pixels[y * b.Width + x] = b.GetPixel(x, y);
            return pixels;
        }
    }

    /// <summary>
    /// Grey-level statistics of an 8-bit grey image.
    /// </summary>
    public class ImageStatistics
    {
        public Histogram Gray { get; }

        public ImageStatistics(Bitmap image)
        {
            // Colour images throw here. AForge's ImageStatistics is unlike this: it also accepts
            // 24- and 32-bit colour images and gives their Red, Green and Blue histograms.
            if (image.PixelFormat != PixelFormat.Format8bppIndexed)
                throw new ArgumentException("Only 8-bit grey images are supported");
            var bins = new int[256];
            foreach (var c in Image.Pixels(image))
                bins[c.R]++;
            Gray = new Histogram(bins);
        }
    }

    /// <summary>
    /// Hue (0 to 359), saturation and luminance (0 to 1) statistics of a colour image.
    /// </summary>
    public class ImageStatisticsHSL
    {
        public Histogram Hue { get; }
        public ContinuousHistogram Saturation { get; }
        public ContinuousHistogram Luminance { get; }

        public ImageStatisticsHSL(Bitmap image)
        {
            var hue = new int[360];
            var sat = new int[256];
            var lum = new int[256];
            foreach (var c in Image.Pixels(image))
            {
                hue[(int)c.GetHue() % 360]++;
                sat[(int)System.Math.Round(c.GetSaturation() * 255)]++;
                lum[(int)System.Math.Round(c.GetBrightness() * 255)]++;
            }
            Hue = new Histogram(hue);
            Saturation = new ContinuousHistogram(sat, new Range(0, 1));
            Luminance = new ContinuousHistogram(lum, new Range(0, 1));
        }
    }
}

namespace AForge.Imaging.Filters
{
    public class Crop
    {
        private readonly Rectangle rectangle;

        public Crop(Rectangle rectangle)
        {
            this.rectangle = rectangle;
        }

        public Bitmap Apply(Bitmap image)
        {
            var r = Rectangle.Intersect(rectangle, new Rectangle(0, 0, image.Width, image.Height));
            // The result is always 24-bit RGB, unlike AForge's Crop, which keeps the source's
            // pixel format, so an 8-bit grey source comes back as colour here.
            var result = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(result))
                g.DrawImage(image, new Rectangle(r.X - rectangle.X, r.Y - rectangle.Y, r.Width, r.Height), r, GraphicsUnit.Pixel);
            return result;
        }
    }

    public class Grayscale
    {
        private readonly double cr, cg, cb;

        public Grayscale(double cr, double cg, double cb)
        {
            this.cr = cr;
            this.cg = cg;
            this.cb = cb;
        }

        public static class CommonAlgorithms
        {
            public static readonly Grayscale BT709 = new(0.2125, 0.7154, 0.0721);
        }

        /// <summary>
        /// An 8-bit indexed grey bitmap with a grey palette.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            // Every pixel format is read here. AForge's Grayscale is unlike this: it throws for an
            // image that is already 8-bit grey.
            var pixels = Image.Pixels(image);
            var result = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
            var palette = result.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            result.Palette = palette;
            var data = result.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            var row = new byte[data.Stride];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    var c = pixels[y * image.Width + x];
                    row[x] = (byte)System.Math.Min(255, System.Math.Round(cr * c.R + cg * c.G + cb * c.B));
                }
                System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            result.UnlockBits(data);
            return result;
        }
    }
}

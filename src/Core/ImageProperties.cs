/*
 * Measures the colour and grey levels of a rectangular region of a bitmap and turns them into
 * threshold ranges. The region is set by Center, Width and Height over Image. Reading Hue, Sat or
 * Lum calls GetImageStatistics, which crops the region and builds HSL histograms only when the
 * image or region changed since the last run, so Image must be set before the first read. Each
 * threshold property calls UpdateLimits on every read, which combines the hue histogram with the
 * factor fields. BinaryThresholdAuto crops and measures the region again on every read, without
 * any cache.
 */
using AForge.Imaging.Filters;
using AForge.Math;
using System;
using System.Drawing;

namespace telmeren.Ikelo.Core
{
    public abstract class ImageProperties
    {
        private Bitmap mImage;
        /// <summary>
        /// Starts true so the first read of Hue, Sat or Lum computes statistics. The Image, Center,
        /// Width and Height setters set it back to true, so the next read measures the new region.
        /// </summary>
        private bool mFilterAreaChanged = true;
        /// <summary>
        /// Default region: 60 wide and 170 high, centred at (240, 450), which covers x 210–269 and
        /// y 365–534.
        /// </summary>
        private int mWidth = 60;
        private int mHeight = 170;
        private Point mCenter = new Point(240, 450);
        /// <summary>
        /// The hue factors scale the hue standard deviation (capped at 8) in UpdateLimits. The
        /// saturation and luminance factors are used directly as range ends, clamped to 0..1.
        /// </summary>
        private double mFactorHueMin = 8;
        private double mFactorHueMax = 8;
        private double mFactorSatMin;
        private double mFactorSatMax = 1;
        private double mFactorLumMin = 0.2;
        private double mFactorLumMax = 1;
        /// <summary>
        /// The binary settings are only stored and copied by the copy constructor; nothing else
        /// here reads them.
        /// </summary>
        private byte mBinaryThresholdMin = 25;
        private byte mBinaryMedianSize = 7;

        /// <summary>
        /// Cached by GetImageStatistics and valid only while mFilterAreaChanged is false.
        /// </summary>
        private Histogram mHue;
        private ContinuousHistogram mSat;
        private ContinuousHistogram mLum;
        /// <summary>
        /// Rebuilt by UpdateLimits on each read of the matching threshold property.
        /// </summary>
        private AForge.IntRange mHueThreshold;
        private AForge.Range mSatThreshold;
        private AForge.Range mLumThreshold;
        public Bitmap Image
        {
            get
            {
                return mImage;
            }
            set
            {
                mImage = value; mFilterAreaChanged = true;
            }
        }
        public int Width
        {
            get { return mWidth; }
            set { mWidth = value; mFilterAreaChanged = true; }
        }
        public int Height
        {
            get { return mHeight; }
            set { mHeight = value; mFilterAreaChanged = true; }
        }
        public Point Center
        {
            get { return mCenter; }
            set { mCenter = value; mFilterAreaChanged = true; }
        }
        public Rectangle Rectangle
        {
            // Integer halving puts the centre right of the middle for even sizes: Center (240,
            // 450) with Width 60 and Height 170 gives a top-left of (210, 365). With a width of 61
            // the left edge is still 240 - 30 = 210.
            get { return new Rectangle(new Point(Center.X - Width / 2, Center.Y - Height / 2), new Size(Width, Height)); }
        }
        public double FactorHueMin
        {
            get { return mFactorHueMin; }
            set { mFactorHueMin = value; }
        }
        public double FactorHueMax
        {
            get { return mFactorHueMax; }
            set { mFactorHueMax = value; }
        }
        public double FactorSatMin
        {
            get
            {
                return mFactorSatMin;
            }
            set
            {
                mFactorSatMin = value;
            }
        }
        public double FactorSatMax
        {
            get { return mFactorSatMax; }
            set { mFactorSatMax = value; }
        }
        public double FactorLumMin
        {
            get { return mFactorLumMin; }
            set { mFactorLumMin = value; }
        }
        public double FactorLumMax
        {
            get { return mFactorLumMax; }
            set { mFactorLumMax = value; }
        }
        public byte BinaryThresholdMin
        {
            get { return mBinaryThresholdMin; }
            set { mBinaryThresholdMin = value; }
        }
        public byte BinaryThresholdAuto
        {
            get
            {
                if (mImage == null)
                    return 0;
                // Builds the same crop rectangle as Rectangle and GetImageStatistics. Each read
                // allocates and disposes two bitmaps.
                var crop = new Crop(new Rectangle(mCenter.X - mWidth / 2, mCenter.Y - mHeight / 2, mWidth, mHeight));
                using Bitmap cropped = crop.Apply(mImage);
                using Bitmap grey = Grayscale.CommonAlgorithms.BT709.Apply(cropped);
                var h = new AForge.Imaging.ImageStatistics(grey).Gray;

                // Subtracts ten standard deviations from the grey median, raises the result to at
                // least 35 and caps it at 45, so the result is always between 35 and 45. For
                // example, median 120 and std dev 8 give 40; median 100 and std dev 10 give 0,
                // which rises to 35.
                return System.Math.Min((byte)System.Math.Max(h.Median - 10 * h.StdDev, 35), (byte)45);
            }
        }
        public byte BinaryMedianSize
        {
            get
            {
                return mBinaryMedianSize;
            }
            set
            {
                mBinaryMedianSize = value;
            }
        }

        public Histogram Hue
        {
            get
            {
                GetImageStatistics();
                return mHue;
            }
        }
        public ContinuousHistogram Sat
        {
            get
            {
                GetImageStatistics();
                return mSat;
            }
        }
        public ContinuousHistogram Lum
        {
            get
            {
                GetImageStatistics();
                return mLum;
            }
        }
        public AForge.IntRange HueThreshold
        {
            get
            {
                UpdateLimits();
                return mHueThreshold;
            }
        }
        public AForge.Range SatThreshold
        {
            get
            {
                UpdateLimits();
                return mSatThreshold;
            }
        }
        public AForge.Range LumThreshold
        {
            get
            {
                UpdateLimits();
                return mLumThreshold;
            }
        }
        public ImageProperties() { }
        /// <summary>
        /// Copies the region and all settings, but not the image or the cached statistics. The copy
        /// therefore needs Image set, and it recomputes statistics on its first read.
        /// </summary>
        public ImageProperties(ImageProperties i)
        {
            mWidth = i.Width;
            mHeight = i.Height;
            mCenter = i.Center;
            mFactorHueMin = i.FactorHueMin;
            mFactorHueMax = i.FactorHueMax;
            mFactorSatMin = i.FactorSatMin;
            mFactorSatMax = i.FactorSatMax;
            mFactorLumMin = i.FactorLumMin;
            mFactorLumMax = i.FactorLumMax;
            mBinaryThresholdMin = i.BinaryThresholdMin;
            mBinaryMedianSize = i.BinaryMedianSize;
        }
        /// <summary>
        /// Same as setting Image, so the next statistics read crops the new bitmap.
        /// </summary>
        public void Apply(Bitmap img)
        {
            Image = img;
        }
        public void GetImageStatistics()
        {
            // Skips the crop and histogram work while the image and region are unchanged.
            if (!mFilterAreaChanged)
                return;

            var crop = new Crop(new Rectangle(mCenter.X - mWidth / 2, mCenter.Y - mHeight / 2, mWidth, mHeight));
            using Bitmap cropped = crop.Apply(mImage);
            var statistics = new AForge.Imaging.ImageStatisticsHSL(cropped);

            mHue = statistics.Hue;
            mSat = statistics.Saturation;
            mLum = statistics.Luminance;

            // Cleared only after the histograms are stored. If the crop or statistics throw, the
            // flag stays true and the next read tries again.
            mFilterAreaChanged = false;
        }
        public void UpdateLimits()
        {
            // Half-width on each side is max(40, factor × min(stddev, 8)), truncated to int. With
            // factors 8: median 30 and std dev 10 give 64, so the range is (-34, 94); std dev 3
            // gives 24, which is raised to 40, so the range is (-10, 70). Each Hue read may
            // trigger GetImageStatistics, but only the first one does work.
            mHueThreshold = new AForge.IntRange((int)(Hue.Median - System.Math.Max(40, FactorHueMin * System.Math.Min(Hue.StdDev, 8))), (int)(Hue.Median + System.Math.Max(40, FactorHueMax * System.Math.Min(Hue.StdDev, 8))));
            // With the defaults, saturation spans 0..1 and luminance spans 0.2..1.
            mSatThreshold = new AForge.Range((float)System.Math.Max(FactorSatMin, 0), (float)System.Math.Min(FactorSatMax, 1));
            mLumThreshold = new AForge.Range((float)System.Math.Max(FactorLumMin, 0), (float)System.Math.Min(FactorLumMax, 1));
        }

    }
    /// <summary>
    /// Left and right subclasses add no members. The copy constructors only accept the same side,
    /// so the types keep left and right settings apart.
    /// </summary>
    public class ImagePropertiesLeft : ImageProperties
    {
        public ImagePropertiesLeft() { }
        public ImagePropertiesLeft(ImagePropertiesLeft i) : base(i) { }
    }
    public class ImagePropertiesRight : ImageProperties
    {
        public ImagePropertiesRight() { }
        public ImagePropertiesRight(ImagePropertiesRight i) : base(i) { }
    }
}

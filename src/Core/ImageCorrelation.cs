/*
 * Finds where a pattern image best matches inside a larger grayscale image. It turns both images
 * into byte arrays, passes them to a native function, and then exposes the correlation value and
 * match position that the function returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace telmeren.Ikelo.Core
{
    /// <summary>
    /// Just and example of utilization of the c++ based project for auto calibration
    /// </summary>
    public class ImageCorrelation
    {
        [DllImport("check_pattern.dll", EntryPoint = "check_pattern_arrays")]
        private static extern int check_pattern_arrays(
            ref Object imgArray,
            ref Object pattern,
            ref double Rmax,
            int[] Imax,
            int l1);

        private Bitmap image, sample;
        private double correlation;
        private Point coordinates;

        /// <summary>
        /// Creates an image correlation object
        /// </summary>
        /// <param name="image">Main image</param>
        public ImageCorrelation(Bitmap image)
        {
            // Only 8-bit indexed bitmaps are accepted; any other pixel format throws when the
            // object is built.
            if (image.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                throw new Exception("algoritm works only on grayscale images");

            this.image = image;
        }

        public double Correlation
        {
            get
            {
                return correlation;
            }
        }

        public Point Coordinates
        {
            get
            {
                return coordinates;
            }
        }

        public void Apply(Bitmap sample)
        {
            this.sample = sample;

            Object imgArray = ImageTools.ToByteArray(image);
            Object patternArray = ImageTools.ToByteArray(sample);
            int[] imax = new int[2];

            // A nonzero return from the native call counts as failure; the correlation is written
            // straight into the field by reference.
            if(check_pattern_arrays(ref imgArray, ref patternArray, ref correlation, imax, imax.Length) != 0)
                throw new Exception();

            // imax[0] becomes the Y and imax[1] the X of Coordinates.
            coordinates = new Point(imax[1], imax[0]);
        }
    }
}

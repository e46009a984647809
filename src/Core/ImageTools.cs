/*
 * Flattens a bitmap into one byte per pixel, either as a row-major vector or as a [row, column]
 * array. Both methods clone the input to 24 bpp, lock the clone read-only and copy the first byte
 * of each pixel, walking rows with the bitmap's stride. The clone is disposed on return, so the
 * caller's bitmap stays unlocked. Any pixel format without a branch shows a message box and
 * returns null, which callers must handle.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using AForge.Imaging;

namespace telmeren.Ikelo.Core
{
    public static class ImageTools
    {
            /// <summary>
            /// Result length is width*height, indexed y*width + x. Work is done on a cloned bitmap,
            /// released on return, so the caller's bitmap is not locked or changed.
            /// </summary>
            public unsafe static byte[] ToByteVector(Bitmap src)
            {
                using Bitmap clone = AForge.Imaging.Image.Clone(src, PixelFormat.Format24bppRgb);
                // Reassigned so every later read and lock uses the clone; the using statement
                // disposes it after UnlockBits.
                src = clone;
                int height = src.Height;
                int width = src.Width;
                // For a 5×3 image this holds 15 bytes; pixel (x=2, y=1) lands at index 1×5 + 2 =
                // 7.
                byte[] res = new byte[width * height];

                if (src.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    BitmapData srcData = src.LockBits(new Rectangle(0, 0, width, height),
                                                      ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                    byte* ptrSrc = (byte*)srcData.Scan0;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            res[y * width + x] = *ptrSrc;
                            ptrSrc++;
                        }

                        // Stride is the byte length of one row including padding to a multiple of
                        // four. After reading Width single-byte pixels, this skips the padding;
                        // for example, width 5 gives stride 8, so 3 bytes are skipped.
                        ptrSrc += srcData.Stride - srcData.Width;
                    }

                    src.UnlockBits(srcData);
                    return res;
                }
                else if (src.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    BitmapData srcData = src.LockBits(new Rectangle(0, 0, width, height),
                                                      ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    byte* ptrSrc = (byte*)srcData.Scan0;

                    for (int y = 0; y < height; y++)
                    {
                        // Three bytes a pixel: the first (blue) stands for the pixel, which is
                        // the grey value of a grey image.
                        for (int x = 0; x < width; x++)
                        {
                            res[y * width + x] = *ptrSrc;
                            ptrSrc += 3;
                        }

                        // A 24 bpp row of width 5 uses 15 bytes and has stride 16, so 1 padding
                        // byte is skipped to reach the next row.
                        ptrSrc += srcData.Stride - 3 * srcData.Width;
                    }

                    src.UnlockBits(srcData);
                    return res;
                }
                else
                {
                    // The message box blocks until it is closed, and only then does the method
                    // return null.
                    MessageBox.Show("Method not implemented for this pixelformat");
                    return null;
                }
            }
            /// <summary>
            /// Produces the same values as ToByteVector, but as a [height, width] array addressed
            /// as res[y, x].
            /// </summary>
            public unsafe static byte[,] ToByteArray(Bitmap src)
            {
                using Bitmap clone = AForge.Imaging.Image.Clone(src, PixelFormat.Format24bppRgb);
                src = clone;
                int height = src.Height;
                int width = src.Width;
                byte[,] res = new byte[height, width];

                if (src.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    BitmapData srcData = src.LockBits(new Rectangle(0, 0, width, height),
                                                      ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

                    byte* ptrSrc = (byte*)srcData.Scan0;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            res[y, x] = *ptrSrc;
                            ptrSrc++;
                        }

                        ptrSrc += srcData.Stride - srcData.Width;
                    }

                    src.UnlockBits(srcData);
                    return res;
                }
                else if (src.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    BitmapData srcData = src.LockBits(new Rectangle(0, 0, width, height),
                                                      ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                    byte* ptrSrc = (byte*)srcData.Scan0;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Uses the first byte of each three-byte pixel, like ToByteVector.
                            res[y, x] = *ptrSrc;
                            ptrSrc += 3;
                        }
                        ptrSrc += srcData.Stride - 3 * srcData.Width;
                    }
                    src.UnlockBits(srcData);
                    return res;
                }
                else
                {
                    MessageBox.Show("Method not implemented for this pixelformat");
                    return null;
                }
            }
    }
}

// Stand-in for AForge.NET's AForge.Imaging.ImageStatistics: 256-bin histograms of an 8 bpp grayscale
// image (Gray) or of the red, green and blue channels of a 24/32 bpp image, optionally over only the
// pixels whose mask byte (mask[y, x]) is not zero.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using AForge.Math;

namespace AForge.Imaging
{
    public class ImageStatistics
    {
        public ImageStatistics(Bitmap image) : this(image, null)
        {
        }

        public ImageStatistics(Bitmap image, byte[,] mask)
        {
            if (mask != null && (mask.GetLength(0) != image.Height || mask.GetLength(1) != image.Width))
                throw new ArgumentException("The mask must have the same size as the image.");
            PixelFormat format = image.PixelFormat;
            int pixelSize;
            switch (format)
            {
                case PixelFormat.Format8bppIndexed: pixelSize = 1; break;
                case PixelFormat.Format24bppRgb: pixelSize = 3; break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb: pixelSize = 4; break;
                default: throw new ArgumentException("Source pixel format is not supported: " + format);
            }

            int[] gray = new int[256], red = new int[256], green = new int[256], blue = new int[256];
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, format);
            try
            {
                byte[] row = new byte[image.Width * pixelSize];
                for (int y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (int x = 0, p = 0; x < image.Width; x++, p += pixelSize)
                    {
                        if (mask != null && mask[y, x] == 0)
                            continue;
                        PixelsCount++;
                        if (pixelSize == 1)
                        {
                            gray[row[p]]++;
                        }
                        else
                        {
                            red[row[p + 2]]++;
                            green[row[p + 1]]++;
                            blue[row[p]]++;
                        }
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            if (pixelSize == 1)
            {
                IsGrayscale = true;
                Gray = new Histogram(gray);
            }
            else
            {
                Red = new Histogram(red);
                Green = new Histogram(green);
                Blue = new Histogram(blue);
            }
        }

        public bool IsGrayscale { get; }
        public int PixelsCount { get; }
        /// <summary>Set for grayscale images only.</summary>
        public Histogram Gray { get; }
        /// <summary>Set for colour images only.</summary>
        public Histogram Red { get; }
        public Histogram Green { get; }
        public Histogram Blue { get; }
    }
}

// Stand-in for AForge.NET's AForge.Imaging.ImageStatistics: histograms of a grayscale image (Gray;
// 8 bpp: 256 bins, 16 bpp: 65536 bins) or of the red, green and blue channels of a colour image
// (24/32 bpp: 256 bins, 48/64 bpp: 65536 bins), optionally over only the pixels whose mask byte
// (mask[y, x]) is not zero.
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
            int channels, sampleBytes;
            switch (format)
            {
                case PixelFormat.Format8bppIndexed: channels = 1; sampleBytes = 1; break;
                case PixelFormat.Format16bppGrayScale: channels = 1; sampleBytes = 2; break;
                case PixelFormat.Format24bppRgb: channels = 3; sampleBytes = 1; break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb: channels = 4; sampleBytes = 1; break;
                case PixelFormat.Format48bppRgb: channels = 3; sampleBytes = 2; break;
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb: channels = 4; sampleBytes = 2; break;
                default: throw new ArgumentException("Source pixel format is not supported: " + format);
            }

            int bins = sampleBytes == 1 ? 256 : 65536;
            long[] gray = new long[bins], red = new long[bins], green = new long[bins], blue = new long[bins];
            int pixelSize = channels * sampleBytes;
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
                        if (channels == 1)
                        {
                            gray[Sample(row, p, sampleBytes)]++;
                        }
                        else
                        {
                            // Samples are stored blue, green, red.
                            blue[Sample(row, p, sampleBytes)]++;
                            green[Sample(row, p + sampleBytes, sampleBytes)]++;
                            red[Sample(row, p + 2 * sampleBytes, sampleBytes)]++;
                        }
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            if (channels == 1)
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

        private static int Sample(byte[] row, int offset, int bytes)
        {
            return bytes == 1 ? row[offset] : row[offset] | row[offset + 1] << 8;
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

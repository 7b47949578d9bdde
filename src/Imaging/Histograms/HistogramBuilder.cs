using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using App.Rendering;
using gg;
using Imaging3;

namespace Imaging.Histograms
{
    /// <summary>
    /// The statistics of the red, green and blue channels and the luma of a bitmap, or of a region
    /// of it (clipped to the image), in the descriptor form BitmapConverter gives 8-bit RGB images.
    /// </summary>
    internal static class HistogramBuilder
    {
        public static ImageDescriptor BuildScoped(object bitmap, Rectangle region, ImageOptions options)
        {
            return BuildCore(bitmap, region, options, CancellationToken.None);
        }

        public static ImageDescriptor BuildCore(object bitmap, Rectangle region, ImageOptions options, CancellationToken token)
        {
            Bitmap image = (Bitmap)bitmap;
            int width = image.Width;
            int height = image.Height;
            int[] pixels = new int[width * height];
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int row = 0; row < height; row++)
                    Marshal.Copy(data.Scan0 + row * data.Stride, pixels, row * width, width);
            }
            finally
            {
                image.UnlockBits(data);
            }
            token.ThrowIfCancellationRequested();
            return BuildFromRaw(pixels, width, height, region, options);
        }

        /// <summary>
        /// The pixels are 0xRRGGBB values, row by row; an empty region means the whole image.
        /// </summary>
        public static ImageDescriptor BuildFromRaw(object pixels, int width, int height, Rectangle region, ImageOptions options)
        {
            Rectangle bounds = region.IsEmpty ? new Rectangle(0, 0, width, height) : Rectangle.Intersect(region, new Rectangle(0, 0, width, height));
            int[] values = (int[])pixels;
            uint[] histogram = new uint[1024];
            for (int row = bounds.Top; row < bounds.Bottom; row++)
            {
                for (int column = bounds.Left; column < bounds.Right; column++)
                {
                    int value = values[row * width + column];
                    int red = value >> 16 & 0xFF;
                    int green = value >> 8 & 0xFF;
                    int blue = value & 0xFF;
                    histogram[red]++;
                    histogram[256 + green]++;
                    histogram[512 + blue]++;
                    histogram[768 + (299 * red + 587 * green + 114 * blue + 500) / 1000]++;
                }
            }
            ImageDescriptor descriptor = BitmapConverter.BuildImageDescriptor(histogram, width, height);
            descriptor.SetSourceInfo(options);
            descriptor.SetBounds(bounds);
            descriptor.SetLength((long)bounds.Width * bounds.Height);
            return descriptor;
        }
    }
}

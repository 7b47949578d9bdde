// Stand-in for AForge.NET's filter base classes (AForge.NET is not served here): the shared plumbing of
// the stand-in filters (Crop, GrayscaleBT709, ExtractChannel, YCbCrExtractChannel). Every Apply overload
// ends in ProcessFilter over two unmanaged images; the bitmap overloads copy the result into a new Bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    public abstract class BaseFilter : IFilter
    {
        /// <summary>The result's pixel format for a source format; throws ArgumentException when unsupported.</summary>
        protected abstract PixelFormat FormatFor(PixelFormat sourceFormat);

        protected virtual Size SizeFor(Size sourceSize)
        {
            return sourceSize;
        }

        protected abstract void ProcessFilter(UnmanagedImage source, UnmanagedImage destination);

        public Bitmap Apply(Bitmap image)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
            try
            {
                return Apply(data);
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        public Bitmap Apply(BitmapData imageData)
        {
            UnmanagedImage source = new UnmanagedImage(imageData.Scan0, imageData.Width, imageData.Height, imageData.Stride, imageData.PixelFormat);
            using (UnmanagedImage result = Apply(source))
                return result.ToManagedImage();
        }

        public UnmanagedImage Apply(UnmanagedImage image)
        {
            PixelFormat format = FormatFor(image.PixelFormat);
            Size size = SizeFor(new Size(image.Width, image.Height));
            UnmanagedImage result = UnmanagedImage.Create(size.Width, size.Height, format);
            ProcessFilter(image, result);
            return result;
        }

        public void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage)
        {
            Size size = SizeFor(new Size(sourceImage.Width, sourceImage.Height));
            if (destinationImage.PixelFormat != FormatFor(sourceImage.PixelFormat)
                || destinationImage.Width != size.Width || destinationImage.Height != size.Height)
                throw new ArgumentException("Destination image does not match the filter's result size or format.");
            ProcessFilter(sourceImage, destinationImage);
        }
    }

    /// <summary>
    /// A filter that maps each pixel of a 24 or 32 bpp colour image (bytes B, G, R[, A]) to one byte of
    /// an 8 bpp grayscale result.
    /// </summary>
    public abstract class ColorToGrayFilter : BaseFilter
    {
        protected abstract byte ToGray(byte red, byte green, byte blue);

        protected override PixelFormat FormatFor(PixelFormat sourceFormat)
        {
            switch (sourceFormat)
            {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    return PixelFormat.Format8bppIndexed;
                default:
                    throw new ArgumentException("Source pixel format is not supported by the filter: " + sourceFormat);
            }
        }

        protected override void ProcessFilter(UnmanagedImage source, UnmanagedImage destination)
        {
            int pixelSize = System.Drawing.Image.GetPixelFormatSize(source.PixelFormat) / 8;
            byte[] sourceRow = new byte[source.Width * pixelSize];
            byte[] resultRow = new byte[destination.Width];
            for (int y = 0; y < source.Height; y++)
            {
                Marshal.Copy(source.ImageData + y * source.Stride, sourceRow, 0, sourceRow.Length);
                for (int x = 0, p = 0; x < source.Width; x++, p += pixelSize)
                    resultRow[x] = ToGray(sourceRow[p + 2], sourceRow[p + 1], sourceRow[p]);
                Marshal.Copy(resultRow, 0, destination.ImageData + y * destination.Stride, resultRow.Length);
            }
        }

        protected static byte ClampToByte(double value)
        {
            return (byte)System.Math.Max(0, System.Math.Min(255, (int)System.Math.Round(value)));
        }
    }
}

// Stand-in for AForge.NET's AForge.Imaging.Filters.Crop: copies the part of the image inside the
// rectangle (clipped to the image) into a new image of the same pixel format.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace AForge.Imaging.Filters
{
    public class Crop : BaseFilter
    {
        private readonly Rectangle rect;

        public Crop(Rectangle rect)
        {
            this.rect = rect;
        }

        protected override PixelFormat FormatFor(PixelFormat sourceFormat)
        {
            return sourceFormat;
        }

        protected override Size SizeFor(Size sourceSize)
        {
            return Clip(sourceSize).Size;
        }

        private Rectangle Clip(Size sourceSize)
        {
            Rectangle clipped = Rectangle.Intersect(rect, new Rectangle(Point.Empty, sourceSize));
            if (clipped.Width <= 0 || clipped.Height <= 0)
                throw new ArgumentException("The crop rectangle does not overlap the image.");
            return clipped;
        }

        protected override void ProcessFilter(UnmanagedImage source, UnmanagedImage destination)
        {
            Rectangle clipped = Clip(new Size(source.Width, source.Height));
            int pixelSize = System.Drawing.Image.GetPixelFormatSize(source.PixelFormat) / 8;
            IntPtr start = source.ImageData + clipped.Y * source.Stride + clipped.X * pixelSize;
            UnmanagedImage.CopyRows(start, source.Stride, destination.ImageData, destination.Stride, clipped.Width * pixelSize, clipped.Height);
        }
    }
}

using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace PropertyGridDocking
{
    /// <summary>
    /// The properties of a bitmap as the property grid shows them, read-only.
    /// </summary>
    internal sealed class ImageHandle
    {
        /// <summary>
        /// The handle never disposes the bitmap. Each property reads it live, so after the bitmap
        /// is disposed the getters throw.
        /// </summary>
        private readonly Bitmap bitmap;

        public ImageHandle(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>
        /// ReadOnly(true) makes the property grid show the value as fixed. There is no setter to
        /// call in any case.
        /// </summary>
        [ReadOnly(true)]
        public int Width => bitmap.Width;

        [ReadOnly(true)]
        public int Height => bitmap.Height;

        [ReadOnly(true)]
        public PixelFormat PixelFormat => bitmap.PixelFormat;

        [ReadOnly(true)]
        public float HorizontalResolution => bitmap.HorizontalResolution;

        [ReadOnly(true)]
        public float VerticalResolution => bitmap.VerticalResolution;
    }
}

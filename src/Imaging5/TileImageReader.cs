using System.Drawing;
using System.Drawing.Imaging;
using App.Docking2;
using App.Docking3;
using App.Docking5;
using App.Rendering;
using App.Ui2;
using Decoding2;
using Entries;
using gg;
using gp;
using gq;
using ImageChannels;
using Imaging.Raster;
using Records;
using Resolution;

namespace Imaging5
{
    /// <summary>
    /// The pixels of a YUV document: its shown bitmap, the Y, U and V values under a pixel of the
    /// current frame, and the channel statistics of a region. It holds no raw Bayer samples.
    /// </summary>
    public sealed class TileImageReader : BitmapSource
    {
        private readonly ImageDockContent content;

        public TileImageReader(ImageDockContent content)
        {
            this.content = content;
        }

        /// <summary>
        /// The Y, U and V values at (x, y) of a frame held in buffer from offset, laid out as the
        /// state's format says.
        /// </summary>
        public static bool TryReadTileAt(byte[] buffer, int offset, AnimatedImagePanel.DeviceState state, int x, int y, out int first, out int second, out int third)
        {
            return HistogramPanel.DecodePixelChannels(buffer, offset, state.Width, state.Height, state.Format, x, y, out first, out second, out third);
        }

        public Bitmap GetBitmap()
        {
            return content == null ? null : content.LoadBitmap();
        }

        public bool TryGetPixel(int x, int y, out Color pixel)
        {
            pixel = Color.Empty;
            return content != null && x >= 0 && y >= 0 && content.TryGetPixelColor2(new Point(x, y), out pixel);
        }

        /// <summary>The Y, U and V values under the pixel in the document's current frame.</summary>
        public bool TryGetTriplet(int x, int y, out IntTriple triplet)
        {
            triplet = default(IntTriple);
            ImageDecoder decoder;
            string error;
            if (content == null || !SourceResolver.TryOpenSource(content, out decoder, out error))
                return false;
            byte[] buffer = new byte[decoder.GetBufferSize()];
            using (decoder)
            {
                if (!decoder.TryRead(content.LastIndex(), buffer, out error))
                    return false;
            }
            int first, second, third;
            if (!TryReadTileAt(buffer, 0, content.Metrics, x, y, out first, out second, out third))
                return false;
            triplet = new IntTriple(first, second, third);
            return true;
        }

        public ColorPanel CreateFrameView(Rectangle region)
        {
            ImageDescriptor descriptor = CropBitmap(region);
            return descriptor == null ? null : new ColorPanel(descriptor);
        }

        /// <summary>An empty rectangle means the whole frame.</summary>
        public ImageDescriptor CropBitmap(Rectangle region)
        {
            return ChannelImageFactory.CreateImageFromSource(content, region, region.IsEmpty ? ImageOptions.None : ImageOptions.Region);
        }

        public ImageDescriptor CropFallback(Rectangle region)
        {
            return null;
        }

        public bool TryGetEntry(int x, int y, out TaggedEntry entry)
        {
            entry = default(TaggedEntry);
            return false;
        }

        public bool TryGetRaster(out RasterBuffer raster)
        {
            raster = null;
            return false;
        }

        public bool TryGetBuffer(out RasterBuffer buffer)
        {
            buffer = null;
            return false;
        }

        public bool TryGetBounds(int x, int y, out ElementBounds bounds)
        {
            bounds = default(ElementBounds);
            return false;
        }

        public bool TrySaveBitmap(string path, ImageFormat format)
        {
            Bitmap bitmap = GetBitmap();
            if (bitmap == null || string.IsNullOrEmpty(path) || format == null)
                return false;
            bitmap.Save(path, format);
            return true;
        }
    }
}

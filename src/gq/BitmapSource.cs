using System.Drawing;
using System.Drawing.Imaging;
using App.Rendering;
using App.Ui2;
using Entries;
using gp;
using Imaging.Raster;
using Records;

namespace gq
{
    /// <summary>
    /// The pixels of an image document as the probes, statistics and export read them: the shown
    /// bitmap, the raw samples, the values under a pixel and the statistics of a region.
    /// </summary>
    public interface BitmapSource
    {
        Bitmap GetBitmap();
        bool TryGetPixel(int x, int y, out Color pixel);
        bool TryGetEntry(int x, int y, out TaggedEntry entry);
        /// <summary>The raw samples, one per pixel.</summary>
        bool TryGetRaster(out RasterBuffer raster);
        /// <summary>The raw samples as stored, with their stride.</summary>
        bool TryGetBuffer(out RasterBuffer buffer);
        bool TryGetBounds(int x, int y, out ElementBounds bounds);
        bool TryGetTriplet(int x, int y, out IntTriple triplet);
        ColorPanel CreateFrameView(Rectangle region);
        ImageDescriptor CropBitmap(Rectangle region);
        ImageDescriptor CropFallback(Rectangle region);
        bool TrySaveBitmap(string path, ImageFormat format);
    }
}

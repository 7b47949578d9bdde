/*
 * Adapts an ImageDockContent view to the BitmapSource shape, routing bitmap reads, pixel lookups,
 * region rendering and saving through the one view stored by the constructor. GetBitmap is the
 * shared starting point: CropBitmap and TrySaveBitmap both call it first, so each call asks the
 * view for LoadBitmap again and stops early when that yields null. Public methods hand their work
 * to internal static helpers that take object arguments and do the casts back to the real types.
 * The remaining entry, bounds, triplet and buffer queries report nothing for this adapter.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using App.Docking3;
using App.Rendering;
using App.Ui2;
using Entries;
using gg;
using gp;
using gq;
using Imaging.Histograms;
using Imaging.Raster;
using Records;

namespace Adapters
{
    public sealed partial class ImageAdapter : BitmapSource
    {
        /// <summary>
        /// Held as object and cast back to ImageDockContent at each use; it is assigned only in the
        /// constructor and may be null, so each method that reads it checks for null first.
        /// </summary>
        private readonly object view;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageAdapter(ImageDockContent view)
        {
            Initialize(this);
            this.view = view;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bitmap GetBitmap()
        {
            // A null view yields a null bitmap, which CropBitmap turns into a null result and
            // TrySaveBitmap into false.
            if (view != null)
            {
                // A null from LoadBitmap passes through the cast as null, but a non-Bitmap image
                // would throw InvalidCastException here.
                return (Bitmap)GetImage(view);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetPixel(int x, int y, out Color pixel)
        {
            // Preset so every false path still leaves a defined output.
            pixel = Color.Empty;
            if (view == null)
            {
                return false;
            }
            // Only negative coordinates are rejected here, for example (-1, 5) returns false
            // without touching the view; upper bounds are left to TryGetPixelColor2.
            if (x < 0 || y < 0)
            {
                return false;
            }
            // The view's own result is returned as is, and its out value replaces the Color.Empty
            // preset.
            return ((ImageDockContent)this.view).TryGetPixelColor2(new Point(x, y), out pixel);
        }

        /// <summary>
        /// With this adapter, the five Try methods below always return false with default outputs,
        /// and CreateFrameView and CropFallback always return null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetEntry(int x, int y, out TaggedEntry item)
        {
            item = default(TaggedEntry);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetRaster(out RasterBuffer buffer)
        {
            buffer = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetBuffer(out RasterBuffer buffer)
        {
            buffer = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetBounds(int x, int y, out ElementBounds bounds)
        {
            bounds = default(ElementBounds);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetTriplet(int x, int y, out IntTriple triplet)
        {
            triplet = default(IntTriple);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ColorPanel CreateFrameView(Rectangle region)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageDescriptor CropBitmap(Rectangle histRect)
        {
            Bitmap histBitmap = GetBitmap();
            if (histBitmap == null)
            {
                return null;
            }
            // Rectangle.IsEmpty is true only when X, Y, Width and Height are all zero, so
            // (0,0,0,0) selects None while a zero-size rectangle at (5,5) still selects Region.
            ImageOptions options = histRect.IsEmpty ? ImageOptions.None : ImageOptions.Region;
            return (ImageDescriptor)RenderRegion(histBitmap, histRect, options);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageDescriptor CropFallback(Rectangle histRect)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TrySaveBitmap(string fileName, ImageFormat imgFormat)
        {
            // The bitmap is fetched before the path and format are checked, so LoadBitmap runs
            // even when the call later fails on an empty path.
            Bitmap currentBitmap = GetBitmap();
            if (currentBitmap == null)
            {
                return false;
            }
            if (IsEmptyPath(fileName))
            {
                return false;
            }
            if (imgFormat == null)
            {
                return false;
            }
            // Exceptions from Image.Save propagate; true means only that Save returned without
            // throwing.
            SaveImage(currentBitmap, fileName, imgFormat);
            return true;
        }

        internal static void Initialize(object adapter) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetImage(object view)
        {
            // Callers check the view for null before this, since the cast and call would otherwise
            // fail.
            return ((ImageDockContent)view).LoadBitmap();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object RenderRegion(object bitmap, Rectangle histRect, ImageOptions action)
        {
            return HistogramBuilder.BuildScoped(bitmap, histRect, action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEmptyPath(object filePath)
        {
            // Both null and "" count as empty; a path of only spaces does not and reaches Save.
            return string.IsNullOrEmpty((string)filePath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SaveImage(object image, object filePath, object imgFormat)
        {
            ((Image)image).Save((string)filePath, (ImageFormat)imgFormat);
        }
    }
}

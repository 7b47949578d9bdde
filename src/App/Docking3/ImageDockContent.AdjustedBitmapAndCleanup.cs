/*
 * Produces the bitmap an image dock content displays, hands raw buffers to callers, and tears down
 * its caches. LoadBitmap is the central path: it returns the cached bitmap while the cache key
 * still matches, otherwise tries a render route picked by state, falls back to adjusting or
 * copying SourceImage, and caches the result under BitmapLock only if the key did not change
 * meanwhile. TryLoadRawData and TryGetPixelData expose underlying data under narrower conditions.
 * ReleaseResources and ResetDirty both end in ReleaseSource, which detaches from the host and
 * clears the scaled image under PrimaryLock and the cached bitmap under BitmapLock.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using ImageProcessing;
using Imaging.Metadata;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// Yields bytes only while engaged with positive width, height and scale; a single-layer
        /// non-empty cachedBrush is handed back as the same array, otherwise a new buffer of
        /// ComputeBufferSize bytes is filled for the current frame.
        /// </summary>
        private bool TryLoadRawData(out byte[] data)
        {
            data = null;
            if (!IsEngaged())
                return false;
            if (Metrics.Width <= 0 || Metrics.Height <= 0 || Metrics.Scale <= 0d)
                return false;

            if (!HasMultipleLayers() && cachedBrush != null && ((Array)cachedBrush).Length != 0)
            {
                data = (byte[])cachedBrush;
                return true;
            }

            int size = ComputeBufferSize(Metrics);
            if (size <= 0)
                return false;

            // The frame is clamped into 1..FrameLimit, where a FrameLimit of zero or less sets no
            // upper bound; CurrentIndex 0 gives frame 1, and CurrentIndex 9 with FrameLimit 5
            // gives frame 5.
            int frame = CurrentIndex;
            if (frame < 1)
                frame = 1;
            if (FrameLimit > 0 && frame > FrameLimit)
                frame = FrameLimit;

            byte[] buffer = new byte[size];
            // When ProcessFrom fails, data keeps the null set at the top, so callers never receive
            // a partly filled buffer.
            if (!ProcessFrom(frame, buffer))
                return false;

            data = buffer;
            return true;
        }

        internal Bitmap GetBitmap()
        {
            return LoadBitmap();
        }

        /// <summary>
        /// Succeeds only when not engaged and not in applyOnResize mode, with adjustments present
        /// and a pixel array of exactly width times height entries, so a 4x3 image needs 12; every
        /// out value is reset first so a false return leaves defaults, and bitmap is SourceImage
        /// itself rather than a copy.
        /// </summary>
        internal bool TryGetPixelData(out Bitmap bitmap, out uint[] pixels, out int width, out int height, out ImageAdjustments adjustments, out string key)
        {
            bitmap = null;
            pixels = null;
            width = 0;
            height = 0;
            adjustments = null;
            key = string.Empty;

            if (SourceImage == null || applyOnResize || IsEngaged())
                return false;

            ImageAdjustments pageAdjustments = CreatePageSource();
            if (!HasAdjustments(pageAdjustments))
                return false;

            Size size;
            if (!TryGetImageSize(SourceImage, out size))
                return false;

            uint[] data = BuildPixels();
            if (data == null)
                return false;
            if (data.Length != size.Width * size.Height)
                return false;

            bitmap = (Bitmap)SourceImage;
            pixels = data;
            width = size.Width;
            height = size.Height;
            adjustments = pageAdjustments;
            key = BuildCacheKey();
            return true;
        }

        internal Bitmap LoadBitmap()
        {
            // The key is taken before any rendering so it can be compared again once the result is
            // ready.
            string key = BuildCacheKey();
            lock (BitmapLock)
            {
                if (cachedBitmap != null && string.Equals(cachedKey, key, StringComparison.Ordinal))
                    return (Bitmap)cachedBitmap;
            }

            ImageAdjustments adjustments = CreatePageSource();
            Bitmap result = null;
            // Routes are checked in order applyOnResize, engaged, then adjusted source; any of
            // them may leave result null, which falls through to the fallback below.
            if (applyOnResize)
            {
                TryLoadFromCache(adjustments, out result);
            }
            else if (IsEngaged())
            {
                TryRenderPage(adjustments, out result);
            }
            else if (SourceImage != null && HasAdjustments(adjustments))
            {
                TryCreateBitmap(adjustments, out result);
            }

            if (result == null)
            {
                if (IsEngaged())
                    GetThumbnail();

                Bitmap source = (Bitmap)SourceImage;
                if (source == null)
                    return null;

                // Fallback order: apply adjustments when present, else copy the source for
                // applyOnResize or engaged state, else return the source uncached.
                if (HasAdjustments(adjustments))
                {
                    result = (Bitmap)ApplyAdjustments(source, adjustments);
                }
                else if (applyOnResize || IsEngaged())
                {
                    // A copy keeps the cached bitmap separate from SourceImage; GDI+ failures
                    // while copying end with null instead of an exception.
                    try
                    {
                        result = new Bitmap(source);
                    }
                    catch (ArgumentException)
                    {
                        return null;
                    }
                    catch (InvalidOperationException)
                    {
                        return null;
                    }
                    catch (ExternalException)
                    {
                        return null;
                    }
                }
                else
                {
                    // Here the caller gets SourceImage itself, so any earlier cached bitmap is
                    // dropped to keep the cache from outliving this state.
                    ClearCachedBitmap();
                    return source;
                }
            }

            // Reached when ApplyAdjustments yields null; the unadjusted source is returned without
            // caching.
            if (result == null)
                return (Bitmap)SourceImage;

            lock (BitmapLock)
            {
                // If state changed while rendering, the new bitmap no longer matches, so it is
                // disposed and null returned rather than caching a stale image.
                if (!string.Equals(BuildCacheKey(), key, StringComparison.Ordinal))
                {
                    result.Dispose();
                    return null;
                }

                (cachedBitmap as IDisposable)?.Dispose();
                // The previous cached bitmap was disposed just above, so the cache owns the
                // returned bitmap and callers should not keep it past the next replacement or
                // clear.
                cachedBitmap = result;
                cachedKey = key;
                return (Bitmap)cachedBitmap;
            }
        }

        /// <summary>
        /// Out-of-range points are clamped to the nearest edge; (-5, 120) on a 100x80 image reads
        /// pixel (0, 79).
        /// </summary>
        internal bool TryGetPixelColor2(Point point, out Color color)
        {
            color = Color.Empty;
            Bitmap bitmap = LoadBitmap();
            if (bitmap == null)
                return false;

            Size size;
            if (!TryGetImageSize(bitmap, out size))
                return false;

            int x = Math.Min(Math.Max(0, point.X), size.Width - 1);
            int y = Math.Min(Math.Max(0, point.Y), size.Height - 1);
            color = bitmap.GetPixel(x, y);
            return true;
        }

        /// <summary>
        /// Rotates and flips the given bitmap in place and returns the same instance; rotation
        /// comes before flips, Rotate180FlipX amounts to a vertical flip, and other Rotation values
        /// leave orientation unchanged.
        /// </summary>
        private Bitmap ApplyRotation(Bitmap bitmap)
        {
            if (bitmap == null)
                return bitmap;
            if (!HasActiveState())
                return bitmap;

            switch (Rotation)
            {
                case DockAlignment.Rotate90:
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case DockAlignment.Rotate270:
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                case DockAlignment.Rotate180:
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
            }

            if (FlipHorizontal)
            {
                bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            if (FlipVertical)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
            }
            return bitmap;
        }

        /// <summary>
        /// Redraws the source through the color matrix for Pane into a new 32bpp ARGB bitmap; on
        /// success the source is disposed, so callers must use the return value, and on any failure
        /// the partial output is disposed and the untouched source returned.
        /// </summary>
        private Bitmap ApplyColorAdjustment(Bitmap source)
        {
            if (source == null)
                return source;
            if (Pane == ColorAdjustment.None)
                return source;

            Bitmap output = null;
            try
            {
                output = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(output))
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    attributes.SetColorMatrix(CreateColorMatrix(Pane));
                    graphics.DrawImage(source, new Rectangle(0, 0, output.Width, output.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
                source.Dispose();
                return output;
            }
            catch
            {
                if (output != null)
                {
                    output.Dispose();
                }
                return source;
            }
        }

        /// <summary>
        /// Null is ignored; any other value must implement IDisposable for the cast to succeed.
        /// </summary>
        static void DisposeObject(object value)
        {
            if (value != null)
            {
                ((IDisposable)value).Dispose();
            }
        }

        /// <summary>
        /// Reading Size on an unusable image throws ArgumentException, which is turned into false;
        /// a zero width or height also gives false.
        /// </summary>
        static bool TryGetImageSize(object image, out Size size)
        {
            size = Size.Empty;
            if (image == null)
                return false;
            try
            {
                size = ((Image)image).Size;
                return size.Width > 0 && size.Height > 0;
            }
            catch (ArgumentException)
            {
                size = Size.Empty;
                return false;
            }
        }

        /// <summary>
        /// Unlike ResetDirty, this also bumps the version and releases the cache stamp before
        /// clearing the dirty flag and the source.
        /// </summary>
        public void ReleaseResources()
        {
            IncrementVersion();
            ReleaseStamp(cacheStamp);
            ReleaseStamp(cacheStamp);
            isDirty = false;
            ReleaseSource();
        }

        internal void ResetDirty()
        {
            isDirty = false;
            ReleaseSource();
        }

        /// <summary>
        /// Detaching happens only for a host that exists and is not yet released; both caches are
        /// then cleared, each under its own lock.
        /// </summary>
        private void ReleaseSource()
        {
            if (dockHost2 != null && !IsReleased(dockHost2))
            {
                Detach(dockHost2, this);
            }
            ClearPendingData();
            ClearCachedBitmap();
        }

        private void ClearPendingData()
        {
            lock (PrimaryLock)
            {
                (ScaledImage as IDisposable)?.Dispose();
                ScaledImage = null;
                ScaledSource = null;
                ScaledKey = string.Empty;
            }
        }

        private void ClearCachedBitmap()
        {
            lock (BitmapLock)
            {
                (cachedBitmap as IDisposable)?.Dispose();
                cachedBitmap = null;
                cachedKey = string.Empty;
            }
        }

        private void ClearOverlays()
        {
            Pixels = null;
            LastBitmap = null;
        }

        /// <summary>
        /// ResetState runs first, then the source, cache key, owner, metadata, hint target and
        /// overlays are dropped.
        /// </summary>
        private void ClearState()
        {
            ResetState();
            ActiveSource = null;
            cacheKey = null;
            PreviewOwner = null;
            gdiCache = null;
            CurrentMetadata = null;
            hintTarget = null;
            ClearOverlays();
        }

        /// <summary>
        /// lastLayoutTicks is bumped atomically on every call; cacheKey keeps the descriptor only
        /// for a non-null palette, so passing null clears both.
        /// </summary>
        internal void SetPalette(ushort[] palette, ImageDescriptor descriptor)
        {
            ActiveSource = palette;
            Interlocked.Increment(ref lastLayoutTicks);
            cacheKey = palette != null ? (ImageDescriptor?)descriptor : null;
        }
    }
}

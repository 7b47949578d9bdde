/*
 * Wraps a private copy of a bitmap as a single-frame, non-animated frame source. Drawing goes
 * through a native texture cache keyed by this instance's texture id. The cached texture is
 * presented again while the hash of the requested adjustments matches the one last rendered.
 * Otherwise the pixels are read once, kept, and pushed through a full render that refills the
 * cache. Dispose releases the cached texture and the bitmap copy.
 */
using System;
using System.Drawing;
using App.Docking3;
using App.Layout;
using ImageProcessing;
using Imaging;
using PixelScope2;
using Reading;

namespace App.Imaging2
{
    internal sealed partial class BitmapFrameSource : at.FrameSourceBase, IFrameSource, IDisposable
    {
        private readonly object image;
        private readonly object displayName;
        private readonly uint textureId;
        private object pixels;
        private int cachedHash;
        private bool hasCachedTexture;

        public BitmapFrameSource(Bitmap bitmap, string name)
        {
            Diagnostics2.Bootstrapper.agzk();
            // Assigned before anything else so every later draw and the release in Dispose use the
            // same cache key.
            textureId = FingerprintHasher.NextErrorCode();
            erm(this);
            if (bitmap == null) throw new ArgumentNullException((string)Resources2.ResourceStrings.agwv(121976));
            // Because the source keeps its own copy, the caller may dispose the bitmap it passed
            // in.
            image = new Bitmap(bitmap);
            displayName = name ?? string.Empty;
        }
        public string GetName() { return (string)displayName; }
        public int Width { get { return ((Image)image).Width; } }
        public int Height { get { return ((Image)image).Height; } }
        public int FrameCount { get { return 1; } }
        public bool IsAnimated() { return false; }
        public override bool IsSpecialKind() { return true; }
        public bool TryGetFrame(int frameIndex, out Bitmap frame, out string error)
        {
            // The frame index is ignored. Each call returns a new bitmap that the caller owns and
            // must dispose.
            error = null; frame = new Bitmap((Image)image); return true;
        }
        public override bool TryDrawFrame(int frameIndex, nint surface, int width, int height, RectangleF region, bool smooth, uint background, uint flags, ImageAdjustments adjustments, FrameLayout layout, out string error)
        {
            // A null layout is drawn as the shared all-zero layout.
            if (layout == null) { layout = FrameLayout.Empty; }
            int hash = FingerprintHasher.ComputeHash(adjustments);
            // The cached texture is reused only when a previous render succeeded with adjustments
            // of the same hash.
            if (hasCachedTexture && cachedHash == hash)
            {
                if (PixelScopeInterop.PresentCachedTexture(textureId, surface, width, height, region, out error, smooth, background, flags, layout.GetPrimaryExtent(), layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced())) return true;
                // If presenting the cached texture fails, the flag is cleared and control falls
                // through to a full render.
                hasCachedTexture = false;
            }
            if (pixels == null) pixels = ImageDockContent.ReadPixels(image);
            bool rendered = PixelScopeInterop.ProcessRgbToSurfaceWithOptions(pixels, ((Image)image).Width, ((Image)image).Height, surface, width, height, region, out error, smooth, background, flags, layout.GetPrimaryExtent(), adjustments, null, layout.GetOrientation(), layout.GetHasTransparency(), layout.GetIsInterlaced(), textureId);
            // The flag always mirrors the last full render's outcome. The hash is updated only on
            // success, so a failed render forces another full render next time.
            hasCachedTexture = rendered;
            if (rendered) cachedHash = hash;
            return rendered;
        }
        public void Dispose() { PixelScopeInterop.ReleaseCachedTexture(textureId); ((Image)image).Dispose(); }
        internal static void erm(object source) { }
    }
}

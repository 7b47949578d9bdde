/*
 * Keeps the image shown by an image dock content in step with a cache of bitmaps by kind.
 * RefreshThumbnail resolves the content's kind and takes early exits for overlay compare views and
 * pinned layouts. Otherwise it renders an icon, clears the cache when NeedsRedraw finds changed
 * state, and shows either the icon or a bitmap loaded for the kind. Before clearing,
 * TryPrepareThumbnail moves the last recorded content onto a bitmap outside the cache, so
 * ClearThumbnails can dispose cached bitmaps that are no longer displayed. A previously loaded
 * bitmap is disposed only once nothing still references it here.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshThumbnail(ImageDockContent e, bool h)
        {
            if (e == null || GetDisplayedImage(e) == null)
            {
                return;
            }
            // The kind is stored in activeSlot before any branch, so it is recorded even when a
            // later step returns early.
            BitmapCacheKey kind = ResolveKind(e);
            activeSlot = kind;
            // Overlay content in the Overlay or Difference profile with a ready layout is handled
            // by ApplyDockState alone, and no icon is rendered. A split kind picks the side
            // through MapContentSide; other kinds pass None.
            if (HasOverlay(e)
                && (e.Options.Profile == Rendering4.RenderMode.Overlay || e.Options.Profile == Rendering4.RenderMode.Difference)
                && IsLayoutReady(e))
            {
                ApplyDockState(e, ImageDockContent.ColorAdjustment.None, MapContentSide(kind));
                if (h)
                {
                    UpdateMenuState();
                }
                return;
            }
            // Pinned content with a ready layout drops any colour adjustment and, unless display
            // is suspended, refreshes in place instead of taking a cached bitmap.
            if (IsPinned(e) && IsLayoutReady(e))
            {
                SetColorAdjustment(e, ImageDockContent.ColorAdjustment.None);
                if (!IsDisplaySuspended(e))
                {
                    RefreshDisplay(e);
                }
                if (h)
                {
                    UpdateMenuState();
                }
                return;
            }
            Bitmap icon = RenderIcon(e, kind);
            if (icon == null)
            {
                return;
            }
            // The bitmap loaded by the last refresh is taken out of cachedSlot105, so the disposal
            // checks below can compare it against what ends up displayed.
            Bitmap previous = (Bitmap)cachedSlot105;
            cachedSlot105 = null;
            if (NeedsRedraw(e, icon))
            {
                // When the recorded state is stale, the last recorded content is first moved off
                // any cached bitmap. If that worked, every cached bitmap is disposed; if not,
                // previous is spared because it may still be on screen. The icon is then rendered
                // again, because the first one may have come from the cache just cleared.
                bool prepared = TryPrepareThumbnail();
                ClearThumbnails(prepared ? null : previous);
                if (prepared)
                {
                    icon = RenderIcon(e, kind);
                    if (icon == null)
                    {
                        return;
                    }
                }
            }
            // cachedBitmap is the fallback that TryPrepareThumbnail shows for content without an
            // overlay and outside split mode. Overlay content clears it. Otherwise it is replaced
            // when the content changes, when it is empty, or when it is the bitmap now held as
            // previous.
            if (HasOverlay(e))
            {
                cachedSlot106 = e;
                cachedBitmap = null;
            }
            else if (cachedSlot106 != (object)e || cachedBitmap == null || (object)previous == cachedBitmap)
            {
                cachedSlot106 = e;
                cachedBitmap = icon;
            }
            // Direct kinds show the icon itself and express channel kinds through the colour
            // adjustment. For example, Green maps to ColorAdjustment.Green and a split kind maps
            // to None. No loaded bitmap is kept in cachedSlot105.
            if (IsDirectKind(kind))
            {
                if ((object)GetDisplayedImage(e) != (object)icon)
                {
                    SetDisplayedImage(e, icon);
                }
                SetColorAdjustment(e, MapDockState(kind));
                cachedSlot105 = null;
                if (previous != null && (object)previous != (object)GetDisplayedImage(e) && !ContainsThumbnail(previous))
                {
                    DisposeObject(previous);
                }
                e.RequestClose(false);
                if (h)
                {
                    UpdateMenuState();
                }
                return;
            }
            // Other kinds show a bitmap loaded for the kind when it is one of the listed channel,
            // split or compare kinds. They fall back to the icon when the kind is unlisted or
            // loading returns null.
            SetColorAdjustment(e, ImageDockContent.ColorAdjustment.None);
            Bitmap loaded = null;
            switch (kind)
            {
                case BitmapCacheKey.Red:
                case BitmapCacheKey.Green:
                case BitmapCacheKey.Blue:
                case BitmapCacheKey.Alpha:
                case BitmapCacheKey.SplitLeft:
                case BitmapCacheKey.SplitTop:
                case BitmapCacheKey.SplitRight:
                case BitmapCacheKey.SplitBottom:
                case BitmapCacheKey.Difference:
                case BitmapCacheKey.Blend:
                case BitmapCacheKey.Heatmap:
                    loaded = LoadBitmapFor(e, icon, kind);
                    break;
            }
            SetDisplayedImage(e, loaded ?? icon);
            // The loaded bitmap is remembered so the next refresh can release it, and
            // PruneBitmapCache receives the kind and that bitmap.
            cachedSlot105 = loaded;
            PruneBitmapCache(kind, loaded);
            // previous is disposed only when it is not the bitmap just remembered, not on screen
            // and not held in the cache. Cached bitmaps are disposed by ClearThumbnails instead.
            if (previous != null
                && (object)previous != cachedSlot105
                && (object)previous != (object)GetDisplayedImage(e)
                && !ContainsThumbnail(previous))
            {
                DisposeObject(previous);
            }
            InvalidateContent(e);
            e.RequestClose(false);
            if (h)
            {
                UpdateMenuState();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool ShouldShowSlot(BitmapCacheKey e)
        {
            return e == BitmapCacheKey.Red
                || e == BitmapCacheKey.Green
                || e == BitmapCacheKey.Blue
                || e == BitmapCacheKey.Alpha;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ImageDockContent.ColorAdjustment MapDockState(BitmapCacheKey e)
        {
            switch (e)
            {
                case BitmapCacheKey.Red:
                    return ImageDockContent.ColorAdjustment.Red;
                case BitmapCacheKey.Green:
                    return ImageDockContent.ColorAdjustment.Green;
                case BitmapCacheKey.Blue:
                    return ImageDockContent.ColorAdjustment.Blue;
                case BitmapCacheKey.Alpha:
                    return ImageDockContent.ColorAdjustment.Alpha;
                default:
                    return ImageDockContent.ColorAdjustment.None;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ImageDockContent.DockPanel2 MapContentSide(BitmapCacheKey e)
        {
            switch (e)
            {
                case BitmapCacheKey.SplitLeft:
                    return ImageDockContent.DockPanel2.Left;
                case BitmapCacheKey.SplitTop:
                    return ImageDockContent.DockPanel2.Top;
                case BitmapCacheKey.SplitRight:
                    return ImageDockContent.DockPanel2.Right;
                case BitmapCacheKey.SplitBottom:
                    return ImageDockContent.DockPanel2.Bottom;
                default:
                    return ImageDockContent.DockPanel2.None;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal uint GetThumbnailOrder(ImageDockContent e)
        {
            if (e == null || !IsPinned(e))
            {
                return 0u;
            }
            switch (ResolveKind(e))
            {
                case BitmapCacheKey.Red:
                    return 4u;
                case BitmapCacheKey.Green:
                    return 5u;
                case BitmapCacheKey.Blue:
                    return 6u;
                case BitmapCacheKey.Difference:
                    return 1u;
                case BitmapCacheKey.Blend:
                    return 2u;
                case BitmapCacheKey.Heatmap:
                    return 3u;
                default:
                    return 0u;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ImageDockContent FindHostContent()
        {
            DockContent content = this.dockPanel == null ? null : GetActiveDocument(this.dockPanel) as DockContent;
            return content as ImageDockContent;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ImageDockContent HostContent()
        {
            return FindHostContent();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool NeedsRedraw(ImageDockContent e, Bitmap h)
        {
            if (cachedSlot108 != (object)e || cachedSlot109 != (object)h)
            {
                return true;
            }
            // Profile and crop are checked only for overlay content. For example, a change of
            // CropX from 0 to 10 forces a redraw.
            if (e != null && HasOverlay(e))
            {
                if (dockPosition != e.Options.Profile
                    || dockOffsetX != e.Options.CropX
                    || dockOffsetY != e.Options.CropY)
                {
                    return true;
                }
            }
            if (e == null || !IsPinned(e))
            {
                return false;
            }
            return dockWidthA != GetDockWidth(e)
                || dockHeightA != e.Metrics.Height
                || dockWidthB != e.Metrics.Width
                || bottomEdge != e.Metrics.Format
                || dockIndexC != e.Metrics.Mode;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ClearThumbnails(Bitmap e)
        {
            foreach (Bitmap current in bitmapByKind.Values)
            {
                if (current == null || current == e)
                {
                    continue;
                }
                DisposeObject(current);
            }
            ClearBitmapCache(bitmapByKind);
            cachedSlot108 = null;
            cachedSlot109 = null;
            dockPosition = Rendering4.RenderMode.Normal;
            dockOffsetX = 0;
            dockOffsetY = 0;
            dockWidthA = -1;
            dockHeightA = 0;
            dockWidthB = 0;
            bottomEdge = 0;
            dockIndexC = 0;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryPrepareThumbnail()
        {
            ImageDockContent content = (ImageDockContent)cachedSlot108;
            if (content == null || IsControlDisposed(content))
            {
                return false;
            }
            Bitmap current = (Bitmap)GetDisplayedImage(content);
            if (current == null || !ContainsThumbnail(current))
            {
                return false;
            }
            Bitmap replacement;
            // Overlay content picks the overlay, difference or base image by profile, building the
            // compare images first if the chosen one is missing. Pinned content in split mode
            // takes the image from ExtractEngineState, and any other content falls back to
            // cachedBitmap.
            if (HasOverlay(content))
            {
                Rendering4.RenderMode mode = content.Options.Profile;
                if (mode == Rendering4.RenderMode.Overlay)
                {
                    if (GetOverlayImage(content) == null)
                    {
                        UpdateCompareImages(content);
                    }
                    replacement = (Bitmap)GetOverlayImage(content);
                }
                else if (mode == Rendering4.RenderMode.Difference)
                {
                    if (GetDifferenceImage(content) == null)
                    {
                        UpdateCompareImages(content);
                    }
                    replacement = (Bitmap)GetDifferenceImage(content);
                }
                else
                {
                    if (GetBaseImage(content) == null)
                    {
                        UpdateCompareImages(content);
                    }
                    replacement = (Bitmap)GetBaseImage(content);
                }
            }
            else if (IsPinned(content) && IsSplitMode(content))
            {
                replacement = (Bitmap)ExtractEngineState(content);
            }
            else
            {
                replacement = (Bitmap)cachedBitmap;
            }
            // A missing replacement, or one already displayed, counts as failure, so the caller
            // keeps previous alive when clearing.
            if (replacement == null || replacement == current)
            {
                return false;
            }
            SetDisplayedImage(content, replacement);
            InvalidateContent(content);
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ContainsThumbnail(Bitmap e)
        {
            if (e == null)
            {
                return false;
            }
            foreach (Bitmap current in bitmapByKind.Values)
            {
                if (current == e)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

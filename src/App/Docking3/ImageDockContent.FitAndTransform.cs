/*
 * Zooms, fits, scrolls, rotates, flips and filters the image shown in a document pane, and maps
 * view points to image pixels. The fit and zoom methods set Scale and call UpdateZoomIndex so
 * ZoomIndex keeps pointing into ZoomLevels. They then hand the scaled size and a scroll origin to
 * ApplyScrollState. The rotate and flip methods only change Rotation or a flip flag, then share
 * ApplyTransform, which reapplies size and origin at the current Scale and raises ImageChanged and
 * OnShown. ComputeImagePoint converts a client point into a source pixel and that pixel's screen
 * position.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using AForge.Imaging;
using AForge.Imaging.Filters;
using Common;
using App.Docking4;
using System.Runtime.CompilerServices;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        [MethodImpl (MethodImplOptions.NoInlining)]
        private void LayoutImage ()
        {
            LogState ((string)GetString (184802), false);
            // When the preview is locked and this pane is the active document, every other
            // ImageDockContent in the panel gets ResetUpdateState before this pane's zoom changes.
            MainForm host = (MainForm)dockHost2;
            if (host.IsPreviewLocked && GetActiveDocument (host.dockPanel) == (object)this) {
                foreach (IDockContent content in ((DockPanel)host.dockPanel).Documents) {
                    DockContent other = (DockContent)content;
                    if (other is ImageDockContent && other != this) {
                        ResetUpdateState ((ImageDockContent)other);
                    }
                }
            }

            Rectangle bounds = GetScaledBounds ();
            // Floored at 1 so the half-view offsets below never come from a zero or negative size.
            int viewWidth = Math.Max (1, bounds.Width);
            int viewHeight = Math.Max (1, bounds.Height);
            float[] levels = (float[])ZoomLevels;
            // Zooms out one level. If Scale already equals or is below the current level, the
            // index steps down, floored at 0. If Scale lies between two levels, the index is kept,
            // so the lower level of the pair is used.
            if (Scale <= levels [ZoomIndex]) {
                ZoomIndex = ZoomIndex - 1 < 0 ? 0 : ZoomIndex - 1;
            }
            float newScale = levels [ZoomIndex];
            float ratio = newScale / Scale;
            if (!(newScale <= levels [levels.Length - 1])) {
                return;
            }

            Point origin = ComputeOrigin ();
            int halfWidth = viewWidth / 2;
            int halfHeight = viewHeight / 2;
            Size size = ScaleSize (newScale);
            Rectangle visible = GetBoundsForSize (size);
            // Keeps the view centre fixed while zooming. For example, with origin.X 600, halfWidth
            // 200 and ratio 0.5, the value is 800 * 0.5 - 200 + 0.5 = 200.5, which truncates to
            // 200. The added 0.5 rounds positive values.
            int x = (int)((origin.X + halfWidth) * ratio - halfWidth + 0.5);
            int y = (int)((origin.Y + halfHeight) * ratio - halfHeight + 0.5);
            int maxX = size.Width - visible.Width;
            int maxY = size.Height - visible.Height;
            // Clamps the origin to [0, scaled size minus visible size]. The inner Max(0, …)
            // handles an image smaller than the view, where the only allowed origin is 0.
            x = Math.Min (Math.Max (0, x), Math.Max (0, maxX));
            y = Math.Min (Math.Max (0, y), Math.Max (0, maxY));

            Scale = newScale;
            if (Overlay == null) {
                Invalidate ();
            }
            ResumeLayout ();
            ApplyScrollState (size, new Point (x, y));
            FlushPendingLayout ();
            LogState ((string)GetString (184834), false);
            if (ImageChanged != null) {
                ImageChanged (this, null);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void UpdateZoomIndex ()
        {
            // Picks the i where levels[i] <= Scale < levels[i + 1], which assumes ZoomLevels is
            // ascending. With levels 0.25, 0.5, 1, 2, a Scale of 0.75 gives index 1, 0.1 gives 0
            // and 3 gives 3.
            float[] levels = (float[])ZoomLevels;
            if (Scale <= levels [0]) {
                ZoomIndex = 0;
                return;
            }
            for (int i = 0; i < levels.Length - 1; i++) {
                if (levels [i] <= Scale && Scale < levels [i + 1]) {
                    ZoomIndex = i;
                    return;
                }
            }
            ZoomIndex = levels.Length - 1;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void FitToViewport ()
        {
            MainForm host = (MainForm)dockHost2;
            // Same locked-preview check as in LayoutImage, but the other panes get FinishUpdate.
            if (host.IsPreviewLocked && GetActiveDocument (host.dockPanel) == (object)this) {
                foreach (IDockContent content in ((DockPanel)host.dockPanel).Documents) {
                    DockContent other = (DockContent)content;
                    if (other is ImageDockContent && other != this) {
                        FinishUpdate ((ImageDockContent)other);
                    }
                }
            }

            Rectangle rectangle = GetImageBounds ();
            Size size = GetBaseSize ();
            // These guards return before the divisions below, so a collapsed view or an empty
            // image never produces a zero or infinite Scale.
            if (rectangle.Width <= 1 || rectangle.Height <= 1) {
                return;
            }
            if (size.Width <= 0 || size.Height <= 0) {
                return;
            }
            // Uses the smaller axis ratio so the whole image fits. For example, 800x600 bounds and
            // a 1600x900 image give min(0.5, 0.667) = 0.5. Unlike UpdateDisplay, this Scale is not
            // clamped to the zoom levels or to 1.
            Scale = Math.Min ((float)rectangle.Width / (float)size.Width, (float)rectangle.Height / (float)size.Height);
            UpdateZoomIndex ();
            UpdateLayout ();
            UpdateState ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void UpdateDisplay ()
        {
            bool suspended = IsUpdateSuspended ();
            // The source control only counts as visible when updates are not suspended and the
            // control exists, is not disposed and is shown. Everything in the finally block
            // depends on this flag.
            bool visible = !suspended && Source != null && !IsControlDisposed (Source) && IsControlVisible (Source);
            bool renderable = visible && (CanRenderSource () || HasImage ());
            bool redraw = false;
            try {
                if (visible) {
                    if (renderable) {
                        redraw = IsDockable ();
                    } else {
                        // A visible source that cannot render and has no image is hidden during
                        // the fit.
                        SetControlVisible (Source, false);
                    }
                }

                Rectangle rectangle = GetImageBounds ();
                if (rectangle.Width <= 0 || rectangle.Height <= 0) {
                    // Falls back to the whole client area when the image bounds are empty.
                    rectangle = new Rectangle (new Point (0, 0), ClientSize);
                }
                Size size = GetBaseSize ();
                if (rectangle.Width <= 1 || rectangle.Height <= 1) {
                    return;
                }
                if (size.Width <= 0 || size.Height <= 0) {
                    return;
                }
                Scale = Math.Min ((float)rectangle.Width / (float)size.Width, (float)rectangle.Height / (float)size.Height);
                // Clamps Scale to [ZoomLevels[0], 1], so fitting can shrink the image but never
                // enlarges it past 100%.
                Scale = Math.Max (((float[])ZoomLevels) [0], Scale > 1f ? 1f : Scale);
                UpdateZoomIndex ();
                UpdateLayout ();
                ApplyLocation (new Point (0, 0));
            } finally {
                if (visible) {
                    if (renderable) {
                        // Passing redraw by ref lets UpdateRedrawState change the value that
                        // SetRedraw receives at the end.
                        UpdateRedrawState (ref redraw);
                    }
                    UpdateClientBounds ();
                    bool ready = IsReady2 ();
                    if (ready) {
                        SetControlVisible (Source, true);
                        RefreshControl (Source);
                    } else {
                        SetControlVisible (Source, false);
                        // BeginInvoke needs a window handle, so HandleResize is only queued when
                        // the handle exists and the control is not being torn down.
                        if (IsHandleCreated && !IsDisposed && !Disposing) {
                            BeginInvoke (new MethodInvoker (HandleResize));
                        }
                    }
                }
                SetRedraw (redraw);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void FitImageToClient ()
        {
            Rectangle rectangle = GetImageBounds ();
            if (rectangle.Width <= 0 || rectangle.Height <= 0) {
                rectangle = new Rectangle (new Point (0, 0), ClientSize);
            }
            Size size = GetBaseSize ();
            if (rectangle.Width <= 1 || rectangle.Height <= 1) {
                return;
            }
            if (size.Width <= 0 || size.Height <= 0) {
                return;
            }
            // Same fit and clamp as UpdateDisplay. For example, a 400x300 client and a 200x100
            // image give min(2, 3) = 2, which is clamped to 1.
            Scale = Math.Min ((float)rectangle.Width / (float)size.Width, (float)rectangle.Height / (float)size.Height);
            Scale = Math.Max (((float[])ZoomLevels) [0], Scale > 1f ? 1f : Scale);
            UpdateZoomIndex ();
            ResumeLayout ();
            // Scrolls back to the top-left corner, unlike ReloadImage, which keeps the current
            // origin.
            ApplyScrollState (ScaleSize (Scale), new Point (0, 0));
            UpdateScrollBars ();
            if (ImageChanged != null) {
                ImageChanged (this, null);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void ReloadImage ()
        {
            // Returns when there is no content or no positive Scale, so ScaleSize is never called
            // with nothing to lay out.
            if (contentWidth <= 0 || contentHeight <= 0) {
                return;
            }
            if (Scale <= 0f) {
                return;
            }
            ApplyScrollState (ScaleSize (Scale), ComputeOrigin ());
            if (Buffer != null) {
                UpdateClientBounds ();
                IsReady2 ();
            }
            Invalidate ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void RotateClockwise ()
        {
            // Rotation is kept in 0..3 by masking with 3. For example, from 3, adding 1 gives 4 &
            // 3 = 0.
            Rotation = (DockAlignment)(((int)Rotation + 1) & 3);
            ApplyTransform ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void RotateCounterclockwise ()
        {
            // Adding 3 is the same as subtracting 1 modulo 4, so from 0 this gives 3 rather than
            // -1.
            Rotation = (DockAlignment)(((int)Rotation + 3) & 3);
            ApplyTransform ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Rotate180 ()
        {
            Rotation = (DockAlignment)(((int)Rotation + 2) & 3);
            ApplyTransform ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void FlipHorizontally ()
        {
            this.FlipHorizontal = !this.FlipHorizontal;
            this.ApplyTransform ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void FlipVertically ()
        {
            this.FlipVertical = !this.FlipVertical;
            this.ApplyTransform ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void ResetTransform ()
        {
            // The default enum value is 0, the unrotated state.
            Rotation = default (DockAlignment);
            FlipHorizontal = false;
            FlipVertical = false;
            ApplyTransform ();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void ApplyTransform ()
        {
            // The cached image is cleared before the scaled size and origin are recomputed from
            // the new Rotation and flip flags.
            ClearCachedImageLocked ();
            ApplyScrollState (ScaleSize (Scale), ComputeOrigin ());
            if (Buffer != null) {
                UpdateClientBounds ();
                IsReady2 ();
            }
            Invalidate ();
            if (ImageChanged != null) {
                ImageChanged (this, null);
            }
            RaiseRefreshRequested ();
            // The host view is refreshed only when a host exists and its view is present and not
            // disposed.
            if (dockHost2 != null && GetHostView (dockHost2) != null && !IsControlDisposed (GetHostView (dockHost2))) {
                RefreshHostView (GetHostView (dockHost2));
            }
            if (OnShown != null) {
                OnShown (this, null);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void ConvertToGrayscale ()
        {
            // 8bpp indexed images are refused with a message and left unchanged. Other formats go
            // through the BT.709 grayscale filter.
            if (((System.Drawing.Image)SourceImage).PixelFormat == PixelFormat.Format8bppIndexed) {
                MessageDialogs.ShowMessage (Localize (GetString (184862)), Localize (GetString (184922)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                return;
            }
            ApplyFilter2 (new GrayscaleBT709 ());
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void ApplyFilterFromDialog ()
        {
            am.FilterDialog dialog = new am.FilterDialog ();
            // The dialog is sized from the content dimensions before it is shown.
            ApplySize (dialog, new Size (contentWidth, contentHeight));
            // Anything other than OK cancels, and no filter is applied.
            if (ShowDialogOwned (dialog, this) != DialogResult.OK) {
                return;
            }
            ApplyFilter2 ((IFilter)GetLayoutState (dialog));
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void ComputeImagePoint (Point pos, out Point btrPos, out Point ltPos)
        {
            Rectangle scaledBounds = GetScaledBounds ();
            Rectangle rectangle = CenterWithin (scaledBounds);
            int width = rectangle.Width;
            int height = rectangle.Height;
            int left = rectangle.X;
            int top = rectangle.Y;
            // Clamps the point into the centred image rectangle, so clicks outside it map to the
            // nearest edge.
            int x = Math.Min (Math.Max (left, pos.X), left + width);
            int y = Math.Min (Math.Max (top, pos.Y), top + height);
            // Removes the offset and divides by Scale. For example, left 10, Scale 2 and pos.X 30
            // give a view X of 10.
            PointF viewPoint = new PointF ((x - left) / Scale, (y - top) / Scale);
            PointF sourcePoint = MapPointFromSide (viewPoint);
            // Clamps to valid pixel indices. Max(0, …) keeps the upper bound non-negative when the
            // content is empty.
            int imageX = ToScaledInt (sourcePoint.X, 0, Math.Max (0, contentWidth - 1));
            int imageY = ToScaledInt (sourcePoint.Y, 0, Math.Max (0, contentHeight - 1));
            // Maps the clamped pixel back through MapPointToSide, then scales and offsets it, so
            // ltPos is the screen position of the pixel actually chosen, not of the raw input
            // point.
            PointF sidePoint = MapPointToSide (new PointF ((float)imageX, (float)imageY));
            btrPos = new Point (imageX, imageY);
            ltPos = PointToScreenOf (this, new Point ((int)(sidePoint.X * Scale + left), (int)(sidePoint.Y * Scale + top)));
        }
    }
}

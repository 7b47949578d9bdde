/*
 * Keeps the form's two image panels in step with their placeholder panels and draws frames into
 * them. LayoutPanels and ComputeImageBounds size each image control to its placeholder's client
 * area and work out where the scaled image falls inside it. RepaintPanels then shows, hides and
 * restacks the controls while host redrawing is suspended. TryPrepareImages and ReportImageState
 * set BothImagesLoaded and clear NeedsRedraw before they call RepaintPanels, which does nothing
 * unless that state holds. TryExportImage passes frame data to PixelScopeInterop and, when that
 * fails, sets NeedsRedraw and falls back through ResetViewState. A WinForms timer drives
 * ProcessPendingItems.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ScrollablePanels;
using ImageProcessing;
using App.Layout;
using App.Docking5;
using PixelScope2;

namespace ImageViewer2
{
    public partial class ImageViewerForm : System.Windows.Forms.Form
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReportImageState(bool repaint = true)
        {
            NeedsRedraw = false;
            // BothImagesLoaded is worked out again only from whether both controls exist, so a
            // failure flagged earlier is dropped here.
            BothImagesLoaded = LeftImage != null && RightImage != null;
            ResetStatistics();
            // If either control is missing, the method logs which one is missing and returns
            // before any layout, so nothing is arranged or repainted.
            if (!BothImagesLoaded)
            {
                WriteLogEntry(ConcatFour(ResolveResourceId(124758), LeftImage != null ? ResolveResourceId(124864) : ResolveResourceId(124858), ResolveResourceId(124870), RightImage != null ? ResolveResourceId(124864) : ResolveResourceId(124858)));
                return;
            }

            ArrangeBothPanels();
            // Passing repaint as false still arranges both panels and writes the log entry, but
            // leaves visibility and z-order unchanged.
            if (repaint)
            {
                RepaintPanels();
            }

            WriteLogEntry(ConcatStrings(new string[] { (string)ResolveResourceId(124902), ComputeFrameTime().ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(124986), ComputeFrameRate().ToString(), (string)ResolveResourceId(125014), sourceWidth.ToString(), (string)ResolveResourceId(115682), sourceHeight.ToString(), (string)ResolveResourceId(123942), RightMarginX.ToString(), (string)ResolveResourceId(115682), RightMarginY.ToString(), (string)ResolveResourceId(125030), GetClientSize(LeftImage).Width.ToString(), (string)ResolveResourceId(115682), GetClientSize(LeftImage).Height.ToString(), (string)ResolveResourceId(124870), GetClientSize(RightImage).Width.ToString(), (string)ResolveResourceId(115682), GetClientSize(RightImage).Height.ToString() }));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RepaintPanels()
        {
            // Nothing is shown while a failed export has set NeedsRedraw or before a prepare step
            // has set BothImagesLoaded, so callers must set that state first.
            if (!BothImagesLoaded || NeedsRedraw || LeftImage == null || RightImage == null)
            {
                return;
            }

            bool leftVisible = IsLeftRegionVisible();
            bool rightVisible = IsRightRegionVisible();
            // When neither region is visible, the method returns before touching the host, so no
            // redraw suspend and resume takes place.
            if (!leftVisible && !rightVisible)
            {
                return;
            }

            bool redrawSuspended = false;
            // The host is the active host's panel when ActiveHost is set, and FallbackControl
            // otherwise; it may be null, in which case redraw is not suspended.
            object hostObject = ActiveHost != null ? GetHostPanel(ActiveHost) : FallbackControl;
            System.Windows.Forms.Control host = (System.Windows.Forms.Control)hostObject;
            try
            {
                if (host != null && IsControlHandleCreated(host))
                {
                    // Message 11 with a zero wParam suspends host redrawing; the flag records this
                    // so the finally block turns redrawing back on only if it was turned off.
                    SendMessage(GetControlWindowHandle(host), 11, System.IntPtr.Zero, System.IntPtr.Zero);
                    redrawSuspended = true;
                }

                SetControlVisible(LeftImage, leftVisible);
                SetControlVisible(RightImage, rightVisible);
                if (leftVisible)
                {
                    BringControlToFront(LeftImage);
                }

                if (rightVisible)
                {
                    BringControlToFront(RightImage);
                }

                // These two controls are brought to the front after the images, so they stay
                // stacked above whichever image controls are visible.
                BringControlToFront(FailureTarget);
                BringControlToFront(ReleaseTarget);
            }
            finally
            {
                if (redrawSuspended)
                {
                    // This runs in finally, so redrawing is turned back on and the host is
                    // invalidated with its children even when a step above throws.
                    SendMessage(GetControlWindowHandle(host), 11, new System.IntPtr(1), System.IntPtr.Zero);
                    InvalidateWithChildren(host, true);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StartRefreshTimer()
        {
            // An interval of 1 millisecond, the smallest value ConfigureRefreshTimer allows, makes
            // ProcessPendingItems run on nearly every message-loop pass.
            ConfigureRefreshTimer(1);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfigureRefreshTimer(int interval)
        {
            // The previous timer is passed through StopTimer and DisposeTimer before it is replaced, so only one
            // timer calls ProcessPendingItems.
            if (RefreshTimer != null)
            {
                StopTimer(RefreshTimer);
                DisposeTimer(RefreshTimer);
            }

            RefreshTimer = new System.Windows.Forms.Timer();
            // Intervals of zero or less are raised to 1, because a Forms timer does not accept an
            // interval below 1.
            SetTimerInterval(RefreshTimer, MaxInt(1, interval));
            AddTimerTickHandler(RefreshTimer, new EventHandler(ProcessPendingItems));
            StartTimer(RefreshTimer);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryPrepareImages()
        {
            // Preparation runs only once per cycle: it needs both controls, IsLocked, and
            // BothImagesLoaded still false.
            if (LeftImage == null || RightImage == null || BothImagesLoaded || !IsLocked)
            {
                return false;
            }

            bool leftVisible = IsLeftRegionVisible();
            bool rightVisible = IsRightRegionVisible();
            if (!leftVisible && !rightVisible)
            {
                return false;
            }

            if (!HasValidPreview())
            {
                return false;
            }

            // BothImagesLoaded is set before ArrangeBothPanels and RepaintPanels, because
            // RepaintPanels returns at once without it. The rollbacks below clear it again.
            NeedsRedraw = false;
            BothImagesLoaded = true;
            ArrangeBothPanels();
            RepaintPanels();
            // A region that should be visible but whose control has no window handle yet cannot
            // take a frame, so the flag is rolled back and a later call can try again.
            if ((leftVisible && !IsControlHandleCreated(LeftImage)) || (rightVisible && !IsControlHandleCreated(RightImage)))
            {
                BothImagesLoaded = false;
                return false;
            }

            RenderFrame();
            RenderOverlay();
            // A true NeedsRedraw after rendering, which TryExportImage sets when it fails, hides
            // both images and repaints the placeholders in their place.
            if (NeedsRedraw)
            {
                BothImagesLoaded = false;
                if (LeftImage != null)
                {
                    SetControlVisible(LeftImage, false);
                }

                if (RightImage != null)
                {
                    SetControlVisible(RightImage, false);
                }

                InvalidateControl(LeftPlaceholder);
                InvalidateControl(RightPlaceholder);
                return false;
            }

            // Each side invalidates whichever control is now on screen, the image if it is visible
            // and its placeholder if not.
            if (IsControlVisible(LeftImage))
            {
                InvalidateControl(LeftImage);
            }

            if (IsControlVisible(RightImage))
            {
                InvalidateControl(RightImage);
            }

            if (!IsControlVisible(LeftImage))
            {
                InvalidateControl(LeftPlaceholder);
            }

            if (!IsControlVisible(RightImage))
            {
                InvalidateControl(RightPlaceholder);
            }

            WriteLogEntry(ConcatFour(ResolveResourceId(125060), IsControlVisible(LeftImage) ? ConcatThree(GetClientSize(LeftImage).Width.ToString(), ResolveResourceId(115682), GetClientSize(LeftImage).Height.ToString()) : ResolveResourceId(125164), ResolveResourceId(124870), IsControlVisible(RightImage) ? ConcatThree(GetClientSize(RightImage).Width.ToString(), ResolveResourceId(115682), GetClientSize(RightImage).Height.ToString()) : ResolveResourceId(125164)));
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasValidPreview()
        {
            // Both placeholders must be larger than 1×1 pixels. For example, a placeholder of
            // 1×500 fails, which keeps preparation off collapsed panels.
            if (LeftImage == null || RightImage == null || LeftPlaceholder == null || RightPlaceholder == null)
            {
                return false;
            }

            System.Drawing.Size size = GetClientSize(LeftPlaceholder);
            if (size.Width <= 1 || size.Height <= 1)
            {
                return false;
            }

            size = GetClientSize(RightPlaceholder);
            return size.Width > 1 && size.Height > 1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetViewState(bool redraw, bool clearBusy = true)
        {
            // The state is logged only when a busy cycle is actually being cleared. With clearBusy
            // false, isBusy is left as it is.
            if (isBusy && clearBusy)
            {
                WriteLogEntry(ConcatFour(ResolveResourceId(125180), BothImagesLoaded ? ResolveResourceId(124864) : ResolveResourceId(124858), ResolveResourceId(125256), NeedsRedraw ? ResolveResourceId(124864) : ResolveResourceId(124858)));
            }

            if (clearBusy)
            {
                isBusy = false;
            }

            BothImagesLoaded = false;
            if (redraw)
            {
                // The frame and overlay are rendered first, and then both placeholders are
                // invalidated and updated.
                RenderFrame();
                RenderOverlay();
                InvalidateControl(LeftPlaceholder);
                InvalidateControl(RightPlaceholder);
                UpdateControl(LeftPlaceholder);
                UpdateControl(RightPlaceholder);
            }

            // Both image controls are hidden in every case, so after a reset the placeholders are
            // what shows.
            if (LeftImage != null)
            {
                SetControlVisible(LeftImage, false);
            }

            if (RightImage != null)
            {
                SetControlVisible(RightImage, false);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LogSyncState()
        {
            if (isBusy)
            {
                WriteLogEntry(ConcatFour(ResolveResourceId(125276), BothImagesLoaded ? ResolveResourceId(124864) : ResolveResourceId(124858), ResolveResourceId(125256), NeedsRedraw ? ResolveResourceId(124864) : ResolveResourceId(124858)));
            }

            isBusy = false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ArrangeBothPanels()
        {
            LayoutPanels(true, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LayoutPanels(bool left, bool right)
        {
            if (left)
            {
                // The left side is scaled from sourceWidth, sourceHeight and zoomFactor, and the
                // right side from RightMarginX, RightMarginY and RightZoom. The returned rectangle
                // is discarded here; only the control bounds change.
                ComputeImageBounds((ScrollablePanels.FlickerFreePanel)LeftPlaceholder, (System.Windows.Forms.Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor);
            }

            if (right)
            {
                ComputeImageBounds((ScrollablePanels.FlickerFreePanel)RightPlaceholder, (System.Windows.Forms.Panel)RightImage, RightMarginX, RightMarginY, RightZoom);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Drawing.RectangleF ComputeImageBounds(ScrollablePanels.FlickerFreePanel panel, System.Windows.Forms.Panel target, int width, int height, float zoom)
        {
            if (target == null)
            {
                return System.Drawing.RectangleF.Empty;
            }

            System.Drawing.Rectangle viewport = GetClientBounds(panel);
            // Each scaled side is truncated to an int and kept at least 1. For example, 400×300 at
            // zoom 1.5 gives 600×450, and 3 at zoom 0.1 gives 1.
            int scaledWidth = MaxInt(1, (int)(width * zoom));
            int scaledHeight = MaxInt(1, (int)(height * zoom));
            // A dimension that fits is centred. For example, a viewport 800 wide with a scaled
            // width of 600 gives left (800−600)/2 = 100. A dimension that does not fit takes the
            // panel's scroll position instead.
            int left = viewport.Width < scaledWidth ? GetScrollPosition(panel).X : (viewport.Width - scaledWidth) / 2;
            int top = viewport.Height < scaledHeight ? GetScrollPosition(panel).Y : (viewport.Height - scaledHeight) / 2;
            System.Drawing.Rectangle imageRect = new System.Drawing.Rectangle(left, top, scaledWidth, scaledHeight);

            System.Drawing.Rectangle visible = viewport;
            if (visible.IsEmpty)
            {
                // An empty client rectangle is replaced by a 1×1 rectangle, so the target never
                // gets zero-size bounds.
                visible = new System.Drawing.Rectangle(0, 0, 1, 1);
            }

            // The target sits over the placeholder's client area, positioned from the panel's Left
            // and Top plus the client offset.
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(GetControlLeft(panel) + visible.X, GetControlTop(panel) + visible.Y, visible.Width, visible.Height);
            // The target is only moved when RectanglesDiffer reports a difference, which avoids repeated layout
            // work for identical bounds.
            if (RectanglesDiffer(GetControlBounds(target), bounds))
            {
                SetControlBounds(target, bounds);
            }

            // The result is moved into the target's coordinates by subtracting the visible origin,
            // and this is the destination rectangle TryExportImage draws into.
            return new System.Drawing.RectangleF(imageRect.X - visible.X, imageRect.Y - visible.Y, imageRect.Width, imageRect.Height);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryExportImage(byte[] data, App.Docking5.AnimatedImagePanel.DeviceState state, ScrollablePanels.FlickerFreePanel panel, System.Windows.Forms.Panel target, int width, int height, float zoom, string mode)
        {
            // Nothing is drawn until preparation succeeds or after a failure has set NeedsRedraw;
            // only a new prepare cycle clears it.
            if (!BothImagesLoaded || NeedsRedraw || target == null)
            {
                return false;
            }

            System.Drawing.RectangleF destination = ComputeImageBounds(panel, target, width, height, zoom);
            // The panel's background colour, as an ARGB value, is passed as the fill for the area
            // around the image.
            uint pitch = ToArgbValue(GetBackgroundColor(panel));
            uint filter = 0u;
            // The zoom range picks the filter value. Below 0.25 it is 6, from 0.25 up to below 0.5
            // it is 4, and everything else, including zero or negative zoom, is 0.
            if (zoom > 0f && zoom < 0.25f)
            {
                filter = 6u;
            }
            else if (zoom >= 0.25f && zoom < 0.5f)
            {
                filter = 4u;
            }

            // Because && binds tighter than ||, ShowGuides matters only for the second mode. The
            // first mode matches on its own.
            ImageProcessing.ImageAdjustments adjustments = ResolveTarget(AreStringsEqual(mode, ResolveResourceId(124118)) || AreStringsEqual(mode, ResolveResourceId(125376)) && ShowGuides);
            App.Layout.FrameLayout layout = ResolveLayout(mode);
            string error;
            // The interop call draws into the target's window handle at the target's client size,
            // each side at least 1. Its boolean argument is true when the image is shrunk, that
            // is, when zoom is below 1.
            if (PixelScope2.PixelScopeInterop.ProcessYuvToSurfaceWithOptions(data, state, GetControlWindowHandle(target), MaxInt(1, GetClientSize(target).Width), MaxInt(1, GetClientSize(target).Height), destination, out error, zoom < 1f, pitch, filter, GetPrimaryExtent(layout), adjustments, null, GetOrientation(layout), GetHasTransparency(layout), GetIsInterlaced(layout), 0u))
            {
                LogMessage(mode);
                return true;
            }

            WriteLogEntry(ConcatStrings(new string[] { (string)ResolveResourceId(125394), mode, (string)ResolveResourceId(125474), error, (string)ResolveResourceId(125492), GetClientSize(target).Width.ToString(), (string)ResolveResourceId(115682), GetClientSize(target).Height.ToString(), (string)ResolveResourceId(125514), destination.X.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(7648), destination.Y.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(7648), destination.Width.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(115682), destination.Height.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(125530), zoom.ToString((string)ResolveResourceId(125546)) }));
            // A failed draw sets NeedsRedraw, which blocks RepaintPanels and later exports.
            // ResetViewState(false, false) then hides the images without rendering and leaves
            // isBusy as it is.
            NeedsRedraw = true;
            ResetViewState(false, false);
            return false;
        }
    }
}

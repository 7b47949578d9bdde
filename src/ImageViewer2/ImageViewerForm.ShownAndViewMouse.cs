/*
 * Handles the viewer form's lifecycle and mouse panning for two side-by-side scrollable panels,
 * one showing the source image and one the loaded image. OnShown centers both panels, draws the
 * view and starts the refresh timer, while ReleaseView stops that timer and drops every image and
 * layer. Mouse down records the starting scroll offsets, mouse move pans from those offsets, and
 * mouse up ends the drag and flushes the refreshes queued meanwhile. The drag fields isSelecting,
 * dragActive, dragStart, selectionStart and selectionEnd are shared by the three mouse handlers
 * and are only meaningful between a down and an up.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ScrollablePanels;

namespace ImageViewer2
{
    /// <summary>Reprezentuje okno z obrazem, powiększanym przy pomocy pionowego i poziomego paska przewijania.</summary>
    /// <version>26.05.2025</version>
    public partial class ImageViewerForm : Form
    {
        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseView()
        {
            // The isMinimized flag makes a second call a no-op until something clears it again, so
            // resources are never disposed twice.
            if (isMinimized)
            {
                return;
            }
            isMinimized = true;

            // The timer is stopped and disposed before any image is released, so no further ticks
            // arrive while the bitmaps below are torn down.
            if (RefreshTimer != null)
            {
                StopTimer(RefreshTimer);
                DisposeTimer(RefreshTimer);
                RefreshTimer = null;
            }
            isLoading = false;
            ReleaseOverlay();

            if (lastInput != null)
            {
                DisposeObject(lastInput);
                lastInput = null;
            }
            if (baseLayer != null)
            {
                DisposeObject(baseLayer);
                baseLayer = null;
            }
            if (lastInputMark != null)
            {
                DisposeObject(lastInputMark);
                lastInputMark = null;
            }
            if (activeSource != null)
            {
                DisposeObject(activeSource);
                activeSource = null;
            }

            sourceImage = null;
            loadedImage = null;
            cachedThumbnail = null;

            // These four bitmaps are disposed and then nulled, whereas cursorLayer and hintLayer
            // further down are only set to null here.
            if (leftLayer != null)
            {
                DisposeImage(leftLayer);
            }
            if (overlayWorkingBitmap != null)
            {
                DisposeImage(overlayWorkingBitmap);
            }
            if (frameBitmapA != null)
            {
                DisposeImage(frameBitmapA);
            }
            if (frameBitmapB != null)
            {
                DisposeImage(frameBitmapB);
            }

            leftLayer = null;
            overlayWorkingBitmap = null;
            frameBitmapA = null;
            frameBitmapB = null;
            cursorLayer = null;
            hintLayer = null;

            ResetViewState(false, true);
        }

        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnShown(EventArgs e)
        {
            activeInstance = this;
            base.OnShown(e);
            CenterScrollPositions();
            UpdateView();
            StartRefreshTimer();
        }

        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnActivated(EventArgs e)
        {
            activeInstance = this;
            base.OnActivated(e);
        }

        /// <version>06.07.2025</version> 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateContentSizes()
        {
            // A null image keeps the previously stored dimensions, so the panel sizes fall back to
            // the last known values instead of zero.
            if (sourceImage != null)
            {
                sourceWidth = GetImageWidth(sourceImage);
                sourceHeight = GetImageHeight(sourceImage);
            }
            if (loadedImage != null)
            {
                RightMarginX = GetImageWidth(loadedImage);
                RightMarginY = GetImageHeight(loadedImage);
            }
            // Scaled sizes are truncated, not rounded: 333 pixels at zoom 0.5 gives 166.5, which
            // becomes 166.
            SetContentSize(LeftPlaceholder, new Size((int)(sourceWidth * zoomFactor), (int)(sourceHeight * zoomFactor)));
            SetContentSize(RightPlaceholder, new Size((int)(RightMarginX * RightZoom), (int)(RightMarginY * RightZoom)));
        }

        /// <version>12.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CenterScrollPositions()
        {
            // Each axis is centered only when the zoomed content is larger than the viewport;
            // otherwise the current scroll value is kept.
            Rectangle viewport = new Rectangle(new Point(0, 0), GetClientSize(LeftPlaceholder));
            Point position = GetScrollPosition(LeftPlaceholder);
            int width = (int)(sourceWidth * zoomFactor);
            int height = (int)(sourceHeight * zoomFactor);
            if (viewport.Width < width)
            {
                // Subtraction binds tighter than the shift, so this is (width - viewport.Width) /
                // 2; content 2000 wide in an 800-wide viewport scrolls to 600.
                position.X = width - viewport.Width >> 1;
            }
            if (viewport.Height < height)
            {
                position.Y = height - viewport.Height >> 1;
            }
            SetScrollPosition(LeftPlaceholder, position);

            viewport = new Rectangle(new Point(0, 0), GetClientSize(RightPlaceholder));
            position = GetScrollPosition(RightPlaceholder);
            width = (int)(RightMarginX * RightZoom);
            height = (int)(RightMarginY * RightZoom);
            if (viewport.Width < width)
            {
                position.X = width - viewport.Width >> 1;
            }
            if (viewport.Height < height)
            {
                position.Y = height - viewport.Height >> 1;
            }
            SetScrollPosition(RightPlaceholder, position);
        }

        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPanelLayout(FlickerFreePanel panel, Size size, Point position)
        {
            if (panel == null)
            {
                return;
            }
            // The panel is invalidated before the new content size and scroll position are
            // applied; a null panel is silently skipped.
            InvalidateControl(panel);
            SetContentSize(panel, size);
            SetScrollPosition(panel, position);
        }

        /// <summary>
        /// Sprawdza, czy kliknięto lewym przyciskiem myszy, przytrzymując klawisz Ctrl.
        /// </summary>
        /// <version>06.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsControlLeftClick(object e)
        {
            // A null argument yields false, and Ctrl is read from the current keyboard state
            // rather than from the event itself.
            return e != null && GetMouseButton(e) == MouseButtons.Left && (GetModifierKeys() & Keys.Control) == Keys.Control;
        }

        /// <version>12.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnZoomChanged(object sender, EventArgs e)
        {
            // Adding 0.5 before the cast rounds to the nearest percent: a zoom of 1.255 gives
            // 125.5 + 0.5 = 126.
            int percent = (int)(zoomFactor * 100f + 0.5);
            SetItemText(homeButton, ConcatTwo(percent.ToString(), ResolveResourceId(115902)));
            LayoutToolbar();
        }

        /// <version>12.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewMouseDown(object sender, MouseEventArgs e)
        {
            // No drag of either kind starts unless dragFirstActive is set; the same flag is
            // checked again on mouse up.
            if (!dragFirstActive)
            {
                return;
            }

            Point location;
            Point position;
            // A plain left click pans both panels together, so the starting offsets of both are
            // recorded here.
            if (GetMouseButton(e) == MouseButtons.Left && !IsControlLeftClick(e))
            {
                SetControlCursor(LeftPlaceholder, clipboardData);
                isSelecting = true;
                dragActive = true;
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out dragStart);
                ConvertToSecondaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out dragCurrent);
                position = GetScrollPosition(LeftPlaceholder);
                // The scroll position is negated before being stored, and mouse move compares
                // against the negated position in the same way, so both use the same positive
                // offset.
                selectionStart = new Point(-position.X, -position.Y);
                position = GetScrollPosition(RightPlaceholder);
                selectionEnd = new Point(-position.X, -position.Y);
            }
            else if (GetMouseButton(e) == MouseButtons.Right || IsControlLeftClick(e))
            {
                // A right click or Ctrl+left click pans only the left panel, so only its starting
                // offset is recorded and dragActive stays false.
                SetControlCursor(LeftPlaceholder, clipboardData);
                isSelecting = true;
                dragActive = false;
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out dragStart);
                position = GetScrollPosition(LeftPlaceholder);
                selectionStart = new Point(-position.X, -position.Y);
            }
        }

        /// <version>26.05.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewMouseMove(object sender, MouseEventArgs e)
        {
            if (!isSelecting)
            {
                return;
            }

            Point location;
            Point current;
            if (dragActive)
            {
                Rectangle primaryRect = GetClientBounds(LeftPlaceholder);
                int primaryWidth = (int)(sourceWidth * zoomFactor);
                int primaryHeight = (int)(sourceHeight * zoomFactor);
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out current);
                int shiftX = current.X - dragStart.X;
                int shiftY = current.Y - dragStart.Y;
                // The new offset is the start offset minus the mouse shift, clamped to at least 0
                // and at most content minus viewport. Example: start 100 and a drag 30 pixels
                // right gives 70.
                int primaryX = MinInt(primaryWidth - primaryRect.Width, MaxInt(-shiftX + selectionStart.X, 0));
                int primaryY = MinInt(primaryHeight - primaryRect.Height, MaxInt(-shiftY + selectionStart.Y, 0));

                Rectangle secondaryRect = GetClientBounds(RightPlaceholder);
                int secondaryWidth = (int)(RightMarginX * RightZoom);
                int secondaryHeight = (int)(RightMarginY * RightZoom);
                // The right panel moves by the same shift measured in the left panel's
                // coordinates, clamped to its own content and viewport sizes.
                int secondaryX = MinInt(secondaryWidth - secondaryRect.Width, MaxInt(-shiftX + selectionEnd.X, 0));
                int secondaryY = MinInt(secondaryHeight - secondaryRect.Height, MaxInt(-shiftY + selectionEnd.Y, 0));

                Point primaryPosition = GetScrollPosition(LeftPlaceholder);
                Point secondaryPosition = GetScrollPosition(RightPlaceholder);
                // Each panel is scrolled only when its target differs from its current offset, so
                // repeated moves at the same spot cause no redraw.
                bool primaryChanged = primaryX != -primaryPosition.X || primaryY != -primaryPosition.Y;
                bool secondaryChanged = secondaryX != -secondaryPosition.X || secondaryY != -secondaryPosition.Y;

                if (primaryChanged)
                {
                    SetScrollPosition(LeftPlaceholder, new Point(primaryX, primaryY));
                }
                if (secondaryChanged)
                {
                    SetScrollPosition(RightPlaceholder, new Point(secondaryX, secondaryY));
                }
                if (primaryChanged || secondaryChanged)
                {
                    // The refresh is only scheduled here; mouse up runs ProcessRefreshQueue to
                    // apply what has piled up.
                    ScheduleRefresh(true, true);
                }
            }
            else
            {
                Rectangle viewRect = GetClientBounds(LeftPlaceholder);
                int width = (int)(sourceWidth * zoomFactor);
                int height = (int)(sourceHeight * zoomFactor);
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out current);
                // The same clamping as in the two-panel branch, applied to the left panel alone.
                int x = MinInt(width - viewRect.Width, MaxInt(-(current.X - dragStart.X) + selectionStart.X, 0));
                int y = MinInt(height - viewRect.Height, MaxInt(-(current.Y - dragStart.Y) + selectionStart.Y, 0));

                Point position = GetScrollPosition(LeftPlaceholder);
                if (x != -position.X || y != -position.Y)
                {
                    SetScrollPosition(LeftPlaceholder, new Point(x, y));
                    ScheduleRefresh(true, false);
                }
            }
        }

        /// <version>06.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewMouseUp(object sender, MouseEventArgs e)
        {
            // A button released without a drag started in mouse down, or while dragFirstActive is
            // off, leaves the cursor and the state untouched.
            bool wasDragging = isSelecting && dragFirstActive;
            if (wasDragging)
            {
                SetControlCursor(LeftPlaceholder, historyCursor);
                isSelecting = false;
                dragActive = false;
                ProcessRefreshQueue();
            }
        }
    }
}

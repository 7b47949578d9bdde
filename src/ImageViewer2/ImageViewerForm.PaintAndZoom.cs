/*
 * Implements synchronized zoom, painting and pointer mapping for two scrollable image panels. A
 * wheel delta handled by HandleMouseMove picks the next entry of zoomSteps, maps the pointer to a
 * source pixel through ConvertToPrimaryPoint or ConvertToSecondaryPoint, and scrolls both panels
 * so that pixel stays under the pointer. PaintPrimary and PaintSecondary place each bitmap with
 * the same offset rules the converters use: centered when smaller than the panel, shifted by the
 * scroll position otherwise. Drawing and hit-testing therefore have to change together.
 * HandleMouseDown starts a selection or a pan by recording screen points and scroll offsets in
 * shared drag fields.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer2
{
    /// <summary>
    /// Form that displays and compares two images side by side
    /// </summary>
    public partial class ImageViewerForm : Form
    {
        /// <summary>
        /// Zoom both views one step around the point under the mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            var steps = (float[])zoomSteps;
            var leftPanel = (ScrollableControl)LeftPlaceholder;
            var rightPanel = (ScrollableControl)RightPlaceholder;
            // Events from LeftPlaceholder or Panel1 of FallbackControl use the left view's
            // geometry; events from any other sender are mapped through the right view's geometry.
            var isPrimary = sender == LeftPlaceholder || sender == ((SplitContainer)FallbackControl).Panel1;

            Point imagePoint;
            Point snapped;
            // imagePoint receives the source pixel under the pointer, and the scroll math below is
            // built around that pixel.
            if (isPrimary)
            {
                ConvertToPrimaryPoint(new Point(e.X, e.Y), out imagePoint, out snapped);
            }
            else
            {
                ConvertToSecondaryPoint(new Point(e.X, e.Y), out imagePoint, out snapped);
            }

            float zoom;
            if (e.Delta > 0)
            {
                // A positive delta moves one step up and stays on the last step once it is
                // reached.
                zoomIndex = zoomIndex + 1 > steps.Length - 1 ? steps.Length - 1 : zoomIndex + 1;
                zoom = steps[zoomIndex];
            }
            else
            {
                // The index drops only when the current zoom is not above the current step. With
                // steps {0.5, 1, 2}, index 1 and zoomFactor 1.5, the first downward notch snaps to
                // 1 instead of 0.5.
                if (zoomFactor <= steps[zoomIndex])
                {
                    zoomIndex = zoomIndex - 1 < 0 ? 0 : zoomIndex - 1;
                }

                zoom = steps[zoomIndex];
            }

            if (!(zoom <= steps[steps.Length - 1]))
            {
                return;
            }

            // The panel that received the event uses the raw pointer position. The other panel
            // clamps it into its own client area, so X 900 in a right panel 640 wide becomes 639.
            var primaryX = isPrimary ? e.X : MinInt(MaxInt(0, e.X), leftPanel.ClientSize.Width - 1);
            var primaryY = isPrimary ? e.Y : MinInt(MaxInt(0, e.Y), leftPanel.ClientSize.Height - 1);
            var secondaryX = isPrimary ? MinInt(MaxInt(0, e.X), rightPanel.ClientSize.Width - 1) : e.X;
            var secondaryY = isPrimary ? MinInt(MaxInt(0, e.Y), rightPanel.ClientSize.Height - 1) : e.Y;

            // This scroll puts the image point back under the pointer: pixel 100 at zoom 2 with
            // the pointer at X 50 gives a scroll of 200 - 50 = 150.
            var leftScrollX = (int)Math.Round(imagePoint.X * zoom - primaryX);
            var leftScrollY = (int)Math.Round(imagePoint.Y * zoom - primaryY);
            // The largest scroll is the zoomed image size minus the viewport, and it is never
            // below zero. The clamps that follow keep the target inside that range.
            var leftMaxX = MaxInt(0, (int)(sourceWidth * zoom) - leftPanel.ClientSize.Width);
            var leftMaxY = MaxInt(0, (int)(sourceHeight * zoom) - leftPanel.ClientSize.Height);
            leftScrollX = MinInt(MaxInt(0, leftScrollX), leftMaxX);
            leftScrollY = MinInt(MaxInt(0, leftScrollY), leftMaxY);
            zoomFactor = zoom;

            var rightScrollX = (int)Math.Round(imagePoint.X * zoom - secondaryX);
            var rightScrollY = (int)Math.Round(imagePoint.Y * zoom - secondaryY);
            // The right view sizes its image from RightMarginX and RightMarginY, matching
            // PaintSecondary and ConvertToSecondaryPoint.
            var rightMaxX = MaxInt(0, (int)(RightMarginX * zoom) - rightPanel.ClientSize.Width);
            var rightMaxY = MaxInt(0, (int)(RightMarginY * zoom) - rightPanel.ClientSize.Height);
            rightScrollX = MinInt(MaxInt(0, rightScrollX), rightMaxX);
            rightScrollY = MinInt(MaxInt(0, rightScrollY), rightMaxY);
            RightZoom = zoom;

            InvalidateControl(LeftPlaceholder);
            // AutoScrollMinSize is set before AutoScrollPosition so the new scroll range already
            // exists when the position is applied and clamped. AutoScrollPosition takes positive
            // values here even though reading it returns negated ones.
            leftPanel.AutoScrollMinSize = new Size((int)(sourceWidth * zoomFactor), (int)(sourceHeight * zoomFactor));
            leftPanel.AutoScrollPosition = new Point(leftScrollX, leftScrollY);
            InvalidateControl(RightPlaceholder);
            rightPanel.AutoScrollMinSize = new Size((int)(RightMarginX * RightZoom), (int)(RightMarginY * RightZoom));
            rightPanel.AutoScrollPosition = new Point(rightScrollX, rightScrollY);

            // Listeners are notified with null event arguments after both views have been updated.
            if (zoomChanged != null)
            {
                zoomChanged(this, null);
            }

            // The combined refresh runs only when both images are loaded.
            if (BothImagesLoaded)
            {
                RefreshView();
            }

            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Resize the scroll areas to the zoomed image sizes
        /// </summary>
        private void ApplyLayout()
        {
            ((ScrollableControl)LeftPlaceholder).AutoScrollMinSize =
                new Size((int)(sourceWidth * zoomFactor), (int)(sourceHeight * zoomFactor));
            ((ScrollableControl)RightPlaceholder).AutoScrollMinSize =
                new Size((int)(RightMarginX * RightZoom), (int)(RightMarginY * RightZoom));
            // The scroll areas are resized from the stored zoom values before the view update and
            // the zoomChanged notification.
            UpdateView();
            if (zoomChanged != null)
            {
                zoomChanged(this, null);
            }
        }

        /// <summary>
        /// Draw the first image with its frame
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PaintPrimary(object sender, PaintEventArgs e)
        {
            // When both images are loaded and IsControlVisible reports LeftImage as visible, this
            // handler paints nothing.
            if (BothImagesLoaded && LeftImage != null && IsControlVisible(LeftImage))
            {
                return;
            }

            var panel = (ScrollableControl)LeftPlaceholder;
            // The panel is cleared before the null check, so a panel with no image shows only its
            // back color.
            e.Graphics.Clear(panel.BackColor);
            if (sourceImage == null)
            {
                return;
            }

            var graphics = e.Graphics;
            var client = panel.ClientRectangle;
            var pen = new Pen(Color.FromArgb(0, 0, 0));
            var width = (int)(sourceWidth * zoomFactor);
            var height = (int)(sourceHeight * zoomFactor);
            // A narrower image is centered: client 800 and width 600 give a left of 100. A wider
            // image starts at AutoScrollPosition.X, which is zero or negative.
            var left = client.Width < width ? panel.AutoScrollPosition.X : (client.Width - width) / 2;
            var top = client.Height < height ? panel.AutoScrollPosition.Y : (client.Height - height) / 2;
            // The frame is drawn one pixel outside the image on every side.
            graphics.DrawRectangle(pen, left - 1, top - 1, width + 1, height + 1);
            // Bilinear filtering smooths images shrunk below 1x. Nearest neighbor keeps enlarged
            // pixels as sharp blocks.
            graphics.InterpolationMode = zoomFactor < 1f
                ? InterpolationMode.Bilinear
                : InterpolationMode.NearestNeighbor;
            // Half pixel offset makes nearest-neighbor blocks line up with the rectangle passed to
            // DrawImage instead of shifting by half a pixel.
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage((Image)sourceImage, left, top, width, height);
            pen.Dispose();
        }

        /// <summary>
        /// Draw the second image with its frame
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PaintSecondary(object sender, PaintEventArgs e)
        {
            // Mirrors PaintPrimary, using RightImage, loadedImage and RightZoom.
            if (BothImagesLoaded && RightImage != null && IsControlVisible(RightImage))
            {
                return;
            }

            var panel = (ScrollableControl)RightPlaceholder;
            e.Graphics.Clear(panel.BackColor);
            if (loadedImage == null)
            {
                return;
            }

            var graphics = e.Graphics;
            var client = panel.ClientRectangle;
            var pen = new Pen(Color.FromArgb(0, 0, 0));
            // The right image's drawn size comes from RightMarginX and RightMarginY, not from the
            // bitmap's own dimensions.
            var width = (int)(RightMarginX * RightZoom);
            var height = (int)(RightMarginY * RightZoom);
            var left = client.Width < width ? panel.AutoScrollPosition.X : (client.Width - width) / 2;
            var top = client.Height < height ? panel.AutoScrollPosition.Y : (client.Height - height) / 2;
            graphics.DrawRectangle(pen, left - 1, top - 1, width + 1, height + 1);
            graphics.InterpolationMode = RightZoom < 1f
                ? InterpolationMode.Bilinear
                : InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage((Image)loadedImage, left, top, width, height);
            pen.Dispose();
        }

        /// <summary>
        /// Convert a point of the first view to image coordinates
        /// </summary>
        /// <param name="point"></param>
        /// <param name="imagePoint"></param>
        /// <param name="snappedPoint"></param>
        private void ConvertToPrimaryPoint(Point point, out Point imagePoint, out Point snappedPoint)
        {
            var panel = (ScrollableControl)LeftPlaceholder;
            var client = panel.ClientRectangle;
            var width = (int)(sourceWidth * zoomFactor);
            var height = (int)(sourceHeight * zoomFactor);
            var left = client.Width < width ? panel.AutoScrollPosition.X : (client.Width - width) / 2;
            var top = client.Height < height ? panel.AutoScrollPosition.Y : (client.Height - height) / 2;
            // The point is clamped to the drawn image and then divided by the zoom with
            // truncation. With zoom 2 and left 10, X 25 gives (25 - 10) / 2 = 7.
            var x = MinInt(MaxInt(left, point.X), left + width - 1);
            var y = MinInt(MaxInt(top, point.Y), top + height - 1);
            x = (int)((x - left) / zoomFactor);
            y = (int)((y - top) / zoomFactor);
            imagePoint = new Point(x, y);
            // The snapped point is that pixel's top-left corner converted to screen coordinates: 7
            // * 2 + 10 = 24 in the example above.
            snappedPoint = panel.PointToScreen(new Point((int)(x * zoomFactor + left), (int)(y * zoomFactor + top)));
        }

        /// <summary>
        /// Convert a point of the second view to image coordinates
        /// </summary>
        /// <param name="point"></param>
        /// <param name="imagePoint"></param>
        /// <param name="snappedPoint"></param>
        private void ConvertToSecondaryPoint(Point point, out Point imagePoint, out Point snappedPoint)
        {
            var panel = (ScrollableControl)RightPlaceholder;
            var client = panel.ClientRectangle;
            var width = (int)(RightMarginX * RightZoom);
            var height = (int)(RightMarginY * RightZoom);
            var left = client.Width < width ? panel.AutoScrollPosition.X : (client.Width - width) / 2;
            var top = client.Height < height ? panel.AutoScrollPosition.Y : (client.Height - height) / 2;
            var x = MinInt(MaxInt(left, point.X), left + width - 1);
            var y = MinInt(MaxInt(top, point.Y), top + height - 1);
            x = (int)((x - left) / RightZoom);
            y = (int)((y - top) / RightZoom);
            imagePoint = new Point(x, y);
            snappedPoint = panel.PointToScreen(new Point((int)(x * RightZoom + left), (int)(y * RightZoom + top)));
        }

        /// <summary>
        /// Start a selection with the left button or a pan otherwise
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMouseDown(object sender, MouseEventArgs e)
        {
            // Mouse-down does nothing while dragFirstActive is false.
            if (!dragFirstActive)
            {
                return;
            }

            var leftPanel = (ScrollableControl)LeftPlaceholder;
            var rightPanel = (ScrollableControl)RightPlaceholder;
            Point imagePoint;
            // A plain left click, which IsControlLeftClick does not report, starts a selection. It
            // records screen-snapped points from both views' geometry.
            if (e.Button == MouseButtons.Left && !IsControlLeftClick(e))
            {
                SetControlCursor(RightPlaceholder, clipboardData);
                isSelecting = true;
                dragActive = true;
                ConvertToPrimaryPoint(new Point(e.X, e.Y), out imagePoint, out dragStart);
                ConvertToSecondaryPoint(new Point(e.X, e.Y), out imagePoint, out dragCurrent);
                var leftScroll = leftPanel.AutoScrollPosition;
                var rightScroll = rightPanel.AutoScrollPosition;
                // AutoScrollPosition reads as negative values, so negating it stores the scroll
                // offsets as positive numbers.
                selectionStart = new Point(-leftScroll.X, -leftScroll.Y);
                selectionEnd = new Point(-rightScroll.X, -rightScroll.Y);
                return;
            }

            // Buttons other than right are ignored unless IsControlLeftClick accepts the event.
            if (e.Button != MouseButtons.Right && !IsControlLeftClick(e))
            {
                return;
            }

            SetControlCursor(RightPlaceholder, clipboardData);
            isSelecting = false;
            dragActive = true;
            // A pan records only the right view's snapped point and scroll offset, and isSelecting
            // stays false.
            ConvertToSecondaryPoint(new Point(e.X, e.Y), out imagePoint, out dragCurrent);
            var scroll = rightPanel.AutoScrollPosition;
            selectionEnd = new Point(-scroll.X, -scroll.Y);
        }
    }
}

/*
 * Supports a dockable image view: zooming around an anchor point, deciding whether the view is
 * showing, invalidating highlight areas, setting which context-menu items are visible and enabled,
 * and building 24x24 menu icons. LayoutTabStrip works out a new scroll offset that keeps the
 * anchored content point in place, stores Scale and ZoomIndex, applies the scroll, and then, if
 * asked, redraws and raises ImageChanged. UpdateButtonStates and HandleClosing both finish with
 * RefreshTooltips, which sets item images and text from dockHost2. Each icon builder returns a new
 * bitmap that the caller owns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : global::WeifenLuo.WinFormsUI.Docking.DockContent, global::WeifenLuo.WinFormsUI.Docking.IDockContentListImageProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutTabStrip(float zoom, int anchorX, int anchorY, bool notify)
        {
            float oldScale = Scale;
            float newScale = zoom;
            // Scale is read before it is overwritten, so the ratios below compare the new zoom
            // against the zoom currently on screen.
            Rectangle bounds = GetScaledBounds();
            int viewWidth = Math.Max(1, bounds.Width);
            int viewHeight = Math.Max(1, bounds.Height);
            Size baseSize = GetBaseSize();
            // fitWidth and fitHeight are the scales at which the base image exactly fills the view
            // on each axis.
            float fitWidth = (float)viewWidth / (float)baseSize.Width;
            float fitHeight = (float)viewHeight / (float)baseSize.Height;
            float ratioX;
            float ratioY;
            if (newScale > oldScale)
            {
                // When zooming in across the fit scale from below it, the ratio is measured from
                // the fit scale rather than the old scale. For example, old 0.5, fit 0.8 and new
                // 1.0 give ratioX = 1.0 / 0.8 = 1.25 instead of 2.0.
                ratioX = (newScale > fitWidth && fitWidth > oldScale) ? newScale / fitWidth : newScale / oldScale;
                ratioY = (newScale > fitHeight && fitHeight > oldScale) ? newScale / fitHeight : newScale / oldScale;
            }
            else
            {
                // When zooming out or keeping the same zoom, both axes use the plain new/old
                // ratio.
                ratioX = newScale / oldScale;
                ratioY = newScale / oldScale;
            }
            int maxX = Math.Max(0, viewWidth - 1);
            int maxY = Math.Max(0, viewHeight - 1);
            // The anchor is converted to view-local coordinates and clamped to 0..view-1, so an
            // anchor outside the view behaves like the nearest edge.
            int localX = Math.Min(Math.Max(0, anchorX - bounds.X), maxX);
            int localY = Math.Min(Math.Max(0, anchorY - bounds.Y), maxY);
            Point origin = ComputeOrigin();
            // The content point under the anchor is origin + local. After scaling it by the ratio,
            // subtracting local keeps it under the anchor. For example, origin.X 100, localX 50
            // and ratioX 2 give (150 * 2) - 50 = 250.
            int scrollX = (int)((origin.X + localX) * ratioX - localX);
            int scrollY = (int)((origin.Y + localY) * ratioY - localY);
            Size scaledSize = ScaleSize(newScale);
            Rectangle visible = GetBoundsForSize(scaledSize);
            int rangeX = scaledSize.Width - visible.Width;
            int rangeY = scaledSize.Height - visible.Height;
            // The offsets are clamped to 0..range. When the scaled content is smaller than the
            // visible area, the range is negative and the offset becomes 0.
            scrollX = Math.Min(Math.Max(0, scrollX), Math.Max(0, rangeX));
            scrollY = Math.Min(Math.Max(0, scrollY), Math.Max(0, rangeY));
            Scale = newScale;
            float[] zoomLevels = (float[])ZoomLevels;
            // A zoom at or above the last entry of ZoomLevels pins the index to that entry.
            // Otherwise UpdateZoomIndex picks the index from the Scale value just stored.
            if (newScale >= zoomLevels[zoomLevels.Length - 1])
            {
                ZoomIndex = zoomLevels.Length - 1;
            }
            else
            {
                UpdateZoomIndex();
            }
            // The scroll state is applied only after Scale is set, so it pairs the new scaled size
            // with the clamped offsets.
            ApplyScrollState(scaledSize, new Point(scrollX, scrollY));
            // With notify false, scale and scroll still change, but no redraw or ImageChanged
            // event happens.
            if (!notify)
            {
                return;
            }
            // The surface is redrawn only when no overlay is present. ImageChanged is raised
            // either way, with null event args.
            if (Overlay == null)
            {
                RedrawSurface(this);
            }
            if (ImageChanged != null)
            {
                ImageChanged(this, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CanDisplayContent()
        {
            // The view counts as displayed only if it is shown and not hidden, and is either
            // outside any host panel or is that panel's active content.
            if (!IsContentShown(this))
            {
                return false;
            }
            if (GetDockState(this) == DockState.Hidden)
            {
                return false;
            }
            if (GetHostPanel(this) == null)
            {
                return true;
            }
            return GetActiveContent(GetHostPanel(this)) == (object)this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawHighlight(Rectangle area)
        {
            // If an overlay or buffer exists, only the handles are refreshed and no region is
            // invalidated.
            if (Overlay != null || Buffer != null)
            {
                RefreshHandles();
                return;
            }
            Rectangle bounds;
            ComputeDrawBounds(area, out bounds);
            // Each side grows by 5 pixels, so a 20x10 area becomes a 30x20 invalidated region.
            bounds.Inflate(5, 5);
            InvalidateRegion(this, bounds);
            UpdateSurface(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateButtonStates(bool hasSelection)
        {
            // Items tied to a selection need both a tool whose code is nonzero and a selection.
            // curveSubscriber shows only without a selection.
            bool toolActive = GetToolCode(ActiveTool) != 0;
            bool selectionTool = toolActive & hasSelection;
            bool noSelection = !hasSelection;
            SetToolStripItemVisible(copyItem, selectionTool);
            SetToolStripItemVisible(curveBinding, selectionTool);
            SetToolStripItemVisible(curveSubscriber, noSelection);
            SetToolStripItemVisible(curveListener, toolActive);
            SetToolStripItemVisible(curveObserver, true);
            SetToolStripItemEnabled(copyItem, selectionTool);
            SetToolStripItemEnabled(curveBinding, selectionTool);
            SetToolStripItemEnabled(curveSubscriber, noSelection);
            SetToolStripItemEnabled(curveListener, toolActive);
            // Host-dependent items stay visible but are enabled only while dockHost2 is set.
            SetToolStripItemEnabled(curveObserver, dockHost2 != null);
            SetToolStripItemVisible(curveHelper, true);
            SetToolStripItemVisible(curveFilter, true);
            SetToolStripItemVisible(closeItem, true);
            SetToolStripItemVisible(curveMarker, true);
            SetToolStripItemVisible(curveLabel, true);
            SetToolStripItemVisible(curveNote, true);
            SetToolStripItemVisible(curveTag, true);
            SetToolStripItemEnabled(curveFilter, dockHost2 != null);
            SetToolStripItemEnabled(closeItem, dockHost2 != null);
            SetToolStripItemEnabled(curveMarker, dockHost2 != null);
            RefreshTooltips();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleClosing(object sender, CancelEventArgs e)
        {
            // When the menu was opened for some other content, the selection and tool items and
            // curveHelper are hidden, and the dock-related items stay visible. If the menu belongs
            // to this view, the visibility flags are left as they are.
            if (GetMenuSource(contextMenu) != (object)this)
            {
                SetToolStripItemVisible(copyItem, false);
                SetToolStripItemVisible(curveBinding, false);
                SetToolStripItemVisible(curveSubscriber, false);
                SetToolStripItemVisible(curveListener, false);
                SetToolStripItemVisible(curveObserver, true);
                SetToolStripItemVisible(curveHelper, false);
                SetToolStripItemVisible(curveFilter, true);
                SetToolStripItemVisible(closeItem, true);
                SetToolStripItemVisible(curveMarker, true);
                SetToolStripItemVisible(curveLabel, true);
                SetToolStripItemVisible(curveNote, true);
                SetToolStripItemVisible(curveTag, true);
                SetToolStripItemEnabled(curveFilter, dockHost2 != null);
                SetToolStripItemEnabled(closeItem, dockHost2 != null);
                SetToolStripItemEnabled(curveMarker, dockHost2 != null);
                SetToolStripItemEnabled(curveObserver, dockHost2 != null);
            }
            // The tooltips are refreshed whichever branch runs, so the images and texts always
            // reflect the current dockHost2.
            RefreshTooltips();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshTooltips()
        {
            // Each condition is false when there is no host, so DefaultOptions marks an item only
            // when the host reports that relationship.
            bool canDock = dockHost2 != null && CanDockBeside(dockHost2, this);
            bool related = dockHost2 != null && IsRelatedContent(dockHost2, this);
            SetToolStripItemImage(curveFilter, canDock ? DefaultOptions : null);
            SetToolStripItemImage(closeItem, related ? DefaultOptions : null);
            // curveMarker is enabled only while the host has a pending layout. This overrides the
            // plain non-null check that runs earlier in UpdateButtonStates.
            SetToolStripItemEnabled(curveMarker, dockHost2 != null && HasPendingLayout(dockHost2));
            // The localized format is filled with the host's target, or with an empty string when
            // there is no host.
            SetToolStripItemText(curveNote, FormatText(Localize(LookupString(193012)), dockHost2 == null ? "" : GetPrimaryTarget(dockHost2)));
            SetToolStripItemText(curveTag, FormatText(Localize(LookupString(193062)), dockHost2 == null ? "" : GetSecondaryTarget(dockHost2)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Image LoadDefaultIcon()
        {
            return (Image)CreateManager();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Image CreateScaledIcon()
        {
            // The source image is drawn into a 19x19 box at (2,2), leaving a 2-pixel margin at the
            // top-left and 3 pixels at the bottom-right. The source image is disposed once it has
            // been drawn.
            Bitmap bitmap = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear((Color)TransparentColor());
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (Image image = (Image)GetSecondaryImage())
                {
                    graphics.DrawImage(image, new Rectangle(2, 2, 19, 19));
                }
            }
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Image CreateCheckIcon()
        {
            Bitmap image = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                // The pen is 3 pixels wide with round caps and joins, and draws a mid-grey check
                // mark through three points.
                using (Pen pen = new Pen(Color.FromArgb(70, 70, 70), 3f))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.Clear((Color)TransparentColor());
                    SetPenStartCap(pen, LineCap.Round);
                    SetPenEndCap(pen, LineCap.Round);
                    SetPenLineJoin(pen, LineJoin.Round);
                    DrawPolyline(graphics, pen, new PointF[]
                    {
                        new PointF(6.5f, 12.5f),
                        new PointF(10.5f, 16.5f),
                        new PointF(18f, 7.5f)
                    });
                }
            }
            return image;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Image CreateMenuIcon()
        {
            // The pens and brushes share one grey colour: two opaque pens, a pen with alpha 150,
            // and fill brushes with alpha 96 and 44.
            Bitmap image = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            using (Pen pen = new Pen(Color.FromArgb(210, 210, 210), 1.65f))
            using (Pen pen2 = new Pen(Color.FromArgb(210, 210, 210), 1.25f))
            using (Pen pen3 = new Pen(Color.FromArgb(150, 210, 210, 210), 1.65f))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(96, 210, 210, 210)))
            using (SolidBrush brush2 = new SolidBrush(Color.FromArgb(44, 210, 210, 210)))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.Clear((Color)TransparentColor());
                // The offset and the 1.45 scaling are applied before any drawing, so every
                // coordinate below is in the transformed space rather than in raw pixels.
                OffsetGraphics(graphics, 0.5f, 0.5f);
                ScaleGraphics(graphics, 1.45f, 1.45f);
                SetPenStartCap(pen, LineCap.Flat);
                SetPenEndCap(pen, LineCap.Flat);
                SetPenLineJoin(pen, LineJoin.Miter);
                SetPenStartCap(pen2, LineCap.Flat);
                SetPenEndCap(pen2, LineCap.Flat);
                SetPenStartCap(pen3, LineCap.Flat);
                SetPenEndCap(pen3, LineCap.Flat);
                SetPenLineJoin(pen3, LineJoin.Miter);
                // The frame runs from x 2.3 to 13.7 and is split by a vertical line at x 8, giving
                // two halves. Each half gets a translucent box and a diagonal stroke, and the
                // right half uses fainter colours.
                RectangleF rectFrame = new RectangleF(2.3f, 3.1f, 11.4f, 9.8f);
                DrawOutlineRect(graphics, pen, rectFrame.X, rectFrame.Y, rectFrame.Width, rectFrame.Height);
                DrawSegment(graphics, pen2, 8f, 3.2f, 8f, 12.8f);
                FillBox(graphics, brush, 3.8f, 7.2f, 2.6f, 3.6f);
                DrawSegment(graphics, pen, 3.9f, 10.8f, 6.5f, 5.3f);
                FillBox(graphics, brush2, 9.6f, 7.2f, 2.6f, 3.6f);
                DrawSegment(graphics, pen3, 9.7f, 10.8f, 12.3f, 5.3f);
            }
            return image;
        }
    }
}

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
            // A second call returns here, so closing the window more than once frees nothing
            // twice.
            if (fdm)
            {
                return;
            }
            fdm = true;

            if (fdt != null)
            {
                // The split is detached before it is disposed and the field cleared, so no later
                // call reaches a disposed split.
                DetachSplit(fdt);
                DisposeSplit(fdt);
                fdt = null;
            }
            fdu = false;
            ReleaseOverlay();

            if (fbh != null)
            {
                DisposeObject(fbh);
                fbh = null;
            }
            if (fbi != null)
            {
                DisposeObject(fbi);
                fbi = null;
            }
            if (fbj != null)
            {
                DisposeObject(fbj);
                fbj = null;
            }
            if (fbk != null)
            {
                DisposeObject(fbk);
                fbk = null;
            }

            // These references are only dropped, not disposed.
            faa = null;
            fab = null;
            fac = null;

            if (fbn != null)
            {
                DisposeImage(fbn);
            }
            if (fbo != null)
            {
                DisposeImage(fbo);
            }
            if (fbp != null)
            {
                DisposeImage(fbp);
            }
            if (fbq != null)
            {
                DisposeImage(fbq);
            }

            // The fields are cleared only after all four images are disposed, so each non-null
            // image is disposed exactly once.
            fbn = null;
            fbo = null;
            fbp = null;
            fbq = null;
            fbl = null;
            fbm = null;

            // Runs last, once every image and object has been released and set to null.
            ResetViewState(false, true);
        }

        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnShown(EventArgs e)
        {
            // The form is recorded as current both when first shown and on every later activation.
            fdv = this;
            CallBaseOnShown(this, e);
            // Centring needs the client sizes, which are final only once the window is shown;
            // UpdateView runs after, on the centred positions.
            CenterScrollPositions();
            UpdateView();
            StartRefreshTimer();
        }

        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnActivated(EventArgs e)
        {
            fdv = this;
            CallBaseOnActivated(this, e);
        }

        /// <version>06.07.2025</version> 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateContentSizes()
        {
            // With no image, the previous width and height are kept, so the content size still
            // reflects the last image.
            if (faa != null)
            {
                fad = GetImageWidth(faa);
                fae = GetImageHeight(faa);
            }
            if (fab != null)
            {
                faf = GetImageWidth(fab);
                fag = GetImageHeight(fab);
            }
            // The cast truncates; an 801-pixel width at zoom 0.5 gives 400.
            SetContentSize(feh, new Size((int)(fad * fah), (int)(fae * fah)));
            SetContentSize(fei, new Size((int)(faf * fai), (int)(fag * fai)));
        }

        /// <version>12.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CenterScrollPositions()
        {
            Rectangle viewport = new Rectangle(new Point(0, 0), GetClientSize(feh));
            Point position = GetScrollPosition(feh);
            int width = (int)(fad * fah);
            int height = (int)(fae * fah);
            if (viewport.Width < width)
            {
                // The shift binds more loosely than the subtraction, so this halves the excess:
                // content 1000 wide in a 600 viewport gives 200.
                position.X = width - viewport.Width >> 1;
            }
            // An axis whose content fits in the viewport keeps its current scroll position.
            if (viewport.Height < height)
            {
                position.Y = height - viewport.Height >> 1;
            }
            SetScrollPosition(feh, position);

            viewport = new Rectangle(new Point(0, 0), GetClientSize(fei));
            position = GetScrollPosition(fei);
            width = (int)(faf * fai);
            height = (int)(fag * fai);
            if (viewport.Width < width)
            {
                position.X = width - viewport.Width >> 1;
            }
            if (viewport.Height < height)
            {
                position.Y = height - viewport.Height >> 1;
            }
            SetScrollPosition(fei, position);
        }

        /// <version>23.10.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPanelLayout(FlickerFreePanel panel, Size size, Point position)
        {
            if (panel == null)
            {
                return;
            }
            // The panel is invalidated before the size and position change, so it repaints with
            // the new layout.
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
            return e != null && GetMouseButton(e) == MouseButtons.Left && (GetModifierKeys() & Keys.Control) == Keys.Control;
        }

        /// <version>12.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnZoomChanged(object sender, EventArgs e)
        {
            // Adding 0.5 rounds to the nearest percent: zoom 1.256 shows 126, 1.254 shows 125.
            int percent = (int)(fah * 100f + 0.5);
            SetItemText(fem, ConcatTwo(percent.ToString(), ResolveResourceId(115902)));
            LayoutToolbar();
        }

        /// <version>12.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewMouseDown(object sender, MouseEventArgs e)
        {
            if (!fal)
            {
                return;
            }

            Point location;
            Point position;
            // A plain left click drags both views; a right click or a pan click drags only the
            // main view.
            if (GetMouseButton(e) == MouseButtons.Left && !IsPanClick(e))
            {
                SetControlCursor(feh, faw);
                fam = true;
                fan = true;
                // Only the converted point of the grab is kept; location is overwritten and
                // unused.
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out faj);
                ConvertToSecondaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out fak);
                position = GetScrollPosition(feh);
                // Scroll positions are stored negated, as positive offsets, and compared the same
                // way in OnViewMouseMove.
                fao = new Point(-position.X, -position.Y);
                position = GetScrollPosition(fei);
                fap = new Point(-position.X, -position.Y);
            }
            else if (GetMouseButton(e) == MouseButtons.Right || IsPanClick(e))
            {
                SetControlCursor(feh, faw);
                fam = true;
                fan = false;
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out faj);
                position = GetScrollPosition(feh);
                fao = new Point(-position.X, -position.Y);
            }
        }

        /// <version>26.05.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewMouseMove(object sender, MouseEventArgs e)
        {
            if (!fam)
            {
                return;
            }

            Point location;
            Point current;
            if (fan)
            {
                Rectangle primaryRect = GetClientRectangle(feh);
                int primaryWidth = (int)(fad * fah);
                int primaryHeight = (int)(fae * fah);
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out current);
                int shiftX = current.X - faj.X;
                int shiftY = current.Y - faj.Y;
                // The new offset is the grab offset minus the mouse shift, floored at 0 and then
                // capped at content minus viewport, so the cap is applied last. Offset 100 with
                // the mouse moved 30 right gives 70.
                int primaryX = MinInt(primaryWidth - primaryRect.Width, MaxInt(-shiftX + fao.X, 0));
                int primaryY = MinInt(primaryHeight - primaryRect.Height, MaxInt(-shiftY + fao.Y, 0));

                Rectangle secondaryRect = GetClientRectangle(fei);
                int secondaryWidth = (int)(faf * fai);
                int secondaryHeight = (int)(fag * fai);
                // The main view's shift is applied to the companion view, so both move by the same
                // amount even at different zooms.
                int secondaryX = MinInt(secondaryWidth - secondaryRect.Width, MaxInt(-shiftX + fap.X, 0));
                int secondaryY = MinInt(secondaryHeight - secondaryRect.Height, MaxInt(-shiftY + fap.Y, 0));

                Point primaryPosition = GetScrollPosition(feh);
                Point secondaryPosition = GetScrollPosition(fei);
                // Positions are written only when they change, so a drag that hits the edge makes
                // no redundant scroll or refresh.
                bool primaryChanged = primaryX != -primaryPosition.X || primaryY != -primaryPosition.Y;
                bool secondaryChanged = secondaryX != -secondaryPosition.X || secondaryY != -secondaryPosition.Y;

                if (primaryChanged)
                {
                    SetScrollPosition(feh, new Point(primaryX, primaryY));
                }
                if (secondaryChanged)
                {
                    SetScrollPosition(fei, new Point(secondaryX, secondaryY));
                }
                if (primaryChanged || secondaryChanged)
                {
                    // The refresh is queued, not drawn at once; it is flushed on mouse up.
                    ScheduleRefresh(true, true);
                }
            }
            else
            {
                Rectangle viewRect = GetClientRectangle(feh);
                int width = (int)(fad * fah);
                int height = (int)(fae * fah);
                ConvertToPrimaryPoint(new Point(GetMouseX(e), GetMouseY(e)), out location, out current);
                int x = MinInt(width - viewRect.Width, MaxInt(-(current.X - faj.X) + fao.X, 0));
                int y = MinInt(height - viewRect.Height, MaxInt(-(current.Y - faj.Y) + fao.Y, 0));

                Point position = GetScrollPosition(feh);
                if (x != -position.X || y != -position.Y)
                {
                    SetScrollPosition(feh, new Point(x, y));
                    ScheduleRefresh(true, false);
                }
            }
        }

        /// <version>06.07.2025</version>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewMouseUp(object sender, MouseEventArgs e)
        {
            // The drag ends only if one was started while dragging was enabled.
            bool wasDragging = fam && fal;
            if (wasDragging)
            {
                SetControlCursor(feh, fav);
                fam = false;
                fan = false;
                // Processes refreshes queued during the drag so the final position is drawn.
                ProcessRefreshQueue();
            }
        }
    }
}

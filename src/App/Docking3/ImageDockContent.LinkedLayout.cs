/*
 * Keeps other image documents in the dock panel in step with this one's zoom and scroll position
 * while the host's preview is locked on this document. RefreshDocking sorts every other
 * ImageDockContent by CheckPending: the ones that pass are laid out and redrawn at once, and the
 * rest only raise pending flags, which a single ResetFlags call posted through PostAction picks up
 * later. ArrangeDocuments lays out exactly that second group. Scroll changes are wrapped in
 * WM_SETREDRAW off/on pairs, with isHeaderVisible forced true while the scroll state is changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// Space, Left and Right are consumed by returning true only when HasMultipleLayers is
        /// true, so these keys never reach the base handler in that state; otherwise every key
        /// falls through.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (HasMultipleLayers())
            {
                if (keyData == Keys.Space)
                {
                    AdvanceState();
                    return true;
                }
                if (keyData == Keys.Left)
                {
                    StepBackward();
                    return true;
                }
                if (keyData == Keys.Right)
                {
                    StepForward();
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void ResetLayoutFlag()
        {
            ((MainForm)dockHost2).IsPreviewVisible = true;
            UpdateDocumentStates(false);
        }

        /// <summary>
        /// Zero offsets with useOffsets false send every preview down the LayoutPart path, driven
        /// by relative coordinates.
        /// </summary>
        private void UpdateLayout(bool applyScale, bool applyPosition)
        {
            RefreshDocking(applyScale, applyPosition, 0, 0, false);
        }

        private void RefreshDocking(bool applyScale, bool applyPosition, int offsetX, int offsetY, bool useOffsets)
        {
            MainForm host = (MainForm)dockHost2;
            // Only the document that is the host's locked preview acts as the source; a call on
            // any other document changes nothing.
            if (!host.IsPreviewLocked)
                return;
            if (host.PreviewContent != (object)this)
                return;

            float scale = Scale;
            float relativeX = 0f;
            float relativeY = 0f;
            // The relative origin is needed only on the LayoutPart path; when both useOffsets and
            // applyScale are true, RedrawPart takes the raw offsets instead.
            if (!useOffsets || !applyScale)
                ConvertPointToRelative(out relativeX, out relativeY);

            // Both lists are rebuilt from the dock panel on each call, so they hold only documents
            // open right now.
            ClearContents(childPreviews);
            ClearContents(hiddenContents);

            foreach (DockContent content in ((DockPanel)host.dockPanel).Documents)
            {
                if (!(content is ImageDockContent))
                    continue;
                if (content == this)
                    continue;

                ImageDockContent document = (ImageDockContent)content;
                if (CheckPending(document))
                    childPreviews.Add(document);
                else
                    hiddenContents.Add(document);
            }

            for (int index = 0; index < ContentCount(childPreviews); index++)
            {
                ImageDockContent preview = childPreviews[index];
                if (useOffsets & applyScale)
                    RedrawPart(preview, scale, offsetX, offsetY, false);
                else
                    LayoutPart(preview, scale, relativeX, relativeY, applyScale, applyPosition, false);
            }

            // A second pass runs after every preview has its new scale, so redraws and
            // ImageChanged (raised with null args, only when scale was applied) see the finished
            // layout.
            for (int index = 0; index < ContentCount(childPreviews); index++)
            {
                ImageDockContent preview = childPreviews[index];
                if (preview.Overlay == null)
                {
                    InvalidateControl(preview);
                    UpdateControl(preview);
                }
                if (applyScale && preview.ImageChanged != null)
                    preview.ImageChanged(preview, null);
            }

            // With no deferred documents there is nothing left to do later, so all three pending
            // flags are cleared.
            if (ContentCount(hiddenContents) == 0)
            {
                IsAutoHideActive = false;
                IsLocked2 = false;
                isLayoutPending = false;
                return;
            }

            // The flags are merged with |=, so a scale request recorded by an earlier call
            // survives a position-only call; no deferred call is posted on this branch.
            if (IsLocked & applyPosition)
            {
                IsAutoHideActive = true;
                IsLocked2 |= applyScale;
                isLayoutPending |= applyPosition;
                return;
            }

            ScheduleRefresh(applyScale, applyPosition);
        }

        /// <summary>
        /// Lays out only the documents for which CheckPending is false, which RefreshDocking puts
        /// in hiddenContents, without the redraw pass or ImageChanged.
        /// </summary>
        private void ArrangeDocuments(bool applyScale, bool applyPosition)
        {
            MainForm host = (MainForm)dockHost2;
            if (!host.IsPreviewLocked)
                return;
            if (host.PreviewContent != (object)this)
                return;

            float scale = Scale;
            float relativeX;
            float relativeY;
            ConvertPointToRelative(out relativeX, out relativeY);

            foreach (DockContent content in ((DockPanel)host.dockPanel).Documents)
            {
                if (!(content is ImageDockContent))
                    continue;
                if (content == this)
                    continue;

                ImageDockContent document = (ImageDockContent)content;
                if (CheckPending(document))
                    continue;

                LayoutPart(document, scale, relativeX, relativeY, applyScale, applyPosition, false);
            }
        }

        private void ScheduleRefresh(bool applyScale, bool applyPosition)
        {
            IsAutoHideActive = true;
            IsLocked2 |= applyScale;
            isLayoutPending |= applyPosition;
            // isInitialized keeps a single ResetFlags posted: while it stays true, later calls
            // only merge their flags into the pending ones.
            if (isInitialized)
                return;

            isInitialized = true;
            PostAction(this, new Action(ResetFlags));
        }

        /// <summary>
        /// isInitialized is left unchanged here.
        /// </summary>
        public void ClearPendingFlags()
        {
            IsAutoHideActive = false;
            IsLocked2 = false;
            isLayoutPending = false;
        }

        public void SyncFloatLocation()
        {
            if (IsControlDisposed(this))
                return;

            // The origin is read before the scroll position is zeroed, clamped against the scaled
            // size and kept in cachedLocation; isAutoHide then makes ApplyLocation update that
            // cache instead of scrolling.
            Point origin = ComputeOrigin();
            isAutoHide = true;
            cachedLocation = ClampLocation(origin, ScaleSize(Scale));

            bool wasHeaderVisible = isHeaderVisible;
            try
            {
                isHeaderVisible = true;
                SetAutoScrollMinSize(this, Size.Empty);
                SetAutoScrollPosition(this, Point.Empty);
                UpdateScrollBars();
            }
            finally
            {
                isHeaderVisible = wasHeaderVisible;
            }
        }

        /// <summary>
        /// In isAutoHide mode only cachedLocation moves; otherwise the control scrolls directly
        /// with redraw turned off.
        /// </summary>
        private void ApplyLocation(Point location)
        {
            if (isAutoHide)
            {
                cachedLocation = ClampLocation(location, ScaleSize(Scale));
                ProcessLayoutQueue();
                RaiseRefreshRequested();
                return;
            }

            // IsDockable has a side effect: when all its checks pass it has already turned redraw
            // off, and its result tells SetRedraw whether to turn it back on.
            bool redrawSuspended = IsDockable();
            try
            {
                isHeaderVisible = true;
                SetAutoScrollPosition(this, location);
                ProcessLayoutQueue();
                UpdateScrollBars();
            }
            finally
            {
                // isHeaderVisible ends false here rather than returning to its earlier value.
                isHeaderVisible = false;
                SetRedraw(redrawSuspended);
            }
            RaiseRefreshRequested();
        }

        /// <summary>
        /// Redraw is turned off only when Buffer, a live Source with content, and a window handle
        /// all exist; any failed check returns false before the message is sent.
        /// </summary>
        private bool IsDockable()
        {
            if (Buffer == null)
                return false;
            if (Source == null)
                return false;
            if (IsDisposedObject(Source))
                return false;
            if (!HasContent(Source))
                return false;
            if (!HasHandle(this))
                return false;

            // WM_SETREDRAW off
            SendMessage(GetHandle(this), 11, IntPtr.Zero, IntPtr.Zero);
            return true;
        }

        /// <summary>
        /// Redraw is turned back on only if IsDockable turned it off, and only while the handle
        /// still exists.
        /// </summary>
        private void SetRedraw(bool redrawSuspended)
        {
            if (!redrawSuspended)
                return;

            if (HasHandle(this))
                SendMessage(GetHandle(this), 11, new IntPtr(1), IntPtr.Zero);
        }

        private void UpdateRedrawState(ref bool redrawSuspended)
        {
            if (!redrawSuspended)
                return;

            if (HasHandle(this))
                SendMessage(GetHandle(this), 11, new IntPtr(1), IntPtr.Zero);
            // Clearing the caller's flag keeps a second call from sending the message again.
            redrawSuspended = false;
        }

        /// <summary>
        /// With suspend false, or no handle, the scroll state is still reset but redraw is never
        /// touched; the finally block turns redraw back on only when this call turned it off.
        /// </summary>
        private void SuspendRedraw(bool suspend = true)
        {
            bool wasHeaderVisible = isHeaderVisible;
            bool redrawSuspended = false;
            try
            {
                isHeaderVisible = true;
                if (suspend && HasHandle(this))
                {
                    SendMessage(GetHandle(this), 11, IntPtr.Zero, IntPtr.Zero);
                    redrawSuspended = true;
                }
                SetAutoScrollMinSize(this, Size.Empty);
                SetAutoScrollPosition(this, new Point(0, 0));
            }
            finally
            {
                isHeaderVisible = wasHeaderVisible;
                if (redrawSuspended)
                    SendMessage(GetHandle(this), 11, new IntPtr(1), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Turns the scroll origin into unscaled image coordinates, e.g. origin (300,150) at scale
        /// 1.5 gives (200,100); a scale of zero or below yields (0,0) instead of dividing.
        /// </summary>
        private void ConvertPointToRelative(out float relativeX, out float relativeY)
        {
            Point origin = ComputeOrigin();
            int originX = origin.X;
            int originY = origin.Y;
            if (Scale <= 0f)
            {
                relativeX = 0f;
                relativeY = 0f;
                return;
            }

            relativeX = originX / Scale;
            relativeY = originY / Scale;
        }

        private void ApplyScaledLayout(float scale, float relativeX, float relativeY, bool applyScale, bool applyPosition, bool notify)
        {
            bool scaleChanged = false;
            if (applyScale)
            {
                // Scale is set first, so the ScaleSize calls below use the new value.
                Scale = scale;
                UpdateZoomIndex();
                scaleChanged = true;
            }

            if (applyPosition)
            {
                Size size = ScaleSize(Scale);
                Rectangle bounds = GetBoundsForSize(size);
                // The furthest scroll is the scaled size minus the visible bounds, floored at 0
                // when the image fits.
                int maxLeft = Math.Max(0, size.Width - bounds.Width);
                int maxTop = Math.Max(0, size.Height - bounds.Height);
                // Rounds to the nearest pixel and then clamps: relative (200,100) at scale 2 gives
                // 400.5→400 and 200.5→200; with an 800-wide image in 500-wide bounds, maxLeft is
                // 300, so left becomes 300.
                int left = (int)(relativeX * Scale + 0.5f);
                int top = (int)(relativeY * Scale + 0.5f);
                left = Math.Min(Math.Max(0, left), maxLeft);
                top = Math.Min(Math.Max(0, top), maxTop);
                ApplyScrollState(ScaleSize(Scale), new Point(left, top));
            }
            else if (scaleChanged)
            {
                // A zoom without a position request keeps the current origin and only applies the
                // new scaled size.
                ApplyScrollState(ScaleSize(Scale), ComputeOrigin());
            }

            if (!notify)
                return;

            if (Overlay == null)
                RefreshControl(this);

            if (scaleChanged && ImageChanged != null)
                ImageChanged(this, null);
        }
    }
}

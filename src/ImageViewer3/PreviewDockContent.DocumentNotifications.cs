/*
 * Routes pointer, drag and frame notifications from image panes into one active preview element
 * and a color readout. Public entry points first check that the pane, the element and a live
 * window handle exist, then make the caller's pane active if needed, then forward to element
 * helpers. Frame pushes share one half-second gate through lastTickStamp. Pointer positions pass
 * through SetDragPoint, which posts to the control with PostToUi when IsInvokeRequired is true,
 * guarded by isDragging, and end in SetHoverPoint, which fills RGB, HSB and Lab fields for the
 * pixel under the point; ApplyPendingUpdate uses isLayoutSuspended the same way for timer redraws.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using App.Docking3;
using App.Docking4;
using App.Reporting2;
using DockingEvents;
using ImageProcessing;
using Ui.Colors;

namespace ImageViewer3
{
    public partial class PreviewDockContent : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshDockLayout()
        {
            // While the active pane is suspended, the element is left alone; otherwise it is
            // cleared.
            if (activePane != null && IsPaneSuspended(activePane))
                return;

            if (activeElement != null)
                ClearElement(activeElement);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanAcceptDrop(ImageDockContent pane, bool force)
        {
            // Returns false before any state changes, so a false result can also mean the control
            // has no live handle.
            if (pane == null || activeElement == null || IsControlDisposed(this) || !IsControlHandleCreated(this))
                return false;

            // A suspended pane reports true without becoming active and without showing anything.
            if (IsPaneSuspended(pane))
                return true;

            if (activePane != pane)
                SetActivePane(pane);

            return TryShowCached(activeElement, pane, force);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseDrag(ImageDockContent pane)
        {
            if (pane == null || activeElement == null || IsControlDisposed(this) || !IsControlHandleCreated(this))
                return;

            if (activePane != pane)
                SetActivePane(pane);

            // Clearing the flag before drawing directly means the next timer tick is not skipped
            // as if a posted refresh were still pending.
            isLayoutSuspended = false;
            RenderElement(activeElement);
            EndElementDrag(activeElement);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateDragRectangle(ImageDockContent pane, RectangleF bounds)
        {
            if (pane == null || activeElement == null || IsControlDisposed(this) || !IsControlHandleCreated(this))
                return;

            if (activePane != pane)
                SetActivePane(pane);

            isLayoutSuspended = false;
            SetElementDragBounds(activeElement, bounds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetHover(ImageDockContent pane)
        {
            if (pane == null || activeElement == null || IsControlDisposed(this))
                return;

            // Unlike the other entry points, a reset from a pane that is not active is ignored
            // rather than making that pane active.
            if (activePane != pane)
                return;

            isLayoutSuspended = false;
            ResetElementHover(activeElement);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginDragImage(ImageDockContent pane, byte[] data, int frameIndex)
        {
            // Throttled path: the pane must be streaming, and frames are rate-limited.
            DrawDragImage(pane, data, frameIndex, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndDragImage(ImageDockContent pane, byte[] data, int frameIndex)
        {
            // Unthrottled path: no streaming requirement and no rate limit, and cached content is
            // tried first.
            DrawDragImage(pane, data, frameIndex, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawDragImage(ImageDockContent pane, byte[] data, int frameIndex, bool throttled)
        {
            if (pane == null || data == null || data.Length == 0 || activeElement == null)
                return;

            if (IsPaneSuspended(pane))
                return;

            if (activePane != pane || !IsPaneLoaded(pane))
                return;

            if (throttled && !IsPaneStreaming(pane))
                return;

            if (!IsControlHandleCreated(this) || IsControlDisposed(this))
                return;

            if (throttled)
            {
                // The interval is half of Stopwatch.Frequency; with a frequency of 10,000,000 it
                // is 5,000,000 ticks. A stamp of zero means no frame has been accepted yet, so the
                // first frame always passes.
                long now = GetTimestamp();
                long interval = Stopwatch.Frequency / 2L;
                long last = Interlocked.Read(ref lastTickStamp);
                if (last != 0L && now - last < interval)
                    return;

                // The stamp is recorded before the cache attempt, so a frame served from cache
                // still counts against the limit. The stamp is shared with UpdateHitTest.
                Interlocked.Exchange(ref lastTickStamp, now);
                if (TryShowCachedFrame(activeElement, pane, frameIndex, false))
                    return;
            }
            else if (TryShowCached(activeElement, pane, false))
            {
                return;
            }

            // RenderFrame gets its own copy, so later writes by the caller to data do not reach
            // it.
            byte[] copy = new byte[data.Length];
            CopyBuffer(data, 0, copy, 0, data.Length);
            // Adjustments are cloned when the pane has them and passed as null otherwise.
            ImageAdjustments adjustments = pane.Source2 != null ? ((ImageAdjustments)pane.Source2).Clone2(true) : null;
            // A row stride of zero or less falls back to the width; for example, width 640 and
            // stride 0 render with stride 640.
            RenderFrame(activeElement, pane, copy, frameIndex, pane.Metrics.Width, pane.Metrics.Height, pane.Metrics.YRowStride > 0 ? pane.Metrics.YRowStride : pane.Metrics.Width, pane.Metrics.ColorMatrix, adjustments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateHitTest(ImageDockContent pane, ImageBuffer buffer)
        {
            if (pane == null || buffer == null || activeElement == null)
                return;

            if (activePane != pane)
                return;

            // This path only serves panes that are not loaded but have an active session, which is
            // the reverse of DrawDragImage's loaded requirement.
            if (IsPaneLoaded(pane))
                return;

            if (GetPaneSession(pane) == null || !IsSessionActive(GetPaneSession(pane)))
                return;

            if (!IsControlHandleCreated(this) || IsControlDisposed(this))
                return;

            // Same half-second gate and same shared stamp as DrawDragImage, so frames from both
            // paths count against one limit.
            long now = GetTimestamp();
            long interval = Stopwatch.Frequency / 2L;
            long last = Interlocked.Read(ref lastTickStamp);
            if (last != 0L && now - last < interval)
                return;

            Interlocked.Exchange(ref lastTickStamp, now);
            // Cached-frame buffers are shown by frame index with force set; any other buffer is
            // handed to ShowImage.
            if (GetImageKind(buffer) == hp.ImageKind.CachedFrame)
                TryShowCachedFrame(activeElement, pane, GetFrameIndex(buffer), true);
            else
                ShowImage(activeElement, pane, buffer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleMouseMove(ImageDockContent pane, Point location)
        {
            // Only the host's active document may drive the readout. With no hostContext, current
            // is null, so any non-null pane is ignored.
            object document = hostContext != null ? GetActiveDocument(hostContext) : null;
            ImageDockContent current = (ImageDockContent)document;
            if (pane != current)
                return;

            // For a pane that is a valid drop target, the readout is reset with the (-1,-1)
            // sentinel instead of following the pointer.
            if (IsDropTargetValid(pane))
            {
                if (activePane != pane)
                    SetActivePane(pane);

                SetHoverPoint(new Point(-1, -1));
                return;
            }

            if (activePane != pane)
                SetActivePane(pane);

            SetDragPoint(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTimerTick(object sender, EventArgs args)
        {
            ApplyPendingUpdate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPendingUpdate()
        {
            // DeferredUpdate carries the owner and the trace flag into the posted RefreshStatus
            // callback.
            DeferredUpdate update = new DeferredUpdate();
            update.Owner = this;
            update.trace = IsTraceEnabled();

            if (activeElement == null || IsControlDisposed(this) || !IsControlHandleCreated(this))
            {
                if (update.trace)
                    WriteTrace(LookupString(179246));
                return;
            }

            if (isLayoutSuspended)
            {
                if (update.trace)
                    WriteTrace(LookupString(179328));
                return;
            }

            // The flag is set before posting, so further ticks return early until it is cleared;
            // ReleaseDrag, UpdateDragRectangle and ResetHover clear it.
            isLayoutSuspended = true;
            if (IsInvokeRequired(this))
            {
                try
                {
                    PostToUi(this, new MethodInvoker(update.RefreshStatus));
                }
                catch
                {
                    // If posting throws, the flag is reset so the next tick can try again.
                    isLayoutSuspended = false;
                    if (update.trace)
                        WriteTrace(LookupString(179396));
                }
                return;
            }

            long started = update.trace ? GetTraceTimestamp() : 0L;
            // On the owning thread, the flag is cleared and the element is drawn at once.
            isLayoutSuspended = false;
            RenderElement(activeElement);
            if (update.trace)
                WriteTrace(ConcatText(LookupString(179462), BoxValue(GetElapsedMilliseconds(started))));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDragEnter(object sender, PositionEventArgs args)
        {
            SetDragPoint(GetPosition(args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsDropTargetValid(ImageDockContent pane)
        {
            if (pane == null)
                return false;

            // A pane counts as a valid target when it is loaded and streaming. Failing that, it
            // counts when it has an active session.
            if (IsPaneLoaded(pane) && IsPaneStreaming(pane))
                return true;

            if (GetPaneSession(pane) != null)
                return IsSessionActive(GetPaneSession(pane));

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDragPoint(Point point)
        {
            // HoverState carries the owner and the trace flag into the posted ApplyLayout
            // callback.
            HoverState state = new HoverState();
            state.Owner = this;
            state.trace = IsTraceEnabled();

            if (hostContext != null && IsHostClosing(hostContext))
                return;

            if (hostContext != null && IsHostBusy(hostContext))
            {
                if (state.trace)
                    WriteTrace(LookupString(179532));
                return;
            }

            // While the active pane is a valid target, hover tracking is suspended and the readout
            // is reset.
            if (IsDropTargetValid((ImageDockContent)activePane))
            {
                SetHoverPoint(new Point(-1, -1));
                return;
            }

            // The point is stored before the isDragging check, so a call that arrives while a post
            // is pending still replaces the point. Only the latest point is kept.
            pendingDropPoint = point;
            if (isDragging)
            {
                if (state.trace)
                    WriteTrace(LookupString(179604));
                return;
            }

            // The flag stays set until the posted work runs, which stops duplicate posts.
            isDragging = true;
            if (!IsControlDisposed(this) && IsInvokeRequired(this))
            {
                PostToUi(this, new MethodInvoker(state.ApplyLayout));
                return;
            }

            // The direct path clears the flag at once and applies the point synchronously.
            isDragging = false;
            SetHoverPoint(point);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetLayoutState()
        {
            // The element is reset first. The controls are then laid out when the active pane has
            // a layout; otherwise the display is updated.
            if (activeElement != null)
                ResetElement(activeElement);

            if (activePane != null && GetPaneLayout(activePane) != null)
            {
                LayoutControls();
                return;
            }

            ClearDockPanel();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearDockPanel()
        {
            // Nothing happens when there is no dock panel.
            if (dockPanel == null)
                return;

            UpdateDisplay();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHoverPoint(Point point)
        {
            bool trace = IsTraceEnabled();
            long started = trace ? GetTraceTimestamp() : 0L;
            // dragStartPoint is updated on every call, even when the point is unchanged and the
            // method returns early.
            dragStartPoint = point;

            // A repeated point is skipped, which also ends the recursive sentinel call below when
            // the anchor is already (-1,-1).
            if (PointsEqual(point, anchorPoint))
            {
                if (trace)
                    WriteTrace(LookupString(179670));
                return;
            }

            anchorPoint = point;
            // Negative coordinates are the "no point" sentinel, and a pane without an image is
            // treated the same way: both refresh everything.
            if (activePane == null || GetPaneImage(activePane) == null || point.X < 0 || point.Y < 0)
            {
                RefreshAll();
                if (trace)
                    WriteTrace(ConcatText(LookupString(179724), BoxValue(GetElapsedMilliseconds(started))));
                return;
            }

            Size size = GetPaneSize(activePane);
            Point cell;
            if (point.X >= size.Width || point.Y >= size.Height || !((ImageDockContent)activePane).TryGetCell(point, out cell))
            {
                // An out-of-range point or a point with no cell recurses with (-1,-1). That call
                // stores the sentinel as anchor and takes the negative-coordinate branch, so
                // recursion stops after one level.
                SetHoverPoint(new Point(-1, -1));
                if (trace)
                    WriteTrace(ConcatText(LookupString(179822), BoxValue(GetElapsedMilliseconds(started))));
                return;
            }

            try
            {
                Color color;
                // When the host cannot resolve a color for the cell, or there is no host, the
                // display is updated instead of the component fields.
                if (hostContext == null || !((MainForm)hostContext).TryResolveColor((ImageDockContent)activePane, cell, out color))
                {
                    UpdateDisplay();
                    if (trace)
                        WriteTrace(FormatTrace(LookupString(179928), BoxValue(GetElapsedMilliseconds(started)), cell.X, cell.Y));
                    return;
                }

                ShowRgbComponents(color);
                ShowHsbComponents(color);

                double lightness, greenRed, blueYellow;
                // The Lab components go to three text targets, all formatted with the same format
                // string.
                LabColorConverter.ToLab(color, out lightness, out greenRed, out blueYellow);
                SetText(firstComponentSink, lightness.ToString((string)LookupString(124098)));
                SetText(alphaControl, greenRed.ToString((string)LookupString(124098)));
                SetText(previewControl, blueYellow.ToString((string)LookupString(124098)));
                ReleaseSwatches();

                if (trace)
                    WriteTrace(FormatTraceArgs(LookupString(180022), new object[] { BoxValue(GetElapsedMilliseconds(started)), point.X, point.Y, cell.X, cell.Y }));
            }
            catch
            {
                UpdateDisplay();
                if (trace)
                    WriteTrace(ConcatText(LookupString(180140), BoxValue(GetElapsedMilliseconds(started))));
            }
        }
    }
}

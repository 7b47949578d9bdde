/*
 * Shows or sweeps the dock panel's ImageDockContent items and keeps thread-safe diagnostic
 * counters for the main form. The sweeps (TraverseAndActivate, HideContent, DisposeContents,
 * ClearLayoutState) walk the panel's contents backward. Depending on HasMetrics, IsContentRunning
 * and the state of each frame source, a content is either detached and released or has its zoom
 * reset. ShowContent and PlaceContent bring a single content back into view and refresh it, while
 * HandleFileDrop marks the cache invalid and hands dropped paths to ProcessFiles.
 * HandleWindowMessage and the Count* handlers increment long counters through Interlocked;
 * WriteDiagnostics reads those counters with per-content and process figures into one string in
 * exportPath, and ResetCounters zeroes them.
 */
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using WeifenLuo.WinFormsUI.Docking;
using Process = System.Diagnostics.Process;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        /// <summary>
        /// Sweeps every ImageDockContent in the panel except e. A content flagged by HasMetrics
        /// never reaches the zoom checks, whether or not it was removed. Example: with e null and
        /// two flagged, running contents, both are detached and released and none is spared.
        /// NoInlining keeps this and each method below as its own frame in stack traces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TraverseAndActivate(ImageDockContent e)
        {
            // Walks the dock panel's contents from last to first, so removing one with DetachContentSource/ReleaseContentResources
            // does not shift the indexes still to be visited.
            for (int i = GetCount(GetContents(dockPanel)) - 1; i >= 0; i--)
            {
                // The panel's list may hold items that are not ImageDockContent, so they are skipped
                // before the cast on the next line.
                if (!(GetItem(GetContents(dockPanel), i) is ImageDockContent))
                    continue;

                ImageDockContent o = (ImageDockContent)GetItem(GetContents(dockPanel), i);

                // Contents flagged by yjy, other than e, are removed with DetachContentSource then ReleaseContentResources when IsContentRunning
                // allows it; those that IsContentRunning refuses are left alone and skip the zoom reset below.
                if (HasMetrics(o) == true && o != e)
                {
                    if (IsContentRunning(o) == false)
                        continue;

                    TraceLine("PaneCloseAll: Tab③:" + o + "|#:" + (e != null ? e.ToString() : "NULL"));
                    DetachContentSource(o);
                    ReleaseContentResources(o);
                    continue;
                }

                // Only contents flagged by HasFrameSource with a GetContentFrameSource value that passes IsPlayerRunning get their zoom
                // reset; e is never reset, and a null e means every qualifying content is reset.
                if (HasFrameSource(o) == false)
                    continue;
                if (o == e)
                    continue;
                if (GetContentFrameSource(o) == null)
                    continue;
                if (IsPlayerRunning(GetContentFrameSource(o)) == false)
                    continue;

                TraceLine("PaneCloseAll: Tab③:" + o + "|#:" + (e != null ? e.ToString() : "NULL"));
                ResetZoom(GetContentFrameSource(o));
            }
        }

        /// <summary>
        /// Touches only e. When the panel already holds e in a dock state other than Hidden,
        /// ShowInDockPanel is skipped and only the refresh runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowContent(ImageDockContent e)
        {
            if (e == null)
                return;
            if (dockPanel == null)
                return;
            // Returns early when IsControlDisposed(e) is true or HasMetrics(e) is false, as well as when e or the panel
            // is null.
            if (IsControlDisposed(e))
                return;
            if (!HasMetrics(e))
                return;

            // The content is added to the panel again when GetDockPanel gives null or its dock state is
            // Hidden, so yty never runs on content outside the panel.
            if (GetDockPanel(e) == null || GetContentDockState(e) == DockState.Hidden)
                ShowInDockPanel(e, dockPanel);

            // RefreshDocument runs on both paths, after any re-add to the panel.
            RefreshDocument(e);
        }

        /// <summary>
        /// Always passes true, so CurrentItem's pane is refreshed too whenever e is usable; with no
        /// second content, the h branch of PlaceContent does nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowContent2(ImageDockContent e)
        {
            PlaceContent(e, null, true);
        }

        /// <summary>
        /// Same as ShowContent2, except the caller decides through h whether CurrentItem's pane is
        /// refreshed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowContentOrRestore(ImageDockContent e, bool h)
        {
            PlaceContent(e, null, h);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PlaceContent(ImageDockContent e, ImageDockContent h, bool i)
        {
            // The thumbnail refresh and the RefreshPane call on CurrentItem only happen when e is usable;
            // h is handled on its own and is shown even when e is null.
            if (e != null && !IsControlDisposed(e) && HasMetrics(e))
            {
                // RefreshThumbnail gets true on every call made from here.
                RefreshThumbnail(e, true);

                // When i is true, RefreshPane runs on CurrentItem, which may be a different content from
                // e.
                if (i && CurrentItem != null && !IsControlDisposed(CurrentItem))
                    RefreshPane(CurrentItem);
            }

            if (h != null)
            {
                // This return comes after e's work is already done, so a disposed h skips only its
                // own refresh.
                if (IsControlDisposed(h))
                    return;
                RefreshDocument(h);
            }
        }

        /// <summary>
        /// Builds one status line from the panel's flagged contents, the shared image cache, the
        /// process and the event counters, and stores it in exportPath; nothing is returned.
        /// Contents that are not ImageDockContent or fail HasMetrics add to none of the totals.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteDiagnostics(ImageDockContent e)
        {
            int panes = 0, shown = 0, closable = 0, busy = 0, activeBatch = 0, totalBatch = 0;
            long sumTotal = 0L;
            int cacheCount;
            long cacheBytes;

            // Walks forward because this loop removes nothing.
            for (int i = 0; i < GetCount(GetContents(dockPanel)); i++)
            {
                ImageDockContent o = GetItem(GetContents(dockPanel), i) as ImageDockContent;
                if (o == null)
                    continue;
                if (!HasMetrics(o))
                    continue;

                panes++;
                if (GetControlVisible(o) && GetContentDockState(o) != DockState.Hidden)
                    shown++;
                if (IsContentRunning(o))
                    closable++;
                if (IsEngineBusy(o))
                    busy++;

                // Example: batch sizes 4, 2 and 6 with e as the second content give totalBatch 12
                // and activeBatch 2; if e is null or not in the panel, activeBatch stays 0.
                int batch = GetEngineBatchSize(o);
                totalBatch += batch;
                sumTotal += GetEngineTotalBytes(o);
                if (o == e)
                    activeBatch = batch;
            }

            // These cache figures come from AnimatedImagePanel rather than from any one content,
            // so they are not per-content values.
            AnimatedImagePanel.GetCacheStats(out cacheCount, out cacheBytes);
            // With e null, both active byte figures are 0 and the engine is not queried.
            long activeTotal = e != null ? GetEngineTotalBytes(e) : 0L;
            long activeUsed = e != null ? GetEngineUsedBytes(e) : 0L;
            // Each flag checks disposal before visibility, so a disposed control counts as not
            // shown.
            bool pendingShown = pendingContent != null && !IsControlDisposed(pendingContent) && GetControlVisible(pendingContent);
            bool activeShown = activeDocument != null && !IsControlDisposed(activeDocument) && GetControlVisible(activeDocument);
            bool hasImage = HasActiveImage(e);

            // The process object is disposed in the finally block even if formatting throws.
            Process p = (Process)GetCurrentProcess();
            try
            {
                RefreshProcessInfo(p);
                // Dividing by 1048576 (1024 × 1024) gives megabytes: 52,428,800 bytes become 50.0.
                double workingSet = GetProcessWorkingSet(p) / 1048576.0;
                uint guiCount = GetGuiResources(GetProcessHandle(p), 0u);

                // Placeholders {0} to {28} are filled by position from the 29-element array, so a
                // new value needs a placeholder and an array entry at the same index.
                // Interlocked.Read returns whole 64-bit values even while other threads increment
                // the counters. The last three entries are written as 1 or 0.
                exportPath = FormatWithArgs("Panes:{0}|DockAll:{1}|AllExcepLast:{2}|AllExcfep:{3}|ExcepTabPane:{4}|ExcepTabAll:{5}|AllTabsInExcpPane:{6}|SumTabSMB:{7}|SumTabsAEP-MB:{8}|SumActiveTabSMB:{9}|SumTabsAEP-MB:{10}|Workingset:{11}|GUI:{12}|WM_PAINT:{13}|WM_PAINT_PANE:{14}|WM_PAINT_WINDOW:{15}|WM_PAINT_TAB:{16}|WM_LAYOUT_WINDOW:{17}|WM_LAYOUT_PANE:{18}|WM_PERFORM_LAYOUT:{19}|WM_INVALIDATE:{20}|WM_SETFOCUS:{21}|WM_KILLFOCUS:{22}|WM_SETFOCUS-Pane:{23}|WM_KILLFOCUS-Pane:{24}|WM_WINDOWPOS:{25}|isDebug?:{26}|hasValueE?:{27}|PaneActive?:{28}",
                    new object[]
                    {
                        panes, shown, closable, busy, activeBatch, totalBatch, cacheCount,
                        cacheBytes / 1048576.0, activeTotal / 1048576.0, sumTotal / 1048576.0, activeUsed / 1048576.0,
                        workingSet, guiCount,
                        System.Threading.Interlocked.Read(ref PaintEventCount),
                        System.Threading.Interlocked.Read(ref LayoutEventCount),
                        System.Threading.Interlocked.Read(ref ChildPaintCount),
                        System.Threading.Interlocked.Read(ref ChildLayoutCount),
                        System.Threading.Interlocked.Read(ref CaptionClickCount),
                        System.Threading.Interlocked.Read(ref TimerTickCount),
                        System.Threading.Interlocked.Read(ref ResizeCount),
                        System.Threading.Interlocked.Read(ref ActivateCount),
                        System.Threading.Interlocked.Read(ref HandleCreatedCount),
                        System.Threading.Interlocked.Read(ref DeactivateCount),
                        System.Threading.Interlocked.Read(ref MessageCount),
                        System.Threading.Interlocked.Read(ref NonClientCount),
                        System.Threading.Interlocked.Read(ref FocusCount),
                        pendingShown ? 1 : 0,
                        activeShown ? 1 : 0,
                        hasImage ? 1 : 0
                    });
            }
            finally
            {
                if (p != null)
                {
                    DisposeObject(p);
                }
            }
        }

        /// <summary>
        /// Zeroes the thirteen counters that HandleWindowMessage and the Count* handlers increment.
        /// Each Exchange is atomic on its own, but the thirteen resets are separate steps, so a
        /// concurrent WriteDiagnostics can see some counters reset and others not.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ResetCounters()
        {
            _ = System.Threading.Interlocked.Exchange(ref HandleCreatedCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref TimerTickCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref ChildPaintCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref NonClientCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref PaintEventCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref ResizeCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref ChildLayoutCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref CaptionClickCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref LayoutEventCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref ActivateCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref MessageCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref FocusCount, 0);
            _ = System.Threading.Interlocked.Exchange(ref DeactivateCount, 0);
        }

        /// <summary>
        /// Adds two counts for each message it handles: one chosen by message type and one chosen
        /// by where the target control sits. Example: a WM_PAINT sent to a control inside an
        /// ImageDockContent adds one to CaptionClickCount and one to DeactivateCount.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleWindowMessage(Message e)
        {
            // These are standard Win32 message identifiers; any other message returns before the
            // parent walk and adds to no counter.
            const int WM_SIZE = 5, WM_PAINT = 15, WM_ERASEBKGND = 20, WM_WINDOWPOSCHANGED = 71, WM_TIMER = 275;
            int msg = e.Msg;

            if (msg == WM_SIZE)
                System.Threading.Interlocked.Increment(ref HandleCreatedCount);
            else if (msg == WM_PAINT)
                System.Threading.Interlocked.Increment(ref CaptionClickCount);
            else if (msg == WM_ERASEBKGND)
                System.Threading.Interlocked.Increment(ref TimerTickCount);
            else if (msg == WM_WINDOWPOSCHANGED)
                System.Threading.Interlocked.Increment(ref ActivateCount);
            else if (msg == WM_TIMER)
                System.Threading.Interlocked.Increment(ref ResizeCount);
            else
                return;

            // Walks up the parent chain from the control that owns the handle. The first match
            // decides the bucket: a ImageDockContent comes before ContentHost, which comes before the
            // dock panel.
            Control ec = (Control)ControlFromChildHandle(e.HWnd);

            // If ControlFromChildHandle gives null, the loop is skipped and the message falls
            // through to FocusCount, the same bucket as a control with no matching ancestor.
            while (ec != null)
            {
                if (ec is ImageDockContent)
                {
                    System.Threading.Interlocked.Increment(ref DeactivateCount);
                    return;
                }

                // The cast to object makes this a reference comparison, so only that exact
                // instance matches.
                if ((object)ec == ContentHost)
                {
                    System.Threading.Interlocked.Increment(ref NonClientCount);
                    return;
                }

                if ((object)ec == dockPanel)
                {
                    System.Threading.Interlocked.Increment(ref MessageCount);
                    return;
                }

                ec = (Control)GetParent(ec);
            }

            // Reached only when the walk runs out of parents without a match.
            System.Threading.Interlocked.Increment(ref FocusCount);
        }

        /// <summary>
        /// Adds one per paint event; the sender and arguments are not used. The three handlers
        /// below follow the same pattern for their own counters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CountPaint(object e, PaintEventArgs h)
        {
            System.Threading.Interlocked.Increment(ref PaintEventCount);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CountLayout(object e, LayoutEventArgs h)
        {
            System.Threading.Interlocked.Increment(ref LayoutEventCount);
        }

        /// <summary>
        /// The child handlers count apart from CountPaint and CountLayout, so WriteDiagnostics
        /// reports the two kinds separately.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CountChildPaint(object e, PaintEventArgs h)
        {
            System.Threading.Interlocked.Increment(ref ChildPaintCount);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CountChildLayout(object e, LayoutEventArgs h)
        {
            System.Threading.Interlocked.Increment(ref ChildLayoutCount);
        }

        /// <summary>
        /// Runs the same sweep as TraverseAndActivate. Flagged running contents other than e are
        /// detached and released, and unflagged ones whose player is running get their zoom reset;
        /// e is spared from both.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void HideContent(ImageDockContent e)
        {
            for (int i = GetCount(GetContents(dockPanel)) - 1; i >= 0; i--)
            {
                if (!(GetItem(GetContents(dockPanel), i) is ImageDockContent))
                    continue;

                ImageDockContent o = (ImageDockContent)GetItem(GetContents(dockPanel), i);

                // A flagged content that IsContentRunning rejects is skipped outright and is not
                // passed on to the zoom checks.
                if (HasMetrics(o) == true && o != e)
                {
                    if (IsContentRunning(o) == false)
                        continue;

                    TraceLine("PaneCloseAll: Tab③:" + o + "|#:" + (e != null ? e.ToString() : "NULL"));
                    DetachContentSource(o);
                    ReleaseContentResources(o);
                    continue;
                }

                if (HasFrameSource(o) == false)
                    continue;
                if (o == e)
                    continue;
                if (GetContentFrameSource(o) == null)
                    continue;
                if (IsPlayerRunning(GetContentFrameSource(o)) == false)
                    continue;

                TraceLine("PaneCloseAll: Tab③:" + o + "|#:" + (e != null ? e.ToString() : "NULL"));
                ResetZoom(GetContentFrameSource(o));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DisposeContents()
        {
            // Runs backward for the same reason as the other loops, because DetachContentSource and ReleaseContentResources can remove
            // the current item. Unlike HideContent, no content is spared.
            for (int i = GetCount(GetContents(dockPanel)) - 1; i >= 0; i--)
            {
                ImageDockContent o = GetItem(GetContents(dockPanel), i) as ImageDockContent;
                if (o == null)
                    continue;

                // Both checks must pass before a content is removed. A flagged content that is not
                // running falls through to the frame-source checks and may get a zoom reset
                // instead, which HideContent never does for flagged contents.
                if (HasMetrics(o) == true && IsContentRunning(o) == true)
                {
                    DetachContentSource(o);
                    ReleaseContentResources(o);
                    continue;
                }

                if (HasFrameSource(o) == false)
                    continue;
                if (GetContentFrameSource(o) == null)
                    continue;
                if (IsPlayerRunning(GetContentFrameSource(o)) == false)
                    continue;

                ResetZoom(GetContentFrameSource(o));
            }
            // UpdateViewMode(false) runs once after the whole sweep, even when the panel holds no
            // ImageDockContent.
            UpdateViewMode(false);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ClearLayoutState()
        {
            // The auto-hide target goes through StopTicking before the loop, ahead of any content being
            // removed.
            if (autoHideTarget != null)
                StopTicking(autoHideTarget);

            for (int i = GetCount(GetContents(dockPanel)) - 1; i >= 0; i--)
            {
                ImageDockContent o = GetItem(GetContents(dockPanel), i) as ImageDockContent;
                if (o == null)
                    continue;

                // Here every content flagged by yjy is removed, without the IsContentRunning check that the
                // other loops use.
                if (HasMetrics(o) == true)
                {
                    DetachContentSource(o);
                    ReleaseContentResources(o);
                    continue;
                }

                if (HasFrameSource(o) == false)
                    continue;
                if (GetContentFrameSource(o) == null)
                    continue;
                if (IsPlayerRunning(GetContentFrameSource(o)) == false)
                    continue;
                // Contents for which IsDocumentSelected is true keep their zoom.
                if (IsDocumentSelected(o))
                    continue;

                ResetZoom(GetContentFrameSource(o));
            }
            // As in DisposeContents, the view mode update comes after the loop has finished.
            UpdateViewMode(false);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void HandleFileDrop(object e, DragEventArgs h)
        {
            // The flag is set before the drop data is read, so it is true even if reading the data
            // or ProcessFiles throws.
            cacheInvalid = true;
            // If GetDragDataFormat yields null, the cast keeps f null and ProcessFiles receives
            // that null as is.
            string[] f = (string[])GetDragDataFormat(GetDragData(h), DataFormats.FileDrop, false);
            ProcessFiles(f);

        }

    }
}

/*
 * Keeps the main form's status area and dock panels in step with the active image document, and
 * accepts dropped or passed-in files. UpdateLayout decides what to push to the active sink
 * document based on the document's state and the pending histogram panel. WriteEntry, RefreshState
 * and ApplyChange forward to that sink only once it has a live window handle. The dock-state
 * handlers copy each panel's visibility into Binder flags and menu checks. OpenFiles copies the
 * paths and queues them under cacheLock, then either runs work directly on the thread whose id
 * equals actionLimit or calls ScheduleStart.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking;
using App.Docking2;
using App.Docking3;
using App.Ui2;
using gg;
using Hosting;
using ImageViewer3;
using PropertyGridDocking;
using Settings;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        public void UpdateLayout(ImageDockContent document)
        {
            // While isActive is set the whole update is skipped, so nothing reaches the sink in
            // that state.
            if (isActive)
                return;

            // A null document clears the selection in the active document instead of pushing any
            // image.
            if (document == null)
            {
                if (activeDocument != null && !activeDocument.IsDisposed)
                    activeDocument.SelectItem(null);
                return;
            }

            // A visible entry sends a null bitmap to the sink and stops, so none of the image
            // branches below run.
            if (IsEntryVisible(document))
            {
                if (activeDocument != null && !activeDocument.IsDisposed && activeDocument.IsHandleCreated)
                    AddBitmapToSink(activeDocument, null);
                return;
            }

            // Every later branch writes to activeDocument, so it must exist, be undisposed and
            // have a window handle.
            if (activeDocument == null || activeDocument.IsDisposed || !activeDocument.IsHandleCreated)
                return;

            ImageOptions options = GetImageOptions(document);
            Rectangle region = GetSourceRegion(document, options);
            // Both flags stay false when pendingContent is missing or disposed. histogramSelected
            // means header index 1 is the selected one.
            bool histogramSelected = pendingContent != null && !pendingContent.IsDisposed && GetSelectedIndex(pendingContent.Header) == 1;
            bool histogramFloating = pendingContent != null && !pendingContent.IsDisposed && IsDockPanelFloating(pendingContent);

            // There are three outcomes, checked in order. A selected document with header index 1
            // selected reuses the cached result. Otherwise, a non-empty ActiveTool list with a
            // floating panel gets a scaled bitmap. Anything else gets a thumbnail built from the
            // preview bitmap.
            if (document.IsSelected() && histogramSelected)
            {
                ColorPanel cached = GetCachedResult(document, region, options);
                AddDocumentToSink(activeDocument, cached);
                return;
            }

            // ActiveTool is cast to ArrayList here, so any other runtime type throws
            // InvalidCastException.
            if (((System.Collections.ArrayList)document.ActiveTool).Count > 0 && histogramFloating)
            {
                AddLayerToSink(activeDocument, GetScaledBitmap(document, region, options));
                return;
            }

            Bitmap preview = GetPreviewBitmap(document);
            AddLayerToSink(activeDocument, GetThumbnail(document, preview, region, options));
        }

        public void WriteEntry(string name, int count, long size, double elapsed)
        {
            // WriteEntry, RefreshState and ApplyChange all drop the call silently while the sink
            // is missing, disposed or has no handle, so callers need not check first.
            if (activeDocument == null || activeDocument.IsDisposed || !activeDocument.IsHandleCreated)
                return;

            WriteSinkEntry(activeDocument, name, count, size, elapsed);
        }

        public void RefreshState()
        {
            if (activeDocument == null || activeDocument.IsDisposed || !activeDocument.IsHandleCreated)
                return;

            FlushSink(activeDocument);
        }

        public void ApplyChange(string name, int first, int second, long size, double elapsed)
        {
            if (activeDocument == null || activeDocument.IsDisposed || !activeDocument.IsHandleCreated)
                return;

            WriteSinkRecord(activeDocument, name, first, second, size, elapsed);
        }

        private void UpdateCaption(DockContent content)
        {
            // Null content blanks the caption label and clears the title.
            if (content == null)
            {
                cachedSlot124.Text = string.Empty;
                ApplyDocumentTitle(null);
                return;
            }

            int width = 0;
            int height = 0;
            string fileName = "";

            // Content that is not an image document keeps zero sizes and an empty file name, so
            // the caption still shows both numbers.
            ImageDockContent document = content as ImageDockContent;
            if (document != null)
            {
                width = document.PreferredSize().Width;
                height = document.PreferredSize().Height;
                // Only the file-name part of FilePath is shown, so a path ending in photos\a.png
                // shows a.png.
                fileName = string.IsNullOrEmpty(document.FilePath) ? "" : Path.GetFileName(document.FilePath);
            }

            cachedSlot124.Text = string.Concat(new string[]
            {
                width.ToString(),
                "",
                height.ToString(),
                !string.IsNullOrEmpty(fileName) ? "" + fileName : "",
                ""
            });

            ApplyDocumentTitle(document);
        }

        internal void ResetControls(ImageDockContent document)
        {
            // Only the document returned by ResolveTargetElement gets its labels refreshed and its
            // record published. A null or any other document falls through and hides all the
            // labels and navigation controls.
            if (document != null && document == ResolveTargetElement())
            {
                UpdateLabels(document, true);
                PublishRecord(document);
                return;
            }

            cachedSlot129.Text = string.Empty;
            PublicSlot130.Text = string.Empty;
            HeaderLabel.Text = string.Empty;

            cachedSlot129.Visible = false;
            PublicSlot130.Visible = false;
            HeaderLabel.Visible = false;
            NextButton.Visible = false;
            PreviousButton.Visible = false;
            CachedSlot85.Visible = false;
            CachedSlot82.Visible = false;
            LastButton.Visible = false;
            ShowLabelsButton.Visible = false;
            cachedSlot102.Visible = false;

            // The buttons are re-enabled and the toggle unchecked while hidden, so the next shown
            // document starts from a neutral state.
            NextButton.Enabled = true;
            PreviousButton.Enabled = true;
            CachedSlot85.Enabled = true;
            CachedSlot82.Enabled = true;
            LastButton.Enabled = true;
            ShowLabelsButton.Enabled = true;
            ShowLabelsButton.Checked = false;
        }

        private void UpdateZoomLabel(ImageDockContent document)
        {
            if (document == null)
            {
                cachedSlot123.Text = string.Empty;
                return;
            }

            // This rounds to the nearest whole percent by adding 0.5 before truncating. A scale of
            // 1.234 gives 123.4 + 0.5 = 123.9, which becomes 123. A scale of 0.4567 gives 46.17,
            // which becomes 46.
            int percent = (int)(document.GetScale() * 100d + 0.5);
            cachedSlot123.Text = percent.ToString() + "";
        }

        private void LogException(Exception exception)
        {
            // Any failure while copying or logging is swallowed, so reporting an exception never
            // throws a new one to the caller.
            try
            {
                // Nothing is backed up or logged when the file at CachedHint does not exist.
                if (!File.Exists(CachedHint))
                    return;

                string backupPath = CachedHint.Replace("", DateTime.Now.ToString(""));
                // Overwrite is true, so an existing file at the backup path is replaced.
                File.Copy(CachedHint, backupPath, true);
                WriteLog("" + exception.GetType().Name + "" + backupPath);
            }
            catch
            {
            }
        }

        private void OnActiveContentChanged(object sender, EventArgs e)
        {
            HistogramPanel panel = sender as HistogramPanel;
            // The dock handlers share one pattern: they ignore senders of other types and
            // DockState.Unknown, and treat every state except Hidden as visible.
            if (panel == null || panel.DockState == DockState.Unknown)
                return;

            bool visible = panel.DockState != DockState.Hidden;
            Binder.ShowBorder = visible;
            autoHideToggle.Checked = visible;
        }

        private void OnDockStateChanged(object sender, EventArgs e)
        {
            if (ActiveContent == null || ActiveContent.DockState == DockState.Unknown)
                return;

            // With neither host present nothing is updated, not even Binder.ShowStatus.
            if (SizeHost == null && VisibilityHost == null)
                return;

            bool visible = ActiveContent.DockState != DockState.Hidden;

            if (SizeHost != null)
                SizeHost.Checked = visible;

            if (VisibilityHost != null)
                VisibilityHost.Checked = visible;

            Binder.ShowStatus = visible;

            // Layout is refreshed only when the content becomes hidden or goes to an auto-hide
            // state.
            if (!visible || DockHelper.IsDockStateAutoHide(ActiveContent.DockState))
                RefreshLayout();
        }

        private void OnPaneChanged(object sender, EventArgs e)
        {
            PreviewDockContent preview = sender as PreviewDockContent;
            if (preview == null || preview.DockState == DockState.Unknown)
                return;

            bool visible = preview.DockState != DockState.Hidden;
            Binder.ShowGrid = visible;

            // ToolbarHost may be null; in that case only the Binder flag changes.
            if (ToolbarHost != null)
                ToolbarHost.Checked = visible;
        }

        private void OnDocumentChanged(object sender, EventArgs e)
        {
            PropertyGridPanel panel = sender as PropertyGridPanel;
            if (panel == null || panel.DockState == DockState.Unknown)
                return;

            bool visible = panel.DockState != DockState.Hidden;
            Binder.IsLocked = visible;
            cachedSlot49.Checked = visible;
        }

        private void OnToolWindowChanged(object sender, EventArgs e)
        {
            ToolDockContent tool = sender as ToolDockContent;
            if (tool == null || tool.DockState == DockState.Unknown)
                return;

            bool visible = tool.DockState != DockState.Hidden;
            Binder.ShowToolWindow = visible;
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted. Allowing every effect lets the drag source pick one.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.All;
            else
                e.Effect = DragDropEffects.None;
        }

        public void OpenFiles(string[] files)
        {
            // A null array counts as zero here; the count is used only for the debug trace.
            int count = files == null ? 0 : files.Length;
            Debug.WriteLine("" + count.ToString());

            if (IsDisposed || Disposing)
                return;

            // The array is cloned so later changes to the caller's array cannot alter the queued
            // paths. Null becomes an empty array.
            string[] paths = files != null ? (string[])files.Clone() : new string[0];
            bool accepted = CanAcceptDrop(paths);
            int loaded = LoadFiles(paths, accepted);

            // On the thread whose id equals actionLimit the work runs at once: RunLoop when
            // anything was queued, otherwise ApplyWindowState3.
            if (Thread.CurrentThread.ManagedThreadId == actionLimit)
            {
                if (loaded > 0)
                {
                    Debug.WriteLine("" + loaded.ToString() + "" + accepted.ToString());
                    RunLoop();
                }
                else
                {
                    ApplyWindowState3();
                }
                return;
            }

            // From other threads, isActionRunning is set under cacheLock only when nothing was
            // queued. ScheduleStart is called in both cases.
            if (loaded <= 0)
            {
                lock (cacheLock)
                {
                    isActionRunning = true;
                }
            }

            ScheduleStart();
        }

        private int LoadFiles(string[] files, bool accepted)
        {
            // The result is cast to string[], so any other return type throws. An empty result
            // enqueues nothing and returns 0.
            string[] targets = (string[])ResolveDropTarget(files);
            if (targets.Length == 0)
                return 0;

            lock (cacheLock)
            {
                // accepted chooses between the Primary and Secondary source. The queue is guarded
                // by the same cacheLock that OpenFiles uses for isActionRunning.
                EnqueueItem(accepted ? CaptureSource.Primary : CaptureSource.Secondary, targets);
            }

            return targets.Length;
        }
    }
}

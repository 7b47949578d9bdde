/*
 * Switches, shows and lays out image documents in a docking panel, using a short timer to defer
 * the costly refresh after a switch. TryActivateDocument cycles through the document pane and
 * hands the chosen document to ShowDocumentPane, after calling ShowDocument, which sets IsLocked,
 * stores the document and restarts the auto-hide timer. When that timer ticks without Control
 * held, RefreshDocumentLayout clears the lock and runs the caption, zoom, registration and
 * attachment updates for the active document. ShowDocumentWithCallback docks a document with
 * layout and redraw suspended, creating a throwaway placeholder the first time the panel is empty,
 * and shares the dummyCreated flag with EnsureDummyDocument.
 */
namespace App.Docking4
{
    using App.Docking3;
    using App.Diagnostics;
    using Hosting;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;

    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Runs only when deferredQueued is set and token still equals dockIndex2, so a call whose
        /// token is out of date does nothing. The flag is cleared before any work, so a repeat call
        /// with the same token is also a no-op. The panel is sent message 11 with wParam 1 and is
        /// then laid out, invalidated and updated. A null or disposed document falls back to the
        /// panel's active document. A document that NeedsClosing gets RequestClose(true) in place
        /// of the repaint.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateDocumentVisibility(int token, ImageDockContent document)
        {
            if (!this.deferredQueued)
            {
                return;
            }
            if (token != this.dockIndex2)
            {
                return;
            }
            this.deferredQueued = false;
            if ((this.dockPanel != null) && !IsObjectDisposed(this.dockPanel) && HasHandle(this.dockPanel))
            {
                MainForm.SendMessage(GetHandle(this.dockPanel), 11, 1, 0);
                RelayoutControl(this.dockPanel);
                InvalidateControl(this.dockPanel, true);
                UpdateControl(this.dockPanel);
            }
            if ((document == null) || IsObjectDisposed(document))
            {
                document = (this.dockPanel != null) ? (GetActiveDocument(this.dockPanel) as ImageDockContent) : null;
            }
            if ((document == null) || IsObjectDisposed(document))
            {
                return;
            }
            RelayoutControl(document);
            if (NeedsClosing(document))
            {
                document.RequestClose(true);
                return;
            }
            InvalidateControl(document, true);
            UpdateControl(document);
        }

        /// <summary>
        /// Arms the deferred switch: IsLocked stays true until RefreshDocumentLayout clears it, and
        /// the document is kept in activeDocument2 as a fallback for that call. Stopping and then
        /// starting the auto-hide timer restarts its countdown, so several calls within one
        /// interval lead to a single refresh on the latest document. Any pending refresh timer is
        /// stopped first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowDocument(ImageDockContent document)
        {
            this.IsLocked = true;
            this.activeDocument2 = document;
            this.cachedActivePane = document;
            if (this.refreshTimer != null)
            {
                StopTimer(this.refreshTimer);
            }
            this.EnsureAutoHideTimer();
            StopTimer(this.autoHideTimer);
            StartTimer(this.autoHideTimer);
        }

        /// <summary>
        /// Creates the auto-hide timer lazily, once, with a 40 ms interval and OnAutoHideTick as
        /// its handler. Later calls keep the existing timer, so the handler is attached only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnsureAutoHideTimer()
        {
            if (this.autoHideTimer != null)
            {
                return;
            }
            this.autoHideTimer = new Timer();
            SetTimerInterval(this.autoHideTimer, 40);
            AddTimerTick(this.autoHideTimer, new EventHandler(this.OnAutoHideTick));
        }

        /// <summary>
        /// While Control is held, the tick does nothing and leaves the timer running, so it fires
        /// again every interval and the refresh waits until the key is released. This lets a user
        /// step through several documents before the layout work runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAutoHideTick(object sender, EventArgs args)
        {
            if ((GetModifierKeysNow() & Keys.Control) != Keys.Control)
            {
                this.RefreshDocumentLayout();
            }
        }

        /// <summary>
        /// True from ShowDocument until RefreshDocumentLayout handles the switch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsActivating()
        {
            return this.IsLocked;
        }

        /// <summary>
        /// True only when both captureActive and isCaptionHot are set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsReady()
        {
            return (this.captureActive && this.isCaptionHot);
        }

        /// <summary>
        /// Starts from the document's measured size, or Size.Empty for a null document, and runs
        /// each dimension through MaxOf together with the working area of the form's screen. That
        /// screen is looked up from the window handle or from the control, depending on
        /// UsesHandleScreen. Any exception in that lookup, including a failed cast to Screen, falls
        /// back to GetFallbackSize for both dimensions. A final MaxOf with 1 on each dimension sets
        /// a floor of 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Size ComputeDocumentSize(ImageDockContent document)
        {
            Size size = (document != null) ? MeasureDocument(document) : Size.Empty;
            try
            {
                object screenSource;
                if (UsesHandleScreen(this))
                {
                    screenSource = ScreenFromHandle(GetWindowHandle(this));
                }
                else
                {
                    screenSource = ScreenFromControl(this);
                }
                Screen screen = (Screen)screenSource;
                Rectangle area = (screen != null) ? GetWorkingArea(screen) : Rectangle.Empty;
                if (!area.IsEmpty)
                {
                    size.Width = MaxOf(size.Width, area.Width);
                    size.Height = MaxOf(size.Height, area.Height);
                }
            }
            catch
            {
                size.Width = MaxOf(size.Width, GetFallbackSize(this).Width);
                size.Height = MaxOf(size.Height, GetFallbackSize(this).Height);
            }
            size.Width = MaxOf(1, size.Width);
            size.Height = MaxOf(1, size.Height);
            return size;
        }

        /// <summary>
        /// Stopping the timer first makes each arming fire once. Without IsLocked set, nothing has
        /// been queued by ShowDocument, so the method returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshDocumentLayout()
        {
            if (this.autoHideTimer != null)
            {
                StopTimer(this.autoHideTimer);
            }
            if (!this.IsLocked)
            {
                return;
            }
            this.IsLocked = false;
            // The panel's current active document wins over the stored one. activeDocument2 is
            // only the fallback when that document is missing or disposed, and it is cleared
            // either way, so the reference is not held past this call. The document can still be
            // null here and is passed on as is.
            ImageDockContent document = (this.dockPanel != null) ? (GetActiveDocument(this.dockPanel) as ImageDockContent) : null;
            if ((document == null) || IsObjectDisposed(document))
            {
                document = (ImageDockContent)this.activeDocument2;
            }
            this.activeDocument2 = null;
            this.Activate(document);
            this.UpdateZoomLabel(document);
            this.UpdateCaption(document);
            this.RegisterContent(document);
            this.ToggleVisibility(document);
            // Each of the three optional hosts gets the document only while it exists and is not
            // disposed.
            if ((this.pendingContent != null) && !IsObjectDisposed(this.pendingContent))
            {
                AddContentToCollection(this.pendingContent, document);
            }
            if ((this.CurrentItem != null) && !IsObjectDisposed(this.CurrentItem))
            {
                AddContentToContainer(this.CurrentItem, document);
            }
            if ((this.ActiveContent != null) && !IsObjectDisposed(this.ActiveContent))
            {
                AttachHostContent(this.ActiveContent, document);
            }
            // Runs last, after all the attachments above.
            this.ConfigureRefreshTimer(document);
        }

        /// <summary>
        /// Returns false without arming anything when the panel is missing or disposed, or when the
        /// pane holds one document or none.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryActivateDocument(ImageDockContent document, bool backward)
        {
            DockPanel panel = (DockPanel)this.dockPanel;
            if ((panel == null) || IsObjectDisposed(panel))
            {
                return false;
            }
            if (GetContentCount(GetDocumentPane(panel)) <= 1)
            {
                return false;
            }
            // The deferred refresh is armed before the search, so IsLocked is set even if no
            // candidate is found.
            this.ShowDocument(document);
            // The start index is the given document's position, else the active content's, else 0.
            int index = (document != null) ? IndexOfContent(GetDocumentPane(panel), document) : -1;
            if ((index < 0) && (GetActiveContent(panel) != null))
            {
                index = IndexOfContent(GetDocumentPane(panel), GetActiveContent(panel));
            }
            if (index < 0)
            {
                index = 0;
            }
            int remaining = GetContentCount(GetDocumentPane(panel));
            // Steps at most once per pane entry, wrapping at both ends. With 3 entries, forward
            // from index 2 goes to 0, and backward from 0 goes to 2. Entries that are not a live
            // ImageDockContent are skipped. After a full lap the loop lands back on the start
            // index on its last step, so the starting document itself is the last candidate.
            while (remaining-- > 0)
            {
                if (backward)
                {
                    index = (index - 1 < 0) ? (GetContentCount(GetDocumentPane(panel)) - 1) : (index - 1);
                }
                else
                {
                    index = (index + 1 > GetContentCount(GetDocumentPane(panel)) - 1) ? 0 : (index + 1);
                }
                ImageDockContent candidate = GetContentAt(GetDocumentPane(panel), index) as ImageDockContent;
                if ((candidate != null) && !IsObjectDisposed(candidate))
                {
                    this.ShowDocumentPane(candidate);
                    return true;
                }
            }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowDocumentPane(ImageDockContent document)
        {
            this.ShowDocumentWithCallback(document, null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowDocumentWithCallback(ImageDockContent document, Action<ImageDockContent> afterShow)
        {
            // Null or disposed documents and a missing or disposed panel are ignored quietly.
            if ((document == null) || document.IsDisposed || (this.dockPanel == null) || ((Control)this.dockPanel).IsDisposed)
            {
                return;
            }
            DockPanel panel = (DockPanel)this.dockPanel;
            // The pane trace is enabled when the environment variable equals "true", ignoring
            // case. It is read on every call.
            bool paneLog = string.Equals(System.Environment.GetEnvironmentVariable("PIXEL_SCOPE_PANE_LOG"), "true", StringComparison.OrdinalIgnoreCase);
            if (paneLog && document.IsEngaged())
            {
                ReportFailure("FD/wyc.before docks=" + panel.DocumentsCount + " e.Visible=" + document.Visible + " e.ClientSize=" + document.ClientSize.Width + "x" + document.ClientSize.Height + " IsNCM=" + document.DescribeNonClient());
            }
            bool redrawSuspended = false;
            bool layoutSuspended = false;
            // Recorded so the finally block can tell whether the document's level changed during
            // the show.
            int originalLevel = document.GetLevel();
            bool sizeChanged = false;
            // A placeholder is needed only for an empty panel and only while dummyCreated is
            // false. Because the flag is set at once, later calls skip this until it is cleared.
            bool needsPlaceholder = (panel.DocumentsCount == 0) && !this.dummyCreated;
            DockContent placeholder = null;
            // Each ResumeLayout and PerformLayout pair inside the try is followed by SuspendLayout
            // again, so the single ResumeLayout in the finally block always balances this call.
            panel.SuspendLayout();
            try
            {
                // The document's own suspension is tracked in layoutSuspended so that EndSuspend
                // runs in the finally block only if BeginSuspend ran.
                if (document.HasMultipleLayers() || (document.IsSelected() && document.HasFrame()))
                {
                    document.BeginSuspend();
                    layoutSuspended = true;
                }
                // Sent only when the panel has a handle. redrawSuspended records this, so the
                // wParam 1 send in the finally block happens only to pair with it.
                if (panel.IsHandleCreated)
                {
                    MainForm.SendMessage(panel.Handle, 11, 0, 0);
                    redrawSuspended = true;
                }
                // The placeholder is docked and a layout is forced so that placeholder.Pane
                // exists. The real document can then be shown into that pane instead of creating
                // its own.
                if (needsPlaceholder)
                {
                    placeholder = new DockContent();
                    placeholder.Text = string.Empty;
                    placeholder.BackColor = Mist;
                    placeholder.Show(panel, DockState.Document);
                    this.dummyCreated = true;
                    panel.ResumeLayout(false);
                    panel.PerformLayout();
                    panel.SuspendLayout();
                }
                // An empty Text leaves the existing tab text unchanged.
                if (!string.IsNullOrEmpty(document.Text))
                {
                    document.TabText = document.Text;
                }
                if ((placeholder != null) && (placeholder.Pane != null))
                {
                    document.Show(placeholder.Pane, null);
                }
                else
                {
                    document.Show(panel, DockState.Document);
                }
                document.Focus();
                if (paneLog && document.IsEngaged())
                {
                    ReportFailure("FD/wyc.afterShow visible=" + document.Visible + " e.ClientSize=" + document.ClientSize.Width + "x" + document.ClientSize.Height + " dock=" + panel.ClientSize.Width + "x" + panel.ClientSize.Height + " IsNCM=" + document.DescribeNonClient());
                }
                // Once the document sits in the pane, the placeholder is closed and disposed, and
                // the document is activated in its place. Setting the variable to null keeps the
                // finally block from closing it again.
                if (placeholder != null)
                {
                    placeholder.Close();
                    placeholder.Dispose();
                    placeholder = null;
                    document.Activate();
                }
                panel.ResumeLayout(false);
                panel.PerformLayout();
                document.PerformLayout();
                panel.SuspendLayout();
                if (paneLog && document.IsEngaged())
                {
                    ReportFailure("FD/wyc.afterLayout visible=" + document.Visible + " e.ClientSize=" + document.ClientSize.Width + "x" + document.ClientSize.Height + " IsNCM=" + document.DescribeNonClient());
                }
                // Level, scale and client size are captured around the callback. sizeChanged is
                // set only if the document is still engaged, its level is unchanged, and either
                // scale or client size moved.
                if (afterShow != null)
                {
                    int levelBefore = document.GetLevel();
                    float scaleBefore = document.Scale;
                    Size clientSize = document.ClientSize;
                    afterShow(document);
                    if (document.IsEngaged() && (document.GetLevel() == levelBefore))
                    {
                        if ((document.Scale != scaleBefore) || (document.ClientSize != clientSize))
                        {
                            sizeChanged = true;
                        }
                    }
                    if (paneLog && document.IsEngaged())
                    {
                        ReportFailure("FD/wyc.afterAction visible=" + document.Visible + " e.ClientSize=" + document.ClientSize.Width + "x" + document.ClientSize.Height + " IsNCM=" + document.DescribeNonClient());
                    }
                }
                // Logs the result of IsReady and the time it took, for documents that are both
                // selected and framed.
                if (document.IsSelected() && document.HasFrame())
                {
                    long started = LogWriter.StartStopwatchTicks();
                    bool ready = document.IsReady();
                    object[] args = new object[] { ready, LogWriter.ElapsedMillisecondsSince(started), document.Visible, document.ClientSize.Width, document.ClientSize.Height, document.Text ?? string.Empty };
                    LogWriter.WriteLogEntry(string.Format(@"{{""a"":""wyc-async"",""t"":""30"",""b"":""{0}"",""a"":""{1}"",""v"":""{2}"",""w"":""{3}"",""h"":""{4}"",""i"":""{5}""}}", args));
                }
            }
            finally
            {
                // The placeholder is still non-null here only if an exception occurred between its
                // creation and the close above. Errors from closing it are swallowed so the rest
                // of the cleanup still runs.
                if (placeholder != null)
                {
                    try
                    {
                        placeholder.Close();
                        placeholder.Dispose();
                    }
                    catch
                    {
                    }
                }
                if (redrawSuspended && panel.IsHandleCreated)
                {
                    MainForm.SendMessage(panel.Handle, 11, 1, 0);
                }
                panel.ResumeLayout();
                // EndSuspend returning true counts as a size change for the check below.
                if (layoutSuspended)
                {
                    if (document.EndSuspend())
                    {
                        sizeChanged = true;
                    }
                    layoutSuspended = false;
                }
                // A displayable document gets RequestClose(true) when it has a frame, when its
                // size changed, or when its level differs from the one recorded at the start.
                if (document.IsDisplayable() && (document.HasFrame() | sizeChanged || (document.GetLevel() != originalLevel)))
                {
                    document.RequestClose(true);
                }
                if (paneLog && document.IsEngaged())
                {
                    ReportFailure("FD/wyc.beforeActivate visible=" + document.Visible + " e.ClientSize=" + document.ClientSize.Width + "x" + document.ClientSize.Height + " IsNCM=" + document.DescribeNonClient());
                }
            }
            if (layoutSuspended)
            {
                document.EndSuspend();
            }
            // Activation and focus run after all suspensions are lifted. The status item is hidden
            // once a document is shown.
            document.Activate();
            document.Focus();
            if (this.StatusItem != null)
            {
                ((Control)this.StatusItem).Visible = false;
            }
            // Invalidate followed by Update paints the panel and the document right away, not on a
            // later paint message.
            panel.Invalidate(true);
            panel.Update();
            document.Invalidate(true);
            document.Update();
            // This second request depends only on IsDisplayable, whatever the outcome of the check
            // in the finally block.
            if (document.IsDisplayable())
            {
                document.RequestClose(true);
            }
            if (document.IsSelected() && document.HasFrame())
            {
                LogWriter.WriteLogEntry(@"{""a"":""wyc-final-async"",""t"":""30"",""a"":""" + ReferenceEquals(panel.ActiveDocument, document) + @""",""UX"":""" + ((this.StatusItem != null) && ((Control)this.StatusItem).Visible) + @""",""HE"":""" + (document.TabText ?? string.Empty) + @""",""TE"":""" + (document.Text ?? string.Empty) + " IsNCM=" + document.DescribeNonClient());
            }
            if (paneLog && document.IsEngaged())
            {
                ReportFailure("FD/wyc.end visible=" + document.Visible + " e.ClientSize=" + document.ClientSize.Width + "x" + document.ClientSize.Height + " IsNCM=" + document.DescribeNonClient());
            }
        }

        /// <summary>
        /// Sets dummyCreated before checking the document count, so a panel that already holds
        /// documents also marks the work done, and it is not retried later. Otherwise a blank
        /// DockContent is docked as a document and activated, then always closed and disposed in
        /// the finally block, with close errors swallowed. ToggleRedraw runs before the temporary
        /// show and ExecuteGuarded(null, null) runs after it. Because ShowDocumentWithCallback
        /// checks and sets the same flag, once either method sets it, neither creates another
        /// placeholder until it is cleared.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnsureDummyDocument()
        {
            if (this.dummyCreated || (this.dockPanel == null) || IsObjectDisposed(this.dockPanel))
            {
                return;
            }
            this.dummyCreated = true;
            if (GetDocumentsCount(this.dockPanel) > 0)
            {
                return;
            }
            this.ToggleRedraw();
            DockContent content = null;
            try
            {
                content = new DockContent();
                SetControlText(content, string.Empty);
                ShowContent(content, this.dockPanel, DockState.Document);
                ActivateContent(content);
            }
            finally
            {
                if (content != null)
                {
                    try
                    {
                        CloseContent(content);
                        DisposeObject(content);
                    }
                    catch
                    {
                    }
                }
                this.ExecuteGuarded(null, null);
            }
        }
    }
}

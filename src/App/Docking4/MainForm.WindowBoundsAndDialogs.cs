using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        /// <summary>
        /// Returns the screen's working area grown outward by the border padding on every side. A
        /// null screen falls back to the primary screen. For example, a 0,0–1920,1040 working area
        /// with 8-pixel padding all round gives -8,-8–1928,1048, which is 1936×1056.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Rectangle ComputeInflatedBounds(Screen screen)
        {
            if (screen == null)
            {
                screen = Screen.PrimaryScreen;
            }
            Rectangle area = screen.WorkingArea;
            Padding padding = GetBorderPadding();
            return Rectangle.FromLTRB(area.Left - padding.Left, area.Top - padding.Top, area.Right + padding.Right, area.Bottom + padding.Bottom);
        }

        /// <summary>
        /// Rejects empty or negative sizes with false so a collapsed rectangle is never applied.
        /// Once a native handle exists, it moves and sizes through SetWindowPos with flags 532 and
        /// returns that call's success. Before a handle exists, it assigns Bounds and reports
        /// success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TrySetBounds(Rectangle bounds)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return false;
            }
            if (IsHandleCreated)
            {
                return SetWindowPos(Handle, IntPtr.Zero, bounds.X, bounds.Y, bounds.Width, bounds.Height, 532u);
            }
            Bounds = bounds;
            return true;
        }

        /// <summary>
        /// Prefers the native window rectangle when a handle exists, the call succeeds and the
        /// rectangle has positive width and height. Otherwise it falls back to the managed Bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Rectangle GetWindowBounds()
        {
            IntQuad result;
            if (IsHandleCreated && GetWindowRect(Handle, out result) && result.Right > result.Left && result.Bottom > result.Top)
            {
                return Rectangle.FromLTRB(result.Left, result.Top, result.Right, result.Bottom);
            }
            return Bounds;
        }

        /// <summary>
        /// Records cachedBounds only when the window is a meaningful normal-state rectangle. Each
        /// guard below returns early without touching the cache.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateLayout()
        {
            if (AllowRedraw && !isPending)
            {
                return;
            }
            if (!Visible || Opacity <= 0d)
            {
                return;
            }
            if (allowResize || WindowState != FormWindowState.Normal)
            {
                return;
            }
            if (nestedSuspendCount > 0)
            {
                return;
            }
            // While retries are outstanding, the capture is deferred by raising isDropPending
            // instead of reading bounds now.
            if (retryCount > 0)
            {
                isDropPending = true;
                return;
            }
            Rectangle bounds = GetWindowBounds();
            // Sizes under 300×200 are not remembered. For example, 250×720 is skipped, while
            // 1280×720 replaces the cache.
            if (bounds.Width < 300 || bounds.Height < 200)
            {
                return;
            }
            cachedBounds = bounds;
        }

        /// <summary>
        /// Chooses whether the form carries border padding for the given state code. Code 1 is
        /// ignored. Code 2 uses the border unless resizing is allowed, and code 0 never uses it.
        /// Any other code uses it only when resizing is not allowed and the form is maximized.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleStateChange(int state)
        {
            if (state == 1)
            {
                return;
            }
            bool useBorder;
            if (state == 2)
            {
                useBorder = !allowResize;
            }
            else if (state == 0)
            {
                useBorder = false;
            }
            else
            {
                useBorder = !allowResize && WindowState == FormWindowState.Maximized;
            }
            Padding padding = useBorder ? GetBorderPadding() : Padding.Empty;
            Padding slotPadding = cachedSlot6 != null ? ((Control)cachedSlot6).Padding : Padding.Empty;
            // Nothing is reassigned when both paddings already match and cachedSlot6 has no
            // padding of its own, which avoids redundant layout passes.
            if (dockPadding == padding && Padding == padding && slotPadding == Padding.Empty)
            {
                return;
            }
            dockPadding = padding;
            Padding = padding;
            // cachedSlot6 always has its own padding cleared, so only the form-level padding
            // supplies the border.
            if (cachedSlot6 != null)
            {
                ((Control)cachedSlot6).Padding = Padding.Empty;
            }
        }

        /// <summary>
        /// Shows a dialog modally, centered on this form. The dialog's opacity, TopMost flag and
        /// start position are saved and put back afterwards. A null dialog yields Cancel without
        /// showing anything.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DialogResult ShowDialogCore(Form dialog)
        {
            if (dialog == null)
            {
                return DialogResult.Cancel;
            }
            bool ownerTopMost = TopMost;
            bool dialogTopMost = dialog.TopMost;
            FormStartPosition startPosition = dialog.StartPosition;
            double opacity = dialog.Opacity;
            // raiseDialog is computed once, so the finally block undoes exactly what the try block
            // changed, even if TopMost is modified while the dialog is open.
            bool raiseDialog = allowResize && TopMost;
            try
            {
                TrackFormHandlers(dialog);
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowInTaskbar = false;
                // Passes the saved opacity so the Shown handler has the original value as its
                // target while the dialog starts out invisible.
                AttachDialog(dialog, opacity);
                if (!dialog.IsHandleCreated)
                {
                    // Reading Handle forces native handle creation, so the frame refresh below can
                    // run before the dialog is shown.
                    IntPtr createdHandle = dialog.Handle;
                }
                if (dialog.IsHandleCreated)
                {
                    RefreshNativeFrame(dialog.Handle);
                }
                // When this form is topmost and resizable, topmost status moves to the dialog for
                // the duration of the modal loop, so the owner cannot cover it.
                if (raiseDialog)
                {
                    TopMost = false;
                    dialog.TopMost = true;
                }
                return dialog.ShowDialog(this);
            }
            finally
            {
                // The dialog may have been disposed during the modal loop. Its properties are
                // restored only while it is still usable.
                if (!dialog.IsDisposed)
                {
                    dialog.Opacity = opacity;
                    dialog.TopMost = dialogTopMost;
                    dialog.StartPosition = startPosition;
                }
                // Topmost status and activation return to the owner only if the owner is not being
                // torn down.
                if (raiseDialog && !Disposing && !IsDisposed)
                {
                    TopMost = ownerTopMost;
                    Activate();
                }
                Finish(50);
            }
        }

        /// <summary>
        /// Hides the dialog by zeroing its opacity and subscribes a per-dialog state object to
        /// Shown. That object keeps the dialog, this owner and the target opacity together for the
        /// handler. A null or disposed dialog gets no subscription.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachDialog(Form dialog, double targetOpacity)
        {
            DialogState state = new DialogState();
            state.dialog = dialog;
            state.owner = this;
            state.targetOpacity = targetOpacity;
            if (state.dialog == null || state.dialog.IsDisposed)
            {
                return;
            }
            state.dialog.Opacity = 0d;
            state.shownHandler = new EventHandler(state.OnDialogShown);
            state.dialog.Shown += state.shownHandler;
        }

        /// <summary>
        /// Picks the startup rectangle. It tries the previous bounds first, then RestoreBounds,
        /// then the default location and size, accepting the first that is at least 300×200. If
        /// none qualifies, it centers a 1000×700 box on the current screen, clipped to the working
        /// area. On a 1920×1040 working area at 0,0, that gives 460,170 with size 1000×700.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Rectangle ComputeStartBounds()
        {
            Rectangle bounds = previousBounds;
            if (bounds.Width < 300 || bounds.Height < 200)
            {
                bounds = RestoreBounds;
                if (bounds.Width < 300 || bounds.Height < 200)
                {
                    bounds = new Rectangle(defaultLocation, defaultSize);
                }
            }
            if (bounds.Width < 300 || bounds.Height < 200)
            {
                Rectangle screenArea = Screen.FromControl(this).WorkingArea;
                bounds = new Rectangle(screenArea.Left + Math.Max(0, (screenArea.Width - 1000) / 2), screenArea.Top + Math.Max(0, (screenArea.Height - 700) / 2), Math.Min(1000, screenArea.Width), Math.Min(700, screenArea.Height));
            }
            Rectangle workingArea = Screen.FromRectangle(bounds).WorkingArea;
            // A rectangle that covers the whole working area in both dimensions is replaced by a
            // centered one. The default size is used if it is at least 300×200 and smaller than
            // the area; otherwise 1000×700 capped to the area.
            if (bounds.Width >= workingArea.Width && bounds.Height >= workingArea.Height)
            {
                Size size = defaultSize;
                if (size.Width < 300 || size.Height < 200 || size.Width >= workingArea.Width || size.Height >= workingArea.Height)
                {
                    size = new Size(Math.Min(1000, workingArea.Width), Math.Min(700, workingArea.Height));
                }
                bounds = new Rectangle(workingArea.Left + Math.Max(0, (workingArea.Width - size.Width) / 2), workingArea.Top + Math.Max(0, (workingArea.Height - size.Height) / 2), size.Width, size.Height);
            }
            // At least 160 pixels across and 80 down, or the whole window if it is smaller, must
            // overlap the working area. For example, Left 1800 on an area ending at 1920 fails,
            // because 1800 > 1760, and the window is recentered with its size kept.
            int minVisibleWidth = Math.Min(160, bounds.Width);
            int minVisibleHeight = Math.Min(80, bounds.Height);
            if (bounds.Right < workingArea.Left + minVisibleWidth || bounds.Left > workingArea.Right - minVisibleWidth || bounds.Bottom < workingArea.Top + minVisibleHeight || bounds.Top > workingArea.Bottom - minVisibleHeight)
            {
                bounds.Location = new Point(workingArea.Left + Math.Max(0, (workingArea.Width - bounds.Width) / 2), workingArea.Top + Math.Max(0, (workingArea.Height - bounds.Height) / 2));
            }
            return bounds;
        }

        /// <summary>
        /// Begins a batched update of the dock panel. Each call must be paired with one
        /// ExecuteGuarded. activeCount counts nesting: only the outermost call remembers the active
        /// document and suspends the active content's layout. Every call sends message 11 with
        /// wParam 0 to the panel handle and suspends panel layout once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ToggleRedraw()
        {
            if (dockPanel == null || ((Control)dockPanel).IsDisposed)
            {
                return;
            }
            bool first = activeCount == 0;
            activeCount++;
            if (first && ActiveContent != null && !((Control)ActiveContent).IsDisposed)
            {
                cachedItem = ((DockPanel)dockPanel).ActiveDocument as ImageDockContent;
                ((Control)ActiveContent).SuspendLayout();
            }
            Control panel = (Control)dockPanel;
            if (panel.IsHandleCreated)
            {
                SendMessage(panel.Handle, 11, 0, 0);
            }
            panel.SuspendLayout();
        }

        /// <summary>
        /// Ends one ToggleRedraw level. The count is decremented before the disposal check, so
        /// nesting stays balanced even if the panel is gone. Panel layout is resumed and message 11
        /// is sent with wParam 1 at every level. beforeRedraw runs between the layout resume and
        /// that message, and afterRedraw runs after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteGuarded(Action beforeRedraw = null, Action afterRedraw = null)
        {
            bool wasActive = activeCount > 0;
            if (wasActive)
            {
                activeCount--;
            }
            bool outermost = wasActive && activeCount == 0;
            if (dockPanel == null || ((Control)dockPanel).IsDisposed)
            {
                return;
            }
            Control panel = (Control)dockPanel;
            panel.ResumeLayout(true);
            if (beforeRedraw != null)
            {
                beforeRedraw();
            }
            bool hasHandle = panel.IsHandleCreated;
            if (hasHandle)
            {
                SendMessage(panel.Handle, 11, 1, 0);
            }
            if (afterRedraw != null)
            {
                afterRedraw();
            }
            // Only the outermost level restores focus. It uses the current active document, or the
            // one cached at the start if the current one is missing or disposed. It then clears
            // the cache and resumes the layout suspended in ToggleRedraw.
            if (outermost && ActiveContent != null && !((Control)ActiveContent).IsDisposed)
            {
                ImageDockContent restored = ((DockPanel)dockPanel).ActiveDocument as ImageDockContent;
                if (restored == null || ((Control)restored).IsDisposed)
                {
                    restored = (ImageDockContent)cachedItem;
                }
                cachedItem = null;
                ((ContainerControl)ActiveContent).ActiveControl = (Control)restored;
                ((Control)ActiveContent).ResumeLayout();
            }
            // Without a native handle there is no window to repaint directly, so the panel and its
            // children are invalidated instead.
            if (hasHandle)
            {
                RedrawDockWindow();
            }
            else
            {
                panel.Invalidate(true);
            }
        }

        /// <summary>
        /// Calls RefreshContent on each live item, skipping null or disposed entries. A null list
        /// is a no-op.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseItems(IList<ImageDockContent> items)
        {
            if (items == null)
            {
                return;
            }
            for (int index = 0; index < items.Count; index++)
            {
                ImageDockContent item = items[index];
                if (item != null && !((Control)item).IsDisposed)
                {
                    item.RefreshContent();
                }
            }
        }

        /// <summary>
        /// Calls UpdateState on each live item, with the same null and disposed skipping as the
        /// other item loops.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HideItems(IList<ImageDockContent> items)
        {
            if (items == null)
            {
                return;
            }
            for (int index = 0; index < items.Count; index++)
            {
                ImageDockContent item = items[index];
                if (item != null && !((Control)item).IsDisposed)
                {
                    item.UpdateState();
                }
            }
        }

        /// <summary>
        /// For each live item, syncs the float location and then fits the image inside a
        /// SuspendUpdates/ResumeUpdates pair. The finally block resumes updates even when fitting
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownItems(IList<ImageDockContent> items)
        {
            if (items == null)
            {
                return;
            }
            for (int index = 0; index < items.Count; index++)
            {
                ImageDockContent item = items[index];
                if (item != null && !((Control)item).IsDisposed)
                {
                    item.SyncFloatLocation();
                    item.SuspendUpdates();
                    try
                    {
                        item.FitImageToClient();
                    }
                    finally
                    {
                        item.ResumeUpdates();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole list through the shutdown pass before any item receives the close pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TerminateItems(IList<ImageDockContent> items)
        {
            ShutdownItems(items);
            CloseItems(items);
        }

        /// <summary>
        /// Takes any enumerable and clears pending flags on each live element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyItems(IEnumerable<ImageDockContent> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (ImageDockContent item in items)
            {
                if (item != null && !((Control)item).IsDisposed)
                {
                    item.ClearPendingFlags();
                }
            }
        }

        /// <summary>
        /// Tries to activate a live document, optionally writing debug traces. The logger object
        /// carries the owner and document into the deferred callback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenTrace(ImageDockContent document)
        {
            DocumentInfoLogger logger = new DocumentInfoLogger();
            logger.owner = this;
            logger.doc = document;
            if (logger.doc == null)
            {
                return;
            }
            Control documentControl = (Control)logger.doc;
            if (documentControl.IsDisposed)
            {
                return;
            }
            // Tracing is on only when an environment variable matches a fixed value, compared
            // case-insensitively, and the document is visible.
            logger.yuvOpenTrace = string.Equals(Environment.GetEnvironmentVariable((string)xwr(193180)), (string)xwr(124864), StringComparison.OrdinalIgnoreCase) && documentControl.Visible;
            if (logger.yuvOpenTrace)
            {
                Debug.WriteLine(string.Concat(new string[] { (string)xwr(197250), documentControl.Dock.ToString(), (string)xwr(183478), documentControl.ClientSize.Width.ToString(), (string)xwr(115682), documentControl.ClientSize.Height.ToString(), (string)xwr(181062), documentControl.Text }));
            }
            // A successful immediate activation ends here, so the deferred logging is not queued.
            if (TryActivate(logger.doc, true))
            {
                if (logger.yuvOpenTrace)
                {
                    Debug.WriteLine((string)xwr(197354) + documentControl.Text);
                }
                return;
            }
            // BeginInvoke needs a handle. Without one, nothing is queued and the document info is
            // never logged.
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(logger.LogDocumentInfo));
            }
        }
    }
}

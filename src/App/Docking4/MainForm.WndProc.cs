/*
 * Intercepts the form's window messages to draw its own frame, handle caption clicks over the
 * menu, rebuild the window on minimize, restore and maximize, and carry state across a move or
 * size loop. Most branches check the message id, then either set e.Result and return without
 * calling base.WndProc, or fall through to the one shared base call at the end. Fields link the
 * branches: IsHidden, dragMode2 and anchorBounds decide how a restore rebuilds the window, and
 * captureActive, captureOwner, captureMode and deferredLayout carry data from WM_ENTERSIZEMOVE to
 * WM_EXITSIZEMOVE. Layout batches are paired with EndLayout or FinishLayout, and overlays with
 * FlushComposition, mostly in finally blocks.
 */
namespace App.Docking4 {
    public partial class MainForm : System.Windows.Forms.Form, Hosting.IDockHost {
        protected override void WndProc(ref System.Windows.Forms.Message e) {
            // The inactive state is the low word of wParam, so the mask drops the minimized flag
            // in the high word; wParam 0x00010000 still counts as inactive.
            if (e.Msg == 0x0006 /*WM_ACTIVATE*/ && (e.WParam.ToInt64() & 0xFFFF) == 0 /*WA_INACTIVE*/) {
                ProcessMessages();
            }
            if (e.Msg == 0x00A1 /*WM_NCLBUTTONDOWN*/) {
                // Stores the hit-test code of the press so WM_ENTERSIZEMOVE can test it with
                // IsModeActive; WM_EXITSIZEMOVE resets it to 1.
                this.captureMode = e.WParam.ToInt32();
            }
            bool isCaptionClick = (e.Msg == 0x00A1 /*WM_NCLBUTTONDOWN*/ || e.Msg == 0x00A3 /*WM_NCLBUTTONDBLCLK*/) && e.WParam.ToInt32() == 2 /*HTCAPTION*/;
            // The casts run only for caption clicks, thanks to the short-circuit, and need
            // ContentPanel to be a MenuStrip. When BeginMenuDrag accepts, the message is consumed
            // with result 0, so the default caption move never starts; the last argument marks a
            // double-click.
            if (isCaptionClick && IsPointInMenu((System.Windows.Forms.MenuStrip)this.ContentPanel) && BeginMenuDrag((System.Windows.Forms.MenuStrip)this.ContentPanel, e.Msg == 0x00A3)) {
                e.Result = System.IntPtr.Zero;
                return;
            }
            // A caption release is consumed only when ProcessPendingEvents reports true; otherwise
            // it continues to normal handling.
            if (e.Msg == 0x00A2 /*WM_NCLBUTTONUP*/ && e.WParam.ToInt32() == 2 /*HTCAPTION*/ && ProcessPendingEvents()) {
                e.Result = System.IntPtr.Zero;
                return;
            }
            // Logs activation messages with message id, wParam and lParam, all formatted with the
            // same pattern; the message is not consumed here.
            if (this.enableNcActivate && (e.Msg == 0x0006 /*WM_ACTIVATE*/ || e.Msg == 0x001C /*WM_ACTIVATEAPP*/ || e.Msg == 0x0021 /*WM_MOUSEACTIVATE*/)) {
                string[] parts = new string[6];
                parts[0] = (string)LoadText(201830);
                parts[1] = e.Msg.ToString((string)LoadText(190880));
                parts[2] = (string)LoadText(201862);
                parts[3] = e.WParam.ToInt64().ToString((string)LoadText(190880));
                parts[4] = (string)LoadText(201886);
                parts[5] = e.LParam.ToInt64().ToString((string)LoadText(190880));
                WriteLog((string)ConcatAll(parts));
            }
            if (e.Msg == 0x0215 /*WM_CAPTURECHANGED*/) {
                // Default capture handling runs first, then ScheduleRefresh; the return keeps
                // every later branch from seeing this message.
                WriteLog((string)ConcatPair(LoadText(201910), DescribeWindow(e.LParam)));
                base.WndProc(ref e);
                ScheduleRefresh();
                return;
            }
            if (e.Msg == 0x0083 /*WM_NCCALCSIZE*/) {
                // Returning 0 without default handling leaves the client area equal to the whole
                // window rectangle, so no standard frame is reserved.
                e.Result = System.IntPtr.Zero;
                return;
            }
            if (e.Msg == 0x0085 /*WM_NCPAINT*/) {
                // The default frame is never painted; UpdateLayoutState runs instead.
                UpdateLayoutState();
                e.Result = System.IntPtr.Zero;
                return;
            }
            if (e.Msg == 0x0086 /*WM_NCACTIVATE*/) {
                UpdateLayoutState();
                // Returning 1 lets the activation change go ahead while skipping the default
                // caption redraw.
                e.Result = new System.IntPtr(1);
                return;
            }
            // A nonzero wParam means the window is being enabled; only then does ScheduleStart
            // follow the default handling.
            if (e.Msg == 0x000A /*WM_ENABLE*/ && HandlesDiffer(e.WParam, System.IntPtr.Zero)) {
                base.WndProc(ref e);
                ScheduleStart();
                return;
            }

            // -1 marks messages other than WM_SIZE, so none of the size-type comparisons below can
            // match.
            int sizeType = e.Msg == 0x0005 /*WM_SIZE*/ ? e.WParam.ToInt32() : -1;
            // Example: SIZE_MAXIMIZED while IsHidden, with allowResize and isCaptureEnabled false,
            // sets isResizedWhileHidden, isMaximizedFromHidden, isMaximized and isMaximizing;
            // after the base call isMaximizedFromHidden wins because it comes first in the else-if
            // chain.
            bool isResizedWhileHidden = e.Msg == 0x0005 && this.IsHidden && !this.allowResize && (sizeType == 0 /*SIZE_RESTORED*/ || sizeType == 2 /*SIZE_MAXIMIZED*/);
            bool isRestored = isResizedWhileHidden && sizeType == 0;
            bool isMaximizedFromHidden = isResizedWhileHidden && sizeType == 2;
            bool isMaximized = e.Msg == 0x0005 && sizeType == 2 && !this.allowResize;
            bool isMaximizing = isMaximized && !this.isCaptureEnabled;
            bool isRestoring = e.Msg == 0x0005 && this.isCaptureEnabled && !this.allowResize && sizeType == 0;
            // A nonzero retryCount suppresses opening a layout batch; the same flag gates
            // EndLayout in the final finally, so only an opened batch is closed.
            bool sizeLayoutStarted = (isResizedWhileHidden || isRestoring || isMaximizing) && this.retryCount == 0;
            if (sizeLayoutStarted) {
                LayoutContents();
            }
            if (e.Msg == 0x0005 /*WM_SIZE*/) {
                HandleStateChange(sizeType);
                if (sizeType != 1 /*SIZE_MINIMIZED*/ && this.retryCount > 0) {
                    long size = e.LParam.ToInt64();
                    // Width is the low word of lParam and height the high word; 0x02580320 gives
                    // 800 by 600. Minimized sizes are not recorded.
                    this.lastSize = new System.Drawing.Size((int)(size & 0xFFFF), (int)(size >> 16 & 0xFFFF));
                }
            }
            if (e.Msg == 0x0005 /*WM_SIZE*/ && sizeType == 1 /*SIZE_MINIMIZED*/) {
                // On minimize the cached bounds become the anchor only if the window is not
                // already hidden, the mode is Normal and no anchor exists yet, so repeated
                // minimizes keep the first anchor for a later Normal restore.
                if (!this.IsHidden && this.dragMode2 == DragMode.Normal && this.anchorBounds.IsEmpty && !this.cachedBounds.IsEmpty) {
                    this.anchorBounds = this.cachedBounds;
                }
                this.IsHidden = true;
            }
            else if (isMaximized) {
                // isCaptureEnabled set here lets a later SIZE_RESTORED count as isRestoring.
                this.isCaptureEnabled = true;
            }
            if (isResizedWhileHidden) {
                this.isCaptionHot = false;
            }
            if (e.Msg == 0x0024 /*WM_GETMINMAXINFO*/) {
                // FillMinMaxInfo fills the structure that lParam points to, and the default
                // handling is skipped.
                FillMinMaxInfo(e.LParam);
                e.Result = System.IntPtr.Zero;
                return;
            }

            // The low four bits of a system command are reserved for the system, so 0xFFF0 keeps
            // only the command; 0xF032 becomes SC_MAXIMIZE.
            int command = e.Msg == 0x0112 /*WM_SYSCOMMAND*/ ? e.WParam.ToInt32() & 0xFFF0 : 0;
            bool minimizeLayoutStarted = false;
            bool minimizeOverlay = false;
            if (e.Msg == 0x0112 /*WM_SYSCOMMAND*/ && command == 0xF020 /*SC_MINIMIZE*/) {
                ApplyWindowState4();
                // An overlay with an empty rectangle is requested before the layout pass; the
                // minimize itself happens in the base call below, and the final finally closes
                // both.
                minimizeOverlay = TryUpdateOverlay(System.Drawing.Rectangle.Empty);
                if (this.retryCount == 0) {
                    try {
                        LayoutAll(true);
                        minimizeLayoutStarted = true;
                    }
                    catch {
                        // A throw here leaves the method before the final try, so the catch
                        // flushes the overlay itself and clears the flag before rethrowing.
                        FlushComposition(minimizeOverlay);
                        minimizeOverlay = false;
                        throw;
                    }
                }
            }
            // A restore while hidden is split by dragMode2 into FullScreen, Normal and Maximized
            // paths; each one consumes the message with result 0.
            if (e.Msg == 0x0112 /*WM_SYSCOMMAND*/ && command == 0xF120 /*SC_RESTORE*/ && this.IsHidden && this.dragMode2 == DragMode.FullScreen) {
                System.Drawing.Rectangle bounds = this.anchorBounds;
                if (bounds.IsEmpty) {
                    // With no anchor stored, the working area of the screen that holds the form is
                    // used.
                    bounds = GetWorkingArea(ScreenFromControl(this));
                }
                bool overlay = TryUpdateOverlay(bounds);
                bool layoutStarted = false;
                try {
                    LayoutContents();
                    // The flag is set only after LayoutContents returns, so EndLayout runs only
                    // for an opened batch; the nested finally still flushes the overlay if
                    // EndLayout throws.
                    layoutStarted = true;
                    this.IsHidden = false;
                    this.isMouseActive = false;
                    this.isCaptureEnabled = false;
                    // With allowResize true, WM_NCHITTEST reports the whole window as client and
                    // the later maximize and restore overrides are skipped.
                    this.allowResize = true;
                    SetControlBounds(this, bounds);
                    ApplyRestoredBounds(bounds);
                    SetFormFlag(this, true);
                    SetControlVisible(this.cachedSlot94, true);
                    SetButtonImage(this.RightControl, AlternateState);
                    UpdateFullScreenButton();
                    UpdateWindowRegion();
                }
                finally {
                    try {
                        if (layoutStarted) {
                            EndLayout();
                        }
                    }
                    finally {
                        FlushComposition(overlay);
                    }
                }
                e.Result = System.IntPtr.Zero;
                return;
            }
            if (e.Msg == 0x0112 /*WM_SYSCOMMAND*/ && command == 0xF120 /*SC_RESTORE*/ && this.IsHidden && this.dragMode2 == DragMode.Normal) {
                System.Drawing.Rectangle bounds = this.anchorBounds.IsEmpty ? ComputeStartBounds() : this.anchorBounds;
                bool overlay = TryUpdateOverlay(bounds);
                bool layoutStarted = false;
                try {
                    LayoutContents();
                    layoutStarted = true;
                    // The Normal path hands the message and target bounds to ProcessWindowMessage
                    // instead of the default handling.
                    ProcessWindowMessage(ref e, bounds);
                    this.IsHidden = false;
                    this.isMouseActive = false;
                    this.isCaptureEnabled = false;
                    SetControlVisible(this.cachedSlot94, false);
                    SetButtonImage(this.RightControl, ActivateTag);
                    UpdateFullScreenButton();
                    UpdateLayout();
                }
                finally {
                    try {
                        if (layoutStarted) {
                            EndLayout();
                        }
                    }
                    finally {
                        FlushComposition(overlay);
                    }
                }
                e.Result = System.IntPtr.Zero;
                return;
            }
            if (e.Msg == 0x0112 /*WM_SYSCOMMAND*/ && command == 0xF120 /*SC_RESTORE*/ && this.IsHidden && this.dragMode2 == DragMode.Maximized) {
                // Here the bounds only place the overlay; the default handling performs the
                // restore, then capture mode is turned on and ApplyWindowState2 runs.
                System.Drawing.Rectangle bounds = ClampBounds(AdjustBounds(ComputeStartBounds()));
                bool overlay = TryUpdateOverlay(bounds);
                bool layoutStarted = false;
                try {
                    LayoutContents();
                    layoutStarted = true;
                    base.WndProc(ref e);
                    this.IsHidden = false;
                    this.isMouseActive = false;
                    this.isCaptureEnabled = true;
                    ApplyWindowState2();
                }
                finally {
                    try {
                        if (layoutStarted) {
                            EndLayout();
                        }
                    }
                    finally {
                        FlushComposition(overlay);
                    }
                }
                e.Result = System.IntPtr.Zero;
                return;
            }
            // Reached for restores that no hidden path took: while not in resize mode and counted
            // as maximized by flag, window state or screen coverage, ApplyNormalLayout replaces
            // the default restore.
            if (e.Msg == 0x0112 /*WM_SYSCOMMAND*/ && command == 0xF120 /*SC_RESTORE*/ && !this.allowResize && !this.isCaptureReleased
                && (this.isCaptureEnabled || GetWindowState(this) == System.Windows.Forms.FormWindowState.Maximized || IsCoveringScreen())) {
                ApplyNormalLayout();
                e.Result = System.IntPtr.Zero;
                return;
            }
            if (e.Msg == 0x0112 /*WM_SYSCOMMAND*/ && command == 0xF030 /*SC_MAXIMIZE*/ && !this.allowResize) {
                // Maximize is replaced by ApplyMaximizedLayout unless allowResize is set.
                ApplyMaximizedLayout();
                e.Result = System.IntPtr.Zero;
                return;
            }

            if (e.Msg == 0x0084 /*WM_NCHITTEST*/) {
                // The default hit test runs first so e.Result holds its code. Then: resize mode
                // makes the whole window client; screen coverage makes only the menu a caption; a
                // pending capture or a non-client default is kept; otherwise HitTest may replace a
                // client result with its own code.
                base.WndProc(ref e);
                if (this.allowResize) {
                    e.Result = ToHandle(1 /*HTCLIENT*/);
                    return;
                }
                if (IsCoveringScreen()) {
                    e.Result = IsPointInMenu((System.Windows.Forms.MenuStrip)this.ContentPanel) ? ToHandle(2 /*HTCAPTION*/) : ToHandle(1 /*HTCLIENT*/);
                    return;
                }
                if (this.isCapturePending) {
                    return;
                }
                if (!HandlesEqual(e.Result, ToHandle(1 /*HTCLIENT*/))) {
                    return;
                }
                int hit = HitTest(e.LParam);
                if (hit == 1) {
                    return;
                }
                e.Result = ToHandle(hit);
                return;
            }

            if (e.Msg == 0x0231 /*WM_ENTERSIZEMOVE*/) {
                this.isCaptionHot = true;
                // Decided once at the start of the move or size loop and read at the end as
                // wasActive.
                this.captureActive = this.isCapturePending || IsModeActive(this.captureMode);
                if (this.captureActive) {
                    this.deferredLayout = false;
                    // The as cast yields null when the active content is another type, which skips
                    // sizing.
                    App.Docking3.ImageDockContent content = this.dockPanel != null ? GetActiveContent(this.dockPanel) as App.Docking3.ImageDockContent : null;
                    this.captureOwner = content;
                    if ((object)content != null && !IsObjectDisposed(content)) {
                        try {
                            ApplyDocumentSize(content, ComputeDocumentSize(content));
                        }
                        catch (System.Exception ex) {
                            // Sizing failures are only logged, so the move or size loop still
                            // starts.
                            WriteLog(ConcatFourStrings(LoadText(201982), GetTypeName(GetExceptionType(ex)), LoadText(123126), GetExceptionMessage(ex)));
                        }
                    }
                }
                else {
                    this.captureOwner = null;
                    // While set, WM_ERASEBKGND is answered without erasing until the loop ends.
                    this.deferredLayout = true;
                }
            }
            else if (e.Msg == 0x0232 /*WM_EXITSIZEMOVE*/) {
                bool wasActive = this.captureActive;
                this.isCaptionHot = false;
                // In this method captureOwner holds only an ImageDockContent or null, so the
                // direct cast matches what was stored.
                App.Docking3.ImageDockContent content = (App.Docking3.ImageDockContent)this.captureOwner;
                // A missing or disposed stored owner falls back to whatever content is active now.
                if ((object)content == null || IsObjectDisposed(content)) {
                    content = this.dockPanel != null ? GetActiveContent(this.dockPanel) as App.Docking3.ImageDockContent : null;
                }
                try {
                    this.deferredLayout = false;
                    ProcessPendingUpdates();
                    if ((object)content != null) {
                        if (wasActive) {
                            CompleteCapture(content);
                        }
                        else {
                            ConfigureRefreshTimer(content);
                        }
                    }
                    SetTracking(this, false);
                }
                finally {
                    // The reset runs even if CompleteCapture throws, so the next loop starts
                    // clean.
                    this.captureActive = false;
                    this.captureOwner = null;
                    this.captureMode = 1;
                }
            }

            if (e.Msg == 0x0014 /*WM_ERASEBKGND*/ && this.deferredLayout) {
                // A nonzero result tells Windows the background is erased, so nothing is drawn.
                e.Result = new System.IntPtr(1);
                return;
            }

            // Diagnostic logging stops after 40 of these messages in total; the messages
            // themselves are not consumed.
            if (this.enableNcPaint && this.attemptCount < 40) {
                switch (e.Msg) {
                case 0x000F: /*WM_PAINT*/
                    WriteLog((string)LoadText(183498));
                    this.attemptCount++;
                    break;
                case 0x0014: /*WM_ERASEBKGND*/
                    WriteLog((string)LoadText(183518));
                    this.attemptCount++;
                    break;
                case 0x0018: /*WM_SHOWWINDOW*/
                    WriteLog((string)LoadText(183548));
                    this.attemptCount++;
                    break;
                case 0x0047: /*WM_WINDOWPOSCHANGED*/
                    WriteLog((string)LoadText(183578));
                    this.attemptCount++;
                    break;
                }
            }

            try {
                // The shared default handling for every message not consumed above; the follow-up
                // work uses flags computed before this call.
                base.WndProc(ref e);
                if (isRestored) {
                    this.IsHidden = false;
                    this.isMouseActive = false;
                    this.isCaptureEnabled = false;
                    UpdateLayout();
                    if (IsShown(this.cachedSlot94)) {
                        SetControlVisible(this.cachedSlot94, false);
                    }
                    if (GetItemState(this.RightControl) != ActivateTag) {
                        SetButtonImage(this.RightControl, ActivateTag);
                    }
                }
                else if (isMaximizedFromHidden) {
                    ApplyWindowState2();
                    this.IsHidden = false;
                    this.isMouseActive = false;
                }
                else if (isMaximized) {
                    ApplyWindowState2();
                }
                else if (e.Msg == 0x0005 /*WM_SIZE*/ && sizeType == 0 /*SIZE_RESTORED*/) {
                    // ApplyBorderlessStyle runs only when deferCount is zero and IsReady is false.
                    if (this.deferCount == 0 && !IsReady()) {
                        ApplyBorderlessStyle();
                    }
                    this.isCaptureEnabled = false;
                }
            }
            finally {
                if (sizeLayoutStarted) {
                    EndLayout();
                }
                // FinishLayout closes the minimize batch, and the inner finally flushes its
                // overlay even if that throws.
                if (minimizeLayoutStarted) {
                    try {
                        FinishLayout(false);
                    }
                    finally {
                        FlushComposition(minimizeOverlay);
                    }
                }
                else if (minimizeOverlay) {
                    FlushComposition(minimizeOverlay);
                }
            }
        }
    }
}

/*
 * Menu and toolbar event handlers for the main docking form. Most of them take the active document
 * from dockPanel, keep it only if it is an ImageDockContent, and pass it to a helper such as
 * ApplyEngineFilter, RefreshEngine or ApplyAction. The toggle handlers read a pane's visibility or
 * a WindowSettings flag and pass its negation to an Update method. The label in cachedSlot124 is
 * styled as a link by ApplyDocumentTitle and gets its cursor swapped by two handlers. OnOpenRecent
 * passes the document label to OpenPath, which starts a shell process for that file or its folder.
 * OnMinimizeWindow needs ApplyWindowState4 to record the drag mode and bounds before the window
 * state changes, and it undoes its layout and overlay calls in finally blocks.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using AForge.Imaging.Filters;
using Common;
using App.Docking3;
using Hosting;
using ImageFilters2;
using Settings;
using Animation;

#pragma warning disable 162, 219, 414, 649

namespace App.Docking4
{
    public partial class MainForm : System.Windows.Forms.Form, IDockHost
    {
        /// <summary>
        /// Closes every ImageDockContent in the dock panel and leaves contents of other types open.
        /// It walks from the last index down to 0, so any content that CloseContent removes cannot
        /// shift the indexes still to be visited. DockPanes is cleared afterwards even when nothing
        /// was closed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CloseAllDocuments(System.Object? e, System.EventArgs? h)
        {
            for (System.Int32 i = GetCount(GetContents(dockPanel)) - 1; i >= 0; i--)
            {
                if (!(GetItem(GetContents(dockPanel), i) is ImageDockContent _va))
                {
                    continue;
                }
                CloseContent(_va);
            }
            ClearItems(DockPanes);
        }
        /// <summary>
        /// These are thin handlers that forward to one method with no checks of their own, and they
        /// ignore their event arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshDocuments(System.Object? e, System.EventArgs? h) { ImportFiles(); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnShowToolbar(System.Object? e, System.EventArgs? h) { SetFitToScreen(true); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSaveAll(System.Object? e, System.EventArgs? h) { RunExportFlow(); }
        /// <summary>
        /// Closes the active document through its dock handler. When no document is active, it does
        /// nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnActivateDocument(System.Object? e, System.EventArgs? h)
        {
            if (GetActiveDocument(dockPanel) != null) { CloseDockHandler(GetDockHandler(GetActiveDocument(dockPanel))); }
        }
        /// <summary>
        /// Passes the active document to ApplyAction with ActionKind.DocumentChanged. It returns
        /// early when dockPanel is null or the active document is not an ImageDockContent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDocumentChanged2(System.Object? e, System.EventArgs? h)
        {
            ImageDockContent _va = (null == dockPanel ? null : GetActiveDocument(dockPanel) as ImageDockContent);
            if (_va == null) { return; }
            ApplyAction(_va, fa.ActionKind.DocumentChanged);
        }
        /// <summary>
        /// Only calls CaptureToFile, and the event arguments are unused.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnClearHistory(System.Object? e, System.EventArgs? h)
        {
            CaptureToFile();
        }
        /// <summary>
        /// Sends the active document's label to OpenPath. A null or empty label skips the call, and
        /// so does a missing ImageDockContent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnOpenRecent(System.Object? e, System.EventArgs? h)
        {
            ImageDockContent _va = (null == dockPanel ? null : GetActiveDocument(dockPanel) as ImageDockContent);
            if (_va == null) { return; }
            if (!IsNullOrEmptyText(GetDocumentLabel(_va)))
            {
                OpenPath((System.String)GetDocumentLabel(_va));
            }
        }
        /// <summary>
        /// Sets the hand cursor on the label's cursor target only while HasReadableActiveDocument
        /// holds. This is the same condition under which ApplyDocumentTitle shows the label as a
        /// link.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSelectionChanged(System.Object? e, System.EventArgs? h)
        {
            if (!HasReadableActiveDocument()) { return; }
            if (GetCursorTarget(cachedSlot124) != null) { SetControlCursor(GetCursorTarget(cachedSlot124), GetHandCursor()); }
        }
        /// <summary>
        /// Restores the default cursor with no document check, so it undoes whatever
        /// OnSelectionChanged set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnPasteRequested(System.Object? e, System.EventArgs? h)
        {
            if (GetCursorTarget(cachedSlot124) != null) { SetControlCursor(GetCursorTarget(cachedSlot124), GetDefaultCursor()); }
        }
        /// <summary>
        /// Returns true only when dockPanel is not null, the active document is an ImageDockContent
        /// and its label is neither null nor empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Boolean HasReadableActiveDocument()
        {
            ImageDockContent? _va = dockPanel == null ? null : GetActiveDocument(dockPanel) as ImageDockContent;
            return (_va != null) && !IsNullOrEmptyText(GetDocumentLabel(_va));
        }
        /// <summary>
        /// Brings the label in cachedSlot124 in line with document e. Link styling, text and cursor
        /// are each written only when they differ from the current state. With a null e or an empty
        /// label, b is false: the link style is removed, the text becomes String.Empty and the
        /// cursor goes back to the default. Otherwise the text is a fixed looked-up string, not the
        /// document label itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyDocumentTitle(ImageDockContent e)
        {
            // Without the label there is nothing to update, so it returns before touching e.
            if (cachedSlot124 == null) { return; }
            System.Boolean b = (e != null && !IsNullOrEmptyText(GetDocumentLabel(e)));
            if (IsLabelLink(cachedSlot124) != b) { SetLabelLink(cachedSlot124, b); }
            System.String text = b ? (System.String)ToDisplayString(LookupString(238912)) : System.String.Empty;
            if (!TextEquals(GetItemText(cachedSlot124), text, System.StringComparison.Ordinal))
            {
                SetLabelText(cachedSlot124, text);
            }
            if (!b && GetCursorTarget(cachedSlot124) != null)
            {
                SetControlCursor(GetCursorTarget(cachedSlot124), GetDefaultCursor());
            }
        }
        /// <summary>
        /// Copies o into the text of f only when the two differ under ordinal comparison. A null f
        /// is ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ContainsOrdinal(System.Object f, System.Object o)
        {
            if (f != null)
            {
                if (!TextEquals(GetText(f), o, System.StringComparison.Ordinal))
                {
                    SetControlText(f, o);
                }
            }
        }
        /// <summary>
        /// Resolves w to a full path and starts a shell process for it: for the file itself if it
        /// exists, or else for its parent directory if that exists. If neither exists, nothing
        /// happens and no message is shown. Any exception in these steps is reported in a warning
        /// message box instead of being thrown. Example: if w names a deleted file whose folder
        /// still exists, the folder branch runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenPath(System.String w)
        {
            if (IsNullOrEmptyText(w)) { return; }
            try
            {
                System.String w0 = (System.String)ResolveFullPath(w);
                if (FileExists(w0))
                {
                    // Both branches use the same program string. The argument is the path with
                    // looked-up strings concatenated around it, and the two branches differ only
                    // in the leading piece.
                    System.Diagnostics.ProcessStartInfo f0 = new System.Diagnostics.ProcessStartInfo((System.String)LookupString(238958), (System.String)ConcatTexts(LookupString(238986), w0, LookupString(158534)));
                    // With UseShellExecute set, the operating system shell resolves the program
                    // name.
                    SetUseShellExecute(f0, true);
                    StartProcess(f0);
                    // This return keeps the directory branch from also opening the folder after
                    // the file.
                    return;
                }
                System.String w1 = (System.String)GetDirectoryName(w0);
                // Returns quietly when no directory can be taken from the path or the directory is
                // missing.
                if (IsNullOrEmptyText(w1) || !DirectoryExists(w1)) { return; }
                System.Diagnostics.ProcessStartInfo f1 = new System.Diagnostics.ProcessStartInfo((System.String)LookupString(238958), (System.String)ConcatTexts(LookupString(158534), w1, LookupString(158534)));
                SetUseShellExecute(f1, true);
                StartProcess(f1);
            }
            catch (System.Exception e)
            {
                // The message is a looked-up prefix followed by the exception's message, shown
                // with an OK button and an exclamation icon.
                MessageDialogs.ShowMessage(ConcatTexts(ToDisplayString(LookupString(239008)), GetErrorMessage(e)), ToDisplayString(LookupString(239070)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, true);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRelayout(System.Object? e, System.EventArgs? h)
        {
            // Closes the whole form.
            CloseForm(this);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnToggleRuler(System.Object? e, System.EventArgs? h)
        {
            // The toggle handlers read the current state and pass its negation to the matching
            // Update method. Each click therefore flips the setting once.
            UpdateLeftPane(HasLeftPane() == false);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnToggleStatusBar(System.Object? e, System.EventArgs? h)
        {
            UpdateRightPane(HasRightPane() == false);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnToggleGrid(System.Object? e, System.EventArgs? h)
        {
            // Binder is cast to WindowSettings on each use, and the grid toggle is driven by its
            // IsLocked flag.
            UpdateTopPane(!(((WindowSettings)Binder).IsLocked));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnToggleLineNumbers(System.Object? e, System.EventArgs? h)
        {
            UpdateDocumentPane(HasDocumentPane() == false);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCloseActive(System.Object? e, System.EventArgs? h)
        {
            // A null active document passes this cast and is then rejected by the type pattern.
            // RefreshEngine therefore only ever receives an ImageDockContent.
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            if (!(_dc is ImageDockContent _va)) { return; }
            RefreshEngine(_va);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnToggleAutoSave(System.Object? e, System.EventArgs? h)
        {
            ((WindowSettings)Binder).AutoSaveEnabled = !((WindowSettings)Binder).AutoSaveEnabled;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnOpenHelp(System.Object? e, System.EventArgs? h)
        {
            // Help and About differ only in the looked-up key passed to ApplyStateAndNotify.
            ApplyStateAndNotify((System.String)LookupString(6676));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnOpenAbout(System.Object? e, System.EventArgs? h)
        {
            ApplyStateAndNotify((System.String)LookupString(6644));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnExtractBlueChannel(System.Object? e, System.EventArgs? h)
        {
            // The channel handlers all follow the same pattern. They take the active document,
            // skip anything that is not an ImageDockContent, and apply a new filter through
            // ApplyEngineFilter.
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent va = (null == _dc ? null : (_dc as ImageDockContent));
            // Index 0 picks the blue channel, in the library's order blue 0, green 1, red 2 used by
            // the three RGB handlers.
            if (!(null == va)) { ApplyEngineFilter(va, new ExtractChannel((short)0)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnExtractGreenChannel(System.Object? e, System.EventArgs? h)
        {
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent va = (null == _dc ? null : (_dc as ImageDockContent));
            if (!(null == va)) { ApplyEngineFilter(va, new ExtractChannel((short)1)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnExtractRedChannel(System.Object? e, System.EventArgs? h)
        {
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent va = (null == _dc ? null : (_dc as ImageDockContent));
            if (!(null == va)) { ApplyEngineFilter(va, new ExtractChannel((short)2)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnExtractLuma(System.Object? e, System.EventArgs? h)
        {
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent va = (null == _dc ? null : (_dc as ImageDockContent));
            // In the YCbCr filter, index 0 selects Y, 1 selects Cb and 2 selects Cr, which mirrors
            // the RGB handlers above.
            if (!(null == va)) { ApplyEngineFilter(va, new YCbCrExtractChannel((short)0)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnExtractChromaBlue(System.Object? e, System.EventArgs? h)
        {
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent va = (null == _dc ? null : (_dc as ImageDockContent));
            if (!(null == va)) { ApplyEngineFilter(va, new YCbCrExtractChannel((short)1)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnExtractChromaRed(System.Object? e, System.EventArgs? h)
        {
            DockContent _dc = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent va = (null == _dc ? null : (_dc as ImageDockContent));
            if (!(null == va)) { ApplyEngineFilter(va, new YCbCrExtractChannel((short)2)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnToggleSpellCheck(System.Object? e, System.EventArgs? h)
        {
            // Passes the negated SpellCheckEnabled to UpdateActiveContent.
            UpdateActiveContent(!((WindowSettings)Binder).SpellCheckEnabled);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyDocumentSettings(ImageDockContent e)
        {
            AnimationClip _mr;
            System.Boolean show;
            FilterPanel.DecodeRequest ov;
            if (null == e) { return; }
            if (IsObjectDisposed(e)) { return; }
            System.Object source;
            if (UsesRecord(e))
            {
                source = BuildRecord(e);
            }
            else
            {
                source = GetAnimation(e);
            }
            _mr = (AnimationClip)source;
            if (_mr == null) { return; }
            if (!CanAnimate(_mr)) { return; }
            if (GetFrameCount(_mr) <= 1) { return; }
            show = !IsAnimationPaused(_mr);
            if (GetViewer(e) != null)
            {
                SetPanEnabled(GetViewer(e), show);
            }
            if (HasMetrics(e))
            {
                e.Metrics.IsEnabled = show;
            }
            if (HasOptions(e))
            {
                // Options is read into a local, changed and assigned back, so the new flag reaches
                // e through the Options setter.
                ov = e.Options;
                ov.HasThumbnail = show;
                e.Options = ov;
            }
            // The caption is updated before Activate, so it already matches show when e becomes
            // active.
            UpdateCaption(show);
            Activate(e);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnMinimizeWindow(System.Object? e, System.EventArgs? h)
        {
            System.Boolean previousValue = false;
            System.Boolean isMaximized = false;

            ApplyWindowState4();
            previousValue = TryUpdateOverlay(System.Drawing.Rectangle.Empty);
            try
            {
                LayoutAll(true);
                isMaximized = true;
                SetFormWindowState(this, System.Windows.Forms.FormWindowState.Minimized);
            }
            finally
            {
                try
                {
                    if (isMaximized) { FinishLayout(false); }
                }
                finally { FlushComposition(previousValue); }
            }
            RefreshTarget();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyWindowState4()
        {
            // Chooses dragMode2 after collecting the visible documents into candidateDocuments.
            // allowResize gives FullScreen and stores the window bounds in anchorBounds. A
            // maximized or screen-covering window gives Maximized and leaves both stored bounds
            // unchanged. Anything else gives Normal and sets anchorBounds and cachedBounds to the
            // current bounds.
            CollectVisibleDocuments(candidateDocuments);
            if (allowResize)
            {
                dragMode2 = MainForm.DragMode.FullScreen;
                anchorBounds = GetWindowBounds();
            }
            else if (GetWindowState(this) == System.Windows.Forms.FormWindowState.Maximized || IsCoveringScreen())
            {
                dragMode2 = MainForm.DragMode.Maximized;
            }
            else
            {
                dragMode2 = MainForm.DragMode.Normal;
                anchorBounds = GetWindowBounds();
                cachedBounds = anchorBounds;
            }
            // isMouseActive is true only in the Maximized case.
            isMouseActive = dragMode2 == MainForm.DragMode.Maximized;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnResetLayout(System.Object? e, System.EventArgs? h)
        {
            ResetLayout2();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetLayout2()
        {
            if (allowResize)
            {
                ExitFullScreen();
                return;
            }
            if (IsCoveringScreen())
            {
                ApplyNormalLayout();
            }
            else ApplyMaximizedLayout();
            RefreshTarget();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnControlAdded(System.Object? sender, System.Windows.Forms.ControlEventArgs e) { SubscribeDescendants((System.Windows.Forms.Control)GetEventControl(e)); }
    }
}

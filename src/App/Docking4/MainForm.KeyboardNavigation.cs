/*
 * Routes keyboard input for the main window and works out which docked image content keyboard
 * commands act on. ProcessCmdKey checks Ctrl pane toggles first, then unmodified navigation keys,
 * then Ctrl+Tab, and passes anything left to the base form. Navigation keys go through
 * HandleNavigationKey, which acts on the active dock content; playable content gets frame controls
 * and browsable content gets image paging. The helpers walk each control's parent chain to tell
 * whether focus sits in a text editor, an EditorPanel, or a browser-typed control inside the dock
 * panel. ScheduleFocusUpdate uses the deferredQueued flag and the dockIndex2 counter to queue one
 * deferred active-document update at a time.
 */
namespace App.Docking4
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using App.Docking3;
    using App.Editing;
    using Playback;

    public partial class MainForm
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryActivate(ImageDockContent e, bool h)
        {
            if (e == null || IsObjectDisposed(e))
            {
                return false;
            }
            if (dockPanel == null || IsObjectDisposed(dockPanel))
            {
                return false;
            }
            // Logging needs both the setting comparison and ShouldTrace(e) to pass; the result is
            // computed once and reused for all three log writes.
            bool logEnabled = TextEquals(ReadSetting(DecodeString(193180)), DecodeString(124864), StringComparison.OrdinalIgnoreCase) && ShouldTrace(e);
            if (logEnabled)
            {
                this.WriteLog(Concat(new string[] { "WTW::ShouldRouteHotkeyOwnershipForAnchor enter SyntaxMemberId=", h.ToString(), " activated=", HasFocus(e).ToString(), " size=",
                    GetElementSize(e).Width.ToString(), "x", GetElementSize(e).Height.ToString(), " kind=", (string)GetKindName(e) }));
            }
            // The dock panel is focused before the element, so focus passes through the panel that
            // hosts the element.
            FocusElement(dockPanel);
            FocusElement(e);
            // The size is read after focusing, and this value is what gets checked and logged.
            System.Drawing.Size size = GetElementSize(e);
            // Activation counts as done only when the element has focus and both sides exceed one
            // pixel; for example, 1x400 or 300x1 fails and falls through to return false.
            if (HasFocus(e) && size.Width > 1 && size.Height > 1)
            {
                PrepareActivation(e);
                this.UpdateZoomLabel(e);
                if (h)
                {
                    // When h is true, RequestClose(true) runs only after activation succeeded and
                    // the zoom label was updated.
                    e.RequestClose(true);
                }
                if (logEnabled)
                {
                    this.WriteLog(Concat(new string[] { "WTW::ShouldRouteHotkeyOwnershipForAnchor activate begin SyntaxMemberId=", h.ToString(), " size=", size.Width.ToString(), "x", size.Height.ToString(), " kind=", (string)GetKindName(e) }));
                }
                return true;
            }
            if (logEnabled)
            {
                this.WriteLog(Concat(new string[] { (string)DecodeString(197562), HasFocus(e).ToString(), " size=",
                    size.Width.ToString(), "x", size.Height.ToString(), " kind=", (string)GetKindName(e) }));
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool ProcessCmdKey(ref Message e, Keys h)
        {
            // Splits the key data into the key code and the modifier bits; for example,
            // Ctrl+Shift+H gives key code H and modifiers Control|Shift.
            Keys keys = h & Keys.KeyCode;
            Keys keys2 = h & Keys.Modifiers;
            // Only the Control bit is required and Alt must be clear; Shift does not matter, so
            // Ctrl+Shift+H still toggles the left pane.
            if ((keys2 & Keys.Control) == Keys.Control && (keys2 & Keys.Alt) == Keys.None)
            {
                // Each toggle reads the current pane state and sets its opposite, so pressing the
                // same shortcut twice restores the layout.
                switch (keys)
                {
                    case Keys.H:
                        this.UpdateLeftPane(!this.HasLeftPane());
                        return true;

                    case Keys.N:
                        this.UpdateRightPane(!this.HasRightPane());
                        return true;

                    case Keys.J:
                        this.UpdateDocumentPane(!this.HasDocumentPane());
                        return true;
                }
            }
            // Navigation keys are handled here only with no modifiers, when input is not captured
            // and focus is outside any text-editing control, so arrows and Space still reach text
            // boxes and grids. If HandleNavigationKey returns false, the checks below still run.
            if (!this.IsInputCaptured() && keys2 == Keys.None && IsNavigationKey(keys)
                && !this.IsTextEditingControl(this.GetFocusedControl()) && this.HandleNavigationKey(keys))
            {
                return true;
            }
            // Only the Control bit is tested here, so extra modifiers still match; Shift is passed
            // on as the flag to TryActivateDocument.
            if ((h & Keys.KeyCode) == Keys.Tab && (h & Keys.Control) == Keys.Control)
            {
                ImageDockContent va = dockPanel == null ? null : GetActiveContent(dockPanel) as ImageDockContent;
                if (va != null)
                {
                    bool flag = (h & Keys.Shift) == Keys.Shift;
                    if (this.TryActivateDocument(va, flag))
                    {
                        return true;
                    }
                }
            }
            // Keys not consumed above, including Ctrl+Tab when there is no active image content or
            // activation fails, go to the base form's processing.
            return base.ProcessCmdKey(ref e, h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HandleNavigationKey(Keys e)
        {
            ImageDockContent element = this.GetCurrentElement();
            if (element == null)
            {
                return false;
            }
            // Content that is neither playable nor browsable consumes no keys, so the caller lets
            // the key go on to the base form.
            if (!IsPlayable(element) && !IsBrowsable(element))
            {
                return false;
            }
            // Playable content takes precedence: if content is both playable and browsable, the
            // keys drive frame playback rather than image paging.
            if (IsPlayable(element))
            {
                // A new FramePlayer wraps the element on each key press.
                FramePlayer player = new FramePlayer(element);
                switch (e)
                {
                    case Keys.Space:
                        TogglePlayback(player);
                        return true;

                    case Keys.Left:
                    case Keys.Oemcomma:
                        StepBackward(player);
                        return true;

                    case Keys.Right:
                    case Keys.OemPeriod:
                        StepForward(player);
                        return true;

                    case Keys.Home:
                        GoToFirstFrame(player);
                        return true;

                    case Keys.End:
                        GoToLastFrame(player);
                        return true;

                    default:
                        return false;
                }
            }
            // Browsable-only content maps the same keys to image paging: Space activates, comma or
            // Left goes back, period or Right goes forward, and Home and End jump to the ends.
            switch (e)
            {
                case Keys.Space:
                    ActivateImage(element);
                    return true;

                case Keys.Left:
                case Keys.Oemcomma:
                    ShowPreviousImage(element);
                    return true;

                case Keys.Right:
                case Keys.OemPeriod:
                    ShowNextImage(element);
                    return true;

                case Keys.Home:
                    ShowFirstImage(element);
                    return true;

                case Keys.End:
                    ShowLastImage(element);
                    return true;

                default:
                    return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageDockContent GetCurrentElement()
        {
            // The current element is the active dock content, filtered to playable or browsable
            // content.
            return this.FindFocusedElement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageDockContent GetActiveElement()
        {
            // Returns null when the dock panel is missing or disposed, or when the active content
            // is not an ImageDockContent.
            if (dockPanel == null || IsObjectDisposed(dockPanel))
            {
                return null;
            }
            return GetActiveContent(dockPanel) as ImageDockContent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageDockContent ResolveTargetElement()
        {
            ImageDockContent h = this.GetActiveElement();
            if (h == null)
            {
                return null;
            }
            if (IsObjectDisposed(h))
            {
                return null;
            }
            if (IsPlayable(h))
            {
                return h;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageDockContent FindFocusedElement()
        {
            ImageDockContent h = this.GetActiveElement();
            if (h == null)
            {
                return null;
            }
            if (IsObjectDisposed(h))
            {
                return null;
            }
            if (IsPlayable(h) || IsBrowsable(h))
            {
                return h;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsActiveElement(ImageDockContent e)
        {
            // Compares references, so a null argument never matches, even when there is no active
            // element.
            return (e != null) && (e == this.GetActiveElement());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsNavigationKey(Keys e)
        {
            return e == Keys.Space || e == Keys.Left || e == Keys.Right || e == Keys.Oemcomma
                || e == Keys.OemPeriod || e == Keys.Home || e == Keys.End;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Control GetFocusedControl()
        {
            // Asks the native layer for the focused window handle; a zero handle means nothing has
            // focus, so null is returned.
            IntPtr e = MainForm.GetFocus();
            if (!(IntPtr.Zero != e))
            {
                return null;
            }
            return (Control)ControlFromHandle(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsTextEditingControl(Control e)
        {
            // Walks from the given control up through its parents, so a focused child inside a
            // grid or combo box counts as text editing. A null start returns false.
            for (Control control = e; control != null; control = (Control)GetParent(control))
            {
                if (control is TextBoxBase || control is ComboBox || control is NumericUpDown
                    || control is DomainUpDown || control is DataGridView)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsTextInputHandle(IntPtr e)
        {
            // The currently focused control is checked before the given handle, so either one in a
            // text-editing chain is enough.
            if (this.IsTextEditingControl(this.GetFocusedControl()))
            {
                return true;
            }
            Control control = e == IntPtr.Zero ? null : (Control)ControlFromHandle(e);
            return this.IsTextEditingControl(control);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInteractiveHandle(IntPtr e)
        {
            if (IsSpecialControl(this.GetFocusedControl()))
            {
                return true;
            }
            // Unlike IsTextInputHandle, the handle is resolved with ControlFromChildHandle.
            Control control = e == IntPtr.Zero ? null : (Control)ControlFromChildHandle(e);
            return IsSpecialControl(control);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsSpecialControl(object e)
        {
            // True when the control or any ancestor is an EditorPanel; a null input gives false.
            for (Control control = (Control)e; control != null; control = (Control)GetParent(control))
            {
                if (control is EditorPanel)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldSkipWindow(IntPtr e)
        {
            if (e == IntPtr.Zero)
            {
                return false;
            }
            if (dockPanel == null || IsObjectDisposed(dockPanel))
            {
                return false;
            }
            // Tries to resolve the handle as a child handle first and falls back to a direct
            // handle lookup.
            Control control = (Control)ControlFromChildHandle(e);
            if (control == null)
            {
                control = (Control)ControlFromHandle(e);
            }
            bool flag = false;
            // First pass: windows that are not inside the dock panel are never skipped.
            for (Control parent = control; parent != null; parent = (Control)GetParent(parent))
            {
                if ((object)parent == dockPanel)
                {
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                return false;
            }
            // Second pass: walks up from the control, including the dock panel itself before the
            // walk stops there. Any type whose full name contains "Browser", in any letter case,
            // makes the window skipped.
            for (Control current = control; current != null; current = (Control)GetParent(current))
            {
                // When FullName is null, GetTypeName supplies the name, so IndexOf does not run on
                // a null string.
                string fullName = current.GetType().FullName ?? (string)GetTypeName(current.GetType());
                if (fullName.IndexOf("Browser", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
                if ((object)current == dockPanel)
                {
                    return false;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScheduleFocusUpdate()
        {
            // The tracker is created before the guards, but it is only queued once the dock panel
            // exists, is not disposed and has a handle.
            ActiveDocumentTracker tracker = new ActiveDocumentTracker();
            tracker.owner = this;
            if (dockPanel == null || IsObjectDisposed(dockPanel) || !HasHandle(dockPanel))
            {
                return;
            }
            // While deferredQueued is true, further calls return without queuing, so this method
            // keeps at most one deferred update pending.
            if (this.deferredQueued)
            {
                return;
            }
            this.deferredQueued = true;
            // Each queued update gets a new generation number from dockIndex2; for example, if
            // dockIndex2 is 4, this tracker carries 5.
            tracker.generation = ++this.dockIndex2;
            // Sends message 11 with zero parameters to the dock panel's handle before the update
            // is queued.
            SendMessage(GetHandle(dockPanel), 11, 0, 0);
            try
            {
                BeginInvokeAction(this, new Action(tracker.ApplyActiveDocument));
            }
            catch (InvalidOperationException)
            {
                // If BeginInvokeAction throws InvalidOperationException, the visibility update
                // runs at once with the same generation and a null document.
                this.UpdateDocumentVisibility(tracker.generation, null);
            }
        }
    }
}

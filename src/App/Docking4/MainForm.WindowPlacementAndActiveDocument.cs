/*
 * Restores the main form's normal-state bounds and works out which docked image document counts as
 * active. ApplyRestoredBounds suspends layout on the form and its docking controls, turns off
 * redraw when it can, switches to Normal state and applies the bounds, then resumes layout and
 * forces one full repaint. TryPlaceWindow and ProcessWindowMessage set the rectangle through the
 * Win32 window placement, and isCaptureReleased stays true while these bound changes run.
 * ResolveActiveDocument walks a chain of fallbacks, while RefreshDocumentLists and
 * CollectVisibleDocuments fill dockItems and collectedItems.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ApplyRestoredBounds(Rectangle bounds)
        {
            // Redraw is toggled only when a handle exists and both deferCount and retryCount are
            // zero; the same flag gates turning redraw back on, so every off has a matching on.
            bool redrawSuspended = IsHandleCreated && deferCount == 0 && retryCount == 0;
            bool result = false;
            // Incremented here and decremented in the finally block, clamped at zero.
            nestedSuspendCount++;

            // The form is suspended first and its children after; the finally block resumes them
            // in reverse order, ending with the form's ResumeLayout(true) so a single layout pass
            // runs at the end. Each child is checked for null and disposal both before suspending
            // and before resuming.
            SuspendLayout();
            if (cachedSlot6 != null && !((Control)cachedSlot6).IsDisposed)
            {
                ((Control)cachedSlot6).SuspendLayout();
            }
            if (activeContent3 != null && !((Control)activeContent3).IsDisposed)
            {
                ((Control)activeContent3).SuspendLayout();
            }
            if (auxiliaryControl != null && !((Control)auxiliaryControl).IsDisposed)
            {
                ((Control)auxiliaryControl).SuspendLayout();
            }
            if (dockPanel != null && !((Control)dockPanel).IsDisposed)
            {
                ((Control)dockPanel).SuspendLayout();
            }

            try
            {
                if (redrawSuspended)
                {
                    // WM_SETREDRAW off
                    SendMessage(Handle, 11, 0, 0);
                }

                // Reset in the finally block, so it drops back to false even if setting the state
                // or bounds throws.
                isCaptureReleased = true;
                // When the form is maximized or minimized, the bounds are set before leaving that
                // state and the result is true without any check. In Normal state the assignment
                // changes nothing and the result comes from TrySetBounds.
                if (WindowState != FormWindowState.Normal)
                {
                    SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height, BoundsSpecified.All);
                    WindowState = FormWindowState.Normal;
                    result = true;
                }
                else
                {
                    WindowState = FormWindowState.Normal;
                    result = TrySetBounds(bounds);
                }
            }
            finally
            {
                isCaptureReleased = false;
                if (dockPanel != null && !((Control)dockPanel).IsDisposed)
                {
                    ((Control)dockPanel).ResumeLayout(false);
                }
                if (auxiliaryControl != null && !((Control)auxiliaryControl).IsDisposed)
                {
                    ((Control)auxiliaryControl).ResumeLayout(false);
                }
                if (activeContent3 != null && !((Control)activeContent3).IsDisposed)
                {
                    ((Control)activeContent3).ResumeLayout(false);
                }
                if (cachedSlot6 != null && !((Control)cachedSlot6).IsDisposed)
                {
                    ((Control)cachedSlot6).ResumeLayout(false);
                }
                ResumeLayout(true);
                // Math.Max keeps the counter from going below zero.
                nestedSuspendCount = Math.Max(0, nestedSuspendCount - 1);
                // Runs after all layout is resumed and before the repaint.
                QueueDeferredUpdate();
                // The handle is checked again before any message is sent to it.
                if (redrawSuspended && IsHandleCreated)
                {
                    // WM_SETREDRAW on, then RDW_INVALIDATE | RDW_NOERASE | RDW_ALLCHILDREN | RDW_FRAME
                    SendMessage(Handle, 11, 1, 0);
                    RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, 1185u);
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryPlaceWindow(Rectangle bounds)
        {
            // Returns false with no handle or with an empty or negative size, for example a width
            // of 0.
            if (!IsHandleCreated || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return false;
            }

            LayoutRecord placement = default(LayoutRecord);
            // Flags receives the marshalled size of LayoutRecord before GetWindowPlacement is
            // called, as the Win32 placement structure expects its length to be set.
            placement.Flags = Marshal.SizeOf(typeof(LayoutRecord));
            if (!GetWindowPlacement(Handle, ref placement))
            {
                return false;
            }

            Screen screen = Screen.FromRectangle(bounds);
            Rectangle screenBounds = screen.Bounds;
            Rectangle workArea = screen.WorkingArea;
            // The placement's normal rectangle is in work-area coordinates, so the work area's
            // offset from the screen edge is subtracted. With a 40 px taskbar on the left, offsetX
            // is 40 and a bounds.Left of 100 becomes 60.
            int offsetX = workArea.Left - screenBounds.Left;
            int offsetY = workArea.Top - screenBounds.Top;
            Padding border = GetBorderPadding();

            placement.Margins.Left = bounds.Left - offsetX;
            placement.Margins.Top = bounds.Top - offsetY;
            // Right and Bottom also lose the border padding totals; with offsetX 40 and a
            // Horizontal of 16, a bounds.Right of 900 becomes 844.
            placement.Margins.Right = bounds.Right - offsetX - border.Horizontal;
            placement.Margins.Bottom = bounds.Bottom - offsetY - border.Vertical;
            return SetWindowPlacement(Handle, ref placement);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessWindowMessage(ref Message message, Rectangle bounds)
        {
            // Placement is applied before the message is handled. If the window still differs from
            // bounds afterwards, TrySetBounds corrects it, but the return value reports only the
            // placement.
            bool placed = TryPlaceWindow(bounds);
            isCaptureReleased = true;
            try
            {
                base.WndProc(ref message);
                Rectangle current = GetWindowBounds();
                if (current != bounds)
                {
                    TrySetBounds(bounds);
                }
            }
            finally
            {
                isCaptureReleased = false;
            }
            return placed;
        }

        /// <summary>
        /// Moves the window to location without resizing it or changing its z-order. If there is no
        /// handle or SetWindowPos fails, it falls back to setting Location.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowSystemMenu(Point location)
        {
            // SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_NOOWNERZORDER
            if (IsHandleCreated &&
                SetWindowPos(Handle, IntPtr.Zero, location.X, location.Y, 0, 0, 533u))
            {
                return;
            }

            Location = location;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetLayoutFlag()
        {
            // Clears the flag and repaints the form without invalidating its children.
            deferredLayout = false;
            Invalidate(false);
        }

        /// <summary>
        /// Tries the dock panel's undisposed active document first. It then tries LastSelected,
        /// then cachedActivePane, then DockPanes from last to first, then the panel's Tag, and
        /// finally a scan of all contents. Returns null if every step fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageDockContent ResolveActiveDocument()
        {
            if (dockPanel == null || ((Control)dockPanel).IsDisposed)
            {
                return null;
            }

            ImageDockContent activeDocument =
                ((DockPanel)dockPanel).ActiveDocument as ImageDockContent;
            if (activeDocument != null && !activeDocument.IsDisposed)
            {
                return activeDocument;
            }

            ImageDockContent lastSelected = (ImageDockContent)LastSelected;
            if (IsDocumentVisible(lastSelected))
            {
                return lastSelected;
            }

            ImageDockContent cachedDocument = (ImageDockContent)cachedActivePane;
            if (IsDocumentVisible(cachedDocument))
            {
                return cachedDocument;
            }

            // Scans from the end, so later panes win.
            for (int index = DockPanes.Count - 1; index >= 0; index--)
            {
                ImageDockContent document = DockPanes[index];
                if (IsDocumentVisible(document))
                {
                    return document;
                }
            }

            // The Tag document is returned without a visibility check.
            ImageDockContent taggedDocument = (ImageDockContent)((Control)dockPanel).Tag;
            if (taggedDocument != null)
            {
                return taggedDocument;
            }

            // Prefers a visible document that is its pane's active content. Otherwise it returns
            // the first visible one, or null if none is visible.
            ImageDockContent fallback = null;
            foreach (IDockContent content in ((DockPanel)dockPanel).Contents)
            {
                ImageDockContent document = content as ImageDockContent;
                if (!IsDocumentVisible(document))
                {
                    continue;
                }

                if (fallback == null)
                {
                    fallback = document;
                }

                if (document.Pane == null)
                {
                    continue;
                }

                if (document.Pane.ActiveContent == document)
                {
                    return document;
                }
            }
            return fallback;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshDocumentLists()
        {
            dockItems.Clear();
            collectedItems.Clear();

            // While hidden, the stored candidates are copied, skipping null, disposed and repeated
            // entries and keeping first-seen order. Otherwise the visible documents are gathered.
            if (IsHidden && candidateDocuments.Count > 0)
            {
                for (int index = 0; index < candidateDocuments.Count; index++)
                {
                    ImageDockContent candidate = candidateDocuments[index];
                    if (candidate == null || candidate.IsDisposed || dockItems.Contains(candidate))
                    {
                        continue;
                    }
                    dockItems.Add(candidate);
                }
            }
            else
            {
                CollectVisibleDocuments(dockItems);
            }

            // collectedItems mirrors dockItems in the same order.
            for (int index = 0; index < dockItems.Count; index++)
            {
                collectedItems.Add(dockItems[index]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectVisibleDocuments(List<ImageDockContent> documents)
        {
            // Clearing before the panel check leaves the list empty when there is no usable panel.
            documents.Clear();
            if (dockPanel == null || ((Control)dockPanel).IsDisposed) return;

            ImageDockContent activeDocument =
                ((DockPanel)dockPanel).ActiveDocument as ImageDockContent;

            foreach (IDockContent content in ((DockPanel)dockPanel).Contents)
            {
                ImageDockContent document = content as ImageDockContent;
                if (document == null || document.IsDisposed)
                {
                    continue;
                }

                // A document is kept only if it is shown as its visible pane's active content. The
                // panel's active document is skipped here so it can be added last.
                if (
                        document.DockState == DockState.Hidden ||
                        document.DockState == DockState.Unknown ||
                        document.Pane == null ||
                        document.Pane.IsDisposed ||
                        !document.Pane.Visible ||
                        !document.Visible ||
                        document.Pane.ActiveContent != document ||
                        document == activeDocument)
                {
                    continue;
                }
                documents.Add(document);
            }
            // The active document is appended only under the same conditions, so it always ends
            // the list. For panes showing A and B with B active, the list is [A, B].
            if (activeDocument != null &&
                !activeDocument.IsDisposed &&
                activeDocument.Pane != null &&
                !activeDocument.Pane.IsDisposed &&
                activeDocument.Pane.Visible &&
                activeDocument.Visible &&
                activeDocument.Pane.ActiveContent == activeDocument &&
                        !(activeDocument.DockState == DockState.Hidden ||
                        activeDocument.DockState == DockState.Unknown))
            {
                documents.Add(activeDocument);
            }
        }

        /// <summary>
        /// Scans the container's children from last to first. For each child it returns the child
        /// itself if it is a visible document, otherwise the document in its Tag if one is there.
        /// Returns null for a null or disposed container, or when no child qualifies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ImageDockContent GetDocumentOf(object container)
        {
            if (container == null || ((Control)container).IsDisposed)
            {
                return null;
            }

            for (int index = ((Control)container).Controls.Count - 1; index >= 0; index--)
            {
                Control child = ((Control)container).Controls[index];
                ImageDockContent document = child as ImageDockContent;
                if (IsDocumentVisible(document))
                {
                    return document;
                }

                ImageDockContent taggedDocument = (ImageDockContent)child.Tag;
                if (taggedDocument != null)
                {
                    return taggedDocument;
                }
            }

            return null;
        }

        /// <summary>
        /// Null, disposed or handle-less content counts as not visible. Otherwise only the Hidden
        /// and Unknown dock states are rejected; the Visible property isn't consulted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsDocumentVisible(object content)
        {
            if (content == null)
            {
                return false;
            }

            Control control = (Control)content;
            if (control.IsDisposed || !control.IsHandleCreated)
            {
                return false;
            }

            DockState state = ((DockContent)content).DockState;
            return state != DockState.Hidden &&
                   state != DockState.Unknown;
        }

        /// <summary>
        /// HashSet.Add returns false for a control already in the set, so each control is laid out
        /// at most once per set. A null target, a disposed control or a null set does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PerformLayoutOnce(object target, HashSet<Control> processed)
        {
            if (target == null || ((Control)target).IsDisposed ||
                        processed == null || !processed.Add((Control)target))
            {
                return;
            }

            ((Control)target).PerformLayout();
        }
    }
}

/*
 * Arranges the form's docked image contents into preset layouts and tracks which control last had
 * focus. GetRecentContents picks the newest live contents, and the Apply*Layout handlers place
 * them with DockPanel calls. Each handler then shows every other pane around the first item,
 * activates the placed items and records them in contentList through ResolveContents. Redraw is
 * toggled before the moves, and a finally block always hands the batch's ApplyBatch/RevertBatch
 * pair to ExecuteGuarded. Separately, Enter and mouse handlers store the last focused control,
 * other than RightControl and RightBadge, in cachedSlot163, which RefreshTarget later focuses
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        private void OnResetClicked(object sender, EventArgs args)
        {
            // Writes a log entry, then runs UpdateLayoutState.
            WriteLog((string)xwr(239116));
            UpdateLayoutState();
        }

        private void OnExportClicked(object sender, EventArgs args)
        {
            // Only writes a log entry; nothing is exported here.
            WriteLog((string)xwr(239148));
        }

        /// <summary>
        /// Sets TabStop and CausesValidation to false on RightControl and RightBadge, skipping
        /// either one that is null.
        /// </summary>
        private void ReleaseTargets()
        {
            if (RightControl != null)
            {
                SetTabStop(RightControl, false);
                SetCausesValidation(RightControl, false);
            }
            if (RightBadge != null)
            {
                SetTabStop(RightBadge, false);
                SetCausesValidation(RightBadge, false);
            }
        }

        /// <summary>
        /// The same HandleMouseDown delegate goes on both MouseDown and MouseUp, so a press and a
        /// release each refresh the cached target.
        /// </summary>
        private void AttachMouseHandlers()
        {
            if (RightControl != null)
            {
                AddMouseDownHandler(RightControl, new MouseEventHandler(this.HandleMouseDown));
                AddMouseUpHandler(RightControl, new MouseEventHandler(this.HandleMouseDown));
            }
            if (RightBadge != null)
            {
                AddMouseDownHandler(RightBadge, new MouseEventHandler(this.HandleMouseDown));
                AddMouseUpHandler(RightBadge, new MouseEventHandler(this.HandleMouseDown));
            }
        }

        /// <summary>
        /// Uses the target resolved from the form, not the sender. A null result or either
        /// right-side control is ignored, so cachedSlot163 keeps its previous value.
        /// </summary>
        private void HandleMouseDown(object sender, MouseEventArgs args)
        {
            var target = (Control)ResolveControlTarget(this);
            if ((target == null) || ((object)target == RightControl) || ((object)target == RightBadge))
            {
                return;
            }
            cachedSlot163 = target;
        }

        /// <summary>
        /// Walks the control tree depth first and attaches HandleControlActivated to Enter on every
        /// descendant.
        /// </summary>
        private void SubscribeDescendants(Control control)
        {
            if (control == null)
            {
                return;
            }
            // The handler is removed before it is added, so calling this again on the same tree
            // leaves one subscription per control instead of stacking duplicates.
            RemoveEnterHandler(control, new EventHandler(this.HandleControlActivated));
            AddEnterHandler(control, new EventHandler(this.HandleControlActivated));
            var enumerator = (System.Collections.IEnumerator)GetCollectionEnumerator(GetChildControls(control));
            try
            {
                while (MoveEnumeratorNext(enumerator))
                {
                    var child = (Control)GetEnumeratorCurrent(enumerator);
                    this.SubscribeDescendants(child);
                }
            }
            finally
            {
                // The enumerator is disposed in finally only when it implements IDisposable, even
                // if the recursion throws.
                var disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    DisposeObject(disposable);
                }
            }
        }

        /// <summary>
        /// Same filter as HandleMouseDown, but the sender is used directly as the candidate.
        /// </summary>
        private void HandleControlActivated(object sender, EventArgs args)
        {
            var control = sender as Control;
            if ((control == null) || ((object)control == RightControl) || ((object)control == RightBadge))
            {
                return;
            }
            cachedSlot163 = control;
        }

        /// <summary>
        /// Follows ActiveControl down through nested ContainerControls and returns the deepest
        /// control reached. If the source is not a container, or has no active control, the source
        /// itself is returned.
        /// </summary>
        private static Control FindRootControl(object source)
        {
            var control = (Control)source;
            var container = control as ContainerControl;
            while ((container != null) && (GetActiveControl(container) != null))
            {
                control = (Control)GetActiveControl(container);
                container = control as ContainerControl;
            }
            return control;
        }

        /// <summary>
        /// Does nothing when no target is cached or the cached control is disposed. Focus is only
        /// requested when the control can take it.
        /// </summary>
        private void RefreshTarget()
        {
            var request = new FocusRequest();
            request.target = (Control)cachedSlot163;
            if ((request.target == null) || IsControlDisposed(request.target))
            {
                return;
            }
            if (CanControlFocus(request.target))
            {
                // BeginInvoke queues the focus call on the message loop, so it runs after the
                // current event has finished.
                BeginInvokeDelegate(this, new Action(request.FocusTarget));
            }
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        private void OnRefreshRequested(object sender, EventArgs args)
        {
            CloseForm(this);
        }

        /// <summary>
        /// Returns up to count contents, skipping null, disposed and already seen items.
        /// allContents is scanned first from its end, and each pick is inserted at the front, so
        /// picks keep their list order. For example, allContents [A, B, C] with count 2 gives C,
        /// then [B, C]. DockPanes is scanned only if slots remain, and its picks also go to the
        /// front, ahead of the earlier ones. The result may be shorter than count, and callers
        /// check for that.
        /// </summary>
        private List<ImageDockContent> GetRecentContents(int count)
        {
            var result = new List<ImageDockContent>();
            var seen = new HashSet<ImageDockContent>();
            for (var index = allContents.Count - 1; (index >= 0) && (result.Count < count); index--)
                {
                    var content = allContents[index];
                    if ((content != null) && !content.IsDisposed && !seen.Contains(content))
                    {
                        result.Insert(0, content);
                        seen.Add(content);
                    }
                }
            for (var index = DockPanes.Count - 1; ((index >= 0) && (result.Count < count)); index--)
                {
                    var content = DockPanes[index];
                    if ((content != null) && !content.IsDisposed && !seen.Contains(content))
                    {
                        result.Insert(0, content);
                        seen.Add(content);
                    }
                }
            return result;
        }

        private void ResolveContents(List<ImageDockContent> contents)
        {
            // contentList is cleared first, so a null argument leaves it empty.
            contentList.Clear();
            if (contents == null)
            {
                return;
            }
            for (var index = 0; index < contents.Count; index++)
                {
                    // Items that ResolvePane maps to null are left out, so contentList can end up
                    // shorter than the input.
                    var resolved = this.ResolvePane(contents[index]);
                    if (resolved != null)
                    {
                        contentList.Add(resolved);
                    }
                }
        }

        /// <summary>
        /// Every resolved pane that is not in the list is shown in the anchor's pane relative to
        /// the anchor. Nothing happens if the anchor has no pane yet, so callers run this only
        /// after placing the anchor.
        /// </summary>
        private void ShowContentsAround(List<ImageDockContent> contents, ImageDockContent anchor)
        {
            if ((contents == null) || (anchor == null) || (anchor.Pane == null))
            {
                return;
            }
            var included = new HashSet<ImageDockContent>(contents);
            for (var index = 0; index < DockPanes.Count; index++)
                {
                    var content = this.ResolvePane(DockPanes[index]);
                    if ((content != null) && !included.Contains(content))
                    {
                        content.Show(anchor.Pane, anchor);
                    }
                }
        }

        private void ActivateContents(List<ImageDockContent> contents)
        {
            if (contents == null)
            {
                return;
            }
            // Activates the items in list order, so the last live item ends up active.
            for (var index = 0; index < contents.Count; index++)
                {
                    var content = contents[index];
                    if ((content != null) && !content.IsDisposed)
                    {
                        content.Activate();
                    }
                }
        }

        /// <summary>
        /// Runs only when allowDrag or traceEnabled is set.
        /// </summary>
        private void LogContentSizes(string prefix, IList<ImageDockContent> contents)
        {
            if ((!allowDrag && !traceEnabled) || (contents == null))
            {
                return;
            }
            for (var index = 0; index < contents.Count; index++)
                {
                    var content = contents[index];
                    if ((content != null) && !content.IsDisposed)
                    {
                        // fit stays 0 when any width or height is zero.
                        var fit = 0.00;
                        if ((content.GetWidth() > 0) && (content.GetHeight() > 0) && (content.ClientSize.Width > 0) && (content.ClientSize.Height > 0))
                        {
                            // Ratio of client size to content size, taking the tighter axis. For
                            // example, a 400x300 client with an 800x400 content gives min(0.5,
                            // 0.75) = 0.5. A 200x100 content in the same client gives min(2, 3) =
                            // 2, which is then capped.
                            fit = Math.Min(content.ClientSize.Width / (double)content.GetWidth(), content.ClientSize.Height / (double)content.GetHeight());
                            if (fit > 1.00)
                            {
                                // Values above 1 are capped at 1.
                                fit = 1.00;
                            }
                        }
                        ShowMessage(prefix + Resources2.ResourceStrings.agwv(239184) + index + Resources2.ResourceStrings.agwv(239202) + content.Text + Resources2.ResourceStrings.agwv(239220) + fit.ToString(Resources2.ResourceStrings.agwv(239254)) + Resources2.ResourceStrings.agwv(239262) + content.GetScale().ToString(Resources2.ResourceStrings.agwv(239254)) + Resources2.ResourceStrings.agwv(181062) + content.GetLabel());
                    }
                }
        }

        /// <summary>
        /// Two-pane layout: the newest item becomes the document and the second is docked to its
        /// right, each taking half the width.
        /// </summary>
        private void ApplyRearrangeLayout(object sender, EventArgs args)
        {
            var batch = new DocumentBatchOne();
            batch.Owner = this;
            // GetRecentContents stops at 2 and fewer than 2 returns early, so count below is 2.
            batch.list = this.GetRecentContents(2);
            if (CountItems(batch.list) < 2)
            {
                return;
            }
            NotifyItems(this.DockPanes);
            SetLayoutVisible(true);
            var count = CountItems(batch.list);
            var engineStates = new bool[count];
            var restored = false;
            ToggleRedraw();
            try
            {
                for (var index = 0; index < count; index++)
                    {
                        // Each item's engine attachment state is recorded before it is moved, so
                        // it can be written back after docking.
                        engineStates[index] = IsEngineAttached(batch.list[index]);
                    }
                for (var index = 0; index < count; index++)
                    {
                        var content = batch.list[index];
                        if (index == 0)
                        {
                            // The first item must be docked before the others, because later
                            // placements use its owning pane.
                            ShowDocked(content, this.dockPanel, DockState.Document);
                        }
                        else if (index == 1)
                        {
                            ShowBesidePane(content, GetOwningPane(batch.list[0]), DockAlignment.Right, 0.50);
                        }
                        else
                        {
                            ShowDockContentInPane(content, GetOwningPane(batch.list[0]), null);
                        }
                    }
                // Remaining panes are shown around the first item only after all placed items have
                // a pane.
                this.ShowContentsAround(batch.list, batch.list[0]);
                this.ActivateContents(batch.list);
                // The last item is activated once more after ActivateContents, so it ends up with
                // focus.
                ActivateDockContent(batch.list[count - 1]);
                for (var index = 0; index < count; index++)
                    {
                        SetEngineAutoRefresh(batch.list[index], engineStates[index]);
                    }
                // Marks the states as written back, so the finally block does not write them a
                // second time. If an exception skips this line, finally restores them instead.
                restored = true;
                this.ResolveContents(batch.list);
            }
            finally
            {
                if (!restored)
                {
                    for (var index = 0; index < count; index++)
                        {
                            SetEngineAutoRefresh(batch.list[index], engineStates[index]);
                        }
                }
                // Runs on every path after redraw was toggled, including exceptions, so the batch
                // is always applied or reverted.
                ExecuteGuarded(new Action(batch.ApplyBatch), new Action(batch.RevertBatch));
            }
        }

        /// <summary>
        /// Three-pane layout: first item as the document, second to its right, third below the
        /// second, each split at half.
        /// </summary>
        private void ApplyReorderLayout(object sender, EventArgs args)
        {
            var batch = new DocumentBatchTwo();
            batch.Owner = this;
            batch.list = this.GetRecentContents(3);
            if (CountItems(batch.list) < 3)
            {
                return;
            }
            NotifyItems(this.DockPanes);
            SetLayoutVisible(true);
            var count = CountItems(batch.list);
            ToggleRedraw();
            try
            {
                for (var index = 0; index < count; index++)
                    {
                        var content = batch.list[index];
                        if (index == 0)
                        {
                            ShowDocked(content, this.dockPanel, DockState.Document);
                        }
                        else if (index == 1)
                        {
                            ShowBesidePane(content, GetOwningPane(batch.list[0]), DockAlignment.Right, 0.50);
                        }
                        else if (index == 2)
                        {
                            // The third item docks against the second item's pane, which gives one
                            // pane on the left and two stacked on the right.
                            ShowBesidePane(content, GetOwningPane(batch.list[1]), DockAlignment.Bottom, 0.50);
                        }
                        else
                        {
                            ShowDockContentInPane(content, GetOwningPane(batch.list[0]), null);
                        }
                    }
                this.ShowContentsAround(batch.list, batch.list[0]);
                this.ActivateContents(batch.list);
                ActivateDockContent(batch.list[count - 1]);
                this.ResolveContents(batch.list);
            }
            finally
            {
                ExecuteGuarded(new Action(batch.ApplyBatch), new Action(batch.RevertBatch));
            }
        }

        /// <summary>
        /// 2x2 grid: first item at top left, second to its right, third below the first, fourth
        /// below the second.
        /// </summary>
        private void ApplyGridLayout(object sender, EventArgs args)
        {
            var batch = new DocumentBatchThree();
            batch.Owner = this;
            batch.list = this.GetRecentContents(4);
            if (CountItems(batch.list) < 4)
            {
                return;
            }
            NotifyItems(this.DockPanes);
            SetLayoutVisible(true);
            var count = CountItems(batch.list);
            ToggleRedraw();
            try
            {
                for (var index = 0; index < count; index++)
                    {
                        var content = batch.list[index];
                        if (index == 0)
                        {
                            ShowDocked(content, this.dockPanel, DockState.Document);
                        }
                        else if (index == 1)
                        {
                            ShowBesidePane(content, GetOwningPane(batch.list[0]), DockAlignment.Right, 0.50);
                        }
                        else if (index == 2)
                        {
                            ShowBesidePane(content, GetOwningPane(batch.list[0]), DockAlignment.Bottom, 0.50);
                        }
                        else if (index == 3)
                        {
                            // The fourth item docks against the second item's pane, so the right
                            // column splits as well.
                            ShowBesidePane(content, GetOwningPane(batch.list[1]), DockAlignment.Bottom, 0.50);
                        }
                        else
                        {
                            ShowDockContentInPane(content, GetOwningPane(batch.list[0]), null);
                        }
                    }
                this.ShowContentsAround(batch.list, batch.list[0]);
                this.ActivateContents(batch.list);
                ActivateDockContent(batch.list[count - 1]);
                this.ResolveContents(batch.list);
            }
            finally
            {
                ExecuteGuarded(new Action(batch.ApplyBatch), new Action(batch.RevertBatch));
            }
        }

        /// <summary>
        /// Docks the first entry of DockPanes as the document and tabs every other entry into its
        /// pane. Uses a copy of DockPanes, so the loop is not affected if the docking calls change
        /// that collection.
        /// </summary>
        private void ResetLayout(object sender, EventArgs args)
        {
            var batch = new DocumentBatchFour();
            batch.Owner = this;
            batch.list = new List<ImageDockContent>(this.DockPanes);
            if (CountItems(batch.list) >= 1)
            {
                NotifyItems(batch.list);
                var count = CountItems(batch.list);
                ToggleRedraw();
                try
                {
                    ShowDocked(batch.list[0], this.dockPanel, DockState.Document);
                    for (var index = 1; index < count; index++)
                    {
                        ShowDockContentInPane(batch.list[index], GetOwningPane(batch.list[0]), null);
                    }
                    // contentList is emptied, since no preset arrangement is active after a reset.
                    ClearContentList(this.contentList);
                }
                finally
                {
                    ExecuteGuarded(new Action(batch.ApplyBatch), new Action(batch.RevertBatch));
                }
            }
            // Runs even when there are no panes, so the layout flag is always turned off.
            SetLayoutVisible(false);
        }
    }
}

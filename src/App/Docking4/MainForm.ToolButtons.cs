/*
 * Tracks which image pane is active, refreshes it after a short delay, and draws the toolbar
 * buttons. ToggleItemSelection moves a selected pane to the end of the pane lists.
 * ConfigureRefreshTimer records the pending pane and restarts a 120 ms timer. When the timer
 * fires, OnRefreshTick checks the form state again. It renders the pending pane only if that pane
 * is still the dock panel's active content, and then shows its info form inside the status
 * provider's body. ApplyToCurrent and UpdatePanelState run an action on the host content and then
 * update the toolbar, while ConfigureButton, StyleToolButton and PaintButtonFrame turn buttons
 * into fixed-size, owner-drawn items whose tag is the IconKind to paint.
 */
using App.Docking3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

using Hosting;

namespace App.Docking4
{
    public partial class MainForm : Form, IImageHost
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ToggleItemSelection(ImageDockContent e)
        {
            if (e == null)
                return;
            if (IsObjectDisposed(e))
                return;
            // Removing before adding leaves e in DockPanes at most once and places it last, so the
            // end of the list is the most recently selected pane.
            if (this.DockPanes.Contains(e))
                this.DockPanes.Remove(e);
            this.DockPanes.Add(e);
            // allContents gets the same move-to-end step, but without a Contains guard.
            this.allContents.Remove(e);
            this.allContents.Add(e);
            this.LastSelected = (object)e;
            // This runs after both lists have been reordered, with e already at their ends.
            this.ActiveContent2 = this.FindPreviousPane(e);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowCurrentImage(ImageDockContent e)
        {
            // A null content only clears the status provider; imageinfocurrent is left untouched.
            if (e == null)
            {
                ClearStatus(this.GetStatusProvider());
                return;
            }
            // This is worked out before the form is changed. Only embedded or document content
            // forces ShowInTaskbar off, and other content keeps whatever value it had.
            bool hideFromTaskbar = IsEmbedded(e) || IsDocument(e);
            // In WinForms a top-level form cannot be added to a control collection, so this must
            // happen before AddControl.
            SetTopLevel(this.imageinfocurrent, false);
            SetBorderStyle(this.imageinfocurrent, FormBorderStyle.None);
            SetDock(this.imageinfocurrent, DockStyle.Fill);
            AddControl(GetControls(this.GetStatusProvider().Body), this.imageinfocurrent);
            AttachElement(this.imageinfocurrent, e);
            if (hideFromTaskbar)
                SetShowInTaskbar(this.imageinfocurrent, false);
            ShowForm(this.imageinfocurrent);
            // The refresh comes after ShowForm so the status area shows the newly attached
            // content.
            RefreshStatus(this.GetStatusProvider());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfigureRefreshTimer(ImageDockContent e)
        {
            if (IsFormDisposed(this) || IsFormDisposing(this))
                return;
            // The pane is stored before any early return, so a later tick always uses the most
            // recent request.
            this.cachedActivePane = (object)e;
            // While retries are pending, only the isControlAdded flag is set and no timer is
            // started.
            if (this.retryCount > 0)
            {
                this.isControlAdded = true;
                return;
            }
            if (this.IsLocked || this.isActive)
                return;
            // The timer is created once, lazily, and its tick handler is attached only at
            // creation, so it is never attached twice.
            if (this.refreshTimer == null)
            {
                this.refreshTimer = new Timer();
                SetTimerInterval(this.refreshTimer, 120);
                AddTimerTick(this.refreshTimer, new EventHandler(this.OnRefreshTick));
            }
            // Stopping and then starting restarts the countdown, which makes the refresh a
            // debounce. For example, calls at 0, 50 and 100 ms produce one tick at about 220 ms.
            StopTimer(this.refreshTimer);
            StartTimer(this.refreshTimer);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRefreshTick(object e, EventArgs h)
        {
            // The timer is stopped at once so each scheduled refresh fires only one tick.
            if (this.refreshTimer != null)
                StopTimer(this.refreshTimer);
            try
            {
                if (IsFormDisposed(this) || IsFormDisposing(this))
                    return;
                if (this.dockPanel == null || IsObjectDisposed(this.dockPanel))
                    return;
                if (this.IsLocked || this.isActive)
                    return;
                // While the caption is hot, this waits another 120 ms with the same pane. When
                // retryCount is positive, ConfigureRefreshTimer only sets isControlAdded, so the
                // timer stays stopped.
                if (this.isCaptionHot || this.retryCount > 0)
                {
                    if (this.retryCount > 0)
                        this.isControlAdded = true;
                    this.ConfigureRefreshTimer((ImageDockContent)this.cachedActivePane);
                    return;
                }
                ImageDockContent pending = (ImageDockContent)this.cachedActivePane;
                DockContent dockContent1 = GetActiveContent(this.dockPanel) as DockContent;
                // With no active content, the pending request is dropped completely.
                if (dockContent1 == null)
                {
                    this.cachedActivePane = null;
                    return;
                }
                if (pending == null || IsObjectDisposed(pending))
                    return;
                // Reference comparison: a stale request is ignored if another pane became active
                // during the delay.
                if ((object)dockContent1 != (object)pending)
                    return;
                // Render and layout come before ShowCurrentImage so the info form shows the
                // updated content.
                this.RenderElement(pending);
                this.UpdateLayout(pending);
                this.ShowCurrentImage(pending);
            }
            catch (Exception ex)
            {
                // Any failure during the refresh is logged with its exception type name and
                // message and does not escape the timer tick.
                WriteLog(ConcatStrings(LookupString(235342), GetTypeName(GetExceptionType(ex)), LookupString(123126), GetExceptionMessage(ex)));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyToCurrent(Action<ImageDockContent> e)
        {
            // Nothing runs unless a host content with an image exists and an action was given; the
            // toolbar is then updated for that content.
            ImageDockContent va = this.FindHostContent();
            if (va == null || va.Image == null || e == null)
                return;
            e.Invoke(va);
            this.UpdatePanelState(va);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdatePanelState(ImageDockContent e)
        {
            // val is true only when e is non-null and has an image source. The && short-circuits
            // below keep CanFitPage and CanRotate from being called with a null e.
            bool val = e != null && GetImageSource(e) != null;
            if (this.cachedSlot34 != null)
                SetItemEnabled(this.cachedSlot34, val);
            // FitWidth and ActualSize are always enabled and unchecked. FitPage and RotateLeft are
            // enabled but checked only when the capability check passes.
            SetButtonState(this.FitWidthButton, true, false);
            SetButtonState(this.ActualSizeButton, true, false);
            SetButtonState(this.FitPageButton, true, val && CanFitPage(e));
            SetButtonState(this.RotateLeftButton, true, val && CanRotate(e));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetButtonState(object item, bool enabled, bool isChecked)
        {
            // Items are owner-drawn, so InvalidateItem is what makes the new state visible.
            if (item == null)
                return;
            SetItemEnabled(item, enabled);
            SetItemChecked(item, isChecked);
            InvalidateItem(item);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateAllButtons()
        {
            // Each cast throws if the field holds a non-ToolStripButton item, but a null field
            // passes through and is skipped by ConfigureButton.
            this.ConfigureButton((ToolStripButton)this.HelpButton, IconKind.Help);
            this.ConfigureButton((ToolStripButton)this.SettingsButton, IconKind.Settings);
            this.ConfigureButton((ToolStripButton)this.ExportButton, IconKind.Export);
            this.ConfigureButton((ToolStripButton)this.ShareButton, IconKind.Share);
            this.ConfigureButton((ToolStripButton)this.ShowGridButton, IconKind.ShowGrid);
            this.ConfigureButton((ToolStripButton)this.ZoomInButton, IconKind.ZoomIn);
            this.ConfigureButton((ToolStripButton)this.ZoomOutButton, IconKind.ZoomOut);
            this.ConfigureButton((ToolStripButton)this.FitWidthButton, IconKind.FitWidth);
            this.ConfigureButton((ToolStripButton)this.ActualSizeButton, IconKind.ActualSize);
            this.ConfigureButton((ToolStripButton)this.FitPageButton, IconKind.FitPage);
            this.ConfigureButton((ToolStripButton)this.RotateLeftButton, IconKind.RotateLeft);
            this.ConfigureButton((ToolStripButton)this.FlipButton, IconKind.Flip);
            this.ConfigureButton((ToolStripButton)this.PrintButton, IconKind.Print);
            this.ConfigureButton((ToolStripButton)this.SaveButton, IconKind.Save);
            this.ConfigureButton((ToolStripButton)this.OpenButton, IconKind.Open);
            this.ConfigureButton((ToolStripButton)this.CachedSlot74, IconKind.Slot74);
            this.ConfigureButton((ToolStripButton)this.CachedSlot79, IconKind.Slot79);
            this.ConfigureButton((ToolStripButton)this.NextButton, IconKind.Next);
            this.ConfigureButton((ToolStripButton)this.PreviousButton, IconKind.Previous);
            this.ConfigureButton((ToolStripButton)this.SearchButton, IconKind.Search);
            this.ConfigureButton((ToolStripButton)this.CachedSlot85, IconKind.ViewMode);
            this.ConfigureButton((ToolStripButton)this.CachedSlot82, IconKind.Slot82);
            this.ConfigureButton((ToolStripButton)this.LastButton, IconKind.Last);
            this.ConfigureButton((ToolStripButton)this.ShowLabelsButton, IconKind.ShowLabels);
            this.ConfigureButton((ToolStripButton)this.CommentButton, IconKind.Comment);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfigureButton(ToolStripButton e, IconKind h)
        {
            if (e == null)
                return;
            // This produces a 24x24 item with no image or auto-sizing. Its tag carries the
            // IconKind that PaintButtonFrame reads.
            SetItemAutoSize(e, false);
            SetDisplayStyle(e, ToolStripItemDisplayStyle.None);
            SetItemImage(e, null);
            SetItemPadding(e, new Padding(0));
            SetItemSize(e, new Size(24, 24));
            SetItemTag(e, (object)h);
            // Removing the same handler first means repeated calls leave exactly one
            // PaintButtonFrame subscription, because delegates with the same target and method
            // compare equal.
            RemovePaintHandler(e, new PaintEventHandler(this.PaintButtonFrame));
            AddPaintHandler(e, new PaintEventHandler(this.PaintButtonFrame));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void StyleToolButton(object e, IconKind h)
        {
            if (e == null)
                return;
            // This is the static counterpart of ConfigureButton. It makes a 22x22 item with zero
            // margin and paints through DrawToolStripButton, so it needs no form instance.
            SetItemAutoSize(e, false);
            SetDisplayStyle(e, ToolStripItemDisplayStyle.None);
            SetItemImage(e, null);
            SetItemMargin(e, Padding.Empty);
            SetItemPadding(e, new Padding(0));
            SetItemSize(e, new Size(22, 22));
            SetItemTag(e, (object)h);
            RemovePaintHandler(e, new PaintEventHandler(DrawToolStripButton));
            AddPaintHandler(e, new PaintEventHandler(DrawToolStripButton));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateViewMode(bool e)
        {
            if (this.CachedSlot85 == null)
                return;
            // The icon is chosen by the tag alone, so swapping the tag and invalidating is enough
            // to repaint in the other mode.
            SetItemTag(this.CachedSlot85, (object)(e ? IconKind.ViewModeActive : IconKind.ViewMode));
            InvalidateItem(this.CachedSlot85);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateCaption(bool e)
        {
            if (this.ShowLabelsButton == null)
                return;
            // The active state is shown through the icon and tooltip, so Checked is forced off to
            // avoid a second highlight.
            SetItemChecked(this.ShowLabelsButton, false);
            SetItemTag(this.ShowLabelsButton, (object)(e ? IconKind.ShowLabelsActive : IconKind.ShowLabels));
            SetToolTipText(this.ShowLabelsButton, Translate(e ? LookupString(1674) : LookupString(2606)));
            InvalidateItem(this.ShowLabelsButton);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PaintButtonFrame(object e, PaintEventArgs h)
        {
            ToolStripButton toolStripButton = e as ToolStripButton;
            if (toolStripButton == null)
                return;
            // Buttons without an IconKind tag are left to default painting.
            if (!(GetItemTag(toolStripButton) is IconKind))
                return;
            Graphics graphics1 = (Graphics)GetGraphics(h);
            SetSmoothingMode(graphics1, SmoothingMode.AntiAlias);
            SetPixelOffsetMode(graphics1, PixelOffsetMode.Half);
            // Width and height are one less than the item's, so a 24x24 button gives a rectangle
            // from 0,0 that is 23 wide and 23 tall.
            Rectangle rectangle1 = new Rectangle(0, 0, GetToolItemWidth(toolStripButton) - 1, GetToolItemHeight(toolStripButton) - 1);
            // The dark background is filled only while the item is selected, and the brush is
            // disposed even if the fill throws.
            if (IsItemSelected(toolStripButton))
            {
                SolidBrush sb = new SolidBrush(ColorFromRgb(68, 78, 90));
                try
                {
                    FillRectangle(graphics1, sb, rectangle1);
                }
                finally
                {
                    if (sb != null)
                        DisposeObject(sb);
                }
            }
            // The icon is drawn inside a rectangle inset from the frame, and the enabled state is
            // passed so DrawIconByKind can vary its look.
            Rectangle re = InflateRectangle(rectangle1, -3, -3);
            DrawIconByKind(graphics1, re, (IconKind)GetItemTag(toolStripButton), IsItemEnabled(toolStripButton));
        }
    }
}

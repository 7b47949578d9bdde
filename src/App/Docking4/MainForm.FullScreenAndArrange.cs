/*
 * Switches the main window in and out of a borderless full-screen mode, and rearranges docked
 * image documents into a grid or a two-pane stack. The full-screen pair shares state. allowResize
 * marks the mode as on, and previousWindowState, previousBounds and isWindowStateChanged are
 * captured on entry and read on exit, so ExitFullScreen depends on an earlier EnterFullScreen.
 * Both transitions run TryUpdateOverlay and LayoutContents first and EndLayout and
 * FlushComposition last. The arrange handlers map panes to indices among the docked documents and
 * dock them one by one beside earlier panes. They then pass the layout context's apply and revert
 * steps to ExecuteGuarded in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using Hosting;
using WeifenLuo.WinFormsUI.Docking;
namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// The form counts as covering the screen when it is maximized, or when it is borderless
        /// and its bounds equal those of its screen. A bordered window that is not maximized never
        /// counts.
        /// </summary>
        private bool IsCoveringScreen()
        {
            if (WindowState != FormWindowState.Maximized)
            {
                if (ReadBorderStyle(this) != FormBorderStyle.None)
                    return false;
                var screenBounds = GetScreenBounds(ScreenFromControl(this));
                return ReadFormBounds(this).Equals(screenBounds);
            }

            return true;
        }
        private void EnterFullScreen()
        {
            // allowResize serves as the full-screen flag, so entering a second time does nothing.
            if (allowResize)
                return;
            var screen = (Screen)ScreenFromControl(this);
            var restoreBounds = GetScreenBounds(screen);
            // The result is only handed to FlushComposition in the finally block, which runs
            // whether or not the steps in between succeed.
            var simulatedMaximized = TryUpdateOverlay(restoreBounds);
            var foundMaximizedApp = false;
            try
            {
                LayoutContents();
                // This is set only after LayoutContents returns, so EndLayout runs in the finally
                // block only when the layout was actually begun.
                foundMaximizedApp = true;
                // A borderless window sized to the screen is recorded as Maximized, so
                // ExitFullScreen restores it to the full screen rather than to ComputeStartBounds.
                previousWindowState = IsCoveringScreen() ? FormWindowState.Maximized : WindowState;
                // This keeps whether the form was topmost beforehand, so ExitFullScreen can
                // restore that setting after topmost is forced on below.
                isWindowStateChanged = IsFormTopMost(this);
                if (WindowState == FormWindowState.Normal)
                    previousBounds = GetWindowBounds();
                ApplyBorderStyle(FormBorderStyle.None, false);
                // A maximized or minimized window goes through ApplyRestoredBounds, while a normal
                // window is sized directly.
                if (WindowState != FormWindowState.Normal)
                    ApplyRestoredBounds(restoreBounds);
                else
                    TrySetBounds(restoreBounds);
                allowResize = true;
                isCaptureEnabled = false;
                SetMaximizedBounds(this, restoreBounds);
                ApplyTopMost(this, true);
                SetMenuItemChecked(cachedSlot94, true);
                SetButtonImage(RightControl, AlternateState);
                UpdateFullScreenButton();
                UpdateWindowRegion();
            }
            finally
            {
                // The nested finally makes FlushComposition run even if EndLayout throws.
                try
                {
                    if (foundMaximizedApp)
                        EndLayout();
                }
                finally
                {
                    FlushComposition(simulatedMaximized);
                }
            }
        }
        private void ExitFullScreen()
        {
            bool restoringToScreenMaximized;
            Screen screen;
            Rectangle restoreToBounds;
            bool simulatedMaximized;
            bool foundMaximizedApp;
            // Nothing happens unless EnterFullScreen has set allowResize.
            if (!allowResize)
                return;
            restoringToScreenMaximized = previousWindowState == FormWindowState.Maximized;
            screen = (Screen)ScreenFromControl(this);
            // A window that was maximized on entry, or borderless and covering the screen, gets
            // the screen bounds here; any other window gets the bounds from ComputeStartBounds.
            restoreToBounds = restoringToScreenMaximized ? GetScreenBounds(screen) : ComputeStartBounds();
            simulatedMaximized = TryUpdateOverlay(restoreToBounds);
            foundMaximizedApp = false;
            try
            {
                LayoutContents();
                foundMaximizedApp = true;
                // This puts back the topmost setting recorded on entry.
                ApplyTopMost(this, isWindowStateChanged);
                allowResize = false;
                ApplyBorderStyle(FormBorderStyle.None, false);
                // Capture is turned on only when returning to maximized; the normal-window path
                // turns it off and relayouts.
                if (restoringToScreenMaximized)
                {
                    var bounds = GetScreenBounds(screen);
                    SetMaximizedBounds(this, bounds);
                    if (WindowState != FormWindowState.Maximized)
                        SetFormWindowState(this, FormWindowState.Maximized);
                    isCaptureEnabled = true;
                }
                else
                {
                    var bounds = restoreToBounds;
                    if (WindowState != FormWindowState.Normal)
                        ApplyRestoredBounds(bounds);
                    else
                        TrySetBounds(bounds);
                    isCaptureEnabled = false;
                    UpdateLayout();
                }
                SetMenuItemChecked(cachedSlot94, false);
                // The button image follows the restored state: AlternateState for maximized and
                // ActivateTag for a normal window.
                SetButtonImage(RightControl, restoringToScreenMaximized ? AlternateState : ActivateTag);
                UpdateFullScreenButton();
                UpdateWindowRegion();
            }
            finally
            {
                try
                {
                    if (foundMaximizedApp)
                        EndLayout();
                }
                finally
                {
                    FlushComposition(simulatedMaximized);
                }
            }
        }
        private void UpdateFullScreenButton()
        {
            // The button item may be absent, and then nothing is updated.
            if (cachedSlot132 == null)
                return;
            SetItemImage(cachedSlot132, allowResize ? DefaultLayout : DefaultIcon);
            // Both the image and the translated tooltip follow allowResize, so this must run after
            // the flag changes, as both transitions do.
            SetToolTipText(cachedSlot132, allowResize ? Translate(xwr(1812)) : Translate(xwr(2058)));
        }
        private void ToggleFullScreen(object sender, EventArgs e)
        {
            if (allowResize)
                ExitFullScreen();
            else
                EnterFullScreen();
        }
        private void ComputeGridSize(int count, ref int rows, ref int columns)
        {
            // Columns come from RoundUpValue of the square root and rows from its whole part, with
            // one more row if the cells still fall short. If RoundUpValue rounds up, 5 items give
            // 3 columns and 2 rows, and 7 items give 3 columns and 3 rows because 6 < 7.
            double sqrt = ComputeSquareRoot(count);
            columns = (int)RoundUpValue(sqrt);
            rows = (int)sqrt;
            if (rows * columns < count)
                rows += 1;
        }
        private void ArrangeContents(object sender, EventArgs e)
        {
            var dh = new MainForm.DockLayoutContext();
            dh.Owner = this;
            // When there are no panes, the method returns before any layout or batch step runs.
            if (CountItems(DockPanes) == 0)
                return;
            NotifyItems(DockPanes);
            SetLayoutVisible(CountItems(DockPanes) >= 2);
            int rows = 0;
            int cols = 0;
            // The copy is kept on the context for ResolveContents and the batch steps.
            dh.list = new List<ImageDockContent>(DockPanes);
            ComputeGridSize(CountItems(DockPanes), ref rows, ref cols);
            // Each cell holds an index into documents, not a width.
            var width = new int[rows, cols];
            var ration = 1.0;
            var documents =
                (IDockContent[])GetDockedDocuments(dockPanel);
            // This maps each docked image document to its position in documents so grid cells can
            // refer to it; entries of other types are skipped.
            var refs = new Dictionary<ImageDockContent, int>(documents.Length);
            for (int idx = 0; idx < documents.Length; idx++)
            {
                var dc = documents[idx] as ImageDockContent;
                if (dc != null)
                {
                    refs[dc] = idx;
                }
            }

            ToggleRedraw();
            try
            {
                // A count that fills the grid exactly is laid out row by row, with item n going to
                // row n / cols and column n % cols; for example, in a 2 by 2 grid item 3 lands at
                // (1, 1).
                if (rows * cols == CountItems(DockPanes))
                {
                    for (int n = 0; n < CountItems(DockPanes); n++)
                    {
                        if (refs.TryGetValue(DockPanes[n], out var dci))
                            SetGridCell(width, n / cols, n - n / cols * cols, dci);
                    }

                    ShowContent((ImageDockContent)documents[GetGridCell(width, 0, 0)], dockPanel, DockState.Document);
                    for (int c = 1; c < cols; c++)
                    {
                        // The ratio passed is (share − 1/cols) ÷ share, and multiplying back
                        // lowers share by exactly 1/cols. With 3 columns the ratios are 2/3 then
                        // 1/2, while share goes 1, 2/3, 1/3.
                        var rc = ration;
                        ration = (ration - 1d / cols) / ration;
                        var left = (ImageDockContent)documents[GetGridCell(width, 0, c - 1)];
                        var document = (ImageDockContent)documents[GetGridCell(width, 0, c)];
                        ShowBesidePane(document, GetOwningPane(left), DockAlignment.Right, ration);
                        ration = rc * ration;
                    }

                    ration = 1.0;
                    // Rows repeat the same scheme downward: each cell in row r docks below the
                    // cell above it, with the ratio based on rows.
                    for (int r = 1; r < rows; r++)
                    {
                        var rc = ration;
                        ration = (ration - 1d / rows) / ration;
                        for (int c = 0; c < cols; c++)
                        {
                            var above = (ImageDockContent)documents[GetGridCell(width, r - 1, c)];
                            var document = (ImageDockContent)documents[GetGridCell(width, r, c)];
                            ShowBesidePane(document, GetOwningPane(above), DockAlignment.Bottom, ration);
                        }

                        ration = rc * ration;
                    }
                }
                else
                {
                    // In this case rows × (cols − 1) items fill the first cols − 1 columns row by
                    // row, and the rest run down the last column. With 5 items in 2 rows and 3
                    // columns, items 0–3 fill a 2 by 2 block and item 4 takes (0, 2).
                    var len = CountItems(DockPanes);
                    for (int lc = 0; lc < len; lc++)
                    {
                        if (!refs.TryGetValue(DockPanes[lc], out var dci))
                            continue;
                        if (lc >= rows * (cols - 1))
                            SetGridCell(width, lc - rows * (cols - 1), cols - 1, dci);
                        else
                            SetGridCell(width, lc / (cols - 1), lc - lc / (cols - 1) * (cols - 1), dci);
                    }

                    ration = 1.0;
                    ShowContent((ImageDockContent)documents[GetGridCell(width, 0, 0)], dockPanel, DockState.Document);
                    for (int c = 1; c < cols; c++)
                    {
                        var rc = ration;
                        ration = (ration - 1d / cols) / ration;
                        var left = (ImageDockContent)documents[GetGridCell(width, 0, c - 1)];
                        var document = (ImageDockContent)documents[GetGridCell(width, 0, c)];
                        ShowBesidePane(document, GetOwningPane(left), DockAlignment.Right, ration);
                        ration = rc * ration;
                    }

                    ration = 1.0;
                    for (int r = 1; r < rows; r++)
                    {
                        var rc = ration;
                        ration = (ration - 1d / rows) / ration;
                        // The last column is left out here because it is split by its own item
                        // count below.
                        for (int c = 0; c < cols - 1; c++)
                        {
                            var above = (ImageDockContent)documents[GetGridCell(width, r - 1, c)];
                            var document = (ImageDockContent)documents[GetGridCell(width, r, c)];
                            ShowBesidePane(document, GetOwningPane(above), DockAlignment.Bottom, ration);
                        }

                        ration = rc * ration;
                    }

                    // The top pane of the last column is activated before that column is split.
                    ActivateDockContent((ImageDockContent)documents[GetGridCell(width, 0, cols - 1)]);
                    // last is the number of items placed in the last column: 1 for 5 items, so no
                    // split, or 2 for 8 items in 3 by 3. The splits reuse the ratio scheme with
                    // last in place of rows.
                    var last = len - rows * (cols - 1);
                    ration = 1.0;
                    for (int r = 1; r < last; r++)
                    {
                        var rc = ration;
                        ration = (ration - 1d / last) / ration;
                        var above = (ImageDockContent)documents[GetGridCell(width, r - 1, cols - 1)];
                        var document = (ImageDockContent)documents[GetGridCell(width, r, cols - 1)];
                        ShowBesidePane(document, GetOwningPane(above), DockAlignment.Bottom, ration);
                        ration = rc * ration;
                    }
                }

                ResolveContents(dh.list);
            }
            finally
            {
                // This sits in finally, so the context's apply and revert steps reach
                // ExecuteGuarded even when docking throws after ToggleRedraw.
                ExecuteGuarded(dh.ApplyBatch, dh.RevertBatch);
            }
        }
        private void StackContents(object sender, EventArgs e)
        {
            var dh = new MainForm.DockGroupContext();
            dh.Owner = this;
            // With fewer than two recent contents there is nothing to stack, and the method
            // returns before touching the layout.
            dh.list = GetRecentContents(2);
            if (CountItems(dh.list) < 2)
                return;
            NotifyItems(DockPanes);
            SetLayoutVisible(true);
            var count = CountItems(dh.list);
            ToggleRedraw();
            try
            {
                // The first item becomes the document, and the second docks below its pane at
                // ratio 0.5. Every later item joins the first item's pane instead of making a new
                // split.
                for (int column = 0; column < count; column++)
                {
                    var document = dh.list[column];
                    if (column == 0)
                        ShowContent(document, dockPanel, DockState.Document);
                    else if (column == 1)
                        ShowBesidePane(document, GetOwningPane(dh.list[0]), DockAlignment.Bottom, 0.5);
                    else
                        ShowDockContentInPane(document, GetOwningPane(dh.list[0]), null);
                }

                ShowContentsAround(dh.list, dh.list[0]);
                ActivateContents(dh.list);
                // The last item in the list ends up active.
                ActivateDockContent(dh.list[count - 1]);
                ResolveContents(dh.list);
            }
            finally
            {
                ExecuteGuarded(dh.ApplyBatch, dh.RevertBatch);
            }
        }
    }
}

/*
 * Brings the form's docked controls into a laid-out, visible state and can take a snapshot of the
 * form's client area. CollectControls passes one shared visited set to every PerformLayoutOnce
 * call in a pass. It also makes each active image item and its pane visible, sizes those items to
 * their pane and hands the active document to the tool pane's property grid. ResetVisitedItems
 * records which dock items hold focus, and CollectNewItems or RefreshDockItems then act on
 * dockItems and empty both collections. The remaining helpers print the window and map control and
 * toolstrip positions into cachedSlot6's client coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectControls()
        {
            // Every PerformLayoutOnce call in this pass receives this same set, so controls
            // reached by more than one route share its state.
            var visited = new HashSet<Control>();
            PerformLayoutOnce(this, visited);
            PerformLayoutOnce(cachedSlot6, visited);
            if (activeContent3 != null)
            {
                PerformLayoutOnce(activeContent3, visited);
                // The parent of the active content is laid out as well, not just the content
                // itself.
                PerformLayoutOnce(((Control)activeContent3).Parent, visited);
            }
            PerformLayoutOnce(auxiliaryControl, visited);
            PerformLayoutOnce(layoutPanel, visited);

            var panel = (DockPanel)dockPanel;
            // When the dock panel is missing or disposed, the pass ends here, after only the
            // form-level controls have been laid out.
            if (panel == null || panel.IsDisposed)
                return;

            PerformLayoutOnce(dockPanel, visited);
            PerformLayoutOnce(FindHostControl(), visited);

            ImageDockContent activeDocument = ResolveActiveDocument();
            // Used in the Contents loop to skip image items, because the dockItems loop below
            // handles their layout after their panes.
            var knownItems = new HashSet<ImageDockContent>(dockItems);

            for (int i = 0; i < dockItems.Count; i++)
            {
                ImageDockContent item = dockItems[i];
                DockPane pane = item != null ? item.Pane : null;
                if (item == null || item.IsDisposed || pane == null || pane.IsDisposed)
                    continue;
                // Only an item that is its pane's active content is made visible, and its pane is
                // shown before the item itself.
                if (!ReferenceEquals(pane.ActiveContent, item))
                    continue;
                if (!pane.Visible)
                    pane.Visible = true;
                if (!item.Visible)
                    item.Visible = true;
            }

            foreach (IDockContent content in panel.Contents)
            {
                var dockContent = content as DockContent;
                var control = content as Control;
                DockPane pane = dockContent != null ? dockContent.Pane : null;
                // Panes are laid out only when visible, even if their content is hidden, so a
                // hidden content still gets its pane laid out.
                if (pane == null || pane.IsDisposed || !pane.Visible)
                    continue;

                PerformLayoutOnce(pane, visited);

                if (control == null || control.IsDisposed || !control.Visible)
                    continue;
                if (knownItems.Contains(control as ImageDockContent))
                    continue;

                PerformLayoutOnce(control, visited);
            }

            for (int i = 0; i < dockItems.Count; i++)
            {
                ImageDockContent item = dockItems[i];
                if (item == null || item.IsDisposed)
                    continue;

                DockPane pane = item.Pane;
                // The pane is laid out before its active item is resized, so DisplayRectangle
                // reflects current layout. For example, a pane area of (0,25,300,200) with the
                // item at (0,0,300,225) moves the item to that area. A zero-sized area leaves the
                // item alone.
                if (pane != null && !pane.IsDisposed && ReferenceEquals(pane.ActiveContent, item))
                {
                    PerformLayoutOnce(pane, visited);
                    Rectangle area = pane.DisplayRectangle;
                    if (area.Width > 0 && area.Height > 0 && item.Bounds != area)
                        item.SetBounds(area.X, area.Y, area.Width, area.Height);
                }

                // Layout runs for every live item, including items that are not their pane's
                // active content.
                PerformLayoutOnce(item, visited);
            }

            if (activeDocument == null || activeDocument.IsDisposed)
                return;

            // The grid, when the tool pane holds one, is a child of the pane's body.
            PropertyGrid grid = null;
            if (CurrentItem != null && CurrentItem.Body is Control body)
            {
                // The `??` keeps the first PropertyGrid child found and ignores any later ones.
                foreach (Control child in body.Controls)
                    grid = grid ?? child as PropertyGrid;
            }
            if (grid == null || grid.IsDisposed || !grid.Visible)
                return;

            grid.SelectedObject = activeDocument;
            // cachedSlot2 records which document the grid was last given.
            cachedSlot2 = activeDocument;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetVisitedItems()
        {
            // The collection is rebuilt from scratch, keeping only live items that currently
            // contain focus, for CollectNewItems to validate.
            collectedItems.Clear();
            for (int i = 0; i < dockItems.Count; i++)
            {
                ImageDockContent item = dockItems[i];
                if (item == null || item.IsDisposed)
                    continue;
                if (item.ContainsFocus)
                    collectedItems.Add(item);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CollectNewItems()
        {
            bool changed = false;
            // Only items recorded by ResetVisitedItems are validated. `|=` does not short-circuit,
            // so every recorded item is validated, and the result is true if any Validate(true)
            // call returned true.
            for (int i = 0; i < dockItems.Count; i++)
            {
                ImageDockContent item = dockItems[i];
                if (item == null || item.IsDisposed)
                    continue;
                if (collectedItems.Contains(item))
                    changed |= item.Validate(true);
            }
            // Both collections are emptied, so a repeated call returns false until dockItems is
            // filled again.
            dockItems.Clear();
            collectedItems.Clear();
            return changed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshDockItems()
        {
            // Every live item is refreshed, whether or not it was recorded, and then both
            // collections are emptied just as in CollectNewItems.
            for (int i = 0; i < dockItems.Count; i++)
            {
                ImageDockContent item = dockItems[i];
                if (item == null || item.IsDisposed)
                    continue;
                item.Refresh();
            }
            dockItems.Clear();
            collectedItems.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap CaptureFormBitmap()
        {
            // Returns null, rather than an empty bitmap, for a form without a handle, disposed,
            // hidden, minimized or with an empty client area. Otherwise the caller owns the
            // returned bitmap.
            if (!IsHandleCreated || IsDisposed || !Visible)
                return null;
            if (WindowState == FormWindowState.Minimized)
                return null;

            Size size = ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
                return null;

            var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                bool printed;
                IntPtr hdc = IntPtr.Zero;
                try
                {
                    hdc = graphics.GetHdc();
                    printed = PrintWindow(Handle, hdc, 2u);
                }
                catch
                {
                    printed = false;
                }
                finally
                {
                    // The HDC is released before any further drawing, because the Graphics object
                    // cannot draw while its device context is held.
                    if (hdc != IntPtr.Zero)
                        graphics.ReleaseHdc(hdc);
                }

                // If printing failed or threw, the bitmap is filled with BackdropColor so the
                // document overlay still has a background.
                if (!printed)
                    graphics.Clear(BackdropColor);

                ImageDockContent document = ResolveActiveDocument();
                Bitmap snapshot;
                if (document != null && !document.IsDisposed && document.TryCaptureBitmap(out snapshot))
                {
                    using (snapshot)
                    {
                        try
                        {
                            // The document's screen origin is mapped into form client coordinates.
                            // For example, a document at screen (500,300) on a form whose client
                            // origin is at (400,200) is drawn at (100,100). Drawing failures are
                            // ignored and leave the printed image as it is.
                            Point location = PointToClient(document.PointToScreen(Point.Empty));
                            graphics.DrawImage(snapshot, location);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Rectangle GetControlBounds(Control control)
        {
            if (control == null || control.IsDisposed)
                return Rectangle.Empty;

            var host = (Control)cachedSlot6;
            if (host == null || host.IsDisposed)
                return Rectangle.Empty;

            try
            {
                // Maps the control's client rectangle through screen coordinates into
                // cachedSlot6's client space. A control at screen (150,80) under a host at screen
                // (100,50) gives a rectangle starting at (50,30). Any failure yields
                // Rectangle.Empty.
                return host.RectangleToClient(control.RectangleToScreen(control.ClientRectangle));
            }
            catch
            {
                return Rectangle.Empty;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int MeasureLeftItems(ToolStrip toolStrip)
        {
            if (toolStrip == null || toolStrip.IsDisposed)
                return 0;

            var host = (Control)cachedSlot6;
            if (host == null || host.IsDisposed)
                return 0;

            int right = 0;
            foreach (ToolStripItem item in toolStrip.Items)
            {
                if (!item.Visible)
                    continue;
                if (item.Alignment != ToolStripItemAlignment.Left)
                    continue;

                Rectangle screenBounds = toolStrip.RectangleToScreen(item.Bounds);
                // Keeps the largest right edge among visible left-aligned items in host
                // coordinates, for example 260 for items ending at 120 and 260. It returns 0 when
                // there are none.
                right = Math.Max(right, host.RectangleToClient(screenBounds).Right);
            }
            return right;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetRightOffset(ToolStrip toolStrip, int width)
        {
            if (toolStrip == null || toolStrip.IsDisposed)
                return 0;

            var host = (Control)cachedSlot6;
            if (host == null || host.IsDisposed)
                return 0;

            int left = width;
            foreach (ToolStripItem item in toolStrip.Items)
            {
                if (!item.Visible)
                    continue;
                if (item.Alignment != ToolStripItemAlignment.Right)
                    continue;

                Rectangle screenBounds = toolStrip.RectangleToScreen(item.Bounds);
                // Keeps the smallest left edge among visible right-aligned items in host
                // coordinates, starting from width.
                left = Math.Min(left, host.RectangleToClient(screenBounds).Left);
            }

            // No right-aligned item starts inside the width, so there is no offset.
            if (left >= width)
                return 0;

            // For example, with width 800 and right items starting at 650 and 700, the offset is
            // 150. A negative left is clamped to 0, so the result never exceeds width.
            return width - Math.Max(0, left);
        }
    }
}

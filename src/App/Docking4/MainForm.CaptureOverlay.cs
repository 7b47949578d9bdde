/*
 * Shows a bitmap overlay as a child of cachedSlot6, the host control. InitializeOverlay captures
 * the form into cachedSlot4, creates the overlay control if needed and shows it over the whole
 * host. UpdateOverlayLayout then finds the dock-panel strips to the left and right of the active
 * document and stores a clipped snapshot of each dock pane lying in them. TryApplyRegion narrows
 * the overlay to those strips, and ReleaseBitmaps hides it and disposes the cached bitmaps,
 * records and region. TryUpdateOverlay is a separate path that hands capture to a
 * DisplayCaptureForm and counts repeat calls in frameCount.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds dropBounds, frameClip and dockRecords from scratch on each call, so any early
        /// return leaves them empty.
        /// </summary>
        private void UpdateOverlayLayout()
        {
            this.ResetLayout();
            try
            {
                // A zero-sized overlay would make every intersection below empty, so it is
                // rejected up front together with the missing-object cases.
                if (this.activeContent2 == null || this.activeContent2.IsDisposed || !this.activeContent2.Visible || this.cachedSlot4 == null || this.dockPanel == null || this.dockPanel.IsDisposed || this.activeContent2.Size.Width <= 0 || this.activeContent2.Size.Height <= 0)
                {
                    return;
                }
                var activeDocument = this.ResolveActiveDocument();
                Rectangle activeBounds = this.GetControlBounds(activeDocument);
                Rectangle panelBounds = this.GetControlBounds(this.dockPanel);
                if (activeBounds.IsEmpty || panelBounds.IsEmpty)
                {
                    return;
                }
                Size overlaySize = this.activeContent2.Size;
                Rectangle overlayArea = new Rectangle(Point.Empty, overlaySize);
                // dropBounds is the full-height part of the panel left of the active document,
                // clipped to a rectangle at the origin with the overlay's size. With the panel
                // spanning 0–1000 and the document 200–800, it is 200 wide starting at 0. If the
                // document starts left of the panel, Math.Max makes the width 0 and the strip
                // empty.
                this.dropBounds = Rectangle.Intersect(new Rectangle(panelBounds.Left, panelBounds.Top, Math.Max(0, activeBounds.Left - panelBounds.Left), panelBounds.Height), overlayArea);
                // frameClip is the matching strip to the right. In the same example it starts at
                // 800 and is 200 wide.
                this.frameClip = Rectangle.Intersect(new Rectangle(activeBounds.Right, panelBounds.Top, Math.Max(0, panelBounds.Right - activeBounds.Right), panelBounds.Height), overlayArea);
                HashSet<IntPtr> seenPanes = new HashSet<IntPtr>();
                foreach (IDockContent content in this.dockPanel.Contents)
                {
                    DockContent dockContent = content as DockContent;
                    DockPane pane = dockContent?.Pane;
                    if (pane == null || pane.IsDisposed || !pane.Visible || !pane.IsHandleCreated)
                    {
                        continue;
                    }
                    Rectangle paneBounds = this.GetControlBounds(pane);
                    // Only panes lying entirely on one side of the active document are kept. A
                    // pane that overlaps it even partly is skipped.
                    bool leftOfActive = paneBounds.Right <= activeBounds.Left;
                    bool rightOfActive = paneBounds.Left >= activeBounds.Right;
                    if (paneBounds.IsEmpty)
                    {
                        continue;
                    }
                    if (!leftOfActive && !rightOfActive)
                    {
                        continue;
                    }
                    // Several contents can share one pane, so the pane handle is used to take only
                    // one snapshot per pane.
                    if (!seenPanes.Add(pane.Handle))
                    {
                        continue;
                    }
                    // A snapshot already captured for this handle is reused. Its Owner is set to
                    // null so the bitmap now belongs only to the new record and is not disposed
                    // twice.
                    DockRecord record = this.FindSnapshot(pane.Handle);
                    Bitmap snapshot = null;
                    if (record != null)
                    {
                        snapshot = (Bitmap)record.Owner;
                        record.Owner = null;
                    }
                    else
                    {
                        snapshot = this.CaptureControlImage(pane);
                    }
                    if (snapshot == null)
                    {
                        continue;
                    }
                    // Every discarded snapshot is disposed here, because no record owns it yet.
                    Rectangle target = Rectangle.Intersect(paneBounds, overlayArea);
                    if (target.IsEmpty)
                    {
                        snapshot.Dispose();
                        continue;
                    }
                    // The copied area is trimmed to fit both the target and the bitmap. A 300x400
                    // target with a 320x380 snapshot gives a 300x380 source, and the target is
                    // then shrunk to 300x380 at its original top-left.
                    int width = Math.Min(target.Width, snapshot.Width);
                    int height = Math.Min(target.Height, snapshot.Height);
                    Rectangle source = new Rectangle(0, 0, width, height);
                    if (source.IsEmpty)
                    {
                        snapshot.Dispose();
                        continue;
                    }
                    target = new Rectangle(target.Left, target.Top, source.Width, source.Height);
                    this.dockRecords.Add(new DockRecord
                    {
                        Handle = pane.Handle,
                        Owner = snapshot,
                        Bounds = source,
                        WorkArea = target
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the debug output. The records gathered so far stay
                // in place and the finally block still repaints.
                Debug.WriteLine(this.ResolveString(196812) + ex.GetType().Name + this.ResolveString(123126) + ex.Message);
            }
            finally
            {
                if (this.activeContent2 != null && !this.activeContent2.IsDisposed && this.activeContent2.Visible)
                {
                    // Update forces an immediate repaint after invalidation, so the overlay is
                    // redrawn before the method returns.
                    this.activeContent2.BringToFront();
                    this.activeContent2.Invalidate(false);
                    this.activeContent2.Update();
                }
            }
        }
        /// <summary>
        /// Disposes the bitmap owned by each record and then clears both strip rectangles. Callers
        /// run this before rebuilding or dropping the layout.
        /// </summary>
        private void ResetLayout()
        {
            for (int i = 0; i < this.dockRecords.Count; i++)
            {
                DockRecord item = this.dockRecords[i];
                item?.Owner?.Dispose();
            }
            this.dockRecords.Clear();
            this.dropBounds = Rectangle.Empty;
            this.frameClip = Rectangle.Empty;
        }
        /// <summary>
        /// closedRecords owns its bitmaps the same way dockRecords does, so they are disposed
        /// before the list is emptied.
        /// </summary>
        private void ClearPendingEntries()
        {
            for (int i = 0; i < this.closedRecords.Count; i++)
            {
                DockRecord item = this.closedRecords[i];
                item?.Owner?.Dispose();
            }
            this.closedRecords.Clear();
        }
        /// <summary>
        /// Returns false and leaves the region alone unless the overlay is showing, at least one
        /// pane snapshot exists and at least one strip is non-empty.
        /// </summary>
        private bool TryApplyRegion()
        {
            if (this.activeContent2 == null || this.activeContent2.IsDisposed || !this.activeContent2.Visible || this.dockRecords.Count == 0)
            {
                return false;
            }
            if (this.dropBounds.IsEmpty && this.frameClip.IsEmpty)
            {
                return false;
            }
            Region region = new Region();
            // A new Region covers everything, so it is emptied first. Otherwise the unions would
            // not narrow the overlay at all.
            region.MakeEmpty();
            if (!this.dropBounds.IsEmpty)
            {
                region.Union(this.dropBounds);
            }
            if (!this.frameClip.IsEmpty)
            {
                region.Union(this.frameClip);
            }
            Region previous = this.activeContent2.Region;
            this.activeContent2.Region = region;
            // The old region is disposed only after the new one is assigned, so the control never
            // holds a disposed region.
            if (previous != null)
            {
                previous.Dispose();
            }
            this.activeContent2.BringToFront();
            this.activeContent2.Invalidate(false);
            this.activeContent2.Update();
            return true;
        }
        /// <summary>
        /// Each call stops and restarts the 150 ms timer. Repeated calls therefore push OnActivated
        /// back, and it runs only once calls stop arriving for a full interval.
        /// </summary>
        private void StartFadeTimer()
        {
            if (this.fadeTimer == null)
            {
                this.fadeTimer = new Timer();
                this.fadeTimer.Interval = 150;
                this.fadeTimer.Tick += this.OnActivated;
            }
            this.fadeTimer.Stop();
            this.fadeTimer.Start();
        }
        private void InitializeOverlay()
        {
            if (this.cachedSlot6 == null || this.cachedSlot6.IsDisposed)
            {
                return;
            }
            // If the overlay already shows a full capture (no region), it is only raised. If it
            // has been narrowed to a region, everything is released so a fresh capture replaces
            // it.
            if (this.activeContent2 != null && !this.activeContent2.IsDisposed && this.activeContent2.Visible && this.cachedSlot4 != null)
            {
                if (this.activeContent2.Region == null)
                {
                    this.activeContent2.BringToFront();
                    return;
                }
                this.ReleaseBitmaps();
            }
            Bitmap capture = this.CaptureFormBitmap();
            // With no new capture, the method continues only when an earlier bitmap is still
            // cached, and that bitmap is then reused.
            if (capture == null && this.cachedSlot4 == null)
            {
                return;
            }
            this.ResetLayout();
            if (this.activeContent2 == null || this.activeContent2.IsDisposed)
            {
                this.activeContent2 = new OverlayWindow();
                this.activeContent2.Name = this.ResolveString(196878);
                this.activeContent2.Dock = DockStyle.None;
                this.activeContent2.Margin = Padding.Empty;
                this.activeContent2.Padding = Padding.Empty;
                this.activeContent2.TabStop = false;
                // The overlay is disabled and not a tab stop. CreateControl creates its handle
                // before it is added to the host.
                this.activeContent2.Enabled = false;
                this.activeContent2.BackColor = BackdropColor;
                this.activeContent2.CreateControl();
                this.activeContent2.Paint += this.PaintContent;
                this.activeContent2.VisibleChanged += this.UpdateActiveState;
                this.cachedSlot6.Controls.Add(this.activeContent2);
            }
            if (capture != null)
            {
                Bitmap previous = (Bitmap)this.cachedSlot4;
                this.cachedSlot4 = capture;
                this.cachedSlot5 = this.CalculateLayout(capture.Size);
                // The old bitmap is disposed only if it is a different instance, so the capture
                // just stored is never disposed.
                if (previous != null && previous != capture)
                {
                    previous.Dispose();
                }
                this.CaptureDockPanes(capture);
            }
            // The overlay is sized to the host's client area and its region is cleared, so it
            // covers the whole host until TryApplyRegion narrows it again.
            this.activeContent2.Bounds = this.cachedSlot6.ClientRectangle;
            Region oldRegion = this.activeContent2.Region;
            this.activeContent2.Region = null;
            if (oldRegion != null)
            {
                oldRegion.Dispose();
            }
            this.activeContent2.Visible = true;
            this.activeContent2.BringToFront();
            this.activeContent2.Invalidate(false);
            this.activeContent2.Update();
        }
        private void ReleaseBitmaps()
        {
            // The fade timer is stopped first so OnActivated cannot fire while the overlay is
            // being torn down.
            if (this.fadeTimer != null)
            {
                this.fadeTimer.Stop();
            }
            bool hadRegion = this.activeContent2 != null && !this.activeContent2.IsDisposed && this.activeContent2.Region != null;
            // An overlay that was narrowed to a region is hidden before its bitmaps are disposed.
            // Otherwise it is hidden only at the end, after its region is cleared.
            if (hadRegion)
            {
                this.activeContent2.Visible = false;
            }
            if (this.cachedSlot4 != null)
            {
                this.cachedSlot4.Dispose();
                this.cachedSlot4 = null;
            }
            this.cachedSlot5 = null;
            this.ResetLayout();
            this.ClearPendingEntries();
            if (this.activeContent2 == null || this.activeContent2.IsDisposed)
            {
                return;
            }
            Region region = this.activeContent2.Region;
            this.activeContent2.Region = null;
            if (region != null)
            {
                region.Dispose();
            }
            if (!hadRegion)
            {
                this.activeContent2.Visible = false;
            }
        }
        /// <summary>
        /// After this runs, both the timer and the overlay are null, so StartFadeTimer and
        /// InitializeOverlay will create new ones.
        /// </summary>
        private void DisposeOverlay()
        {
            this.ReleaseBitmaps();
            if (this.fadeTimer != null)
            {
                this.fadeTimer.Dispose();
                this.fadeTimer = null;
            }
            if (this.activeContent2 != null)
            {
                this.activeContent2.Dispose();
                this.activeContent2 = null;
            }
        }
        private bool IsOverlayActive()
        {
            return (this.frameCount > 0 && this.adorner != null && !this.adorner.IsDisposed);
        }

        private bool TryUpdateOverlay(Rectangle area)
        {
            // While a capture is already active, further calls only increase frameCount and report
            // success without capturing again.
            if (this.frameCount > 0)
            {
                this.frameCount++;
                return true;
            }
            if (this.Disposing || !this.IsHandleCreated || !this.Visible)
            {
                return false;
            }
            // When redraw is allowed and nothing is pending, no capture is needed and the method
            // returns false.
            if (this.AllowRedraw && !this.isPending)
            {
                return false;
            }
            Rectangle windowBounds = Rectangle.Empty;
            if (this.WindowState != FormWindowState.Minimized && !this.IsHidden)
            {
                windowBounds = this.GetWindowBounds();
            }
            Rectangle screenBounds = Rectangle.Empty;
            // A minimized or hidden form has no usable window bounds. In that case the bounds of
            // the screen containing area are used instead, but only if area is non-empty.
            if (windowBounds.IsEmpty && !area.IsEmpty && (this.WindowState == FormWindowState.Minimized || this.IsHidden))
            {
                screenBounds = Screen.FromRectangle(area).Bounds;
            }
            if (this.adorner == null || this.adorner.IsDisposed)
            {
                this.adorner = new DisplayCaptureForm();
            }
            DisplayCaptureForm captureForm = (DisplayCaptureForm)this.adorner;
            Rectangle captureArea;
            if (!captureForm.TryComputeCaptureArea(windowBounds, area, screenBounds, out captureArea))
            {
                return false;
            }
            // The capture form gets this form as its owner, except when the form is minimized or
            // no area was given.
            Form owner = (this.WindowState == FormWindowState.Minimized || area.IsEmpty) ? null : this;
            if (!captureForm.TryCapture(captureArea, owner))
            {
                return false;
            }
            // frameCount starts at 1 here. Any failure of DwmFlush is ignored, so the capture
            // still counts as started.
            this.frameCount = 1;
            try
            {
                DwmFlush();
            }
            catch
            {
            }
            // The in-form overlay bitmaps are released because the capture form now covers the
            // display.
            this.ReleaseBitmaps();
            return true;
        }
    }
}

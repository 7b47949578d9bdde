/*
 * A Windows Forms strip that can be shown or collapsed, draws a chevron while active, and reports
 * drags through mouse capture. SetActive switches it between a visible strip of a given height and
 * a hidden zero-height one. While it is active, a press inside the strip captures the mouse and
 * raises DragStarted. Releasing the button, or calling CancelDrag, frees the capture and raises
 * DragEnded. Painting fills the background and draws the chevron only while the strip is active.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Palette;

namespace be
{
    public partial class LayoutPanel : Control
    {
        private readonly int direction;
        private bool active;

        public event EventHandler DragStarted;

        public event EventHandler DragEnded;

        public LayoutPanel(int e)
        {
            EnsureRuntimeLoaded(this);
            // Only the sign of e matters: zero or positive gives 1, so the chevron tip sits below
            // centre, and any negative value gives -1, so the tip sits above.
            this.direction = ((e >= 0) ? 1 : -1);
            // The chevron is centred, so ResizeRedraw repaints it whenever the size changes, and
            // double buffering avoids flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public bool IsActive
        {
            get { return this.active; }
        }

        /// <summary>
        /// Shows the strip at height h when e is true, or hides it at height 0. Returns false when
        /// nothing would change, for example SetActive(true, 20) on a strip that is already active,
        /// visible and 20 high.
        /// </summary>
        public bool SetActive(bool e, int h)
        {
            int height = e ? h : 0;
            bool changed = this.active != e || this.Visible != e || this.Height != height;
            if (!changed)
            {
                return false;
            }
            // The old parent and bounds are read before resizing so the area the strip used to
            // cover can still be repainted in the parent afterwards.
            Control parent = this.Parent;
            Rectangle bounds = this.Bounds;
            if (!e)
            {
                // Ends any drag before hiding, so listeners get DragEnded and are not left
                // waiting.
                this.CancelDrag();
            }
            this.active = e;
            this.Height = height;
            this.Visible = e;
            this.Invalidate();
            if (parent != null && !bounds.IsEmpty)
            {
                parent.Invalidate(bounds, true);
            }
            return true;
        }

        /// <summary>
        /// Does nothing without capture, so a second call, or a call after mouse-up, raises no
        /// further DragEnded.
        /// </summary>
        public void CancelDrag()
        {
            if (!this.Capture)
            {
                return;
            }
            this.Capture = false;
            EventHandler eventHandler = this.DragEnded;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!this.active)
            {
                return;
            }
            Rectangle clientRectangle = this.ClientRectangle;
            if (!clientRectangle.Contains(e.Location))
            {
                return;
            }
            // Capture sends the matching mouse-up here even if it happens outside the strip.
            this.Capture = true;
            EventHandler eventHandler = this.DragStarted;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!this.Capture)
            {
                return;
            }
            this.Capture = false;
            EventHandler eventHandler = this.DragEnded;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.active && this.ClientRectangle.Contains(e.Location))
            {
                this.Cursor = Cursors.Hand;
            }
            else
            {
                this.Cursor = Cursors.Default;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.Cursor = Cursors.Default;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush solidBrush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(solidBrush, this.ClientRectangle);
            }
            int centerX = this.ClientSize.Width / 2;
            int centerY = this.ClientSize.Height / 2;
            if (!this.active)
            {
                return;
            }
            this.DrawArrow(e.Graphics, centerX, centerY, this.direction);
        }

        private void DrawArrow(Graphics e, int h, int i, int j)
        {
            using (Pen pen = new Pen(ThemeColors.Gray162, 2f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                // Example: centre (20, 10) with j = 1 gives tipY 14 and baseY 6. The lines run
                // (11,6)→(20,14)→(29,6), a V that is 18 wide and 8 tall.
                int tipY = i + j * 4;
                int baseY = i - j * 4;
                e.DrawLine(pen, h - 9, baseY, h, tipY);
                e.DrawLine(pen, h, tipY, h + 9, baseY);
            }
        }

        internal static void EnsureRuntimeLoaded(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

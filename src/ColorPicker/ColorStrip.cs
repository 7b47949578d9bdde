using System;
using System.Drawing;
using System.Windows.Forms;
using Palette;

namespace ColorPicker
{
    public partial class ColorStrip : UserControl
    {
        private readonly Label label; private readonly Color[] colors; private int selectedIndex;

        public event EventHandler SelectionChanged;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ColorStrip(string title, Color[] swatches)
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer lets OnPaint draw
            // every swatch into one buffer, and ResizeRedraw repaints on resize because the strip
            // is right-aligned to the width.
            PrepareControl(this); this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true); Height = 32; BackColor = ThemeColors.Gray48; ForeColor = ThemeColors.Gray162;
            // A null swatch array becomes empty, so painting and hit testing draw nothing and
            // every click is ignored.
            this.colors = swatches ?? new Color[0];
            this.label = new Label(); label.Text = title; label.AutoSize = false; label.TextAlign = ContentAlignment.MiddleLeft; label.ForeColor = ThemeColors.Gray162; label.Location = new Point(0, 5); label.Size = new Size(90, 22); Controls.Add(label);
        }

        /// <summary>
        /// selectedIndex starts at 0, so the first swatch counts as chosen before any click; with
        /// no swatches this returns Color.Empty.
        /// </summary>
        public Color SelectedColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => colors.Length > 0 ? colors[selectedIndex] : Color.Empty; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int index = HitTest(e.Location);
            if (index < 0) { return; }
            // Invalidate moves the thick border to the new swatch; the event fires even when the
            // same swatch is clicked again.
            selectedIndex = index; Invalidate(); SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnPaint(PaintEventArgs e)
        {
            // Swatches sit on a 28-pixel pitch ending at the right edge, but never start left of
            // 92 so they clear the 90-wide label. Width 300 with 5 colours: left = max(92, 160) =
            // 160.
            base.OnPaint(e); int minLeft = 92, left = Math.Max(minLeft, ClientSize.Width - colors.Length * 28);
            for (int i = 0; i < colors.Length; i++) { Rectangle cell = new Rectangle(left + i * 28, 6, 22, 20); using (SolidBrush brush = new SolidBrush(colors[i])) { e.Graphics.FillRectangle(brush, cell); } using (Pen pen = new Pen(i == selectedIndex ? ThemeColors.Gray208 : ThemeColors.Gray68, i == selectedIndex ? 2 : 1)) { e.Graphics.DrawRectangle(pen, cell); } }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int HitTest(Point point)
        {
            // This layout must match OnPaint exactly, or clicks land on the wrong swatch.
            int minLeft = 92, left = Math.Max(minLeft, ClientSize.Width - colors.Length * 28);
            // Each cell leaves a 6-pixel gap to the next, so a click there returns -1 and is
            // ignored.
            for (int i = 0; i < colors.Length; i++) { Rectangle cell = new Rectangle(left + i * 28, 6, 22, 20); if (cell.Contains(point)) { return i; } }
            return -1;
        }

        internal static void PrepareControl(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

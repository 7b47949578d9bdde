using System.Drawing;
using System.Windows.Forms;
using Palette;

namespace App.Controls3
{
    /// <summary>
    /// Number box of the editor's fields: the wheel scrolls the panel around it, the border turns
    /// light while Highlighted (the field has a tip), and typed text can be committed at once.
    /// </summary>
    public class BorderedNumericBox : global::Ui.Wheel.WheelNumericUpDown
    {
        private bool highlighted;

        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Parses the typed text into Value, clamped to Minimum..Maximum; text that is no number
        /// is put back to the current Value.
        /// </summary>
        public void ParseAndClampValue()
        {
            ValidateEditText();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (highlighted)
            {
                using (Pen pen = new Pen(ThemeColors.Gray126))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }
    }
}

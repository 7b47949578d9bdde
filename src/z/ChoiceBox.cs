using System.Drawing;
using System.Windows.Forms;

namespace z
{
    /// <summary>
    /// Flat drop-down list whose arrow button is painted in ButtonColor, so it matches the dark
    /// theme where the system button would stay light.
    /// </summary>
    public class ChoiceBox : ComboBox
    {
        private const int WM_PAINT = 0x000F;
        private Color buttonColor = SystemColors.Control;

        public Color ButtonColor
        {
            get { return buttonColor; }
            set
            {
                buttonColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The theme step ThemeApplier runs after the common combo colours: the button takes the
        /// scheme's colour.
        /// </summary>
        public void ApplySchemeButtonColor()
        {
            ButtonColor = t.PanelHost.GetScheme(FindForm()).GetControlLightLightColor();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Only the flat style is painted over; the other styles keep the system button.
            if (m.Msg == WM_PAINT && FlatStyle == FlatStyle.Flat && DropDownStyle != ComboBoxStyle.Simple && IsHandleCreated)
            {
                using (Graphics graphics = CreateGraphics())
                {
                    PaintButton(graphics);
                }
            }
        }

        private void PaintButton(Graphics graphics)
        {
            int width = SystemInformation.HorizontalScrollBarArrowWidth;
            Rectangle button = new Rectangle(ClientSize.Width - width - 1, 1, width, ClientSize.Height - 2);
            using (SolidBrush brush = new SolidBrush(buttonColor))
            using (SolidBrush arrow = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
            {
                graphics.FillRectangle(brush, button);
                int centerX = button.Left + button.Width / 2;
                int centerY = button.Top + button.Height / 2;
                graphics.FillPolygon(arrow, new[] { new Point(centerX - 4, centerY - 2), new Point(centerX + 4, centerY - 2), new Point(centerX, centerY + 2) });
            }
        }
    }
}

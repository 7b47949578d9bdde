using System.Drawing;
using System.Windows.Forms;
using Palette;

namespace ButtonControls
{
    /// <summary>A small flat button of the profile strip that draws the glyph of its kind.</summary>
    internal sealed class IconButton : Button
    {
        private readonly ButtonKind kind;

        public IconButton(ButtonKind kind)
        {
            this.kind = kind;
            // The 24 by 22 size leaves a margin around the 12 by 12 glyph that OnPaint centres.
            Size = new Size(24, 22);
            Margin = Padding.Empty;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            BackColor = ThemeColors.Gray44;
            ForeColor = ThemeColors.Gray208;
            // Keyboard focus skips these strip buttons.
            TabStop = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base paint fills the flat background first, and the glyph is drawn over it.
            base.OnPaint(e);
            // A disabled button draws its glyph in Gray126 instead of ForeColor.
            Color color = Enabled ? ForeColor : ThemeColors.Gray126;
            // This centres the 12-pixel glyph; at the default 24 by 22 size it gives x 6 and y 5.
            int x = (Width - 12) / 2;
            int y = (Height - 12) / 2;
            using (Pen pen = new Pen(color, 1.4f))
            {
                switch (kind)
                {
                    case ButtonKind.Open:
                        e.Graphics.DrawRectangle(pen, x, y + 3, 12, 8);
                        e.Graphics.DrawLine(pen, x, y + 3, x + 4, y);
                        break;
                    case ButtonKind.Save:
                        e.Graphics.DrawRectangle(pen, x, y, 12, 12);
                        e.Graphics.DrawRectangle(pen, x + 3, y, 6, 4);
                        break;
                    case ButtonKind.Menu:
                        for (int i = 0; i < 3; i++)
                        {
                            e.Graphics.DrawLine(pen, x, y + 2 + i * 4, x + 12, y + 2 + i * 4);
                        }
                        break;
                    case ButtonKind.Copy:
                        e.Graphics.DrawRectangle(pen, x, y, 8, 9);
                        e.Graphics.DrawRectangle(pen, x + 4, y + 3, 8, 9);
                        break;
                    // Paste and any other kind: a sheet with a small tab above it.
                    default:
                        e.Graphics.DrawRectangle(pen, x + 1, y + 2, 10, 10);
                        e.Graphics.DrawRectangle(pen, x + 4, y, 4, 3);
                        break;
                }
            }
        }
    }
}

/*
 * A small square Windows Forms button that paints itself: a flat background plus one of five
 * icons. Three icons are drawn from lines and ellipses, and the others from a glyph of a font
 * family that is loaded once per type. The mouse handlers set hovered and pressed flags and
 * invalidate. OnPaint turns those flags and the active flag into background and icon colours, then
 * picks a drawing routine by the kind fixed at construction. SetAdjustmentVisualState switches the
 * active flag from outside, and while it is false the inactive colours win over any hover or
 * press.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Palette;
using Resources2;

namespace App.Controls4
{
    public partial class IconToggleButton : Button, bb.AdjustmentSlider
    {
        /// <summary>
        /// The icon a button draws: Maximize, Close and Minimize have their own drawings, the
        /// others the icon font's glyph.
        /// </summary>
        public enum IconKind
        {
            Maximize,
            Close,
            Minimize,
            Reset,
            Lock
        }

        /// <summary>
        /// Fixed at construction; the only input that selects which drawing routine OnPaint calls.
        /// </summary>
        private readonly IconKind kind;
        /// <summary>
        /// hovered and pressed follow the mouse and only change colours; active, set through
        /// SetAdjustmentVisualState, overrides both while false.
        /// </summary>
        private bool hovered;
        private bool pressed;
        private bool active;

        /// <summary>
        /// Shared by all instances and assigned once by the static constructor, so the font lookup
        /// is not repeated per button.
        /// </summary>
        private static readonly FontFamily iconFamily;

        public IconToggleButton(IconKind type)
        {
            // Starts active so the colours set below match the active branch, and a first
            // SetAdjustmentVisualState(true) returns without repainting.
            active = true;
            // Runs during each construction, before the kind and styles are set.
            ipl(this);
            kind = type;
            // UserPaint hands all drawing to OnPaint, ResizeRedraw repaints after a size change,
            // and the two buffering flags draw through an offscreen buffer to avoid flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The drawing routines use fixed pixel coordinates laid out for this 22 by 22 area.
            Width = 22;
            Height = 22;
            TabStop = false;
            FlatStyle = FlatStyle.Flat;
            UseVisualStyleBackColor = false;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray126;
            Margin = Padding.Empty;
            Cursor = Cursors.Hand;
        }

        public void SetAdjustmentVisualState(bool adj)
        {
            // Skipping an unchanged state avoids a needless Invalidate.
            if (active == adj)
            {
                return;
            }
            active = adj;
            // OnPaint picks its colours from the flags, not from these properties.
            BackColor = adj ? ThemeColors.Gray48 : ThemeColors.Gray40;
            ForeColor = adj ? ThemeColors.Gray126 : ThemeColors.Gray138;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hovered = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hovered = false;
            // Clearing pressed here keeps the pressed colour from sticking when the pointer leaves
            // while the button is held.
            pressed = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            pressed = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            pressed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The order of checks sets priority: inactive beats pressed, and pressed beats
            // hovered. For example, an active button that is both hovered and pressed gets Gray58.
            Color back;
            if (!active)
            {
                back = ThemeColors.Gray40;
            }
            else if (pressed)
            {
                back = ThemeColors.Gray58;
            }
            else if (hovered)
            {
                back = ThemeColors.Gray52;
            }
            else
            {
                back = ThemeColors.Gray48;
            }

            Color fore;
            // The two line-drawn kinds use a blue scale and the rest a gray scale; hover and press
            // share one highlight colour.
            if (kind == IconKind.Maximize || kind == IconKind.Close)
            {
                if (!active)
                {
                    fore = ThemeColors.NavyBlue;
                }
                else if (hovered || pressed)
                {
                    fore = Color.FromArgb(145, 180, 230);
                }
                else
                {
                    fore = ThemeColors.BlueSteel;
                }
            }
            else
            {
                if (!active)
                {
                    fore = ThemeColors.Gray138;
                }
                else if (hovered || pressed)
                {
                    fore = ThemeColors.Gray208;
                }
                else
                {
                    fore = ThemeColors.Gray162;
                }
            }

            using (SolidBrush brush = new SolidBrush(back))
            {
                // Covers the whole client area so the icon is drawn on the state colour.
                g.FillRectangle(brush, ClientRectangle);
            }

            if (kind == IconKind.Maximize)
            {
                DrawCrosshairLineIcon(g, fore);
            }
            else if (kind == IconKind.Close)
            {
                DrawCrosshairSampleIcon(g, fore);
            }
            else if (kind == IconKind.Minimize)
            {
                DrawArrowsIcon(g, fore);
            }
            else
            {
                DrawGlyphIcon(g, fore);
            }
        }

        private void DrawCrosshairLineIcon(Graphics g, Color col)
        {
            using (Pen p = new Pen(col, 1.7f))
            {
                using (SolidBrush brush = new SolidBrush(col))
                {
                    p.StartCap = LineCap.Round;
                    p.EndCap = LineCap.Round;
                    // Diagonal from (7,15) up to (15,7); the next two short strokes lie at right
                    // angles to it near its upper end.
                    g.DrawLine(p, 7, 15, 15, 7);
                    g.DrawLine(p, 13, 7, 15, 9);
                    g.DrawLine(p, 14, 6, 16, 8);
                    // Plus centred at the top left (7,7), filled dot at the lower right (15,14).
                    DrawCrossMarkAt(g, p, 7, 7, 2);
                    g.FillEllipse(brush, 15, 14, 2, 2);
                }
            }
        }

        private void DrawCrosshairSampleIcon(Graphics g, Color col)
        {
            // The circle's fill and ring use fixed grays, lighter when highlighted, and do not
            // depend on col or on the active flag.
            bool highlighted = hovered || pressed;
            Color fillColor = highlighted ? Color.FromArgb(210, 210, 210) : Color.FromArgb(150, 150, 150);
            Color ringColor = highlighted ? Color.FromArgb(224, 224, 224) : Color.FromArgb(188, 188, 188);

            using (Pen p = new Pen(col, 1.7f))
            {
                using (Pen ringPen = new Pen(ringColor, 1.4f))
                {
                    using (SolidBrush sb = new SolidBrush(fillColor))
                    {
                        p.StartCap = LineCap.Round;
                        p.EndCap = LineCap.Round;
                        ringPen.StartCap = LineCap.Round;
                        ringPen.EndCap = LineCap.Round;
                        // Same strokes as DrawCrosshairLineIcon shifted one pixel left, leaving
                        // room for the larger circle.
                        g.DrawLine(p, 6, 15, 14, 7);
                        g.DrawLine(p, 12, 7, 14, 9);
                        g.DrawLine(p, 13, 6, 15, 8);
                        DrawCrossMarkAt(g, p, 6, 7, 2);
                        // The circle spans x 13.2 to 18.8 and y 13 to 18.6, inside the 22 pixel
                        // area.
                        RectangleF rect = new RectangleF(13.2f, 13f, 5.6f, 5.6f);
                        g.FillEllipse(sb, rect);
                        g.DrawEllipse(ringPen, rect);
                    }
                }
            }
        }

        private void DrawArrowsIcon(Graphics g, Color col)
        {
            using (Pen p = new Pen(col, 1.5f))
            {
                p.StartCap = LineCap.Round;
                p.EndCap = LineCap.Round;
                g.DrawLine(p, 6, 8, 16, 8);
                g.DrawLine(p, 13, 5, 16, 8);
                g.DrawLine(p, 13, 11, 16, 8);
                g.DrawLine(p, 16, 14, 6, 14);
                g.DrawLine(p, 9, 11, 6, 14);
                g.DrawLine(p, 9, 17, 6, 14);
            }
        }

        private void DrawGlyphIcon(Graphics g, Color col)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                using (SolidBrush brush = new SolidBrush(col))
                {
                    using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
                    {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                        // The path is built at size 18 from point zero with regular style (0), so
                        // its real position is known only after GetBounds.
                        path.AddString((string)ResourceStrings.agwv(138960), iconFamily, 0, 18f, Point.Empty, format);
                        RectangleF bounds = path.GetBounds();
                        using (Matrix matrix = new Matrix())
                        {
                            // The shift centres the glyph's actual outline rather than its font
                            // cell, then moves it half a pixel down. Example: a 22 by 22 client
                            // with bounds left 2, top 3, width 14 and height 16 gives (22-14)/2-2
                            // = 2 across and (22-16)/2-3+0.5 = 0.5 down.
                            matrix.Translate((ClientSize.Width - bounds.Width) / 2f - bounds.Left, (ClientSize.Height - bounds.Height) / 2f - bounds.Top + 0.5f);
                            path.Transform(matrix);
                        }
                        g.FillPath(brush, path);
                    }
                }
            }
        }

        private static FontFamily LoadIconFamily()
        {
            // If creating the family throws, for instance because no font of that name is
            // installed, the generic sans serif family is returned instead; glyph icons are then
            // drawn from it.
            try
            {
                return new FontFamily((string)ResourceStrings.agwv(138966));
            }
            catch
            {
                return FontFamily.GenericSansSerif;
            }
        }

        /// <summary>
        /// Draws a plus of two strokes, each 2*size long and centred on (x, y); size 2 at (7,7)
        /// spans 5 to 9 on both axes.
        /// </summary>
        private static void DrawCrossMarkAt(Graphics g, Pen p, int x, int y, int size)
        {
            g.DrawLine(p, x - size, y, x + size, y);
            g.DrawLine(p, x, y - size, x, y + size);
        }

        internal static void ipl(object button)
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        /// <summary>
        /// Runs once before the first instance is created, so iconFamily is set before any OnPaint
        /// reads it.
        /// </summary>
        static IconToggleButton()
        {
            iconFamily = LoadIconFamily();
        }
    }
}

/*
 * Paints owner-drawn art for the panel's buttons and tabs: a two-half caption button, frame
 * borders, glyphs chosen by name, and tab frame and background art. The caption button's
 * highlighted half follows the Header combo's selected index. The name-based painters compare the
 * given name against LookupString results to pick a branch, and GetStateColor supplies the state
 * colors. MatchesButtonState reports whether a button's integer Tag equals the selected index of
 * the control paired with its parent container. Every brush and pen here is created per call and
 * disposed by a using block.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PaintCaptionButton(object sender, PaintEventArgs e)
        {
            // The as cast turns a sender that is not a Button into null, so painting is skipped
            // instead of throwing.
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            // Clamps the selection to 0 or 1 and to no more than the item count minus one. With
            // index 3 and 5 items: min(3, min(1, 4)) = 1. With one item, min(1, 0) forces 0. With
            // index -1 or zero items, the outer MaxOf lifts the result to 0.
            int selected = Header == null
                ? 0
                : MaxOf(0, MinOf(GetSelectedIndex(Header), MinOf(1, GetItemCount(GetComboItems(Header)) - 1)));

            // The right half's name is the second combo item's text when one exists, otherwise the
            // LookupString(157534) fallback.
            string secondName = Header != null && GetItemCount(GetComboItems(Header)) > 1
                ? GetItemAt(GetComboItems(Header), 1).ToString()
                : LookupString(157534);
            // secondIsColor picks the right-hand label at the DrawText call below. It also picks
            // the three-color strip, but only when the right half is selected.
            bool secondIsColor = secondName == LookupString(175860);

            Graphics graphics = e.Graphics;
            // Bounds are one pixel smaller than the button because DrawRectangle covers Width+1 by
            // Height+1 pixels; this keeps the outline inside the client area.
            Rectangle bounds = new Rectangle(0, 0, button.Width - 1, button.Height - 1);
            // The left half gets one extra pixel so the two halves share the divider column, and
            // the right half takes the rest so odd widths lose nothing. Width 99 gives left 0..49
            // and right 49..98, each 50 wide.
            Rectangle left = new Rectangle(bounds.Left, bounds.Top, bounds.Width / 2 + 1, bounds.Height);
            Rectangle right = new Rectangle(bounds.Left + bounds.Width / 2, bounds.Top, bounds.Width - bounds.Width / 2, bounds.Height);

            using (Brush background = new SolidBrush(Color.FromArgb(34, 34, 34)))
            {
                graphics.FillRectangle(background, bounds);
            }
            using (Brush highlight = new SolidBrush(Color.FromArgb(55, 61, 68)))
            {
                // Only the selected half gets the highlight fill, painted over the background.
                graphics.FillRectangle(highlight, selected == 0 ? left : right);
            }
            using (Pen divider = new Pen(Color.FromArgb(68, 68, 68)))
            {
                graphics.DrawLine(divider, bounds.Left + bounds.Width / 2, bounds.Top + 3, bounds.Left + bounds.Width / 2, bounds.Bottom - 3);
            }
            using (Pen border = new Pen(Color.FromArgb(82, 96, 112)))
            {
                graphics.DrawRectangle(border, bounds);
            }

            if (selected == 0)
            {
                // Draws a 2-pixel strip, 3 pixels above the bottom, starting 3 pixels in. The
                // strip's total width is the half's width minus 8, and the last bar absorbs the
                // rounding. Half width 51: barWidth = 43/3 = 14, and the last bar is 43 - 28 = 15.
                int barTop = bounds.Bottom - 3;
                int barLeft = left.Left + 3;
                int barWidth = MaxOf(2, (left.Width - 8) / 3);
                using (Brush red = new SolidBrush(Color.FromArgb(220, 65, 65)))
                {
                    graphics.FillRectangle(red, barLeft, barTop, barWidth, 2);
                }
                using (Brush green = new SolidBrush(Color.FromArgb(65, 205, 80)))
                {
                    graphics.FillRectangle(green, barLeft + barWidth, barTop, barWidth, 2);
                }
                using (Brush blue = new SolidBrush(Color.FromArgb(80, 120, 235)))
                {
                    graphics.FillRectangle(blue, barLeft + barWidth * 2, barTop, left.Width - 8 - barWidth * 2, 2);
                }
            }
            else if (secondIsColor)
            {
                // Same strip layout as the left branch, under the right half. The first bar is
                // light gray and the other two take GetStateColor values.
                int barTop = bounds.Bottom - 3;
                int barLeft = right.Left + 3;
                int barWidth = MaxOf(2, (right.Width - 8) / 3);
                using (Brush first = new SolidBrush(Color.FromArgb(220, 220, 220)))
                {
                    graphics.FillRectangle(first, barLeft, barTop, barWidth, 2);
                }
                using (Brush second = new SolidBrush(GetStateColor(LookupString(176986))))
                {
                    graphics.FillRectangle(second, barLeft + barWidth, barTop, barWidth, 2);
                }
                using (Brush third = new SolidBrush(GetStateColor(LookupString(176992))))
                {
                    graphics.FillRectangle(third, barLeft + barWidth * 2, barTop, right.Width - 8 - barWidth * 2, 2);
                }
            }
            else
            {
                // A selected right half whose name is not the color entry gets a single underline,
                // inset 4 pixels on each side.
                using (Pen underline = new Pen(Color.FromArgb(115, 145, 178)))
                {
                    graphics.DrawLine(underline, right.Left + 4, bounds.Bottom - 3, right.Right - 4, bounds.Bottom - 3);
                }
            }

            // NoPadding drops TextRenderer's default side padding, so each label centers within
            // its exact half.
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
            // The selected half's label is drawn brighter (212) than the unselected one (176).
            TextRenderer.DrawText(graphics, LookupString(171408), button.Font, left, selected == 0 ? Color.FromArgb(212, 212, 212) : Color.FromArgb(176, 176, 176), flags);
            TextRenderer.DrawText(graphics, secondIsColor ? LookupString(176998) : LookupString(157534), button.Font, right, selected == 1 ? Color.FromArgb(212, 212, 212) : Color.FromArgb(176, 176, 176), flags);
            // DrawFrameBorder uses the same rectangle as bounds, so this draws over the earlier
            // border in the active, highlighted color.
            DrawFrameBorder(e.Graphics, button.ClientRectangle, true, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool MatchesButtonState(Button button)
        {
            if (button == null || button.Parent == null || button.Tag == null)
            {
                return false;
            }

            // Tag must hold a boxed int; any other type makes this unboxing throw
            // InvalidCastException.
            int index = (int)button.Tag;
            // Each parent container is paired with the control whose selection it mirrors. If the
            // paired control is null, the later checks run and the result is usually false.
            if (button.Parent == DetailsPanel && PrimaryButton != null)
            {
                return index == GetSelectedIndex(PrimaryButton);
            }
            if (button.Parent == ToolbarPanel && Header != null)
            {
                return index == GetSelectedIndex(Header);
            }
            if (button.Parent == ItemTree && ItemList != null)
            {
                return index == GetSelectedIndex(ItemList);
            }
            if (button.Parent == ButtonPanel)
            {
                // Under ButtonPanel, Tag 1 matches when isActive is true and Tag 0 matches when it
                // is false.
                return index == (isActive ? 1 : 0);
            }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsSpecialButtonName(string name)
        {
            // Matches every name that DrawButtonByName sends to its three-color, indicator and
            // state-color branches, except the second string its three-color branch also accepts.
            return name == LookupString(171408)
                || name == LookupString(157534)
                || name == LookupString(149912)
                || name == LookupString(174948)
                || name == LookupString(174954)
                || name == LookupString(176508)
                || name == LookupString(176582)
                || name == LookupString(174960)
                || name == LookupString(177008)
                || name == LookupString(176986)
                || name == LookupString(176992);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsMenuKeyName(string name)
        {
            // Matches exactly the names that DrawButtonByName sends to its arrow, close and
            // strength-bar painters.
            return name == LookupString(136524)
                || name == LookupString(176774)
                || name == LookupString(176836)
                || name == LookupString(175702)
                || name == LookupString(175718);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawFrameBorder(Graphics graphics, Rectangle bounds, bool active, bool highlighted)
        {
            // The frame always starts at the origin and ignores bounds.X and bounds.Y. Width and
            // height are at least 1, so a 0x0 control still gets a 1x1 outline.
            Rectangle frame = new Rectangle(0, 0, MaxOf(1, bounds.Width - 1), MaxOf(1, bounds.Height - 1));
            Color color;
            // active wins over highlighted: an inactive frame is dark gray whatever highlighted
            // says.
            if (!active)
            {
                color = Color.FromArgb(70, 70, 70);
            }
            else if (highlighted)
            {
                color = Color.FromArgb(126, 160, 198);
            }
            else
            {
                color = Color.FromArgb(210, 210, 210);
            }
            using (Pen pen = new Pen(color))
            {
                graphics.DrawRectangle(pen, frame);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawButtonByName(Graphics graphics, Rectangle bounds, string name, bool active)
        {
            // Checks the name against each branch in order; the first match paints and returns. A
            // name that matches none falls through to a flat gray fill.
            if (name == LookupString(175844) || name == LookupString(171408))
            {
                // Splits the width into thirds and gives red the extra pixel when the width is not
                // divisible by 3. Width 10: third 3, remainder 1, so red 4, green 3, blue 3. Width
                // 11: red 4, green 3, blue 4. At width 2 the minimums give 1+1+1, one pixel wider
                // than bounds.
                int third = MaxOf(1, bounds.Width / 3);
                int remainder = MaxOf(0, bounds.Width - third * 3);
                int redWidth = third + (remainder > 0 ? 1 : 0);
                int greenWidth = third;
                int blueWidth = MaxOf(1, bounds.Width - redWidth - greenWidth);
                using (Brush red = new SolidBrush(Color.FromArgb(230, 58, 58)))
                {
                    graphics.FillRectangle(red, bounds.Left, bounds.Top, redWidth, bounds.Height);
                }
                using (Brush green = new SolidBrush(Color.FromArgb(60, 210, 70)))
                {
                    graphics.FillRectangle(green, bounds.Left + redWidth, bounds.Top, greenWidth, bounds.Height);
                }
                using (Brush blue = new SolidBrush(Color.FromArgb(65, 110, 245)))
                {
                    graphics.FillRectangle(blue, bounds.Left + redWidth + greenWidth, bounds.Top, blueWidth, bounds.Height);
                }
                return;
            }

            if (name == LookupString(157534))
            {
                PaintIndicator(graphics, bounds);
                return;
            }

            if (name == LookupString(149912)
                || name == LookupString(174948)
                || name == LookupString(174954)
                || name == LookupString(176508)
                || name == LookupString(176582)
                || name == LookupString(174960)
                || name == LookupString(177008)
                || name == LookupString(176986)
                || name == LookupString(176992))
            {
                // Each state name fills the whole rectangle with its own color from GetStateColor.
                using (Brush brush = new SolidBrush(GetStateColor(name)))
                {
                    graphics.FillRectangle(brush, bounds);
                }
                return;
            }

            if (name == LookupString(136524) || name == LookupString(176774) || name == LookupString(176836))
            {
                PaintArrowIcon(graphics, bounds, name, active);
                return;
            }

            if (name == LookupString(175702))
            {
                PaintCloseIcon(graphics, bounds, active);
                return;
            }

            if (name == LookupString(175718))
            {
                PaintStrengthBars(graphics, bounds, active);
                return;
            }

            using (Brush fallback = new SolidBrush(Color.FromArgb(180, 180, 180)))
            {
                graphics.FillRectangle(fallback, bounds);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawTabFrame(Graphics graphics, Rectangle bounds, bool active)
        {
            // The screen area leaves 3 pixels at the bottom of bounds for the stand drawn last.
            Rectangle screen = new Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height - 3);
            using (Brush background = new SolidBrush(Color.FromArgb(24, 27, 30)))
            {
                graphics.FillRectangle(background, screen);
            }

            Color borderColor = active ? Color.FromArgb(216, 216, 216) : Color.FromArgb(166, 170, 176);
            using (Pen border = new Pen(borderColor))
            {
                graphics.DrawRectangle(border, screen);
            }

            int inset = 3;
            int left = screen.Left + inset;
            int right = screen.Right - inset;
            int top = screen.Top + 3;
            int bottom = screen.Bottom - 3;
            // Bars have 2-pixel gaps and staggered tops: red starts 5 pixels lower, green 2, and
            // blue is full height. Screen width 40: the span is 34, barWidth = 30/3 = 10, and blue
            // starts at left+24 with width 10.
            int barWidth = MaxOf(2, (right - left - 4) / 3);

            using (Brush red = new SolidBrush(Color.FromArgb(235, 64, 64)))
            {
                graphics.FillRectangle(red, left, top + 5, barWidth, MaxOf(1, bottom - top - 5));
            }
            using (Brush green = new SolidBrush(Color.FromArgb(66, 220, 78)))
            {
                graphics.FillRectangle(green, left + barWidth + 2, top + 2, barWidth, MaxOf(1, bottom - top - 2));
            }
            using (Brush blue = new SolidBrush(Color.FromArgb(76, 120, 245)))
            {
                graphics.FillRectangle(blue, left + (barWidth + 2) * 2, top, MaxOf(2, right - left - (barWidth + 2) * 2), MaxOf(1, bottom - top));
            }
            using (Pen trend = new Pen(Color.FromArgb(235, 235, 235)))
            {
                // The trend line runs from the lower left to the upper right across the bars.
                graphics.DrawLine(trend, left, screen.Bottom - 2, right, screen.Top + 3);
            }

            int standBottom = bounds.Bottom - 1;
            using (Pen stand = new Pen(Color.FromArgb(150, 154, 160)))
            {
                // The stand is a vertical post from just below the screen to the bottom row, on a
                // base spanning the middle third of bounds.
                graphics.DrawLine(stand, bounds.Left + bounds.Width / 2, screen.Bottom + 1, bounds.Left + bounds.Width / 2, standBottom);
                graphics.DrawLine(stand, bounds.Left + bounds.Width / 3, standBottom, bounds.Right - bounds.Width / 3, standBottom);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawTabBackground(Graphics graphics, Rectangle bounds, bool active)
        {
            using (Brush background = new SolidBrush(Color.FromArgb(24, 27, 30)))
            {
                graphics.FillRectangle(background, bounds);
            }

            // The bands are at least 3 wide, and the third band takes whatever remains. Width 10:
            // bands of 3, 3 and 4.
            int bandWidth = MaxOf(3, bounds.Width / 3);
            using (Brush first = new SolidBrush(GetStateColor(LookupString(177008))))
            {
                graphics.FillRectangle(first, bounds.Left, bounds.Top, bandWidth, bounds.Height);
            }
            using (Brush second = new SolidBrush(GetStateColor(LookupString(176986))))
            {
                graphics.FillRectangle(second, bounds.Left + bandWidth, bounds.Top, bandWidth, bounds.Height);
            }
            using (Brush third = new SolidBrush(GetStateColor(LookupString(176992))))
            {
                graphics.FillRectangle(third, bounds.Left + bandWidth * 2, bounds.Top, bounds.Width - bandWidth * 2, bounds.Height);
            }

            Color borderColor = active ? Color.FromArgb(216, 216, 216) : Color.FromArgb(166, 170, 176);
            using (Pen border = new Pen(borderColor))
            {
                // Width-1 and Height-1 keep the outline inside bounds, since DrawRectangle adds a
                // pixel on the right and bottom.
                graphics.DrawRectangle(border, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }
    }
}

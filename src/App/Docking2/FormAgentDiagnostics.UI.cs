/*
 * Draws small GDI+ glyphs for this docked window and keeps a row of buttons visually in step with
 * a combo box's selected index. The glyphs are a framed tile split into four colours with tick
 * marks, a four-cell state indicator, a filled curve icon, a horizontal close bar and four stacked
 * bars. Each painter creates and disposes its own pens and brushes. PaintIndicator and
 * PaintStrengthBars both get colours from GetStateColor. SyncSelectedIndex and SelectComboItem
 * change the combo selection, while RefreshButtons and UpdateButtons restyle buttons through
 * ApplyButtonStyle using each button's integer Tag.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PaintTabFrame(Graphics graphics, Rectangle bounds, bool active)
        {
            // The frame is inset 3 px on the left and right and 1 px on the top and bottom. Its
            // size arguments go through MaxOf against 8, so a tiny bounds still yields a drawable
            // frame.
            Rectangle frame = new Rectangle(bounds.Left + 3, bounds.Top + 1, MaxOf(8, bounds.Width - 6), MaxOf(8, bounds.Height - 2));

            using (Pen tickPen = new Pen(Color.FromArgb(125, 130, 136)))
            {
                // Side ticks are spaced 4 px apart, starting 3 px below the frame top, and each
                // runs 3 px outward from an edge. For a frame height of 18 they fall at offsets 3,
                // 7, 11 and 15, because the loop stops before Height - 1.
                for (int offsetY = 3; offsetY < frame.Height - 1; offsetY += 4)
                {
                    graphics.DrawLine(tickPen, frame.Left - 3, frame.Top + offsetY, frame.Left, frame.Top + offsetY);
                    graphics.DrawLine(tickPen, frame.Right, frame.Top + offsetY, frame.Right + 3, frame.Top + offsetY);
                }

                // Top and bottom ticks are spaced 5 px apart from offset 4 and stick out 2 px. A
                // frame width of 34 gives offsets 4, 9, 14, 19, 24 and 29.
                for (int offsetX = 4; offsetX < frame.Width - 1; offsetX += 5)
                {
                    graphics.DrawLine(tickPen, frame.Left + offsetX, frame.Top - 2, frame.Left + offsetX, frame.Top);
                    graphics.DrawLine(tickPen, frame.Left + offsetX, frame.Bottom, frame.Left + offsetX, frame.Bottom + 2);
                }
            }

            // The fill comes after the ticks, but the ticks lie outside the frame rectangle, so
            // the fill does not cover them.
            using (Brush backgroundBrush = new SolidBrush(Color.FromArgb(32, 36, 40)))
            {
                graphics.FillRectangle(backgroundBrush, frame);
            }

            // The border is lighter when active. DrawRectangle with a 1 px pen also paints the
            // Right and Bottom columns, one pixel past the filled area.
            Color borderColor = active ? Color.FromArgb(216, 216, 216) : Color.FromArgb(166, 170, 176);
            using (Pen borderPen = new Pen(borderColor))
            {
                graphics.DrawRectangle(borderPen, frame);
            }

            // The quadrant area is inset 4 px horizontally and 3 px vertically inside the frame.
            Rectangle inner = new Rectangle(frame.Left + 4, frame.Top + 3, MaxOf(4, frame.Width - 8), MaxOf(4, frame.Height - 6));
            // The right and bottom quadrants take Width - halfWidth and Height - halfHeight, so an
            // odd size gives its spare pixel to them. With an inner width of 25, the left part is
            // 12 px wide and the right part 13 px.
            int halfWidth = MaxOf(2, inner.Width / 2);
            int halfHeight = MaxOf(2, inner.Height / 2);

            using (Brush topLeftBrush = new SolidBrush(Color.FromArgb(210, 54, 54)))
            {
                graphics.FillRectangle(topLeftBrush, inner.Left, inner.Top, halfWidth, halfHeight);
            }

            using (Brush topRightBrush = new SolidBrush(Color.FromArgb(58, 205, 76)))
            {
                graphics.FillRectangle(topRightBrush, inner.Left + halfWidth, inner.Top, inner.Width - halfWidth, halfHeight);
            }

            using (Brush bottomLeftBrush = new SolidBrush(Color.FromArgb(38, 165, 64)))
            {
                graphics.FillRectangle(bottomLeftBrush, inner.Left, inner.Top + halfHeight, halfWidth, inner.Height - halfHeight);
            }

            using (Brush bottomRightBrush = new SolidBrush(Color.FromArgb(70, 105, 225)))
            {
                graphics.FillRectangle(bottomRightBrush, inner.Left + halfWidth, inner.Top + halfHeight, inner.Width - halfWidth, inner.Height - halfHeight);
            }

            // The dividers are drawn last so they sit on top of the seams between the four fills.
            using (Pen dividerPen = new Pen(Color.FromArgb(25, 25, 25)))
            {
                graphics.DrawLine(dividerPen, inner.Left + halfWidth, inner.Top, inner.Left + halfWidth, inner.Bottom);
                graphics.DrawLine(dividerPen, inner.Left, inner.Top + halfHeight, inner.Right, inner.Top + halfHeight);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PaintIndicator(Graphics graphics, Rectangle bounds)
        {
            // The square's side is the shorter dimension, made even so it splits into four equal
            // cells. For bounds of 15x20 the size goes 15 → 14, each cell is 7, and the square is
            // centred with offsets (0, 3).
            int size = MinOf(bounds.Width, bounds.Height);
            if ((size & 1) == 1)
            {
                size--;
            }

            size = MaxOf(4, size);
            Rectangle square = new Rectangle(bounds.Left + (bounds.Width - size) / 2, bounds.Top + (bounds.Height - size) / 2, size, size);
            int cellWidth = size / 2;
            int cellHeight = size / 2;

            // Each cell's colour comes from GetStateColor for a fixed looked-up key, and each cell
            // keeps the same key. The key used for the top-right cell also matches GetStateColor's
            // first branch.
            using (Brush topLeftBrush = new SolidBrush(GetStateColor((string)LookupString(176508))))
            {
                graphics.FillRectangle(topLeftBrush, square.Left, square.Top, cellWidth, cellHeight);
            }

            using (Brush topRightBrush = new SolidBrush(GetStateColor((string)LookupString(149912))))
            {
                graphics.FillRectangle(topRightBrush, square.Left + cellWidth, square.Top, cellWidth, cellHeight);
            }

            using (Brush bottomLeftBrush = new SolidBrush(GetStateColor((string)LookupString(174954))))
            {
                graphics.FillRectangle(bottomLeftBrush, square.Left, square.Top + cellHeight, cellWidth, cellHeight);
            }

            using (Brush bottomRightBrush = new SolidBrush(GetStateColor((string)LookupString(176582))))
            {
                graphics.FillRectangle(bottomRightBrush, square.Left + cellWidth, square.Top + cellHeight, cellWidth, cellHeight);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Color GetStateColor(string state)
        {
            // The string == operator compares values, not references, and the first matching
            // branch wins. Any state that matches no branch falls through to the neutral grey at
            // the end.
            if (state == (string)LookupString(149912))
            {
                return Color.FromArgb(230, 58, 58);
            }

            // This key is used here and by PaintStrengthBars, but PaintIndicator does not use it.
            if (state == (string)LookupString(174948))
            {
                return Color.FromArgb(58, 210, 75);
            }

            if (state == (string)LookupString(176508))
            {
                return Color.FromArgb(150, 220, 58);
            }

            if (state == (string)LookupString(176582))
            {
                return Color.FromArgb(38, 190, 150);
            }

            if (state == (string)LookupString(174954))
            {
                return Color.FromArgb(70, 110, 245);
            }

            if (state == (string)LookupString(177008))
            {
                return Color.FromArgb(220, 220, 220);
            }

            if (state == (string)LookupString(176986))
            {
                return Color.FromArgb(62, 150, 255);
            }

            if (state == (string)LookupString(176992))
            {
                return Color.FromArgb(238, 72, 126);
            }

            if (state == (string)LookupString(174960))
            {
                return Color.FromArgb(210, 210, 210);
            }

            // This is the fallback for every unrecognised state.
            return Color.FromArgb(160, 160, 160);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PaintArrowIcon(Graphics graphics, Rectangle bounds, string shape, bool active)
        {
            using (Brush backgroundBrush = new SolidBrush(Color.FromArgb(24, 24, 24)))
            {
                graphics.FillRectangle(backgroundBrush, bounds);
            }

            // Rectangle.Right and Bottom are exclusive, so subtracting 1 keeps the curve endpoints
            // on the last pixel inside bounds.
            int left = bounds.Left;
            int right = bounds.Right - 1;
            int top = bounds.Top;
            int bottom = bounds.Bottom - 1;

            // The caller's smoothing mode is saved here and restored after the paths are drawn.
            // This leaves the Graphics unchanged for later painting and keeps the baseline and
            // border below unantialiased.
            SmoothingMode previousMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // curvePath holds only the stroked outline. areaPath holds the same curve plus lines
            // down the right edge and back along the bottom, which forms the filled region beneath
            // it.
            using (GraphicsPath areaPath = new GraphicsPath())
            using (GraphicsPath curvePath = new GraphicsPath())
            {
                // Three shapes are possible: a straight diagonal, a single Bezier, or, for any
                // other shape string, two Beziers joined at a midpoint.
                if (shape == (string)LookupString(136524))
                {
                    curvePath.AddLine(left, bottom, right, top);
                    areaPath.AddLine(left, bottom, right, top);
                    areaPath.AddLine(right, top, right, bottom);
                    areaPath.AddLine(right, bottom, left, bottom);
                }
                else if (shape == (string)LookupString(176774))
                {
                    Point start = new Point(left, bottom);
                    Point control1 = new Point(left + MaxOf(1, bounds.Width / 5), bottom - MaxOf(2, bounds.Height / 2));
                    Point control2 = new Point(left + bounds.Width / 2, top + 1);
                    Point end = new Point(right, top);
                    curvePath.AddBezier(start, control1, control2, end);
                    areaPath.AddBezier(start, control1, control2, end);
                    areaPath.AddLine(end, new Point(right, bottom));
                    areaPath.AddLine(right, bottom, left, bottom);
                }
                else
                {
                    Point start = new Point(left, bottom);
                    Point control1 = new Point(left + bounds.Width / 4, bottom);
                    Point control2 = new Point(left + bounds.Width / 3, bottom - MaxOf(1, bounds.Height / 4));
                    // The two Beziers meet at the centre of bounds, so the S-curve passes through
                    // the middle of the icon.
                    Point middle = new Point(left + bounds.Width / 2, bounds.Top + bounds.Height / 2);
                    Point control3 = new Point(left + bounds.Width * 2 / 3, top + 1);
                    Point control4 = new Point(right - MaxOf(1, bounds.Width / 5), top);
                    Point end = new Point(right, top);
                    curvePath.AddBezier(start, control1, control2, middle);
                    curvePath.AddBezier(middle, control3, control4, end);
                    areaPath.AddBezier(start, control1, control2, middle);
                    areaPath.AddBezier(middle, control3, control4, end);
                    areaPath.AddLine(end, new Point(right, bottom));
                    areaPath.AddLine(right, bottom, left, bottom);
                }

                using (Brush areaBrush = new SolidBrush(active ? Color.FromArgb(112, 112, 112) : Color.FromArgb(82, 82, 82)))
                {
                    // The area is filled before the curve is stroked, so the brighter line stays
                    // visible on top. FillPath treats the open figure as closed.
                    graphics.FillPath(areaBrush, areaPath);
                }

                Color curveColor = active ? Color.FromArgb(238, 238, 238) : Color.FromArgb(190, 190, 190);
                using (Pen curvePen = new Pen(curveColor, 1f))
                {
                    graphics.DrawPath(curvePen, curvePath);
                }
            }

            graphics.SmoothingMode = previousMode;

            using (Pen baselinePen = new Pen(Color.FromArgb(55, 55, 55)))
            {
                graphics.DrawLine(baselinePen, left, bottom, right, bottom);
            }

            using (Pen borderPen = new Pen(Color.FromArgb(54, 54, 54)))
            {
                // DrawRectangle on bounds reaches one pixel past the background fill on the right
                // and bottom.
                graphics.DrawRectangle(borderPen, bounds);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PaintCloseIcon(Graphics graphics, Rectangle bounds, bool hot)
        {
            using (Brush backgroundBrush = new SolidBrush(Color.FromArgb(24, 24, 24)))
            {
                graphics.FillRectangle(backgroundBrush, bounds);
            }

            // The bar is about a third of the height and is vertically centred. With a height of
            // 12, the bar is 4 tall and starts 4 px below the top.
            int barHeight = MaxOf(3, bounds.Height / 3);
            int barTop = bounds.Top + (bounds.Height - barHeight) / 2;
            // The bar is inset 2 px on each side of bounds.
            Rectangle bar = new Rectangle(bounds.Left + 2, barTop, MaxOf(4, bounds.Width - 4), barHeight);

            Color barColor = hot ? Color.FromArgb(240, 64, 64) : Color.FromArgb(190, 48, 48);
            using (Brush barBrush = new SolidBrush(barColor))
            {
                graphics.FillRectangle(barBrush, bar);
            }

            using (Pen borderPen = new Pen(Color.FromArgb(36, 36, 36)))
            {
                // The Width - 1 and Height - 1 keep the 1 px outline inside the filled bar.
                graphics.DrawRectangle(borderPen, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PaintStrengthBars(Graphics graphics, Rectangle bounds, bool active)
        {
            using (Brush backgroundBrush = new SolidBrush(Color.FromArgb(24, 24, 24)))
            {
                graphics.FillRectangle(backgroundBrush, bounds);
            }

            // Four rows share the height minus 3 px of margin. With a height of 19 the row height
            // is 4, so rows start at 1, 5, 9 and 13, each filled 3 px tall with a 1 px gap.
            int rowHeight = MaxOf(2, (bounds.Height - 3) / 4);
            // The four entries match the four loop rows. The first colour is a fixed grey, and the
            // other three come from state keys.
            Color[] barColors = new Color[]
            {
                Color.FromArgb(210, 210, 210), GetStateColor((string)LookupString(149912)), GetStateColor((string)LookupString(174948)),
                GetStateColor((string)LookupString(174954))
            };

            for (int row = 0; row < 4; row++)
            {
                int rowTop = bounds.Top + 1 + row * rowHeight;
                // Each row is 2 px shorter than the one above. A width of 20 gives bars of 17, 15,
                // 13 and 11 px, all left-aligned.
                int barWidth = MaxOf(3, bounds.Width - 3 - row * 2);
                using (Brush barBrush = new SolidBrush(barColors[row]))
                {
                    graphics.FillRectangle(barBrush, bounds.Left + 1, rowTop, barWidth, MaxOf(1, rowHeight - 1));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncSelectedIndex(object sender, EventArgs e)
        {
            // This advances the combo to its next item and wraps to the first after the last. An
            // empty combo is left untouched.
            if (PrimaryButton == null)
            {
                return;
            }

            if (GetItemCount(GetComboItems(PrimaryButton)) == 0)
            {
                return;
            }

            // A SelectedIndex of -1 (no selection) becomes 0 here, and stepping past the last item
            // also resets to 0.
            int nextIndex = ((ComboBox)PrimaryButton).SelectedIndex + 1;
            if (nextIndex < 0 || nextIndex >= GetItemCount(GetComboItems(PrimaryButton)))
            {
                nextIndex = 0;
            }

            SetSelectedIndex(PrimaryButton, nextIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleComboChanged(object sender, EventArgs e)
        {
            // The clicked button is passed as the sender, and Header is used as the target combo.
            SelectComboItem((ComboBox)Header, sender);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectComboItem(ComboBox combo, object sender)
        {
            // Senders that are not buttons are ignored.
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            if (combo == null)
            {
                return;
            }

            // The button's Tag must hold a boxed int, or this unboxing throws. Indexes outside the
            // combo's item range are silently dropped.
            int index = (int)button.Tag;
            if (index < 0 || index >= GetItemCount(GetComboItems(combo)))
            {
                return;
            }

            SetSelectedIndex(combo, index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshButtons(Panel panel, ComboBox combo)
        {
            // DetailsPanel is handled by UpdateButtons whatever combo is passed, and that branch
            // is checked before the null checks.
            if (panel == DetailsPanel)
            {
                UpdateButtons();
                return;
            }

            if (panel == null || combo == null)
            {
                return;
            }

            foreach (Control control in panel.Controls)
            {
                Button button = control as Button;
                if (button == null)
                {
                    continue;
                }

                // The button with this looked-up name is only repainted and never restyled as
                // selected or unselected.
                if (button.Name == (string)LookupString(176004))
                {
                    button.Invalidate();
                    continue;
                }

                // A button counts as selected when its integer Tag equals the combo's
                // SelectedIndex. Every other child button, which must have an int Tag, is styled
                // as unselected.
                bool selected = (int)button.Tag == combo.SelectedIndex;
                ApplyButtonStyle(button, selected);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateButtons()
        {
            if (DetailsPanel == null || PrimaryButton == null)
            {
                return;
            }

            // Only the first child of DetailsPanel is updated, and only if it is a Button.
            Control container = (Control)DetailsPanel;
            if (container.Controls.Count == 0)
            {
                return;
            }

            if (GetItemCount(GetComboItems(PrimaryButton)) == 0)
            {
                return;
            }

            Button button = container.Controls[0] as Button;
            if (button == null)
            {
                return;
            }

            ComboBox combo = (ComboBox)PrimaryButton;
            // The index is bounded by MaxOf and MinOf to 0 through the last item, so with no
            // selection (-1) the first item's text is shown.
            int index = MaxOf(0, MinOf(combo.SelectedIndex, GetItemCount(GetComboItems(PrimaryButton)) - 1));
            string text = combo.Items[index].ToString();
            // Storing the index in Tag lets SelectComboItem and RefreshButtons map this button
            // back to a combo item.
            button.Tag = index;
            button.Text = text;

            // The tooltip is a wrapped looked-up prefix followed by the localized item text. It is
            // skipped when toolTip is null.
            if (toolTip != null)
            {
                ((ToolTip)toolTip).SetToolTip(button, string.Concat(WrapValue(LookupString(177014)), LocalizeTooltip(text)));
            }

            // This button always mirrors the current selection, so it is always styled as
            // selected.
            ApplyButtonStyle(button, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyButtonStyle(Button button, bool selected)
        {
            // Only selected buttons differ by parent: toolbar buttons get a bluish fill and
            // border. Unselected buttons look the same everywhere.
            bool inToolbar = button.Parent == ToolbarPanel;
            button.BackColor = selected
                ? inToolbar
                    ? Color.FromArgb(52, 58, 65)
                    : Color.FromArgb(66, 66, 66)
                : Color.FromArgb(34, 34, 34);
            button.ForeColor = selected
                ? Color.FromArgb(212, 212, 212)
                : Color.FromArgb(184, 184, 184);
            button.FlatAppearance.BorderColor = selected
                ? inToolbar
                    ? Color.FromArgb(126, 160, 198)
                    : Color.FromArgb(185, 185, 185)
                : Color.FromArgb(70, 70, 70);
            // Invalidate makes the new colours show on the next paint.
            button.Invalidate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializePanel()
        {
            // The method is safe to call repeatedly: once ItemTree is set, later calls do nothing.
            if (ItemTree != null)
            {
                return;
            }

            Panel panel = new Panel();
            ItemTree = panel;
            panel.BackColor = Color.Transparent;
            // The transparent panel is added to this window's controls and moved to the top of the
            // z-order above its siblings.
            Controls.Add(panel);
            panel.BringToFront();
        }
    }
}

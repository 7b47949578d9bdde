/*
 * Renders histogram data inside a nested control and tracks mouse selection over it. Bin values
 * become pixel heights through ComputeFraction or ComputePoint, and the shared highlighted and
 * isPinned flags pick the scaling: linear, a ratio of Log10Value results, or a running total.
 * DrawBars fills one column per bin, DrawSeriesCurve builds a stroked outline and a filled area
 * from the same points, and DrawSegments stacks bands for three channel levels. The mouse handlers
 * share highlightIndex, hoverIndex, pressedIndex, currentValue and hasPendingClose: a left press
 * on a hit series starts a captured drag, each move updates either the drag or the hover, and the
 * release ends the drag and reports the final selection.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        private sealed partial class ExportWorker : global::System.Windows.Forms.Control
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void DrawBars(global::System.Drawing.Graphics graphics, global::System.Drawing.Rectangle bounds, long[] values, global::System.Drawing.Color color, long maximum)
            {
                int count = values.Length;
                // The brush is created once for every bar, and the finally block disposes it even
                // when a draw call throws.
                global::System.Drawing.Brush brush = new global::System.Drawing.SolidBrush(CopyColor(color));
                try
                {
                    for (int index = 0; index < count; index++)
                    {
                        // ComputeFraction already returns pixel units (0 up to Height - 1 for
                        // in-range values), not a 0–1 fraction. Rounding up makes any nonzero bin
                        // at least one pixel tall, and a bin whose result rounds to 0 is skipped.
                        double fraction = this.ComputeFraction(values[index], bounds.Height, maximum);
                        int barHeight = (int)CeilingValue(ScaleToFloat(fraction, bounds.Height));
                        if (barHeight <= 0)
                            continue;
                        // Only the Left and Width of the column are used, because the vertical
                        // extent comes from barHeight.
                        global::System.Drawing.Rectangle column = MakeRectangle(index, count, bounds.Left, bounds.Width);
                        // The bar grows upward from one pixel above Bottom. For example, Bottom
                        // 100 and barHeight 10 give top 89, so rows 89 to 98 are filled.
                        int top = bounds.Bottom - 1 - barHeight;
                        global::System.Drawing.Rectangle bar = new global::System.Drawing.Rectangle(column.Left, top, column.Width, barHeight);
                        graphics.FillRectangle(brush, bar);
                    }
                }
                finally
                {
                    brush.Dispose();
                }
            }

            /// <summary>
            /// Gives only the horizontal span of column index out of count across width pixels; Y
            /// and Height stay 0. The left edge is rounded down and the right edge up, so
            /// neighbouring columns may overlap by a pixel but never leave a gap. Example: start
            /// 10, width 10, count 4. Index 0 spans 10 to 13 and index 1 spans 12 to 15, because
            /// floor(2.5) = 2 and ceil(2.5) = 3.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static global::System.Drawing.Rectangle ComputeBarBounds(int index, int count, int start, int width)
            {
                // A zero or negative count or width would divide by zero or yield an inverted
                // span, so Rectangle.Empty is returned instead.
                if (count <= 0 || width <= 0)
                    return global::System.Drawing.Rectangle.Empty;
                int left = start + (int)FloorValue((double)index * width / count);
                int right = start + (int)CeilingValue((double)(index + 1) * width / count);
                // The clamps keep left inside the area and right at least one pixel past left.
                // Even at extreme indexes the result is therefore at least 1 wide and does not
                // reach past start + width.
                left = global::System.Math.Max(start, global::System.Math.Min(start + width - 1, left));
                right = global::System.Math.Max(left + 1, global::System.Math.Min(start + width, right));
                return new global::System.Drawing.Rectangle(left, 0, global::System.Math.Max(1, right - left), 0);
            }

            /// <summary>
            /// Insets the rectangle by one pixel on every side, leaving room for a border: (0, 0,
            /// 10, 10) becomes (1, 1, 8, 8). Rectangles 2 pixels or less in either dimension keep
            /// their origin and size, and each dimension is raised to at least 1, so callers never
            /// get an empty area.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static global::System.Drawing.Rectangle GetInnerBounds(global::System.Drawing.Rectangle bounds)
            {
                if (bounds.Width > 2 && bounds.Height > 2)
                    return new global::System.Drawing.Rectangle(bounds.Left + 1, bounds.Top + 1, bounds.Width - 2, bounds.Height - 2);
                return new global::System.Drawing.Rectangle(bounds.Left, bounds.Top, global::System.Math.Max(1, bounds.Width), global::System.Math.Max(1, bounds.Height));
            }

            /// <summary>
            /// Returns 0 instead of throwing when the statistics object is null, its Data array or
            /// the channel row is null, or channel or index is not below the matching length. A
            /// non-null object of any type other than ChannelStatistics makes the cast throw
            /// InvalidCastException.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static long ReadValue(object statistics, int channel, int index)
            {
                return (statistics != null && ((ChannelStatistics)statistics).Data != null && channel < ((ChannelStatistics)statistics).Data.Length && ((ChannelStatistics)statistics).Data[channel] != null && index < ((ChannelStatistics)statistics).Data[channel].Length) ? ((ChannelStatistics)statistics).Data[channel][index] : 0L;
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void DrawSegments(global::System.Drawing.Graphics graphics, global::System.Drawing.SolidBrush brush, int left, int width, global::System.Drawing.Rectangle bounds, double red, double green, double blue)
            {
                // The baseline 0 and the three scaled channel levels are sorted ascending. Each
                // pair of neighbouring levels then bounds one horizontal band of the column.
                float[] levels = new float[] { 0f, ScaleToFloat(red, bounds.Height), ScaleToFloat(green, bounds.Height), ScaleToFloat(blue, bounds.Height) };
                global::System.Array.Sort<float>(levels);
                float previous = 0f;
                for (int level = 1; level < levels.Length; level++)
                {
                    float current = levels[level];
                    // Equal levels, such as two channels with the same value, produce no empty
                    // band and are merged into one.
                    if (current <= previous)
                        continue;
                    // Each channel is tested against the band's midpoint, using the red, green and
                    // blue arguments as passed. For sorted levels 0, 10, 20, 30 the bands are
                    // 0–10, 10–20 and 20–30, with midpoints 5, 15 and 25.
                    float middle = (previous + current) * 0.5f;
                    int channels = 0;
                    // The bits red = 1, green = 2 and blue = 4 give ColorFromIndex a combined
                    // index from 1 to 7. A band that no channel reaches draws nothing.
                    if (red >= middle)
                        channels |= 1;
                    if (green >= middle)
                        channels |= 2;
                    if (blue >= middle)
                        channels |= 4;
                    if (channels != 0)
                    {
                        // The caller's brush is recoloured in place, so after the loop it keeps
                        // the colour of the last band drawn.
                        brush.Color = ColorFromIndex(channels);
                        // The top is rounded up and the bottom rounded down, so a band covers
                        // every pixel its fractional range touches. A minimum height of 1 keeps
                        // thin bands visible.
                        int top = bounds.Bottom - 1 - (int)CeilingValue(current);
                        int bottom = bounds.Bottom - 1 - (int)FloorValue(previous);
                        int height = global::System.Math.Max(1, bottom - top);
                        graphics.FillRectangle(brush, left, top, width, height);
                    }
                    previous = current;
                }
            }

            /// <summary>
            /// Maps a bin value to a pixel height on a scale of Height - 1 (at least 1). Linear
            /// example: height 101 gives scale 100, so value 250 with maximum 1000 gives 25. Values
            /// above maximum are not clamped here.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private double ComputeFraction(long value, int height, long maximum)
            {
                int scale = global::System.Math.Max(1, height - 1);
                // While highlighted is set, the height is the ratio of Log10Value(value) to
                // Log10Value(maximum), multiplied by scale. A zero maximum log or a zero value
                // gives 0 instead of a division by zero or the log of zero.
                if (highlighted)
                {
                    double logMaximum = maximum > 0L ? Log10Value(maximum) : 0d;
                    if (logMaximum == 0d)
                        return 0d;
                    if (value == 0L)
                        return 0d;
                    return Log10Value(value) * scale / logMaximum;
                }
                if (maximum == 0L)
                    return 0d;
                // value * scale is multiplied as long before the conversion to double.
                return (double)(value * scale) / (double)maximum;
            }

            /// <summary>
            /// Clamps a vertical offset to the range 0 to Height - 1, with a floor of 1 for that
            /// upper bound. Example: height 100 turns 150 into 99 and -5 into 0.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static float ComputeTickOffset(double value, int height)
            {
                double clamped = global::System.Math.Max(0d, global::System.Math.Min(global::System.Math.Max(1, height - 1), value));
                return (float)clamped;
            }

            /// <summary>
            /// Indexes 1 to 7 each return a fixed semi-transparent colour. Indexes 1 to 6 use alpha
            /// 230 and index 7 is a grey with alpha 210. Any other index, including 0, returns the
            /// GetTransparentColor result.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static global::System.Drawing.Color GetPaletteColor(int index)
            {
                switch (index)
                {
                    case 1:
                        return NormalizeColor(MakeArgbColor(230, 220, 54, 42));
                    case 2:
                        return NormalizeColor(MakeArgbColor(230, 42, 214, 54));
                    case 3:
                        return NormalizeColor(MakeArgbColor(230, 224, 214, 56));
                    case 4:
                        return NormalizeColor(MakeArgbColor(230, 48, 72, 230));
                    case 5:
                        return NormalizeColor(MakeArgbColor(230, 218, 60, 218));
                    case 6:
                        return NormalizeColor(MakeArgbColor(230, 42, 214, 214));
                    case 7:
                        return NormalizeColor(MakeArgbColor(210, 178, 186, 190));
                    default:
                        return GetTransparentColor();
                }
            }

            /// <summary>
            /// Composites the colour over DarkTone by its alpha and returns an opaque result.
            /// Adding 127 before the integer division rounds to the nearest value. Example: alpha
            /// 230 and R 220 over a DarkTone R of 0 give (50600 + 127) / 255 = 198.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static global::System.Drawing.Color BlendWithBackground(global::System.Drawing.Color color)
            {
                int alpha = color.A;
                int inverse = 255 - alpha;
                return MakeArgbColor(
                    255,
                    (color.R * alpha + DarkTone.R * inverse + 127) / 255,
                    (color.G * alpha + DarkTone.G * inverse + 127) / 255,
                    (color.B * alpha + DarkTone.B * inverse + 127) / 255);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static global::System.Drawing.Color GetDominantColorGroup(global::System.Drawing.Color color)
            {
                int highest = MaxByte(color.R, MaxByte(color.G, color.B));
                int lowest = MinByte(color.R, MinByte(color.G, color.B));

                // 低饱和度（黑白）时不强行上色，避免人工着色误导。
                if (highest - lowest < 18)
                    return ColorFromIndex(7);

                // If two channels tie for the largest, red is checked before green and green
                // before blue. For example, (200, 200, 50) maps to index 1.
                if (color.R >= color.G && color.R >= color.B && color.R > 80)
                    return ColorFromIndex(1);

                if (color.G >= color.R && color.G >= color.B && color.G > 80)
                    return ColorFromIndex(2);

                if (color.B >= color.R && color.B >= color.G && color.B > 80)
                    return ColorFromIndex(4);

                // This is reached only when the colour is saturated enough but its strongest
                // channel is 80 or less. Every channel is raised to at least 96 with alpha 210.
                // For example, (40, 70, 30) becomes (96, 96, 96).
                return NormalizeColor(MakeArgbColor(
                    210,
                    global::System.Math.Max((int)color.R, 96),
                    global::System.Math.Max((int)color.G, 96),
                    global::System.Math.Max((int)color.B, 96)));
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void DrawSeriesCurve(global::System.Drawing.Graphics graphics, global::System.Drawing.Rectangle bounds, long[] values, global::System.Drawing.Color color, long maximum)
            {
                // An empty series draws nothing, because index 0 is read unconditionally below.
                if (values.Length == 0)
                    return;

                using (var outline = new global::System.Drawing.Drawing2D.GraphicsPath())
                using (var area = new global::System.Drawing.Drawing2D.GraphicsPath())
                using (var pen = new global::System.Drawing.Pen(ResolveColor(color), 1.6f))
                {
                    pen.LineJoin = global::System.Drawing.Drawing2D.LineJoin.Round;
                    pen.StartCap = global::System.Drawing.Drawing2D.LineCap.Round;
                    pen.EndCap = global::System.Drawing.Drawing2D.LineCap.Round;

                    long cumulative = 0L;
                    // The total is computed only in isPinned mode, where ComputePoint divides the
                    // running sum by it. In the other modes it stays 0.
                    long total = this.isPinned ? ReadLongValue(values) : 0L;
                    var bottomLeft = new global::System.Drawing.PointF(bounds.Left, bounds.Bottom - 1);
                    var bottomRight = new global::System.Drawing.PointF(bounds.Right - 1, bounds.Bottom - 1);
                    // Points must be computed in ascending index order, because ComputePoint adds
                    // each value to cumulative through ref.
                    var first = this.ComputePoint(values, 0, bounds, maximum, ref cumulative, total);
                    var previous = first;

                    outline.StartFigure();
                    // The zero-length first segment anchors the outline figure at the first point.
                    outline.AddLine(first, first);

                    area.StartFigure();
                    // The area starts on the baseline at the left edge, follows every point, and
                    // closes back along the baseline, so the fill covers everything under the
                    // curve.
                    area.AddLine(bottomLeft, first);

                    for (int index = 1; index < values.Length; index++)
                    {
                        var point = this.ComputePoint(values, index, bounds, maximum, ref cumulative, total);
                        area.AddLine(previous, point);

                        // At a spike the outline starts a new figure with a vertical stroke from
                        // the baseline up to the point. A further new figure follows, so the spike
                        // is not joined to the point before it, while later segments continue from
                        // it. The area path still follows the spike.
                        if (IsSpikeAt(values, index, maximum))
                        {
                            outline.StartFigure();
                            outline.AddLine(new global::System.Drawing.PointF(point.X, bounds.Bottom - 1), point);
                            outline.StartFigure();
                            previous = point;
                        }
                        else
                        {
                            outline.AddLine(previous, point);
                            previous = point;
                        }
                    }

                    area.AddLine(previous, bottomRight);
                    area.CloseFigure();

                    // The fill uses an alpha taken from the colour and is painted before the
                    // outline, so the 1.6-pixel stroke stays on top of it.
                    int alpha = GetColorArgb(color);
                    using (global::System.Drawing.Brush fill = new global::System.Drawing.SolidBrush(ColorFromArgb(alpha, color)))
                    {
                        graphics.FillPath(fill, area);
                    }

                    graphics.DrawPath(pen, outline);
                }
            }

            /// <summary>
            /// Turns a bin into a point of the curve. isPinned (running total as a share of total)
            /// takes precedence over highlighted (Log10Value ratio), and linear scaling is the
            /// fallback. Cumulative example: scale 100 and total 10 turn a running sum of 5 into
            /// level 50.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private global::System.Drawing.PointF ComputePoint(long[] values, int index, global::System.Drawing.Rectangle bounds, long maximum, ref long cumulative, long total)
            {
                int scale = global::System.Math.Max(1, bounds.Height - 1);
                double level;
                if (isPinned)
                {
                    cumulative += values[index];
                    level = total == 0L ? 0d : (double)(cumulative * scale) / (double)total;
                }
                else if (highlighted)
                {
                    double logMaximum = maximum > 0L ? Log10Value(maximum) : 0d;
                    if (logMaximum == 0d)
                        level = 0d;
                    else
                        level = values[index] == 0L ? 0d : Log10Value(values[index]) * scale / logMaximum;
                }
                else
                {
                    level = maximum == 0L ? 0d : (double)(values[index] * scale) / (double)maximum;
                }
                // Indexes are spread evenly across Width - 1 pixels. For example, Width 101 with
                // 11 values puts index 5 at Left + 50, and a single value sits at Left.
                float x = values.Length <= 1
                    ? bounds.Left
                    : bounds.Left + (float)index * (bounds.Width - 1) / (values.Length - 1);
                // The level is clamped to 0 through scale, so points stay inside the area even
                // when a value exceeds maximum.
                float y = bounds.Bottom - 1 - (float)global::System.Math.Max(0d, global::System.Math.Min(scale, level));
                return new global::System.Drawing.PointF(x, y);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseDown(global::System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseDown(e);
                if (e.Button != global::System.Windows.Forms.MouseButtons.Left)
                    return;
                // Only a left press on a hit series starts a drag. A press elsewhere leaves the
                // state unchanged.
                int index = HitTest(e.Location);
                if (index < 0)
                    return;
                highlightIndex = index;
                hoverIndex = index;
                // The value is computed from the x offset inside the pressed series' own TabBounds
                // entry. It seeds currentValue and pressedIndex so the first repaint already shows
                // it.
                dragStart = ComputeSpacing(series[index], TabBounds[index], e.X - TabBounds[index].Left);
                currentValue = dragStart;
                pressedIndex = dragStart;
                // hasPendingClose marks the drag as active until OnMouseUp. Capture keeps moves
                // and the release reaching this control after the pointer leaves it.
                hasPendingClose = true;
                this.Capture = true;
                this.Invalidate();
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseMove(global::System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseMove(e);
                // During a drag the value is tracked against the pressed series even when the
                // pointer is over another series or outside the control. The bounds check protects
                // against series shrinking mid-drag, and every move reports the selection.
                if (hasPendingClose && highlightIndex >= 0 && highlightIndex < series.Count)
                {
                    currentValue = ComputeSpacing(series[highlightIndex], TabBounds[highlightIndex], e.X - TabBounds[highlightIndex].Left);
                    hoverIndex = highlightIndex;
                    pressedIndex = currentValue;
                    this.Cursor = global::System.Windows.Forms.Cursors.Cross;
                    NotifySelectionChanged(highlightIndex);
                    this.Invalidate();
                    return;
                }

                int index = HitTest(e.Location);
                if (index >= 0)
                {
                    int value = ComputeSpacing(series[index], TabBounds[index], e.X - TabBounds[index].Left);
                    // While hovering, the hover notification and repaint happen only when the
                    // series or the value under the pointer actually changes.
                    if (index != hoverIndex || value != pressedIndex)
                    {
                        hoverIndex = index;
                        pressedIndex = value;
                        NotifyHoverChanged(index, value);
                        this.Invalidate();
                    }
                    this.Cursor = global::System.Windows.Forms.Cursors.Cross;
                    return;
                }

                // On leaving all series the hover state resets to -1 once, and SelectionChanged is
                // raised with CurrentStep -1 so listeners can clear their display. Later moves
                // over empty space do nothing further.
                if (hoverIndex != -1 || pressedIndex != -1)
                {
                    hoverIndex = -1;
                    pressedIndex = -1;
                    if (SelectionChanged != null)
                        SelectionChanged.Invoke(this, new ProgressEventArgs { CurrentStep = -1 });
                    this.Invalidate();
                }
                this.Cursor = global::System.Windows.Forms.Cursors.Default;
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseUp(global::System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseUp(e);
                // Releases that did not start with a hit left press are ignored. Otherwise the
                // drag ends, capture is released, and the final highlightIndex is reported.
                if (!hasPendingClose)
                    return;
                hasPendingClose = false;
                this.Capture = false;
                NotifySelectionChanged(highlightIndex);
                this.Invalidate();
            }
        }
    }
}

/*
 * Part of a nested control inside a docked histogram panel: it resets hover state when the mouse
 * leaves, maps points to tab indices and x positions to column bins, and sums counts from the
 * jagged Data rows of a ChannelStatistics entry. The hover and drag paths read the shared series
 * list, TabBounds, dragStart and currentValue, and report results through ProgressEventArgs on the
 * SelectionChanged and finished events. Static helpers derive contrast and brightened colors. The
 * remaining internal members are thin wrappers that cast object arguments to Control, Graphics,
 * Brush, Pen or List and forward a single call.
 */
namespace App.Docking2
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;
    using WeifenLuo.WinFormsUI.Docking;

    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private sealed partial class ExportWorker : Control
        {
            /// <summary>
            /// Sets the shared palette once per type; BorderColor2 carries an alpha of 70 out of
            /// 255, so it blends with whatever is underneath.
            /// </summary>
            static ExportWorker()
            {
                DarkTone = Color.FromArgb(34, 36, 39);
                BorderColor = Color.FromArgb(76, 80, 86);
                BorderColor2 = Color.FromArgb(70, 120, 128, 138);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                // Handlers are notified before the pending-close check, so they hear about the
                // leave even when the hover state is kept.
                RaiseMouseLeave(this, e);
                // While a close is pending, hover, pressed index, cursor and status text are left
                // as they are.
                if (hasPendingClose)
                {
                    return;
                }
                // -1 is the same "no tab" value that HitTest returns for a miss.
                hoverIndex = -1;
                pressedIndex = -1;
                SetCursor(this, GetDefaultCursor());
                if (SelectionChanged != null)
                {
                    // just to erase the text
                    this.SelectionChanged(this, new ProgressEventArgs { CurrentStep = -1 });
                }
                this.Invalidate();
            }

            /// <summary>
            /// Only indices that have both a bounds rectangle and a series entry are tested. The
            /// first containing rectangle wins, so where rectangles overlap the lower index is
            /// returned. -1 means no hit.
            /// </summary>
            private int HitTest(Point pos)
            {
                for (int x = 0; x < this.TabBounds.Count && x < this.series.Count; x++)
                {
                    Rectangle r = this.TabBounds[x];
                    if (r.Contains(pos))
                        return x;
                }
                return -1;
            }

            private void NotifyHoverChanged(int index, int column)
            {
                // Out-of-range indices, including the -1 "no tab" value, raise nothing.
                if (index < 0 || index >= this.series.Count)
                {
                    return;
                }
                if (this.SelectionChanged == null)
                {
                    return;
                }
                ChannelStatistics item = this.series[index];
                // CurrentStep, StepCount and Level all carry the same column. Total is clamped to
                // at least 1, so an empty series still reports a positive total.
                this.SelectionChanged(this, new ProgressEventArgs
                {
                    State = item.Source,
                    CurrentStep = column,
                    Done = SumColumn(item, column),
                    Total = MaxLong(1L, item.Sum),
                    StepCount = column,
                    Level = column
                });
            }

            private void NotifySelectionChanged(int index)
            {
                if (index < 0 || index >= this.series.Count)
                {
                    return;
                }
                if (this.finished == null)
                {
                    return;
                }
                ChannelStatistics item = this.series[index];
                // Ordering the ends makes the range independent of drag direction: dragStart 7 and
                // currentValue 3 give from 3 and to 7, summed inclusively.
                int from = Math.Min(this.dragStart, this.currentValue);
                int to = Math.Max(this.dragStart, this.currentValue);
                this.finished(this, new ProgressEventArgs
                {
                    State = item.Source,
                    CurrentStep = from,
                    StepCount = from,
                    Level = to,
                    Done = SumCell(item, from, to),
                    Total = MaxLong(1L, item.Sum)
                });
            }

            /// <summary>
            /// Maps a pixel x inside bounds to a bin index in 0..count-1, where count is the
            /// longest row. With count 5 and Width 101, x 50 gives 50*4/100 = 2. When there are
            /// fewer than two bins, the result is 0.
            /// </summary>
            private int ComputeSpacing(ChannelStatistics item, Rectangle bounds, int x)
            {
                int count = GetMaxRowLength(item);
                if (count <= 1)
                {
                    return 0;
                }
                // x is clamped to 0..Width-1 so the bin stays in range even when the pointer is
                // outside the bounds.
                int pos = Math.Max(0, Math.Min(Math.Max(1, bounds.Width) - 1, x));
                return Math.Max(0, Math.Min(count - 1,
                    (int)RoundValue((double)(pos * (count - 1)) / (double)Math.Max(1, bounds.Width - 1))));
            }

            /// <summary>
            /// This is the inverse of ComputeSpacing, mapping a bin to its pixel offset. With count
            /// 5 and Width 101, bin 2 gives 2*100/4 = 50, which maps back to bin 2.
            /// </summary>
            private int ComputeTabOffset(ChannelStatistics item, Rectangle bounds, int index)
            {
                int count = GetMaxRowLength(item);
                if (count <= 1)
                {
                    return 0;
                }
                int bin = Math.Max(0, Math.Min(count - 1, index));
                return Math.Max(0, Math.Min(Math.Max(1, bounds.Width) - 1,
                    (int)RoundValue((double)(bin * (bounds.Width - 1)) / (double)(count - 1))));
            }

            /// <summary>
            /// Rows can differ in length or be null, so the bin count is taken from the longest
            /// non-null row. A null item or null Data gives 0.
            /// </summary>
            private int GetMaxRowLength(ChannelStatistics item)
            {
                int max = 0;
                if (item == null || item.Data == null)
                {
                    return max;
                }
                for (int i = 0; i < item.Data.Length; i++)
                {
                    long[] row = item.Data[i];
                    if (row != null && row.Length > max)
                    {
                        max = row.Length;
                    }
                }
                return max;
            }

            /// <summary>
            /// Adds the value at one column across all rows. Rows too short to have that column are
            /// skipped, and a negative column contributes nothing.
            /// </summary>
            private long SumColumn(ChannelStatistics item, int column)
            {
                if (item == null || item.Data == null)
                {
                    return 0L;
                }
                long total = 0L;
                for (int i = 0; i < item.Data.Length; i++)
                {
                    long[] row = item.Data[i];
                    if (row == null || column < 0 || column >= row.Length)
                    {
                        continue;
                    }
                    total += row[column];
                }
                return total;
            }

            /// <summary>
            /// Adds columns from..to inclusive in every row, with each row clipped to its own
            /// length. If from is past a row's last index, the inner loop does not run for that
            /// row.
            /// </summary>
            private long SumCell(ChannelStatistics item, int from, int to)
            {
                if (item == null || item.Data == null)
                {
                    return 0L;
                }
                long total = 0L;
                for (int i = 0; i < item.Data.Length; i++)
                {
                    long[] row = item.Data[i];
                    if (row == null)
                    {
                        continue;
                    }
                    int start = Math.Max(0, from);
                    int end = Math.Min(row.Length - 1, to);
                    for (int k = start; k <= end; k++)
                    {
                        total += row[k];
                    }
                }
                return total;
            }

            /// <summary>
            /// Because max starts at 0, data holding only negative or no values yields 0.
            /// </summary>
            private long GetMaxValue(ChannelStatistics item)
            {
                if (item == null || item.Data == null)
                {
                    return 0L;
                }
                long max = 0L;
                for (int i = 0; i < item.Data.Length; i++)
                {
                    long[] row = item.Data[i];
                    if (row == null)
                    {
                        continue;
                    }
                    for (int k = 0; k < row.Length; k++)
                    {
                        if (row[k] > max)
                        {
                            max = row[k];
                        }
                    }
                }
                return max;
            }

            /// <summary>
            /// A point counts as a spike only when it is interior, within 85% of max, and more than
            /// four times each neighbour. With max 100, a value of 90 between neighbours of 20
            /// passes (80 &lt; 90); neighbours of 25 fail (100 is not below 90). While pinned,
            /// nothing counts as a spike.
            /// </summary>
            private bool IsSpikeAt(long[] values, int index, long max)
            {
                if (this.isPinned || index <= 0 || index >= values.Length - 1 || max <= 0L)
                {
                    return false;
                }
                long value = values[index];
                if (value < max * 0.85)
                {
                    return false;
                }
                return values[index - 1] * 4L < value && values[index + 1] * 4L < value;
            }

            /// <summary>
            /// Colors whose channel spread is under 18 are treated as near-gray and get the larger
            /// offset: RGB 120,120,120 gives 80, while RGB 200,40,40 (spread 160) gives 42.
            /// </summary>
            private static int GetContrastOffset(Color color)
            {
                int max = MaxByte(color.R, MaxByte(color.G, color.B));
                int min = MinByte(color.R, MinByte(color.G, color.B));
                if (max - min < 18)
                {
                    return 80;
                }
                return 42;
            }

            /// <summary>
            /// Each channel is scaled by 1.25 plus 18 and capped at 255, and alpha is forced
            /// opaque: R 100 becomes 143, while R 200 would be 268 and is capped at 255.
            /// </summary>
            private static Color Brighten(Color color)
            {
                return Color.FromArgb(255,
                    Math.Min(255, (int)(color.R * 1.25) + 18),
                    Math.Min(255, (int)(color.G * 1.25) + 18),
                    Math.Min(255, (int)(color.B * 1.25) + 18));
            }

            /// <summary>
            /// The argument must be a long[]; the cast throws for anything else.
            /// </summary>
            private static long SumValues(object values)
            {
                long[] counters = (long[])values;
                long total = 0L;
                for (int i = 0; i < counters.Length; i++)
                {
                    total += counters[i];
                }
                return total;
            }

            /// <summary>
            /// The wrappers from here on take untyped object arguments and cast them directly, so a
            /// wrong argument type fails with an InvalidCastException at the cast.
            /// </summary>
            internal static void SetControlName(object control, object name)
            {
                ((Control)control).Name = (string)name;
            }

            internal static void SetAccessibleName(object control, object name)
            {
                ((Control)control).AccessibleName = (string)name;
            }

            /// <summary>
            /// This cast is narrower than the neighbouring ones: the target must be an
            /// ExportWorker, because SetStyle is protected on Control.
            /// </summary>
            internal static void SetStyleFlag(object control, ControlStyles flag, bool value)
            {
                ((ExportWorker)control).SetStyle(flag, value);
            }

            internal static Color MakeColor(int red, int green, int blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            internal static void SetBackColor(object control, Color color)
            {
                ((Control)control).BackColor = color;
            }

            internal static void SetForeColor(object control, Color color)
            {
                ((Control)control).ForeColor = color;
            }

            /// <summary>
            /// Returns whatever CreateRegularFont builds on each call; nothing here caches or
            /// disposes it.
            /// </summary>
            internal static object GetFontResource()
            {
                return global::Ui.Fonts.AppFonts.CreateRegularFont();
            }

            internal static void SetFont(object control, object font)
            {
                ((Control)control).Font = (Font)font;
            }

            internal static void InvalidateControl(object control)
            {
                ((Control)control).Invalidate();
            }

            internal static object GetPaintGraphics(object e)
            {
                return ((PaintEventArgs)e).Graphics;
            }

            internal static Color GetBackColor(object control)
            {
                return ((Control)control).BackColor;
            }

            internal static void ClearGraphics(object graphics, Color color)
            {
                ((Graphics)graphics).Clear(color);
            }

            /// <summary>
            /// The bounds list here is the same kind of list HitTest scans, so clearing it leaves
            /// no tabs hittable until it is filled again.
            /// </summary>
            internal static void ClearBounds(object bounds)
            {
                ((List<Rectangle>)bounds).Clear();
            }

            internal static int GetTabCount(object items)
            {
                return ((List<ChannelStatistics>)items).Count;
            }

            internal static Size GetClientSize(object control)
            {
                return ((Control)control).ClientSize;
            }

            internal static int Max(int a, int b)
            {
                return Math.Max(a, b);
            }

            internal static int GetBoundsCount(object bounds)
            {
                return ((List<Rectangle>)bounds).Count;
            }

            internal static object GetFont(object control)
            {
                return ((Control)control).Font;
            }

            internal static Color GetForeColor(object control)
            {
                return ((Control)control).ForeColor;
            }

            internal static void DrawTextLabel(object graphics, object text, object font, Rectangle bounds, Color color, TextFormatFlags flags)
            {
                TextRenderer.DrawText((IDeviceContext)graphics, (string)text, (Font)font, bounds, color, flags);
            }

            internal static int Min(int a, int b)
            {
                return Math.Min(a, b);
            }

            /// <summary>
            /// Delegates to GetInnerBounds and returns its result unchanged.
            /// </summary>
            internal static Rectangle GetBoundsCopy(Rectangle bounds)
            {
                return GetInnerBounds(bounds);
            }

            internal static void FillRect(object graphics, object brush, Rectangle bounds)
            {
                ((Graphics)graphics).FillRectangle((Brush)brush, bounds);
            }

            /// <summary>
            /// The argument must implement IDisposable, for example a brush or pen created for one
            /// paint pass.
            /// </summary>
            internal static void DisposeObject(object value)
            {
                ((IDisposable)value).Dispose();
            }

            internal static void FillRectBounds(object graphics, object brush, int x, int y, int width, int height)
            {
                ((Graphics)graphics).FillRectangle((Brush)brush, x, y, width, height);
            }

            internal static SmoothingMode GetSmoothingMode(object graphics)
            {
                return ((Graphics)graphics).SmoothingMode;
            }

            internal static void SetSmoothingMode(object graphics, SmoothingMode mode)
            {
                ((Graphics)graphics).SmoothingMode = mode;
            }

            internal static Color GetWhite()
            {
                return Color.White;
            }

            internal static Color MakeArgbColor(int alpha, int red, int green, int blue)
            {
                return Color.FromArgb(alpha, red, green, blue);
            }

            internal static void DrawLineSegment(object graphics, object pen, int x1, int y1, int x2, int y2)
            {
                ((Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
            }

            internal static void DrawFrame(object graphics, object pen, int x, int y, int width, int height)
            {
                ((Graphics)graphics).DrawRectangle((Pen)pen, x, y, width, height);
            }

            /// <summary>
            /// Delegates to TrimLabel and returns its result unchanged.
            /// </summary>
            internal static object WrapValue(object value)
            {
                return TrimLabel(value);
            }

            /// <summary>
            /// Delegates the value to CultureSettings.ResolveCultureName.
            /// </summary>
            internal static object ConvertValue(object value)
            {
                return Localization.CultureSettings.ResolveCultureName(value);
            }

            /// <summary>
            /// Null, empty and whitespace-only strings all count as blank.
            /// </summary>
            internal static bool IsBlankText(object text)
            {
                return string.IsNullOrWhiteSpace((string)text);
            }

            /// <summary>
            /// Removes only trailing occurrences of the given characters; leading ones stay.
            /// </summary>
            internal static object TrimTrailing(object text, object chars)
            {
                return ((string)text).TrimEnd((char[])chars);
            }
        }
    }
}

/*
 * Thin static helpers each make one call: demosaicing, building channel images, setting up file
 * dialogs and directories, writing and closing text output, showing errors, and forwarding to the
 * chart, dock content and main form. Three nested types support the histogram view.
 * ChannelStatistics packs one or more histograms with summary values read from LatencyStats
 * objects or passed in directly. ProgressEventArgs carries step and done/total counters.
 * ExportWorker is a user-painted control with two event fields that are updated without locks, and
 * two flags that repaint it when set; the static ApplyHighlighted and ApplySelected helpers reach
 * it through those setters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Rendering;
using App.Ranges;
using App.Ui2;
using Bayer.Demosaicing;
using Charting;
using Common;
using Diagnostics2;
using gg;
using ImageChannels;
using Metrics;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Helpers from here through UpdateControl each wrap a single call. Any helper that takes
        /// an operand as object casts it inside, so an operand of the wrong type throws
        /// InvalidCastException here. A null operand whose member is then used throws
        /// NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object RenderRegion(object source, int width, int height, int stride, int pattern, Rectangle region, int bitDepth) { return BayerDemosaic.DemosaicWithBitDepth(source, width, height, stride, pattern, region, bitDepth); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object RenderTile(object source, Rectangle region, ImageOptions options) { return ChannelImageFactory.CreateImageFromSource(source, region, options); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetModel(object panel) { return ((ColorPanel)panel).Model; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetBitDepth(object descriptor) { return ((ImageDescriptor)descriptor).BitDepth; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetSampleBuffer(object stats) { return ((LatencyStats)stats).GetSamples(); }
        /// <summary>
        /// Power is Math.Pow, so Power(2, 0.5) gives about 1.414 and a negative base with a
        /// fractional exponent gives NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double Power(double value, double exponent) { return Math.Pow(value, exponent); }
        /// <summary>
        /// GetPosition, GetMinimum2 and GetMaximum2 read Position, Min and Max from a
        /// RangeEventArgs passed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetPosition(object args) { return ((RangeEventArgs)args).Position; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMinimum2(object args) { return ((RangeEventArgs)args).Min; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMaximum2(object args) { return ((RangeEventArgs)args).Max; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetChecked(object button, bool value) { ((RadioButton)button).Checked = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetEnabled(object control, bool value) { ((Control)control).Enabled = value; }
        /// <summary>
        /// ShowDialog opens the form modally and returns only after it closes, with the
        /// DialogResult it closed with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static DialogResult ShowDialogForm(object form) { return ((Form)form).ShowDialog(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsChecked(object button) { return ((RadioButton)button).Checked; }
        /// <summary>
        /// SetFilter does not assign FileDialog.Filter here; it hands both values to
        /// MainForm.SetDialogFilter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetFilter(object dialog, object value) { App.Docking4.MainForm.SetDialogFilter(dialog, value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTitle(object dialog, object value) { ((FileDialog)dialog).Title = (string)value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCurrentDomain() { return AppDomain.CurrentDomain; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetBaseDirectory(object domain) { return ((AppDomain)domain).BaseDirectory; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool DirectoryExists(object path) { return System.IO.Directory.Exists((string)path); }
        /// <summary>
        /// Directory.CreateDirectory also succeeds when the directory already exists, and its
        /// DirectoryInfo result is returned as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object CreateDirectory(object path) { return System.IO.Directory.CreateDirectory((string)path); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetInitialDirectory(object dialog, object value) { ((FileDialog)dialog).InitialDirectory = (string)value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetFileName(object dialog, object value) { ((FileDialog)dialog).FileName = (string)value; }
        /// <summary>
        /// ShowCommonDialog blocks until the user closes the dialog; GetFileName should be read
        /// only after it returns OK.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static DialogResult ShowCommonDialog(object dialog) { return ((CommonDialog)dialog).ShowDialog(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetFileName(object dialog) { return ((FileDialog)dialog).FileName; }
        /// <summary>
        /// The line is cast to string before writing, and WriteLine appends the writer's own
        /// newline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void WriteLine3(object writer, object line) { ((TextWriter)writer).WriteLine((string)line); }
        /// <summary>
        /// string.Concat adds no separator and treats null elements as empty, so {"a", null, "b"}
        /// becomes "ab"; any separators or newlines must already be inside the parts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ConcatLines(object parts) { return string.Concat((string[])parts); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void CloseWriter(object writer) { ((TextWriter)writer).Close(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void CloseStream(object stream) { ((Stream)stream).Close(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetExceptionMessage(object exception) { return ((Exception)exception).Message; }
        /// <summary>
        /// The result is whatever DialogResult MessageDialogs.ShowError returns for the message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static DialogResult ShowMessageBox(object message) { return MessageDialogs.ShowError(message); }
        /// <summary>
        /// The value goes to SparkChart.Stacked, and in the next helper to SparkChart.LogScale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetShowGrid(object chart, bool value) { ((SparkChart)chart).Stacked = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetShowLegend(object chart, bool value) { ((SparkChart)chart).LogScale = value; }
        /// <summary>
        /// Both helpers go through the ExportWorker setters, which also invalidate the control, so
        /// the change is repainted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ApplyHighlighted(object worker, bool value) { ((ExportWorker)worker).SetHighlighted(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ApplySelected(object worker, bool value) { ((ExportWorker)worker).SetSelected(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetActiveControl(object container, object control) { ((ContainerControl)container).ActiveControl = (Control)control; }
        /// <summary>
        /// IsAvailable returns ImageDockContent.IsSelected, IsLoaded returns IsEngaged, and
        /// RefreshData calls ApplyCrop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsAvailable(object content) { return ((ImageDockContent)content).IsSelected(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsLoaded(object content) { return ((ImageDockContent)content).IsEngaged(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void RefreshData(object content) { ((ImageDockContent)content).ApplyCrop(); }
        /// <summary>
        /// AddItem calls RenderElement on the form, RemoveItem calls UpdateLayout, and ClearItems
        /// calls ResetActivePane.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void AddItem(object form, object content) { ((MainForm)form).RenderElement((ImageDockContent)content); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void RemoveItem(object form, object content) { ((MainForm)form).UpdateLayout((ImageDockContent)content); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ClearItems(object form) { ((MainForm)form).ResetActivePane(); }
        /// <summary>
        /// Control.Update paints only regions already invalidated, and does so synchronously; it
        /// does not invalidate anything itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void UpdateControl(object control) { ((Control)control).Update(); }
        private sealed partial class ChannelStatistics
        {
            /// <summary>
            /// Data holds one histogram row per channel, and Colors holds the matching colors. Sum,
            /// Mean, StdDev, Median, Minimum and Maximum summarise every row together.
            /// </summary>
            public object Source; public long[][] Data; public object Colors; public long Sum; public double Mean; public double StdDev; public int Median; public int Minimum; public int Maximum;
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ChannelStatistics CreateFromColor(object source, object stats, Color color)
            {
                // A missing stats object gives null, not an empty instance, so callers must check
                // the result.
                if (stats == null)
                    return null;
                ChannelStatistics result = new ChannelStatistics();
                result.Source = source;
                // The histogram buffer is used first, and the sample array only when GetBuffer
                // returns null. If both are null, Data holds one null row. A buffer that is not
                // long[] throws InvalidCastException.
                result.Data = new long[][] { (long[])(GetHistogram(stats) ?? GetSamples(stats)) };
                result.Colors = new Color[] { color };
                // Sum is the stats total as reported, not recomputed from the histogram;
                // CreateFromData, by contrast, prefers the bin total.
                result.Sum = GetTotal(stats);
                result.Mean = GetMean(stats);
                result.StdDev = GetStdDev(stats);
                result.Median = GetMedian(stats);
                result.Minimum = GetMinimumValue(stats);
                result.Maximum = GetMaximumValue(stats);
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ChannelStatistics CreateWithStats(object source, object histogram, Color color, double mean, double stdDev, int median, int minimum, int maximum, long sum)
            {
                // Every value is stored exactly as given, with no checks. A null histogram becomes
                // a single null row.
                ChannelStatistics result = new ChannelStatistics();
                result.Source = source;
                result.Data = new long[][] { (long[])histogram };
                result.Colors = new Color[] { color };
                result.Sum = sum;
                result.Mean = mean;
                result.StdDev = stdDev;
                result.Median = median;
                result.Minimum = minimum;
                result.Maximum = maximum;
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ChannelStatistics Aggregate(object source, object items, object colors)
            {
                // Histograms are kept side by side as rows, totals are added, Minimum and Maximum
                // take the extremes, and Mean, StdDev and Median are plain averages of the
                // per-item values. For example, means 10 and 20 with medians 5 and 8 give Mean 15
                // and Median 13 / 2 = 6 (integer division).
                List<long[]> histograms = new List<long[]>();
                double meanSum = 0.0d;
                double stdDevSum = 0.0d;
                int medianSum = 0;
                // These sentinels never reach the result, because a result is built only when at
                // least one item has replaced them.
                int minimum = int.MaxValue;
                int maximum = int.MinValue;
                long total = 0L;
                int count = 0;
                if (items != null)
                {
                    // items is cast to Array for its length and to object[] for indexing; an array
                    // of stats objects passes both through array covariance.
                    for (int index = 0; index < ((Array)items).Length; index++)
                    {
                        object stats = ((object[])items)[index];
                        // Null entries are skipped and not counted, so they neither lower the
                        // averages nor add an empty row.
                        if (stats == null)
                            continue;
                        histograms.Add((long[])(GetHistogram(stats) ?? GetSamples(stats)));
                        meanSum += GetMean(stats);
                        stdDevSum += GetStdDev(stats);
                        // medianSum is an int added in the default unchecked context, so very
                        // large medians over many items wrap around rather than throw.
                        medianSum += GetMedian(stats);
                        minimum = MinOf(minimum, GetMinimumValue(stats));
                        maximum = MaxOf(maximum, GetMaximumValue(stats));
                        total += GetTotal(stats);
                        count++;
                    }
                }
                // A null items array, an empty one or one holding only nulls all give null.
                if (count == 0)
                    return null;
                // Rows follow the non-null items in order, while colors is stored as given.
                // Callers that pass nulls in items must keep colors in step with the rows that
                // remain.
                return new ChannelStatistics() { Source = source, Data = (long[][])ToJaggedArray(histograms), Colors = colors, Sum = total, Mean = meanSum / count, StdDev = stdDevSum / count, Median = medianSum / count, Minimum = minimum, Maximum = maximum };
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ChannelStatistics CreateFromData(object source, object data, object colors, long sum, double mean, double stdDev, int median, int minimum, int maximum)
            {
                // The bin total across every row wins when it is positive; otherwise the given sum
                // is used. For example, rows {1, 2} and {3} give Sum 6, while null or all-zero
                // data keeps the sum argument. data must be a long[][] or the cast throws.
                long computed = GetComputedSum(data); return new ChannelStatistics() { Source = source, Data = (long[][])data, Colors = colors, Sum = computed > 0 ? computed : sum, Mean = mean, StdDev = stdDev, Median = median, Minimum = minimum, Maximum = maximum };
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static long ComputeSum(object data)
            {
                // Null data counts as 0, which makes CreateFromData fall back to its sum argument.
                if (data == null)
                    return 0L;
                long sum = 0L;
                for (int row = 0; row < ((Array)data).Length; row++)
                {
                    // A jagged long array casts to object[] through array covariance, and each row
                    // is cast back to long[]. Null rows are skipped rather than throwing.
                    long[] values = (long[])((object[])data)[row];
                    if (values == null)
                        continue;
                    for (int column = 0; column < values.Length; column++)
                        sum += values[column];
                }
                return sum;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ChannelStatistics()
            {
                // Bootstrapper.Initialize runs before InitializeFields on every construction, and
                // ProgressEventArgs does the same.
                EnsureInitialized();
                InitializeFields(this);
            }
            /// <summary>
            /// GetHistogram reads LatencyStats.GetBuffer and GetSamples reads GetSamples; the
            /// helpers that follow read the other LatencyStats members.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetHistogram(object stats) { return ((LatencyStats)stats).GetBuffer(); }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetSamples(object stats) { return ((LatencyStats)stats).GetSamples(); }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static long GetTotal(object stats) { return ((LatencyStats)stats).GetTotal(); }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetMean(object stats) { return ((LatencyStats)stats).Mean; }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetStdDev(object stats) { return ((LatencyStats)stats).StdDev; }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMedian(object stats) { return ((LatencyStats)stats).Median; }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMinimumValue(object stats) { return ((LatencyStats)stats).Min; }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMaximumValue(object stats) { return ((LatencyStats)stats).Max; }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static int MinOf(int first, int second) { return Math.Min(first, second); }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static int MaxOf(int first, int second) { return Math.Max(first, second); }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static object ToJaggedArray(object list) { return ((List<long[]>)list).ToArray(); }
            /// <summary>
            /// GetComputedSum exposes the private ComputeSum with the same null and empty handling.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)] internal static long GetComputedSum(object data) { return ComputeSum(data); }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static void EnsureInitialized() { Bootstrapper.Initialize(); }
        }
        private sealed partial class ProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Done and Total feed Percent; CurrentStep, StepCount and Level are carried without
            /// use in this class.
            /// </summary>
            public object State; public int CurrentStep; public int StepCount; public int Level; public long Done; public long Total;
            public double Percent
            {
                // Percent is Done * 100.0 / Total, so Done 25 of Total 200 gives 12.5. A Total of
                // zero or less gives 0 instead of dividing by zero, and Done above Total gives
                // more than 100 because nothing clamps it.
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { if (Total > 0) return Done * 100.0 / Total; return 0.0; }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ProgressEventArgs()
            {
                EnsureInitialized();
                InitializeFields(this);
            }
            [MethodImpl(MethodImplOptions.NoInlining)] internal static void EnsureInitialized() { Bootstrapper.Initialize(); }
        }
        private sealed partial class ExportWorker : Control
        {
            private static readonly Color DarkTone, BorderColor, BorderColor2;
            /// <summary>
            /// series holds the ChannelStatistics to draw, and TabBounds holds rectangles in the
            /// control's space.
            /// </summary>
            private readonly List<ChannelStatistics> series;
            private readonly List<Rectangle> TabBounds;
            private bool highlighted, isPinned, hasPendingClose;
            /// <summary>
            /// The constructor sets the three index fields to -1, meaning no item is highlighted,
            /// hovered or pressed.
            /// </summary>
            private int highlightIndex, hoverIndex, pressedIndex, dragStart, currentValue;
            /// <summary>
            /// SelectionChanged is the backing field for AddProgressChanged and
            /// RemoveProgressChanged, and finished backs AddFinished and RemoveFinished.
            /// </summary>
            private EventHandler<ProgressEventArgs> SelectionChanged, finished;
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AddProgressChanged(EventHandler<ProgressEventArgs> handler)
            {
                // Each pass builds a new delegate from the value last seen. CompareExchange
                // installs it only if the field still holds that value; otherwise the loop retries
                // with the value another thread wrote, so concurrent adds do not lose handlers.
                EventHandler<ProgressEventArgs> current = SelectionChanged, previous;
                do {
                    previous = current;
                    EventHandler<ProgressEventArgs> combined = (EventHandler<ProgressEventArgs>)Delegate.Combine(previous, handler);
                    current = Interlocked.CompareExchange(ref SelectionChanged, combined, previous);
                } while ((object)current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RemoveProgressChanged(EventHandler<ProgressEventArgs> handler)
            {
                // Delegate.Remove takes out the last matching entry. If the handler is absent, it
                // returns the same delegate, so the exchange succeeds on the first pass and
                // nothing changes. Removing the only handler leaves the field null.
                EventHandler<ProgressEventArgs> current = SelectionChanged, previous;
                do {
                    previous = current;
                    EventHandler<ProgressEventArgs> combined = (EventHandler<ProgressEventArgs>)Delegate.Remove(previous, handler);
                    current = Interlocked.CompareExchange(ref SelectionChanged, combined, previous);
                } while ((object)current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AddFinished(EventHandler<ProgressEventArgs> handler)
            {
                // This is the same compare-and-swap loop as above, applied to the finished field.
                EventHandler<ProgressEventArgs> current = finished, previous;
                do {
                    previous = current;
                    EventHandler<ProgressEventArgs> combined = (EventHandler<ProgressEventArgs>)Delegate.Combine(previous, handler);
                    current = Interlocked.CompareExchange(ref finished, combined, previous);
                } while ((object)current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RemoveFinished(EventHandler<ProgressEventArgs> handler)
            {
                // This mirrors RemoveProgressChanged for the finished field, including the null
                // result after the last handler is removed.
                EventHandler<ProgressEventArgs> current = finished, previous;
                do {
                    previous = current;
                    EventHandler<ProgressEventArgs> combined = (EventHandler<ProgressEventArgs>)Delegate.Remove(previous, handler);
                    current = Interlocked.CompareExchange(ref finished, combined, previous);
                } while ((object)current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ExportWorker()
            {
                InitializeTheme();
                series = new List<ChannelStatistics>();
                TabBounds = new List<Rectangle>();
                highlightIndex = -1;
                hoverIndex = -1;
                pressedIndex = -1;
                PrepareControl(this);
                // The same resource key supplies both the control name and the accessible name.
                SetControlName(this, LookupResource(270076));
                SetAccessibleName(this, LookupResource(270076));
                Localize();
                // With UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer set, painting is
                // all done in the paint pass into a buffer, with no separate background erase.
                // ResizeRedraw repaints the whole control on every resize.
                SetStyleFlag(this, ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetBackColor(this, MakeColor(0x2A, 0x2A, 0x2A));
                SetForeColor(this, MakeColor(0xD0, 0xD0, 0xD0));
                SetFont(this, GetFontResource());
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool GetHighlighted()
            {
                return highlighted;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetHighlighted(bool value)
            {
                // The control is invalidated on every call, even when the value does not change.
                highlighted = value; InvalidateControl(this);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool GetSelected()
            {
                // The selected state is kept in isPinned, and SetSelected writes the same field.
                return isPinned;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetSelected(bool value)
            {
                isPinned = value; InvalidateControl(this);
            }
        }
    }
}

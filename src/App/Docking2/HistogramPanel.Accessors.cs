/*
 * Thin static forwarders that let the rest of HistogramPanel reach controls, dock documents,
 * AForge image statistics, latency statistics, charts and the main form through plain object
 * parameters. Each method casts its arguments to one concrete type and forwards to a single
 * member, so nothing is cached and no state is shared between calls. A cast to the wrong type
 * throws InvalidCastException, and a null target passes the cast but throws on the member access.
 * Casts to string accept null, so text arguments may be null unless the receiving member rejects
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using AForge.Imaging;
using Factories;
using Number = System.Int32;
using App.Ui2;
using AForge.Imaging.Filters;
using App.Rendering;
using AForge.Math;
using App.Docking3;
using App.Docking4;
using Metrics;
using Charting;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// Reports whether the window handle exists yet; BeginInvoke on a control without a handle
        /// throws InvalidOperationException, so this check lets callers skip queuing work before
        /// the control is shown.
        /// </summary>
        internal static bool IsControlHandleCreated(object control)
        {
            return ((Control)control).IsHandleCreated;
        }

        /// <summary>
        /// Queues the delegate onto the control's UI thread and returns at once with the
        /// IAsyncResult boxed as object; the method argument must be a Delegate or the cast throws.
        /// </summary>
        internal static object InvokeAsync(object control, object method)
        {
            return ((Control)control).BeginInvoke((Delegate)method);
        }

        /// <summary>
        /// Returns whatever the document's PreferredSize method reports, not the control's current
        /// Size.
        /// </summary>
        internal static Size GetControlSize(object document)
        {
            return ((ImageDockContent)document).PreferredSize();
        }

        internal static object GetImage(object document)
        {
            return ((ImageDockContent)document).Image;
        }

        /// <summary>
        /// Forwards to the handler's ResetState with no arguments and returns nothing, so any
        /// result of the reset stays inside the handler.
        /// </summary>
        internal static void RunPendingUpdate(object handler)
        {
            ((ActionHandler)handler).ResetState();
        }

        /// <summary>
        /// Hands the value unchanged to AdapterFactory.Create and returns that factory's result as
        /// object.
        /// </summary>
        internal static object ResolveValue2(object value)
        {
            return AdapterFactory.Create(value);
        }

        /// <summary>
        /// Passes all geometry, style and colour arguments through in their given order; only the
        /// text is cast to string, so a null text reaches ApplyAppearance as null.
        /// </summary>
        internal static void DrawStyledText(object handler, Point location, int x, int y, int width, int height, int style, object text, Color foreColor, Color backColor, Color borderColor, Color shadowColor)
        {
            ((ActionHandler)handler).ApplyAppearance(location, x, y, width, height, style, (string)text, foreColor, backColor, borderColor, shadowColor);
        }

        /// <summary>
        /// Forwards the location, position and size unchanged to the handler's UpdateSelection.
        /// </summary>
        internal static void DrawMarker(object handler, Point location, int x, int y, int size)
        {
            ((ActionHandler)handler).UpdateSelection(location, x, y, size);
        }

        /// <summary>
        /// Forwards to the handler's ConfigureSurface with the colour first and the text cast to
        /// string.
        /// </summary>
        internal static void DrawCaption(object handler, Point location, Color color, object text, Color foreColor, Color backColor, Color borderColor, Color shadowColor)
        {
            ((ActionHandler)handler).ConfigureSurface(location, color, (string)text, foreColor, backColor, borderColor, shadowColor);
        }

        /// <summary>
        /// Math.Round uses banker's rounding for halves: 2.5 gives 2 and 3.5 gives 4, so a .5 value
        /// does not always round up.
        /// </summary>
        internal static double RoundValue(double value)
        {
            return Math.Round(value);
        }

        /// <summary>
        /// Goes by the call it makes: the handler is removed from the document's resize
        /// notification through RemoveResized.
        /// </summary>
        internal static void AttachClickHandler(object document, object handler)
        {
            ((ImageDockContent)document).RemoveResized((EventHandler)handler);
        }

        /// <summary>
        /// Ties the crop overlay to one document by assignment; a later call replaces the earlier
        /// document.
        /// </summary>
        internal static void SetDocument(object overlay, object document)
        {
            ((CropOverlay)overlay).Document = (ImageDockContent)document;
        }

        /// <summary>
        /// Goes by the call it makes: the handler is added to the document's resize notification
        /// through AddResized.
        /// </summary>
        internal static void DetachClickHandler(object document, object handler)
        {
            ((ImageDockContent)document).AddResized((EventHandler)handler);
        }

        /// <summary>
        /// Returns the document's width from GetWidth.
        /// </summary>
        internal static int GetRowCount(object document)
        {
            return ((ImageDockContent)document).GetWidth();
        }

        /// <summary>
        /// Returns the document's height from GetHeight.
        /// </summary>
        internal static int GetColumnCount(object document)
        {
            return ((ImageDockContent)document).GetHeight();
        }

        /// <summary>
        /// string.Concat treats null as empty, so ("a", null, "b", "c") yields "abc" and four nulls
        /// yield an empty string.
        /// </summary>
        internal static object ConcatFour(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        /// <summary>
        /// Returns the document's ImageSnapshot property as object.
        /// </summary>
        internal static object GetKey(object document)
        {
            return ((ImageDockContent)document).ImageSnapshot;
        }

        /// <summary>
        /// Null parts are treated as empty: ("x", null) gives "x".
        /// </summary>
        internal static object ConcatTwo(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        /// <summary>
        /// Passes the mode and both flags in the same order to GetUnitSuffix, defined elsewhere in
        /// this class, and returns its result.
        /// </summary>
        private static object ApplyRenderOptions(ColorMode mode, bool first, bool second)
        {
            return GetUnitSuffix(mode, first, second);
        }

        internal static void SetDropDownStyle(object comboBox, ComboBoxStyle style)
        {
            ((ComboBox)comboBox).DropDownStyle = style;
        }

        /// <summary>
        /// Adds a subscription with each call, so calling twice with the same handler makes it run
        /// twice per selection change.
        /// </summary>
        internal static void SubscribeSelectionChanged(object comboBox, object handler)
        {
            ((ComboBox)comboBox).SelectedIndexChanged += (EventHandler)handler;
        }

        /// <summary>
        /// Math.Min returns NaN when either argument is NaN, so a NaN bound carries into the
        /// result.
        /// </summary>
        internal static double MinOf(double first, double second)
        {
            return Math.Min(first, second);
        }

        /// <summary>
        /// As with MinOf, a NaN in either argument gives NaN.
        /// </summary>
        internal static double MaxOf(double first, double second)
        {
            return Math.Max(first, second);
        }

        /// <summary>
        /// True for null or "", false for whitespace such as " ".
        /// </summary>
        internal static bool IsEmptyText(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        /// <summary>
        /// Returns -1 when the item is not in the collection; matching goes through the
        /// collection's IndexOf.
        /// </summary>
        internal static int FindItemIndex(object items, object item)
        {
            return ((ComboBox.ObjectCollection)items).IndexOf(item);
        }

        /// <summary>
        /// Returns the stats object's colour from GetTint.
        /// </summary>
        internal static Color GetSampleColor(object stats)
        {
            return ((LatencyStats)stats).GetTint();
        }

        internal static object GetName(object stats)
        {
            return ((LatencyStats)stats).Name;
        }

        internal static int GetListCount(object list)
        {
            return ((List<LatencyStats>)list).Count;
        }

        /// <summary>
        /// Returns the panel's Red property.
        /// </summary>
        internal static object GetRed(object panel)
        {
            return ((ColorPanel)panel).Red;
        }

        /// <summary>
        /// Returns the panel's GetGreen result, not its Red value.
        /// </summary>
        internal static object GetRedSum(object panel)
        {
            return ((ColorPanel)panel).GetGreen();
        }

        internal static Color LimeColor()
        {
            return Color.LimeGreen;
        }

        /// <summary>
        /// Returns the panel's GetYellow result.
        /// </summary>
        internal static object GetGreenSum(object panel)
        {
            return ((ColorPanel)panel).GetYellow();
        }

        internal static Color SeaColor()
        {
            return Color.SeaGreen;
        }

        /// <summary>
        /// Returns the panel's Blue property.
        /// </summary>
        internal static object GetBlue(object panel)
        {
            return ((ColorPanel)panel).Blue;
        }

        /// <summary>
        /// Returns the panel's GetPurple result.
        /// </summary>
        internal static object GetBlueSum(object panel)
        {
            return ((ColorPanel)panel).GetPurple();
        }

        /// <summary>
        /// Returns the array from GetBuffer directly; callers see whatever array instance the stats
        /// object hands out.
        /// </summary>
        internal static long[] GetBins(object stats)
        {
            return ((LatencyStats)stats).GetBuffer();
        }

        /// <summary>
        /// Returns the stats object's total from GetTotal as a long.
        /// </summary>
        internal static long GetPixelTotal(object stats)
        {
            return ((LatencyStats)stats).GetTotal();
        }

        /// <summary>
        /// Picks the larger of two long values, for example a count against a floor of 1.
        /// </summary>
        internal static long MaxLong(long first, long second)
        {
            return Math.Max(first, second);
        }

        internal static double GetMean(object stats)
        {
            return ((LatencyStats)stats).Mean;
        }

        internal static double GetStandardDeviation(object stats)
        {
            return ((LatencyStats)stats).StdDev;
        }

        internal static int GetMedian(object stats)
        {
            return ((LatencyStats)stats).Median;
        }

        internal static int GetMinimum(object stats)
        {
            return ((LatencyStats)stats).Min;
        }

        internal static int GetMaximum(object stats)
        {
            return ((LatencyStats)stats).Max;
        }

        /// <summary>
        /// Returns AForge ImageStatistics.IsGrayscale for the statistics object.
        /// </summary>
        internal static bool IsGrayscaleImage(object statistics)
        {
            return ((ImageStatistics)statistics).IsGrayscale;
        }

        /// <summary>
        /// Returns the AForge Gray histogram as object; callers cast it back to Histogram for the
        /// getters below.
        /// </summary>
        internal static object GetGrayHistogram(object statistics)
        {
            return ((ImageStatistics)statistics).Gray;
        }

        /// <summary>
        /// Returns the histogram's Values array boxed as object.
        /// </summary>
        internal static object GetHistogramValues(object histogram)
        {
            return ((Histogram)histogram).Values;
        }

        internal static double GetHistogramMean(object histogram)
        {
            return ((Histogram)histogram).Mean;
        }

        internal static double GetHistogramStdDev(object histogram)
        {
            return ((Histogram)histogram).StdDev;
        }

        internal static int GetHistogramMedian(object histogram)
        {
            return ((Histogram)histogram).Median;
        }

        internal static int GetHistogramMinimum(object histogram)
        {
            return ((Histogram)histogram).Min;
        }

        internal static int GetHistogramMaximum(object histogram)
        {
            return ((Histogram)histogram).Max;
        }

        /// <summary>
        /// PixelsCount is an int, unlike the long totals kept by the latency statistics.
        /// </summary>
        internal static int GetPixelCount(object statistics)
        {
            return ((ImageStatistics)statistics).PixelsCount;
        }

        internal static object GetRedChannel(object statistics)
        {
            return ((ImageStatistics)statistics).Red;
        }

        internal static object GetGreenChannel(object statistics)
        {
            return ((ImageStatistics)statistics).Green;
        }

        internal static object GetBlueChannel(object statistics)
        {
            return ((ImageStatistics)statistics).Blue;
        }

        /// <summary>
        /// Forwards name, histogram and colour to ChannelStatistics.CreateFromColor.
        /// </summary>
        internal static object CreateSeries(object name, object histogram, Color color)
        {
            return ChannelStatistics.CreateFromColor(name, histogram, color);
        }

        /// <summary>
        /// Forwards the name and both inputs to ChannelStatistics.Aggregate.
        /// </summary>
        internal static object CreateLabelSeries(object name, object first, object second)
        {
            return ChannelStatistics.Aggregate(name, first, second);
        }

        /// <summary>
        /// Argument order here puts the total last; the order is kept exactly when forwarding to
        /// CreateWithStats.
        /// </summary>
        internal static object CreateHistogramSeries(object name, object values, Color color, double mean, double stdDev, int median, int min, int max, long total)
        {
            return ChannelStatistics.CreateWithStats(name, values, color, mean, stdDev, median, min, max, total);
        }

        /// <summary>
        /// Unlike CreateHistogramSeries, this takes a colour collection and puts the total before
        /// the mean when calling CreateFromData.
        /// </summary>
        internal static object CreateStatisticsSeries(object name, object values, object colors, long total, double mean, double stdDev, int median, int min, int max)
        {
            return ChannelStatistics.CreateFromData(name, values, colors, total, mean, stdDev, median, min, max);
        }

        /// <summary>
        /// SuspendLayout calls nest and must each be matched by ResumeControlLayout, or layout
        /// stays suspended.
        /// </summary>
        internal static void PauseLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        internal static Size GetFormClientSize(object form)
        {
            return ((Form)form).ClientSize;
        }

        internal static bool IsControlVisible(object control)
        {
            return ((Control)control).Visible;
        }

        internal static void SetControlBounds(object control, int x, int y, int width, int height)
        {
            ((Control)control).SetBounds(x, y, width, height);
        }

        /// <summary>
        /// WinForms reports AutoScrollPosition as negative once scrolled: after scrolling 50 pixels
        /// right this returns (-50, 0).
        /// </summary>
        internal static Point GetScrollPosition(object control)
        {
            return ((ScrollableControl)control).AutoScrollPosition;
        }

        /// <summary>
        /// Compares both X and Y, so (3, 4) against (3, 5) counts as different.
        /// </summary>
        internal static bool PointsDiffer(Point first, Point second)
        {
            return first != second;
        }

        /// <summary>
        /// The setter takes positive offsets, so restoring a read value of (-50, 0) needs (50, 0);
        /// passing the negative value back scrolls to the origin.
        /// </summary>
        internal static void SetScrollPosition(object control, Point position)
        {
            ((ScrollableControl)control).AutoScrollPosition = position;
        }

        /// <summary>
        /// With performLayout true, pending layout runs at once; with false it waits for the next
        /// layout pass.
        /// </summary>
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        /// <summary>
        /// Only marks the area for repainting; the paint itself happens later unless RepaintControl
        /// forces it.
        /// </summary>
        internal static void InvalidateControl(object control, bool invalidateChildren)
        {
            ((Control)control).Invalidate(invalidateChildren);
        }

        /// <summary>
        /// Control.Update paints the already invalidated region right away, so it has an effect
        /// only after an invalidation.
        /// </summary>
        internal static void RepaintControl(object control)
        {
            ((Control)control).Update();
        }

        /// <summary>
        /// Returns the cursor in screen coordinates, not relative to any control.
        /// </summary>
        internal static Point GetMousePosition()
        {
            return Control.MousePosition;
        }

        /// <summary>
        /// Turns a screen point into coordinates within the control: with the control's client
        /// origin at screen (100, 200), the screen point (130, 250) becomes (30, 50).
        /// </summary>
        internal static Point ToClientPoint(object control, Point point)
        {
            return ((Control)control).PointToClient(point);
        }

        /// <summary>
        /// While capture is on, mouse messages keep going to this control even when the cursor
        /// leaves it.
        /// </summary>
        internal static void SetMouseCapture(object control, bool capture)
        {
            ((Control)control).Capture = capture;
        }

        internal static Size GetClientSize(object control)
        {
            return ((Control)control).ClientSize;
        }

        /// <summary>
        /// Bottom equals Top plus Height, measured in the parent's coordinates.
        /// </summary>
        internal static int GetBottom(object control)
        {
            return ((Control)control).Bottom;
        }

        /// <summary>
        /// Writes the value to the chart's PlotWidth.
        /// </summary>
        internal static void SetLeftMargin(object chart, int value)
        {
            ((SparkChart)chart).PlotWidth = value;
        }

        /// <summary>
        /// Writes the value to the chart's PlotHeight.
        /// </summary>
        internal static void SetTopMargin(object chart, int value)
        {
            ((SparkChart)chart).PlotHeight = value;
        }

        /// <summary>
        /// Measures with GDI text rendering through TextRenderer; a null or empty string measures
        /// as an empty size.
        /// </summary>
        internal static Size MeasureTextSize(object text, object font)
        {
            return TextRenderer.MeasureText((string)text, (Font)font);
        }

        /// <summary>
        /// Returns the stats object's GetTailCount result.
        /// </summary>
        internal static int GetPeakLevel(object stats)
        {
            return ((LatencyStats)stats).GetTailCount();
        }

        /// <summary>
        /// The series must be a jagged long[][] array, otherwise the cast throws.
        /// </summary>
        internal static void SetDataMatrix(object chart, object series)
        {
            ((SparkChart)chart).Series = (long[][])series;
        }

        internal static void SetPlotColor(object chart, Color color)
        {
            ((SparkChart)chart).Color = color;
        }

        internal static void SetDataArray(object chart, object values)
        {
            ((SparkChart)chart).Values = (long[])values;
        }

        internal static void SetColorPalette(object chart, object colors)
        {
            ((SparkChart)chart).SeriesColors = (Color[])colors;
        }

        /// <summary>
        /// Log10(1000) is 3; zero gives negative infinity and negative input gives NaN.
        /// </summary>
        internal static double Log10Value(double value)
        {
            return Math.Log10(value);
        }

        /// <summary>
        /// Forwards one named value with its total and percentage to the main form's WriteEntry.
        /// </summary>
        internal static void WriteEntry(object mainForm, object name, int value, long total, double percent)
        {
            ((MainForm)mainForm).WriteEntry((string)name, value, total, percent);
        }

        /// <summary>
        /// Calls the main form's RefreshState with no arguments.
        /// </summary>
        internal static void FlushEntries(object mainForm)
        {
            ((MainForm)mainForm).RefreshState();
        }

        /// <summary>
        /// Forwards a named start-to-end range with its total and percentage to the main form's
        /// ApplyChange.
        /// </summary>
        internal static void WriteRecord(object mainForm, object name, int start, int end, long total, double percent)
        {
            ((MainForm)mainForm).ApplyChange((string)name, start, end, total, percent);
        }

        /// <summary>
        /// Bitmap.GetPixel throws ArgumentOutOfRangeException when x or y lies outside the bitmap.
        /// </summary>
        internal static Color GetBitmapPixel(object bitmap, int x, int y)
        {
            return ((Bitmap)bitmap).GetPixel(x, y);
        }

        internal static int GetImageWidth(object image)
        {
            return ((System.Drawing.Image)image).Width;
        }

        internal static int GetImageHeight(object image)
        {
            return ((System.Drawing.Image)image).Height;
        }

        internal static void SetName(object stats, object name)
        {
            ((LatencyStats)stats).Name = (string)name;
        }

        internal static void SetBaseColor(object stats, Color color)
        {
            ((LatencyStats)stats).SetTint(color);
        }

        /// <summary>
        /// Passes the array to SetSamples; SetSortedValues uses SetBuffer instead.
        /// </summary>
        internal static void SetValues(object stats, object values)
        {
            ((LatencyStats)stats).SetSamples((long[])values);
        }

        /// <summary>
        /// Stores through SetBuffer, the same member GetBins reads from.
        /// </summary>
        internal static void SetSortedValues(object stats, object values)
        {
            ((LatencyStats)stats).SetBuffer((long[])values);
        }

        internal static void SetTotal(object stats, long total)
        {
            ((LatencyStats)stats).SetTotal(total);
        }

        /// <summary>
        /// Forwards the count to SetLowCount.
        /// </summary>
        internal static void SetBinCount(object stats, int count)
        {
            ((LatencyStats)stats).SetLowCount(count);
        }

        /// <summary>
        /// Forwards the count to SetHighCount.
        /// </summary>
        internal static void SetSampleTotal(object stats, int count)
        {
            ((LatencyStats)stats).SetHighCount(count);
        }

        internal static void SetMinimum(object stats, int value)
        {
            ((LatencyStats)stats).Min = value;
        }

        internal static void SetMaximum(object stats, int value)
        {
            ((LatencyStats)stats).Max = value;
        }

        internal static void SetMean(object stats, double value)
        {
            ((LatencyStats)stats).Mean = value;
        }

        /// <summary>
        /// Sqrt(16) is 4; a negative input gives NaN rather than throwing.
        /// </summary>
        internal static double SquareRoot(double value)
        {
            return Math.Sqrt(value);
        }

        internal static void SetStdDev(object stats, double value)
        {
            ((LatencyStats)stats).StdDev = value;
        }

        internal static void SetMedian(object stats, int value)
        {
            ((LatencyStats)stats).Median = value;
        }

        internal static void SetPercentile1(object stats, int value)
        {
            ((LatencyStats)stats).P1 = value;
        }

        /// <summary>
        /// Forwards the value to SetP5.
        /// </summary>
        internal static void SetQuartileLow(object stats, int value)
        {
            ((LatencyStats)stats).SetP5(value);
        }

        /// <summary>
        /// Forwards the value to SetP95.
        /// </summary>
        internal static void SetQuartileHigh(object stats, int value)
        {
            ((LatencyStats)stats).SetP95(value);
        }

        internal static void SetPercentile99(object stats, int value)
        {
            ((LatencyStats)stats).P99 = value;
        }

        /// <summary>
        /// Forwards the value to SetTailCount, which GetPeakLevel reads back through GetTailCount.
        /// </summary>
        internal static void SetPercentile95(object stats, int value)
        {
            ((LatencyStats)stats).SetTailCount(value);
        }

        internal static void SetSum(object stats, long value)
        {
            ((LatencyStats)stats).SetSum(value);
        }

        /// <summary>
        /// Forwards the value to SetSlowTotal.
        /// </summary>
        internal static void SetSumOfSquares(object stats, long value)
        {
            ((LatencyStats)stats).SetSlowTotal(value);
        }

        /// <summary>
        /// Forwards the value to SetFastTotal.
        /// </summary>
        internal static void SetRange(object stats, long value)
        {
            ((LatencyStats)stats).SetFastTotal(value);
        }

        /// <summary>
        /// Rounds toward positive infinity: 2.1 gives 3 and -2.1 gives -2.
        /// </summary>
        internal static double CeilingValue(double value)
        {
            return Math.Ceiling(value);
        }

        internal static void SetTabOrder(object control, int index)
        {
            ((Control)control).TabIndex = index;
        }

        internal static void SetFormatting(object listControl, bool enabled)
        {
            ((ListControl)listControl).FormattingEnabled = enabled;
        }

        /// <summary>
        /// The values must be an object array; AddRange appends them after any items already
        /// present.
        /// </summary>
        internal static void AddItems(object items, object values)
        {
            ((ComboBox.ObjectCollection)items).AddRange((object[])values);
        }

        /// <summary>
        /// Writes the flag to the chart's Selectable property.
        /// </summary>
        internal static void SetAutoSort(object chart, bool selectable)
        {
            ((SparkChart)chart).Selectable = selectable;
        }

        /// <summary>
        /// Subscribes the handler to the chart's SelectionChanged event.
        /// </summary>
        internal static void AddEntry(object chart, object handler)
        {
            ((SparkChart)chart).SelectionChanged += (SparkChart.ChartEventHandler)handler;
        }

        /// <summary>
        /// Goes by the call it makes: the handler is added to the chart's RangeChanged event with
        /// +=.
        /// </summary>
        internal static void RemoveEntry(object chart, object handler)
        {
            ((SparkChart)chart).RangeChanged += (SparkChart.ChartEventHandler)handler;
        }

        internal static void SetAutoScaleSize(object form, Size size)
        {
            ((Form)form).AutoScaleBaseSize = size;
        }

        internal static void SetClientSize(object form, Size size)
        {
            ((Form)form).ClientSize = size;
        }

        /// <summary>
        /// DockAreas is a flag set, so combined values allow docking in several areas.
        /// </summary>
        internal static void SetDockAreas(object content, DockAreas areas)
        {
            ((DockContent)content).DockAreas = areas;
        }

        internal static void SetHideOnClose(object content, bool hide)
        {
            ((DockContent)content).HideOnClose = hide;
        }

        /// <summary>
        /// ResourceManager.GetObject returns null when no resource has that name.
        /// </summary>
        internal static object GetResourceObject(object resources, object name)
        {
            return ((System.Resources.ResourceManager)resources).GetObject((string)name);
        }

        /// <summary>
        /// A null icon passes the cast and is assigned as null.
        /// </summary>
        internal static void SetIcon(object form, object icon)
        {
            ((Form)form).Icon = (Icon)icon;
        }

        internal static void SetMaximizeBox(object form, bool value)
        {
            ((Form)form).MaximizeBox = value;
        }

        internal static void SetMinimizeBox(object form, bool value)
        {
            ((Form)form).MinimizeBox = value;
        }

        internal static void SetControlName(object control, object name)
        {
            ((Control)control).Name = (string)name;
        }

        /// <summary>
        /// ShowHint is the dock state used when the content is shown without an explicit state.
        /// </summary>
        internal static void SetShowHint(object content, DockState state)
        {
            ((DockContent)content).ShowHint = state;
        }

        internal static void SetShowInTaskbar(object form, bool value)
        {
            ((Form)form).ShowInTaskbar = value;
        }

        internal static void SubscribeLoad(object form, object handler)
        {
            ((Form)form).Load += (EventHandler)handler;
        }

        /// <summary>
        /// Returns the descriptor's GetLength result as the tick count.
        /// </summary>
        internal static long GetElapsedTicks(object descriptor)
        {
            return ((ImageDescriptor)descriptor).GetLength();
        }

        /// <summary>
        /// Does the same as SetMouseCapture: it sets Control.Capture.
        /// </summary>
        internal static void SetCaptureEnabled(object control, bool capture)
        {
            ((Control)control).Capture = capture;
        }
    }
}

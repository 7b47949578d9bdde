/*
 * Shows a picked colour as an RGB trio and an HSB trio of readouts on a docked panel, and wraps
 * many WinForms, docking, font, logging and canvas members as static methods that take object
 * arguments. Each trio shows its numbers in one of three modes: the RGB trio follows dockAnchor
 * and the HSB trio follows previousDockAnchor. A click moves one trio to the next mode with
 * NextMode, resets anchorPoint and writes a mode label from GetModeLabel into that trio's readouts
 * until the next value replaces it. SetStates restores both modes from the strings that
 * PrimaryState and SecondaryState return. UpdateDisplay blanks every readout and then makes the
 * swatch panels repaint straight away.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Diagnostics2;
using Localization;
using Resources2;
using Ui.Fonts;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageViewer3
{
    public partial class PreviewDockContent : DockContent {
        #region Display

        /// <summary>
        /// Only forwards to UpdateDisplay, so both names clear the readouts the same way.
        /// </summary>
        private void RefreshAll() {
            UpdateDisplay();
        }

        private void UpdateDisplay() {
            // Each readout is null-checked on its own, so clearing works while some controls are
            // not yet built. dockPanel, greenControl and blueControl are the RGB trio that
            // ShowRgbComponents fills; the next three are the HSB trio.
            if (dockPanel != null)
                SetText(dockPanel, string.Empty);
            if (greenControl != null)
                SetText(greenControl, string.Empty);
            if (blueControl != null)
                SetText(blueControl, string.Empty);
            if (firstKeyLabel != null)
                SetText(firstKeyLabel, string.Empty);
            if (firstMidLabel != null)
                SetText(firstMidLabel, string.Empty);
            if (brightnessControl != null)
                SetText(brightnessControl, string.Empty);
            // firstComponentSink, alphaControl and previewControl are blanked as well, though
            // neither Show method in this file writes to them.
            if (firstComponentSink != null)
                SetText(firstComponentSink, string.Empty);
            if (alphaControl != null)
                SetText(alphaControl, string.Empty);
            if (previewControl != null)
                SetText(previewControl, string.Empty);
            // Runs after the texts are cleared, so the swatch panels repaint with the cleared
            // state now rather than at the next idle paint.
            ReleaseSwatches();
        }

        /// <summary>
        /// Each panel goes through ReleaseResource separately, so a missing or disposed panel does
        /// not stop the others.
        /// </summary>
        private void ReleaseSwatches() {
            ReleaseResource(primarySwatch);
            ReleaseResource(firstRowPanel);
            ReleaseResource(tertiarySwatch);
        }

        /// <summary>
        /// Null or disposed panels are skipped. A panel that has a window and is shown is
        /// invalidated with its children and repainted at once, so new readouts show while the
        /// pointer moves.
        /// </summary>
        private static void ReleaseResource(object resource) {
            if (resource == null || IsResourceDisposed(resource))
                return;
            // IsResourceAttached tests for a window handle and IsResourceOwned tests for
            // visibility. A panel without a handle has nothing to paint, and a hidden one is
            // skipped.
            if (IsResourceAttached(resource) && IsResourceOwned(resource)) {
                // DetachResource invalidates the panel and its children. DisposeResource then
                // calls Update, which paints the invalidated area before returning; the panel
                // itself is never disposed.
                DetachResource(resource, true);
                DisposeResource(resource);
            }
        }

        /// <summary>
        /// Example for R = 128: Byte shows 128, Fraction formats 128 / 255 ≈ 0.502 with format
        /// string 125546, and the remaining mode formats 128 × 100 / 255 ≈ 50.2 with format 124098
        /// and appends string 115902.
        /// </summary>
        private void ShowRgbComponents(Color color) {
            var mode = dockAnchor;
            // Only Fraction and Byte are tested, so every other value, Percent included, takes the
            // last branch.
            if (mode == PanelSide.Fraction) {
                SetText(dockPanel, (color.R / 255d).ToString((string)LookupString(125546)));
                SetText(greenControl, (color.G / 255d).ToString((string)LookupString(125546)));
                SetText(blueControl, (color.B / 255d).ToString((string)LookupString(125546)));
            }
            else if (mode == PanelSide.Byte) {
                SetText(dockPanel, color.R.ToString());
                SetText(greenControl, color.G.ToString());
                SetText(blueControl, color.B.ToString());
            }
            else {
                SetText(dockPanel, string.Concat((color.R * 100d / 255d).ToString((string)LookupString(124098)), LookupString(115902)));
                SetText(greenControl, string.Concat((color.G * 100d / 255d).ToString((string)LookupString(124098)), LookupString(115902)));
                SetText(blueControl, string.Concat((color.B * 100d / 255d).ToString((string)LookupString(124098)), LookupString(115902)));
            }
        }

        private void ShowHsbComponents(Color color) {
            // GetHue returns degrees from 0 to 360, so dividing by 360 puts hue on the same 0 to 1
            // scale that GetSaturation and GetBrightness already use. Each branch then rescales
            // all three alike.
            var hue = color.GetHue() / 360f;
            var saturation = color.GetSaturation();
            // GetBrightness averages the largest and smallest channels, so pure red (255, 0, 0)
            // gives 0.5 here, not 1.
            var brightness = color.GetBrightness();
            var mode = previousDockAnchor;
            if (mode == PanelSide.Fraction) {
                SetText(firstKeyLabel, hue.ToString((string)LookupString(125546)));
                SetText(firstMidLabel, saturation.ToString((string)LookupString(125546)));
                SetText(brightnessControl, brightness.ToString((string)LookupString(125546)));
            }
            else if (mode == PanelSide.Byte) {
                // Byte mode multiplies the 0 to 1 values by 255 and keeps a float, formatted with
                // string 177268. For example, hue 180° becomes 0.5 × 255 = 127.5 before
                // formatting.
                SetText(firstKeyLabel, (hue * 255f).ToString((string)LookupString(177268)));
                SetText(firstMidLabel, (saturation * 255f).ToString((string)LookupString(177268)));
                SetText(brightnessControl, (brightness * 255f).ToString((string)LookupString(177268)));
            }
            else {
                // The last branch turns hue back into degrees (0.5 × 360 = 180) with suffix
                // 177276. Saturation and brightness are multiplied by 100 and get suffix 115902,
                // the same suffix the RGB percent readouts use.
                SetText(firstKeyLabel, string.Concat((hue * 360f).ToString((string)LookupString(124098)), LookupString(177276)));
                SetText(firstMidLabel, string.Concat((saturation * 100f).ToString((string)LookupString(124098)), LookupString(115902)));
                SetText(brightnessControl, string.Concat((brightness * 100f).ToString((string)LookupString(124098)), LookupString(115902)));
            }
        }

        #endregion

        #region Mode handling

        private void OnPickerClick(object sender, EventArgs e) {
            // NextMode cycles Percent, then Fraction, then Byte, then Percent again.
            dockAnchor = NextMode(dockAnchor);
            // Setting both coordinates to int.MinValue makes a later comparison against an
            // ordinary pointer position find them different.
            anchorPoint = new Point(int.MinValue, int.MinValue);
            // Writes only the mode label into the RGB readouts; numbers appear again when
            // ShowRgbComponents runs.
            ApplyPrimary();
        }

        /// <summary>
        /// Same steps as OnPickerClick, but for the HSB trio, whose mode is held in
        /// previousDockAnchor.
        /// </summary>
        private void OnSecondaryClick(object sender, EventArgs e) {
            previousDockAnchor = NextMode(previousDockAnchor);
            anchorPoint = new Point(int.MinValue, int.MinValue);
            ApplySecondary();
        }

        /// <summary>
        /// An empty or unreadable primary string falls back to Byte, and an unreadable secondary
        /// string to Percent. Both sets of labels are rewritten after the modes are set.
        /// </summary>
        public void SetStates(string primary, string secondary) {
            dockAnchor = ParseMode(primary, PanelSide.Byte);
            previousDockAnchor = ParseMode(secondary, PanelSide.Percent);
            anchorPoint = new Point(int.MinValue, int.MinValue);
            ApplyPrimary();
            ApplySecondary();
        }

        /// <summary>
        /// Returns the enum name, such as "Fraction", which ParseMode reads back ignoring case.
        /// </summary>
        public string PrimaryState {
            get { return dockAnchor.ToString(); }
        }

        public string SecondaryState {
            get { return previousDockAnchor.ToString(); }
        }

        private void ApplyPrimary() {
            var label = GetModeLabel(dockAnchor, false, false);
            SetText(dockPanel, label);
            SetText(greenControl, label);
            SetText(blueControl, label);
        }

        private void ApplySecondary() {
            // Only the hue readout asks for the hue label. In the last mode hue shows degrees
            // while saturation and brightness show percentages, so their labels can differ.
            SetText(firstKeyLabel, GetModeLabel(previousDockAnchor, true, true));
            SetText(firstMidLabel, GetModeLabel(previousDockAnchor, true, false));
            SetText(brightnessControl, GetModeLabel(previousDockAnchor, true, false));
        }

        /// <summary>
        /// Fraction and Byte return one label for both trios. The flags matter only in the
        /// remaining mode, where only isHsb and isHue together select string 177322 and every other
        /// readout gets 177306. ApplyPrimary passes false, false, so the RGB trio gets 177306 in
        /// that mode.
        /// </summary>
        private static string GetModeLabel(PanelSide mode, bool isHsb, bool isHue) {
            if (mode == PanelSide.Fraction)
                return (string)LookupString(177282);
            if (mode == PanelSide.Byte)
                return (string)LookupString(177292);
            if (isHsb && isHue)
                return (string)LookupString(177322);
            return (string)LookupString(177306);
        }

        /// <summary>
        /// Any value other than Percent and Fraction, Byte included, wraps to Percent.
        /// </summary>
        private PanelSide NextMode(PanelSide mode) {
            if (mode == PanelSide.Percent)
                return PanelSide.Fraction;
            if (mode == PanelSide.Fraction)
                return PanelSide.Byte;
            return PanelSide.Percent;
        }

        /// <summary>
        /// value must be null or a string; any other type throws InvalidCastException at the cast.
        /// Names are matched ignoring case; if that fails, the text is read as an integer that must
        /// be a defined PanelSide value. Every other input returns fallback.
        /// </summary>
        private static PanelSide ParseMode(object value, PanelSide fallback) {
            if (string.IsNullOrWhiteSpace((string)value))
                return fallback;
            PanelSide parsed;
            if (Enum.TryParse<PanelSide>((string)value, true, out parsed))
                return parsed;
            int number;
            if (!int.TryParse((string)value, out number))
                return fallback;
            if (!Enum.IsDefined(typeof(PanelSide), number))
                return fallback;
            return (PanelSide)number;
        }

        /// <summary>
        /// Copies a two-dimensional array into a new int[rows, columns], so later changes to the
        /// source do not reach the result; null returns null. A one-dimensional array throws at
        /// GetLength(1). Array.Copy walks both arrays in row-major order, so a 3 × 4 source copies
        /// 12 items into the same [row, column] places. Its elements must be storable as int.
        /// </summary>
        private static int[,] ParseGrid(object value) {
            if (value == null)
                return null;
            var source = (Array)value;
            var rows = source.GetLength(0);
            var columns = source.GetLength(1);
            var result = new int[rows, columns];
            Array.Copy(source, result, source.Length);
            return result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Calls Bootstrapper.Initialize and does nothing else.
        /// </summary>
        internal static void ResetCache() {
            Bootstrapper.Initialize();
        }

        /// <summary>
        /// Returns object, and callers cast the result to string, so a non-string entry throws at
        /// their cast.
        /// </summary>
        internal static object LookupString(int id) {
            return ResourceStrings.GetString(id);
        }

        internal static object ResolveValue(object value) {
            return CultureSettings.ResolveCultureName(value);
        }

        /// <summary>
        /// Like the wrappers below, this casts its arguments. A wrong type throws
        /// InvalidCastException, and a null control throws NullReferenceException when the member
        /// is set.
        /// </summary>
        internal static void SetText(object control, object text) {
            ((Control)control).Text = (string)text;
        }

        internal static void SetName(object control, object name) {
            ((Control)control).Name = (string)name;
        }

        internal static void SetShowHint(object content, DockState state) {
            ((DockContent)content).ShowHint = state;
        }

        internal static void SetDockAreas(object content, DockAreas areas) {
            ((DockContent)content).DockAreas = areas;
        }

        internal static void SetHideOnClose(object content, bool hideOnClose) {
            ((DockContent)content).HideOnClose = hideOnClose;
        }

        /// <summary>
        /// Returns AppFonts.CreateRegularFont(); GetCurrentSettings returns the bold font and
        /// GetMonoRuntime returns AppFonts.Mono.
        /// </summary>
        internal static object GetHost() {
            return AppFonts.CreateRegularFont();
        }

        internal static void SetFont(object control, object font) {
            ((Control)control).Font = (Font)font;
        }

        internal static Color MakeColor(int red, int green, int blue) {
            return Color.FromArgb(red, green, blue);
        }

        internal static void SetBackColor(object control, Color color) {
            ((Control)control).BackColor = color;
        }

        internal static void SetForeColor(object control, Color color) {
            ((Control)control).ForeColor = color;
        }

        internal static void SetClientSize(object form, Size size) {
            ((Form)form).ClientSize = size;
        }

        internal static void SetMinimumSize(object control, Size size) {
            ((Control)control).MinimumSize = size;
        }

        internal static void AddResizeHandler(object control, object handler) {
            ((Control)control).Resize += (EventHandler)handler;
        }

        /// <summary>
        /// GetControlsOf returns the same collection.
        /// </summary>
        internal static object GetControls(object control) {
            return ((Control)control).Controls;
        }

        internal static void AddControl(object controls, object control) {
            ((Control.ControlCollection)controls).Add((Control)control);
        }

        internal static void SetTextAlign(object label, ContentAlignment alignment) {
            ((Label)label).TextAlign = alignment;
        }

        internal static void SetAutoEllipsis(object label, bool autoEllipsis) {
            ((Label)label).AutoEllipsis = autoEllipsis;
        }

        internal static object GetCurrentSettings() {
            return AppFonts.CreateBoldFont();
        }

        internal static object GetMonoRuntime() {
            return AppFonts.Mono;
        }

        internal static void SetDock(object control, DockStyle dock) {
            ((Control)control).Dock = dock;
        }

        internal static void SetMargin(object control, Padding margin) {
            ((Control)control).Margin = margin;
        }

        internal static void SetColumnCount(object panel, int count) {
            ((TableLayoutPanel)panel).ColumnCount = count;
        }

        internal static void SetRowCount(object panel, int count) {
            ((TableLayoutPanel)panel).RowCount = count;
        }

        internal static object GetColumnStyles(object panel) {
            return ((TableLayoutPanel)panel).ColumnStyles;
        }

        /// <summary>
        /// Returns the index at which the style was added; AddRowStyle does the same for rows.
        /// </summary>
        internal static int AddColumnStyle(object styles, object style) {
            return ((TableLayoutColumnStyleCollection)styles).Add((ColumnStyle)style);
        }

        internal static object GetRowStyles(object panel) {
            return ((TableLayoutPanel)panel).RowStyles;
        }

        internal static int AddRowStyle(object styles, object style) {
            return ((TableLayoutRowStyleCollection)styles).Add((RowStyle)style);
        }

        internal static object GetTableControls(object panel) {
            return ((TableLayoutPanel)panel).Controls;
        }

        /// <summary>
        /// Places the control in the cell given by column first, then row.
        /// </summary>
        internal static void AddTableControl(object controls, object control, int column, int row) {
            ((TableLayoutControlCollection)controls).Add((Control)control, column, row);
        }

        internal static Color GetBackColor(object control) {
            return ((Control)control).BackColor;
        }

        /// <summary>
        /// Returns a plain IEnumerator that callers step with MoveNextItem and read with
        /// GetCurrent. MoveNextItem must be called first, because Current has no element before the
        /// first move.
        /// </summary>
        internal static object GetArrangedEnumerator(object collection) {
            return ((ArrangedElementCollection)collection).GetEnumerator();
        }

        internal static object GetCurrent(object enumerator) {
            return ((IEnumerator)enumerator).Current;
        }

        internal static Color GetTransparentColor() {
            return Color.Transparent;
        }

        internal static bool MoveNextItem(object enumerator) {
            return ((IEnumerator)enumerator).MoveNext();
        }

        /// <summary>
        /// An item that is not IDisposable throws InvalidCastException here.
        /// </summary>
        internal static void DisposeItem(object item) {
            ((IDisposable)item).Dispose();
        }

        internal static void AddClickHandler(object control, object handler) {
            ((Control)control).Click += (EventHandler)handler;
        }

        internal static object GetHandCursor() {
            return Cursors.Hand;
        }

        internal static void SetCursor(object control, object cursor) {
            ((Control)control).Cursor = (Cursor)cursor;
        }

        internal static object GetControlsOf(object control) {
            return ((Control)control).Controls;
        }

        internal static void AddMouseEnterHandler(object control, object handler) {
            ((Control)control).MouseEnter += (EventHandler)handler;
        }

        /// <summary>
        /// Returns whatever HostContent() on the main form gives back.
        /// </summary>
        internal static object GetActiveDocument(object host) {
            return ((App.Docking4.MainForm)host).HostContent();
        }

        /// <summary>
        /// Reports the main form's IsActivating().
        /// </summary>
        internal static bool IsHostClosing(object host) {
            return ((App.Docking4.MainForm)host).IsActivating();
        }

        /// <summary>
        /// Reports the main form's HasHiddenExtent().
        /// </summary>
        internal static bool IsHostBusy(object host) {
            return ((App.Docking4.MainForm)host).HasHiddenExtent();
        }

        internal static int MaxOf(int first, int second) {
            return Math.Max(first, second);
        }

        internal static int MinOf(int first, int second) {
            return Math.Min(first, second);
        }

        internal static Size GetClientSize(object control) {
            return ((Control)control).ClientSize;
        }

        internal static int GetBottom(object control) {
            return ((Control)control).Bottom;
        }

        internal static void SetControlBounds(object control, int x, int y, int width, int height) {
            ((Control)control).SetBounds(x, y, width, height);
        }

        /// <summary>
        /// Together with IsControlHandleCreated, lets a caller check the control before PostToUi,
        /// because BeginInvoke needs a created handle.
        /// </summary>
        internal static bool IsControlDisposed(object control) {
            return ((Control)control).IsDisposed;
        }

        internal static bool IsControlHandleCreated(object control) {
            return ((Control)control).IsHandleCreated;
        }

        /// <summary>
        /// True when called from a thread other than the one that owns the control's handle.
        /// </summary>
        internal static bool IsInvokeRequired(object control) {
            return ((Control)control).InvokeRequired;
        }

        /// <summary>
        /// Queues the delegate on the control's UI thread and returns without waiting. No arguments
        /// are passed, so the delegate must take none.
        /// </summary>
        internal static void PostToUi(object control, object method) {
            ((Control)control).BeginInvoke((Delegate)method);
        }

        /// <summary>
        /// Points are equal only when both X and Y match.
        /// </summary>
        internal static bool PointsEqual(Point first, Point second) {
            return first == second;
        }

        internal static Point GetPosition(object args) {
            return ((DockingEvents.PositionEventArgs)args).Location;
        }

        /// <summary>
        /// Raw Stopwatch ticks; divide a difference by Stopwatch.Frequency to get seconds. Trace
        /// timing uses GetTraceTimestamp instead.
        /// </summary>
        internal static long GetTimestamp() {
            return System.Diagnostics.Stopwatch.GetTimestamp();
        }

        internal static void CopyBuffer(object source, int sourceIndex, object target, int targetIndex, int length) {
            // Throws if either index plus length runs past its array.
            Array.Copy((Array)source, sourceIndex, (Array)target, targetIndex, length);
        }

        internal static int GetFrameIndex(object buffer) {
            return ((App.Reporting2.ImageBuffer)buffer).GetFrameIndex();
        }

        internal static hp.ImageKind GetImageKind(object buffer) {
            return ((App.Reporting2.ImageBuffer)buffer).Kind;
        }

        // The document: its refresh requests, its state and its image.

        internal static void AddTickHandler(object pane, object handler) {
            ((App.Docking3.ImageDockContent)pane).AddResized((EventHandler)handler);
        }

        /// <summary>
        /// Pairs with AddTickHandler; both use the pane's resize subscription methods.
        /// </summary>
        internal static void RemoveTickHandler(object pane, object handler) {
            ((App.Docking3.ImageDockContent)pane).RemoveResized((EventHandler)handler);
        }

        /// <summary>
        /// Reports the pane's IsUpdateSuspended().
        /// </summary>
        internal static bool IsPaneSuspended(object pane) {
            return ((App.Docking3.ImageDockContent)pane).IsUpdateSuspended();
        }

        /// <summary>
        /// Reports the pane's IsEngaged().
        /// </summary>
        internal static bool IsPaneLoaded(object pane) {
            return ((App.Docking3.ImageDockContent)pane).IsEngaged();
        }

        /// <summary>
        /// Reports the pane's IsRunning().
        /// </summary>
        internal static bool IsPaneStreaming(object pane) {
            return ((App.Docking3.ImageDockContent)pane).IsRunning();
        }

        /// <summary>
        /// Returns Source3, which IsSessionActive casts to Rendering2.AnimationPlayer.
        /// </summary>
        internal static object GetPaneSession(object pane) {
            return ((App.Docking3.ImageDockContent)pane).Source3;
        }

        internal static bool IsSessionActive(object session) {
            return ((Rendering2.AnimationPlayer)session).IsRunning();
        }

        /// <summary>
        /// GetPaneLayout returns the same SourceImage.
        /// </summary>
        internal static object GetPaneImage(object pane) {
            return ((App.Docking3.ImageDockContent)pane).SourceImage;
        }

        internal static object GetPaneLayout(object pane) {
            return ((App.Docking3.ImageDockContent)pane).SourceImage;
        }

        /// <summary>
        /// The pane's client area, whereas GetImageSize returns the pane's PreferredSize().
        /// </summary>
        internal static Size GetPaneSize(object pane) {
            return ((Control)pane).ClientSize;
        }

        internal static Size GetImageSize(object pane) {
            return ((App.Docking3.ImageDockContent)pane).PreferredSize();
        }

        // The thumbnail canvas.

        internal static void AttachImage(object element, object pane) {
            ((ImageCanvas)element).Document = (App.Docking3.ImageDockContent)pane;
        }

        /// <summary>
        /// ClearElement, ResetElement and ResetElementHover all call the same ResetView.
        /// </summary>
        internal static void ClearElement(object element) {
            ((ImageCanvas)element).ResetView();
        }

        internal static void ResetElement(object element) {
            ((ImageCanvas)element).ResetView();
        }

        internal static void ResetElementHover(object element) {
            ((ImageCanvas)element).ResetView();
        }

        /// <summary>
        /// Calls InvalidateSelection on the canvas.
        /// </summary>
        internal static void RenderElement(object element) {
            ((ImageCanvas)element).InvalidateSelection();
        }

        /// <summary>
        /// The bounds stay set until EndElementDrag clears them.
        /// </summary>
        internal static void SetElementDragBounds(object element, RectangleF bounds) {
            ((ImageCanvas)element).SetPreviewBounds(bounds);
        }

        internal static void EndElementDrag(object element) {
            ((ImageCanvas)element).ClearPreviewBounds();
        }

        internal static void ShowImage(object element, object pane, object buffer) {
            ((ImageCanvas)element).Refresh((App.Docking3.ImageDockContent)pane, (App.Reporting2.ImageBuffer)buffer);
        }

        /// <summary>
        /// Passes back TryEnqueueUnsized's result; TryShowCachedFrame adds a frame index and uses
        /// the sized variant.
        /// </summary>
        internal static bool TryShowCached(object element, object pane, bool cached) {
            return ((ImageCanvas)element).TryEnqueueUnsized((App.Docking3.ImageDockContent)pane, cached);
        }

        internal static bool TryShowCachedFrame(object element, object pane, int frameIndex, bool cached) {
            return ((ImageCanvas)element).TryEnqueueSized((App.Docking3.ImageDockContent)pane, frameIndex, cached);
        }

        /// <summary>
        /// pixels must be byte[], matrix an int[,] such as ParseGrid returns, and adjustments an
        /// ImageAdjustments. QueuePreview takes frameIndex after stride, not before width.
        /// </summary>
        internal static void RenderFrame(object element, object pane, object pixels, int frameIndex, int width, int height, int stride, object matrix, object adjustments) {
            ((ImageCanvas)element).QueuePreview((App.Docking3.ImageDockContent)pane, (byte[])pixels, width, height, stride, frameIndex, (int[,])matrix, (ImageProcessing.ImageAdjustments)adjustments);
        }

        // Trace lines, written only while the log is on.

        internal static bool IsTraceEnabled() {
            return App.Diagnostics.LogWriter.GetIsEnabled();
        }

        internal static long GetTraceTimestamp() {
            // Ticks come from LogWriter and are meant for GetElapsedMilliseconds.
            return App.Diagnostics.LogWriter.StartStopwatchTicks();
        }

        internal static double GetElapsedMilliseconds(long started) {
            return App.Diagnostics.LogWriter.ElapsedMillisecondsSince(started);
        }

        /// <summary>
        /// Returns LogWriter's formatting of the milliseconds, not the boxed double.
        /// </summary>
        internal static object BoxValue(double milliseconds) {
            return App.Diagnostics.LogWriter.FormatMilliseconds(milliseconds);
        }

        /// <summary>
        /// string.Concat turns a null argument into an empty string.
        /// </summary>
        internal static object ConcatText(object first, object second) {
            return string.Concat(first, second);
        }

        /// <summary>
        /// A placeholder above {2} in format throws FormatException.
        /// </summary>
        internal static object FormatTrace(object format, object first, object second, object third) {
            return string.Format((string)format, first, second, third);
        }

        /// <summary>
        /// args must be an object[], with one element per placeholder.
        /// </summary>
        internal static object FormatTraceArgs(object format, object args) {
            return string.Format((string)format, (object[])args);
        }

        internal static void WriteTrace(object entry) {
            App.Diagnostics.LogWriter.WriteLogEntry(entry);
        }

        // Readout panels: repainted at once after new values.

        internal static bool IsResourceDisposed(object resource) {
            return ((Control)resource).IsDisposed;
        }

        /// <summary>
        /// Tests whether the control has a window handle.
        /// </summary>
        internal static bool IsResourceAttached(object resource) {
            return ((Control)resource).IsHandleCreated;
        }

        /// <summary>
        /// Tests the control's Visible property.
        /// </summary>
        internal static bool IsResourceOwned(object resource) {
            return ((Control)resource).Visible;
        }

        /// <summary>
        /// Marks the control, and its children when the flag is true, for repainting.
        /// </summary>
        internal static void DetachResource(object resource, bool children) {
            ((Control)resource).Invalidate(children);
        }

        /// <summary>
        /// Calls Update, which paints pending invalid areas synchronously.
        /// </summary>
        internal static void DisposeResource(object resource) {
            ((Control)resource).Update();
        }

        #endregion
    }
}

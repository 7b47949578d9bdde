using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using System.Drawing.Drawing2D;
using Diagnostics2;
using Ui.Fonts;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        internal static void AttachToHost(object panel) { Bootstrapper.agzk(); }

        internal static void PrepareControl(object control) { Bootstrapper.agzk(); }

        internal static Control.ControlCollection GetControls(object control) { return ((Control)control).Controls; }

        internal static Control.ControlCollection GetChildControls(object control) { return ((Control)control).Controls; }

        internal static Control.ControlCollection GetOwnControls(object control) { return ((Control)control).Controls; }

        internal static object GetTableControls(object table) { return ((TableLayoutPanel)table).Controls; }

        internal static void AddControl(object controls, object control) { ((Control.ControlCollection)controls).Add((Control)control); }

        internal static void AddChild(object controls, object control) { ((Control.ControlCollection)controls).Add((Control)control); }

        internal static void AddToCollection(object controls, object control) { ((Control.ControlCollection)controls).Add((Control)control); }

        internal static void RemoveControl(object controls, object control) { ((Control.ControlCollection)controls).Remove((Control)control); }

        internal static void ClearCollection(object controls) { ((Control.ControlCollection)controls).Clear(); }

        internal static void ClearControls(object controls) { ((Control.ControlCollection)controls).Clear(); }

        internal static int GetControlCount(object controls) { return ((Control.ControlCollection)controls).Count; }

        internal static object GetControlAt(object controls, int index) { return ((Control.ControlCollection)controls)[index]; }

        /// <summary>
        /// controls must be a TableLayoutPanel's collection, which takes the cell's column and row.
        /// </summary>
        internal static void AddCell(object controls, object control, int column, int row) { ((TableLayoutControlCollection)controls).Add((Control)control, column, row); }

        internal static object GetParentControl(object control) { return ((Control)control).Parent; }

        /// <summary>
        /// This returns Parent, the same as GetParentControl.
        /// </summary>
        internal static object GetHostedControl(object control) { return ((Control)control).Parent; }

        internal static void BringControlToFront(object control) { ((Control)control).BringToFront(); }

        internal static void SuspendControlLayout(object control) { ((Control)control).SuspendLayout(); }

        /// <summary>
        /// This is the same as SuspendControlLayout. Suspensions nest, so each call needs a
        /// matching EndLayout before layout runs again.
        /// </summary>
        internal static void BeginLayout(object control) { ((Control)control).SuspendLayout(); }

        /// <summary>
        /// With performLayout true, pending layout runs at once. With false, it waits for the next
        /// layout request.
        /// </summary>
        internal static void EndLayout(object control, bool performLayout) { ((Control)control).ResumeLayout(performLayout); }

        internal static void SetControlVisible(object control, bool visible) { ((Control)control).Visible = visible; }

        internal static void ShowControl(object control) { ((Control)control).Show(); }

        internal static bool IsControlDisposed(object control) { return ((Control)control).IsDisposed; }

        /// <summary>
        /// Despite the name, this sets TabStop, the same as SetTabStop.
        /// </summary>
        internal static void SetControlFlag(object control, bool value) { ((Control)control).TabStop = value; }

        internal static void SetTabStop(object control, bool value) { ((Control)control).TabStop = value; }

        internal static void SetLocation(object control, Point location) { ((Control)control).Location = location; }

        internal static void SetControlLocation(object control, Point location) { ((Control)control).Location = location; }

        internal static void SetSize(object control, Size size) { ((Control)control).Size = size; }

        internal static void SetControlSize(object control, Size size) { ((Control)control).Size = size; }

        internal static void SetMinimumSize(object control, Size size) { ((Control)control).MinimumSize = size; }

        internal static void SetMaximumSize(object control, Size size) { ((Control)control).MaximumSize = size; }

        internal static void SetWidth(object control, int width) { ((Control)control).Width = width; }

        internal static void SetHeight(object control, int height) { ((Control)control).Height = height; }

        /// <summary>
        /// This sets Height, the same as SetHeight.
        /// </summary>
        internal static void SetExtent(object control, int height) { ((Control)control).Height = height; }

        internal static int GetWidth(object control) { return ((Control)control).Width; }

        internal static int GetControlWidth(object control) { return ((Control)control).Width; }

        internal static int GetControlHeight(object control) { return ((Control)control).Height; }

        /// <summary>
        /// The offset here is the control's Top edge, in its parent's coordinates.
        /// </summary>
        internal static int GetOffset(object control) { return ((Control)control).Top; }

        internal static void SetOffset(object control, int top) { ((Control)control).Top = top; }

        internal static Rectangle GetClientBounds(object control) { return ((Control)control).ClientRectangle; }

        internal static void SetMargin(object control, Padding margin) { ((Control)control).Margin = margin; }

        internal static void SetPadding(object control, Padding padding) { ((Control)control).Padding = padding; }

        internal static void SetDock(object control, DockStyle dock) { ((Control)control).Dock = dock; }

        internal static void SetAnchor(object control, AnchorStyles anchor) { ((Control)control).Anchor = anchor; }

        internal static void SetBackColor(object control, Color color) { ((Control)control).BackColor = color; }

        internal static void SetForeColor(object control, Color color) { ((Control)control).ForeColor = color; }

        internal static Color GetBackColor(object control) { return ((Control)control).BackColor; }

        internal static object GetFont(object control) { return ((Control)control).Font; }

        internal static void SetLabelFont(object label, object font) { ((Control)label).Font = (Font)font; }

        internal static void SetCursor(object control, object cursor) { ((Control)control).Cursor = (Cursor)cursor; }

        /// <summary>
        /// The horizontal split cursor matches the splitter, which OnTabMouseMove lets the user
        /// drag up and down.
        /// </summary>
        internal static object GetPanelCursor() { return Cursors.HSplit; }

        internal static object GetClickCursor() { return Cursors.Hand; }

        internal static object GetControlName(object control) { return ((Control)control).Name; }

        internal static void SetTag(object control, object tag) { ((Control)control).Tag = tag; }

        internal static object GetTag(object control) { return ((Control)control).Tag; }

        internal static void SetAutoSize(object control, bool value) { ((Control)control).AutoSize = value; }

        internal static void SetTextAlign(object label, ContentAlignment alignment) { ((Label)label).TextAlign = alignment; }

        internal static void SetAutoEllipsis(object label, bool value) { ((Label)label).AutoEllipsis = value; }

        internal static void SetFlatStyle(object button, FlatStyle style) { ((ButtonBase)button).FlatStyle = style; }

        internal static object GetFlatAppearance(object button) { return ((ButtonBase)button).FlatAppearance; }

        internal static void SetBorderSize(object appearance, int size) { ((FlatButtonAppearance)appearance).BorderSize = size; }

        internal static void SetMouseOverColor(object appearance, Color color) { ((FlatButtonAppearance)appearance).MouseOverBackColor = color; }

        internal static void SetMouseDownColor(object appearance, Color color) { ((FlatButtonAppearance)appearance).MouseDownBackColor = color; }

        internal static void SetUseVisualStyleBackColor(object button, bool value) { ((ButtonBase)button).UseVisualStyleBackColor = value; }

        internal static void SetToolTipText(object toolTip, object control, object text) { ((ToolTip)toolTip).SetToolTip((Control)control, (string)text); }

        internal static void SetColumnCount(object table, int count) { ((TableLayoutPanel)table).ColumnCount = count; }

        internal static void SetRowCount(object table, int count) { ((TableLayoutPanel)table).RowCount = count; }

        internal static object GetColumnStyles(object table) { return ((TableLayoutPanel)table).ColumnStyles; }

        internal static object GetRowStyles(object table) { return ((TableLayoutPanel)table).RowStyles; }

        internal static void AddColumnStyle(object styles, object style) { ((TableLayoutColumnStyleCollection)styles).Add((ColumnStyle)style); }

        internal static void AddRowStyle(object styles, object style) { ((TableLayoutRowStyleCollection)styles).Add((RowStyle)style); }

        internal static void AddClickHandler(object control, object handler) { ((Control)control).Click += (EventHandler)handler; }

        internal static void AddPaintHandler(object control, object handler) { ((Control)control).Paint += (PaintEventHandler)handler; }

        internal static void AddMouseDownHandler(object control, object handler) { ((Control)control).MouseDown += (MouseEventHandler)handler; }

        internal static void AddMouseMoveHandler(object control, object handler) { ((Control)control).MouseMove += (MouseEventHandler)handler; }

        internal static void AddMouseUpHandler(object control, object handler) { ((Control)control).MouseUp += (MouseEventHandler)handler; }

        /// <summary>
        /// Despite the name, the handler is added to MouseEnter, not VisibleChanged.
        /// </summary>
        internal static void AddVisibleChangedHandler(object control, object handler) { ((Control)control).MouseEnter += (EventHandler)handler; }

        /// <summary>
        /// Despite the name, the handler is added to MouseLeave, not EnabledChanged.
        /// </summary>
        internal static void AddEnabledChangedHandler(object control, object handler) { ((Control)control).MouseLeave += (EventHandler)handler; }

        internal static int GetSelectedIndex(object comboBox) { return ((ComboBox)comboBox).SelectedIndex; }

        internal static int GetComboSelectedIndex(object comboBox) { return GetSelectedIndex(comboBox); }

        internal static object GetSelectedItem(object comboBox) { return ((ComboBox)comboBox).SelectedItem; }

        internal static object GetItemAt(object items, int index) { return ((ComboBox.ObjectCollection)items)[index]; }

        internal static object GetComboItemAt(object items, int index) { return GetItemAt(items, index); }

        /// <summary>
        /// string.Equals is ordinal and case-sensitive. Two nulls are equal, and a null never
        /// equals a string. Arguments that are not strings throw InvalidCastException.
        /// </summary>
        internal static bool TextEquals(object first, object second) { return string.Equals((string)first, (string)second); }

        internal static bool AreEqual(object first, object second) { return TextEquals(first, second); }

        internal static bool MatchesKey(object first, object second) { return TextEquals(first, second); }

        internal static bool StringsEqual(object first, object second) { return TextEquals(first, second); }

        /// <summary>
        /// string.Replace throws when oldValue is null or empty. A null newValue removes every
        /// match.
        /// </summary>
        internal static object ReplaceText(object text, object oldValue, object newValue) { return ((string)text).Replace((string)oldValue, (string)newValue); }

        /// <summary>
        /// Null parts are joined as empty strings, and JoinText does the same.
        /// </summary>
        internal static object ConcatText(object first, object second, object third) { return string.Concat((string)first, (string)second, (string)third); }

        internal static object JoinText(object first, object second, object third) { return string.Concat((string)first, (string)second, (string)third); }

        internal static string LookupResource(int id) { return LookupString(id); }

        /// <summary>
        /// Alpha is always 255. Each component must be between 0 and 255, or Color.FromArgb throws
        /// ArgumentException. The two methods below behave the same.
        /// </summary>
        internal static Color MakeColor(int red, int green, int blue) { return Color.FromArgb(red, green, blue); }

        internal static Color ColorFromRgb(int red, int green, int blue) { return Color.FromArgb(red, green, blue); }

        internal static Color ColorFromArgb(int red, int green, int blue) { return Color.FromArgb(red, green, blue); }

        internal static int MaxOfInt(int first, int second) { return Math.Max(first, second); }

        internal static object GetButtonFont() { return AppFonts.CreateSmallFont(); }

        internal static object GetLabelFont() { return AppFonts.CreateRegularFont(); }

        internal static object GetStatisticsFont() { return AppFonts.CreateRegularFont(); }

        internal static Point GetLocation(object args) { return ((DockingEvents.PositionEventArgs)args).Location; }

        /// <summary>
        /// Every item must implement IDisposable. A null item, or an item whose Dispose throws,
        /// stops the loop and leaves the rest undisposed.
        /// </summary>
        internal static void DisposeAll(object disposables)
        {
            foreach (object item in (IEnumerable)disposables)
            {
                ((IDisposable)item).Dispose();
            }
        }

        internal static object GetActiveDocument(object dockPanel) { return ((DockPanel)dockPanel).ActiveDocument; }

        internal static object GetActiveDockDocument(object dockPanel) { return GetActiveDocument(dockPanel); }

        internal static bool ShouldIgnoreTarget(object form) { return ((MainForm)form).IsActivating(); }

        internal static bool IsFormActivating(object form) { return ShouldIgnoreTarget(form); }

        internal static void AddChangeHandler(object document, object handler) { ((ImageDockContent)document).AddStateChanged((ImageDockContent.ChangeHandler)handler); }

        internal static void RemoveChangeHandler(object document, object handler) { ((ImageDockContent)document).RemoveStateChanged((ImageDockContent.ChangeHandler)handler); }

        internal static void HookChangeHandler(object document, object handler) { AddChangeHandler(document, handler); }

        internal static void UnhookChangeHandler(object document, object handler) { RemoveChangeHandler(document, handler); }

        /// <summary>
        /// Ready means IsEngaged, the same test as IsLoaded. Locked means IsRunning.
        /// </summary>
        internal static bool IsElementReady(object document) { return ((ImageDockContent)document).IsEngaged(); }

        internal static bool IsElementLocked(object document) { return ((ImageDockContent)document).IsRunning(); }

        internal static object GetParentElement(object document) { return ((ImageDockContent)document).Source3; }

        internal static bool IsParentActive(object player) { return ((Rendering2.AnimationPlayer)player).IsRunning(); }

        internal static void RefreshHeader(object overlay) { ((Control)overlay).Invalidate(); }

        /// <summary>
        /// The mask is indexed row first, then column. An index outside the array throws
        /// IndexOutOfRangeException, and the next two methods do the same.
        /// </summary>
        internal static void SetMaskCell(object mask, int row, int column, byte value) { ((byte[,])mask)[row, column] = value; }

        internal static void SetMaskPixel(object mask, int row, int column, byte value) { ((byte[,])mask)[row, column] = value; }

        internal static void SetMaskValue(object mask, int row, int column, byte value) { ((byte[,])mask)[row, column] = value; }

        internal static void InvalidateControl(object control) { ((Control)control).Invalidate(); }

        private void SetControlEnabled(object control, bool enabled) { ((Control)control).Enabled = enabled; }

        /// <summary>The buttons of the two-way toggle strip are drawn from MatchesButtonState, so
        /// a repaint shows the current state.</summary>
        private void RefreshButtons()
        {
            // ButtonPanel is null until the strip has been built, and calls before that do
            // nothing.
            if (ButtonPanel == null) return;
            foreach (Control control in GetChildControls(ButtonPanel))
            {
                control.Invalidate();
            }
        }

        /// <summary>The label beside the channel list is the link that exports the histogram:
        /// its whole text is the link, set again whenever the text changes.</summary>
        private void ConfigureLabel(Label label, string text)
        {
            LinkLabel link = label as LinkLabel;
            // A label that is not a LinkLabel is left as it is.
            if (link == null) return;
            // A null text gives an empty link area.
            link.LinkArea = new LinkArea(0, text == null ? 0 : text.Length);
            // Removing before adding keeps exactly one subscription however often this runs.
            // Removing a handler that is not attached does nothing.
            link.LinkClicked -= ExportLookupTables;
            link.LinkClicked += ExportLookupTables;
        }

        private bool ItemsDiffer(object comboBox, System.Collections.Generic.List<string> items)
        {
            // The counts are compared first, so the loop never reads past the end of either list.
            // The texts are then compared in order, ordinally, using ToString of each combo item.
            if (GetItemCount(GetComboItems(comboBox)) != items.Count) return true;
            for (int index = 0; index < items.Count; index++)
            {
                if (!TextEquals(GetItemAt(GetComboItems(comboBox), index).ToString(), items[index])) return true;
            }
            return false;
        }

        internal static void ClearGraphics(object graphics, Color color) { ((Graphics)graphics).Clear(color); }

        internal static void ClearComboItems(object items) { ((ComboBox.ObjectCollection)items).Clear(); }

        internal static void AddComboItem(object items, object item) { ((ComboBox.ObjectCollection)items).Add(item); }

        private string ResolveSummaryText() { return LocalizeTooltip(LookupString(176004)); }

        /// <summary>The RGB and HSB readouts, the navigator and the splitter under them.</summary>
        private void InitializeLayout() { BuildLayout(); }

        /// <summary>The footer tables follow the readout box after its splitter was dragged.</summary>
        private void ResetDockControls() { LayoutControls2(); }

        /// <summary>Height of everything above the charts: the three selector rows, the item
        /// strip, the readout box (its height is dragged with the splitter) and the splitter.</summary>
        private int MeasureContentHeight(int width) { return 100 + currentWidth + 4; }

        /// <summary>Places the item strip, the readout box and its splitter across the content
        /// width and returns the bottom of the splitter.</summary>
        private int ComputeLayoutSize(int padding, int width)
        {
            // The strip sits at x 70 and y 80 and is 18 high, so it ends above the box at 100. Its
            // width is width - 64 but never below 16: width 300 gives 236, and width 50 gives 16.
            if (ItemTree != null) SetControlBounds(ItemTree, 70, 80, MaxOf(16, width - 64), 18);
            if (ContentHost != null) SetControlBounds(ContentHost, padding, 100, width, currentWidth);
            // The splitter sits directly under the box, so a change to currentWidth moves it too.
            if (ContentPanel != null) SetControlBounds(ContentPanel, padding, 100 + currentWidth, width, 4);
            LayoutControls2();
            return MeasureContentHeight(width);
        }

        /// <summary>A press on the splitter under the readout box starts resizing the box.</summary>
        private void OnTabMouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a resize.
            if (e.Button != MouseButtons.Left) return;
            IsDragging = true;
            // columnCount keeps the press Y, and rowCount keeps the box height at that moment.
            // OnTabMouseMove measures the drag from these two values.
            columnCount = ToClientPoint(this, GetMousePosition()).Y;
            rowCount = currentWidth;
            // Capturing the mouse on the splitter keeps move events arriving after the cursor
            // leaves it.
            SetMouseCapture(ContentPanel, true);
        }

        /// <summary>The box follows the drag from the press point, between 212 and 600 pixels.</summary>
        private void OnTabMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsDragging) return;
            // The cursor is read in this control's client coordinates rather than from e, whose
            // coordinates would follow the sender as it is laid out again. The new height is the
            // start height plus the Y moved since the press, clamped to 212..600. Example: start
            // 250, press 300 and cursor now at 340 give 290. Dragging 100 up from 250 gives 150,
            // clamped to 212.
            currentWidth = MaxOf(212, MinOf(600, rowCount + ToClientPoint(this, GetMousePosition()).Y - columnCount));
            // The layout runs on every move, so the box and splitter follow the drag live.
            LayoutControls();
        }

        /// <summary>The series panel: every channel of the current source as its own histogram;
        /// hovering reports the bin and dragging reports the range, as on the charts.</summary>
        private void SetUpTracker()
        {
            ExportWorker worker = new ExportWorker();
            // The series panel starts hidden.
            SetControlVisible(worker, false);
            // Hover reports go to ShowSeriesBin and range reports go to ShowSeriesRange.
            worker.AddProgressChanged(ShowSeriesBin);
            worker.AddFinished(ShowSeriesRange);
            AddControl(GetChildControls(this), worker);
            SeriesPanel = worker;
        }

        private void ShowSeriesBin(object sender, ProgressEventArgs e)
        {
            // A negative step means no bin is hovered, so the three readouts are cleared and the
            // log is flushed.
            if (e.CurrentStep < 0)
            {
                SetControlText(AltRowOneValue, string.Empty);
                SetControlText(AltRowTwoValue, string.Empty);
                SetControlText(AltRowThreeValue, string.Empty);
                FlushLog();
                return;
            }
            SetControlText(AltRowOneValue, e.CurrentStep.ToString());
            SetControlText(AltRowTwoValue, e.Done.ToString());
            // Percent is formatted with a format string taken from the resources.
            SetControlText(AltRowThreeValue, e.Percent.ToString((string)LookupString(157784)));
            // State must be a string or null, or the cast throws InvalidCastException.
            ReportPercent((string)e.State, e.CurrentStep, e.Done, e.Total);
        }

        private void ShowSeriesRange(object sender, ProgressEventArgs e)
        {
            // The range is shown as StepCount, then a separator from the resources, then Level.
            SetControlText(AltRowOneValue, JoinText(e.StepCount.ToString(), LookupString(175694), e.Level.ToString()));
            SetControlText(AltRowTwoValue, e.Done.ToString());
            SetControlText(AltRowThreeValue, e.Percent.ToString((string)LookupString(157784)));
            ReportRatio((string)e.State, e.StepCount, e.Level, e.Done, e.Total);
        }

        /// <summary>
        /// The sources the active document can give: its own image always, its raw data when
        /// <paramref name="raw"/> and its samples when <paramref name="samples"/>. The last
        /// choice made for the second entry is selected again when it is offered.
        /// </summary>
        public void ReloadSourceItems(bool raw, bool samples)
        {
            // Before the header list exists there is nothing to fill.
            if (Header == null) return;
            // The first entry is always present, so the list is never empty and index 0 is always
            // valid.
            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string> { LookupString(175844) };
            if (raw) items.Add(LookupString(157534));
            if (samples) items.Add(LookupString(175860));
            // If the entries are unchanged, this returns early and keeps the current selection and
            // item buttons.
            if (!ItemsDiffer(Header, items)) return;
            // The flag is raised during the rebuild and restored in finally, so it returns to its
            // earlier value even if filling throws. Restoring the saved value instead of writing
            // false keeps an enclosing rebuild's flag raised.
            bool previous = hasPendingChanges;
            hasPendingChanges = true;
            try
            {
                ClearComboItems(GetComboItems(Header));
                foreach (string item in items) AddComboItem(GetComboItems(Header), item);
                // With one entry the index is 0. When the second entry is the raw one, MaxPageSize
                // is used, otherwise PageIndex. The clamp keeps the index in range: with 2
                // entries, a stored 5 becomes 1 and -1 becomes 0.
                int stored = items.Count < 2 ? 0 : TextEquals(items[1], LookupString(157534)) ? MaxPageSize : PageIndex;
                SetSelectedIndex(Header, MaxOf(0, MinOf(stored, items.Count - 1)));
            }
            finally
            {
                hasPendingChanges = previous;
            }
            // The buttons are rebuilt only after the entries actually changed.
            BuildItemButtons();
        }

        /// <summary>The text of the source entry selected in the header list, or empty.</summary>
        private string GetSelectedText()
        {
            // The result is empty when the list is not built or nothing is selected.
            return Header == null || GetSelectedItem(Header) == null ? string.Empty : GetSelectedItem(Header).ToString();
        }

        /// <summary>The source list shows the raw parts of the document (its mosaic cells).</summary>
        public bool IsAllSelected()
        {
            return TextEquals(GetSelectedText(), LookupString(157534));
        }

        /// <summary>The source list shows the document's own samples (its YUV triples).</summary>
        public bool IsNoneSelected()
        {
            return TextEquals(GetSelectedText(), LookupString(175860));
        }

        private sealed partial class CropOverlay : Control
        {
            internal static void InitializeOverlay(object overlay) { Bootstrapper.agzk(); }

            internal static MouseButtons GetMouseButton(object args) { return ((MouseEventArgs)args).Button; }

            internal static Point GetMouseLocation(object args) { return ((MouseEventArgs)args).Location; }

            internal static int GetMouseX(object args) { return ((MouseEventArgs)args).X; }

            internal static int GetMouseY(object args) { return ((MouseEventArgs)args).Y; }

            /// <summary>
            /// These forward to the protected base handlers, so static helpers can run the default
            /// Control behaviour.
            /// </summary>
            internal static void RaiseMouseMove(object control, object args) { ((CropOverlay)control).MouseMoveBase((MouseEventArgs)args); }

            internal static void RaiseMouseUp(object control, object args) { ((CropOverlay)control).MouseUpBase((MouseEventArgs)args); }

            internal static void RaiseMouseLeave(object control, object args) { ((CropOverlay)control).MouseLeaveBase((EventArgs)args); }

            private void MouseMoveBase(MouseEventArgs e) { base.OnMouseMove(e); }

            private void MouseUpBase(MouseEventArgs e) { base.OnMouseUp(e); }

            private void MouseLeaveBase(EventArgs e) { base.OnMouseLeave(e); }

            /// <summary>
            /// This is a Windows Forms timer. Tick runs on the UI thread, and an interval below 1
            /// throws ArgumentOutOfRangeException.
            /// </summary>
            internal static void SetTimerInterval(object timer, int interval) { ((Timer)timer).Interval = interval; }

            internal static void AddTickHandler(object timer, object handler) { ((Timer)timer).Tick += (EventHandler)handler; }

            internal static bool IsTimerEnabled(object timer) { return ((Timer)timer).Enabled; }

            internal static void StartTimer(object timer) { ((Timer)timer).Start(); }

            internal static void StopTimer(object timer) { ((Timer)timer).Stop(); }

            /// <summary>
            /// Disposing the timer also stops it.
            /// </summary>
            internal static void ReleaseTimer(object timer) { ((Timer)timer).Dispose(); }

            internal static Size GetDocumentSize(object document) { return ((ImageDockContent)document).PreferredSize(); }

            internal static void ScrollDocument(object document, float x, float y) { ((ImageDockContent)document).ScrollBy(x, y); }

            /// <summary>The document draws its own preview when it holds an image.</summary>
            internal static bool HasImageDetails(object document) { return ((ImageDockContent)document).ImageSnapshot != null; }

            /// <summary>
            /// This throws NullReferenceException when the document holds no image, and
            /// HasImageDetails tests for that.
            /// </summary>
            internal static PixelFormat GetPixelFormat(object document) { return ((ImageDockContent)document).ImageSnapshot.PixelFormat; }

            internal static int GetChannelCount(object document)
            {
                PixelFormat format = GetPixelFormat(document);
                // Indexed 8-bit and 16-bit grey formats count as one channel. Every other format
                // counts as three, or four when it has alpha.
                if (format == PixelFormat.Format8bppIndexed || format == PixelFormat.Format16bppGrayScale) return 1;
                return Image.IsAlphaPixelFormat(format) ? 4 : 3;
            }

            /// <summary>
            /// Bits per channel are the pixel's total bits divided by the channel count. Examples:
            /// 24bppRgb gives 24 / 3 = 8, 32bppArgb gives 32 / 4 = 8, 16bppGrayScale gives 16 / 1 =
            /// 16, and 48bppRgb gives 48 / 3 = 16.
            /// </summary>
            internal static int GetBitDepth(object document) { return Image.GetPixelFormatSize(GetPixelFormat(document)) / GetChannelCount(document); }

            internal static object GraphicsFromImage(object image) { return Graphics.FromImage((Image)image); }

            internal static void DrawImageScaled(object graphics, object image, Rectangle bounds) { ((Graphics)graphics).DrawImage((Image)image, bounds); }

            internal static void DrawRectangleAt(object graphics, object pen, int x, int y, int width, int height) { ((Graphics)graphics).DrawRectangle((Pen)pen, x, y, width, height); }

            internal static void DisposeBitmap(object bitmap) { ((Image)bitmap).Dispose(); }

            internal static Size GetBitmapSize(object bitmap) { return ((Image)bitmap).Size; }

            /// <summary>
            /// Two sizes are equal when both width and height match.
            /// </summary>
            internal static bool SizesEqual(Size first, Size second) { return first == second; }

            internal static object ConcatThree(object first, object second, object third) { return string.Concat((string)first, (string)second, (string)third); }

            internal static object ConcatAll(object values) { return string.Concat((string[])values); }
        }

        private sealed partial class ChannelStatistics
        {
            internal static void InitializeFields(object statistics) { Bootstrapper.agzk(); }
        }

        private sealed partial class ProgressEventArgs : EventArgs
        {
            internal static void InitializeFields(object args) { Bootstrapper.agzk(); }
        }

        private sealed partial class ExportWorker : Control
        {
            internal static void InitializeTheme() { Bootstrapper.agzk(); }

            internal static object GetHeaderNames() { return string.Empty; }

            /// <summary>
            /// A null value gives an empty string, never null.
            /// </summary>
            internal static object TrimLabel(object value) { return value == null ? string.Empty : ((string)value).Trim(); }

            private void MouseLeaveBase(EventArgs e) { base.OnMouseLeave(e); }

            /// <summary>Names the worker for accessibility in the current language and repaints it.</summary>
            public void Localize()
            {
                SetAccessibleDescription(this, ResolveValue(LookupResource(270076)));
                InvalidateControl(this);
            }

            /// <summary>Shows these channels, one histogram each, top to bottom.</summary>
            public void SetSeries(System.Collections.Generic.List<ChannelStatistics> items)
            {
                // A null list and null entries are dropped, so series holds only real entries.
                series.Clear();
                if (items != null)
                {
                    foreach (ChannelStatistics item in items)
                    {
                        if (item != null) series.Add(item);
                    }
                }
                // The indexes and the drag flag referred to the old series and could point past
                // the new one, so they are reset.
                highlightIndex = -1;
                hoverIndex = -1;
                pressedIndex = -1;
                hasPendingClose = false;
                InvalidateControl(this);
            }

            /// <summary>
            /// Each channel gets its name and a framed chart below it. One row is drawn as bars,
            /// several rows as overlapping colour bands; in cumulative mode every row is a curve.
            /// The chart under the mouse marks the hovered bin, and a drag shades its range.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = (Graphics)GetPaintGraphics(e);
                ClearGraphics(graphics, GetBackColor(this));
                // The bounds are cleared before the empty check, so an empty series leaves no
                // stale rectangles for hit tests.
                ClearBounds(TabBounds);
                int count = GetTabCount(series);
                if (count == 0) return;
                Size client = GetClientSize(this);
                // The label row is the font height plus 2 pixels.
                int labelHeight = ((Font)GetFont(this)).Height + 2;
                // Each channel gets an equal slice of the height, at least 1 pixel, and leftover
                // pixels stay unused at the bottom. Example: height 301 with 4 channels gives 75
                // each and leaves 1 pixel.
                int slot = Max(1, client.Height / count);
                // The previous smoothing mode is restored in finally, so the caller's graphics
                // state survives an exception while drawing.
                SmoothingMode previousMode = GetSmoothingMode(graphics);
                SetSmoothingMode(graphics, SmoothingMode.AntiAlias);
                try
                {
                    for (int index = 0; index < count; index++)
                    {
                        ChannelStatistics item = series[index];
                        int top = index * slot;
                        DrawTextLabel(graphics, WrapValue(item.Source), GetFont(this), new Rectangle(2, top, Max(1, client.Width - 4), labelHeight), GetForeColor(this), TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                        // The frame starts below the label and leaves a 4-pixel gap before the
                        // next slice, and it is never smaller than 4 by 4. Example: a slot of 75
                        // with a label height of 17 gives a frame 54 high.
                        Rectangle frame = new Rectangle(2, top + labelHeight, Max(4, client.Width - 4), Max(4, slot - labelHeight - 4));
                        Rectangle chart = GetBoundsCopy(frame);
                        // TabBounds gets one rectangle per series entry, in order, so its index
                        // matches the series index.
                        TabBounds.Add(chart);
                        using (SolidBrush background = new SolidBrush(DarkTone))
                        {
                            FillRect(graphics, background, frame);
                        }
                        DrawChannels(graphics, chart, item);
                        // The bin marker shows only on the hovered chart, only while a bin is
                        // pressed, and not while a range is shaded.
                        if (index == hoverIndex && pressedIndex >= 0 && !hasPendingClose)
                        {
                            int x = chart.Left + ComputeTabOffset(item, chart, pressedIndex);
                            using (Pen marker = new Pen(GetWhite()))
                            {
                                DrawLineSegment(graphics, marker, x, chart.Top, x, chart.Bottom - 1);
                            }
                        }
                        if (hasPendingClose && index == highlightIndex)
                        {
                            // The range runs from the smaller end to the larger one, so a drag in
                            // either direction shades the same area. The +1 includes the last
                            // column.
                            int from = chart.Left + ComputeTabOffset(item, chart, Min(dragStart, currentValue));
                            int to = chart.Left + ComputeTabOffset(item, chart, Math.Max(dragStart, currentValue));
                            using (SolidBrush range = new SolidBrush(BorderColor2))
                            {
                                FillRectBounds(graphics, range, from, chart.Top, to - from + 1, chart.Height);
                            }
                        }
                        // The border is drawn last, so it lies over the bars and the shading.
                        // Width and height are reduced by 1 because DrawRectangle covers one pixel
                        // more than its size.
                        using (Pen border = new Pen(BorderColor))
                        {
                            DrawFrame(graphics, border, frame.X, frame.Y, frame.Width - 1, frame.Height - 1);
                        }
                    }
                }
                finally
                {
                    SetSmoothingMode(graphics, previousMode);
                }
            }

            private void DrawChannels(Graphics graphics, Rectangle chart, ChannelStatistics item)
            {
                // A null or empty Data draws nothing.
                if (item.Data == null || item.Data.Length == 0) return;
                // One maximum for the whole item scales every row, so the rows stay comparable in
                // height.
                long maximum = GetMaxValue(item);
                // A Colors value that is not a Color[] counts as empty, so every row falls back to
                // the fore colour.
                Color[] colors = item.Colors as Color[] ?? new Color[0];
                // In selected mode, or with more than three rows, each row is drawn as a curve.
                // Rows past the end of the colour list use the fore colour.
                if (isPinned || item.Data.Length > 3)
                {
                    for (int row = 0; row < item.Data.Length; row++)
                    {
                        if (item.Data[row] != null) DrawSeriesCurve(graphics, chart, item.Data[row], row < colors.Length ? colors[row] : GetForeColor(this), maximum);
                    }
                    return;
                }
                // A single row is drawn as bars.
                if (item.Data.Length == 1)
                {
                    if (item.Data[0] != null) DrawBars(graphics, chart, item.Data[0], colors.Length > 0 ? colors[0] : GetForeColor(this), maximum);
                    return;
                }
                // Two or three rows share each column, and the columns run to the length of the
                // longest row.
                int bins = GetMaxRowLength(item);
                using (SolidBrush brush = new SolidBrush(GetTransparentColor()))
                {
                    for (int bin = 0; bin < bins; bin++)
                    {
                        Rectangle column = MakeRectangle(bin, bins, chart.Left, chart.Width);
                        DrawSegments(graphics, brush, column.Left, column.Width, chart,
                            ComputeFraction(ComputeSpan(item, 0, bin), chart.Height, maximum),
                            ComputeFraction(ComputeSpan(item, 1, bin), chart.Height, maximum),
                            ComputeFraction(ComputeSpan(item, 2, bin), chart.Height, maximum));
                    }
                }
            }

        }
    }
}

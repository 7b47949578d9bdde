using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    /// <summary>
    /// The small helpers the other pieces of the document call: hidden strings, maths, GDI+,
    /// controls and menus, cursors, locks and lists.
    /// </summary>
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        // Hidden strings and text.
        internal static string GetString(int id) => Resources2.ResourceStrings.agwv(id);
        internal string GetText(int id) => Resources2.ResourceStrings.agwv(id);
        internal static object GetText(object control) => ((Control)control).Text;
        internal static object LookupString(int id) => Resources2.ResourceStrings.agwv(id);
        internal static string DecodeString(int id) => Resources2.ResourceStrings.agwv(id);
        internal static string ReadString(int id) => Resources2.ResourceStrings.agwv(id);
        internal static string Translate(object text) => Localization.CultureSettings.ResolveCultureName(text);
        internal static string Localize(object text) => Localization.CultureSettings.ResolveCultureName(text);
        internal static string Concat(params object[] parts) => string.Concat(parts);
        internal string Concat2(object first, object second) => string.Concat(first, second);
        internal string Concat3(object first, object second, object third) => string.Concat(first, second, third);
        internal string Concat4(object first, object second, object third, object fourth) => string.Concat(first, second, third, fourth);
        internal static string ConcatThree(object first, object second, object third) => string.Concat(first, second, third);
        internal static string ConcatText(params object[] parts) => string.Concat(parts);
        internal static string JoinText(params object[] parts) => string.Concat(parts);
        internal string ConcatAll(string[] parts) => string.Concat(parts);
        /// <summary>
        /// A null format throws ArgumentNullException, and a non-string format throws
        /// InvalidCastException.
        /// </summary>
        internal static string FormatText(object format, params object[] args) => string.Format((string)format, args);
        /// <summary>
        /// The casts accept null but throw InvalidCastException for any other non-string. Two nulls
        /// compare equal.
        /// </summary>
        internal static bool TextEquals(object text, object other) => string.Equals((string)text, (string)other);
        internal static bool TextEquals(object text, object other, StringComparison comparison) => string.Equals((string)text, (string)other, comparison);
        internal static bool StringEquals(object text, object other, StringComparison comparison) => string.Equals((string)text, (string)other, comparison);
        /// <summary>
        /// Ordinal comparison is case-sensitive and ignores culture, so "a" and "A" differ.
        /// </summary>
        internal static bool KeysEqual(object key, object other) => string.Equals((string)key, (string)other, StringComparison.Ordinal);
        internal static bool ScaleKeysMatch(object key, object other) => string.Equals((string)key, (string)other, StringComparison.Ordinal);
        /// <summary>
        /// Both null and "" count as blank, but whitespace does not.
        /// </summary>
        internal static bool IsBlank(object text) => string.IsNullOrEmpty((string)text);
        internal static object GetFileNameWithoutExtension(object path) => Path.GetFileNameWithoutExtension((string)path);
        internal static void AppendChar(StringBuilder builder, char value) => builder.Append(value);
        internal static void AppendText(StringBuilder builder, string value) => builder.Append(value);
        internal static string FormatValues(ushort[] values) => SerializeArray(values);
        internal static string FormatBalance(ushort[] values) => SerializeArray(values);
        internal object GetExceptionType(Exception exception) => exception.GetType();
        internal string GetMemberName(object type) => ((Type)type).Name;
        internal string GetErrorText(Exception exception) => exception.Message;
        internal static string GetStackInfo() => Environment.StackTrace;
        /// <summary>
        /// Frame 0 is this method and frame 1 its caller, so frame 2 names whoever called the
        /// caller. If no method can be resolved, the result is an empty string, never null.
        /// </summary>
        internal static string DescribeCaller() => new StackFrame(2).GetMethod()?.Name ?? string.Empty;

        // Settings and the log.
        internal static void InitializeRuntime() => Diagnostics2.Bootstrapper.agzk();
        /// <summary>
        /// Returns null, not an empty string, when the variable is unset. A null name throws
        /// ArgumentNullException.
        /// </summary>
        internal static string ReadSetting(object name) => Environment.GetEnvironmentVariable((string)name);
        internal static string GetSetting(object name) => Environment.GetEnvironmentVariable((string)name);
        internal static void WriteTrace(object message) => ReleaseItem(message);
        internal static void WriteDebug(object message) => ReleaseItem(message);
        internal static void WriteLog(object message) => ReleaseItem(message);
        internal static void LogDebug(object message) => ReleaseItem(message);
        internal static void WriteDiagnostic(object message) => ReleaseItem(message);

        // Maths.
        internal static double Abs(double value) => Math.Abs(value);
        internal static float GetAbsoluteValue(float value) => Math.Abs(value);
        internal static int Min(int first, int second) => Math.Min(first, second);
        internal static double Min(double first, double second) => Math.Min(first, second);
        internal static int Max(int first, int second) => Math.Max(first, second);
        internal static double Max(double first, double second) => Math.Max(first, second);
        internal static int MinInt(int first, int second) => Math.Min(first, second);
        internal static int MaxInt(int first, int second) => Math.Max(first, second);
        internal static float MinFloat(float first, float second) => Math.Min(first, second);
        internal static float MaxFloat(float first, float second) => Math.Max(first, second);
        internal static long MinLong(long first, long second) => Math.Min(first, second);
        internal static long MaxLong(long first, long second) => Math.Max(first, second);
        internal static double MaxDouble(double first, double second) => Math.Max(first, second);
        internal int MaxOf(int first, int second) => Math.Max(first, second);
        /// <summary>
        /// Math.Round with no mode rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        internal static double RoundValue(double value) => Math.Round(value);
        internal static double FloorValue(double value) => Math.Floor(value);
        internal static double CeilingValue(double value) => Math.Ceiling(value);
        /// <summary>
        /// Natural logarithm. Zero gives negative infinity and a negative value gives NaN, with no
        /// exception.
        /// </summary>
        internal static double Logarithm(double value) => Math.Log(value);
        /// <summary>
        /// The float widens to double first, so 0.1f adds about 0.10000000149, not 0.1.
        /// </summary>
        internal static double Combine(float weight, double value) => weight + value;
        internal static double Combine(double first, double second) => first + second;
        internal static int ToScaledInt(float value, int minimum, int maximum) => Clamp(value, minimum, maximum);
        /// <summary>
        /// TickCount wraps to negative after about 24.9 days of uptime. Compare two readings by
        /// subtraction, not by ordering.
        /// </summary>
        internal static int GetTickCount() => Environment.TickCount;

        // Rectangles and colours.
        internal static Rectangle CreateRectangle(int left, int top, int right, int bottom) => Rectangle.FromLTRB(left, top, right, bottom);
        internal static Rectangle CreateRectangleFromBounds(int left, int top, int right, int bottom) => Rectangle.FromLTRB(left, top, right, bottom);
        internal static Rectangle RectangleFromBounds(int left, int top, int right, int bottom) => Rectangle.FromLTRB(left, top, right, bottom);
        internal static RectangleF CreateRectangleFromLTRB(float left, float top, float right, float bottom) => RectangleF.FromLTRB(left, top, right, bottom);
        /// <summary>
        /// Returns Rectangle.Empty when the two do not overlap.
        /// </summary>
        internal static Rectangle IntersectRectangles(Rectangle first, Rectangle second) => Rectangle.Intersect(first, second);
        internal static bool RectanglesDiffer(Rectangle first, Rectangle second) => first != second;
        internal static RectangleF ToRectangleF(Rectangle rectangle) => rectangle;
        internal static int GetRectangleCount(List<RectangleF> regions) => regions.Count;
        internal static RectangleF[] ToRectangleArray(List<RectangleF> regions) => regions.ToArray();
        internal static Color ColorFromArgb(int alpha, int red, int green, int blue) => Color.FromArgb(alpha, red, green, blue);
        internal static Color ColorFromRgb(int red, int green, int blue) => Color.FromArgb(red, green, blue);
        internal static object PanelBackColor() => ActiveTabColor;

        /// <summary>
        /// The colour matrix a channel view is drawn through: the chosen channel goes to red, green
        /// and blue alike, so the channel shows as grey, and alpha is made opaque.
        /// </summary>
        private static ColorMatrix CreateColorMatrix(ColorAdjustment adjustment)
        {
            // Source is the GDI+ matrix row in R, G, B, A order. The cases must keep that order.
            int source;
            switch (adjustment)
            {
                case ColorAdjustment.Red:
                    source = 0;
                    break;
                case ColorAdjustment.Green:
                    source = 1;
                    break;
                case ColorAdjustment.Blue:
                    source = 2;
                    break;
                case ColorAdjustment.Alpha:
                    source = 3;
                    break;
                default:
                    // The parameterless ColorMatrix is the identity, so any other adjustment draws
                    // the image unchanged.
                    return new ColorMatrix();
            }
            // ColorMatrix needs a full 5 by 5 jagged array. Every cell starts at zero, so any
            // channel not set below drops out.
            float[][] rows = new float[5][];
            for (int row = 0; row < 5; row++)
                rows[row] = new float[5];
            // GDI+ multiplies each pixel as a row vector (R, G, B, A, 1) by this matrix, so row
            // index is the input channel and column index is the output channel. Setting columns 0
            // to 2 of the source row copies that one channel into red, green and blue. For
            // example, Green turns (0.2, 0.5, 0.9, 0.4) into (0.5, 0.5, 0.5, 1).
            rows[source][0] = rows[source][1] = rows[source][2] = 1f;
            // Row 4 is the constant term. With alpha's own column left at zero in every other row,
            // output alpha is always exactly 1, so the Alpha view also comes out opaque.
            rows[4][3] = 1f;
            // Keeps the fifth, homogeneous coordinate at 1. Without it the matrix does not
            // describe a valid transform.
            rows[4][4] = 1f;
            return new ColorMatrix(rows);
        }

        private static ColorMatrix GetColorMatrix(ColorAdjustment adjustment) => CreateColorMatrix(adjustment);

        // Graphics.
        internal static SmoothingMode GetSmoothingMode(object graphics) => ((Graphics)graphics).SmoothingMode;
        internal static void SetSmoothingMode(object graphics, SmoothingMode mode) => ((Graphics)graphics).SmoothingMode = mode;
        internal static PixelOffsetMode GetPixelOffsetMode(object graphics) => ((Graphics)graphics).PixelOffsetMode;
        internal static void SetPixelOffsetMode(object graphics, PixelOffsetMode mode) => ((Graphics)graphics).PixelOffsetMode = mode;
        internal static void DrawLineOn(object graphics, object pen, int x1, int y1, int x2, int y2) => ((Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
        internal static void DrawRectangleSegment(object graphics, object pen, int left, int top, int right, int bottom) => DrawEdges(graphics, pen, left, top, right, bottom);
        internal static void FillRectangle(object graphics, object brush, Rectangle bounds) => ((Graphics)graphics).FillRectangle((Brush)brush, bounds);
        internal static void FillBackground(object graphics, object brush, Rectangle bounds) => ((Graphics)graphics).FillRectangle((Brush)brush, bounds);
        internal static void FillRectangleOn(object graphics, object brush, int x, int y, int width, int height) => ((Graphics)graphics).FillRectangle((Brush)brush, x, y, width, height);
        internal static void ApplyRectangle(object graphics, Rectangle bounds) => PaintBorder(graphics, bounds);
        /// <summary>
        /// The caller owns the returned Graphics and must dispose it. Anything drawn through it is
        /// lost at the next paint.
        /// </summary>
        internal static object CreateControlGraphics(object control) => ((Control)control).CreateGraphics();
        /// <summary>
        /// A null value does nothing. A non-null value that is not IDisposable throws
        /// InvalidCastException.
        /// </summary>
        internal static void DisposeIt(object value) => ((IDisposable)value)?.Dispose();
        internal static void DisposeBitmap(object bitmap) => ((IDisposable)bitmap)?.Dispose();
        internal static void DisposeImage(object image) => ((IDisposable)image)?.Dispose();
        internal static void ReleaseImage(object image) => ((IDisposable)image)?.Dispose();
        internal static bool IsValidBitmap(object bitmap) => IsRenderable(bitmap);
        internal static int GetImageWidth(object image) => ((Image)image).Width;
        internal static int GetImageHeight(object image) => ((Image)image).Height;
        internal int GetWidthOf(object image) => ((Image)image).Width;
        internal int GetHeightOf(object image) => ((Image)image).Height;
        internal static int GetWidth(object image) => ((Image)image).Width;
        internal static int GetHeight(object image) => ((Image)image).Height;
        internal static PixelFormat GetPixelFormat(object image) => ((Image)image).PixelFormat;
        internal static int GetFrameWidth(object frame) => ((Image)frame).Width;
        internal static int GetFrameHeight(object frame) => ((Image)frame).Height;
        internal static PixelFormat GetFramePixelFormat(object frame) => ((Image)frame).PixelFormat;
        /// <summary>
        /// Bits per pixel, not bytes. For example, Format32bppArgb gives 32.
        /// </summary>
        internal static int GetBitDepth(PixelFormat format) => Image.GetPixelFormatSize(format);
        /// <summary>
        /// Counts bits for the whole image at once, then rounds up to whole bytes, with no per-row
        /// padding. For example, 3 by 2 at 1 bpp is 6 bits, (6 + 7) / 8 = 1 byte, and 100 by 100 at
        /// 24 bpp is 30000 bytes. The long cast matters because 50000 by 50000 at 32 bpp overflows
        /// int.
        /// </summary>
        internal static long GetPixelBufferSize(int width, int height, PixelFormat format) => ((long)width * height * Image.GetPixelFormatSize(format) + 7) / 8;
        internal static int GetPixelStride(int width, int height, PixelFormat format) => CalculateBitmapCount(width, height, format);
        internal static object uwy(object bitmap) => ReadPixels(bitmap);

        // Controls and the window.
        internal static bool IsWindowDisposed(object control) => ((Control)control).IsDisposed;
        /// <summary>
        /// True only while Dispose is running, and false again once IsDisposed is set.
        /// </summary>
        internal static bool IsWindowDisposing(object control) => ((Control)control).Disposing;
        internal static bool IsControlDisposed(object control) => ((Control)control).IsDisposed;
        internal static bool IsControlDisposing(object control) => ((Control)control).Disposing;
        internal static bool IsSourceDisposed(object control) => ((Control)control).IsDisposed;
        internal static bool IsDisposedObject(object control) => ((Control)control).IsDisposed;
        internal static bool IsWindowVisible(object control) => ((Control)control).Visible;
        internal static bool IsControlVisible(object control) => ((Control)control).Visible;
        internal static bool GetSourceVisible(object control) => ((Control)control).Visible;
        internal static void SetControlVisible(object control, bool value) => ((Control)control).Visible = value;
        internal static void SetSourceVisible(object control, bool value) => ((Control)control).Visible = value;
        internal static void ShowSource(object control) => ((Control)control).Show();
        internal static bool IsWindowHandleCreated(object control) => ((Control)control).IsHandleCreated;
        internal static bool IsControlHandleCreated(object control) => ((Control)control).IsHandleCreated;
        internal static bool HasHandle(object control) => ((Control)control).IsHandleCreated;
        internal static bool HasContent(object control) => ((Control)control).IsHandleCreated;
        /// <summary>
        /// Both conditions are needed: a control can be Visible before its handle exists, or have a
        /// handle while hidden.
        /// </summary>
        internal bool IsShownOnScreen(object control) => ((Control)control).Visible && ((Control)control).IsHandleCreated;
        /// <summary>
        /// Reading Handle creates the handle if it does not exist yet. It must be read on the
        /// thread that owns the control.
        /// </summary>
        internal static IntPtr GetHandle(object control) => ((Control)control).Handle;
        internal IntPtr GetWindowHandle(object control) => ((Control)control).Handle;
        internal static void CreateControlHandle(object control) => ((Control)control).CreateControl();
        internal static void BringControlToFront(object control) => ((Control)control).BringToFront();
        internal static Rectangle GetControlBounds(object control) => ((Control)control).Bounds;
        internal static Rectangle GetControlClientRectangle(object control) => ((Control)control).ClientRectangle;
        internal static object GetControlParent(object control) => ((Control)control).Parent;
        internal static Color GetBackColor(object control) => ((Control)control).BackColor;
        internal static Rectangle GetClientRectangle(object control) => ((Control)control).ClientRectangle;
        internal static Size GetClientSize(object control) => ((Control)control).ClientSize;
        internal static Size GetWindowSize(object control) => ((Control)control).Size;
        internal static object GetControlText(object control) => ((Control)control).Text;
        internal static object GetControlCursor(object control) => ((Control)control).Cursor;
        internal static void SetControlCursor(object control, object cursor) => ((Control)control).Cursor = (Cursor)cursor;
        internal static Point PointToScreenOf(object control, Point point) => ((Control)control).PointToScreen(point);
        internal static void FocusControl(object control) => ((Control)control).Focus();
        internal static void InvalidateControl(object control) => ((Control)control).Invalidate();
        internal static void InvalidateContent(object control) => ((Control)control).Invalidate();
        /// <summary>
        /// When children is true, child controls are invalidated too.
        /// </summary>
        internal static void InvalidateWindow(object control, bool children) => ((Control)control).Invalidate(children);
        /// <summary>
        /// Update paints only what is already invalid, and does nothing if nothing is.
        /// </summary>
        internal static void UpdateControl(object control) => ((Control)control).Update();
        internal static void UpdateWindow(object control) => ((Control)control).Update();
        internal static void UpdateSurface(object control) => ((Control)control).Update();
        /// <summary>
        /// Refresh invalidates the control and its children, then paints them synchronously before
        /// returning.
        /// </summary>
        internal static void RefreshControl(object control) => ((Control)control).Refresh();
        internal static void RedrawSurface(object control) => ((Control)control).Refresh();
        internal static void RedrawWindow(object control) => ((Control)control).Refresh();
        internal void RequestRepaint(object control) => ((Control)control).Invalidate();
        internal static void PrepareWindow(object control) => Diagnostics2.Bootstrapper.EnsureInitialized();
        /// <summary>
        /// Queues the action to the control's thread and returns at once. The action runs after the
        /// current message finishes.
        /// </summary>
        internal static void PostAction(object control, Action action)
        {
            // BeginInvoke needs a window handle. Without one the action is dropped, not deferred,
            // so it never runs later.
            if (((Control)control).IsHandleCreated)
                ((Control)control).BeginInvoke(action);
        }
        /// <summary>
        /// HandleCreated fires again whenever the handle is recreated, and the handler stays
        /// attached.
        /// </summary>
        internal static void AttachErrorHandler(object control, EventHandler handler) => ((Control)control).HandleCreated += handler;
        internal static Point GetAutoScrollPosition(object control) => ((ScrollableControl)control).AutoScrollPosition;
        /// <summary>
        /// The getter returns negative offsets but the setter expects positive ones. After
        /// scrolling 100 pixels down the getter gives Y = -100, so restoring a saved position needs
        /// both coordinates negated.
        /// </summary>
        internal static void SetAutoScrollPosition(object control, Point location) => ((ScrollableControl)control).AutoScrollPosition = location;
        /// <summary>
        /// Setting a minimum size also turns AutoScroll on.
        /// </summary>
        internal static void SetAutoScrollMinSize(object control, Size size) => ((ScrollableControl)control).AutoScrollMinSize = size;
        internal static object GetHorizontalScroll(object control) => ((ScrollableControl)control).HorizontalScroll;
        internal static object GetVerticalScroll(object control) => ((ScrollableControl)control).VerticalScroll;
        internal static bool IsScrollVisible(object scroll) => ((ScrollProperties)scroll).Visible;
        /// <summary>
        /// A system-wide metric, the same for every control whether or not its bar is shown.
        /// </summary>
        internal int GetVerticalScrollBarWidth() => SystemInformation.VerticalScrollBarWidth;
        internal int GetHorizontalScrollBarHeight() => SystemInformation.HorizontalScrollBarHeight;
        internal static bool IsFloatingWindow(object content) => ((DockContent)content).IsFloat;
        internal static void DetachWindow(object content) => ((DockContent)content).DockState = DockState.Document;
        internal static bool IsContentShown(object content) => ((DockContent)content).Visible;
        internal static object GetDockPanel(object content) => ((DockContent)content).DockPanel;
        internal static object GetDockPane(object content) => ((DockContent)content).Pane;
        internal static object GetHostPanel(object content) => ((DockContent)content).Pane;
        internal static void CloseForm(object form) => ((Form)form).Close();
        internal static void CloseDocument(object content) => ((Control)content).Invalidate();
        internal static void SetStartPosition(object form, FormStartPosition position) => ((Form)form).StartPosition = position;
        /// <summary>
        /// A form shown modally is not disposed when it closes. The caller still owns it and must
        /// dispose it.
        /// </summary>
        internal static DialogResult ShowDialogModal(object form) => ((Form)form).ShowDialog();
        internal static DialogResult ShowDialogOwned(object form, object owner) => ((Form)form).ShowDialog((IWin32Window)owner);
        /// <summary>
        /// Shown with no owner window, so it may appear behind the active form.
        /// </summary>
        internal static void ShowMessageBox(object text) => MessageBox.Show((string)text);

        // Menus and tool strips.
        internal static void SetToolStripItemVisible(object item, bool value) => ((ToolStripItem)item).Visible = value;
        internal static void SetToolStripItemEnabled(object item, bool value) => ((ToolStripItem)item).Enabled = value;
        internal static void SetToolStripItemImage(object item, object image) => ((ToolStripItem)item).Image = (Image)image;
        internal static void SetToolStripItemText(object item, object text) => ((ToolStripItem)item).Text = (string)text;
        internal static void SetItemImage(object item, object image) => ((ToolStripItem)item).Image = (Image)image;
        internal void ApplyResource(object item, object image) => SetItemImage(item, image);
        internal static bool IsToolStripButtonChecked(object button) => ((ToolStripButton)button).Checked;
        internal static void SetToolStripButtonChecked(object button, bool value) => ((ToolStripButton)button).Checked = value;
        internal static object GetIcon(App.Docking4.MainForm.IconKind kind) => App.Docking4.MainForm.RenderIcon(kind);
        internal static object CopyItemImage() => CreateMenuIcon();
        internal static object AttachItemImage() => CreateScaledIcon();
        internal object GetDefaultResource() => DefaultResource;

        // Cursors. The hand and grab cursor files are not among these sources, so a missing one
        // is the system hand.
        internal static Cursor LoadCursor(Stream stream) => stream == null ? Cursors.Hand : new Cursor(stream);
        internal static Cursor GetDefaultCursor() => Cursors.Default;
        internal static Cursor GetCrossCursor() => Cursors.Cross;
        internal static Cursor GetWaitCursor() => Cursors.WaitCursor;
        internal static Cursor GetSizeNWSECursor() => Cursors.SizeNWSE;
        internal static Cursor GetSizeNESWCursor() => Cursors.SizeNESW;
        internal static Cursor GetSizeNSCursor() => Cursors.SizeNS;
        internal static Cursor GetSizeWECursor() => Cursors.SizeWE;

        // Timers, locks and threads.
        internal static void SetTimerInterval(object timer, int interval) => ((System.Windows.Forms.Timer)timer).Interval = interval;
        /// <summary>
        /// Tick runs on the UI thread. Each call adds another handler, so attaching twice runs it
        /// twice per tick.
        /// </summary>
        internal static void AddTimerTick(object timer, EventHandler handler) => ((System.Windows.Forms.Timer)timer).Tick += handler;
        internal static void StartTimer(object timer) => ((System.Windows.Forms.Timer)timer).Start();
        internal static void StopTimer(object timer) => ((System.Windows.Forms.Timer)timer).Stop();
        internal bool IsTimerEnabled(object timer) => ((System.Windows.Forms.Timer)timer).Enabled;
        internal void SetTimerEnabled(object timer, bool value) => ((System.Windows.Forms.Timer)timer).Enabled = value;
        /// <summary>
        /// The calling thread must own the lock, or Monitor.Exit throws
        /// SynchronizationLockException.
        /// </summary>
        internal void ExitLock(object gate) => Monitor.Exit(gate);
        internal void PulseAllMonitor(object gate) => Monitor.PulseAll(gate);
        /// <summary>
        /// The caller must hold the lock. The lock is released while waiting and reacquired before
        /// return. The result is dropped, so a timeout looks the same as a pulse.
        /// </summary>
        internal static void MonitorWaitTimeout(object gate, int milliseconds) => Monitor.Wait(gate, milliseconds);
        internal void ResetEvent(object handle) => ((EventWaitHandle)handle).Reset();
        internal void SetEvent(object handle) => ((EventWaitHandle)handle).Set();
        internal object GetCurrentThread() => Thread.CurrentThread;
        internal bool IsAlive(object thread) => ((Thread)thread).IsAlive;
        /// <summary>
        /// The result is dropped, so the thread may still be running when this returns.
        /// </summary>
        internal void JoinThread(object thread, int milliseconds) => ((Thread)thread).Join(milliseconds);
        /// <summary>
        /// On the UI thread this blocks painting and input for the whole interval.
        /// </summary>
        internal static void Pause(int milliseconds) => Thread.Sleep(milliseconds);
        internal void CloseStream(object stream) => ((Stream)stream).Close();
        internal void DisposeStream(object stream) => ((Stream)stream).Dispose();
        internal void ReleaseState(object state) => ((IDisposable)state).Dispose();

        // Lists and queues.
        internal static void AddToArrayList(object list, object item) => ((ArrayList)list).Add(item);
        internal static void ClearList(object list) => ((ArrayList)list).Clear();
        /// <summary>
        /// Unlike ClearList, a null list is simply skipped.
        /// </summary>
        internal static void ReleaseTool(object list) => ((ArrayList)list)?.Clear();
        internal static int GetItemCount(object list) => ((ArrayList)list).Count;
        internal static int GetListCount(object list) => ((ArrayList)list).Count;
        internal static int GetToolCode(object list) => ((ArrayList)list).Count;
        internal static int GetToolState(object list) => ((ArrayList)list).Count;
        /// <summary>
        /// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        internal static object GetItemAt(object list, int index) => ((ArrayList)list)[index];
        internal static object GetListItem(object list, int index) => ((ArrayList)list)[index];
        internal static Rectangle GetNodeBounds(object node) => ((Layout2.SpatialNode)node).GetBounds();
        internal static Rectangle GetItemBounds(object node) => ((Layout2.SpatialNode)node).GetBounds();
        internal static Rectangle GetBounds(object node) => ((Layout2.SpatialNode)node).GetBounds();
        internal static bool MoveNextEnumerator(IEnumerator<IDockContent> enumerator) => enumerator.MoveNext();
        /// <summary>
        /// Must run even when enumeration stops early, so that the enumerator's resources are
        /// released.
        /// </summary>
        internal static void DisposeEnumerator(IEnumerator<IDockContent> enumerator) => enumerator.Dispose();
        internal static int GetBitmapQueueCount(Queue<Bitmap> queue) => queue.Count;
        internal static int GetByteArrayQueueCount(Queue<byte[]> queue) => queue.Count;
        private static int GetDocumentTaskQueueCount(Queue<ContentHelpers> queue) => queue.Count;
        internal int GetQueueCount(object queue) => ((Queue)queue).Count;
        /// <summary>
        /// Dequeue on an empty queue throws InvalidOperationException, so check the count first.
        /// </summary>
        internal object DequeueItem(object queue) => ((Queue)queue).Dequeue();
    }
}

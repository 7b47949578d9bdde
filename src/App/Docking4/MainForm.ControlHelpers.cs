/*
 * Thin static helpers that mostly take their operands typed as object, cast them to concrete
 * Windows Forms, drawing, dock-panel, threading, file or string types, and forward a single call
 * or property access. Reference results are handed back as object, so a caller can hold controls,
 * graphics, builders and screens untyped and pass them from one helper to the next. NoInlining
 * keeps each helper a separate call rather than folding it into its caller. No helper keeps state.
 * A wrong runtime type makes the cast throw InvalidCastException, and a null operand that is then
 * dereferenced throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking3;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Padding GetPadding(object control) { return ((Control)control).Padding; }
        /// <summary>
        /// Two branches are needed because ToolStripItem does not derive from Control, so its Paint
        /// event is reached through its own type, and anything else is cast to Control. Removal
        /// only detaches a delegate equal to one added earlier, meaning the same method and target.
        /// Removing one that was never added leaves the subscriptions unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void RemovePaintHandler(object control, object handler) { if (control is ToolStripItem item) item.Paint -= (PaintEventHandler)handler; else ((Control)control).Paint -= (PaintEventHandler)handler; }
        /// <summary>
        /// Uses the same branch as RemovePaintHandler. Adding the same delegate twice subscribes it
        /// twice, so it would run twice per paint until it is removed twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void AddPaintHandler(object control, object handler) { if (control is ToolStripItem item) item.Paint += (PaintEventHandler)handler; else ((Control)control).Paint += (PaintEventHandler)handler; }
        /// <summary>
        /// The returned Graphics draws onto the image itself and is left for the caller to dispose.
        /// Graphics.FromImage throws for images with an indexed pixel format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object CreateGraphicsFromImage(object image) { return Graphics.FromImage((Image)image); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Color GetTransparentColor() { return Color.Transparent; }
        /// <summary>
        /// Paired with GetTransparentColor, this resets every pixel to fully transparent, which
        /// only shows as transparency on an image whose pixel format has an alpha channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ClearGraphics(object graphics, Color color) { ((Graphics)graphics).Clear(color); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetFormIcon(object form) { return ((Form)form).Icon; }
        /// <summary>
        /// Icon.ExtractAssociatedIcon throws when the file does not exist. The returned Icon is a
        /// new object, which DisposeIcon releases.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ExtractFileIcon(object path) { return Icon.ExtractAssociatedIcon((string)path); }
        /// <summary>
        /// The icon is stretched into the target rectangle, so a 32x32 icon drawn into a 16x16
        /// target is scaled down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void DrawIconAt(object graphics, object icon, Rectangle target) { ((Graphics)graphics).DrawIcon((Icon)icon, target); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void DisposeIcon(object icon) { ((Icon)icon).Dispose(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetImageWidth(object image) { return ((Image)image).Width; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetControlHeight(object control) { return ((Control)control).Height; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetImageHeight(object image) { return ((Image)image).Height; }
        /// <summary>
        /// This Graphics belongs to a single paint pass and is meant to be used only inside the
        /// handler that received these arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetPaintGraphics(object args) { return ((PaintEventArgs)args).Graphics; }
        /// <summary>
        /// Only a location is given, so the image's own size decides the drawn area, unlike
        /// DrawIconAt, which fits the icon to a rectangle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void DrawImageAt(object graphics, object image, int x, int y) { ((Graphics)graphics).DrawImageUnscaled((Image)image, x, y); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetToolStripForeColor(object toolStrip, Color color) { ((ToolStrip)toolStrip).ForeColor = color; }
        /// <summary>
        /// Despite the helper's name, the result is simply what GetColorScheme returns on the cast
        /// host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetWrappedValue(object host) { return ((t.PanelHost)host).GetColorScheme(); }
        /// <summary>
        /// Despite the name, this returns the Mono member of AppFonts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetMonoPlatform() { return global::Ui.Fonts.AppFonts.Mono; }
        /// <summary>
        /// SuspendLayout calls nest. Layout stays deferred until matching resume calls
        /// (ResumeControlLayout, ResumeControlLayoutFlag or ResumeControlLayoutDefault) bring the
        /// suspend count back to zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SuspendControlLayout(object control) { ((Control)control).SuspendLayout(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetControlName(object control, object name) { ((Control)control).Name = (string)name; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetControlDock(object control, DockStyle dock) { ((Control)control).Dock = dock; }
        /// <summary>
        /// Returns the same Controls collection as GetChildControlCollection, in the form
        /// AddControl expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetControlCollection(object control) { return ((Control)control).Controls; }
        /// <summary>
        /// Adding a control that already belongs to another parent's collection moves it into this
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void AddControl(object controls, object control) { ((Control.ControlCollection)controls).Add((Control)control); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetChildControlCollection(object control) { return ((Control)control).Controls; }
        /// <summary>
        /// BringToFront moves the control to the front of its parent's z-order. That also changes
        /// docking: among docked siblings the front-most is laid out last and takes the remaining
        /// space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void BringControlToFront(object control) { ((Control)control).BringToFront(); }
        /// <summary>
        /// With performLayout true, any pending layout runs now. With false, the helper only lowers
        /// the suspend count and leaves layout for the next trigger.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ResumeControlLayout(object control, bool performLayout) { ((Control)control).ResumeLayout(performLayout); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetControlForeColor(object control, Color color) { ((Control)control).ForeColor = color; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetContainerBackColor(object container, Color color) { ((ToolStripContainer)container).BackColor = color; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetContentPanel(object container) { return ((ToolStripContainer)container).ContentPanel; }
        /// <summary>
        /// The four edge getters return the panels where tool strips can dock on each side, while
        /// ContentPanel is the centre area between them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetTopToolStripPanel(object container) { return ((ToolStripContainer)container).TopToolStripPanel; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetBottomToolStripPanel(object container) { return ((ToolStripContainer)container).BottomToolStripPanel; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetLeftToolStripPanel(object container) { return ((ToolStripContainer)container).LeftToolStripPanel; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetRightToolStripPanel(object container) { return ((ToolStripContainer)container).RightToolStripPanel; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetDockPanelBackColor(object dockPanel, Color color) { ((DockPanel)dockPanel).DockBackColor = color; }
        /// <summary>
        /// Returns null when the variable is not defined, not an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetEnvironmentVariable(object name) { return Environment.GetEnvironmentVariable((string)name); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCurrentAppDomain() { return AppDomain.CurrentDomain; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetBaseDirectory(object domain) { return ((AppDomain)domain).BaseDirectory; }
        /// <summary>
        /// Timestamps count in Stopwatch.Frequency units, not DateTime ticks. Two readings
        /// 5,000,000 apart at a frequency of 10,000,000 per second are half a second apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static long GetTimestamp() { return Stopwatch.GetTimestamp(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetNewLine() { return Environment.NewLine; }
        /// <summary>
        /// string.Concat treats a null argument as empty, so ConcatStrings(null, "x") yields "x".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ConcatStrings(object first, object second) { return string.Concat((string)first, (string)second); }
        /// <summary>
        /// WriteAllText creates or overwrites the whole file, whereas AppendAllTextToFile adds to
        /// the end instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void WriteAllTextToFile(object path, object text) { File.WriteAllText((string)path, (string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetAllScreens() { return Screen.AllScreens; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetBuilderLength(object builder) { return ((StringBuilder)builder).Length; }
        /// <summary>
        /// The append helpers return the same builder they were given, so the result can be cast
        /// back and appended to again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object AppendChar(object builder, char value) { return ((StringBuilder)builder).Append(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetScreenDeviceName(object screen) { return ((Screen)screen).DeviceName; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object AppendString(object builder, object value) { return ((StringBuilder)builder).Append((string)value); }
        /// <summary>
        /// Bounds covers the whole monitor, whereas GetScreenWorkingArea excludes taskbars. On a
        /// 1920x1080 screen with a 40-pixel bottom taskbar, the working area is 1920x1040.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Rectangle GetScreenBounds(object screen) { return ((Screen)screen).Bounds; }
        /// <summary>
        /// Despite the name, nothing is boxed here. The result is whatever FormatRectangle returns
        /// for the rectangle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object BoxRectangle(Rectangle rectangle) { return FormatRectangle(rectangle); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Rectangle GetScreenWorkingArea(object screen) { return ((Screen)screen).WorkingArea; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsPrimaryScreen(object screen) { return ((Screen)screen).Primary; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object AppendBool(object builder, bool value) { return ((StringBuilder)builder).Append(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCurrentProcess() { return Process.GetCurrentProcess(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetProcessId(object process) { return ((Process)process).Id; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetOsVersion() { return Environment.OSVersion; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetOsVersionString(object system) { return ((OperatingSystem)system).VersionString; }
        /// <summary>
        /// Strings are immutable, so a new string comes back with every occurrence replaced.
        /// Replacing ':' with '_' turns "a:b:c" into "a_b_c".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ReplaceChars(object text, char oldChar, char newChar) { return ((string)text).Replace(oldChar, newChar); }
        /// <summary>
        /// DragSize is the rectangle, centred on the mouse-down point, that the pointer must leave
        /// before a drag starts. With a 4x4 size, a move of 2 pixels stays inside and a move of 3
        /// leaves it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Size GetDragSize() { return SystemInformation.DragSize; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ConcatStringArray(object parts) { return string.Concat((string[])parts); }
        /// <summary>
        /// nint and IntPtr are the same runtime type, so this compares the two handle values
        /// directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool AreHandlesEqual(IntPtr first, nint second) { return first == second; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetBuilderCapacity(object builder) { return ((StringBuilder)builder).Capacity; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsControlHandleCreated(object control) { return ((Control)control).IsHandleCreated; }
        /// <summary>
        /// Monitor.Exit throws SynchronizationLockException unless the calling thread holds the
        /// lock on this object, so it must follow a matching enter on the same thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ExitMonitor(object lockObject) { Monitor.Exit(lockObject); }
        /// <summary>
        /// The callback must be a WaitCallback. It runs later on a pool thread with null state, so
        /// any control access from it has to go back to the UI thread, for example through
        /// BeginInvokeDelegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool QueueWorkItem(object callback) { return ThreadPool.QueueUserWorkItem((WaitCallback)callback); }
        /// <summary>
        /// The string-list helpers only accept List&lt;string&gt;. GetDockItemCount is the
        /// counterpart for lists of ImageDockContent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetListCount(object list) { return ((List<string>)list).Count; }
        /// <summary>
        /// ToArray copies the current items, so clearing the list afterwards with ClearStringList
        /// leaves the returned array intact.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ListToArray(object list) { return ((List<string>)list).ToArray(); }
        /// <summary>
        /// Joining {"a","b","c"} with ", " gives "a, b, c". A null separator acts as empty, and an
        /// empty array gives an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object JoinStrings(object separator, object values) { return string.Join((string)separator, (string[])values); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ClearStringList(object list) { ((List<string>)list).Clear(); }
        /// <summary>
        /// AppendAllText creates the file when it is missing and otherwise adds to its end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void AppendAllTextToFile(object path, object text) { File.AppendAllText((string)path, (string)text); }
        /// <summary>
        /// RestoreBounds gives the form's normal-state bounds even while it is maximized or
        /// minimized, unlike Bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Rectangle GetRestoreBounds(object form) { return ((Form)form).RestoreBounds; }
        /// <summary>
        /// The comparison mode comes from the caller. With StringComparison.OrdinalIgnoreCase,
        /// "Document1" starts with "doc", while with Ordinal it does not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool StartsWithCulture(object text, object prefix, StringComparison comparison) { return ((string)text).StartsWith((string)prefix, comparison); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsControlDisposed(object control) { return ((Control)control).IsDisposed; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Rectangle GetControlBounds2(object control) { return ((Control)control).Bounds; }
        /// <summary>
        /// MonoActiveDocument is tried first, and DockPanel.ActiveDocument is read only when that
        /// returns null. The result can still be null when neither yields a document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetActiveDocument(object dockPanel) { return MonoActiveDocument(dockPanel) ?? ((DockPanel)dockPanel).ActiveDocument; }
        /// <summary>
        /// AutoScrollPosition reads as non-positive offsets once scrolled, so after scrolling 100
        /// pixels down it is (0, -100).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Point GetAutoScrollPosition(object control) { return ((ScrollableControl)control).AutoScrollPosition; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Size GetClientSize2(object form) { return ((Form)form).ClientSize; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Size GetFormSize(object form) { return ((Form)form).Size; }
        /// <summary>
        /// The three metric helpers forward to GetWidth, GetHeight and GetScale on ImageDockContent
        /// and cast nothing else.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetItemMetricX(object content) { return ((ImageDockContent)content).GetWidth(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetItemMetricY(object content) { return ((ImageDockContent)content).GetHeight(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetItemMetricScale(object content) { return ((ImageDockContent)content).GetScale(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Size GetAutoScrollMinSize(object control) { return ((ScrollableControl)control).AutoScrollMinSize; }
        /// <summary>
        /// Screen.FromPoint returns the screen containing the point, or the nearest screen when the
        /// point is on none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetScreenFromPoint(Point point) { return Screen.FromPoint(point); }
        /// <summary>
        /// DateTime.Now is local time and can jump at daylight-saving changes, which GetUtcNow and
        /// GetTimestamp do not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static DateTime GetNow() { return DateTime.Now; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCurrentThread() { return Thread.CurrentThread; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetManagedThreadId(object thread) { return ((Thread)thread).ManagedThreadId; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static FormWindowState GetWindowState(object form) { return ((Form)form).WindowState; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static FormBorderStyle GetFormBorderStyle(object form) { return ((Form)form).FormBorderStyle; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Rectangle GetControlBoundsRect(object control) { return ((Control)control).Bounds; }
        /// <summary>
        /// Despite the name, the result is just what IsLeftButtonDown returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsHostReady() { return IsLeftButtonDown(); }
        /// <summary>
        /// Control.MouseButtons reads the live button state at call time, unlike GetMouseButton,
        /// which reports the button stored in event arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static MouseButtons GetMouseButtonsState() { return Control.MouseButtons; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static string ConcatFourStrings(object first, object second, object third, object fourth) { return string.Concat((string)first, (string)second, (string)third, (string)fourth); }
        /// <summary>
        /// The result is whatever IsHitFree returns for the unchanged control and point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ContainsPointClient(object control, Point point) { return IsHitFree(control, point); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static MouseButtons GetMouseButton(object args) { return ((MouseEventArgs)args).Button; }
        /// <summary>
        /// Clicks counts rapid presses, so a value of 2 marks the second click of a double-click.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMouseClicks(object args) { return ((MouseEventArgs)args).Clicks; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMouseX(object args) { return ((MouseEventArgs)args).X; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMouseY(object args) { return ((MouseEventArgs)args).Y; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetControlName(object control) { return ((Control)control).Name; }
        /// <summary>
        /// Parameterless ResumeLayout behaves like ResumeLayout(true), so pending layout runs
        /// immediately once the suspend count reaches zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ResumeControlLayoutDefault(object control) { ((Control)control).ResumeLayout(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsControlHandleReady(object control) { return ((Control)control).IsHandleCreated; }
        /// <summary>
        /// PointToClient needs a window handle. With the client origin at screen (400, 250), the
        /// screen point (500, 300) becomes (100, 50).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Point ConvertPointToClient(object control, Point point) { return ((Control)control).PointToClient(point); }
        /// <summary>
        /// Reads the same property as IsControlDisposed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsDisposedControl(object control) { return ((Control)control).IsDisposed; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ArePointsEqual(Point first, Point second) { return first == second; }
        /// <summary>
        /// BeginInvoke queues the delegate to the control's UI thread and returns at once. It
        /// throws InvalidOperationException when the control has no window handle yet, which
        /// IsControlHandleCreated can check first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object BeginInvokeDelegate(object control, object method) { return ((Control)control).BeginInvoke((Delegate)method); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ArePointersDifferent(IntPtr first, nint second) { return first != second; }
        /// <summary>
        /// Math.Abs(int.MinValue) throws OverflowException, because +2147483648 does not fit in an
        /// int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetAbsoluteValue(int value) { return Math.Abs(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetPrimaryScreen() { return Screen.PrimaryScreen; }
        /// <summary>
        /// MaximizedBounds is protected on Form, so it is set through a MainForm reference, and any
        /// other form type fails this cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetMaximizedBounds(object form, Rectangle bounds) { ((MainForm)form).MaximizedBounds = bounds; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetMenuItemChecked(object menuItem, bool isChecked) { ((ToolStripMenuItem)menuItem).Checked = isChecked; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetButtonImage(object button, object image) { ((ButtonBase)button).Image = (Image)image; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Point GetFormLocation(object form) { return ((Form)form).Location; }
        /// <summary>
        /// Only System.Windows.Forms.Timer is accepted, so other timer types fail the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsTimerEnabled(object timer) { return ((System.Windows.Forms.Timer)timer).Enabled; }
        /// <summary>
        /// Math.Round defaults to rounding half to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double RoundValue(double value) { return Math.Round(value); }
        /// <summary>
        /// Screen.FromRectangle picks the screen with the largest overlap, or the nearest one when
        /// none overlaps. A window lying 70 percent on one monitor maps to that monitor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetScreenFromRectangle(Rectangle rectangle) { return Screen.FromRectangle(rectangle); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static DateTime GetUtcNow() { return DateTime.UtcNow; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SuspendLayoutForControl(object control) { ((Control)control).SuspendLayout(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetFormTopMost2(object form, bool topMost) { ((Form)form).TopMost = topMost; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ResumeControlLayoutFlag(object control, bool performLayout) { ((Control)control).ResumeLayout(performLayout); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsControlVisible2(object control) { return ((Control)control).Visible; }
        /// <summary>
        /// Bottom is Top plus Height in parent coordinates, so a control at y 20 with height 30
        /// gives 50.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetControlBottom(object control) { return ((Control)control).Bottom; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool AreSizesEqual(Size first, Size second) { return first == second; }
        /// <summary>
        /// Moves and resizes in a single assignment instead of separate Location and Size changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetControlBounds2(object control, Rectangle bounds) { ((Control)control).Bounds = bounds; }
        /// <summary>
        /// Only the components flagged in specified are applied. With BoundsSpecified.Location, x
        /// and y change while the width and height arguments are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetControlBoundsSpecified(object control, int x, int y, int width, int height, BoundsSpecified specified) { ((Control)control).SetBounds(x, y, width, height, specified); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetFormWindowState(object form, FormWindowState state) { ((Form)form).WindowState = state; }
        /// <summary>
        /// Marshal.SizeOf gives the unmanaged size of the type, which can differ from its managed
        /// size, and it throws ArgumentException for generic types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetMarshalSize(Type type) { return Marshal.SizeOf(type); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool AreRectanglesDifferent(Rectangle first, Rectangle second) { return first != second; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetFormLocation(object form, Point location) { ((Form)form).Location = location; }
        /// <summary>
        /// With invalidateChildren true, child controls are repainted as well. The repaint itself
        /// happens later, when paint messages are processed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvalidateControl2(object control, bool invalidateChildren) { ((Control)control).Invalidate(invalidateChildren); }
        /// <summary>
        /// Forwards to IsDocumentVisible, and the helper's name does not change what is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool CheckWrsState(object content) { return IsDocumentVisible(content); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetDockItemCount(object list) { return ((List<ImageDockContent>)list).Count; }
        /// <summary>
        /// Returns whatever GetDocumentOf gives for the content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetDockPanelState(object content) { return GetDocumentOf(content); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetDockContents(object dockPanel) { return ((DockPanel)dockPanel).Contents; }
        /// <summary>
        /// Pane is read through DockContent, so content objects of any other type fail the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetDockContentPane(object content) { return ((DockContent)content).Pane; }
    }
}

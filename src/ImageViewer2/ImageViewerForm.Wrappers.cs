/*
 * Thin static forwarders for ImageViewerForm: most take their targets typed as object, cast them
 * to a Windows Forms, GDI+, threading, string or app type and make a single call or property
 * access, so a wrong type throws InvalidCastException and a null target throws
 * NullReferenceException on member access. A few hold logic of their own: SetHostColor recolours a
 * tool strip container and its four side panels, DisposeImageSafely swallows two exception types,
 * and AddAlignedItems loops over items. Three nested classes run inside the UI. ColorPanel is a
 * panel that paints nothing itself; HotkeyFilter is an application-wide message filter that passes
 * plain key presses to the form's HandleCommandKey; ButtonRenderer paints tool strip backgrounds
 * in each strip's own colour, with no border. HotkeyFilter acts only between RegisterMessageFilter
 * and DisposeContext, which add it to and remove it from the application's filter list.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Common;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageViewer2
{
    public partial class ImageViewerForm : Form {
		
		/// <summary>
		/// Parent is null for a top-level form or for a control not yet added to a container, so
		/// callers get null back rather than an exception.
		/// </summary>
		internal static object ReadParentControl(object control) => ((Control)control).Parent;
		
		internal static int ReadControlHeight(object control) => ((Control)control).Height;
		
		/// <summary>
		/// Math.Min on floats returns NaN when either argument is NaN, so a NaN input passes
		/// through instead of being clamped.
		/// </summary>
		internal static float MinSingle(float first, float second) => Math.Min(first, second);
		
		internal static bool CheckEntry(object owner, fu.DockState2 state) => global::Session.SessionGuard.ShowConfirmation(owner, state);
		
		/// <summary>
		/// Refresh invalidates the control and its children and paints them before returning,
		/// unlike InvalidateControl, which only queues a repaint, and UpdateControl, which paints
		/// only what is already invalid.
		/// </summary>
		internal static void RefreshControl(object control) => ((Control)control).Refresh();
		
		internal static void SetDialogTitle(object dialog, object title) => ((FileDialog)dialog).Title = ((string)title);
		
		/// <summary>
		/// The filter string alternates labels and patterns separated by vertical bars, for example
		/// "PNG image|*.png"; an odd number of parts makes the setter throw ArgumentException.
		/// </summary>
		internal static void SetDialogFilter(object dialog, object filter) => ((FileDialog)dialog).Filter = ((string)filter);
		
		/// <summary>
		/// Only a SaveFileDialog has this property, so passing an open dialog fails at the cast;
		/// when true, the dialog itself asks before an existing file is replaced.
		/// </summary>
		internal static void SetOverwritePrompt(object dialog, bool value) => ((SaveFileDialog)dialog).OverwritePrompt = value;
		
		/// <summary>
		/// Casting to CommonDialog lets one wrapper show open and save dialogs alike; the call
		/// blocks until the user closes the dialog and returns OK only on confirmation.
		/// </summary>
		internal static DialogResult ShowDialogOf(object dialog) => ((CommonDialog)dialog).ShowDialog();
		
		internal static Rectangle GetClientBounds(object control) => ((Control)control).ClientRectangle;
		
		/// <summary>
		/// Converts from the control's client coordinates to screen coordinates: a client rectangle
		/// at (0,0) in a control whose client area starts at screen point (300,200) becomes
		/// (300,200), with the same size.
		/// </summary>
		internal static Rectangle ToScreenRectangle(object control, Rectangle rectangle) => ((Control)control).RectangleToScreen(rectangle);
		
		/// <summary>
		/// Graphics.FromImage throws for images with an indexed pixel format, and the returned
		/// Graphics holds GDI+ resources until it is released through DisposeObject.
		/// </summary>
		internal static object CreateGraphicsFromImage(object image) => Graphics.FromImage((Image)image);
		
		internal static Size GetImageSize(object image) => ((Image)image).Size;
		
		/// <summary>
		/// The source point is in screen coordinates and the destination point is in the image's
		/// coordinates, so a control's area must pass through ToScreenRectangle first; pixels are
		/// copied as they currently appear on screen, including any window that covers the control.
		/// </summary>
		internal static void CopyScreenPixels(object graphics, int sourceX, int sourceY, int destinationX, int destinationY, Size blockSize) => ((Graphics)graphics).CopyFromScreen(sourceX, sourceY, destinationX, destinationY, blockSize);
		
		/// <summary>
		/// FileName holds the full path of the chosen file and is an empty string when nothing was
		/// chosen.
		/// </summary>
		internal static object GetDialogFileName(object dialog) => ((FileDialog)dialog).FileName;
		
		internal static object GetPngFormat() => ImageFormat.Png;

		/// <summary>
		/// Image.Save replaces an existing file of that name without asking; the only prompt is the
		/// dialog's own overwrite check.
		/// </summary>
		internal static void SaveImageAs(object image, object fileName, object format) => ((Image)image).Save((string)fileName, (ImageFormat)format);
		
		internal static DialogResult ShowPromptDialog(object message) => MessageDialogs.ShowError(message);
		
		internal static void SetBorderStyle(object form, FormBorderStyle value) => ((Form)form).FormBorderStyle = value;
		
		internal static void SetWindowState(object form, FormWindowState value) => ((Form)form).WindowState = value;
		
		internal static void SetTopMost(object form, bool value) => ((Form)form).TopMost = value;
		
		internal static void ShowControl(object control) => ((Control)control).Show();
		
		internal static bool MatchesTarget(object first, object second) => IsSameTarget(first, second);
		
		internal static double LongToDouble(long value) => GetElapsedMillis(value);
		
		internal static double MinDouble(double first, double second) => Math.Min(first, second);
		
		/// <summary>
		/// Math.Ceiling rounds toward positive infinity: 2.1 gives 3 and -2.1 gives -2.
		/// </summary>
		internal static double CeilingValue(double value) => Math.Ceiling(value);
		
		/// <summary>
		/// Set releases threads waiting on the handle; an auto-reset event lets exactly one waiter
		/// pass and then resets itself, while a manual-reset event stays signalled until
		/// ResetEventHandle.
		/// </summary>
		internal static bool SignalEvent(object handle) => ((EventWaitHandle)handle).Set();
		
		internal static bool IsThreadAlive(object thread) => ((Thread)thread).IsAlive;
		
		/// <summary>
		/// A background thread does not keep the process alive, so it ends when the last foreground
		/// thread exits.
		/// </summary>
		internal static void SetThreadBackground(object thread, bool value) => ((Thread)thread).IsBackground = value;
		
		internal static void SetThreadName(object thread, object name) => ((Thread)thread).Name = ((string)name);
		
		internal static void SetThreadPriority(object thread, ThreadPriority value) => ((Thread)thread).Priority = value;

		/// <summary>
		/// A Thread object starts only once; calling this again on the same object throws
		/// ThreadStateException.
		/// </summary>
		internal static void StartThread(object thread) => ((Thread)thread).Start();
		
		internal static bool ResetEventHandle(object handle) => ((EventWaitHandle)handle).Reset();
		
		internal static object CurrentThreadObject() => Thread.CurrentThread;
		
		/// <summary>
		/// Returns false if the thread is still running after timeout milliseconds; a timeout of -1
		/// waits indefinitely.
		/// </summary>
		internal static bool JoinThreadFor(object thread, int timeout) => ((Thread)thread).Join(timeout);
		
		internal static void SleepThread(int milliseconds) => Thread.Sleep(milliseconds);
		
		/// <summary>
		/// Returns false when no other thread was ready to run on the current processor, and in
		/// that case the caller continues at once.
		/// </summary>
		internal static bool YieldThread() => Thread.Yield();
		
		/// <summary>
		/// Blocks with no timeout until the handle is signalled.
		/// </summary>
		internal static bool WaitOneHandle(object handle) => ((WaitHandle)handle).WaitOne();
		
		/// <summary>
		/// Dispose(bool) is protected, so this static forwarder works only because it sits inside
		/// ImageViewerForm and casts to that type.
		/// </summary>
		internal static void DisposeForm(object form, bool disposing) => ((ImageViewerForm)form).Dispose(disposing);
		
		internal static Type TypeOfHandle(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle);
		
		/// <summary>
		/// BeginInitObject and EndInitObject bracket the property setup of a component that
		/// supports batch initialization, so its settings take effect together at EndInit.
		/// </summary>
		internal static void BeginInitObject(object component) => ((System.ComponentModel.ISupportInitialize)component).BeginInit();
		
		/// <summary>
		/// Layout is deferred until ResumeControlLayout2, and each suspend must be matched by a
		/// resume.
		/// </summary>
		internal static void SuspendControlLayout2(object control) => ((Control)control).SuspendLayout();
		
		internal static void SetControlLocation(object control, Point location) => ((Control)control).Location = location;
		
		internal static void SetPanelOrientation(object panel, Orientation value) => ((ToolStripPanel)panel).Orientation = value;
		
		internal static void SetPanelRowMargin(object panel, Padding value) => ((ToolStripPanel)panel).RowMargin = value;
		
		internal static void SetControlSize(object control, Size size) => ((Control)control).Size = size;
		
		internal static void SetRowCount(object panel, int count) => ((TableLayoutPanel)panel).RowCount = count;
		
		internal static object GetRowStyles(object panel) => ((TableLayoutPanel)panel).RowStyles;

		/// <summary>
		/// Returns the index of the new style; row styles apply to rows in the order they were
		/// added, so index 0 sizes the first row.
		/// </summary>
		internal static int AddRowStyle(object styles, object style) => ((TableLayoutRowStyleCollection)styles).Add((RowStyle)style);

		internal static void SetTabIndex(object control, int index) => ((Control)control).TabIndex = index;

		internal static void SetSplitDock(object container, DockStyle value) => ((SplitContainer)container).Dock = value;

		internal static void SetSplitterFixed(object container, bool value) => ((SplitContainer)container).IsSplitterFixed = value;

		/// <summary>
		/// This is the distance in pixels from the left or top edge to the splitter; a value
		/// outside what the container's size and panel minimums allow makes the setter throw.
		/// </summary>
		internal static void SetSplitterDistance(object container, int value) => ((SplitContainer)container).SplitterDistance = value;

		internal static void SetSplitterWidth(object container, int value) => ((SplitContainer)container).SplitterWidth = value;

		internal static void AddPaintHandler(object control, object handler) => ((Control)control).Paint += (PaintEventHandler)handler;

		internal static void SetDisplayStyle(object item, ToolStripItemDisplayStyle value) => ((ToolStripItem)item).DisplayStyle = value;

		/// <summary>
		/// GetObject returns null when no resource has that name, and the caller must cast the
		/// result.
		/// </summary>
		internal static object GetResourceObject(object resources, object name) => ((System.Resources.ResourceManager)resources).GetObject((string)name);

		internal static void SetItemImage(object item, object image) => ((ToolStripItem)item).Image = (Image)image;

		internal static Color MagentaColor() => Color.Magenta;

		/// <summary>
		/// Pixels of this colour in the item's image are drawn as transparent.
		/// </summary>
		internal static void SetImageTransparentColor(object item, Color color) => ((ToolStripItem)item).ImageTransparentColor = color;

		internal static void SetItemName(object item, object name) => ((ToolStripItem)item).Name = (string)name;

		internal static void SetItemSize(object item, Size size) => ((ToolStripItem)item).Size = size;

		internal static void AddItemClickHandler(object item, object handler) => ((ToolStripItem)item).Click += (EventHandler)handler;

		internal static void AddItemMouseDownHandler(object item, object handler) => ((ToolStripItem)item).MouseDown += (MouseEventHandler)handler;

		internal static void AddItemMouseLeaveHandler(object item, object handler) => ((ToolStripItem)item).MouseLeave += (EventHandler)handler;

		internal static void AddItemMouseUpHandler(object item, object handler) => ((ToolStripItem)item).MouseUp += (MouseEventHandler)handler;

		/// <summary>
		/// Together with SetAutoScaleMode, this sets the design-time baseline that Windows Forms
		/// compares with the current font or DPI when it scales the form's children.
		/// </summary>
		internal static void SetAutoScaleDimensions(object control, SizeF value) => ((ContainerControl)control).AutoScaleDimensions = value;

		internal static void SetAutoScaleMode(object control, AutoScaleMode value) => ((ContainerControl)control).AutoScaleMode = value;

		/// <summary>
		/// Sets the size of the area inside the borders and title bar; the outer Size grows by the
		/// size of the frame.
		/// </summary>
		internal static void SetClientSize(object form, Size size) => ((Form)form).ClientSize = size;

		internal static object GetControls2(object control) => ((Control)control).Controls;

		internal static void SetControlName2(object control, object name) => ((Control)control).Name = (string)name;

		/// <summary>
		/// A form receives key events from its focused children first only when KeyPreview is on;
		/// see SetKeyPreview.
		/// </summary>
		internal static void AddKeyDownHandler(object control, object handler) => ((Control)control).KeyDown += (KeyEventHandler)handler;

		internal static void AddKeyUpHandler(object control, object handler) => ((Control)control).KeyUp += (KeyEventHandler)handler;

		internal static void EndInitObject(object component) => ((System.ComponentModel.ISupportInitialize)component).EndInit();

		/// <summary>
		/// Passing false resumes without forcing an immediate layout pass, so pending layout runs
		/// at the next layout event.
		/// </summary>
		internal static void ResumeControlLayout2(object control, bool performLayout) => ((Control)control).ResumeLayout(performLayout);

		/// <summary>
		/// Returns null when the variable is not set in the process environment.
		/// </summary>
		internal static object GetEnvironmentValue(object name) => Environment.GetEnvironmentVariable((string)name);

		/// <summary>
		/// The static String.Equals accepts nulls: two nulls are equal, and a null compared with a
		/// string is not; with OrdinalIgnoreCase, "PNG" equals "png".
		/// </summary>
		internal static bool EqualsWithComparison(object first, object second, StringComparison comparison) => String.Equals((string)first, (string)second, comparison);

		/// <summary>
		/// While capture is on, the control receives mouse messages even after the pointer leaves
		/// it, until capture is released or lost.
		/// </summary>
		internal static void SetCapture(object control, bool value) => ((Control)control).Capture = value;

		internal static string ResolveResourceId(int id) => (string)global::Resources2.ResourceStrings.agwv(id);

		internal static string Translate(object key) => (string)global::Localization.CultureSettings.ResolveCultureName(key);

		internal static void InitializeSettings() => Diagnostics2.Bootstrapper.agzk();

		/// <summary>
		/// The cursor files are not among the resources: a missing one falls back to the hand.
		/// </summary>
		internal static Cursor LoadCursor(System.IO.Stream stream) => stream == null ? Cursors.Hand : new Cursor(stream);

		internal static Type GetObjectType(object value) => value.GetType();

		/// <summary>
		/// Returns null when the assembly has no resource with that exact, case-sensitive name,
		/// which is the case LoadCursor turns into the hand cursor.
		/// </summary>
		internal static object OpenResourceStream(object assembly, object name) => ((System.Reflection.Assembly)assembly).GetManifestResourceStream((string)name);

		/// <summary>
		/// Delegate.Combine with a null side returns the other delegate unchanged, so the first
		/// subscription needs no special case; delegates of different types throw
		/// ArgumentException.
		/// </summary>
		internal static object CombineHandlers(object first, object second) => Delegate.Combine((Delegate)first, (Delegate)second);

		/// <summary>
		/// Removes the last occurrence of second from first's invocation list and returns null once
		/// the list is empty, so a field holding the result becomes null after the last handler is
		/// removed.
		/// </summary>
		internal static object RemoveHandler(object first, object second) => Delegate.Remove((Delegate)first, (Delegate)second);

		/// <summary>
		/// A null handler throws NullReferenceException here, so callers must check for subscribers
		/// first.
		/// </summary>
		internal static void InvokeEventHandler(object handler, object sender, object args) => ((EventHandler)handler)(sender, (EventArgs)args);

		/// <summary>
		/// string.Concat treats null arguments as empty strings and calls ToString on the others,
		/// so ConcatTwo(null, 5) gives "5".
		/// </summary>
		internal static object ConcatTwo(object first, object second) => string.Concat(first, second);

		internal static object ConcatThree(object first, object second, object third) => string.Concat(first, second, third);

		internal static object ConcatFour(object first, object second, object third, object fourth) => string.Concat(first, second, third, fourth);

		internal static object ConcatStrings(string[] parts) => string.Concat(parts);

		/// <summary>
		/// Throws FormatException when the format refers to an index beyond args, for example "{1}"
		/// with a single argument.
		/// </summary>
		internal static object FormatText(object format, object[] args) => string.Format((string)format, args);

		/// <summary>
		/// Uses an ordinal, case-sensitive comparison, and two nulls count as equal.
		/// </summary>
		internal static bool AreStringsEqual(object first, object second) => string.Equals((string)first, (string)second);

		/// <summary>
		/// Only null or an empty string counts: "" gives true, while " " and any non-string object
		/// such as 0 give false.
		/// </summary>
		internal static bool IsNullOrEmptyValue(object value) => value == null || value as string == string.Empty;

		internal static int MaxInt(int first, int second) => Math.Max(first, second);

		internal static int MinInt(int first, int second) => Math.Min(first, second);

		internal static long MaxLong(long first, long second) => Math.Max(first, second);

		internal static double MaxDouble(double first, double second) => Math.Max(first, second);

		internal static byte MaxByte(byte first, byte second) => Math.Max(first, second);

		/// <summary>
		/// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		internal static double RoundDouble(double value) => Math.Round(value);

		/// <summary>
		/// The timestamp is in Stopwatch ticks, not milliseconds; dividing a difference by
		/// Stopwatch.Frequency gives seconds, so 30000 ticks at a frequency of 10000000 is 3 ms.
		/// </summary>
		internal static long ReadTimestamp() => System.Diagnostics.Stopwatch.GetTimestamp();

		internal static DateTime GetNow() => DateTime.Now;

		/// <summary>
		/// GetNow gives local time and this one gives UTC; UTC values do not jump at
		/// daylight-saving changes.
		/// </summary>
		internal static DateTime GetCurrentTime() => DateTime.UtcNow;

		/// <summary>
		/// A value already of local kind is returned unchanged, and one of unspecified kind is
		/// treated as UTC and converted.
		/// </summary>
		internal static DateTime ConvertTime(DateTime time) => time.ToLocalTime();

		/// <summary>
		/// The format follows DateTime's standard or custom format rules and uses the current
		/// culture, for example "HH:mm:ss".
		/// </summary>
		internal static object FormatTime(DateTime time, object format) => time.ToString((string)format);

		internal static object GetNewLine() => Environment.NewLine;

		/// <summary>
		/// The statistics of the playback loop go to the error stream; they are written only while
		/// diagnostics are on.
		/// </summary>
		internal static object GetLogTarget() => Console.Error;

		/// <summary>
		/// Both this and WriteLogText write without a line ending; line breaks come from
		/// GetNewLine.
		/// </summary>
		internal static void AppendLogText(object target, object text) => ((System.IO.TextWriter)target).Write((string)text);

		internal static void WriteLogText(object target, object text) => ((System.IO.TextWriter)target).Write((string)text);

		internal static object GetExceptionType(object exception) => exception.GetType();

		/// <summary>
		/// Type.Name is the short name without the namespace, so an InvalidOperationException gives
		/// "InvalidOperationException".
		/// </summary>
		internal static object GetMemberName(object type) => ((Type)type).Name;

		internal static object GetExceptionMessage(object exception) => ((Exception)exception).Message;

		internal static bool IsControlDisposed(object control) => ((Control)control).IsDisposed;

		internal static bool IsControlVisible(object control) => ((Control)control).Visible;

		/// <summary>
		/// This flag reports whether the native window exists without creating it; BeginInvokeOn
		/// throws InvalidOperationException while it is false.
		/// </summary>
		internal static bool IsControlHandleCreated(object control) => ((Control)control).IsHandleCreated;

		/// <summary>
		/// Reading Handle creates the native window if it does not exist yet, so it should happen
		/// on the control's own thread.
		/// </summary>
		internal static IntPtr GetControlWindowHandle(object control) => ((Control)control).Handle;

		internal static Size GetClientSize(object control) => ((Control)control).ClientSize;

		internal static Color GetBackgroundColor(object control) => ((Control)control).BackColor;

		internal static uint ToArgbValue(Color color) => PixelScope2.PixelScopeInterop.ColorToRgbValue(color);

		/// <summary>
		/// Invalidate only marks the whole control for repainting; the paint happens later on the
		/// UI thread unless UpdateControl follows.
		/// </summary>
		internal static void InvalidateControl(object control) => ((Control)control).Invalidate();

		internal static void UpdateControl(object control) => ((Control)control).Update();

		internal static void SetControlVisible(object control, bool value) => ((Control)control).Visible = value;

		internal static void BringControlToFront(object control) => ((Control)control).BringToFront();

		internal static void SetControlCursor(object control, object cursor) => ((Control)control).Cursor = (Cursor)cursor;

		internal static void CloseForm(object form) => ((Form)form).Close();

		/// <summary>
		/// The delegate runs later on the thread that owns the control's handle; the call returns
		/// at once with an IAsyncResult typed as object.
		/// </summary>
		internal static object BeginInvokeOn(object control, object method) => ((Control)control).BeginInvoke((Delegate)method);

		/// <summary>Each resize of the control runs the handler.</summary>
		internal static void AttachHandler(object control, object handler) => ((Control)control).SizeChanged += (EventHandler)handler;

		/// <summary>
		/// With KeyPreview on, the form sees KeyDown and KeyUp before the focused child control
		/// does.
		/// </summary>
		internal static void SetKeyPreview(object form, bool value) => ((Form)form).KeyPreview = value;

		/// <summary>
		/// SetStyle is protected, so this class can call it only through an ImageViewerForm
		/// reference; ColorPanel has its own copy for the same reason.
		/// </summary>
		internal static void SetControlStyle(object form, ControlStyles styles, bool value) => ((ImageViewerForm)form).SetStyle(styles, value);

		/// <summary>
		/// The filter sees every message that passes through this thread's message loop, and it
		/// stays in the application's list, keeping its owner form reachable, until DisposeContext
		/// removes it.
		/// </summary>
		internal static void RegisterMessageFilter(object filter) => Application.AddMessageFilter((IMessageFilter)filter);

		/// <summary>
		/// Removes the filter from the application's list, after which its PreFilterMessage is no
		/// longer called.
		/// </summary>
		internal static void DisposeContext(object filter) => Application.RemoveMessageFilter((IMessageFilter)filter);

		internal static Message CreateWindowMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam) => Message.Create(handle, message, wParam, lParam);

		/// <summary>
		/// Releases brushes and Graphics objects created through these wrappers; a value that is
		/// not IDisposable fails at the cast.
		/// </summary>
		internal static void DisposeObject(object value) => ((IDisposable)value).Dispose();

		internal static void DisposeImage(object image) => ((Image)image).Dispose();

		/// <summary>A bitmap that GDI+ refuses to release is left to the finalizer.</summary>
		internal static void DisposeImageSafely(object image)
		{
			// Only the two listed exception types are swallowed; any other exception from Dispose
			// still reaches the caller.
			try
			{
				((Image)image).Dispose();
			}
			catch (ArgumentException)
			{
			}
			catch (InvalidOperationException)
			{
			}
		}

		internal static int GetImageWidth(object image) => ((Image)image).Width;

		internal static int GetImageHeight(object image) => ((Image)image).Height;

		internal static PixelFormat GetImagePixelFormat(object image) => ((Image)image).PixelFormat;

		/// <summary>
		/// Coordinates must lie in 0..Width-1 and 0..Height-1, or GetPixel throws
		/// ArgumentOutOfRangeException; an image that is not a Bitmap fails at the cast.
		/// </summary>
		internal static Color GetBitmapPixel(object image, int x, int y) => ((Bitmap)image).GetPixel(x, y);

		/// <summary>The side's adjustments applied to a copy of the frame; null when there are none to apply.</summary>
		internal static Bitmap GetWrappedValue(object image, object adjustments) => image != null && global::ImageFilters.GuidedFilter.IsSupportedValue(adjustments) ? global::ImageFilters.GuidedFilter.CreateLutBitmap(image, adjustments) : null;

		/// <summary>
		/// Turns automatic levels on or off on the adjustments object.
		/// </summary>
		internal static void SetEnabledState(object adjustments, bool value) => ((ImageProcessing.ImageAdjustments)adjustments).SetAutoLevels(value);

		/// <summary>
		/// Turns denoising on or off on the adjustments object.
		/// </summary>
		internal static void SetVisibleState(object adjustments, bool value) => ((ImageProcessing.ImageAdjustments)adjustments).SetDenoise(value);

		/// <summary>
		/// Turns sharpening on or off on the adjustments object.
		/// </summary>
		internal static void SetLockState(object adjustments, bool value) => ((ImageProcessing.ImageAdjustments)adjustments).SetSharpenEnabled(value);

		/// <summary>
		/// Reports whether the dock content is selected.
		/// </summary>
		internal static bool IsEntryReady(object document) => ((App.Docking3.ImageDockContent)document).IsSelected();

		internal static object GetDocumentLayout(object document) => App.Layout.FrameLayout.FromHandle(document);

		internal static uint GetPrimaryExtent(object layout) => ((App.Layout.FrameLayout)layout).GetPrimaryExtent();

		internal static uint GetOrientation(object layout) => ((App.Layout.FrameLayout)layout).GetOrientation();

		internal static bool GetHasTransparency(object layout) => ((App.Layout.FrameLayout)layout).GetHasTransparency();

		internal static bool GetIsInterlaced(object layout) => ((App.Layout.FrameLayout)layout).GetIsInterlaced();

		internal static bool IsMarkedReady(object source) => ((at.FrameSourceBase)source).IsSpecialKind();

		/// <summary>
		/// Returns whatever GetName yields for the frame source.
		/// </summary>
		internal static object GetFrameImage(object source) => ((Reading.IFrameSource)source).GetName();

		/// <summary>The main window's YUV panel, which turns one frame of bytes into a bitmap.</summary>
		internal static object ReadSnapshot(object owner) => ((App.Docking4.MainForm)owner).GetDockTheme();

		/// <summary>Negative when the panel could not convert the frame.</summary>
		internal int ProcessImageBytes(object panel, object data, App.Docking5.AnimatedImagePanel.DeviceState state, object bitmap) => ((App.Docking5.AnimatedImagePanel)panel).RenderIntoBitmap((byte[])data, state, (Bitmap)bitmap);

		/// <summary>
		/// This wrapper and the next three forward, in order, to PixelScopeInterop's convert,
		/// adjust, scale and present timings, each read as a double.
		/// </summary>
		internal static double ReadDrawTime() => PixelScope2.PixelScopeInterop.GetConvertMs();

		internal static double ReadAnchorXTime() => PixelScope2.PixelScopeInterop.GetAdjustMs();

		internal static double ReadAnchorYTime() => PixelScope2.PixelScopeInterop.GetScaleMs();

		internal static double ReadPaintTime() => PixelScope2.PixelScopeInterop.GetPresentMs();

		/// <summary>
		/// The getter returns the offset as negative values, for example (-40,-120) after scrolling
		/// 40 right and 120 down, while SetScrollPosition expects the positive form (40,120), so
		/// the sign must be flipped when writing a value back.
		/// </summary>
		internal static Point GetScrollPosition(object control) => ((ScrollableControl)control).AutoScrollPosition;

		internal static void SetScrollPosition(object control, Point value) => ((ScrollableControl)control).AutoScrollPosition = value;

		/// <summary>
		/// Sets the size of the scrollable content; when the client area is smaller than this size,
		/// auto-scroll shows scroll bars.
		/// </summary>
		internal static void SetContentSize(object control, Size value) => ((ScrollableControl)control).AutoScrollMinSize = value;

		internal static void SetAutoScroll(object control, bool value) => ((ScrollableControl)control).AutoScroll = value;

		internal static object GetVerticalScroll(object control) => ((ScrollableControl)control).VerticalScroll;

		internal static object GetHorizontalScroll(object control) => ((ScrollableControl)control).HorizontalScroll;

		internal static void SetScrollEnabled(object scroll, bool value) => ((ScrollProperties)scroll).Enabled = value;

		internal static void SetScrollVisible(object scroll, bool value) => ((ScrollProperties)scroll).Visible = value;

		internal static ToolStripContentPanel GetHostPanel(object container) => ((ToolStripContainer)container).ContentPanel;

		internal static object GetFirstPanel(object container) => ((SplitContainer)container).Panel1;

		internal static object GetSecondPanel(object container) => ((SplitContainer)container).Panel2;

		/// <summary>The toolbar rows of the host take the form's colour too.</summary>
		internal static void SetHostColor(object container, Color color)
		{
			ToolStripContainer host = (ToolStripContainer)container;
			host.BackColor = color;
			host.TopToolStripPanel.BackColor = color;
			host.BottomToolStripPanel.BackColor = color;
			host.LeftToolStripPanel.BackColor = color;
			host.RightToolStripPanel.BackColor = color;
		}

		internal static Color GetTextColor() => Color.Gainsboro;

		internal static void SetPanelAutoSize(object panel, bool value) => ((Panel)panel).AutoSize = value;

		internal static void SetPanelTabStop(object panel, bool value) => ((Panel)panel).TabStop = value;

		internal static int GetControlLeft(object control) => ((Control)control).Left;

		internal static int GetControlTop(object control) => ((Control)control).Top;

		internal static Rectangle GetControlBounds(object control) => ((Control)control).Bounds;

		/// <summary>
		/// Compares location and size together, so (0,0,100,50) and (10,0,100,50) differ even
		/// though their sizes match.
		/// </summary>
		internal static bool RectanglesDiffer(Rectangle first, Rectangle second) => first != second;

		internal static void SetControlBounds(object control, Rectangle value) => ((Control)control).Bounds = value;

		/// <summary>
		/// With true, the child controls are repainted as well; with false, only this control's own
		/// area is repainted.
		/// </summary>
		internal static void InvalidateWithChildren(object control, bool invalidateChildren) => ((Control)control).Invalidate(invalidateChildren);

		/// <summary>
		/// Windows Forms timers tick on the UI thread through the message loop, so a tick never
		/// overlaps other UI work; a stopped timer can be started again, unlike one passed to
		/// DisposeTimer.
		/// </summary>
		internal static void StopTimer(object timer) => ((System.Windows.Forms.Timer)timer).Stop();

		internal static void DisposeTimer(object timer) => ((System.Windows.Forms.Timer)timer).Dispose();

		/// <summary>
		/// Interval is in milliseconds and must be at least 1, otherwise the setter throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		internal static void SetTimerInterval(object timer, int interval) => ((System.Windows.Forms.Timer)timer).Interval = interval;

		internal static void AddTimerTickHandler(object timer, object handler) => ((System.Windows.Forms.Timer)timer).Tick += (EventHandler)handler;

		internal static void StartTimer(object timer) => ((System.Windows.Forms.Timer)timer).Start();

		internal static void SetItemText(object item, object text) => ((ToolStripItem)item).Text = (string)text;

		internal static void InvalidateItem(object item) => ((ToolStripItem)item).Invalidate();

		internal static object GetItemFont(object item) => ((ToolStripItem)item).Font;

		/// <summary>
		/// Measures a single line of text in pixels with GDI text rendering, and the result can
		/// differ from what Graphics.MeasureString gives for the same text.
		/// </summary>
		internal static Size MeasureTextSize(object text, object font) => TextRenderer.MeasureText((string)text, (Font)font);

		internal static void SetItemAutoSize(object item, bool value) => ((ToolStripItem)item).AutoSize = value;

		/// <summary>
		/// An explicit width holds only while the item's AutoSize is off, which SetItemAutoSize
		/// controls.
		/// </summary>
		internal static void SetItemWidth(object item, int value) => ((ToolStripItem)item).Width = value;

		internal static void SetItemTextAlign(object item, ContentAlignment value) => ((ToolStripItem)item).TextAlign = value;

		internal static void ApplyIcon(object item, App.Docking4.MainForm.IconKind kind) => App.Docking4.MainForm.StyleToolButton(item, kind);

		internal static void SetStripAutoSize(object strip, bool value) => ((ToolStrip)strip).AutoSize = value;

		/// <summary>
		/// With overflow off, items that do not fit are hidden instead of moved to an overflow
		/// menu.
		/// </summary>
		internal static void SetStripCanOverflow(object strip, bool value) => ((ToolStrip)strip).CanOverflow = value;

		/// <summary>
		/// A stretched strip fills the full length of its tool strip panel row.
		/// </summary>
		internal static void SetStripStretch(object strip, bool value) => ((ToolStrip)strip).Stretch = value;

		internal static void SetStripPadding(object strip, Padding value) => ((ToolStrip)strip).Padding = value;

		internal static void SetStripMargin(object strip, Padding value) => ((ToolStrip)strip).Margin = value;

		/// <summary>
		/// Only sets Alignment on each item and does not add the items to any strip; a null array
		/// throws NullReferenceException.
		/// </summary>
		internal void AddAlignedItems(ToolStripItemAlignment alignment, ToolStripItem[] items)
		{
			foreach (ToolStripItem item in items)
			{
				item.Alignment = alignment;
			}
		}

		/// <summary>
		/// KeyCode excludes modifier flags, so Ctrl+S gives Keys.S; modifiers come from
		/// GetModifierKeys.
		/// </summary>
		internal static Keys GetKeyCode(object args) => ((KeyEventArgs)args).KeyCode;

		internal static void SetHandled(object args, bool value) => ((KeyEventArgs)args).Handled = value;

		/// <summary>
		/// Setting SuppressKeyPress to true also sets Handled and keeps the matching KeyPress event
		/// from being raised.
		/// </summary>
		internal static void SetSuppressKeyPress(object args, bool value) => ((KeyEventArgs)args).SuppressKeyPress = value;

		/// <summary>
		/// Reads the modifier state at the moment of the call, not as it was when a queued message
		/// was posted.
		/// </summary>
		internal static Keys GetModifierKeys() => Control.ModifierKeys;

		internal static MouseButtons GetMouseButton(object args) => ((MouseEventArgs)args).Button;

		/// <summary>
		/// The coordinates are relative to the control or item that raised the event.
		/// </summary>
		internal static int GetMouseX(object args) => ((MouseEventArgs)args).X;

		internal static int GetMouseY(object args) => ((MouseEventArgs)args).Y;

		internal static ToolStrip GetToolStrip(object args) => ((ToolStripRenderEventArgs)args).ToolStrip;

		internal static Color GetToolStripBackColor(object strip) => ((ToolStrip)strip).BackColor;

		internal static Graphics GetRenderGraphics(object args) => ((ToolStripRenderEventArgs)args).Graphics;

		internal static Rectangle GetAffectedBounds(object args) => ((ToolStripRenderEventArgs)args).AffectedBounds;

		internal static void PaintRectangle(object graphics, object brush, Rectangle bounds) => ((Graphics)graphics).FillRectangle((Brush)brush, bounds);

		/// <summary>
		/// A panel with user painting, opaque drawing and all painting in WM_PAINT, whose two paint
		/// overrides are empty; neither calls its base, so no background is erased and the Paint
		/// event is not raised for this panel.
		/// </summary>
		sealed class ColorPanel : Panel {
			
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				public ColorPanel()
				{
					// The bootstrap call runs before any style is set.
					EnsureLoaded();
					SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
				}

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnPaintBackground(PaintEventArgs e) { }
				
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnPaint(PaintEventArgs e) { }

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static void EnsureLoaded() => Diagnostics2.Bootstrapper.agzk();

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static void SetControlStyle(object control, ControlStyles styles, bool value) => ((ColorPanel)control).SetStyle(styles, value);
		}

		/// <summary>
		/// Lets the owning form act on plain key presses before they reach the focused control; it
		/// does not register itself, so it acts only after it is passed to RegisterMessageFilter.
		/// </summary>
		sealed class HotkeyFilter : IMessageFilter {
				private const int WM_KEYDOWN = 0x0100;
				/// <summary>
				/// WM_SYSKEYDOWN arrives for F10 and for keys pressed with Alt; Alt combinations
				/// are then dropped by the modifier test below.
				/// </summary>
				private const int WM_SYSKEYDOWN = 0x0104;

				/// <summary>
				/// The form this filter reports to; it is compared by reference with
				/// activeInstance.
				/// </summary>
				readonly object owner;
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				public HotkeyFilter(ImageViewerForm e)
				{
					ReloadSettings();
					owner = e;
				}

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				public bool PreFilterMessage(ref Message e)
				{
					// Each early false lets the message continue to normal dispatch, so a null,
					// disposed, inactive or hidden owner never receives keys.
					if (owner == null) { return false; }
					if (IsControlDisposed(owner)) { return false; }
					// Only the form currently held in activeInstance handles keys, so with several
					// viewers open, one press reaches a single form.
					if (activeInstance != owner) { return false; }
					if (!IsControlVisible(owner)) { return false; }
					if (e.Msg != WM_KEYDOWN && e.Msg != WM_SYSKEYDOWN) { return false; }
					// If Ctrl, Shift or Alt is held, the key passes through unfiltered, leaving
					// such combinations to the focused control.
					if (GetModifierKeys() != Keys.None) { return false; }
					// For key-down messages, wParam carries the virtual-key code in its low 16
					// bits, and these match the Keys values: the A key gives 0x41, which is
					// Keys.A.
					Keys key = (Keys)(ToIntValue(e.WParam) & 0xFFFF);
					// Control.FromHandle maps the window receiving the key to its control, and
					// when IsTextEditingControl accepts that control, the key is left for normal
					// dispatch.
					if (IsOwnedControl(FindControlByHandle(e.HWnd))) { return false; }
					// Returning true removes the message from the loop, so HandleCommandKey's
					// result decides whether the focused control still sees the key.
					return ForwardKeyToOwner(owner, key);
				}

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static void ReloadSettings() => Diagnostics2.Bootstrapper.agzk();

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool IsControlDisposed(object e) => ((Control)e).IsDisposed;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool IsControlVisible(object e) => ((Control)e).Visible;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static Keys GetModifierKeys() => Control.ModifierKeys;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static int ToIntValue(IntPtr e) => (int)e;

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static object FindControlByHandle(IntPtr e) => Control.FromHandle(e);

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool IsOwnedControl(object e) => IsTextEditingControl(e);

				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				internal static bool ForwardKeyToOwner(object e, Keys key) => ((ImageViewerForm)e).HandleCommandKey(key);
		}

		sealed partial class ButtonRenderer : ToolStripProfessionalRenderer {
				/// <summary>
				/// Fills the affected area with the strip's own back colour in place of the base
				/// renderer's background; a null event or strip skips painting entirely.
				/// </summary>
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
				{
					if (e == null) { return; }
					if (GetToolStrip(e) == null) { return; }
					SolidBrush brush = new SolidBrush(GetToolStripBackColor(GetToolStrip(e)));
					try
					{
						PaintRectangle(GetRenderGraphics(e), brush, GetAffectedBounds(e));
					}
					finally
					{
						// Disposing the brush in finally releases the GDI+ brush even when
						// painting throws.
						if (brush != null) DisposeObject(brush);
					}
				}

				/// <summary>
				/// This empty override means the base renderer's border is not drawn around strips
				/// that use this renderer.
				/// </summary>
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) { }
		}
	}
}

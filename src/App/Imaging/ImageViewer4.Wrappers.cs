/*
 * Static helpers on the ImageViewer4 form. Each takes its target as a loosely typed object, casts
 * it to the concrete WinForms, GDI+ or dialog type, and does one thing: reads or sets a property,
 * subscribes a handler, or calls one method. A wrong argument type throws InvalidCastException at
 * the cast. A null argument passes the cast and then fails on the member access. The nested
 * ButtonRenderer uses the render-argument accessors near the end to paint tool strips flat. Most
 * helpers carry NoInlining, which stops the JIT from folding them into their callers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Imaging {
    public partial class ImageViewer4 : Form {
        private sealed partial class ButtonRenderer : ToolStripProfessionalRenderer {
            /// <summary>
            /// Paints only AffectedBounds with a solid brush in the strip's BackColor, which
            /// replaces the professional renderer's gradient with a flat fill. It returns early if
            /// the arguments or their strip are null. A new brush is created on every paint and
            /// released in the finally block, so it is freed even when the fill throws.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
                // Without this guard, GetToolStrip would cast a null e successfully and then throw
                // NullReferenceException when it reads the ToolStrip property.
                if (e == null || GetToolStrip(e) == null) {
                    return;
                }
                SolidBrush brush = new SolidBrush(GetBackColor(GetToolStrip(e)));
                try {
                    // The Graphics belongs to the paint pass that raised the event, so it is used
                    // here but not disposed.
                    FillBrushRectangle(GetRenderGraphics(e), brush, GetAffectedBounds(e));
                } finally {
                    if (brush != null) {
                        // DisposeObject casts to IDisposable, so it works for the brush without a
                        // brush-specific helper.
                        DisposeObject(brush);
                    }
                }
            }

            /// <summary>
            /// An empty override that never calls the base method, so no border line is drawn
            /// around the strip.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
            }
        }

        /// <summary>
        /// Casts to the common base TableLayoutStyle, so the same helper serves both RowStyle and
        /// ColumnStyle objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStyleSizeType(object style, SizeType value) {
            ((TableLayoutStyle)style).SizeType = value;
        }

        /// <summary>
        /// The meaning of Width depends on the style's SizeType: pixels for Absolute, a share of
        /// the spare width for Percent, and ignored for AutoSize. For example, with Percent, 50
        /// takes half of the width left over.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetColumnWidth(object style, float value) {
            ((ColumnStyle)style).Width = value;
        }

        /// <summary>
        /// Forwards the button and kind unchanged to MainForm.StyleToolButton; no cast is done
        /// here, so the callee decides what the button must be.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyViewSetting(object button, App.Docking4.MainForm.IconKind kind) {
            App.Docking4.MainForm.StyleToolButton(button, kind);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetImageWidth(object image) {
            return ((Image)image).Width;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetImageHeight(object image) {
            return ((Image)image).Height;
        }

        /// <summary>
        /// Setting a non-empty AutoScrollMinSize also turns AutoScroll on, so scroll bars appear
        /// whenever the client area is smaller than this size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScrollMinSize(object control, Size value) {
            ((ScrollableControl)control).AutoScrollMinSize = value;
        }

        /// <summary>
        /// string.Concat treats a null string as empty, so ConcatStrings(null, "x") gives "x". A
        /// non-string argument throws at the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second) {
            return string.Concat((string)first, (string)second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Size GetControlSize(object control) {
            return ((Control)control).Size;
        }

        /// <summary>
        /// WinForms reports AutoScrollPosition as negative offsets. After scrolling 120 pixels
        /// right, X reads -120.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Point GetAutoScrollPosition(object control) {
            return ((ScrollableControl)control).AutoScrollPosition;
        }

        /// <summary>
        /// The setter takes positive offsets, the opposite sign of the getter. To restore the view
        /// read as (-120, -40), pass (120, 40).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScrollPosition(object control, Point value) {
            ((ScrollableControl)control).AutoScrollPosition = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MouseButtons GetMouseButton(object args) {
            return ((MouseEventArgs)args).Button;
        }

        /// <summary>
        /// X and Y are relative to the client area of the control that raised the event, not to the
        /// screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMouseX(object args) {
            return ((MouseEventArgs)args).X;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMouseY(object args) {
            return ((MouseEventArgs)args).Y;
        }

        /// <summary>
        /// Delta counts in units of 120 per wheel notch. One notch away from the user gives 120,
        /// and one notch toward the user gives -120.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetWheelDelta(object args) {
            return ((MouseEventArgs)args).Delta;
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double RoundValue(double value) {
            return Math.Round(value);
        }

        /// <summary>
        /// A null handler survives the cast and then throws NullReferenceException on Invoke, so
        /// callers must check for subscribers first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RaiseEventHandler(object handler, object sender, object args) {
            ((EventHandler)handler).Invoke(sender, (EventArgs)args);
        }

        /// <summary>
        /// Update repaints any already-invalidated region synchronously before returning; it does
        /// not invalidate anything by itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ForceControlUpdate(object control) {
            ((Control)control).Update();
        }

        /// <summary>
        /// This Graphics is only valid inside the Paint handler that received these arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPaintGraphics(object args) {
            return ((PaintEventArgs)args).Graphics;
        }

        /// <summary>
        /// Controls how DrawImage resamples when it scales; NearestNeighbor keeps hard pixel edges
        /// when zoomed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetInterpolationMode(object graphics, InterpolationMode value) {
            ((Graphics)graphics).InterpolationMode = value;
        }

        /// <summary>
        /// Decides whether pixel coordinates refer to pixel corners or centres, which shifts scaled
        /// output by half a pixel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPixelOffsetMode(object graphics, PixelOffsetMode value) {
            ((Graphics)graphics).PixelOffsetMode = value;
        }

        /// <summary>
        /// Stretches the whole image into the given rectangle. A 100x50 image drawn with width 200
        /// and height 100 appears at twice its size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DrawScaledImage(object graphics, object image, int x, int y, int width, int height) {
            ((Graphics)graphics).DrawImage((Image)image, x, y, width, height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposePen(object pen) {
            ((Pen)pen).Dispose();
        }

        /// <summary>
        /// Checks the same IsDisposed flag as IsSurfaceDisposed below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsControlDisposed(object control) {
            return ((Control)control).IsDisposed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Color GetBackColor(object control) {
            return ((Control)control).BackColor;
        }

        /// <summary>
        /// Returns whatever PixelScopeInterop.ColorToRgbValue computes for the colour; no
        /// conversion happens here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static uint ToArgbValue(Color color) {
            return PixelScope2.PixelScopeInterop.ColorToRgbValue(color);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeImage(object image) {
            ((Image)image).Dispose();
        }

        /// <summary>
        /// Can call the protected OnFormClosed because it is inside the class. This raises the
        /// FormClosed event to its subscribers. The cast limits it to ImageViewer4 instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RaiseFormClosed(object form, object args) {
            ((ImageViewer4)form).OnFormClosed((FormClosedEventArgs)args);
        }

        /// <summary>
        /// Converts client coordinates to screen coordinates. It is identical to MapPointToScreen
        /// further down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Point ConvertPointToScreen(object control, Point point) {
            return ((Control)control).PointToScreen(point);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetControlHeight(object control) {
            return ((Control)control).Height;
        }

        /// <summary>
        /// Math.Min on floats returns NaN if either argument is NaN. Otherwise MinOfFloats(0.5f,
        /// 0.667f) gives 0.5f.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float MinOfFloats(float first, float second) {
            return Math.Min(first, second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSurfaceDisposed(object control) {
            return ((Control)control).IsDisposed;
        }

        /// <summary>
        /// Queues the delegate onto the control's UI thread and returns an IAsyncResult at once. It
        /// throws InvalidOperationException if the control has no window handle yet, which
        /// IsHandleReady can check first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StartInvokeDelegate(object control, object method) {
            return ((Control)control).BeginInvoke((Delegate)method);
        }

        /// <summary>
        /// Raises SizeChanged on the form through its protected virtual method, including any
        /// override on ImageViewer4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RaiseSizeChanged(object control, object args) {
            ((ImageViewer4)control).OnSizeChanged((EventArgs)args);
        }

        /// <summary>
        /// Visible also reads false when any parent is hidden, not only when this control's own
        /// flag is off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsControlVisible(object control) {
            return ((Control)control).Visible;
        }

        /// <summary>
        /// Passes owner and state to Session.SessionGuard.ShowConfirmation and returns its answer
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MatchesFilter(object owner, fu.DockState2 state) {
            return Session.SessionGuard.ShowConfirmation(owner, state);
        }

        /// <summary>
        /// Refresh invalidates the control and its children, then repaints at once. It is the
        /// synchronous form of InvalidateControl.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RedrawControl(object control) {
            ((Control)control).Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogTitle(object dialog, object title) {
            ((FileDialog)dialog).Title = (string)title;
        }

        /// <summary>
        /// A filter must be pairs of "description|pattern" separated by bars; a malformed string
        /// throws ArgumentException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFilter(object dialog, object filter) {
            ((FileDialog)dialog).Filter = (string)filter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetOverwritePrompt(object dialog, bool value) {
            ((SaveFileDialog)dialog).OverwritePrompt = value;
        }

        /// <summary>
        /// Blocks until the user closes the dialog; OK means a file was chosen, and Cancel means
        /// none was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowDialogResult(object dialog) {
            return ((CommonDialog)dialog).ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Rectangle GetClientBounds(object control) {
            // The client rectangle always starts at (0, 0) and excludes borders and scroll bars.
            return ((Control)control).ClientRectangle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Rectangle ConvertRectangleToScreen(object control, Rectangle rectangle) {
            return ((Control)control).RectangleToScreen(rectangle);
        }

        /// <summary>
        /// The returned Graphics must be released with DisposeGraphics. GDI+ refuses to create one
        /// for images with an indexed pixel format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateGraphicsFromImage(object image) {
            return Graphics.FromImage((Image)image);
        }

        /// <summary>
        /// Source coordinates are in screen space and destination coordinates are in the target
        /// image. Whatever is on screen there, including overlapping windows, is copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyScreenRegion(object graphics, int sourceX, int sourceY, int destinationX, int destinationY, Size size) {
            ((Graphics)graphics).CopyFromScreen(sourceX, sourceY, destinationX, destinationY, size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeGraphics(object graphics) {
            ((Graphics)graphics).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSelectedFileName(object dialog) {
            // Returns the chosen path as object; it is only meaningful after ShowDialogResult
            // returned OK.
            return ((FileDialog)dialog).FileName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPngFormat() {
            return ImageFormat.Png;
        }

        /// <summary>
        /// Encodes with the given format and replaces an existing file of the same name. GDI+
        /// failures surface as ExternalException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SaveImageToFile(object image, object fileName, object format) {
            ((Image)image).Save((string)fileName, (ImageFormat)format);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object exception) {
            return ((Exception)exception).Message;
        }

        /// <summary>
        /// Passes the message to MessageDialogs.ShowError and returns its result unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowConfirmation(object message) {
            return Common.MessageDialogs.ShowError(message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ScrollOrientation GetScrollOrientation(object args) {
            return ((ScrollEventArgs)args).ScrollOrientation;
        }

        /// <summary>
        /// NewValue is the position after the scroll. GetScrollOrientation tells whether it is
        /// horizontal or vertical.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetScrollNewValue(object args) {
            return ((ScrollEventArgs)args).NewValue;
        }

        /// <summary>
        /// Close raises FormClosing first, where a handler can cancel it, and only then FormClosed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseForm(object form) {
            ((Form)form).Close();
        }

        /// <summary>
        /// Screen.FromControl picks the screen holding the largest part of the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetScreenFromControl(object control) {
            return Screen.FromControl((Control)control);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object form, FormStartPosition value) {
            ((Form)form).StartPosition = value;
        }

        /// <summary>
        /// Sets the same property as SetFormBorderStyle further down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBorderStyle(object form, FormBorderStyle value) {
            ((Form)form).FormBorderStyle = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWindowState(object form, FormWindowState value) {
            ((Form)form).WindowState = value;
        }

        /// <summary>
        /// Bounds covers the whole monitor, including areas such as the taskbar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Rectangle GetScreenBounds(object screen) {
            return ((Screen)screen).Bounds;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlBounds(object control, Rectangle value) {
            ((Control)control).Bounds = value;
        }

        /// <summary>
        /// DesktopBounds is measured in desktop coordinates, which leave out the taskbar, unlike
        /// Bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDesktopBounds(object form, Rectangle value) {
            ((Form)form).DesktopBounds = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTopMost(object form, bool value) {
            ((Form)form).TopMost = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowControl(object control) {
            ((Control)control).Show();
        }

        /// <summary>
        /// The global:: prefix is required because the bare name ImageViewer4 here would resolve to
        /// this enclosing form class, not the top-level namespace holding ImageViewerForm.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeLsRoutine(object form) {
            ((global::ImageViewer4.ImageViewerForm)form).FitToWindow();
        }

        /// <summary>
        /// Returns false when the control cannot take focus, for example while it is hidden or
        /// disabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FocusControl(object control) {
            return ((Control)control).Focus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckState(object target) {
            // Returns IsSizeValid's result for the target unchanged.
            return IsSizeValid(target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Point MapPointToScreen(object control, Point point) {
            return ((Control)control).PointToScreen(point);
        }

        /// <summary>
        /// The Point overload of CopyFromScreen, with the same screen-to-image coordinate rules as
        /// CopyScreenRegion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyScreenArea(object graphics, Point source, Point destination, Size size) {
            ((Graphics)graphics).CopyFromScreen(source, destination, size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseImage(object image) {
            ((Image)image).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Keys GetKeyCode(object args) {
            // KeyCode leaves out modifier flags, so Ctrl+S reads as Keys.S.
            return ((KeyEventArgs)args).KeyCode;
        }

        /// <summary>
        /// Calls the protected Dispose(bool) of ImageViewer4; true also releases managed
        /// components, not just unmanaged resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeForm(object form, bool disposing) {
            ((ImageViewer4)form).Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type ResolveType(RuntimeTypeHandle handle) {
            return Type.GetTypeFromHandle(handle);
        }

        /// <summary>
        /// Must be paired with a later FinishInitialization on the same component, so property
        /// changes in between are applied as one batch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartInitialization(object component) {
            ((ISupportInitialize)component).BeginInit();
        }

        /// <summary>
        /// Layout pauses nest: each PauseLayout needs a matching ResumeControlLayout2 before layout
        /// runs again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PauseLayout(object control) {
            ((Control)control).SuspendLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPanelOrientation(object panel, Orientation value) {
            ((ToolStripPanel)panel).Orientation = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPanelRowMargin(object panel, Padding value) {
            ((ToolStripPanel)panel).RowMargin = value;
        }

        /// <summary>
        /// Wheel events go to the control with focus, so the handler only fires while this control
        /// has focus.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseWheelHandler(object control, object handler) {
            ((Control)control).MouseWheel += (MouseEventHandler)handler;
        }

        /// <summary>
        /// The distance is measured in pixels from the left or top edge, depending on the
        /// container's orientation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSplitterDistance(object container, int value) {
            ((SplitContainer)container).SplitterDistance = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSplitterWidth(object container, int value) {
            ((SplitContainer)container).SplitterWidth = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTabIndex(object control, int value) {
            ((Control)control).TabIndex = value;
        }

        /// <summary>
        /// Scroll fires for scroll bar movement on this control; the arguments carry orientation
        /// and the new value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddScrollHandler(object control, object handler) {
            ((ScrollableControl)control).Scroll += (ScrollEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddPaintHandler(object control, object handler) {
            ((Control)control).Paint += (PaintEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddDoubleClickHandler(object control, object handler) {
            ((Control)control).MouseDoubleClick += (MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseDownHandler(object control, object handler) {
            ((Control)control).MouseDown += (MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseMoveHandler(object control, object handler) {
            ((Control)control).MouseMove += (MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseUpHandler(object control, object handler) {
            ((Control)control).MouseUp += (MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemDisplayStyle(object item, ToolStripItemDisplayStyle value) {
            ((ToolStripItem)item).DisplayStyle = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceObject(object resources, object name) {
            // GetObject returns null when no resource has that name, and SetItemImage then clears
            // the item's image.
            return ((ResourceManager)resources).GetObject((string)name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemImage(object item, object image) {
            ((ToolStripItem)item).Image = (Image)image;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Color GetMagentaColor() {
            return Color.Magenta;
        }

        /// <summary>
        /// Pixels exactly matching this colour, Magenta from GetMagentaColor, are drawn transparent
        /// in the item's image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemTransparentColor(object item, Color value) {
            ((ToolStripItem)item).ImageTransparentColor = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemName(object item, object name) {
            ((ToolStripItem)item).Name = (string)name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemSize(object item, Size value) {
            ((ToolStripItem)item).Size = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddItemClickHandler(object item, object handler) {
            ((ToolStripItem)item).Click += (EventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddItemMouseDownHandler(object item, object handler) {
            ((ToolStripItem)item).MouseDown += (MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddItemMouseLeaveHandler(object item, object handler) {
            ((ToolStripItem)item).MouseLeave += (EventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddItemMouseUpHandler(object item, object handler) {
            ((ToolStripItem)item).MouseUp += (MouseEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemRightToLeft(object item, RightToLeft value) {
            ((ToolStripItem)item).RightToLeft = value;
        }

        /// <summary>
        /// With RightToLeft on, this flag mirrors the item image horizontally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemMirrorImage(object item, bool value) {
            ((ToolStripItem)item).RightToLeftAutoMirrorImage = value;
        }

        /// <summary>
        /// Together with AutoScaleMode, the stored design dimensions are compared with the current
        /// ones. With Font mode, (6, 13) at design time and (8, 16) at run time stretch widths by
        /// 8/6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleDimensions(object container, SizeF value) {
            ((ContainerControl)container).AutoScaleDimensions = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleMode(object container, AutoScaleMode value) {
            ((ContainerControl)container).AutoScaleMode = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object form, Size value) {
            ((Form)form).ClientSize = value;
        }

        /// <summary>
        /// False removes the caption buttons and the window menu from the title bar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlBox(object form, bool value) {
            ((Form)form).ControlBox = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormBorderStyle(object form, FormBorderStyle value) {
            ((Form)form).FormBorderStyle = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlName2(object control, object name) {
            ((Control)control).Name = (string)name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddShownHandler(object form, object handler) {
            ((Form)form).Shown += (EventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddKeyDownHandler(object control, object handler) {
            ((Control)control).KeyDown += (KeyEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddKeyUpHandler(object control, object handler) {
            ((Control)control).KeyUp += (KeyEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FinishInitialization(object component) {
            ((ISupportInitialize)component).EndInit();
        }

        /// <summary>
        /// With performLayout true, any layout requested while paused runs immediately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout2(object control, bool performLayout) {
            ((Control)control).ResumeLayout(performLayout);
        }

        internal static void SetControlLocation(object control, Point value) {
            ((Control)control).Location = value;
        }

        internal static void SetControlSize(object control, Size value) {
            ((Control)control).Size = value;
        }

        /// <summary>
        /// The panels are created by SplitContainer itself; children are added to them, not to the
        /// container.
        /// </summary>
        internal static object GetPanel1(object container) {
            return ((SplitContainer)container).Panel1;
        }

        internal static object GetPanel2(object container) {
            return ((SplitContainer)container).Panel2;
        }

        internal static object GetContentPanel(object container) {
            return ((ToolStripContainer)container).ContentPanel;
        }

        /// <summary>
        /// Returned as object for AddControl, which casts it back to ControlCollection.
        /// </summary>
        internal static object GetControls(object control) {
            return ((Control)control).Controls;
        }


        /// <summary>
        /// Adding a control that already has a parent moves it out of the old parent's collection.
        /// </summary>
        internal static void AddControl(object controls, object control) {
            ((Control.ControlCollection)controls).Add((Control)control);
        }

        internal static void SetAutoScroll(object control, bool value) {
            ((ScrollableControl)control).AutoScroll = value;
        }


        /// <summary>
        /// With DockStyle.Fill the control takes whatever space the earlier-docked siblings leave.
        /// </summary>
        internal static void SetDock(object control, DockStyle value) {
            ((Control)control).Dock = value;
        }

        internal static void SetGripStyle(object strip, ToolStripGripStyle value) {
            ((ToolStrip)strip).GripStyle = value;
        }

        internal static void SetImageScalingSize(object strip, Size value) {
            ((ToolStrip)strip).ImageScalingSize = value;
        }

        internal static object GetStripItems(object strip) {
            return ((ToolStrip)strip).Items;
        }

        /// <summary>
        /// AddRange adds the items in array order, which sets their order on the strip.
        /// </summary>
        internal static void AddItemRange(object items, ToolStripItem[] value) {
            ((ToolStripItemCollection)items).AddRange(value);
        }

        internal static void SetRenderMode(object strip, ToolStripRenderMode value) {
            ((ToolStrip)strip).RenderMode = value;
        }

        internal static void SetItemAlignment(object item, ToolStripItemAlignment value) {
            ((ToolStripItem)item).Alignment = value;
        }

        /// <summary>
        /// Text and ToolTipText are separate; an empty ToolTipText lets the strip fall back to Text
        /// for automatic tooltips.
        /// </summary>
        internal static void SetItemText(object item, object text) {
            ((ToolStripItem)item).Text = (string)text;
        }

        internal static void SetItemToolTipText(object item, object text) {
            ((ToolStripItem)item).ToolTipText = (string)text;
        }

        internal static void SetControlText(object control, object text) {
            ((Control)control).Text = (string)text;
        }

        internal static void SetKeyPreview(object form, bool value) {
            ((Form)form).KeyPreview = value;
        }

        internal static void SetCursor(object control, object cursor) {
            ((Control)control).Cursor = (Cursor)cursor;
        }

        /// <summary>
        /// Invalidate only marks the control for repainting; the paint happens later when the
        /// message loop runs.
        /// </summary>
        internal static void InvalidateControl(object control) {
            ((Control)control).Invalidate();
        }

        internal static int Min(int first, int second) {
            return Math.Min(first, second);
        }

        /// <summary>
        /// Min and Max nest into a clamp: Max(0, Min(300, 350)) gives 300, and Max(0, Min(300, -5))
        /// gives 0.
        /// </summary>
        internal static int Max(int first, int second) {
            return Math.Max(first, second);
        }

        internal static Size GetClientSize(object control) {
            return ((Control)control).ClientSize;
        }

        internal static IntPtr GetHandle(object control) {
            // Reading Handle creates the window handle if none exists yet.
            return ((Control)control).Handle;
        }

        internal static void DisposeObject(object value) {
            ((IDisposable)value).Dispose();
        }

        internal static void BringFormToFront(object form) {
            ((Form)form).BringToFront();
        }

        internal static void ActivateForm(object form) {
            ((Form)form).Activate();
        }

        /// <summary>
        /// This and the next three accessors feed ButtonRenderer's background painting.
        /// </summary>
        internal static ToolStrip GetToolStrip(object args) {
            return ((ToolStripRenderEventArgs)args).ToolStrip;
        }

        internal static Graphics GetRenderGraphics(object args) {
            return ((ToolStripRenderEventArgs)args).Graphics;
        }

        internal static Rectangle GetAffectedBounds(object args) {
            return ((ToolStripRenderEventArgs)args).AffectedBounds;
        }

        internal static void FillBrushRectangle(object graphics, object brush, Rectangle bounds) {
            ((Graphics)graphics).FillRectangle((Brush)brush, bounds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsHandleReady(object control) {
            // Tells whether StartInvokeDelegate can queue work yet; before handle creation,
            // BeginInvoke throws.
            return ((Control)control).IsHandleCreated;
        }

        /// <summary>
        /// Asks the control to lay out its children now instead of waiting for the next layout
        /// pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyLayout(object control) {
            ((Control)control).PerformLayout();
        }
    }
}

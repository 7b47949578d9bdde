/*
 * Shows a frozen copy of a screen rectangle in a form that is placed exactly over that rectangle.
 * UpdateLayered first tries to copy the pixels with GDI into a cached memory device context and
 * its section bitmap. If that fails, it falls back to Graphics.CopyFromScreen into the Owner
 * bitmap, and OnPaint later draws whichever copy exists. The memory DC, its bitmap, the object
 * previously selected into it and CaptureSize are shared state: EnsureLayer builds it,
 * CopyScreenArea fills it and ReleaseLayer tears it down in reverse order. Release hides and
 * detaches the form but keeps the cached surfaces, while Dispose frees them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Hosting;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        private sealed partial class DisplayCaptureForm : Form
        {
            /// <summary>
            /// Runs once before the class is first used and fixes the two static IntPtr fields that
            /// UpdateLayered passes on; the values are used as given.
            /// </summary>
            static DisplayCaptureForm()
            {
                DpiAwarenessDefault = new IntPtr(-1);
                DpiAwarenessPerMonitor = new IntPtr(-4);
            }

            /// <summary>
            /// Captures bounds and shows the form over it, returning true only when the window was
            /// positioned. A disposed form, zero or negative width or height, or a failed
            /// IsDpiAwarenessSupported check returns false before anything is captured or shown.
            /// Any later false return, and any exception, goes through Release so the form is not
            /// left visible or owned.
            /// </summary>
            public bool UpdateLayered(Rectangle bounds, Form owner)
            {
                if (IsObjectDisposed(this))
                {
                    return false;
                }
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    return false;
                }
                if (!IsDpiAwarenessSupported())
                {
                    return false;
                }
                try
                {
                    // The context lives for the whole operation and is disposed in the finally
                    // block on every path; when its IsValid reports false the method returns
                    // without touching the screen or the form.
                    CaptureContext context = new CaptureContext();
                    try
                    {
                        if (!IsLayerInfoValid(context))
                        {
                            return false;
                        }
                        // Set on failure too, because OnPaint reads IsCaptured to choose which
                        // copy to draw; false switches to the managed fallback below.
                        IsCaptured = CopyScreenArea(bounds);
                        if (!IsCaptured)
                        {
                            // Makes the Owner bitmap exactly bounds.Size, e.g. 640x480 for a
                            // 640x480 rectangle, reusing the existing bitmap when its size already
                            // matches.
                            EnsureSurface(bounds.Size);
                            Graphics graphics = (Graphics)GetGraphicsFromImage(Owner);
                            try
                            {
                                CopyFromScreen2(graphics, bounds.Location, Point.Empty, bounds.Size, CopyPixelOperation.SourceCopy);
                            }
                            finally
                            {
                                if (graphics != null)
                                {
                                    DisposeObject(graphics);
                                }
                            }
                        }
                        // The capture is already taken at this point; the form is then hidden,
                        // re-owned and resized before it is shown again.
                        if (GetVisible(this))
                        {
                            HideControl(this);
                        }
                        SetOwner(this, owner);
                        SetBounds(this, bounds);
                        IntPtr handle = GetFormHandle(this);
                        // The two flags record progress, so the finally block only resumes what
                        // was actually suspended and the code after it knows whether positioning
                        // succeeded.
                        bool redrawSuspended = false;
                        bool positioned = false;
                        try
                        {
                            // Sent with 0 here and with 1 in the finally block, bracketing the
                            // show and SetWindowPos steps; redrawSuspended becomes true only after
                            // this send returns.
                            MainForm.SendMessage(handle, 11, 0, 0);
                            redrawSuspended = true;
                            // A null owner shows the form unowned; otherwise Show(owner) keeps it
                            // owned by that window.
                            if (owner == null)
                            {
                                ShowControl(this);
                            }
                            else
                            {
                                ShowOwned(this, owner);
                            }
                            // The flag value and DpiAwarenessDefault are passed as they stand; a
                            // false return from SetWindowPos makes the method release the form and
                            // fail.
                            positioned = MainForm.SetWindowPos(handle, DpiAwarenessDefault, bounds.X, bounds.Y, bounds.Width, bounds.Height, 80u);
                        }
                        finally
                        {
                            // Skipped if the handle was destroyed while showing, so the resume
                            // message only goes to a live window.
                            if (redrawSuspended && MainForm.IsWindow(handle))
                            {
                                MainForm.SendMessage(handle, 11, 1, 0);
                            }
                        }
                        if (!positioned)
                        {
                            Release();
                            return false;
                        }
                        // Requests a repaint after redraw has been resumed, so OnPaint draws the
                        // capture straight away.
                        MainForm.RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, 1313u);
                        return true;
                    }
                    finally
                    {
                        if (context != null)
                        {
                            DisposeObject(context);
                        }
                    }
                }
                catch
                {
                    Release();
                    return false;
                }
            }

            /// <summary>
            /// Hides the form and clears its owner, keeping the GDI layer and the Owner bitmap for
            /// the next UpdateLayered; does nothing on a disposed form and uses the same
            /// CaptureContext wrapping as UpdateLayered.
            /// </summary>
            public void Release()
            {
                if (IsObjectDisposed(this))
                {
                    return;
                }
                CaptureContext context = new CaptureContext();
                try
                {
                    if (GetVisible(this))
                    {
                        HideControl(this);
                    }
                    SetOwner(this, null);
                }
                finally
                {
                    if (context != null)
                    {
                        DisposeObject(context);
                    }
                }
            }

            /// <summary>
            /// Returns early when a bitmap of the requested size exists; otherwise it disposes the
            /// old bitmap before creating the replacement, so at most one is held.
            /// </summary>
            private void EnsureSurface(Size size)
            {
                if (Owner != null && SizesEqual(GetImageSize(Owner), size))
                {
                    return;
                }
                if (Owner != null)
                {
                    DisposeImage(Owner);
                }
                Owner = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
            }

            /// <summary>
            /// Copies area from the screen DC into the cached memory DC at origin 0,0, so screen
            /// pixel (area.X, area.Y) lands at (0,0). Returns false if the layer cannot be built,
            /// no screen DC is obtained or BitBlt fails; once obtained, the screen DC is released
            /// on every path.
            /// </summary>
            private bool CopyScreenArea(Rectangle area)
            {
                if (!EnsureLayer(area.Size))
                {
                    return false;
                }
                IntPtr screenDc = GetDC(IntPtr.Zero);
                if (PtrEquals(screenDc, IntPtr.Zero))
                {
                    return false;
                }
                try
                {
                    return BitBlt(MonitorHandle, 0, 0, area.Width, area.Height, screenDc, area.X, area.Y, 13369376u);
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, screenDc);
                }
            }

            /// <summary>
            /// Keeps a single layer that only grows: it is reused when every handle exists and
            /// CaptureSize covers the request in both dimensions.
            /// </summary>
            private bool EnsureLayer(Size size)
            {
                if (size.Width <= 0 || size.Height <= 0)
                {
                    return false;
                }
                if (IsNotEqual(MonitorHandle, IntPtr.Zero) && IsNotEqual(DeviceContext, IntPtr.Zero) && CaptureSize.Width >= size.Width && CaptureSize.Height >= size.Height)
                {
                    return true;
                }
                // Takes the larger value for each dimension: an 800x600 layer asked for 1024x500
                // is rebuilt at 1024x600, so alternating sizes do not force a rebuild each time.
                Size newSize = new Size(MaxInt(CaptureSize.Width, size.Width), MaxInt(CaptureSize.Height, size.Height));
                // The old handles are freed before new ones are made, which also resets IsCaptured
                // and CaptureSize; a failure below therefore leaves no layer at all.
                ReleaseLayer();
                IntPtr screenDc = GetDC(IntPtr.Zero);
                if (PtrEquals(screenDc, IntPtr.Zero))
                {
                    return false;
                }
                try
                {
                    MonitorHandle = CreateCompatibleDC(screenDc);
                    if (PtrEquals(MonitorHandle, IntPtr.Zero))
                    {
                        return false;
                    }
                    BitmapInfo info = default(BitmapInfo);
                    // The header Size receives the marshalled size of BitmapInfoHeader; Left and
                    // Top receive the width and the negated height, e.g. -600 for a 600-row layer.
                    info.Info.Size = (uint)GetMarshalSize(typeof(BitmapInfoHeader));
                    info.Info.Left = newSize.Width;
                    info.Info.Top = -newSize.Height;
                    info.Info.Flags = 1;
                    info.Info.Kind = 32;
                    info.Info.Style = 0u;
                    IntPtr bits;
                    DeviceContext = CreateDIBSection(screenDc, ref info, 0u, out bits, IntPtr.Zero, 0u);
                    if (PtrEquals(DeviceContext, IntPtr.Zero))
                    {
                        ReleaseLayer();
                        return false;
                    }
                    // SelectBitmap returns the object previously selected into the memory DC,
                    // which is kept in MemoryDc so ReleaseLayer can restore it. A result of zero
                    // or -1 counts as failure and is cleared first, so ReleaseLayer does not
                    // select it back.
                    MemoryDc = SelectBitmap(MonitorHandle, DeviceContext);
                    if (PtrEquals(MemoryDc, IntPtr.Zero) || PtrEquals(MemoryDc, new IntPtr(-1)))
                    {
                        MemoryDc = IntPtr.Zero;
                        ReleaseLayer();
                        return false;
                    }
                    // Recorded only after every step has succeeded, so a partial build never
                    // reports a usable size.
                    CaptureSize = newSize;
                    return true;
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, screenDc);
                }
            }

            /// <summary>
            /// Undoes EnsureLayer in reverse order. The original object is selected back so the
            /// section bitmap is no longer in the DC when DeleteBitmap runs, and only then is the
            /// DC deleted. Every handle is zeroed, so a second call does nothing, and IsCaptured is
            /// cleared so OnPaint never blits from a freed DC.
            /// </summary>
            private void ReleaseLayer()
            {
                IsCaptured = false;
                if (IsNotEqual(MonitorHandle, IntPtr.Zero) && IsNotEqual(MemoryDc, IntPtr.Zero))
                {
                    SelectBitmap(MonitorHandle, MemoryDc);
                }
                MemoryDc = IntPtr.Zero;
                if (IsNotEqual(DeviceContext, IntPtr.Zero))
                {
                    DeleteBitmap(DeviceContext);
                }
                DeviceContext = IntPtr.Zero;
                if (IsNotEqual(MonitorHandle, IntPtr.Zero))
                {
                    DeleteDC(MonitorHandle);
                }
                MonitorHandle = IntPtr.Zero;
                CaptureSize = Size.Empty;
            }

            /// <summary>
            /// Left empty so no separate background erase happens; OnPaint fills the client area
            /// itself.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
            }

            /// <summary>
            /// Uses the GDI layer when IsCaptured is set and the memory DC exists, else draws the
            /// Owner bitmap at 0,0, else fills with black. The blit copies the client size from the
            /// layer origin, so a layer larger than the current capture only contributes its
            /// top-left part.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                if (IsCaptured && IsNotEqual(MonitorHandle, IntPtr.Zero))
                {
                    IntPtr targetDc = GetHdc2(GetPaintGraphics(e));
                    try
                    {
                        BitBlt(targetDc, 0, 0, GetClientSize(this).Width, GetClientSize(this).Height, MonitorHandle, 0, 0, 13369376u);
                    }
                    finally
                    {
                        // Released in a finally block because the Graphics cannot be used for
                        // drawing while its HDC is held.
                        ReleaseDeviceContext(GetPaintGraphics(e), targetDc);
                    }
                    return;
                }
                if (Owner != null)
                {
                    DrawImageAt(GetPaintGraphics(e), Owner, 0, 0);
                    return;
                }
                ClearGraphics(GetPaintGraphics(e), GetBlackColor());
            }

            /// <summary>
            /// The managed bitmap is disposed only when disposing is true. ReleaseLayer runs in
            /// both cases because nothing else frees the GDI handles.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && Owner != null)
                {
                    DisposeImage(Owner);
                    Owner = null;
                }
                ReleaseLayer();
                base.Dispose(disposing);
            }

            /// <summary>
            /// Each static helper below casts its object argument to the expected type and forwards
            /// to one framework member; an argument of the wrong type throws InvalidCastException.
            /// </summary>
            internal static void SetAutoScaleMode(object target, AutoScaleMode value)
            {
                ((ContainerControl)target).AutoScaleMode = value;
            }

            internal static Color GetBlackColor()
            {
                return Color.Black;
            }

            internal static void SetBackColor(object target, Color value)
            {
                ((Control)target).BackColor = value;
            }

            /// <summary>
            /// Casts to DisplayCaptureForm because DoubleBuffered is protected and can only be
            /// reached from inside the class.
            /// </summary>
            internal static void SetDoubleBuffered(object target, bool value)
            {
                ((DisplayCaptureForm)target).DoubleBuffered = value;
            }

            internal static void SetFormBorderStyle(object target, FormBorderStyle value)
            {
                ((Form)target).FormBorderStyle = value;
            }

            internal static void SetShowIcon(object target, bool value)
            {
                ((Form)target).ShowIcon = value;
            }

            internal static void SetShowInTaskbar(object target, bool value)
            {
                ((Form)target).ShowInTaskbar = value;
            }

            internal static void SetStartPosition(object target, FormStartPosition value)
            {
                ((Form)target).StartPosition = value;
            }

            internal static void SetTabStop(object target, bool value)
            {
                ((Form)target).TabStop = value;
            }

            internal static void SetTopMost(object target, bool value)
            {
                ((Form)target).TopMost = value;
            }

            internal static object GetCreateParams(object target)
            {
                // CreateParams is also protected, so reading it has to go through this class.
                return ((DisplayCaptureForm)target).CreateParams;
            }

            internal static int GetExStyle(object target)
            {
                // Expects the CreateParams object returned by GetCreateParams.
                return ((CreateParams)target).ExStyle;
            }

            internal static void SetExStyle(object target, int value)
            {
                ((CreateParams)target).ExStyle = value;
            }

            internal static bool IsLayerInfoValid(object target)
            {
                return ((CaptureContext)target).IsValid();
            }

            internal static IntPtr GetFormHandle(object target)
            {
                return ((Control)target).Handle;
            }

            internal static bool IsNotEqual(IntPtr left, IntPtr right)
            {
                return left != right;
            }

            internal static void DisposeObject(object target)
            {
                ((IDisposable)target).Dispose();
            }

            /// <summary>
            /// Returns, as an object, the Screen that contains the largest part of rectangle.
            /// </summary>
            internal static object GetScreenFromRectangle(Rectangle rectangle)
            {
                return Screen.FromRectangle(rectangle);
            }

            internal static object GetScreenDeviceName(object target)
            {
                return ((Screen)target).DeviceName;
            }

            internal static Rectangle GetScreenBounds(object target)
            {
                return ((Screen)target).Bounds;
            }

            internal static Rectangle UnionRectangles(Rectangle first, Rectangle second)
            {
                return Rectangle.Union(first, second);
            }

            /// <summary>
            /// Returns Rectangle.Empty when the two rectangles do not overlap.
            /// </summary>
            internal static Rectangle IntersectRectangles(Rectangle first, Rectangle second)
            {
                return Rectangle.Intersect(first, second);
            }

            internal static bool IsObjectDisposed(object target)
            {
                return ((Control)target).IsDisposed;
            }

            internal static object GetGraphicsFromImage(object image)
            {
                return Graphics.FromImage((Image)image);
            }

            /// <summary>
            /// Copies size pixels from the screen point source to destination in graphics;
            /// UpdateLayered uses it for the fallback capture.
            /// </summary>
            internal static void CopyFromScreen2(object graphics, Point source, Point destination, Size size, CopyPixelOperation operation)
            {
                ((Graphics)graphics).CopyFromScreen(source, destination, size, operation);
            }

            internal static bool GetVisible(object target)
            {
                return ((Control)target).Visible;
            }

            internal static void HideControl(object target)
            {
                ((Control)target).Hide();
            }

            /// <summary>
            /// A null owner clears Form.Owner, which Release relies on to detach the form.
            /// </summary>
            internal static void SetOwner(object target, object owner)
            {
                ((Form)target).Owner = (Form)owner;
            }

            internal static void SetBounds(object target, Rectangle bounds)
            {
                ((Control)target).Bounds = bounds;
            }

            internal static void ShowOwned(object target, object owner)
            {
                ((Form)target).Show((IWin32Window)owner);
            }

            internal static void ShowControl(object target)
            {
                ((Control)target).Show();
            }

            internal static Size GetImageSize(object image)
            {
                return ((Image)image).Size;
            }

            internal static bool SizesEqual(Size first, Size second)
            {
                return first == second;
            }

            internal static void DisposeImage(object image)
            {
                ((Image)image).Dispose();
            }

            internal static bool PtrEquals(IntPtr left, IntPtr right)
            {
                return left == right;
            }

            internal static int MaxInt(int first, int second)
            {
                return Math.Max(first, second);
            }

            internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
            {
                return Type.GetTypeFromHandle(handle);
            }

            /// <summary>
            /// Gives the byte size of the given struct type, which EnsureLayer writes into the
            /// bitmap header.
            /// </summary>
            internal static int GetMarshalSize(Type type)
            {
                return Marshal.SizeOf(type);
            }

            internal static object GetPaintGraphics(object args)
            {
                return ((PaintEventArgs)args).Graphics;
            }

            /// <summary>
            /// Each HDC obtained here must be released on the same Graphics before that Graphics is
            /// drawn on again, as OnPaint does.
            /// </summary>
            internal static IntPtr GetHdc2(object graphics)
            {
                return ((Graphics)graphics).GetHdc();
            }
        }
    }
}

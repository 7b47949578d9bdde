/*
 * Draws a scaled preview of the document's image and lets its visible area be moved and
 * hit-tested. The control shares state across its methods: the document, the visible-area
 * rectangle cropRect with its hasCrop flag, the pending scroll offsets accumulatedX and
 * accumulatedY with the anchor timer, and a one-entry render cache in auxiliaryValue,
 * cachedSource, imageSize and caption. BeginScrollTimer collects offsets, and each timer tick
 * hands them to the document through ApplyAccumulatedScroll. ComputeFitScale and
 * ComputeImageBounds map image coordinates to control coordinates for hit-testing in
 * IsPointNearCrop. The static helpers at the end take object-typed arguments and cast them to the
 * concrete framework types before calling through.
 */
using App.Docking3;
using Diagnostics2;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Control that draws a scaled preview of the document image and its visible area.
        /// </summary>
        private sealed partial class CropOverlay : Control
        {
            /// <summary>
            /// Moves the visible area by the given offset, keeping it inside the image.
            /// </summary>
            /// <param name="mx">Horizontal offset.</param>
            /// <param name="my">Vertical offset.</param>
            /// <returns>The offset that was actually applied.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private PointF ClampCropOffset(float mx, float my)
            {
                // Without a document or an image snapshot there is nothing to move, so a zero
                // offset reports that nothing was applied.
                if (this.document == null || GetSourceImage(this.document) == null)
                {
                    return PointF.Empty;
                }

                // cropRect is read from the document's visible area on first use and kept
                // afterwards; hasCrop becomes true only when that area is non-empty.
                if (!this.hasCrop)
                {
                    this.cropRect = GetSourceBounds(this.document);
                    this.hasCrop = !this.cropRect.IsEmpty;
                }

                // An empty visible area leaves hasCrop false, so the next call reads the document
                // again.
                if (!this.hasCrop)
                {
                    return PointF.Empty;
                }

                // The starting position is kept so the returned offset reports what was actually
                // applied, not what was requested.
                float startX = this.cropRect.X;
                float startY = this.cropRect.Y;
                Size size = GetDocumentSize(this.document);
                // maxX and maxY are the furthest positions that keep the rectangle inside the
                // image, floored at zero so a rectangle larger than the image pins to zero.
                // Example: an image 1000 wide and a rectangle 300 wide give maxX 700; X 650 moved
                // by 100 becomes 750, clamped to 700, and the returned X offset is 50.
                float maxX = MaxOf(0f, size.Width - this.cropRect.Width);
                float maxY = MaxOf(0f, size.Height - this.cropRect.Height);

                // The lower bound is applied first and then the upper bound; because maxX and maxY
                // are at least zero, the result always lies in the range from zero to the maximum.
                this.cropRect.X = MinOf(MaxOf(0f, this.cropRect.X + mx), maxX);
                this.cropRect.Y = MinOf(MaxOf(0f, this.cropRect.Y + my), maxY);

                // The control is repainted even when clamping leaves the position unchanged.
                InvalidateControl(this);
                return new PointF(this.cropRect.X - startX, this.cropRect.Y - startY);
            }

            /// <summary>
            /// Adds an offset to the pending scroll and starts the timer that applies it.
            /// </summary>
            /// <param name="mw">Horizontal offset.</param>
            /// <param name="rev">Vertical offset.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void BeginScrollTimer(float mw, float rev)
            {
                // Offsets add up between ticks, so several calls within one interval reach the
                // document as a single scroll.
                this.accumulatedX += mw;
                this.accumulatedY += rev;

                // The timer is created once and reused; the tick handler is attached only at
                // creation, so it is never added twice.
                if (this.anchor == null)
                {
                    this.anchor = new Timer();
                    // An interval of 16 ms gives roughly sixty ticks per second.
                    SetTimerInterval(this.anchor, 16);
                    AddTickHandler(this.anchor, new EventHandler(this.OnScrollTick));
                }

                // Calling again while the timer runs only adds to the pending offsets.
                if (!IsTimerEnabled(this.anchor))
                {
                    StartTimer(this.anchor);
                }
            }

            /// <summary>
            /// Applies the pending scroll and stops the timer when the control is no longer active.
            /// </summary>
            /// <param name="sender">not used.</param>
            /// <param name="e">not used.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnScrollTick(object sender, EventArgs e)
            {
                // The pending offset is applied before isActive is checked, so the last tick still
                // delivers it.
                this.ApplyAccumulatedScroll();

                // While isActive stays true the timer keeps ticking even with nothing pending;
                // ApplyAccumulatedScroll then returns early.
                if (!this.isActive)
                {
                    this.HaltScrollTimer();
                }
            }

            /// <summary>
            /// Stops the scroll timer.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void HaltScrollTimer()
            {
                // The timer exists only after the first BeginScrollTimer call.
                if (this.anchor != null)
                {
                    // The timer is stopped but kept, so BeginScrollTimer can restart it; Dispose
                    // is where it is released.
                    StopTimer(this.anchor);
                }
            }

            /// <summary>
            /// Passes the pending scroll offset to the document and resets it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ApplyAccumulatedScroll()
            {
                // With no document the pending offsets are left in place rather than cleared.
                if (this.document == null)
                {
                    return;
                }

                // An exactly zero offset skips the call to the document.
                if (this.accumulatedX == 0f && this.accumulatedY == 0f)
                {
                    return;
                }

                // The values are copied and the fields reset before ScrollDocument runs, so any
                // offset added during that call stays pending for the next tick instead of being
                // cleared.
                float _x = this.accumulatedX;
                float _y = this.accumulatedY;
                this.accumulatedX = 0f;
                this.accumulatedY = 0f;

                ScrollDocument(this.document, _x, _y);
            }

            /// <summary>
            /// Determines whether the visible area covers the whole image.
            /// </summary>
            /// <returns>whether the visible area covers the whole image.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool IsCropFillingImage()
            {
                // A missing document or image counts as filling the image, which makes
                // IsPointNearCrop report no hit.
                if (this.document == null || GetSourceImage(this.document) == null)
                {
                    return true;
                }

                // The visible area is in image coordinates and is compared against the document
                // size, not the bitmap size.
                RectangleF _a = GetSourceBounds(this.document);
                Size _b = GetDocumentSize(this.document);

                // An empty visible area also counts as the whole image.
                if (_a.IsEmpty)
                {
                    return true;
                }

                // A half-pixel tolerance absorbs rounding. Example: a document of 800x600 with an
                // area of (0.3, 0, 799.6, 600) counts as filling.
                return _a.X <= 0.5f
                    && _a.Y <= 0.5f
                    && _a.Width >= _b.Width - 0.5f
                    && _a.Height >= _b.Height - 0.5f;
            }

            /// <summary>
            /// Determines whether a point lies on or near the frame of the visible area.
            /// </summary>
            /// <param name="pt">Mouse cursor position.</param>
            /// <returns>whether the point is within the enlarged frame of the visible area.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool IsPointNearCrop(Point pt)
            {
                // This check also guarantees that the document and its snapshot are non-null
                // before the cast below.
                if (this.IsCropFillingImage())
                {
                    return false;
                }

                // The cast requires the snapshot to be a Bitmap.
                Bitmap _a = (Bitmap)GetSourceImage(this.document);
                Rectangle _b = this.ComputeImageBounds(_a);
                float _c = this.ComputeFitScale(_a);
                RectangleF area = GetSourceBounds(this.document);

                // The frame is mapped into control coordinates and grown by 6 px on every side so
                // that clicks just outside the edge still hit. Example: bounds left 50, scale 0.5,
                // area X 100 and width 200 give a left edge of 94 and a width of 112.
                RectangleF _y = new RectangleF(
                    _b.Left + area.X * _c - 6f,
                    _b.Top + area.Y * _c - 6f,
                    area.Width * _c + 12f,
                    area.Height * _c + 12f);

                // RectangleF.Contains includes the left and top edges but excludes the right and
                // bottom edges.
                return _y.Contains(new PointF((float)pt.X, (float)pt.Y));
            }

            /// <summary>
            /// Draws the image scaled to the given size, reusing the previous result when nothing changed.
            /// </summary>
            /// <param name="image">Source image.</param>
            /// <param name="size">Size of the rendered image.</param>
            /// <returns>An image scaled to size, or null when nothing can be drawn.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private Bitmap RenderPreview(Bitmap image,
                System.Drawing.Size size)
            {
                // An invalid image or a non-positive size also empties the cache, so callers must
                // handle a null result.
                if (!CheckValidImage(image) || size.Width <= 0 || size.Height <= 0)
                {
                    this.ClearRenderCache();
                    return null;
                }

                // The key also carries document details, so a change in bit depth, channels or
                // pixel format forces a redraw even with the same bitmap and size.
                string s = this.BuildRenderKey(size);

                // A cache hit needs the same bitmap instance (reference comparison), the same size
                // and the same key. The returned bitmap belongs to the cache and is disposed on
                // the next miss, so callers must not dispose or keep it.
                if (this.auxiliaryValue != null
                    && this.cachedSource == (object)image
                    && SizesEqual(this.imageSize, size)
                    && TextEquals(this.caption, s))
                {
                    return (Bitmap)this.auxiliaryValue;
                }

                // The preview has no alpha channel; the background is cleared before drawing.
                Bitmap bm = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
                Graphics g = (Graphics)GraphicsFromImage(bm);

                try
                {
                    ClearGraphics(g, BackgroundColor);
                    // When the document has image details, drawing goes through the document's
                    // PaintImage with high-quality bicubic settings; otherwise the image is simply
                    // scaled with bilinear filtering.
                    bool _a = this.document != null && HasImageDetails(this.document);
                    if (_a)
                    {
                        SetInterpolationMode(g, InterpolationMode.HighQualityBicubic);
                        SetPixelOffsetMode(g, PixelOffsetMode.HighQuality);
                    }
                    else
                    {
                        SetInterpolationMode(g, InterpolationMode.Bilinear);
                        SetPixelOffsetMode(g, PixelOffsetMode.Half);
                    }

                    // An ArgumentException while drawing discards the new bitmap and empties the
                    // cache so no stale preview remains; the outer finally still disposes the
                    // graphics.
                    try
                    {
                        Rectangle _b = new Rectangle(Point.Empty, size);

                        if (_a)
                        {
                            DrawSourceImage(this.document, g, image, _b);
                        }
                        else
                        {
                            DrawImageScaled(g, image, _b);
                        }
                    }
                    catch (ArgumentException)
                    {
                        DisposeBitmap(bm);
                        this.ClearRenderCache();
                        return null;
                    }
                }
                finally
                {
                    if (g != null)
                    {
                        DisposeObject(g);
                    }
                }

                // The previous cached bitmap is disposed only after the new one is complete; then
                // all four cache fields are set together so they always describe the same preview.
                this.ClearRenderCache();
                this.cachedSource = image;
                this.imageSize = size;
                this.caption = s;
                this.auxiliaryValue = bm;
                return (Bitmap)this.auxiliaryValue;
            }

            /// <summary>
            /// Formats the size of the image and, when available, details of the document.
            /// </summary>
            /// <param name="size">Size of the image.</param>
            /// <returns>String describing the image.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string BuildRenderKey(System.Drawing.Size size)
            {
                // The key starts as the width and height joined by text from LookupString; the
                // document details are appended afterwards.
                string s;
                int w = size.Width;
                string widthText = w.ToString();
                object separator = LookupString(115682);
                w = size.Height;
                s = (string)ConcatThree(widthText, separator, w.ToString());

                // Without a document or its image details, the key holds only the size.
                if (this.document == null || !HasImageDetails(this.document))
                {
                    return s;
                }

                // Bit depth, channel count and pixel format are appended, each preceded by
                // looked-up text, so two documents that differ in any of them produce different
                // keys.
                s = (string)ConcatAll(new string[]
                {
                    s,
                    (string)LookupString(270124),
                    GetBitDepth(this.document).ToString(),
                    (string)LookupString(7648),
                    GetChannelCount(this.document).ToString(),
                    (string)LookupString(7648),
                    GetPixelFormat(this.document).ToString()
                });

                return s;
            }

            /// <summary>
            /// Releases the previously used image resource and clears the image size and text.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ClearRenderCache()
            {
                // The cached bitmap is disposed, not just dropped, since the cache owns it.
                if (this.auxiliaryValue != null)
                {
                    DisposeBitmap(this.auxiliaryValue);
                    this.auxiliaryValue = null;
                }

                // Resetting the source and the key guarantees that the next RenderPreview call
                // misses.
                this.cachedSource = null;
                this.imageSize = Size.Empty;
                this.caption = string.Empty;
            }

            /// <summary>
            /// Determines whether an object containing an image has a valid value.
            /// </summary>
            /// <param name="data">Object that may contain an image.</param>
            /// <returns>whether an object containing an image has a valid value.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static bool IsValidImage(object data)
            {
                // Null is rejected before any size is read.
                if (data == null)
                {
                    return false;
                }

                // An ArgumentException from reading the size is treated as an invalid image rather
                // than passed on.
                try
                {
                    return GetImageWidth(data) > 0 &&
                        GetImageHeight(data) > 0;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            /// <summary>
            /// Calculates the rectangle of the scaled image centered in the control.
            /// </summary>
            /// <param name="bm">Image being displayed.</param>
            /// <returns>Rectangle of the scaled image.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private Rectangle ComputeImageBounds(Bitmap bm)
            {
                // An invalid image or a control with no area gives an empty rectangle, and
                // IsPointNearCrop builds its frame from that.
                if (!CheckValidImage(bm) || GetControlWidth(this) <= 0 || GetControlHeight(this) <= 0)
                {
                    return Rectangle.Empty;
                }

                // The size comes from GetImageSize, the same source ComputeFitScale uses, so the
                // scale and the rectangle agree.
                System.Drawing.Size _a = this.GetImageSize(bm);
                float b = this.ComputeFitScale(bm);
                // Each side is truncated and kept at one pixel or more. Example: a control of
                // 400x300 and an image of 1600x900 give a scale of 0.25, a 400x225 rectangle, and
                // a position of (0, 37) after integer division of the leftover space.
                int width = MaxOfInt(1, (int)(_a.Width * b));
                int height = MaxOfInt(1, (int)(_a.Height * b));

                return new Rectangle((GetControlWidth(this) - width) / 2,
                                     (GetControlHeight(this) - height) / 2,
                                     width, height);
            }

            /// <summary>
            /// Calculates the ratio between the image size and the width and height of the display area.
            /// </summary>
            /// <param name="bm">Image being displayed.</param>
            /// <returns>Image size ratio compared to the display area width and height.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private float ComputeFitScale(Bitmap bm)
            {
                // A scale of zero signals that nothing can be placed.
                if (!CheckValidImage(bm) || GetControlWidth(this) <= 0 || GetControlHeight(this) <= 0)
                {
                    return 0f;
                }

                System.Drawing.Size _a = this.GetImageSize(bm);
                if (_a.Width <= 0 || _a.Height <= 0)
                {
                    return 0f;
                }

                // Taking the smaller ratio fits the whole image inside the control while keeping
                // its proportions; a small image gives a ratio above 1 and is enlarged.
                float xr =
                    (float)GetControlWidth(this) / (float)_a.Width;
                float yr =
                    (float)GetControlHeight(this) / (float)_a.Height;
                return MinOf(xr, yr);
            }

            /// <summary>
            /// Returns the size of the image being displayed.
            /// </summary>
            /// <param name="bm">Image being displayed.</param>
            /// <returns>Image size.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private System.Drawing.Size GetImageSize(Bitmap bm)
            {
                // The document's size wins over the bitmap's own size whenever a document is set.
                if (this.document != null)
                {
                    return GetDocumentSize(this.document);
                }

                if (bm != null)
                {
                    return GetBitmapSize(bm);
                }

                return Size.Empty;
            }

            /// <summary>
            /// Frees resources previously used by component.
            /// </summary>
            /// <param name="disposing"></param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void Dispose(bool disposing)
            {
                // Managed resources are released only when disposing is true.
                if (disposing)
                {
                    this.ClearRenderCache();

                    // The timer is stopped before release, and the field is set to null so later
                    // stop calls skip it.
                    if (this.anchor != null)
                    {
                        StopTimer(this.anchor);
                        ReleaseTimer(this.anchor);
                        this.anchor = null;
                    }
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Draw a one-pixel box on the outer perimeter of the panel.
            /// </summary>
            /// <param name="g">Graphics of panel.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void DrawBorder(Graphics g)
            {
                // The pen is created for each call and disposed in the finally block.
                Pen pen = new Pen(ColorFromRgb(88, 88, 88));

                try
                {
                    // Width and height are reduced by one because a GDI+ rectangle outline reaches
                    // one pixel beyond its size; this keeps the frame inside the control.
                    DrawRectangleAt(g, pen, 0, 0, GetControlWidth(this) - 1, GetControlHeight(this) - 1);
                }
                finally
                {
                    if (pen != null)
                    {
                        DisposeObject(pen);
                    }
                }
            }

            /// <summary>
            /// EnsureLoaded runs before the static colors are assigned.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static CropOverlay()
            {
                EnsureLoaded();
                BackgroundColor = ColorFromRgb(42, 42, 42);
                BorderColor = ColorFromRgb(225, 42, 42);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void EnsureLoaded()
            {
                // Delegates to Bootstrapper.Run.
                Bootstrapper.Run();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetMoveCursor()
            {
                return Cursors.SizeAll;
            }

            /// <summary>
            /// The cast goes to CropOverlay because SetStyle is protected and reachable only from
            /// inside this class.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetControlStyle(object control, ControlStyles style, bool value)
            {
                ((CropOverlay)control).SetStyle(style, value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetBackColor(object control, Color color)
            {
                ((Control)control).BackColor = color;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetCapture(object control, bool value)
            {
                ((Control)control).Capture = value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetArrowCursor()
            {
                return Cursors.Arrow;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetCursor(object control, object cursor)
            {
                ((Control)control).Cursor = (Cursor)cursor;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InvalidateControl(object control)
            {
                ((Control)control).Invalidate();
            }

            /// <summary>
            /// Calls through PaintBase because base.OnPaint is protected; the control must be a
            /// CropOverlay and the argument must be PaintEventArgs.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RaisePaint(object control, object e)
            {
                ((CropOverlay)control).PaintBase((PaintEventArgs)e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetPaintGraphics(object e)
            {
                return ((PaintEventArgs)e).Graphics;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ClearGraphics(object g, Color color)
            {
                ((Graphics)g).Clear(color);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSourceImage(object data)
            {
                // The document must be an ImageDockContent; any other type throws an
                // InvalidCastException.
                return ((ImageDockContent)data).ImageSnapshot;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool CheckValidImage(object data)
            {
                return IsValidImage(data);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetInterpolationMode(object g, InterpolationMode mode)
            {
                ((Graphics)g).InterpolationMode = mode;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetPixelOffsetMode(object g, PixelOffsetMode mode)
            {
                ((Graphics)g).PixelOffsetMode = mode;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DrawImageAt(object g, object image, Point point)
            {
                ((Graphics)g).DrawImageUnscaled((Image)image, point);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DrawSourceImage(object data, object g, object image, Rectangle rect)
            {
                ((ImageDockContent)data).PaintImage((Graphics)g, (Bitmap)image, rect);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static RectangleF GetSourceBounds(object data)
            {
                // The visible area is in image coordinates; ClampCropOffset and IsPointNearCrop
                // both rely on this.
                return ((ImageDockContent)data).GetVisibleArea();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static float MinOf(float x, float y)
            {
                return Math.Min(x, y);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Color MakeColor(int alpha, int red, int green, int blue)
            {
                return Color.FromArgb(alpha, red, green, blue);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetSmoothingMode(object g, SmoothingMode mode)
            {
                ((Graphics)g).SmoothingMode = mode;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static float MaxOf(float x, float y)
            {
                return Math.Max(x, y);
            }

            /// <summary>
            /// Each coordinate is rounded to the nearest integer.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Rectangle RoundToRectangle(RectangleF rect)
            {
                return Rectangle.Round(rect);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DrawRectangleOutline(object g, object pen, Rectangle rect)
            {
                ((Graphics)g).DrawRectangle((Pen)pen, rect);
            }

            /// <summary>
            /// Throws if the value does not implement IDisposable.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DisposeObject(object value)
            {
                ((IDisposable)value).Dispose();
            }

            /// <summary>
            /// Calls through MouseDownBase so that the protected base handler can be reached from a
            /// static helper.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RaiseMouseDown(object control, object e)
            {
                ((CropOverlay)control).MouseDownBase((MouseEventArgs)e);
            }

            private void PaintBase(PaintEventArgs e)
            {
                base.OnPaint(e);
            }

            private void MouseDownBase(MouseEventArgs e)
            {
                base.OnMouseDown(e);
            }
        }
    }
}

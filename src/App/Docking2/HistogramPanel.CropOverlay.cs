/*
 * Holds two nested controls of the histogram panel. ActionHandler keeps shared drawing helpers,
 * mostly thin wrappers that take object and cast, plus tick-line drawing and luminance.
 * CropOverlay paints a fitted image of the docked document with an outline of its current source
 * area, and lets a left-button drag move that area. OnMouseDown snapshots the source bounds into
 * cropRect and starts the drag. OnMouseMove turns pixel deltas into image units and passes them to
 * the scroll timer, and OnMouseUp applies the accumulated scroll and drops the snapshot. The
 * fields isActive, hasCrop, cropRect, accumulatedX/Y and mouseOriginX/Y carry that drag state
 * across these events and OnPaint.
 */
using App.Docking3;
using Diagnostics2;
using Resources2;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Ui.Fonts;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        private sealed partial class ActionHandler : Control
        {
            /// <summary>
            /// Maps value onto a column inside area and draws a 2px vertical line there, one pixel
            /// short of the top and bottom edges. The value is clamped to 0..maximum and scaled
            /// across Width-1, so the top value lands on the last column. For Left 10, Width 101,
            /// maximum 200 and value 50, the column offset is 50*100/200 = 25, so x = 35.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void DrawTickLine(Graphics graphics, Rectangle area, int value, int maximum, Color color)
            {
                // A maximum of zero or less becomes 1, so the division below never divides by
                // zero.
                int range = Maximum(1, maximum);
                int x = area.Left + (int)RoundValue((double)(Maximum(0, Minimum(range, value)) * (area.Width - 1)) / (double)range);
                Pen pen = new Pen(color, 2f);
                // The pen is disposed in finally, so a throwing draw call still releases it.
                try
                {
                    DrawLineSegment(graphics, pen, x, area.Top + 1, x, area.Bottom - 1);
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
            /// Weights red, green and blue by 0.299, 0.587 and 0.114 (Rec. 601 luma) and rounds,
            /// giving 0..255. White gives 255, and pure red gives 76.245, which rounds to 76.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static int GetLuminance(Color color)
            {
                return (int)RoundValue(color.R * 0.299 + color.G * 0.587 + color.B * 0.114);
            }

            /// <summary>
            /// Runs once before the class is first used, calling RefreshSharedState before the four
            /// panel shades are built.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static ActionHandler()
            {
                RefreshSharedState();
                DeepBackColor = MakeColor(34, 36, 39);
                MidBackColor = MakeColor(72, 76, 82);
                DeepestBackColor = MakeColor(31, 33, 36);
                LightBackColor = MakeColor(82, 86, 91);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void RefreshSharedState()
            {
                Bootstrapper.agzk();
            }

            /// <summary>
            /// SetStyle is protected on Control, so it is reachable only through an ActionHandler
            /// reference. Passing any other type throws InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetControlStyle(object control, ControlStyles styles, bool value)
            {
                ((ActionHandler)control).SetStyle(styles, value);
            }

            /// <summary>
            /// Like the wrappers below, this casts its object argument to the expected type. A
            /// wrong type throws InvalidCastException, and null throws NullReferenceException once
            /// a member is used.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetBackColor(object control, Color color)
            {
                ((Control)control).BackColor = color;
            }

            /// <summary>
            /// Builds an opaque color. Each component must be 0..255, or Color.FromArgb throws
            /// ArgumentException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Color MakeColor(int red, int green, int blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetForeColor(object control, Color color)
            {
                ((Control)control).ForeColor = color;
            }

            /// <summary>
            /// Hands the AppFonts font back as object, and SetFont casts it back to Font.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetSharedObject()
            {
                return AppFonts.CreateRegularFont();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetFont(object control, object font)
            {
                ((Control)control).Font = (Font)font;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InvalidateControl(object control)
            {
                ((Control)control).Invalidate();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int Maximum(int first, int second)
            {
                return Math.Max(first, second);
            }

            /// <summary>
            /// The Graphics of a paint event is owned by that event and is valid only while it
            /// runs.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetGraphics(object paintEventArgs)
            {
                return ((PaintEventArgs)paintEventArgs).Graphics;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Rectangle GetClientBounds(object control)
            {
                return ((Control)control).ClientRectangle;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void FillArea(object graphics, object brush, Rectangle area)
            {
                ((Graphics)graphics).FillRectangle((Brush)brush, area);
            }

            /// <summary>
            /// Null throws NullReferenceException here, which is why DrawTickLine checks the pen
            /// first.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void DisposeObject(object value)
            {
                ((IDisposable)value).Dispose();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void DrawBox(object graphics, object pen, int x, int y, int width, int height)
            {
                ((Graphics)graphics).DrawRectangle((Pen)pen, x, y, width, height);
            }

            /// <summary>
            /// Null and "" both give true, and a non-string throws InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsEmptyString(object value)
            {
                return string.IsNullOrEmpty((string)value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetLocalizedText(int id)
            {
                return ResourceStrings.agwv(id);
            }

            /// <summary>
            /// String == compares content, not references, so two nulls are equal while null and ""
            /// are not.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool AreStringsEqual(object first, object second)
            {
                return (string)first == (string)second;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int GetColorLuminance(Color color)
            {
                return GetLuminance(color);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void DrawLineSegment(object graphics, object pen, int x1, int y1, int x2, int y2)
            {
                ((Graphics)graphics).DrawLine((Pen)pen, x1, y1, x2, y2);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int Minimum(int first, int second)
            {
                return Math.Min(first, second);
            }

            /// <summary>
            /// Math.Round sends midpoints to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
            /// DrawTickLine and GetLuminance inherit this rounding.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double RoundValue(double value)
            {
                return Math.Round(value);
            }
        }

        private sealed partial class CropOverlay : Control
        {
            /// <summary>
            /// Fills the whole control at the start of each paint and also serves as its BackColor.
            /// </summary>
            private static readonly Color BackgroundColor;

            /// <summary>
            /// Colors the 1.5px outer outline of the source area.
            /// </summary>
            private static readonly Color BorderColor;

            private object document;

            private object cachedSource;

            private object auxiliaryValue;

            private Size imageSize;

            private object caption;

            /// <summary>
            /// Copy of the document's source bounds, in image units, taken at drag start. While
            /// hasCrop is set, it is drawn instead of the live bounds.
            /// </summary>
            private RectangleF cropRect;

            /// <summary>
            /// Set only by a mouse down that captured a non-empty rectangle. Cleared on mouse up
            /// and on document change.
            /// </summary>
            private bool hasCrop;

            /// <summary>
            /// True while a left-button drag is running. It gates movement in OnMouseMove and the
            /// work in OnMouseUp.
            /// </summary>
            private bool isActive;

            private object anchor;

            /// <summary>
            /// Zeroed on every document change and at every drag start.
            /// </summary>
            private float accumulatedX;

            private float accumulatedY;

            /// <summary>
            /// Last mouse position in control pixels. It moves to the current point after each drag
            /// step, so every delta is measured from the previous move.
            /// </summary>
            private float mouseOriginX;

            private float mouseOriginY;

            /// <summary>
            /// Shown when an idle pointer is near the rectangle, while idleCursor is shown during a
            /// drag.
            /// </summary>
            private object hoverCursor;

            private object idleCursor;

            /// <summary>
            /// The style flags make the control paint only in OnPaint, double-buffered, and repaint
            /// on resize, so redraws come from one place.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CropOverlay()
            {
                EnsureLoaded();
                caption = string.Empty;
                hoverCursor = GetMoveCursor();
                idleCursor = GetMoveCursor();
                InitializeOverlay(this);
                SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetBackColor(this, BackgroundColor);
            }

            /// <summary>
            /// Setting a document, null included, clears the render cache and ends any drag. It
            /// also stops the scroll timer and releases mouse capture, so no drag state carries
            /// over to the new document.
            /// </summary>
            public ImageDockContent Document
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return (ImageDockContent)document;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    document = value;
                    ClearRenderCache();
                    isActive = false;
                    hasCrop = false;
                    accumulatedX = 0f;
                    accumulatedY = 0f;
                    HaltScrollTimer();
                    SetCapture(this, false);
                    SetCursor(this, GetArrowCursor());
                    InvalidateControl(this);
                }
            }

            /// <summary>
            /// Clears to the background and draws only the border when there is no document, no
            /// image, an invalid image, or an empty fitted area. Otherwise it draws the image and
            /// then the source-area outline over it.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnPaint(PaintEventArgs e)
            {
                RaisePaint(this, e);
                Graphics graphics = (Graphics)GetPaintGraphics(e);
                ClearGraphics(graphics, BackgroundColor);
                if (document == null)
                {
                    DrawBorder(graphics);
                    return;
                }
                if (GetSourceImage(document) == null)
                {
                    DrawBorder(graphics);
                    return;
                }
                Bitmap displayImage = (Bitmap)GetSourceImage(document);
                if (!CheckValidImage(displayImage))
                {
                    // Unlike the other early exits, an invalid image also clears the render cache.
                    ClearRenderCache();
                    DrawBorder(graphics);
                    return;
                }
                Rectangle area = ComputeImageBounds(displayImage);
                if (area.Width <= 0 || area.Height <= 0)
                {
                    DrawBorder(graphics);
                    return;
                }
                // A bitmap from RenderPreview is drawn unscaled at area.Location with
                // nearest-neighbour sampling and half-pixel offset. Without one, the document
                // draws the source scaled with high-quality bicubic settings.
                Bitmap previewImage = RenderPreview(displayImage, area.Size);
                SetInterpolationMode(graphics, InterpolationMode.NearestNeighbor);
                SetPixelOffsetMode(graphics, PixelOffsetMode.Half);
                if (previewImage != null)
                {
                    DrawImageAt(graphics, previewImage, area.Location);
                }
                else
                {
                    SetInterpolationMode(graphics, InterpolationMode.HighQualityBicubic);
                    SetPixelOffsetMode(graphics, PixelOffsetMode.HighQuality);
                    try
                    {
                        DrawSourceImage(document, graphics, displayImage, area);
                    }
                    catch (ArgumentException)
                    {
                        DrawBorder(graphics);
                        return;
                    }
                }
                DrawBorder(graphics);

                // During a drag the snapshot in cropRect is shown, otherwise the document's
                // current bounds. An empty rectangle draws no outline.
                RectangleF sourceArea = hasCrop ? cropRect : GetSourceBounds(document);
                if (sourceArea.IsEmpty)
                {
                    return;
                }
                float currentZoom = ComputeFitScale(displayImage);
                // Maps image units to control pixels. With area at (10,20), zoom 0.25 and source
                // (400,200,800,600), the result is (110,70,200,150).
                RectangleF targetArea = new RectangleF(area.Left + sourceArea.X * currentZoom, area.Top + sourceArea.Y * currentZoom, sourceArea.Width * currentZoom, sourceArea.Height * currentZoom);
                // Trims the right and bottom edges to the image, while the clamps below handle the
                // left and top.
                targetArea.Width = MinOf(targetArea.Width, area.Right - targetArea.Left);
                targetArea.Height = MinOf(targetArea.Height, area.Bottom - targetArea.Top);
                // Enforces the minimum size first, then keeps the outline one pixel inside the
                // image.
                targetArea = ClampMinimumSize(targetArea, area);
                targetArea = ClampToBounds(targetArea, area, 1f);

                using (Pen pen = new Pen(MakeColor(190, 0, 0, 0), 1f))
                using (Pen borderPen = new Pen(BorderColor, 1.5f))
                {
                    SetSmoothingMode(graphics, SmoothingMode.None);
                    // The inner outline is inset one pixel with width and height of at least 1.
                    // The border pen is then drawn over the full rectangle.
                    DrawRectangleOutline(graphics, pen, RoundToRectangle(new RectangleF(targetArea.X + 1f, targetArea.Y + 1f, MaxOf(1f, targetArea.Width - 2f), MaxOf(1f, targetArea.Height - 2f))));
                    DrawRectangleOutline(graphics, borderPen, RoundToRectangle(targetArea));
                }
            }

            /// <summary>
            /// Starts a drag only for the left button with an image loaded, and does nothing when
            /// IsCropFillingImage reports true. It snapshots the source bounds, resets the
            /// accumulators and records the starting mouse point.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseDown(MouseEventArgs e)
            {
                RaiseMouseDown(this, e);
                if (GetMouseButton(e) != MouseButtons.Left)
                {
                    return;
                }
                if (document == null)
                {
                    return;
                }
                if (GetSourceImage(document) == null)
                {
                    return;
                }
                if (IsCropFillingImage())
                {
                    return;
                }
                isActive = true;
                cropRect = GetSourceBounds(document);
                hasCrop = !cropRect.IsEmpty;
                accumulatedX = 0f;
                accumulatedY = 0f;
                mouseOriginX = GetMouseX(e);
                mouseOriginY = GetMouseY(e);
                // Capture keeps move and release events coming to this control even when the
                // pointer leaves it.
                SetCapture(this, true);
                SetCursor(this, idleCursor);
            }

            /// <summary>
            /// When idle, this only picks a cursor by proximity to the outline. During a drag, each
            /// move sends an image-space offset to the scroll timer.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseMove(MouseEventArgs e)
            {
                RaiseMouseMove(this, e);
                if (document == null || GetSourceImage(document) == null)
                {
                    SetCursor(this, GetArrowCursor());
                    return;
                }
                if (!isActive)
                {
                    SetCursor(this, IsPointNearCrop(GetMouseLocation(e)) ? hoverCursor : GetArrowCursor());
                    return;
                }
                // Dividing by the fit scale converts pixels to image units. At scale 0.25, a 10px
                // move gives 40 units. A scale of zero or less skips the step, which avoids
                // dividing by zero.
                float scale = ComputeFitScale((Bitmap)GetSourceImage(document));
                if (scale > 0f)
                {
                    float xMove = (GetMouseX(e) - mouseOriginX) / scale;
                    float yMove = (GetMouseY(e) - mouseOriginY) / scale;
                    // The raw delta is clamped before it reaches the scroll timer.
                    PointF offset = ClampCropOffset(xMove, yMove);
                    BeginScrollTimer(offset.X, offset.Y);
                    mouseOriginX = GetMouseX(e);
                    mouseOriginY = GetMouseY(e);
                }
                SetCursor(this, idleCursor);
            }

            /// <summary>
            /// ApplyAccumulatedScroll runs before hasCrop is cleared. The repaint then draws the
            /// document's live bounds rather than the snapshot.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseUp(MouseEventArgs e)
            {
                RaiseMouseUp(this, e);
                if (!isActive)
                {
                    return;
                }
                isActive = false;
                ApplyAccumulatedScroll();
                hasCrop = false;
                SetCapture(this, false);
                SetCursor(this, GetArrowCursor());
                InvalidateControl(this);
            }

            /// <summary>
            /// During a drag the drag cursor stays, because capture still routes the events here.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnMouseLeave(EventArgs e)
            {
                RaiseMouseLeave(this, e);
                if (isActive)
                {
                    return;
                }
                SetCursor(this, GetArrowCursor());
            }

            /// <summary>
            /// Widens a side shorter than 12px to 12px around its centre, but never wider than the
            /// image. A width of 4 at X 100 has centre 102, so it becomes width 12 at X 96. The
            /// result is then clamped into area with no margin.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private RectangleF ClampMinimumSize(RectangleF targetArea, Rectangle area)
            {
                if (targetArea.Width < 12f)
                {
                    float centerX = targetArea.X + targetArea.Width / 2f;
                    targetArea.Width = MinOf(12f, area.Width);
                    targetArea.X = centerX - targetArea.Width / 2f;
                }
                if (targetArea.Height < 12f)
                {
                    float centerY = targetArea.Y + targetArea.Height / 2f;
                    targetArea.Height = MinOf(12f, area.Height);
                    targetArea.Y = centerY - targetArea.Height / 2f;
                }
                return ClampToBounds(targetArea, area, 0f);
            }

            /// <summary>
            /// Shrinks the size to fit inside area less offset on every side, then shifts the
            /// position so the rectangle lies within. For area (0,0,100,80), offset 1 and target
            /// (95,10,20,20), the width stays 20 (limit 98) and X becomes min(95, 99-20) = 79.
            /// Width and height never fall below 1.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private RectangleF ClampToBounds(RectangleF targetArea, Rectangle area, float offset)
            {
                float left = area.Left + offset;
                float top = area.Top + offset;
                float right = area.Right - offset;
                float bottom = area.Bottom - offset;
                float width = MaxOf(1f, right - left);
                float height = MaxOf(1f, bottom - top);
                targetArea.Width = MinOf(MaxOf(1f, targetArea.Width), width);
                targetArea.Height = MinOf(MaxOf(1f, targetArea.Height), height);
                targetArea.X = MinOf(MaxOf(left, targetArea.X), right - targetArea.Width);
                targetArea.Y = MinOf(MaxOf(top, targetArea.Y), bottom - targetArea.Height);
                return targetArea;
            }
        }
    }
}

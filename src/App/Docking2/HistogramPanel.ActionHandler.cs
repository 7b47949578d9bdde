/*
 * Provides untyped forwarding helpers and a painted level bar for the histogram panel.
 * ExportWorker holds static methods that take object arguments and cast them to the drawing, text
 * and mouse types they need. Each one then calls a framework member directly or passes its
 * arguments on to another helper. ActionHandler is a double-buffered control that paints a
 * gradient bar with grid lines and a border, then draws coloured marks on it in one of three
 * modes. A caller picks the mode by calling ConfigureSurface, UpdateSelection or ApplyAppearance;
 * each stores the values to draw, sets all three state flags and invalidates the control, while
 * ResetState goes back to the empty bar. OnPaint checks selection before highlighting, and
 * highlighting before the default channel view.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace App.Docking2
{
    public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private sealed partial class ExportWorker : Control
        {
            /// <summary>
            /// Returns the result of GetHeaderNames unchanged, typed as object.
            /// </summary>
            internal static object GetEmptyValue()
            {
                return GetHeaderNames();
            }

            /// <summary>
            /// The casts throw InvalidCastException unless separator is a string and values a
            /// string array. string.Join treats a null separator as empty, so a null separator with
            /// {"a","b"} gives "ab".
            /// </summary>
            internal static object JoinStrings(object separator, object values)
            {
                return string.Join((string)separator, (string[])values);
            }

            internal static void SetAccessibleDescription(object control, object description)
            {
                ((Control)control).AccessibleDescription = (string)description;
            }

            /// <summary>
            /// string.Concat treats null parts as empty, so ("a", null, "c") gives "ac".
            /// </summary>
            internal static object ConcatThree(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            internal static object ConcatTwo(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            /// <summary>
            /// Rounds toward positive infinity: 2.1 gives 3 and -1.5 gives -1.
            /// </summary>
            internal static double CeilingValue(double value)
            {
                return Math.Ceiling(value);
            }

            internal static object GetFontFamily(object font)
            {
                return ((Font)font).FontFamily;
            }

            /// <summary>
            /// Measures with TextRenderer (GDI) rather than Graphics.MeasureString, so the size
            /// suits text drawn with TextRenderer.
            /// </summary>
            internal static Size MeasureTextSize(object text, object font)
            {
                return TextRenderer.MeasureText((string)text, (Font)font);
            }

            internal static Color GetTransparentColor()
            {
                return Color.Transparent;
            }

            /// <summary>
            /// Passes the four values straight to ComputeBarBounds and returns its rectangle.
            /// </summary>
            internal static Rectangle MakeRectangle(int x, int y, int width, int height)
            {
                return ComputeBarBounds(x, y, width, height);
            }

            /// <summary>
            /// Returns ReadValue's result for the same source and start/end pair.
            /// </summary>
            internal static long ComputeSpan(object source, int start, int end)
            {
                return ReadValue(source, start, end);
            }

            internal static Color CopyColor(Color color)
            {
                return GetDominantColorGroup(color);
            }

            internal static float ScaleToFloat(double value, int count)
            {
                return ComputeTickOffset(value, count);
            }

            /// <summary>
            /// Rounds toward negative infinity: 2.9 gives 2 and -1.5 gives -2.
            /// </summary>
            internal static double FloorValue(double value)
            {
                return Math.Floor(value);
            }

            internal static Color ColorFromIndex(int index)
            {
                return GetPaletteColor(index);
            }

            internal static void SetBrushColor(object brush, Color color)
            {
                ((SolidBrush)brush).Color = color;
            }

            /// <summary>
            /// Log10 of 100 is 2, of 0 is negative infinity, and of a negative number is NaN.
            /// </summary>
            internal static double Log10Value(double value)
            {
                return Math.Log10(value);
            }

            internal static double MinValue(double first, double second)
            {
                return Math.Min(first, second);
            }

            internal static double MaxValue(double first, double second)
            {
                return Math.Max(first, second);
            }

            internal static Color NormalizeColor(Color color)
            {
                return BlendWithBackground(color);
            }

            internal static byte MaxByte(byte first, byte second)
            {
                return Math.Max(first, second);
            }

            internal static byte MinByte(byte first, byte second)
            {
                return Math.Min(first, second);
            }

            internal static Color ResolveColor(Color color)
            {
                return Brighten(color);
            }

            internal static void SetPenLineJoin(object pen, LineJoin lineJoin)
            {
                ((Pen)pen).LineJoin = lineJoin;
            }

            internal static void SetPenStartCap(object pen, LineCap cap)
            {
                ((Pen)pen).StartCap = cap;
            }

            internal static void SetPenEndCap(object pen, LineCap cap)
            {
                ((Pen)pen).EndCap = cap;
            }

            /// <summary>
            /// Returns SumValues for the given object, as a long.
            /// </summary>
            internal static long ReadLongValue(object values)
            {
                return SumValues(values);
            }

            internal static void StartPathFigure(object path)
            {
                ((GraphicsPath)path).StartFigure();
            }

            internal static void AddPathLine(object path, PointF start, PointF end)
            {
                ((GraphicsPath)path).AddLine(start, end);
            }

            internal static void ClosePathFigure(object path)
            {
                ((GraphicsPath)path).CloseFigure();
            }

            internal static int GetColorArgb(Color color)
            {
                return GetContrastOffset(color);
            }

            /// <summary>
            /// Keeps the red, green and blue of color and replaces only its alpha; Color.FromArgb
            /// throws ArgumentException for alpha outside 0 to 255.
            /// </summary>
            internal static Color ColorFromArgb(int alpha, Color color)
            {
                return Color.FromArgb(alpha, color);
            }

            /// <summary>
            /// Fills the path's interior; DrawGraphicsPath below strokes only its outline.
            /// </summary>
            internal static void FillGraphicsPath(object graphics, object brush, object path)
            {
                ((Graphics)graphics).FillPath((Brush)brush, (GraphicsPath)path);
            }

            internal static void DrawGraphicsPath(object graphics, object pen, object path)
            {
                ((Graphics)graphics).DrawPath((Pen)pen, (GraphicsPath)path);
            }

            /// <summary>
            /// As a member of ExportWorker, this static method can call the protected OnMouseDown
            /// on an ExportWorker instance. control must be an ExportWorker or the cast throws.
            /// </summary>
            internal static void RaiseMouseDown(object control, object args)
            {
                ((ExportWorker)control).OnMouseDown((MouseEventArgs)args);
            }

            internal static MouseButtons GetMouseButton(object args)
            {
                return ((MouseEventArgs)args).Button;
            }

            internal static Point GetMouseLocation(object args)
            {
                return ((MouseEventArgs)args).Location;
            }

            internal static int GetMouseX(object args)
            {
                return ((MouseEventArgs)args).X;
            }

            /// <summary>
            /// With Capture set to true, mouse input keeps going to the control even after the
            /// pointer leaves its bounds.
            /// </summary>
            internal static void SetCapture(object control, bool capture)
            {
                ((Control)control).Capture = capture;
            }

            internal static void RaiseMouseMove(object control, object args)
            {
                ((ExportWorker)control).OnMouseMove((MouseEventArgs)args);
            }

            internal static object GetCrossCursor()
            {
                return Cursors.Cross;
            }

            internal static void SetCursor(object control, object cursor)
            {
                ((Control)control).Cursor = (Cursor)cursor;
            }

            internal static object GetDefaultCursor()
            {
                return Cursors.Default;
            }

            internal static void RaiseMouseUp(object control, object args)
            {
                ((ExportWorker)control).OnMouseUp((MouseEventArgs)args);
            }

            /// <summary>
            /// Routes to MouseLeaveBase, not OnMouseLeave.
            /// </summary>
            internal static void RaiseMouseLeave(object control, object args)
            {
                ((ExportWorker)control).MouseLeaveBase((EventArgs)args);
            }

            internal static long MaxLong(long first, long second)
            {
                return Math.Max(first, second);
            }

            internal static double RoundValue(double value)
            {
                // Math.Round defaults to round-half-to-even, so 2.5 gives 2 and 3.5 gives 4.
                return Math.Round(value);
            }
        }

        private sealed partial class ActionHandler : Control
        {
            /// <summary>
            /// Shared by every instance: DeepBackColor fills the background, MidBackColor draws the
            /// bar border, and DeepestBackColor and LightBackColor are the left and right ends of
            /// the bar gradient.
            /// </summary>
            private static readonly Color DeepBackColor;
            private static readonly Color MidBackColor;
            private static readonly Color DeepestBackColor;
            private static readonly Color LightBackColor;
            /// <summary>
            /// Set to (-1, -1) by the constructor and ResetState, and overwritten by each configure
            /// method.
            /// </summary>
            private Point lastPoint;
            private Color baseColor;
            /// <summary>
            /// When isDragging is false, OnPaint draws only the empty bar. When it is true,
            /// isSelected picks DrawLabel, otherwise isHighlighted picks the three segments,
            /// otherwise DrawValueText runs.
            /// </summary>
            private bool isDragging;
            private bool isHighlighted;
            private bool isSelected;
            /// <summary>
            /// Offsets drawn as white, blue and pink segments in highlighted mode.
            /// </summary>
            private int hoverOffset;
            private int markerOffset;
            private int accentOffset;
            /// <summary>
            /// Offsets drawn by DrawLabel, each with its matching border colour.
            /// </summary>
            private int leftOffset;
            private int topOffset;
            private int rightOffset;
            private int bottomOffset;
            /// <summary>
            /// Opacity for DrawLabel's ticks. It is 255 until ApplyAppearance replaces it;
            /// highlighted and channel segments always use 255.
            /// </summary>
            private int alpha;
            private Color leftBorderColor;
            private Color topBorderColor;
            private Color rightBorderColor;
            private Color bottomBorderColor;
            /// <summary>
            /// pendingText filters DrawValueText's channels and labelText filters DrawLabel's
            /// ticks. Both are stored as object and read back as strings.
            /// </summary>
            private object pendingText;
            private object labelText;
            /// <summary>
            /// Hold the colours that ConfigureSurface receives as redColor, greenColor, blueColor
            /// and luminanceColor, in that order.
            /// </summary>
            private Color textColor;
            private Color gridColor;
            private Color shadowColor;
            private Color highlightColor;

            public ActionHandler()
            {
                // Called before any field defaults or control styles are set.
                RefreshSharedState();
                lastPoint = new Point(-1, -1);
                alpha = 255;
                pendingText = string.Empty;
                labelText = string.Empty;
                PrepareControl(this);
                // UserPaint with AllPaintingInWmPaint leaves all drawing to OnPaint. ResizeRedraw
                // repaints the whole control on resize, and OptimizedDoubleBuffer avoids flicker.
                SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetBackColor(this, DeepBackColor);
                SetForeColor(this, MakeColor(205, 209, 214));
                SetFont(this, GetSharedObject());
            }

            /// <summary>
            /// Enters the default channel view: OnPaint will mark the R, G and B values of color
            /// and its luminance on the bar.
            /// </summary>
            public void ConfigureSurface(Point location, Color color, string mode, Color redColor, Color greenColor, Color blueColor, Color luminanceColor)
            {
                lastPoint = location;
                baseColor = color;
                // A null mode becomes empty, which DrawValueText treats as drawing all four
                // channels.
                pendingText = mode ?? string.Empty;
                textColor = redColor;
                gridColor = greenColor;
                shadowColor = blueColor;
                highlightColor = luminanceColor;
                isDragging = true;
                isHighlighted = false;
                isSelected = false;
                labelText = string.Empty;
                InvalidateControl(this);
            }

            /// <summary>
            /// Enters highlighted mode. Only the three offsets are stored, and they are drawn at
            /// full opacity.
            /// </summary>
            public void UpdateSelection(Point location, int hover, int marker, int accent)
            {
                lastPoint = location;
                hoverOffset = hover;
                markerOffset = marker;
                accentOffset = accent;
                isDragging = true;
                isHighlighted = true;
                isSelected = false;
                InvalidateControl(this);
            }

            /// <summary>
            /// Enters selected mode, which takes precedence over the other two when OnPaint chooses
            /// what to draw.
            /// </summary>
            public void ApplyAppearance(Point location, int left, int top, int right, int bottom, int alphaLevel, string mode, Color leftColor, Color topColor, Color rightColor, Color bottomColor)
            {
                lastPoint = location;
                leftOffset = left;
                topOffset = top;
                rightOffset = right;
                bottomOffset = bottom;
                // The alpha level goes through Maximum with 1 before DrawLabel uses it for every
                // tick.
                alpha = Maximum(1, alphaLevel);
                labelText = mode ?? string.Empty;
                leftBorderColor = leftColor;
                topBorderColor = topColor;
                rightBorderColor = rightColor;
                bottomBorderColor = bottomColor;
                isDragging = true;
                isHighlighted = false;
                isSelected = true;
                InvalidateControl(this);
            }

            /// <summary>
            /// Clears the flags and both filter texts. Stored offsets and colours remain, but no
            /// configure method draws them without first setting them again.
            /// </summary>
            public void ResetState()
            {
                lastPoint = new Point(-1, -1);
                isDragging = false;
                isHighlighted = false;
                isSelected = false;
                pendingText = string.Empty;
                labelText = string.Empty;
                InvalidateControl(this);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = (Graphics)GetGraphics(e);
                Rectangle bounds = GetClientBounds(this);
                // The using blocks dispose each brush and pen at the end of every paint.
                using (Brush background = new SolidBrush(DeepBackColor))
                {
                    FillArea(graphics, background, bounds);
                }

                // The bar is inset one pixel horizontally and two vertically. Its width and height
                // go through Maximum with 8 and 3.
                Rectangle bar = new Rectangle(1, 2, Maximum(8, bounds.Width - 2), Maximum(3, bounds.Height - 4));
                // LinearGradientBrush throws for a rectangle of zero width or height, so bar must
                // keep a positive size.
                using (LinearGradientBrush gradient = new LinearGradientBrush(bar, DeepestBackColor, LightBackColor, LinearGradientMode.Horizontal))
                {
                    FillArea(graphics, gradient, bar);
                }

                // The grid is drawn before the border, so the border stays on top where they meet.
                DrawGridLines(graphics, bar);
                using (Pen border = new Pen(MidBackColor))
                {
                    // The border is passed a width and height one less than the bar.
                    DrawBox(graphics, border, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);
                }

                if (!isDragging)
                {
                    return;
                }

                if (isSelected)
                {
                    DrawLabel(graphics, bar);
                    return;
                }

                if (isHighlighted)
                {
                    DrawSegment(graphics, bar, hoverOffset, MakeColor(220, 220, 220));
                    DrawSegment(graphics, bar, markerOffset, MakeColor(62, 150, 255));
                    DrawSegment(graphics, bar, accentOffset, MakeColor(238, 72, 126));
                    return;
                }

                DrawValueText(graphics, bar);
            }

            private void DrawLabel(Graphics graphics, Rectangle bounds)
            {
                string mode = (string)(labelText ?? string.Empty);
                // An empty mode, or one equal to localized text 177098, draws all four ticks.
                bool all = IsEmptyString(mode) || AreStringsEqual(mode, GetLocalizedText(177098));

                if (all || AreStringsEqual(mode, GetLocalizedText(177360)))
                {
                    DrawTickLine(graphics, bounds, leftOffset, alpha, leftBorderColor);
                }

                // The text from 177420 also appears in the right-tick test below, so that one mode
                // draws both the top and right ticks.
                if (all || AreStringsEqual(mode, GetLocalizedText(177374)) || AreStringsEqual(mode, GetLocalizedText(177420)))
                {
                    DrawTickLine(graphics, bounds, topOffset, alpha, topBorderColor);
                }

                if (all || AreStringsEqual(mode, GetLocalizedText(177390)) || AreStringsEqual(mode, GetLocalizedText(177420)))
                {
                    DrawTickLine(graphics, bounds, rightOffset, alpha, rightBorderColor);
                }

                if (all || AreStringsEqual(mode, GetLocalizedText(177406)))
                {
                    DrawTickLine(graphics, bounds, bottomOffset, alpha, bottomBorderColor);
                }
            }

            private void DrawValueText(Graphics graphics, Rectangle bounds)
            {
                string mode = (string)(pendingText ?? string.Empty);
                // An empty mode, or one equal to localized text 177072, draws all four channel
                // segments.
                bool all = IsEmptyString(mode) || AreStringsEqual(mode, GetLocalizedText(177072));

                if (all || AreStringsEqual(mode, GetLocalizedText(149912)))
                {
                    // Red, green and blue use the channel's 0 to 255 value as the tick position.
                    DrawSegment(graphics, bounds, baseColor.R, textColor);
                }

                if (all || AreStringsEqual(mode, GetLocalizedText(174948)))
                {
                    DrawSegment(graphics, bounds, baseColor.G, gridColor);
                }

                if (all || AreStringsEqual(mode, GetLocalizedText(174954)))
                {
                    DrawSegment(graphics, bounds, baseColor.B, shadowColor);
                }

                // Luminance is drawn for either of two mode strings.
                if (all || AreStringsEqual(mode, GetLocalizedText(174960)) || AreStringsEqual(mode, GetLocalizedText(177160)))
                {
                    DrawSegment(graphics, bounds, GetColorLuminance(baseColor), highlightColor);
                }
            }

            private void DrawGridLines(Graphics graphics, Rectangle bounds)
            {
                using (Pen pen = new Pen(MakeColor(62, 66, 70)))
                {
                    // Draws three vertical lines at one, two and three quarters of the width. For
                    // Left 1 and Width 100, x is 26, 51 and 76, because the multiplication comes
                    // before the integer division. Each line runs from Top + 1 to Bottom - 2.
                    for (int index = 1; index < 4; index++)
                    {
                        int x = bounds.Left + bounds.Width * index / 4;
                        DrawLineSegment(graphics, pen, x, bounds.Top + 1, x, bounds.Bottom - 2);
                    }
                }
            }

            /// <summary>
            /// Always draws at alpha 255, unlike DrawLabel's ticks, which use the alpha field.
            /// </summary>
            private void DrawSegment(Graphics graphics, Rectangle bounds, int value, Color color)
            {
                DrawTickLine(graphics, bounds, value, 255, color);
            }
        }
    }
}

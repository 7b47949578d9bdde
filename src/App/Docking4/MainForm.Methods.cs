/*
 * Paints toolbar button icons as vector shapes instead of bitmaps. DrawToolStripButton has the
 * signature of a Paint handler: it reads the IconKind stored in the button's Tag, fills a
 * background for the button's state, and hands an inset rectangle to DrawIconByKind.
 * DrawIconByKind sends each kind to one drawing routine, and some routines serve two kinds through
 * a boolean flag. Each routine calls BeginIconState with the target rectangle before drawing and
 * calls g.Restore with the returned state when done. Pens and brushes are created per call and
 * disposed by using blocks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawToolStripButton(object sender, PaintEventArgs e)
        {
            // Paint events that come from anything other than a ToolStripButton are ignored.
            if (sender is ToolStripButton btn)
            {
                // A button whose Tag is not an IconKind gets no background and no icon from this
                // handler, so the Tag must be set before the first paint.
                if (!(btn.Tag is IconKind kind))
                {
                    return;
                }

                var g = e.Graphics;
                // Antialiasing with half-pixel offset keeps the fractional icon coordinates used
                // below from snapping to whole pixels.
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.Half;

                // Width and height are reduced by one so the fill stays inside the control; a
                // 24x24 button gives a 0,0,23,23 rectangle.
                var rect = new Rectangle(0, 0, btn.Width - 1, btn.Height - 1);

                // The branches are ordered, so only one background is drawn: pressed wins over
                // hover, and hover wins over checked. A button that is none of these keeps the
                // surface underneath.
                if (btn.Pressed)
                {
                    using (var pressed = new SolidBrush(Color.FromArgb(68, 78, 90)))
                    {
                        g.FillRectangle(pressed, rect);
                    }
                }
                else if (btn.Selected)
                {
                    using (var hover = new SolidBrush(Color.FromArgb(78, 88, 100)))
                    {
                        g.FillRectangle(hover, rect);
                    }
                }
                else if (btn.Checked)
                {
                    using (var glass = new SolidBrush(Color.FromArgb(58, 64, 72)))
                    {
                        g.FillRectangle(glass, rect);
                    }
                }

                // The icon is inset by 3 on every side, so the 0,0,23,23 rectangle becomes
                // 3,3,17,17.
                var innerRect = Rectangle.Inflate(rect, -3, -3);
                DrawIconByKind(g, innerRect, kind, btn.Enabled);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawIconByKind(Graphics g, Rectangle rect, IconKind kind, bool enabled)
        {
            // Very small buttons give an empty or negative rectangle after the inset and draw
            // nothing. For example, a 6-pixel-wide button gives width 5, and the inset leaves -1.
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            // Stroke, fill and accent are all the same light grey, so outlines and solid parts
            // match in colour.
            Color stroke = Color.FromArgb(210, 210, 210);
            Color fill = stroke;
            Color accent = Color.FromArgb(210, 210, 210);

            // There is no default case, so an IconKind missing from this switch paints only the
            // background.
            switch (kind)
            {
                case IconKind.Basket:
                    DrawBasketIcon(g, rect, stroke, fill);
                    break;
                case IconKind.Document:
                    DrawDocumentIcon(g, rect, stroke, fill);
                    break;
                case IconKind.Rotate:
                    DrawRotateIcon(g, rect, stroke, fill);
                    break;
                case IconKind.Info:
                    DrawInfoIcon(g, rect, stroke, fill);
                    break;
                case IconKind.List:
                    DrawListIcon(g, rect, stroke, fill);
                    break;
                case IconKind.CornerArrow:
                    DrawCornerArrowIcon(g, rect, stroke);
                    break;
                case IconKind.ArrowShape:
                    DrawArrowShapeIcon(g, rect, stroke, fill);
                    break;
                // ViewImage and WindowList share one drawer and differ only in the boolean flag.
                // CropRegion/DrawLine, DrawRectangle/Autofocus and DrawCircle/VirtualChannels
                // follow the same pattern.
                case IconKind.ViewImage:
                    DrawViewImageIcon(g, rect, false, stroke, fill);
                    break;
                case IconKind.WindowList:
                    DrawViewImageIcon(g, rect, true, stroke, fill);
                    break;
                case IconKind.ToolWindows:
                    DrawToolWindowsIcon(g, rect, stroke, fill, accent);
                    break;
                case IconKind.MeasureRuler:
                    DrawMeasureRulerIcon(g, rect, stroke, fill, accent);
                    break;
                case IconKind.CropRegion:
                    DrawCropRegionIcon(g, rect, true, stroke);
                    break;
                case IconKind.DrawLine:
                    DrawCropRegionIcon(g, rect, false, stroke);
                    break;
                case IconKind.PenDot:
                    DrawPenDotIcon(g, rect, stroke, fill);
                    break;
                case IconKind.Marker:
                    DrawMarkerIcon(g, rect, stroke);
                    break;
                case IconKind.Recorder:
                    DrawRecorderIcon(g, rect, stroke);
                    break;
                case IconKind.Trigger:
                    DrawTriggerIcon(g, rect, stroke);
                    break;
                case IconKind.DrawRectangle:
                    DrawRectangleShapeIcon(g, rect, false, stroke, fill);
                    break;
                case IconKind.DrawCircle:
                    DrawCircleShapeIcon(g, rect, false, stroke, fill);
                    break;
                case IconKind.Grid:
                    DrawGridIcon(g, rect, stroke);
                    break;
                case IconKind.NightVision:
                    DrawNightVisionIcon(g, rect, fill);
                    break;
                case IconKind.Pseudocolor:
                    DrawPseudocolorIcon(g, rect, fill);
                    break;
                case IconKind.Autofocus:
                    DrawRectangleShapeIcon(g, rect, true, stroke, fill);
                    break;
                case IconKind.VirtualChannels:
                    DrawCircleShapeIcon(g, rect, true, stroke, fill);
                    break;
                case IconKind.ImageLab:
                    DrawImageLabIcon(g, rect, stroke, fill);
                    break;
                case IconKind.ProcessingProfile:
                    DrawProcessingProfileIcon(g, rect, stroke, fill);
                    break;
                case IconKind.PixelFormat:
                    DrawPixelFormatIcon(g, rect, stroke);
                    break;
                case IconKind.ResetView:
                    DrawResetViewIcon(g, rect, stroke);
                    break;
                case IconKind.RectangleSelection:
                    DrawRectangleSelectionIcon(g, rect, stroke, fill);
                    break;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Pen CreateOutlinePen(Color color)
        {
            // The 1.65 width is the shared outline weight for icon strokes. Flat caps stop open
            // polylines from running past their end points. The caller owns the returned pen and
            // must dispose it; each caller here does so with using.
            var pen = new Pen(color, 1.65f);
            pen.StartCap = LineCap.Flat;
            pen.EndCap = LineCap.Flat;
            pen.LineJoin = LineJoin.Round;
            return pen;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawBasketIcon(Graphics g, Rectangle rect, Color stroke, Color fill)
        {
            // The points below are fixed literals between roughly 1.6 and 14.8, and rect is only
            // passed to BeginIconState. Any fitting of the icon to the button therefore depends on
            // the state it sets up. g.Restore undoes it at the end.
            var state = BeginIconState(g, rect);
            using (var pen = CreateOutlinePen(stroke))
            {
                // First polyline: the raised back edge with a tab, stepping from (1.8,3.8) across
                // to (6.1,3.8), then down to the 5.7 rim line.
                g.DrawLines(pen, new[]
                {
                    new PointF(1.8f, 6f),
                    new PointF(1.8f, 3.8f),
                    new PointF(6.1f, 3.8f),
                    new PointF(7.7f, 5.7f),
                    new PointF(14.2f, 5.7f)
                });
                // Second polyline: the front body. It goes down to the bottom edge at y 13.4, up
                // the slanted right side, and back along the 7.2 line. It ends on (3.2,13.4)
                // again, so the left slant meets the bottom corner and the shape closes.
                g.DrawLines(pen, new[]
                {
                    new PointF(1.8f, 6f),
                    new PointF(3.2f, 13.4f),
                    new PointF(13.2f, 13.4f),
                    new PointF(14.8f, 7.2f),
                    new PointF(4.2f, 7.2f),
                    new PointF(3.2f, 13.4f)
                });
            }
            g.Restore(state);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawDocumentIcon(Graphics g, Rectangle rect, Color stroke, Color fillColor)
        {
            var state = BeginIconState(g, rect);
            using (var pen = CreateOutlinePen(stroke))
            using (var fill = new SolidBrush(fillColor))
            {
                // Miter joins give the page outline sharp corners instead of the rounded joins set
                // by CreateOutlinePen.
                pen.LineJoin = LineJoin.Miter;
                using (var outline = new GraphicsPath())
                {
                    // The page outline cuts its top-right corner diagonally from (10.8,2.5) to
                    // (13.2,4.9). The last point repeats the first so the outline closes.
                    outline.AddLines(new[]
                    {
                        new PointF(3f, 2.5f),
                        new PointF(10.8f, 2.5f),
                        new PointF(13.2f, 4.9f),
                        new PointF(13.2f, 13.4f),
                        new PointF(3f, 13.4f),
                        new PointF(3f, 2.5f)
                    });
                    g.DrawPath(pen, outline);
                }

                // A solid block near the top and an outlined box lower down stand in for page
                // content.
                g.FillRectangle(fill, 4.5f, 3.8f, 5.3f, 2.6f);
                g.DrawRectangle(pen, 5.2f, 9.1f, 5.9f, 3.1f);
            }
            g.Restore(state);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawRotateIcon(Graphics g, Rectangle rect, Color stroke, Color fillColor)
        {
            var state = BeginIconState(g, rect);
            // Only the fill colour is used here; the icon is two filled arrow shapes with no
            // outline.
            using (var fill = new SolidBrush(fillColor))
            {
                using (var back = new GraphicsPath())
                {
                    // Back arrow: a curve rising from the left edge, an arrowhead pointing right
                    // at (14.4,5) with barbs at y 1.6 and 8.4, and an inner curve returning to the
                    // left. CloseFigure joins (3.1,8) back to (2,7.3) to seal the band.
                    back.StartFigure();
                    back.AddBezier(new PointF(2f, 7.3f), new PointF(2.9f, 3f), new PointF(7.6f, 1.2f), new PointF(11f, 3.9f));
                    back.AddLine(new PointF(11f, 3.9f), new PointF(11f, 1.6f));
                    back.AddLine(new PointF(11f, 1.6f), new PointF(14.4f, 5f));
                    back.AddLine(new PointF(14.4f, 5f), new PointF(11f, 8.4f));
                    back.AddLine(new PointF(11f, 8.4f), new PointF(11f, 6.1f));
                    back.AddBezier(new PointF(11f, 6.1f), new PointF(8.2f, 3.9f), new PointF(4.9f, 4.9f), new PointF(3.1f, 8f));
                    back.CloseFigure();
                    g.FillPath(fill, back);
                }

                using (var front = new GraphicsPath())
                {
                    // The front arrow is the back arrow turned half a turn about (8,8): each point
                    // (x,y) maps to (16-x,16-y). For example, (2,7.3) becomes (14,8.7), and the
                    // arrowhead tip (14.4,5) becomes (1.6,11).
                    front.StartFigure();
                    front.AddBezier(new PointF(14f, 8.7f), new PointF(13.1f, 13f), new PointF(8.4f, 14.8f), new PointF(5f, 12.1f));
                    front.AddLine(new PointF(5f, 12.1f), new PointF(5f, 14.4f));
                    front.AddLine(new PointF(5f, 14.4f), new PointF(1.6f, 11f));
                    front.AddLine(new PointF(1.6f, 11f), new PointF(5f, 7.6f));
                    front.AddLine(new PointF(5f, 7.6f), new PointF(5f, 9.9f));
                    front.AddBezier(new PointF(5f, 9.9f), new PointF(7.8f, 12.1f), new PointF(11.1f, 11.1f), new PointF(12.9f, 8f));
                    front.CloseFigure();
                    g.FillPath(fill, front);
                }
            }
            g.Restore(state);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawInfoIcon(Graphics g, Rectangle rect, Color stroke, Color fillColor)
        {
            var state = BeginIconState(g, rect);
            using (var pen = CreateOutlinePen(stroke))
            {
                // The ring is centred on x 8, as are the stem below it and the dot (7.1 + 1.8/2 =
                // 8), so all three line up.
                g.DrawEllipse(pen, 2.8f, 2.4f, 10.4f, 10.4f);
                g.DrawLine(pen, 8f, 7.3f, 8f, 11f);
            }
            using (var fill = new SolidBrush(fillColor))
            {
                g.FillEllipse(fill, 7.1f, 4.6f, 1.8f, 1.8f);
            }
            g.Restore(state);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawListIcon(Graphics g, Rectangle rect, Color stroke, Color fillColor)
        {
            var state = BeginIconState(g, rect);
            using (var fill = new SolidBrush(fillColor))
            {
                // Four bars 1.8 wide with different tops all end at y 13.7 (for example 9 + 4.7
                // and 3.6 + 10.1). They stand just above the thinner baseline drawn at y 14.
                g.FillRectangle(fill, 2.7f, 9f, 1.8f, 4.7f);
                g.FillRectangle(fill, 5.8f, 6.2f, 1.8f, 7.5f);
                g.FillRectangle(fill, 8.9f, 3.6f, 1.8f, 10.1f);
                g.FillRectangle(fill, 12f, 7.6f, 1.8f, 6.1f);
            }
            // The baseline uses a thinner 0.9 pen so it reads as an axis rather than an outline.
            using (var pen = new Pen(stroke, 0.9f))
            {
                g.DrawLine(pen, 1.8f, 14f, 14.2f, 14f);
            }
            g.Restore(state);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawCornerArrowIcon(Graphics g, Rectangle rect, Color stroke)
        {
            var state = BeginIconState(g, rect);
            using (var pen = CreateOutlinePen(stroke))
            {
                // A rectangle with an L-shaped edge offset down and to the left of it, giving the
                // look of a second sheet behind the first.
                g.DrawRectangle(pen, 5.2f, 3f, 7.8f, 9.5f);
                g.DrawLines(pen, new[]
                {
                    new PointF(3f, 5.5f),
                    new PointF(3f, 14f),
                    new PointF(10f, 14f)
                });
            }
            g.Restore(state);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DrawArrowShapeIcon(Graphics g, Rectangle rect, Color stroke, Color fillColor)
        {
            var state = BeginIconState(g, rect);
            using (var fill = new SolidBrush(fillColor))
            {
                // A seven-point polygon: the point at (2.2,8) faces left, barbs sit at y 3.9 and
                // 12.1, and a shaft from x 7 to 13.8 lies between y 6.2 and 9.8. The colour is
                // passed to FillTriangle directly.
                FillTriangle(g, new[]
                {
                    new PointF(2.2f, 8f),
                    new PointF(7f, 3.9f),
                    new PointF(7f, 6.2f),
                    new PointF(13.8f, 6.2f),
                    new PointF(13.8f, 9.8f),
                    new PointF(7f, 9.8f),
                    new PointF(7f, 12.1f)
                }, fillColor);
            }
            g.Restore(state);
        }
    }
}

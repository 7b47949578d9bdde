/*
 * Draws small line-art glyphs onto a graphics object, with each glyph laid out in a 16-by-16
 * design space. Every icon method that takes bounds first saves the graphics state and maps the
 * 16-unit square onto bounds, either inline or through BeginIconState. It then strokes and fills
 * through the shared pen and fill helpers, and finally restores the saved state so later drawing
 * on the same surface is not scaled or offset. Several glyphs are mirrored or transposed copies of
 * one another, and the dashed frame takes its dashes from DrawDashedLine.
 */
#nullable enable
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#pragma warning disable IDE0017, IDE0028, IDE0032, IDE0044, IDE0059, IDE0090, IDE0201

namespace App.Docking4
{
    public partial class MainForm : System.Windows.Forms.Form, Hosting.IImageHost
    {

        /// <summary>
        /// Draws a square with a diagonal from lower-left to upper-right, and two short strokes at
        /// each end of the diagonal forming a corner arrowhead.
        /// </summary>
        private static void DrawCloseIcon(object graphics, Rectangle bounds, Color penColor, Color dotColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            using (Pen pen = new Pen(penColor, 1.5F))
            {
                // Flat caps make each stroke stop exactly at its coordinates, so the arrowhead
                // strokes meet the diagonal without overshoot.
                SetPenStartCap(pen, LineCap.Flat);
                SetPenEndCap(pen, LineCap.Flat);
                SetPenLineJoin(pen, LineJoin.Round);
                DrawPenRect(graphics, pen, 2.7F, 2.7F, 10.6F, 10.6F);
                DrawPenLine(graphics, pen, 5.2F, 10.8F, 10.8F, 5.2F);
                DrawPenLine(graphics, pen, 10.8F, 5.2F, 10.8F, 8.0F);
                DrawPenLine(graphics, pen, 10.8F, 5.2F, 8.0F, 5.2F);
                DrawPenLine(graphics, pen, 5.2F, 10.8F, 5.2F, 8.0F);
                DrawPenLine(graphics, pen, 5.2F, 10.8F, 8.0F, 10.8F);
            }

            // Undoes the translate and scale from BeginIconState; skipping it would leave the
            // caller's surface in 16-unit coordinates.
            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Draws a 285-degree arc around (8,8) with radius 5, plus a filled arrowhead at its open
        /// end. The inactive form is the mirror image of the active one about x = 8.
        /// </summary>
        private static void DrawStatusIcon(object graphics, Rectangle bounds, bool active, Color penColor, Color dotColor)
        {
            GraphicsState state = (GraphicsState)SaveGraphics(graphics);
            TranslateGraphics(graphics, bounds.X, bounds.Y);
            ScaleGraphics(graphics, bounds.Width / 16.0F, bounds.Height / 16.0F);
            using (Pen pen = new Pen(penColor, 1.65F))
            {
                SetPenStartCap(pen, LineCap.Flat);
                SetPenEndCap(pen, LineCap.Flat);
                SetPenLineJoin(pen, LineJoin.Round);
                // Mirroring an angle about the vertical axis gives 180 minus the angle, so the
                // active start of -35 becomes 215, and the sweep changes sign so the arc runs the
                // other way.
                if (active)
                {
                    DrawPenArc(graphics, pen, 3.0F, 3.0F, 10.0F, 10.0F, -35.0F, -285.0F);
                }
                else
                {
                    DrawPenArc(graphics, pen, 3.0F, 3.0F, 10.0F, 10.0F, 215.0F, 285.0F);
                }
            }

            PointF[] arrow;
            // Each inactive x is 16 minus the active x (13.3 to 2.7, 9.0 to 7.0, 14.3 to 1.7),
            // which keeps the arrowhead on the arc's starting end after mirroring.
            if (active)
            {
                arrow = new PointF[]
                {
                    new PointF(13.3F, 3.0F),
                    new PointF(9.0F, 6.1F),
                    new PointF(14.3F, 7.0F)
                };
            }
            else
            {
                arrow = new PointF[]
                {
                    new PointF(2.7F, 3.0F),
                    new PointF(7.0F, 6.1F),
                    new PointF(1.7F, 7.0F)
                };
            }
            using (SolidBrush brush = new SolidBrush(dotColor))
            {
                FillPolygon(graphics, brush, arrow);
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Draws a dashed vertical divider at x = 8, two filled triangles mirrored about it, and a
        /// lower half-circle on top. The arc's ends sit on the triangles' bases at y = 6.7.
        /// </summary>
        private static void DrawMenuIcon(object graphics, Rectangle bounds,
            Color penColor, Color dotColor, Color blueColor)
        {
            GraphicsState state = (GraphicsState)SaveGraphics(graphics);
            TranslateGraphics(graphics, bounds.X, bounds.Y);
            ScaleGraphics(graphics, bounds.Width / 16.0F, bounds.Height / 16.0F);
            using (Pen blue = new Pen(blueColor, 0.75F))
            {
                // Five short segments with gaps of about 1.3 units give the divider its dashed
                // look without a dash pattern on the pen.
                DrawPenLine(graphics, blue, 8.0F, 0.7F, 8.0F, 2.7F);
                DrawPenLine(graphics, blue, 8.0F, 4.0F, 8.0F, 6.0F);
                DrawPenLine(graphics, blue, 8.0F, 7.3F, 8.0F, 9.3F);
                DrawPenLine(graphics, blue, 8.0F, 10.7F, 8.0F, 12.7F);
                DrawPenLine(graphics, blue, 8.0F, 14.0F, 8.0F, 15.3F);
            }

            PointF[] left = new PointF[]
            {
                new PointF(0.7F, 6.7F),
                new PointF(3.4F, 3.2F),
                new PointF(6.1F, 6.7F)
            };
            // Each point mirrors the left triangle about x = 8 (0.7 to 15.3, 3.4 to 12.6).
            PointF[] right = new PointF[]
            {
                new PointF(15.3F, 6.7F),
                new PointF(12.6F, 3.2F),
                new PointF(9.9F, 6.7F)
            };
            FillTriangle(graphics, left, dotColor);
            FillTriangle(graphics, right, dotColor);

            using (Pen pen = new Pen(penColor, 1.65F))
            {
                SetPenStartCap(pen, LineCap.Flat);
                SetPenEndCap(pen, LineCap.Flat);
                SetPenLineJoin(pen, LineJoin.Round);
                // Box (3.3, 2.0, 9.4, 9.4) centres the arc at (8, 6.7) with radius 4.7. Sweeping
                // 180 degrees clockwise from 0 passes through 90, which is downward on screen, so
                // this is the lower half.
                DrawPenArc(graphics, pen, 3.3F, 2.0F, 9.4F, 9.4F, 0.0F, 180.0F);
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Draws the menu glyph transposed, with x and y swapped throughout: a horizontal divider
        /// at y = 8, triangles above and below it, and the right half of a circle.
        /// </summary>
        private static void DrawCheckIcon(object graphics, Rectangle bounds,
            Color penColor, Color dotColor, Color blueColor)
        {
            GraphicsState state = (GraphicsState)SaveGraphics(graphics);
            TranslateGraphics(graphics, bounds.X, bounds.Y);
            ScaleGraphics(graphics, bounds.Width / 16.0F, bounds.Height / 16.0F);
            using (Pen blue = new Pen(blueColor, 0.75F))
            {
                DrawPenLine(graphics, blue, 0.7F, 8.0F, 2.7F, 8.0F);
                DrawPenLine(graphics, blue, 4.0F, 8.0F, 6.0F, 8.0F);
                DrawPenLine(graphics, blue, 7.3F, 8.0F, 9.3F, 8.0F);
                DrawPenLine(graphics, blue, 10.7F, 8.0F, 12.7F, 8.0F);
                DrawPenLine(graphics, blue, 14.0F, 8.0F, 15.3F, 8.0F);
            }

            PointF[] top = new PointF[]
            {
                new PointF(6.7F, 0.7F),
                new PointF(3.2F, 3.4F),
                new PointF(6.7F, 6.1F)
            };
            PointF[] bottom = new PointF[]
            {
                new PointF(6.7F, 9.9F),
                new PointF(3.2F, 12.6F),
                new PointF(6.7F, 15.3F)
            };
            FillTriangle(graphics, top, dotColor);
            FillTriangle(graphics, bottom, dotColor);

            using (Pen pen = new Pen(penColor, 1.65F))
            {
                SetPenStartCap(pen, LineCap.Flat);
                SetPenEndCap(pen, LineCap.Flat);
                SetPenLineJoin(pen, LineJoin.Round);
                // Starting at -90 (the top) and sweeping 180 clockwise traces the right half,
                // which is the transpose of the menu glyph's lower half.
                DrawPenArc(graphics, pen, 2.0F, 3.3F, 9.4F, 9.4F, -90.0F, 180.0F);
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Saves the state, then translates to bounds' corner and scales by bounds size over 16. A
        /// 32-pixel-wide bounds gives a factor of 2.0, and a zero-width bounds gives a zero factor,
        /// so nothing visible is drawn.
        /// </summary>
        private static GraphicsState BeginIconState(object graphics, Rectangle bounds)
        {
            GraphicsState state = (GraphicsState)SaveGraphics(graphics);
            TranslateGraphics(graphics, bounds.X, bounds.Y);
            ScaleGraphics(graphics, bounds.Width / 16.0F, bounds.Height / 16.0F);
            return state;
        }

        /// <summary>
        /// Draws a circle centred at (6.8, 6.8) with a diagonal handle, and a horizontal bar across
        /// the centre. When plus is true, a vertical bar is added to form a cross.
        /// </summary>
        private static void DrawAddIcon(object graphics, Rectangle bounds, bool plus, Color penColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            using (Pen pen = (Pen)CreatePen(penColor))
            {
                DrawPenEllipse(graphics, pen, 2.7F, 2.7F, 8.2F, 8.2F);
                DrawPenLine(graphics, pen, 9.7F, 9.7F, 13.7F, 13.7F);
                // The bar runs 2.4 units either side of the circle centre; the optional vertical
                // bar uses the same span.
                DrawPenLine(graphics, pen, 4.4F, 6.8F, 9.2F, 6.8F);
                if (plus)
                {
                    DrawPenLine(graphics, pen, 6.8F, 4.4F, 6.8F, 9.2F);
                }
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Draws a frame containing two flagged strokes that flank a colon made of two small
        /// squares, all filled with dotColor.
        /// </summary>
        private static void DrawInfoIcon2(object graphics, Rectangle bounds, Color penColor, Color dotColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            using (Pen pen = (Pen)CreatePen(penColor))
            {
                DrawPenRect(graphics, pen, 1.9F, 2.5F, 12.2F, 11.0F);
            }

            using (SolidBrush brush = new SolidBrush(dotColor))
            {
                // Draws the first flagged stroke, whose left edge is at 3.55; the second call
                // places its copy at 10.25.
                DrawPauseIcon(graphics, brush, 3.55F);
                FillRect(graphics, brush, 7.25F, 6.15F, 1.2F, 1.2F);
                FillRect(graphics, brush, 7.25F, 9.05F, 1.2F, 1.2F);
                DrawPauseIcon(graphics, brush, 10.25F);
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Fills a flag bar 2.0 wide at the top and a stem 1.25 wide. The stem starts at x + 0.75,
        /// so its right edge lines up with the bar's right edge at x + 2.0. Only the horizontal
        /// position is a parameter.
        /// </summary>
        private static void DrawPauseIcon(object graphics, object brush, float x)
        {
            FillRect(graphics, brush, x + 0.75F, 5.3F, 1.25F, 5.7F);
            FillRect(graphics, brush, x, 5.3F, 2.0F, 1.15F);
        }

        /// <summary>
        /// Draws four corner brackets, each with two legs 3.5 units long, inset 2.8 units from the
        /// edges (13.2 is 16 minus 2.8). This leaves a gap from 6.3 to 9.7 centred on each side.
        /// </summary>
        private static void DrawResizeIcon(object graphics, Rectangle bounds, Color penColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            using (Pen pen = (Pen)CreatePen(penColor))
            {
                DrawPenLines(graphics, pen, new PointF[]
                {
                    new PointF(2.8F, 6.3F),
                    new PointF(2.8F, 2.8F),
                    new PointF(6.3F, 2.8F)
                });
                DrawPenLines(graphics, pen, new PointF[]
                {
                    new PointF(9.7F, 2.8F),
                    new PointF(13.2F, 2.8F),
                    new PointF(13.2F, 6.3F)
                });
                DrawPenLines(graphics, pen, new PointF[]
                {
                    new PointF(13.2F, 9.7F),
                    new PointF(13.2F, 13.2F),
                    new PointF(9.7F, 13.2F)
                });
                DrawPenLines(graphics, pen, new PointF[]
                {
                    new PointF(6.3F, 13.2F),
                    new PointF(2.8F, 13.2F),
                    new PointF(2.8F, 9.7F)
                });
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Draws a dashed rectangle clockwise (top, right, bottom, left) through DrawDashedLine.
        /// </summary>
        private static void DrawFrameIcon(object graphics, Rectangle bounds, Color penColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            using (Pen pen = new Pen(penColor, 1.55F))
            {
                // Square caps extend each dash by half the pen width past its ends, so dashes look
                // longer than their 1.55 length.
                SetPenStartCap(pen, LineCap.Square);
                SetPenEndCap(pen, LineCap.Square);
                SetPenLineJoin(pen, LineJoin.Miter);
                // The horizontal flag must match the edge's direction, because DrawDashedLine
                // reads only one axis of the endpoints.
                DrawDashedLine(graphics, pen, 2.7F, 2.9F, 13.3F, 2.9F, true);
                DrawDashedLine(graphics, pen, 13.3F, 2.9F, 13.3F, 13.1F, false);
                DrawDashedLine(graphics, pen, 13.3F, 13.1F, 2.7F, 13.1F, true);
                DrawDashedLine(graphics, pen, 2.7F, 13.1F, 2.7F, 2.9F, false);
            }

            RestoreGraphics(graphics, state);
        }

        /// <summary>
        /// Splits a straight edge into dashes 1.55 long that start every 3.7 units. For a
        /// horizontal edge it uses only x1, x2 and y1; for a vertical edge only y1, y2 and x1. The
        /// other endpoint coordinate is ignored. Equal endpoints draw nothing.
        /// </summary>
        private static void DrawDashedLine(object graphics, object pen, float x1, float y1, float x2, float y2, bool horizontal)
        {
            if (horizontal)
            {
                // The sign of step sets the direction, so an edge given right-to-left, such as the
                // bottom edge from 13.3 to 2.7, still advances toward its end.
                float step = x2 >= x1 ? 1.0F : -1.0F;
                float start = x1;
                while ((step > 0.0F && start < x2) || (step < 0.0F && start > x2))
                {
                    // A dash that would pass the end is cut at it. From 0 to 5 the dashes start at
                    // 0 and 3.7, and the second ends at 5 instead of 5.25.
                    float end = start + step * 1.55F;
                    if (step > 0.0F && end > x2)
                    {
                        end = x2;
                    }
                    else if (step < 0.0F && end < x2)
                    {
                        end = x2;
                    }
                    DrawPenLine(graphics, pen, start, y1, end, y1);
                    // For the top edge from 2.7 to 13.3, dashes start at 2.7, 6.4 and 10.1; the
                    // next start, 13.8, is past the end, so the loop stops.
                    start += step * 3.7F;
                }
            }
            else
            {
                float step = y2 >= y1 ? 1.0F : -1.0F;
                float start = y1;
                while ((step > 0.0F && start < y2) || (step < 0.0F && start > y2))
                {
                    float end = start + step * 1.55F;
                    if (step > 0.0F && end > y2)
                    {
                        end = y2;
                    }
                    else if (step < 0.0F && end < y2)
                    {
                        end = y2;
                    }
                    DrawPenLine(graphics, pen, x1, start, x1, end);
                    start += step * 3.7F;
                }
            }
        }
    }
}

/*
 * Draws small vector glyphs and rasterizes them into toolbar-sized bitmaps, and adds a selection
 * separator to the bottom tool strip. Each Draw…Icon method brackets its work between
 * BeginIconState and RestoreGraphics, so changes it makes to the Graphics object stay within that
 * span. Inside the span, coordinates run from about 1.5 to 14.5 and most shapes are centred on (8,
 * 8). RenderIcon creates a 24x24 canvas and passes it to DrawIconByKind. RebuildMenuItems must run
 * before UpdateMenuState does any work, because it creates Selection.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm
    {
        // Bag outline with four vertical strokes.
        private static void DrawSaveIcon(object graphics, Rectangle bounds, Color color)
        {
            // The state must be passed back to RestoreGraphics at the end of the method, after the
            // pen is disposed.
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            Pen pen = new Pen(color, 1.55f);
            try
            {
                // Set round caps and joins before any stroke is drawn, so the 1.55-wide ends and
                // curve corners are rounded.
                SetPenStartCap(pen, LineCap.Round);
                SetPenEndCap(pen, LineCap.Round);
                SetPenLineJoin(pen, LineJoin.Round);
                using (GraphicsPath outline = new GraphicsPath())
                {
                    // The open path runs from (5.2, 8.7) through the curve bottom near y = 14 and
                    // ends at (12.9, 5.3); it is stroked, not filled.
                    StartPathFigure(outline);
                    AddPathLine(outline, 5.2f, 8.7f, 4.2f, 7.7f);
                    AddPathBezier(outline, 4.2f, 7.7f, 3.3f, 7f, 2.7f, 8f, 3.3f, 9f);
                    AddPathLine(outline, 3.3f, 9f, 5f, 12.1f);
                    AddPathBezier(outline, 5f, 12.1f, 5.8f, 13.7f, 7.9f, 14.5f, 10.1f, 14f);
                    AddPathBezier(outline, 10.1f, 14f, 12.4f, 13.5f, 13f, 12f, 12.9f, 9.5f);
                    AddPathLine(outline, 12.9f, 9.5f, 12.9f, 5.3f);
                    DrawPenPath(graphics, pen, outline);
                }
                // The four strokes are spaced 1.9 apart (x = 5.4, 7.3, 9.2, 11.1). Each starts
                // near y = 9 and ends at its own top, between 3.2 and 4.5.
                DrawPenLine(graphics, pen, 5.4f, 9f, 5.4f, 4.5f);
                DrawPenLine(graphics, pen, 7.3f, 8.7f, 7.3f, 3.2f);
                DrawPenLine(graphics, pen, 9.2f, 8.7f, 9.2f, 3.8f);
                DrawPenLine(graphics, pen, 11.1f, 8.9f, 11.1f, 4.1f);
            }
            finally { if (pen != null) pen.Dispose(); }
            RestoreGraphics(graphics, state);
        }

        // Two filled triangles pointing forward or backward.
        private static void DrawSkipIcon(object graphics, Rectangle bounds, bool forward, Color lineColor, Color fillColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            // The two branches mirror each other about x = 8. The forward pair spans 3.8 to 12.7
            // and the backward pair spans 3.3 to 12.2. In both, the second triangle's base
            // overlaps the first triangle's tip by 0.5.
            if (forward)
            {
                FillTriangle(graphics, new PointF[] { new PointF(3.8f, 3.5f), new PointF(8.5f, 8f), new PointF(3.8f, 12.5f) }, fillColor);
                FillTriangle(graphics, new PointF[] { new PointF(8f, 3.5f), new PointF(12.7f, 8f), new PointF(8f, 12.5f) }, fillColor);
            }
            else
            {
                FillTriangle(graphics, new PointF[] { new PointF(12.2f, 3.5f), new PointF(7.5f, 8f), new PointF(12.2f, 12.5f) }, fillColor);
                FillTriangle(graphics, new PointF[] { new PointF(8f, 3.5f), new PointF(3.3f, 8f), new PointF(8f, 12.5f) }, fillColor);
            }
            RestoreGraphics(graphics, state);
        }

        // A vertical bar on one side and a triangle pointing away from it.
        private static void DrawToggleArrowIcon(object graphics, Rectangle bounds, bool right, Color lineColor, Color fillColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            // The pen is disposed before the triangle is filled, because the fill takes only a
            // colour.
            Pen pen = (Pen)CreatePen(lineColor);
            try
            {
                if (right)
                {
                    DrawPenLine(graphics, pen, 13f, 3.6f, 13f, 12.4f);
                }
                else
                {
                    DrawPenLine(graphics, pen, 3f, 3.6f, 3f, 12.4f);
                }
            }
            finally { if (pen != null) pen.Dispose(); }
            // With right set, the bar is at x = 13 and the tip is at 10.8. Otherwise the bar is at
            // x = 3 and the tip is at 5.2, so the gap is 2.2 either way.
            PointF[] points = right
                ? new PointF[] { new PointF(4.2f, 3.3f), new PointF(10.8f, 8f), new PointF(4.2f, 12.7f) }
                : new PointF[] { new PointF(11.8f, 3.3f), new PointF(5.2f, 8f), new PointF(11.8f, 12.7f) };
            FillTriangle(graphics, points, fillColor);
            RestoreGraphics(graphics, state);
        }

        // Horizontal stroke leading into a triangle that points at a vertical bar.
        private static void DrawVolumeIcon(object graphics, Rectangle bounds, Color lineColor, Color fillColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            Pen pen = (Pen)CreatePen(lineColor);
            try
            {
                // The stroke ends at x = 9, inside the triangle whose base is at x = 8, so the two
                // join without a gap. The bar at 13.5 stands 1.5 past the tip at 12.
                DrawPenLine(graphics, pen, 2.5f, 8f, 9f, 8f);
                DrawPenLine(graphics, pen, 13.5f, 3.7f, 13.5f, 12.3f);
            }
            finally { if (pen != null) pen.Dispose(); }
            FillTriangle(graphics, new PointF[] { new PointF(8f, 4.2f), new PointF(12f, 8f), new PointF(8f, 11.8f) }, fillColor);
            RestoreGraphics(graphics, state);
        }

        // Two curved arrows forming a cycle.
        private static void DrawReturnIcon(object graphics, Rectangle bounds, Color lineColor, Color fillColor)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            Pen pen = (Pen)CreatePen(lineColor);
            try
            {
                using (GraphicsPath upperPath = new GraphicsPath())
                using (GraphicsPath lowerPath = new GraphicsPath())
                {
                    // Caps and joins are set before either path is stroked. The lower path and its
                    // triangle are the upper ones rotated 180° about (8, 8); for example, (3, 8.6)
                    // maps to (13, 7.4).
                    SetPenStartCap(pen, LineCap.Round);
                    SetPenEndCap(pen, LineCap.Round);
                    SetPenLineJoin(pen, LineJoin.Round);
                    AddPathBezierPoints(upperPath, new PointF(3f, 8.6f), new PointF(3f, 5.5f), new PointF(4.8f, 3.7f), new PointF(7.2f, 3.7f));
                    AddPathLine(upperPath, 7.2f, 3.7f, 9.9f, 3.7f);
                    AddPathBezierPoints(lowerPath, new PointF(13f, 7.4f), new PointF(13f, 10.5f), new PointF(11.2f, 12.3f), new PointF(8.8f, 12.3f));
                    AddPathLine(lowerPath, 8.8f, 12.3f, 6.1f, 12.3f);
                    DrawPenPath(graphics, pen, upperPath);
                    DrawPenPath(graphics, pen, lowerPath);
                }
            }
            finally { if (pen != null) pen.Dispose(); }
            // The arrowheads are filled after the pen is released. The tip (14, 3.7) lies on the
            // same row as the upper line, which ends at x = 9.9, just short of the base at 10.6.
            FillTriangle(graphics, new PointF[] { new PointF(10.6f, 1.5f), new PointF(14f, 3.7f), new PointF(10.6f, 5.9f) }, fillColor);
            FillTriangle(graphics, new PointF[] { new PointF(5.4f, 10.1f), new PointF(2f, 12.3f), new PointF(5.4f, 14.5f) }, fillColor);
            RestoreGraphics(graphics, state);
        }

        // Body rectangle with a raised top edge and a round lens.
        private static void DrawFolderIcon(object graphics, Rectangle bounds, Color color)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            Pen pen = (Pen)CreatePen(color);
            try
            {
                // The body spans x 2.7 to 13.3 and y 5.1 to 12.9. The raised edge rises from the
                // body top (y = 5.1) to y = 3.3. The 3.8-wide circle is centred at (8, 8.6).
                DrawPenRect(graphics, pen, 2.7f, 5.1f, 10.6f, 7.8f);
                DrawPenLines(graphics, pen, new PointF[] { new PointF(5.5f, 5.1f), new PointF(6.4f, 3.3f), new PointF(9.6f, 3.3f), new PointF(10.5f, 5.1f) });
                DrawPenEllipse(graphics, pen, 6.1f, 6.7f, 3.8f, 3.8f);
            }
            finally { if (pen != null) pen.Dispose(); }
            RestoreGraphics(graphics, state);
        }

        public static Image LoadDefaultIcon()
        {
            // Builds a new bitmap for a fixed kind on every call, and the caller owns it.
            return (Image)RenderIcon((IconKind)19);
        }

        // Renders an icon into a 24x24 anti-aliased bitmap.
        internal static Image RenderIcon(IconKind kind)
        {
            // The caller owns the bitmap. Only the Graphics wrapping it is disposed here, and that
            // happens before the return.
            Bitmap bitmap = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
            using (Graphics canvas = (Graphics)CreateGraphicsFromImage(bitmap))
            {
                ApplySmoothingMode(canvas, SmoothingMode.AntiAlias);
                // Half pixel offset together with anti-aliasing keeps fractional glyph coordinates
                // from blurring across pixel boundaries.
                canvas.PixelOffsetMode = PixelOffsetMode.Half;
                ClearGraphics(canvas, GetClearColor());
                // Draw into the 19px inner area of the 24px canvas
                DrawIconByKind(canvas, new Rectangle(2, 2, 19, 19), kind, true);
            }
            return bitmap;
        }

        // Filled triangle pointing right.
        private static void DrawChevronIcon(object graphics, Rectangle bounds, Color color)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            // The tip (12.8, 8) is centred vertically between the corners at y = 3.2 and 12.8.
            FillTriangle(graphics, new PointF[] { new PointF(5.1f, 3.2f), new PointF(12.8f, 8f), new PointF(5.1f, 12.8f) }, color);
            RestoreGraphics(graphics, state);
        }

        // Two filled vertical bars.
        private static void DrawPauseBarsIcon(object graphics, Rectangle bounds, Color color)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            // The brush is disposed in the finally block, even if a fill throws.
            SolidBrush brush = new SolidBrush(color);
            try
            {
                // Each bar is 2.7 wide and 9.4 tall. The bars span x 4.8 to 7.5 and 9 to 11.7,
                // leaving a 1.5 gap between them.
                FillRect(graphics, brush, 4.8f, 3.3f, 2.7f, 9.4f);
                FillRect(graphics, brush, 9f, 3.3f, 2.7f, 9.4f);
            }
            finally { if (brush != null) brush.Dispose(); }
            RestoreGraphics(graphics, state);
        }

        // Framed rectangle split by a center line, with a shaded panel and a slanted stroke on each half.
        private static void DrawSettingsIcon(object graphics, Rectangle bounds, Color color)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            Pen pen = (Pen)CreatePen(color);
            try
            {
                // The nested usings dispose the pens and brushes in reverse order. The outer pen
                // is disposed separately in the finally block.
                using (Pen thinPen = new Pen(color, 1.25f))
                using (Pen fadedPen = (Pen)CreatePen(WithAlpha(150, color)))
                using (SolidBrush mediumBrush = new SolidBrush(WithAlpha(96, color)))
                using (SolidBrush lightBrush = new SolidBrush(WithAlpha(44, color)))
                {
                    SetPenLineJoin(pen, LineJoin.Miter);
                    SetPenStartCap(thinPen, LineCap.Flat);
                    SetPenEndCap(thinPen, LineCap.Flat);
                    SetPenLineJoin(fadedPen, LineJoin.Miter);
                    // The divider at x = 8 runs from 3.2 to 12.8, which keeps it just inside the
                    // frame's top edge (3.1) and bottom edge (12.9).
                    RectangleF frame = new RectangleF(2.3f, 3.1f, 11.4f, 9.8f);
                    DrawPenRect(graphics, pen, frame.X, frame.Y, frame.Width, frame.Height);
                    DrawPenLine(graphics, thinPen, 8f, 3.2f, 8f, 12.8f);
                    // The right-hand panel and stroke repeat the left-hand ones shifted 5.8 to the
                    // right. They use the lower values 44 and 150 passed to WithAlpha, where the
                    // left panel uses 96 and a full pen.
                    FillRect(graphics, mediumBrush, 3.8f, 7.2f, 2.6f, 3.6f);
                    DrawPenLine(graphics, pen, 3.9f, 10.8f, 6.5f, 5.3f);
                    FillRect(graphics, lightBrush, 9.6f, 7.2f, 2.6f, 3.6f);
                    DrawPenLine(graphics, fadedPen, 9.7f, 10.8f, 12.3f, 5.3f);
                }
            }
            finally { if (pen != null) pen.Dispose(); }
            RestoreGraphics(graphics, state);
        }

        // Two diagonal strokes crossing from corner to corner (X mark).
        private static void DrawCloseIcon(object graphics, Rectangle bounds, Color color)
        {
            GraphicsState state = (GraphicsState)BeginIconState(graphics, bounds);
            Pen pen = (Pen)CreatePen(color);
            try
            {
                // The diagonals run from 4.1 to 11.9 on both axes and cross at (8, 8).
                DrawPenLine(graphics, pen, 4.1f, 4.1f, 11.9f, 11.9f);
                DrawPenLine(graphics, pen, 11.9f, 4.1f, 4.1f, 11.9f);
            }
            finally { if (pen != null) pen.Dispose(); }
            RestoreGraphics(graphics, state);
        }

        private static void FillIconBackground(object graphics, object shape, Color color)
        {
            // The brush is released even if FillPath throws.
            SolidBrush brush = new SolidBrush(color);
            try { FillPath(graphics, brush, shape); }
            finally { if (brush != null) brush.Dispose(); }
        }

        private void RebuildMenuItems()
        {
            // Returning when Selection already exists makes repeated calls add at most one
            // separator.
            if (BottomToolStrip == null) { return; }
            if (Selection != null) { return; }
            Selection = new ToolStripSeparator();
            SetItemAlignment(Selection, ToolStripItemAlignment.Right);
            SetControlVisible(Selection, false);
            // Place the separator just after ExportButton when it is found. Otherwise use the item
            // count capped at 6: with 4 items it goes at index 4, and with 10 items at index 6.
            int index = ExportButton != null ? IndexOfItem(GetStripItems(BottomToolStrip), ExportButton) : -1;
            if (index >= 0)
            {
                index++;
            }
            else
            {
                index = Min(GetToolItemCount(GetStripItems(BottomToolStrip)), 6);
            }
            InsertItem(GetStripItems(BottomToolStrip), index, Selection);
            // Apply the current content state right away, so the new hidden separator matches it.
            UpdateMenuState();
        }
    }
}

/*
 * Converts between image cells and a view of the image that can be turned in quarter steps and
 * mirrored on either axis, and paints selection and grid outlines on top of it. ComputeDrawBounds
 * sends a cell rectangle through MapRectangle and MapPointToSide, then scales and offsets it into
 * pixel bounds, while TryGetCell maps a location in the turned and mirrored base size back to a
 * cell index. The selection is the inclusive box between DragStart and AnchorPoint, and
 * GetSelectionBounds and PaintSelection draw it. CreateOverlayStyle gathers up to 32 highlight
 * regions for a color-map overlay. Every mapping reads the same shared state: Rotation, the two
 * flip flags, contentWidth, contentHeight and Scale.
 */
#nullable enable
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace App.Docking3;

public partial class ImageDockContent :
    WeifenLuo.WinFormsUI.Docking.DockContent,
    WeifenLuo.WinFormsUI.Docking.IDockContentListImageProvider
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ComputeDrawBounds(Rectangle cell, out Rectangle bounds)
    {
        // The mapped rectangle is in turned and mirrored units. Left and top are floored and right
        // and bottom are ceilinged, so the pixel box covers any fractional edge. With Scale 2.5
        // and origin.X 10, a mapped span from 1 to 2 gives 12.5 floored to 12 and 15 ceilinged to
        // 15.
        RectangleF mapped = MapRectangle(ToRectangleF(cell));
        Rectangle scaled = GetScaledBounds();
        // The X and Y of origin are the pixel offset added to every scaled coordinate below.
        Rectangle origin = CenterWithin(scaled);
        int left = (int)FloorValue(origin.X + (mapped.Left * Scale));
        int top = (int)FloorValue(origin.Y + (mapped.Top * Scale));
        int right = (int)CeilingValue(origin.X + (mapped.Right * Scale));
        int bottom = (int)CeilingValue(origin.Y + (mapped.Bottom * Scale));
        bounds = CreateRectangleFromBounds(left, top, right, bottom);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int Clamp(float value, int minimum, int maximum)
    {
        // In-range values are cut toward zero by the cast, so 3.7 clamped to 0..10 gives 3, not 4.
        if (value < minimum)
        {
            return minimum;
        }
        else if (value > maximum)
        {
            return maximum;
        }
        else
        {
            return (int)value;
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private PointF MapPointToSide(PointF point)
    {
        float x = point.X;
        float y = point.Y;
        PointF result;
        // The rotation is applied first and the flips second. MapPointFromSide undoes them in the
        // opposite order. With Rotate90 and contentHeight 4, the point (1,0) becomes (4,1).
        switch (Rotation)
        {
            case DockAlignment.Rotate90:
                result = new PointF(contentHeight - y, x);
                break;
            case DockAlignment.Rotate270:
                result = new PointF(y, contentWidth - x);
                break;
            case DockAlignment.Rotate180:
                result = new PointF(contentWidth - x, contentHeight - y);
                break;
            default:
                result = new PointF(x, y);
                break;
        }
        // The flips mirror against the base size, not against contentWidth and contentHeight, so
        // they act on the axes as they are after the turn.
        Size size = GetBaseSize();
        if (FlipHorizontal)
        {
            result.X = size.Width - result.X;
        }
        if (FlipVertical)
        {
            result.Y = size.Height - result.Y;
        }
        return result;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private PointF MapPointFromSide(PointF point)
    {
        Size size = GetBaseSize();
        float x = point.X;
        float y = point.Y;
        // The flips are undone first because MapPointToSide applies them last. With Rotate90 and
        // contentHeight 4, the point (4,1) maps back to (1,0).
        if (FlipHorizontal)
        {
            x = size.Width - x;
        }
        if (FlipVertical)
        {
            y = size.Height - y;
        }
        float resultX;
        float resultY;
        switch (Rotation)
        {
            case DockAlignment.Rotate90:
                resultX = y;
                resultY = contentHeight - x;
                break;
            case DockAlignment.Rotate180:
                resultX = contentWidth - x;
                resultY = contentHeight - y;
                break;
            case DockAlignment.Rotate270:
                resultX = contentWidth - y;
                resultY = x;
                break;
            default:
                resultX = x;
                resultY = y;
                break;
        }
        return new PointF(resultX, resultY);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetCell(Point location, out Point cell)
    {
        // The out value is set to (-1,-1) first, so every false return still hands back a defined
        // point.
        cell = new Point(-1, -1);
        if (SourceImage is null)
        {
            return false;
        }
        if (contentWidth <= 0)
        {
            return false;
        }
        if (contentHeight <= 0)
        {
            return false;
        }
        Size size = GetBaseSize();
        if (size.Width <= 0 || size.Height <= 0)
        {
            return false;
        }
        if (location.X < 0 || location.Y < 0)
        {
            return false;
        }
        if (location.X >= size.Width || location.Y >= size.Height)
        {
            return false;
        }
        int x = location.X;
        int y = location.Y;
        // These are whole cell indices rather than edges, so mirroring uses size - 1. In a width
        // of 5, index 0 becomes 4. MapPointFromSide uses size instead because it works on
        // continuous edges.
        if (FlipHorizontal)
        {
            x = size.Width - 1 - x;
        }
        if (FlipVertical)
        {
            y = size.Height - 1 - y;
        }
        int cellX;
        int cellY;
        switch (Rotation)
        {
            // With Rotate90 and contentHeight 3, the flipped location (0,2) gives the cell (2,
            // 3-1-0) = (2,2).
            case DockAlignment.Rotate90:
                cellX = y;
                cellY = contentHeight - 1 - x;
                break;
            case DockAlignment.Rotate180:
                cellX = contentWidth - 1 - x;
                cellY = contentHeight - 1 - y;
                break;
            case DockAlignment.Rotate270:
                cellX = contentWidth - 1 - y;
                cellY = x;
                break;
            default:
                cellX = x;
                cellY = y;
                break;
        }
        // The result is clamped into the grid, so a base size that does not match the content size
        // can never give an index outside 0..contentWidth-1 or 0..contentHeight-1.
        cell = new Point(MinInt(MaxInt(0, cellX), contentWidth - 1), MinInt(MaxInt(0, cellY), contentHeight - 1));
        return true;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private RectangleF MapRectangle(RectangleF rectangle)
    {
        // All four corners are mapped because a turn or a flip can move any corner to the
        // top-left. The minimum and maximum over the four give the axis-aligned bounds.
        PointF topLeft = MapPointToSide(new PointF(rectangle.Left, rectangle.Top));
        PointF topRight = MapPointToSide(new PointF(rectangle.Right, rectangle.Top));
        PointF bottomLeft = MapPointToSide(new PointF(rectangle.Left, rectangle.Bottom));
        PointF bottomRight = MapPointToSide(new PointF(rectangle.Right, rectangle.Bottom));
        float left = MinFloat(MinFloat(topLeft.X, topRight.X), MinFloat(bottomLeft.X, bottomRight.X));
        float top = MinFloat(MinFloat(topLeft.Y, topRight.Y), MinFloat(bottomLeft.Y, bottomRight.Y));
        float right = MaxFloat(MaxFloat(topLeft.X, topRight.X), MaxFloat(bottomLeft.X, bottomRight.X));
        float bottom = MaxFloat(MaxFloat(topLeft.Y, topRight.Y), MaxFloat(bottomLeft.Y, bottomRight.Y));
        return CreateRectangleFromLTRB(left, top, right, bottom);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private RectangleF UnmapRectangle(RectangleF rectangle)
    {
        // This is the reverse of MapRectangle, with the same four-corner min and max, so it holds
        // for every rotation and flip combination.
        PointF topLeft = MapPointFromSide(new PointF(rectangle.Left, rectangle.Top));
        PointF topRight = MapPointFromSide(new PointF(rectangle.Right, rectangle.Top));
        PointF bottomLeft = MapPointFromSide(new PointF(rectangle.Left, rectangle.Bottom));
        PointF bottomRight = MapPointFromSide(new PointF(rectangle.Right, rectangle.Bottom));
        float left = MinFloat(MinFloat(topLeft.X, topRight.X), MinFloat(bottomLeft.X, bottomRight.X));
        float top = MinFloat(MinFloat(topLeft.Y, topRight.Y), MinFloat(bottomLeft.Y, bottomRight.Y));
        float right = MaxFloat(MaxFloat(topLeft.X, topRight.X), MaxFloat(bottomLeft.X, bottomRight.X));
        float bottom = MaxFloat(MaxFloat(topLeft.Y, topRight.Y), MaxFloat(bottomLeft.Y, bottomRight.Y));
        return CreateRectangleFromLTRB(left, top, right, bottom);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void NormalizePoints(ref Point start, ref Point end)
    {
        // Copies are taken before writing because start and end are refs. Computing end from start
        // after start.X was already replaced would compare against the minimum rather than the
        // original value.
        Point first = start;
        Point second = end;
        start.X = MinInt(first.X, second.X);
        start.Y = MinInt(first.Y, second.Y);
        end.X = MaxInt(first.X, second.X);
        end.Y = MaxInt(first.Y, second.Y);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PaintSelection(System.Drawing.Graphics graphics)
    {
        Rectangle bounds = GetSelectionBounds();
        // An empty result means there is no selection, so nothing is drawn.
        if (bounds.IsEmpty)
        {
            return;
        }
        ApplyRectangle(graphics, bounds);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PaintBorder(object graphics, Rectangle bounds)
    {
        if (graphics is null)
        {
            return;
        }
        if (bounds.Width <= 0)
        {
            return;
        }
        if (bounds.Height <= 0)
        {
            return;
        }
        // The caller's smoothing and pixel offset modes are saved here and restored in the outer
        // finally, so the Graphics state comes back unchanged even if drawing throws.
        SmoothingMode smoothingMode = GetSmoothingMode(graphics);
        PixelOffsetMode pixelOffsetMode = GetPixelOffsetMode(graphics);
        try
        {
            SetSmoothingMode(graphics, SmoothingMode.None);
            // Turning off antialiasing and using the half-pixel offset keeps the 1-pixel pen on
            // whole pixels at integer coordinates.
            SetPixelOffsetMode(graphics, PixelOffsetMode.Half);
            // Left and top move out by one, and Right and Bottom are already one past the last
            // inside pixel, so the outline sits just outside bounds. Bounds (10,10,5,5) give a
            // frame from (9,9) to (15,15).
            int left = bounds.Left - 1;
            int top = bounds.Top - 1;
            int right = bounds.Right;
            int bottom = bounds.Bottom;
            // The pen is opaque and is disposed in the inner finally whether or not the draw
            // succeeds.
            Pen pen = new Pen(ColorFromArgb(255, 0, 40, 255), 1f);
            try
            {
                DrawRectangleSegment(graphics, pen, left, top, right, bottom);
            }
            finally
            {
                if (pen is not null)
                {
                    DisposeObject(pen);
                }
            }
        }
        finally
        {
            SetSmoothingMode(graphics, smoothingMode);
            SetPixelOffsetMode(graphics, pixelOffsetMode);
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void DrawEdges(object graphics, object pen, int left, int top, int right, int bottom)
    {
        // The four lines run clockwise, top, right, bottom and then left, and end back at the
        // starting corner, which closes the frame.
        DrawLineOn(graphics, pen, left, top, right, top);
        DrawLineOn(graphics, pen, right, top, right, bottom);
        DrawLineOn(graphics, pen, right, bottom, left, bottom);
        DrawLineOn(graphics, pen, left, bottom, left, top);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PaintGridCells(object graphics, Rectangle bounds, object fillBrush, object borderBrush)
    {
        if (bounds.Width <= 0)
        {
            return;
        }
        if (bounds.Height <= 0)
        {
            return;
        }
        // The fill comes first and the border is drawn after it as four 1-pixel filled strips
        // inside the bounds. Here right and bottom are the last inside pixel, so bounds (0,0,4,3)
        // put the bottom strip at y 2 and the right strip at x 3.
        FillBackground(graphics, fillBrush, bounds);
        int left = bounds.Left;
        int top = bounds.Top;
        int right = bounds.Right - 1;
        int bottom = bounds.Bottom - 1;
        FillRectangleOn(graphics, borderBrush, left, top, bounds.Width, 1);
        FillRectangleOn(graphics, borderBrush, left, bottom, bounds.Width, 1);
        FillRectangleOn(graphics, borderBrush, left, top, 1, bounds.Height);
        FillRectangleOn(graphics, borderBrush, right, top, 1, bounds.Height);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Rectangle GetSelectionBounds()
    {
        Rectangle selection = GetSelectionRectangle();
        if (selection.IsEmpty)
        {
            return Rectangle.Empty;
        }
        ComputeDrawBounds(selection, out Rectangle bounds);
        return bounds;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Rectangle GetSelectionRectangle()
    {
        Point start = DragStart;
        Point end = AnchorPoint;
        NormalizePoints(ref start, ref end);
        // The points are inclusive cell indices, hence the +1. Start and end both at (2,3) give a
        // 1x1 selection.
        int width = end.X - start.X + 1;
        int height = end.Y - start.Y + 1;
        if (width < 1)
        {
            return Rectangle.Empty;
        }
        if (height < 1)
        {
            return Rectangle.Empty;
        }
        return new Rectangle(start.X, start.Y, width, height);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private PixelScope2.PixelScopeInterop.ColorMapSettings? CreateOverlayStyle()
    {
        if (SourceImage is null)
        {
            return null;
        }
        List<RectangleF> regions = new List<RectangleF>();
        // The 32-region limit is checked before each item, so the scan stops as soon as the list
        // is full.
        for (int index = 0; index < GetItemCount(ActiveTool); index++)
        {
            if (GetRectangleCount(regions) >= 32)
            {
                break;
            }
            Layout2.SpatialNode node = (Layout2.SpatialNode)GetItemAt(ActiveTool, index);
            // Null items are skipped, and so are items whose bounds have no area.
            if (node is null)
            {
                continue;
            }
            Rectangle bounds = GetItemBounds(node);
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                regions.Add(ToRectangleF(bounds));
            }
        }
        // The live selection is added only while dragging, only when the host's PreviewContent is
        // this instance, and only if the list still has room.
        if (IsDragging && dockHost2 is not null
            && ReferenceEquals(((App.Docking4.MainForm)dockHost2).PreviewContent, this)
            && GetRectangleCount(regions) < 32)
        {
            Rectangle selection = GetSelectionRectangle();
            if (!selection.IsEmpty)
            {
                regions.Add(ToRectangleF(selection));
            }
        }
        // When there is nothing to highlight, null is returned instead of settings with an empty
        // region list.
        if (GetRectangleCount(regions) == 0)
        {
            return null;
        }
        // ClearColor is fully transparent. MidColor has the same hue as HighlightColor but a low
        // alpha.
        return new PixelScope2.PixelScopeInterop.ColorMapSettings()
        {
            Regions = ToRectangleArray(regions),
            ClearColor = ColorFromArgb(0, 0, 0, 0),
            HighlightColor = ColorFromArgb(255, 0, 229, 255),
            MidColor = ColorFromArgb(36, 0, 229, 255),
            ScaleFactor = 1f,
            Threshold = 0.14117648f
        };
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshHandles()
    {
        // RequestClose(true) is called whenever either Overlay or Buffer exists.
        if (Overlay is not null || Buffer is not null)
        {
            RequestClose(true);
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private int GetCellStep()
    {
        // A non-positive Scale returns 1 before the division, so 6f / Scale never divides by zero
        // and never gives a negative step.
        if (Scale <= 0)
        {
            return 1;
        }
        // Scale 2 gives a step of 3. Scale 20 gives 0.3, which rounds to 0, and MaxInt then raises
        // it to 1.
        int step = (int)RoundValue(6f / Scale);
        return MaxInt(1, step);
    }
}

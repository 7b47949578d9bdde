/*
 * Draws a rounded rectangle outline by building a GraphicsPath from four corner arcs and drawing
 * it with Graphics.DrawPath. The path is disposed afterwards. Small helpers cast object arguments
 * to Graphics, Pen and GraphicsPath, so any other type throws InvalidCastException.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
namespace RoundedShapes
{
    internal static class RoundedRectangleExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawRoundedRectangle(this object e, object h, float i, float j, float o, float x, float y)
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            try
            {
                // AddArc takes a bounding square, so the corner radius y is doubled to a diameter.
                float num = y * 2f;
                AddArcToPath(graphicsPath, i, j, num, num, 180f, 90f);
                // Arcs run clockwise from top-left, and AddArc joins each to the last with a
                // straight side. With i = 0, o = 100 and y = 5, the right corner square starts at
                // 100 - 10 = 90.
                AddArcToPath(graphicsPath, i + o - num, j, num, num, 270f, 90f);
                AddArcToPath(graphicsPath, i + o - num, j + x - num, num, num, 0f, 90f);
                AddArcToPath(graphicsPath, i, j + x - num, num, num, 90f, 90f);
                // Closing adds the left side back to the first arc.
                CloseFigurePath(graphicsPath);
                DrawPathWithPen(e, h, graphicsPath);
            }
            finally
            {
                if (graphicsPath != null)
                {
                    // The path is disposed in finally, so it is released even if drawing throws.
                    DisposeObject(graphicsPath);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddArcToPath(object e, float h, float i, float j, float o, float x, float y)
        {
            ((GraphicsPath)e).AddArc(h, i, j, o, x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseFigurePath(object e)
        {
            ((GraphicsPath)e).CloseFigure();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DrawPathWithPen(object e, object h, object i)
        {
            ((Graphics)e).DrawPath((Pen)h, (GraphicsPath)i);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object e)
        {
            ((IDisposable)e).Dispose();
        }
    }
}

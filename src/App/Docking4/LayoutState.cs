using System.Drawing;

namespace App.Docking4
{
    /// <summary>
    /// The geometry of the main window measured for one size: the margins around the dock area, the
    /// space beside the tool strips and the active document's visible area.
    /// </summary>
    internal sealed class LayoutState
    {
        public Size Size;
        public int Margin;
        public int Padding;
        public int OffsetX;
        public int OffsetY;
        public int Scale;
        public int Width;
        public int Height;
        public int Dpi;
        public bool IsLocked;
        public bool IsVisible;
        public object Tag;
        public Rectangle Bounds;
        public Rectangle ClientBounds;
        public Size MinimumSize;
        public Point Location;
    }
}

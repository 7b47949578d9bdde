using System;
using System.Drawing;

namespace DockingEvents
{
    /// <summary>
    /// A point in a document (the pixel under the mouse, or a drop location) with the size of the
    /// area it belongs to. Point (-1, -1) means no position.
    /// </summary>
    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Point location)
            : this(location, Size.Empty)
        {
        }

        public PositionEventArgs(Point location, Size size)
        {
            Location = location;
            ClientRectangle = new Rectangle(location, size);
        }

        public Point Location { get; }

        public Rectangle ClientRectangle { get; }
    }
}

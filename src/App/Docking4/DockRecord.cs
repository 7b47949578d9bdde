using System;
using System.Drawing;

namespace App.Docking4
{
    /// <summary>
    /// A snapshot of one dock pane, drawn over the panes while a document is dragged: the pane's
    /// handle, the bitmap it owns, the part of the bitmap that is drawn and where it is drawn.
    /// </summary>
    internal sealed class DockRecord
    {
        public IntPtr Handle;
        public Bitmap Owner;
        public Rectangle Bounds;
        public Rectangle WorkArea;
    }
}

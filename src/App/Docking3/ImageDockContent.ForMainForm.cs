using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    /// <summary>
    /// The members the main window calls that no other piece holds.
    /// </summary>
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// Marks the document as a raw document, decoded from its raw source under Options.
        /// </summary>
        public void IsSelected(bool value)
        {
            applyOnResize = value;
        }

        public void RemoveClosing(ChangeHandler handler)
        {
            ChangeHandler current = OnClosing3;
            ChangeHandler previous;
            do
            {
                previous = current;
                ChangeHandler remaining = (ChangeHandler)System.Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<ChangeHandler>(ref OnClosing3, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// The channel the image is drawn through and the side of a split compare view it shows.
        /// </summary>
        public void SetView(ColorAdjustment adjustment, DockPanel2 side)
        {
            Pane = adjustment;
            Panel = side;
            ClearCachedImageLocked();
            Invalidate();
        }

        /// <summary>
        /// Where the image lies: the window's bounds, the drawn image inside the client area, the
        /// scaled image size and the scroll origin. False without an image.
        /// </summary>
        public bool TryGetLayout(out Rectangle bounds, out Rectangle clientBounds, out Size minimumSize, out Point location)
        {
            bounds = Bounds;
            clientBounds = CenterWithin(GetScaledBounds());
            minimumSize = ScaleSize(Scale);
            location = ComputeOrigin();
            return SourceImage != null && !IsDisposed;
        }

        /// <summary>
        /// For the trace: whether the view scrolls itself with its scroll bars hidden.
        /// </summary>
        public bool DescribeNonClient() => isAutoHide;

        /// <summary>
        /// The view as painted, in a new bitmap of the client size that the caller owns.
        /// </summary>
        public bool TryCaptureBitmap(out Bitmap snapshot)
        {
            snapshot = null;
            if (IsDisposed || ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return false;
            snapshot = new Bitmap(ClientSize.Width, ClientSize.Height);
            using (Graphics graphics = Graphics.FromImage(snapshot))
            {
                graphics.Clear(BackColor);
                OnPaint(new PaintEventArgs(graphics, ClientRectangle));
            }
            return true;
        }
    }
}

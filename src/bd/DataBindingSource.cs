using System;
using System.Drawing;
using System.Windows.Forms;

namespace bd
{
    /// <summary>
    /// The scrolling host of a panel's sections, laid out one under the other in the order of its
    /// children: wheel turns over its children and the panel's smooth scrolling move it vertically.
    /// </summary>
    public class DataBindingSource : FlowLayoutPanel
    {
        public DataBindingSource()
        {
            AutoScroll = true;
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
        }

        /// <summary>
        /// A wheel turn routed up from a child; scrolls as a turn over the host itself would.
        /// </summary>
        public void ScrollByWheelDelta(int delta)
        {
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
        }

        /// <summary>
        /// Scrolls so that y is the top of the view; WinForms clamps it to the scroll range.
        /// </summary>
        public void SetScrollY(int y)
        {
            AutoScrollPosition = new Point(-AutoScrollPosition.X, Math.Max(0, y));
        }

        /// <summary>
        /// Moves the view by delta pixels from where it is.
        /// </summary>
        public void AddHeightChange(int delta)
        {
            SetScrollY(-AutoScrollPosition.Y + delta);
        }

        /// <summary>
        /// Lays the sections out again and repaints, after their sizes changed.
        /// </summary>
        public void RefreshLayout()
        {
            PerformLayout();
            Invalidate(true);
        }
    }
}

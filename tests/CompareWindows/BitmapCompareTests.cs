using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Compare = App.Imaging.ImageViewer4;
using FullScreen = ImageViewer4.ImageViewerForm;
using Xunit;

namespace Tests.CompareWindows
{
    /// <summary>The two-pane compare of rendered bitmaps, opened as the main window opens it.</summary>
    [Collection("UI")]
    public class BitmapCompareTests
    {
        /// <summary>
        /// The window is shown and pumped so that layout and handles exist before its fields are
        /// read.
        /// </summary>
        private static Compare Open(Bitmap left, Bitmap right)
        {
            Compare viewer = new Compare(left, right, "left", "right");
            viewer.Show();
            ViewerTestKit.Pump();
            return viewer;
        }

        /// <summary>
        /// The reflected call returns out values through the array; args[1] holds the left image
        /// pixel under the point.
        /// </summary>
        private static Point LeftPixelAt(Compare viewer, Point point)
        {
            object[] args = { point, null, null };
            ViewerTestKit.Call(viewer, "ComputeViewOffset", args);
            return (Point)args[1];
        }

        [Fact]
        public void WheelZoomKeepsThePixelUnderTheCursorAndTheButtonsSetTheScale()
        {
            // Images of different sizes: the left one decides the anchor under a wheel on the left.
            Compare viewer = Open(ViewerTestKit.Gradient(1200, 900), ViewerTestKit.Gradient(600, 450, 200));
            try
            {
                Control left = ViewerTestKit.Field<Control>(viewer, "ScrollHost");
                Point cursor = new Point(60, 70);
                Point before = LeftPixelAt(viewer, cursor);
                // One wheel notch is a delta of 120.
                ViewerTestKit.Raise(ViewerTestKit.Field<SplitContainer>(viewer, "previousButton").Panel1, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, cursor.X, cursor.Y, 120));
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "MinScale"));
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "ZoomScale"));
                Point after = LeftPixelAt(viewer, cursor);
                // One pixel of tolerance allows for rounding when the scaled point is mapped back.
                Assert.InRange(after.X, before.X - 1, before.X + 1);
                Assert.InRange(after.Y, before.Y - 1, before.Y + 1);

                // Fit: the left image in the smaller of the two views, for both views.
                ViewerTestKit.Field<ToolStripButton>(viewer, "countLabel").PerformClick();
                Control right = ViewerTestKit.Field<Control>(viewer, "ViewportControl");
                // For example, with views of 400×300 and 500×350: min(400 / 1200, 300 / 900) =
                // 1/3.
                float fit = Math.Min(Math.Min(left.ClientSize.Width, right.ClientSize.Width) / 1200f, Math.Min(left.ClientSize.Height, right.ClientSize.Height) / 900f);
                Assert.Equal(fit, ViewerTestKit.Field<float>(viewer, "MinScale"));
                Assert.Equal(fit, ViewerTestKit.Field<float>(viewer, "ZoomScale"));

                ViewerTestKit.Field<ToolStripButton>(viewer, "saveButton").PerformClick();
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "MinScale"));
                ViewerTestKit.Field<ToolStripButton>(viewer, "newButton").PerformClick();
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "ZoomScale"));
                ViewerTestKit.Field<ToolStripButton>(viewer, "nameLabel").PerformClick();
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "ZoomScale"));
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void HoldingTheSwapButtonShowsTheRightImageOnTheLeft()
        {
            Compare viewer = Open(ViewerTestKit.Solid(80, 60, Color.Red), ViewerTestKit.Solid(80, 60, Color.Blue));
            try
            {
                Control left = ViewerTestKit.Field<Control>(viewer, "ScrollHost");
                ToolStripButton swap = ViewerTestKit.Field<ToolStripButton>(viewer, "offsetLabel");
                ViewerTestKit.AssertHoldingShowsTheRightOnTheLeft(viewer, left, swap);
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void DoubleClickOpensThatSideFullScreenAndEscapeCloses()
        {
            Bitmap right = ViewerTestKit.Solid(80, 60, Color.Blue);
            Compare viewer = Open(ViewerTestKit.Solid(80, 60, Color.Red), right);
            ViewerTestKit.Raise(ViewerTestKit.Field<Control>(viewer, "ViewportControl"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0));
            ViewerTestKit.Pump();
            FullScreen full = Application.OpenForms.OfType<FullScreen>().Single();
            Assert.Same(right, full.Image);
            Assert.Equal(FormBorderStyle.None, full.FormBorderStyle);
            // Width is still readable after the close, which shows the bitmap was not disposed; a
            // disposed Bitmap throws.
            full.Close();
            // The full-screen window does not own the compared bitmap.
            Assert.Equal(80, right.Width);

            // Escape closes and disposes the compare window.
            ViewerTestKit.Press(viewer, Keys.Escape);
            Assert.True(viewer.IsDisposed);
        }
    }
}

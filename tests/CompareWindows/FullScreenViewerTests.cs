using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using Viewer = ImageViewer4.ImageViewerForm;

namespace Tests.CompareWindows
{
    /// <summary>The one-image full-screen viewer, opened as the document opens it.</summary>
    [Collection("UI")]
    public class FullScreenViewerTests
    {
        private static Viewer OpenFromDocument(Bitmap bitmap)
        {
            // ImageDockContent: the processed copy is handed over (the viewer owns it), placed on
            // the document's screen, then shown.
            Viewer viewer = new Viewer(bitmap, "document", true);
            viewer.ShowOnScreen(Screen.PrimaryScreen);
            viewer.Show();
            ViewerTestKit.Pump();
            return viewer;
        }

        private static Point ImagePixelAt(Viewer viewer, Point point)
        {
            // MapToImage returns the image pixel through an out or ref parameter; reflection
            // copies it back into args, so args[1] holds it after the call.
            object[] args = { point, null, null };
            ViewerTestKit.Call(viewer, "MapToImage", args);
            return (Point)args[1];
        }

        [Fact]
        public void WheelZoomKeepsThePixelUnderTheCursorAndTheButtonsSetTheScale()
        {
            // A 1600×1200 image is larger than the view at zoom 1, so the wheel and drag tests
            // have room to scroll.
            Viewer viewer = OpenFromDocument(ViewerTestKit.Gradient(1600, 1200));
            try
            {
                Control view = ViewerTestKit.Field<Control>(viewer, "viewPanel");
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "zoom"));

                Point cursor = new Point(150, 120);
                Point before = ImagePixelAt(viewer, cursor);
                Control content = ViewerTestKit.Field<ToolStripContainer>(viewer, "toolStripContainer").ContentPanel;
                // One notch (delta 120) steps the zoom from 1 to 1.5. The wheel is raised on the
                // container's content panel, not on viewPanel.
                ViewerTestKit.Raise(content, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, cursor.X, cursor.Y, 120));
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "zoom"));
                Point after = ImagePixelAt(viewer, cursor);
                // Rounding may move the pixel under the cursor by one, hence the ±1 tolerance.
                Assert.InRange(after.X, before.X - 1, before.X + 1);
                Assert.InRange(after.Y, before.Y - 1, before.Y + 1);

                ViewerTestKit.Field<ToolStripButton>(viewer, "fitButton").PerformClick();
                // Fit takes the smaller ratio so the whole image shows. With an 800×500 view:
                // min(0.5, 0.4167) = 0.4167, and the scroll size rounds to 667×500.
                float fit = Math.Min(view.Width / 1600f, view.Height / 1200f);
                Assert.Equal(fit, ViewerTestKit.Field<float>(viewer, "zoom"));
                Assert.Equal(new Size((int)(1600 * fit + 0.5), (int)(1200 * fit + 0.5)), ((ScrollableControl)view).AutoScrollMinSize);

                ViewerTestKit.Field<ToolStripButton>(viewer, "actualSizeButton").PerformClick();
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "zoom"));
                // The zoom buttons use the same step as one wheel notch, and zoom out undoes zoom
                // in exactly.
                ViewerTestKit.Field<ToolStripButton>(viewer, "zoomInButton").PerformClick();
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "zoom"));
                ViewerTestKit.Field<ToolStripButton>(viewer, "zoomOutButton").PerformClick();
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "zoom"));
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void DraggingPansTheImage()
        {
            Viewer viewer = OpenFromDocument(ViewerTestKit.Gradient(1600, 1200));
            try
            {
                ScrollableControl view = ViewerTestKit.Field<ScrollableControl>(viewer, "viewPanel");
                Point start = view.AutoScrollPosition;
                // The drag is measured from the press point, so only the (50, 30) difference
                // matters.
                ViewerTestKit.Raise(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 200, 0));
                ViewerTestKit.Raise(view, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 150, 170, 0));
                ViewerTestKit.Raise(view, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 150, 170, 0));
                // Dragging left and up by (50, 30) scrolls the image right and down by as much.
                Assert.Equal(new Point(start.X - 50, start.Y - 30), view.AutoScrollPosition);
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void EscapeOrADoubleClickClosesAndOnlyAnOwnedBitmapIsDisposed()
        {
            Bitmap owned = ViewerTestKit.Gradient(40, 30);
            Viewer viewer = OpenFromDocument(owned);
            // Escape both closes and disposes the viewer.
            ViewerTestKit.Press(viewer, Keys.Escape);
            Assert.True(viewer.IsDisposed);
            // A disposed Bitmap throws ArgumentException on Width, which shows the owning viewer
            // disposed it.
            Assert.Throws<ArgumentException>(() => owned.Width);

            // The compare window hands over its own frame: that one stays alive.
            Bitmap shared = ViewerTestKit.Gradient(40, 30);
            // The two-argument constructor leaves the bitmap with the caller.
            Viewer second = new Viewer(shared, "left");
            second.Show();
            ViewerTestKit.Pump();
            ViewerTestKit.Raise(ViewerTestKit.Field<Control>(second, "viewPanel"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.True(second.IsDisposed);
            Assert.Equal(40, shared.Width);
        }
    }
}

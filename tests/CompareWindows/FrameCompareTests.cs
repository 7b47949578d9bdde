using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Compare = ImageViewer2.ImageViewerForm;
using FullScreen = ImageViewer4.ImageViewerForm;

namespace Tests.CompareWindows
{
    /// <summary>The A/B compare of two frame sources, opened with the constructor the main window uses.</summary>
    [Collection("UI")]
    public class FrameCompareTests
    {
        private static Compare Open(ColourFrames left, ColourFrames right)
        {
            // Every argument after the two sources is null.
            Compare viewer = new Compare(left, right, null, null, null, null, null, null, null);
            viewer.Show();
            ViewerTestKit.Pump();
            return viewer;
        }

        /// <summary>
        /// The converter is named as a string and called by reflection; args[1] receives the image
        /// pixel under the point.
        /// </summary>
        private static Point ImagePixelAt(Compare viewer, string converter, Point point)
        {
            object[] args = { point, null, null };
            ViewerTestKit.Call(viewer, converter, args);
            return (Point)args[1];
        }

        [Fact]
        public void WheelZoomKeepsThePixelUnderTheCursorAndTheButtonsSetTheScale()
        {
            Compare viewer = Open(new ColourFrames("left", 1200, 900), new ColourFrames("right", 600, 450));
            try
            {
                SplitContainer split = ViewerTestKit.Field<SplitContainer>(viewer, "FallbackControl");
                Point cursor = new Point(70, 90);
                Point before = ImagePixelAt(viewer, "ConvertToPrimaryPoint", cursor);
                // A wheel over the left panel zooms both views: zoomFactor and RightZoom both
                // become 1.5.
                ViewerTestKit.Raise(split.Panel1, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, cursor.X, cursor.Y, 120));
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "zoomFactor"));
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "RightZoom"));
                Point after = ImagePixelAt(viewer, "ConvertToPrimaryPoint", cursor);
                // One pixel of tolerance allows for rounding when the point is mapped back.
                Assert.InRange(after.X, before.X - 1, before.X + 1);
                Assert.InRange(after.Y, before.Y - 1, before.Y + 1);

                // Fit to the left image, then to the right one: one scale for both views.
                Control left = ViewerTestKit.Field<Control>(viewer, "LeftPlaceholder");
                Control right = ViewerTestKit.Field<Control>(viewer, "RightPlaceholder");
                // Both fits use the smaller view. For a 400×300 view, the left fit is min(400 /
                // 1200, 300 / 900) = 1/3 and the right fit is min(400 / 600, 300 / 450) = 2/3.
                Size view = new Size(Math.Min(left.ClientSize.Width, right.ClientSize.Width), Math.Min(left.ClientSize.Height, right.ClientSize.Height));
                ViewerTestKit.Field<ToolStripButton>(viewer, "labelHandle").PerformClick();
                Assert.Equal(Math.Min(view.Width / 1200f, view.Height / 900f), ViewerTestKit.Field<float>(viewer, "zoomFactor"));
                ViewerTestKit.Field<ToolStripButton>(viewer, "editHandle").PerformClick();
                Assert.Equal(Math.Min(view.Width / 600f, view.Height / 450f), ViewerTestKit.Field<float>(viewer, "RightZoom"));

                ViewerTestKit.Field<ToolStripButton>(viewer, "panelHandle").PerformClick();
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "zoomFactor"));
                ViewerTestKit.Field<ToolStripButton>(viewer, "backButton").PerformClick();
                Assert.Equal(1.5f, ViewerTestKit.Field<float>(viewer, "RightZoom"));
                ViewerTestKit.Field<ToolStripButton>(viewer, "forwardButton").PerformClick();
                Assert.Equal(1f, ViewerTestKit.Field<float>(viewer, "RightZoom"));
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void ALeftDragPansBothViewsARightDragOnlyTheOneUnderIt()
        {
            // Both images are larger than the views and of equal size, so both can scroll by the
            // same amount from the start.
            Compare viewer = Open(new ColourFrames("left", 1600, 1200), new ColourFrames("right", 1600, 1200));
            try
            {
                ScrollableControl left = ViewerTestKit.Field<ScrollableControl>(viewer, "LeftPlaceholder");
                ScrollableControl right = ViewerTestKit.Field<ScrollableControl>(viewer, "RightPlaceholder");
                Point leftStart = left.AutoScrollPosition, rightStart = right.AutoScrollPosition;
                ViewerTestKit.Raise(left, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 200, 0));
                ViewerTestKit.Raise(left, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 150, 170, 0));
                ViewerTestKit.Raise(left, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 150, 170, 0));
                // The drag from (200, 200) to (150, 170) moves the content with the cursor by
                // (-50, -30). AutoScrollPosition is the negated scroll offset.
                Assert.Equal(new Point(leftStart.X - 50, leftStart.Y - 30), left.AutoScrollPosition);
                Assert.Equal(new Point(rightStart.X - 50, rightStart.Y - 30), right.AutoScrollPosition);

                ViewerTestKit.Raise(right, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 200, 200, 0));
                ViewerTestKit.Raise(right, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 180, 190, 0));
                ViewerTestKit.Raise(right, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 180, 190, 0));
                Assert.Equal(new Point(leftStart.X - 50, leftStart.Y - 30), left.AutoScrollPosition);
                // The right drag adds (-20, -10) to the right view only, for a total of (-70,
                // -40).
                Assert.Equal(new Point(rightStart.X - 70, rightStart.Y - 40), right.AutoScrollPosition);
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void HoldingTheFlipButtonShowsTheRightFrameOnTheLeft()
        {
            Compare viewer = Open(new ColourFrames("left", 80, 60, Color.Red), new ColourFrames("right", 80, 60, Color.Blue));
            try
            {
                Control left = ViewerTestKit.Field<Control>(viewer, "LeftPlaceholder");
                ToolStripButton flip = ViewerTestKit.Field<ToolStripButton>(viewer, "addressItem");
                ViewerTestKit.AssertHoldingShowsTheRightOnTheLeft(viewer, left, flip);
            }
            finally
            {
                viewer.Dispose();
            }
        }

        /// <summary>The keys go through the window's hotkey filter, as the main window's check sends them.</summary>
        [Fact]
        public void StepKeysMoveBothSidesAndTheStepButtonsOneSide()
        {
            Compare viewer = Open(new ColourFrames("left", 80, 60, Color.Red, Color.Lime, Color.Blue), new ColourFrames("right", 80, 60, Color.Yellow, Color.Cyan));
            try
            {
                Control left = ViewerTestKit.Field<Control>(viewer, "LeftPlaceholder");
                Control right = ViewerTestKit.Field<Control>(viewer, "RightPlaceholder");
                // PreFilterKey returns true for a handled key. Right steps both sides: red to
                // lime, and yellow to cyan.
                Assert.True(viewer.PreFilterKey(Keys.Right));
                Assert.Equal(Color.Lime.ToArgb(), ViewerTestKit.PaintedCentre(left).ToArgb());
                Assert.Equal(Color.Cyan.ToArgb(), ViewerTestKit.PaintedCentre(right).ToArgb());

                // The left side's forward button; the right side's forward button wraps round.
                ViewerTestKit.Field<ToolStripButton>(viewer, "copyItem").PerformClick();
                ViewerTestKit.Field<ToolStripButton>(viewer, "countField").PerformClick();
                Assert.Equal(Color.Blue.ToArgb(), ViewerTestKit.PaintedCentre(left).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), ViewerTestKit.PaintedCentre(right).ToArgb());
                // Frame indices 2 and 0 read here as 3 and 1.
                Assert.Equal(3, viewer.NextColumn());
                Assert.Equal(1, viewer.NextRow());

                // Home returns to the first frames. Left from the first frame wraps: the left
                // shows blue (index 2) and the right shows cyan (index 1).
                Assert.True(viewer.PreFilterKey(Keys.Home));
                Assert.Equal(Color.Red.ToArgb(), ViewerTestKit.PaintedCentre(left).ToArgb());
                Assert.True(viewer.PreFilterKey(Keys.Left));
                Assert.Equal(Color.Blue.ToArgb(), ViewerTestKit.PaintedCentre(left).ToArgb());
                Assert.Equal(Color.Cyan.ToArgb(), ViewerTestKit.PaintedCentre(right).ToArgb());
            }
            finally
            {
                viewer.Dispose();
            }
        }

        [Fact]
        public void TheMainWindowsCheckSeesFramesPlayAndTheLengthsDiffer()
        {
            Compare viewer = Open(new ColourFrames("left", 80, 60, Color.Red, Color.Lime, Color.Blue), new ColourFrames("right", 80, 60, Color.Yellow, Color.Cyan));
            try
            {
                string diagnostics, report;
                Assert.True(viewer.BuildDiagnosticsText(out diagnostics));
                // Five playback steps from the first frames: 5 mod 3 and 5 mod 2.
                Assert.True(viewer.TryBuildReport(5, out report));
                Assert.Equal(3, viewer.NextColumn());
                Assert.Equal(2, viewer.NextRow());
                Assert.Equal(3, viewer.GetRotationAngle());
                Assert.True(viewer.IsPanning());
                // The static check holds while this window is open and turns false once it has
                // closed.
                Assert.True(Compare.CheckStateValid());
            }
            finally
            {
                viewer.Close();
            }
            Assert.False(Compare.CheckStateValid());
        }

        [Fact]
        public void ADoubleClickOpensThatSideFullScreenAndEscapeClosesAndReleasesTheSources()
        {
            ColourFrames leftFrames = new ColourFrames("left", 80, 60, Color.Red), rightFrames = new ColourFrames("right", 80, 60, Color.Blue);
            Compare viewer = Open(leftFrames, rightFrames);
            ViewerTestKit.Raise(ViewerTestKit.Field<Control>(viewer, "RightPlaceholder"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0));
            ViewerTestKit.Pump();
            FullScreen full = Application.OpenForms.OfType<FullScreen>().Single();
            // (40, 30) is the centre of the 80×60 frame.
            Assert.Equal(Color.Blue.ToArgb(), full.Image.GetPixel(40, 30).ToArgb());
            Assert.Equal(FormBorderStyle.None, full.FormBorderStyle);
            full.Close();

            ViewerTestKit.Press(viewer, Keys.Escape);
            Assert.True(viewer.IsDisposed);
            // Closing the compare window disposes both frame sources.
            Assert.True(leftFrames.Disposed && rightFrames.Disposed);
        }
    }
}

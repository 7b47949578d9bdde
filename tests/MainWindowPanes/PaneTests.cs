using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking2;
using App.Docking3;
using Charting;
using fa;
using Xunit;

namespace Tests.MainWindowPanes
{
    /// <summary>The side panes as the main window shows them and points them at its documents.</summary>
    [Collection("UI")]
    public class PaneTests : MainWindowTest
    {
        /// <summary>
        /// Reads the private field "values" by reflection, so renaming it breaks this only at run
        /// time.
        /// </summary>
        private static long[] ChartValues(SparkChart chart)
        {
            return (long[])typeof(SparkChart).GetField("values", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chart);
        }

        private static void Mouse(Control control, string method, int x, int y)
        {
            // Calls Control's protected handler directly: no real mouse input or capture is
            // involved; left button, one click, no wheel.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void TheHistogramFollowsTheActiveDocumentAndItsNavigatorDragsTheView()
        {
            // A 400 x 300 image whose red is 200 on the left half and 30 on the right, and a small
            // one whose red is 90 throughout.
            var documents = OpenDocuments(WriteImage("halves", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250), 400, 300), WriteImage("flat", Color.FromArgb(90, 10, 20), Color.FromArgb(90, 40, 250)));
            MenuItem(Keys.Control | Keys.H).PerformClick();
            Pump();
            HistogramPanel pane = Dock.Contents.OfType<HistogramPanel>().Single();
            ComboBox channels = Field<ComboBox>(pane, "ItemList");
            // Picks the channel by its display text; IndexOf gives -1 when the text is missing,
            // which leaves nothing selected.
            channels.SelectedIndex = channels.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf("_149912");
            SparkChart red = Field<SparkChart>(pane, "ValueSource");

            documents[0].Activate();
            Pump();
            Assert.Same(documents[0], ActiveDocument);
            long[] counts = ChartValues(red);
            // Each half is 200 x 300 pixels, so each red value counts 60000, and the 120000 total
            // means every pixel is counted once.
            Assert.Equal(200 * 300, counts[200]);
            Assert.Equal(200 * 300, counts[30]);
            Assert.Equal(400 * 300, counts.Sum());

            documents[1].Activate();
            Pump();
            counts = ChartValues(red);
            // The small image has WriteImage's default size, so all 3072 pixels count at 90.
            Assert.Equal(64 * 48, counts[90]);
            Assert.Equal(64 * 48, counts.Sum());

            // The navigator shows the active document, zoomed in twice; dragging its frame by
            // (10, 5) pans that document by as much at the navigator's fit scale.
            documents[0].Activate();
            Pump();
            // Two steps, as in the lock test, where they bring the scale to 2.
            documents[0].HandleChange(ActionKind.ArrangeAll);
            documents[0].HandleChange(ActionKind.ArrangeAll);
            Pump();
            Control navigator = Field<Control>(pane, "HeaderPanel");
            RectangleF before = documents[0].GetVisibleArea();
            // The image is fitted into the navigator with its aspect kept; a 200 x 200 navigator
            // gives min(0.5, 0.667) = 0.5.
            float fit = Math.Min(navigator.Width / 400f, navigator.Height / 300f);
            // The centre of the visible frame, mapped into the navigator: the fitted image sits
            // centred, offset by half the spare width and height. The casts truncate.
            Point start = new Point((int)((navigator.Width - 400 * fit) / 2 + (before.X + before.Width / 2) * fit), (int)((navigator.Height - 300 * fit) / 2 + (before.Y + before.Height / 2) * fit));
            Mouse(navigator, "OnMouseDown", start.X, start.Y);
            Mouse(navigator, "OnMouseMove", start.X + 10, start.Y + 5);
            Mouse(navigator, "OnMouseUp", start.X + 10, start.Y + 5);
            Pump();
            RectangleF after = documents[0].GetVisibleArea();
            // The view moves by whole screen pixels: half an image pixel at 2:1.
            Assert.Equal(before.X + 10 / fit, after.X, 0.5f);
            Assert.Equal(before.Y + 5 / fit, after.Y, 0.5f);
        }

        [Fact]
        public void ThePreviewShowsTheActiveDocumentAndItsReadoutsFollowTheMouse()
        {
            var documents = OpenDocuments(WriteImage("left", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250)), WriteImage("right", Color.FromArgb(1, 2, 3), Color.FromArgb(4, 5, 6)));
            MenuItem(Keys.Control | Keys.N).PerformClick();
            Pump();
            ImageViewer3.PreviewDockContent preview = Dock.Contents.OfType<ImageViewer3.PreviewDockContent>().Single();
            foreach (ImageDockContent document in documents)
            {
                document.Activate();
                Pump();
                Assert.Same(document, Field<object>(preview, "activePane"));
            }

            // The RGB readouts (bytes, as a new window starts) show the pixel under the mouse:
            // the document's 64 x 48 image is centred in its view at 1:1.
            ImageDockContent first = documents[0];
            first.Activate();
            Pump();
            Size client = first.ClientSize;
            // The readouts come from the preview fields named dockPanel, greenControl and
            // blueControl, in that order.
            Func<string> readout = () => string.Join(" ", new[] { "dockPanel", "greenControl", "blueControl" }.Select(name => Field<Control>(preview, name).Text));
            // Image pixel (5, 10) lies in the left half; x = 40 below lies in the right half,
            // which starts at 32.
            Mouse(first, "OnMouseMove", (client.Width - 64) / 2 + 5, (client.Height - 48) / 2 + 10);
            Pump();
            Assert.Equal("200 10 20", readout());
            Mouse(first, "OnMouseMove", (client.Width - 64) / 2 + 40, (client.Height - 48) / 2 + 10);
            Pump();
            Assert.Equal("30 40 250", readout());
        }

        [Fact]
        public void LockingThePreviewMirrorsZoomAndPanAcrossTheDocuments()
        {
            var documents = OpenDocuments(WriteImage("one", Color.Red, Color.Blue, 400, 300), WriteImage("two", Color.Lime, Color.Yellow, 400, 300));
            ImageDockContent first = documents[0], second = documents[1];
            // View menu: lock the preview sync.
            ToolStripMenuItem lockItem = MenuItem("cachedSlot119");
            lockItem.PerformClick();
            Assert.True(Main.IsPreviewLocked);
            Assert.True(lockItem.Checked);
            MenuItem(Keys.Control | Keys.N).PerformClick();
            first.Activate();
            Pump();

            first.HandleChange(ActionKind.ArrangeAll);
            first.HandleChange(ActionKind.ArrangeAll);
            // The second document reaches 2 as well because the lock mirrors the zoom.
            Assert.Equal(2f, first.Scale);
            Assert.Equal(2f, second.Scale);

            // Dragging the preview's frame by (10, 5) pans the shown document, and the other with it.
            ImageViewer3.PreviewDockContent preview = Dock.Contents.OfType<ImageViewer3.PreviewDockContent>().Single();
            Control canvas = Field<Control>(preview, "activeElement");
            RectangleF before = first.GetVisibleArea();
            float fit = Math.Min(canvas.Width / 400f, canvas.Height / 300f);
            Point start = new Point((int)((canvas.Width - 400 * fit) / 2 + (before.X + before.Width / 2) * fit), (int)((canvas.Height - 300 * fit) / 2 + (before.Y + before.Height / 2) * fit));
            Mouse(canvas, "OnMouseDown", start.X, start.Y);
            Mouse(canvas, "OnMouseMove", start.X + 10, start.Y + 5);
            Mouse(canvas, "OnMouseUp", start.X + 10, start.Y + 5);
            Pump();
            RectangleF after = first.GetVisibleArea();
            Assert.Equal(before.X + 10 / fit, after.X, 0);
            Assert.Equal(before.Y + 5 / fit, after.Y, 0);
            Assert.Equal(after, second.GetVisibleArea());

            // Dragging the document itself by (-20, -10) at 2:1 moves both views by (10, 5) pixels.
            Mouse(first, "OnMouseDown", 300, 200);
            Mouse(first, "OnMouseMove", 280, 190);
            Mouse(first, "OnMouseUp", 280, 190);
            Pump();
            Assert.Equal(new PointF(after.X + 10, after.Y + 5), first.GetVisibleArea().Location);
            Assert.Equal(first.GetVisibleArea(), second.GetVisibleArea());

            // Unlocked, a zoom stays in its own document.
            lockItem.PerformClick();
            Assert.False(Main.IsPreviewLocked);
            first.HandleChange(ActionKind.ArrangeAll);
            // A third step gives 3 on the first document only.
            Assert.Equal(3f, first.Scale);
            Assert.Equal(2f, second.Scale);
        }
    }
}

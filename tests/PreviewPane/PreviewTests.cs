using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using ImageViewer3;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using Tests.MainWindowPanes;
using static Tests.CompareWindows.ViewerTestKit;

namespace Tests.PreviewPane
{
    /// <summary>The preview pane as the documents it shows are switched, closed and closed with the window.</summary>
    [Collection("UI")]
    public class PreviewTests : MainWindowTest
    {
        /// <summary>Opens a lime and a blue image (the blue one active) and shows the preview pane (Ctrl+N).</summary>
        private ImageDockContent[] OpenWithPreview(int width = 400, int height = 300)
        {
            var documents = OpenDocuments(WriteImage("lime", Color.Lime, Color.Lime, width, height), WriteImage("blue", Color.Blue, Color.Blue, width, height)).ToArray();
            MenuItem(Keys.Control | Keys.N).PerformClick();
            Pump();
            return documents;
        }

        /// <summary>The colour the preview's thumbnail paints at its centre.</summary>
        private Color PreviewCentre() => PaintedCentre(Field<Control>(Dock.Contents.OfType<PreviewDockContent>().Single(), "activeElement"));

        private static void LeftMouse(Control control, string method, int x, int y) => Raise(control, method, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

        [Fact]
        public void ClickingADocumentTabShowsItInThePreviewAndItsViewPansWithTheMouse()
        {
            ImageDockContent lime = OpenWithPreview(1200, 900)[0];
            Assert.Equal(Color.Blue.ToArgb(), PreviewCentre().ToArgb());

            // A click on the first tab of the document strip.
            Control strip = lime.Pane.Controls.OfType<DockPaneStripBase>().Single();
            Rectangle tab = (Rectangle)Call(strip, "GetTabRectangle", 0);
            Point at = new Point(tab.X + 5, tab.Height / 2);
            Cursor.Position = strip.PointToScreen(at);
            LeftMouse(strip, "OnMouseDown", at.X, at.Y);
            LeftMouse(strip, "OnMouseUp", at.X, at.Y);
            Pump();
            Assert.Same(lime, ActiveDocument);
            Assert.Equal(Color.Lime.ToArgb(), PreviewCentre().ToArgb());

            // Dragging the 1:1 view by (-20, -10) moves it 20 and 10 pixels into the image.
            PointF before = lime.GetVisibleArea().Location;
            LeftMouse(lime, "OnMouseDown", 300, 200);
            LeftMouse(lime, "OnMouseMove", 280, 190);
            LeftMouse(lime, "OnMouseUp", 280, 190);
            Pump();
            Assert.Equal(new PointF(before.X + 20, before.Y + 10), lime.GetVisibleArea().Location);
        }

        [Fact]
        public void CtrlWOnTheDocumentThePreviewShowsMovesThePreviewToTheNextOneAndOnTheLastEmptiesIt()
        {
            ImageDockContent[] documents = OpenWithPreview();
            int before = Messages.Count;
            Assert.True(PressKey(Keys.Control | Keys.W));
            Assert.True(documents[1].IsDisposed);
            System.Console.WriteLine("DBG contents " + string.Join(",", Dock.Contents.Select(c => c.GetType().Name + ":" + c.DockHandler.DockState)) + " main disposed " + Main.IsDisposed + " msgs " + string.Join("|", Messages));
            Assert.Equal(Color.Lime.ToArgb(), PreviewCentre().ToArgb());
            // Ctrl+W on the last one leaves the preview empty.
            Assert.True(PressKey(Keys.Control | Keys.W));
            Assert.True(documents[0].IsDisposed);
            Assert.NotEqual(Color.Lime.ToArgb(), PreviewCentre().ToArgb());
            Assert.Equal(before, Messages.Count);
        }

        [Fact]
        public void FileExitWithDocumentsThePreviewAndTheHistogramOpenDisposesTheWindow()
        {
            OpenDocuments(WriteImage("lime", Color.Lime, Color.Lime), WriteImage("blue", Color.Blue, Color.Blue));
            // The histogram and the preview share the left dock: the histogram's pane, closed
            // with the window, lays the preview out again.
            MenuItem(Keys.Control | Keys.H).PerformClick();
            MenuItem(Keys.Control | Keys.N).PerformClick();
            Pump();
            MenuItem(Keys.Alt | Keys.F4).PerformClick();
            Assert.True(Main.IsDisposed);
        }
    }
}

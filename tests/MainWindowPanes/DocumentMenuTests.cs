using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using Xunit;

namespace Tests.MainWindowPanes
{
    /// <summary>The document actions the main window's menus and the document's own menu start.</summary>
    [Collection("UI")]
    public class DocumentMenuTests : MainWindowTest
    {
        private static void InvokeStatic(string name, params object[] args)
        {
            typeof(MainForm).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        [Fact]
        public void TheScreenshotAsksTheLicenceThenSavesTheDockArea()
        {
            ImageDockContent document = OpenDocuments(WriteImage("shot", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250), 400, 300))[0];
            // Image menu and the document's menu: both start CaptureToFile, which asks the licence
            // first; refused here, each shows its message and saves nothing.
            int before = Messages.Count;
            MenuItem("authorLabel").PerformClick();
            Field<ToolStripMenuItem>(document, "curveObserver").PerformClick();
            Pump();
            Assert.Equal(before + 2, Messages.Count);

            // Past the check: the dock area is copied from the screen and saved as PNG.
            Rectangle area = (Rectangle)Call(Main, "ComputeDockBounds");
            string path = TempPath("shot-saved.png");
            using (Bitmap image = new Bitmap(area.Width, area.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics graphics = Graphics.FromImage(image))
                    InvokeStatic("CopyScreenRegion", graphics, area.Location, Point.Empty, area.Size);
                InvokeStatic("SaveImage", image, path, ImageFormat.Png);
            }
            // The 400 x 300 image sits centred at 1:1 in the document's view.
            Rectangle view = document.RectangleToScreen(document.ClientRectangle);
            Point centre = new Point(view.Left - area.Left + view.Width / 2, view.Top - area.Top + view.Height / 2);
            using (Bitmap saved = new Bitmap(path))
            {
                Assert.Equal(area.Size, saved.Size);
                Assert.Equal(Color.FromArgb(200, 10, 20).ToArgb(), saved.GetPixel(centre.X - 100, centre.Y).ToArgb());
                Assert.Equal(Color.FromArgb(30, 40, 250).ToArgb(), saved.GetPixel(centre.X + 100, centre.Y).ToArgb());
            }
        }

        [Fact]
        public void DuplicateOpensACopyOfTheImageAsTheNewestDocument()
        {
            // The action the window hands a document to duplicate it (ReportDocumentCounts).
            ImageDockContent document = OpenDocuments(WriteImage("original", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250)))[0];
            InvokeStatic("ApplyAction", document, fa.ActionKind.Duplicate);
            Pump();
            var documents = Tests.MainWindow.MainWindowKit.Documents(Main);
            Assert.Equal(2, documents.Count);
            ImageDockContent copy = documents.Single(d => d != document);
            Assert.Same(copy, ActiveDocument);
            Assert.NotSame(document.ImageSnapshot, copy.ImageSnapshot);
            Assert.Equal(Color.FromArgb(200, 10, 20).ToArgb(), copy.ImageSnapshot.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.FromArgb(30, 40, 250).ToArgb(), copy.ImageSnapshot.GetPixel(60, 40).ToArgb());
        }

        [Fact]
        public void TheChannelItemsExtractTheChannelTheyName()
        {
            // Image menu, extract red on a (200,10,20) | (30,40,250) image: the red of each half
            // as grey; then extract blue on a second one: the blue of each half.
            OpenDocuments(WriteImage("red", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250)));
            MenuItem("cachedSlot60").PerformClick();
            Pump();
            Assert.Equal(200, ActiveDocument.ImageSnapshot.GetPixel(5, 5).R);
            Assert.Equal(30, ActiveDocument.ImageSnapshot.GetPixel(60, 40).G);
            OpenDocuments(WriteImage("blue", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250)));
            MenuItem("cachedSlot58").PerformClick();
            Pump();
            Assert.Equal(20, ActiveDocument.ImageSnapshot.GetPixel(5, 5).R);
            Assert.Equal(250, ActiveDocument.ImageSnapshot.GetPixel(60, 40).B);
        }
    }
}

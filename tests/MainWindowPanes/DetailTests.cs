using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using Hosting;
using PropertyGridDocking;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Tests.MainWindowPanes
{
    /// <summary>The property grid and the file details of the active image, as the View menu shows them.</summary>
    [Collection("UI")]
    public class DetailTests : MainWindowTest
    {
        private static IEnumerable<string> Texts(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child.Text;
                foreach (string text in Texts(child))
                    yield return text;
            }
        }

        [Fact]
        public void CtrlTShowsTheStatisticsOfTheActiveImageAndHidesThemAgain()
        {
            var documents = OpenDocuments(WriteImage("large", Color.Red, Color.Blue, 640, 480), WriteImage("small", Color.Red, Color.Blue, 320, 200));
            documents[0].Activate();
            Pump();
            MenuItem(Keys.Control | Keys.T).PerformClick();
            Pump();
            PropertyGridPanel panel = Dock.Contents.OfType<PropertyGridPanel>().Single();
            Assert.Equal(DockState.DockRight, panel.DockState);
            // Size (its separator is a hidden string) and pixel count of the active image.
            Assert.Contains(Texts(panel), text => text.StartsWith("640") && text.EndsWith("480"));
            Assert.Contains("307200", Texts(panel));

            documents[1].Activate();
            Pump();
            Assert.Contains(Texts(panel), text => text.StartsWith("320") && text.EndsWith("200"));
            Assert.Contains("64000", Texts(panel));

            MenuItem(Keys.Control | Keys.T).PerformClick();
            Pump();
            Assert.False(panel.Visible);
        }

        [Fact]
        public void TheFileDetailsShowTheActiveImagesFile()
        {
            // A document of a file, as the window makes it, and one of an image without a file.
            string path = WriteImage("details", Color.Red, Color.Blue, 400, 300);
            ImageDockContent document = new ImageDockContent(path, (IDockHost)Main, Main);
            Call(Main, "ShowDocumentWithCallback", document, null);
            Pump();
            MenuItem("cachedSlot65").PerformClick();
            Pump();
            App.Docking.ToolDockContent pane = Dock.Contents.OfType<App.Docking.ToolDockContent>().Single();
            Assert.Equal(DockState.DockLeft, pane.DockState);
            FileTools.FileDetailsForm details = pane.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<FileTools.FileDetailsForm>()).Single();
            Assert.Equal("details.png", Field<TextBox>(details, "filenameBox").Text);
            Assert.Equal(Path.GetDirectoryName(path), Field<TextBox>(details, "filepathBox").Text);
            Assert.Equal("32BPP ARGB", Field<TextBox>(details, "colorTypeBox").Text);
            // The size and megapixels go through hidden format strings; a file's size is shown.
            Assert.NotEqual("N/A", Field<TextBox>(details, "filesizeBox").Text);
            Assert.NotEqual("N/A", Field<TextBox>(details, "dimensionsBox").Text);

            OpenDocuments(WriteImage("unsaved", Color.Red, Color.Blue, 20, 10)).Last().Activate();
            Pump();
            Assert.Equal("N/A", Field<TextBox>(details, "filenameBox").Text);
            Assert.Equal("N/A", Field<TextBox>(details, "filesizeBox").Text);
        }
    }
}

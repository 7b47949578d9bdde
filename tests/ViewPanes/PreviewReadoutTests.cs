using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Kit = Tests.MainWindow.MainWindowKit;

namespace Tests.ViewPanes
{
    /// <summary>The preview's readout over a raw document that the window's file routine opened.</summary>
    [Collection("UI")]
    public class PreviewReadoutTests : Tests.MainWindow.RawDocumentTest
    {
        [Fact]
        public void ThePreviewReadsThePixelUnderTheMouseOfAnOpenedFile()
        {
            Kit.Key(form, Keys.Control | Keys.N);
            document.Activate();
            Kit.Pump();
            var preview = document.DockPanel.Contents.OfType<ImageViewer3.PreviewDockContent>().Single();
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(document, new object[] { new MouseEventArgs(MouseButtons.None, 0, document.ClientSize.Width / 2, document.ClientSize.Height / 2, 0) });
            Kit.Pump(100);
            // The flat RGGB mosaic: red 160, green 80, blue 40 at every pixel.
            Assert.Equal("160 80 40", string.Join(" ", new[] { "dockPanel", "greenControl", "blueControl" }.Select(name => Kit.Field<Control>(preview, name).Text)));
        }
    }
}

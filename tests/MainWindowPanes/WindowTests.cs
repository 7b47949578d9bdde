using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using Xunit;
using Kit = Tests.MainWindow.MainWindowKit;

namespace Tests.MainWindowPanes
{
    /// <summary>Full screen, switching between documents and closing them, from the main window.</summary>
    [Collection("UI")]
    public class WindowTests : MainWindowTest
    {
        [Fact]
        public void F11CoversTheScreenAndRestoresTheWindow()
        {
            // Saved before going full screen, to compare with after the restore.
            Rectangle normal = Main.Bounds;
            ToolStripMenuItem fullScreen = MenuItem(Keys.F11);
            fullScreen.PerformClick();
            Pump();
            // The whole bounds of the screen holding the window, not only its working area.
            Assert.Equal(Screen.FromControl(Main).Bounds, Main.Bounds);
            Assert.Equal(FormBorderStyle.None, Main.FormBorderStyle);
            Assert.True(fullScreen.Checked);

            fullScreen.PerformClick();
            Pump();
            Assert.Equal(normal, Main.Bounds);
            Assert.False(fullScreen.Checked);
        }

        [Fact]
        public void CtrlTabCyclesTheDocumentsAndCtrlWAndCtrlECloseThem()
        {
            var documents = OpenPlainDocuments(3);
            // The document opened last is the active one.
            Assert.Same(documents[2], ActiveDocument);
            // Forward past the last wraps to the first; Shift goes back.
            Assert.True(PressKey(Keys.Control | Keys.Tab));
            Assert.Same(documents[0], ActiveDocument);
            PressKey(Keys.Control | Keys.Tab);
            Assert.Same(documents[1], ActiveDocument);
            PressKey(Keys.Control | Keys.Shift | Keys.Tab);
            PressKey(Keys.Control | Keys.Shift | Keys.Tab);
            Assert.Same(documents[2], ActiveDocument);

            // Ctrl+W closes the active document only.
            MenuItem(Keys.Control | Keys.W).PerformClick();
            Pump();
            Assert.True(documents[2].IsDisposed);
            // The remaining documents keep their order.
            Assert.Equal(documents.Take(2), Kit.Documents(Main));
            Assert.Contains(ActiveDocument, documents.Take(2));

            // Ctrl+E closes every document and forgets their order; tool panes stay.
            MenuItem(Keys.Control | Keys.H).PerformClick();
            MenuItem(Keys.Control | Keys.E).PerformClick();
            Pump();
            Assert.Empty(Kit.Documents(Main));
            Assert.Empty(Main.DockPanes);
            Assert.Single(Dock.Contents.OfType<App.Docking2.HistogramPanel>());
        }
    }
}

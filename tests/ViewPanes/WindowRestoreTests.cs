using System.Drawing;
using System.Windows.Forms;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using Kit = Tests.MainWindow.MainWindowKit;

namespace Tests.ViewPanes
{
    /// <summary>What the main window stores when File > Exit closes it, and what the next window takes back.</summary>
    [Collection("UI")]
    public class WindowRestoreTests : Tests.MainWindowPanes.MainWindowTest
    {
        /// <summary>Closes the window with File > Exit and opens the next one on the stored settings and layout.</summary>
        private MainForm ExitAndReopen()
        {
            MenuItem(Keys.Alt | Keys.F4).PerformClick();
            Pump();
            Assert.True(Main.IsDisposed);
            return Kit.Open(Messages, keepStoredFiles: true);
        }

        [Fact]
        public void TheNextWindowOpensWherePlacedAndAsLargeAsTheClosedOne()
        {
            Main.Bounds = new Rectangle(60, 40, 1100, 760);
            Pump();
            MainForm next = ExitAndReopen();
            try
            {
                Assert.Equal(new Rectangle(60, 40, 1100, 760), next.Bounds);
            }
            finally
            {
                Kit.Close(next);
            }
        }

        [Fact]
        public void TheStoredLayoutIsLoadedWithTheFirstDocumentOfTheNextWindow()
        {
            Dock.DockRightPortion = 333;
            MainForm next = ExitAndReopen();
            try
            {
                // With no files to open the stored layout waits for the first document.
                DockPanel dock = Kit.Field<DockPanel>(next, "dockPanel");
                Assert.Equal(250, dock.DockRightPortion);
                Assert.True(next.NewClonedDocument(new Bitmap(8, 8), "first"));
                Kit.Pump();
                Assert.Equal(333, dock.DockRightPortion);
            }
            finally
            {
                Kit.Close(next);
            }
        }
    }
}

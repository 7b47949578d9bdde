using System.Collections.Generic;
using System.Windows.Forms;
using App.Docking;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;
using Tests.MainWindow;
using Xunit;

namespace Tests.DocumentPanes
{
    [Collection("UI")]
    public class ToolDockContentTests
    {
        [Fact]
        public void TheToolPaneDocksAtTheSideAndClosingOnlyHidesIt()
        {
            using (MainForm main = MainWindowKit.Open(new List<string>()))
            {
                ToolDockContent pane = new ToolDockContent(main);
                Control body = (Control)pane.Body;
                Assert.Same(pane, body.Parent);
                Assert.Equal(DockStyle.Fill, body.Dock);

                pane.Show((DockPanel)main.dockPanel);
                // Lets pending messages run so the dock panel has placed the content before
                // DockState is read.
                Application.DoEvents();
                Assert.Equal(DockState.DockLeft, pane.DockState);

                // Closed through the pane, as its close button does; the content must stay
                // undisposed and only turn Hidden.
                pane.Pane.CloseActiveContent();
                Application.DoEvents();
                Assert.False(pane.IsDisposed);
                Assert.Equal(DockState.Hidden, pane.DockState);

                pane.Show((DockPanel)main.dockPanel);
                // Showing it again reuses the same body rather than building a new one.
                Assert.Same(body, pane.Body);
                Assert.Equal(DockState.DockLeft, pane.DockState);
                main.Close();
            }
        }
    }
}

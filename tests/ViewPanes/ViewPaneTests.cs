using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests.ViewPanes
{
    /// <summary>The View menu's panes beside the documents.</summary>
    [Collection("UI")]
    public class ViewPaneTests : Tests.MainWindowPanes.MainWindowTest
    {
        [Fact]
        public void TheFileDetailsItemShowsItsPaneAndHidesItAgainLeavingThePreview()
        {
            OpenDocuments(WriteImage("details", Color.Red, Color.Blue));
            // The preview is opened first, so the check can show that hiding the details pane
            // leaves the preview shown.
            MenuItem(Keys.Control | Keys.N).PerformClick();
            MenuItem("cachedSlot65").PerformClick();
            Pump();
            App.Docking.ToolDockContent details = Dock.Contents.OfType<App.Docking.ToolDockContent>().Single();
            ImageViewer3.PreviewDockContent preview = Dock.Contents.OfType<ImageViewer3.PreviewDockContent>().Single();
            // Both dock left, as tabs of one pane.
            Assert.False(details.IsHidden);
            Assert.False(preview.IsHidden);

            // A second click on the same item hides the pane again.
            MenuItem("cachedSlot65").PerformClick();
            Pump();
            Assert.True(details.IsHidden);
            Assert.False(preview.IsHidden);
        }
    }
}

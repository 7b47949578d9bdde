using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using Resources2;
using Xunit;

namespace Tests.MainWindowJobs
{
    /// <summary>Jobs the main window joins that no other test runs through it.</summary>
    [Collection("UI")]
    public class MainWindowJobTests : Tests.MainWindowPanes.MainWindowTest
    {
        /// <summary>
        /// The exact parameter list picks the MouseEventArgs overload of the protected handler,
        /// with one left-button click at the given point.
        /// </summary>
        private static void Mouse(Control control, string method, int x, int y)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void ClickingTheRgbReadoutCyclesItsFormat()
        {
            ImageDockContent document = OpenDocuments(WriteImage("colour", Color.FromArgb(204, 51, 0), Color.FromArgb(204, 51, 0)))[0];
            // The document is activated again after the Ctrl+N item, so the preview's readout
            // follows this image.
            MenuItem(Keys.Control | Keys.N).PerformClick();
            document.Activate();
            Pump();
            var preview = Dock.Contents.OfType<ImageViewer3.PreviewDockContent>().Single();
            // The red readout is the field named dockPanel. The lambda below joins it with the
            // green and blue fields.
            Control red = Field<Control>(preview, "dockPanel");
            System.Func<string> readout = () => string.Join(" ", new[] { "dockPanel", "greenControl", "blueControl" }.Select(name => Field<Control>(preview, name).Text));
            System.Action hover = () =>
            {
                // Both colours of the image are the same, so the centre point reads 204 51 0
                // wherever the split falls.
                Mouse(document, "OnMouseMove", document.ClientSize.Width / 2, document.ClientSize.Height / 2);
                Pump(100);
            };
            hover();
            Assert.Equal("204 51 0", readout());

            // Bytes, then percent, then fractions of one, then bytes again (the number formats are
            // hidden strings, so only the percent suffix and the bytes are checked by value).
            Call(red, "OnClick", System.EventArgs.Empty);
            // A click changes only the format. Hovering again repaints the readout in it.
            hover();
            string percent = ResourceStrings.agwv(115902);
            Assert.EndsWith(percent, red.Text);
            Call(red, "OnClick", System.EventArgs.Empty);
            hover();
            Assert.DoesNotContain(percent, readout());
            // The second click shows neither the percent suffix nor bytes.
            Assert.NotEqual("204 51 0", readout());
            Call(red, "OnClick", System.EventArgs.Empty);
            hover();
            // The third click wraps back to bytes.
            Assert.Equal("204 51 0", readout());
        }

        [Fact]
        public void FilesDroppedOnTheDockAreaAreTakenUpToTheLicenceCheck()
        {
            string path = WriteImage("dropped", Color.Red, Color.Blue);
            var data = new DataObject(DataFormats.FileDrop, new[] { path });
            Control dock = Dock;
            MethodInfo raise(string name) => typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(DragEventArgs) }, null);
            // The drag offers All. The dock accepts it for a file list and sets None for text.
            var enter = new DragEventArgs(data, 0, 10, 10, DragDropEffects.All, DragDropEffects.None);
            raise("OnDragEnter").Invoke(dock, new object[] { enter });
            Assert.Equal(DragDropEffects.All, enter.Effect);
            var other = new DragEventArgs(new DataObject(DataFormats.Text, "x"), 0, 10, 10, DragDropEffects.All, DragDropEffects.None);
            raise("OnDragEnter").Invoke(dock, new object[] { other });
            Assert.Equal(DragDropEffects.None, other.Effect);

            // The drop goes to the window's open routine, which asks the licence first (refused here).
            int before = Messages.Count;
            // This drop has the same file list as the accepted drag above.
            raise("OnDragDrop").Invoke(dock, new object[] { new DragEventArgs(data, 0, 10, 10, DragDropEffects.All, DragDropEffects.All) });
            Pump();
            // Exactly one message, the licence refusal, and no document is opened.
            Assert.Equal(before + 1, Messages.Count);
            Assert.Contains(ResourceStrings.agwv(251004), Messages.Last());
            Assert.Empty(Tests.MainWindow.MainWindowKit.Documents(Main));
        }

        [Fact]
        public void TheExitItemClosesTheWindow()
        {
            // Closing saves the settings and the layout (see Tests.MainFormBasics's pane test).
            MenuItem(Keys.Alt | Keys.F4).PerformClick();
            // Closing runs in the pumped messages, so the window is disposed only after Pump.
            Pump();
            Assert.True(Main.IsDisposed);
        }

        [Fact]
        public void ADoubleClickOnADocumentShowsItFullScreen()
        {
            ImageDockContent document = OpenDocuments(WriteImage("full", Color.Lime, Color.Lime))[0];
            // A click count of 2 matches a real double click. The handler is raised directly.
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(document, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0) });
            Pump();
            var viewer = Application.OpenForms.OfType<ImageViewer4.ImageViewerForm>().Single();
            Assert.True(viewer.Visible);
            // The image is lime on both halves, so the centre pixel is lime whatever the split.
            Assert.Equal(Color.Lime.ToArgb(), Tests.CompareWindows.ViewerTestKit.PaintedCentre(Field<Control>(viewer, "viewPanel")).ToArgb());
            // Escape both closes and disposes the full-screen viewer.
            Tests.CompareWindows.ViewerTestKit.Press(viewer, Keys.Escape);
            Assert.True(viewer.IsDisposed);
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using Docking.Views;
using Hosting;
using RawProfileEditor;
using WeifenLuo.WinFormsUI.Docking;
using Tests.MainWindow;
using Xunit;

namespace Tests.DocumentPanes
{
    [Collection("UI")]
    public class DocumentPanelTests
    {
        [Fact]
        public void ThePanelHostsTheProfileEditorAboveTheEditorAndHandsThemTheDocument()
        {
            using (MainForm main = MainWindowKit.Open(new List<string>()))
            {
                // Created and shown as the main window does it.
                ImageDockContent document = new ImageDockContent(new Bitmap(8, 6), (IDockHost)main, main);
                document.Show((DockPanel)main.dockPanel, DockState.Document);
                DocumentPanel panel = new DocumentPanel(main);
                panel.Show((DockPanel)main.dockPanel);
                Application.DoEvents();
                // The panel docks on the right.
                Assert.Equal(DockState.DockRight, panel.DockState);

                panel.UpdateItem(document);
                TableLayoutPanel table = panel.Controls.OfType<TableLayoutPanel>().Single();
                // Row 0 of the layout holds the profile editor, row 1 the editor.
                Assert.IsType<ProfileEditor>(table.GetControlFromPosition(0, 0));
                EditorPanel editor = Assert.IsType<EditorPanel>(table.GetControlFromPosition(0, 1));
                // UpdateItem handed the document to the editor's private field.
                Assert.Same(document, typeof(EditorPanel).GetField("currentItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor));
                // The layout is built once; later items only reach the editors.
                Assert.False(panel.BuildLayout());
                main.Close();
            }
        }
    }
}

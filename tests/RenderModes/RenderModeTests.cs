using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.RenderModes
{
    [Collection("UI")]
    public class RenderModeTests
    {
        [Fact]
        public void TheRenderModePickedInTheEditorRedrawsTheRawDocument()
        {
            // One 8x6 RGGB frame of red 160, green 80, blue 40, opened through the raw-open dialog.
            string path = Path.Combine(Path.GetTempPath(), "p16h-" + Guid.NewGuid().ToString("N") + ".raw");
            WriteMosaic(path, 1, 1);
            MainForm form = Open(new List<string>(), dialog =>
            {
                FilterPanel raw = dialog as FilterPanel;
                if (raw == null)
                    return false;
                FillRawDialog(raw, 8, 6);
                return true;
            });
            try
            {
                OpenFiles(form, path);
                ImageDockContent document = Documents(form).Single();
                Key(form, Keys.Control | Keys.J, 300);
                // Index 0 is colour, 1 the mosaic and 2 grey, as the checks below show.
                Widgets2.ComboBoxPanel mode = Field<Widgets2.ComboBoxPanel>(Field<EditorPanel>(form.ActiveContent, "editor"), "ExtraA");
                // A green site: demosaiced it takes its neighbours' red and blue.
                Func<int> pixel = () => document.ImageSnapshot.GetPixel(3, 2).ToArgb();
                Assert.Equal(Color.FromArgb(160, 80, 40).ToArgb(), pixel());
                // The mosaic lights only the site's own colour; grey shows its level; colour again.
                mode.SetSelectedIndex(1);
                Pump();
                // The mosaic keeps only green; red and blue go to 0.
                Assert.Equal(Color.FromArgb(0, 80, 0).ToArgb(), pixel());
                mode.SetSelectedIndex(2);
                Pump();
                // Grey repeats the site's level 80 in all three channels.
                Assert.Equal(Color.FromArgb(80, 80, 80).ToArgb(), pixel());
                mode.SetSelectedIndex(0);
                Pump();
                // Going back to index 0 restores the demosaiced colour, so switching modes is
                // reversible.
                Assert.Equal(Color.FromArgb(160, 80, 40).ToArgb(), pixel());
            }
            finally
            {
                Close(form);
                File.Delete(path);
            }
        }
    }
}

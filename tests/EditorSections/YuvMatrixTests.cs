using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.EditorSections
{
    [Collection("UI")]
    public class YuvMatrixTests
    {
        // A one-frame document shows the image decoded again, a longer one its frame list's.
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void TheMatrixStandardChosenInTheEditorDecodesTheYuvDocumentAgain(int frames)
        {
            // 16x8 NV12 frames of Y 128, U 80, V 200, opened through the YUV panel (standard 0),
            // then the editor pane shown (Ctrl+J).
            string path = Path.Combine(Path.GetTempPath(), "p17d-" + Guid.NewGuid().ToString("N") + ".yuv");
            // 16 x 8 = 128 luma bytes, then (16 / 2) x (8 / 2) = 32 chroma pairs, U at even and V
            // at odd positions: 192 bytes per frame.
            byte[] frame = Enumerable.Repeat((byte)128, 128).Concat(Enumerable.Range(0, 64).Select(i => (byte)(i % 2 == 0 ? 80 : 200))).ToArray();
            File.WriteAllBytes(path, Enumerable.Repeat(frame, frames).SelectMany(bytes => bytes).ToArray());
            MainForm form = Open(new List<string>(), dialog => AnswerYuvPanel(dialog, 16, 8));
            try
            {
                ImageDockContent document = OpenYuv(form, path);
                Key(form, Keys.Control | Keys.J, 300);
                Widgets2.ComboBoxPanel standard = Field<Widgets2.ComboBoxPanel>(Field<EditorPanel>(form.ActiveContent, "editor"), "ToolbarItem");
                // Read afresh each time, because the document's image is replaced when it is
                // decoded again.
                Func<Color> pixel = () => ((Bitmap)document.Image).GetPixel(5, 3);
                Assert.Equal(Color.FromArgb(229, 93, 43), pixel());
                // The editor's own standards 1 and 2, then 0 again.
                standard.SetSelectedIndex(1);
                Pump(600);
                Assert.Equal(Color.FromArgb(239, 104, 41), pixel());
                standard.SetSelectedIndex(2);
                Pump(600);
                Assert.Equal(Color.FromArgb(234, 95, 38), pixel());
                standard.SetSelectedIndex(0);
                Pump(600);
                // Back on standard 0 the first colour returns, so the change does not pile up.
                Assert.Equal(Color.FromArgb(229, 93, 43), pixel());
            }
            finally
            {
                // Runs when an assertion fails too, so the window and the file never outlive the
                // test.
                Close(form);
                File.Delete(path);
            }
        }
    }
}

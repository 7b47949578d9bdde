using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.RawAndYuvJobs
{
    [Collection("UI")]
    public class YuvEditorTests
    {
        [Fact]
        public void AYuvSizeEditedInTheEditorDecodesTheDocumentAgain()
        {
            // Three 16x8 NV12 frames (192 bytes each) opened through the YUV panel as the main
            // window's YUV open does, then the editor pane shown (Ctrl+J).
            string path = Path.Combine(Path.GetTempPath(), "p16f-" + Guid.NewGuid().ToString("N") + ".yuv");
            File.WriteAllBytes(path, Enumerable.Repeat((byte)128, 3 * 192).ToArray());
            var messages = new List<string>();
            MainForm form = Open(messages, dialog => AnswerYuvPanel(dialog, 16, 8));
            try
            {
                ImageDockContent document = OpenYuv(form, path);
                Key(form, Keys.Control | Keys.J, 300);
                EditorPanel editor = Field<EditorPanel>(form.ActiveContent, "editor");
                App.Controls2.LabeledNumericField size = Field<App.Controls2.LabeledNumericField>(editor, "TitleLabel");
                Assert.Equal(16m, size.GetFirstValue());
                Assert.Equal(8m, size.GetSecondValue());

                // 8 wide: the document is decoded again (through the window's ProcessImage) as 8x8 frames.
                int before = messages.Count;
                size.SetFirstValue(8m);
                Pump(600);
                Assert.Equal(before, messages.Count);
                Assert.Same(document, Documents(form).Single());
                Assert.Equal(8, document.Metrics.Width);
                Assert.Equal(new Size(8, 8), ((Bitmap)document.Image).Size);
            }
            finally
            {
                Close(form);
                File.Delete(path);
            }
        }
    }
}

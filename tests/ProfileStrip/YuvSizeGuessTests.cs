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
using ResolutionPicker;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.ProfileStrip
{
    [Collection("UI")]
    public class YuvSizeGuessTests
    {
        [Fact]
        public void TheYuvSizeGuessOffersTheSizesTheFileHoldsAndDecodesThePickedOne()
        {
            // Three 16x8 NV12 frames (192 bytes each) opened through the YUV panel as the main
            // window's YUV open does, then the editor pane shown (Ctrl+J).
            string path = Path.Combine(Path.GetTempPath(), "p16i-" + Guid.NewGuid().ToString("N") + ".yuv");
            File.WriteAllBytes(path, Enumerable.Repeat((byte)128, 3 * 192).ToArray());
            var messages = new List<string>();
            var offered = new List<string>();
            int preselected = -1;
            MainForm form = Open(messages, dialog =>
            {
                ResolutionDialog sizes = dialog as ResolutionDialog;
                if (sizes != null)
                {
                    DataGridView grid = Field<DataGridView>(sizes, "modeGrid");
                    foreach (DataGridViewRow row in grid.Rows)
                        offered.Add(row.Cells[0].Value + "x" + row.Cells[1].Value);
                    preselected = grid.CurrentRow.Index;
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    sizes.AcceptButton.PerformClick();
                    return true;
                }
                return AnswerYuvPanel(dialog, 16, 8);
            });
            try
            {
                ImageDockContent document = OpenYuv(form, path);
                Key(form, Keys.Control | Keys.J, 300);
                EditorPanel editor = Field<EditorPanel>(form.ActiveContent, "editor");
                App.Controls2.LabeledNumericField size = Field<App.Controls2.LabeledNumericField>(editor, "TitleLabel");
                // The guess button of the YUV size: 576 bytes of NV12 hold one 24x16 frame or three
                // of 16x8; the picked 24x16 is decoded.
                int before = messages.Count;
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Field<Button>(size, "nodeUpDownEx"), new object[] { EventArgs.Empty });
                Pump(600);
                // The one-frame size first, then the document's own size, which is preselected.
                Assert.Equal(new[] { "24x16", "16x8" }, offered);
                Assert.Equal(1, preselected);
                Assert.Equal(before, messages.Count);
                Assert.Equal(24m, size.GetFirstValue());
                Assert.Equal(16m, size.GetSecondValue());
                Assert.Same(document, Documents(form).Single());
                Assert.Equal(new Size(24, 16), ((Bitmap)document.Image).Size);
            }
            finally
            {
                Close(form);
                File.Delete(path);
            }
        }
    }
}

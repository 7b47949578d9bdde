using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Controls2;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using Rendering4;
using Rendering5;
using Tests.P12;
using Xunit;

namespace Tests.P7
{
    /// <summary>The editor pane of the main window, which is made and shown as in the main window's tests.</summary>
    [Collection("UI")]
    public class EditorPanelTests : IDisposable
    {
        // Starts and ends without the window's settings and layout files.
        private readonly MainFormTests storedFiles = new MainFormTests();

        public void Dispose()
        {
            storedFiles.Dispose();
        }

        [Fact]
        public void TheEditorShowsTheDocumentAndAChangedSizeDecodesItAgain()
        {
            // Two 32x16 frames of an 8-bit mosaic, back to back in one file.
            string path = Path.Combine(Path.GetTempPath(), "p7-" + Guid.NewGuid().ToString("N") + ".raw");
            byte[] data = new byte[2 * 32 * 16];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7);
            File.WriteAllBytes(path, data);
            MainForm form = MainFormTests.Open(new List<string>());
            try
            {
                // The raw open: width 32, height 16, 8 bits, drawn as the mosaic.
                FilterPanel.DecodeRequest request = new FilterPanel.DecodeRequest
                {
                    RawHeight = 32, TopMargin = 16, RawWidth = 8, Pattern = FilterPanel.BayerPattern.Mono8, Profile = RenderMode.Mosaic,
                    RawImage = new ushort[4], CurveTable = new ushort[] { 255, 255, 255, 255 }
                };
                object[] open = { request, MatchMode.packedFrames, new[] { path }, null, null };
                MethodInfo load = typeof(MainForm).GetMethod("TryLoadEntry", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.True((bool)load.Invoke(form, open), (string)open[4]);
                ImageDockContent document = (ImageDockContent)open[3];

                // The editor pane opens and is handed the document, as on a document switch.
                MainFormTests.Call(form, "UpdateDocumentPane", true);
                form.ActiveContent.UpdateItem(document);
                MainFormTests.Pump();
                EditorPanel editor = MainFormTests.Field<EditorPanel>(form.ActiveContent, "editor");
                Assert.Same(document, MainFormTests.Field<object>(editor, "currentItem"));
                LabeledNumericField size = MainFormTests.Field<LabeledNumericField>(editor, "StatusLabel");
                Assert.Equal(32m, size.GetFirstValue());
                Assert.Equal(16m, size.GetSecondValue());
                object player = document.Source3;
                // Site (1, 1) of the mosaic is blue: byte 33 of a 32-wide frame.
                Assert.Equal(Color.FromArgb(0, 0, data[33]).ToArgb(), document.ImageSnapshot.GetPixel(1, 1).ToArgb());

                // The size's swap button: the document is decoded again, 16 wide and 32 high, by a
                // new player, and the editor follows.
                Button swap = MainFormTests.Field<Button>(size, "nodeMultipyValue");
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(swap, new object[] { EventArgs.Empty });
                MainFormTests.Pump();
                Assert.Equal(16, document.Options.RawHeight);
                Assert.Equal(32, document.Options.TopMargin);
                Assert.NotSame(player, document.Source3);
                Assert.Equal(new Size(16, 32), document.ImageSnapshot.Size);
                Assert.Equal(Color.FromArgb(0, 0, data[17]).ToArgb(), document.ImageSnapshot.GetPixel(1, 1).ToArgb());
                Assert.Equal(16m, size.GetFirstValue());
                Assert.Equal(32m, size.GetSecondValue());
            }
            finally
            {
                form.Close();
                form.Dispose();
                File.Delete(path);
            }
        }
    }
}

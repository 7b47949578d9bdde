using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Controls2;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using Rendering4;
using Rendering5;
using Xunit;

namespace Tests.P7
{
    /// <summary>
    /// The editor pane of the main window, made as the start makes the window after a passed
    /// licence check; modal messages that open meanwhile are answered with Cancel.
    /// </summary>
    [Collection("UI")]
    public class EditorPanelTests : IDisposable
    {
        // The window keeps its settings and dock layout in the per-user data folder; the test
        // starts and ends without them, so other tests find no settings file.
        private static readonly string[] StoredFiles =
        {
            (string)AppStorage.StorageLocator.GetStoragePath(Resources2.ResourceStrings.agwv(6754)),
            (string)AppStorage.StorageLocator.GetStoragePath(Resources2.ResourceStrings.agwv(239734)),
        };

        public EditorPanelTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            foreach (string path in StoredFiles)
                File.Delete(path);
        }

        private static void Pump(int milliseconds = 300)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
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
            MainForm form = new MainForm(new string[0]);
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (Form other in Application.OpenForms.Cast<Form>().ToArray())
                    if (other != form && other.Modal)
                        other.DialogResult = DialogResult.Cancel;
            };
            closer.Start();
            try
            {
                form.Show();
                Pump();
                // The raw open: width 32, height 16, 8 bits, drawn as the mosaic.
                FilterPanel.DecodeRequest request = new FilterPanel.DecodeRequest
                {
                    RawHeight = 32, TopMargin = 16, RawWidth = 8, Pattern = FilterPanel.BayerPattern.Mono8, Profile = RenderMode.Mosaic,
                    RawImage = new ushort[4], CurveTable = new ushort[] { 255, 255, 255, 255 }
                };
                object[] open = { request, MatchMode.packedFrames, new[] { path }, null, null };
                Assert.True((bool)Call(form, "TryLoadEntry", open), (string)open[4]);
                ImageDockContent document = (ImageDockContent)open[3];
                Pump();

                // The editor pane opens and is handed the document, as on a document switch.
                Call(form, "UpdateDocumentPane", true);
                form.ActiveContent.UpdateItem(document);
                Pump();
                EditorPanel editor = Field<EditorPanel>(form.ActiveContent, "editor");
                Assert.Same(document, Field<object>(editor, "currentItem"));
                LabeledNumericField size = Field<LabeledNumericField>(editor, "StatusLabel");
                Assert.Equal(32m, size.GetFirstValue());
                Assert.Equal(16m, size.GetSecondValue());
                object player = document.Source3;
                // Site (1, 1) of the mosaic is blue: byte 33 of a 32-wide frame.
                Assert.Equal(Color.FromArgb(0, 0, data[33]).ToArgb(), document.ImageSnapshot.GetPixel(1, 1).ToArgb());

                // The size's swap button: the document is decoded again, 16 wide and 32 high, by a
                // new player, and the editor follows.
                Button swap = Field<Button>(size, "nodeMultipyValue");
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(swap, new object[] { EventArgs.Empty });
                Pump();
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
                closer.Dispose();
                form.Close();
                form.Dispose();
                File.Delete(path);
            }
        }
    }
}

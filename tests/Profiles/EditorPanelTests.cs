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
using PixelScope;
using ProfileBridge;
using Rendering4;
using Rendering5;
using Tests.MainWindow;
using Xunit;

namespace Tests.Profiles
{
    /// <summary>The editor pane of the main window, which is made and shown as in the main window's tests.</summary>
    [Collection("UI")]
    public class EditorPanelTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "p7-" + Guid.NewGuid().ToString("N") + ".raw");
        private readonly byte[] data = new byte[2 * 32 * 16];
        private readonly MainForm form;
        private readonly ImageDockContent document;
        private readonly EditorPanel editor;

        /// <summary>
        /// Two 32x16 frames of an 8-bit mosaic, back to back in one file, opened as the raw open
        /// does and handed to the editor pane as on a document switch.
        /// </summary>
        public EditorPanelTests()
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7);
            File.WriteAllBytes(path, data);
            form = MainWindowKit.Open(new List<string>());
            FilterPanel.DecodeRequest request = new FilterPanel.DecodeRequest
            {
                RawHeight = 32, TopMargin = 16, RawWidth = 8, Pattern = FilterPanel.BayerPattern.Mono8, Profile = RenderMode.Mosaic,
                RawImage = new ushort[4], CurveTable = new ushort[] { 255, 255, 255, 255 }
            };
            object[] open = { request, MatchMode.packedFrames, new[] { path }, null, null };
            MethodInfo load = typeof(MainForm).GetMethod("TryLoadEntry", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True((bool)load.Invoke(form, open), (string)open[4]);
            document = (ImageDockContent)open[3];
            MainWindowKit.Call(form, "UpdateDocumentPane", true);
            form.ActiveContent.UpdateItem(document);
            MainWindowKit.Pump();
            editor = MainWindowKit.Field<EditorPanel>(form.ActiveContent, "editor");
        }

        public void Dispose()
        {
            if (form != null)
                MainWindowKit.Close(form);
            File.Delete(path);
        }

        private void AssertDecoded(int width, int height)
        {
            Assert.Equal(width, document.Options.RawHeight);
            Assert.Equal(height, document.Options.TopMargin);
            Assert.Equal(new Size(width, height), document.ImageSnapshot.Size);
            // Site (1, 1) of the mosaic is blue: byte width + 1 of the frame.
            Assert.Equal(Color.FromArgb(0, 0, data[width + 1]).ToArgb(), document.ImageSnapshot.GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void TheEditorShowsTheDocumentAndAChangedSizeDecodesItAgain()
        {
            Assert.Same(document, MainWindowKit.Field<object>(editor, "currentItem"));
            LabeledNumericField size = MainWindowKit.Field<LabeledNumericField>(editor, "StatusLabel");
            Assert.Equal(32m, size.GetFirstValue());
            Assert.Equal(16m, size.GetSecondValue());
            object player = document.Source3;
            AssertDecoded(32, 16);

            // The size's swap button: the document is decoded again, 16 wide and 32 high, by a
            // new player, and the editor follows.
            Button swap = MainWindowKit.Field<Button>(size, "nodeMultipyValue");
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(swap, new object[] { EventArgs.Empty });
            MainWindowKit.Pump();
            Assert.NotSame(player, document.Source3);
            AssertDecoded(16, 32);
            Assert.Equal(16m, size.GetFirstValue());
            Assert.Equal(32m, size.GetSecondValue());
        }

        [Fact]
        public void AProfileAppliedDecodesTheDocumentAgainOrRollsBack()
        {
            // The document's own profile, with the raw size turned and a red gain.
            PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, null, "turned");
            profile.rawDecode.width = 16;
            profile.rawDecode.height = 32;
            profile.whiteBalance.red = 2;
            string error;
            Assert.True(editor.TryApply(profile, null, ImportMode.Apply, out error), error);
            MainWindowKit.Pump();
            AssertDecoded(16, 32);
            Assert.Equal(2, ProfileMapper.CreateProfileFromSections(document, null, "now").whiteBalance.red);

            // A size the file cannot hold is refused with a message, and the document keeps the
            // settings and image it had.
            profile.rawDecode.width = 5000;
            profile.rawDecode.height = 5000;
            Assert.False(editor.TryApply(profile, null, ImportMode.Apply, out error));
            Assert.False(string.IsNullOrEmpty(error));
            MainWindowKit.Pump();
            AssertDecoded(16, 32);
        }
    }
}

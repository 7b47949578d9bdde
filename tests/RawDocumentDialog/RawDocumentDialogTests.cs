using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking2;
using App.Docking3;
using App.Docking4;
using Charting;
using ImageFilters2;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.RawDocumentDialog
{
    /// <summary>
    /// A 16 x 12 8-bit RGGB file (red 200, green 100 beside red and 120 beside blue, blue 40)
    /// opened by the main window through its raw-open dialog.
    /// </summary>
    [Collection("UI")]
    public class RawDocumentDialogTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "p17c-" + Guid.NewGuid().ToString("N") + ".raw");
        private readonly List<string> messages = new List<string>();
        private MainForm form;

        public RawDocumentDialogTests()
        {
            byte[] data = new byte[16 * 12];
            for (int i = 0; i < data.Length; i++)
            {
                int x = i % 16, y = i / 16;
                data[i] = (byte)(y % 2 == 0 ? (x % 2 == 0 ? 200 : 100) : (x % 2 == 0 ? 120 : 40));
            }
            File.WriteAllBytes(path, data);
        }

        public void Dispose()
        {
            if (form != null)
                Close(form);
            File.Delete(path);
        }

        /// <summary>Opens the file with the raw-open dialog filled with this width, after first on the window; the document made, if any.</summary>
        private ImageDockContent OpenRaw(int width, Action<MainForm> first = null)
        {
            form = Open(messages, dialog =>
            {
                FilterPanel raw = dialog as FilterPanel;
                if (raw == null)
                    return false;
                FillRawDialog(raw, width, 12);
                return true;
            });
            first?.Invoke(form);
            OpenFiles(form, path);
            return Documents(form).LastOrDefault();
        }

        [Fact]
        public void DialogKeysPressedOnADocumentAreProcessedOnce()
        {
            ImageDockContent document = OpenRaw(16);
            document.Activate();
            Pump();
            // As the message loop hands a key to the document: Tab and an arrow move the focus on,
            // Escape finds no cancel button; the process lives on.
            Func<Keys, bool> press = key =>
            {
                Message message = Message.Create(document.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
                return document.PreProcessMessage(ref message);
            };
            Assert.True(press(Keys.Tab));
            Assert.True(press(Keys.Up));
            Assert.False(press(Keys.Escape));
            Assert.Same(document, Documents(form).Single());
        }

        [Fact]
        public void TheHistogramsRawEntryShowsTheCountsOfEachBayerSite()
        {
            ImageDockContent document = OpenRaw(16);
            Key(form, Keys.Control | Keys.H);
            HistogramPanel histogram = Field<DockPanel>(form, "dockPanel").Contents.OfType<HistogramPanel>().Single();
            document.Activate();
            Pump();
            ComboBox sources = Field<ComboBox>(histogram, "Header");
            Assert.True(sources.Enabled);
            sources.SelectedItem = "_157534";
            Pump();
            // The sites red, green beside red, green beside blue and blue, each chosen in the channel list.
            ComboBox sites = Field<ComboBox>(histogram, "ItemList");
            var counts = new List<string>();
            foreach (string site in new[] { "_177360", "_177374", "_177390", "_177406" })
            {
                sites.SelectedItem = site;
                Pump(100);
                long[] bins = Field<long[]>(Field<SparkChart>(histogram, "ValueSource"), "values");
                counts.AddRange(Enumerable.Range(0, bins.Length).Where(level => bins[level] != 0).Select(level => level + "x" + bins[level]));
            }
            Assert.Equal(new[] { "200x48", "100x48", "120x48", "40x48" }, counts);
        }

        [Fact]
        public void TheHistogramsSourceListFollowsASwitchToARawDocumentAndBackToItsImage()
        {
            // The histogram shown (Ctrl+H) on an image document, then the raw document opened over it.
            ImageDockContent document = OpenRaw(16, window =>
            {
                Assert.True(window.NewClonedDocument(new System.Drawing.Bitmap(8, 8), "first"));
                Key(window, Keys.Control | Keys.H);
            });
            HistogramPanel histogram = Field<DockPanel>(form, "dockPanel").Contents.OfType<HistogramPanel>().Single();
            Assert.Same(document, Field<DockPanel>(form, "dockPanel").ActiveDocument);
            ComboBox sources = Field<ComboBox>(histogram, "Header");
            Assert.True(sources.Enabled);
            // The image's red chart (the last pick of the raw entry is kept between windows);
            // the raw entry (its site list), then the image entry again.
            ComboBox channels = Field<ComboBox>(histogram, "ItemList");
            Func<long[]> red = () =>
            {
                sources.SelectedItem = "_175844";
                Pump();
                channels.SelectedItem = "_149912";
                Pump();
                return Field<long[]>(Field<SparkChart>(histogram, "ValueSource"), "values");
            };
            long[] image = red();
            sources.SelectedItem = "_157534";
            Pump();
            Assert.Contains("_177360", channels.Items.Cast<string>());
            Assert.Equal(image, red());
            // Its export asks for the bin layout of a colour image (cancelled), no error.
            messages.Clear();
            LinkLabel export = Field<LinkLabel>(histogram, "errorLabel");
            typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(export, new object[] { new LinkLabelLinkClickedEventArgs(export.Links[0]) });
            Assert.StartsWith("_119980: _178954 ", Assert.Single(messages));
        }

        [Fact]
        public void AWrongWidthInTheRawOpenDialogShowsTheSizeErrorOnce()
        {
            Assert.Null(OpenRaw(10));
            Assert.Single(messages, message => message.Contains("_165134"));
        }
    }
}

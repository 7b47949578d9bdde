using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Reporting;
using ImageFilters2;
using Tests.MainWindow;
using Xunit;

namespace Tests.Statistics
{
    [Collection("UI")]
    public class ReportBuilderTests
    {
        [Fact]
        public void StatisticsRowsShowTheDecodeRequest()
        {
            // A 4000 x 3000 request of 12 bits, pattern inferred from the bit count.
            FilterPanel.DecodeRequest request = new FilterPanel.DecodeRequest { RawHeight = 4000, TopMargin = 3000, RawWidth = 12, ColorCount = 1, BlackLevel = 1, CropX = -1 };
            ReportBuilder.ReportRow[] rows = ReportBuilder.BuildStatsRows(request);
            Assert.Equal(8, rows.Length);
            Assert.Equal(new[] { "4000", "3000", "_129090", "_129274", "12_157726" }, rows.Take(5).Select(row => row.Value));
            // No crop, and two bytes a sample for 12 bits.
            Assert.Equal("_157720", rows[6].Value);
            Assert.Equal("2", rows[7].Value);
            Assert.Equal("4000_1156823000_157710_129090_15771012_157684_157710_129688_157710_157702", ReportBuilder.BuildSummary(request));
        }

        [Fact]
        public void ARawFileOpenedByTheMainWindowGivesItsFileRows()
        {
            // An 8 x 6 mosaic of 16-bit samples: 96 bytes.
            string folder = Path.Combine(Path.GetTempPath(), "p6-" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(folder, "frame.raw");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, new byte[96]);
            // The window's load asks the licence for the file-open feature: that question is
            // answered with Cancel, and the test starts at the routine that opens a file on a pass,
            // whose decode dialog is confirmed with the frame size set below.
            MainForm main = MainWindowKit.Open(new List<string>(), other =>
            {
                if (!(other is FilterPanel))
                    return false;
                ((FilterPanel)other).PreviewControl.PerformClick();
                return true;
            });
            try
            {
                FilterPanel decoder = main.GetToolbarRenderer();
                decoder.State.RawHeight = 8;
                decoder.State.TopMargin = 6;
                decoder.State.RawWidth = 16;
                decoder.State.ColorCount = 0;
                FilterPanel.InitializeRange(ref decoder.State, 16);
                object[] args = { null, path, 1, null, null };
                typeof(MainForm).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Single(m => m.Name == "OpenDocument" && m.GetParameters().Length == 5).Invoke(main, args);

                ReportBuilder.ReportRow[] rows = ReportBuilder.BuildFileInfoRows((ImageDockContent)args[0]);
                Assert.Equal(new[] { "frame.raw", folder, "RAW", "_157784_15782496_157806", "8_1578386_157848_157784_157856" }, rows.Select(row => row.Value));
                Assert.Equal("frame.raw", ReportBuilder.GetFileNameOrEmpty(args[0]));
            }
            finally
            {
                MainWindowKit.Close(main);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WithoutADocumentTheFileRowsAreDashes()
        {
            Assert.Null(ReportBuilder.FindActiveDocument(null));
            Assert.Equal(string.Empty, ReportBuilder.GetFileNameOrEmpty(null));
            ReportBuilder.ReportRow[] rows = ReportBuilder.BuildFileInfoRows(null);
            Assert.Equal(5, rows.Length);
            Assert.All(rows, row => Assert.Equal("_157720", row.Value));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking2;
using App.Docking3;
using App.Docking4;
using Charting;
using ImageFilters2;
using PropertyGridDocking;
using Reporting;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.StatisticsPane
{
    /// <summary>
    /// The histogram pane (Ctrl+H) and the statistics view of the property pane (Ctrl+T) over raw
    /// documents that the main window opens.
    /// </summary>
    [Collection("UI")]
    public class StatisticsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder, window and
        /// files, and Dispose removes them.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p16c-" + Guid.NewGuid().ToString("N"));
        private readonly MainForm main;
        private readonly List<ImageDockContent> documents;
        private readonly HistogramPanel histogram;
        private readonly StatisticsView statistics;

        /// <summary>
        /// Opens two 8 x 6 RGGB files of 8 bits, one that decodes to (160, 80, 40) throughout and
        /// one to (80, 40, 20), confirming the raw-open dialog with that size, then shows both panes
        /// from their View menu items.
        /// </summary>
        public StatisticsTests()
        {
            Directory.CreateDirectory(folder);
            main = Open(new List<string>(), dialog =>
            {
                FilterPanel panel = dialog as FilterPanel;
                if (panel == null)
                    return false;
                FillRawDialog(panel, 8, 6);
                return true;
            });
            OpenFiles(main, WriteBayer("bright.raw", 1));
            OpenFiles(main, WriteBayer("dark.raw", 2));
            documents = Documents(main);
            var items = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(top => top.DropDownItems.OfType<ToolStripMenuItem>()).ToList();
            // Menu items are found by shortcut rather than by name. First throws if no item has
            // that shortcut.
            items.First(item => item.ShortcutKeys == (Keys.Control | Keys.H)).PerformClick();
            items.First(item => item.ShortcutKeys == (Keys.Control | Keys.T)).PerformClick();
            // The panes must have been shown before they are looked up among the dock contents.
            Pump();
            DockPanel dock = Field<DockPanel>(main, "dockPanel");
            histogram = dock.Contents.OfType<HistogramPanel>().Single();
            statistics = Field<StatisticsView>(dock.Contents.OfType<PropertyGridPanel>().Single(), "pixview");
        }

        public void Dispose()
        {
            Close(main);
            Directory.Delete(folder, true);
        }

        private string WriteBayer(string name, int divisor)
        {
            string path = Path.Combine(folder, name);
            // A divisor of 1 gives the levels (160, 80, 40), and 2 gives (80, 40, 20).
            WriteMosaic(path, divisor, 1);
            return path;
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            // The protected On* handlers are invoked directly, so no real input device is needed.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }

        [Fact]
        public void TheStatisticsFollowTheActiveDocument()
        {
            ComboBox channels = Field<ComboBox>(histogram, "ItemList");
            // If the name is missing, IndexOf returns -1 and the selection is cleared.
            channels.SelectedIndex = channels.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf("_149912");
            DataGridView grid = Field<DataGridView>(statistics, "_channelsGrid");
            // The last step returns to the first document, so the panes must follow a reactivation
            // and not only the first activation.
            foreach (int red in new[] { 160, 80, 160 })
            {
                documents[red == 160 ? 0 : 1].Activate();
                Pump();
                // The histogram's red median, minimum and maximum.
                Assert.Equal(new[] { red, red, red }.Select(v => v.ToString()), new[] { "RowTwoValue", "RowThreeValue", "RowFourValue" }.Select(name => Field<Control>(histogram, name).Text));
                // All 48 pixels (8 x 6) fall in the one bin at the red level.
                Assert.Equal(48, Field<long[]>(Field<SparkChart>(histogram, "ValueSource"), "values")[red]);
                // The statistics view's rows: red, green, blue and luma, each of 48 pixels with its mean.
                Assert.Equal(new[] { "48", "48", "48", "48" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[1].Value));
                // Green and blue are a half and a quarter of red: 160 gives 80 and 40, 80 gives 40
                // and 20. F4 matches the grid's four decimals.
                Assert.Equal(new[] { red, red / 2, red / 4 }.Select(v => v.ToString("F4")), grid.Rows.Cast<DataGridViewRow>().Take(3).Select(row => row.Cells[4].Value));
            }
        }

        [Fact]
        public void TheHistogramReportsItsHoveredBinAndDraggedRangeToTheStatistics()
        {
            documents[0].Activate();
            Pump();
            SparkChart chart = Field<SparkChart>(histogram, "ValueSource");
            // The plot is centred in the client area. This is its left edge, plus one.
            int left = (chart.ClientRectangle.Right - chart.PlotWidth) / 2 + 1;
            int y = chart.PlotHeight / 2;
            // This gives the x of a bin's centre. With a plot 512 wide, bin 50 lands at left +
            // 101.
            Func<int, int> at = bin => left + (int)Math.Round((bin + 0.5) * chart.PlotWidth / 256.0);

            // Outside the image's level (99 in the combined channel) no pixel is counted.
            Raise(chart, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at(50), y, 0));
            Pump(100);
            Assert.EndsWith("_2580560 (0.0000%)", Field<Label>(statistics, "_summaryValue").Text);

            // A range over 99 holds all 48 pixels.
            Raise(chart, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at(90), y, 0));
            Raise(chart, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, at(170), y, 0));
            Raise(chart, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at(170), y, 0));
            Pump(100);
            // The drag from bin 90 to bin 170 spans 99, so every pixel is counted.
            Assert.Equal("48", Field<Control>(histogram, "AltRowTwoValue").Text);
            Assert.EndsWith("_25805648 (100.0000%)", Field<Label>(statistics, "_detailValue").Text);
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AForge.Imaging;
using App.Docking2;
using Charting;
using Xunit;

namespace Tests.Statistics
{
    /// <summary>
    /// Tests in the "UI" collection never run in parallel with each other.
    /// </summary>
    [Collection("UI")]
    public class HistogramPanelTests
    {
        // The panel as the main window creates it; no document is open, so it has no owner form.
        private static HistogramPanel CreatePanel()
        {
            HistogramPanel panel = new HistogramPanel(null);
            // The tall size leaves room under the readouts for the charts and the series view.
            panel.Size = new Size(300, 1000);
            return panel;
        }

        private static T Part<T>(HistogramPanel panel, string name)
        {
            // Fields are found by name through reflection. Renaming a field breaks these tests
            // only when they run, not when they compile.
            return (T)typeof(HistogramPanel).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(panel);
        }

        private static string Text(HistogramPanel panel, string name)
        {
            return Part<Control>(panel, name).Text;
        }

        private static long[] ChartValues(SparkChart chart)
        {
            // The chart's counts, or null when the panel has no image.
            return (long[])typeof(SparkChart).GetField("values", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chart);
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            // Calls a protected On... method, so the event is raised without real mouse or
            // keyboard input.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }

        private static void SelectItem(ComboBox combo, string text)
        {
            // Items are matched by their ToString text. A missing item gives -1, which the assert
            // rejects.
            combo.SelectedIndex = combo.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(text);
            Assert.NotEqual(-1, combo.SelectedIndex);
        }

        // 8 x 4 pixels: red takes the values 0, 10, 10, 100, 100, 100, 250 and 255 along a row,
        // green and blue are flat.
        private static readonly int[] RedRow = { 0, 10, 10, 100, 100, 100, 250, 255 };

        private static Bitmap RedRamp()
        {
            // A 24-bit image keeps each channel value exactly as SetPixel writes it.
            Bitmap bitmap = new Bitmap(8, 4, PixelFormat.Format24bppRgb);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(RedRow[x], 40, 200));
            return bitmap;
        }

        private static long[] RedCounts()
        {
            long[] counts = new long[256];
            // Each column repeats over 4 rows, so every occurrence adds 4: counts[0] = 4,
            // counts[10] = 8, counts[100] = 12, 32 in all.
            foreach (int value in RedRow) counts[value] += 4;
            return counts;
        }

        [Fact]
        public void RedChannelHistogramAndStatisticsMatchThePixels()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                panel.SetBitmap(RedRamp());
                SelectItem(Part<ComboBox>(panel, "ItemList"), "_149912");

                Assert.Equal(RedCounts(), ChartValues(Part<SparkChart>(panel, "ValueSource")));
                // Median, minimum and maximum of the 32 red samples; mean and deviation are shown
                // through a hidden format string.
                Assert.Equal("100", Text(panel, "RowTwoValue"));
                Assert.Equal("0", Text(panel, "RowThreeValue"));
                Assert.Equal("255", Text(panel, "RowFourValue"));

                // The luma of the same pixels (0.299 R + 0.587 G + 0.114 B): 46, 49, 76, 121
                // and 123; half of the 32 samples are reached at 76.
                SelectItem(Part<ComboBox>(panel, "ItemList"), "_174960");
                Assert.Equal("76", Text(panel, "RowTwoValue"));
                Assert.Equal("46", Text(panel, "RowThreeValue"));
                Assert.Equal("123", Text(panel, "RowFourValue"));
            }
        }

        [Fact]
        public void EmptyOrMissingImageLeavesThePanelEmpty()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                panel.SetBitmap(RedRamp());
                panel.SetBitmap(null);
                // A null image clears the readouts to empty strings and the chart's counts to
                // null.
                Assert.Equal(string.Empty, Text(panel, "RowTwoValue"));
                Assert.Equal(string.Empty, Text(panel, "RowFourValue"));
                Assert.Null(ChartValues(Part<SparkChart>(panel, "ValueSource")));
            }
        }

        [Fact]
        public void TheSameImageAfterNoImageIsCountedAgain()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                Bitmap bitmap = RedRamp();
                panel.SetBitmap(bitmap);
                panel.SetBitmap(null);
                // The same Bitmap object, given again after null, must be counted again rather
                // than skipped as unchanged.
                panel.SetBitmap(bitmap);
                SelectItem(Part<ComboBox>(panel, "ItemList"), "_149912");
                Assert.Equal(RedCounts(), ChartValues(Part<SparkChart>(panel, "ValueSource")));
            }
        }

        // Pixels of the chart's plot that are drawn in something other than the background.
        private static int LitPixels(SparkChart chart)
        {
            using (Bitmap image = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(image, new Rectangle(Point.Empty, chart.Size));
                // The background colour is taken two pixels below the top middle, where no bar is
                // expected to reach.
                Color background = image.GetPixel(chart.Width / 2, 2);
                int lit = 0;
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if (image.GetPixel(x, y).ToArgb() != background.ToArgb()) lit++;
                return lit;
            }
        }

        [Fact]
        public void LogModeRaisesTheSmallBins()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                // 40 x 25 = 1000 pixels; the first 10 pixels of the top row are red 200.
                Bitmap bitmap = new Bitmap(40, 25, PixelFormat.Format24bppRgb);
                // 990 pixels of red 20 and ten of red 200: in a linear chart the small bin is
                // about a hundredth of the tall one, on a log scale a third.
                for (int y = 0; y < 25; y++)
                    for (int x = 0; x < 40; x++)
                        bitmap.SetPixel(x, y, Color.FromArgb(y == 0 && x < 10 ? 200 : 20, 0, 0));
                panel.SetBitmap(bitmap);
                SelectItem(Part<ComboBox>(panel, "ItemList"), "_149912");
                SparkChart chart = Part<SparkChart>(panel, "ValueSource");
                int linear = LitPixels(chart);

                // Index 1 turns the log scale on and index 0 turns it off. The lit count must then
                // return exactly to the linear count.
                Part<ComboBox>(panel, "PrimaryButton").SelectedIndex = 1;
                Assert.True(chart.LogScale);
                Assert.True(LitPixels(chart) > linear);

                Part<ComboBox>(panel, "PrimaryButton").SelectedIndex = 0;
                Assert.False(chart.LogScale);
                Assert.Equal(linear, LitPixels(chart));
            }
        }

        [Fact]
        public void HoverShowsTheBinAndADragSumsTheRange()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                panel.SetBitmap(RedRamp());
                SelectItem(Part<ComboBox>(panel, "ItemList"), "_149912");
                SparkChart chart = Part<SparkChart>(panel, "ValueSource");
                // The plot is centred in the client area; +1 steps just inside its left edge, onto
                // bin 0.
                int left = (chart.ClientRectangle.Right - chart.PlotWidth) / 2 + 1;
                int middle = left + chart.PlotWidth / 2;
                int y = chart.PlotHeight / 2;

                // Hovering the first bin: 4 of 32 pixels have red 0.
                Raise(chart, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, left, y, 0));
                Assert.Equal("0", Text(panel, "AltRowOneValue"));
                Assert.Equal("4", Text(panel, "AltRowTwoValue"));

                // Dragging from the first bin to the middle of the chart sums the bins it covers.
                Raise(chart, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, left, y, 0));
                Raise(chart, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, middle, y, 0));
                Raise(chart, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, middle, y, 0));
                // The range readout holds the two bin numbers with a separator between them.
                string[] range = Text(panel, "AltRowOneValue").Split(new[] { "_175694" }, StringSplitOptions.None);
                int from = int.Parse(range[0]), to = int.Parse(range[1]);
                Assert.Equal(0, from);
                // The middle pixel lands on some bin from 101 to 249, depending on the plot width.
                // Bins 0 to 100 hold 4 + 8 + 12 = 24 pixels either way.
                Assert.InRange(to, 101, 249);
                Assert.Equal("24", Text(panel, "AltRowTwoValue"));
            }
        }

        [Fact]
        public void SeriesViewDrawsEveryChannelAndReportsTheHoveredBin()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                panel.SetBitmap(RedRamp());
                panel.ApplySettings(0, 0, 0, 0, "", "", "", 0, true);
                Control series = Part<Control>(panel, "SeriesPanel");
                // The layout gives the series view the height under the readouts.
                Assert.True(series.Height >= 80, "height " + series.Height);

                // Combined, red, green and blue, one framed chart each, top to bottom.
                using (Bitmap image = new Bitmap(series.Width, series.Height))
                {
                    series.DrawToBitmap(image, new Rectangle(Point.Empty, series.Size));
                    // The view is split into four equal slots. slot + slot - 8 is 8 pixels above
                    // the bottom of the second slot, inside the red chart, and x = 3 is its first
                    // bin.
                    int slot = series.ClientSize.Height / 4;
                    Color red = image.GetPixel(3, slot + slot - 8);
                    Assert.True(red.R > red.G && red.R > red.B, "the red channel's first bin is drawn in red: " + red);
                }

                // Hovering the left end of the red chart: bin 0 holds 4 pixels.
                int top = series.ClientSize.Height / 4;
                // Halfway down the second slot, the red chart.
                Raise(series, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 3, top + top / 2, 0));
                Assert.Equal("0", Text(panel, "AltRowOneValue"));
                Assert.Equal("4", Text(panel, "AltRowTwoValue"));
            }
        }

        // An 8 bpp grey 8 x 6 mosaic with red at the top-left of each 2x2 cell: red sites hold
        // 10 and 30 in turn, the greens of red rows 50, the greens of blue rows 70, blue 200.
        private static Bitmap Mosaic()
        {
            Bitmap bitmap = new Bitmap(8, 6, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bitmap.Palette;
            // A grey palette makes each index equal to its grey level.
            for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
            bitmap.Palette = palette;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, 8, 6), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // The buffer is one full stride. Bytes past x = 7 stay zero, and each row copies the
            // whole stride.
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < 6; y++)
            {
                for (int x = 0; x < 8; x++)
                    row[x] = (byte)(y % 2 == 0 ? (x % 2 == 0 ? (x % 4 == 0 ? 10 : 30) : 50) : (x % 2 == 0 ? 70 : 200));
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        [Fact]
        public void BayerSiteStatisticsOfAKnownMosaic()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                ImageStatistics red, green, blue, greenRed, greenBlue;
                // Each site occurs 12 times in 8 x 6. Red holds six 10s and six 30s, giving mean
                // 20 and deviation 10. Green holds 12 × 50 and 12 × 70, giving mean 60. Blue is
                // all 200, giving deviation 0.
                panel.ComputeStatistics(Mosaic(), 0, new Point(0, 0), 8, out red, out green, out blue);
                Assert.Equal(12, red.PixelsCount);
                Assert.Equal(20.0, red.Gray.Mean, 6);
                Assert.Equal(10.0, red.Gray.StdDev, 6);
                Assert.Equal(24, green.PixelsCount);
                Assert.Equal(60.0, green.Gray.Mean, 6);
                Assert.Equal(200.0, blue.Gray.Mean, 6);
                Assert.Equal(0.0, blue.Gray.StdDev, 6);

                // Starting the pattern one column to the right swaps the sites of each row.
                panel.ComputeRegionStatistics(Mosaic(), 0, new Point(1, 0), 0, out red, out greenRed, out greenBlue, out blue);
                Assert.Equal(50.0, red.Gray.Mean, 6);
                Assert.Equal(20.0, greenRed.Gray.Mean, 6);
                Assert.Equal(200.0, greenBlue.Gray.Mean, 6);
                Assert.Equal(70.0, blue.Gray.Mean, 6);

                // The live view of the same mosaic fills the three charts per site.
                panel.ComputeStatistics(Mosaic(), 0, new Point(0, 0), 8);
                long[] redChart = ChartValues(Part<SparkChart>(panel, "ValueSource"));
                Assert.Equal(6, redChart[10]);
                Assert.Equal(6, redChart[30]);
                Assert.Equal(12, redChart.Sum());
                Assert.Equal(12, ChartValues(Part<SparkChart>(panel, "autoHideCheckBox"))[50]);
                Assert.Equal(12, ChartValues(Part<SparkChart>(panel, "autoHideCheckBox"))[70]);
                Assert.Equal(12, ChartValues(Part<SparkChart>(panel, "channelSwatch"))[200]);
                Assert.Equal("10", Text(panel, "RowTwoValue"));
                Assert.Equal("10", Text(panel, "RowThreeValue"));
                Assert.Equal("30", Text(panel, "RowFourValue"));
                Assert.Equal("50", Text(panel, "checkBox"));
                Assert.Equal("200", Text(panel, "groupLabel"));
            }
        }

        [Fact]
        public void RawRegionShowsEverySiteOfTheMosaic()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                // A 12-bit 8 x 6 mosaic, red top-left: red 1000, greens 2000 and 2200, blue 4000.
                ushort[] raw = new ushort[8 * 6];
                for (int y = 0; y < 6; y++)
                    for (int x = 0; x < 8; x++)
                        raw[y * 8 + x] = (ushort)(y % 2 == 0 ? (x % 2 == 0 ? 1000 : 2000) : (x % 2 == 0 ? 2200 : 4000));
                panel.SetPixels(raw, 8, 6, 0, new Rectangle(0, 0, 8, 6), 12);
                ComboBox sites = Part<ComboBox>(panel, "ItemList");
                SparkChart chart = Part<SparkChart>(panel, "ValueSource");

                // Each site's 12 samples fall into one of 256 bins (value / 16).
                SelectItem(sites, "_177360");
                // 1000 / 16 = 62.5, which falls in bin 62. Likewise 4000 goes to bin 250, 2000 to
                // bin 125 and 2200 to bin 137.
                Assert.Equal(12, ChartValues(chart)[62]);
                Assert.Equal("1000", Text(panel, "RowTwoValue"));
                SelectItem(sites, "_177406");
                Assert.Equal(12, ChartValues(chart)[250]);
                Assert.Equal("4000", Text(panel, "RowFourValue"));
                // Both greens together.
                SelectItem(sites, "_177420");
                Assert.Equal(12, ChartValues(chart)[125]);
                Assert.Equal(12, ChartValues(chart)[137]);
                Assert.Equal("2000", Text(panel, "RowThreeValue"));
                Assert.Equal("2200", Text(panel, "RowFourValue"));
            }
        }

        [Fact]
        public void DraggingTheDividerResizesTheCharts()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                // Creating the handle lets layout run before the chart height is read.
                panel.CreateControl();
                // A grey image has one chart, so the chart's height follows the divider rather
                // than the free space.
                panel.SetBitmap(Mosaic());
                SparkChart chart = Part<SparkChart>(panel, "ValueSource");
                Control divider = Part<Control>(panel, "DividerPanel");
                int before = chart.Height;
                try
                {
                    // The divider follows the pointer: 60 pixels down makes the chart 60 taller.
                    Cursor.Position = new Point(100, 100);
                    Raise(divider, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 2, 0));
                    Cursor.Position = new Point(100, 160);
                    Raise(divider, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 62, 0));
                    Raise(divider, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 62, 0));
                    Assert.Equal(before + 60, chart.Height);
                }
                finally
                {
                    // The chart proportion is shared by every panel: the default comes back.
                    panel.ApplySettings(0, 0, 0, 0, "", "", "", 0.5625, false);
                }
            }
        }

        [Fact]
        public void RgbReadoutCyclesItsUnitsOnClick()
        {
            using (HistogramPanel panel = CreatePanel())
            {
                Control table = Part<Control>(panel, "FooterPanel");
                Control first = Part<Control>(panel, "NameLabel");
                // Each click moves the first readout label to the next unit.
                Raise(table, "OnClick", EventArgs.Empty);
                Assert.Equal("_177282", first.Text);
                Raise(table, "OnClick", EventArgs.Empty);
                Assert.Equal("_177292", first.Text);
                Raise(table, "OnClick", EventArgs.Empty);
                Assert.Equal("_177306", first.Text);
            }
        }

        [Fact]
        public void ExportLinkAsksForTheBinLayoutThenWritesTheBins()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            using (HistogramPanel panel = CreatePanel())
            {
                panel.SetBitmap(RedRamp());
                LinkLabel link = Part<LinkLabel>(panel, "errorLabel");
                // The whole text is one link.
                Assert.Equal(new LinkArea(0, link.Text.Length), link.LinkArea);
                bool[] offered = null;
                // The export opens modal dialogs one after another. This timer ticks inside their
                // loops and answers each one, every 100 ms.
                Timer driver = new Timer { Interval = 100 };
                driver.Tick += (s, e) =>
                {
                    // The open forms are copied to an array first, because closing a dialog
                    // changes the list during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
                    {
                        App.Options.OptionsDialog options = form as App.Options.OptionsDialog;
                        if (options != null)
                        {
                            offered = new[] { ((RadioButton)options.OptionOne).Enabled, ((RadioButton)options.OptionTwo).Enabled, ((RadioButton)options.OptionThree).Checked };
                            // Setting DialogResult closes the modal options dialog.
                            options.DialogResult = DialogResult.OK;
                        }
                        else if (form.Text == "_179054")
                        {
                            // The save dialog, listing all files (its file pattern is a hidden
                            // string): a file name is typed and saved.
                            form.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                            ((Button)form.AcceptButton).PerformClick();
                        }
                    }
                };
                driver.Start();
                try
                {
                    // This call returns only once the driver has closed every dialog it opens.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                }
                finally
                {
                    // The timer is stopped even when the export throws, so it cannot tick into
                    // later tests.
                    driver.Stop();
                }
                // A still image offers only the 256-bin layout: a title line, then the red, green
                // and blue counts of each bin.
                Assert.Equal(new[] { false, false, true }, offered);
                string[] lines = File.ReadAllLines(file);
                File.Delete(file);
                // 257 lines = 1 title line + 256 bins.
                Assert.Equal(257, lines.Length);
                Assert.Equal("_179160", lines[0]);
                long[] red = RedCounts();
                for (int bin = 0; bin < 256; bin++)
                    Assert.Equal(red[bin] + "_7648" + (bin == 40 ? 32 : 0) + "_7648" + (bin == 200 ? 32 : 0), lines[bin + 1]);
            }
        }
    }
}

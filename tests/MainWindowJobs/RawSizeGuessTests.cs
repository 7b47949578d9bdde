using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImageFilters2;
using ResolutionPicker;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.MainWindowJobs
{
    [Collection("UI")]
    public class RawSizeGuessTests
    {
        [Fact]
        public void TheStartLabelOffersTheSizesThatFitTheFileAndTakesThePickedOne()
        {
            // A single 8x6 frame of 16-bit samples: 48 pixels, which at 4:3 is 8x6.
            string path = Path.Combine(Path.GetTempPath(), "p16g-guess-" + Guid.NewGuid().ToString("N") + ".raw");
            // 8 * 6 * 2 = 96 bytes: 48 samples of two bytes each.
            File.WriteAllBytes(path, new byte[8 * 6 * 2]);
            try
            {
                using (FilterPanel panel = new FilterPanel(null))
                {
                    panel.State.Make = path;
                    panel.State.RawWidth = 16;
                    panel.Load(false, new[] { path });
                    panel.Show();
                    Control width = Field<Control>(panel, "WidthBox"), height = Field<Control>(panel, "HeightBox");
                    // The typed 100x100 would need 100 * 100 * 2 = 20000 bytes, far more than the
                    // 96 the file holds.
                    width.Text = "100";
                    height.Text = "100";

                    string[] offered = null;
                    // The size dialog is modal and blocks the click below. This timer runs inside
                    // its loop, picks 8x6 and presses OK.
                    Timer picker = new Timer { Interval = 50 };
                    picker.Tick += (s, e) =>
                    {
                        ResolutionDialog dialog = Application.OpenForms.OfType<ResolutionDialog>().FirstOrDefault(f => f.Visible);
                        if (dialog == null) return;
                        picker.Stop();
                        DataGridView grid = Field<DataGridView>(dialog, "modeGrid");
                        DataGridViewRow[] rows = grid.Rows.Cast<DataGridViewRow>().ToArray();
                        // The rows are bound to items whose Width and Height are auto-properties,
                        // read here through their backing fields.
                        offered = rows.Select(r => Field<int>(r.DataBoundItem, "<Width>k__BackingField") + "x" + Field<int>(r.DataBoundItem, "<Height>k__BackingField")).ToArray();
                        // If 8x6 is missing, OK is still pressed so that the click returns; the
                        // asserts on offered then fail.
                        DataGridViewRow fit = rows.FirstOrDefault(r => offered[r.Index] == "8x6");
                        if (fit != null)
                            grid.CurrentCell = fit.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                        Field<Button>(dialog, "okButton").PerformClick();
                    };
                    picker.Start();
                    // The click on HelpLabel starts the guess and returns only after the size
                    // dialog closes.
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel.HelpLabel, new object[] { EventArgs.Empty });
                    picker.Dispose();

                    Assert.NotNull(offered);
                    // The typed size is more than the file holds; of the usual aspects only 4:3 fits it whole.
                    Assert.Equal(new[] { "8x6" }, offered);
                    // The picked size is written back into the boxes that held 100.
                    Assert.Equal("8", width.Text);
                    Assert.Equal("6", height.Text);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

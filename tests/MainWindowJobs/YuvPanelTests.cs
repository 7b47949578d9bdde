using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking5;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.MainWindowJobs
{
    [Collection("UI")]
    public class YuvPanelTests
    {
        private static void Click(Control control)
        {
            // The protected OnClick is raised directly, so the control's Click handlers run
            // without focus or visibility.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void APresetFillsTheLockedMatrixACustomOneIsReadAndSwapTurnsTheSize()
        {
            // One 16x8 NV12 frame: 192 bytes.
            string path = Path.Combine(Path.GetTempPath(), "p16g-" + Guid.NewGuid().ToString("N") + ".yuv");
            // One 16x8 NV12 frame: 128 luma bytes plus 64 chroma bytes.
            File.WriteAllBytes(path, new byte[192]);
            try
            {
                using (var panel = new AnimatedImagePanel(null))
                {
                    panel.Device.FilePath = path;
                    FillYuvPanel(panel, 16, 8);

                    // Preset mode: the second preset is shown in the grid, which cannot be edited.
                    Field<ComboBox>(panel, "countSource").SelectedIndex = 1;
                    // The click on groupBox switches the panel to preset mode and fills the grid
                    // from the preset chosen in countSource.
                    Click(Field<RadioButton>(panel, "groupBox"));
                    TextBox cell02 = Field<TextBox>(panel, "Cell02Text");
                    // Row 0, column 2 of the grid shows this value for the preset at index 1.
                    Assert.Equal("1613", cell02.Text);
                    Assert.False(cell02.Enabled);

                    // Custom mode: the grid is editable and its values are what the setup takes.
                    RadioButton custom = Field<RadioButton>(panel, "captionLabel");
                    // Checked is set before the click, so the click handler already sees custom
                    // mode.
                    custom.Checked = true;
                    Click(custom);
                    Assert.True(cell02.Enabled);
                    cell02.Text = "1500";
                    // LoadSettings reads the grid into ColorMatrix. Only cell 0,2 was retyped; the
                    // others keep the values the preset left.
                    Assert.True(panel.LoadSettings());
                    Assert.True(panel.Device.ManualMatrix);
                    Assert.Equal(1500, panel.Device.ColorMatrix[0, 2]);
                    // Cell 1,1 was not edited, so it still holds the preset's value.
                    Assert.Equal(-192, panel.Device.ColorMatrix[1, 1]);

                    // Swap turns width and height in the boxes and in the setup.
                    Click(Field<Button>(panel, "closeButton"));
                    // Swap writes the new size into Device at once, without another LoadSettings.
                    // commandHost is the width box.
                    Assert.Equal("8", Field<TextBox>(panel, "commandHost").Text);
                    Assert.Equal(8, panel.Device.Width);
                    Assert.Equal(16, panel.Device.Height);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheGuessButtonOffersTheSizesThatFitTheFileAndTakesThePickedOne()
        {
            // One 160x120 NV12 frame (a quarter of 640x480 each way): 28800 bytes.
            string path = Path.Combine(Path.GetTempPath(), "p16g-" + Guid.NewGuid().ToString("N") + ".yuv");
            // 160x120 NV12: 19200 luma bytes plus 9600 chroma bytes = 28800.
            File.WriteAllBytes(path, new byte[28800]);
            try
            {
                using (var panel = new AnimatedImagePanel(null))
                {
                    panel.Device.FilePath = path;
                    Field<ComboBox>(panel, "aspectBox").SelectedIndex = 3;
                    TextBox width = Field<TextBox>(panel, "commandHost"), height = Field<TextBox>(panel, "heightBox");
                    // 100x100 takes 15000 bytes a frame, and 28800 is not a whole number of those,
                    // so the typed size is not offered.
                    width.Text = "100";
                    height.Text = "100";
                    string[] offered = null;
                    // The size dialog is modal. The timer runs inside its loop, reads the offered
                    // sizes, picks 160x120 and presses OK.
                    Timer picker = new Timer { Interval = 50 };
                    picker.Tick += (s, e) =>
                    {
                        var dialog = Application.OpenForms.OfType<ResolutionPicker.ResolutionDialog>().FirstOrDefault(f => f.Visible);
                        if (dialog == null) return;
                        picker.Stop();
                        var grid = (DataGridView)typeof(ResolutionPicker.ResolutionDialog).GetField("modeGrid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                        var rows = grid.Rows.Cast<DataGridViewRow>().ToArray();
                        Func<object, string, object> get = (row, name) => row.GetType().GetProperty(name).GetValue(row);
                        // The bound items' Width and Height are read here through their public
                        // properties.
                        offered = rows.Select(r => get(r.DataBoundItem, "Width") + "x" + get(r.DataBoundItem, "Height")).ToArray();
                        // If 160x120 is missing, OK is still pressed so that the click returns and
                        // the asserts report the failure.
                        var fit = rows.FirstOrDefault(r => offered[r.Index] == "160x120");
                        if (fit != null)
                            grid.CurrentCell = fit.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                        ((Button)typeof(ResolutionPicker.ResolutionDialog).GetField("okButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
                    };
                    picker.Start();
                    // The click on RefreshButton starts the guess and returns only after the size
                    // dialog closes.
                    Click(Field<Button>(panel, "RefreshButton"));
                    picker.Dispose();

                    Assert.NotNull(offered);
                    // Of the typed size and the standard sizes scaled down by 1, 2 and 4, only this one fits.
                    Assert.Equal(new[] { "160x120" }, offered);
                    // The picked size replaces the typed 100x100 in both boxes.
                    Assert.Equal("160", width.Text);
                    Assert.Equal("120", height.Text);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

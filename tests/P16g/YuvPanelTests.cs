using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Docking5;
using Xunit;

namespace Tests.P16g
{
    [Collection("UI")]
    public class YuvPanelTests
    {
        private static T Field<T>(AnimatedImagePanel panel, string name)
        {
            return (T)typeof(AnimatedImagePanel).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(panel);
        }

        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void APresetFillsTheLockedMatrixACustomOneIsReadAndSwapTurnsTheSize()
        {
            // One 16x8 NV12 frame: 192 bytes.
            string path = Path.Combine(Path.GetTempPath(), "p16g-" + Guid.NewGuid().ToString("N") + ".yuv");
            File.WriteAllBytes(path, new byte[192]);
            try
            {
                using (var panel = new AnimatedImagePanel(null))
                {
                    panel.Device.FilePath = path;
                    Field<ComboBox>(panel, "aspectBox").SelectedIndex = 3;
                    Field<TextBox>(panel, "commandHost").Text = "16";
                    Field<TextBox>(panel, "heightBox").Text = "8";

                    // Preset mode: the second preset is shown in the grid, which cannot be edited.
                    Field<ComboBox>(panel, "countSource").SelectedIndex = 1;
                    Click(Field<RadioButton>(panel, "groupBox"));
                    TextBox cell02 = Field<TextBox>(panel, "Cell02Text");
                    Assert.Equal("1613", cell02.Text);
                    Assert.False(cell02.Enabled);

                    // Custom mode: the grid is editable and its values are what the setup takes.
                    RadioButton custom = Field<RadioButton>(panel, "captionLabel");
                    custom.Checked = true;
                    Click(custom);
                    Assert.True(cell02.Enabled);
                    cell02.Text = "1500";
                    Assert.True(panel.LoadSettings());
                    Assert.True(panel.Device.ManualMatrix);
                    Assert.Equal(1500, panel.Device.ColorMatrix[0, 2]);
                    Assert.Equal(-192, panel.Device.ColorMatrix[1, 1]);

                    // Swap turns width and height in the boxes and in the setup.
                    Click(Field<Button>(panel, "closeButton"));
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
    }
}

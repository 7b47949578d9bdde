using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking5;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.Playback
{
    [Collection("UI")]
    public class AnimatedImagePanelTests
    {
        /// <summary>
        /// An index into the format box; these tests rely on the NV12 entry sitting at this
        /// position.
        /// </summary>
        private const int Nv12 = 3;

        private static string WriteFile(int length)
        {
            string path = Path.Combine(Path.GetTempPath(), "p9-" + Guid.NewGuid().ToString("N") + ".yuv");
            // The bytes are all zero; only the file length matters to the setup.
            File.WriteAllBytes(path, new byte[length]);
            return path;
        }

        private static AnimatedImagePanel SetUp(string path, int width, int height)
        {
            var panel = new AnimatedImagePanel(null);
            panel.Device.FilePath = path;
            Field<ComboBox>(panel, "aspectBox").SelectedIndex = Nv12;
            // The width goes into the box named commandHost, the height into heightBox.
            Field<TextBox>(panel, "commandHost").Text = width.ToString();
            Field<TextBox>(panel, "heightBox").Text = height.ToString();
            return panel;
        }

        [Fact]
        public void ThreeFrameNv12FileIsTakenAsThreeWholeFrames()
        {
            // 16x8 NV12 is 192 bytes a frame.
            using (var panel = SetUp(WriteFile(3 * 192), 16, 8))
            {
                Assert.True(panel.LoadSettings());
                Assert.Equal(192L, AnimatedImagePanel.ComputeLength(panel.Device));
                // Three whole frames, nothing left over: the setup switches to multi-frame mode and passes.
                Assert.Equal(1, panel.Device.Mode);
                Assert.True(AnimatedImagePanel.ValidateSpec(panel.Device, null, true, out _));
            }
            // Ten bytes left over: the file is no longer whole frames, and the setup is refused with a
            // message (closed here as the user would).
            using (var panel = SetUp(WriteFile(3 * 192 + 10), 16, 8))
            using (var closer = new Timer { Interval = 50 })
            {
                // The refusal shows a modal message. This timer ticks on the UI thread during that
                // message's loop and closes every visible form but the panel, so LoadSettings can
                // return.
                closer.Tick += (s, e) =>
                {
                    foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f != panel && f.Visible).ToArray())
                        message.Close();
                };
                closer.Start();
                Assert.False(panel.LoadSettings());
            }
        }

        [Fact]
        public void TypingAWidthSetsTheHeightThatFitsTheFile()
        {
            // One 32x8 NV12 frame: 384 bytes.
            string path = WriteFile(384);
            using (var panel = new AnimatedImagePanel(null))
            {
                panel.Device.FilePath = path;
                Field<ComboBox>(panel, "aspectBox").SelectedIndex = Nv12;
                Field<TextBox>(panel, "commandHost").Text = "32";
                // Setting the width text alone fills in the height.
                Assert.Equal("8", Field<TextBox>(panel, "heightBox").Text);
                Assert.Equal(32, panel.Device.Width);
                Assert.Equal(8, panel.Device.Height);
            }
        }
    }
}

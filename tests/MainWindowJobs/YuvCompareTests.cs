using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking4;
using App.Docking5;
using Xunit;
using Kit = Tests.MainWindow.MainWindowKit;

namespace Tests.MainWindowJobs
{
    [Collection("UI")]
    public class YuvCompareTests
    {
        /// <summary>The YUV panel's setup of a file of three 16x8 NV12 frames of one grey level.</summary>
        private static AnimatedImagePanel.DeviceState Setup(string path, byte luma)
        {
            byte[] frame = new byte[192];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = i < 128 ? luma : (byte)128;
            File.WriteAllBytes(path, frame.Concat(frame).Concat(frame).ToArray());
            using (var panel = new AnimatedImagePanel(null))
            {
                panel.Device.FilePath = path;
                Kit.FillYuvPanel(panel, 16, 8);
                Assert.True(panel.LoadSettings());
                return panel.Device;
            }
        }

        [Fact]
        public void TwoYuvSetupsCompareSideBySideAndPlayAndScreenshotAskTheLicence()
        {
            var messages = new List<string>();
            MainForm main = Kit.Open(messages);
            string dark = Path.Combine(Path.GetTempPath(), "p16g-dark-" + Guid.NewGuid().ToString("N") + ".yuv");
            string light = Path.Combine(Path.GetTempPath(), "p16g-light-" + Guid.NewGuid().ToString("N") + ".yuv");
            try
            {
                // As the main window makes it for two documents of the YUV panel.
                var viewer = new ImageViewer2.ImageViewerForm(Setup(dark, 60), Setup(light, 200), main, null, null, null, null, null, null);
                viewer.Show();
                Kit.Pump();
                Color left = Tests.CompareWindows.ViewerTestKit.PaintedCentre(Kit.Field<Control>(viewer, "LeftPlaceholder"));
                Color right = Tests.CompareWindows.ViewerTestKit.PaintedCentre(Kit.Field<Control>(viewer, "RightPlaceholder"));
                // Neutral chroma: each side shows its file's grey.
                Assert.Equal(Color.FromArgb(60, 60, 60).ToArgb(), left.ToArgb());
                Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), right.ToArgb());

                // Space starts the play, which asks the licence first: refused, the view stays still.
                int before = messages.Count;
                Kit.Call(viewer, "ProcessCmdKey", new Message(), Keys.Space);
                Kit.Pump();
                Assert.Equal(before + 1, messages.Count);
                Assert.True(Kit.Field<bool>(viewer, "IsLocked"));
                // So does the screenshot button, before its file dialog.
                Kit.Field<ToolStripItem>(viewer, "buttonHandle").PerformClick();
                Kit.Pump();
                Assert.Equal(before + 2, messages.Count);
                viewer.Close();
            }
            finally
            {
                Kit.Close(main);
                File.Delete(dark);
                File.Delete(light);
            }
        }
    }
}

using System;
using System.Drawing;
using System.IO;
using App.Docking5;
using App.Rendering;
using App.Ui2;
using Bayer.Demosaicing;
using ImageChannels;
using Metrics;
using Xunit;

namespace Tests.ImageSources
{
    /// <summary>
    /// Each figure below is worked by hand from the frame above. A change to how a statistic is
    /// computed shows up here as a mismatch.
    /// </summary>
    public class ChannelStatisticsTests
    {
        // 4x4 8-bit RGGB frame: red sites 10, 20, 30, 40; green-red 100; green-blue 200; blue 0, 0, 255, 255.
        private static readonly ushort[] Frame =
        {
            10, 100, 20, 100,
            200, 0, 200, 0,
            30, 100, 40, 100,
            200, 255, 200, 255,
        };

        [Fact]
        public void CfaSiteStatisticsOfAKnownFrame()
        {
            // The arguments are a 4x4 frame at 8 bits. An empty rectangle selects the whole frame,
            // as the FullImage check below confirms.
            ColorPanel panel = BayerDemosaic.Demosaic(Frame, 4, 4, 8, 0, Rectangle.Empty);
            ImageDescriptor descriptor = panel.Model;
            Assert.Equal(gg.ImageOptions.FullImage, descriptor.GetSourceInfo());
            Assert.Equal(16, descriptor.GetLength());
            Assert.Equal(5, descriptor.Channels.Count);

            LatencyStats red = panel.Red;
            Assert.Equal(4, red.GetTotal());
            Assert.Equal(10, red.Min);
            Assert.Equal(40, red.Max);
            Assert.Equal(25d, red.Mean, 6);
            // Red deviations from 25 are -15, -5, 5 and 15. Their squares sum to 500, and 500 / 4
            // = 125, so this is the population deviation, divided by n and not n - 1.
            Assert.Equal(Math.Sqrt(125d), red.StdDev, 6);
            // With four values the expected median is 20, the lower middle value, not the average
            // 25 of the two middle values.
            Assert.Equal(20, red.Median);
            Assert.Equal(100d, panel.GetGreen().Mean, 6);
            Assert.Equal(200d, panel.GetYellow().Mean, 6);
            // The blue mean is (0 + 0 + 255 + 255) / 4 = 127.5.
            Assert.Equal(127.5, panel.Blue.Mean, 6);
            // Clipped counts: two blue samples at 0 and two at the top level.
            Assert.Equal(2, panel.Blue.GetSlowTotal());
            Assert.Equal(2, panel.Blue.GetFastTotal());
            // Both green sites together.
            Assert.Equal(8, panel.GetPurple().GetTotal());
            // The combined green mean is (4 * 100 + 4 * 200) / 8 = 150.
            Assert.Equal(150d, panel.GetPurple().Mean, 6);

            // A region covers only its own cell.
            panel = BayerDemosaic.Demosaic(Frame, 4, 4, 8, 0, new Rectangle(2, 2, 2, 2));
            // The rectangle (2, 2, 2, 2) holds one RGGB cell. Its red site (2, 2) is 40 and its
            // blue site (3, 3) is 255.
            Assert.Equal(gg.ImageOptions.Region, panel.Model.GetSourceInfo());
            Assert.Equal(1, panel.Red.GetTotal());
            Assert.Equal(40, panel.Red.Min);
            Assert.Equal(255, panel.Blue.Max);
        }

        [Fact]
        public void YuvChannelStatisticsOfAFileFrame()
        {
            string path = Path.Combine(Path.GetTempPath(), "p4-stats-" + Guid.NewGuid().ToString("N") + ".nv12");
            // 2x2 NV12: lumas 10, 20, 30, 40 and one U/V pair 100, 200.
            File.WriteAllBytes(path, new byte[] { 10, 20, 30, 40, 100, 200 });
            try
            {
                AnimatedImagePanel.DeviceState state = new AnimatedImagePanel.DeviceState { FilePath = path, Mode = 1, Format = 3, Width = 2, Height = 2 };
                // The frame gives one channel each for Y, U and V. The luma mean is (10 + 20 + 30
                // + 40) / 4 = 25.
                ImageDescriptor descriptor = ChannelImageFactory.CreateImage(state, 0, Rectangle.Empty, gg.ImageOptions.None);
                Assert.Equal(3, descriptor.Channels.Count);
                Assert.Equal(25d, descriptor.Channels[0].Mean, 6);
                Assert.Equal(10, descriptor.Channels[0].Min);
                Assert.Equal(40, descriptor.Channels[0].Max);
                Assert.Equal(100d, descriptor.Channels[1].Mean, 6);
                Assert.Equal(200d, descriptor.Channels[2].Mean, 6);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

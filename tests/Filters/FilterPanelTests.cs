using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ImageFilters2;
using Xunit;

namespace Tests.Filters
{
    [Collection("UI")]
    public class FilterPanelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, deleted
        /// with its contents in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p8-raw-" + Guid.NewGuid().ToString("N"));

        public FilterPanelTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>A 16-bit little-endian RGGB mosaic: red 40960, green 20480, blue 10240.</summary>
        private string WriteFlatBayer(int width, int height, int frames)
        {
            string path = Path.Combine(folder, "flat.raw");
            // Two bytes per sample.
            byte[] data = new byte[width * height * 2 * frames];
            for (int frame = 0; frame < frames; frame++)
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        // RGGB: even row and even column red, odd row and odd column blue, the
                        // rest green.
                        int value = y % 2 == 0 ? (x % 2 == 0 ? 40960 : 20480) : (x % 2 == 0 ? 20480 : 10240);
                        // For example frame 0, y 1, x 2, width 8: ((0 + 1) x 8 + 2) x 2 = byte 20.
                        int offset = ((frame * height + y) * width + x) * 2;
                        // Low byte first, then the high byte.
                        data[offset] = (byte)value;
                        data[offset + 1] = (byte)(value >> 8);
                    }
            File.WriteAllBytes(path, data);
            return path;
        }

        private static FilterPanel OpenRaw(string path, int width, int height)
        {
            FilterPanel panel = new FilterPanel(null);
            panel.State.Make = path;
            panel.State.Model = "test";
            panel.State.RawHeight = width;
            panel.State.TopMargin = height;
            panel.State.RawWidth = 16;
            panel.State.ColorCount = 0;
            FilterPanel.InitializeRange(ref panel.State, 16);
            panel.RefreshDisplay2();
            panel.Load(false, new[] { path });
            return panel;
        }

        [Fact]
        public void ConfirmedRawDecodesToTheFlatColours()
        {
            string path = WriteFlatBayer(8, 6, 1);
            using (FilterPanel panel = OpenRaw(path, 8, 6))
            {
                panel.Show();
                panel.PreviewControl.PerformClick();
                // The preview button confirms the panel with OK.
                Assert.Equal(DialogResult.OK, panel.DialogResult);
                Assert.Equal(16, panel.State.RawWidth);
                // The one-frame file leaves Contrast at 0; the three-frame file below sets it to
                // 1.
                Assert.Equal(0, panel.State.Contrast);

                Assert.Equal(0, FilterPanel.RunPipeline(panel, panel.State));
                Bitmap colour = panel.OverlayBitmap;
                Assert.Equal(new Size(8, 6), colour.Size);
                // Each 16-bit value divided by 256: 40960 -> 160, 20480 -> 80, 10240 -> 40.
                Assert.Equal(Color.FromArgb(160, 80, 40).ToArgb(), colour.GetPixel(3, 2).ToArgb());
                Assert.Equal(40960, ((ushort[])panel.Output)[0]);
                // Output holds the raw samples: index 9 is row 1, column 1 of an 8-wide frame, a
                // blue site.
                Assert.Equal(10240, ((ushort[])panel.Output)[9]);
            }
        }

        [Fact]
        public void DcbAndVngPathDecodesTheFlatColours()
        {
            string path = WriteFlatBayer(16, 12, 1);
            using (FilterPanel panel = OpenRaw(path, 16, 12))
            {
                panel.State.Exif = ei.DemosaicMode.DcbVng;
                Assert.Equal(0, FilterPanel.RunPipeline(panel, panel.State));
                Color centre = panel.OverlayBitmap.GetPixel(8, 6);
                // Plus or minus 2 around 160, 80, 40, read at the centre, away from the borders of
                // the 16 x 12 frame.
                Assert.InRange(centre.R, 158, 162);
                Assert.InRange(centre.G, 78, 82);
                Assert.InRange(centre.B, 38, 42);
            }
        }

        [Fact]
        public void FrameDecodesWithoutTheNativeRenderer()
        {
            ushort[] frame = new ushort[8 * 6];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (ushort)((i / 8) % 2 == 0 ? (i % 2 == 0 ? 40960 : 20480) : (i % 2 == 0 ? 20480 : 10240));
            using (FilterPanel panel = new FilterPanel(null))
            {
                FilterPanel.DecodeRequest request = panel.State;
                request.RawHeight = 8;
                request.TopMargin = 6;
                request.RawWidth = 16;
                FilterPanel.InitializeRange(ref request, 16);
                Imaging3.BitmapConverter.BitmapResult result;
                string error;
                // The decoder's error text becomes the failure message.
                Assert.True(panel.TryDecodeFrame(request, frame, out result, out error), error);
                Assert.Equal(Color.FromArgb(160, 80, 40).ToArgb(), panel.OverlayBitmap.GetPixel(3, 2).ToArgb());
            }
        }

        [Fact]
        public void SourceIsASingleImageOrASequence()
        {
            string path = WriteFlatBayer(8, 6, 3);
            using (FilterPanel panel = OpenRaw(path, 8, 6))
            {
                Assert.True(panel.TryValidateSource(false));
                Assert.Equal(1, panel.State.Contrast);
                // The 288-byte file (3 x 8 x 6 x 2) is no whole number of 8 x 5 x 2 = 80-byte
                // frames, so the source is refused.
                panel.State.TopMargin = 5;
                Assert.False(panel.TryValidateSource(false));
            }
        }

        [Fact]
        public void ExportedPlanesReadBack()
        {
            // Two planes side by side in every row: the first counts up, the second down.
            string path = Path.Combine(folder, "planes.raw");
            // 2 rows x 8 samples x 2 bytes.
            byte[] data = new byte[2 * 8 * 2];
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 8; col++)
                {
                    // First plane 0..3 then 4..7; second plane 1000..997 then 996..993.
                    int value = col < 4 ? row * 4 + col : 1000 - (row * 4 + col - 4);
                    data[(row * 8 + col) * 2] = (byte)value;
                    data[(row * 8 + col) * 2 + 1] = (byte)(value >> 8);
                }
            File.WriteAllBytes(path, data);
            using (FilterPanel panel = new FilterPanel(null))
            {
                panel.State.Make = path;
                FilterPanel.DecodeRequest request = panel.State;
                request.RawHeight = 4;
                request.TopMargin = 2;
                request.Orientation = 2;
                request.IsoSpeed = 0;
                request.FocalLength = 1;
                string[] files = panel.ExportImageFiles(request);

                Assert.Equal(2, files.Length);
                byte[] first = File.ReadAllBytes(files[0]);
                byte[] second = File.ReadAllBytes(files[1]);
                // 2 x 4 samples x 2 bytes.
                Assert.Equal(16, first.Length);
                // Bytes 10 and 11 are sample 5, row 1 column 1: 4 + 1 = 5 in the first plane, 1000
                // - 5 = 995 in the second.
                Assert.Equal(5, first[10] | first[11] << 8);
                Assert.Equal(995, second[10] | second[11] << 8);
            }
        }

        [Fact]
        public void ThreePlanesReadBackWhenTheFirstIsNotTheFirstRun()
        {
            // Three 2x2 planes side by side in every row: run r holds r * 100 + row * 2 + col.
            string path = Path.Combine(folder, "three.raw");
            byte[] data = new byte[2 * 6 * 2];
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 6; col++)
                {
                    // Run col / 2, column col % 2 within the run: row 1, col 4 gives 200 + 2 + 0 =
                    // 202.
                    int value = col / 2 * 100 + row * 2 + col % 2;
                    data[(row * 6 + col) * 2] = (byte)value;
                    data[(row * 6 + col) * 2 + 1] = (byte)(value >> 8);
                }
            File.WriteAllBytes(path, data);
            using (FilterPanel panel = new FilterPanel(null))
            using (Timer closer = new Timer { Interval = 50 })
            {
                // A failed export reports itself in a message, closed here as the user would.
                closer.Tick += (s, e) =>
                {
                    // Copied before closing, because closing a form changes OpenForms and
                    // enumerating a changed collection throws.
                    foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f != panel && f.Visible).ToArray())
                        message.Close();
                };
                closer.Start();
                panel.State.Make = path;
                FilterPanel.DecodeRequest request = panel.State;
                request.RawHeight = 2;
                request.TopMargin = 2;
                request.Orientation = 3;
                request.IsoSpeed = 2;
                request.FocalLength = 0;
                request.ApertureCode = 1;
                string[] files = panel.ExportImageFiles(request);

                Assert.NotNull(files);
                byte[] first = File.ReadAllBytes(files[0]);
                // Run 2's four samples, 200..203, each low byte first: the export starts at the
                // third run.
                Assert.Equal(new byte[] { 200, 0, 201, 0, 202, 0, 203, 0 }, first);
            }
        }
    }
}

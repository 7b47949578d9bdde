using System;
using System.Drawing;
using System.IO;
using hu;
using ImageFilters2;
using Imaging2;
using Loading;
using Rendering4;
using Rendering5;
using Xunit;

namespace Tests.ImageSources
{
    public class RawBayerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p4-raw-" + Guid.NewGuid().ToString("N"));

        public RawBayerTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        // The profile fields as ImageHeader reads them: RawHeight is the width, TopMargin the
        // height, RawWidth the bit depth, Pattern the storage format, CropX the header offset,
        // ColorCount the Bayer layout; RawImage and CurveTable hold the black and white levels.
        private static FilterPanel.DecodeRequest Request(int width, int height, int bits, FilterPanel.BayerPattern format, RenderMode mode)
        {
            ushort white = (ushort)((1 << bits) - 1);
            return new FilterPanel.DecodeRequest
            {
                RawHeight = width, TopMargin = height, RawWidth = bits, Pattern = format, Profile = mode,
                RawImage = new ushort[4], CurveTable = new[] { white, white, white, white }
            };
        }

        private Bitmap Decode(byte[] file, FilterPanel.DecodeRequest request)
        {
            string path = Path.Combine(folder, "frame.raw");
            File.WriteAllBytes(path, file);
            Assert.True(ResultFactory.TryBuildArray(new[] { path }, request, MatchMode.singleFrame, out FrameSource source, out string error), error);
            using (FrameDecoder decoder = new FrameDecoder(source, request))
            {
                Assert.Equal(request.RawHeight, decoder.Width);
                Assert.True(decoder.TryGetFrame(0, out Bitmap bitmap, out error), error);
                return bitmap;
            }
        }

        private static int[] Rgb(Bitmap bitmap, int x, int y)
        {
            Color c = bitmap.GetPixel(x, y);
            return new[] { (int)c.R, c.G, c.B };
        }

        [Fact]
        public void EightBitMosaicLightsEachSiteInItsColour()
        {
            // 2x2 RGGB cell: R 200, G 100 / G 50, B 250.
            using (Bitmap bitmap = Decode(new byte[] { 200, 100, 50, 250 }, Request(2, 2, 8, FilterPanel.BayerPattern.Mono8, RenderMode.Mosaic)))
            {
                Assert.Equal(new[] { 200, 0, 0 }, Rgb(bitmap, 0, 0));
                Assert.Equal(new[] { 0, 100, 0 }, Rgb(bitmap, 1, 0));
                Assert.Equal(new[] { 0, 50, 0 }, Rgb(bitmap, 0, 1));
                Assert.Equal(new[] { 0, 0, 250 }, Rgb(bitmap, 1, 1));
            }
        }

        [Fact]
        public void ColourProfileDemosaicsWithoutTheNativeProcessor()
        {
            // The native processor is absent, so the managed 3x3 demosaic gives the colours: each
            // site keeps its own value and averages the other two from its clamped neighbourhood.
            FilterPanel.DecodeRequest request = Request(2, 2, 8, FilterPanel.BayerPattern.Mono8, RenderMode.Color);
            request.Exif = ei.DemosaicMode.HighQuality;
            using (Bitmap bitmap = Decode(new byte[] { 200, 100, 50, 250 }, request))
            {
                Assert.Equal(new[] { 200, 75, 250 }, Rgb(bitmap, 0, 0));
                Assert.Equal(new[] { 200, 100, 250 }, Rgb(bitmap, 1, 0));
                Assert.Equal(new[] { 200, 50, 250 }, Rgb(bitmap, 0, 1));
                Assert.Equal(new[] { 200, 75, 250 }, Rgb(bitmap, 1, 1));
            }
        }

        [Fact]
        public void PackedTwelveBitGreyScalesByTheLevels()
        {
            // 12-bit samples 0x321, 0x654 / 0xFFF, 0x000 packed low bits first, three bytes a pair.
            byte[] file = { 0x21, 0x43, 0x65, 0xFF, 0x0F, 0x00 };
            FilterPanel.DecodeRequest request = Request(2, 2, 12, FilterPanel.BayerPattern.Packed12, RenderMode.Grayscale);
            using (Bitmap bitmap = Decode(file, request))
            {
                // (801 * 255 + 2047) / 4095 = 50, (1620 * 255 + 2047) / 4095 = 101.
                Assert.Equal(new[] { 50, 50, 50 }, Rgb(bitmap, 0, 0));
                Assert.Equal(new[] { 101, 101, 101 }, Rgb(bitmap, 1, 0));
                Assert.Equal(new[] { 255, 255, 255 }, Rgb(bitmap, 0, 1));
                Assert.Equal(new[] { 0, 0, 0 }, Rgb(bitmap, 1, 1));
            }
        }
    }
}

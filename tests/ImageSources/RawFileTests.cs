using System;
using System.IO;
using App.Reporting2;
using ImageFilters2;
using Imaging7;
using Imaging8;
using PixelDecoding;
using Rendering5;
using Xunit;

namespace Tests.ImageSources
{
    public class RawFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p4-rawfile-" + Guid.NewGuid().ToString("N"));

        public RawFileTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        // The profile fields as ImageHeader reads them: RawHeight is the width, TopMargin the
        // height, RawWidth the bit depth, Pattern the storage format, LeftMargin the stride and
        // CropX the header offset.
        private static FilterPanel.DecodeRequest Request(int width, int height, int bits, FilterPanel.BayerPattern format)
        {
            return new FilterPanel.DecodeRequest { RawHeight = width, TopMargin = height, RawWidth = bits, Pattern = format };
        }

        private string Write(byte[] bytes)
        {
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".raw");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void PackedTwelveBitFileAfterItsHeaderGivesItsSamples()
        {
            // A 2-byte file header, then 12-bit samples 0x321, 0x654 / 0xFFF, 0x000 packed low bits first.
            FilterPanel.DecodeRequest request = Request(2, 2, 12, FilterPanel.BayerPattern.Packed12);
            request.CropX = 2;
            Assert.True(ImageHeader.TryCreate(request, MatchMode.singleFrame, out ImageHeader header, out string error), error);
            Assert.Equal(3, header.Stride);
            using (ImageFileReader reader = new ImageFileReader(new[] { Write(new byte[] { 9, 9, 0x21, 0x43, 0x65, 0xFF, 0x0F, 0x00 }) }, header))
            {
                Assert.Equal(1, reader.FrameCount);
                Assert.True(reader.TryReadFrame(0, out ImageBuffer frame, out error), error);
                Assert.Equal(hp.ImageKind.Raw, frame.Kind);
                Assert.True(PixelDecoder.TryDecode(frame, out ushort[] samples, out error), error);
                Assert.Equal(new ushort[] { 0x321, 0x654, 0xFFF, 0 }, samples);
            }
        }

        [Fact]
        public void WrongSizesAndTruncatedFilesAreRefused()
        {
            ImageHeader header;
            string error;
            // More than 32 bits a sample, and an explicit stride shorter than the packed row.
            Assert.False(ImageHeader.TryCreate(Request(2, 2, 40, FilterPanel.BayerPattern.Mono8), MatchMode.singleFrame, out header, out error));
            FilterPanel.DecodeRequest narrow = Request(4, 2, 12, FilterPanel.BayerPattern.Packed12);
            narrow.LeftMargin = 5;
            Assert.False(ImageHeader.TryCreate(narrow, MatchMode.singleFrame, out header, out error));

            // A file shorter than one frame, and a single-frame file with bytes left over.
            Assert.True(ImageHeader.TryCreate(Request(2, 2, 8, FilterPanel.BayerPattern.Mono8), MatchMode.singleFrame, out header, out error), error);
            Assert.Throws<InvalidOperationException>(() => new ImageFileReader(new[] { Write(new byte[3]) }, header));
            Assert.Throws<InvalidOperationException>(() => new ImageFileReader(new[] { Write(new byte[5]) }, header));

            // Frames packed in one file are read one by one; an index past them fails.
            Assert.True(ImageHeader.TryCreate(Request(2, 2, 8, FilterPanel.BayerPattern.Mono8), MatchMode.packedFrames, out header, out error), error);
            using (ImageFileReader reader = new ImageFileReader(new[] { Write(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }) }, header))
            {
                Assert.Equal(2, reader.FrameCount);
                Assert.True(reader.TryReadFrame(1, out ImageBuffer frame, out error), error);
                Assert.Equal(new byte[] { 5, 6, 7, 8 }, frame.GetPixelData());
                Assert.False(reader.TryReadFrame(2, out frame, out error));
            }
        }
    }
}

using System;
using System.IO;
using App.Docking5;
using App.Reporting2;
using Decoding2;
using Reading2;
using Resolution;
using Xunit;

namespace Tests.RawAndYuvJobs
{
    /// <summary>
    /// Without the UI collection, tests here may run alongside others; each instance writes into
    /// its own folder.
    /// </summary>
    public class YuvFileListTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p16f-yuv-" + Guid.NewGuid().ToString("N"));

        public YuvFileListTests() { Directory.CreateDirectory(folder); }

        /// <summary>
        /// The recursive delete also removes the files the test wrote.
        /// </summary>
        public void Dispose() { Directory.Delete(folder, true); }

        private string Write(string name, params byte[] data)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void AListOfOneFrameFilesIsReadAsTheirFramesAndAFileOfAnotherSizeIsRefused()
        {
            // Mode 2 takes the file list: one 2x2 NV12 frame (6 bytes) a file.
            AnimatedImagePanel.DeviceState state = new AnimatedImagePanel.DeviceState
            {
                Mode = 2, Format = 3, Width = 2, Height = 2, ColorMatrix = new int[3, 3],
                FileNames = new[] { Write("a.nv12", 1, 2, 3, 4, 5, 6), Write("b.nv12", 10, 20, 30, 40, 50, 60) }
            };
            // The error is passed as the assertion message, so a failure shows why.
            Assert.True(SourceResolver.TryResolveSource(state, out ImageDecoder decoder, out string error), error);
            Assert.IsType<ArraySources.ArrayFrameSource>(decoder);
            using (FrameReader reader = new FrameReader(decoder, state))
            {
                Assert.Equal(2, reader.FrameCount);
                // Frame 1 is the second file, returned byte for byte.
                Assert.True(reader.TryReadFrame(1, out ImageBuffer frame, out error), error);
                Assert.Equal(new byte[] { 10, 20, 30, 40, 50, 60 }, frame.GetPixelData());
            }

            // Three bytes is half of a 2x2 frame: the list is refused, with no decoder and a
            // non-empty error.
            state.FileNames = new[] { state.FileNames[0], Write("c.nv12", 1, 2, 3) };
            Assert.False(SourceResolver.TryResolveSource(state, out decoder, out error));
            Assert.Null(decoder);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}

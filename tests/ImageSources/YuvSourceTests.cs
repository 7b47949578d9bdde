using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Docking5;
using App.Imaging4;
using App.Reporting2;
using Decoding2;
using Imaging9;
using Reading2;
using Resolution;
using Xunit;

namespace Tests.ImageSources
{
    /// <summary>
    /// Each test gets its own temp folder, deleted in Dispose.
    /// </summary>
    public class YuvSourceTests : IDisposable
    {
        /// <summary>
        /// This is the same matrix as the conversion test, so the same colours are expected.
        /// </summary>
        private static readonly int[,] Matrix = { { 1024, 0, 1436 }, { 1024, -352, -731 }, { 1024, 1815, 0 } };
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p4-yuv-" + Guid.NewGuid().ToString("N"));

        public YuvSourceTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        private static AnimatedImagePanel.DeviceState Nv12State(string path)
        {
            return new AnimatedImagePanel.DeviceState { FilePath = path, Mode = 1, Format = 3, Width = 2, Height = 2, ColorMatrix = Matrix };
        }

        [Fact]
        public void Nv12FileFramesReadAndConvert()
        {
            // Two 2x2 NV12 frames: four lumas and one U/V pair each.
            string path = Path.Combine(folder, "two.nv12");
            // The file is 12 bytes, two frames of 4 + 2 bytes.
            File.WriteAllBytes(path, new byte[] { 10, 20, 30, 40, 128, 128, 100, 50, 200, 150, 128, 160 });
            AnimatedImagePanel.DeviceState state = Nv12State(path);

            Assert.True(SourceResolver.TryResolveSource(state, out ImageDecoder decoder, out string error), error);
            using (FrameReader reader = new FrameReader(decoder, state))
            {
                Assert.Equal(2, reader.FrameCount);
                // 6 = 4 lumas + one U/V pair.
                Assert.Equal(6, reader.GetBufferSize());
                Assert.True(reader.TryReadFrame(1, out ImageBuffer frame, out error), error);
                Assert.Equal(hp.ImageKind.Frame, frame.Kind);
                // Frame 1 starts at byte 6.
                Assert.Equal(new byte[] { 100, 50, 200, 150, 128, 160 }, frame.GetPixelData());

                IntPtr input = Marshal.AllocHGlobal(6);
                IntPtr output = IntPtr.Zero;
                try
                {
                    Marshal.Copy(frame.GetPixelData(), 0, input, 6);
                    // The stride 6 is the 2-pixel BGR output row, 3 bytes a pixel.
                    YuvConverter.DecodeRowsBackward(input, state.ColorMatrix, 2, 2, 6, ref output);
                    byte[] bgr = new byte[12];
                    Marshal.Copy(output, bgr, 0, 12);
                    Assert.Equal(new byte[] { 100, 77, 145, 50, 27, 95, 200, 177, 245, 150, 127, 195 }, bgr);
                }
                finally
                {
                    Marshal.FreeHGlobal(input);
                    Marshal.FreeHGlobal(output);
                }
            }
        }

        [Fact]
        public void FileOfPartFramesOrMissingIsRefused()
        {
            string ragged = Path.Combine(folder, "ragged.nv12");
            // 13 bytes is not a whole number of 6-byte frames, so the file is refused.
            File.WriteAllBytes(ragged, new byte[13]);
            Assert.False(SourceResolver.TryResolveSource(Nv12State(ragged), out ImageDecoder decoder, out string error));
            Assert.Null(decoder);
            Assert.False(string.IsNullOrEmpty(error));

            // A missing file is refused as well. Only the null decoder is checked.
            Assert.False(SourceResolver.TryResolveSource(Nv12State(Path.Combine(folder, "none.nv12")), out decoder, out error));
            Assert.Null(decoder);
        }
    }
}

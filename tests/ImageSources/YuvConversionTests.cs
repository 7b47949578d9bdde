using System;
using System.Runtime.InteropServices;
using App.Imaging4;
using Xunit;

namespace Tests.ImageSources
{
    public class YuvConversionTests
    {
        // The YUV panel's first preset: full-range BT.601, fixed point scaled by 1024.
        private static readonly int[,] Matrix = { { 1024, 0, 1436 }, { 1024, -352, -731 }, { 1024, 1815, 0 } };

        private delegate void Converter(IntPtr source, object matrix, int width, int height, int stride, ref IntPtr output);

        private static byte[] Convert(Converter converter, byte[] frame, int width, int height)
        {
            int stride = width * 3;
            IntPtr input = Marshal.AllocHGlobal(frame.Length);
            IntPtr output = IntPtr.Zero;
            try
            {
                Marshal.Copy(frame, 0, input, frame.Length);
                converter(input, Matrix, width, height, stride, ref output);
                byte[] bgr = new byte[stride * height];
                Marshal.Copy(output, bgr, 0, bgr.Length);
                return bgr;
            }
            finally
            {
                Marshal.FreeHGlobal(input);
                if (output != IntPtr.Zero) Marshal.FreeHGlobal(output);
            }
        }

        [Fact]
        public void Nv12FrameGivesTheMatrixColours()
        {
            // 2x2 NV12 (format 3): four lumas, then one U/V pair for the whole 2x2 block.
            byte[] frame = { 100, 50, 200, 150, 128, 160 };
            byte[] bgr = Convert(YuvConverter.DecodeRowsBackward, frame, 2, 2);
            // Y 100, V +32: R = (102400 + 1436*32 + 512) >> 10 = 145, G = (102400 - 731*32 + 512) >> 10 = 77, B = 100.
            Assert.Equal(new byte[] { 100, 77, 145, 50, 27, 95, 200, 177, 245, 150, 127, 195 }, bgr);
        }

        [Fact]
        public void PackedFramesFollowTheirByteOrder()
        {
            // 2x1 YUYV (format 5): Y0 U Y1 V; UYVY (format 7) holds the same pixels as U Y0 V Y1.
            byte[] expected = { 100, 77, 145, 50, 27, 95 };
            Assert.Equal(expected, Convert(YuvConverter.DecodeYuvBlock, new byte[] { 100, 128, 50, 160 }, 2, 1));
            Assert.Equal(expected, Convert(YuvConverter.DecodeYuvBlockReversed, new byte[] { 128, 100, 160, 50 }, 2, 1));
            // Luma only (format 0): grey.
            Assert.Equal(new byte[] { 100, 100, 100, 50, 50, 50 }, Convert(YuvConverter.ConvertMixedBufferToBgr, new byte[] { 100, 50 }, 2, 1));
        }
    }
}

using System;
using System.Drawing;
using App.Imaging2;
using App.Reporting2;
using ImageDecoders;
using Xunit;

namespace Tests.ImageSources
{
    public class RgbAndBitmapSourceTests
    {
        private static ImageBuffer RgbFrame(string format, bool planar, byte[] data, int width, int height)
        {
            ImageBuffer frame = new ImageBuffer();
            frame.Kind = hp.ImageKind.Encoded;
            frame.Width = width;
            frame.Height = height;
            frame.BitDepth = 8;
            frame.Planar = planar;
            frame.SetComment(format);
            frame.SetPixelData(data);
            return frame;
        }

        [Fact]
        public void RgbFrameDecodesInItsChannelOrderAfterItsChecks()
        {
            // The channel orders are named by hidden strings; the frame names one by its placeholder
            // (three channels, read in order as red, green, blue).
            Assert.True(RawImageImporter.TryReadBitmap(RgbFrame("_171408", false, new byte[] { 10, 20, 30, 40, 50, 60 }, 2, 1), out Bitmap bitmap, out string error));
            using (bitmap)
            {
                Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.FromArgb(40, 50, 60).ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
            }
            // A format name that is none of them ends in the unsupported-format message.
            Assert.False(RawImageImporter.TryReadBitmap(RgbFrame("_1", false, new byte[6], 2, 1), out bitmap, out error));
            Assert.Null(bitmap);
            Assert.Equal(Resources2.ResourceStrings.GetString(258786) + "_1", error);

            // A frame of another kind, or without pixels, fails before the format is read.
            ImageBuffer raw = RgbFrame("_171408", false, new byte[6], 2, 1);
            raw.Kind = hp.ImageKind.Raw;
            Assert.False(RawImageImporter.TryReadBitmap(raw, out bitmap, out error));
            Assert.Equal(Resources2.ResourceStrings.GetString(258512), error);
            Assert.False(RawImageImporter.TryReadBitmap(RgbFrame("_171408", false, null, 2, 1), out bitmap, out error));
            Assert.Equal(Resources2.ResourceStrings.GetString(258570), error);
        }

        [Fact]
        public void BitmapSourceGivesCopiesAndNeedsTheNativeProcessorToDraw()
        {
            using (Bitmap picture = new Bitmap(3, 2))
            {
                picture.SetPixel(2, 1, Color.FromArgb(10, 20, 30));
                using (BitmapFrameSource source = new BitmapFrameSource(picture, "pic"))
                {
                    Assert.Equal("pic", source.GetName());
                    Assert.Equal(1, source.FrameCount);
                    Assert.True(source.TryGetFrame(5, out Bitmap frame, out string error));
                    using (frame)
                    {
                        Assert.NotSame(picture, frame);
                        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), frame.GetPixel(2, 1).ToArgb());
                    }
                    // Drawing onto a window surface is the native processor's work; without it the
                    // draw fails with the loader's message.
                    Assert.False(source.TryDrawFrame(0, new IntPtr(1), 3, 2, new RectangleF(0, 0, 3, 2), false, 0u, 0u, null, null, out error));
                    Assert.False(string.IsNullOrEmpty(error));
                }
            }
        }
    }
}

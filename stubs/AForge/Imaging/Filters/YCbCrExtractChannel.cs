// Stand-in for AForge.NET's AForge.Imaging.Filters.YCbCrExtractChannel: the luma or a chroma plane of a
// 24/32 bpp image as an 8 bpp grayscale image (full-range BT.601 YCbCr; chroma is centred on 128).
using System;

namespace AForge.Imaging.Filters
{
    public class YCbCrExtractChannel : ColorToGrayFilter
    {
        private readonly short channel;

        public YCbCrExtractChannel(short channel)
        {
            if (channel != YCbCr.YIndex && channel != YCbCr.CbIndex && channel != YCbCr.CrIndex)
                throw new ArgumentException("Invalid YCbCr channel: " + channel);
            this.channel = channel;
        }

        protected override byte ToGray(byte red, byte green, byte blue)
        {
            if (channel == YCbCr.YIndex)
                return ClampToByte(0.299 * red + 0.587 * green + 0.114 * blue);
            if (channel == YCbCr.CbIndex)
                return ClampToByte(128 - 0.168736 * red - 0.331264 * green + 0.5 * blue);
            return ClampToByte(128 + 0.5 * red - 0.418688 * green - 0.081312 * blue);
        }
    }
}

// Stand-in for AForge.NET's AForge.Imaging.Filters.ExtractChannel: one colour channel of a 24/32 bpp
// image as an 8 bpp grayscale image. Channel indices as the program passes them: RGB.R, RGB.G, RGB.B.
using System;

namespace AForge.Imaging.Filters
{
    public class ExtractChannel : ColorToGrayFilter
    {
        private readonly short channel;

        public ExtractChannel(short channel)
        {
            if (channel != RGB.R && channel != RGB.G && channel != RGB.B)
                throw new ArgumentException("Invalid RGB channel: " + channel);
            this.channel = channel;
        }

        protected override byte ToGray(byte red, byte green, byte blue)
        {
            return channel == RGB.R ? red : channel == RGB.G ? green : blue;
        }
    }
}

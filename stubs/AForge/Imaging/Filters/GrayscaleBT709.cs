// Stand-in for AForge.NET's AForge.Imaging.Filters.GrayscaleBT709: colour to 8 bpp grayscale with the
// ITU-R BT.709 luma weights.
namespace AForge.Imaging.Filters
{
    public class GrayscaleBT709 : ColorToGrayFilter
    {
        protected override byte ToGray(byte red, byte green, byte blue)
        {
            return ClampToByte(0.2126 * red + 0.7152 * green + 0.0722 * blue);
        }
    }
}

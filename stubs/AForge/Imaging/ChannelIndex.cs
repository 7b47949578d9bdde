// Stand-in for AForge.NET's channel constants AForge.Imaging.RGB and AForge.Imaging.YCbCr.
// The indices are the ones the program's callers pass to ExtractChannel and YCbCrExtractChannel
// (red 0, green 1, blue 2; luma 0, blue chroma 1, red chroma 2).
namespace AForge.Imaging
{
    public static class RGB
    {
        public const short R = 0;
        public const short G = 1;
        public const short B = 2;
    }

    public static class YCbCr
    {
        public const short YIndex = 0;
        public const short CbIndex = 1;
        public const short CrIndex = 2;
    }
}

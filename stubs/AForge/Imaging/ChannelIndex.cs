// Stand-in for AForge.NET's channel constants AForge.Imaging.RGB and AForge.Imaging.YCbCr.
// The indices that ExtractChannel and YCbCrExtractChannel take, as the library numbers them: the
// byte order of a pixel (blue 0, green 1, red 2; luma 0, blue chroma 1, red chroma 2).
namespace AForge.Imaging
{
    public static class RGB
    {
        public const short R = 2;
        public const short G = 1;
        public const short B = 0;
    }

    public static class YCbCr
    {
        public const short YIndex = 0;
        public const short CbIndex = 1;
        public const short CrIndex = 2;
    }
}

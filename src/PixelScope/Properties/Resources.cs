using System.Drawing;
using System.Globalization;

namespace PixelScope.Properties
{
    /// <summary>
    /// The images that the program loads from its resources. The art itself is not part of the
    /// sources, so every image is a blank (transparent) placeholder of the size the toolbar uses.
    /// </summary>
    internal static class Resources
    {
        private static readonly PlaceholderResourceManager manager = new PlaceholderResourceManager();

        internal static System.Resources.ResourceManager ResourceManager => manager;

        internal static Bitmap ResourceOne() => Blank();
        internal static Bitmap ResourceTwo() => Blank();
        internal static Bitmap ResourceThree() => Blank();
        internal static Bitmap ResourceFour() => Blank();
        internal static Bitmap ResourceFive() => Blank();
        internal static Bitmap ResourceSix() => Blank();
        internal static Bitmap ResourceSeven() => Blank();
        internal static Bitmap ResourceEight() => Blank();
        internal static Bitmap ResourceNine() => Blank();
        internal static Bitmap adri() => Blank();
        internal static Bitmap adrr() => Blank();

        private static Bitmap Blank() => new Bitmap(16, 16);

        /// <summary>Answers every image name with a blank placeholder.</summary>
        private sealed class PlaceholderResourceManager : System.Resources.ResourceManager
        {
            public override object GetObject(string name) => Blank();

            public override object GetObject(string name, CultureInfo culture) => Blank();
        }
    }
}

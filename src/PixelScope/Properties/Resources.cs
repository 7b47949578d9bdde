using System.Drawing;
using System.Resources;

namespace PixelScope.Properties
{
    /// <summary>
    /// The program's own resources (the pictures its dialogs and windows show), read from
    /// Resources.resx beside this file. The images are not among these sources, so the named
    /// images below are blank (transparent) placeholders of the size the tool strips use.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("PixelScope.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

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
    }
}

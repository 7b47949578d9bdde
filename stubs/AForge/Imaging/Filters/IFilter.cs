// Stand-in for AForge.NET's AForge.Imaging.Filters.IFilter: a filter that makes a new image from a
// source image, with the Apply overloads the program calls and implements (am.FilterDialog.ResizeFilter).
using System.Drawing;
using System.Drawing.Imaging;

namespace AForge.Imaging.Filters
{
    public interface IFilter
    {
        Bitmap Apply(Bitmap image);
        Bitmap Apply(BitmapData imageData);
        UnmanagedImage Apply(UnmanagedImage image);
        void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage);
    }
}

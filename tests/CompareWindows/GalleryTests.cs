using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ad;
using App.Gallery;
using Xunit;

namespace Tests.CompareWindows
{
    public class GalleryTests
    {
        /// <summary>
        /// The message boxes ask the gallery for their icon by the dialog kind's name; a picture
        /// file added under that name is decoded back from its stored text. (The built-in pictures
        /// and their names are hidden strings, so under the stand-in no kind finds one.)
        /// </summary>
        [Fact]
        public void AnIconAddedUnderADialogKindIsFoundForThatKind()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (Bitmap icon = new Bitmap(3, 2))
            {
                icon.SetPixel(2, 1, Color.Red);
                icon.Save(file, ImageFormat.Png);
            }
            try
            {
                ImageGallery gallery = new ImageGallery();
                Assert.Null(gallery.FindImageByKey(DialogKind.Warning));
                Assert.False(gallery.AddImageFile("Warning", file + ".missing"));
                Assert.True(gallery.AddImageFile("Warning", file));
                using (Bitmap found = (Bitmap)gallery.FindImageByKey(DialogKind.Warning))
                {
                    Assert.Equal(new Size(3, 2), found.Size);
                    Assert.Equal(Color.Red.ToArgb(), found.GetPixel(2, 1).ToArgb());
                }
                Assert.Null(gallery.FindImageByKey(DialogKind.Error));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

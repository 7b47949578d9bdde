using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using AForge.Imaging.Filters;
using am;
using ImageCropper;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.Filters
{
    [Collection("UI")]
    public class ResizeAndCropTests
    {
        /// <summary>Pixel (x, y) is red 40 * x, green 60 * y.</summary>
        private static Bitmap Gradient(int width, int height)
        {
            // Color.FromArgb throws above 255, so width stays at most 7 and height at most 5.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(40 * x, 60 * y, 0));
            return bitmap;
        }

        /// <summary>Sets the pixel size and the method of the shown dialog and presses OK.</summary>
        private static void Confirm(FilterDialog dialog, int width, int height, int method)
        {
            Field<NumericUpDown>(dialog, "nudPartCustomX").Value = width;
            Field<NumericUpDown>(dialog, "nudPartCustomY").Value = height;
            Field<ComboBox>(dialog, "cbMethod").SelectedIndex = method;
            // Method index 0 and 1 are the ones this class uses for nearest and bilinear.
            Field<Button>(dialog, "btnOk").PerformClick();
        }

        [Fact]
        public void ResizeByNearestAndBilinear()
        {
            using (Bitmap source = Gradient(4, 2))
            {
                using (FilterDialog dialog = new FilterDialog())
                {
                    dialog.ImageSize = source.Size;
                    dialog.Show();
                    Confirm(dialog, 2, 1, 0);
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    using (Bitmap result = dialog.Filter.Apply(source))
                    {
                        // Nearest samples the source at the centres of the new pixels: x 1 and 3, y 1.
                        Assert.Equal(new Size(2, 1), result.Size);
                        Assert.Equal(Color.FromArgb(40, 60, 0).ToArgb(), result.GetPixel(0, 0).ToArgb());
                        Assert.Equal(Color.FromArgb(120, 60, 0).ToArgb(), result.GetPixel(1, 0).ToArgb());
                    }
                }
                using (FilterDialog dialog = new FilterDialog())
                {
                    dialog.ImageSize = source.Size;
                    dialog.Show();
                    Confirm(dialog, 2, 1, 1);
                    using (Bitmap result = dialog.Filter.Apply(source))
                    {
                        // The triangle, stretched by the scale 2, weighs columns 0, 1, 2 as 3:3:1
                        // (29 red) and both rows equally (30 green).
                        Assert.Equal(Color.FromArgb(29, 30, 0).ToArgb(), result.GetPixel(0, 0).ToArgb());
                    }
                }
            }
        }

        [Fact]
        public void ResizePastTheAreaLimitIsRefused()
        {
            using (FilterDialog dialog = new FilterDialog())
            {
                dialog.ImageSize = new Size(100, 100);
                dialog.Show();
                // The size is refused with a message, which is closed here.
                bool messageShown = false;
                // Stopped after the first form it closes, so only the refusal message is closed.
                Timer closer = new Timer { Interval = 50 };
                closer.Tick += (s, e) =>
                {
                    foreach (Form other in Application.OpenForms)
                    {
                        if (other == dialog || !other.Visible) continue;
                        messageShown = true;
                        closer.Stop();
                        other.Close();
                        return;
                    }
                };
                closer.Start();
                // 65536 x 65536 = 4,294,967,296 pixels; a NumericUpDown throws when Value exceeds
                // Maximum, so the fields must accept 65536.
                Confirm(dialog, 65536, 65536, 0);
                closer.Stop();
                Assert.True(messageShown);
                // Refused, the dialog keeps no filter and does not end with OK.
                Assert.Null(dialog.Filter);
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void CropThroughTheDialog()
        {
            using (CropDialog dialog = new CropDialog())
            using (Bitmap source = Gradient(6, 4))
            {
                dialog.UpdateSourceBounds(source.Size, new Rectangle(1, 1, 3, 2), true);
                dialog.CommitCropRegion();
                Assert.Equal(new Rectangle(1, 1, 3, 2), dialog.CropRegion);
                using (Bitmap result = new Crop(dialog.CropRegion).Apply(source))
                {
                    Assert.Equal(new Size(3, 2), result.Size);
                    // Result (0, 0) is source (1, 1): 40, 60.
                    Assert.Equal(Color.FromArgb(40, 60, 0).ToArgb(), result.GetPixel(0, 0).ToArgb());
                    // Result (2, 1) is source (3, 2): 120, 120.
                    Assert.Equal(Color.FromArgb(120, 120, 0).ToArgb(), result.GetPixel(2, 1).ToArgb());
                }

                // A region reaching past the image is cut at its edges.
                dialog.UpdateSourceBounds(source.Size, new Rectangle(4, 3, 10, 10), true);
                dialog.CommitCropRegion();
                // In a 6 x 4 image, from (4, 3) only 6 - 4 = 2 columns and 4 - 3 = 1 row remain.
                Assert.Equal(new Rectangle(4, 3, 2, 1), dialog.CropRegion);
            }
        }
    }
}

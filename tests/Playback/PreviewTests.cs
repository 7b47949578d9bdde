using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using ImageViewer3;
using Xunit;

namespace Tests.Playback
{
    [Collection("UI")]
    public class PreviewTests
    {
        [Fact]
        public void ThePreviewFramesTheRegionTheDocumentShows()
        {
            var bitmap = new Bitmap(400, 200);
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.Clear(Color.Gray);
            // The main window as the launcher makes it once the licence check passes; a document
            // and the preview pane as it makes them (CreateDocument, EnsureSecondaryView, BindPreview).
            var main = new MainForm(new string[0]);
            Tests.MainWindow.MainWindowKit.AnswerModals(main, new System.Collections.Generic.List<string>());
            var document = new ImageDockContent(bitmap, main, main);
            try
            {
                // A 120x60 view at 1:1, moved 150 across and 60 down.
                document.ClientSize = new Size(120, 60);
                PreviewDockContent preview = main.GetMainMenuSource();
                preview.SetActivePane(document);
                document.ScrollBy(150, 60);
                Application.DoEvents();

                RectangleF region = document.GetVisibleArea();
                Assert.Equal(new PointF(150, 60), region.Location);
                var canvas = (Control)typeof(PreviewDockContent).GetField("activeElement", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(preview);
                using (var shot = new Bitmap(canvas.Width, canvas.Height))
                {
                    canvas.DrawToBitmap(shot, new Rectangle(Point.Empty, canvas.Size));
                    // The thumbnail is the image fitted and centred; the frame is the region at that scale.
                    float scale = Math.Min(canvas.Width / 400f, canvas.Height / 200f);
                    int left = (canvas.Width - (int)(400 * scale)) / 2 + (int)Math.Round(region.X * scale);
                    int top = (canvas.Height - (int)(200 * scale)) / 2 + (int)Math.Round(region.Y * scale);
                    int right = left + (int)Math.Round(region.Width * scale) - 1;
                    Color accent = Color.FromArgb(225, 42, 42);
                    Assert.Equal(accent.ToArgb(), shot.GetPixel(left, top).ToArgb());
                    Assert.Equal(accent.ToArgb(), shot.GetPixel(right, top + 5).ToArgb());
                    // Inside the frame and where the view began, the thumbnail shows the image.
                    Assert.NotEqual(accent.ToArgb(), shot.GetPixel(left + 8, top + 8).ToArgb());
                    Assert.NotEqual(accent.ToArgb(), shot.GetPixel(1, 1).ToArgb());
                }
            }
            finally
            {
                document.Dispose();
                main.Dispose();
            }
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using DockingEvents;
using fa;
using Hosting;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Tests.DocumentPanes
{
    /// <summary>
    /// The image document as the main window opens it: created with the main window as its host
    /// and shown in the main window's dock panel.
    /// </summary>
    [Collection("UI")]
    public class ImageDocumentTests : Tests.MainWindowPanes.MainWindowTest
    {
        private MainForm main => Main;

        private ImageDockContent Open(Bitmap bitmap)
        {
            ImageDockContent document = new ImageDockContent(bitmap, (IDockHost)main, main);
            document.Show((DockPanel)main.dockPanel, DockState.Document);
            main.PreviewContent = document;
            Application.DoEvents();
            return document;
        }

        /// <summary>
        /// A bitmap whose every pixel has its own colour: red is x, green is y.
        /// </summary>
        private static Bitmap Pattern(int width, int height)
        {
            // No alpha channel, so ToArgb comparisons see full alpha; channels wrap at 256, so
            // only points below 256 are told apart.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(x % 256, y % 256, (x + y) % 256));
            return bitmap;
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            // Finds the protected handler by name and argument type on Control and invokes it as
            // if the event had arrived, then pumps messages.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args });
            Application.DoEvents();
        }

        private static void Mouse(Control control, string method, int x, int y)
        {
            // Left button, one click, no wheel delta.
            Raise(control, method, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void ZoomStepsThroughTheLevelsAndFitScalesTheImageIntoTheView()
        {
            ImageDockContent document = Open(Pattern(40, 30));
            Assert.Equal(1f, document.GetScale());

            // The levels run 2/3, 1, 1.5, 2: ArrangeAll steps up, Layout steps down, ArrangeDocked
            // goes back to 1.
            document.HandleChange(ActionKind.ArrangeAll);
            Assert.Equal(1.5f, document.Scale);
            document.HandleChange(ActionKind.Layout);
            document.HandleChange(ActionKind.Layout);
            // Compared to 4 decimals, as 2/3 is inexact in float.
            Assert.Equal(2f / 3f, document.Scale, 4);
            document.HandleChange(ActionKind.ArrangeDocked);
            Assert.Equal(1f, document.Scale);

            document.HandleChange(ActionKind.FitToViewport);
            Size client = document.ClientSize;
            // Fit takes the smaller ratio so the whole image shows: a 400 x 240 client gives
            // min(10, 8) = 8.
            Assert.Equal(Math.Min(client.Width / 40f, client.Height / 30f), document.Scale, 3);
        }

        [Fact]
        public void WhileThePreviewIsLockedZoomingTheActiveDocumentZoomsTheOthers()
        {
            ImageDockContent first = Open(Pattern(40, 30));
            ImageDockContent second = Open(Pattern(40, 30));
            // The active document is whichever one the dock panel reports, not necessarily the
            // last opened.
            ImageDockContent document = (ImageDockContent)((DockPanel)main.dockPanel).ActiveDocument;
            ImageDockContent other = document == first ? second : first;

            document.HandleChange(ActionKind.ArrangeAll);
            Assert.Equal(1f, other.Scale);

            // Locked, each document steps one level from its own scale: 1.5 to 2 here, 1 to 1.5
            // for the other.
            main.IsPreviewLocked = true;
            document.HandleChange(ActionKind.ArrangeAll);
            Assert.Equal(2f, document.Scale);
            Assert.Equal(1.5f, other.Scale);
        }

        [Fact]
        public void TheWheelZoomsAboutTheMousePoint()
        {
            ImageDockContent document = Open(Pattern(1200, 1000));
            PositionEventArgs reported = null;
            document.AddStateChanged((sender, e) => reported = e);

            // A delta of 120 is one notch up and zooms in a level; -120 zooms out again.
            Raise(document, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 100, 80, 120));
            Assert.Equal(1.5f, document.Scale);
            // The image pixel that was under the mouse is still under it.
            Mouse(document, "OnMouseMove", 100, 80);
            Assert.Equal(new Point(100, 80), reported.Location);

            Raise(document, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 100, 80, -120));
            Assert.Equal(1f, document.Scale);
        }

        [Fact]
        public void DraggingPansTheViewWithinTheImage()
        {
            ImageDockContent document = Open(Pattern(1200, 1000));
            PositionEventArgs reported = null;
            document.AddStateChanged((sender, e) => reported = e);

            // Dragging by (-50, -40) moves the view so that view point (0, 0) shows image pixel
            // (50, 40).
            Mouse(document, "OnMouseDown", 300, 300);
            Mouse(document, "OnMouseMove", 250, 260);
            Mouse(document, "OnMouseUp", 250, 260);
            Mouse(document, "OnMouseMove", 0, 0);
            Assert.Equal(new Point(50, 40), reported.Location);

            // Dragging past the top left corner stops at the image's edge.
            Mouse(document, "OnMouseDown", 10, 10);
            Mouse(document, "OnMouseMove", 400, 400);
            Mouse(document, "OnMouseUp", 400, 400);
            Mouse(document, "OnMouseMove", 0, 0);
            Assert.Equal(new Point(0, 0), reported.Location);
        }

        [Fact]
        public void PaintingDrawsTheScaledImageCentredOnTheBackground()
        {
            Bitmap source = Pattern(10, 8);
            ImageDockContent document = Open(source);
            document.HandleChange(ActionKind.ArrangeAll);
            document.HandleChange(ActionKind.ArrangeAll);
            Assert.Equal(2f, document.Scale);

            Size client = document.ClientSize;
            using (Bitmap canvas = new Bitmap(client.Width, client.Height))
            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                Raise(document, "OnPaint", new PaintEventArgs(graphics, new Rectangle(Point.Empty, client)));
                // At scale 2 the 10 x 8 image covers 20 x 16, centred with integer halving.
                int left = (client.Width - 20) / 2;
                int top = (client.Height - 16) / 2;
                // Canvas offset (7, 9) halves to image (3, 4); (18, 14) is the last pixel (9, 7);
                // 3 left of the image is background.
                Assert.Equal(source.GetPixel(3, 4).ToArgb(), canvas.GetPixel(left + 7, top + 9).ToArgb());
                Assert.Equal(source.GetPixel(9, 7).ToArgb(), canvas.GetPixel(left + 18, top + 14).ToArgb());
                Assert.Equal(document.BackColor.ToArgb(), canvas.GetPixel(left - 3, top + 2).ToArgb());
            }
        }

        [Fact]
        public void RotationMapsAViewPointToTheRotatedPixel()
        {
            ImageDockContent document = Open(Pattern(4, 3));
            Point cell;

            document.RotateClockwise();
            // Turned a quarter clockwise, the 4 x 3 image shows as 3 x 4 and its top left view
            // pixel is the image's bottom left one.
            Assert.True(document.TryGetCell(new Point(0, 0), out cell));
            Assert.Equal(new Point(0, 2), cell);
            // A view point (vx, vy) maps to image (vy, 2 - vx), so (2, 3) gives (3, 0); view x 3
            // lies past the 3 wide view.
            Assert.True(document.TryGetCell(new Point(2, 3), out cell));
            Assert.Equal(new Point(3, 0), cell);
            Assert.False(document.TryGetCell(new Point(3, 0), out cell));

            // Rotate180 adds to the quarter turn, so the view's top left is now the image's top
            // right.
            document.Rotate180();
            Assert.True(document.TryGetCell(new Point(0, 0), out cell));
            Assert.Equal(new Point(3, 0), cell);

            // After the reset, flipping mirrors x only: 3 - 0 = 3.
            document.ResetTransform();
            document.FlipHorizontally();
            Assert.True(document.TryGetCell(new Point(0, 1), out cell));
            Assert.Equal(new Point(3, 1), cell);
        }

        [Fact]
        public void ADrawnSelectionIsCroppedAndCtrlShiftCCropsTheImageToIt()
        {
            // Larger than the view, so the view shows the image from its top left corner at scale 1
            // and a view point is the image point.
            Bitmap source = Pattern(1200, 1000);
            // A separate copy keeps reference pixels whatever the document does with source.
            Bitmap expected = (Bitmap)source.Clone();
            ImageDockContent document = Open(source);
            // Activate turns on drawing selections.
            document.HandleChange(ActionKind.Activate);
            Assert.True(document.CropEnabled);

            Mouse(document, "OnMouseDown", 10, 20);
            Mouse(document, "OnMouseMove", 25, 31);
            Mouse(document, "OnMouseUp", 25, 31);

            Bitmap crop = document.RenderedBitmap();
            // Inclusive corners: 25 - 10 + 1 = 16 wide, 31 - 20 + 1 = 12 high.
            Assert.Equal(new Size(16, 12), crop.Size);
            Assert.Equal(expected.GetPixel(10, 20).ToArgb(), crop.GetPixel(0, 0).ToArgb());
            Assert.Equal(expected.GetPixel(25, 31).ToArgb(), crop.GetPixel(15, 11).ToArgb());

            Raise(document, "OnKeyDown", new KeyEventArgs(Keys.C | Keys.Control | Keys.Shift));
            Assert.Equal(new Size(16, 12), document.Image.Size);
            // Pixel (7, 5) of the cropped image is source (17, 25); cropping also ends selection
            // mode.
            Assert.Equal(expected.GetPixel(17, 25).ToArgb(), ((Bitmap)document.Image).GetPixel(7, 5).ToArgb());
            Assert.False(document.CropEnabled);
        }

        [Fact]
        public void CtrlDDeletesTheCurrentSelectionAndCtrlShiftDClearsThemAll()
        {
            ImageDockContent document = Open(Pattern(1200, 1000));
            document.HandleChange(ActionKind.Activate);
            foreach (int x in new[] { 10, 100, 200 })
            {
                Mouse(document, "OnMouseDown", x, 20);
                Mouse(document, "OnMouseMove", x + 30, 50);
                Mouse(document, "OnMouseUp", x + 30, 50);
            }
            // The document changes this same list in place, so later counts are read from it.
            System.Collections.ArrayList selections = (System.Collections.ArrayList)document.ActiveTool;
            Assert.Equal(3, selections.Count);

            // Ctrl+D removes the last drawn selection; index 1 is then the one at x 100, 31 x 31
            // from inclusive corners.
            Raise(document, "OnKeyDown", new KeyEventArgs(Keys.D | Keys.Control));
            Assert.Equal(2, selections.Count);
            Assert.Equal(new Rectangle(100, 20, 31, 31), Layout2.SpatialNode.GetNodeBounds(selections[1]));
            // A crop is rendered while any selection remains and is null once all are cleared.
            Assert.NotNull(document.RenderedBitmap());

            Raise(document, "OnKeyDown", new KeyEventArgs(Keys.D | Keys.Control | Keys.Shift));
            Assert.Empty(selections);
            Assert.Null(document.RenderedBitmap());
        }

        [Fact]
        public void TheCropDialogCropsTheImageToTheChosenPixels()
        {
            Bitmap source = Pattern(1200, 1000);
            Bitmap expected = (Bitmap)source.Clone();
            ImageDockContent document = Open(source);
            document.HandleChange(ActionKind.Activate);
            Mouse(document, "OnMouseDown", 10, 20);
            Mouse(document, "OnMouseMove", 49, 39);
            Mouse(document, "OnMouseUp", 49, 39);

            // Ctrl+Shift+R offers the current selection in the crop dialog.
            WithDialog<ImageCropper.CropDialog>(dialog =>
            {
                // The drag from (10, 20) to (49, 39) gives a 40 x 20 selection.
                Assert.Equal(40m, Field<NumericUpDown>(dialog, "nudWidth").Value);
                Field<RadioButton>(dialog, "rdoPixels").Checked = true;
                Field<Button>(dialog, "btnOk").PerformClick();
            }, () => Raise(document, "OnKeyDown", new KeyEventArgs(Keys.R | Keys.Control | Keys.Shift)));

            Assert.Equal(new Size(40, 20), document.Image.Size);
            // Pixel (2, 1) of the result is source (12, 21).
            Assert.Equal(expected.GetPixel(12, 21).ToArgb(), ((Bitmap)document.Image).GetPixel(2, 1).ToArgb());
        }

        [Fact]
        public void TheResizeDialogScalesTheImage()
        {
            ImageDockContent document = Open(Pattern(40, 30));

            WithDialog<am.FilterDialog>(dialog =>
            {
                Field<NumericUpDown>(dialog, "nudPartCustomX").Value = 20;
                Field<NumericUpDown>(dialog, "nudPartCustomY").Value = 15;
                Field<ComboBox>(dialog, "cbMethod").SelectedIndex = 0;
                Field<Button>(dialog, "btnOk").PerformClick();
            }, () => document.HandleChange(ActionKind.FilterDialog));

            // Read from the newest image document, where the resized image is expected.
            Assert.Equal(new Size(20, 15), ((DockPanel)main.dockPanel).Documents.OfType<ImageDockContent>().Last().Image.Size);
        }

        [Fact]
        public void AClickWithoutDraggingMakesNoSelection()
        {
            ImageDockContent document = Open(Pattern(1200, 1000));
            document.HandleChange(ActionKind.Activate);

            // Down and up at one point make no selection and leave the crop area empty.
            Mouse(document, "OnMouseDown", 10, 20);
            Mouse(document, "OnMouseUp", 10, 20);

            Assert.Null(document.RenderedBitmap());
            Assert.Equal(Rectangle.Empty, document.CropArea);
        }

        [Fact]
        public void GrayscaleLeavesGreyPixels()
        {
            ImageDockContent document = Open(Pattern(20, 10));

            document.HandleChange(ActionKind.Grayscale);

            // The grey image replaces the shown one, or opens as the newest document.
            Bitmap grey = (Bitmap)((DockPanel)main.dockPanel).Documents.OfType<ImageDockContent>().Last().Image;
            Assert.Equal(new Size(20, 10), grey.Size);
            // Every third column of row 7 has equal channels.
            for (int x = 0; x < 20; x += 3)
            {
                Color pixel = grey.GetPixel(x, 7);
                Assert.Equal(pixel.R, pixel.G);
                Assert.Equal(pixel.G, pixel.B);
            }
            // The grey image still varies, so it is not one flat colour.
            Assert.NotEqual(grey.GetPixel(0, 0), grey.GetPixel(19, 9));
        }

        [Fact]
        public void TheReadoutReportsThePixelUnderTheMouseAndItsColour()
        {
            Bitmap source = Pattern(1200, 1000);
            Color expected = source.GetPixel(37, 52);
            ImageDockContent document = Open(source);
            PositionEventArgs reported = null;
            document.AddStateChanged((sender, e) => reported = e);

            // At scale 1 on a large image, a view point is the image point.
            Mouse(document, "OnMouseMove", 37, 52);

            Assert.Equal(new Point(37, 52), reported.Location);
            Color color;
            Assert.True(document.TryGetPixelColor2(reported.Location, out color));
            Assert.Equal(expected.ToArgb(), color.ToArgb());
        }

        [Fact]
        public void RightLeftAndSpaceStepAndPlayTheFramesOfASequence()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Three luma-only frames of 8 x 4 whose luma is 10, 100 and 200.
                using (FileStream file = File.Create(path))
                    foreach (byte luma in new byte[] { 10, 100, 200 })
                        for (int i = 0; i < 8 * 4; i++)
                            file.WriteByte(luma);
                // The 8 x 4 size matches the frames written above: 32 bytes each.
                ImageDockContent document = Open(new Bitmap(8, 4, PixelFormat.Format24bppRgb));
                // The frame setup of the main window's YUV panel, for this file.
                App.Docking5.AnimatedImagePanel.DeviceState state = main.GetDockTheme().Device;
                state.FilePath = path;
                state.Format = 0;
                state.Width = 8;
                state.Height = 4;
                state.FrameRate = 50;
                document.Metrics = state;
                document.IsActive(true);
                // Frames are numbered 1 to 3 and wrap: Right from 3 goes to 1, Left from 1 goes to
                // 3.
                document.FrameLimit = 3;
                document.ItemCount = 1;

                Key(document, Keys.Right);
                Assert.Equal(2, document.CurrentIndex);
                int second = ((Bitmap)document.Image).GetPixel(3, 2).R;
                Key(document, Keys.Right);
                Key(document, Keys.Right);
                Assert.Equal(1, document.CurrentIndex);
                int first = ((Bitmap)document.Image).GetPixel(3, 2).R;
                Key(document, Keys.Left);
                Assert.Equal(3, document.CurrentIndex);
                int third = ((Bitmap)document.Image).GetPixel(3, 2).R;
                // Each frame shows its own, brighter luma.
                Assert.True(first < second && second < third, first + " " + second + " " + third);

                Key(document, Keys.Space);
                Assert.True(document.IsActive2());
                // Space starts playback; at 50 frames a second the index should leave 3 well
                // within the 2 s wait.
                DateTime end = DateTime.Now.AddSeconds(2);
                while (document.CurrentIndex == 3 && DateTime.Now < end)
                    Application.DoEvents();
                Key(document, Keys.Space);
                Assert.False(document.IsActive2());
                // Playback moved at least one frame before the second Space stopped it.
                Assert.NotEqual(3, document.CurrentIndex);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static void Key(Control control, Keys key)
        {
            Message message = new Message();
            object[] args = { message, key };
            // ProcessCmdKey is protected, so it is invoked through reflection.
            typeof(ImageDockContent).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
            Application.DoEvents();
        }

        [Fact]
        public void AnImageFileOpensAsADocumentAndAnUnreadableOneIsRefused()
        {
            // A folder of its own, removed with its contents in finally.
            string folder = Path.Combine(Path.GetTempPath(), "p5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string path = Path.Combine(folder, "picture.png");
                using (Bitmap bitmap = Pattern(7, 5))
                    bitmap.Save(path, ImageFormat.Png);
                string broken = Path.Combine(folder, "broken.png");
                File.WriteAllText(broken, "not an image");

                ImageDockContent document = new ImageDockContent(path, (IDockHost)main, main);
                document.Show((DockPanel)main.dockPanel, DockState.Document);
                Assert.Equal(new Size(7, 5), document.Image.Size);
                // Pixel (6, 4) of the pattern is red 6, green 4, blue 10; PNG keeps it exactly.
                Assert.Equal(Color.FromArgb(6, 4, 10).ToArgb(), ((Bitmap)document.Image).GetPixel(6, 4).ToArgb());
                Assert.Equal(path, document.FilePath);
                // The file is read into memory and not kept open.
                File.Delete(path);

                // A file that is not an image makes the constructor throw ApplicationException.
                Assert.Throws<ApplicationException>(() => new ImageDockContent(broken, (IDockHost)main, main));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

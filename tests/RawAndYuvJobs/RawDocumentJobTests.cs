using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using ResolutionPicker;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.RawAndYuvJobs
{
    /// <summary>Jobs of the editor pane on a raw document opened by the main window (RawDocumentTest).</summary>
    [Collection("UI")]
    public class RawDocumentJobTests : Tests.MainWindow.RawDocumentTest
    {
        public RawDocumentJobTests()
        {
            Assert.Same(document, Field<object>(editor, "currentItem"));
        }

        [Fact]
        public void TheSizeGuessOffersTheSizesTheFileHoldsAndDecodesThePickedOne()
        {
            var offered = new List<string>();
            nextDialog = dialog =>
            {
                ResolutionDialog sizes = dialog as ResolutionDialog;
                if (sizes == null)
                    return false;
                DataGridView grid = Field<DataGridView>(sizes, "modeGrid");
                foreach (DataGridViewRow row in grid.Rows)
                    offered.Add(row.Cells[0].Value + "x" + row.Cells[1].Value);
                // The largest first, then the size the document has now, which is preselected.
                Assert.Equal(1, grid.CurrentRow.Index);
                grid.CurrentCell = grid.Rows[0].Cells[0];
                sizes.AcceptButton.PerformClick();
                return true;
            };
            App.Controls2.LabeledNumericField size = Field<App.Controls2.LabeledNumericField>(editor, "StatusLabel");
            Click(Field<Button>(size, "nodeUpDownEx"));
            // 96 bytes hold one 12x8 frame or two of 8x6; the document is decoded again at 12x8.
            Assert.Equal(new[] { "12x8", "8x6" }, offered);
            Assert.Equal(12m, size.GetFirstValue());
            Assert.Equal(8m, size.GetSecondValue());
            Assert.Equal(new Size(12, 8), document.ImageSnapshot.Size);
        }

        private Button WhiteBalance(Controls2.CheckToggleButton.OwnerHost kind)
        {
            return All(editor).OfType<Controls2.CheckToggleButton>().Single(b => Equals(b.Tag, kind));
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void WhiteBalanceAutoTakesTheRawGainsIntoTheDecodeSavedAsTheDocumentsProfileAndResetClearsThem()
        {
            // The raw sites give red 0.5 and blue 2 against green; the gains go into the document's
            // decode request (1024 is 1) and come back into the fields. (The managed decode here
            // draws levels only; the gains are the native processor's part.)
            bs.PercentSpinner red = Field<bs.PercentSpinner>(editor, "ItemC"), blue = Field<bs.PercentSpinner>(editor, "ItemE");
            Click(WhiteBalance(Controls2.CheckToggleButton.OwnerHost.Auto), 0);
            Assert.Equal(new ushort[] { 512, 1024, 1024, 2048 }, document.Options.ColorMatrix);
            Assert.Equal(0.5m, red.Value);
            Assert.Equal(2m, blue.Value);

            // The edit makes the document's profile its own (Custom), saved 450 ms later.
            PageLoading.PageLoader page = document.previewLayer;
            Assert.Equal(dk.LoadMode.Custom, page.GetMode());
            Assert.False(page.HasProfile());
            Pump(600);
            Assert.Equal(0.5, page.GetProfile().whiteBalance.red);
            Click(WhiteBalance(Controls2.CheckToggleButton.OwnerHost.Reset));
            Assert.Equal(new ushort[] { 1024, 1024, 1024, 1024 }, document.Options.ColorMatrix);
            Assert.Equal(1m, red.Value);
            Assert.Equal(1m, blue.Value);
        }

        [Fact]
        public void TheDocumentsSetAsLeftAndRightAreTheOnesCompared()
        {
            // A darker second document, opened last: without the slots it would be the left.
            string darker = path + ".2.raw";
            WriteMosaic(darker, 2);
            try
            {
                OpenFiles(form, darker);
                ImageDockContent second = Documents(form).Single(d => d != document);
                Click(document, "curveFilter");
                Click(second, "closeItem");
                // The menus mark each slot's item and offer the comparison (the titles they show
                // go through hidden format strings).
                Call(second, "RefreshTooltips");
                Assert.NotNull(Field<ToolStripMenuItem>(document, "curveFilter").Image);
                Assert.Null(Field<ToolStripMenuItem>(document, "closeItem").Image);
                Assert.NotNull(Field<ToolStripMenuItem>(second, "closeItem").Image);
                Assert.True(Field<ToolStripMenuItem>(second, "curveMarker").Enabled);

                // Compare (UpdateLayout2) asks the licence first; past it, the two panes it takes go
                // to the comparison, whose window shows the left slot's document on the left.
                Call(form, "AnimateDocks", Call(form, "GetActivePane"), Call(form, "GetDefaultPane"));
                Pump();
                ImageViewer2.ImageViewerForm viewer = Application.OpenForms.OfType<ImageViewer2.ImageViewerForm>().Single();
                Assert.Equal(Color.FromArgb(160, 80, 40).ToArgb(), Tests.CompareWindows.ViewerTestKit.PaintedCentre(Field<Control>(viewer, "LeftPlaceholder")).ToArgb());
                Assert.Equal(Color.FromArgb(80, 40, 20).ToArgb(), Tests.CompareWindows.ViewerTestKit.PaintedCentre(Field<Control>(viewer, "RightPlaceholder")).ToArgb());
                viewer.Close();
            }
            finally
            {
                File.Delete(darker);
            }
        }

        [Fact]
        public void SaveNamedInTheProfileStripAsksTheNameAndStoresTheDocumentsSettings()
        {
            string name = "p16f " + Guid.NewGuid().ToString("N");
            nextDialog = dialog =>
            {
                if (!(dialog is AutoCompleteDialogs.TextEntryDialog))
                    return false;
                All(dialog).OfType<TextBoxControls.StyledTextBox>().Single().Text = " " + name + " ";
                dialog.AcceptButton.PerformClick();
                return true;
            };
            RawProfileEditor.ProfileEditor strip = Field<RawProfileEditor.ProfileEditor>(form.ActiveContent, "profileEditor");
            Field<ContextMenuStrip>(strip, "profileMenu").Items[0].PerformClick();
            Pump();

            // The document now follows the named profile, whose file holds its raw size.
            PageLoading.PageLoader page = document.previewLayer;
            try
            {
                Assert.Equal(dk.LoadMode.Named, page.GetMode());
                Assert.Equal(name, page.GetCaption());
                PixelScope.PixelScopeParameterProfile saved = PixelScope.Serialization.ProfileSerializer.LoadProfile(page.GetTitle());
                Assert.Equal(name, saved.name);
                Assert.Equal(8, saved.rawDecode.width);
                Assert.Equal(6, saved.rawDecode.height);
            }
            finally
            {
                File.Delete(page.GetTitle());
            }
        }

        [Fact]
        public void FilesDroppedOnTheDocumentGoToTheWindowsOpenWhichAsksTheLicence()
        {
            DragEventArgs text = Drag(DragDropEffects.Copy, DataFormats.Text, "words");
            Raise(document, "OnDragEnter", text);
            Assert.Equal(DragDropEffects.None, text.Effect);
            DragEventArgs files = Drag(DragDropEffects.Copy, DataFormats.FileDrop, new[] { path });
            Raise(document, "OnDragEnter", files);
            Assert.Equal(DragDropEffects.All, files.Effect);

            // The drop reaches the open routine (ProcessFiles), whose licence check refuses here:
            // it asks, and no document opens (past the check the kit's OpenFiles goes on).
            int before = messages.Count;
            Raise(document, "OnDragDrop", files);
            Pump();
            Assert.Equal(before + 1, messages.Count);
            Assert.Single(Documents(form));
        }

        private static DragEventArgs Drag(DragDropEffects allowed, string format, object data)
        {
            return new DragEventArgs(new DataObject(format, data), 0, 10, 10, allowed | DragDropEffects.Move, DragDropEffects.None);
        }

        private static void Raise(Control control, string method, DragEventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }

        [Fact]
        public void APointDraggedOnTheToneCurveReachesTheDocument()
        {
            // An interpolation picked in the curve choice leaves the preset for points the user places.
            Field<Widgets2.ComboBoxPanel>(editor, "ItemG").SetSelectedIndex(3);
            Pump();
            CurveControls.ConversionHelper curve = Field<CurveControls.ConversionHelper>(editor, "SelectedItem");
            Rectangle plot = (Rectangle)Call(curve, "GetPlotBounds");
            Point start = new Point(plot.Left + plot.Width / 2, plot.Top + plot.Height / 2);
            Point end = new Point(start.X, plot.Top + plot.Height / 4);
            Mouse(curve, "OnMouseDown", start);
            Mouse(curve, "OnMouseMove", end);
            Mouse(curve, "OnMouseUp", end);
            Pump(600);
            // The point taken from the middle of the line to three quarters up: the document's
            // decode request takes the curve's table (0 and 255 at the ends, about 192 midway),
            // and its profile the points.
            ushort[] table = document.Options.WhiteBalance;
            Assert.Equal(1, document.Options.FlashMode);
            Assert.Equal(256, table.Length);
            Assert.Equal(0, table[0]);
            Assert.Equal(255, table[255]);
            Assert.InRange(table[128], 185, 200);
            float[] points = ProfileBridge.ProfileMapper.CreateProfileFromSections(document, null, "now").toneCurve.controlPoints;
            Assert.Equal(6, points.Length);
            Assert.Equal(0.5f, points[2]);
            Assert.InRange(points[3], 0.7f, 0.8f);
        }

        /// <summary>Extracts red, as the Image menu's item does, keeping the bitmap it was given.</summary>
        private sealed class RecordingFilter : AForge.Imaging.Filters.IFilter
        {
            public Bitmap Input;
            public Bitmap Apply(Bitmap image) => new AForge.Imaging.Filters.ExtractChannel(AForge.Imaging.RGB.R).Apply(Input = image);
            public Bitmap Apply(System.Drawing.Imaging.BitmapData imageData) => throw new NotSupportedException();
            public AForge.Imaging.UnmanagedImage Apply(AForge.Imaging.UnmanagedImage image) => throw new NotSupportedException();
            public void Apply(AForge.Imaging.UnmanagedImage sourceImage, AForge.Imaging.UnmanagedImage destinationImage) => throw new NotSupportedException();
        }

        [Fact]
        public void AFilterOnTheRawDocumentFreesTheDecodedCopyItFiltered()
        {
            // The raw document hands the filter a fresh decoded copy of what it shows; once the
            // filtered image is placed, the copy is freed and the document's own image is not.
            RecordingFilter filter = new RecordingFilter();
            Call(form, "ApplyEngineFilter", document, filter);
            Pump();
            Assert.NotSame(document.ImageSnapshot, filter.Input);
            Assert.Throws<ArgumentException>(() => filter.Input.Width);
            Assert.Equal(160, Documents(form).Last().ImageSnapshot.GetPixel(3, 2).R);

            // The same for the document's own filter run, which its crop takes, once it is shown
            // again.
            document.Activate();
            Pump();
            RecordingFilter own = new RecordingFilter();
            document.ApplyFilter(own);
            Assert.NotSame(document.ImageSnapshot, own.Input);
            Assert.Throws<ArgumentException>(() => own.Input.Width);
        }

        private static void Mouse(Control control, string method, Point at)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
        }

        /// <summary>Clicks an item of a document's context menu.</summary>
        private static void Click(ImageDockContent document, string item)
        {
            ToolStripMenuItem menuItem = Field<ToolStripMenuItem>(document, item);
            Assert.Same(Field<ContextMenuStrip>(document, "contextMenu"), menuItem.Owner);
            menuItem.PerformClick();
            Pump();
        }
    }
}

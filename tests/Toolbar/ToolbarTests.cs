using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using Xunit;

namespace Tests.Toolbar
{
    /// <summary>The main window's tool strip: each button acts on the active document (MainForm.OnToolbarItemClicked).</summary>
    [Collection("UI")]
    public class ToolbarTests : Tests.MainWindowPanes.MainWindowTest
    {
        private ToolStripButton Button(string field) => Field<ToolStripButton>(Main, field);

        private void Click(string field) => Tests.MainWindow.MainWindowKit.ClickStripItem(Main, field);

        private ImageDockContent OpenOne()
        {
            ImageDockContent document = OpenDocuments(WriteImage("tool", Color.Red, Color.Blue))[0];
            Call(Main, "Activate", document);
            Pump();
            return document;
        }

        [Fact]
        public void TheFourTransformButtonsTurnAndMirrorTheImage()
        {
            ImageDockContent document = OpenOne();
            string rotation = "Rotation";
            Click("FitWidthButton");
            // One click takes the rotation from 0 to 3.
            Assert.Equal(3, (int)Field<object>(document, rotation));
            // The buttons stay enabled after the document's state is refreshed (UpdatePanelState).
            Assert.True(Button("ActualSizeButton").Enabled);
            // Two clicks take it from 3 to 1, so the value wraps round past 3.
            Click("ActualSizeButton");
            Click("ActualSizeButton");
            Assert.Equal(1, (int)Field<object>(document, rotation));
            Click("FitPageButton");
            // This button sets only the horizontal flip. The vertical flip stays off until the
            // next button.
            Assert.True(Field<bool>(document, "FlipHorizontal"));
            Assert.False(Field<bool>(document, "FlipVertical"));
            Click("RotateLeftButton");
            Assert.True(Field<bool>(document, "FlipVertical"));
        }

        [Fact]
        public void ZoomInEnlargesTheViewOneLevel()
        {
            ImageDockContent document = OpenOne();
            float before = document.Scale;
            Click("ZoomInButton");
            // On failure the message shows both scales.
            Assert.True(document.Scale > before, before + " -> " + document.Scale);
        }

        [Fact]
        public void TheCropModeButtonsSwitchTheDocumentAndStayOpposite()
        {
            ImageDockContent document = OpenOne();
            // The two crop buttons are a pair: checking one unchecks the other.
            Click("CachedSlot74");
            Assert.True(document.CropEnabled);
            Assert.True(Button("CachedSlot74").Checked);
            Assert.False(Button("CachedSlot79").Checked);
            Click("CachedSlot79");
            Assert.False(document.CropEnabled);
            Assert.False(Button("CachedSlot74").Checked);
            Assert.True(Button("CachedSlot79").Checked);
        }

        [Fact]
        public void TheFrameButtonsFollowThePositionInTheSequenceAndStepAndPlayIt()
        {
            // A document the decoder path holds as a sequence of three frames (fixed size, FrameLimit); its navigation record sets the buttons.
            ImageDockContent document = OpenOne();
            document.IsActive(true);
            // Frames are counted from 1 to FrameLimit. Index 1 is the first frame, so Previous is
            // off while Next and Last are on.
            document.FrameLimit = 3;
            document.CurrentIndex = 1;
            // The buttons change only when a record is published, so every index change here is
            // followed by PublishRecord.
            Call(Main, "PublishRecord", document);
            Assert.True(Button("NextButton").Visible);
            Assert.True(Button("NextButton").Enabled);
            Assert.True(Button("LastButton").Enabled);
            Assert.False(Button("PreviousButton").Enabled);
            document.CurrentIndex = 3;
            Call(Main, "PublishRecord", document);
            Assert.False(Button("NextButton").Enabled);
            Assert.False(Button("LastButton").Enabled);
            Assert.True(Button("PreviousButton").Enabled);
            // Previous steps the sequence back a frame; the play button starts the frame timer and stops it again.
            Click("PreviousButton");
            Assert.Equal(2, document.CurrentIndex);
            // The same button both starts and stops the timer.
            Click("CachedSlot85");
            Assert.True(document.IsActive2());
            Click("CachedSlot85");
            Assert.False(document.IsActive2());
        }
    }
}

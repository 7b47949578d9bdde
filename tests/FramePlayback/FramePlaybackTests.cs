using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.FramePlayback
{
    /// <summary>
    /// Four 64x32 NV12 frames, grey, frame n of luma 60 n, opened through the YUV panel as the main
    /// window's YUV open does; stepped, played and paused as the user does.
    /// </summary>
    [Collection("UI")]
    public class FramePlaybackTests : IDisposable
    {
        /// <summary>
        /// A unique name keeps parallel or left-over files apart.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "p17e-" + Guid.NewGuid().ToString("N") + ".yuv");
        private readonly List<string> messages = new List<string>();
        private readonly MainForm form;
        private readonly ImageDockContent document;

        public FramePlaybackTests()
        {
            // Per frame 64 x 32 = 2048 luma bytes of 60 n, then 64 x 16 = 1024 chroma bytes of
            // 128.
            File.WriteAllBytes(path, Enumerable.Range(1, 4).SelectMany(n => Enumerable.Repeat((byte)(60 * n), 64 * 32).Concat(Enumerable.Repeat((byte)128, 64 * 16))).ToArray());
            form = Open(messages, dialog => AnswerYuvPanel(dialog, 64, 32));
            document = OpenYuv(form, path);
        }

        public void Dispose()
        {
            Close(form);
            File.Delete(path);
        }

        /// <summary>The frame on screen, after checking that the frame label and the frame buttons' enabled states (no repeat) agree with it.</summary>
        private int ShownFrame()
        {
            // Integer division: frame n is read only while its decoded green lies from 60 n to 60
            // n + 59.
            int frame = ((Bitmap)document.Image).GetPixel(5, 3).G / 60;
            // The label is the frame number and the count 4, joined by two resource strings.
            Assert.Equal(frame + Resources2.ResourceStrings.agwv(124080) + "4" + Resources2.ResourceStrings.agwv(234586), form.PublicSlot130.Text);
            // The backward buttons are off on frame 1 and the forward ones on frame 4; stepping
            // never wraps.
            Assert.Equal(frame > 1, Field<ToolStripItem>(form, "PreviousButton").Enabled);
            Assert.Equal(frame > 1, form.CachedSlot82.Enabled);
            Assert.Equal(frame < 4, Field<ToolStripItem>(form, "NextButton").Enabled);
            Assert.Equal(frame < 4, Field<ToolStripItem>(form, "LastButton").Enabled);
            return frame;
        }

        [Fact]
        public void KeysAndToolbarStepsMoveTheLabelAndTheButtons()
        {
            Assert.Equal(1, ShownFrame());
            Key(document, Keys.Right);
            Assert.Equal(2, ShownFrame());
            ClickStripItem(form, "NextButton");
            Assert.Equal(3, ShownFrame());
            ClickStripItem(form, "NextButton");
            Assert.Equal(4, ShownFrame());
            ClickStripItem(form, "PreviousButton");
            Assert.Equal(3, ShownFrame());
        }

        [Fact]
        public void WhilePlayingTheLabelAndButtonsFollowTheFrames()
        {
            Key(document, Keys.Space, 0);
            var seen = new HashSet<int>();
            for (int i = 0; i < 8; i++)
            {
                Pump(45);
                // Every sample checks the label and buttons too, so they must follow each frame
                // shown during play.
                seen.Add(ShownFrame());
            }
            // At least two distinct frames show that playback advanced; the ones seen go into the
            // failure message.
            Assert.True(seen.Count > 1, string.Join(" ", seen));
        }

        [Fact]
        public void APauseLeavesTheLabelAndButtonsOnTheShownFrame()
        {
            Key(document, Keys.Space, 250);
            Key(document, Keys.Space, 0);
            int paused = ShownFrame();
            Pump(200);
            // Further pumping must not move the frame once paused.
            Assert.Equal(paused, ShownFrame());
        }
    }
}

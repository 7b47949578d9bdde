using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using Xunit;
using Kit = Tests.MainWindow.MainWindowKit;

namespace Tests.ViewPanes
{
    /// <summary>Buttons of the main window's tool strip that start what a menu item or key starts.</summary>
    [Collection("UI")]
    public class SaveButtonTests : Tests.MainWindowPanes.MainWindowTest
    {
        [Fact]
        public void TheSaveButtonAsksTheLicenceAsCtrlSDoes()
        {
            OpenDocuments(WriteImage("save", Color.Red, Color.Blue));
            int before = Messages.Count;
            MenuItem(Keys.Control | Keys.S).PerformClick();
            Pump();
            Kit.ClickStripItem(Main, "SaveButton");
            Pump();
            // Refused here: each shows the same licence message and saves nothing.
            Assert.Equal(before + 2, Messages.Count);
            Assert.Equal(Messages[before], Messages[before + 1]);
        }
    }

    /// <summary>The first and last frame buttons on a YUV file of three frames that the window opened.</summary>
    [Collection("UI")]
    public class FrameButtonTests
    {
        [Fact]
        public void TheLastAndFirstFrameButtonsShowTheFramesEndAndHomeShow()
        {
            // Three grey frames, of luma 40, 120 and 200.
            string path = Path.Combine(Path.GetTempPath(), "p17a-" + Guid.NewGuid().ToString("N") + ".yuv");
            Kit.WriteGreyFrames(path);
            MainForm form = Kit.Open(new List<string>(), dialog => Kit.AnswerYuvPanel(dialog, 16, 8));
            try
            {
                ImageDockContent document = Kit.OpenYuv(form, path);
                Func<int> luma = () => ((Bitmap)document.Image).GetPixel(5, 3).G;
                Assert.Equal(40, luma());
                Kit.ClickStripItem(form, "LastButton");
                Assert.Equal(200, luma());
                Kit.ClickStripItem(form, "CachedSlot82");
                Assert.Equal(40, luma());
            }
            finally
            {
                Kit.Close(form);
                File.Delete(path);
            }
        }
    }
}

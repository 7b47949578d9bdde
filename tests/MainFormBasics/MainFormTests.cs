using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking2;
using App.Docking3;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.MainFormBasics
{
    /// <summary>
    /// The main window, made as the start makes it after a passed licence check. Its load still
    /// asks the licence for the file-open feature; with no licence here that message is shown and
    /// answered with Cancel, and the window goes on.
    /// </summary>
    [Collection("UI")]
    public class MainFormTests
    {
        /// <summary>
        /// A 64x48 PNG whose columns below 32 are left and the rest right, so (5,5) reads left and
        /// (40,y) reads right. The fixed name in the temp folder makes each run overwrite the last.
        /// </summary>
        private static string WriteImage(string name, Color left, Color right)
        {
            string path = Path.Combine(Path.GetTempPath(), "p12-" + name + ".png");
            using (Bitmap bitmap = new Bitmap(64, 48, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        bitmap.SetPixel(x, y, x < 32 ? left : right);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>Opens the image files as documents the way a document opens a new one (IDockHost).</summary>
        private static List<ImageDockContent> OpenDocuments(MainForm form, params string[] paths)
        {
            foreach (string path in paths)
            {
                // The document gets its own copy, so disposing the file-backed bitmap releases the
                // file while the document keeps its pixels.
                using (Bitmap bitmap = new Bitmap(path))
                    Assert.True(form.NewClonedDocument(new Bitmap(bitmap), Path.GetFileName(path)));
            }
            // Showing a new document completes through the message loop, so the dock panel lists
            // it only after pumping.
            Pump();
            return Documents(form);
        }

        private static ToolStripMenuItem MenuItem(MainForm form, Keys shortcut)
        {
            // Searches only the items one level under the top menus. First throws when no item
            // carries the shortcut.
            return form.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(top => top.DropDownItems.OfType<ToolStripMenuItem>())
                .First(item => item.ShortcutKeys == shortcut);
        }

        private static bool HistogramShown(MainForm form)
        {
            // A pane that was never created, is not visible, or is docked as Hidden all count as
            // not shown.
            HistogramPanel pane = Field<DockPanel>(form, "dockPanel").Contents.OfType<HistogramPanel>().FirstOrDefault();
            return pane != null && pane.Visible && pane.DockState != DockState.Hidden;
        }

        [Fact]
        public void TheWindowBuildsItsMenusAndOpensImageFilesAsDocuments()
        {
            var messages = new List<string>();
            MainForm form = Open(messages);
            try
            {
                // File, auto-save, channels, then the three other menus; the channel menu holds
                // blue, green, red, luma and the two chroma extractions.
                Assert.Equal(6, form.MainMenuStrip.Items.Count);
                Assert.Equal(6, ((ToolStripMenuItem)form.MainMenuStrip.Items[2]).DropDownItems.Count);
                // The load's licence message, answered with Cancel, is the first entry.
                Assert.NotEmpty(messages);

                List<ImageDockContent> documents = OpenDocuments(form, WriteImage("a", Color.Red, Color.Blue), WriteImage("b", Color.Lime, Color.Yellow));
                Assert.Equal(2, documents.Count);
                // StartsWith, as the document title may carry more after the file name.
                Assert.StartsWith("p12-a.png", documents[0].Text);
                Assert.StartsWith("p12-b.png", documents[1].Text);
                Assert.Equal(Color.Red.ToArgb(), documents[0].ImageSnapshot.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), documents[1].ImageSnapshot.GetPixel(40, 5).ToArgb());
            }
            finally
            {
                Close(form);
            }
        }

        [Fact]
        public void TheLayoutsPlaceTheRecentDocumentsSideBySideAndInRows()
        {
            var messages = new List<string>();
            MainForm form = Open(messages);
            try
            {
                List<ImageDockContent> documents = OpenDocuments(form, WriteImage("a", Color.Red, Color.Blue), WriteImage("b", Color.Lime, Color.Yellow));
                // Two documents: the first stays, the second is docked to its right at half width.
                Call(form, "ApplyRearrangeLayout", null, EventArgs.Empty);
                Pump();
                Rectangle first = documents[0].Pane.Bounds, second = documents[1].Pane.Bounds;
                Assert.NotSame(documents[0].Pane, documents[1].Pane);
                Assert.Equal(first.Top, second.Top);
                Assert.True(second.Left >= first.Right, first + " " + second);
                // The 8-pixel tolerance absorbs splitter width and rounding of the half split.
                Assert.InRange(second.Width, first.Width - 8, first.Width + 8);

                // Three documents: three rows of equal height.
                documents = OpenDocuments(form, WriteImage("c", Color.White, Color.Black));
                Call(form, "ApplySplitLayout", null, EventArgs.Empty);
                Pump();
                Rectangle[] rows = documents.Select(d => d.Pane.Bounds).OrderBy(r => r.Top).ToArray();
                // Each of the three documents must sit in its own pane for the rows to be
                // separate.
                Assert.Equal(3, documents.Select(d => d.Pane).Distinct().Count());
                Assert.True(rows[1].Top >= rows[0].Bottom && rows[2].Top >= rows[1].Bottom);
                Assert.Equal(rows[0].Left, rows[2].Left);
                Assert.InRange(rows[2].Height, rows[0].Height - 8, rows[0].Height + 8);
            }
            finally
            {
                Close(form);
            }
        }

        [Fact]
        public void ChannelExtractionGivesTheRedChannel()
        {
            var messages = new List<string>();
            MainForm form = Open(messages);
            try
            {
                ImageDockContent document = OpenDocuments(form, WriteImage("red", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250)))[0];
                document.Activate();
                Pump();
                // Channels menu, third item: the red channel of the active document.
                ((ToolStripMenuItem)form.MainMenuStrip.Items[2]).DropDownItems[2].PerformClick();
                Pump();
                Bitmap result = document.ImageSnapshot;
                // The channel result is a single 8-bit indexed plane; its palette entry at each
                // pixel carries the source red: 200 on the left, 30 on the right.
                Assert.Equal(PixelFormat.Format8bppIndexed, result.PixelFormat);
                Assert.Equal(200, result.GetPixel(5, 5).R);
                Assert.Equal(30, result.GetPixel(40, 5).R);
            }
            finally
            {
                Close(form);
            }
        }

        [Fact]
        public void APaneTogglesAndClosingSavesTheLayoutThatTheNextWindowRestores()
        {
            var messages = new List<string>();
            MainForm form = Open(messages);
            // Assigned inside the try and read by the next two windows, so the state they must
            // restore is the one this window reached.
            bool shown;
            try
            {
                ToolStripMenuItem histogram = MenuItem(form, Keys.Control | Keys.H);
                bool before = HistogramShown(form);
                histogram.PerformClick();
                Pump();
                shown = HistogramShown(form);
                Assert.NotEqual(before, shown);

                // Ctrl+N shows the preview pane and hides it again.
                Func<bool> previewShown = () => Field<DockPanel>(form, "dockPanel").Contents.OfType<ImageViewer3.PreviewDockContent>().Any(p => p.Visible && p.DockState != DockState.Hidden);
                bool previewBefore = previewShown();
                MenuItem(form, Keys.Control | Keys.N).PerformClick();
                Pump();
                Assert.NotEqual(previewBefore, previewShown());
                MenuItem(form, Keys.Control | Keys.N).PerformClick();
                Pump();
                Assert.Equal(previewBefore, previewShown());
            }
            finally
            {
                // Closed without Close(form), which would delete the stored settings and layout
                // that the next window has to read.
                form.Close();
                form.Dispose();
            }

            MainForm next = Open(messages, keepStoredFiles: true);
            try
            {
                Assert.Equal(shown, HistogramShown(next));
                MenuItem(next, Keys.Control | Keys.H).PerformClick();
                Pump();
                Assert.Equal(!shown, HistogramShown(next));
            }
            finally
            {
                next.Close();
                next.Dispose();
            }

            // A third window checks that the second window's toggle was saved as well, not just
            // the first one's.
            MainForm third = Open(messages, keepStoredFiles: true);
            try
            {
                Assert.Equal(!shown, HistogramShown(third));
            }
            finally
            {
                Close(third);
            }
        }

        [Fact]
        public void SaveWritesTheActiveImageAsAPngWithItsPixels()
        {
            // Save (Ctrl+S) asks the licence first; past that check it copies the active document's
            // image and writes it in the remembered format, PNG when none is set.
            var messages = new List<string>();
            MainForm form = Open(messages);
            string path = Path.Combine(Path.GetTempPath(), "p12-saved.png");
            try
            {
                ImageDockContent document = OpenDocuments(form, WriteImage("save", Color.FromArgb(200, 10, 20), Color.FromArgb(30, 40, 250)))[0];
                // These are private members looked up by name; renaming or changing their
                // static-ness makes GetMethod return null here.
                MethodInfo resolve = typeof(MainForm).GetMethod("ResolveFormatName", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo format = typeof(MainForm).GetMethod("GetImageFormat", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo write = typeof(MainForm).GetMethod("WriteBitmap", BindingFlags.Static | BindingFlags.NonPublic);
                string name = (string)resolve.Invoke(form, null);
                Assert.Equal(".png", name);
                // The processed copy is disposed right after writing, so only the file on disk is
                // checked below.
                using (Bitmap copy = document.CloneImageProcessed(true))
                    write.Invoke(null, new object[] { copy, path, format.Invoke(null, new object[] { name }) });

                using (Bitmap saved = new Bitmap(path))
                {
                    Assert.Equal(ImageFormat.Png.Guid, saved.RawFormat.Guid);
                    Assert.Equal(new Size(64, 48), saved.Size);
                    Assert.Equal(Color.FromArgb(200, 10, 20).ToArgb(), saved.GetPixel(5, 5).ToArgb());
                    // (40,30) is in the right half, in the lower rows, so both halves and more
                    // than the top row are checked.
                    Assert.Equal(Color.FromArgb(30, 40, 250).ToArgb(), saved.GetPixel(40, 30).ToArgb());
                }
            }
            finally
            {
                Close(form);
                File.Delete(path);
            }
        }

        [Fact]
        public void FilesSentByASecondLaunchReachTheWindowsOpenRoutine()
        {
            // The window runs as Main runs it after a passed licence check: once it loads, the pipe
            // coordinator hands the arguments it receives to the window's OpenFiles. A second launch
            // writes its arguments to the shared pipe (a count, then each one in Base64); the window
            // opens them in its own turn, where the file-open feature asks the licence (refused
            // here: one more message).
            var messages = new List<string>();
            Type program = typeof(MainForm).Assembly.GetType("Launcher.Program");
            Type coordinatorType = program.GetNestedType("PipeCoordinator", BindingFlags.NonPublic);
            // A new pipe name per run keeps this server apart from any other instance or earlier
            // run on the machine.
            string pipe = "p12-" + Guid.NewGuid().ToString("N");
            IDisposable coordinator = (IDisposable)Activator.CreateInstance(coordinatorType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { pipe + "-session", pipe }, null);
            // Needed here because the window is made directly rather than through Open, which
            // would clear the files itself.
            DeleteStoredFiles();
            MainForm form = new MainForm(new string[0]);
            // The timers tick only inside Application.Run: the send comes 500 ms after Shown, and
            // the close at 2500 ms ends the run.
            Timer launch = new Timer { Interval = 500 }, end = new Timer { Interval = 2500 };
            // If the send never runs, before stays -1 and the final check expects an empty message
            // list.
            int before = -1;
            try
            {
                Call(coordinator, "StartServers");
                // The handler is set on Load, as Main sets it once the window has loaded.
                form.Load += (s, e) => Call(coordinator, "SetMessageHandler", new Action<string[]>(form.OpenFiles));
                AnswerModals(form, messages);
                launch.Tick += (s, e) =>
                {
                    launch.Stop();
                    before = messages.Count;
                    using (var client = new System.IO.Pipes.NamedPipeClientStream(".", pipe, System.IO.Pipes.PipeDirection.Out))
                    {
                        // Connect throws after 2000 ms when no server listens on the pipe.
                        client.Connect(2000);
                        // Disposing the writer flushes the arguments and closes the client end,
                        // which the server reads as the end of the message.
                        using (var writer = new StreamWriter(client))
                            program.GetMethod("WriteArgumentArray", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { writer, new[] { WriteImage("sent", Color.Red, Color.Blue) } });
                    }
                };
                end.Tick += (s, e) => { end.Stop(); form.Close(); };
                form.Shown += (s, e) => { launch.Start(); end.Start(); };
                Application.Run(form);
            }
            finally
            {
                launch.Dispose();
                end.Dispose();
                coordinator.Dispose();
                form.Dispose();
                DeleteStoredFiles();
            }
            // Exactly one new message: the file-open licence refusal for the sent file.
            Assert.Equal(before + 1, messages.Count);
        }
    }
}

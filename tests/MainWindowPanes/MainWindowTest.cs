using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using Kit = Tests.MainWindow.MainWindowKit;

namespace Tests.MainWindowPanes
{
    /// <summary>
    /// A test of the main window as the start makes it after a passed licence check (see
    /// Tests.MainWindow.MainWindowKit), its documents opened from images the test writes, and the menus,
    /// keys and dialogs it is driven through.
    /// </summary>
    public abstract class MainWindowTest : IDisposable
    {
        protected readonly MainForm Main;
        protected readonly List<string> Messages = new List<string>();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p14b-" + Guid.NewGuid().ToString("N"));
        private Func<Form, bool> answer;

        protected MainWindowTest()
        {
            Directory.CreateDirectory(folder);
            Main = Kit.Open(Messages, form => answer != null && answer(form));
        }

        public void Dispose()
        {
            Kit.Close(Main);
            Directory.Delete(folder, true);
        }

        protected static void Pump(int milliseconds = 300) => Kit.Pump(milliseconds);

        protected static T Field<T>(object target, string name) => Kit.Field<T>(target, name);

        protected static object Call(object target, string name, params object[] args) => Kit.Call(target, name, args);

        protected DockPanel Dock => (DockPanel)Main.dockPanel;

        protected ImageDockContent ActiveDocument => (ImageDockContent)Dock.ActiveDocument;

        /// <summary>Writes a PNG whose left half and right half have the given colours.</summary>
        protected string WriteImage(string name, Color left, Color right, int width = 64, int height = 48)
        {
            string path = Path.Combine(folder, name + ".png");
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, x < width / 2 ? left : right);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        protected string TempPath(string name) => Path.Combine(folder, name);

        /// <summary>
        /// Opens the image files as documents the way a document opens a new one (IDockHost); the
        /// window's file routine takes image files for raw ones here, its file patterns being
        /// hidden strings. The documents in panel order.
        /// </summary>
        protected List<ImageDockContent> OpenDocuments(params string[] paths)
        {
            foreach (string path in paths)
            {
                using (Bitmap bitmap = new Bitmap(path))
                    Assert.True(Main.NewClonedDocument(new Bitmap(bitmap), Path.GetFileName(path)));
            }
            Pump();
            return Kit.Documents(Main);
        }

        /// <summary>Opens n documents of plain colours.</summary>
        protected List<ImageDockContent> OpenPlainDocuments(int count)
        {
            Color[] colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.White, Color.Black, Color.Gray };
            return OpenDocuments(Enumerable.Range(0, count).Select(i => WriteImage("doc" + i, colours[i % colours.Length], colours[(i + 1) % colours.Length])).ToArray());
        }

        protected ToolStripMenuItem MenuItem(Keys shortcut) =>
            Main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(top => top.DropDownItems.OfType<ToolStripMenuItem>()).First(item => item.ShortcutKeys == shortcut);

        /// <summary>The menu item that the window's field of that name holds.</summary>
        protected ToolStripMenuItem MenuItem(string field) => Field<ToolStripMenuItem>(Main, field);

        /// <summary>Presses a key on the main window as the message loop hands it to ProcessCmdKey.</summary>
        protected bool PressKey(Keys keys) => Kit.Key(Main, keys, 100);

        /// <summary>
        /// Runs open, which shows a modal dialog of type T, and the steps on that dialog once it
        /// is on screen; the dialog then closes with OK, or Abort when a step failed.
        /// </summary>
        protected void WithDialog<T>(Action<T> steps, Action open) where T : Form
        {
            Exception failure = null;
            bool done = false;
            answer = form =>
            {
                if (!(form is T) || done)
                    return false;
                done = true;
                try
                {
                    steps((T)form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                if (form.Visible && form.Modal)
                    form.DialogResult = failure == null ? DialogResult.OK : DialogResult.Abort;
                return true;
            };
            try
            {
                open();
            }
            finally
            {
                answer = null;
            }
            Assert.True(done, typeof(T).Name + " was not shown");
            if (failure != null)
                throw new Exception("dialog step failed: " + failure.Message, failure);
        }
    }
}

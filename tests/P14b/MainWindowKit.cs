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

namespace Tests.P14b
{
    /// <summary>
    /// The main window as the start makes it after a passed licence check, its documents made
    /// from images the test writes, and the menus, keys and dialogs it is driven through.
    /// </summary>
    public abstract class MainWindowKit : IDisposable
    {
        // The window keeps its settings and dock layout in these files of the per-user data
        // folder; each test starts and ends without them.
        private static readonly string[] StoredFiles =
        {
            (string)AppStorage.StorageLocator.GetStoragePath(Resources2.ResourceStrings.agwv(6754)),
            (string)AppStorage.StorageLocator.GetStoragePath(Resources2.ResourceStrings.agwv(239734)),
        };

        protected readonly MainForm Main;
        protected readonly List<string> Messages = new List<string>();
        private Type held;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p14b-" + Guid.NewGuid().ToString("N"));

        protected MainWindowKit()
        {
            DeleteStoredFiles();
            Directory.CreateDirectory(folder);
            Main = new MainForm(new string[0]);
            // Modal messages that open meanwhile (the licence asked for a feature on load) are
            // answered with Cancel and their texts kept.
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (Form other in Application.OpenForms.Cast<Form>().ToArray())
                    if (other != Main && other.Modal && !(held != null && held.IsInstanceOfType(other)))
                    {
                        Messages.Add(other.Text);
                        other.DialogResult = DialogResult.Cancel;
                    }
            };
            closer.Start();
            Main.Disposed += (s, e) => closer.Dispose();
            Main.Show();
            Pump();
        }

        public void Dispose()
        {
            Main.Close();
            Main.Dispose();
            DeleteStoredFiles();
            Directory.Delete(folder, true);
        }

        private static void DeleteStoredFiles()
        {
            foreach (string path in StoredFiles)
                File.Delete(path);
        }

        protected static void Pump(int milliseconds = 300)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        protected DockPanel Dock => (DockPanel)Main.dockPanel;

        protected List<ImageDockContent> Documents => Dock.Documents.OfType<ImageDockContent>().ToList();

        protected ImageDockContent ActiveDocument => (ImageDockContent)Dock.ActiveDocument;

        protected static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        protected static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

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

        /// <summary>Opens the image files as documents the way a document opens a new one (IDockHost).</summary>
        protected List<ImageDockContent> OpenDocuments(params string[] paths)
        {
            foreach (string path in paths)
            {
                using (Bitmap bitmap = new Bitmap(path))
                    Assert.True(Main.NewClonedDocument(new Bitmap(bitmap), Path.GetFileName(path)));
            }
            Pump();
            return Documents;
        }

        /// <summary>Opens n documents of plain colours.</summary>
        protected List<ImageDockContent> OpenPlainDocuments(int count)
        {
            Color[] colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.White, Color.Black, Color.Gray };
            return OpenDocuments(Enumerable.Range(0, count).Select(i => WriteImage("doc" + i, colours[i % colours.Length], colours[(i + 1) % colours.Length])).ToArray());
        }

        protected IEnumerable<ToolStripMenuItem> MenuItems =>
            Main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(Descendants);

        private static IEnumerable<ToolStripMenuItem> Descendants(ToolStripMenuItem item)
        {
            yield return item;
            foreach (ToolStripMenuItem child in item.DropDownItems.OfType<ToolStripMenuItem>().SelectMany(Descendants))
                yield return child;
        }

        protected ToolStripMenuItem MenuItem(Keys shortcut) => MenuItems.First(item => item.ShortcutKeys == shortcut);

        /// <summary>The menu item that the window's field of that name holds.</summary>
        protected ToolStripMenuItem MenuItem(string field) => Field<ToolStripMenuItem>(Main, field);

        /// <summary>Presses a key on the main window as the message loop hands it to ProcessCmdKey.</summary>
        protected bool PressKey(Keys keys)
        {
            Message message = Message.Create(Main.Handle, 0x100, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero);
            object[] args = { message, keys };
            bool handled = (bool)typeof(MainForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main, args);
            Pump(100);
            return handled;
        }

        /// <summary>
        /// Runs open, which shows a modal dialog of type T, and the steps on that dialog once it
        /// is on screen; the dialog is kept from the closer of messages.
        /// </summary>
        protected void WithDialog<T>(Action<T> steps, Action open) where T : Form
        {
            held = typeof(T);
            Exception failure = null;
            bool done = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible);
                    if (dialog == null || done)
                        return;
                    done = true;
                    try
                    {
                        steps(dialog);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    if (dialog.Visible && dialog.Modal)
                        dialog.DialogResult = failure == null ? DialogResult.OK : DialogResult.Abort;
                };
                timer.Start();
                try
                {
                    open();
                }
                finally
                {
                    held = null;
                }
            }
            Assert.True(done, typeof(T).Name + " was not shown");
            if (failure != null)
                throw new Exception("dialog step failed: " + failure.Message, failure);
        }
    }
}

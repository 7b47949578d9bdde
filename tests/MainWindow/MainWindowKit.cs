using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;

namespace Tests.MainWindow
{
    /// <summary>
    /// The main window as the start makes it after a passed licence check, and its open routine
    /// entered right after its own licence check (ProcessFiles asks the licence first; the test
    /// takes the steps it takes on a pass).
    /// </summary>
    internal static class MainWindowKit
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        // The window keeps its settings and dock layout in these two files of the per-user data folder.
        private static readonly string[] StoredFiles =
        {
            (string)AppStorage.StorageLocator.GetStoragePath(Resources2.ResourceStrings.agwv(6754)),
            (string)AppStorage.StorageLocator.GetStoragePath(Resources2.ResourceStrings.agwv(239734)),
        };

        public static void Pump(int milliseconds = 300)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Shows the window, without the stored settings and layout unless keepStoredFiles; each modal form that opens is handed to answer (a message box when none), its text kept.</summary>
        public static MainForm Open(List<string> messages, Func<Form, bool> answer = null, bool keepStoredFiles = false)
        {
            if (!keepStoredFiles)
                DeleteStoredFiles();
            MainForm form = new MainForm(new string[0]);
            AnswerModals(form, messages, answer);
            form.Show();
            Pump();
            return form;
        }

        /// <summary>While form lives, each modal form that opens over it is handed to answer, else cancelled with its text kept.</summary>
        public static void AnswerModals(Form form, List<string> messages, Func<Form, bool> answer = null)
        {
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (Form other in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (other == form || !other.Modal || !other.Visible)
                        continue;
                    // An answer that throws cancels its form, with the exception kept, so the test fails instead of hanging.
                    try
                    {
                        if (answer != null && answer(other))
                            continue;
                    }
                    catch (Exception ex)
                    {
                        messages.Add(ex.ToString());
                    }
                    messages.Add(other.Text + ": " + string.Join(" ", Texts(other)));
                    other.DialogResult = DialogResult.Cancel;
                }
            };
            closer.Start();
            form.Disposed += (s, e) => closer.Dispose();
        }

        public static void DeleteStoredFiles()
        {
            foreach (string path in StoredFiles)
                File.Delete(path);
        }

        /// <summary>Fills the raw-open dialog as the user would (size and bit depth) and presses OK.</summary>
        public static void FillRawDialog(ImageFilters2.FilterPanel panel, int width, int height, int depthIndex = 0)
        {
            Field<TextBox>(panel, "WidthBox").Text = width.ToString();
            Field<TextBox>(panel, "HeightBox").Text = height.ToString();
            Field<ComboBox>(panel, "AspectBox").SelectedIndex = depthIndex;
            panel.PreviewControl.PerformClick();
        }

        /// <summary>Sets the YUV panel to NV12 frames of the given size, as the user would.</summary>
        public static void FillYuvPanel(App.Docking5.AnimatedImagePanel panel, int width, int height)
        {
            Field<ComboBox>(panel, "aspectBox").SelectedIndex = 3;
            Field<TextBox>(panel, "commandHost").Text = width.ToString();
            Field<TextBox>(panel, "heightBox").Text = height.ToString();
        }

        /// <summary>Answers the YUV panel, when dialog is one, as the user would: NV12 frames of the given size, OK.</summary>
        public static bool AnswerYuvPanel(Form dialog, int width, int height)
        {
            App.Docking5.AnimatedImagePanel panel = dialog as App.Docking5.AnimatedImagePanel;
            if (panel == null)
                return false;
            FillYuvPanel(panel, width, height);
            Field<Button>(panel, "buttonPanel").PerformClick();
            return true;
        }

        /// <summary>Three 16x8 NV12 frames (192 bytes each), grey, of luma 40, 120 and 200.</summary>
        public static void WriteGreyFrames(string path)
        {
            File.WriteAllBytes(path, new byte[] { 40, 120, 200 }.SelectMany(luma => Enumerable.Repeat(luma, 128).Concat(Enumerable.Repeat((byte)128, 64))).ToArray());
        }

        /// <summary>
        /// The main window's YUV open of path past its licence check (the YUV panel asks the
        /// format), the document made shown as the window shows a new one.
        /// </summary>
        public static ImageDockContent OpenYuv(MainForm form, string path)
        {
            typeof(MainForm).GetField("cacheInvalid", Any).SetValue(form, true);
            ImageDockContent document = null;
            Xunit.Assert.Equal(0, form.ProcessImageAt(ref document, path, new[] { path }, 0));
            Call(form, "ShowDocumentWithCallback", document, Delegate.CreateDelegate(typeof(Action<ImageDockContent>), form, "OnDocumentShown"));
            Pump();
            return document;
        }

        /// <summary>8-bit 8x6 RGGB frames of red 160, green 80, blue 40 on every site of its colour, divided by divisor.</summary>
        public static void WriteMosaic(string file, int divisor, int frames = 2)
        {
            byte[] data = new byte[8 * 6 * frames];
            for (int i = 0; i < data.Length; i++)
            {
                int x = i % 8, y = i / 8 % 6;
                data[i] = (byte)((y % 2 == 0 ? (x % 2 == 0 ? 160 : 80) : (x % 2 == 0 ? 80 : 40)) / divisor);
            }
            File.WriteAllBytes(file, data);
        }

        private static IEnumerable<string> Texts(Control control)
        {
            foreach (Control child in control.Controls)
            {
                if (!string.IsNullOrEmpty(child.Text))
                    yield return child.Text;
                foreach (string text in Texts(child))
                    yield return text;
            }
        }

        public static void Close(MainForm form)
        {
            form.Close();
            form.Dispose();
            DeleteStoredFiles();
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Any).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

        /// <summary>Presses a key on a window or document as the message loop hands it to ProcessCmdKey; whether it was handled.</summary>
        public static bool Key(Control target, Keys key, int milliseconds = 200)
        {
            object[] args = { Message.Create(target.Handle, 0x100, (IntPtr)(int)(key & Keys.KeyCode), IntPtr.Zero), key };
            bool handled = (bool)target.GetType().GetMethod("ProcessCmdKey", Any).Invoke(target, args);
            Pump(milliseconds);
            return handled;
        }

        /// <summary>Clicks the item of the window's tool strip held in field with the mouse: Mono raises the strip's ItemClicked on the mouse-up over an item, not on PerformClick.</summary>
        public static void ClickStripItem(MainForm form, string field)
        {
            ToolStripItem item = Field<ToolStripItem>(form, field);
            MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 1, item.Bounds.X + item.Bounds.Width / 2, item.Bounds.Y + item.Bounds.Height / 2, 0);
            foreach (string name in new[] { "OnMouseMove", "OnMouseUp" })
                typeof(ToolStrip).GetMethod(name, Any).Invoke(item.Owner, new object[] { mouse });
            Pump(100);
        }

        public static List<ImageDockContent> Documents(MainForm form)
        {
            return Field<DockPanel>(form, "dockPanel").Documents.OfType<ImageDockContent>().ToList();
        }

        /// <summary>
        /// ProcessFiles past its licence check, for files: each opens through OpenDocument with the
        /// series options, and each document made is shown.
        /// </summary>
        public static void OpenFiles(MainForm form, params string[] files)
        {
            Type optionsType = typeof(MainForm).GetNestedType("FormOptions", BindingFlags.NonPublic);
            object options = Activator.CreateInstance(optionsType, true);
            typeof(MainForm).GetField("cacheInvalid", Any).SetValue(form, true);
            typeof(MainForm).GetField("isCancelled", Any).SetValue(form, false);
            MethodInfo open = typeof(MainForm).GetMethods(Any).First(m => m.Name == "OpenDocument" && m.GetParameters().Length == 5);
            foreach (string path in files)
            {
                object[] args = { null, path, files.Length, files, options };
                open.Invoke(form, args);
                if (args[0] != null)
                    Call(form, "ShowDocumentWithCallback", args[0], Delegate.CreateDelegate(typeof(Action<ImageDockContent>), form, "OnDocumentShown"));
                if ((bool)typeof(MainForm).GetField("isCancelled", Any).GetValue(form))
                    break;
            }
            Pump();
        }
    }

    /// <summary>
    /// The per-user data folders of this test run, set before any test and before the kit's own
    /// paths are resolved.
    /// </summary>
    internal static class TestDataFolders
    {
        /// <summary>
        /// Runs before any test: the per-user data folders (Mono takes them from XDG_CONFIG_HOME
        /// and XDG_DATA_HOME) become fresh folders beside the tests. The program names its folder
        /// after the folder it runs from, the same net48 in every checkout, so test runs of other
        /// checkouts on the machine would otherwise read, write and delete this run's settings
        /// and layout files between a window's close and the next window's start.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnDataFolders()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "user-data");
            string config = Path.Combine(folder, "config");
            // An application domain that a test starts finds them set already.
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == config)
                return;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's mark of a module initializer, which net48 does not hold.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.MainWindow
{
    /// <summary>
    /// A raw RGGB document opened by the main window through its raw-open dialog (red 160, green 80,
    /// blue 40 on every site of its colour, two 8x6 frames), with the editor pane shown (Ctrl+J).
    /// Modal forms other than the raw-open dialog go to nextDialog.
    /// </summary>
    public abstract class RawDocumentTest : IDisposable
    {
        protected readonly string path = Path.Combine(Path.GetTempPath(), "raw-" + Guid.NewGuid().ToString("N") + ".raw");
        protected readonly List<string> messages = new List<string>();
        protected readonly MainForm form;
        protected readonly ImageDockContent document;
        protected readonly EditorPanel editor;
        protected Func<Form, bool> nextDialog;

        protected RawDocumentTest()
        {
            WriteMosaic(path, 1);
            form = Open(messages, dialog =>
            {
                FilterPanel raw = dialog as FilterPanel;
                if (raw == null)
                    return nextDialog != null && nextDialog(dialog);
                FillRawDialog(raw, 8, 6);
                return true;
            });
            OpenFiles(form, path);
            document = Documents(form).Single();
            Key(form, Keys.Control | Keys.J, 300);
            editor = Field<EditorPanel>(form.ActiveContent, "editor");
        }

        public virtual void Dispose()
        {
            Close(form);
            File.Delete(path);
        }

        /// <summary>A click as the control raises it, then the window's own steps.</summary>
        protected static void Click(Control button, int pump = 600)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
            Pump(pump);
        }
    }
}

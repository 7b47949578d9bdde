using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking4;
using ImageFilters2;
using Installer;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.Batch
{
    [Collection("UI")]
    public class BatchTests
    {
        [Fact]
        public void RawFilesOpenedAtOnceWithTheBatchBoxAreCountedAndSavedBesideTheFolder()
        {
            // The raw-open dialog's batch box (hidden in its layout) and folder are set as the user
            // would, then OK: each file is decoded with the dialog's settings, counted in the
            // progress window and saved as PNG at "<folder> - <file name>)"; no document opens.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p16e-" + Guid.NewGuid().ToString("N"))).FullName;
            string target = Path.Combine(folder, "out");
            var messages = new List<string>();
            int dialogs = 0;
            // Only the raw-open dialog is filled in. The counter proves that one dialog served all
            // three files.
            MainForm form = Open(messages, dialog =>
            {
                FilterPanel panel = dialog as FilterPanel;
                if (panel == null)
                    return false;
                dialogs++;
                ((CheckBox)Field<Control>(panel, "sourceBox")).Checked = true;
                Field<TextBox>(panel, "folderTextBox").Text = target;
                FillRawDialog(panel, 8, 6);
                return true;
            });
            try
            {
                int before = messages.Count;
                // Three 8-bit RGGB mosaics: file n holds red 160, green 80, blue 40, divided by n + 1.
                string[] files = Enumerable.Range(0, 3).Select(n =>
                {
                    string path = Path.Combine(folder, "batch" + n + ".raw");
                    // Each file is 48 bytes, an 8×6 mosaic. i / 8 is the row: even rows alternate
                    // red and green, odd rows green and blue. For file 2 that gives red 160 / 3 =
                    // 53.
                    File.WriteAllBytes(path, Enumerable.Range(0, 48).Select(i => (byte)((i / 8 % 2 == 0 ? (i % 2 == 0 ? 160 : 80) : (i % 2 == 0 ? 80 : 40)) / (n + 1))).ToArray());
                    return path;
                }).ToArray();
                OpenFiles(form, files);
                // No message may appear during the batch; the joined messages explain a failure.
                Assert.True(before == messages.Count, string.Join("|", messages));
                Assert.Equal(1, dialogs);
                Assert.Empty(Documents(form));

                SetupForm progress = Application.OpenForms.OfType<SetupForm>().Single();
                Assert.Equal(3, ((ProgressBar)progress.progressBar).Value);
                Assert.Equal(3, ((ProgressBar)progress.progressBar).Maximum);
                Assert.Equal("3/3", ((Control)progress.statusLabel).Text);
                Assert.Equal(target, progress.HelpTarget);
                Assert.True(((Control)progress.launchButton).Enabled && ((Control)progress.cancelButton).Enabled);
                for (int n = 0; n < 3; n++)
                {
                    // The saved name is the target, " - ", the file name and ")", as the program
                    // forms it.
                    string saved = target + " - batch" + n + ".raw)";
                    // Bytes 1 to 3 of a PNG file read "PNG".
                    Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(saved), 1, 3));
                    using (Bitmap image = new Bitmap(saved))
                    {
                        Assert.Equal(new Size(8, 6), image.Size);
                        // The mosaic is uniform, so any pixel decodes to the file's colour. The
                        // integer division matches the bytes written.
                        Assert.Equal(Color.FromArgb(160 / (n + 1), 80 / (n + 1), 40 / (n + 1)).ToArgb(), image.GetPixel(3, 2).ToArgb());
                    }
                }

                // Cancel closes the finished progress window.
                ((Button)progress.cancelButton).PerformClick();
                Assert.True(progress.IsDisposed);
            }
            finally
            {
                // Progress windows are disposed even after a failure, so a later test's Single()
                // finds only its own window.
                foreach (SetupForm progress in Application.OpenForms.OfType<SetupForm>().ToArray())
                    progress.Dispose();
                Close(form);
                // The folder is deleted after the form closes, so no saved file is still open.
                Directory.Delete(folder, true);
            }
        }
    }
}

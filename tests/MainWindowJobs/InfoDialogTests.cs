using System.Linq;
using System.Windows.Forms;
using Resources2;
using SystemInfo;
using Xunit;

namespace Tests.MainWindowJobs
{
    [Collection("UI")]
    public class InfoDialogTests
    {
        [Fact]
        public void ADocumentLinkOpensItsTextOrSaysWhyNot()
        {
            // The links hand their document's resource name to ResourceTextForm. The names are
            // hidden strings, so no such resource is in the build: the text window refuses to
            // open and the system information window shows its reason instead.
            using (SystemInfoForm form = new SystemInfoForm())
            {
                form.Show();
                Application.DoEvents();
                LinkLabel link = form.Controls.OfType<LinkLabel>().First(l => l.Tag is string);
                string shown = null;
                Timer closer = new Timer { Interval = 50 };
                closer.Tick += (s, e) =>
                {
                    Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible && f.Modal);
                    if (open == null) return;
                    closer.Stop();
                    shown = open.GetType().Name + ": " + open.Text + ": " + string.Join(" ", open.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).Select(c => c.Text));
                    open.Close();
                };
                closer.Start();
                typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                closer.Dispose();
                Assert.NotNull(shown);
                Assert.Contains(ResourceStrings.agwv(148042), shown);
            }
        }
    }
}

using System.Linq;
using System.Windows.Forms;
using System;
using Installer;
using SystemInfo;
using Resources2;
using Xunit;

namespace Tests.StartupAndSettings
{
    /// <summary>
    /// Tests in the "UI" collection never run in parallel with each other, so only one of them
    /// shows forms at a time.
    /// </summary>
    [Collection("UI")]
    public class DialogTests
    {
        [Fact]
        public void TheNameValueDialogListsItsGroupsInTwoColumns()
        {
            using (App.Ui.MainForm form = new App.Ui.MainForm())
            {
                form.Show();
                // DoEvents lets the shown form handle its pending messages before its controls are
                // read.
                Application.DoEvents();

                // The form's only top-level table holds, as its first control, the two-column
                // table; each column holds three groups.
                TableLayoutPanel columns = (TableLayoutPanel)form.Controls.OfType<TableLayoutPanel>().Single().Controls[0];
                FlowLayoutPanel left = (FlowLayoutPanel)columns.GetControlFromPosition(0, 0);
                FlowLayoutPanel right = (FlowLayoutPanel)columns.GetControlFromPosition(1, 0);
                Assert.Equal(3, left.Controls.Count);
                Assert.Equal(3, right.Controls.Count);

                // The first group: its title row, then nine name/value rows.
                TableLayoutPanel first = (TableLayoutPanel)left.Controls[0];
                Assert.Equal(10, first.RowCount);
                Assert.Equal(ResourceStrings.agwv(148096), first.GetControlFromPosition(0, 0).Text);
                Assert.Equal(ResourceStrings.agwv(148140), first.GetControlFromPosition(0, 1).Text);
                Assert.Equal(ResourceStrings.agwv(148176), first.GetControlFromPosition(1, 1).Text);
            }
        }

        [Fact]
        public void TheSystemInfoTableIsFilledAndCopied()
        {
            using (SystemInfoForm form = new SystemInfoForm())
            {
                form.Show();
                Application.DoEvents();

                TableLayoutPanel table = form.Controls.OfType<TableLayoutPanel>().Single();
                Assert.Equal(11, table.RowCount);
                Assert.Equal(ResourceStrings.agwv(146316), table.GetControlFromPosition(0, 4).Text);
                Assert.Equal(Environment.OSVersion.VersionString, table.GetControlFromPosition(1, 4).Text);
                Assert.EndsWith(Environment.Version.ToString(), table.GetControlFromPosition(1, 2).Text);

                // The copy button is found by its caption, and the clipboard text is read right
                // after the click.
                form.Controls.OfType<Button>().Single(b => b.Text == ResourceStrings.agwv(147224)).PerformClick();
                string copied = Clipboard.GetText();
                Assert.StartsWith(ResourceStrings.agwv(6846), copied);
                Assert.Contains(ResourceStrings.agwv(147468) + Environment.OSVersion.VersionString, copied);
            }
        }

        [Fact]
        public void TheProgressWindowClosesOnCancel()
        {
            // No using block: the cancel click itself must dispose the form, which IsDisposed
            // checks.
            SetupForm form = new SetupForm();
            form.Show();
            Application.DoEvents();
            Assert.IsType<ProgressBar>(form.progressBar);
            Assert.Equal(ResourceStrings.agwv(118064), ((Control)form.cancelButton).Text);

            ((Button)form.cancelButton).PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}

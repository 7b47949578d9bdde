using System;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using Licensing2;
using Licensing3;
using LicensingUi;
using MachineId;
using Resources2;
using Xunit;

namespace Tests.P2
{
    [Collection("UI")]
    public class LicenseFormTests
    {
        [Fact]
        public void WithoutALicenceTheDialogShowsTheMachineIdAndCopiesItsRows()
        {
            using (LicenseForm form = new LicenseForm())
            {
                form.Show();
                Application.DoEvents();

                TableLayoutPanel table = form.Controls.OfType<TableLayoutPanel>().Single();
                Assert.Equal(4, table.RowCount);
                Assert.Equal(ResourceStrings.agwv(248212), table.GetControlFromPosition(0, 3).Text);
                Assert.Equal(MachineIdentity.ComputeMachineHash(), table.GetControlFromPosition(1, 3).Text);
                Assert.Equal(ResourceStrings.agwv(248000), StatusText(form));
                Assert.False(Button(form, 247886).Enabled);
                Assert.False(Button(form, 247962).Enabled);

                Button(form, 147224).PerformClick();
                string copied = Clipboard.GetText();
                Assert.StartsWith(ResourceStrings.agwv(248436), copied);
                Assert.Contains(MachineIdentity.ComputeMachineHash(), copied);
            }
        }

        [Fact]
        public void ConnectAsksFirstThenTheKeyIsRefused()
        {
            using (LicenseForm form = new LicenseForm())
            {
                form.Show();
                Application.DoEvents();

                string emptyKeyMessage = null, refusal = null;
                bool confirmed = false;
                Timer driver = new Timer { Interval = 50 };
                driver.Tick += (sender, args) =>
                {
                    Form open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != form);
                    ConnectDialog connect = open as ConnectDialog;
                    if (connect == null && open != null && !confirmed)
                    {
                        // The confirmation prompt: OK goes on to the connect dialog.
                        confirmed = true;
                        open.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick();
                    }
                    else if (connect != null)
                    {
                        driver.Stop();
                        connect.keyBox.Text = "";
                        connect.connectButton.PerformClick();
                        emptyKeyMessage = connect.statusLabel.Text;
                        connect.keyBox.Text = "ABCD-EFGH-IJKL-MNOP";
                        connect.connectButton.PerformClick();
                        refusal = connect.statusLabel.Text;
                        connect.DialogResult = DialogResult.Cancel;
                    }
                };
                driver.Start();
                Button(form, 247932).PerformClick();
                driver.Dispose();

                Assert.True(confirmed);
                Assert.Equal("Enter the licence key first.", emptyKeyMessage);
                // The licence server's address is hidden, so the activation request fails: its
                // refusal is shown, nothing is stored and the dialog keeps its no-licence state.
                Assert.False(string.IsNullOrEmpty(refusal));
                Assert.NotEqual(emptyKeyMessage, refusal);
                Assert.Null(LicenseStore.LoadLicenseState());
                Assert.Null(LicenseManager.GetCurrentLicense());
                Assert.Equal(ResourceStrings.agwv(248000), StatusText(form));
            }
        }

        private static Button Button(Form form, int textId)
        {
            return form.Controls.OfType<Button>().Single(b => b.Text == ResourceStrings.agwv(textId));
        }

        private static string StatusText(Form form)
        {
            return form.Controls.OfType<Label>().Single().Text;
        }
    }
}

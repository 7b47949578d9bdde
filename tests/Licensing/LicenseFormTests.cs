using System;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using Licensing2;
using Licensing3;
using LicensingUi;
using MachineId;
using Resources2;
using Session;
using Xunit;

namespace Tests.Licensing
{
    /// <summary>
    /// xUnit runs tests in one collection one at a time. These tests share OpenForms, the clipboard
    /// and the licence state.
    /// </summary>
    [Collection("UI")]
    public class LicenseFormTests
    {
        [Fact]
        public void WithoutALicenceTheDialogShowsTheMachineIdAndCopiesItsRows()
        {
            using (LicenseForm form = new LicenseForm())
            {
                form.Show();
                // DoEvents lets the shown form process pending messages before its controls are
                // read.
                Application.DoEvents();

                TableLayoutPanel table = form.Controls.OfType<TableLayoutPanel>().Single();
                // Row 3 holds the machine-id label and its value.
                Assert.Equal(4, table.RowCount);
                Assert.Equal(ResourceStrings.agwv(248212), table.GetControlFromPosition(0, 3).Text);
                Assert.Equal(MachineIdentity.ComputeMachineHash(), table.GetControlFromPosition(1, 3).Text);
                Assert.Equal(ResourceStrings.agwv(248000), StatusText(form));
                Assert.False(Button(form, 247886).Enabled);
                Assert.False(Button(form, 247962).Enabled);

                Button(form, 147224).PerformClick();
                // Clipboard access needs an STA thread, so this test must run on one.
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
                // A WinForms Timer ticks on the UI thread through the modal dialog's message loop.
                // That lets it drive dialogs while PerformClick blocks.
                Timer driver = new Timer { Interval = 50 };
                driver.Tick += (sender, args) =>
                {
                    // This picks the most recently opened visible modal form other than the
                    // licence form.
                    Form open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && f != form);
                    ConnectDialog connect = open as ConnectDialog;
                    // The flag makes sure the first prompt is answered only once.
                    if (connect == null && open != null && !confirmed)
                    {
                        // The confirmation prompt: OK goes on to the connect dialog.
                        confirmed = true;
                        open.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick();
                    }
                    else if (connect != null)
                    {
                        // The timer stops first so later ticks cannot act on the dialog again.
                        driver.Stop();
                        connect.keyBox.Text = "";
                        connect.connectButton.PerformClick();
                        emptyKeyMessage = connect.statusLabel.Text;
                        connect.keyBox.Text = "ABCD-EFGH-IJKL-MNOP";
                        connect.connectButton.PerformClick();
                        refusal = connect.statusLabel.Text;
                        // Setting DialogResult on a modal form closes it and lets the click below
                        // return.
                        connect.DialogResult = DialogResult.Cancel;
                    }
                };
                driver.Start();
                // This blocks until the prompt and the connect dialog have closed.
                Button(form, 247932).PerformClick();
                driver.Dispose();

                Assert.True(confirmed);
                // An empty key is not sent: nothing is shown for it.
                Assert.Equal(string.Empty, emptyKeyMessage);
                // The licence server's address is hidden, so the activation request fails: its
                // refusal is shown, nothing is stored and the dialog keeps its no-licence state.
                Assert.False(string.IsNullOrEmpty(refusal));
                Assert.NotEqual(emptyKeyMessage, refusal);
                // A refused key must leave nothing stored.
                Assert.Null(LicenseStore.LoadLicenseState());
                Assert.Null(LicenseManager.GetCurrentLicense());
                Assert.Equal(ResourceStrings.agwv(248000), StatusText(form));
            }
        }

        [Fact]
        public void WithoutALicenceAFeatureAsksFirstThenOffersTheLicenceDialog()
        {
            string asked = null;
            bool licenceShown = false;
            DialogResult answer = DialogResult.Cancel;
            Timer driver = new Timer { Interval = 50 };
            driver.Tick += (sender, args) =>
            {
                // ToArray takes a snapshot because closing a form changes OpenForms while it is
                // being enumerated.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
                {
                    if (open is LicenseForm)
                    {
                        licenceShown = true;
                        open.Close();
                    }
                    else if (open.Text == ResourceStrings.agwv(159064) && open.Modal)
                    {
                        // Joining every nested control's text lets the assertion find the message
                        // wherever it sits in the layout.
                        asked = string.Join("\n", Descendants(open).Select(c => c.Text));
                        ((Button)(answer == DialogResult.OK ? open.AcceptButton : open.CancelButton)).PerformClick();
                    }
                }
            };
            driver.Start();
            try
            {
                // Closing the question with Cancel refuses the feature; the licence dialog stays shut.
                Assert.False(SessionGuard.ShowConfirmation(null, fu.DockState2.Export));
                Assert.Contains(ResourceStrings.agwv(251004) + ResourceStrings.agwv(251172) + ResourceStrings.agwv(251030), asked);
                Assert.False(licenceShown);

                // OK opens the licence dialog; once it closes the feature is still refused.
                answer = DialogResult.OK;
                // Resetting this means the NotNull check shows the question was asked again.
                asked = null;
                Assert.False(SessionGuard.ShowConfirmation(null, fu.DockState2.Export));
                Assert.NotNull(asked);
                Assert.True(licenceShown);
            }
            finally
            {
                driver.Dispose();
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            // This walks the controls depth first, each parent before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        private static Button Button(Form form, int textId)
        {
            // Single throws unless exactly one direct button carries the text.
            return form.Controls.OfType<Button>().Single(b => b.Text == ResourceStrings.agwv(textId));
        }

        private static string StatusText(Form form)
        {
            // The form is expected to hold exactly one direct label, the status line.
            return form.Controls.OfType<Label>().Single().Text;
        }
    }
}

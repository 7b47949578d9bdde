using System.Windows.Forms;
using App.Dialogs;
using Licensing2;
using Licensing3;
using Xunit;

namespace Tests.P2
{
    [Collection("UI")]
    public class ConnectDialogTests
    {
        [Fact]
        public void AnEmptyKeyGetsTheDialogsMessageAndAKeyIsRefusedByTheServer()
        {
            using (ConnectDialog dialog = new ConnectDialog())
            {
                dialog.Show();

                dialog.keyBox.Text = "   ";
                dialog.connectButton.PerformClick();
                Assert.Equal("Enter the licence key first.", dialog.statusLabel.Text);
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);

                // The licence server's address is hidden, so the activation request fails: the
                // server's refusal is shown and nothing is stored.
                dialog.keyBox.Text = "ABCD-EFGH-IJKL-MNOP";
                dialog.connectButton.PerformClick();
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
                Assert.NotEqual("Enter the licence key first.", dialog.statusLabel.Text);
                Assert.False(string.IsNullOrEmpty(dialog.statusLabel.Text));
                Assert.Null(LicenseStore.LoadLicenseState());
                Assert.Null(LicenseManager.GetCurrentLicense());
                Assert.True(dialog.connectButton.Enabled);
            }
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Licensing.Errors;
using Licensing2;
using Resources2;

namespace App.Dialogs
{
    /// <summary>
    /// The licence dialog's Connect step: takes a licence key and has the licence server activate
    /// it for this machine. The dialog closes with OK only once the key was activated and stored;
    /// an empty key is not sent, and the server's refusal is shown in the dialog, which stays open.
    /// </summary>
    internal sealed class ConnectDialog : Form
    {
        internal readonly TextBox keyBox;
        internal readonly Label statusLabel;
        internal readonly Button connectButton;

        public ConnectDialog()
        {
            Text = ResourceStrings.agwv(247932);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 170);

            keyBox = new TextBox { Location = new Point(20, 44), Size = new Size(380, 24) };
            statusLabel = new Label { Location = new Point(20, 76), Size = new Size(380, 44), AutoEllipsis = true };

            connectButton = new Button { Text = ResourceStrings.agwv(7600), Location = new Point(218, 128), Size = new Size(88, 30) };
            connectButton.Click += ConnectButton_Click;
            Button cancelButton = new Button { Text = ResourceStrings.agwv(7620), Location = new Point(314, 128), Size = new Size(88, 30), DialogResult = DialogResult.Cancel };

            Controls.Add(keyBox);
            Controls.Add(statusLabel);
            Controls.Add(connectButton);
            Controls.Add(cancelButton);
            AcceptButton = connectButton;
            CancelButton = cancelButton;
        }

        private void ConnectButton_Click(object sender, EventArgs args)
        {
            string key = keyBox.Text.Trim();
            if (key.Length == 0)
            {
                keyBox.Focus();
                return;
            }

            try
            {
                connectButton.Enabled = false;
                LicenseManager.ActivateLicense(key);
                DialogResult = DialogResult.OK;
            }
            catch (LicenseException ex)
            {
                statusLabel.Text = (string)LicenseManager.DescribeError(ex.Message);
            }
            catch (Exception ex)
            {
                statusLabel.Text = ex.Message;
            }
            finally
            {
                connectButton.Enabled = true;
            }
        }
    }
}

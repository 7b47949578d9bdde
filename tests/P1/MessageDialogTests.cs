using System.Linq;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Tests.P1
{
    [Collection("UI")]
    public class MessageDialogTests
    {
        [Fact]
        public void AMessageShowsItsTextAndReturnsTheButtonPressed()
        {
            string shownText = null;
            Timer closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "caption");
                if (box == null) return;
                closer.Stop();
                shownText = string.Join("\n", Descendants(box).Select(c => c.Text));
                ((Button)box.CancelButton).PerformClick();
            };
            closer.Start();

            DialogResult result = MessageDialogs.ShowMessage("the message", "caption", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            Assert.Equal(DialogResult.No, result);
            Assert.Contains("the message", shownText);
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child)) yield return grandChild;
            }
        }
    }
}

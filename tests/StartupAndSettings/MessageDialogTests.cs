using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Settings;
using Common;
using Xunit;

namespace Tests.StartupAndSettings
{
    [Collection("UI")]
    public class MessageDialogTests
    {
        [Fact]
        public void AMessageShowsItsTextAndReturnsTheButtonPressed()
        {
            string shownText = null;
            // ShowMessage blocks in a modal loop; a Windows Forms timer ticks inside that loop, so
            // it can find and close the box. It polls every 50 ms.
            Timer closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "caption");
                // A tick before the box is open does nothing and waits for the next one.
                if (box == null) return;
                closer.Stop();
                // The text is gathered before the click closes the box.
                shownText = string.Join("\n", Descendants(box).Select(c => c.Text));
                ((Button)box.CancelButton).PerformClick();
            };
            closer.Start();

            DialogResult result = MessageDialogs.ShowMessage("the message", "caption", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // The box is closed through its cancel button; with YesNo that gives No.
            Assert.Equal(DialogResult.No, result);
            Assert.Contains("the message", shownText);
        }

        [Fact]
        public void AnEditAcceptedWithEnterAtOnceIsWrittenBeforeTheClosingListenersRun()
        {
            ConfigEntry entry = new ConfigEntry("name", "old", ConfigEntry.EntryKind.Text);
            List<ConfigEntry> entries = new List<ConfigEntry> { entry };
            string seenOnClosing = null;
            Action<object, ConfigEntry.ChangeEventArgs> listener = (s, e) => seenOnClosing = entry.Value;
            Timer typist = new Timer { Interval = 50 };
            typist.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "input caption");
                if (box == null) return;
                typist.Stop();
                TextBox text = Descendants(box).OfType<TextBox>().Single();
                // With the text box active, the Enter key below is handled as if pressed in it.
                box.ActiveControl = text;
                text.Text = "new";
                // Enter in the box, well within the one-second debounce of the edit.
                typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(text, new object[] { Keys.Enter });
            };
            // The listener is registered through a static method, so the finally block removes it;
            // otherwise it would also run in later tests.
            MessageDialogs.AddClosingListener(listener);
            DialogResult result;
            try
            {
                typist.Start();
                result = MessageDialogs.ShowInputDialog("input caption", "the message", ref entries, ad.DialogKind.None, MessageBoxButtons.OKCancel);
            }
            finally
            {
                MessageDialogs.RemoveClosingListener(listener);
                typist.Dispose();
            }

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("new", entry.Value);
            // The listener saw "new", so the value was written before the closing listeners ran,
            // not after the debounce.
            Assert.Equal("new", seenOnClosing);
        }

        [Fact]
        public void ClosingTheInputDialogByItsTitleBarCancelsItWithoutRunningTheListeners()
        {
            List<ConfigEntry> entries = new List<ConfigEntry> { new ConfigEntry("name", "old", ConfigEntry.EntryKind.Text) };
            bool listenerRan = false;
            Action<object, ConfigEntry.ChangeEventArgs> listener = (s, e) => listenerRan = true;
            Timer closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "input caption");
                if (box == null) return;
                closer.Stop();
                // The dialog opens with the OK button focused; the title bar's close button closes it.
                box.Close();
            };
            // The listener is removed in finally, as in the test above.
            MessageDialogs.AddClosingListener(listener);
            DialogResult result;
            try
            {
                closer.Start();
                result = MessageDialogs.ShowInputDialog("input caption", "the message", ref entries, ad.DialogKind.None, MessageBoxButtons.OKCancel);
            }
            finally
            {
                MessageDialogs.RemoveClosingListener(listener);
                closer.Dispose();
            }

            Assert.Equal(DialogResult.Cancel, result);
            // A title-bar close gives Cancel, and no listener runs.
            Assert.False(listenerRan);
        }

        /// <summary>
        /// Yields every control under the parent depth-first, each parent before its children.
        /// </summary>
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

using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Tests.Controls
{
    /// <summary>
    /// Shows a dialog modally, as its callers do, and runs the user's steps once it is on screen.
    /// A failed step or a dialog that never closes ends the dialog with Abort and fails the test.
    /// </summary>
    internal static class DialogRunner
    {
        public static DialogResult Run(Form dialog, Action<Form> steps)
        {
            Exception failure = null;
            dialog.Shown += (s, e) => dialog.BeginInvoke(new Action(() =>
            {
                try
                {
                    steps(dialog);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    dialog.DialogResult = DialogResult.Abort;
                }
            }));
            using (Timer guard = new Timer { Interval = 20000 })
            {
                guard.Tick += (s, e) =>
                {
                    guard.Stop();
                    failure = failure ?? new TimeoutException("the dialog did not close");
                    dialog.DialogResult = DialogResult.Abort;
                };
                guard.Start();
                DialogResult result = dialog.ShowDialog();
                if (failure != null)
                {
                    throw new Exception("dialog step failed: " + failure.Message, failure);
                }
                return result;
            }
        }

        /// <summary>
        /// Presses OK on a dialog shown modeless and asks it to close, as the modal loop would.
        /// The refusal's message (through MessageDialogs) is closed and its texts returned; the
        /// dialog must stay open.
        /// </summary>
        public static string PressOkAndClose(Form dialog)
        {
            StringBuilder shown = new StringBuilder();
            using (Timer closer = DismissMessages(dialog, shown))
            {
                dialog.AcceptButton.PerformClick();
                if (dialog.DialogResult == DialogResult.OK)
                {
                    Exception ignored = Record(() => dialog.Close());
                }
            }
            return shown.ToString();
        }

        private static Exception Record(Action action)
        {
            try
            {
                action();
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        private static Timer DismissMessages(Form dialog, StringBuilder shown)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f != dialog && f.Visible).ToArray())
                {
                    shown.AppendLine(string.Join("\n", All<Control>(other).Select(c => c.Text)));
                    other.Close();
                }
            };
            timer.Start();
            return timer;
        }

        public static T Find<T>(Control parent) where T : Control
        {
            return All<T>(parent).First();
        }

        public static T[] All<T>(Control parent) where T : Control
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All<Control>(c))).OfType<T>().ToArray();
        }
    }
}

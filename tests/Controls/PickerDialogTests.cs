using System.Collections;
using System.Linq;
using System.Windows.Forms;
using App.Options;
using SelectionDialogs;
using Xunit;

namespace Tests.Controls
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so only one of these dialogs is up
    /// at a time.
    /// </summary>
    [Collection("UI")]
    public class PickerDialogTests
    {
        [Fact]
        public void ItemPickerRefusesOkWithoutAPickAndReturnsThePickedIndex()
        {
            using (ItemPickerForm picker = new ItemPickerForm())
            {
                picker.HeaderText = "pick";
                picker.Items = new ArrayList { "first", "second", "third" };
                DialogResult result = DialogRunner.Run(picker, form =>
                {
                    Button ok = (Button)form.AcceptButton;
                    // OK starts disabled and is enabled only once a list item is selected.
                    Assert.False(ok.Enabled);
                    ListView list = DialogRunner.Find<ListView>(form);
                    list.Items[1].Selected = true;
                    Assert.True(ok.Enabled);
                    ok.PerformClick();
                });

                Assert.Equal(DialogResult.OK, result);
                // SelectedIndex is zero-based, so 1 is "second".
                Assert.Equal(1, picker.SelectedIndex);
            }
        }

        [Fact]
        public void OptionsDialogReturnsTheChosenBinLayout()
        {
            using (OptionsDialog options = new OptionsDialog())
            {
                // As the histogram export sets it up without live data: only the default layout.
                ((RadioButton)options.OptionThree).Checked = true;
                ((RadioButton)options.OptionOne).Enabled = false;
                ((RadioButton)options.OptionTwo).Enabled = true;
                DialogResult result = DialogRunner.Run(options, form =>
                {
                    // The check made before the dialog was shown is still in place once it runs.
                    Assert.True(((RadioButton)options.OptionThree).Checked);
                    ((RadioButton)options.OptionTwo).PerformClick();
                    // Single throws unless exactly one button closes the dialog with OK.
                    DialogRunner.All<Button>(form).Single(b => b.DialogResult == DialogResult.OK).PerformClick();
                });

                Assert.Equal(DialogResult.OK, result);
                // Clicking OptionTwo unchecks the other two, including OptionOne, which stayed
                // disabled.
                Assert.True(((RadioButton)options.OptionTwo).Checked);
                Assert.False(((RadioButton)options.OptionOne).Checked);
                Assert.False(((RadioButton)options.OptionThree).Checked);
            }
        }
    }
}

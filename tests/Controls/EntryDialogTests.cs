using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AutoCompleteDialogs;
using CheckListDialogs;
using ComboBoxRendering;
using ImageDialogs;
using Rendering5;
using TextBoxControls;
using Xunit;

namespace Tests.Controls
{
    [Collection("UI")]
    public class EntryDialogTests
    {
        [Fact]
        public void TextEntryOffersTheSavedTextsAndReturnsTheTrimmedName()
        {
            using (TextEntryDialog dialog = new TextEntryDialog(null, new List<string> { "alpha", " ", "beta" }))
            {
                // Run returns once the OK click closes the modal dialog.
                DialogResult result = DialogRunner.Run(dialog, form =>
                {
                    // Blank saved texts are not offered.
                    Assert.Equal(new object[] { "alpha", "beta" }, DialogRunner.Find<OwnerDrawComboBox>(form).Items.Cast<object>());
                    DialogRunner.Find<StyledTextBox>(form).Text = "  gamma ";
                    form.AcceptButton.PerformClick();
                });

                Assert.Equal(DialogResult.OK, result);
                // The entered "  gamma " comes back trimmed.
                Assert.Equal("gamma", dialog.EnteredText());
            }
        }

        [Fact]
        public void TextEntryRefusesAnEmptyName()
        {
            // "   " trims to empty and must be refused.
            using (TextEntryDialog dialog = new TextEntryDialog("   ", null))
            {
                // The dialog is shown modeless, so PressOkAndClose can act without a modal loop.
                dialog.Show();
                DialogRunner.PressOkAndClose(dialog);
                Assert.True(dialog.Visible);
                Assert.False(dialog.IsDisposed);
            }
        }

        [Fact]
        public void CheckListStartsAllTickedAndReturnsTheTickedCodes()
        {
            using (CheckListDialog dialog = new CheckListDialog("delete", new List<string> { "first", "second", "third" }))
            {
                DialogResult result = DialogRunner.Run(dialog, form =>
                {
                    CheckedListBox list = DialogRunner.Find<CheckedListBox>(form);
                    // All three items start ticked.
                    Assert.Equal(3, list.CheckedItems.Count);
                    list.SetItemChecked(1, false);
                    form.AcceptButton.PerformClick();
                });

                Assert.Equal(DialogResult.OK, result);
                // The remaining ticked items come back in list order.
                Assert.Equal(new[] { "first", "third" }, dialog.GetCheckedValues());
            }
        }

        [Fact]
        public void CheckListRefusesOkWithNothingTicked()
        {
            using (CheckListDialog dialog = new CheckListDialog("delete", new List<string> { "first" }))
            {
                dialog.Show();
                DialogRunner.Find<CheckedListBox>(dialog).SetItemChecked(0, false);
                DialogRunner.PressOkAndClose(dialog);
                Assert.True(dialog.Visible);
                Assert.Empty(dialog.GetCheckedValues());
            }
        }

        [Fact]
        public void ImageOptionsWritesNoValueForAZeroWidthNorForAHiddenBitDepth()
        {
            using (ImageOptionsDialog dialog = new ImageOptionsDialog(640, 480, "", 8, 0, false, MatchMode.Default, 1, false))
            {
                dialog.Show();
                // The first TextBox in All order is the width field, as its "640" shows.
                TextBox width = DialogRunner.All<TextBox>(dialog)[0];
                Assert.Equal("640", width.Text);
                width.Text = "0";
                // The size check refuses it with its message, and the dialog stays open.
                Assert.Contains("_171532", DialogRunner.PressOkAndClose(dialog));
                Assert.True(dialog.Visible);

                // With a valid size the bit-depth check parses the chosen list item, a hidden
                // string here, and refuses it with its own message.
                width.Text = "640";
                Assert.Contains("_171576", DialogRunner.PressOkAndClose(dialog));
                Assert.True(dialog.Visible);
                // After both refusals, no width, height or bit depth has been written, so all read
                // as 0.
                Assert.Equal(0, dialog.GetWidth());
                Assert.Equal(0, dialog.GetHeight());
                Assert.Equal(0, dialog.BitDepth);
            }
        }
    }
}

using System.Windows.Forms;
using Rendering;
using ResolutionPicker;
using Xunit;

namespace Tests.Controls
{
    [Collection("UI")]
    public class ResolutionDialogTests
    {
        /// <summary>
        /// The title is the size, e.g. "640x480".
        /// </summary>
        private static FrameInfo Frame(int width, int height, long frames)
        {
            FrameInfo frame = new FrameInfo { Width = width, Height = height, FrameCount = frames };
            frame.SetTitle(width + "x" + height);
            return frame;
        }

        [Fact]
        public void ListsLargestFirstPreselectsTheMatchAndReturnsThePickedSize()
        {
            FrameInfo small = Frame(320, 240, 8);
            FrameInfo match = Frame(640, 480, 2);
            FrameInfo large = Frame(1920, 1080, 1);
            // The last two arguments are the size to preselect, here the 640 x 480 frame.
            using (ResolutionDialog dialog = new ResolutionDialog("sizes", new[] { small, match, large }, 640, 480))
            {
                DialogResult result = DialogRunner.Run(dialog, form =>
                {
                    DataGridView grid = DialogRunner.Find<DataGridView>(form);
                    // The frames are passed smallest first but listed by descending width, which
                    // is the first column.
                    Assert.Equal(new object[] { 1920, 640, 320 }, new[] { grid.Rows[0].Cells[0].Value, grid.Rows[1].Cells[0].Value, grid.Rows[2].Cells[0].Value });
                    // The current row is the preselected match, at index 1 after sorting.
                    Assert.Equal(1, grid.CurrentRow.Index);
                    // The frame count and megapixel columns show the row's values.
                    Assert.Equal(8L, grid.Rows[2].Cells[2].Value);
                    // The megapixel column is text: 1920 * 1080 = 2,073,600 pixels shows as "2.1".
                    Assert.Equal((1.0 * 1920 * 1080 / 1000000).ToString("0.0"), grid.Rows[0].Cells[3].Value);
                    // Moving the current cell to row 0 picks the largest frame.
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    form.AcceptButton.PerformClick();
                });

                Assert.Equal(DialogResult.OK, result);
                // Both accessors return the very instance passed in.
                Assert.Same(large, dialog.SelectedFrame);
                Assert.Same(large, dialog.GetSelectedImage());
            }
        }

        [Fact]
        public void WithNoSizeOkKeepsTheDialogOpenAndNothingIsSelected()
        {
            // With a null frame list the grid is empty and nothing can be picked.
            using (ResolutionDialog dialog = new ResolutionDialog("sizes", null, 640, 480))
            {
                DialogResult result = DialogRunner.Run(dialog, form =>
                {
                    // OK without a pick neither closes the dialog nor sets a result.
                    form.AcceptButton.PerformClick();
                    Assert.True(form.Visible);
                    Assert.Equal(DialogResult.None, form.DialogResult);
                    form.CancelButton.PerformClick();
                });

                Assert.Equal(DialogResult.Cancel, result);
                Assert.Null(dialog.SelectedFrame);
            }
        }
    }
}

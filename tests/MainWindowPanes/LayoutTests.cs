using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using Xunit;

namespace Tests.MainWindowPanes
{
    /// <summary>The View menu's layouts of the most recent documents, and which of them it offers.</summary>
    [Collection("UI")]
    public class LayoutTests : MainWindowTest
    {
        // View menu: reset, 2 side by side, 2 stacked, 3 rows, 1 plus 2, 3 columns, 2x2, 3x2, grid.
        private static readonly string[] LayoutItems = { "cachedSlot93", "cachedSlot113", "cachedSlot90", "cachedSlot114", "cachedSlot91", "blockLabel", "cachedSlot92", "cachedSlot116", "cachedSlot111" };

        private bool[] Offered()
        {
            MenuItem("cachedSlot36").PerformClick();
            return LayoutItems.Select(name => MenuItem(name).Enabled).ToArray();
        }

        private Rectangle[] Apply(string item, IEnumerable<ImageDockContent> documents)
        {
            MenuItem(item).PerformClick();
            Pump();
            return documents.Select(document => document.Pane.Bounds).ToArray();
        }

        private static void Near(int expected, int actual) => Assert.InRange(actual, expected - 6, expected + 6);

        [Fact]
        public void TheMenuOffersTheLayoutsTheDocumentsFillAndPlacesTheMostRecent()
        {
            OpenPlainDocuments(2);
            Assert.Equal(new[] { true, true, true, false, false, false, false, false, true }, Offered());
            OpenPlainDocuments(4);
            Assert.All(Offered(), Assert.True);
            // The documents in the order they were last active, the newest last.
            var recent = Main.DockPanes.ToList();
            Assert.Equal(6, recent.Count);
            int width = Dock.DocumentWindowBounds.Width, height = Dock.DocumentWindowBounds.Height;

            // 3 columns of the three most recent, equal widths.
            Rectangle[] columns = Apply("blockLabel", recent.Skip(3));
            Assert.Equal(3, columns.Distinct().Count());
            Assert.All(columns, r => Assert.Equal(columns[0].Top, r.Top));
            Assert.True(columns[0].Right <= columns[1].Left && columns[1].Right <= columns[2].Left);
            Assert.All(columns, r => Near(width / 3, r.Width));

            // 1 plus 2: the first at full height on the left, the other two stacked on its right.
            Rectangle[] onePlusTwo = Apply("cachedSlot91", recent.Skip(3));
            Near(height, onePlusTwo[0].Height);
            Assert.Equal(onePlusTwo[1].Left, onePlusTwo[2].Left);
            Assert.True(onePlusTwo[1].Left >= onePlusTwo[0].Right && onePlusTwo[2].Top >= onePlusTwo[1].Bottom);
            Near(height / 2, onePlusTwo[1].Height);

            // 2x2 of the four most recent, row by row.
            Rectangle[] quarters = Apply("cachedSlot92", recent.Skip(2));
            Assert.Equal(quarters[0].Top, quarters[1].Top);
            Assert.Equal(quarters[2].Top, quarters[3].Top);
            Assert.Equal(quarters[0].Left, quarters[2].Left);
            Assert.Equal(quarters[1].Left, quarters[3].Left);
            Assert.True(quarters[1].Left >= quarters[0].Right && quarters[2].Top >= quarters[0].Bottom);
            Assert.All(quarters, r => { Near(width / 2, r.Width); Near(height / 2, r.Height); });

            // 3x2 of all six: three columns, each split in two rows.
            Rectangle[] six = Apply("cachedSlot116", recent);
            Assert.Equal(6, six.Distinct().Count());
            Assert.All(six.Take(3), r => Assert.Equal(six[0].Top, r.Top));
            Assert.All(six.Skip(3), r => Assert.Equal(six[3].Top, r.Top));
            for (int column = 0; column < 3; column++)
                Assert.Equal(six[column].Left, six[column + 3].Left);
            Assert.All(six, r => { Near(width / 3, r.Width); Near(height / 2, r.Height); });
        }

        [Fact]
        public void TheGridPutsFiveDocumentsInTwoRowsOfThreeColumnsTheLastHoldingOne()
        {
            OpenPlainDocuments(5);
            var order = Main.DockPanes.ToList();
            Rectangle[] grid = Apply("cachedSlot111", order);
            int height = Dock.DocumentWindowBounds.Height;
            // The first four fill a 2 x 2 block row by row; the fifth takes the last column whole.
            Assert.Equal(grid[0].Top, grid[1].Top);
            Assert.Equal(grid[2].Top, grid[3].Top);
            Assert.True(grid[2].Top >= grid[0].Bottom);
            Assert.Equal(grid[0].Left, grid[2].Left);
            Assert.True(grid[4].Left >= grid[1].Right && grid[4].Left >= grid[3].Right);
            Near(height, grid[4].Height);
        }
    }
}

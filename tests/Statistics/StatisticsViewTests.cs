using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Rendering;
using Metrics;
using Reporting;
using Xunit;

namespace Tests.Statistics
{
    [Collection("UI")]
    public class StatisticsViewTests
    {
        [Fact]
        public void ChannelRowsAndTheHoverSummaryShowTheStatistics()
        {
            ImageDescriptor descriptor = new ImageDescriptor { Width = 8, Height = 4, BitDepth = 8 };
            LatencyStats red = new LatencyStats { Name = "R", Min = 0, Max = 255, Mean = 101.875, StdDev = 88.25, Median = 100 };
            red.SetTotal(32);
            descriptor.Channels.Add(red);
            using (StatisticsView view = new StatisticsView())
            {
                DataGridView grid = (DataGridView)typeof(StatisticsView).GetField("_channelsGrid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                // A summary set before PopulateInfo adds no rows to the grid.
                view.SetSummaryText("R", 100, 32, 12.5);
                Assert.Equal(0, grid.Rows.Count);

                view.PopulateInfo(descriptor);
                Assert.Equal(1, grid.Rows.Count);
                // The count comes from SetTotal, and mean and deviation are shown to four
                // decimals: 101.875 becomes "101.8750".
                Assert.Equal(new object[] { "R", "32", "0", "255", "101.8750", "88.2500", "100" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Take(7).Select(cell => cell.Value));

                // The hovered bin as the histogram pane reports it: 4 of 32 pixels.
                view.SetSummaryText("R", 100, 4, 12.5);
                Label summary = (Label)typeof(StatisticsView).GetField("_summaryValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                // The percentage is the argument as given, shown to four decimals. It is not
                // computed from 4 and 32.
                Assert.Equal("R_258048100_2580564 (12.5000%)", summary.Text);
                view.ClearSummary();
                Assert.Equal("N/A", summary.Text);

                // Passing null empties the grid.
                view.PopulateInfo(null);
                Assert.Equal(0, grid.Rows.Count);
            }
        }
    }
}

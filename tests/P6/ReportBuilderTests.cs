using System.Linq;
using App.Reporting;
using ImageFilters2;
using Xunit;

namespace Tests.P6
{
    public class ReportBuilderTests
    {
        [Fact]
        public void StatisticsRowsShowTheDecodeRequest()
        {
            // A 4000 x 3000 request of 12 bits, pattern inferred from the bit count.
            FilterPanel.DecodeRequest request = new FilterPanel.DecodeRequest { RawHeight = 4000, TopMargin = 3000, RawWidth = 12, ColorCount = 1, BlackLevel = 1, CropX = -1 };
            ReportBuilder.ReportRow[] rows = ReportBuilder.BuildStatsRows(request);
            Assert.Equal(8, rows.Length);
            Assert.Equal(new[] { "4000", "3000", "_129090", "_129274", "12_157726" }, rows.Take(5).Select(row => row.Value));
            // No crop, and two bytes a sample for 12 bits.
            Assert.Equal("_157720", rows[6].Value);
            Assert.Equal("2", rows[7].Value);
            Assert.Equal("4000_1156823000_157710_129090_15771012_157684_157710_129688_157710_157702", ReportBuilder.BuildSummary(request));
        }

        [Fact]
        public void WithoutADocumentTheFileRowsAreDashes()
        {
            Assert.Null(ReportBuilder.FindActiveDocument(null));
            Assert.Equal(string.Empty, ReportBuilder.GetFileNameOrEmpty(null));
            ReportBuilder.ReportRow[] rows = ReportBuilder.BuildFileInfoRows(null);
            Assert.Equal(5, rows.Length);
            Assert.All(rows, row => Assert.Equal("_157720", row.Value));
        }
    }
}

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
            Assert.Equal(new[] { "4000", "3000", "s129090", "s129274", "12s157726" }, rows.Take(5).Select(row => row.Value));
            // No crop, and two bytes a sample for 12 bits.
            Assert.Equal("s157720", rows[6].Value);
            Assert.Equal("2", rows[7].Value);
            Assert.Equal("4000s1156823000s157710s129090s15771012s157684s157710s129688s157710s157702", ReportBuilder.BuildSummary(request));
        }

        [Fact]
        public void WithoutADocumentTheFileRowsAreDashes()
        {
            Assert.Null(ReportBuilder.FindActiveDocument(null));
            Assert.Equal(string.Empty, ReportBuilder.GetFileNameOrEmpty(null));
            ReportBuilder.ReportRow[] rows = ReportBuilder.BuildFileInfoRows(null);
            Assert.Equal(5, rows.Length);
            Assert.All(rows, row => Assert.Equal("s157720", row.Value));
        }
    }
}

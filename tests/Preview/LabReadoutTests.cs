using System.Drawing;
using Ui.Colors;
using Xunit;

namespace Tests.Preview
{
    public class LabReadoutTests
    {
        [Fact]
        public void WhiteAndRedGiveTheirLabValues()
        {
            LabColorConverter.ToLab(Color.White, out double l, out double a, out double b);
            Assert.Equal(100.0, l, 1);
            Assert.Equal(0.0, a, 1);
            Assert.Equal(0.0, b, 1);

            LabColorConverter.ToLab(Color.FromArgb(255, 0, 0), out l, out a, out b);
            Assert.Equal(53.2, l, 1);
            Assert.Equal(80.1, a, 1);
            Assert.Equal(67.2, b, 1);
        }
    }
}

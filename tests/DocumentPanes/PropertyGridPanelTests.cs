using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using PropertyGridDocking;
using Xunit;

namespace Tests.DocumentPanes
{
    [Collection("UI")]
    public class PropertyGridPanelTests
    {
        [Fact]
        public void OnlyA24BitImageGetsItsPropertiesShown()
        {
            using (PropertyGridPanel panel = new PropertyGridPanel())
            using (Bitmap rgb = new Bitmap(12, 7, PixelFormat.Format24bppRgb))
            using (Bitmap argb = new Bitmap(5, 5, PixelFormat.Format32bppArgb))
            {
                // Single throws unless the panel holds exactly one PropertyGrid among its direct
                // controls.
                PropertyGrid grid = panel.Controls.OfType<PropertyGrid>().Single();

                panel.ApplyImage(rgb);
                // Values are read by property name through TypeDescriptor, so the check covers
                // what the grid lists, whatever type the panel puts there.
                object shown = grid.SelectedObject;
                Assert.Equal(12, TypeDescriptorValue(shown, "Width"));
                Assert.Equal(7, TypeDescriptorValue(shown, "Height"));
                Assert.Equal(PixelFormat.Format24bppRgb, TypeDescriptorValue(shown, "PixelFormat"));

                panel.ApplyImage(argb);
                // The 32-bit image clears the selection instead of leaving the earlier 24-bit
                // image shown.
                Assert.Null(grid.SelectedObject);
            }
        }

        [Fact]
        public void ASelectedItemShowsItsStatisticsAndNoModelTheEmptyGrid()
        {
            using (PropertyGridPanel panel = new PropertyGridPanel())
            {
                PropertyGrid grid = panel.Controls.OfType<PropertyGrid>().Single();
                App.Rendering.ImageDescriptor descriptor = new App.Rendering.ImageDescriptor { Width = 640, Height = 480, BitDepth = 12 };
                // Shown first because Visible is always false on children of a hidden control,
                // which would make the checks below meaningless.
                panel.Show();

                panel.SelectItem(descriptor);
                Reporting.StatisticsView view = panel.Controls.OfType<Reporting.StatisticsView>().Single();
                Assert.True(view.Visible);
                Assert.False(grid.Visible);
                Assert.Contains(Texts(view), text => text.StartsWith("640") && text.EndsWith("480"));

                panel.SetModel(null);
                Assert.True(grid.Visible);
                Assert.False(view.Visible);
                Assert.Null(grid.SelectedObject);
            }
        }

        /// <summary>
        /// Depth first: a control's text comes before its children's.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> Texts(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child.Text;
                foreach (string text in Texts(child))
                    yield return text;
            }
        }

        private static object TypeDescriptorValue(object component, string name)
        {
            // The indexer gives null for an unknown name, so a misspelt property fails here with a
            // NullReferenceException.
            return System.ComponentModel.TypeDescriptor.GetProperties(component)[name].GetValue(component);
        }
    }
}

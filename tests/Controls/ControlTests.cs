using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.Controls2;
using App.Controls3;
using App.Controls4;
using App.Controls5;
using App.Sidebar;
using App.Slider;
using App.Theming;
using bd;
using be;
using bs;
using bu;
using Charting;
using ColorPicker;
using ComboBoxRendering;
using Controls;
using Controls2;
using ControlTheming;
using Forms.ButtonLayout;
using Forms.TooltipLayout;
using Items;
using Layout2;
using Numeric.Controls;
using t;
using Ui.Colors;
using Ui.Input;
using Ui.Wheel;
using Ui.WheelMessages;
using Widgets;
using Widgets2;
using Xunit;

namespace Tests.Controls
{
    [Collection("UI")]
    public class ControlTests
    {
        [Fact]
        public void TheControlsOfTheEditorHistogramAndFiltersPaint()
        {
            // There are 256 buckets with two non-zero counts, so the chart has bars to scale.
            long[] counts = new long[256];
            counts[10] = 50;
            counts[200] = 100;
            SparkChart chart = new SparkChart { Size = new Size(256, 150), Values = counts };
            Control[] controls =
            {
                new PercentSpinner("gain", 0, 200, 100, 1, 0), new TrackSlider(), new ComboBoxPanel("mode", new[] { "a", "b" }),
                new ColorStrip("colours", new[] { Color.Red, Color.Lime }), new ButtonLayoutPanel(new[] { "one", "two" }),
                new WheelNumericUpDown(), new WheelMessageControl(), new IconToggleButton(IconToggleButton.IconKind.Reset),
                new IconToggleButton(IconToggleButton.IconKind.Close), new CheckToggleButton(CheckToggleButton.OwnerHost.Details),
                new CollapsibleSectionView("section"), new ExpandToggle(), chart, new NumericField("auto", "width", "height", 0, 100, 5, 6),
                new LabeledNumericField("gamma", 0, 10, 1, 2), new LabeledNumericInput("level", 0, 10, 1, 1, 0),
                new OptionStrip("pick", new[] { "x", "y" }), new CheckButtonGroup("flags", new[] { "r", "g" }, new[] { true, false }),
                new TooltipLayoutPanel(), new LayoutPanel(1), new Toggles.ToggleButton(), new ToggleControls.ToggleButton(),
                new z.ChoiceBox(), new OwnerDrawComboBox(), new BorderedNumericBox { Highlighted = true }, new LabeledToggle("on", true)
            };
            // The controls are placed on a shown form so their handles exist before DrawToBitmap.
            using (Form form = new Form { Size = new Size(400, 300) })
            {
                form.Controls.AddRange(controls);
                form.Show();
                foreach (Control control in controls)
                {
                    // The minimum of 40×22 avoids a zero width or height, for which the Bitmap
                    // constructor throws.
                    control.Size = new Size(System.Math.Max(control.Width, 40), System.Math.Max(control.Height, 22));
                    using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
                    {
                        // The test passes as long as painting throws nothing; no pixel is checked.
                        control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                    }
                }
            }
        }

        [Fact]
        public void AWheelTurnOverAFieldScrollsItsSectionHostAndNotTheField()
        {
            using (Form form = new Form { ClientSize = new Size(200, 100) })
            {
                DataBindingSource host = new DataBindingSource { Dock = DockStyle.Fill };
                Panel content = new Panel { Size = new Size(150, 1000) };
                WheelNumericUpDown field = new WheelNumericUpDown { Maximum = 100, Value = 50 };
                content.Controls.Add(field);
                host.Controls.Add(content);
                form.Controls.Add(host);
                form.Show();

                // -120 is one notch down. The host scrolls, so its negative AutoScrollPosition is
                // negated, while the field keeps its value of 50.
                MouseWheelRouter.RouteWheel(field, -120);
                int scrolled = -host.AutoScrollPosition.Y;
                Assert.True(scrolled > 0);
                Assert.Equal(50, field.Value);

                // A height change of 40 moves the scroll position by the same 40.
                host.AddHeightChange(40);
                Assert.Equal(scrolled + 40, -host.AutoScrollPosition.Y);
                host.SetScrollY(0);
                Assert.Equal(0, host.AutoScrollPosition.Y);
            }
        }

        [Fact]
        public void ThemingPaintsDialogsAndMenusInTheDarkScheme()
        {
            using (Form form = new Form())
            {
                TextBox text = new TextBox();
                z.ChoiceBox choice = new z.ChoiceBox();
                form.Controls.Add(text);
                form.Controls.Add(choice);
                // Wrapping applies the dark scheme to controls already on the form.
                PanelHost host = ThemeApplier.WrapAsThemedForm(form);
                ColorScheme scheme = (ColorScheme)host.GetColorScheme();

                Assert.True(host.IsDarkScheme());
                Assert.Equal(ThemeApplier.DarkestShade, form.BackColor);
                Assert.Equal(ThemeApplier.MidShade, text.BackColor);
                Assert.Equal(FlatStyle.Flat, choice.FlatStyle);
                Assert.Equal(scheme.GetControlLightLightColor(), choice.ButtonColor);
            }

            ColorScheme colors = PanelHost.GetScheme(null);
            ContextBinding renderer = new ContextBinding(new ProfessionalColorTable(), true);
            // The colours must be set before drawing, or the renderer has no scheme to fill with.
            renderer.SetColors(colors);
            using (ToolStrip strip = new ToolStrip { Renderer = renderer, Size = new Size(100, 25) })
            using (Bitmap bitmap = new Bitmap(100, 25))
            {
                // A checked button is filled in the scheme's pressed colour.
                ToolStripButton button = new ToolStripButton("  ") { Checked = true, AutoSize = false, Size = new Size(30, 20) };
                strip.Items.Add(button);
                strip.PerformLayout();
                strip.DrawToBitmap(bitmap, new Rectangle(0, 0, 100, 25));
                // (15, 10) is the centre of the 30×20 button, away from its border.
                Point middle = new Point(button.Bounds.Left + 15, button.Bounds.Top + 10);
                Assert.Equal(colors.Control.ToArgb(), bitmap.GetPixel(middle.X, middle.Y).ToArgb());
            }

            // The ARGB format keeps alpha. Tinting replaces the colour of the opaque pixel and
            // leaves the transparent one transparent.
            using (Bitmap icon = new Bitmap(2, 1, PixelFormat.Format32bppArgb))
            {
                icon.SetPixel(0, 0, Color.FromArgb(255, 10, 200, 30));
                icon.SetPixel(1, 0, Color.FromArgb(0, 0, 0, 0));
                using (Bitmap tinted = (Bitmap)PanelHost.TintImage(icon, Color.FromArgb(210, 210, 210)))
                {
                    Assert.Equal(Color.FromArgb(255, 210, 210, 210).ToArgb(), tinted.GetPixel(0, 0).ToArgb());
                    Assert.Equal(0, tinted.GetPixel(1, 0).A);
                }
            }
        }

        [Fact]
        public void CropHitTestsTakeTheTopmostNodeAndOnlyDirtyNodesOfferHandles()
        {
            // The nodes overlap in 50..100. Only the second is flagged true.
            ArrayList nodes = new ArrayList { new SpatialNode(new Rectangle(0, 0, 100, 100), false), new SpatialNode(new Rectangle(50, 50, 100, 100), true) };
            // Where nodes overlap, the later node in the list is the one found.
            Assert.Same(nodes[1], SpatialNode.FindNodeAt(nodes, 60, 60));
            Assert.Same(nodes[0], SpatialNode.FindNodeAt(nodes, 10, 10));
            Assert.Null(SpatialNode.FindNodeAt(nodes, 200, 200));

            int handle;
            // (150, 150) is the second node's bottom-right corner, within 3 of it.
            Assert.Same(nodes[1], SpatialNode.FindNearestNode(nodes, 150, 150, 3, out handle));
            Assert.Equal(8, handle);
            // (0, 0) is the first node's corner, but that node is not flagged, so nothing is found
            // and the handle is 0.
            Assert.Null(SpatialNode.FindNearestNode(nodes, 0, 0, 3, out handle));
            Assert.Equal(0, handle);
        }

        [Fact]
        public void LabConversionMapsWhiteAndBlackToTheEndsOfLightness()
        {
            double l, a, b;
            LabColorConverter.ToLab(Color.White, out l, out a, out b);
            // The last argument is a precision of one decimal place.
            Assert.Equal(100, l, 1);
            Assert.Equal(0, a, 1);
            Assert.Equal(0, b, 1);
            LabColorConverter.ToLab(Color.Black, out l, out a, out b);
            Assert.Equal(0, l, 1);
        }
    }
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Sidebar;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.EditorSections
{
    /// <summary>The editor pane (Ctrl+J) on the raw document of RawDocumentTest: its sections, size and offset fields and lists.</summary>
    [Collection("UI")]
    public class EditorSectionTests : Tests.MainWindow.RawDocumentTest
    {
        private CollapsibleSectionView Section(string name) => Field<CollapsibleSectionView>(editor, name);

        private static void Expand(CollapsibleSectionView section)
        {
            Call(Field<Control>(section, "header"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Pump();
        }

        [Fact]
        public void TheSectionsStandOneUnderTheOtherInTheirOrderAndScrollIntoView()
        {
            // The raw document shows the decode, demosaic and YUV sections, in this order; each
            // opened by a click on its header pushes the next one down.
            string[] shown = { "RootNode", "FileNode", "FolderNode" };
            foreach (string name in shown)
                Expand(Section(name));
            Control host = Field<Control>(editor, "scrollHost");
            Assert.Equal(shown, shown.OrderBy(n => host.Controls.IndexOf(Section(n))));
            for (int i = 1; i < shown.Length; i++)
                Assert.Equal(Section(shown[i - 1]).Bottom + 4, Section(shown[i]).Top);
            Assert.True(Section("FolderNode").Bottom > host.ClientSize.Height);

            // Wheel turns down bring the last section's end into view.
            for (int i = 0; i < 30; i++)
                Call(host, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
            Pump();
            Assert.InRange(Section("FolderNode").Bottom, 1, host.ClientSize.Height);

            // White balance turned on (its Auto command) shows its section, in its place between
            // the decode and the demosaic sections.
            Click(Field<Control>(Section("TextNode"), "body").Controls.OfType<Controls2.CheckToggleButton>().Single(b => Equals(b.Tag, Controls2.CheckToggleButton.OwnerHost.Auto)));
            Assert.True(Section("TextNode").Visible);
            Assert.Equal(Section("RootNode").Bottom + 4, Section("TextNode").Top);
            Assert.Equal(Section("TextNode").Bottom + 4, Section("FileNode").Top);
        }

        /// <summary>Presses Enter in a box, as the box raises it.</summary>
        private static void Enter(Control box)
        {
            Call(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Pump(600);
        }

        [Fact]
        public void TheSizeAndTheOffsetEachApplyOnEnterAndOnLeaving()
        {
            // The decode section opened, so that its fields show and take the focus.
            Expand(Section("RootNode"));
            App.Controls2.LabeledNumericField size = Field<App.Controls2.LabeledNumericField>(editor, "StatusLabel");
            App.Controls5.LabeledNumericInput offset = Field<App.Controls5.LabeledNumericInput>(editor, "SummaryText");
            Control width = Field<Control>(size, "nodeUpDown"), height = Field<Control>(size, "nodeMultipy"), offsetBox = Field<Control>(offset, "numericBox");
            Control rate = Field<Control>(Field<Control>(editor, "BufferC"), "numericBox");

            // 12x8 typed and Enter: the 96 bytes are decoded as one 12x8 frame.
            size.SetFirstValue(12m);
            size.SetSecondValue(8m);
            Enter(height);
            Assert.Equal(new Size(12, 8), document.ImageSnapshot.Size);

            // 8x6 typed, then the field left: applied when it is left.
            size.SetFirstValue(8m);
            size.SetSecondValue(6m);
            width.Focus();
            Pump();
            rate.Focus();
            Pump(600);
            Assert.Equal(new Size(8, 6), document.ImageSnapshot.Size);

            // Offset 48 typed and Enter: the frame is read from byte 48.
            offsetBox.Focus();
            offset.Value = 48m;
            Enter(offsetBox);
            Assert.Equal(48, document.Options.CropX);

            // Offset 0 typed, then the field left: applied when it is left.
            offset.Value = 0m;
            rate.Focus();
            Pump(600);
            Assert.Equal(0, document.Options.CropX);
        }

        [Fact]
        public void EachRenderAndDemosaicEntryGivesTheModeItNames()
        {
            // Picked one by one, each entry of the demosaic list, then of the render list, goes
            // into the document's decode request under its own name (the advanced demosaic only
            // with a licence).
            Widgets2.ComboBoxPanel render = Field<Widgets2.ComboBoxPanel>(editor, "ExtraA"), demosaic = Field<Widgets2.ComboBoxPanel>(editor, "ExtraB");
            string[] demosaicNames = Field<ComboBox>(demosaic, "comboBox").Items.Cast<string>().ToArray();
            Assert.Equal(6, demosaicNames.Length);
            int before = messages.Count;
            for (int i = demosaicNames.Length - 1; i >= 0; i--)
            {
                demosaic.SetSelectedIndex(i);
                Pump();
                Assert.Equal(App.Licensing.LicenseChecks.NormalizeState((ei.DemosaicMode)Enum.Parse(typeof(ei.DemosaicMode), demosaicNames[i])), document.Options.Exif);
            }
            Assert.Equal(new[] { "Normal", "Mosaic", "Grayscale" }, Field<ComboBox>(render, "comboBox").Items.Cast<string>());
            foreach (int i in new[] { 2, 1, 0 })
            {
                render.SetSelectedIndex(i);
                Pump();
                Assert.Equal(new[] { Rendering4.RenderMode.Normal, Rendering4.RenderMode.Mosaic, Rendering4.RenderMode.Grayscale }[i], document.Options.Profile);
            }
            Assert.Equal(Color.FromArgb(160, 80, 40).ToArgb(), document.ImageSnapshot.GetPixel(3, 2).ToArgb());
            Assert.Equal(before, messages.Count);
        }

        [Fact]
        public void TheEdgeStrengthSetInManualDemosaicStaysAndReachesTheDocument()
        {
            // Manual demosaic picked, then 40 set in its edge spinner: after the debounce the
            // document decodes with 40, and the spinner still shows it.
            Field<Widgets2.ComboBoxPanel>(editor, "ExtraB").SetSelectedIndex(3);
            Pump();
            Assert.Equal(ei.DemosaicMode.Manual, document.Options.Exif);
            bs.PercentSpinner edge = Field<bs.PercentSpinner>(editor, "ExtraC");
            Assert.True(edge.Enabled);
            Field<NumericUpDown>(edge, "spinner").Value = 40m;
            Pump(600);
            Assert.Equal(40f, document.Options.Saturation);
            Assert.Equal(40m, edge.Value);
        }
    }
}

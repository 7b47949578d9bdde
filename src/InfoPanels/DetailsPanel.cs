/*
 * Shows a details view for an image dock item: a bold title, a one-line summary, and two headed
 * sections of name/value rows. BindData picks between the item's report data and fallback resource
 * strings, fills fixed pools of row controls, and then forces a layout pass. OnResize stacks each
 * header and its visible rows top to bottom and sets the panel's height to the total, so the panel
 * grows or shrinks with the number of rows shown. Each row is a nested control that splits its
 * width between a name column and a value that ends in an ellipsis and has a tooltip.
 */
using Palette;
using Ui.Input;
using App.Reporting;
using App.Docking3;
using Resources2;
using Diagnostics2;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace InfoPanels
{
    public partial class DetailsPanel : UserControl
    {
        private readonly Label titleLabel;
        private readonly Label summaryLabel;
        private readonly Label fileInfoHeader;
        private readonly Label statsHeader;
        private readonly List<DetailRow> fileInfoRows;
        private readonly List<DetailRow> statsRows;

        /// <summary>
        /// Both row pools are created once, with five and seven rows, and are reused on every bind.
        /// The fixed Height of 330 is replaced straight away, because BindData(null) runs a layout
        /// that sets the real height.
        /// </summary>
        public DetailsPanel() {
            ResetState();
            fileInfoRows = new List<DetailRow>();
            statsRows = new List<DetailRow>();
            ApplyStyle(this);
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;
            titleLabel = new Label();
            titleLabel.AutoSize = false;
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            titleLabel.ForeColor = ThemeColors.Gray208;
            titleLabel.Font = new Font(Font, FontStyle.Bold);
            titleLabel.Location = new Point(0, 0);
            titleLabel.Size = new Size(240, 20);
            summaryLabel = new Label();
            summaryLabel.AutoSize = false;
            summaryLabel.TextAlign = ContentAlignment.MiddleLeft;
            summaryLabel.ForeColor = ThemeColors.Gray162;
            summaryLabel.Location = new Point(0, 24);
            summaryLabel.Size = new Size(240, 20);
            fileInfoHeader = CreateHeader(GetResourceString(4258));
            statsHeader = CreateHeader(GetResourceString(139000));
            Controls.Add(titleLabel);
            Controls.Add(summaryLabel);
            Controls.Add(fileInfoHeader);
            Controls.Add(statsHeader);
            AddRows(fileInfoRows, 5);
            AddRows(statsRows, 7);
            Height = 330;
            BindData(null);
        }

        /// <summary>
        /// Report data is used only when the item is non-null and selected. Otherwise the fallback
        /// texts are shown and FillRows gets null, which hides every row. OnResize is called
        /// directly because changing row visibility does not resize the panel.
        /// </summary>
        public void BindData(ImageDockContent e) {
            bool flag = e != null && e.IsSelected();
            titleLabel.Text = flag ? ReportBuilder.GetFileNameOrEmpty(e) : GetResourceString(139016);
            summaryLabel.Text = flag ? ReportBuilder.BuildSummary(e.Options) : GetResourceString(139050);
            FillRows(fileInfoRows, flag ? ReportBuilder.BuildFileInfoRows(e) : null);
            FillRows(statsRows, flag ? ReportBuilder.BuildStatsRows(e.Options) : null);
            OnResize(EventArgs.Empty);
            Invalidate(true);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            // Guards against layout running before the constructor has assigned these readonly
            // labels; in that case the layout is skipped.
            if (titleLabel == null || summaryLabel == null || fileInfoHeader == null || statsHeader == null) {
                return;
            }

            // The width never drops below 80 pixels, even when the client area is narrower.
            int num = Math.Max(80, base.ClientSize.Width);
            titleLabel.Width = num;
            summaryLabel.Width = num;

            // Layout starts at 52, below the summary label (24 + 20) plus an 8 pixel gap. With
            // every row hidden: 52 + 22 = 74, + 8 = 82, + 22 = 104, so Height becomes 104. With
            // all 12 rows shown: 74 + 100 = 174, 182, 204 + 140 = 344.
            int j = 52;
            LayoutSection(fileInfoHeader, fileInfoRows, num, ref j);
            j += 8;
            LayoutSection(statsHeader, statsRows, num, ref j);

            Height = j;
        }

        private Label CreateHeader(string e) {
            Label label = new Label();
            label.AutoSize = false;
            label.Text = e;
            label.ForeColor = ThemeColors.Gray208;
            label.Font = new Font(Font, FontStyle.Bold);
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Height = 20;
            return label;
        }

        private void AddRows(List<DetailRow> e, int h) {
            for (int i = 0; i < h; i++) {
                DetailRow row = new DetailRow();
                e.Add(row);
                this.Controls.Add(row);
            }
        }

        /// <summary>
        /// Data rows fill pool rows by index. Report rows beyond the pool size are dropped. Pool
        /// rows without data are cleared and hidden, so LayoutSection leaves them out.
        /// </summary>
        private void FillRows(List<DetailRow> e, ReportBuilder.ReportRow[] h) {
            for (int i = 0; i < e.Count; i++) {
                if (h != null && i < h.Length) {
                    e[i].SetContent(h[i].Name, h[i].Value);
                    e[i].Visible = true;
                } else {
                    e[i].SetContent(string.Empty, string.Empty);
                    e[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Advances j through ref so both sections share one running offset. The header takes 20
        /// pixels plus a 2 pixel gap, and each visible row takes 20 pixels with no gap.
        /// </summary>
        private void LayoutSection(Label e, List<DetailRow> h, int i, ref int j) {
            e.SetBounds(0, j, i, 20);
            j += 22;
            for (int k = 0; k < h.Count; k++) {
                if (h[k].Visible) {
                    h[k].SetBounds(0, j, i, 20);
                    j += 20;
                }
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            // The base handler is not called; every wheel delta goes to the router.
            MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        internal static void ResetState() { Bootstrapper.Initialize(); }

        private static string GetResourceString(int id) {
            return (string)ResourceStrings.GetString(id);
        }

        private sealed partial class DetailRow : UserControl
        {
            private readonly Label nameLabel;
            private readonly Label valueLabel;
            private readonly ToolTip toolTip;

            public DetailRow() {
                ResetState();
                ApplyStyle(this);
                base.BackColor = ThemeColors.Gray48;
                ForeColor = ThemeColors.Gray162;
                nameLabel = new Label();
                nameLabel.AutoSize = false;
                nameLabel.TextAlign = ContentAlignment.MiddleLeft;
                nameLabel.ForeColor = ThemeColors.Gray162;
                nameLabel.Location = new Point(0, 0);
                nameLabel.Height = 20;
                valueLabel = new Label();
                valueLabel.AutoSize = false;
                valueLabel.TextAlign = ContentAlignment.MiddleLeft;
                valueLabel.ForeColor = ThemeColors.Gray208;
                valueLabel.AutoEllipsis = true;
                valueLabel.Height = 20;
                toolTip = new ToolTip();
                Controls.Add(nameLabel);
                Controls.Add(valueLabel);
                Height = 20;
            }

            /// <summary>
            /// The tooltip repeats the full value, because the value label may cut off long text
            /// with an ellipsis.
            /// </summary>
            public void SetContent(string e, string h) {
                nameLabel.Text = e;
                valueLabel.Text = h;
                toolTip.SetToolTip(valueLabel, h);
            }

            protected override void OnResize(EventArgs e) {
                base.OnResize(e);
                if (nameLabel == null || valueLabel == null) {
                    return;
                }

                // The name column is one third of the width, clamped to 84–112. A width of 300
                // gives 100, 600 gives 112, and 150 gives 84. The value label starts 8 pixels
                // after the name column and takes the rest of the width, never less than zero.
                int val1 = Math.Min(112, Math.Max(84, base.ClientSize.Width / 3));
                nameLabel.SetBounds(0, 0, val1, 20);
                valueLabel.SetBounds(val1 + 8, 0, Math.Max(0, base.ClientSize.Width - val1 - 8), 20);
            }

            internal static void ResetState() { Bootstrapper.Initialize(); }
        }
    }
}

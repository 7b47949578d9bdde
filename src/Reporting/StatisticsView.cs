/*
 * A WinForms control that shows one image descriptor's properties as a four-by-four grid of titled
 * cells, above a read-only grid with one row per latency channel. The constructor builds both
 * areas and the columns once. PopulateInfo tears down the previous cells and rows, disposing their
 * fonts, and then refills both from a descriptor. It keeps two of the value labels, which
 * SetSummaryText, SetDetailText and ClearSummary rewrite later; those calls have no effect until
 * PopulateInfo has run with a non-null descriptor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Rendering;
using Metrics;
using Resources2;
using Ui.Fonts;

namespace Reporting
{
    public sealed partial class StatisticsView : UserControl
    {
        /// <summary>
        /// Four columns of 25% each and four rows of 31 pixels each; every cell holds one panel
        /// built by AddInfoRow.
        /// </summary>
        private readonly TableLayoutPanel _infoTable;
        private readonly DataGridView _channelsGrid;
        /// <summary>
        /// Set by PopulateInfo and reset to null at the start of each call, so the setters below
        /// only write into the current table.
        /// </summary>
        private Label _summaryValue;
        private Label _detailValue;

        /// <summary>
        /// Shared palette for the constructor, AddInfoRow and EnsurePanelReadable;
        /// RowAccentForeground is also the tint used for channels too dark to read.
        /// </summary>
        private static readonly Color PanelBackground = Color.FromArgb(42, 44, 47);
        private static readonly Color TableBackground = Color.FromArgb(48, 51, 55);
        private static readonly Color HeaderBackground = Color.FromArgb(55, 59, 64);
        private static readonly Color RowBackground = Color.FromArgb(44, 47, 51);
        private static readonly Color AlternateRowBackground = Color.FromArgb(49, 52, 56);
        private static readonly Color GridLine = Color.FromArgb(68, 73, 80);
        private static readonly Color RowForeground = Color.FromArgb(210, 214, 218);
        private static readonly Color RowAccentForeground = Color.FromArgb(160, 168, 176);
        private static readonly Color SelectionBackground = Color.FromArgb(60, 82, 108);

        public StatisticsView()
        {
            // Runs first, before any of this control's own properties are set.
            PrepareControl(this);
            Dock = DockStyle.Fill;
            BackColor = PanelBackground;
            Font = AppFonts.CreateRegularFont();
            _infoTable = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 143,
                ColumnCount = 4,
                RowCount = 4,
                Padding = new Padding(8, 8, 8, 8),
                BackColor = PanelBackground
            };

            for (var i = 0; i < 4; i++)
            {
                _infoTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            }

            for (var i = 0; i < 4; i++)
            {
                // Absolute row heights keep the cells the same size whatever the fonts of their
                // labels.
                _infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 31f));
            }

            _channelsGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = PanelBackground,
                BorderStyle = BorderStyle.None,
                CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                ColumnHeadersHeight = 32,
                ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single,
                EnableHeadersVisualStyles = false,
                GridColor = GridLine,
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };

            _channelsGrid.RowTemplate.Height = 30;

            // The same horizontal padding is given to data cells and header cells, so their text
            // lines up.
            _channelsGrid.DefaultCellStyle.Padding = new Padding(6, 0, 6, 0);
            _channelsGrid.DefaultCellStyle.BackColor = RowBackground;
            _channelsGrid.DefaultCellStyle.ForeColor = RowForeground;
            _channelsGrid.DefaultCellStyle.SelectionBackColor = SelectionBackground;
            _channelsGrid.DefaultCellStyle.SelectionForeColor = Color.White;

            _channelsGrid.AlternatingRowsDefaultCellStyle.BackColor = AlternateRowBackground;
            _channelsGrid.AlternatingRowsDefaultCellStyle.ForeColor = RowForeground;
            _channelsGrid.AlternatingRowsDefaultCellStyle.SelectionBackColor = SelectionBackground;
            _channelsGrid.AlternatingRowsDefaultCellStyle.SelectionForeColor = Color.White;

            _channelsGrid.ColumnHeadersDefaultCellStyle.BackColor = HeaderBackground;
            _channelsGrid.ColumnHeadersDefaultCellStyle.ForeColor = RowForeground;
            // Grid cells inherit the control's regular font, while the headers get a separate bold
            // one.
            _channelsGrid.ColumnHeadersDefaultCellStyle.Font = AppFonts.CreateBoldFont();
            _channelsGrid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 6, 0);
            _channelsGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = HeaderBackground;
            _channelsGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = RowForeground;

            // Must run before any row is added, because AddChannelRow supplies exactly eleven
            // values in the same order as these columns.
            ConfigureColumns();

            // Docking handles the last-added control first. The Top table therefore takes its
            // strip before the Fill grid claims the space that remains; swapping these two adds
            // would let the grid extend under the table.
            Controls.Add(_channelsGrid);
            Controls.Add(_infoTable);
        }

        public void PopulateInfo(ImageDescriptor descriptor)
        {
            // Both the table and the grid are emptied before the null check, so passing null
            // leaves the panel blank; the summary and detail fields are reset, so text set
            // afterwards is not shown.
            var oldPanels = new Control[_infoTable.Controls.Count];
            // Copying to an array lets the panels be disposed after Clear without iterating a
            // collection that is changing.
            _infoTable.Controls.CopyTo(oldPanels, 0);
            _infoTable.Controls.Clear();
            _summaryValue = null;
            _detailValue = null;
            foreach (var oldPanel in oldPanels)
            {
                // AddInfoRow adds the content label first and the title second, so index 1 is the
                // title and index 0 is the value. The fonts are read before the panel is disposed.
                var oldTitleFont = oldPanel.Controls.Count > 1 ? oldPanel.Controls[1].Font : null;
                var oldValueFont = oldPanel.Controls.Count > 0 ? oldPanel.Controls[0].Font : null;
                oldPanel.Dispose();
                oldTitleFont?.Dispose();
                oldValueFont?.Dispose();
            }
            var oldRowFonts = new Font[_channelsGrid.Rows.Count];
            // Collects the bold fonts that AddChannelRow created for the first cell of each row,
            // before Clear drops the rows that hold them.
            for (var i = 0; i < oldRowFonts.Length; i++) oldRowFonts[i] = _channelsGrid.Rows[i].Cells[0].Style.Font;
            _channelsGrid.Rows.Clear();
            foreach (var oldRowFont in oldRowFonts) oldRowFont?.Dispose();
            if (descriptor == null)
            {
                return;
            }

            // The last two arguments are column and row, so the table fills row by row: row 0
            // holds four source and stage fields.
            AddInfoRow(GetResourceString(134178), descriptor.Source.ToString(), 0, 0);
            AddInfoRow(GetResourceString(257872), descriptor.GetSourceInfo().ToString(), 1, 0);
            AddInfoRow(GetResourceString(257886), descriptor.Stage.ToString(), 2, 0);
            AddInfoRow(GetResourceString(257900), descriptor.GetOriginInfo().ToString(), 3, 0);
            // For example, width 640 and height 480 show as "640", then the resource separator,
            // then "480".
            AddInfoRow(GetResourceString(119936), descriptor.Width.ToString() + GetResourceString(157838) + descriptor.Height.ToString(), 0, 1);
            AddInfoRow(GetResourceString(257912), GetBoundsText(descriptor.GetBounds()), 1, 1);
            AddInfoRow(GetResourceString(117904), descriptor.GetLength().ToString(), 2, 1);
            AddInfoRow(GetResourceString(143346), descriptor.BitDepth.ToString(), 3, 1);
            AddInfoRow(GetResourceString(257922), GetLevelDescription(descriptor.GetLevel()), 0, 2);
            AddInfoRow(GetResourceString(257936), descriptor.Channels.Count.ToString(), 1, 2);
            // Both placeholders stay visible until SetSummaryText or SetDetailText overwrite them
            // through the stored labels.
            _summaryValue = AddInfoRow(GetResourceString(257956), "N/A", 2, 2);
            _detailValue = AddInfoRow(GetResourceString(257982), "N/A", 3, 2);
            // Only the first eight characters of the name are shown; see TruncateText.
            AddInfoRow(GetResourceString(258014), TruncateText(descriptor.GetName()), 0, 3);
            var description = descriptor.GetDescription();
            AddInfoRow(GetResourceString(258028), string.IsNullOrEmpty(description) ? "N/A" : description, 1, 3);

            for (var i = 0; i < descriptor.Channels.Count; i++)
            {
                AddChannelRow(descriptor.Channels[i]);
            }

            // Clearing the selection after the refill means no row shows as highlighted.
            _channelsGrid.ClearSelection();
        }

        /// <summary>
        /// Builds the text, a separator, the count, a separator, the total, and then the percent in
        /// parentheses with four decimals; for example, a percent of 12.5 shows as "(12.5000%)".
        /// The percent value is printed as given and is not scaled.
        /// </summary>
        public void SetSummaryText(string text, int count, long total, double percent)
        {
            if (_summaryValue != null)
            {
                _summaryValue.Text = string.Concat(new[]
                {
                    text,
                    GetResourceString(258048),
                    count.ToString(),
                    GetResourceString(258056),
                    total.ToString(),
                    " (",
                    percent.ToString("F4"),
                    "%)"
                });
            }
        }

        /// <summary>
        /// Restores the same "N/A" placeholder that PopulateInfo writes.
        /// </summary>
        public void ClearSummary()
        {
            if (_summaryValue != null)
            {
                _summaryValue.Text = "N/A";
            }
        }

        /// <summary>
        /// Same layout as SetSummaryText, with two numbers joined by their own separators where
        /// SetSummaryText has a single count. Does nothing while no table is populated.
        /// </summary>
        public void SetDetailText(string text, int first, int second, long total, double percent)
        {
            if (_detailValue != null)
            {
                _detailValue.Text = string.Concat(new[]
                {
                    text,
                    GetResourceString(8688),
                    first.ToString(),
                    GetResourceString(175694),
                    second.ToString(),
                    GetResourceString(258056),
                    total.ToString(),
                    " (",
                    percent.ToString("F4"),
                    "%)"
                });
            }
        }

        /// <summary>
        /// Eleven columns. For the last two, the header text comes from a different resource id
        /// than the column name.
        /// </summary>
        private void ConfigureColumns()
        {
            AddColumn(GetResourceString(4422), GetResourceString(4422), 88);
            AddColumn(GetResourceString(117904), GetResourceString(117904), 76);
            AddColumn(GetResourceString(257678), GetResourceString(257678), 54);
            AddColumn(GetResourceString(257688), GetResourceString(257688), 54);
            AddColumn(GetResourceString(257698), GetResourceString(257698), 64);
            AddColumn(GetResourceString(257710), GetResourceString(257710), 64);
            AddColumn(GetResourceString(257726), GetResourceString(257726), 64);
            AddColumn(GetResourceString(257742), GetResourceString(257742), 52);
            AddColumn(GetResourceString(257750), GetResourceString(257750), 52);
            AddColumn(GetResourceString(257760), GetResourceString(257784), 76);
            AddColumn(GetResourceString(257810), GetResourceString(257840), 76);
        }

        /// <summary>
        /// With Fill auto-sizing, the columns share the grid's width, but none shrinks below
        /// minimumWidth pixels.
        /// </summary>
        private void AddColumn(string name, string headerText, int minimumWidth)
        {
            var column = new DataGridViewTextBoxColumn();
            column.Name = name;
            column.HeaderText = headerText;
            column.MinimumWidth = minimumWidth;
            _channelsGrid.Columns.Add(column);
        }

        /// <summary>
        /// Returns the value label so that PopulateInfo can keep the summary and detail cells and
        /// update them later.
        /// </summary>
        private Label AddInfoRow(string label, string value, int column, int row)
        {
            var panel = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(3),
                Padding = new Padding(8, 3, 8, 3),
                BackColor = TableBackground
            };

            // A fixed 12-pixel strip holds the upper-cased title, and AutoEllipsis trims text that
            // does not fit.
            var title = new Label
            {
                Dock = DockStyle.Top,
                Height = 12,
                AutoEllipsis = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0),
                ForeColor = RowAccentForeground,
                Font = AppFonts.CreateSmallFont(),
                Text = label.ToUpperInvariant()
            };

            var content = new Label
            {
                Dock = DockStyle.Fill,
                AutoEllipsis = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0),
                ForeColor = RowForeground,
                Font = AppFonts.Mono,
                Text = value
            };

            // Content (Fill) is added before the title (Top), so the title docks along the top and
            // the content fills the rest. This order also fixes the child indices that
            // PopulateInfo reads when disposing fonts.
            panel.Controls.Add(content);
            panel.Controls.Add(title);
            _infoTable.Controls.Add(panel, column, row);

            return content;
        }

        private void AddChannelRow(LatencyStats channel)
        {
            // Values are stored as preformatted strings in column order. Mean and StdDev use four
            // decimals, and the slow and fast counts go through FormatCount.
            var rowValues = new object[]
            {
                channel.Name,
                channel.GetTotal().ToString(),
                channel.Min.ToString(),
                channel.Max.ToString(),
                channel.Mean.ToString("F4"),
                channel.StdDev.ToString("F4"),
                channel.Median.ToString(),
                channel.P1.ToString(),
                channel.P99.ToString(),
                FormatCount(channel.GetSlowTotal(), channel.GetSlowPercent()),
                FormatCount(channel.GetFastTotal(), channel.GetFastPercent())
            };

            var rowIndex = _channelsGrid.Rows.Add(rowValues);
            var swatchColor = EnsurePanelReadable(channel.GetTint());
            var row = _channelsGrid.Rows[rowIndex];
            // Each row gets its own new bold font, owned by the cell style; PopulateInfo disposes
            // it at the next refill.
            row.Cells[0].Style.Font = new Font(_channelsGrid.Font, FontStyle.Bold);
            row.Cells[0].Style.ForeColor = swatchColor;
        }

        /// <summary>
        /// If all three components are below 80, the accent gray is returned. Otherwise each
        /// component is raised to at least 130, so (200, 40, 90) becomes (200, 130, 130) and (90,
        /// 10, 10) becomes (130, 130, 130). The result is always fully opaque.
        /// </summary>
        private static Color EnsurePanelReadable(Color color)
        {
            if (color.R < 80 && color.G < 80 && color.B < 80)
            {
                return RowAccentForeground;
            }

            return Color.FromArgb(Math.Max((int)color.R, 130), Math.Max((int)color.G, 130), Math.Max((int)color.B, 130));
        }

        private static string GetBoundsText(Rectangle bounds)
        {
            // Only a rectangle whose position and size are all zero counts as empty. Any other
            // rectangle prints X, Y, Width and Height, joined by resource separators.
            if (bounds == Rectangle.Empty)
            {
                return "Standard (1:1)";
            }

            return string.Concat(new[]
            {
                bounds.X.ToString(),
                GetResourceString(7648),
                bounds.Y.ToString(),
                GetResourceString(8688),
                bounds.Width.ToString(),
                GetResourceString(115682),
                bounds.Height.ToString()
            });
        }

        /// <summary>
        /// Levels 0 to 4 map to resource strings, and any other value prints as its number, so 7
        /// gives "7" and -1 gives "-1".
        /// </summary>
        private static string GetLevelDescription(int level)
        {
            switch (level)
            {
                case 0:
                    return GetResourceString(129078);
                case 1:
                    return GetResourceString(129090);
                case 2:
                    return GetResourceString(129102);
                case 3:
                    return GetResourceString(129114);
                case 4:
                    return GetResourceString(258084);
                default:
                    return level.ToString();
            }
        }

        private static string FormatCount(long count, double fraction)
        {
            // The fraction is printed with three decimals and no scaling, so (42, 0.5) gives "42
            // (0.500%)".
            return $"{count} ({fraction.ToString("F3")}%)";
        }

        private static string TruncateText(string input)
        {
            // A null or empty input becomes "N/A"; longer text is cut at eight characters with no
            // ellipsis, so "abcdefghij" becomes "abcdefgh".
            if (string.IsNullOrEmpty(input))
            {
                return "N/A";
            }

            if (input.Length > 8)
            {
                return input.Substring(0, 8);
            }
            else
            {
                return input;
            }
        }

        private static string GetResourceString(int id)
        {
            // The cast throws InvalidCastException if the lookup returns a non-null value that is
            // not a string.
            return (string)ResourceStrings.agwv(id);
        }

        private static void PrepareControl(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

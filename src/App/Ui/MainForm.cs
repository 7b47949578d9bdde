/*
 * Builds a fixed-size modal dialog with two side-by-side columns of titled label/value tables
 * whose text comes from numeric resource ids. For each table the constructor fills a string[n,2]
 * grid through SetCell and passes it to PopulateGrid. PopulateGrid turns the grid into a
 * TableLayoutPanel of labels and appends it to one of two top-down flow panels. One button, with
 * DialogResult.OK, serves as both accept and cancel button. Theming and the recursive label
 * recoloring run after every control exists, and an offscreen read-only text box is added only
 * when the feature flag check reports disabled.
 */
using System.Drawing;
using System.Windows.Forms;
using ControlTheming;
using Diagnostics2;
using Localization;
using Resources2;
using Ui.Flags;
using Ui.Fonts;

namespace App.Ui
{
    sealed partial class MainForm : Form
    {
        /// <summary>
        /// Runs start-up first, then window styling, then the tables in their display order, and
        /// finally theming and label colors, which need the finished control tree.
        /// </summary>
        public MainForm()
        {
            TableLayoutPanel tableLayoutPanel1;
            TableLayoutPanel tableLayoutPanel2;
            FlowLayoutPanel flowPanel1;
            FlowLayoutPanel flowPanel2;
            Button button1;
            string[,] rows;

            // Must come before PrepareWindow and any resource lookup, because those depend on the
            // start-up step having run.
            Bootstrapper.Initialize();
            PrepareWindow(this);
            // Double buffering with all painting in WM_PAINT reduces flicker, and UpdateStyles
            // below applies the changed styles after the window theme is set.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ThemeApplier.ThemeFormWindow(this);
            UpdateStyles();
            Text = ResolveText(LookupResource(1076));
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // The layout values fit this size. The outer panel spans x 20 to 620 and y 20 to 518,
            // and the button spans 530 to 620 and 548 to 580, which leaves 20 px margins on the
            // right and bottom.
            ClientSize = new Size(640, 600);
            Font = AppFonts.Default;

            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.Location = new Point(20, 20);
            tableLayoutPanel1.Size = new Size(600, 498);
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.RowCount = 1;
            // With 12 px padding and a border, each 50% column is a little under 288 px wide. That
            // is room for the 282 px flow panels and their 278 px tables (168 + 110).
            tableLayoutPanel1.Padding = new Padding(12);
            tableLayoutPanel1.BorderStyle = BorderStyle.FixedSingle;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            tableLayoutPanel2 = new TableLayoutPanel();
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));

            flowPanel1 = CreateFlowPanel(282);
            flowPanel2 = CreateFlowPanel(282);

            // Column 0 holds names and is passed through ResolveText, while column 1 holds values
            // taken raw from the resources, except in the last table, where both columns are
            // resolved.
            rows = new string[9, 2];
            SetCell(rows, 0, 0, ResolveText(LookupResource(148140)));
            SetCell(rows, 0, 1, LookupResource(148176));
            SetCell(rows, 1, 0, ResolveText(LookupResource(148192)));
            SetCell(rows, 1, 1, LookupResource(148230));
            SetCell(rows, 2, 0, ResolveText(LookupResource(148246)));
            SetCell(rows, 2, 1, LookupResource(148286));
            SetCell(rows, 3, 0, ResolveText(LookupResource(148302)));
            SetCell(rows, 3, 1, LookupResource(148348));
            SetCell(rows, 4, 0, ResolveText(LookupResource(148364)));
            SetCell(rows, 4, 1, LookupResource(148418));
            SetCell(rows, 5, 0, ResolveText(LookupResource(148434)));
            SetCell(rows, 5, 1, LookupResource(148482));
            SetCell(rows, 6, 0, ResolveText(LookupResource(148502)));
            SetCell(rows, 6, 1, LookupResource(148566));
            SetCell(rows, 7, 0, ResolveText(LookupResource(2058)));
            SetCell(rows, 7, 1, LookupResource(148598));
            SetCell(rows, 8, 0, ResolveText(LookupResource(134)));
            SetCell(rows, 8, 1, LookupResource(148608));
            // The order of these calls fixes the top-to-bottom order, because each flow panel
            // stacks its tables TopDown. The first three tables go to flowPanel1 and the next
            // three to flowPanel2.
            PopulateGrid(flowPanel1, ResolveText(LookupResource(148096)), rows);

            // The array can be reused, because PopulateGrid has already copied every cell into a
            // label.
            rows = new string[3, 2];
            SetCell(rows, 0, 0, ResolveText(LookupResource(986)));
            SetCell(rows, 0, 1, LookupResource(148662));
            SetCell(rows, 1, 0, ResolveText(LookupResource(1016)));
            SetCell(rows, 1, 1, LookupResource(148678));
            SetCell(rows, 2, 0, ResolveText(LookupResource(1196)));
            SetCell(rows, 2, 1, LookupResource(148694));
            PopulateGrid(flowPanel1, ResolveText(LookupResource(148624)), rows);

            rows = new string[4, 2];
            SetCell(rows, 0, 0, ResolveText(LookupResource(148758)));
            SetCell(rows, 0, 1, LookupResource(148802));
            SetCell(rows, 1, 0, ResolveText(LookupResource(148830)));
            SetCell(rows, 1, 1, LookupResource(148878));
            SetCell(rows, 2, 0, ResolveText(LookupResource(148894)));
            SetCell(rows, 2, 1, LookupResource(148950));
            SetCell(rows, 3, 0, ResolveText(LookupResource(148978)));
            SetCell(rows, 3, 1, LookupResource(149028));
            PopulateGrid(flowPanel1, ResolveText(LookupResource(148710)), rows);

            rows = new string[5, 2];
            SetCell(rows, 0, 0, ResolveText(LookupResource(149102)));
            SetCell(rows, 0, 1, LookupResource(149140));
            SetCell(rows, 1, 0, ResolveText(LookupResource(149154)));
            SetCell(rows, 1, 1, LookupResource(149200));
            SetCell(rows, 2, 0, ResolveText(LookupResource(149224)));
            SetCell(rows, 2, 1, LookupResource(149262));
            SetCell(rows, 3, 0, ResolveText(LookupResource(149288)));
            SetCell(rows, 3, 1, LookupResource(149328));
            SetCell(rows, 4, 0, ResolveText(LookupResource(149340)));
            SetCell(rows, 4, 1, LookupResource(149378));
            PopulateGrid(flowPanel2, ResolveText(LookupResource(149056)), rows);

            rows = new string[2, 2];
            SetCell(rows, 0, 0, ResolveText(LookupResource(149432)));
            SetCell(rows, 0, 1, LookupResource(149466));
            SetCell(rows, 1, 0, ResolveText(LookupResource(149480)));
            SetCell(rows, 1, 1, LookupResource(149524));
            PopulateGrid(flowPanel2, ResolveText(LookupResource(149388)), rows);

            // Unlike the other tables, the value cells here also go through ResolveText.
            rows = new string[2, 2];
            SetCell(rows, 0, 0, ResolveText(LookupResource(149586)));
            SetCell(rows, 0, 1, ResolveText(LookupResource(149650)));
            SetCell(rows, 1, 0, ResolveText(LookupResource(149702)));
            SetCell(rows, 1, 1, ResolveText(LookupResource(149766)));
            PopulateGrid(flowPanel2, ResolveText(LookupResource(149534)), rows);

            tableLayoutPanel2.Controls.Add(flowPanel1, 0, 0);
            tableLayoutPanel2.Controls.Add(flowPanel2, 1, 0);

            button1 = new Button();
            button1.Text = ResolveText(LookupResource(7600));
            button1.DialogResult = DialogResult.OK;
            button1.Location = new Point(530, 548);
            button1.Size = new Size(90, 32);

            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 0);
            Controls.Add(tableLayoutPanel1);
            Controls.Add(button1);
            // Runs after the visible controls are added, so any summary box joins the form's own
            // Controls rather than a panel.
            AddScreenReaderSummary();
            AcceptButton = button1;
            CancelButton = button1;
            ThemeApplier.WrapAsThemedForm(this);
            // Only tableLayoutPanel1's subtree is recolored, so the button and any summary box
            // keep their themed colors. A label created after this call would miss these colors.
            StyleLabelsOf(tableLayoutPanel1);
        }

        void AddScreenReaderSummary()
        {
            // The early return means the summary box is added only when IsDisabled() returns true.
            if (!FeatureFlags.IsDisabled())
            {
                return;
            }

            TextBox summaryBox = new TextBox();
            summaryBox.Name = LookupResource(149832);
            summaryBox.AccessibleName = LookupResource(149832);
            // Joins six table titles and five single values with the separator from resource
            // 149886 into one string that the box exposes.
            summaryBox.Text = string.Join(LookupResource(149886), new string[]
            {
                ResolveText(LookupResource(148096)),
                ResolveText(LookupResource(148624)),
                ResolveText(LookupResource(148710)),
                ResolveText(LookupResource(149056)),
                ResolveText(LookupResource(149388)),
                ResolveText(LookupResource(149534)),
                LookupResource(148418),
                LookupResource(148950),
                ResolveText(LookupResource(149650)),
                LookupResource(149466),
                LookupResource(7840)
            });
            // Placed far outside the client area at 1x1 px, so it never shows. TabStop false keeps
            // keyboard focus from landing on it.
            summaryBox.Location = new Point(-10000, -10000);
            summaryBox.Size = new Size(1, 1);
            summaryBox.ReadOnly = true;
            summaryBox.TabStop = false;
            Controls.Add(summaryBox);
        }

        /// <summary>
        /// AutoSize with TopDown flow and no wrapping lets the panel grow downward by one table per
        /// PopulateGrid call.
        /// </summary>
        static FlowLayoutPanel CreateFlowPanel(int width)
            => new FlowLayoutPanel { Width = width, Dock = DockStyle.Top, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoScroll = false, Padding = new Padding(0) };

        /// <summary>
        /// Adds a title row plus one row per grid row. A 9-row grid gives 10 rows, 26 + 9×22 = 224
        /// px tall, followed by a 14 px bottom margin before the next table.
        /// </summary>
        static void PopulateGrid(Control panel, string title, string[,] rows)
        {
            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.Width = 278;
            table.ColumnCount = 2;
            table.RowCount = rows.GetLength(0) + 1;
            table.Margin = new Padding(0, 0, 0, 14);
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 168F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));

            Label titleLabel = new Label();
            titleLabel.Text = title;
            titleLabel.AutoSize = false;
            titleLabel.Height = 26;
            titleLabel.Margin = Padding.Empty;
            titleLabel.Dock = DockStyle.Fill;
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            titleLabel.Font = AppFonts.CreateBoldFont();
            table.Controls.Add(titleLabel, 0, 0);
            // The title spans both the 168 px name column and the 110 px value column.
            table.SetColumnSpan(titleLabel, 2);

            // An empty grid (zero rows) produces a table with only the title row.
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                // Row i of the grid goes to table row i + 1, because row 0 holds the title.
                Label nameLabel = CreateLabelCell(GetCell(rows, i, 0), false);
                Label valueLabel = CreateLabelCell(GetCell(rows, i, 1), true);
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
                table.Controls.Add(nameLabel, 0, i + 1);
                table.Controls.Add(valueLabel, 1, i + 1);
            }

            panel.Controls.Add(table);
        }

        /// <summary>
        /// The text arrives as object from GetCell and is cast back to string. A non-string value
        /// would throw InvalidCastException.
        /// </summary>
        static Label CreateLabelCell(object text, bool alignRight)
        {
            Label label = new Label();
            label.Text = (string)text;
            label.AutoSize = false;
            label.Height = 22;
            label.Margin = Padding.Empty;
            label.Dock = DockStyle.Fill;
            label.TextAlign = alignRight ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            // Value cells are right-aligned in a monospace font so that their characters line up
            // in columns. Name cells use a new regular font.
            label.Font = alignRight ? AppFonts.Mono : AppFonts.CreateRegularFont();
            return label;
        }

        /// <summary>
        /// Walks the control tree depth-first and recurses into every control, not only labels.
        /// Labels with a bold font, such as the titles, get LightText, and all other labels get
        /// MutedText.
        /// </summary>
        static void StyleLabelsOf(Control container)
        {
            foreach (Control control in container.Controls)
            {
                Label label = control as Label;
                if (label != null)
                {
                    label.ForeColor = label.Font.Bold ? ThemeApplier.LightText : ThemeApplier.MutedText;
                    label.BackColor = Color.Transparent;
                }

                StyleLabelsOf(control);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if ResourceStrings.Get returns a non-string.
        /// </summary>
        static string LookupResource(int id)
            => (string)ResourceStrings.Get(id);

        // The instance hook run before the window is styled: the start-up step must have run.
        static void PrepareWindow(Form form)
            => Bootstrapper.EnsureInitialized();

        static void SetCell(string[,] rows, int row, int column, string text)
            => rows[row, column] = text;

        /// <summary>
        /// Returns object so that the result can be passed straight to CreateLabelCell.
        /// </summary>
        static object GetCell(string[,] rows, int row, int column)
            => rows[row, column];

        /// <summary>
        /// The result of ResolveCultureName is cast to string, so a non-string result would throw.
        /// </summary>
        static string ResolveText(object text)
            => (string)CultureSettings.ResolveCultureName(text);
    }
}

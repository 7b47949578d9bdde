/*
 * A modal single-choice picker. The caller sets HeaderText and Items, shows the form, and reads
 * SelectedIndex after it closes with OK. OK stays disabled until a row is selected, and selection
 * changes switch it on or off. Double-clicking a selected row also closes the dialog with OK. The
 * constructor builds the controls, replaces their captions with localized strings, then applies
 * theming.
 */
namespace SelectionDialogs
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ItemPickerForm : Form
    {
        // Fields
        private Panel headerPanel;
        private PictureBox separatorLine;
        private ListView itemListView;
        private Button okButton;
        private Button cancelButton;
        private ColumnHeader itemColumn;
        private Label headerLabel;
        private Container components;

        // Constructors
        public ItemPickerForm()
        {
            Diagnostics2.Bootstrapper.agzk();
            PrepareWindow(this);
            ControlTheming.ThemeApplier.ThemeFormWindow(this);
            this.InitializeComponent();
            // Must run after InitializeComponent, which creates the controls it writes to; its
            // captions replace the ones set there.
            this.ApplyLocalization();
            ControlTheming.ThemeApplier.WrapAsThemedForm(this);
        }

        // Properties
        public string HeaderText
        {
            set
            {
                this.headerLabel.Text = value;
            }
        }

        /// <summary>
        /// Write-only. Replacing the list drops any selection, so OK is disabled again. A null
        /// value leaves the list empty; any non-string element makes the foreach cast throw.
        /// </summary>
        public ArrayList Items
        {
            set
            {
                this.itemListView.Items.Clear();
                if (value != null)
                {
                    foreach (string item in value)
                    {
                        this.itemListView.Items.Add(item);
                    }
                }
                this.okButton.Enabled = false;
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one index exists; -1 means no row is selected, for
        /// example after Cancel with no choice made.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (this.itemListView.SelectedIndices.Count != 0)
                {
                    return this.itemListView.SelectedIndices[0];
                }
                return -1;
            }
        }

        // Methods
        private static string GetString(int id)
        {
            return (string)Resources2.ResourceStrings.agwv(id);
        }

        private static string ToText(object value)
        {
            return (string)Localization.CultureSettings.ResolveCultureName(value);
        }

        /// <summary>
        /// Each caption is a resource lookup passed through the culture resolver.
        /// </summary>
        private void ApplyLocalization()
        {
            this.itemColumn.Text = ToText(GetString(240742));
            this.okButton.Text = ToText(GetString(7600));
            this.cancelButton.Text = ToText(GetString(7620));
            this.Text = ToText(GetString(240758));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.headerPanel = new Panel();
            this.headerLabel = new Label();
            this.separatorLine = new PictureBox();
            this.itemListView = new ListView();
            this.itemColumn = new ColumnHeader();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)this.separatorLine).BeginInit();
            this.SuspendLayout();

            this.headerPanel.BackColor = Color.White;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = GetString(117262);
            this.headerPanel.Size = new Size(294, 60);
            this.headerPanel.TabIndex = 0;

            this.headerLabel.Location = new Point(10, 10);
            this.headerLabel.Name = GetString(240794);
            this.headerLabel.Size = new Size(274, 40);
            this.headerLabel.TabIndex = 0;

            this.separatorLine.BorderStyle = BorderStyle.FixedSingle;
            this.separatorLine.Dock = DockStyle.Top;
            this.separatorLine.Location = new Point(0, 60);
            this.separatorLine.Name = GetString(118964);
            this.separatorLine.Size = new Size(294, 1);
            this.separatorLine.TabIndex = 1;
            this.separatorLine.TabStop = false;

            this.itemListView.Columns.AddRange(new ColumnHeader[] { this.itemColumn });
            this.itemListView.FullRowSelect = true;
            this.itemListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.itemListView.HideSelection = false;
            this.itemListView.Location = new Point(10, 70);
            this.itemListView.MultiSelect = false;
            this.itemListView.Name = GetString(240830);
            this.itemListView.Size = new Size(274, 235);
            this.itemListView.TabIndex = 2;
            this.itemListView.UseCompatibleStateImageBehavior = false;
            this.itemListView.View = View.Details;
            this.itemListView.SelectedIndexChanged += new EventHandler(this.OnSelectionChanged);
            this.itemListView.DoubleClick += new EventHandler(this.OnItemDoubleClick);

            this.itemColumn.Text = GetString(240742);
            this.itemColumn.Width = 230;

            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.FlatStyle = FlatStyle.Flat;
            this.okButton.Location = new Point(65, 320);
            this.okButton.Name = GetString(115174);
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = GetString(240854);

            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.FlatStyle = FlatStyle.Flat;
            this.cancelButton.Location = new Point(155, 320);
            this.cancelButton.Name = GetString(115128);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = GetString(7866);

            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(294, 353);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.itemListView);
            this.Controls.Add(this.separatorLine);
            this.Controls.Add(this.headerPanel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = GetString(240862);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = GetString(240896);
            this.headerPanel.ResumeLayout(false);
            ((ISupportInitialize)this.separatorLine).EndInit();
            this.ResumeLayout(false);
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Keeps OK usable only while a row is selected.
            this.okButton.Enabled = this.itemListView.SelectedIndices.Count != 0;
        }

        private void OnItemDoubleClick(object sender, EventArgs e)
        {
            // Double-clicking empty space with nothing selected does nothing, so a double-click
            // returns OK only for a chosen row.
            if (this.itemListView.SelectedIndices.Count == 0)
            {
                return;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        internal static void PrepareWindow(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

/*
 * Shows read-only facts about the image open in an ImageDockContent: its name, its folder, a
 * colour-type text picked from the extension, its file size and its pixel count. UpdateFileDetails
 * reads the viewer's label as a file path and refills the five text boxes on each call, writing
 * "N/A" where a value can't be found. InitializeComponent builds a two-column table of captions
 * and boxes, and the folder caption is a link that opens that folder. WndProc keeps the form's
 * scrollbars hidden while AutoScroll stays on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Docking3;
using ControlTheming;
using Diagnostics2;
using App.Docking4;
using Resources2;

namespace FileTools
{
    public partial class FileDetailsForm : Form
    {
        /// <summary>
        /// Last colour-type text shown; it starts as "N/A" and is overwritten on every
        /// UpdateFileDetails call.
        /// </summary>
        private string colorTypeText;
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel infoTable;
        private Label filenameLabel;
        private TextBox filenameBox;
        private LinkLabel filepathLink;
        private TextBox filepathBox;
        private Label colorTypeLabel;
        private TextBox colorTypeBox;
        private Label filesizeLabel;
        private TextBox filesizeBox;
        private Label dimensionsLabel;
        private TextBox dimensionsBox;
        
        [System.Runtime.InteropServices.DllImport("USER32.DLL", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int ShowScrollBar(IntPtr hWnd, int wBar, int bShow);

        /// <summary>
        /// Theming is split around InitializeComponent: ThemeFormWindow runs before any control
        /// exists and WrapAsThemedForm runs after all of them are added.
        /// </summary>
        public FileDetailsForm(MainForm e)
        {
            InitializeRuntime();
            this.colorTypeText = "N/A";
            PrepareForm(this);
            ThemeApplier.ThemeFormWindow(this);
            InitializeComponent();
            ThemeApplier.WrapAsThemedForm(this);
        }
        
        protected override void WndProc(ref Message m)
        {
            // Runs before every message is processed, so the scrollbars stay hidden even while
            // AutoScroll is on; 3 selects both bars and 0 hides them.
            // user32 is missing under Mono, where the bars stay as AutoScroll leaves them.
            try
            {
                ShowScrollBar(this.Handle, 3, 0);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The viewer label is treated as a full file path; a null or empty label gives "N/A" for
        /// both name and folder.
        /// </summary>
        public void UpdateFileDetails(ImageDockContent viewer)
        {
            string text = (string)viewer.GetLabel();
            string text2 = Path.GetExtension(text);
            // Lower-casing lets ".PNG" and ".png" reach the same branch; a null extension becomes
            // an empty string and falls through to the final "Various" case.
            string text3 = (text2 ?? string.Empty).ToLowerInvariant();
            if (text3 == GetResourceString(117332) || text3 == ".jpeg")
            {
                this.colorTypeText = "24BPP RGB";
            }
            else if (text3 == ".bmp")
            {
                this.colorTypeText = "Various";
            }
            else if (text3 == ".png")
            {
                this.colorTypeText = "32BPP ARGB";
            }
            else if (text3 == GetResourceString(117368) || text3 == GetResourceString(117430))
            {
                this.colorTypeText = GetResourceString(117514);
            }
            else if (text3 == ".gif")
            {
                this.colorTypeText = "256-color";
            }
            else if (text3 == ".raw")
            {
                this.colorTypeText = GetResourceString(117556);
            }
            else if (text3 == GetResourceString(117404) || text3 == GetResourceString(117444))
            {
                this.colorTypeText = GetResourceString(117576);
            }
            else
            {
                this.colorTypeText = "Various";
            }
            this.colorTypeBox.Text = this.colorTypeText;
            if (string.IsNullOrEmpty(text))
            {
                this.filenameBox.Text = "N/A";
                this.filepathBox.Text = "N/A";
            }
            else
            {
                this.filenameBox.Text = Path.GetFileName(text);
                this.filepathBox.Text = Path.GetDirectoryName(text);
            }
            if (text != null && File.Exists(text))
            {
                FileInfo fileInfo = new FileInfo(text);
                // The length is stored on the viewer and then read back, so both sizes below come
                // from the stamp value.
                viewer.SetStamp(fileInfo.Length);
                double num = (double)viewer.GetStamp() / 1024.0;
                double num2 = (double)viewer.GetStamp() / 1048576.0;
                // A result of at least 1048576 bytes takes the first suffix, anything smaller the
                // second; for example, 1,572,864 bytes gives 1.5 with the first suffix, while
                // 524,288 bytes gives 512 with the second.
                if (num2 >= 1.0)
                {
                    this.filesizeBox.Text = string.Format(GetResourceString(117596), num2) + GetResourceString(117610);
                }
                else
                {
                    this.filesizeBox.Text = string.Format(GetResourceString(117596), num) + GetResourceString(117620);
                }
            }
            else
            {
                this.filesizeBox.Text = "N/A";
            }
            Size size = viewer.PreferredSize();
            // A zero or negative preferred size falls back to the image's own size, or to
            // Size.Empty when there is no image.
            if (size.Width <= 0 || size.Height <= 0)
            {
                size = (viewer.Image != null) ? viewer.Image.Size : Size.Empty;
            }
            if (size.Width > 0 && size.Height > 0)
            {
                // Pixel count in millions: 4000 × 3000 gives 12, formatted with the same pattern
                // as the file size.
                double num3 = (double)size.Width * (double)size.Height / 1000000.0;
                this.dimensionsBox.Text = string.Format(GetResourceString(117596), num3) + GetResourceString(117630);
            }
            else
            {
                this.dimensionsBox.Text = "N/A";
            }
        }

        /// <summary>
        /// Each of the five used rows is 28 pixels high and holds an auto-sized caption in column 0
        /// and a read-only box that fills column 1.
        /// </summary>
        void InitializeComponent()
        {
            this.infoTable = new TableLayoutPanel();
            this.filenameLabel = new Label();
            this.filenameBox = new TextBox();
            this.filepathLink = new LinkLabel();
            this.filepathBox = new TextBox();
            this.colorTypeLabel = new Label();
            this.colorTypeBox = new TextBox();
            this.filesizeLabel = new Label();
            this.filesizeBox = new TextBox();
            this.dimensionsLabel = new Label();
            this.dimensionsBox = new TextBox();
            
            this.infoTable.SuspendLayout();
            this.SuspendLayout();
            
            this.infoTable.ColumnCount = 2;
            this.infoTable.ColumnStyles.Add(new ColumnStyle());
            this.infoTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.infoTable.Controls.Add(this.filenameLabel, 0, 0);
            this.infoTable.Controls.Add(this.filenameBox, 1, 0);
            this.infoTable.Controls.Add(this.filepathLink, 0, 1);
            this.infoTable.Controls.Add(this.filepathBox, 1, 1);
            this.infoTable.Controls.Add(this.colorTypeLabel, 0, 2);
            this.infoTable.Controls.Add(this.colorTypeBox, 1, 2);
            this.infoTable.Controls.Add(this.filesizeLabel, 0, 3);
            this.infoTable.Controls.Add(this.filesizeBox, 1, 3);
            this.infoTable.Controls.Add(this.dimensionsLabel, 0, 4);
            this.infoTable.Controls.Add(this.dimensionsBox, 1, 4);
            this.infoTable.Dock = DockStyle.Fill;
            this.infoTable.Location = new Point(0, 0);
            this.infoTable.Name = "infoTable";
            this.infoTable.RowCount = 6;
            this.infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            this.infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            this.infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            this.infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            this.infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            this.infoTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            this.infoTable.Size = new Size(593, 675);
            this.infoTable.TabIndex = 0;
            
            this.filenameLabel.Anchor = AnchorStyles.Left;
            this.filenameLabel.AutoSize = true;
            this.filenameLabel.Location = new Point(3, 8);
            this.filenameLabel.Name = GetResourceString(117678);
            this.filenameLabel.Size = new Size(59, 12);
            this.filenameLabel.TabIndex = 0;
            this.filenameLabel.Text = GetResourceString(117696);
            
            this.filenameBox.Dock = DockStyle.Fill;
            this.filenameBox.Location = new Point(92, 3);
            this.filenameBox.Name = "filenameBox";
            this.filenameBox.ReadOnly = true;
            this.filenameBox.Size = new Size(498, 21);
            this.filenameBox.TabIndex = 1;
            
            this.filepathLink.Anchor = AnchorStyles.Left;
            this.filepathLink.AutoSize = true;
            this.filepathLink.Location = new Point(3, 36);
            this.filepathLink.Name = GetResourceString(117738);
            this.filepathLink.Size = new Size(59, 12);
            this.filepathLink.TabIndex = 2;
            this.filepathLink.TabStop = true;
            this.filepathLink.Text = GetResourceString(117762);
            this.filepathLink.LinkClicked += new LinkLabelLinkClickedEventHandler(filepathLink_LinkClicked);
            
            this.filepathBox.Dock = DockStyle.Fill;
            this.filepathBox.Location = new Point(92, 31);
            this.filepathBox.Name = "filepathBox";
            this.filepathBox.ReadOnly = true;
            this.filepathBox.Size = new Size(498, 21);
            this.filepathBox.TabIndex = 3;
            
            this.colorTypeLabel.Anchor = AnchorStyles.Left;
            this.colorTypeLabel.AutoSize = true;
            this.colorTypeLabel.Location = new Point(3, 64);
            this.colorTypeLabel.Name = GetResourceString(117804);
            this.colorTypeLabel.Size = new Size(59, 12);
            this.colorTypeLabel.TabIndex = 4;
            this.colorTypeLabel.Text = GetResourceString(117820);
            
            this.colorTypeBox.Dock = DockStyle.Fill;
            this.colorTypeBox.Location = new Point(92, 59);
            this.colorTypeBox.Name = "colorTypeBox";
            this.colorTypeBox.ReadOnly = true;
            this.colorTypeBox.Size = new Size(498, 21);
            this.colorTypeBox.TabIndex = 5;
            this.colorTypeBox.Text = "Various";
            
            this.filesizeLabel.Anchor = AnchorStyles.Left;
            this.filesizeLabel.AutoSize = true;
            this.filesizeLabel.Location = new Point(3, 92);
            this.filesizeLabel.Name = GetResourceString(7672);
            this.filesizeLabel.Size = new Size(59, 12);
            this.filesizeLabel.TabIndex = 6;
            this.filesizeLabel.Text = GetResourceString(117862);
            
            this.filesizeBox.Dock = DockStyle.Fill;
            this.filesizeBox.Location = new Point(92, 87);
            this.filesizeBox.Name = "filesizeBox";
            this.filesizeBox.ReadOnly = true;
            this.filesizeBox.Size = new Size(498, 21);
            this.filesizeBox.TabIndex = 7;
            
            this.dimensionsLabel.Anchor = AnchorStyles.Left;
            this.dimensionsLabel.AutoSize = true;
            this.dimensionsLabel.Location = new Point(3, 120);
            this.dimensionsLabel.Name = GetResourceString(7698);
            this.dimensionsLabel.Size = new Size(41, 12);
            this.dimensionsLabel.TabIndex = 8;
            this.dimensionsLabel.Text = GetResourceString(117904);
            
            this.dimensionsBox.Dock = DockStyle.Fill;
            this.dimensionsBox.Location = new Point(92, 115);
            this.dimensionsBox.Name = GetResourceString(117904);
            this.dimensionsBox.ReadOnly = true;
            this.dimensionsBox.Size = new Size(498, 21);
            this.dimensionsBox.TabIndex = 9;
            
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new Size(170, 168);
            this.ClientSize = new Size(593, 675);
            this.Controls.Add(this.infoTable);
            this.Font = new Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "infoPanel";
            this.Text = GetResourceString(117956);
            
            this.infoTable.ResumeLayout(false);
            this.infoTable.PerformLayout();
            this.ResumeLayout(false);
        }

        private void filepathLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the shown folder through the shell only when the box names an existing
            // directory, so a missing path is ignored.
            if (!string.IsNullOrEmpty(filepathBox.Text) && Directory.Exists(filepathBox.Text))
            {
                Process.Start(filepathBox.Text);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both of these helpers only call Bootstrapper.agzk, and PrepareForm ignores its argument.
        /// </summary>
        internal static void InitializeRuntime()
        {
            Bootstrapper.agzk();
        }

        internal static void PrepareForm(object form)
        {
            Bootstrapper.agzk();
        }

        /// <summary>
        /// Returns the value stored under id in ResourceStrings, cast to string from the object
        /// that agwv returns.
        /// </summary>
        internal static string GetResourceString(int id)
        {
            return (string)ResourceStrings.agwv(id);
        }
    }
}

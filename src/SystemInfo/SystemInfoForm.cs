/*
 * Builds a fixed-size modal dialog that shows the program's version and a table of machine facts,
 * with links to text resources and a button that copies the same facts to the clipboard. The
 * constructor does all the work: it starts the bootstrapper, styles the window, then calls
 * SystemData.Collect, which runs every hardware and OS probe before any control is built. The
 * collected SystemData is kept in a field, so the copy button reuses the same values instead of
 * probing again. Nearly every caption and format template comes from numbered resource strings,
 * most of them passed through ResolveText, and a probe whose lookup fails returns the shared
 * fallback text from resource 147254. Whether the UI culture name starts with resource 66 decides
 * the window height, an extra picture, where the bottom row sits and which resources the document
 * links open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Common;
using ControlTheming;
using Diagnostics2;
using Localization;
using PixelScope2;
using Resources2;
using ResourceViewer;
using Ui.Fonts;
using Versioning;

namespace SystemInfo
{
    internal sealed partial class SystemInfoForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Filled once in the constructor and read both by the table rows and by onVersionClick, so
        /// the clipboard text matches what the dialog shows even if the machine changes while it is
        /// open.
        /// </summary>
        private readonly SystemData systemData;

        public SystemInfoForm()
        {
            // Must run before any resource or culture lookup, since GetResourceText and
            // ResolveText are needed on the very next lines.
            Bootstrapper.Initialize();
            InitializeLayout(this);
            // Case-insensitive prefix test of the UI culture name against resource 66. Every
            // culture-dependent size, position and link target below is decided by this one value.
            bool isCultureMatch = ((string)CultureSettings.GetUiCultureName()).StartsWith(GetResourceText(66), StringComparison.OrdinalIgnoreCase);
            // UpdateStyles below is what applies these style bits to the window, so it has to
            // follow both SetStyle and the theme call.
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            ThemeApplier.ThemeFormWindow(this);
            this.UpdateStyles();
            this.Text = ResolveText(GetResourceText(146062));
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ShowIcon = false;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ClientSize = new System.Drawing.Size(600, isCultureMatch ? 650 : 620);
            this.Font = AppFonts.Default;
            // Runs the WMI queries, the native memory call and the library load on this thread
            // before the window appears, so a slow query delays the dialog. The form is passed in
            // only so GetDisplayScale can read its DPI.
            this.systemData = SystemData.Collect(this);

            PictureBox iconBox = new PictureBox();
            iconBox.Location = new Point(30, 24);
            iconBox.Size = new Size(64, 64);
            iconBox.SizeMode = PictureBoxSizeMode.CenterImage;
            // This can be null when no icon loads; a PictureBox with a null Image draws nothing.
            iconBox.Image = LoadIconBitmap();
            this.Controls.Add(iconBox);

            Label titleLabel = new Label();
            titleLabel.Text = GetResourceText(6846);
            titleLabel.Location = new Point(112, 26);
            titleLabel.Size = new Size(450, 34);
            // The family name comes from resource 146098. If that family is not installed, the
            // Font constructor substitutes a default family and does not throw.
            titleLabel.Font = new Font(GetResourceText(146098), 16f, FontStyle.Bold, GraphicsUnit.Point);
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(titleLabel);

            Label descriptionLabel = new Label();
            descriptionLabel.Text = ResolveText(GetResourceText(146118));
            descriptionLabel.Location = new Point(114, 64);
            descriptionLabel.Size = new Size(456, 44);
            descriptionLabel.Font = AppFonts.CreateRegularFont();
            descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(descriptionLabel);

            // Two columns: a fixed 136 px caption column and a value column that takes the rest of
            // the 540 px width. Eleven 24 px rows take 264 px, and the AddEntry calls below fill
            // them with indices 0 to 10.
            TableLayoutPanel info = new TableLayoutPanel();
            info.Location = new Point(30, 128);
            info.Size = new Size(540, 281);
            info.ColumnCount = 2;
            info.RowCount = 11;
            info.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            info.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 136f));
            info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            // One absolute style per row, so adding a row means raising RowCount, and this loop
            // then keeps the styles in step.
            for (int row = 0; row < info.RowCount; row++)
            {
                info.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
            }
            this.Controls.Add(info);

            // Rows 0 to 2 describe the program and runtime, and rows 3 to 10 come from systemData.
            // The version row appends the raw suffix from resource 146182, the same one the
            // clipboard copy uses.
            AddEntry(info, 0, ResolveText(GetResourceText(146154)), VersionInfo.GetVersionString() + GetResourceText(146182));
            AddEntry(info, 1, ResolveText(GetResourceText(146194)), (string)VersionInfo.GetBuildDateLocal());
            AddEntry(info, 2, ResolveText(GetResourceText(146226)), GetResourceText(146254) + Environment.Version.ToString());
            AddEntry(info, 3, ResolveText(GetResourceText(146288)), this.systemData.OsBitness);
            AddEntry(info, 4, ResolveText(GetResourceText(146316)), this.systemData.OsVersion);
            AddEntry(info, 5, ResolveText(GetResourceText(146360)), this.systemData.DisplayScale);
            AddEntry(info, 6, ResolveText(GetResourceText(146380)), this.systemData.ScreenResolution);
            AddEntry(info, 7, ResolveText(GetResourceText(146408)), this.systemData.TotalMemory);
            // CombineValues drops whichever half is empty or equals the fallback text. If the
            // processor name query failed, the row shows only the core text.
            AddEntry(info, 8, ResolveText(GetResourceText(146434)), CombineValues(this.systemData.ProcessorName, this.systemData.ProcessorCores));
            // The manufacturer is formatted into the template from resource 146474 before
            // combining, so the fallback check in CombineValues applies to that formatted text,
            // not to the raw manufacturer name.
            AddEntry(info, 9, ResolveText(GetResourceText(146454)), CombineValues(this.systemData.GraphicsCardName, string.Format(ResolveText(GetResourceText(146474)), this.systemData.ManufacturerName)));
            AddEntry(info, 10, ResolveText(GetResourceText(146518)), this.systemData.HardwareId);

            // Only for a matching culture: an image fetched by name (resource 146546) from the
            // PixelScope resource manager, with a caption under it. The `as Image` cast leaves the
            // picture empty when the object is not an image.
            if (isCultureMatch)
            {
                PictureBox extraPicture = new PictureBox();
                extraPicture.Location = new Point(462, 421);
                extraPicture.Size = new Size(96, 96);
                extraPicture.Padding = new Padding(5);
                extraPicture.BackColor = Color.White;
                extraPicture.BorderStyle = BorderStyle.FixedSingle;
                extraPicture.SizeMode = PictureBoxSizeMode.Zoom;
                extraPicture.Image = PixelScope.Properties.Resources.ResourceManager.GetObject(GetResourceText(146546)) as Image;
                this.Controls.Add(extraPicture);

                Label extraCaption = new Label();
                extraCaption.Text = ResolveText(GetResourceText(146604));
                extraCaption.Location = new Point(430, 524);
                extraCaption.Size = new Size(160, 24);
                extraCaption.Font = AppFonts.CreateRegularFont();
                extraCaption.TextAlign = ContentAlignment.TopCenter;
                this.Controls.Add(extraCaption);
            }

            // The lower block pairs a bold caption at x=30 with a regular value at x=152. Each
            // caption gets the unresolved suffix from resource 123460 after its resolved text. The
            // weight matters, because ApplyLabelColors picks colors by boldness.
            Label websiteCaption = new Label();
            websiteCaption.Text = ResolveText(GetResourceText(146660)) + GetResourceText(123460);
            websiteCaption.Location = new Point(30, 420);
            websiteCaption.Size = new Size(120, 22);
            websiteCaption.Font = AppFonts.CreateBoldFont();
            websiteCaption.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(websiteCaption);

            // The link text and the target that onIssueLinkClick opens are both resource 146688,
            // so one resource controls both what is shown and what is opened.
            LinkLabel websiteLink = new LinkLabel();
            websiteLink.Text = GetResourceText(146688);
            websiteLink.Location = new Point(152, 420);
            websiteLink.Size = new Size(300, 22);
            websiteLink.Font = AppFonts.CreateRegularFont();
            websiteLink.TextAlign = ContentAlignment.MiddleLeft;
            websiteLink.LinkColor = ThemeApplier.AccentBlue;
            websiteLink.ActiveLinkColor = ControlPaint.Light(ThemeApplier.AccentBlue);
            websiteLink.VisitedLinkColor = ThemeApplier.AccentBlue;
            websiteLink.LinkClicked += new LinkLabelLinkClickedEventHandler(onIssueLinkClick);
            this.Controls.Add(websiteLink);

            Label detailCaption = new Label();
            detailCaption.Text = ResolveText(GetResourceText(146744)) + GetResourceText(123460);
            detailCaption.Location = new Point(30, 452);
            detailCaption.Size = new Size(120, 22);
            detailCaption.Font = AppFonts.CreateBoldFont();
            detailCaption.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(detailCaption);

            Label detailValue = new Label();
            detailValue.Text = GetResourceText(146772);
            detailValue.Location = new Point(152, 452);
            detailValue.Size = new Size(300, 22);
            detailValue.Font = AppFonts.CreateRegularFont();
            detailValue.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(detailValue);

            Label licenseCaption = new Label();
            licenseCaption.Text = ResolveText(GetResourceText(146820)) + GetResourceText(123460);
            licenseCaption.Location = new Point(30, 484);
            licenseCaption.Size = new Size(120, 22);
            licenseCaption.Font = AppFonts.CreateBoldFont();
            licenseCaption.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(licenseCaption);

            Label licenseValue = new Label();
            // Two raw resource strings fill the placeholders of the resolved template from
            // resource 146844.
            licenseValue.Text = string.Format(ResolveText(GetResourceText(146844)), GetResourceText(146894), GetResourceText(146942));
            licenseValue.Location = new Point(152, 484);
            licenseValue.Size = new Size(300, 22);
            licenseValue.Font = AppFonts.CreateRegularFont();
            licenseValue.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(licenseValue);

            Label documentsCaption = new Label();
            documentsCaption.Text = ResolveText(GetResourceText(146966)) + GetResourceText(123460);
            documentsCaption.Location = new Point(30, 516);
            documentsCaption.Size = new Size(120, 22);
            documentsCaption.Font = AppFonts.CreateBoldFont();
            documentsCaption.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(documentsCaption);

            // Both document links share onResourceLinkClick. Tag carries the resource text the
            // dialog will show, chosen by the culture test, and the link's own text becomes the
            // dialog title.
            LinkLabel firstDocumentLink = CreateLink(ResolveText(GetResourceText(146990)), new Point(152, 516));
            firstDocumentLink.Tag = isCultureMatch ? GetResourceText(147044) : GetResourceText(147012);
            firstDocumentLink.LinkClicked += new LinkLabelLinkClickedEventHandler(onResourceLinkClick);
            this.Controls.Add(firstDocumentLink);

            LinkLabel secondDocumentLink = CreateLink(ResolveText(GetResourceText(147076)), new Point(292, 516));
            secondDocumentLink.Tag = isCultureMatch ? GetResourceText(147154) : GetResourceText(147116);
            secondDocumentLink.LinkClicked += new LinkLabelLinkClickedEventHandler(onResourceLinkClick);
            this.Controls.Add(secondDocumentLink);

            Label copyrightLabel = new Label();
            // The year is read from the local clock each time the dialog is built.
            copyrightLabel.Text = string.Format(ResolveText(GetResourceText(147192)), DateTime.Now.Year.ToString());
            copyrightLabel.Location = new Point(30, isCultureMatch ? 578 : 550);
            copyrightLabel.Size = new Size(540, 24);
            copyrightLabel.Font = AppFonts.CreateRegularFont();
            copyrightLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(copyrightLabel);

            Button copyButton = new Button();
            copyButton.Text = ResolveText(GetResourceText(147224));
            copyButton.Location = new Point(30, isCultureMatch ? 604 : 578);
            copyButton.Size = new Size(110, 32);
            copyButton.Click += new EventHandler(onVersionClick);
            this.Controls.Add(copyButton);

            // 右下角：確認按鈕
            System.Windows.Forms.Button okBtn = new System.Windows.Forms.Button();
            okBtn.Text = ResolveText(GetResourceText(7600));
            okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            okBtn.Location = new System.Drawing.Point(480, isCultureMatch ? 604 : 578);
            okBtn.Size = new System.Drawing.Size(90, 32);
            this.Controls.Add(okBtn);
            // With one button as both AcceptButton and CancelButton, Enter and Esc both close the
            // dialog with DialogResult.OK.
            this.AcceptButton = okBtn;
            this.CancelButton = okBtn;

            // Runs after every control exists. ApplyLabelColors comes last, so its label colors
            // are the final ones this constructor sets.
            ThemeApplier.WrapAsThemedForm(this);
            ApplyLabelColors(this);
        }

        // The instance hook run before the window is styled: the start-up step must have run.
        private static void InitializeLayout(Form form)
        {
            Bootstrapper.EnsureInitialized();
        }

        /// <summary>
        /// Used for captions and format templates. Raw GetResourceText results are kept for
        /// suffixes, link targets, Tag texts and the clipboard labels.
        /// </summary>
        private static string ResolveText(string text)
        {
            return (string)CultureSettings.ResolveCultureName(text);
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the lookup ever yields a non-string
        /// object.
        /// </summary>
        private static string GetResourceText(int id)
        {
            return (string)ResourceStrings.GetString(id);
        }

        /// <summary>
        /// Gives a 132 px link the same styling as websiteLink; callers set Tag and LinkClicked.
        /// The two document links sit at x 152 and 292, leaving 8 px between them.
        /// </summary>
        private static System.Windows.Forms.LinkLabel CreateLink(string text, System.Drawing.Point location)
        {
            var link = new System.Windows.Forms.LinkLabel();
            link.Text = text;
            link.Location = location;
            link.Size = new System.Drawing.Size(132, 22);
            link.Font = AppFonts.CreateRegularFont();
            link.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            link.LinkColor = ThemeApplier.AccentBlue;
            link.ActiveLinkColor = ControlPaint.Light(ThemeApplier.AccentBlue);
            link.VisitedLinkColor = ThemeApplier.AccentBlue;
            return link;
        }

        private void onResourceLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // If sender is not a LinkLabel, the title falls back to resource 146966 and the body
            // to an empty string, so the dialog still opens.
            LinkLabel link = sender as LinkLabel;
            string resourceText = link == null ? null : link.Tag as string;
            try
            {
                // The using block disposes the modal dialog after ShowDialog returns. Passing this
                // makes the form its owner.
                using (ResourceTextForm dialog = new ResourceTextForm(link == null ? ResolveText(GetResourceText(146966)) : link.Text, resourceText ?? string.Empty))
                {
                    dialog.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                // A failure while building or showing the dialog is shown in an error message
                // titled with the documents caption, so it does not escape the click event.
                MessageDialogs.ShowMessage(ex.Message, ResolveText(GetResourceText(146966)), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
            }
        }

        private void onIssueLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the resource string to the shell, which opens it with
                // whatever handler is registered. Without it, the string would have to name an
                // executable.
                var startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = GetResourceText(146688);
                startInfo.UseShellExecute = true;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // Failures such as a missing handler appear as an error message titled with the
                // caption from resource 146660.
                MessageDialogs.ShowMessage(ex.Message, ResolveText(GetResourceText(146660)), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
            }
        }

        /// <summary>
        /// Puts a bold caption label in column 0 and a regular value label in column 1 of the given
        /// row. The bold flag later selects each label's color in ApplyLabelColors.
        /// </summary>
        private static void AddEntry(TableLayoutPanel table, int row, string label, string value)
        {
            // 左欄 Label
            var lbl = CreateCellLabel(label, true);
            // 右欄 內容
            var val = CreateCellLabel(value, false);

            // 以 2 欄模式加入
            table.Controls.Add(lbl, 0, row);
            table.Controls.Add(val, 1, row);
        }

        /// <summary>
        /// Docked to fill with no margin, so the text sits inside the cell borders with 8 px side
        /// padding. AutoEllipsis cuts long values such as processor names instead of wrapping them
        /// in the 24 px row; the clipboard copy keeps the full text.
        /// </summary>
        private static Label CreateCellLabel(string text, bool bold)
        {
            var lbl = new Label();
            lbl.Text = text;
            lbl.Dock = DockStyle.Fill;
            lbl.Margin = Padding.Empty;
            lbl.Padding = new Padding(8, 0, 8, 0);
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lbl.Font = bold ? AppFonts.CreateBoldFont() : AppFonts.CreateRegularFont();
            lbl.AutoEllipsis = true;
            return lbl;
        }

        /// <summary>
        /// The checks on primary come first. ("", x) returns x, (fallback, x) returns x, (a, "")
        /// returns a, and (a, b) fills both into the template from resource 147290. (fallback, "")
        /// returns "", and ("", fallback) returns the fallback.
        /// </summary>
        private static string CombineValues(string primary, string secondary)
        {
            if (string.IsNullOrEmpty(primary))
                return secondary;
            if (primary == ResolveText(GetResourceText(147254)))
                return secondary;
            if (string.IsNullOrEmpty(secondary))
                return primary;
            if (secondary == ResolveText(GetResourceText(147254)))
                return primary;
            return string.Format(ResolveText(GetResourceText(147290)), primary, secondary);
        }

        /// <summary>
        /// Prefers an icon file in the application base directory named by resource 146030, loaded
        /// at the size closest to 64×64. Otherwise it extracts the icon associated with the running
        /// executable. Any exception gives null.
        /// </summary>
        private static Bitmap LoadIconBitmap()
        {
            try
            {
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GetResourceText(146030));
                bool fromExecutable = false;
                if (!File.Exists(iconPath))
                {
                    iconPath = Application.ExecutablePath;
                    fromExecutable = true;
                }
                // DrawIconUnstretched below draws the icon at its own size from the rectangle's
                // top-left corner and clips it to 64 px without scaling, so an extracted icon
                // smaller than 64 px is not enlarged.
                using (Icon icon = fromExecutable ? Icon.ExtractAssociatedIcon(iconPath) : new Icon(iconPath, new Size(64, 64)))
                {
                    // ExtractAssociatedIcon can return null, which leads to an empty picture box.
                    if (icon == null)
                        return null;
                    // The pixels are copied into a new bitmap so the icon can be disposed by the
                    // using block while the returned bitmap lives on.
                    Bitmap bitmap = new Bitmap(64, 64);
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.Transparent);
                        graphics.DrawIconUnstretched(icon, new Rectangle(0, 0, 64, 64));
                    }
                    return bitmap;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Win32 call that fills MemoryStatusEx. It fails unless Length already holds the structure
        /// size, which GetTotalMemory sets before calling.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GlobalMemoryStatusEx", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx lpBuffer);

        /// <summary>
        /// Field order and sizes follow the native MEMORYSTATUSEX layout: two 32-bit values, then
        /// seven 64-bit ones, 64 bytes in total. Sequential layout keeps that order when
        /// marshalled, so no field may be removed or reordered even if unused. Only TotalPhysical
        /// and AvailablePhysical are read.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private struct MemoryStatusEx
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;
        }

        // 將系統資訊寫入剪貼簿
        private void onVersionClick(object sender, EventArgs e)
        {
            // Builds the text from the cached systemData instead of probing again.
            // Clipboard.SetText needs an STA thread.
            System.Windows.Forms.Clipboard.SetText(CollectSysInfo(this.systemData));
        }

        /// <summary>收集各項系統資訊，回傳多行文字（可供剪貼簿或檢視）。</summary>
        private static string CollectSysInfo(SystemData info)
        {
            // Produces 19 lines: a title, 14 label/value pairs, three fixed lines and a last line
            // ending in the assembly name with no trailing newline. Unlike the table, the
            // processor name and core count get separate lines, HardwareIdDetail is included, and
            // labels are raw resource text, not passed through ResolveText.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var assemblyName = assembly.GetName();
            string newLine = Environment.NewLine;
            return string.Concat(new string[]
            {
                GetResourceText(6846), newLine,
                GetResourceText(147344), VersionInfo.GetVersionString() + GetResourceText(146182), newLine,
                GetResourceText(147366), (string)VersionInfo.GetBuildDateLocal(), newLine,
                GetResourceText(147394), Environment.Version.ToString(), newLine,
                GetResourceText(147446), info.OsBitness, newLine,
                GetResourceText(147468), info.OsVersion, newLine,
                GetResourceText(147480), info.DisplayScale, newLine,
                GetResourceText(147494), info.ScreenResolution, newLine,
                GetResourceText(147516), info.TotalMemory, newLine,
                GetResourceText(147536), info.ProcessorName, newLine,
                GetResourceText(147550), info.ProcessorCores, newLine,
                GetResourceText(147576), info.GraphicsCardName, newLine,
                GetResourceText(147590), info.ManufacturerName, newLine,
                GetResourceText(147618), info.HardwareId, newLine,
                GetResourceText(147640), info.HardwareIdDetail, newLine,
                GetResourceText(147676), newLine,
                GetResourceText(147750), newLine,
                GetResourceText(147816), newLine,
                GetResourceText(147942), assemblyName.Name
            });
        }

        /// <summary>將所有 Label 的顏色依字型粗細統一更新。</summary>
        private static void ApplyLabelColors(Control control)
        {
            // Recursion reaches labels nested in the TableLayoutPanel as well. LinkLabel derives
            // from Label, so links are recolored too, but their link text keeps LinkColor. Bold
            // labels (the title, captions, table column 0) get LightText and regular ones get
            // MutedText. The transparent background lets the form's background show.
            foreach (Control child in control.Controls)
            {
                Label label = child as Label;
                if (label != null)
                {
                    label.ForeColor = label.Font.Bold ? ThemeApplier.LightText : ThemeApplier.MutedText;
                    label.BackColor = Color.Transparent;
                }
                ApplyLabelColors(child);
            }
        }

        private sealed partial class SystemData
        {
            /// <summary>
            /// Every value is a display-ready string. A failed probe stores fallback text, not
            /// null. HardwareIdDetail appears only in the clipboard copy.
            /// </summary>
            public string OsVersion;
            public string OsBitness;
            public string DisplayScale;
            public string ScreenResolution;
            public string TotalMemory;
            public string ProcessorName;
            public string ProcessorCores;
            public string HardwareId;
            public string HardwareIdDetail;
            public string GraphicsCardName;
            public string ManufacturerName;

            public SystemData()
            {
                Bootstrapper.Initialize();
                InitializeData(this);
            }

            // The instance initialiser: every value starts empty, never null.
            private static void InitializeData(SystemData data)
            {
                data.OsVersion = data.OsBitness = data.DisplayScale = data.ScreenResolution = data.TotalMemory = string.Empty;
                data.ProcessorName = data.ProcessorCores = data.HardwareId = data.HardwareIdDetail = string.Empty;
                data.GraphicsCardName = data.ManufacturerName = string.Empty;
            }

            /// <summary>
            /// Every getter except GetOsBitness, and the OSVersion read, catches its own exceptions
            /// and returns a fallback, so one failed query does not stop the rest. GetHardwareId
            /// fills both HardwareId and HardwareIdDetail, the latter through its out parameter.
            /// </summary>
            public static SystemData Collect(Control owner)
            {
                SystemData data = new SystemData();
                data.OsBitness = GetOsBitness();
                data.OsVersion = Environment.OSVersion.VersionString;
                data.DisplayScale = GetDisplayScale(owner);
                data.ScreenResolution = GetScreenResolution();
                data.TotalMemory = GetTotalMemory();
                data.ProcessorName = GetProcessorName();
                data.ProcessorCores = GetCoreCount();
                data.GraphicsCardName = GetGraphicsCardName();
                data.ManufacturerName = GetManufacturerName();
                string detail;
                data.HardwareId = GetHardwareId(out detail);
                data.HardwareIdDetail = detail;
                return data;
            }

            private static string GetOsBitness()
            {
                // Tests the bitness of this process, not of the OS: a 32-bit process on 64-bit
                // Windows gets resource 267506.
                if (!Environment.Is64BitProcess)
                    return GetResourceText(267506);
                return GetResourceText(267516);
            }

            private static string GetDisplayScale(Control owner)
            {
                try
                {
                    // CreateGraphics creates the form's window handle if it does not exist yet,
                    // which here happens during construction.
                    using (Graphics graphics = owner.CreateGraphics())
                    {
                        // The percent is relative to 96 DPI: 144 DPI gives round(144 / 96 × 100) =
                        // 150, and 120 DPI gives 125. Both numbers are joined with raw resource
                        // suffixes.
                        int dpi = (int)Math.Round(graphics.DpiX);
                        int percent = (int)Math.Round(graphics.DpiX / 96f * 100f);
                        return dpi.ToString() + GetResourceText(267526) + percent.ToString() + GetResourceText(258064);
                    }
                }
                catch
                {
                    return ResolveText(GetResourceText(147254));
                }
            }

            private static string GetScreenResolution()
            {
                try
                {
                    // A null PrimaryScreen gives Rectangle.Empty, so its size reads 0 instead of
                    // throwing. The template gets five values: screen count, primary width and
                    // height, and virtual-screen width and height. Two 1920×1080 monitors side by
                    // side give 2, 1920, 1080, 3840, 1080.
                    Screen primary = Screen.PrimaryScreen;
                    Rectangle primaryBounds = primary != null ? primary.Bounds : Rectangle.Empty;
                    Rectangle virtualBounds = SystemInformation.VirtualScreen;
                    return string.Format(ResolveText(GetResourceText(267542)), new object[]
                    {
                        Screen.AllScreens.Length.ToString(),
                        primaryBounds.Width.ToString(),
                        primaryBounds.Height.ToString(),
                        virtualBounds.Width.ToString(),
                        virtualBounds.Height.ToString()
                    });
                }
                catch
                {
                    return ResolveText(GetResourceText(147254));
                }
            }

            private static string GetTotalMemory()
            {
                try
                {
                    MemoryStatusEx status = new MemoryStatusEx();
                    // GlobalMemoryStatusEx rejects the call unless Length holds the structure size
                    // (64 bytes). A false return falls through to the fallback text, just like an
                    // exception.
                    status.Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
                    if (GlobalMemoryStatusEx(ref status))
                    {
                        return string.Format(ResolveText(GetResourceText(267582)), FormatBytesValue(status.TotalPhysical), FormatBytesValue(status.AvailablePhysical));
                    }
                }
                catch
                {
                }
                return ResolveText(GetResourceText(147254));
            }

            private static string GetHardwareId(out string detail)
            {
                try
                {
                    string error;
                    // A successful load yields fixed resource texts for both the id (267672) and
                    // its detail (267620); nothing is read back from the library here. On failure,
                    // the loader's error becomes the detail, or the fallback text when the error
                    // is empty.
                    if (PixelScopeInterop.TryLoadNativeLibrary(out error))
                    {
                        detail = ResolveText(GetResourceText(267620));
                        return ResolveText(GetResourceText(267672));
                    }
                    detail = string.IsNullOrEmpty(error) ? ResolveText(GetResourceText(147254)) : error;
                    return ResolveText(GetResourceText(147254));
                }
                catch (Exception ex)
                {
                    detail = ex.Message;
                    return ResolveText(GetResourceText(147254));
                }
            }

            private static string GetProcessorName()
            {
                try
                {
                    // The WMI query text comes from resource 267704. Only the first result with a
                    // non-empty value for the property named by resource 267772 is used, cleaned
                    // by ReadCleanValue. No results, only empty values or any WMI error give the
                    // fallback.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(GetResourceText(267704)))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementObject item in results)
                        {
                            object value = item[GetResourceText(267772)];
                            if (value == null || string.IsNullOrEmpty(value.ToString()))
                                continue;
                            return ReadCleanValue(value.ToString());
                        }
                    }
                }
                catch
                {
                }
                return ResolveText(GetResourceText(147254));
            }

            private static string GetCoreCount()
            {
                try
                {
                    // Sums both properties over all returned items, so two items reporting 8 and
                    // 16 each show 16 and 32. If both sums are 0 or the query throws,
                    // Environment.ProcessorCount (logical processors) fills template 268050, so
                    // this getter never returns the plain fallback text.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(GetResourceText(267784)))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        int coreCount = 0;
                        int threadCount = 0;
                        foreach (ManagementObject item in results)
                        {
                            coreCount += ReadIntValue(item[GetResourceText(267924)]);
                            threadCount += ReadIntValue(item[GetResourceText(267954)]);
                        }
                        if (coreCount > 0 || threadCount > 0)
                        {
                            return string.Format(ResolveText(GetResourceText(268008)), coreCount.ToString(), threadCount.ToString());
                        }
                    }
                }
                catch
                {
                }
                return string.Format(ResolveText(GetResourceText(268050)), Environment.ProcessorCount.ToString());
            }

            private static string GetGraphicsCardName()
            {
                try
                {
                    // Same pattern as GetProcessorName with another query (resource 268110) but
                    // the same property name. With several results, only the first non-empty value
                    // appears.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(GetResourceText(268110)))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementObject item in results)
                        {
                            object value = item[GetResourceText(267772)];
                            if (value == null || string.IsNullOrEmpty(value.ToString()))
                                continue;
                            return ReadCleanValue(value.ToString());
                        }
                    }
                }
                catch
                {
                }
                return ResolveText(GetResourceText(147254));
            }

            private static string GetManufacturerName()
            {
                try
                {
                    // Unlike the two other name lookups, this value is returned as is, without
                    // ReadCleanValue.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(GetResourceText(268190)))
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementObject item in results)
                        {
                            object value = item[GetResourceText(268288)];
                            if (value == null || string.IsNullOrEmpty(value.ToString()))
                                continue;
                            return value.ToString();
                        }
                    }
                }
                catch
                {
                }
                return ResolveText(GetResourceText(147254));
            }

            /// <summary>
            /// Null values, and anything Convert.ToInt32 rejects (wrong type, unparsable text,
            /// outside Int32 range), count as 0, so one bad item only lowers the sums in
            /// GetCoreCount.
            /// </summary>
            private static int ReadIntValue(object value)
            {
                if (value == null)
                    return 0;
                try
                {
                    return Convert.ToInt32(value);
                }
                catch
                {
                    return 0;
                }
            }

            /// <summary>
            /// Trims, then replaces every match of the pattern from resource 268318 with the text
            /// of resource 8688. Null or empty input becomes an empty string.
            /// </summary>
            private static string ReadCleanValue(string text)
            {
                if (!string.IsNullOrEmpty(text))
                    return Regex.Replace(text.Trim(), GetResourceText(268318), GetResourceText(8688));
                return string.Empty;
            }

            /// <summary>
            /// Uses 1024-based units: 17,179,869,184 bytes gives exactly 16 in the gigabyte branch.
            /// Anything under 1,073,741,824 bytes drops to the megabyte branch, so 536,870,912
            /// bytes gives 512. Number formats and unit suffixes come from resources.
            /// </summary>
            private static string FormatBytesValue(ulong bytes)
            {
                double gigabytes = bytes / 1024d / 1024d / 1024d;
                if (gigabytes >= 1d)
                    return gigabytes.ToString(GetResourceText(124098)) + GetResourceText(268328);
                double megabytes = bytes / 1024d / 1024d;
                return megabytes.ToString(GetResourceText(177268)) + GetResourceText(117610);
            }
        }
    }
}

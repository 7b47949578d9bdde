/*
 * Shows a modal dark-themed picker that lists display modes as rows of width, height, frame count
 * and megapixels, sorted largest first, with the row matching the requested size preselected. The
 * grid's own scroll bars are off and a SliderControl beside it stands in for them. SyncScrollBar
 * pushes the grid's first visible row into the slider, and the slider's change event scrolls the
 * grid back through ScrollToRow, with updatingScrollBar stopping the echo. OK, Enter or a
 * double-click stores the current row's FrameInfo and closes with OK, and callers read it through
 * GetSelectedImage or SelectedFrame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ControlTheming;
using Localization;
using Rendering;

namespace ResolutionPicker
{
    public sealed partial class ResolutionDialog : Form
    {
        /// <summary>
        /// Insert-after handles for SetWindowPos in OnShown, chosen by the form's TopMost state.
        /// </summary>
        private const int HWND_TOP = 0;
        private const int HWND_TOPMOST = -1;

        /// <summary>
        /// Shared by ApplyGridColors and StyleButton so that the grid, buttons and window use one
        /// palette.
        /// </summary>
        private static readonly Color WindowBackColor = Color.FromArgb(42, 42, 42);
        private static readonly Color CellBackColor = Color.FromArgb(48, 48, 48);
        private static readonly Color GridBackColor = Color.FromArgb(52, 52, 52);
        private static readonly Color HeaderBackColor = Color.FromArgb(40, 40, 40);
        private static readonly Color BorderLineColor = Color.FromArgb(62, 62, 62);
        private static readonly Color TextColor = Color.FromArgb(210, 210, 210);
        private static readonly Color DimTextColor = Color.FromArgb(166, 166, 166);

        private readonly DataGridView modeGrid;
        private readonly SliderControl scrollBar;
        private readonly Button okButton;
        private readonly Button cancelButton;
        private readonly Label hintLabel;
        /// <summary>
        /// A sorted copy of the caller's modes; null entries sort last and are skipped by
        /// PopulateRows.
        /// </summary>
        private readonly List<FrameInfo> modes;

        /// <summary>
        /// True only while SyncScrollBar pushes grid state into the slider, so
        /// OnScrollBarValueChanged ignores anything arriving during that push.
        /// </summary>
        private bool updatingScrollBar;
        /// <summary>
        /// Stays null unless AcceptSelection finds a row with a FrameInfo.
        /// </summary>
        private FrameInfo selectedImage;

        /// <summary>
        /// A null mode list gives an empty grid; width and height only pick the preselected row.
        /// </summary>
        public ResolutionDialog(string title, IEnumerable<FrameInfo> availableModes, int width, int height)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            ThemeApplier.ThemeFormWindow(this);
            UpdateStyles();

            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(640, 360);
            BackColor = WindowBackColor;
            ForeColor = TextColor;

            modes = new List<FrameInfo>(availableModes ?? new FrameInfo[0]);
            modes.Sort(CompareModes);

            hintLabel = new Label();
            hintLabel.AutoSize = false;
            hintLabel.Left = 12;
            hintLabel.Top = 12;
            hintLabel.Width = ClientSize.Width - (hintLabel.Left * 2);
            hintLabel.Height = 20;
            hintLabel.Text = Localize("Choose a Windows display mode. Frame, line, and frame delay follow the selected mode; maximum memory is managed automatically.");
            hintLabel.BackColor = WindowBackColor;
            hintLabel.ForeColor = TextColor;

            modeGrid = new DataGridView();
            modeGrid.Left = 12;
            modeGrid.Top = 38;
            // Leaves room for the 16-pixel slider placed at the grid's right edge: the grid spans
            // 12..612, the slider 612..628, and a 12-pixel margin is left.
            modeGrid.Width = ClientSize.Width - 40;
            modeGrid.Height = 267;
            modeGrid.AllowUserToAddRows = false;
            modeGrid.AllowUserToDeleteRows = false;
            modeGrid.AllowUserToResizeRows = false;
            modeGrid.MultiSelect = false;
            modeGrid.ReadOnly = true;
            modeGrid.RowHeadersVisible = false;
            modeGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            modeGrid.AutoGenerateColumns = false;
            modeGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            ApplyGridLayout();
            ApplyGridColors();
            modeGrid.BorderStyle = BorderStyle.FixedSingle;
            // The SliderControl replaces the built-in bars; wheel input is redirected through
            // OnGridMouseWheel.
            modeGrid.ScrollBars = ScrollBars.None;
            modeGrid.CellDoubleClick += OnGridCellDoubleClick;
            modeGrid.Scroll += OnGridScroll;
            modeGrid.MouseWheel += OnGridMouseWheel;

            // The first arguments must match ResolutionRow property names for DataPropertyName
            // binding; the megapixel header is not localized.
            AddColumn("Width", Localize("Width"), 110);
            AddColumn("Height", Localize("Height"), 110);
            AddColumn("FrameCount", Localize("Frames"), 110);
            AddColumn("MegapixelsText", "MP", 90);

            scrollBar = new SliderControl();
            scrollBar.Left = modeGrid.Right;
            scrollBar.Top = modeGrid.Top;
            scrollBar.Width = 16;
            scrollBar.Height = modeGrid.Height;
            scrollBar.AddValueChanged(OnScrollBarValueChanged);

            okButton = new Button();
            okButton.Text = Localize("OK");
            okButton.Width = 88;
            okButton.Height = 28;
            // With 88-pixel buttons, OK spans 444..532 and Cancel 540..628, leaving an 8-pixel gap
            // and a 12-pixel margin under both.
            okButton.Left = ClientSize.Width - 196;
            okButton.Top = ClientSize.Height - 40;
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Click += OnOkClick;
            StyleButton(okButton);

            cancelButton = new Button();
            cancelButton.Text = Localize("Cancel");
            cancelButton.Width = 88;
            cancelButton.Height = 28;
            cancelButton.Left = ClientSize.Width - 100;
            cancelButton.Top = ClientSize.Height - 40;
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Cancel closes through DialogResult alone, while OK goes through AcceptSelection and
            // so closes only when a row is chosen.
            cancelButton.DialogResult = DialogResult.Cancel;
            StyleButton(cancelButton);

            Controls.Add(hintLabel);
            Controls.Add(modeGrid);
            Controls.Add(scrollBar);
            Controls.Add(okButton);
            Controls.Add(cancelButton);

            // Enter clicks OK and Escape clicks Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            PopulateRows(width, height);

            Shown += OnShown;
            ThemeApplier.WrapAsThemedForm(this);
            // Layout and the slider range are applied again after WrapAsThemedForm and once more
            // in OnShown, since DisplayedRowCount depends on the grid's current size.
            ApplyGridLayout();
            SyncScrollBar();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // Adds one extended window style bit to whatever the base class sets.
                createParams.ExStyle |= 0x02000000;
                return createParams;
            }
        }

        /// <summary>
        /// Returns null when the dialog was cancelled or closed without accepting a row.
        /// </summary>
        public FrameInfo GetSelectedImage()
        {
            return selectedImage;
        }

        public FrameInfo SelectedFrame => selectedImage;

        private void SetSelectedImage(FrameInfo value)
        {
            selectedImage = value;
        }

        [DllImport("USER32.DLL", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// A direct cast, so a non-string result from Translate throws InvalidCastException.
        /// </summary>
        private static string Localize(object value)
        {
            return (string)Translate(value);
        }

        internal static object Translate(object value)
        {
            return CultureSettings.ResolveCultureName(value);
        }

        private void OnShown(object sender, EventArgs e)
        {
            ApplyGridColors();
            ApplyGridLayout();
            SyncScrollBar();
            // Flags 0x0001, 0x0002 and 0x0040 keep size and position and show the window, so only
            // the z-order changes.
            // user32 is missing under Mono; the dialog is shown and raised below all the same.
            try
            {
                // The insert-after handle follows TopMost, so raising the window does not drop it
                // out of the topmost band.
                SetWindowPos(Handle, TopMost ? (IntPtr)HWND_TOPMOST : (IntPtr)HWND_TOP, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            BringToFront();
            Activate();
        }

        /// <summary>
        /// Fixed header and row heights keep DisplayedRowCount, and so the slider's page size,
        /// stable.
        /// </summary>
        private void ApplyGridLayout()
        {
            modeGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            modeGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            modeGrid.ColumnHeadersHeight = 24;
            modeGrid.RowTemplate.Height = 22;
            modeGrid.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            modeGrid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
        }

        private void ApplyGridColors()
        {
            // Header colors only take effect with header visual styles turned off.
            modeGrid.EnableHeadersVisualStyles = false;
            modeGrid.BackgroundColor = GridBackColor;
            modeGrid.BackColor = GridBackColor;
            modeGrid.ForeColor = TextColor;
            modeGrid.GridColor = BorderLineColor;
            modeGrid.DefaultCellStyle.BackColor = CellBackColor;
            modeGrid.DefaultCellStyle.ForeColor = TextColor;
            modeGrid.DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            modeGrid.DefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            modeGrid.AlternatingRowsDefaultCellStyle.BackColor = CellBackColor;
            modeGrid.AlternatingRowsDefaultCellStyle.ForeColor = TextColor;
            modeGrid.ColumnHeadersDefaultCellStyle.BackColor = HeaderBackColor;
            modeGrid.ColumnHeadersDefaultCellStyle.ForeColor = TextColor;
            modeGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = HeaderBackColor;
            modeGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = TextColor;
            modeGrid.RowHeadersDefaultCellStyle.BackColor = HeaderBackColor;
            modeGrid.RowHeadersDefaultCellStyle.ForeColor = DimTextColor;
            modeGrid.RowHeadersDefaultCellStyle.SelectionBackColor = HeaderBackColor;
            modeGrid.RowHeadersDefaultCellStyle.SelectionForeColor = TextColor;
        }

        private static void StyleButton(Button button)
        {
            button.UseVisualStyleBackColor = false;
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = GridBackColor;
            button.ForeColor = TextColor;
            button.FlatAppearance.BorderColor = BorderLineColor;
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(62, 62, 62);
            button.FlatAppearance.MouseDownBackColor = Color.FromArgb(74, 74, 74);
        }

        /// <summary>
        /// Returns early if the slider has not been created yet.
        /// </summary>
        private void SyncScrollBar()
        {
            if (scrollBar == null)
            {
                return;
            }

            int maximum = GetMaxFirstRow();
            int firstDisplayedScrollingRowIndex = 0;
            if (modeGrid.Rows.Count > 0)
            {
                try
                {
                    // The grid can throw InvalidOperationException here in some states, and that
                    // case is treated as scrolled to the top.
                    firstDisplayedScrollingRowIndex = modeGrid.FirstDisplayedScrollingRowIndex;
                }
                catch (InvalidOperationException)
                {
                    firstDisplayedScrollingRowIndex = 0;
                }
            }

            updatingScrollBar = true;
            try
            {
                int displayedRows = modeGrid.DisplayedRowCount(false);
                // The page size is the number of fully visible rows, so the thumb shows the
                // visible share of the list. For example, 25 rows with 10 shown gives SetRange(0,
                // 15, first, 10).
                scrollBar.SetRange(0, maximum, Math.Max(0, Math.Min(firstDisplayedScrollingRowIndex, maximum)), Math.Max(1, displayedRows));
            }
            finally
            {
                updatingScrollBar = false;
            }
        }

        /// <summary>
        /// Last valid first row: 25 rows with 10 fully displayed gives 15. An empty grid gives 0,
        /// and DisplayedRowCount is floored at 1.
        /// </summary>
        private int GetMaxFirstRow()
        {
            if (modeGrid.Rows.Count == 0)
            {
                return 0;
            }

            int displayedRowCount = Math.Max(1, modeGrid.DisplayedRowCount(false));
            return Math.Max(0, modeGrid.Rows.Count - displayedRowCount);
        }

        private void ScrollToRow(int value)
        {
            if (modeGrid.Rows.Count == 0)
            {
                return;
            }

            // Clamped to 0..GetMaxFirstRow so the last page never scrolls past its final row.
            int bounded = Math.Max(0, Math.Min(value, GetMaxFirstRow()));
            try
            {
                modeGrid.FirstDisplayedScrollingRowIndex = bounded;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }

            SyncScrollBar();
        }

        private void OnGridMouseWheel(object sender, MouseEventArgs e)
        {
            int current = 0;
            if (modeGrid.Rows.Count > 0)
            {
                try
                {
                    current = modeGrid.FirstDisplayedScrollingRowIndex;
                }
                catch (InvalidOperationException)
                {
                    current = 0;
                }
            }

            // One row per wheel event in the wheel's direction; ScrollToRow then resyncs the
            // slider.
            ScrollToRow(current + (e.Delta > 0 ? -1 : 1));
        }

        private void AddColumn(string propertyName, string headerText, int fillWeight)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = propertyName;
            column.HeaderText = headerText;
            column.FillWeight = fillWeight;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;
            modeGrid.Columns.Add(column);
        }

        /// <summary>
        /// Builds one bound row per non-null mode and preselects the row matching width and height.
        /// With no match, candidateIndex stays 0, the largest mode; with several matches, the last
        /// one wins. The index is taken from gridRows.Count, so it is a grid index rather than a
        /// modes index.
        /// </summary>
        private void PopulateRows(int width, int height)
        {
            var gridRows = new List<ResolutionRow>();
            int candidateIndex = 0;

            for (int rowIndex = 0; rowIndex < modes.Count; rowIndex++)
            {
                FrameInfo candidate = modes[rowIndex];
                if (candidate == null)
                {
                    continue;
                }

                if (candidate.Width == width && candidate.Height == height)
                {
                    candidateIndex = gridRows.Count;
                }

                ResolutionRow row = new ResolutionRow();
                row.SetImage(candidate);
                row.Width = candidate.Width;
                row.Height = candidate.Height;
                row.FrameCount = candidate.FrameCount;
                // One decimal of millions of pixels: 1920 x 1080 = 2,073,600 gives "2.1" in a
                // culture using a dot.
                row.MegapixelsText = ((double)candidate.Width * (double)candidate.Height / 1000000.0).ToString("0.0");
                // A null title is stored as an empty string.
                row.SetName(candidate.GetTitle() ?? string.Empty);
                gridRows.Add(row);
            }

            modeGrid.DataSource = gridRows;

            if (gridRows.Count > 0)
            {
                candidateIndex = Math.Max(0, Math.Min(candidateIndex, gridRows.Count - 1));
                modeGrid.ClearSelection();
                modeGrid.Rows[candidateIndex].Selected = true;
                // Setting CurrentCell is what AcceptSelection reads through CurrentRow; it also
                // scrolls the row into view, and the SyncScrollBar below picks up that position.
                modeGrid.CurrentCell = modeGrid.Rows[candidateIndex].Cells[0];
            }

            SyncScrollBar();
        }

        /// <summary>
        /// Nulls go last, then width and height descending, frame count ascending, and title
        /// case-insensitively. For example, 1920x1080 precedes 1280x720, and of two 1920x1080 modes
        /// the one with 2 frames precedes the one with 4.
        /// </summary>
        private static int CompareModes(FrameInfo left, FrameInfo right)
        {
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            if (left == null)
            {
                return 1;
            }

            if (right == null)
            {
                return -1;
            }

            int dimensionCompare = right.Width.CompareTo(left.Width);
            if (dimensionCompare != 0)
            {
                return dimensionCompare;
            }

            int heightCompare = right.Height.CompareTo(left.Height);
            if (heightCompare != 0)
            {
                return heightCompare;
            }

            int frameCompare = left.FrameCount.CompareTo(right.FrameCount);
            return frameCompare != 0 ? frameCompare : string.Compare(left.GetTitle(), right.GetTitle(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With no current row, or a row without a FrameInfo, nothing is stored and the dialog
        /// stays open.
        /// </summary>
        private void AcceptSelection()
        {
            if (modeGrid.CurrentRow == null)
            {
                return;
            }

            ResolutionRow selection = modeGrid.CurrentRow.DataBoundItem as ResolutionRow;
            if (selection == null || selection.GetImage() == null)
            {
                return;
            }

            SetSelectedImage(selection.GetImage());
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            AcceptSelection();
        }

        private void OnGridScroll(object sender, ScrollEventArgs e)
        {
            SyncScrollBar();
        }

        private void OnScrollBarValueChanged(object sender, EventArgs e)
        {
            // Ignores the echo of SyncScrollBar's own SetRange.
            if (updatingScrollBar)
            {
                return;
            }

            ScrollToRow(scrollBar.Value);
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            AcceptSelection();
        }

        private sealed partial class ResolutionRow
        {
            /// <summary>
            /// The FrameInfo and name sit behind methods rather than properties, so the grid's
            /// binding reaches only the four displayed properties; GetImage reads the FrameInfo
            /// back on accept.
            /// </summary>
            private FrameInfo image;
            private string name;

            public ResolutionRow()
            {
                // Runs InitializeRow before any property is set.
                InitializeRow(this);
            }

            public int Width { get; set; }

            public int Height { get; set; }

            public long FrameCount { get; set; }

            public string MegapixelsText { get; set; }

            public FrameInfo GetImage()
            {
                return image;
            }

            public void SetImage(FrameInfo value)
            {
                image = value;
            }

            public string GetName()
            {
                return name;
            }

            public void SetName(string value)
            {
                name = value;
            }
        }

        /// <summary>
        /// Runs at the start of every ResolutionRow constructor.
        /// </summary>
        internal static void InitializeRow(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

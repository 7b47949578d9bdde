/*
 * Shows the stored license as a two-column table of label and value rows, and lets the user copy,
 * re-check, connect or remove it. BuildRows reloads the license state and info into fields and
 * returns the rows. RefreshDetails then either rewrites the existing value labels, when the row
 * labels are unchanged, or rebuilds the table; ResizeTable and ArrangeButtons reflow the status
 * line, buttons and window height around it. Button handlers call LicenseManager, show the nested
 * MessageDialog or a ConnectDialog, and report outcomes in the status label.
 */
using App.Dialogs;
using ControlTheming;
using Diagnostics2;
using Licensing;
using Licensing.Errors;
using Licensing.Messages;
using Licensing.Model;
using Licensing.Parsing;
using Licensing2;
using Licensing3;
using Localization;
using MachineId;
using Resources2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Versioning;

namespace LicensingUi
{
    internal sealed partial class LicenseForm : Form
    {
        /// <summary>
        /// The control fields are typed object and cast back at each use, so every wrapper below
        /// casts to the WinForms type it needs; passing the wrong control surfaces as
        /// InvalidCastException inside that wrapper.
        /// </summary>
        readonly object detailsTable;
        readonly object statusLabel;
        readonly object copyButton;
        readonly object refreshButton;
        readonly object connectButton;
        readonly object removeButton;
        readonly object themeHandle;
        /// <summary>
        /// Maps each displayed row label text to the value Label in its row. AddRow fills it and
        /// the in-place update in RefreshDetails reads it; the ordinal comparer matches the ordinal
        /// comparison of joined keys there.
        /// </summary>
        readonly Dictionary<string, Label> valueLabels;
        /// <summary>
        /// licenseState and licenseInfo are overwritten on every BuildRows call, including the one
        /// made by the Copy button. They are read afterwards by the status text in RefreshDetails
        /// and by DescribeOnlineGrace and DescribeFeatures.
        /// </summary>
        object licenseState;
        /// <summary>
        /// Holds the JoinKeys result for the table currently built. It starts as string.Empty, and
        /// RefreshDetails assigns it only after every row of a rebuild has been added.
        /// </summary>
        object renderedKeys;
        object licenseInfo;

        /// <summary>
        /// Passes text through ResolveValue and casts the result to string, so a non-string result
        /// throws InvalidCastException here. ToDisplayText and the nested dialog's ToDialogText
        /// both route through this method.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string LocalizeText(object text)
        {
            return (string)ResolveValue(text);
        }

        /// <summary>
        /// Builds the window in a fixed order: the start-up step, the ordinal label map, styling
        /// and double buffering, then the table, five buttons and the status label at preset
        /// positions that ArrangeButtons later moves. No license data is read here; the Load
        /// handler fills the table.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LicenseForm()
        {
            // ResetHost runs before anything else touches the form, and InitializeFormHost runs it
            // again just before styling.
            ResetHost();
            valueLabels = new Dictionary<string, Label>((IEqualityComparer<string>)GetOrdinalComparer());
            renderedKeys = string.Empty;
            InitializeFormHost(this);
            // Turning on AllPaintingInWmPaint with OptimizedDoubleBuffer and then calling
            // UpdateStyles through RefreshControlStyles makes the form paint through a back
            // buffer; PrepareControl applies the theme between those two steps.
            SetControlStyle(this, ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            PrepareControl(this);
            RefreshControlStyles(this);
            SetText(this, ToDisplayText(LookupText(247846)));
            SetStartPosition(this, FormStartPosition.CenterParent);
            SetBorderStyle(this, FormBorderStyle.FixedDialog);
            SetMaximizeBox(this, false);
            SetMinimizeBox(this, false);
            // The 620 by 480 size is only a starting point: ArrangeButtons keeps the width and
            // replaces the height with the button row's top plus 52 each time the table is
            // resized.
            SetClientSize(this, new Size(620, 480));

            // The table is a BufferedTableLayoutPanel so that clearing and refilling rows paints
            // from a back buffer. Its 348 pixel height here is also the upper bound ResizeTable
            // clamps to.
            detailsTable = new BufferedTableLayoutPanel();
            SetLocation(detailsTable, new Point(20, 20));
            SetSize(detailsTable, new Size(580, 348));
            // Two columns: a fixed 150 pixel label column and a value column taking the remaining
            // width. AddRow adds rows one at a time, so the row count starts at zero.
            SetColumnCount(detailsTable, 2);
            SetRowCount(detailsTable, 0);
            SetAutoScroll(detailsTable, true);
            SetCellBorderStyle(detailsTable, TableLayoutPanelCellBorderStyle.Single);
            AddColumnStyle(GetColumnStyles(detailsTable), new ColumnStyle(SizeType.Absolute, 150f));
            AddColumnStyle(GetColumnStyles(detailsTable), new ColumnStyle(SizeType.Percent, 100f));
            AddControl(GetControls(this), detailsTable);

            // These button positions are provisional; ArrangeButtons lays out copy, refresh,
            // connect and remove left to right with 10 pixel gaps and moves the close button to
            // the right edge.
            copyButton = new Button();
            SetText(copyButton, ToDisplayText(LookupText(147224)));
            SetLocation(copyButton, new Point(20, 428));
            SetSize(copyButton, new Size(110, 32));
            BindClick(copyButton, new EventHandler(CopyButton_Click));
            AddControl(GetControls(this), copyButton);

            refreshButton = new Button();
            SetText(refreshButton, ToDisplayText(LookupText(247886)));
            SetLocation(refreshButton, new Point(140, 428));
            SetSize(refreshButton, new Size(130, 32));
            BindClick(refreshButton, new EventHandler(RefreshButton_Click));
            AddControl(GetControls(this), refreshButton);

            connectButton = new Button();
            SetText(connectButton, ToDisplayText(LookupText(247932)));
            SetLocation(connectButton, new Point(160, 428));
            SetSize(connectButton, new Size(130, 32));
            BindClick(connectButton, new EventHandler(ConnectButton_Click));
            AddControl(GetControls(this), connectButton);

            removeButton = new Button();
            SetText(removeButton, ToDisplayText(LookupText(247962)));
            SetLocation(removeButton, new Point(300, 428));
            SetSize(removeButton, new Size(120, 32));
            // The remove button starts hidden. BuildRows still sets its Enabled state and
            // ArrangeButtons still positions it.
            SetVisible(removeButton, false);
            BindClick(removeButton, new EventHandler(RemoveButton_Click));
            AddControl(GetControls(this), removeButton);

            // The close button has no field; ArrangeButtons finds it only by its DialogResult.OK
            // and right-aligns any direct child Button carrying that result. Clicking it closes
            // the dialog with OK, and it is also the AcceptButton for Enter.
            Button closeButton = new Button();
            SetText(closeButton, ToDisplayText(LookupText(118064)));
            SetLocation(closeButton, new Point(510, 428));
            SetSize(closeButton, new Size(90, 32));
            SetDialogResult(closeButton, DialogResult.OK);
            AddControl(GetControls(this), closeButton);

            // The status label sits between the table and the button row; its fixed 36 pixel
            // height feeds the button row position computed in ArrangeButtons.
            statusLabel = new Label();
            SetLocation(statusLabel, new Point(20, 380));
            SetSize(statusLabel, new Size(580, 36));
            SetForeColor(statusLabel, MakeColor(90, 96, 110));
            AddControl(GetControls(this), statusLabel);

            SetAcceptButton(this, closeButton);
            // Data is loaded on Load rather than in the constructor, so the table is first filled
            // while the form is being shown.
            BindLoad(this, new EventHandler(OnFormLoad));
            // themeHandle is created last, after every control has been added, and is referenced
            // again in OnShown.
            themeHandle = CreateHostHandle(this);
        }

        /// <summary>
        /// Fills the table from storage when the form loads; the same RefreshDetails call is
        /// repeated after a refresh, a successful connect and a license error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFormLoad(object sender, EventArgs args)
        {
            RefreshDetails();
        }

        /// <summary>
        /// base.OnShown runs first so Shown subscribers fire, then GC.KeepAlive on themeHandle
        /// keeps the theme wrapper reachable at least until the window has been shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            KeepAliveObject(themeHandle);
        }

        /// <summary>
        /// Rebuilds the rows from storage and picks between two paths by comparing their joined
        /// labels ordinally with renderedKeys. Equal labels mean the same rows in the same order,
        /// so only the value texts change; any difference clears and recreates every row. For
        /// example, moving from no license (four rows) to a parsed license (seven rows) changes the
        /// joined string and forces a rebuild.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshDetails()
        {
            List<KeyValuePair<string, string>> rows = BuildRows();
            string keys = JoinKeys(rows);
            if (StringEquals(keys, renderedKeys, StringComparison.Ordinal))
            {
                // The status text is recomputed on both paths from the licenseInfo BuildRows has
                // just reloaded: a fixed message when there is no license, otherwise empty. This
                // replaces the text BuildRows put in the label and any message a handler set
                // before calling here.
                SetText(statusLabel, licenseInfo == null ? ToDisplayText(LookupText(248000)) : string.Empty);
                for (int index = 0; index < GetEntryCount(rows); index++)
                {
                    Label valueLabel;
                    // A row whose label has no entry in valueLabels is skipped. If two rows share
                    // a label, AddRow kept only the later Label, so both values are written to it
                    // and the last one stays.
                    if (valueLabels.TryGetValue(rows[index].Key, out valueLabel))
                    {
                        SetText(valueLabel, rows[index].Value);
                    }
                }

                return;
            }

            // Layout of the form and the table is suspended and the table hidden while rows are
            // replaced, so the panel does not lay out and repaint after each added control.
            SuspendControlLayout(this);
            SuspendPanelLayout(detailsTable);
            try
            {
                SetVisible(detailsTable, false);
                // Controls, row styles, row count and the label map are cleared together. AddRow
                // takes the next row index from RowCount and ResizeTable sums every row style, so
                // a leftover style or count would misplace rows and inflate the height.
                ClearControls(GetPanelControls(detailsTable));
                ClearRowStyles(GetRowStyles(detailsTable));
                SetRowCount(detailsTable, 0);
                ClearLabels(valueLabels);
                SetText(statusLabel, licenseInfo == null ? ToDisplayText(LookupText(248000)) : string.Empty);
                for (int index = 0; index < GetEntryCount(rows); index++)
                {
                    AddRow(rows[index].Key, rows[index].Value);
                }

                // ResizeTable runs after all rows exist because it measures the table from its row
                // styles.
                ResizeTable(GetEntryCount(rows));
                renderedKeys = keys;
            }
            finally
            {
                // The finally block shows the table and resumes both layouts even if adding a row
                // throws, so the form is not left hidden or with layout suspended. The table
                // resumes before the form, the reverse of the order they were suspended in.
                SetVisible(detailsTable, true);
                ResumeControlLayout(detailsTable, true);
                ResumeFormLayout(this, true);
            }
        }

        /// <summary>
        /// Reloads license data and returns the rows to show as label and value pairs. It also
        /// writes licenseState and licenseInfo and sets the buttons' Enabled state, so every
        /// caller, including the copy handler, changes those even when the table is not redrawn.
        /// With a license, refresh is enabled whenever a token is stored; remove also needs the
        /// license type to differ, ignoring case, from resource text 248248, the same text
        /// FormatLicenseType maps first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<KeyValuePair<string, string>> BuildRows()
        {
            List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
            // The manager's current license is the starting value; when the stored state has both
            // a token and a public key PEM, the license is parsed again from them and that result
            // replaces it.
            licenseState = LicenseStore.LoadLicenseState();
            licenseInfo = LicenseManager.GetCurrentLicense();
            if (licenseState != null && !string.IsNullOrEmpty(((LicenseState)licenseState).LicenseToken) && !string.IsNullOrEmpty(((LicenseState)licenseState).PublicKeyPem))
            {
                try
                {
                    // The PEM text is passed through LicenseMessages.LookupText before parsing.
                    // Any exception from that call or from ParseLicense sets licenseInfo to null,
                    // even if the manager had returned a license, so an unreadable stored token
                    // shows the no-license rows.
                    licenseInfo = LicenseParser.ParseLicense(((LicenseState)licenseState).LicenseToken, LicenseMessages.LookupText(((LicenseState)licenseState).PublicKeyPem));
                }
                catch
                {
                    licenseInfo = null;
                }
            }

            // No-license branch: four rows whose labels match the first, second, third and last
            // labels of the licensed branch, both buttons disabled and the status message set
            // directly. It returns early because every licensed row below dereferences
            // licenseInfo.
            if (licenseInfo == null)
            {
                rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248046)), LocalizeText(ResourceStrings.agwv(248076))));
                rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248110)), VersionInfo.GetVersionString()));
                rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248162)), VersionInfo.GetBuildDateLocal()));
                rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248212)), MachineIdentity.ComputeMachineHash()));
                ((Control)refreshButton).Enabled = false;
                ((Control)removeButton).Enabled = false;
                ((Control)statusLabel).Text = LocalizeText(ResourceStrings.agwv(248000));
                return rows;
            }

            ((Control)refreshButton).Enabled = licenseState != null && !string.IsNullOrEmpty(((LicenseState)licenseState).LicenseToken);
            ((Control)removeButton).Enabled = licenseState != null && !string.IsNullOrEmpty(((LicenseState)licenseState).LicenseToken) && !string.Equals(((LicenseInfo)licenseInfo).LicenseType, ResourceStrings.agwv(248248), StringComparison.OrdinalIgnoreCase);
            // The first value depends on time: once the current UTC time has reached the issued
            // date one text is shown, before that another. The former is the same resource text
            // DescribeOnlineGrace returns when its deadline has passed.
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248046)), DateTime.UtcNow >= ((LicenseInfo)licenseInfo).GetIssuedDate() ? LocalizeText(ResourceStrings.agwv(248292)) : LocalizeText(ResourceStrings.agwv(248262))));
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248110)), VersionInfo.GetVersionString()));
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248162)), VersionInfo.GetBuildDateLocal()));
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248324)), FormatLicenseType(((LicenseInfo)licenseInfo).LicenseType)));
            // Seven rows in a fixed order. The label texts must stay distinct for valueLabels, and
            // the one equal to resource 248212 also gets the taller row in AddRow.
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248350)), FormatExpiry(((LicenseInfo)licenseInfo).GetIssuedDate(), ((LicenseInfo)licenseInfo).LicenseType)));
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248386)), FormatDate(((LicenseInfo)licenseInfo).GetExpiryDate())));
            rows.Add(new KeyValuePair<string, string>(LocalizeText(ResourceStrings.agwv(248212)), FormatOptional(((LicenseInfo)licenseInfo).GetSerialNumber())));
            return rows;
        }

        /// <summary>
        /// Concatenates the row labels in order with a resource separator between them and none at
        /// either end, giving RefreshDetails a single string to compare. For labels A, B and C it
        /// yields A, separator, B, separator, C; an empty list yields the empty string. Two
        /// different label lists give the same string if a label itself contains the separator
        /// text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string JoinKeys(List<KeyValuePair<string, string>> rows)
        {
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < rows.Count; index++)
            {
                if (index > 0)
                {
                    builder.Append(ResourceStrings.agwv(149886));
                }

                builder.Append((rows[index]).Key);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Appends one row at index RowCount and raises RowCount first, so callers must reset
        /// RowCount and row styles together, as RefreshDetails does. The label goes to column 0 in
        /// bold and the value to column 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddRow(string key, string value)
        {
            object table = detailsTable;
            int row = GetRowCount(table);
            SetRowCount(table, row + 1);
            // The row whose label equals the localized resource 248212 is treated as the
            // isMachineId row. This matches the label BuildRows uses for its last row because both
            // go through the same lookup and localization. That row is 45 pixels tall instead of
            // 27.
            bool isMachineId = StringEquals(key, ToDisplayText(LookupText(248212)), StringComparison.Ordinal);
            int rowHeight = isMachineId ? 45 : 27;
            AddRowStyle(GetRowStyles(detailsTable), new RowStyle(SizeType.Absolute, (float)rowHeight));

            Label keyLabel = new Label();
            SetText(keyLabel, key);
            SetDock(keyLabel, DockStyle.Fill);
            SetPadding(keyLabel, new Padding(8, 5, 8, 4));
            // The bold key font is built from the form's current font, so it follows any font the
            // theme applied earlier.
            SetFont(keyLabel, new Font((Font)GetFont(this), FontStyle.Bold));
            SetAutoSize(keyLabel, false);

            Label valueLabel = new Label();
            SetText(valueLabel, value);
            SetDock(valueLabel, DockStyle.Fill);
            SetPadding(valueLabel, new Padding(8, 5, 8, 4));
            SetAutoSize(valueLabel, false);
            // Other values get an ellipsis when they overflow their cell. The isMachineId value
            // has no ellipsis and a maximum size of the table width minus 170 by the row height,
            // for example 580 − 170 = 410 by 45 pixels, so long text wraps inside the taller row
            // instead of being cut.
            SetAutoEllipsis(valueLabel, !isMachineId);
            SetMaximumSize(valueLabel, isMachineId ? new Size(GetWidth(detailsTable) - 170, rowHeight) : Size.Empty);

            AddToCell(GetPanelControls(detailsTable), keyLabel, 0, row);
            AddToCell(GetPanelControls(detailsTable), valueLabel, 1, row);
            // Indexer assignment rather than Add, so a repeated label replaces the earlier entry
            // instead of throwing.
            valueLabels[key] = valueLabel;
        }

        /// <summary>
        /// Fits the table height to its rows, then moves the status label and buttons below it. The
        /// height is rowCount + 1 plus the sum of all row style heights, clamped between 1 and 348.
        /// Seven rows (six of 27 and one of 45) give 8 + 207 = 215; four no-license rows give 5 +
        /// 126 = 131. Above 348 the height stays at 348, and the table's AutoScroll was enabled in
        /// the constructor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResizeTable(int rowCount)
        {
            // MaxInt(0, …) keeps a negative count from lowering the height.
            int height = MaxInt(0, rowCount + 1);
            for (int index = 0; index < GetRowStyleCount(GetRowStyles(detailsTable)); index++)
            {
                height += (int)GetRowHeight(GetRowStyle(GetRowStyles(detailsTable), index));
            }

            SetHeight(detailsTable, MaxInt(1, MinInt(348, height)));
            // The status label stays 12 pixels below the table: with the table at top 20 and
            // height 215, its bottom is 235 and the label's top becomes 247.
            SetTop(statusLabel, GetBottom(detailsTable) + 12);
            ArrangeButtons();
        }

        /// <summary>
        /// Places the button row at the larger of 12 pixels below the status label and 54 below the
        /// table, then sets the client height to that top plus 52. Continuing the ResizeTable
        /// example, max(247 + 36 + 12, 235 + 54) = max(295, 289) = 295, so the buttons sit at 295
        /// and the client area becomes 620 by 347.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ArrangeButtons()
        {
            int margin = 20;
            int top = MaxInt(GetBottom(statusLabel) + 12, GetBottom(detailsTable) + 54);
            // The four action buttons are chained by the previous button's Right edge plus 10:
            // copy at 20 (width 110) ends at 130, refresh runs from 140 to 270, connect from 280
            // to 410, and remove starts at 420. Changing one width shifts every button after it.
            SetLocation(copyButton, new Point(margin, top));
            SetLocation(refreshButton, new Point(GetRight(copyButton) + 10, top));
            SetLocation(connectButton, new Point(GetRight(refreshButton) + 10, top));
            SetLocation(removeButton, new Point(GetRight(connectButton) + 10, top));
            // The form's direct controls are scanned for a Button whose DialogResult is OK, and it
            // is placed so its right edge is margin pixels from the client edge: with width 620
            // and a 90 pixel button, x = 620 − 20 − 90 = 510.
            IEnumerator controls = (IEnumerator)GetArrangedEnumerator(GetControls(this));
            try
            {
                while (MoveNextItem(controls))
                {
                    Button button = ((Control)GetCurrent(controls)) as Button;
                    if (button == null || GetDialogResult(button) != DialogResult.OK)
                    {
                        continue;
                    }

                    SetLocation(button, new Point(GetClientSize(this).Width - margin - GetWidth(button), top));
                }
            }
            finally
            {
                // The enumerator is disposed only if it implements IDisposable, which is what
                // foreach does for a non-generic enumerator.
                IDisposable disposable = controls as IDisposable;
                if (disposable != null)
                {
                    DisposeObject(disposable);
                }
            }

            // The width is read back and kept; only the height follows the button row.
            SetClientSize(this, new Size(GetClientSize(this).Width, top + 52));
        }

        /// <summary>
        /// Copies freshly built rows rather than the labels on screen, so the clipboard reflects
        /// storage at click time. Because BuildRows runs, the license fields and button Enabled
        /// states are updated too, while the table keeps its current text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CopyButton_Click(object sender, EventArgs args)
        {
            CopyToClipboard(FormatRows(BuildRows()));
        }

        /// <summary>
        /// Writes one header line from a resource text, then one line per row of label, a resource
        /// separator and value, each ended by AppendLine's newline. The result is therefore never
        /// empty, which matters because Clipboard.SetText rejects null or empty text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatRows(List<KeyValuePair<string, string>> rows)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(ResourceStrings.agwv(248436));
            for (int index = 0; index < rows.Count; index++)
            {
                builder.AppendLine((rows[index]).Key + ResourceStrings.agwv(123126) + (rows[index]).Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reloads the license synchronously on the UI thread. The button is disabled and the
        /// status text is set and repainted with Refresh first, because the window cannot repaint
        /// until LoadLicense returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshButton_Click(object sender, EventArgs args)
        {
            try
            {
                SetEnabled(refreshButton, false);
                SetText(statusLabel, ToDisplayText(LookupText(248476)));
                RefreshControl(refreshButton);
                RefreshControl(statusLabel);
                // The LoadLicense result is discarded; RefreshDetails then reads the state again
                // through BuildRows.
                GetLicenseSession();
                RefreshDetails();
                // The success message is set after RefreshDetails because RefreshDetails
                // overwrites the status label.
                SetText(statusLabel, ToDisplayText(LookupText(248526)));
            }
            catch (LicenseException licenseError)
            {
                // On a LicenseException the manager's description of the message is computed
                // first, the table is still rebuilt, and only then is the description written, for
                // the same reason. Other exceptions show their raw Message and leave the table as
                // it was.
                string message = (string)DescribeError(GetMessage(licenseError));
                RefreshDetails();
                SetText(statusLabel, message);
            }
            catch (Exception ex)
            {
                SetText(statusLabel, GetMessage(ex));
            }
            finally
            {
                // The refresh button is enabled again on every path, whether the reload succeeded
                // or threw.
                SetEnabled(refreshButton, true);
            }
        }

        /// <summary>
        /// Asks for confirmation first and stops on anything but OK, including closing the prompt.
        /// Only an OK from ConnectDialog refreshes the table and shows the success message, which
        /// is set after RefreshDetails so it is not overwritten.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConnectButton_Click(object sender, EventArgs args)
        {
            DialogResult answer = ShowPromptDialog(this, ToDisplayText(LookupText(248586)), ToDisplayText(LookupText(248640)));
            if (answer != DialogResult.OK)
            {
                return;
            }

            try
            {
                // Creating, showing and disposing the dialog all sit inside the outer try, so an
                // exception from any of them, or from RefreshDetails, becomes the status text; the
                // inner finally disposes the dialog before the catch runs.
                ConnectDialog dialog = new ConnectDialog();
                try
                {
                    if (ShowDialogOn(dialog, this) == DialogResult.OK)
                    {
                        RefreshDetails();
                        SetText(statusLabel, ToDisplayText(LookupText(248698)));
                    }
                }
                finally
                {
                    if (dialog != null)
                    {
                        DisposeObject(dialog);
                    }
                }
            }
            catch (Exception ex)
            {
                SetText(statusLabel, GetMessage(ex));
            }
        }

        /// <summary>
        /// Removal is confirmed through the same two-button prompt. After OK, all three action
        /// buttons are disabled and the status repainted before ClearLicenseData runs
        /// synchronously.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RemoveButton_Click(object sender, EventArgs args)
        {
            DialogResult answer = ShowPromptDialog(this, ToDisplayText(LookupText(248754)), ToDisplayText(LookupText(248816)));
            if (answer != DialogResult.OK)
            {
                return;
            }

            try
            {
                SetEnabled(removeButton, false);
                SetEnabled(refreshButton, false);
                SetEnabled(connectButton, false);
                SetText(statusLabel, ToDisplayText(LookupText(248882)));
                RefreshControl(statusLabel);
                // ClearLicenseData calls LicenseManager.SaveLicense; if it throws, the notice and
                // Application.Exit are skipped and the catch blocks restore the buttons. On
                // success the notice is modal, so Exit is requested only after the user closes it.
                ClearLicenseData();
                ShowNoticeDialog(this, ToDisplayText(LookupText(248924)), ToDisplayText(LookupText(248974)));
                ExitApplication();
            }
            catch (LicenseException licenseError)
            {
                // LicenseException messages go through LicenseManager.LocalizeMessage, while other
                // exceptions show their raw Message. Both paths enable remove, refresh and connect
                // again, whatever state BuildRows last set.
                SetText(statusLabel, WrapError(GetMessage(licenseError)));
                SetEnabled(removeButton, true);
                SetEnabled(refreshButton, true);
                SetEnabled(connectButton, true);
            }
            catch (Exception ex)
            {
                SetText(statusLabel, GetMessage(ex));
                SetEnabled(removeButton, true);
                SetEnabled(refreshButton, true);
                SetEnabled(connectButton, true);
            }
        }

        /// <summary>
        /// Describes how much time is left in a window of days counted from the last successful
        /// online check. With no state, or a last check equal to DateTime.MinValue, it returns the
        /// raw resource 157720, the same placeholder FormatDate and FormatOptional use. Past those
        /// checks it dereferences licenseInfo, which must not be null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string DescribeOnlineGrace()
        {
            if (licenseState == null)
            {
                return (string)LookupText(157720);
            }

            if (DateEquals(GetLastCheckUtc(licenseState), DateTime.MinValue))
            {
                return (string)LookupText(157720);
            }

            // The day count is GetDaysRemaining when that is positive, otherwise GetGraceDaysLeft;
            // zero or less returns a fixed text without looking at any dates.
            int days = GetDaysRemaining(licenseInfo) > 0 ? GetDaysRemaining(licenseInfo) : GetGraceDaysLeft(licenseInfo);
            if (days <= 0)
            {
                return (string)ToDisplayText(LookupText(249028));
            }

            DateTime lastCheck = GetLastCheckUtc(licenseState);
            // Example: with 14 days and a last check 13.5 days ago, the deadline is 0.5 days
            // ahead, so TotalDays is 0.5 and the hourly template gets 12 hours. A deadline already
            // reached (TotalSeconds ≤ 0) returns the same text BuildRows shows once the issued
            // date is reached.
            DateTime deadline = lastCheck.AddDays((double)days);
            TimeSpan remaining = GetTimeDifference(deadline, GetUtcNow());
            if (remaining.TotalSeconds <= 0d)
            {
                return (string)ToDisplayText(LookupText(248292));
            }

            if (remaining.TotalDays >= 1d)
            {
                return (string)FormatWith(ToDisplayText(LookupText(249094)), remaining.TotalDays, FormatDateValue(deadline));
            }

            // Fractions of an hour below 1 are raised to 1, so the last minutes before the
            // deadline still read as one hour. The templates receive the raw double, and its
            // rounding depends on the template, together with the deadline formatted by FormatDate
            // in local time.
            return (string)FormatWith(ToDisplayText(LookupText(249138)), MaxDouble(1d, remaining.TotalHours), FormatDateValue(deadline));
        }

        /// <summary>
        /// Joins the license's features into one string, each passed through FormatFeature and
        /// separated by resource text 136032; a null or empty list returns a fixed text.
        /// licenseInfo must be non-null, and GetFeatures must return a List of string because
        /// GetStringCount casts to it; the list is fetched again on each loop pass.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string DescribeFeatures()
        {
            if (((LicenseInfo)licenseInfo).GetFeatures() == null || GetStringCount(((LicenseInfo)licenseInfo).GetFeatures()) == 0)
            {
                return (string)ToDisplayText(LookupText(249184));
            }

            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < GetStringCount(((LicenseInfo)licenseInfo).GetFeatures()); index++)
            {
                if (index > 0)
                {
                    AppendText(builder, LookupText(136032));
                }

                AppendText(builder, FormatFeatureEntry(((LicenseInfo)licenseInfo).GetFeatures()[index]));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Null or empty features return the placeholder 157720. A feature that starts with
        /// resource text 249210, ignoring case, has that prefix replaced by resource text 249230:
        /// the prefix followed by X becomes the replacement followed by X. Any other feature is
        /// returned unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatFeature(object feature)
        {
            if (IsNullOrBlank(feature))
                return (string)LookupText(157720);
            if (StartsWithText(feature, LookupText(249210), StringComparison.OrdinalIgnoreCase))
                return (string)ConcatText(LookupText(249230), SubstringFrom(feature, GetLength(LookupText(249210))));
            return (string)feature;
        }

        /// <summary>
        /// Maps five known type texts, compared ignoring case, to localized display names, and the
        /// first match wins. An unknown type is shown as given, and a null or empty one becomes the
        /// placeholder through FormatOptional.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatLicenseType(object licenseType)
        {
            if (StringEquals(licenseType, LookupText(248248), StringComparison.OrdinalIgnoreCase))
                return (string)ToDisplayText(LookupText(249250));
            if (StringEquals(licenseType, LookupText(151644), StringComparison.OrdinalIgnoreCase))
                return (string)ToDisplayText(LookupText(249278));
            if (StringEquals(licenseType, LookupText(157610), StringComparison.OrdinalIgnoreCase))
                return (string)ToDisplayText(LookupText(249312));
            if (StringEquals(licenseType, LookupText(249346), StringComparison.OrdinalIgnoreCase))
                return (string)ToDisplayText(LookupText(249370));
            if (StringEquals(licenseType, LookupText(249420), StringComparison.OrdinalIgnoreCase))
                return (string)ToDisplayText(LookupText(249442));
            return (string)FormatOptionalEntry(licenseType);
        }

        /// <summary>
        /// When date.Year reaches the threshold checked below, the formatted date is placed into
        /// template 249490 as its single format argument; otherwise the formatted date is returned
        /// as is. DateTime.MinValue becomes the placeholder through FormatDate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatExpiry(DateTime date, object licenseType)
        {
            if (date.Year >= 2099)
                return (string)FormatWithArg(ToDisplayText(LookupText(249490)), FormatDateValue(date));
            return (string)FormatDateValue(date);
        }

        /// <summary>
        /// Returns the placeholder for DateTime.MinValue; otherwise it converts to local time and
        /// formats with the pattern from resource 249534. ToLocalTime treats an Unspecified Kind as
        /// UTC and leaves a Local value unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatDate(DateTime date)
        {
            if (DateEquals(date, DateTime.MinValue))
                return (string)LookupText(157720);
            return date.ToLocalTime().ToString((string)LookupText(249534));
        }

        /// <summary>
        /// Only null and the empty string count as missing, so whitespace-only text is returned
        /// unchanged. The placeholder is the raw resource text and is not passed through
        /// ToDisplayText.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatOptional(object value)
        {
            if (!IsNullOrBlank(value))
                return (string)value;
            return (string)LookupText(157720);
        }

        /// <summary>
        /// The localization step behind LocalizeText; callers need the object returned by
        /// CultureSettings.ResolveCultureName to be a string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ResolveValue(object value)
        {
            return CultureSettings.ResolveCultureName(value);
        }

        /// <summary>
        /// Runs Bootstrapper.agzk. The constructor calls it directly and again through
        /// InitializeFormHost, and the nested classes have their own wrappers around the same call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResetHost()
        {
            Bootstrapper.agzk();
        }

        // The instance hook run before the window is styled: the start-up step must have run.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeFormHost(object form)
        {
            ResetHost();
        }

        /// <summary>
        /// Returned as object and cast back in the constructor; ordinal matching makes label keys
        /// case-sensitive and independent of culture.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetOrdinalComparer()
        {
            return StringComparer.Ordinal;
        }

        /// <summary>
        /// SetStyle and UpdateStyles are protected, so these wrappers must live inside LicenseForm
        /// and cast to LicenseForm to reach them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetControlStyle(object control, ControlStyles styles, bool value)
        {
            ((LicenseForm)control).SetStyle(styles, value);
        }

        /// <summary>
        /// Applies the theme through ThemeApplier.ThemeFormWindow; the constructor calls it after
        /// setting the paint styles and before UpdateStyles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PrepareControl(object control)
        {
            ThemeApplier.ThemeFormWindow(control);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RefreshControlStyles(object control)
        {
            ((LicenseForm)control).UpdateStyles();
        }

        /// <summary>
        /// Returns the raw resource text for an id. Text shown to the user is usually passed
        /// through ToDisplayText afterwards, but the placeholder 157720 is returned without that
        /// step.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupText(int id)
        {
            return ResourceStrings.agwv(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ToDisplayText(object text)
        {
            return LocalizeText(text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetText(object control, object text)
        {
            ((Control)control).Text = (string)text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object form, FormStartPosition position)
        {
            ((Form)form).StartPosition = position;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBorderStyle(object form, FormBorderStyle style)
        {
            ((Form)form).FormBorderStyle = style;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMaximizeBox(object form, bool value)
        {
            ((Form)form).MaximizeBox = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMinimizeBox(object form, bool value)
        {
            ((Form)form).MinimizeBox = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object form, Size size)
        {
            ((Form)form).ClientSize = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetLocation(object control, Point location)
        {
            ((Control)control).Location = location;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSize(object control, Size size)
        {
            ((Control)control).Size = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetColumnCount(object table, int count)
        {
            ((TableLayoutPanel)table).ColumnCount = count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetRowCount(object table, int count)
        {
            ((TableLayoutPanel)table).RowCount = count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoScroll(object control, bool value)
        {
            ((ScrollableControl)control).AutoScroll = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCellBorderStyle(object table, TableLayoutPanelCellBorderStyle style)
        {
            ((TableLayoutPanel)table).CellBorderStyle = style;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetColumnStyles(object table)
        {
            return ((TableLayoutPanel)table).ColumnStyles;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int AddColumnStyle(object styles, object style)
        {
            return ((TableLayoutColumnStyleCollection)styles).Add((ColumnStyle)style);
        }

        /// <summary>
        /// Returns the form's ControlCollection, which GetArrangedEnumerator can cast to
        /// ArrangedElementCollection because ControlCollection derives from it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetControls(object control)
        {
            return ((Control)control).Controls;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddControl(object controls, object control)
        {
            ((Control.ControlCollection)controls).Add((Control)control);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BindClick(object control, object handler)
        {
            ((Control)control).Click += (EventHandler)handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetVisible(object control, bool value)
        {
            ((Control)control).Visible = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDialogResult(object button, DialogResult result)
        {
            ((Button)button).DialogResult = result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Color MakeColor(int red, int green, int blue)
        {
            return Color.FromArgb(red, green, blue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetForeColor(object control, Color color)
        {
            ((Control)control).ForeColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAcceptButton(object form, object button)
        {
            ((Form)form).AcceptButton = (IButtonControl)button;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BindLoad(object form, object handler)
        {
            ((Form)form).Load += (EventHandler)handler;
        }

        /// <summary>
        /// Wraps the form through ThemeApplier.WrapAsThemedForm; the returned object is stored in
        /// themeHandle and kept alive in OnShown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CreateHostHandle(object form)
        {
            return ThemeApplier.WrapAsThemedForm(form);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void KeepAliveObject(object value)
        {
            GC.KeepAlive(value);
        }

        /// <summary>
        /// Both sides are cast to string before comparing, so two nulls compare equal and null
        /// never equals a non-null string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object left, object right, StringComparison comparison)
        {
            return string.Equals((string)left, (string)right, comparison);
        }

        /// <summary>
        /// Accepts only a List of label and value pairs; any other type throws
        /// InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetEntryCount(object rows)
        {
            return ((List<KeyValuePair<string, string>>)rows).Count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SuspendControlLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SuspendPanelLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        /// <summary>
        /// For a TableLayoutPanel this collection is a TableLayoutControlCollection, which
        /// AddToCell needs for its column and row overload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetPanelControls(object table)
        {
            return ((TableLayoutPanel)table).Controls;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearControls(object controls)
        {
            ((Control.ControlCollection)controls).Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowStyles(object table)
        {
            return ((TableLayoutPanel)table).RowStyles;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearRowStyles(object styles)
        {
            ((TableLayoutStyleCollection)styles).Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearLabels(object labels)
        {
            ((Dictionary<string, Label>)labels).Clear();
        }

        /// <summary>
        /// Passing true performs any layout that was requested while layout was suspended.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResumeFormLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetRowCount(object table)
        {
            return ((TableLayoutPanel)table).RowCount;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int AddRowStyle(object styles, object style)
        {
            return ((TableLayoutRowStyleCollection)styles).Add((RowStyle)style);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDock(object control, DockStyle dock)
        {
            ((Control)control).Dock = dock;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetPadding(object control, Padding padding)
        {
            ((Control)control).Padding = padding;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFont(object control)
        {
            return ((Control)control).Font;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFont(object control, object font)
        {
            ((Control)control).Font = (Font)font;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoSize(object control, bool value)
        {
            ((Control)control).AutoSize = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoEllipsis(object label, bool value)
        {
            ((Label)label).AutoEllipsis = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetWidth(object control)
        {
            return ((Control)control).Width;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMaximumSize(object control, Size size)
        {
            ((Control)control).MaximumSize = size;
        }

        /// <summary>
        /// Places the control in the given column and row; AddRow passes the row index it has just
        /// added.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddToCell(object controls, object control, int column, int row)
        {
            ((TableLayoutControlCollection)controls).Add((Control)control, column, row);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int MaxInt(int first, int second)
        {
            return Math.Max(first, second);
        }

        /// <summary>
        /// The index must be below the row style count, which is exactly the bound ResizeTable
        /// loops to.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowStyle(object styles, int index)
        {
            return ((TableLayoutRowStyleCollection)styles)[index];
        }

        /// <summary>
        /// For the Absolute styles AddRow creates, Height is the row height in pixels; ResizeTable
        /// truncates it to int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static float GetRowHeight(object style)
        {
            return ((RowStyle)style).Height;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetRowStyleCount(object styles)
        {
            return ((TableLayoutStyleCollection)styles).Count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int MinInt(int first, int second)
        {
            return Math.Min(first, second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetHeight(object control, int height)
        {
            ((Control)control).Height = height;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetBottom(object control)
        {
            return ((Control)control).Bottom;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetTop(object control, int top)
        {
            ((Control)control).Top = top;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetRight(object control)
        {
            return ((Control)control).Right;
        }

        /// <summary>
        /// Control.ControlCollection derives from ArrangedElementCollection, so the form's controls
        /// can be enumerated through this cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetArrangedEnumerator(object collection)
        {
            return ((System.Windows.Forms.Layout.ArrangedElementCollection)collection).GetEnumerator();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCurrent(object enumerator)
        {
            return ((IEnumerator)enumerator).Current;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DialogResult GetDialogResult(object button)
        {
            return ((Button)button).DialogResult;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Size GetClientSize(object form)
        {
            return ((Form)form).ClientSize;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool MoveNextItem(object enumerator)
        {
            return ((IEnumerator)enumerator).MoveNext();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object value)
        {
            ((IDisposable)value).Dispose();
        }

        /// <summary>
        /// Clipboard.SetText throws ArgumentNullException for null or empty text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void CopyToClipboard(object text)
        {
            Clipboard.SetText((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetEnabled(object control, bool value)
        {
            ((Control)control).Enabled = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RefreshControl(object control)
        {
            ((Control)control).Refresh();
        }

        /// <summary>
        /// Calls LicenseManager.LoadLicense and returns whatever it produces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLicenseSession()
        {
            return LicenseManager.LoadLicense();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetMessage(object error)
        {
            return ((Exception)error).Message;
        }

        /// <summary>
        /// LicenseManager.DescribeError turns an exception message into the text the refresh
        /// handler shows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object DescribeError(object message)
        {
            return LicenseManager.DescribeError(message);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DialogResult ShowPromptDialog(object owner, object title, object message)
        {
            return MessageDialog.ShowPrompt(owner, title, message);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DialogResult ShowDialogOn(object form, object owner)
        {
            return ((Form)form).ShowDialog((IWin32Window)owner);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearLicenseData()
        {
            LicenseManager.SaveLicense();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ShowNoticeDialog(object owner, object title, object message)
        {
            MessageDialog.ShowNotice(owner, title, message);
        }

        /// <summary>
        /// Application.Exit asks every message loop to stop and closes the application's windows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ExitApplication()
        {
            Application.Exit();
        }

        /// <summary>
        /// Passes the message through LicenseManager.LocalizeMessage; only the LicenseException
        /// path of the remove handler uses it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object WrapError(object message)
        {
            return LicenseManager.LocalizeMessage(message);
        }

        /// <summary>
        /// Reads LastSuccessfulOnlineCheckAtUtc; DescribeOnlineGrace treats DateTime.MinValue as
        /// meaning no check was recorded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DateTime GetLastCheckUtc(object state)
        {
            return ((LicenseState)state).LastSuccessfulOnlineCheckAtUtc;
        }

        /// <summary>
        /// DateTime equality compares ticks only, so values with a different Kind but equal ticks
        /// count as equal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool DateEquals(DateTime left, DateTime right)
        {
            return left == right;
        }

        /// <summary>
        /// Returns GetMaxUsers from the license; DescribeOnlineGrace uses it as the day count when
        /// it is positive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetDaysRemaining(object info)
        {
            return ((LicenseInfo)info).GetMaxUsers();
        }

        /// <summary>
        /// Returns GetSeatCount from the license; DescribeOnlineGrace falls back to it when
        /// GetDaysRemaining is not positive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetGraceDaysLeft(object info)
        {
            return ((LicenseInfo)info).GetSeatCount();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// left minus right, which is negative once right is later; DescribeOnlineGrace checks that
        /// through TotalSeconds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static TimeSpan GetTimeDifference(DateTime left, DateTime right)
        {
            return left - right;
        }

        /// <summary>
        /// Wrapper over FormatDate returning object, used for the deadline text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatDateValue(DateTime date)
        {
            return FormatDate(date);
        }

        /// <summary>
        /// A format item with an index above 1 in the template throws FormatException; numbers are
        /// formatted with the current culture.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatWith(object format, object first, object second)
        {
            return string.Format((string)format, first, second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double MaxDouble(double first, double second)
        {
            return Math.Max(first, second);
        }

        /// <summary>
        /// Throws InvalidCastException for any list type other than a List of string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetStringCount(object list)
        {
            return ((List<string>)list).Count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object AppendText(object builder, object text)
        {
            return ((StringBuilder)builder).Append((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatFeatureEntry(object feature)
        {
            return FormatFeature(feature);
        }

        /// <summary>
        /// Checks for null or empty only; whitespace-only text does not match.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsNullOrBlank(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool StartsWithText(object text, object prefix, StringComparison comparison)
        {
            return ((string)text).StartsWith((string)prefix, comparison);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetLength(object text)
        {
            return ((string)text).Length;
        }

        /// <summary>
        /// A start equal to the length returns an empty string; a greater start throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object SubstringFrom(object text, int start)
        {
            return ((string)text).Substring(start);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatText(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatOptionalEntry(object value)
        {
            return FormatOptional(value);
        }

        /// <summary>
        /// Fills a one-argument template; FormatExpiry uses it for the expiry template.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatWithArg(object format, object argument)
        {
            return string.Format((string)format, argument);
        }

        private sealed partial class BufferedTableLayoutPanel : TableLayoutPanel
        {
            /// <summary>
            /// A TableLayoutPanel with double buffering switched on in its constructor, so the rows
            /// RefreshDetails clears and adds again paint from a back buffer. DoubleBuffered,
            /// SetStyle and UpdateStyles are protected, which is why its helpers cast to this
            /// class.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public BufferedTableLayoutPanel()
            {
                ResetHostSession();
                InitializePanelHost(this);
                SetDoubleBuffered(this, true);
                SetPanelStyle(this, ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                UpdatePanelStyles(this);
            }

            /// <summary>
            /// The same Bootstrapper.agzk call as ResetHost; the constructor runs it twice, once
            /// directly and once through InitializePanelHost.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ResetHostSession()
            {
                Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializePanelHost(object panel)
            {
                ResetHostSession();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDoubleBuffered(object control, bool value)
            {
                ((BufferedTableLayoutPanel)control).DoubleBuffered = value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetPanelStyle(object control, ControlStyles styles, bool value)
            {
                ((BufferedTableLayoutPanel)control).SetStyle(styles, value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void UpdatePanelStyles(object control)
            {
                ((BufferedTableLayoutPanel)control).UpdateStyles();
            }
        }

        private sealed partial class MessageDialog : Form
        {
            /// <summary>
            /// Holds the theme wrapper created at the end of the constructor and referenced again
            /// in OnShown.
            /// </summary>
            readonly object themeHandle;

            /// <summary>
            /// Builds a fixed 420 by 190 dialog with a bold title, a message label and OK, plus
            /// Cancel when withCancel is true. The title is used both as the window caption and as
            /// the large label. The constructor is private, so callers go through ShowPrompt or
            /// ShowNotice.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private MessageDialog(string title, string message, bool withCancel)
            {
                ResetDialogHost();
                InitializeDialogHost(this);
                SetDialogStyle(this, ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                ApplyDialogTheme(this);
                UpdateDialogStyles(this);
                SetDialogText(this, title);
                SetDialogStartPosition(this, FormStartPosition.CenterParent);
                SetDialogBorderStyle(this, FormBorderStyle.FixedDialog);
                SetDialogMaximizeBox(this, false);
                SetDialogMinimizeBox(this, false);
                SetDialogClientSize(this, new Size(420, 190));
                SetShowInTaskbar(this, false);

                Label titleLabel = new Label();
                SetDialogText(titleLabel, title);
                // The title font keeps the family of the dialog's font but is fixed at 12 points
                // bold.
                SetDialogFont(titleLabel, new Font((FontFamily)GetFontFamily(GetDialogFont(this)), 12f, FontStyle.Bold));
                SetDialogLocation(titleLabel, new Point(18, 18));
                SetDialogSize(titleLabel, new Size(384, 26));
                AddDialogControl(GetDialogControls(this), titleLabel);

                Label messageLabel = new Label();
                SetDialogText(messageLabel, message);
                SetDialogLocation(messageLabel, new Point(20, 56));
                SetDialogSize(messageLabel, new Size(380, 72));
                // A message longer than the 380 by 72 area is cut with an ellipsis rather than
                // enlarging the dialog.
                SetDialogAutoEllipsis(messageLabel, true);
                AddDialogControl(GetDialogControls(this), messageLabel);

                Button okButton = new Button();
                SetDialogText(okButton, ToDialogText(LookupDialogText(7600)));
                // With Cancel present, OK moves left to 218, so OK (218 to 306) and Cancel (314 to
                // 402) leave an 8 pixel gap and an 18 pixel right margin; on its own OK spans 310
                // to 398.
                SetDialogLocation(okButton, withCancel ? new Point(218, 142) : new Point(310, 142));
                SetDialogSize(okButton, new Size(88, 30));
                SetButtonResult(okButton, DialogResult.OK);
                AddDialogControl(GetDialogControls(this), okButton);

                if (withCancel)
                {
                    Button cancelButton = new Button();
                    SetDialogText(cancelButton, ToDialogText(LookupDialogText(7620)));
                    SetDialogLocation(cancelButton, new Point(314, 142));
                    SetDialogSize(cancelButton, new Size(88, 30));
                    SetButtonResult(cancelButton, DialogResult.Cancel);
                    AddDialogControl(GetDialogControls(this), cancelButton);
                    // Only the two-button form gets a CancelButton, so Escape closes it with
                    // Cancel.
                    SetCancelButton(this, cancelButton);
                }

                // OK is the AcceptButton in both forms, so Enter confirms.
                SetDialogAcceptButton(this, okButton);
                themeHandle = CreateDialogHandle(this);
            }

            /// <summary>
            /// Shows a modal OK and Cancel dialog owned by owner and returns its result, disposing
            /// the dialog in finally once that result is read. Closing the window from its title
            /// bar yields Cancel, which callers treat the same as declining.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static DialogResult ShowPrompt(object owner, object title, object message)
            {
                MessageDialog dialog = new MessageDialog((string)title, (string)message, true);
                try
                {
                    return ShowDialogOnOwner(dialog, owner);
                }
                finally
                {
                    if (dialog != null)
                    {
                        DisposeDialog(dialog);
                    }
                }
            }

            /// <summary>
            /// Same as ShowPrompt with only an OK button; the result is ignored and the call
            /// returns when the dialog closes.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static void ShowNotice(object owner, object title, object message)
            {
                MessageDialog dialog = new MessageDialog((string)title, (string)message, false);
                try
                {
                    ShowDialogOnOwner(dialog, owner);
                }
                finally
                {
                    if (dialog != null)
                    {
                        DisposeDialog(dialog);
                    }
                }
            }

            /// <summary>
            /// Same keep-alive pattern as LicenseForm.OnShown, applied to this dialog's theme
            /// wrapper.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnShown(EventArgs e)
            {
                base.OnShown(e);
                KeepDialogAlive(themeHandle);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ResetDialogHost()
            {
                Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeDialogHost(object dialog)
            {
                ResetDialogHost();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogStyle(object control, ControlStyles styles, bool value)
            {
                ((MessageDialog)control).SetStyle(styles, value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ApplyDialogTheme(object form)
            {
                ThemeApplier.ThemeFormWindow(form);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void UpdateDialogStyles(object control)
            {
                ((MessageDialog)control).UpdateStyles();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogText(object control, object text)
            {
                ((Control)control).Text = (string)text;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogStartPosition(object form, FormStartPosition position)
            {
                ((Form)form).StartPosition = position;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogBorderStyle(object form, FormBorderStyle style)
            {
                ((Form)form).FormBorderStyle = style;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogMaximizeBox(object form, bool value)
            {
                ((Form)form).MaximizeBox = value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogMinimizeBox(object form, bool value)
            {
                ((Form)form).MinimizeBox = value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogClientSize(object form, Size size)
            {
                ((Form)form).ClientSize = size;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetShowInTaskbar(object form, bool value)
            {
                ((Form)form).ShowInTaskbar = value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetDialogFont(object control)
            {
                return ((Control)control).Font;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetFontFamily(object font)
            {
                return ((Font)font).FontFamily;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogFont(object control, object font)
            {
                ((Control)control).Font = (Font)font;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogLocation(object control, Point location)
            {
                ((Control)control).Location = location;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogSize(object control, Size size)
            {
                ((Control)control).Size = size;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetDialogControls(object control)
            {
                return ((Control)control).Controls;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void AddDialogControl(object controls, object control)
            {
                ((Control.ControlCollection)controls).Add((Control)control);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogAutoEllipsis(object label, bool value)
            {
                ((Label)label).AutoEllipsis = value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupDialogText(int id)
            {
                return ResourceStrings.agwv(id);
            }

            /// <summary>
            /// A nested class may call the enclosing class's private LocalizeText, so dialog button
            /// captions are localized the same way as the form's texts.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ToDialogText(object text)
            {
                return LicenseForm.LocalizeText(text);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetButtonResult(object button, DialogResult result)
            {
                ((Button)button).DialogResult = result;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetCancelButton(object form, object button)
            {
                ((Form)form).CancelButton = (IButtonControl)button;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogAcceptButton(object form, object button)
            {
                ((Form)form).AcceptButton = (IButtonControl)button;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object CreateDialogHandle(object form)
            {
                return ThemeApplier.WrapAsThemedForm(form);
            }

            /// <summary>
            /// owner must implement IWin32Window or the cast throws; a null owner shows the dialog
            /// without an explicit owner.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static DialogResult ShowDialogOnOwner(object form, object owner)
            {
                return ((Form)form).ShowDialog((IWin32Window)owner);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void DisposeDialog(object value)
            {
                ((IDisposable)value).Dispose();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void KeepDialogAlive(object value)
            {
                GC.KeepAlive(value);
            }
        }
    }
}

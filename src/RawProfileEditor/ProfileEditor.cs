/*
 * Provides a one-row toolbar that picks, applies, saves, copies, pastes, imports and exports
 * parameter profiles for the image document the host currently shows. The combo box lists fixed
 * Document and Default entries, an optional Custom entry and then the saved named profiles. A
 * committed selection is handed to a RefreshWorker through BeginInvoke, and the worker checks a
 * generation counter before ApplyItem or ApplyToDocument pushes the profile into the editor panel.
 * Edits reported by the editor switch the page to Custom mode and restart a debounce timer whose
 * tick commits the profile through ProfileFields. The applying, syncing and updatingItems flags
 * are raised around programmatic changes so the change handlers skip the events those changes
 * cause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using App.Editing;
using AutoCompleteDialogs;
using ButtonControls;
using CheckListDialogs;
using ClipboardProfiles;
using ComboBoxRendering;
using dk;
using dn;
using Common;
using Diagnostics2;
using Globalization2;
using ImageFilters2;
using Internal;
using Items;
using LoadEvents;
using Localization2;
using PageLoading;
using Palette;
using PixelScope;
using PixelScope.Serialization;
using ProfileAccess;
using ProfileBridge;
using ProfileManagement;
using ProfileSync;
using Resources2;
using t;
using Ui.Fonts;

namespace RawProfileEditor
{
    internal sealed partial class ProfileEditor : UserControl
    {
        /// <summary>
        /// The host is read only once, in the constructor, to get the first document through
        /// HostContent.
        /// </summary>
        private readonly MainForm host;
        /// <summary>
        /// Panel that actually applies profiles (TryApply) and raises the data and size events
        /// behind the pending-change logic. When it is null, no edits are ever tracked and
        /// ApplyToDocument always returns false.
        /// </summary>
        private readonly EditorPanel editor;
        /// <summary>
        /// Access to the current (default) profile file and to the saved named profiles that fill
        /// the combo list.
        /// </summary>
        private readonly ProfileManager profiles;
        private readonly OwnerDrawComboBox comboBox;
        private readonly IconButton openButton;
        private readonly IconButton saveButton;
        private readonly IconButton menuButton;
        private readonly IconButton copyButton;
        private readonly IconButton pasteButton;
        /// <summary>
        /// profileMenu drops down under menuButton, and itemMenu is the combo box's context menu.
        /// </summary>
        private readonly ContextMenuStrip profileMenu;
        private readonly ContextMenuStrip itemMenu;
        private readonly ToolTip toolTip;
        /// <summary>
        /// Ticks every 750 ms only to re-evaluate button states, for example after the clipboard or
        /// the document's disposal changes.
        /// </summary>
        private readonly Timer refreshTimer;
        /// <summary>
        /// Debounce timer for edits: each edit restarts it, and when 450 ms pass without a new edit
        /// the pending profile is committed.
        /// </summary>
        private readonly Timer saveTimer;
        /// <summary>
        /// The document the pending edits belong to. It is kept apart from document so the edits
        /// are committed for the right document even after a switch.
        /// </summary>
        private ImageDockContent pendingDocument;
        private bool hasPendingChanges;
        /// <summary>
        /// True while code changes the combo items or selection. OnSelectionCommitted,
        /// MarkPendingChanges and IsDocumentChanged all bail out while it is set.
        /// </summary>
        private bool updatingItems;
        /// <summary>
        /// True during ApplyToDocument, so the data-changed events that applying a profile raises
        /// are not taken as user edits.
        /// </summary>
        private bool applying;
        /// <summary>
        /// True while SyncDocument runs, with the same suppressing effect as applying.
        /// </summary>
        private bool syncing;
        /// <summary>
        /// Bumped on each document switch and each committed selection. A RefreshWorker captures it
        /// and does nothing if it moved. Example: the user commits an item, so generation becomes
        /// 5; a document switch before the posted call runs makes it 6; the worker sees 5 != 6 and
        /// drops the request.
        /// </summary>
        private int generation;
        /// <summary>
        /// These menu items are kept in fields so the Opening handlers can enable or disable them
        /// each time a menu opens.
        /// </summary>
        private ToolStripMenuItem clearDefaultMenuItem;
        private ToolStripMenuItem deleteMenuItem;
        private ToolStripMenuItem applyWithDecodeMenuItem;
        /// <summary>
        /// The document whose profile this control edits; null when the host shows none, which
        /// disables every button.
        /// </summary>
        private ImageDockContent document;

        /// <summary>
        /// Builds the controls, menus and timers, then subscribes to editor and clipboard events.
        /// It ends with SetDocument, which needs all of them to exist already.
        /// </summary>
        public ProfileEditor(MainForm host, EditorPanel editor)
        {
            InitializeLibrary();
            RegisterInstance(this);
            this.host = host;
            this.editor = editor;
            profiles = new ProfileManager();
            Height = 22;
            MinimumSize = new Size(240, 22);
            Dock = DockStyle.Top;
            Margin = Padding.Empty;
            BackColor = ThemeColors.DarkGray42;
            Padding = Padding.Empty;
            TabStop = false;

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.ColumnCount = 2;
            layout.RowCount = 1;
            // The combo box takes all width left over after the auto-sized button column.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            layout.Padding = Padding.Empty;
            layout.Margin = Padding.Empty;
            layout.BackColor = BackColor;

            comboBox = new OwnerDrawComboBox();
            comboBox.Dock = DockStyle.Fill;
            comboBox.MinimumSize = new Size(40, 22);
            comboBox.Margin = Padding.Empty;
            comboBox.BackColor = ThemeColors.Gray44;
            comboBox.ForeColor = ThemeColors.Gray208;
            comboBox.AccentColor = ThemeColors.Gray68;
            comboBox.ButtonColor = ThemeColors.Gray44;
            comboBox.Font = AppFonts.CreateRegularFont();
            // The accessible name set here is only for screen readers. The buttons below reuse
            // theirs as tooltip text.
            comboBox.AccessibleName = JoinText(LookupString(139862), LookupString(139900));
            comboBox.Name = LookupString(139912);
            comboBox.SelectionChangeCommitted += OnSelectionCommitted;
            comboBox.SelectedIndexChanged += OnSelectedIndexChanged;

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.AutoSize = true;
            buttons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttons.Dock = DockStyle.Fill;
            buttons.FlowDirection = FlowDirection.LeftToRight;
            buttons.WrapContents = false;
            buttons.Padding = Padding.Empty;
            buttons.Margin = Padding.Empty;
            buttons.BackColor = BackColor;

            // Each button's AccessibleName, set by CreateButton, becomes its tooltip just below.
            openButton = CreateButton(ButtonKind.Open, JoinText(LookupString(139960), LookupString(140046)), OnOpenClick);
            openButton.Name = LookupString(140086);
            saveButton = CreateButton(ButtonKind.Save, JoinText(LookupString(140132), LookupString(140240)), OnSaveClick);
            saveButton.Name = LookupString(140284);
            menuButton = CreateButton(ButtonKind.Menu, JoinText(LookupString(140330), LookupString(140368)), OnMenuClick);
            menuButton.Name = LookupString(140384);
            menuButton.Margin = Padding.Empty;
            copyButton = CreateButton(ButtonKind.Copy, JoinText(LookupString(140438), LookupString(140530)), OnCopyClick);
            copyButton.Name = LookupString(140570);
            copyButton.Margin = Padding.Empty;
            pasteButton = CreateButton(ButtonKind.Paste, JoinText(LookupString(140616), LookupString(140710)), OnPasteClick);
            pasteButton.Name = LookupString(140750);

            buttons.Controls.Add(openButton);
            buttons.Controls.Add(saveButton);
            buttons.Controls.Add(menuButton);
            buttons.Controls.Add(copyButton);
            buttons.Controls.Add(pasteButton);
            layout.Controls.Add(comboBox, 0, 0);
            layout.Controls.Add(buttons, 1, 0);
            Controls.Add(layout);

            toolTip = new ToolTip();
            SetToolTip(openButton, openButton.AccessibleName);
            SetToolTip(saveButton, saveButton.AccessibleName);
            SetToolTip(menuButton, menuButton.AccessibleName);
            SetToolTip(copyButton, copyButton.AccessibleName);
            SetToolTip(pasteButton, pasteButton.AccessibleName);

            profileMenu = CreateProfileMenu();
            itemMenu = CreateItemMenu();
            // Right-clicking the combo box opens the item menu, whose entries act on the current
            // selection.
            comboBox.ContextMenuStrip = itemMenu;

            refreshTimer = new Timer();
            refreshTimer.Interval = 750;
            refreshTimer.Tick += OnRefreshTick;
            // The refresh timer runs for the control's whole life. The save timer is only started
            // by MarkPendingChanges.
            refreshTimer.Start();

            saveTimer = new Timer();
            saveTimer.Interval = 450;
            saveTimer.Tick += OnSaveTick;

            // With no editor, no edit events arrive, so the pending-change path never starts.
            if (editor != null)
            {
                editor.AddDataChanged(new EventHandler(OnEditorDataChanged));
                editor.AddSizeChanged(new EventHandler(OnEditorSizeChanged));
            }
            ProfileClipboard.AddChangedHandler(new EventHandler(OnClipboardChanged));
            // A null host gives a null document, which leaves every button and the combo box
            // disabled.
            SetDocument(host == null ? null : (ImageDockContent)host.HostContent());
        }

        /// <summary>
        /// Switches the edited document. On a real change it first bumps generation, so posted
        /// refreshes for the old document are dropped, and commits the old document's pending edits
        /// without reselecting anything. The document is then synced, the combo list rebuilt and
        /// the buttons updated. Passing the same document again still resyncs and rebuilds.
        /// </summary>
        public void SetDocument(ImageDockContent e)
        {
            if (document != e)
            {
                generation++;
                CommitPendingChanges(false);
            }
            document = e;
            SyncDocument(e);
            RebuildItems(null);
            UpdateButtons();
        }

        /// <summary>
        /// Skips null, disposed or busy pages. If ProfileWriter throws, the page is flagged busy in
        /// Document mode rather than the error being shown. The syncing flag keeps any editor
        /// events raised during the sync from marking edits.
        /// </summary>
        private void SyncDocument(ImageDockContent e)
        {
            if (e == null || e.IsDisposed || e.previewLayer.GetIsBusy())
            {
                return;
            }
            syncing = true;
            try
            {
                ProfileWriter.SyncProfile(e);
            }
            catch
            {
                e.previewLayer.SetIsBusy(true);
                e.previewLayer.SetMode(LoadMode.Document);
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>
        /// Reports false during any programmatic change and on any exception from ProfileFields, so
        /// an error reads as "unchanged".
        /// </summary>
        private bool IsDocumentChanged(ImageDockContent e)
        {
            if (e == null || e.IsDisposed || applying || syncing || updatingItems)
            {
                return false;
            }
            try
            {
                return ProfileFields.IsProfileChanged(e);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Makes sure edits are committed before an operation reads or replaces the profile. Edits
        /// pending for the current document are committed with CommitPendingChanges(force).
        /// Otherwise, if the document's profile has changed and force is set, the Custom item is
        /// selected unless it already is.
        /// </summary>
        private void FlushPendingChanges(bool force)
        {
            if (hasPendingChanges && pendingDocument == document)
            {
                CommitPendingChanges(force);
                return;
            }
            PageLoader page = document == null || document.IsDisposed ? null : document.previewLayer;
            // This is computed before the change check, because SelectCustomItem below would alter
            // the selection it inspects.
            bool customSelected = page != null && page.GetMode() == LoadMode.Custom && page.HasProfile() && IsCustomItemSelected();
            if (!IsDocumentChanged(document))
            {
                return;
            }
            if (force && !customSelected)
            {
                SelectCustomItem();
            }
        }

        private void OnEditorDataChanged(object sender, EventArgs e)
        {
            MarkPendingChanges();
        }

        /// <summary>
        /// A size change is committed at once instead of waiting for the debounce. Passing true
        /// reselects the Custom item afterwards.
        /// </summary>
        private void OnEditorSizeChanged(object sender, EventArgs e)
        {
            MarkPendingChanges();
            CommitPendingChanges(true);
        }

        /// <summary>
        /// Records a user edit. The page is flagged busy, switched to Custom mode and loses its
        /// title and caption, the Custom item is shown, and the 450 ms save countdown restarts.
        /// Nothing happens during programmatic changes or without a live document.
        /// </summary>
        private void MarkPendingChanges()
        {
            if (document == null || document.IsDisposed || applying || syncing || updatingItems)
            {
                return;
            }
            pendingDocument = document;
            hasPendingChanges = true;
            PageLoader page = document.previewLayer;
            // This must be read before SetMode below, which forces the mode to Custom and would
            // hide whether the combo needs updating.
            bool needsCustomItem = page.GetMode() != LoadMode.Custom || !IsCustomItemSelected();
            page.SetIsBusy(true);
            page.SetMode(LoadMode.Custom);
            page.SetTitle(null);
            page.SetCaption(null);
            if (needsCustomItem)
            {
                SelectCustomItem();
            }
            // Stop followed by Start restarts the interval, so the save fires 450 ms after the
            // last edit, not the first.
            saveTimer.Stop();
            saveTimer.Start();
        }

        /// <summary>
        /// The pending state is cleared before saving, so a failing or re-entrant save never runs
        /// twice for the same edits. Save errors are swallowed. With refreshItem set, the Custom
        /// item is reselected only if the saved document is still the current one.
        /// </summary>
        private void CommitPendingChanges(bool refreshItem)
        {
            saveTimer.Stop();
            ImageDockContent pending = pendingDocument;
            bool wasPending = hasPendingChanges;
            pendingDocument = null;
            hasPendingChanges = false;
            if (!wasPending || pending == null || pending.IsDisposed)
            {
                return;
            }
            try
            {
                ProfileFields.SaveProfile(pending);
            }
            catch
            {
            }
            if (refreshItem && pending == document)
            {
                SelectCustomItem();
            }
        }

        /// <summary>
        /// Selects the first Custom entry, inserting one when none exists. The insert index is
        /// Math.Min(2, count), which puts it right after Document and Default. Example: [Document,
        /// Default, A, B] becomes [Document, Default, Custom, A, B], and an empty list gets it at
        /// index 0.
        /// </summary>
        private void SelectCustomItem()
        {
            if (comboBox == null || document == null || document.IsDisposed)
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                ProfileItem item = comboBox.Items[i] as ProfileItem;
                if (item != null && item.Kind == ItemKind.Custom)
                {
                    index = i;
                    break;
                }
            }
            // Setting SelectedIndex raises selection events. The flag keeps them from being
            // treated as a user choice.
            updatingItems = true;
            try
            {
                if (index < 0)
                {
                    index = Math.Min(2, comboBox.Items.Count);
                    comboBox.Items.Insert(index, new ProfileItem(ItemKind.Custom));
                }
                comboBox.SelectedIndex = index;
                UpdateSelectionDescription();
            }
            finally
            {
                updatingItems = false;
            }
            UpdateButtons();
        }

        private bool IsCustomItemSelected()
        {
            ProfileItem item = comboBox == null ? null : comboBox.SelectedItem as ProfileItem;
            return item != null && item.Kind == ItemKind.Custom;
        }

        /// <summary>
        /// Runs a request that arrives from elsewhere in the program. In every case the detail text
        /// is passed as a single section name, not a file name: Open still shows a file dialog but
        /// loads only that section. Empty details and unlisted kinds are ignored.
        /// </summary>
        public void HandleFileRequest(object sender, LoadEventArgs e)
        {
            if (e == null || string.IsNullOrEmpty(e.GetDetail()))
            {
                return;
            }
            switch (e.GetSource())
            {
                case FileRequestKind.Open:
                    OpenProfileFile(false, e.GetDetail());
                    break;
                case FileRequestKind.Copy:
                    CopySections(new string[] { e.GetDetail() });
                    break;
                case FileRequestKind.ApplySection:
                    ApplyDocumentSection(e.GetDetail());
                    break;
                case FileRequestKind.Paste:
                    PasteSections(new string[] { e.GetDetail() });
                    break;
                case FileRequestKind.Save:
                    SaveNamedProfile(new string[] { e.GetDetail() });
                    break;
            }
        }

        /// <summary>
        /// Removes each handler added in the constructor. Delegates compare equal by target and
        /// method, so a fresh EventHandler removes the original subscription.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ProfileClipboard.RemoveChangedHandler(new EventHandler(OnClipboardChanged));
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Tick -= OnRefreshTick;
                    refreshTimer.Dispose();
                }
                if (editor != null)
                {
                    editor.RemoveDataChanged(new EventHandler(OnEditorDataChanged));
                    editor.RemoveSizeChanged(new EventHandler(OnEditorSizeChanged));
                }
                if (saveTimer != null)
                {
                    saveTimer.Stop();
                    saveTimer.Tick -= OnSaveTick;
                    saveTimer.Dispose();
                }
                if (profileMenu != null)
                {
                    profileMenu.Dispose();
                }
                if (itemMenu != null)
                {
                    itemMenu.Dispose();
                }
                if (toolTip != null)
                {
                    toolTip.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The accessible name given here later also feeds the tooltip in the constructor.
        /// </summary>
        private IconButton CreateButton(ButtonKind kind, string text, EventHandler handler)
        {
            IconButton button = new IconButton(kind);
            button.AccessibleName = text;
            button.Click += handler;
            return button;
        }

        private void SetToolTip(Control control, string text)
        {
            if (toolTip != null)
            {
                // A null text becomes empty, so the control is still registered with the tooltip,
                // just with nothing to show.
                toolTip.SetToolTip(control, text ?? string.Empty);
            }
        }

        /// <summary>
        /// Builds the drop-down under menuButton. Clear Default is kept in a field because
        /// OnProfileMenuOpening enables it only while a default profile exists.
        /// </summary>
        private ContextMenuStrip CreateProfileMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.ShowImageMargin = false;
            ContextBinding renderer = new ContextBinding(new ProviderWrapper(PanelHost.GetScheme(null)), true);
            renderer.SetColors(PanelHost.GetScheme(null));
            menu.Renderer = renderer;
            ToolStripMenuItem saveNamedItem = new ToolStripMenuItem(JoinText(LookupString(140798), LookupString(140848)));
            ToolStripMenuItem saveDefaultItem = new ToolStripMenuItem(JoinText(LookupString(140864), LookupString(140914)));
            clearDefaultMenuItem = new ToolStripMenuItem(JoinText(LookupString(140932), LookupString(140978)));
            ToolStripMenuItem exportItem = new ToolStripMenuItem(JoinText(LookupString(140994), LookupString(141042)));
            ToolStripMenuItem importItem = new ToolStripMenuItem(JoinText(LookupString(141060), LookupString(141118)));
            saveNamedItem.Click += OnSaveNamedClick;
            saveDefaultItem.Click += OnSaveDefaultClick;
            clearDefaultMenuItem.Click += OnClearDefaultClick;
            exportItem.Click += OnExportClick;
            importItem.Click += OnImportClick;
            menu.Items.Add(saveNamedItem);
            menu.Items.Add(saveDefaultItem);
            menu.Items.Add(clearDefaultMenuItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(exportItem);
            menu.Items.Add(importItem);
            menu.Opening += OnProfileMenuOpening;
            return menu;
        }

        /// <summary>
        /// Builds the combo context menu. Its two actions are enabled per selection by
        /// OnItemMenuOpening.
        /// </summary>
        private ContextMenuStrip CreateItemMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.ShowImageMargin = false;
            ContextBinding renderer = new ContextBinding(new ProviderWrapper(PanelHost.GetScheme(null)), true);
            renderer.SetColors(PanelHost.GetScheme(null));
            menu.Renderer = renderer;
            deleteMenuItem = new ToolStripMenuItem(JoinText(LookupString(141138), LookupString(141186)));
            applyWithDecodeMenuItem = new ToolStripMenuItem(JoinText(LookupString(141202), LookupString(141300)));
            applyWithDecodeMenuItem.Click += OnApplyWithDecodeClick;
            deleteMenuItem.Click += OnDeleteClick;
            menu.Items.Add(applyWithDecodeMenuItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(deleteMenuItem);
            menu.Opening += OnItemMenuOpening;
            return menu;
        }

        private void OnOpenClick(object sender, EventArgs e)
        {
            // Holding Ctrl while clicking lets the user pick which of the file's sections to
            // apply. Without it, the whole profile is loaded as a named profile.
            OpenProfileFile(IsControlDown(), null);
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            // Without Ctrl, every supported section of the document is saved. With Ctrl, a
            // checklist chooses them, and cancelling it returns null, which SaveNamedProfile
            // treats as cancel.
            SaveNamedProfile(SelectSupportedSections(IsControlDown(), null));
        }

        private void OnMenuClick(object sender, EventArgs e)
        {
            profileMenu.Show(menuButton, new Point(0, menuButton.Height));
        }

        private void OnCopyClick(object sender, EventArgs e)
        {
            // Copy offers only non-raw sections, so the two raw sections tested by IsRawSection
            // are never placed on the clipboard from here.
            CopySections(SelectNonRawSections(IsControlDown(), null));
        }

        /// <summary>
        /// An unreadable clipboard shows its error and stops. With Ctrl held, a checklist of the
        /// profile's applicable sections is shown, and cancelling it aborts the paste. Without
        /// Ctrl, null sections are passed on.
        /// </summary>
        private void OnPasteClick(object sender, EventArgs e)
        {
            PixelScopeParameterProfile profile;
            string error;
            if (!ProfileClipboard.TryGetProfileFromClipboard(out profile, out error))
            {
                ShowError(error);
                return;
            }
            bool choose = IsControlDown();
            IEnumerable<string> sections = choose ? ChooseSections(GetApplicableSections(profile), JoinText(LookupString(141326), LookupString(141374))) : null;
            if (choose && sections == null)
            {
                return;
            }
            ApplyPastedProfile(profile, sections);
        }

        /// <summary>
        /// Runs only for user-committed selections. It snapshots the chosen item, the document and
        /// a freshly bumped generation, then posts the work with BeginInvoke, so it runs after this
        /// handler returns. The snapshot lets RefreshWorker drop the request if either the document
        /// or a later selection superseded it.
        /// </summary>
        private void OnSelectionCommitted(object sender, EventArgs e)
        {
            RefreshWorker worker = new RefreshWorker();
            worker.owner = this;
            if (updatingItems)
            {
                return;
            }
            worker.selectedItem = comboBox.SelectedItem;
            worker.selectedDocument = document;
            worker.generation = ++generation;
            BeginInvoke(new MethodInvoker(worker.InvokeRefresh));
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateSelectionDescription();
        }

        /// <summary>
        /// Sets the combo tooltip and accessible description from the selected item. Default has
        /// two texts depending on whether a default profile exists, and Custom has one. Saved
        /// entries are not ProfileItem, so they take the last branch, and no selection leaves the
        /// description empty.
        /// </summary>
        private void UpdateSelectionDescription()
        {
            string description = string.Empty;
            ProfileItem item = comboBox.SelectedItem as ProfileItem;
            if (item != null)
            {
                if (item.Kind == ItemKind.Default)
                {
                    description = profiles.HasCurrentProfile()
                        ? JoinText(LookupString(141782), LookupString(141922))
                        : JoinText(LookupString(141598), LookupString(141732));
                }
                else if (item.Kind == ItemKind.Custom)
                {
                    description = JoinText(LookupString(141388), LookupString(141544));
                }
                else
                {
                    description = JoinText(LookupString(141974), LookupString(142140));
                }
            }
            SetToolTip(comboBox, description);
            comboBox.AccessibleDescription = description;
        }

        /// <summary>
        /// Applies one of the fixed entries. Custom re-parses the profile stored on the page and
        /// does nothing if none is stored. Default uses the current profile only when it loads and
        /// has at least one applicable section. Every other case, including an unusable Default,
        /// falls back to the profile extracted from the document itself, applied in Document mode.
        /// </summary>
        private void ApplyItem(ItemKind kind, bool rebuild = true)
        {
            if (document == null || document.IsDisposed)
            {
                return;
            }
            if (kind == ItemKind.Custom)
            {
                PixelScopeParameterProfile stored = (PixelScopeParameterProfile)document.previewLayer.GetProfile();
                if (stored == null)
                {
                    return;
                }
                ApplyToDocument((PixelScopeParameterProfile)ProfileSerializer.ParseProfileOrNull(stored), null, LoadMode.Custom, null, JoinText(LookupString(136540), LookupString(142188)), false, ImportMode.Standard, rebuild);
                return;
            }
            PixelScopeParameterProfile profile;
            if (kind == ItemKind.Default && profiles.TryLoadCurrentProfile(out profile) && GetApplicableSections(profile).Count > 0)
            {
                ApplyToDocument(profile, null, LoadMode.Default, profiles.CurrentProfilePath(), profile.name, false, ImportMode.Standard, rebuild);
                return;
            }
            PixelScopeParameterProfile extracted = (PixelScopeParameterProfile)ProfileMapper.ExtractProfile(document);
            if (extracted != null)
            {
                ApplyToDocument(extracted, null, LoadMode.Document, null, extracted.name, false, ImportMode.Standard, rebuild);
            }
        }

        private void OnRefreshTick(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// While the editor reports a selection, the commit is postponed by restarting the
        /// countdown, so it only happens once that selection is gone.
        /// </summary>
        private void OnSaveTick(object sender, EventArgs e)
        {
            if (editor != null && editor.HasSelection())
            {
                saveTimer.Stop();
                saveTimer.Start();
                return;
            }
            CommitPendingChanges(true);
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Runs every 750 ms, on clipboard changes and after most actions. Every button needs a
        /// live document. Paste also needs the clipboard to yield a profile with at least one
        /// applicable non-raw section, and the combo box needs at least one item.
        /// </summary>
        private void UpdateButtons()
        {
            bool enabled = document != null && !document.IsDisposed;
            openButton.Enabled = enabled;
            saveButton.Enabled = enabled;
            menuButton.Enabled = enabled;
            copyButton.Enabled = enabled;
            PixelScopeParameterProfile clipboardProfile;
            string error;
            pasteButton.Enabled = enabled && ProfileClipboard.TryPasteProfile(out clipboardProfile, out error) && GetApplicableSections(clipboardProfile).Count > 0;
            comboBox.Enabled = enabled && comboBox.Items.Count > 0;
        }

        /// <summary>
        /// Returns null when there is no live document, and every caller treats null as cancel. An
        /// explicit section name wins without any check. Otherwise the result is all supported
        /// sections, or the user's checklist choice when choose is set.
        /// </summary>
        private IEnumerable<string> SelectSupportedSections(bool choose, string section)
        {
            if (document == null || document.IsDisposed)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(section))
            {
                return new string[] { section };
            }
            HashSet<string> sections = ProfileMapper.GetSupportedSections(document);
            if (!choose)
            {
                return sections;
            }
            return ChooseSections(sections, JoinText(LookupString(142198), LookupString(142248)));
        }

        /// <summary>
        /// Same as SelectSupportedSections but without raw sections. An explicit raw section name
        /// yields null, so a copy request for it does nothing.
        /// </summary>
        private IEnumerable<string> SelectNonRawSections(bool choose, string section)
        {
            if (document == null || document.IsDisposed)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(section))
            {
                if (!IsRawSection(section))
                {
                    return new string[] { section };
                }
                return null;
            }
            HashSet<string> sections = ProfileMapper.GetNonRawSections(document);
            if (!choose)
            {
                return sections;
            }
            return ChooseSections(sections, JoinText(LookupString(142198), LookupString(142248)));
        }

        /// <summary>
        /// Returns the profile's included sections that the current document supports, in the
        /// profile's order. A null profile or list gives an empty list.
        /// </summary>
        private IList<string> GetSupportedIncludedSections(PixelScopeParameterProfile profile)
        {
            List<string> result = new List<string>();
            if (profile == null || profile.includedSections == null)
            {
                return result;
            }
            HashSet<string> supported = ProfileMapper.GetSupportedSections(document);
            for (int i = 0; i < profile.includedSections.Length; i++)
            {
                if (supported.Contains(profile.includedSections[i]))
                {
                    result.Add(profile.includedSections[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Narrows the supported included sections to the non-raw ones. A count of zero here
        /// disables Paste and makes ApplyItem skip the default profile.
        /// </summary>
        private IList<string> GetApplicableSections(PixelScopeParameterProfile profile)
        {
            List<string> result = new List<string>();
            IList<string> sections = GetSupportedIncludedSections(profile);
            for (int i = 0; i < sections.Count; i++)
            {
                if (!IsRawSection(sections[i]))
                {
                    result.Add(sections[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// The two section names counted as raw are the same looked-up names CanApplyDecodeSettings
        /// tests: the first while the document IsSelected, the second while it IsEngaged. The
        /// ordinal comparison makes them case-sensitive.
        /// </summary>
        private static bool IsRawSection(string section)
        {
            return string.Equals(section, LookupString(128196), StringComparison.Ordinal) || string.Equals(section, LookupString(128234), StringComparison.Ordinal);
        }

        /// <summary>
        /// Only sections named in MessageLookup.ExactNames are offered. If none remain, an error is
        /// shown and null is returned as for a cancel. OK returns the checked values, and any other
        /// result returns null.
        /// </summary>
        private IEnumerable<string> ChooseSections(IEnumerable<string> sections, string title)
        {
            List<string> known = FilterKnownSections(sections);
            if (known.Count == 0)
            {
                ShowError(JoinText(LookupString(142262), LookupString(142348)));
                return null;
            }
            using (CheckListDialog dialog = new CheckListDialog(title, known))
            {
                return dialog.ShowDialog(FindForm()) == DialogResult.OK ? dialog.GetCheckedValues() : null;
            }
        }

        /// <summary>
        /// A null list means the selection was cancelled. Any exception while building or copying
        /// is shown as an error. UpdateButtons runs right away so Paste reflects the new clipboard
        /// content.
        /// </summary>
        private void CopySections(IEnumerable<string> sections)
        {
            if (sections == null)
            {
                return;
            }
            try
            {
                PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, sections, JoinText(LookupString(142372), LookupString(142410)));
                ProfileClipboard.CopyProfileToClipboard(profile);
                UpdateButtons();
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        private void PasteSections(IEnumerable<string> sections)
        {
            PixelScopeParameterProfile profile;
            string error;
            if (!ProfileClipboard.TryGetProfileFromClipboard(out profile, out error))
            {
                ShowError(error);
                return;
            }
            ApplyPastedProfile(profile, sections);
        }

        /// <summary>
        /// Saves a named profile. The suggested name is the page caption when the page is already
        /// Named, otherwise a fixed text. Pending edits are flushed before the prompt so the saved
        /// values include them. Only a profile covering every supported section marks the document
        /// as Named with the saved path. A partial save leaves the document's mode as it was.
        /// </summary>
        private void SaveNamedProfile(IEnumerable<string> sections)
        {
            if (sections == null)
            {
                return;
            }
            PageLoader page = document == null || document.IsDisposed ? null : document.previewLayer;
            string suggested = page != null && page.GetMode() == LoadMode.Named && !string.IsNullOrWhiteSpace(page.GetCaption())
                ? page.GetCaption()
                : JoinText(LookupString(142424), LookupString(142450));
            FlushPendingChanges(false);
            string name = PromptProfileName(suggested, GetSavedProfileNames());
            if (name == null)
            {
                return;
            }
            try
            {
                // The profile is built before the overwrite prompt, so a build error shows even if
                // the user would have declined.
                PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, sections, name);
                if (!ConfirmOverwrite(name))
                {
                    return;
                }
                string path = profiles.SaveProfile(profile, name);
                if (CoversAllSections(profile))
                {
                    ProfileFields.ApplyProfile(document, LoadMode.Named, path, name);
                }
                RebuildItems(null);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Saves every supported section as the default profile, after flushing pending edits. A
        /// document with no supported sections shows an error. An existing default file needs a Yes
        /// before it is replaced. The document is then recorded as loaded from the default path in
        /// Default mode.
        /// </summary>
        private void SaveDefaultProfile()
        {
            if (document == null || document.IsDisposed)
            {
                return;
            }
            FlushPendingChanges(false);
            HashSet<string> sections = ProfileMapper.GetSupportedSections(document);
            if (sections.Count == 0)
            {
                ShowError(JoinText(LookupString(142460), LookupString(142544)));
                return;
            }
            if (File.Exists(profiles.CurrentProfilePath())
                && MessageDialogs.ShowMessage(JoinText(LookupString(142574), LookupString(142730)), JoinText(LookupString(142792), LookupString(142826)), MessageBoxButtons.YesNo, MessageBoxIcon.Question, true) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, sections, JoinText(LookupString(142792), LookupString(142826)));
                profiles.GetProfileFileName(profile);
                ProfileFields.ApplyProfile(document, LoadMode.Default, profiles.CurrentProfilePath(), profile.name);
                RebuildItems(null);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Needs an existing default and a Yes answer. After the manager deletes the default, a
        /// document that was showing it in Default mode has its profile stored again through
        /// ProfileFields. The list is then rebuilt so the selection follows the new mode.
        /// </summary>
        private void ClearDefaultProfile()
        {
            if (!profiles.HasCurrentProfile())
            {
                return;
            }
            if (MessageDialogs.ShowMessage(JoinText(LookupString(142838), LookupString(143014)), JoinText(LookupString(142792), LookupString(142826)), MessageBoxButtons.YesNo, MessageBoxIcon.Question, true) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                profiles.DeleteCurrentProfile();
                if (document != null && !document.IsDisposed && document.previewLayer.GetMode() == LoadMode.Default)
                {
                    ProfileFields.SaveProfile(document);
                }
                RebuildItems(null);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Acts only on a saved entry that profiles.IsCurrentProfile accepts, the same test that
        /// enables the Delete menu item. After confirmation, wasActive records whether the document
        /// shows this entry as a Named profile. In that case the document's profile is re-saved
        /// through ProfileFields before the list is rebuilt.
        /// </summary>
        private void DeleteSavedProfile()
        {
            ProfileNameFormatter entry = comboBox.SelectedItem as ProfileNameFormatter;
            if (entry == null || !profiles.IsCurrentProfile(entry.Label))
            {
                return;
            }
            // The message text is a format string whose placeholder receives the entry's display
            // name.
            if (MessageDialogs.ShowMessage(string.Format(JoinText(LookupString(143092), LookupString(143204)), entry.ToString()), JoinText(LookupString(143256), LookupString(143288)), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, true) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                bool wasActive = document != null && !document.IsDisposed
                    && document.previewLayer.GetMode() == LoadMode.Named
                    && ProfilesEqual(document.previewLayer.GetTitle(), entry.Label);
                profiles.SetCurrentProfile(entry.Label);
                if (wasActive)
                {
                    ProfileFields.SaveProfile(document);
                }
                RebuildItems(null);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Enables Apply With Decode. The profile comes from the selected saved entry, or from the
        /// current default file when the Default item is selected. A selected document needs the
        /// first raw section in the profile. Otherwise an engaged document needs the second. With
        /// neither state, or no profile, it returns false.
        /// </summary>
        private bool CanApplyDecodeSettings(ProfileNameFormatter entry)
        {
            if (document == null || document.IsDisposed)
            {
                return false;
            }
            PixelScopeParameterProfile profile = entry == null ? null : entry.Profile;
            ProfileItem item = comboBox.SelectedItem as ProfileItem;
            if (item != null && item.Kind == ItemKind.Default)
            {
                profiles.TryLoadCurrentProfile(out profile);
            }
            if (profile == null)
            {
                return false;
            }
            if (document.IsSelected() && ProfileMapper.HasIncludedSection(profile, LookupString(128196)))
            {
                return true;
            }
            if (!document.IsEngaged())
            {
                return false;
            }
            return ProfileMapper.HasIncludedSection(profile, LookupString(128234));
        }

        /// <summary>
        /// Applies the selected profile with ImportMode.WithDecode after the user confirms the
        /// differences. A saved entry is applied as Named, using its Label as the path. The Default
        /// item is applied from the current profile path. Any other selection, or a default that
        /// fails to load, does nothing.
        /// </summary>
        private void ApplyWithDecodeSettings()
        {
            if (document == null || document.IsDisposed)
            {
                return;
            }
            PixelScopeParameterProfile profile = null;
            LoadMode mode;
            string path;
            string name;
            ProfileNameFormatter entry = comboBox.SelectedItem as ProfileNameFormatter;
            if (entry != null)
            {
                profile = entry.Profile;
                mode = LoadMode.Named;
                path = entry.Label;
                name = entry.ToString();
            }
            else
            {
                ProfileItem item = comboBox.SelectedItem as ProfileItem;
                if (item == null || item.Kind != ItemKind.Default || !profiles.TryLoadCurrentProfile(out profile))
                {
                    return;
                }
                mode = LoadMode.Default;
                path = profiles.CurrentProfilePath();
                name = profile.name;
            }
            if (!ConfirmDecodeSettings(profile))
            {
                return;
            }
            ApplyToDocument(profile, null, mode, path, name, false, ImportMode.WithDecode, true);
        }

        /// <summary>
        /// Builds one line per differing decode value: raw values when the document IsSelected and
        /// the profile has rawDecode, otherwise YUV values when it IsEngaged and has yuvDecode.
        /// With no differences a different explanation is shown. Only a Yes answer returns true.
        /// </summary>
        private bool ConfirmDecodeSettings(PixelScopeParameterProfile profile)
        {
            StringBuilder differences = new StringBuilder();
            if (document.IsSelected() && profile.rawDecode != null)
            {
                FilterPanel.DecodeRequest options = document.Options;
                AppendDifference(differences, JoinText(LookupString(143300), LookupString(143314)), options.RawHeight, profile.rawDecode.width);
                AppendDifference(differences, JoinText(LookupString(143322), LookupString(143338)), options.TopMargin, profile.rawDecode.height);
                AppendDifference(differences, JoinText(LookupString(143346), LookupString(143368)), options.RawWidth, profile.rawDecode.bitDepth);
                AppendDifference(differences, JoinText(LookupString(143376), LookupString(143406)), options.ColorCount, profile.rawDecode.bayerPattern);
                AppendDifference(differences, JoinText(LookupString(143426), LookupString(143450)), options.BlackLevel, profile.rawDecode.byteOrder);
                AppendDifference(differences, JoinText(LookupString(143460), LookupString(143492)), options.Pattern.ToString(), profile.rawDecode.storageFormat);
                AppendDifference(differences, JoinText(LookupString(143504), LookupString(143534)), options.CropX, profile.rawDecode.headerOffset);
            }
            else if (document.IsEngaged() && profile.yuvDecode != null)
            {
                AnimatedImagePanel.DeviceState metrics = document.Metrics;
                AppendDifference(differences, JoinText(LookupString(143300), LookupString(143314)), metrics.Width, profile.yuvDecode.width);
                AppendDifference(differences, JoinText(LookupString(143322), LookupString(143338)), metrics.Height, profile.yuvDecode.height);
                AppendDifference(differences, JoinText(LookupString(143548), LookupString(143572)), metrics.Format, profile.yuvDecode.format);
            }
            string details = differences.Length == 0
                ? JoinText(LookupString(143664), LookupString(143752))
                : JoinText(LookupString(143588), LookupString(143642)) + differences.ToString();
            string message = JoinText(LookupString(143778), LookupString(143982)) + details;
            return MessageDialogs.ShowMessage(message, JoinText(LookupString(144050), LookupString(144092)), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, true) == DialogResult.Yes;
        }

        /// <summary>
        /// Both values are compared as text, with null treated as empty and case ignored. Example:
        /// current 1920 and stored "1920" add nothing, while 1920 against 1080 appends one line
        /// with the label, the current value and the stored value.
        /// </summary>
        private static void AppendDifference(StringBuilder builder, string label, object current, object stored)
        {
            string currentText = current == null ? string.Empty : current.ToString();
            string storedText = stored == null ? string.Empty : stored.ToString();
            if (string.Equals(currentText, storedText, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            builder.Append(label).Append(LookupString(123126)).Append(currentText).Append(LookupString(144104)).Append(storedText).AppendLine();
        }

        /// <summary>
        /// Prompts only when a saved profile's display name equals the new name under
        /// current-culture, case-insensitive rules. With no match it returns true without asking.
        /// </summary>
        private bool ConfirmOverwrite(string name)
        {
            IList<ProfileNameFormatter> saved = profiles.GetSavedProfiles();
            for (int i = 0; i < saved.Count; i++)
            {
                if (string.Equals(saved[i].ToString(), name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return MessageDialogs.ShowMessage(JoinText(LookupString(144118), LookupString(144226)), JoinText(LookupString(144256), LookupString(139900)), MessageBoxButtons.YesNo, MessageBoxIcon.Question, true) == DialogResult.Yes;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads a profile file and applies it as Named with the file path. A requested section
        /// must be in the file, or an error is shown. When a single section or a user-picked subset
        /// is applied, asCustom is set, so the document is stored as Custom rather than pointing at
        /// the file. Load errors are shown.
        /// </summary>
        private void OpenProfileFile(bool choose, string section)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = JoinText(LookupString(144296), LookupString(144344));
                dialog.Filter = JoinText(LookupString(144360), LookupString(144504));
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    PixelScopeParameterProfile profile = (PixelScopeParameterProfile)ProfileSerializer.LoadProfile(dialog.FileName);
                    IEnumerable<string> sections = null;
                    if (!string.IsNullOrEmpty(section))
                    {
                        if (!ProfileMapper.HasIncludedSection(profile, section))
                        {
                            ShowError(JoinText(LookupString(144618), LookupString(144740)));
                            return;
                        }
                        sections = new string[] { section };
                    }
                    else if (choose)
                    {
                        sections = ChooseSections(GetApplicableSections(profile), JoinText(LookupString(144768), LookupString(144814)));
                        if (sections == null)
                        {
                            return;
                        }
                    }
                    // The non-short-circuit | is harmless here because both operands are plain
                    // bools.
                    bool asCustom = !string.IsNullOrEmpty(section) | choose;
                    ApplyToDocument(profile, sections, LoadMode.Named, dialog.FileName, profile.name, asCustom, ImportMode.Standard, true);
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// The sections are chosen before the file dialog, so cancelling the checklist skips the
        /// dialog. The profile's name is taken from the chosen file name without its extension.
        /// </summary>
        private void ExportProfile()
        {
            IEnumerable<string> sections = SelectSupportedSections(IsControlDown(), null);
            if (sections == null)
            {
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = JoinText(LookupString(144828), LookupString(144880));
                dialog.Filter = JoinText(LookupString(144896), LookupString(144988));
                dialog.DefaultExt = LookupString(145054);
                dialog.AddExtension = true;
                dialog.FileName = LookupString(145066);
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    string name = Path.GetFileNameWithoutExtension(dialog.FileName);
                    PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, sections, name);
                    ProfileSerializer.SaveProfile(dialog.FileName, profile);
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies a profile file into the saved list without applying it to the document. Its name
        /// is the profile's own, or the file name if that is blank, and the usual overwrite prompt
        /// applies.
        /// </summary>
        private void ImportProfile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = JoinText(LookupString(145114), LookupString(145166));
                dialog.Filter = JoinText(LookupString(144896), LookupString(144988));
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    PixelScopeParameterProfile profile = (PixelScopeParameterProfile)ProfileSerializer.LoadProfile(dialog.FileName);
                    string name = string.IsNullOrWhiteSpace(profile.name) ? Path.GetFileNameWithoutExtension(dialog.FileName) : profile.name;
                    if (!ConfirmOverwrite(name))
                    {
                        return;
                    }
                    profiles.SaveProfile(profile, name);
                    RebuildItems(null);
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Re-reads one section from the document itself and applies it the same way as a paste,
        /// which records the document as Custom. A null read does nothing.
        /// </summary>
        private void ApplyDocumentSection(string section)
        {
            PixelScopeParameterProfile profile = (PixelScopeParameterProfile)ProfileMapper.ReadProfileSection(document, section);
            if (profile != null)
            {
                ApplyPastedProfile(profile, new string[] { section });
            }
        }

        /// <summary>
        /// Pasted or partial profiles are always recorded as Custom, with the Custom display text
        /// and no path.
        /// </summary>
        private bool ApplyPastedProfile(PixelScopeParameterProfile profile, IEnumerable<string> sections)
        {
            return ApplyToDocument(profile, sections, LoadMode.Custom, null, JoinText(LookupString(136540), LookupString(142188)), true, ImportMode.Standard, true);
        }

        /// <summary>
        /// The single path by which profiles reach the document. Pending edits are flushed first.
        /// TryApply then runs with applying set, so its editor events are not taken as edits. On
        /// failure the error is shown and the combo box is resynced. On success the document is
        /// marked either Custom, by saving its profile, or with mode, path and name. Passing
        /// rebuild false only reselects, leaving the list intact for the deferred worker.
        /// </summary>
        private bool ApplyToDocument(PixelScopeParameterProfile profile, IEnumerable<string> sections, LoadMode mode, string path, string name, bool asCustom, ImportMode importMode, bool rebuild = true)
        {
            if (editor == null)
            {
                return false;
            }
            // This must run before applying is set, because CommitPendingChanges and
            // SelectCustomItem rely on normal state.
            FlushPendingChanges(false);
            applying = true;
            try
            {
                string error;
                if (!editor.TryApply(profile, sections, importMode, out error))
                {
                    ShowError(error);
                    if (rebuild)
                    {
                        RebuildItems(null);
                    }
                    else
                    {
                        SelectMatchingItem();
                    }
                    return false;
                }
                try
                {
                    if (asCustom)
                    {
                        ProfileFields.SaveProfile(document);
                    }
                    else
                    {
                        ProfileFields.ApplyProfile(document, mode, path, name);
                    }
                }
                catch
                {
                    document.previewLayer.SetIsBusy(true);
                    document.previewLayer.SetMode(asCustom ? LoadMode.Custom : mode);
                }
                if (rebuild)
                {
                    RebuildItems(null);
                }
                else
                {
                    SelectMatchingItem();
                }
                return true;
            }
            finally
            {
                applying = false;
            }
        }

        /// <summary>
        /// Selects the first entry that matches the page mode: a fixed item by kind, or a saved
        /// entry whose Label is the same path as the page title when Named. With no match, or no
        /// live document, the selection is left unchanged, though the description and buttons still
        /// refresh.
        /// </summary>
        private void SelectMatchingItem()
        {
            if (comboBox == null)
            {
                return;
            }
            PageLoader page = document == null || document.IsDisposed ? null : document.previewLayer;
            int selectedIndex = -1;
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                ProfileItem item = comboBox.Items[i] as ProfileItem;
                if (item != null && page != null)
                {
                    bool matches = (item.Kind == ItemKind.Document && page.GetMode() == LoadMode.Document)
                        || (item.Kind == ItemKind.Default && page.GetMode() == LoadMode.Default)
                        || (item.Kind == ItemKind.Custom && page.GetMode() == LoadMode.Custom);
                    if (matches)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
                ProfileNameFormatter entry = comboBox.Items[i] as ProfileNameFormatter;
                if (entry != null && page != null && page.GetMode() == LoadMode.Named && ProfilesEqual(entry.Label, page.GetTitle()))
                {
                    selectedIndex = i;
                    break;
                }
            }
            updatingItems = true;
            try
            {
                if (selectedIndex >= 0)
                {
                    comboBox.SelectedIndex = selectedIndex;
                }
                UpdateSelectionDescription();
            }
            finally
            {
                updatingItems = false;
            }
            UpdateButtons();
        }

        /// <summary>
        /// Rebuilds the list as Document, Default, an optional Custom (when the page stores a
        /// profile or is in Custom mode) and then the saved profiles. The selection starts on
        /// Document and moves to the matching saved entry, the Default or Custom item, or a Named
        /// page's file. The selection parameter is not read.
        /// </summary>
        private void RebuildItems(string selection)
        {
            updatingItems = true;
            try
            {
                // BeginUpdate pairs with EndUpdate in the finally block, so the combo box repaints
                // even if a step throws.
                comboBox.BeginUpdate();
                comboBox.Items.Clear();
                int documentIndex = comboBox.Items.Add(new ProfileItem(ItemKind.Document));
                int defaultIndex = comboBox.Items.Add(new ProfileItem(ItemKind.Default));
                int customIndex = -1;
                PageLoader page = document == null || document.IsDisposed ? null : document.previewLayer;
                if (page != null && (page.HasProfile() || page.GetMode() == LoadMode.Custom))
                {
                    customIndex = comboBox.Items.Add(new ProfileItem(ItemKind.Custom));
                }
                IList<ProfileNameFormatter> saved = profiles.GetSavedProfiles();
                int selectedIndex = documentIndex;
                bool found = false;
                for (int i = 0; i < saved.Count; i++)
                {
                    int index = comboBox.Items.Add(saved[i]);
                    if (page != null && page.GetMode() == LoadMode.Named && ProfilesEqual(saved[i].Label, page.GetTitle()))
                    {
                        selectedIndex = index;
                        found = true;
                    }
                }
                if (page != null)
                {
                    if (page.GetMode() == LoadMode.Default)
                    {
                        selectedIndex = defaultIndex;
                    }
                    else if (page.GetMode() == LoadMode.Custom && customIndex >= 0)
                    {
                        selectedIndex = customIndex;
                    }
                    else if (page.GetMode() == LoadMode.Named && !found)
                    {
                        ProfileNameFormatter entry = CreateEntry(page.GetTitle());
                        if (entry != null)
                        {
                            selectedIndex = comboBox.Items.Add(entry);
                        }
                        else
                        {
                            try
                            {
                                ProfileFields.SaveProfile(document);
                                if (customIndex < 0)
                                {
                                    customIndex = comboBox.Items.Add(new ProfileItem(ItemKind.Custom));
                                }
                                selectedIndex = customIndex;
                            }
                            catch
                            {
                                selectedIndex = documentIndex;
                            }
                        }
                    }
                }
                comboBox.SelectedIndex = selectedIndex;
                UpdateSelectionDescription();
            }
            finally
            {
                comboBox.EndUpdate();
                updatingItems = false;
            }
            UpdateButtons();
        }

        /// <summary>
        /// True only when the number of included sections equals the number of supported sections
        /// and each included one is supported. SaveNamedProfile uses it to decide whether the saved
        /// file fully describes the document.
        /// </summary>
        private bool CoversAllSections(PixelScopeParameterProfile profile)
        {
            HashSet<string> supported = ProfileMapper.GetSupportedSections(document);
            if (profile == null || profile.includedSections == null)
            {
                return false;
            }
            if (profile.includedSections.Length != supported.Count)
            {
                return false;
            }
            for (int i = 0; i < profile.includedSections.Length; i++)
            {
                if (!supported.Contains(profile.includedSections[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares two paths after GetFullPath, ignoring case, so relative and absolute spellings
        /// of one file match. If normalising throws, for example on invalid path characters, the
        /// raw strings are compared instead. An empty value never matches anything.
        /// </summary>
        private static bool ProfilesEqual(string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            {
                return false;
            }
            try
            {
                return string.Equals(Path.GetFullPath(first), Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Returns null for an empty path or any load failure, so callers can fall back without
        /// catching.
        /// </summary>
        private static ProfileNameFormatter CreateEntry(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                ProfileNameFormatter entry = new ProfileNameFormatter();
                entry.Label = path;
                entry.Profile = (PixelScopeParameterProfile)ProfileSerializer.LoadProfile(path);
                return entry;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps only names found in MessageLookup.ExactNames, in that order, regardless of the
        /// input order. A null input yields an empty list.
        /// </summary>
        private static List<string> FilterKnownSections(IEnumerable<string> sections)
        {
            HashSet<string> available = sections == null
                ? new HashSet<string>(StringComparer.Ordinal)
                : new HashSet<string>(sections, StringComparer.Ordinal);
            List<string> result = new List<string>();
            foreach (string name in MessageLookup.ExactNames)
            {
                if (available.Contains(name))
                {
                    result.Add(name);
                }
            }
            return result;
        }

        private static bool IsControlDown()
        {
            // Reads the live modifier state, so it reflects Ctrl at the moment the click is
            // handled.
            return (Control.ModifierKeys & Keys.Control) == Keys.Control;
        }

        /// <summary>
        /// Builds the name suggestions for the prompt. Names are trimmed, blank ones dropped, and
        /// duplicates removed ignoring case, keeping the first spelling. Example: "Night " and
        /// "night" give just "Night".
        /// </summary>
        private IList<string> GetSavedProfileNames()
        {
            List<string> names = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            IList<ProfileNameFormatter> saved = profiles.GetSavedProfiles();
            for (int i = 0; i < saved.Count; i++)
            {
                string name = saved[i] == null ? null : saved[i].ToString();
                if (!string.IsNullOrWhiteSpace(name) && seen.Add(name.Trim()))
                {
                    names.Add(name.Trim());
                }
            }
            return names;
        }

        /// <summary>
        /// Returns the entered text, or null on cancel, which SaveNamedProfile treats as abort.
        /// </summary>
        private string PromptProfileName(string suggested, IList<string> names)
        {
            using (TextEntryDialog dialog = new TextEntryDialog(suggested, names))
            {
                return dialog.ShowDialog(FindForm()) == DialogResult.OK ? dialog.EnteredText() : null;
            }
        }

        /// <summary>
        /// An empty or null message is replaced by a fixed text, so the dialog never appears blank.
        /// </summary>
        private static void ShowError(string message)
        {
            MessageDialogs.ShowMessage(string.IsNullOrEmpty(message) ? JoinText(LookupString(145182), LookupString(145228)) : message, JoinText(LookupString(144256), LookupString(139900)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
        }

        private void OnSaveNamedClick(object sender, EventArgs e)
        {
            SaveNamedProfile(SelectSupportedSections(IsControlDown(), null));
        }

        private void OnSaveDefaultClick(object sender, EventArgs e)
        {
            SaveDefaultProfile();
        }

        private void OnClearDefaultClick(object sender, EventArgs e)
        {
            ClearDefaultProfile();
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            ExportProfile();
        }

        private void OnImportClick(object sender, EventArgs e)
        {
            ImportProfile();
        }

        /// <summary>
        /// Clear Default is enabled only while a default profile exists. Save and export are always
        /// enabled.
        /// </summary>
        private void OnProfileMenuOpening(object sender, CancelEventArgs e)
        {
            clearDefaultMenuItem.Enabled = profiles.HasCurrentProfile();
        }

        private void OnApplyWithDecodeClick(object sender, EventArgs e)
        {
            ApplyWithDecodeSettings();
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            DeleteSavedProfile();
        }

        /// <summary>
        /// Both actions are decided per selection. Delete needs a saved entry accepted by
        /// IsCurrentProfile. Apply With Decode follows CanApplyDecodeSettings, which also accepts
        /// the Default item.
        /// </summary>
        private void OnItemMenuOpening(object sender, CancelEventArgs e)
        {
            ProfileNameFormatter entry = comboBox.SelectedItem as ProfileNameFormatter;
            applyWithDecodeMenuItem.Enabled = CanApplyDecodeSettings(entry);
            deleteMenuItem.Enabled = entry != null && profiles.IsCurrentProfile(entry.Label);
        }

        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void RegisterInstance(object instance);

        /// <summary>
        /// Every constructor in this file calls this before doing anything else.
        /// </summary>
        internal static void InitializeLibrary()
        {
            Bootstrapper.Initialize();
        }

        /// <summary>
        /// Looks up display and section text by numeric id. The same id always gives the same text,
        /// which is why IsRawSection can compare against it.
        /// </summary>
        internal static string LookupString(int id)
        {
            return ResourceStrings.Lookup(id);
        }

        /// <summary>
        /// Returns whatever CultureHelper.SelectByLocale picks from the two values. Every
        /// user-visible text here goes through it.
        /// </summary>
        internal static string JoinText(object first, object second)
        {
            return CultureHelper.SelectByLocale(first, second);
        }

        private sealed partial class ProfileItem
        {
            /// <summary>
            /// A fixed combo entry (Document, Default or Custom). Its ToString supplies the
            /// displayed text, and any kind other than Default or Custom shows the Document text.
            /// </summary>
            public ProfileItem(ItemKind kind)
            {
                InitializeLibrary();
                RegisterInstance(this);
                Kind = kind;
            }

            public ItemKind Kind { get; private set; }

            public override string ToString()
            {
                if (Kind == ItemKind.Default)
                {
                    return JoinText(LookupString(136506), LookupString(142826));
                }
                if (Kind == ItemKind.Custom)
                {
                    return JoinText(LookupString(136540), LookupString(142188));
                }
                return JoinText(LookupString(156326), LookupString(3066));
            }
        }

        private sealed partial class RefreshWorker
        {
            /// <summary>
            /// A snapshot taken when the user commits a selection, so the posted call can tell
            /// whether it is still relevant.
            /// </summary>
            public ProfileEditor owner;
            public ImageDockContent selectedDocument;
            public int generation;
            public object selectedItem;

            public RefreshWorker()
            {
                InitializeLibrary();
                RegisterInstance(this);
            }

            /// <summary>
            /// Runs the deferred selection. It stops if the control or the snapshot's document is
            /// disposed, or if the document or generation moved on. A fixed item goes through
            /// ApplyItem. A saved entry with a loaded profile is applied as Named with its Label as
            /// the path. Both pass rebuild false, so only the selection is resynced.
            /// </summary>
            internal void InvokeRefresh()
            {
                if (owner.IsDisposed || selectedDocument == null || selectedDocument.IsDisposed)
                {
                    return;
                }
                if (selectedDocument != owner.document || generation != owner.generation)
                {
                    return;
                }
                // Repaints the combo box before the possibly slow apply, so the new choice is
                // visible while it runs.
                owner.comboBox.Refresh();
                ProfileItem item = selectedItem as ProfileItem;
                if (item != null)
                {
                    owner.ApplyItem(item.Kind, false);
                    return;
                }
                ProfileNameFormatter entry = selectedItem as ProfileNameFormatter;
                if (entry == null || entry.Profile == null)
                {
                    return;
                }
                owner.ApplyToDocument(entry.Profile, null, LoadMode.Named, entry.Label, entry.ToString(), false, ImportMode.Standard, false);
            }
        }
    }
}

using System;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using App.Sidebar;
using bs;
using bu;
using bw;
using Controls;
using CurveControls;
using dn;
using Globalization2;
using LoadEvents;
using Localization2;
using Palette;
using Resources2;
using Widgets2;

namespace App.Editing
{
    /// <summary>
    /// The panel's construction: its sections and controls, their handlers and its timers; and the
    /// events the profile strip listens to.
    /// </summary>
    public partial class EditorPanel : UserControl
    {
        /// <summary>
        /// dataChanged carries deferred edits and sizeChanged carries immediate ones.
        /// RaiseSelectionChanged picks between them by its flag.
        /// </summary>
        private EventHandler dataChanged;
        private EventHandler sizeChanged;
        /// <summary>
        /// Section commands from the section menus. RaiseItemEvent raises this with the section
        /// name.
        /// </summary>
        private EventHandler<LoadEventArgs> selectionChanged;

        /// <summary>
        /// Builds every section in display order. The fields assigned here are the controls that
        /// the handlers in this panel read and write.
        /// </summary>
        public EditorPanel()
        {
            ResetCache();
            // Standard WinForms double buffering. With AllPaintingInWmPaint the background erase
            // is skipped, so many nested controls repaint without flicker.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = ThemeColors.Gray48;
            Dock = DockStyle.Fill;

            // These are WinForms timers, so their ticks run on the UI thread, the same thread as
            // the handlers that stop and restart them.
            ItemBt = CreateTimer(16, OnReset);
            ItemBu = CreateTimer(16, OnScaleChanged);
            ItemBv = CreateTimer(16, OnTick);
            ItemBw = CreateTimer(16, OnBitrateChanged);
            // This 16 ms interval is only the initial one. HandleRefresh and HandleSave replace it
            // with GetRowHeight() each time they restart ItemBx.
            ItemBx = CreateTimer(16, UpdateState);
            ItemBy = CreateTimer(16, OnRefreshRequested);
            AutoRefreshTimer = CreateTimer(200, OnChildChanged);
            RefreshTimer = CreateTimer(16, OnRefreshTimerTick);
            SplitterControl = CreateTimer(15, OnScrollTick);

            bd.DataBindingSource host = new bd.DataBindingSource();
            SetDock(host, DockStyle.Fill);
            SetAutoScroll(host, true);
            // The scroll host is kept in a field and added to Controls before any section is
            // created.
            scrollHost = host;
            Controls.Add(host);

            RootNode = AddSection(128196);
            StatusLabel = new App.Controls2.LabeledNumericField(Label(143300, 143314), 1m, 65536m, 1280m, 720m);
            SetNodeKeyValue(StatusLabel, Label(143300, 143314), Label(143322, 143338));
            AttachNgChanged(StatusLabel, new EventHandler(OnValueChanged));
            DetachNgChanged(StatusLabel, new EventHandler(OnDataChanged));
            AttachNgSelected(StatusLabel, new EventHandler(HandleLoaded));
            DetachNgSelected(StatusLabel, new EventHandler(HandleChanged2));
            HintText = AddChoice(RootNode, Label(143346, 143368), new string[] { "8", "10", "12", "14", "16", "18", "20", "22", "24" }, OnValueChanged);
            ValueText = AddChoice(RootNode, Label(143376, 143406), new string[] { "0", "1", "2", "3", "4" }, OnValueChanged);
            TooltipText = AddChoice(RootNode, Label(143426, 143450), new string[] { "0", "1" }, OnValueChanged);
            NoteText = AddChoice(RootNode, Label(143460, 143492), new string[] { GetPatternName(ImageFilters2.FilterPanel.BayerPattern.Rggb), GetPatternName(ImageFilters2.FilterPanel.BayerPattern.Grbg), GetPatternName(ImageFilters2.FilterPanel.BayerPattern.Gbrg) }, OnValueChanged);
            AddNodeControl(RootNode, StatusLabel);
            SummaryText = new App.Controls5.LabeledNumericInput(Label(143504, 143534), 0m, int.MaxValue, 0m, 1m, 0);
            AttachLabelClick(SummaryText, new EventHandler(OnStatusRefresh));
            ((App.Controls5.LabeledNumericInput)SummaryText).AddEnter(new EventHandler(OnValidating));
            AddNodeControl(RootNode, SummaryText);
            BufferA = AddToggle(RootNode, true, OnRefresh);
            BufferB = new App.Controls5.LabeledNumericInput(string.Empty, 1m, int.MaxValue, 1m, 1m, 0);
            AttachLabelClick(BufferB, new EventHandler(OnValueChanged));
            AddNodeControl(RootNode, BufferB);
            BufferC = new App.Controls5.LabeledNumericInput(string.Empty, 1m, 300m, 30m, 1m, 0);
            AttachLabelClick(BufferC, new EventHandler(OnValueChanged));
            AddNodeControl(RootNode, BufferC);

            ImageNode = AddSection(128314);
            ItemA = AddSpinner(ImageNode, 0m, 65535m, 0m, 1m, 0, OnLayoutRefresh);
            ItemB = AddSpinner(ImageNode, 0m, 65535m, 65535m, 1m, 0, OnLayoutRefresh);

            TextNode = AddSection(128344);
            ItemC = AddSpinner(TextNode, 0m, 16m, 1m, 0.01m, 3, OnDetailsChanged);
            ItemD = AddSpinner(TextNode, 0m, 16m, 1m, 0.01m, 3, OnDetailsChanged);
            ItemE = AddSpinner(TextNode, 0m, 16m, 1m, 0.01m, 3, OnDetailsChanged);
            // These two buttons are routed by HandleButtonClick through their OwnerHost tag, not
            // through their text.
            AddButton(TextNode, global::Controls2.CheckToggleButton.OwnerHost.Auto);
            AddButton(TextNode, global::Controls2.CheckToggleButton.OwnerHost.Reset);

            FileNode = AddSection(128272);
            // The items are the enum member names through nameof, so a rename of a RenderMode
            // member changes the list with it.
            ExtraA = AddChoice(FileNode, string.Empty, new string[] { nameof(Rendering4.RenderMode.Normal), nameof(Rendering4.RenderMode.Mosaic), nameof(Rendering4.RenderMode.Grayscale) }, OnFormatChanged);
            ExtraB = AddChoice(FileNode, string.Empty, GetModeNames(), OnSizeChanged2);
            ExtraC = AddSpinner(FileNode, 0m, 100m, 100m, 1m, 0, OnQualityChanged);

            NumberNode = AddSection(128386);
            // Index 0 is the empty string that ApplyAmount and ApplyEntry select by default, and
            // index 1 is a single space. HandleSave branches on which text is chosen.
            ItemG = AddChoice(NumberNode, string.Empty, new string[] { string.Empty, " ", (string)GetResource(130564), (string)GetResource(131276), (string)GetResource(131292) }, HandleSave);
            // The default of 1 matches the amount of 1.0 that HandleSave uses when this spinner is
            // missing.
            ItemH = AddSpinner(NumberNode, 0.1m, 10m, 1m, 0.01m, 2, HandleRefresh);
            ConversionHelper curve = new ConversionHelper(string.Empty);
            AttachGridChanged(curve, new EventHandler(HandleValidate));
            DetachGridChanged(curve, new EventHandler(HandleReset));
            // The curve editor becomes SelectedItem, the target that amounts, titles, presets and
            // ranges are written into.
            SelectedItem = curve;
            AddNodeControl(NumberNode, curve);

            DefaultNode = AddSection(128422);
            // One shared handler serves every spinner in this section, so the handler cannot tell
            // which value changed.
            EventHandler changed = OnViewResized;
            ItemI = AddSpinner(DefaultNode, 0m, 5000m, 100m, 1m, 0, changed);
            ItemJ = AddSpinner(DefaultNode, 0.25m, 5m, 1m, 0.05m, 2, changed);
            ItemK = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemL = AddSpinner(DefaultNode, 0.25m, 5m, 1m, 0.05m, 2, changed);
            ItemM = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemN = AddSpinner(DefaultNode, 1m, 100m, 10m, 1m, 0, changed);
            ItemO = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemP = AddSpinner(DefaultNode, 0m, 200m, 0m, 1m, 0, changed);
            ItemQ = AddSpinner(DefaultNode, 0m, 5m, 0m, 0.1m, 1, changed);
            ItemR = AddStrip(DefaultNode, 4, OnSourceChanged);
            ItemS = AddSpinner(DefaultNode, 0m, 1m, 0.5m, 0.01m, 2, changed);
            ItemT = AddSpinner(DefaultNode, 3m, 7m, 4m, 0.2m, 1, changed);
            ItemU = AddSpinner(DefaultNode, 0m, 1000m, 0m, 1m, 0, changed);
            ItemV = AddSpinner(DefaultNode, 0m, 1000m, 1000m, 1m, 0, changed);
            ItemW = AddStrip(DefaultNode, 4, OnSourceChanged);
            ItemX = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemY = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemZ = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemAa = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemAb = AddSpinner(DefaultNode, 0.1m, 4m, 1m, 0.1m, 1, changed);
            ItemAc = AddSpinner(DefaultNode, 0m, 256m, 0m, 1m, 0, changed);
            ItemAd = AddSpinner(DefaultNode, 0m, 256m, 0m, 1m, 0, changed);
            ItemAe = AddStrip(DefaultNode, 3, OnSourceChanged);
            ItemAf = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemAg = AddSpinner(DefaultNode, 1m, 1024m, 1m, 1m, 0, changed);
            ItemAh = AddSpinner(DefaultNode, 0.1m, 4m, 1m, 0.1m, 1, changed);
            ItemAi = AddSpinner(DefaultNode, 0m, 256m, 0m, 1m, 0, changed);
            ItemAj = AddSpinner(DefaultNode, 0m, 256m, 0m, 1m, 0, changed);
            ItemAk = AddStrip(DefaultNode, 3, OnSourceChanged);
            ItemAl = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemAm = AddSpinner(DefaultNode, 1m, 1024m, 1m, 1m, 0, changed);
            ItemAn = AddSpinner(DefaultNode, 0.1m, 4m, 1m, 0.1m, 1, changed);
            ItemAo = AddSpinner(DefaultNode, 0m, 0.5m, 0m, 0.01m, 2, changed);
            ItemAp = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemAq = AddSpinner(DefaultNode, 0m, 99m, 0m, 1m, 0, changed);
            ItemAr = AddSpinner(DefaultNode, 1m, 100m, 1m, 1m, 0, changed);
            ItemAs = AddSpinner(DefaultNode, 0m, 255m, 0m, 1m, 0, changed);
            ItemAt = AddSpinner(DefaultNode, 1m, 255m, 1m, 1m, 0, changed);
            ItemAu = AddSpinner(DefaultNode, 0m, 2047m, 0m, 1m, 0, changed);
            ItemAv = AddSpinner(DefaultNode, 0m, 255m, 0m, 1m, 0, changed);
            ItemAw = AddSpinner(DefaultNode, 1m, 255m, 1m, 1m, 0, changed);
            ItemAx = AddSpinner(DefaultNode, 0m, 2047m, 0m, 1m, 0, changed);
            ItemAy = AddSpinner(DefaultNode, 0m, 999m, 0m, 1m, 0, changed);
            ItemAz = AddSpinner(DefaultNode, 1m, 1000m, 1m, 1m, 0, changed);
            ItemBa = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemBb = AddSpinner(DefaultNode, 0m, 100m, 0m, 1m, 0, changed);
            ItemBc = AddSpinner(DefaultNode, 0m, 8m, 0m, 1m, 0, changed);
            ItemBd = AddSpinner(DefaultNode, 0m, 2047m, 0m, 1m, 0, changed);
            ItemBe = AddSpinner(DefaultNode, 1m, 2047m, 1m, 1m, 0, changed);
            ItemBf = AddStrip(DefaultNode, 2, OnSourceChanged);
            ItemBg = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemBh = AddStrip(DefaultNode, 2, OnSourceChanged);
            ItemBi = AddSpinner(DefaultNode, 1m, 100m, 1m, 1m, 0, changed);
            ItemBj = AddSpinner(DefaultNode, 1m, 100m, 1m, 1m, 0, changed);
            ItemBk = AddSpinner(DefaultNode, 0.8m, 4m, 1m, 0.1m, 1, changed);
            ItemBl = AddToggle(DefaultNode, false, OnVisibleChanged2);
            ItemBm = AddToggle(DefaultNode, false, OnEnabledChanged);
            // Seven flags, all off, with empty captions at construction.
            CheckButtonGroup flags = new CheckButtonGroup(string.Empty, new string[7], new bool[7]);
            AttachSliderChanged(flags, new EventHandler(OnSelectionCleared));
            AddNodeControl(DefaultNode, flags);
            ItemBn = flags;
            ItemBo = AddSpinner(DefaultNode, 0m, 1.5m, 0m, 0.01m, 2, changed);
            ItemBp = AddToggle(DefaultNode, false, OnViewLoaded);
            ItemBq = AddSpinner(DefaultNode, 0.005m, 0.08m, 0.01m, 0.001m, 3, changed);
            ItemBr = AddSpinner(DefaultNode, 0.02m, 0.2m, 0.05m, 0.01m, 2, changed);
            ItemBs = AddSpinner(DefaultNode, 0m, 0.05m, 0m, 0.001m, 3, changed);

            FolderNode = AddSection(128234);
            TitleLabel = new App.Controls2.LabeledNumericField(Label(143300, 143314), 1m, 65536m, 1280m, 720m);
            SetNodeKeyValue(TitleLabel, Label(143300, 143314), Label(143322, 143338));
            AttachNgChanged(TitleLabel, new EventHandler(OnYuvChanged));
            AttachNgSelected(TitleLabel, new EventHandler(OnYuvSizeGuess));
            AddNodeControl(FolderNode, TitleLabel);
            SubtitleLabel = AddChoice(FolderNode, Label(143548, 143572), (string[])SelectionKey, OnYuvChanged);
            ToolbarItem = AddChoice(FolderNode, string.Empty, new string[] { "0", "1", "2" }, OnYuvChanged);
            BufferD = new Numeric.Controls.NumericField(string.Empty, string.Empty, string.Empty, 0m, int.MaxValue, 0m, 0m);
            AttachRangeChanged(BufferD, new EventHandler(OnYuvChanged));
            AddNodeControl(FolderNode, BufferD);
            Forms.TooltipLayout.TooltipLayoutPanel matrix = new Forms.TooltipLayout.TooltipLayoutPanel();
            AttachPanelChanged(matrix, new EventHandler(OnYuvChanged));
            AddNodeControl(FolderNode, matrix);
            ToolbarHost = matrix;
            // CaptionText keeps the nine spinners in creation order. Each ranges from -8 to 8 in
            // steps of 0.001.
            object[] cells = new object[9];
            for (int index = 0; index < cells.Length; index++)
            {
                cells[index] = AddSpinner(FolderNode, -8m, 8m, 0m, 0.001m, 3, OnYuvChanged);
            }
            CaptionText = cells;
            LabelText = new App.Controls5.LabeledNumericInput(string.Empty, 1m, 300m, 30m, 1m, 0);
            AttachLabelClick(LabelText, new EventHandler(OnYuvChanged));
            AddNodeControl(FolderNode, LabelText);
        }

        /// <summary>
        /// Data and size handlers are combined through CombineHandlers. Selection handlers use the
        /// plain delegate operators.
        /// </summary>
        public void AddDataChanged(EventHandler handler) => dataChanged = (EventHandler)CombineHandlers(dataChanged, handler);
        public void RemoveDataChanged(EventHandler handler) => dataChanged = (EventHandler)RemoveHandler(dataChanged, handler);
        public void AddSizeChanged(EventHandler handler) => sizeChanged = (EventHandler)CombineHandlers(sizeChanged, handler);
        public void RemoveSizeChanged(EventHandler handler) => sizeChanged = (EventHandler)RemoveHandler(sizeChanged, handler);
        internal void AddSelectionChanged(EventHandler<LoadEventArgs> handler) => selectionChanged += handler;
        internal void RemoveSelectionChanged(EventHandler<LoadEventArgs> handler) => selectionChanged -= handler;

        /// <summary>The curve editor holds a picked point, so an edit is still going on.</summary>
        public bool HasSelection() => SelectedItem != null && ReadReadyState(SelectedItem);

        /// <summary>A user edit: the profile strip saves it later, or at once when immediate.</summary>
        private void RaiseSelectionChanged(bool immediate)
        {
            // The delegate is read into a local, so the null check and the call see the same
            // handlers even if one is removed in between.
            EventHandler handler = immediate ? sizeChanged : dataChanged;
            if (handler != null)
            {
                RaiseEvent(handler, this, EventArgs.Empty);
            }
        }

        /// <summary>A section command from a section's menu, handed to the profile strip.</summary>
        internal void RaiseItemEvent(FileRequestKind kind, string section)
        {
            EventHandler<LoadEventArgs> handler = selectionChanged;
            if (handler != null)
            {
                handler(this, new LoadEventArgs(kind, section));
            }
        }

        /// <summary>The YUV size guess: the sizes the file holds in the document's format, the picked one applied.</summary>
        private void OnYuvSizeGuess(object sender, EventArgs e)
        {
            // The guard matches OnYuvChanged: nothing happens while updating, without ItemBz, or
            // when IsSorted is false.
            if (!isUpdating && ItemBz != null && IsSorted)
            {
                TryBrowseAndApply((ImageDockContent)currentItem, ((ImageDockContent)currentItem).Metrics.Format, true);
            }
        }

        /// <summary>An edit of the YUV decode fields: applied to the document at once.</summary>
        private void OnYuvChanged(object sender, EventArgs e)
        {
            if (isUpdating || ItemBz == null || !IsSorted)
            {
                return;
            }
            RaiseSelectionChanged(false);
            ProcessActiveBuffer();
        }

        /// <summary>
        /// Writes the YUV fields into the document and decodes it again; false with the reason
        /// when the fields describe no frame or the decode fails.
        /// </summary>
        private bool TryGetError(out string error)
        {
            ImageDockContent document = (ImageDockContent)currentItem;
            AnimatedImagePanel.DeviceState record = BuildSyncRecord(document);
            UpdateRecordFlags(ref record);
            // The record is checked before anything is written, so a record that describes no
            // frame leaves the document and the stored record untouched.
            if (!TryFormatError(record, out error))
            {
                return false;
            }
            // An unchanged record returns true without decoding again.
            if (!RecordsDiffer(document.Metrics, record) && !HandlesDiffer(document.Metrics, record))
            {
                return true;
            }
            // The metrics and the stored record are replaced before the decode, so they stay
            // replaced even when CommitEntry fails.
            document.Metrics = record;
            StoreRecord(record);
            if (!CommitEntry(document, false))
            {
                // A failed decode overwrites whatever message the header check produced with a
                // fixed resource text.
                error = Label(135192, 135310);
                return false;
            }
            return true;
        }

        /// <summary>The YUV state describes a frame, or the reason it does not.</summary>
        private static bool TryFormatError(AnimatedImagePanel.DeviceState state, out string error)
        {
            Imaging9.ImageInfo info;
            return Imaging9.ImageInfo.TryParseHeader(state, out info, out error);
        }

        private static string Label(int first, int second) => CultureHelper.SelectByLocale(GetResource(first), GetResource(second));

        private static Timer CreateTimer(int interval, EventHandler tick)
        {
            Timer timer = new Timer();
            SetTimerInterval(timer, interval);
            AddTimerTick(timer, tick);
            return timer;
        }

        /// <summary>A section titled with the display name of its profile section, with its own menu.</summary>
        private CollapsibleSectionView AddSection(int sectionId)
        {
            // The raw section name goes to the menu commands, while the title shows its display
            // name from MessageLookup.Describe.
            string section = (string)GetResource(sectionId);
            CollapsibleSectionView view = AddItem(MessageLookup.Describe(section));
            AddNodeExpandedHandler(view, new EventHandler(OnPanelResize));
            RemoveNodeHandler(view, new EventHandler(HandleViewerEvent));
            MenuCommands commands = new MenuCommands();
            // Each section gets its own MenuCommands, so its menu actions carry the owning panel
            // and this section name.
            commands.owner = this;
            commands.section = section;
            ContextMenuStrip menu = new ContextMenuStrip();
            commands.copyItem = AddMenuItem(menu, 140438, 140530, commands.HandleCopyAction);
            commands.pasteItem = AddMenuItem(menu, 140616, 140710, commands.HandlePasteAction);
            commands.saveItem = AddMenuItem(menu, 140132, 140240, commands.HandleSaveAction);
            commands.openItem = AddMenuItem(menu, 139960, 140046, commands.HandleOpenAction);
            commands.resetItem = AddMenuItem(menu, 136618, 136624, commands.HandleResetAction);
            // Runs each time the menu opens, so the item states match the panel at that moment.
            // The handler can also cancel the opening.
            AddOpeningHandler(menu, new System.ComponentModel.CancelEventHandler(commands.UpdateMenuState));
            AssignContextMenu(view, menu);
            return view;
        }

        private static ToolStripMenuItem AddMenuItem(ContextMenuStrip menu, int first, int second, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(Label(first, second));
            AddClickHandler(item, click);
            menu.Items.Add(item);
            return item;
        }

        private static PercentSpinner AddSpinner(object section, decimal minimum, decimal maximum, decimal value, decimal increment, int decimals, EventHandler changed)
        {
            PercentSpinner spinner = new PercentSpinner(string.Empty, minimum, maximum, value, increment, decimals);
            AttachValueChanged(spinner, changed);
            AddNodeControl(section, spinner);
            return spinner;
        }

        private static ComboBoxPanel AddChoice(object section, string caption, string[] items, EventHandler changed)
        {
            ComboBoxPanel choice = new ComboBoxPanel(caption, items);
            AttachItemChanged(choice, changed);
            AddNodeControl(section, choice);
            return choice;
        }

        private static OptionStrip AddStrip(object section, int count, EventHandler changed)
        {
            OptionStrip strip = new OptionStrip(string.Empty, new string[count]);
            AttachPageChanged(strip, changed);
            AddNodeControl(section, strip);
            return strip;
        }

        /// <summary>A white balance command button (Auto or Reset), told apart by its tag.</summary>
        private void AddButton(object section, global::Controls2.CheckToggleButton.OwnerHost kind)
        {
            global::Controls2.CheckToggleButton button = new global::Controls2.CheckToggleButton(kind);
            // HandleButtonClick reads this tag to choose between Auto and Reset. A string tag here
            // would be used as the command text instead.
            button.Tag = kind;
            button.Click += HandleButtonClick;
            AddNodeControl(section, button);
        }

        private static BoolSetting AddToggle(object section, bool value, EventHandler changed)
        {
            BoolSetting toggle = new BoolSetting(string.Empty, value);
            AttachFieldChanged(toggle, changed);
            AddNodeControl(section, toggle);
            return toggle;
        }
    }
}

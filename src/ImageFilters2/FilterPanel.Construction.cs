using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    /// <summary>
    /// Construction of the raw-open dialog: the fixed layout, the controls and their handlers.
    /// </summary>
    public partial class FilterPanel : DockContent
    {
        static FilterPanel()
        {
            // This runs once, before the first panel is built or any static member is used.
            Diagnostics2.Bootstrapper.Initialize();
            ActiveCaptionColor = SystemColors.ActiveCaption;
            InactiveCaptionColor = SystemColors.InactiveCaption;
            Divisors = new[] { 1, 2, 4, 8 };
            cacheLock2 = new object();
        }

        /// <summary>
        /// The main window creates one panel and shows it as a dialog for every raw file it opens;
        /// the owner window is the dialog's owner.
        /// </summary>
        public FilterPanel(object owner)
        {
            headerLocation = new Point(12, 287);
            headerSize = new Size(324, 75);
            groupLocation = new Point(12, 232);
            pathLocation = new Point(179, 232);
            previewLocation = new Point(261, 370);
            formSize = new Size(348, 402);
            State.RawHeight = 1920;
            State.TopMargin = 1080;
            State.RawWidth = 12;
            State.Exposure = 1f;
            State.Saturation = 100f;
            // InitializeRange runs after the State fields above are set, so it reads those values.
            InitializeRange(ref State, State.RawWidth);
            // Frame sizes offered, with their halves, quarters and eighths, when the size is guessed.
            SheetSize = new int[,] { { 640, 480 }, { 1280, 720 }, { 1280, 960 }, { 1920, 1080 }, { 2048, 1536 }, { 2592, 1944 }, { 3840, 2160 }, { 4096, 3072 } };
            InitializeComponent();
            // An owner that is not a Form leaves Owner null instead of throwing.
            Owner = owner as Form;
            RegisterInstance();
            ApplyLocalizedText();
            RefreshDisplay2();
            ResetButtons();
        }

        private void InitializeComponent()
        {
            SuspendHostLayout(this);
            HelpControl = new ToolTip();
            SetToolTipTag(HelpControl, this);

            optionsGroup = new GroupBox();
            optionsGroup.SetBounds(12, 12, 157, 48);
            extraIndex = new z.ChoiceBox();
            extraIndex.DropDownStyle = ComboBoxStyle.DropDownList;
            extraIndex.SetBounds(10, 18, 137, 20);
            extraIndex.Items.AddRange(new object[] { Localize(GetString(129078)), Localize(GetString(129090)), Localize(GetString(129102)), Localize(GetString(129114)) });
            optionsGroup.Controls.Add(extraIndex);

            detailsGroup = new GroupBox();
            channelKey = new z.ChoiceBox();
            channelKey.DropDownStyle = ComboBoxStyle.DropDownList;
            channelKey.SetBounds(10, 18, 137, 20);
            detailsGroup.Controls.Add(channelKey);

            advancedGroup = new GroupBox();
            advancedGroup.SetBounds(179, 12, 157, 48);
            AspectBox = new z.ChoiceBox();
            AspectBox.DropDownStyle = ComboBoxStyle.DropDownList;
            AspectBox.SetBounds(10, 18, 137, 20);
            for (int level = 0; level <= 8; level++)
                AspectBox.Items.Add(GetRowHeight(level).ToString());
            advancedGroup.Controls.Add(AspectBox);

            footerGroup = new GroupBox();
            nameLabel = new Label();
            nameLabel.AutoSize = true;
            WidthBox = new TextBox();
            unitLabel = new Label();
            unitLabel.AutoSize = true;
            HeightBox = new TextBox();
            HelpLabel = new Label();
            StatusLabel = new Label();
            foreach (Label button in new[] { HelpLabel, StatusLabel })
            {
                button.BorderStyle = BorderStyle.FixedSingle;
                button.TextAlign = ContentAlignment.MiddleCenter;
                button.Cursor = Cursors.Hand;
            }
            HelpTooltip = new Label();
            HelpTooltip.Text = "?";
            HelpTooltip.SetBounds(140, 0, 12, 14);
            footerGroup.Controls.AddRange(new Control[] { nameLabel, WidthBox, unitLabel, HeightBox, HelpLabel, StatusLabel, HelpTooltip });

            Controls.AddRange(new Control[] { optionsGroup, detailsGroup, advancedGroup, footerGroup });
            InitializeFirstGroup();
            InitializeThirdGroup();
            InitializeControls();
            InitializeHeader();
            LayoutDetails();

            // The controls of the batch export (frame sizes, folder and plane count) stay hidden;
            // ValidateConfiguration still reads them.
            folderTextBox = new TextBox();
            sourceBox = new CheckBox();
            browseButton = new Button();
            formatKey = new TextBox();
            fpsKey = new TextBox();
            depthKey = new TextBox();
            codecKey = new TextBox();
            bitrateKey = new TextBox();
            startCondition = new RadioButton();
            pauseCondition = new RadioButton();
            stopCondition = new RadioButton();
            SetRadioChecked(startCondition, true);
            Controls.AddRange(new Control[] { folderTextBox, (Control)sourceBox, browseButton, (Control)formatKey, (Control)fpsKey, (Control)depthKey, (Control)codecKey, (Control)bitrateKey, (Control)startCondition, (Control)pauseCondition, (Control)stopCondition });

            PreviewControl = new Button();
            PreviewControl.Size = new Size(75, 23);
            SetButtonVisualStyle(PreviewControl, true);
            Controls.Add(PreviewControl);

            WidthBox.TextChanged += OnWidthChanged;
            HeightBox.TextChanged += OnHeightChanged;
            foreach (ComboBox list in new ComboBox[] { extraIndex, channelKey, AspectBox, modeCombo })
                list.SelectedIndexChanged += OnControlChanged;
            firstTextBox.TextChanged += OnControlChanged;
            HelpLabel.Click += OnStartClicked;
            StatusLabel.Click += OnTextChanged;
            HelpTooltip.Click += OnHelpClicked;
            ((CheckBox)sourceBox).CheckedChanged += OnToggleClicked;
            browseButton.Click += OnBrowseClicked;
            PreviewControl.Click += HandleConfirmClick;
            StartTimers();

            // The layout is in fixed pixels (LayoutDetails, RefreshLayout), so nothing is scaled.
            SetAutoScaleModeValue(this, AutoScaleMode.None);
            SetBorderStyle(this, FormBorderStyle.FixedDialog);
            SetMaximizeBox(this, false);
            SetMinimizeBox(this, false);
            SetKeyPreview(this, true);
            SetDoubleBuffering(this, true);
            SetDockAreas(this, DockAreas.Float);
            SetHideOnCloseFlag(this, true);
            SetShowHintState(this, DockState.Float);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = formSize;
            AcceptButton = PreviewControl;
            BindLoad(this, new EventHandler(OnLoadCompleted));
            BindKeyDown(this, new KeyEventHandler(OnKeyDown));
            ResumeHostLayout(this, false);
            PerformHostLayout(this);
        }

        /// <summary>Runs once the window exists, after the show: the layout and preview follow the loaded state.</summary>
        private void ApplyDeferredUpdate()
        {
            // A timer tick can arrive after the form is disposed, and this check skips the layout
            // in that case.
            if (!IsFormDisposed(this))
                RefreshLayout();
        }

        /// <summary>The width settled: the height follows from the file size.</summary>
        private void OnPreviewTick(object sender, EventArgs e)
        {
            // The timer is stopped first so that it fires only once per settled edit.
            StopTimer(PreviewTimer);
            UpdateFrameRate();
        }

        /// <summary>The height settled: the width follows from the file size.</summary>
        private void OnProgressTick(object sender, EventArgs e)
        {
            StopTimer(ProgressTimer);
            UpdateBitrate();
        }
    }
}

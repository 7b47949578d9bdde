/*
 * A dialog where the user picks a crop rectangle inside an image through four spinners (X, Y,
 * width, height) and a mode choice. A caller passes the image size and an optional start region to
 * UpdateSourceBounds, which sets the spinner limits and loads the start region. After that, every
 * spinner change goes through ApplySpinnerValues, which keeps the rectangle inside the image and
 * re-runs UpdateValidation to enable OK and show or hide the warning. The _updatingSpinners flag
 * stops the dialog's own value writes from re-entering the change handlers. CommitCropRegion
 * copies the final spinner values and mode into the public fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ControlTheming;
using Diagnostics2;
using Localization;
using Resources2;
using Ui.Fonts;

namespace ImageCropper
{
    /// <summary>
    /// Dialog for choosing a crop region inside an image.
    /// </summary>
    public partial class CropDialog : Form
    {
        #region Public Fields

        /// <summary>
        /// Written only by CommitCropRegion from the spinner values; it keeps its default until
        /// that is called.
        /// </summary>
        public Rectangle CropRegion;
        /// <summary>
        /// True when the pixels radio button is checked at commit time; the designer checks the
        /// default option first, so this stays false unless the user picks the other one.
        /// </summary>
        public bool PixelsChosen;

        #endregion

        #region Private Fields

        /// <summary>
        /// Stays Size.Empty until UpdateSourceBounds runs; the handlers treat a width or height
        /// below 1 as "no image" and do nothing.
        /// </summary>
        private Size _imageSize;
        private Rectangle _initialRegion;
        /// <summary>
        /// Set only when the caller asked for the region and it has a positive size; Reset uses it
        /// to choose between that region and the full image.
        /// </summary>
        private bool _hasInitialRegion;
        /// <summary>
        /// Re-entrancy guard: while it is true, the ValueChanged handlers return at once, so values
        /// the dialog sets itself don't trigger another clamp or aspect pass.
        /// </summary>
        private bool _updatingSpinners;
        /// <summary>
        /// Width divided by height, captured at specific moments (see UpdateAspectRatio); it starts
        /// at 1 so the first aspect-locked edit can't divide by zero.
        /// </summary>
        private double _aspectRatio;
        /// <summary>
        /// Assigned in the constructor and only read by OnShown.
        /// </summary>
        private readonly object _themedHost;

        private IContainer components = null;
        private Label lblX;
        private Label lblY;
        private Label lblWidth;
        private Label lblHeight;
        private NumericUpDown nudX;
        private NumericUpDown nudY;
        private NumericUpDown nudWidth;
        private NumericUpDown nudHeight;
        private Button btnCancel;
        private Button btnOk;
        private CheckBox chkKeepAspect;
        private Button btnFullImage;
        private Button btnCenter;
        private Button btnReset;
        private GroupBox grpMode;
        private RadioButton rdoPixels;
        private RadioButton rdoDefault;
        private Label lblWarning;

        #endregion

        #region Constructor

        public CropDialog()
        {
            Bootstrapper.agzk();
            _imageSize = Size.Empty;
            _initialRegion = Rectangle.Empty;
            _aspectRatio = 1d;
            PrepareForm(this);

            // Enable double buffering for smooth redraws
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Styling runs after the SetStyle bits are set, and UpdateStyles then applies those
            // bits to the window.
            ThemeApplier.ThemeFormWindow(this);
            UpdateStyles();

            // InitializeComponent creates every control, so the text and layout steps that follow
            // must come after it, or they would hit null fields.
            InitializeComponent();
            // These texts replace the ones the designer code set.
            ApplyLocalizedText();
            ArrangeControls();
            _themedHost = ThemeApplier.WrapAsThemedForm(this);

            // Enter triggers OK and Escape triggers Cancel; both buttons carry a DialogResult, so
            // either one closes the modal dialog.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Handlers are attached last, so the designer setup above doesn't fire them.
            nudX.ValueChanged += OnXChanged;
            nudY.ValueChanged += OnYChanged;
            nudWidth.ValueChanged += OnWidthChanged;
            nudHeight.ValueChanged += OnHeightChanged;
            chkKeepAspect.CheckedChanged += OnKeepAspectChanged;
            btnFullImage.Click += OnFullImageClick;
            btnCenter.Click += OnCenterClick;
            btnReset.Click += OnResetClick;
        }

        // The instance hook run before the window is styled: the start-up step must have run.
        private static void PrepareForm(Form form)
        {
            Bootstrapper.EnsureInitialized();
        }

        #endregion

        #region Overrides

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Referencing the wrapper here keeps it reachable at least until the dialog has been
            // shown.
            GC.KeepAlive(_themedHost);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Configure the dialog for the image and the region to start with.
        /// </summary>
        public void UpdateSourceBounds(Size imageSize, Rectangle region, bool useRegion)
        {
            _imageSize = imageSize;
            _initialRegion = region;
            // A zero or negative size cancels the region even when useRegion is true, so Reset and
            // the start state fall back to the full image.
            _hasInitialRegion = useRegion && region.Width > 0 && region.Height > 0;
            // The largest valid left/top edge is one less than the image size, e.g. 640x480 gives
            // X 0..639 and Y 0..479, while width runs 1..640.
            int maxX = Math.Max(0, imageSize.Width - 1);
            int maxY = Math.Max(0, imageSize.Height - 1);

            // Set limits for spinners
            nudX.Minimum = 0;
            nudY.Minimum = 0;
            nudWidth.Minimum = 1;
            nudHeight.Minimum = 1;
            nudX.Maximum = maxX;
            nudY.Maximum = maxY;
            // Math.Max keeps each maximum at least equal to the minimum of 1 when the image size
            // is zero.
            nudWidth.Maximum = Math.Max(1, imageSize.Width);
            nudHeight.Maximum = Math.Max(1, imageSize.Height);

            Rectangle start = _hasInitialRegion ? region : new Rectangle(0, 0, imageSize.Width, imageSize.Height);
            start = ClampToImage(start);
            ApplyRegion(start);
            // The aspect ratio is taken from the starting region, e.g. 640x480 gives 1.333.
            UpdateAspectRatio();
            UpdateValidation();
        }

        /// <summary>
        /// Store the chosen region and mode in the public fields.
        /// </summary>
        public void CommitCropRegion()
        {
            // The spinners hold decimals, and these casts assume whole-number values.
            CropRegion = new Rectangle((int)nudX.Value, (int)nudY.Value, (int)nudWidth.Value, (int)nudHeight.Value);
            PixelsChosen = rdoPixels.Checked;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks up the resource string for an id, passes it through
        /// CultureSettings.ResolveCultureName and casts the result to string.
        /// </summary>
        private static string Localize(int id)
        {
            return (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(id));
        }

        private void ApplyLocalizedText()
        {
            Text = Localize(114548);
            lblX.Text = Localize(114580);
            lblY.Text = Localize(114604);
            lblWidth.Text = Localize(114628);
            lblHeight.Text = Localize(114660);
            chkKeepAspect.Text = Localize(114694);
            btnFullImage.Text = Localize(114728);
            btnCenter.Text = Localize(114768);
            btnReset.Text = Localize(114802);
            grpMode.Text = Localize(114834);
            rdoPixels.Text = Localize(114858);
            rdoDefault.Text = Localize(114898);
            btnOk.Text = Localize(7600);
            btnCancel.Text = Localize(7620);
        }

        private void ArrangeControls()
        {
            // These values run after the designer code and so replace its font, border style and
            // client size.
            Font = AppFonts.Default;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 328);

            int margin = 24;
            int labelWidth = 108;
            int inputLeft = 150;
            Size client = ClientSize;
            // With a 380-pixel client area: 380 - 150 - 24 = 206 pixels for each spinner.
            int inputWidth = client.Width - inputLeft - margin;
            int top = 22;
            int rowHeight = 32;

            // Rows are 32 pixels apart starting at 22 (22, 54, 86, 118); labels sit 2 pixels lower
            // so they line up with the 24-pixel spinners.
            PlaceLabelRow(lblX, margin, top + 2, labelWidth, 22);
            PlaceLabelRow(lblY, margin, top + rowHeight + 2, labelWidth, 22);
            PlaceLabelRow(lblWidth, margin, top + rowHeight * 2 + 2, labelWidth, 22);
            PlaceLabelRow(lblHeight, margin, top + rowHeight * 3 + 2, labelWidth, 22);

            PlaceNumericInput(nudX, inputLeft, top, inputWidth, 24);
            PlaceNumericInput(nudY, inputLeft, top + rowHeight, inputWidth, 24);
            PlaceNumericInput(nudWidth, inputLeft, top + rowHeight * 2, inputWidth, 24);
            PlaceNumericInput(nudHeight, inputLeft, top + rowHeight * 3, inputWidth, 24);

            chkKeepAspect.SetBounds(margin, 150, 170, 24);
            lblWarning.SetBounds(inputLeft, 152, inputWidth, 22);
            lblWarning.AutoSize = false;

            int buttonTop = 184;
            int gap = 10;
            client = ClientSize;
            // Three equal buttons fill the width between the margins: (380 - 48 - 20) / 3 = 104,
            // so they sit at 24, 138 and 252, and the last one ends at 356.
            int buttonWidth = Math.Max(96, (client.Width - margin * 2 - gap * 2) / 3);
            int buttonHeight = 30;
            btnFullImage.SetBounds(margin, buttonTop, buttonWidth, buttonHeight);
            btnCenter.SetBounds(btnFullImage.Right + gap, buttonTop, buttonWidth, buttonHeight);
            btnReset.SetBounds(btnCenter.Right + gap, buttonTop, buttonWidth, buttonHeight);

            client = ClientSize;
            grpMode.SetBounds(margin, 226, client.Width - margin * 2, 52);
            rdoDefault.SetBounds(14, 20, MeasureRadioWidth(rdoDefault, 96), 22);
            // The second radio button starts at x 132 or 24 pixels past the first one's right
            // edge, whichever is further right, so longer translated text doesn't overlap.
            rdoPixels.SetBounds(Math.Max(132, rdoDefault.Right + 24), 20, MeasureRadioWidth(rdoPixels, 110), 22);

            client = ClientSize;
            // The dialog buttons sit 46 pixels above the bottom edge; Cancel is right-aligned to
            // the margin and OK is placed 12 pixels to its left.
            int dialogButtonTop = client.Height - 46;
            int cancelWidth = MeasureButtonWidth(btnCancel, 96);
            int okWidth = MeasureButtonWidth(btnOk, 96);
            client = ClientSize;
            btnCancel.SetBounds(client.Width - margin - cancelWidth, dialogButtonTop, cancelWidth, 32);
            btnOk.SetBounds(btnCancel.Left - 12 - okWidth, dialogButtonTop, okWidth, 32);
        }

        private static void PlaceLabelRow(Label label, int x, int y, int width, int height)
        {
            // AutoSize is turned off so the width set by SetBounds holds whatever the translated
            // text length.
            label.AutoSize = false;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.SetBounds(x, y, width, height);
        }

        private static void PlaceNumericInput(NumericUpDown input, int x, int y, int width, int height)
        {
            input.SetBounds(x, y, width, height);
        }

        private int MeasureButtonWidth(Button button, int minimum)
        {
            Size size = TextRenderer.MeasureText(button.Text, button.Font);
            // Adds 32 pixels of padding to the measured text, with a floor of 96; e.g. 50-pixel
            // text gives 96 and 80-pixel text gives 112.
            return Math.Max(minimum, size.Width + 32);
        }

        private int MeasureRadioWidth(RadioButton radio, int minimum)
        {
            Size size = TextRenderer.MeasureText(radio.Text, radio.Font);
            return Math.Max(minimum, size.Width + 28);
        }

        private void ApplySpinnerValues()
        {
            // With no image loaded, it only refreshes validation, which disables OK.
            if (_imageSize.Width < 1 || _imageSize.Height < 1)
            {
                UpdateValidation();
                return;
            }

            int x = (int)nudX.Value;
            int y = (int)nudY.Value;
            int width = (int)nudWidth.Value;
            int height = (int)nudHeight.Value;

            // Keep the region inside the image
            if (x + width > _imageSize.Width)
                width = Math.Max(1, _imageSize.Width - x);
            if (y + height > _imageSize.Height)
                height = Math.Max(1, _imageSize.Height - y);

            // X and Y are not changed, because the spinner maximums already keep them inside the
            // image. Only width and height shrink: for a 100-wide image with X 90 and width 20,
            // width becomes 10.
            ApplyRegion(new Rectangle(x, y, width, height));
            UpdateValidation();
        }

        private void UpdateValidation()
        {
            // For example, X 600 with width 100 on a 640-wide image fails the check because 700 >
            // 640.
            bool valid = _imageSize.Width > 0
                && _imageSize.Height > 0
                && nudWidth.Value >= 1
                && nudHeight.Value >= 1
                && nudX.Value >= 0
                && nudY.Value >= 0
                && nudX.Value + nudWidth.Value <= _imageSize.Width
                && nudY.Value + nudHeight.Value <= _imageSize.Height;

            btnOk.Enabled = valid;
            lblWarning.Visible = !valid;
            // The warning text is loaded only when it is shown, and cleared when the region is
            // valid.
            lblWarning.Text = valid ? "" : Localize(114940);
        }

        private void UpdateAspectRatio()
        {
            // Height is at least 1 through the spinner minimum; the checks still keep the ratio
            // positive.
            if (nudHeight.Value > 0)
            {
                _aspectRatio = (double)nudWidth.Value / (double)nudHeight.Value;
                if (_aspectRatio <= 0d)
                    _aspectRatio = 1d;
            }
        }

        private void ApplyRegion(Rectangle region)
        {
            // The flag makes the ValueChanged events raised by these four assignments return
            // early.
            _updatingSpinners = true;
            // Each value is clamped to its spinner range, because NumericUpDown throws
            // ArgumentOutOfRangeException when Value is set outside Minimum..Maximum.
            nudX.Value = Clamp(region.X, (int)nudX.Minimum, (int)nudX.Maximum);
            nudY.Value = Clamp(region.Y, (int)nudY.Minimum, (int)nudY.Maximum);
            nudWidth.Value = Clamp(region.Width, (int)nudWidth.Minimum, (int)nudWidth.Maximum);
            nudHeight.Value = Clamp(region.Height, (int)nudHeight.Minimum, (int)nudHeight.Maximum);
            _updatingSpinners = false;
        }

        private Rectangle ClampToImage(Rectangle region)
        {
            // With no image, a 1x1 region at the origin is returned.
            if (_imageSize.Width < 1 || _imageSize.Height < 1)
                return new Rectangle(0, 0, 1, 1);

            // Negative edges are moved to 0 and sizes raised to at least 1 before trimming; e.g.
            // (-10, 5, 50, 50) in a 40x40 image becomes (0, 5, 40, 35).
            int x = Math.Max(0, region.X);
            int y = Math.Max(0, region.Y);
            int width = Math.Max(1, region.Width);
            int height = Math.Max(1, region.Height);

            if (x + width > _imageSize.Width)
                width = Math.Max(1, _imageSize.Width - x);
            if (y + height > _imageSize.Height)
                height = Math.Max(1, _imageSize.Height - y);

            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Bounds are checked against the minimum first, so if the minimum exceeds the maximum, any
        /// value below the minimum returns the minimum.
        /// </summary>
        private int Clamp(int value, int minimum, int maximum)
        {
            if (value < minimum)
                return minimum;
            if (value > maximum)
                return maximum;
            return value;
        }

        #endregion

        #region Event Handlers

        private void OnXChanged(object sender, EventArgs e)
        {
            if (_updatingSpinners)
                return;
            // X and Y changes don't touch the aspect ratio; they only re-clamp the size and
            // revalidate.
            ApplySpinnerValues();
        }

        private void OnYChanged(object sender, EventArgs e)
        {
            if (_updatingSpinners)
                return;
            ApplySpinnerValues();
        }

        private void OnWidthChanged(object sender, EventArgs e)
        {
            if (_updatingSpinners)
                return;

            // The flag makes the height change below return early in OnHeightChanged instead of
            // adjusting width back.
            _updatingSpinners = true;

            // Maintain proportional aspect ratio when the width changes
            if (chkKeepAspect.Checked)
            {
                // Height follows the stored ratio; with a ratio of 640/480, width 320 gives
                // Math.Round(240.0) = 240.
                int height = (int)Math.Round((double)nudWidth.Value / _aspectRatio);
                nudHeight.Value = Clamp(height, (int)nudHeight.Minimum, (int)nudHeight.Maximum);
            }

            // The flag is cleared before ApplySpinnerValues, which sets it again inside
            // ApplyRegion.
            _updatingSpinners = false;
            ApplySpinnerValues();
        }

        private void OnHeightChanged(object sender, EventArgs e)
        {
            if (_updatingSpinners)
                return;

            _updatingSpinners = true;

            // Maintain proportional aspect ratio when the height changes
            if (chkKeepAspect.Checked)
            {
                // Width follows the stored ratio; with a ratio of 640/480, height 120 gives 160.
                int width = (int)Math.Round((double)nudHeight.Value * _aspectRatio);
                nudWidth.Value = Clamp(width, (int)nudWidth.Minimum, (int)nudWidth.Maximum);
            }

            _updatingSpinners = false;
            ApplySpinnerValues();
        }

        private void OnKeepAspectChanged(object sender, EventArgs e)
        {
            // The ratio is captured when the box becomes checked, so a later aspect-locked edit
            // keeps the proportions the region had at that moment.
            if (chkKeepAspect.Checked)
                UpdateAspectRatio();
        }

        private void OnFullImageClick(object sender, EventArgs e)
        {
            if (_imageSize.Width < 1 || _imageSize.Height < 1)
                return;

            // The ratio is refreshed for the new full-image region.
            ApplyRegion(new Rectangle(0, 0, _imageSize.Width, _imageSize.Height));
            UpdateAspectRatio();
            UpdateValidation();
        }

        private void OnCenterClick(object sender, EventArgs e)
        {
            if (_imageSize.Width < 1 || _imageSize.Height < 1)
                return;

            int width = (int)nudWidth.Value;
            int height = (int)nudHeight.Value;
            // The current size is kept and only the origin moves; e.g. 320x240 in a 640x480 image
            // starts at (160, 120). Math.Max stops the origin from going negative.
            int x = Math.Max(0, (_imageSize.Width - width) / 2);
            int y = Math.Max(0, (_imageSize.Height - height) / 2);

            ApplyRegion(new Rectangle(x, y, width, height));
            UpdateValidation();
        }

        private void OnResetClick(object sender, EventArgs e)
        {
            if (_imageSize.Width < 1 || _imageSize.Height < 1)
                return;

            // Returns to the region given to UpdateSourceBounds when it was usable, otherwise to
            // the full image.
            Rectangle region = _hasInitialRegion ? _initialRegion : new Rectangle(0, 0, _imageSize.Width, _imageSize.Height);
            region = ClampToImage(region);
            ApplyRegion(region);
            UpdateAspectRatio();
            UpdateValidation();
        }

        #endregion

        #region Designer

        /// <summary>
        /// Creates the controls and sets designer positions, sizes and names inside
        /// BeginInit/EndInit and Suspend/ResumeLayout pairs; ApplyLocalizedText and ArrangeControls
        /// later replace the visible texts, bounds and border style.
        /// </summary>
        private void InitializeComponent()
        {
            lblX = new Label();
            lblY = new Label();
            lblWidth = new Label();
            lblHeight = new Label();
            nudX = new NumericUpDown();
            nudY = new NumericUpDown();
            nudWidth = new NumericUpDown();
            nudHeight = new NumericUpDown();
            btnCancel = new Button();
            btnOk = new Button();
            chkKeepAspect = new CheckBox();
            btnFullImage = new Button();
            btnCenter = new Button();
            btnReset = new Button();
            grpMode = new GroupBox();
            rdoPixels = new RadioButton();
            rdoDefault = new RadioButton();
            lblWarning = new Label();
            ((ISupportInitialize)nudX).BeginInit();
            ((ISupportInitialize)nudY).BeginInit();
            ((ISupportInitialize)nudWidth).BeginInit();
            ((ISupportInitialize)nudHeight).BeginInit();
            grpMode.SuspendLayout();
            SuspendLayout();
            // 
            // lblX
            // 
            lblX.AutoSize = true;
            lblX.Location = new Point(24, 20);
            lblX.Name = (string)ResourceStrings.agwv(7672);
            lblX.Size = new Size(34, 13);
            lblX.TabIndex = 0;
            lblX.Text = (string)ResourceStrings.agwv(114984);
            // 
            // lblY
            // 
            lblY.AutoSize = true;
            lblY.Location = new Point(24, 52);
            lblY.Name = (string)ResourceStrings.agwv(7698);
            lblY.Size = new Size(34, 13);
            lblY.TabIndex = 1;
            lblY.Text = (string)ResourceStrings.agwv(115000);
            // 
            // lblWidth
            // 
            lblWidth.AutoSize = true;
            lblWidth.Location = new Point(24, 84);
            lblWidth.Name = (string)ResourceStrings.agwv(7730);
            lblWidth.Size = new Size(34, 13);
            lblWidth.TabIndex = 2;
            lblWidth.Text = (string)ResourceStrings.agwv(115016);
            // 
            // lblHeight
            // 
            lblHeight.AutoSize = true;
            lblHeight.Location = new Point(24, 116);
            lblHeight.Name = (string)ResourceStrings.agwv(7882);
            lblHeight.Size = new Size(33, 13);
            lblHeight.TabIndex = 3;
            lblHeight.Text = (string)ResourceStrings.agwv(115032);
            // 
            // nudX
            // 
            nudX.Location = new Point(140, 18);
            nudX.Name = (string)ResourceStrings.agwv(115048);
            nudX.Size = new Size(120, 20);
            nudX.TabIndex = 4;
            nudX.TextAlign = HorizontalAlignment.Right;
            // 
            // nudY
            // 
            nudY.Location = new Point(140, 50);
            nudY.Name = (string)ResourceStrings.agwv(115068);
            nudY.Size = new Size(120, 20);
            nudY.TabIndex = 5;
            nudY.TextAlign = HorizontalAlignment.Right;
            // 
            // nudWidth
            // 
            nudWidth.Location = new Point(140, 82);
            nudWidth.Name = (string)ResourceStrings.agwv(115088);
            nudWidth.Size = new Size(120, 20);
            nudWidth.TabIndex = 6;
            nudWidth.TextAlign = HorizontalAlignment.Right;
            // 
            // nudHeight
            // 
            nudHeight.Location = new Point(140, 114);
            nudHeight.Name = (string)ResourceStrings.agwv(115108);
            nudHeight.Size = new Size(120, 20);
            nudHeight.TabIndex = 7;
            nudHeight.TextAlign = HorizontalAlignment.Right;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Location = new Point(170, 262);
            btnCancel.Name = (string)ResourceStrings.agwv(115128);
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 14;
            btnCancel.Text = (string)ResourceStrings.agwv(115156);
            // 
            // btnOk
            // 
            btnOk.DialogResult = DialogResult.OK;
            btnOk.FlatStyle = FlatStyle.Flat;
            btnOk.Location = new Point(70, 262);
            btnOk.Name = (string)ResourceStrings.agwv(115174);
            btnOk.Size = new Size(75, 23);
            btnOk.TabIndex = 13;
            btnOk.Text = (string)ResourceStrings.agwv(115194);
            // 
            // chkKeepAspect
            // 
            chkKeepAspect.AutoSize = true;
            chkKeepAspect.Location = new Point(24, 145);
            chkKeepAspect.Name = (string)ResourceStrings.agwv(115204);
            chkKeepAspect.Size = new Size(119, 17);
            chkKeepAspect.TabIndex = 8;
            chkKeepAspect.Text = (string)ResourceStrings.agwv(115244);
            chkKeepAspect.UseVisualStyleBackColor = true;
            // 
            // btnFullImage
            // 
            btnFullImage.FlatStyle = FlatStyle.Flat;
            btnFullImage.Location = new Point(24, 170);
            btnFullImage.Name = (string)ResourceStrings.agwv(115282);
            btnFullImage.Size = new Size(80, 23);
            btnFullImage.TabIndex = 9;
            btnFullImage.Text = (string)ResourceStrings.agwv(115316);
            btnFullImage.UseVisualStyleBackColor = true;
            // 
            // btnCenter
            // 
            btnCenter.FlatStyle = FlatStyle.Flat;
            btnCenter.Location = new Point(114, 170);
            btnCenter.Name = (string)ResourceStrings.agwv(115340);
            btnCenter.Size = new Size(80, 23);
            btnCenter.TabIndex = 10;
            btnCenter.Text = (string)ResourceStrings.agwv(115368);
            btnCenter.UseVisualStyleBackColor = true;
            // 
            // btnReset
            // 
            btnReset.FlatStyle = FlatStyle.Flat;
            btnReset.Location = new Point(204, 170);
            btnReset.Name = (string)ResourceStrings.agwv(115384);
            btnReset.Size = new Size(80, 23);
            btnReset.TabIndex = 11;
            btnReset.Text = (string)ResourceStrings.agwv(115410);
            btnReset.UseVisualStyleBackColor = true;
            // 
            // grpMode
            // 
            grpMode.Controls.Add(rdoPixels);
            grpMode.Controls.Add(rdoDefault);
            grpMode.Location = new Point(24, 200);
            grpMode.Name = (string)ResourceStrings.agwv(115424);
            grpMode.Size = new Size(260, 50);
            grpMode.TabIndex = 12;
            grpMode.TabStop = false;
            grpMode.Text = (string)ResourceStrings.agwv(115452);
            // 
            // rdoPixels
            // 
            rdoPixels.AutoSize = true;
            rdoPixels.Location = new Point(130, 20);
            rdoPixels.Name = (string)ResourceStrings.agwv(115464);
            rdoPixels.Size = new Size(79, 17);
            rdoPixels.TabIndex = 1;
            rdoPixels.Text = (string)ResourceStrings.agwv(115508);
            rdoPixels.UseVisualStyleBackColor = true;
            // 
            // rdoDefault
            // 
            rdoDefault.AutoSize = true;
            rdoDefault.Checked = true;
            rdoDefault.Location = new Point(12, 20);
            rdoDefault.Name = (string)ResourceStrings.agwv(115532);
            rdoDefault.Size = new Size(76, 17);
            rdoDefault.TabIndex = 0;
            rdoDefault.TabStop = true;
            rdoDefault.Text = (string)ResourceStrings.agwv(115578);
            rdoDefault.UseVisualStyleBackColor = true;
            // 
            // lblWarning
            // 
            lblWarning.AutoSize = true;
            lblWarning.ForeColor = Color.OrangeRed;
            lblWarning.Location = new Point(170, 146);
            lblWarning.Name = (string)ResourceStrings.agwv(115604);
            lblWarning.Size = new Size(0, 13);
            lblWarning.TabIndex = 15;
            // 
            // CropDialog
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(320, 310);
            Controls.Add(lblWarning);
            Controls.Add(grpMode);
            Controls.Add(btnReset);
            Controls.Add(btnCenter);
            Controls.Add(btnFullImage);
            Controls.Add(chkKeepAspect);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(nudHeight);
            Controls.Add(nudWidth);
            Controls.Add(nudY);
            Controls.Add(nudX);
            Controls.Add(lblHeight);
            Controls.Add(lblWidth);
            Controls.Add(lblY);
            Controls.Add(lblX);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = (string)ResourceStrings.agwv(115630);
            Text = (string)ResourceStrings.agwv(115660);
            grpMode.ResumeLayout(false);
            grpMode.PerformLayout();
            ((ISupportInitialize)nudX).EndInit();
            ((ISupportInitialize)nudY).EndInit();
            ((ISupportInitialize)nudWidth).EndInit();
            ((ISupportInitialize)nudHeight).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}

/*
 * Lets the user choose a new image size either as percentages or as pixel dimensions, optionally
 * locked to the source aspect ratio, and builds a resampling filter for the chosen method when OK
 * is pressed. Edits in any of the four number fields are coalesced through QueueUpdate and
 * BeginInvoke, and ProcessQueuedUpdate then recomputes the other fields. The loadingValues flag
 * stops those programmatic writes from queuing further updates. The pixel fields are kept in step
 * in both modes and are what the final size is read from. ImageSize must be set before the dialog
 * loads, and Filter is read after it closes with OK. The nested ResizeFilter does the resampling
 * on 32-bit ARGB pixels, and FlatCheckBox draws the aspect-ratio check box in theme colours.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using AForge.Imaging;
using AForge.Imaging.Filters;
using Common;
using ControlTheming;
using Localization;
using Ui.Wheel;
using z;

namespace am
{
    /// <summary>
    /// Resize dialog: the new size is entered either in percent or in pixels,
    /// optionally keeping the aspect ratio, and a resampling method is chosen.
    /// </summary>
    public class FilterDialog : Form
    {
        /// <summary>
        /// Upper bound for either side, used both to clamp the pixel fields and to validate on OK;
        /// it equals the pixel fields' Maximum of 65536 set in InitializeComponent.
        /// </summary>
        private const int MaxDimension = 65536;
        /// <summary>
        /// Upper bound on width times height, 2^28 pixels: 16384 × 16384 is exactly at the limit,
        /// while 65536 × 4097 is rejected even though each side is within MaxDimension.
        /// </summary>
        private const long MaxPixelCount = 268435456L;

        /// <summary>
        /// Source image size; every percent/pixel conversion divides by its width or height, so it
        /// should hold positive sides before Load runs.
        /// </summary>
        private Size imageSize;
        /// <summary>
        /// Assigned only in btnOk_Click, so it stays null if the dialog is cancelled.
        /// </summary>
        private IFilter image_Filter;
        /// <summary>
        /// Set around every programmatic write to the number fields so that their ValueChanged and
        /// TextChanged handlers return without queuing, otherwise each recomputation would trigger
        /// another one.
        /// </summary>
        private bool loadingValues;
        /// <summary>
        /// True while a ProcessQueuedUpdate call is posted and not yet run, so a burst of events
        /// posts only one call.
        /// </summary>
        private bool updateQueued;
        /// <summary>
        /// Field whose edit drives the next recomputation; later events overwrite it, so when
        /// several fields change before the posted call runs, only the last one counts.
        /// </summary>
        private NumericUpDown pendingSource;
        private RadioButton rbMethodPartPerc;
        private WheelNumericUpDown nudPartPercX;
        private Label label1;
        private Label label2;
        private WheelNumericUpDown nudPartPercY;
        private Label label6;
        private Label label7;
        private PictureBox picLine1;
        private RadioButton rbMethodPartCustom;
        private Label label4;
        private WheelNumericUpDown nudPartCustomX;
        private Label label5;
        private WheelNumericUpDown nudPartCustomY;
        private PictureBox picLine2;
        private Label label3;
        private ChoiceBox cbMethod;
        private Button btnOk;
        private Button btnCancel;
        private FlatCheckBox cbUniformScale;
        /// <summary>
        /// Wrapper returned by ThemeApplier.WrapAsThemedForm, held in a field for the form's
        /// lifetime.
        /// </summary>
        private readonly object themeHost;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Copied into the pixel fields by FilterDialog_Load, so it has to be set before the dialog
        /// is shown.
        /// </summary>
        public Size ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; }
        }

        /// <summary>
        /// Resize filter built by btnOk_Click for the chosen size and method.
        /// </summary>
        public IFilter Filter
        {
            get { return image_Filter; }
        }

        /// <summary>
        /// ApplyLocalization must follow InitializeComponent because it writes into the controls
        /// created there, and ApplyTheme likewise needs the number fields, separator lines and
        /// check box to exist.
        /// </summary>
        public FilterDialog()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ThemeApplier.ThemeFormWindow(this);
            UpdateStyles();
            InitializeComponent();
            ApplyLocalization();
            themeHost = ThemeApplier.WrapAsThemedForm(this);
            ApplyTheme();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            GC.KeepAlive(themeHost);
        }

        private static string Res(int id)
        {
            return (string)ir.ResourceStrings.agwv(id);
        }

        /// <summary>
        /// Resource text passed through CultureSettings.ResolveCultureName; used for visible
        /// strings, while Res alone supplies control names and the designer's placeholder texts.
        /// </summary>
        private static string Localize(int id)
        {
            return (string)CultureSettings.ResolveCultureName(Res(id));
        }

        /// <summary>
        /// Replaces the texts set in InitializeComponent. The method list is rebuilt here, and its
        /// order must match the switch in btnOk_Click, where indices 0 to 5 select nearest,
        /// bilinear, bicubic, Mitchell, Lanczos radius 2 and Lanczos radius 3.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Localize(118198);
            rbMethodPartPerc.Text = Localize(118224);
            rbMethodPartCustom.Text = Localize(118252);
            label1.Text = Localize(118280);
            label2.Text = Localize(118304);
            label4.Text = Localize(118280);
            label5.Text = Localize(118304);
            cbUniformScale.Text = Localize(114694);
            label3.Text = Localize(118330);
            btnOk.Text = Localize(7600);
            btnCancel.Text = Localize(7620);

            // Clearing the list drops the selection, so the previous index is restored when still
            // in range; InitializeComponent selects nothing, so on the first call there is nothing
            // to restore and Load makes the initial choice.
            int selected = cbMethod.SelectedIndex;
            cbMethod.Items.Clear();
            cbMethod.Items.AddRange(new object[] { Localize(118360), Localize(118404), Localize(118450), Localize(118494), Localize(118540), Localize(118586) });
            if (selected >= 0 && selected < cbMethod.Items.Count)
                cbMethod.SelectedIndex = selected;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Percent fields accept 0.01 to 10000 with two decimals (the Minimum
        /// bits with flags 131072 encode scale 2, i.e. 1 × 10^-2), pixel fields accept 1 to 65536,
        /// and each number field forwards ValueChanged, TextChanged, Enter and MouseDown so
        /// spinning, typing, focusing and clicking all take effect. Initial values and most texts
        /// set here are overwritten by FilterDialog_Load and ApplyLocalization.
        /// </summary>
        private void InitializeComponent()
        {
            rbMethodPartPerc = new RadioButton();
            nudPartPercX = new WheelNumericUpDown();
            label1 = new Label();
            label2 = new Label();
            nudPartPercY = new WheelNumericUpDown();
            label6 = new Label();
            label7 = new Label();
            picLine1 = new PictureBox();
            rbMethodPartCustom = new RadioButton();
            label4 = new Label();
            nudPartCustomX = new WheelNumericUpDown();
            label5 = new Label();
            nudPartCustomY = new WheelNumericUpDown();
            cbUniformScale = new FlatCheckBox();
            picLine2 = new PictureBox();
            label3 = new Label();
            cbMethod = new ChoiceBox();
            btnOk = new Button();
            btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)nudPartPercX).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudPartPercY).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudPartCustomX).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudPartCustomY).BeginInit();
            SuspendLayout();
            // rbMethodPartPerc
            rbMethodPartPerc.Checked = true;
            rbMethodPartPerc.Location = new Point(10, 10);
            rbMethodPartPerc.Name = Res(118632);
            rbMethodPartPerc.Size = new Size(120, 20);
            rbMethodPartPerc.TabIndex = 0;
            rbMethodPartPerc.TabStop = true;
            rbMethodPartPerc.Text = Res(118660);
            rbMethodPartPerc.CheckedChanged += rbMethodPartPerc_CheckedChanged;
            // nudPartPercX
            nudPartPercX.DecimalPlaces = 2;
            nudPartPercX.Increment = new decimal(new int[] { 1, 0, 0, 0 });
            nudPartPercX.Location = new Point(100, 35);
            nudPartPercX.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            nudPartPercX.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            nudPartPercX.Name = Res(118694);
            nudPartPercX.Size = new Size(100, 20);
            nudPartPercX.TabIndex = 1;
            nudPartPercX.TextAlign = HorizontalAlignment.Right;
            nudPartPercX.Value = new decimal(new int[] { 200, 0, 0, 0 });
            nudPartPercX.ValueChanged += nudPartPercX_ValueChanged;
            nudPartPercX.TextChanged += nudPartPercX_TextChanged;
            nudPartPercX.Enter += nudPartPerc_Enter;
            nudPartPercX.MouseDown += nudPartPerc_MouseDown;
            // label1
            label1.Location = new Point(30, 38);
            label1.Name = Res(118716);
            label1.Size = new Size(60, 14);
            label1.TabIndex = 12;
            label1.Text = Res(118752);
            // label2
            label2.Location = new Point(30, 63);
            label2.Name = Res(118820);
            label2.Size = new Size(60, 14);
            label2.TabIndex = 14;
            label2.Text = Res(118858);
            // nudPartPercY
            nudPartPercY.DecimalPlaces = 2;
            nudPartPercY.Increment = new decimal(new int[] { 1, 0, 0, 0 });
            nudPartPercY.Location = new Point(100, 60);
            nudPartPercY.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            nudPartPercY.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            nudPartPercY.Name = Res(118878);
            nudPartPercY.Size = new Size(100, 20);
            nudPartPercY.TabIndex = 2;
            nudPartPercY.TextAlign = HorizontalAlignment.Right;
            nudPartPercY.Value = new decimal(new int[] { 200, 0, 0, 0 });
            nudPartPercY.ValueChanged += nudPartPercY_ValueChanged;
            nudPartPercY.TextChanged += nudPartPercY_TextChanged;
            nudPartPercY.Enter += nudPartPerc_Enter;
            nudPartPercY.MouseDown += nudPartPerc_MouseDown;
            // label6
            label6.Location = new Point(205, 38);
            label6.Name = Res(118770);
            label6.Size = new Size(20, 14);
            label6.TabIndex = 13;
            label6.Text = Res(115902);
            // label7
            label7.Location = new Point(205, 63);
            label7.Name = Res(118912);
            label7.Size = new Size(20, 14);
            label7.TabIndex = 15;
            label7.Text = Res(115902);
            // picLine1
            picLine1.Location = new Point(10, 90);
            picLine1.Name = Res(118964);
            picLine1.Size = new Size(215, 2);
            picLine1.TabIndex = 2;
            picLine1.TabStop = false;
            // rbMethodPartCustom
            rbMethodPartCustom.Location = new Point(10, 100);
            rbMethodPartCustom.Name = Res(118990);
            rbMethodPartCustom.Size = new Size(100, 20);
            rbMethodPartCustom.TabIndex = 2;
            rbMethodPartCustom.Text = Res(119014);
            rbMethodPartCustom.CheckedChanged += rbMethodPartCustom_CheckedChanged;
            // label4
            label4.Location = new Point(30, 128);
            label4.Name = Res(7672);
            label4.Size = new Size(44, 14);
            label4.TabIndex = 3;
            label4.Text = Res(118752);
            // nudPartCustomX
            nudPartCustomX.Location = new Point(100, 125);
            nudPartCustomX.Maximum = new decimal(new int[] { 65536, 0, 0, 0 });
            nudPartCustomX.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudPartCustomX.Name = Res(119048);
            nudPartCustomX.Size = new Size(100, 20);
            nudPartCustomX.TabIndex = 4;
            nudPartCustomX.TextAlign = HorizontalAlignment.Right;
            nudPartCustomX.Value = new decimal(new int[] { 1, 0, 0, 0 });
            nudPartCustomX.ValueChanged += nudPartCustomX_ValueChanged;
            nudPartCustomX.TextChanged += nudPartCustomX_TextChanged;
            nudPartCustomX.Enter += nudPartCustom_Enter;
            nudPartCustomX.MouseDown += nudPartCustom_MouseDown;
            // label5
            label5.Location = new Point(30, 153);
            label5.Name = Res(7698);
            label5.Size = new Size(60, 14);
            label5.TabIndex = 5;
            label5.Text = Res(118858);
            // nudPartCustomY
            nudPartCustomY.Location = new Point(100, 150);
            nudPartCustomY.Maximum = new decimal(new int[] { 65536, 0, 0, 0 });
            nudPartCustomY.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudPartCustomY.Name = Res(119068);
            nudPartCustomY.Size = new Size(100, 20);
            nudPartCustomY.TabIndex = 6;
            nudPartCustomY.TextAlign = HorizontalAlignment.Right;
            nudPartCustomY.Value = new decimal(new int[] { 1, 0, 0, 0 });
            nudPartCustomY.ValueChanged += nudPartCustomY_ValueChanged;
            nudPartCustomY.TextChanged += nudPartCustomY_TextChanged;
            nudPartCustomY.Enter += nudPartCustom_Enter;
            nudPartCustomY.MouseDown += nudPartCustom_MouseDown;
            // cbUniformScale
            cbUniformScale.Checked = true;
            cbUniformScale.CheckState = CheckState.Checked;
            cbUniformScale.Location = new Point(30, 180);
            cbUniformScale.Name = Res(119090);
            cbUniformScale.Size = new Size(150, 20);
            cbUniformScale.TabIndex = 7;
            cbUniformScale.Text = Res(119114);
            cbUniformScale.CheckedChanged += cbUniformScale_CheckedChanged;
            // picLine2
            picLine2.Location = new Point(10, 205);
            picLine2.Name = Res(119154);
            picLine2.Size = new Size(215, 2);
            picLine2.TabIndex = 9;
            picLine2.TabStop = false;
            // label3
            label3.Location = new Point(10, 218);
            label3.Name = Res(7730);
            label3.Size = new Size(85, 14);
            label3.TabIndex = 8;
            label3.Text = Res(119180);
            // cbMethod
            cbMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            cbMethod.FormattingEnabled = true;
            cbMethod.Items.AddRange(new object[] { Res(119214), Res(119252), Res(119272), Res(119290), Res(119310), Res(119330) });
            cbMethod.Location = new Point(100, 215);
            cbMethod.Name = Res(119350);
            cbMethod.Size = new Size(100, 20);
            cbMethod.TabIndex = 9;
            // btnOk
            btnOk.FlatStyle = FlatStyle.Flat;
            btnOk.Location = new Point(38, 255);
            btnOk.Name = Res(115174);
            btnOk.Size = new Size(75, 28);
            btnOk.TabIndex = 10;
            btnOk.Text = Res(7840);
            btnOk.Click += btnOk_Click;
            // btnCancel
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Location = new Point(130, 255);
            btnCancel.Name = Res(115128);
            btnCancel.Size = new Size(75, 28);
            btnCancel.TabIndex = 11;
            btnCancel.Text = Res(7866);
            // FilterDialog
            AcceptButton = btnOk;
            AutoScaleBaseSize = new Size(5, 13);
            CancelButton = btnCancel;
            ClientSize = new Size(236, 293);
            Controls.AddRange(new Control[] { btnCancel, btnOk, cbMethod, label3, picLine2, cbUniformScale, nudPartCustomY, label5,
                nudPartCustomX, label4, rbMethodPartCustom, picLine1, label7, nudPartPercY, label2, label6, label1, nudPartPercX, rbMethodPartPerc });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = Res(119376);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Res(119400);
            Load += FilterDialog_Load;
            ((System.ComponentModel.ISupportInitialize)nudPartPercX).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudPartPercY).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudPartCustomX).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudPartCustomY).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Sets what the layout code leaves at defaults: single-line borders on the number fields,
        /// the two PictureBoxes coloured as separator lines, and the check box palette that
        /// FlatCheckBox.OnPaint reads.
        /// </summary>
        private void ApplyTheme()
        {
            nudPartPercX.BorderStyle = BorderStyle.FixedSingle;
            nudPartPercY.BorderStyle = BorderStyle.FixedSingle;
            nudPartCustomX.BorderStyle = BorderStyle.FixedSingle;
            nudPartCustomY.BorderStyle = BorderStyle.FixedSingle;
            picLine1.BackColor = ThemeApplier.BorderShade;
            picLine2.BackColor = ThemeApplier.BorderShade;
            cbUniformScale.ForeColor = ThemeApplier.MutedText;
            cbUniformScale.DisabledTextColor = Color.FromArgb(145, 145, 145);
            cbUniformScale.BoxColor = ThemeApplier.MidShade;
            cbUniformScale.BorderColor = ThemeApplier.BorderShade;
            cbUniformScale.CheckColor = ThemeApplier.MutedText;
        }

        /// <summary>
        /// The pair belonging to the unselected mode becomes read-only but stays enabled, so its
        /// Enter and MouseDown still fire and can switch the mode back; only the text colour shows
        /// which pair is active.
        /// </summary>
        private void UpdateModeState()
        {
            bool percentMode = rbMethodPartPerc.Checked;
            nudPartPercX.ReadOnly = !percentMode;
            nudPartPercY.ReadOnly = !percentMode;
            nudPartCustomX.ReadOnly = percentMode;
            nudPartCustomY.ReadOnly = percentMode;
            StyleInput(nudPartPercX, percentMode);
            StyleInput(nudPartPercY, percentMode);
            StyleInput(nudPartCustomX, !percentMode);
            StyleInput(nudPartCustomY, !percentMode);
        }

        /// <summary>
        /// Always re-enables the control, since a disabled field could not receive the focus or
        /// clicks that switch modes.
        /// </summary>
        private static void StyleInput(Control control, bool active)
        {
            control.Enabled = true;
            control.BackColor = ThemeApplier.MidShade;
            control.ForeColor = active ? ThemeApplier.LightText : ThemeApplier.MutedText;
        }

        /// <summary>
        /// Percent fields start at 100 with no decimals and pixel fields at the image size clamped
        /// to 1..65536, all under loadingValues so nothing is queued; then the inputs are styled
        /// and index 2, which btnOk_Click maps to bicubic, becomes the default method.
        /// </summary>
        private void FilterDialog_Load(object sender, EventArgs e)
        {
            loadingValues = true;
            SetValue(nudPartPercX, 100m, 0);
            SetValue(nudPartPercY, 100m, 0);
            SetClampedValue(nudPartCustomX, imageSize.Width);
            SetClampedValue(nudPartCustomY, imageSize.Height);
            loadingValues = false;
            UpdateModeState();
            cbMethod.SelectedIndex = 2;
        }

        /// <summary>
        /// Both radio buttons raise CheckedChanged when the mode flips, one on checking and one on
        /// unchecking, so UpdateModeState runs twice per switch; it only assigns state, so the
        /// repeat is harmless.
        /// </summary>
        private void rbMethodPartCustom_CheckedChanged(object sender, EventArgs e)
        {
            cbUniformScale.Enabled = true;
            cbUniformScale.ForeColor = ThemeApplier.LightText;
            UpdateModeState();
        }

        private void rbMethodPartPerc_CheckedChanged(object sender, EventArgs e)
        {
            cbUniformScale.Enabled = true;
            cbUniformScale.ForeColor = ThemeApplier.LightText;
            UpdateModeState();
        }

        /// <summary>
        /// Focusing or clicking a percent field selects percent mode, which is how the read-only
        /// pair is brought back into use.
        /// </summary>
        private void nudPartPerc_Enter(object sender, EventArgs e)
        {
            if (!rbMethodPartPerc.Checked)
                rbMethodPartPerc.Checked = true;
        }

        private void nudPartPerc_MouseDown(object sender, MouseEventArgs e)
        {
            if (!rbMethodPartPerc.Checked)
                rbMethodPartPerc.Checked = true;
        }

        /// <summary>
        /// Same as the percent handlers, for pixel mode.
        /// </summary>
        private void nudPartCustom_Enter(object sender, EventArgs e)
        {
            if (!rbMethodPartCustom.Checked)
                rbMethodPartCustom.Checked = true;
        }

        private void nudPartCustom_MouseDown(object sender, MouseEventArgs e)
        {
            if (!rbMethodPartCustom.Checked)
                rbMethodPartCustom.Checked = true;
        }

        /// <summary>
        /// All four fields send both ValueChanged and TextChanged through QueueUpdate, so a
        /// keystroke is handled as soon as the text changes, not only once the control commits it
        /// as a Value.
        /// </summary>
        private void nudPartPercX_ValueChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartPercX);
        }

        private void nudPartPercX_TextChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartPercX);
        }

        private void nudPartPercY_ValueChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartPercY);
        }

        private void nudPartPercY_TextChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartPercY);
        }

        /// <summary>
        /// Turns percent factors into whole pixels, rounding and clamping to 1..65536; a null
        /// argument falls back to the field's current Value. For 800 × 600 at 50% and 33.33%, width
        /// is 400 and height round(199.98) = 200. Math.Round on decimal rounds halves to even, so
        /// 2.5 becomes 2.
        /// </summary>
        private void UpdatePixelsFromPercent(decimal? percentX, decimal? percentY)
        {
            decimal factorX = (percentX.HasValue ? percentX.GetValueOrDefault() : nudPartPercX.Value) / 100m;
            decimal factorY = (percentY.HasValue ? percentY.GetValueOrDefault() : nudPartPercY.Value) / 100m;
            loadingValues = true;
            SetClampedValue(nudPartCustomX, (long)Math.Round(factorX * imageSize.Width));
            SetClampedValue(nudPartCustomY, (long)Math.Round(factorY * imageSize.Height));
            loadingValues = false;
        }

        private void nudPartCustomX_ValueChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartCustomX);
        }

        private void nudPartCustomX_TextChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartCustomX);
        }

        private void nudPartCustomY_ValueChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartCustomY);
        }

        private void nudPartCustomY_TextChanged(object sender, EventArgs e)
        {
            if (loadingValues)
                return;
            QueueUpdate(nudPartCustomY);
        }

        /// <summary>
        /// Posts ProcessQueuedUpdate to the message loop with BeginInvoke, so the recomputation
        /// runs after the current event has finished instead of re-entering a field while it is
        /// still updating its own text. Nothing is posted when a call is already pending, or when
        /// the form is disposed or has no handle yet, since BeginInvoke needs a live handle.
        /// </summary>
        private void QueueUpdate(NumericUpDown source)
        {
            pendingSource = source;
            if (updateQueued || IsDisposed || !IsHandleCreated)
                return;

            updateQueued = true;
            try
            {
                BeginInvoke(new MethodInvoker(ProcessQueuedUpdate));
            }
            catch (InvalidOperationException)
            {
                // BeginInvoke can still throw if the handle is lost; clearing the flag lets a
                // later edit post again instead of blocking updates for good.
                updateQueued = false;
            }
        }

        /// <summary>
        /// Clears the pending state before dispatching so an edit arriving later posts a fresh
        /// call; returns early if loadingValues is set at that moment or the source control has
        /// been disposed.
        /// </summary>
        private void ProcessQueuedUpdate()
        {
            updateQueued = false;
            NumericUpDown source = pendingSource;
            pendingSource = null;
            if (loadingValues || source == null || source.IsDisposed)
                return;

            // Each target method acts only when its field belongs to the active mode, so events
            // from the inactive, read-only pair change nothing.
            if (source == nudPartPercX)
                OnPercentWidthChanged();
            else if (source == nudPartPercY)
                OnPercentHeightChanged();
            else if (source == nudPartCustomX)
                OnPixelWidthChanged();
            else if (source == nudPartCustomY)
                OnPixelHeightChanged();
        }

        /// <summary>
        /// Makes the field show as many decimals as were typed, at most two, so the text is not
        /// padded mid-typing; mirrors the value to the height field when the ratio is locked, then
        /// recomputes both pixel fields. With the lock on and an 800 × 600 image, typing 75 sets
        /// height to 75% and the pixels to 600 × 450.
        /// </summary>
        private void OnPercentWidthChanged()
        {
            if (!rbMethodPartPerc.Checked)
                return;

            decimal percentX;
            // Returns without change while the text is unfinished or not a number, so the user can
            // keep typing.
            if (!TryReadValue(nudPartPercX, out percentX))
                return;

            int decimals = CountDecimals(nudPartPercX.Text);
            // Read before the lock may overwrite it, so without the lock the height percent keeps
            // its own value.
            decimal percentY = nudPartPercY.Value;
            loadingValues = true;
            SetDecimalPlaces(nudPartPercX, decimals);
            loadingValues = false;

            if (cbUniformScale.Checked)
            {
                percentY = percentX;
                loadingValues = true;
                SetValue(nudPartPercY, percentY, decimals);
                loadingValues = false;
            }

            UpdatePixelsFromPercent(percentX, percentY);
        }

        /// <summary>
        /// Mirror of OnPercentWidthChanged with the width and height fields swapped.
        /// </summary>
        private void OnPercentHeightChanged()
        {
            if (!rbMethodPartPerc.Checked)
                return;

            decimal percentY;
            if (!TryReadValue(nudPartPercY, out percentY))
                return;

            int decimals = CountDecimals(nudPartPercY.Text);
            decimal percentX = nudPartPercX.Value;
            loadingValues = true;
            SetDecimalPlaces(nudPartPercY, decimals);
            loadingValues = false;

            if (cbUniformScale.Checked)
            {
                percentX = percentY;
                loadingValues = true;
                SetValue(nudPartPercX, percentX, decimals);
                loadingValues = false;
            }

            UpdatePixelsFromPercent(percentX, percentY);
        }

        /// <summary>
        /// Rounds the typed width to a whole pixel within 1..65536; with the lock on, derives the
        /// height from the source aspect ratio, then rewrites both percent fields. For 800 × 600,
        /// width 1000 gives height round(1000 × 600 / 800) = 750 and percents 125.00 and 125.00.
        /// </summary>
        private void OnPixelWidthChanged()
        {
            if (!rbMethodPartCustom.Checked)
                return;

            decimal value;
            if (!TryReadValue(nudPartCustomX, out value))
                return;

            int newWidth = ClampDimension((long)Math.Round(value));
            // Without the lock the height field keeps its current value, truncated to int.
            int newHeight = (int)nudPartCustomY.Value;

            if (cbUniformScale.Checked)
            {
                newHeight = ClampDimension((long)Math.Round((double)newWidth * imageSize.Height / imageSize.Width));
                loadingValues = true;
                SetClampedValue(nudPartCustomY, newHeight);
                loadingValues = false;
            }

            UpdatePercentFromPixels(newWidth, newHeight);
        }

        /// <summary>
        /// Mirror of OnPixelWidthChanged: the height drives and the width is derived as height ×
        /// source width / source height.
        /// </summary>
        private void OnPixelHeightChanged()
        {
            if (!rbMethodPartCustom.Checked)
                return;

            decimal value;
            if (!TryReadValue(nudPartCustomY, out value))
                return;

            int newHeight = ClampDimension((long)Math.Round(value));
            int newWidth = (int)nudPartCustomX.Value;

            if (cbUniformScale.Checked)
            {
                newWidth = ClampDimension((long)Math.Round((double)newHeight * imageSize.Width / imageSize.Height));
                loadingValues = true;
                SetClampedValue(nudPartCustomX, newWidth);
                loadingValues = false;
            }

            UpdatePercentFromPixels(newWidth, newHeight);
        }

        /// <summary>
        /// Turning the lock on re-runs the width handler of the active mode so the height is
        /// brought into ratio at once; turning it off leaves every field as it is.
        /// </summary>
        private void cbUniformScale_CheckedChanged(object sender, EventArgs e)
        {
            if (loadingValues || !cbUniformScale.Checked)
                return;

            if (rbMethodPartPerc.Checked)
                nudPartPercX_ValueChanged(nudPartPercX, EventArgs.Empty);
            else
                nudPartCustomX_ValueChanged(nudPartCustomX, EventArgs.Empty);
        }

        /// <summary>
        /// Both fields switch to two decimals; 333 px of a 1000 px side gives round(33.3, 2), shown
        /// as 33.30.
        /// </summary>
        private void UpdatePercentFromPixels(int newWidth, int newHeight)
        {
            loadingValues = true;
            SetValue(nudPartPercX, Math.Round(newWidth * 100m / imageSize.Width, 2), 2);
            SetValue(nudPartPercY, Math.Round(newHeight * 100m / imageSize.Height, 2), 2);
            loadingValues = false;
        }

        /// <summary>
        /// Clamps first to 1..MaxDimension and then to the control's own range, because assigning a
        /// NumericUpDown Value outside Minimum..Maximum throws ArgumentOutOfRangeException.
        /// </summary>
        private static void SetClampedValue(NumericUpDown control, long value)
        {
            decimal clamped = ClampDimension(value);
            if (clamped < control.Minimum)
                control.Value = control.Minimum;
            else if (clamped > control.Maximum)
                control.Value = control.Maximum;
            else
                control.Value = clamped;
        }

        /// <summary>
        /// Decimal places are applied before the value so the text is formatted with the new
        /// precision; out-of-range values are pinned to the nearest bound instead of throwing.
        /// </summary>
        private static void SetValue(NumericUpDown control, decimal value, int? decimals)
        {
            if (decimals.HasValue)
                SetDecimalPlaces(control, decimals.Value);

            if (value < control.Minimum)
            {
                control.Value = control.Minimum;
                return;
            }
            if (value > control.Maximum)
            {
                control.Value = control.Maximum;
                return;
            }
            control.Value = value;
        }

        /// <summary>
        /// Clamps to 0..2, the precision the percent fields are built with, and assigns only on
        /// change, since each assignment reformats the displayed text.
        /// </summary>
        private static void SetDecimalPlaces(NumericUpDown control, int decimals)
        {
            if (decimals < 0)
                decimals = 0;
            else if (decimals > 2)
                decimals = 2;

            if (control.DecimalPlaces != decimals)
                control.DecimalPlaces = decimals;
        }

        /// <summary>
        /// Counts the digits after the last decimal separator, capped at 2, trying the current
        /// culture's separator first and then a second separator string from the resources. With
        /// '.' as separator, '12.345' has it at index 2, giving 6 − 2 − 1 = 3, capped to 2; '12'
        /// gives 0.
        /// </summary>
        private static int CountDecimals(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            int index = text.LastIndexOf(separator, StringComparison.Ordinal);
            if (index < 0 && separator != Res(119428))
                index = text.LastIndexOf(Res(119428), StringComparison.Ordinal);
            if (index < 0)
                return 0;

            int decimals = text.Length - index - separator.Length;
            if (decimals < 0)
                return 0;
            return decimals <= 2 ? decimals : 2;
        }

        /// <summary>
        /// Parses the current text with the current culture instead of using Value, which can still
        /// hold the previous number while typing. Text ending in either separator counts as
        /// unfinished and fails; a number outside the field's range is pinned and still succeeds,
        /// so 20000 in a percent field yields 10000.
        /// </summary>
        private static bool TryReadValue(NumericUpDown control, out decimal value)
        {
            string text = control.Text;
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (!string.IsNullOrEmpty(text) &&
                (text.EndsWith(separator, StringComparison.Ordinal) || text.EndsWith(Res(119428), StringComparison.Ordinal)))
            {
                value = 0m;
                return false;
            }

            if (!decimal.TryParse(control.Text, out value))
                return false;

            if (value < control.Minimum)
                value = control.Minimum;
            else if (value > control.Maximum)
                value = control.Maximum;
            return true;
        }

        /// <summary>
        /// Takes the final size from the pixel fields, which both modes keep current, checks it
        /// against the limits and builds the filter for the selected method. A rejected size or any
        /// exception shows a message and keeps the dialog open; only success sets DialogResult.OK
        /// and closes.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                int newWidth = (int)nudPartCustomX.Value;
                int newHeight = (int)nudPartCustomY.Value;
                if (!IsSizeAllowed(newWidth, newHeight))
                {
                    // The message template receives MaxDimension and MaxPixelCount as its two
                    // format arguments.
                    MessageDialogs.ShowMessage(string.Format(Localize(119434), MaxDimension, MaxPixelCount), Localize(119480), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                    return;
                }

                // Index order matches the method list filled in ApplyLocalization.
                switch (cbMethod.SelectedIndex)
                {
                    case 0:
                        image_Filter = ResizeFilter.Nearest(newWidth, newHeight);
                        break;
                    case 1:
                        image_Filter = ResizeFilter.Bilinear(newWidth, newHeight);
                        break;
                    case 2:
                        image_Filter = ResizeFilter.Bicubic(newWidth, newHeight);
                        break;
                    case 3:
                        image_Filter = ResizeFilter.Mitchell(newWidth, newHeight);
                        break;
                    case 4:
                        // The Lanczos cases differ only in radius, which is also the support: 2 or
                        // 3 source pixels on each side when not shrinking.
                        image_Filter = ResizeFilter.Lanczos(newWidth, newHeight, 2d);
                        break;
                    case 5:
                        image_Filter = ResizeFilter.Lanczos(newWidth, newHeight, 3d);
                        break;
                }

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception)
            {
                MessageDialogs.ShowMessage(Localize(119516), Localize(119480), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Pins a long into 1..MaxDimension before narrowing, so a large rounded product cannot
        /// overflow the int cast.
        /// </summary>
        private static int ClampDimension(long value)
        {
            if (value < 1L)
                return 1;
            if (value > MaxDimension)
                return MaxDimension;
            return (int)value;
        }

        /// <summary>
        /// The product is formed in long because 65536 × 65536 already exceeds int.MaxValue.
        /// </summary>
        private static bool IsSizeAllowed(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return false;
            if (width > MaxDimension || height > MaxDimension)
                return false;
            return (long)width * (long)height <= MaxPixelCount;
        }

        /// <summary>
        /// Resamples a bitmap to a fixed size, either by nearest neighbour or
        /// with a separable convolution kernel.
        /// </summary>
        private sealed class ResizeFilter : IFilter
        {
            /// <summary>
            /// Nearest copies one source pixel per result pixel; Kernel weights neighbouring pixels
            /// with the kernel delegate.
            /// </summary>
            private enum ResampleMode
            {
                Nearest,
                Kernel
            }

            private readonly ResampleMode mode;
            /// <summary>
            /// Weight as a function of distance in source pixels; null in Nearest mode, where it is
            /// never called.
            /// </summary>
            private readonly Func<double, double> kernel;
            /// <summary>
            /// Half-width of the kernel in source pixels at scale 1; ComputeContributions widens it
            /// when shrinking.
            /// </summary>
            private readonly double support;
            private readonly int width;
            private readonly int height;

            /// <summary>
            /// Target sides are clamped to at least 1 and support to at least 0.5, so every
            /// contribution window covers some source pixel.
            /// </summary>
            private ResizeFilter(int newWidth, int newHeight, ResampleMode resampleMode, double kernelSupport, Func<double, double> kernelFunction)
            {
                width = Math.Max(1, newWidth);
                height = Math.Max(1, newHeight);
                mode = resampleMode;
                support = Math.Max(0.5, kernelSupport);
                kernel = kernelFunction;
            }

            public static ResizeFilter Nearest(int newWidth, int newHeight)
            {
                return new ResizeFilter(newWidth, newHeight, ResampleMode.Nearest, 0.5, null);
            }

            public static ResizeFilter Bilinear(int newWidth, int newHeight)
            {
                return new ResizeFilter(newWidth, newHeight, ResampleMode.Kernel, 1d, Triangle);
            }

            public static ResizeFilter Bicubic(int newWidth, int newHeight)
            {
                return new ResizeFilter(newWidth, newHeight, ResampleMode.Kernel, 2d, CatmullRom);
            }

            public static ResizeFilter Mitchell(int newWidth, int newHeight)
            {
                return new ResizeFilter(newWidth, newHeight, ResampleMode.Kernel, 2d, MitchellNetravali);
            }

            public static ResizeFilter Lanczos(int newWidth, int newHeight, double radius)
            {
                // The lambda captures radius, so the kernel cut-off and the support stay equal.
                return new ResizeFilter(newWidth, newHeight, ResampleMode.Kernel, radius, x => LanczosKernel(x, radius));
            }

            /// <summary>
            /// Works on a private 32-bit ARGB copy from EnsureFormat and disposes it; the caller's
            /// bitmap is not modified and the returned bitmap belongs to the caller. Pixels are
            /// copied out of the locked bits into managed arrays, resampled there, and copied back
            /// into the result in one block.
            /// </summary>
            public Bitmap Apply(Bitmap image)
            {
                if (image == null)
                    throw new ArgumentNullException(Res(123392));

                Bitmap source = EnsureFormat(image);
                try
                {
                    Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                    // Mono reports 0 dpi for bitmaps made in memory, which SetResolution refuses.
                    if (image.HorizontalResolution > 0f && image.VerticalResolution > 0f)
                        result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                    Rectangle sourceRect = new Rectangle(0, 0, source.Width, source.Height);
                    Rectangle resultRect = new Rectangle(0, 0, width, height);
                    BitmapData sourceData = source.LockBits(sourceRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    BitmapData resultData = result.LockBits(resultRect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        // Row length in bytes including padding; both buffers are sized by it and
                        // every row offset below is a multiple of it.
                        int sourceStride = Math.Abs(sourceData.Stride);
                        int resultStride = Math.Abs(resultData.Stride);
                        byte[] sourcePixels = new byte[sourceStride * source.Height];
                        byte[] resultPixels = new byte[resultStride * height];
                        Marshal.Copy(sourceData.Scan0, sourcePixels, 0, sourcePixels.Length);

                        if (mode == ResampleMode.Nearest)
                        {
                            ResizeNearest(source.Width, source.Height, sourceStride, resultStride, sourcePixels, resultPixels);
                        }
                        else
                        {
                            // Scale is source pixels per result pixel, so above 1 means shrinking.
                            // Each axis's contributions are computed once and shared by all rows,
                            // and rows run in parallel because each writes only its own slice of
                            // resultPixels.
                            double scaleX = (double)source.Width / width;
                            double scaleY = (double)source.Height / height;
                            Contribution[] xContrib = ComputeContributions(source.Width, width, scaleX);
                            Contribution[] yContrib = ComputeContributions(source.Height, height, scaleY);
                            Parallel.For(0, height, y => ResampleRow(y, xContrib, yContrib, sourceStride, resultStride, sourcePixels, resultPixels));
                        }

                        Marshal.Copy(resultPixels, 0, resultData.Scan0, resultPixels.Length);
                    }
                    finally
                    {
                        source.UnlockBits(sourceData);
                        result.UnlockBits(resultData);
                    }
                    return result;
                }
                finally
                {
                    source.Dispose();
                }
            }

            /// <summary>
            /// Maps each result pixel's centre back into the source and copies the four bytes found
            /// there. Shrinking 10 columns to 4 gives scale 2.5, so x = 0..3 read source columns
            /// floor(1.25) = 1, then 3, 6 and 8.
            /// </summary>
            private void ResizeNearest(int sourceWidth, int sourceHeight, int sourceStride, int resultStride, byte[] sourcePixels, byte[] resultPixels)
            {
                int[] xMap = new int[width];
                double scaleX = (double)sourceWidth / width;
                double scaleY = (double)sourceHeight / height;

                for (int x = 0; x < width; x++)
                {
                    int sourceX = (int)Math.Floor((x + 0.5) * scaleX);
                    if (sourceX < 0)
                        sourceX = 0;
                    else if (sourceX >= sourceWidth)
                        sourceX = sourceWidth - 1;
                    // Stored as a byte offset at four bytes per pixel, so the inner loop adds it
                    // directly.
                    xMap[x] = sourceX * 4;
                }

                Parallel.For(0, height, y =>
                {
                    int sourceY = (int)Math.Floor((y + 0.5) * scaleY);
                    if (sourceY < 0)
                        sourceY = 0;
                    else if (sourceY >= sourceHeight)
                        sourceY = sourceHeight - 1;

                    int sourceRow = sourceY * sourceStride;
                    int resultRow = y * resultStride;
                    for (int x = 0; x < width; x++)
                    {
                        int src = sourceRow + xMap[x];
                        int dst = resultRow + x * 4;
                        resultPixels[dst] = sourcePixels[src];
                        resultPixels[dst + 1] = sourcePixels[src + 1];
                        resultPixels[dst + 2] = sourcePixels[src + 2];
                        resultPixels[dst + 3] = sourcePixels[src + 3];
                    }
                });
            }

            /// <summary>
            /// For each result index, lists the source indices in its window and their normalized
            /// weights. When shrinking, the kernel is stretched by the scale so it averages all
            /// covered pixels; when enlarging, filterScale stays 1. For 10 to 5 with bilinear:
            /// scale 2, radius 2; index 0 has centre 0.5, window 0..3, raw weights 0.75, 0.75,
            /// 0.25, 0 summing to 1.75, normalized to about 0.43, 0.43, 0.14, 0.
            /// </summary>
            private Contribution[] ComputeContributions(int sourceSize, int destinationSize, double scale)
            {
                Contribution[] contributions = new Contribution[destinationSize];
                double filterScale = Math.Max(1d, scale);
                double radius = support * filterScale;

                for (int i = 0; i < destinationSize; i++)
                {
                    // Centre of result pixel i in source coordinates, with source pixel centres at
                    // integer positions.
                    double center = (i + 0.5) * scale - 0.5;
                    int start = Math.Max(0, (int)Math.Floor(center - radius));
                    // Windows are clipped at the borders; normalizing below makes the remaining
                    // weights sum to 1 so edge pixels keep their brightness.
                    int end = Math.Min(sourceSize - 1, (int)Math.Ceiling(center + radius));
                    int count = Math.Max(1, end - start + 1);
                    int[] indices = new int[count];
                    double[] weights = new double[count];
                    double total = 0d;

                    for (int k = 0; k < count; k++)
                    {
                        int index = start + k;
                        double weight = kernel((center - index) / filterScale);
                        indices[k] = index;
                        weights[k] = weight;
                        total += weight;
                    }

                    // A window whose weights cancel out falls back to the single nearest source
                    // pixel instead of dividing by almost zero.
                    if (Math.Abs(total) < 1e-12)
                    {
                        int nearest = Math.Min(sourceSize - 1, Math.Max(0, (int)Math.Round(center)));
                        indices = new int[] { nearest };
                        weights = new double[] { 1d };
                    }
                    else
                    {
                        for (int k = 0; k < weights.Length; k++)
                            weights[k] /= total;
                    }

                    contributions[i] = new Contribution { Indices = indices, Weights = weights };
                }
                return contributions;
            }

            /// <summary>
            /// Computes one result row; each pixel is the sum over the row window and column window
            /// of source bytes times the product of both weights, accumulated in double. The byte
            /// order in the buffers is blue, green, red, alpha, the in-memory layout of 32bpp ARGB
            /// bitmaps.
            /// </summary>
            private void ResampleRow(int y, Contribution[] xContrib, Contribution[] yContrib, int sourceStride, int resultStride, byte[] sourcePixels, byte[] resultPixels)
            {
                Contribution rowContrib = yContrib[y];
                int resultRow = y * resultStride;

                for (int x = 0; x < width; x++)
                {
                    Contribution columnContrib = xContrib[x];
                    double alpha = 0d;
                    double red = 0d;
                    double green = 0d;
                    double blue = 0d;

                    for (int i = 0; i < rowContrib.Indices.Length; i++)
                    {
                        double rowWeight = rowContrib.Weights[i];
                        int sourceRow = rowContrib.Indices[i] * sourceStride;

                        for (int j = 0; j < columnContrib.Indices.Length; j++)
                        {
                            double weight = columnContrib.Weights[j] * rowWeight;
                            int src = sourceRow + columnContrib.Indices[j] * 4;
                            blue += sourcePixels[src] * weight;
                            green += sourcePixels[src + 1] * weight;
                            red += sourcePixels[src + 2] * weight;
                            alpha += sourcePixels[src + 3] * weight;
                        }
                    }

                    int dst = resultRow + x * 4;
                    // Kernels with negative lobes can push sums outside 0..255, so each channel is
                    // clamped and rounded.
                    resultPixels[dst] = (byte)ClampByte(blue);
                    resultPixels[dst + 1] = (byte)ClampByte(green);
                    resultPixels[dst + 2] = (byte)ClampByte(red);
                    resultPixels[dst + 3] = (byte)ClampByte(alpha);
                }
            }

            /// <summary>
            /// Converts the locked data through an UnmanagedImage into a managed bitmap, runs
            /// Apply(Bitmap) on it and disposes both intermediates; the returned bitmap is new and
            /// owned by the caller.
            /// </summary>
            public Bitmap Apply(BitmapData imageData)
            {
                UnmanagedImage image = UnmanagedImage.FromManagedImage(imageData);
                try
                {
                    Bitmap bitmap = image.ToManagedImage();
                    try
                    {
                        return Apply(bitmap);
                    }
                    finally
                    {
                        bitmap.Dispose();
                    }
                }
                finally
                {
                    image.Dispose();
                }
            }

            /// <summary>
            /// Goes through a managed bitmap so the same resampling code serves AForge's unmanaged
            /// images; the returned image is new and owned by the caller.
            /// </summary>
            public UnmanagedImage Apply(UnmanagedImage image)
            {
                Bitmap source = image.ToManagedImage();
                try
                {
                    Bitmap result = Apply(source);
                    try
                    {
                        return UnmanagedImage.FromManagedImage(result);
                    }
                    finally
                    {
                        result.Dispose();
                    }
                }
                finally
                {
                    source.Dispose();
                }
            }

            /// <summary>
            /// Resizes into a temporary image, copies it into destinationImage, then disposes the
            /// temporary.
            /// </summary>
            public void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage)
            {
                UnmanagedImage result = Apply(sourceImage);
                try
                {
                    result.Copy(destinationImage);
                }
                finally
                {
                    result.Dispose();
                }
            }

            /// <summary>
            /// Returns a new bitmap the caller must dispose: a clone for ARGB or premultiplied ARGB
            /// input, otherwise a redraw onto a 32-bit ARGB canvas of the same size and resolution.
            /// A premultiplied clone is converted when Apply locks it as Format32bppArgb.
            /// </summary>
            private static Bitmap EnsureFormat(Bitmap image)
            {
                if (image.PixelFormat == PixelFormat.Format32bppArgb || image.PixelFormat == PixelFormat.Format32bppPArgb)
                    return (Bitmap)image.Clone();

                Bitmap converted = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                if (image.HorizontalResolution > 0f && image.VerticalResolution > 0f)
                    converted.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (Graphics g = Graphics.FromImage(converted))
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                return converted;
            }

            /// <summary>
            /// Windowed sinc, sinc(x) · sinc(x / radius) inside the radius and zero outside;
            /// distances near zero return 1 directly because Sinc would compute 0 / 0 there.
            /// </summary>
            private static double LanczosKernel(double x, double radius)
            {
                x = Math.Abs(x);
                if (x < 1e-07)
                    return 1d;
                if (x >= radius)
                    return 0d;
                return Sinc(x) * Sinc(x / radius);
            }

            /// <summary>
            /// Linear kernel: weight 1 at distance 0 falling to 0 at distance 1, so distance 0.25
            /// weighs 0.75.
            /// </summary>
            private static double Triangle(double x)
            {
                x = Math.Abs(x);
                if (x >= 1d)
                    return 0d;
                return 1d - x;
            }

            /// <summary>
            /// Cubic convolution kernel with a = −0.5 and support 2. It is 1 at 0 and 0 at 1 and 2,
            /// so enlarging passes exactly through source samples; at 1.5 it is −0.0625, a negative
            /// lobe that sharpens.
            /// </summary>
            private static double CatmullRom(double x)
            {
                x = Math.Abs(x);
                double x2 = x * x;
                double x3 = x2 * x;
                if (x < 1d)
                    return 1.5 * x3 - 2.5 * x2 + 1d;
                if (x < 2d)
                    return -0.5 * x3 + 2.5 * x2 - 4d * x + 2d;
                return 0d;
            }

            /// <summary>
            /// sin(πx) / (πx), undefined at 0, which LanczosKernel handles before calling.
            /// </summary>
            private static double Sinc(double x)
            {
                double angle = Math.PI * x;
                return Math.Sin(angle) / angle;
            }

            /// <summary>
            /// Cubic with the Mitchell–Netravali coefficients for B = C = 1/3, support 2. It does
            /// not interpolate: the weight is about 0.889 at 0 and 0.056 at 1, and the two
            /// neighbours at distance 1 bring a sample-aligned total to 1.
            /// </summary>
            private static double MitchellNetravali(double x)
            {
                x = Math.Abs(x);
                double x2 = x * x;
                double x3 = x2 * x;
                if (x < 1d)
                    return (7d * x3 - 12d * x2 + 5.333333333333333) / 6d;
                if (x < 2d)
                    return (-2.3333333333333335 * x3 + 12d * x2 - 20d * x + 10.666666666666666) / 6d;
                return 0d;
            }

            /// <summary>
            /// Rounds half up after clamping: 127.5 gives 128, −3.2 gives 0 and 260 gives 255.
            /// </summary>
            private static int ClampByte(double value)
            {
                if (value <= 0d)
                    return 0;
                if (value >= 255d)
                    return 255;
                return (int)(value + 0.5);
            }

            /// <summary>
            /// Indices[k] is a source row or column and Weights[k] its normalized weight; both
            /// arrays always have the same length.
            /// </summary>
            private sealed class Contribution
            {
                public int[] Indices;
                public double[] Weights;
            }
        }

        /// <summary>
        /// Owner-drawn check box that follows the dark theme.
        /// </summary>
        private sealed class FlatCheckBox : CheckBox
        {
            /// <summary>
            /// Colour of the text when disabled, and of the check mark too.
            /// </summary>
            public Color DisabledTextColor { get; set; }

            public Color BoxColor { get; set; }

            public Color BorderColor { get; set; }

            public Color CheckColor { get; set; }

            /// <summary>
            /// UserPaint hands all drawing to OnPaint, and ResizeRedraw repaints on resize so the
            /// centred box stays aligned.
            /// </summary>
            public FlatCheckBox()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                DisabledTextColor = Color.FromArgb(145, 145, 145);
                BoxColor = ThemeApplier.MidShade;
                BorderColor = ThemeApplier.BorderShade;
                CheckColor = ThemeApplier.MutedText;
            }

            /// <summary>
            /// Clears to the parent's background, or the darkest theme shade without a parent,
            /// draws a 13 × 13 box, a two-stroke check mark when checked, and the text to its right
            /// with an ellipsis if it does not fit. Enabled chooses between the configurable
            /// colours and fixed dark greys.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.Clear(Parent == null ? ThemeApplier.DarkestShade : Parent.BackColor);
                // Vertically centred: for Height 20 the box top is (20 − 13) / 2 = 3; Math.Max
                // keeps it at least 1 when the control is shorter than 15.
                Rectangle box = new Rectangle(1, Math.Max(1, (Height - 13) / 2), 13, 13);

                Color textColor = Enabled ? ForeColor : DisabledTextColor;
                Color borderColor = Enabled ? BorderColor : Color.FromArgb(72, 72, 72);
                Color fillColor = Enabled ? BoxColor : Color.FromArgb(45, 45, 45);

                using (SolidBrush brush = new SolidBrush(fillColor))
                {
                    g.FillRectangle(brush, box);
                }
                using (Pen pen = new Pen(borderColor))
                {
                    g.DrawRectangle(pen, box);
                }

                if (Checked)
                {
                    Color checkColor = Enabled ? CheckColor : DisabledTextColor;
                    using (Pen pen = new Pen(checkColor, 1.6f))
                    {
                        g.DrawLine(pen, box.Left + 3, box.Top + 7, box.Left + 6, box.Top + 10);
                        g.DrawLine(pen, box.Left + 6, box.Top + 10, box.Left + 11, box.Top + 3);
                    }
                }

                Rectangle textRect = new Rectangle(box.Right + 6, 0, Width - box.Right - 6, Height);
                TextRenderer.DrawText(g, Text, Font, textRect, textColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            }
        }
    }
}

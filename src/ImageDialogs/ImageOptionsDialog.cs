/*
 * Shows a fixed-size modal form for image width, height, format, bit depth, stride and a planar
 * flag, plus a scale value and a repeat flag that are shown only when a non-default palette mode
 * is passed in. The constructor fills the controls from its arguments and places them at fixed
 * pixel positions, moving the buttons down when the palette row is shown. OnOkClick checks the
 * entered values in a set order and, at the first bad one, shows a message and keeps the form
 * open. Only when every check passes does it copy the values into the fields that the public
 * getters and properties read. The many small static helpers each wrap a single framework call or
 * an external theming, resource or culture call.
 */
using System;
using System.Windows.Forms;
using ControlTheming;
using Resources2;
using Common;
using Diagnostics2;
using Rendering5;
using Localization;

namespace ImageDialogs
{
    public sealed partial class ImageOptionsDialog : Form
    {
        /// <summary>
        /// Controls are held as object and cast back to TextBox, ComboBox or CheckBox at each use,
        /// so a helper given the wrong kind of control fails with InvalidCastException at run time.
        /// </summary>
        private readonly object widthBox;
        private readonly object heightBox;
        private readonly object formatBox;
        private readonly object bitDepthBox;
        private readonly object strideBox;
        private readonly object planarBox;
        private readonly object scaleBox;
        private readonly object repeatBox;
        /// <summary>
        /// These are the results the caller reads after the dialog closes. Width, height, format,
        /// bit depth, stride and planar are written only by OnOkClick, while palette, scale and
        /// repeat are also set in the constructor.
        /// </summary>
        private int width;
        private int height;
        private string format;
        private int bitDepth;
        private int stride;
        private bool planar;
        private MatchMode palette;
        private int scale;
        private bool repeat;

        /// <summary>
        /// The setters are private, so results change only from inside the dialog.
        /// </summary>
        public int GetWidth() => this.width;
        private void SetWidth(int e) => this.width = e;
        public int GetHeight() => this.height;
        private void SetHeight(int e) => this.height = e;
        public string GetFormat() => this.format;
        private void SetFormat(string e) => this.format = e;

        public int BitDepth
        {
            get => this.bitDepth;
            private set => this.bitDepth = value;
        }

        public int Stride
        {
            get => this.stride;
            private set => this.stride = value;
        }

        public bool Planar
        {
            get => this.planar;
            private set => this.planar = value;
        }

        public MatchMode GetPalette() => this.palette;
        private void SetPalette(MatchMode e) => this.palette = e;
        public int GetScale() => this.scale;
        private void SetScale(int e) => this.scale = e;

        public bool Repeat
        {
            get => this.repeat;
            private set => this.repeat = value;
        }

        /// <summary>
        /// The arguments fill in the inputs, and palette also decides whether the scale and repeat
        /// row is shown.
        /// </summary>
        public ImageOptionsDialog(int width, int height, string format, int bitDepth, int stride, bool planar, MatchMode palette, int scale, bool repeat)
        {
            // These calls run before any control is created, so styling and double buffering are
            // in place when the controls are added.
            RunStartup();
            PrepareForm(this);
            // AllPaintingInWmPaint combined with OptimizedDoubleBuffer makes the form paint
            // through an off-screen buffer, which reduces flicker.
            SetControlStyle(this, ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ApplyLayout(this);
            RefreshStyles(this);

            // Any palette value other than the enum's default turns on the extra row for scale and
            // repeat.
            bool hasPalette = palette != default(MatchMode);

            this.Text = Localize(LoadString(171374));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // The 32-pixel difference equals the spacing between input rows (16, 48, 80, 112,
            // 144), which leaves room for exactly one extra row.
            this.ClientSize = hasPalette ? new System.Drawing.Size(300, 260) : new System.Drawing.Size(300, 228);

            SetPalette(palette);
            // Scale is clamped to 1..300 before scaleBox is built, because that box takes its text
            // from GetScale. For example, 500 becomes Minimum(300, 500) = 300, and 0 becomes
            // Maximum(1, 0) = 1.
            SetScale(Maximum(1, Minimum(300, scale)));
            this.Repeat = repeat;

            widthBox = NewTextBox(width.ToString(), 120, 16);
            heightBox = NewTextBox(height.ToString(), 120, 48);
            // If the format or bit depth text passed in is not an exact entry in its list,
            // BuildComboBox selects the first entry instead, and that entry is what OnOkClick
            // reads.
            formatBox = NewComboBox(new object[] { LoadString(171408), LoadString(171418), LoadString(171428), LoadString(171440), LoadString(171452) }, format, 120, 80);
            bitDepthBox = NewComboBox(new object[] { LoadString(169952), LoadString(169958), LoadString(169966), LoadString(169974), LoadString(169982) }, bitDepth.ToString(), 120, 112);
            // A stride of zero or less shows as an empty box, which OnOkClick reads back as 0.
            strideBox = NewTextBox(stride > 0 ? stride.ToString() : string.Empty, 120, 144);

            CheckBox planarCheck = new CheckBox
            {
                Text = Localize(LoadString(171464)),
                Location = new System.Drawing.Point(120, 173),
                AutoSize = true,
                Checked = planar
            };
            planarBox = planarCheck;

            // The scale box and repeat check box are always added to Controls but stay hidden when
            // there is no palette. OnOkClick uses that visibility to decide whether to read the
            // scale box.
            scaleBox = NewTextBox(GetScale().ToString(), 120, 200);
            ((Control)scaleBox).Visible = hasPalette;

            CheckBox repeatCheck = new CheckBox
            {
                Text = Localize(LoadString(171480)),
                Location = new System.Drawing.Point(198, 203),
                AutoSize = true,
                Checked = repeat,
                Visible = hasPalette
            };
            repeatBox = repeatCheck;

            // Each label sits three pixels lower than the top edge of its matching input.
            AddLabel(Localize(LoadString(143300)), 18, 19);
            AddLabel(Localize(LoadString(143322)), 18, 51);
            AddLabel(Localize(LoadString(130270)), 18, 83);
            AddLabel(Localize(LoadString(171496)), 18, 115);
            AddLabel(Localize(LoadString(171516)), 18, 147);
            if (hasPalette)
            {
                AddLabel((string)LoadString(130050), 18, 203);
            }

            Controls.Add((Control)widthBox);
            Controls.Add((Control)heightBox);
            Controls.Add((Control)formatBox);
            Controls.Add((Control)bitDepthBox);
            Controls.Add((Control)strideBox);
            Controls.Add((Control)planarBox);
            Controls.Add((Control)scaleBox);
            Controls.Add((Control)repeatBox);

            // The buttons sit below the last visible row, 32 pixels lower when the palette row is
            // shown.
            int buttonTop = hasPalette ? 228 : 196;

            Button okButton = new Button
            {
                Text = Localize(LoadString(7600)),
                DialogResult = DialogResult.OK,
                Location = new System.Drawing.Point(128, buttonTop),
                Size = new System.Drawing.Size(72, 24)
            };

            Button cancelButton = new Button
            {
                Text = Localize(LoadString(7620)),
                DialogResult = DialogResult.Cancel,
                Location = new System.Drawing.Point(208, buttonTop),
                Size = new System.Drawing.Size(72, 24)
            };

            // When OK is clicked, the button sets the form's DialogResult to OK before this
            // handler runs. The dialog then closes unless the handler resets DialogResult to None.
            okButton.Click += OnOkClick;
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            // Pressing Enter triggers the OK button, and pressing Escape triggers Cancel.
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;

            // This runs after every control is in Controls, and its return value is discarded.
            ReadLayout(this);
        }

        /// <summary>
        /// The checks run in a fixed order: width and height, then bit depth, then stride, and each
        /// one stops at the first failure. Fields are written only after every check passes, so a
        /// rejected click leaves the previous results unchanged.
        /// </summary>
        private void OnOkClick(object sender, EventArgs e)
        {
            int newWidth, newHeight, newBitDepth, newStride, newScale;

            // Both dimensions must parse as integers greater than zero. Text such as "0", "-5" or
            // "12px" fails, and a single message covers either box.
            if (!int.TryParse((string)GetText(widthBox), out newWidth) || newWidth <= 0 ||
                !int.TryParse((string)GetText(heightBox), out newHeight) || newHeight <= 0)
            {
                MessageDialogs.ShowMessage(ToText(LoadString(171532)), ToText(LoadString(171374)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                // Setting None replaces the OK result the button assigned, so the dialog stays
                // open for correction.
                this.DialogResult = DialogResult.None;
                return;
            }

            // The combo box offers only its list entries, so this rejects any selected entry that
            // does not parse to an integer from 1 to 16.
            if (!int.TryParse((string)GetText(bitDepthBox), out newBitDepth) || newBitDepth <= 0 || newBitDepth > 16)
            {
                MessageDialogs.ShowMessage(ToText(LoadString(171576)), ToText(LoadString(171374)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                this.DialogResult = DialogResult.None;
                return;
            }

            // A blank or whitespace-only stride means 0; any other text must be a positive
            // integer.
            if (IsBlank(GetText(strideBox)))
            {
                newStride = 0;
            }
            else if (!int.TryParse((string)GetText(strideBox), out newStride) || newStride <= 0)
            {
                MessageDialogs.ShowMessage(ToText(LoadString(171616)), ToText(LoadString(171374)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                this.DialogResult = DialogResult.None;
                return;
            }

            // A hidden scale box means there is no palette, so the scale set in the constructor is
            // kept.
            if (IsVisible(scaleBox))
            {
                if (!int.TryParse((string)GetText(scaleBox), out newScale))
                {
                    // Scale text that will not parse becomes 30 before clamping. For example,
                    // "abc" gives 30 and "999" gives 300.
                    newScale = 30;
                }
                newScale = Maximum(1, Minimum(300, newScale));
            }
            else
            {
                newScale = GetScale();
            }

            SetWidth(newWidth);
            SetHeight(newHeight);
            // The format is stored as the text of the selected list entry.
            SetFormat((string)ToStringValue(GetSelectedItem(formatBox)));
            this.BitDepth = newBitDepth;
            this.Stride = newStride;
            this.Planar = IsChecked(planarBox);
            SetScale(newScale);
            // Repeat is read even when its check box is hidden, in which case the box still holds
            // the constructor's value.
            this.Repeat = IsChecked(repeatBox);
        }

        private void AddLabel(string e, int h, int i)
        {
            Label j = new Label
            {
                Text = e,
                Location = new System.Drawing.Point(h, i),
                AutoSize = true
            };

            Controls.Add(j);
        }

        /// <summary>
        /// Every text box gets the same 64 by 21 size; only its text and position vary.
        /// </summary>
        private static TextBox BuildTextBox(object e, int h, int i)
        {
            TextBox j = new TextBox
            {
                Text = (string)e,
                Location = new System.Drawing.Point(h, i),
                Size = new System.Drawing.Size(64, 21)
            };

            return j;
        }

        /// <summary>
        /// The items argument must be an object array, since it is cast to object[] for AddRange.
        /// The DropDownList style blocks free typing, so the selection is always one of the items.
        /// </summary>
        private static ComboBox BuildComboBox(object e, object h, int i, int j)
        {
            ComboBox o = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new System.Drawing.Point(i, j),
                Size = new System.Drawing.Size(92, 20)
            };

            o.Items.AddRange((object[])e);

            // FindStringExact returns -1 when no item matches h, and index 0 is chosen in that
            // case. With an empty items array, setting index 0 would throw.
            int x = o.FindStringExact((string)h);
            o.SelectedIndex = x >= 0 ? x : 0;

            return o;
        }

        /// <summary>
        /// Hands the value to CultureSettings.ResolveCultureName and returns its result unchanged.
        /// </summary>
        internal static object ResolveValue(object e)
        {
            return CultureSettings.ResolveCultureName(e);
        }

        internal static bool AlwaysTrue()
        {
            return true;
        }

        internal static bool AlwaysFalse()
        {
            return false;
        }

        /// <summary>
        /// RunStartup and PrepareForm both call Bootstrapper.agzk, so the constructor reaches it
        /// twice in a row.
        /// </summary>
        internal static void RunStartup()
        {
            Bootstrapper.agzk();
        }

        internal static void PrepareForm(object e)
        {
            Bootstrapper.agzk();
        }

        /// <summary>
        /// SetStyle and UpdateStyles are protected, so these helpers cast the argument to this
        /// dialog type to reach them; passing any other form throws InvalidCastException.
        /// </summary>
        internal static void SetControlStyle(object e, ControlStyles h, bool i)
        {
            ((ImageOptionsDialog)e).SetStyle(h, i);
        }

        internal static void ApplyLayout(object e)
        {
            ThemeApplier.ThemeFormWindow(e);
        }

        internal static void RefreshStyles(object e)
        {
            ((ImageOptionsDialog)e).UpdateStyles();
        }

        /// <summary>
        /// Resource strings are fetched by numeric id through ResourceStrings.agwv and are usually
        /// passed to Localize before display.
        /// </summary>
        internal static object LoadString(int e)
        {
            return ResourceStrings.agwv(e);
        }

        /// <summary>
        /// Works like Localize but returns object. OnOkClick uses it for the message text and the
        /// title.
        /// </summary>
        internal static object ToText(object e)
        {
            return Localize(e);
        }

        internal static void SetText(object e, object h)
        {
            ((Control)e).Text = (string)h;
        }

        internal static void SetBorderStyle(object e, FormBorderStyle h)
        {
            ((Form)e).FormBorderStyle = h;
        }

        internal static void SetStartPosition(object e, FormStartPosition h)
        {
            ((Form)e).StartPosition = h;
        }

        internal static void SetMaximizeBox(object e, bool h)
        {
            ((Form)e).MaximizeBox = h;
        }

        internal static void SetMinimizeBox(object e, bool h)
        {
            ((Form)e).MinimizeBox = h;
        }

        internal static void SetClientSize(object e, System.Drawing.Size h)
        {
            ((Form)e).ClientSize = h;
        }

        /// <summary>
        /// Minimum and Maximum are combined as Maximum(1, Minimum(300, v)) to clamp scale into
        /// 1..300.
        /// </summary>
        internal static int Minimum(int e, int h)
        {
            return Math.Min(e, h);
        }

        internal static int Maximum(int e, int h)
        {
            return Math.Max(e, h);
        }

        internal static object NewTextBox(object e, int h, int i)
        {
            return BuildTextBox(e, h, i);
        }

        internal static object NewComboBox(object e, object h, int i, int j)
        {
            return BuildComboBox(e, h, i, j);
        }

        internal static void SetLocation(object e, System.Drawing.Point h)
        {
            ((Control)e).Location = h;
        }

        internal static void SetAutoSize(object e, bool h)
        {
            ((Control)e).AutoSize = h;
        }

        internal static void SetChecked(object e, bool h)
        {
            ((CheckBox)e).Checked = h;
        }

        internal static void SetVisible(object e, bool h)
        {
            ((Control)e).Visible = h;
        }

        internal static object GetControls(object e)
        {
            return ((Control)e).Controls;
        }

        internal static void AddControl(object e, object h)
        {
            ((Control.ControlCollection)e).Add((Control)h);
        }

        internal static void SetButtonResult(object e, DialogResult h)
        {
            ((Button)e).DialogResult = h;
        }

        internal static void SetSize(object e, System.Drawing.Size h)
        {
            ((Control)e).Size = h;
        }

        internal static void AddClickHandler(object e, object h)
        {
            ((Control)e).Click += (EventHandler)h;
        }

        internal static void SetAcceptButton(object e, object h)
        {
            ((Form)e).AcceptButton = (IButtonControl)h;
        }

        internal static void SetCancelButton(object e, object h)
        {
            ((Form)e).CancelButton = (IButtonControl)h;
        }

        internal static object ReadLayout(object e)
        {
            return ThemeApplier.WrapAsThemedForm(e);
        }

        internal static object GetText(object e)
        {
            return ((Control)e).Text;
        }

        internal static void SetFormResult(object e, DialogResult h)
        {
            ((Form)e).DialogResult = h;
        }

        /// <summary>
        /// Whitespace-only text counts as blank, so a stride of "   " is read as 0.
        /// </summary>
        internal static bool IsBlank(object e)
        {
            return string.IsNullOrWhiteSpace((string)e);
        }

        internal static bool IsVisible(object e)
        {
            return ((Control)e).Visible;
        }

        internal static object GetSelectedItem(object e)
        {
            return ((ComboBox)e).SelectedItem;
        }

        /// <summary>
        /// Convert.ToString returns an empty string for null.
        /// </summary>
        internal static object ToStringValue(object e)
        {
            return Convert.ToString(e);
        }

        internal static bool IsChecked(object e)
        {
            return ((CheckBox)e).Checked;
        }

        internal static void SetDropDownStyle(object e, ComboBoxStyle h)
        {
            ((ComboBox)e).DropDownStyle = h;
        }

        internal static object GetItems(object e)
        {
            return ((ComboBox)e).Items;
        }

        internal static void AddItems(object e, object h)
        {
            ((ComboBox.ObjectCollection)e).AddRange((object[])h);
        }

        internal static int FindIndex(object e, object h)
        {
            return ((ComboBox)e).FindStringExact((string)h);
        }

        internal static void SetSelectedIndex(object e, int h)
        {
            ((ListControl)e).SelectedIndex = h;
        }
    }
}

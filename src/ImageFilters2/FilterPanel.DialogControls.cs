/*
 * Creates and lays out extra controls on a docked filter panel: two hidden groups holding a mode
 * choice box and a text box, a third group with a height box and a toggle, and a dark header with
 * a title and a description. BuildState starts from State and overlays each control's parsed
 * value, and RefreshDisplay shows the description TryDescribeFiles gives for that request. While
 * the toggle is checked, CommitInput fills the height box from an ImageHeader built from the
 * current state. The isApplying flag keeps the TextChanged event that this write raises from
 * running CommitInput again. Mode items map to BayerPattern values through ModeToIndex and
 * IndexToMode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImageFilters2
{
    public partial class FilterPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// modeCombo has to exist before BindModeItems runs at the end of this method, because
        /// BindModeItems returns without doing anything while modeCombo is null.
        /// </summary>
        private void InitializeFirstGroup()
        {
            firstGroup = new GroupBox();
            firstGroup.Location = new Point(12, 177);
            firstGroup.Size = new Size(157, 47);
            firstGroup.Visible = false;

            modeCombo = new z.ChoiceBox();
            modeCombo.Name = "";
            modeCombo.AccessibleName = "";
            modeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            modeCombo.FormattingEnabled = true;
            modeCombo.Location = new Point(23, 20);
            modeCombo.Size = new Size(121, 20);
            firstGroup.Controls.Add(modeCombo);
            Controls.Add(firstGroup);

            secondGroup = new GroupBox();
            secondGroup.Location = new Point(12, 122);
            secondGroup.Size = new Size(157, 47);
            secondGroup.Visible = false;

            firstTextBox = new TextBox();
            firstTextBox.Name = "";
            firstTextBox.AccessibleName = "";
            firstTextBox.Location = new Point(23, 20);
            firstTextBox.Size = new Size(121, 21);
            firstTextBox.Text = "";
            secondGroup.Controls.Add(firstTextBox);
            Controls.Add(secondGroup);

            // At this point the combo has no selection, so ReadMode falls back to State.Pattern,
            // and an Auto pattern is resolved through PatternFromWidth.
            BindModeItems();
        }

        /// <summary>
        /// Every bound is a fixed pixel rectangle, so calling this repeatedly gives the same
        /// layout; groups that were never created are skipped.
        /// </summary>
        private void LayoutDetails()
        {
            if (detailsGroup != null)
            {
                detailsGroup.SetBounds(12, 67, 157, 48);
            }
            if (secondGroup != null)
            {
                secondGroup.SetBounds(12, 122, 157, 47);
            }
            if (firstGroup != null)
            {
                firstGroup.SetBounds(12, 177, 157, 47);
            }
            if (thirdGroup != null)
            {
                thirdGroup.SetBounds(179, 177, 157, 47);
            }

            int top = detailsGroup != null ? detailsGroup.Top : 67;
            // The footer spans from the details top to the second group's bottom. With the default
            // bounds that is 67 to 122+47=169, a height of 102. Without secondGroup it is
            // 67+94+7=168, a height of 101.
            int bottom = secondGroup != null ? secondGroup.Bottom : top + 94 + 7;
            // If there is no footer group, the footer's labels and boxes below are not
            // repositioned.
            if (footerGroup == null)
            {
                return;
            }
            footerGroup.SetBounds(179, top, 157, bottom - top);

            if (nameLabel != null)
            {
                nameLabel.Location = new Point(5, 22);
            }
            if (WidthBox != null)
            {
                WidthBox.SetBounds(49, 19, 95, 21);
            }
            if (unitLabel != null)
            {
                unitLabel.Location = new Point(3, 49);
            }
            if (HeightBox != null)
            {
                HeightBox.SetBounds(49, 46, 95, 21);
            }
            if (HelpLabel != null)
            {
                HelpLabel.SetBounds(8, 74, 67, 23);
            }
            if (StatusLabel != null)
            {
                StatusLabel.SetBounds(82, 74, 67, 23);
            }
        }

        private void InitializeThirdGroup()
        {
            // The bounds match the ones LayoutDetails reapplies later.
            thirdGroup = new GroupBox();
            thirdGroup.Name = "";
            thirdGroup.Text = Localize("");
            thirdGroup.SetBounds(179, 177, 157, 47);

            heightTarget = new TextBox();
            heightTarget.Name = "";
            heightTarget.AccessibleName = "";
            heightTarget.SetBounds(7, 19, 55, 21);
            heightTarget.Text = "";

            captionLabel = new Label();
            captionLabel.AutoSize = true;
            captionLabel.Location = new Point(65, 23);
            captionLabel.Text = "";

            disableToggle = new ToggleControls.ToggleButton();
            disableToggle.Name = "";
            disableToggle.AccessibleName = "";
            disableToggle.SetBounds(101, 18, 53, 22);
            disableToggle.Text = Localize("");
            // Checked is set before the handlers are attached, so this assignment does not call
            // OnFieldChanged.
            disableToggle.Checked = true;
            disableToggle.CheckedChanged += new EventHandler(OnFieldChanged);
            heightTarget.TextChanged += new EventHandler(OnFieldChanged);

            thirdGroup.Controls.Add(heightTarget);
            thirdGroup.Controls.Add(captionLabel);
            thirdGroup.Controls.Add(disableToggle);
            Controls.Add(thirdGroup);

            // HelpControl can be null here, and then the toggle simply gets no tooltip.
            if (HelpControl != null)
            {
                HelpControl.SetToolTip(disableToggle, Localize(""));
            }

            // Because the toggle starts checked, this first call disables the height box and fills
            // it with the computed height.
            CommitInput();
        }

        /// <summary>
        /// When CommitInput writes heightTarget.Text, TextChanged is raised and this handler runs
        /// again; the isApplying check makes that nested call return at once.
        /// </summary>
        private void OnFieldChanged(object sender, EventArgs e)
        {
            if (isApplying)
            {
                return;
            }
            CommitInput();
            RefreshDisplay();
        }

        /// <summary>
        /// With the toggle unchecked, this only enables the height box and keeps whatever the user
        /// typed. With it checked, the box is disabled and overwritten with the header's height.
        /// </summary>
        private void CommitInput()
        {
            if (heightTarget == null || disableToggle == null)
            {
                return;
            }

            isApplying = true;
            try
            {
                heightTarget.Enabled = !disableToggle.Checked;
                if (!disableToggle.Checked)
                {
                    return;
                }

                DecodeRequest request = BuildState();
                // Forcing LeftMargin to 0 matches what TryReadValue gives while the toggle is
                // checked, and it also covers the case where the box text doesn't parse and
                // BuildState kept State's value.
                request.LeftMargin = 0;

                Imaging7.ImageHeader header;
                string error;
                // If TryCreate fails, the box keeps its previous text and the error is discarded.
                if (Imaging7.ImageHeader.TryCreate(request, Rendering5.MatchMode.Default, out header, out error))
                {
                    heightTarget.Text = header.Height.ToString();
                }
            }
            finally
            {
                // The flag is cleared here even after the early return above or an exception
                // thrown by TryCreate.
                isApplying = false;
            }
        }

        /// <summary>
        /// The text is validated even while the toggle is checked. For example, "0" or "abc" fails,
        /// while "480" gives 0 when checked and 480 when unchecked.
        /// </summary>
        private bool TryReadValue(out int value, out string error)
        {
            value = 0;
            error = null;

            int parsed;
            if (heightTarget == null || !int.TryParse(heightTarget.Text, out parsed) || parsed <= 0)
            {
                error = Localize("");
                return false;
            }

            value = disableToggle != null && disableToggle.Checked ? 0 : parsed;
            return true;
        }

        private void BindModeItems()
        {
            if (modeCombo == null)
            {
                return;
            }

            // The mode is read before Items.Clear resets SelectedIndex to -1, so an existing
            // selection survives the rebuild.
            BayerPattern mode = ReadMode();
            modeCombo.BeginUpdate();
            modeCombo.Items.Clear();
            modeCombo.Items.AddRange(new object[] { Localize(""), Localize(""), Localize("") });
            modeCombo.EndUpdate();
            // The item order must match ModeToIndex and IndexToMode: Rggb is 0, Grbg is 1, Gbrg is
            // 2.
            modeCombo.SelectedIndex = ModeToIndex(mode);
        }

        /// <summary>
        /// The description label starts out empty; RefreshDisplay fills it in later.
        /// </summary>
        private void InitializeHeader()
        {
            headerPanel = new Panel();
            headerPanel.Location = headerLocation;
            headerPanel.Size = headerSize;
            headerPanel.BackColor = ControlTheming.ThemeApplier.DarkShade;
            headerPanel.BorderStyle = BorderStyle.FixedSingle;

            titleLabel = new Label();
            titleLabel.AutoSize = false;
            titleLabel.Text = Localize("");
            titleLabel.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            titleLabel.ForeColor = ControlTheming.ThemeApplier.LightText;
            titleLabel.Location = new Point(8, 6);
            titleLabel.Size = new Size(300, 18);
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;

            descriptionLabel = new Label();
            descriptionLabel.AutoSize = false;
            descriptionLabel.ForeColor = ControlTheming.ThemeApplier.MutedText;
            descriptionLabel.Font = Control.DefaultFont;
            descriptionLabel.Location = new Point(8, 25);
            descriptionLabel.Size = new Size(306, 44);
            descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;

            headerPanel.Controls.Add(titleLabel);
            headerPanel.Controls.Add(descriptionLabel);
            Controls.Add(headerPanel);
        }

        private void OnControlChanged(object sender, EventArgs e)
        {
            // Changes from the height box and the toggle don't trigger a recompute here; every
            // other sender refreshes the computed height first.
            if (sender != heightTarget && sender != disableToggle)
            {
                CommitInput();
            }
            // The hidden sample-size choice follows the bit depth picked, as it does when a state loads.
            if (sender == AspectBox && modeCombo != null && AspectBox.SelectedIndex >= 0)
                modeCombo.SelectedIndex = ModeToIndex(PatternFromWidth(IndexToWidth(AspectBox.SelectedIndex)));
            RefreshDisplay();
        }

        /// <summary>
        /// This returns before InitializeHeader has run. Invalid state is shown in a reddish text
        /// colour, and the view is only redrawn when there are no frames.
        /// </summary>
        private void RefreshDisplay()
        {
            if (descriptionLabel == null)
            {
                return;
            }

            // TryDescribeFiles supplies both the text and the validity flag that picks the colour.
            DecodeRequest request = BuildState();
            string description;
            bool valid = TryDescribeFiles(request, out description);
            descriptionLabel.Text = description;
            descriptionLabel.ForeColor = valid ? ControlTheming.ThemeApplier.LightText : Color.FromArgb(230, 150, 130);

            if (!hasFrames)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Each field is overwritten only when its control exists and holds a parsable value or a
        /// selection; otherwise the value from State stays. Note that WidthBox feeds RawHeight and
        /// HeightBox feeds TopMargin.
        /// </summary>
        private DecodeRequest BuildState()
        {
            DecodeRequest request = State;

            int height;
            if (WidthBox != null && int.TryParse(WidthBox.Text, out height))
            {
                request.RawHeight = height;
            }

            int top;
            if (HeightBox != null && int.TryParse(HeightBox.Text, out top))
            {
                request.TopMargin = top;
            }

            if (extraIndex != null && extraIndex.SelectedIndex >= 0)
            {
                request.ColorCount = extraIndex.SelectedIndex;
            }

            if (channelKey != null && channelKey.SelectedIndex >= 0)
            {
                request.BlackLevel = channelKey.SelectedIndex;
            }

            if (AspectBox != null && AspectBox.SelectedIndex >= 0)
            {
                request.RawWidth = IndexToWidth(AspectBox.SelectedIndex);
            }

            if (modeCombo != null && modeCombo.SelectedIndex >= 0)
            {
                request.Pattern = ReadMode();
            }

            int crop;
            if (firstTextBox != null && int.TryParse(firstTextBox.Text, out crop))
            {
                // A negative crop is clamped, so "-5" becomes 0.
                request.CropX = Math.Max(0, crop);
            }

            int left;
            string error;
            // On failure LeftMargin keeps State's value, and the error text is ignored.
            if (TryReadValue(out left, out error))
            {
                request.LeftMargin = left;
            }

            // This runs after every other field is set, so ComputeWhiteLevel sees the fully
            // overlaid request.
            request.WhiteLevel = ComputeWhiteLevel(request);

            // Contrast is only taken from filterCombo when frames exist and both the combo and the
            // value table are present.
            if (!hasFrames || filterCombo == null || choiceValues == null)
            {
                return request;
            }
            // An index outside choiceValues, including -1 for no selection, leaves Contrast as it
            // was in State.
            if (filterCombo.SelectedIndex < 0 || filterCombo.SelectedIndex >= ((Array)choiceValues).Length)
            {
                return request;
            }

            request.Contrast = ((int[])choiceValues)[filterCombo.SelectedIndex];
            return request;
        }

        private static int ModeToIndex(BayerPattern mode)
        {
            // Any pattern other than Rggb or Gbrg, including Auto, shows as index 1 (Grbg).
            switch (mode)
            {
                case BayerPattern.Rggb:
                    return 0;
                case BayerPattern.Gbrg:
                    return 2;
                case BayerPattern.Grbg:
                default:
                    return 1;
            }
        }

        /// <summary>
        /// This is the inverse of ModeToIndex for the three listed patterns. Any other index,
        /// including -1, gives Grbg.
        /// </summary>
        private static BayerPattern IndexToMode(int index)
        {
            switch (index)
            {
                case 0:
                    return BayerPattern.Rggb;
                case 2:
                    return BayerPattern.Gbrg;
                case 1:
                default:
                    return BayerPattern.Grbg;
            }
        }

        /// <summary>
        /// A selected combo item takes precedence; otherwise State.Pattern is used, with Auto
        /// resolved from RawWidth.
        /// </summary>
        private BayerPattern ReadMode()
        {
            if (modeCombo != null && modeCombo.SelectedIndex >= 0)
            {
                return IndexToMode(modeCombo.SelectedIndex);
            }
            if (State.Pattern == BayerPattern.Auto)
            {
                return PatternFromWidth(State.RawWidth);
            }
            return State.Pattern;
        }

        /// <summary>
        /// The result is never negative. For example, when the box is missing or holds "abc" and
        /// State.CropX is -3, this returns 0.
        /// </summary>
        private int ReadCount()
        {
            if (firstTextBox == null)
            {
                return Math.Max(0, State.CropX);
            }
            int count;
            if (!int.TryParse(firstTextBox.Text, out count))
            {
                return Math.Max(0, State.CropX);
            }
            return Math.Max(0, count);
        }
    }
}

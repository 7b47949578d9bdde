/*
 * Builds a sidebar section with a clickable header strip above a top-down body panel that holds
 * whatever controls callers hand to ApplyStyleToControl. A left click on the header toggles
 * Expanded, which shows or hides the body and recomputes the section height. The Checked and
 * ShowAdvanced flags feed ApplyState, which enables or disables and recolours every hosted
 * control, recursively. Resizes are debounced through a timer before the children are stretched to
 * the content width. Outside code subscribes to the three private events only through the paired
 * Add and Remove methods.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Palette;

namespace App.Sidebar
{
    public partial class CollapsibleSectionView : UserControl
    {
        private readonly Panel header;
        /// <summary>
        /// Fixed-width strip docked on the left of the header; it holds the check indicator or the
        /// expand toggle, whichever the constructor creates.
        /// </summary>
        private readonly Panel leftBlock;
        private readonly Label titleLabel;
        /// <summary>
        /// Only one of checkIndicator and expandToggle is created, chosen by showCheckBox; the
        /// other stays null, so every use of either one is null-checked.
        /// </summary>
        private readonly CheckIndicator checkIndicator;
        private readonly Widgets.ExpandToggle expandToggle;
        private readonly FlowLayoutPanel body;
        /// <summary>
        /// Debounce timer for resize-driven relayout; ScheduleLayout restarts it and
        /// OnLayoutTimerTick does the work.
        /// </summary>
        private readonly Timer layoutTimer;
        private readonly bool showCheckBox;
        private readonly ToolTip toolTip;

        private bool expanded;
        private bool isChecked;
        private bool showAdvanced;
        /// <summary>
        /// Set by ScheduleLayout and cleared by the tick, so a tick that fires with nothing
        /// scheduled does no work.
        /// </summary>
        private bool layoutPending;

        /// <summary>
        /// The events are private; subscribers go through the Add and Remove methods below, and
        /// each event is raised only when its state actually changes.
        /// </summary>
        private event EventHandler ExpandedChanged;
        private event EventHandler CheckedChanged;
        private event EventHandler HeaderClicked;

        public void AddExpandedChanged(EventHandler handler)
        {
            ExpandedChanged += handler;
        }

        public void RemoveExpandedChanged(EventHandler handler)
        {
            ExpandedChanged -= handler;
        }

        public void AddCheckedChanged(EventHandler handler)
        {
            CheckedChanged += handler;
        }

        public void RemoveCheckedChanged(EventHandler handler)
        {
            CheckedChanged -= handler;
        }

        public void AddHeaderClicked(EventHandler handler)
        {
            HeaderClicked += handler;
        }

        public void RemoveHeaderClicked(EventHandler handler)
        {
            HeaderClicked -= handler;
        }

        /// <summary>
        /// The section starts expanded, checked and with ShowAdvanced on, and these fields are set
        /// before the header controls read them.
        /// </summary>
        public CollapsibleSectionView(string title, bool showCheckBox = true)
        {
            Diagnostics2.Bootstrapper.agzk();
            // Must be set before the else branch below, which copies expanded and isChecked into
            // the expand toggle.
            expanded = true;
            isChecked = true;
            showAdvanced = true;
            ici(this);
            this.showCheckBox = showCheckBox;

            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);

            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;
            Margin = new Padding(0, 0, 0, 4);
            Padding = new Padding(0);
            Width = 300;

            header = new Panel();
            header.Height = 30;
            header.Dock = DockStyle.Top;
            header.BackColor = ThemeColors.Gray48;
            header.Cursor = Cursors.Hand;
            header.MouseDown += OnHeaderMouseDown;

            leftBlock = new Panel();
            leftBlock.Dock = DockStyle.Left;
            leftBlock.Width = 42;
            leftBlock.BackColor = ThemeColors.Gray48;
            leftBlock.Cursor = Cursors.Hand;
            leftBlock.MouseDown += OnLeftBlockMouseDown;

            // With a check box, clicking the left block flips the indicator. Without one, the
            // expand toggle forwards its mouse-downs to the same handler as the title, so it
            // toggles expansion.
            if (this.showCheckBox)
            {
                checkIndicator = new CheckIndicator();
                checkIndicator.Checked = true;
                checkIndicator.Size = new Size(30, 20);
                checkIndicator.Location = new Point(6, 5);
                checkIndicator.Margin = Padding.Empty;
                checkIndicator.Cursor = Cursors.Hand;
                // Routes indicator changes back into the Checked property, so section state,
                // colours and CheckedChanged follow the indicator.
                checkIndicator.AddCheckedChanged(OnCheckIndicatorChanged);
                leftBlock.Controls.Add(checkIndicator);
            }
            else
            {
                expandToggle = new Widgets.ExpandToggle();
                expandToggle.Expanded = expanded;
                expandToggle.Active = isChecked;
                expandToggle.Size = new Size(30, 16);
                expandToggle.Location = new Point(6, 7);
                expandToggle.Margin = Padding.Empty;
                expandToggle.Cursor = Cursors.Hand;
                expandToggle.MouseDown += OnHeaderMouseDown;
                leftBlock.Controls.Add(expandToggle);
            }

            titleLabel = new Label();
            titleLabel.Text = title;
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            titleLabel.Dock = DockStyle.Fill;
            // Bold copy of the control's own font, so the title follows any font the section
            // inherits.
            titleLabel.Font = new Font(Font, FontStyle.Bold);
            titleLabel.ForeColor = ThemeColors.Gray208;
            titleLabel.Cursor = Cursors.Hand;
            titleLabel.MouseDown += OnHeaderMouseDown;

            // The label is added first and the left block last; WinForms docks from the back of
            // the z-order, so the left block takes its 42 pixels before the label fills the rest.
            header.Controls.Add(titleLabel);
            header.Controls.Add(leftBlock);

            body = new FlowLayoutPanel();
            body.Dock = DockStyle.Top;
            body.FlowDirection = FlowDirection.TopDown;
            body.WrapContents = false;
            body.AutoSize = true;
            body.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            body.BackColor = ThemeColors.Gray48;
            body.Padding = new Padding(8, 4, 8, 6);

            layoutTimer = new Timer();
            layoutTimer.Interval = 80;
            layoutTimer.Tick += OnLayoutTimerTick;

            toolTip = new ToolTip();

            // Same ordering rule: the header is added last, so it docks to the very top and the
            // body docks directly beneath it.
            Controls.Add(body);
            Controls.Add(header);

            Resize += OnResize;

            // Sizes the new section from its empty body so it has a valid height before any
            // content is added.
            UpdateHeight();
        }

        public string GetTitle()
        {
            if (titleLabel != null)
            {
                return titleLabel.Text;
            }
            return string.Empty;
        }

        public void SetTitle(string title)
        {
            if (titleLabel != null)
            {
                // A null title becomes an empty string, so GetTitle never returns null.
                titleLabel.Text = title ?? string.Empty;
            }
        }

        public void ApplyTooltip(string text)
        {
            string tip = text ?? string.Empty;
            if (toolTip == null) return;
            toolTip.SetToolTip(header, tip);
            toolTip.SetToolTip(titleLabel, tip);
            toolTip.SetToolTip(leftBlock, tip);
            if (expandToggle != null) toolTip.SetToolTip(expandToggle, tip);
        }

        public void ApplyContextMenu(ContextMenuStrip menu)
        {
            if (header != null) header.ContextMenuStrip = menu;
            if (titleLabel != null) titleLabel.ContextMenuStrip = menu;
            if (leftBlock != null) leftBlock.ContextMenuStrip = menu;
            if (checkIndicator != null) checkIndicator.ContextMenuStrip = menu;
            if (expandToggle != null) expandToggle.ContextMenuStrip = menu;
        }

        /// <summary>
        /// Gives the section, header and title label names and accessible names derived from
        /// baseName; the header and label add different suffixes to it.
        /// </summary>
        public void ApplyControlNames(string baseName)
        {
            Name = baseName;
            AccessibleName = baseName;
            header.Name = baseName + Resources2.ResourceStrings.agwv(138772);
            header.AccessibleName = baseName + Resources2.ResourceStrings.agwv(138772);
            titleLabel.Name = baseName + Resources2.ResourceStrings.agwv(138788);
            titleLabel.AccessibleName = baseName + Resources2.ResourceStrings.agwv(138788);
        }

        [DefaultValue(true)]
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                // Setting the same value is a no-op, so the toggle sync, the height update and
                // ExpandedChanged happen only on a real change.
                if (expanded == value) return;
                expanded = value;
                // Hiding the body alone does not shrink the section; UpdateHeight then drops the
                // body height, so a collapsed section is 30 pixels plus its vertical padding.
                body.Visible = expanded;
                if (expandToggle != null) expandToggle.Expanded = expanded;
                UpdateHeight();
                ExpandedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [DefaultValue(true)]
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                // The equality guard also stops the loop through OnCheckIndicatorChanged: setting
                // the indicator here fires its change event, which sets Checked again with an
                // equal value and returns at once.
                if (isChecked == value) return;
                isChecked = value;
                if (checkIndicator != null && checkIndicator.Checked != value)
                {
                    checkIndicator.Checked = value;
                }
                ApplyState();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unlike Checked, turning this off also disables every hosted control, and it raises no
        /// event.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowAdvanced
        {
            get { return showAdvanced; }
            set
            {
                if (showAdvanced == value) return;
                showAdvanced = value;
                ApplyState();
            }
        }

        public void ApplyStyleToControl(Control control)
        {
            // Sizes the new control to the current content width before adding it, so it fits the
            // body without waiting for the next resize.
            control.Width = GetContentWidth();
            control.Margin = new Padding(0, 0, 0, 6);
            body.Controls.Add(control);
            // A control added later gets the same enabled state and colours as the existing
            // children, so it matches the section's current Checked and ShowAdvanced.
            SetEnabledAll(control, showAdvanced);
            ApplyColorsAll(control, isChecked && showAdvanced);
            UpdateHeight();
        }

        public void RefreshParentLayout()
        {
            UpdateHeight();
            // Recomputes this section's height, then lays out the parent too, so sibling sections
            // in a flowing container move to fit the new height.
            PerformLayout();
            if (Parent != null)
            {
                Parent.PerformLayout();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer and tooltip are components, not child controls, so base.Dispose does not
            // release them; they are stopped and disposed here.
            if (disposing)
            {
                if (layoutTimer != null)
                {
                    layoutTimer.Stop();
                    layoutTimer.Tick -= OnLayoutTimerTick;
                    layoutTimer.Dispose();
                }

                if (toolTip != null)
                {
                    toolTip.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void OnHeaderMouseDown(object sender, MouseEventArgs e)
        {
            // Only left clicks act, so other buttons, such as a right click for the context menu,
            // leave expansion alone.
            if (e.Button != MouseButtons.Left) return;
            // Ctrl+left click raises HeaderClicked instead of toggling expansion.
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                HeaderClicked?.Invoke(this, EventArgs.Empty);
                return;
            }
            Expanded = !Expanded;
        }

        private void OnLeftBlockMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if (checkIndicator != null)
            {
                // Flipping the indicator runs OnCheckIndicatorChanged, which updates Checked;
                // expansion is not touched in this case.
                checkIndicator.Checked = !checkIndicator.Checked;
                return;
            }
            Expanded = !Expanded;
        }

        private void OnCheckIndicatorChanged(object sender, EventArgs e)
        {
            Checked = checkIndicator.Checked;
        }

        private void ApplyState()
        {
            if (titleLabel != null)
            {
                titleLabel.ForeColor = isChecked ? ThemeColors.Gray208 : ThemeColors.Gray126;
            }
            if (expandToggle != null)
            {
                expandToggle.Active = isChecked;
            }
            if (body != null)
            {
                // Hosted controls look active only when the section is both checked and showing
                // advanced content. An unchecked section dims them but leaves them enabled; only
                // ShowAdvanced disables them.
                bool active = isChecked && showAdvanced;
                body.BackColor = active ? ThemeColors.Gray48 : ThemeColors.Gray40;
                foreach (Control child in body.Controls)
                {
                    SetEnabledAll(child, showAdvanced);
                    ApplyColorsAll(child, active);
                }
                body.Invalidate(true);
            }
            Invalidate(true);
        }

        private static void SetEnabledAll(Control control, bool enabled)
        {
            if (control == null) return;
            control.Enabled = enabled;
            foreach (Control child in control.Controls)
            {
                SetEnabledAll(child, enabled);
            }
        }

        private static void ApplyColorsAll(Control control, bool active)
        {
            if (control == null) return;

            // Sliders set their own active look and the walk stops there, so their inner controls
            // are neither recoloured nor revisited.
            bb.AdjustmentSlider slider = control as bb.AdjustmentSlider;
            if (slider != null)
            {
                slider.SetAdjustmentVisualState(active);
                control.Invalidate();
                return;
            }

            ApplyColorScheme(control, active);
            foreach (Control child in control.Controls)
            {
                ApplyColorsAll(child, active);
            }
            control.Invalidate();
        }

        /// <summary>
        /// Picks colours by control type. The first matching branch wins, and any type not listed
        /// gets the plain panel background and text colour.
        /// </summary>
        private static void ApplyColorScheme(Control control, bool active)
        {
            Color panelBack = active ? ThemeColors.Gray48 : ThemeColors.Gray40;
            Color inputBack = active ? ThemeColors.Gray44 : ThemeColors.Gray38Secondary;
            Color textColor = active ? ThemeColors.Gray162 : ThemeColors.Gray138;

            if (control is Label)
            {
                // Labels get a transparent background so they show whatever colour their container
                // is given.
                control.BackColor = Color.Transparent;
                control.ForeColor = textColor;
                return;
            }

            if (control is NumericUpDown || control is ComboBox || control is TextBox)
            {
                control.BackColor = inputBack;
                control.ForeColor = active ? ThemeColors.Gray208 : ThemeColors.Gray138;
                return;
            }

            ToggleControls.ToggleButton toggle = control as ToggleControls.ToggleButton;
            if (toggle != null)
            {
                toggle.SetActivated(active);
                return;
            }

            if (control is CheckBox)
            {
                control.BackColor = panelBack;
                control.ForeColor = textColor;
                return;
            }

            if (control is Button)
            {
                control.BackColor = inputBack;
                control.ForeColor = textColor;
                return;
            }

            if (control is TrackBar)
            {
                control.BackColor = panelBack;
                return;
            }

            control.BackColor = panelBack;
            control.ForeColor = textColor;
        }

        private int GetContentWidth()
        {
            // Client width minus this control's and the body's horizontal padding, never below 80.
            // At the initial width of 300 with no outer padding and body padding of 8 on each
            // side: 300 - 0 - 16 = 284.
            return Math.Max(80, ClientSize.Width - Padding.Horizontal - body.Padding.Horizontal);
        }

        private void ApplyChildWidths()
        {
            int width = GetContentWidth();
            // Layout is suspended on both this control and the body while each child is resized,
            // so the body reflows once at the end instead of once per child.
            SuspendLayout();
            body.SuspendLayout();
            try
            {
                foreach (Control child in body.Controls)
                {
                    child.Width = width;
                }
                UpdateHeight();
            }
            finally
            {
                body.ResumeLayout(true);
                ResumeLayout(true);
            }
        }

        private void ScheduleLayout()
        {
            if (IsDisposed) return;
            // Without a window handle the widths are applied at once instead of through the timer.
            if (!IsHandleCreated)
            {
                ApplyChildWidths();
                return;
            }
            layoutPending = true;
            // Stopping before starting restarts the 80 ms interval, so a burst of resizes leads to
            // a single ApplyChildWidths, 80 ms after the last one.
            layoutTimer.Stop();
            layoutTimer.Start();
        }

        private void OnLayoutTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped first so it acts as a one-shot; the tick runs once for each
            // time it is scheduled.
            layoutTimer.Stop();
            if (!layoutPending) return;
            if (IsDisposed) return;
            layoutPending = false;
            ApplyChildWidths();
        }

        private void UpdateHeight()
        {
            int bodyHeight = 0;
            if (expanded && body != null)
            {
                // The auto-sizing body is laid out before it is measured, so its preferred size
                // reflects the children it holds now.
                body.PerformLayout();
                Size preferred = body.GetPreferredSize(new Size(GetContentWidth(), 0));
                // The larger of the body's current height and its preferred height at the content
                // width, so the section never cuts off the body as it is currently sized.
                bodyHeight = Math.Max(body.Height, preferred.Height);
            }
            // 30 is the header height set in the constructor; when collapsed, bodyHeight stays 0.
            Height = 30 + Padding.Vertical + bodyHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        private void OnResize(object sender, EventArgs e)
        {
            // Every resize goes through the debounce instead of resizing the children on each
            // intermediate size.
            ScheduleLayout();
        }

        internal static void ici(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

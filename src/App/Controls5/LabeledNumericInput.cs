/*
 * Builds a themed row with a caption on the left and a right-aligned numeric box, and republishes
 * the box's activity through three handler lists kept in delegate fields. Values are clamped to
 * the box's range both at construction and through Value. Pressing Return parses the typed text
 * and raises the Enter handlers. Losing focus is checked only after pending messages run, then
 * raises the Leave handlers and then the Enter handlers.
 */
using App.Controls3;
using Palette;
using System;
using System.Drawing;
using System.Windows.Forms;
using TextLayout;
using Ui.Input;

namespace App.Controls5 {
    public partial class LabeledNumericInput : UserControl {
        private readonly Label captionLabel;
        private readonly BorderedNumericBox numericBox;
        private readonly ToolTip toolTip;
        /// <summary>
        /// Combined delegates fed by the Add/Remove pairs; each is null until a handler is added.
        /// </summary>
        private EventHandler valueChangedHandlers;
        private EventHandler leaveHandlers;
        private EventHandler enterHandlers;

        public void AddValueChanged(EventHandler handler) {
            valueChangedHandlers += handler;
        }

        /// <summary>
        /// Delegate removal takes off the last matching entry; removing a handler never added
        /// leaves the list unchanged.
        /// </summary>
        public void RemoveValueChanged(EventHandler handler) {
            valueChangedHandlers -= handler;
        }

        public void AddLeave(EventHandler handler) {
            leaveHandlers += handler;
        }

        public void RemoveLeave(EventHandler handler) {
            leaveHandlers -= handler;
        }

        public void AddEnter(EventHandler handler) {
            enterHandlers += handler;
        }

        public void RemoveEnter(EventHandler handler) {
            enterHandlers -= handler;
        }

        public LabeledNumericInput(string caption, decimal minimum, decimal maximum, decimal value, decimal increment, int decimalPlaces) {
            PrepareControl(this);
            // Setting Height here can raise OnResize before the child fields exist, which is why
            // LayoutChildren checks for null.
            Height = 26;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;

            captionLabel = new Label();
            captionLabel.Text = caption;
            captionLabel.AutoSize = false;
            captionLabel.TextAlign = ContentAlignment.MiddleLeft;
            captionLabel.ForeColor = ThemeColors.Gray162;
            captionLabel.Location = new Point(0, 2);
            captionLabel.Size = new Size(100, 22);

            numericBox = new BorderedNumericBox();
            // The range is set before Value, and the value is clamped first, so the assigned value
            // always lies within the range.
            numericBox.Maximum = maximum;
            numericBox.Minimum = minimum;
            numericBox.DecimalPlaces = decimalPlaces;
            numericBox.Increment = increment;
            numericBox.Value = ClampValue(value, minimum, maximum);
            numericBox.BackColor = ThemeColors.Gray44;
            numericBox.ForeColor = ThemeColors.Gray208;
            numericBox.BorderStyle = BorderStyle.FixedSingle;
            numericBox.TextAlign = HorizontalAlignment.Right;
            numericBox.Size = new Size(96, 22);
            numericBox.ValueChanged += new EventHandler(OnNumericValueChanged);
            numericBox.KeyDown += new KeyEventHandler(OnNumericKeyDown);

            toolTip = new ToolTip();
            Controls.Add(captionLabel);
            Controls.Add(numericBox);
            LayoutChildren();
        }

        public decimal Value {
            get {
                return numericBox.Value;
            }
            set {
                // With a range of 0 to 10, assigning 15 stores 10 and assigning -3 stores 0; the
                // box is written only when the clamped value differs from the current one.
                decimal clamped = ClampValue(value, numericBox.Minimum, numericBox.Maximum);
                if (numericBox.Value != clamped) {
                    numericBox.Value = clamped;
                }
            }
        }

        public string GetCaption() {
            if (captionLabel != null) {
                return captionLabel.Text;
            }
            return string.Empty;
        }

        public void SetCaption(string caption) {
            if (captionLabel != null) {
                captionLabel.Text = caption ?? string.Empty;
            }
        }

        public void ApplyName(string name) {
            numericBox.Name = name;
            numericBox.AccessibleName = name;
        }

        public void ApplyEnabledState(bool enabled) {
            numericBox.Enabled = enabled;
            // Disabled boxes switch to dimmer background and text colours, and the caption dims to
            // match.
            numericBox.BackColor = enabled ? ThemeColors.Gray44 : ThemeColors.Gray38Secondary;
            numericBox.ForeColor = enabled ? ThemeColors.Gray208 : ThemeColors.Gray138;
            captionLabel.ForeColor = enabled ? ThemeColors.Gray162 : ThemeColors.Gray138;
            numericBox.Invalidate();
            captionLabel.Invalidate();
        }

        public void SetTooltip(string text) {
            // Null and empty text both clear the tip on all three controls, and the box's
            // Highlighted flag follows whether a tip is present.
            bool hasText = !string.IsNullOrEmpty(text);
            string tip = hasText ? text : string.Empty;
            toolTip.SetToolTip(this, tip);
            toolTip.SetToolTip(captionLabel, tip);
            toolTip.SetToolTip(numericBox, tip);
            numericBox.Highlighted = hasText;
            Invalidate(true);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            LayoutChildren();
        }

        protected override void OnLeave(EventArgs e) {
            base.OnLeave(e);
            // Deferring the check lets focus settle, so ContainsFocus reports where focus finally
            // landed rather than its state mid-transition.
            BeginInvoke(new MethodInvoker(RaiseLeaveIfFocusLost));
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            // The base handler is not called; the wheel delta goes only to the router.
            MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        private void LayoutChildren() {
            if (captionLabel == null || numericBox == null) {
                return;
            }
            // The box is pinned to the right edge; with a client width of 200 and a slot of 96 it
            // starts at x 104, leaving the caption 100 pixels wide. The caption never shrinks
            // below 40 pixels, even if that makes it overlap the box.
            int boxWidth = TextWidthCalculator.ComputeSlot(ClientSize.Width);
            numericBox.SetBounds(ClientSize.Width - boxWidth, 1, boxWidth, 22);
            captionLabel.Width = Math.Max(40, numericBox.Left - 4);
        }

        private void OnNumericKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Return) {
                return;
            }
            // The key press is suppressed, and typed text is parsed and clamped before the
            // handlers run, so they read the committed value.
            e.SuppressKeyPress = true;
            numericBox.ParseAndClampValue();
            // Copying into a local means a handler removed during the call does not leave a null
            // delegate to invoke.
            EventHandler handler = enterHandlers;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        private static decimal ClampValue(decimal value, decimal minimum, decimal maximum) {
            if (value < minimum) {
                return minimum;
            }
            if (value > maximum) {
                return maximum;
            }
            return value;
        }

        private void OnNumericValueChanged(object sender, EventArgs e) {
            EventHandler handler = valueChangedHandlers;
            if (handler == null) {
                return;
            }
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing is raised if focus is still inside this control. Otherwise the Enter subscribers
        /// are notified as well, so they hear both a Return press and a real loss of focus.
        /// </summary>
        private void RaiseLeaveIfFocusLost() {
            if (ContainsFocus) {
                return;
            }
            EventHandler leave = leaveHandlers;
            if (leave != null) {
                leave(this, EventArgs.Empty);
            }
            EventHandler enter = enterHandlers;
            if (enter != null) {
                enter(this, EventArgs.Empty);
            }
        }

        internal static void PrepareControl(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

/*
 * Builds a compact numeric editor: a toggle on top, then two rows, each pairing a label with a
 * bordered integer box aligned to the right edge. While the toggle is checked, both boxes are
 * disabled. UpdateState recomputes enabled state and label colours from the toggle, the
 * interactive flag and the secondary-row flag. Any edit in either box, or a toggle change, raises
 * ValueChanged. Pressing Enter in a child, or focus leaving the whole control, raises Submitted.
 * LayoutControls places the rows at fixed vertical offsets, and the control height shrinks when
 * the second row is hidden.
 */
using App.Controls3;
using Palette;
using TextLayout;
using ToggleControls;
using Ui.Input;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Numeric.Controls
{
    /// <summary>
    /// Компонент: подпись + NumericUpDown в минималистичном стиле.
    /// </summary>
    public partial class NumericField : UserControl
    {
        /// <summary>
        /// Its Checked state is what ContentExpanded reports; while checked, both numeric boxes are
        /// disabled.
        /// </summary>
        private readonly ToggleButton contentToggle;
        private readonly Label titleLabel;
        private readonly Label unitLabel;
        private readonly BorderedNumericBox valueBox;
        private readonly BorderedNumericBox secondaryValueBox;
        private readonly ToolTip toolTip;
        /// <summary>
        /// Starts true; together with interactive it decides whether the second box and its label
        /// look and act enabled.
        /// </summary>
        private bool secondaryEnabled;
        private bool interactive;
        /// <summary>
        /// Backing delegate for ValueChanged, invoked directly by the handlers below rather than
        /// through the event.
        /// </summary>
        private EventHandler valueChanged;
        /// <summary>
        /// Backing delegate for Submitted, raised both on Enter and when focus leaves the control.
        /// </summary>
        private EventHandler submitted;

        public event EventHandler ValueChanged
        {
            add => valueChanged = (EventHandler)Delegate.Combine(valueChanged, value);
            remove => valueChanged = (EventHandler)Delegate.Remove(valueChanged, value);
        }

        public event EventHandler Submitted
        {
            add => submitted = (EventHandler)Delegate.Combine(submitted, value);
            remove => submitted = (EventHandler)Delegate.Remove(submitted, value);
        }

        /// <summary>
        /// Subscribes through the ValueChanged accessor, so the handler is combined with any
        /// already attached.
        /// </summary>
        public void AddValueChanged(EventHandler handler) => ValueChanged += handler;

        public void AddSubmitted(EventHandler handler) => Submitted += handler;

        public NumericField(string contentText, string titleText, string unitText, decimal minimum, decimal maximum, decimal value, decimal secondaryValue)
        {
            // Both flags must be set before UpdateState runs at the end of the constructor,
            // because it reads them.
            secondaryEnabled = true;
            interactive = true;

            ApplyDefaultStyle(this);
            // Setting Height can trigger OnResize and thus LayoutControls before any child exists,
            // which is why LayoutControls checks for nulls.
            Height = 82;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;

            contentToggle = new ToggleButton
            {
                Text = contentText,
                Checked = true,
                BackColor = ThemeColors.Gray48,
                ForeColor = ThemeColors.Gray162
            };
            contentToggle.CheckedChanged += OnContentToggleChanged;
            contentToggle.KeyDown += OnFieldKeyDown;

            titleLabel = CreateLabel(titleText);
            unitLabel = CreateLabel(unitText);

            valueBox = CreateNumericUpDown(minimum, maximum, value);
            secondaryValueBox = CreateNumericUpDown(minimum, maximum, secondaryValue);

            valueBox.ValueChanged += OnNumericValueChanged;
            secondaryValueBox.ValueChanged += OnNumericValueChanged;
            valueBox.KeyDown += OnFieldKeyDown;
            secondaryValueBox.KeyDown += OnFieldKeyDown;

            toolTip = new ToolTip();

            Controls.Add(contentToggle);
            Controls.Add(titleLabel);
            Controls.Add(unitLabel);
            Controls.Add(valueBox);
            Controls.Add(secondaryValueBox);

            // Applies the enabled state and label colours once all children exist; LayoutControls
            // then positions them at the current size.
            UpdateState();

            LayoutControls();
        }


        /// <summary>
        /// Флаг, показывающий режим отображения компонента.
        /// </summary>
        public bool ContentExpanded
        {
            get => contentToggle.Checked;
            set
            {
                // UpdateState is called directly here rather than relying on the CheckedChanged
                // handler to refresh the state.
                contentToggle.Checked = value;
                UpdateState();
            }
        }

        /// <summary>
        /// Получает или задает текущее значение первого числового поля.
        /// </summary>
        public decimal Value
        {
            get => valueBox.Value;
            // Clamps before assigning, so an out-of-range value is pinned to the box's limits. For
            // example, with a range of 0 to 100, setting 150 stores 100.
            set => valueBox.Value = ClampValue(value, valueBox.Minimum, valueBox.Maximum);
        }

        /// <summary>
        /// Получает или задает текущее значение второго числового поля.
        /// </summary>
        public decimal SecondaryValue
        {
            get => secondaryValueBox.Value;
            set => secondaryValueBox.Value = ClampValue(value, secondaryValueBox.Minimum, secondaryValueBox.Maximum);
        }

        /// <summary>
        /// Флаг, показывающий, отображается ли вторая строка компонента.
        /// </summary>
        public bool SecondaryEnabled
        {
            get => secondaryEnabled;
            set
            {
                // Returns early when the value is unchanged, so the height, visibility and layout
                // are not touched again.
                if (secondaryEnabled == value)
                {
                    return;
                }

                secondaryEnabled = value;
                unitLabel.Visible = value;
                secondaryValueBox.Visible = value;
                // The rows sit at y=1, 29 and 57 and are each 22 high. A height of 82 fits all
                // three rows (57+22=79), while 54 fits only the first two (29+22=51).
                Height = value ? 82 : 54;
                UpdateState();
                LayoutControls();
            }
        }

        /// <summary>
        /// Получает или задает текст переключателя.
        /// </summary>
        public string ContentText
        {
            get => contentToggle.Text;
            // Null is stored as an empty string, so the getter never returns null; the same holds
            // for the two label texts below.
            set => contentToggle.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Получает или задает текст подписи первой строки.
        /// </summary>
        public string TitleText
        {
            get => titleLabel.Text;
            set => titleLabel.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Получает или задает текст подписи второй строки.
        /// </summary>
        public string UnitText
        {
            get => unitLabel.Text;
            set => unitLabel.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Задает имена элементов управления.
        /// </summary>
        public void SetControlNames(string contentName, string valueName, string secondaryName)
        {
            contentToggle.Name = contentName;
            // The same string serves as both the control name and the accessible name of each
            // child.
            contentToggle.AccessibleName = contentName;
            valueBox.Name = valueName;
            valueBox.AccessibleName = valueName;
            secondaryValueBox.Name = secondaryName;
            secondaryValueBox.AccessibleName = secondaryName;
        }

        /// <summary>
        /// Включает или отключает взаимодействие с компонентом.
        /// </summary>
        public void SetInteractive(bool isInteractive)
        {
            interactive = isInteractive;
            UpdateState();
        }

        /// <summary>
        /// Устанавливает текст подсказки компонента.
        /// </summary>
        public void UpdateToolTip(string text)
        {
            bool hasText = !string.IsNullOrEmpty(text);
            string tooltip;

            // Null and empty input both end up as an empty tooltip string on every part of the
            // control.
            if (hasText)
            {
                tooltip = text;
            }
            else
            {
                tooltip = string.Empty;
            }

            toolTip.SetToolTip(this, tooltip);
            toolTip.SetToolTip(contentToggle, tooltip);
            toolTip.SetToolTip(titleLabel, tooltip);
            toolTip.SetToolTip(unitLabel, tooltip);
            toolTip.SetToolTip(valueBox, tooltip);
            toolTip.SetToolTip(secondaryValueBox, tooltip);

            // The boxes are highlighted only when a non-empty tooltip is set. Invalidate(true)
            // repaints the children as well, so the highlight change becomes visible.
            valueBox.Highlighted = hasText;
            secondaryValueBox.Highlighted = hasText;
            Invalidate(true);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutControls();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // The check is deferred until the focus change has finished. Submitted fires only if,
            // by then, neither the control nor any of its children holds focus.
            BeginInvoke(new MethodInvoker(() =>
            {
                if (!ContainsFocus)
                {
                    submitted?.Invoke(this, EventArgs.Empty);
                }
            }));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The base handler is not called; the wheel delta is passed to MouseWheelRouter
            // together with this control.
            MouseWheelRouter.RouteWheel(this, e.Delta);
        }

        private void OnContentToggleChanged(object sender, EventArgs e)
        {
            // Unchecking the toggle re-enables the boxes, and the change is reported to
            // subscribers as a value change.
            UpdateState();

            valueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnNumericValueChanged(object sender, EventArgs e)
        {
            valueChanged?.Invoke(this, EventArgs.Empty);
        }

        // Логика

        private void OnFieldKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Enter key is handled; every other key passes through unchanged.
            if (e.KeyCode != Keys.Return)
            {
                return;
            }

            // Suppressing the key press keeps the Enter character from reaching the focused child
            // control.
            e.SuppressKeyPress = true;

            if (sender is BorderedNumericBox numeric)
            {
                // The text typed into the box is committed and clamped before Submitted fires, so
                // handlers read the final value. The toggle has no such step.
                numeric.ParseAndClampValue();
            }

            submitted?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateState()
        {
            contentToggle.Enabled = interactive;
            // A box can be edited only when the control is interactive and the toggle is
            // unchecked. The second box additionally requires the secondary row to be on.
            valueBox.Enabled = interactive && !ContentExpanded;
            secondaryValueBox.Enabled = interactive && secondaryEnabled && !ContentExpanded;
            titleLabel.ForeColor = interactive ? ThemeColors.Gray162 : ThemeColors.Gray138;
            unitLabel.ForeColor = interactive && secondaryEnabled ? ThemeColors.Gray162 : ThemeColors.Gray138;
        }

        // Интерфейс

        private void LayoutControls()
        {
            // This guard covers the OnResize calls that happen inside the constructor before the
            // child fields are assigned.
            if (contentToggle == null || titleLabel == null || unitLabel == null || valueBox == null || secondaryValueBox == null)
            {
                return;
            }

            contentToggle.SetBounds(0, 1, ClientSize.Width, 22);

            // The box width comes from the client width, and boxes are right-aligned. For example,
            // at width 200 with a slot of 60, boxes start at 140 and labels are 136 wide. Labels
            // never get narrower than 40.
            int boxWidth = TextWidthCalculator.ComputeSlot(ClientSize.Width);
            int boxLeft = ClientSize.Width - boxWidth;
            int labelWidth = Math.Max(40, boxLeft - 4);

            titleLabel.SetBounds(0, 29, labelWidth, 22);
            valueBox.SetBounds(boxLeft, 29, boxWidth, 22);

            // The second row is laid out even when it is hidden, so it needs no repositioning when
            // SecondaryEnabled turns it back on.
            unitLabel.SetBounds(0, 57, labelWidth, 22);
            secondaryValueBox.SetBounds(boxLeft, 57, boxWidth, 22);
        }

        private static Label CreateLabel(string text)
        {
            Label label = new Label
            {
                Text = text,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                ForeColor = ThemeColors.Gray162
            };

            return label;
        }

        private static BorderedNumericBox CreateNumericUpDown(decimal min, decimal max, decimal value)
        {
            // The object initializer assigns in the written order, so Minimum and Maximum are set
            // before the clamped Value. The boxes accept only whole numbers, stepping by one.
            BorderedNumericBox numeric = new BorderedNumericBox
            {
                Minimum = min,
                Maximum = max,
                DecimalPlaces = 0,
                Increment = decimal.One,
                Value = ClampValue(value, min, max),
                BackColor = ThemeColors.Gray44,
                ForeColor = ThemeColors.Gray208,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Right,
                Size = new Size(54, 22)
            };

            return numeric;
        }

        /// <summary>
        /// The minimum is tested first. For example, with a range of 10 to 20, an input of 5 gives
        /// 10, 25 gives 20, and 15 is returned as is.
        /// </summary>
        private static decimal ClampValue(decimal value, decimal min, decimal max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        internal static void ApplyDefaultStyle(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

/*
 * Combines a text label, a numeric spinner, a horizontal slider and a reset button into one
 * control that edits a single decimal value. The slider holds only integers, so each decimal is
 * multiplied by a power of ten matching the spinner's decimal places: with two places, 12.34 sits
 * at slider position 1234. A syncing flag lets each input copy its change into the other without
 * echoing back, and a change made on either input then raises ValueChanged. The reset button
 * writes a separately kept stored value back into Value. SetRange reconfigures both inputs and
 * keeps the value and the stored value inside the new bounds.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using App.Controls4;
using App.Slider;
using Palette;
using TextLayout;
using Ui.Input;
using Ui.Wheel;

namespace bs
{
    public partial class PercentSpinner : UserControl
    {
        private readonly Label titleLabel;
        private readonly TrackSlider slider;
        private readonly WheelNumericUpDown spinner;
        private readonly IconToggleButton resetButton;

        /// <summary>
        /// Value written back by the reset button; it starts as the constructor's value and is
        /// clamped only by SetStoredValue and SetRange.
        /// </summary>
        private decimal storedValue;
        /// <summary>
        /// Ten to the power of the decimal places; converts between spinner decimals and slider
        /// integers.
        /// </summary>
        private readonly decimal scale;
        /// <summary>
        /// True while code is copying a value between the two inputs, so the other input's handler
        /// neither copies it back nor raises ValueChanged.
        /// </summary>
        private bool syncing;

        /// <summary>
        /// Subscriber list behind ValueChanged, changed only through the compare-exchange loops
        /// below.
        /// </summary>
        private EventHandler changed;

        public event EventHandler ValueChanged
        {
            add      { AddChanged(value); }
            remove   { RemoveChanged(value); }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddChanged(EventHandler e)
        {
            // Lock-free add: combine with the list just read and swap it in only if no other
            // thread replaced it meanwhile; otherwise retry with the newer list.
            EventHandler current = changed;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, e);
                current = Interlocked.CompareExchange(ref changed, combined, previous);
            }
            while (current != previous);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveChanged(EventHandler e)
        {
            // Same retry loop as AddChanged, removing the handler instead; removing a handler that
            // is not subscribed leaves the list unchanged.
            EventHandler current = changed;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler reduced = (EventHandler)Delegate.Remove(previous, e);
                current = Interlocked.CompareExchange(ref changed, reduced, previous);
            }
            while (current != previous);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PercentSpinner(string label, decimal minimum, decimal maximum, decimal value, decimal increment, int decimalPlaces)
        {
            ConfigureControl(this);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            storedValue = value;
            // For example, decimalPlaces 2 gives scale 100.
            scale = GetPowerOfTen(decimalPlaces);
            // Setting Height may run OnResize before the child controls exist, which is why
            // LayoutChildren checks them for null.
            Height = 52;
            BackColor = ThemeColors.Gray48;
            ForeColor = ThemeColors.Gray162;

            titleLabel = new Label();
            titleLabel.Text = label;
            titleLabel.AutoSize = false;
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            titleLabel.ForeColor = ThemeColors.Gray162;
            titleLabel.Location = new Point(0, 0);
            titleLabel.Size = new Size(120, 22);

            spinner = new WheelNumericUpDown();
            spinner.Maximum = maximum;
            spinner.Minimum = minimum;
            spinner.DecimalPlaces = decimalPlaces;
            spinner.Increment = increment;
            spinner.Value = ClampDecimal(value, minimum, maximum);
            spinner.BackColor = ThemeColors.Gray44;
            spinner.ForeColor = ThemeColors.Gray208;
            spinner.BorderStyle = BorderStyle.FixedSingle;
            spinner.TextAlign = HorizontalAlignment.Right;
            spinner.Size = new Size(72, 22);
            spinner.ValueChanged += OnSpinnerValueChanged;

            resetButton = new IconToggleButton(IconToggleButton.IconKind.Reset);
            resetButton.Click += OnResetClick;

            slider = new TrackSlider();
            slider.AutoSize = false;
            slider.BackColor = ThemeColors.Gray48;
            slider.TickMarks = TickStyle.None;
            // The maximum rounds up and the minimum rounds down, so the slider covers the whole
            // decimal range: with scale 100, a maximum of 99.995 becomes 10000 and a minimum of
            // 0.005 becomes 0.
            slider.Maximum = ToSliderCeiling(maximum);
            slider.Minimum = ToSliderFloor(minimum);
            // Keeps at least one slider step when the increment is finer than the slider's
            // resolution: an increment of 0.001 with two places gives round(0.1) = 0, which is
            // raised to 1.
            slider.SmallChange = Math.Max(1, ToSliderRounded(increment));
            slider.LargeChange = Math.Max(slider.SmallChange, slider.SmallChange * 10);
            // Rounds the spinner value to the slider grid, then clamps it to the slider's bounds.
            slider.Value = ClampToSlider(ToSliderRounded(spinner.Value));
            slider.Height = 24;
            slider.ValueChanged += OnSliderValueChanged;

            Controls.Add(titleLabel);
            Controls.Add(spinner);
            Controls.Add(resetButton);
            Controls.Add(slider);
            LayoutChildren();
        }

        public decimal Value
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return spinner.Value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Out-of-range input is clamped rather than rejected. Equal values skip the
                // assignment, so no change is reported for them.
                decimal clamped = ClampDecimal(value, spinner.Minimum, spinner.Maximum);
                if (spinner.Value != clamped)
                {
                    spinner.Value = clamped;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal GetStoredValue() { return storedValue; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetStoredValue(decimal e) { storedValue = ClampDecimal(e, spinner.Minimum, spinner.Maximum); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetLabelText() { return titleLabel != null ? titleLabel.Text : string.Empty; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetLabelText(string e) { if (titleLabel != null) titleLabel.Text = e ?? string.Empty; }

        // Reconfigure range without misplacing the value.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetRange(decimal e, decimal h)
        {
            // An inverted range collapses to the single value e.
            if (h < e)
            {
                h = e;
            }

            // Slider bounds and position are computed up front from the new decimal bounds.
            // Syncing stays true throughout, so this method never raises ValueChanged, even when
            // clamping moves the value.
            decimal clamped = ClampDecimal(Value, e, h);
            int sliderMin = ToSliderFloor(e);
            int sliderMax = ToSliderCeiling(h);
            int sliderPosition = Math.Max(sliderMin, Math.Min(sliderMax, ToSliderRounded(clamped)));

            syncing = true;

            // Widen both ranges first so that setting the value never falls outside them.
            if (h > spinner.Maximum)
            {
                spinner.Maximum = h;
            }
            if (e < spinner.Minimum)
            {
                spinner.Minimum = e;
            }
            if (sliderMax > slider.Maximum)
            {
                slider.Maximum = sliderMax;
            }
            if (sliderMin < slider.Minimum)
            {
                slider.Minimum = sliderMin;
            }

            // Both values are set while the widened bounds still contain them.
            spinner.Value = clamped;
            slider.Value = ClampToSlider(sliderPosition);

            // Now narrow to the exact new bounds.
            spinner.Minimum = e;
            spinner.Maximum = h;
            slider.Minimum = sliderMin;
            slider.Maximum = Math.Max(sliderMin, sliderMax);
            // The slider is set again so its position is clamped to the final bounds rather than
            // the widened ones.
            slider.Value = ClampToSlider(sliderPosition);

            // The stored value is moved into the new range too, so a later reset stays in bounds.
            storedValue = ClampDecimal(storedValue, e, h);
            syncing = false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutChildren(); }

        /// <summary>
        /// Hands the wheel delta to MouseWheelRouter instead of calling the base handler.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnMouseWheel(MouseEventArgs e) { MouseWheelRouter.RouteWheel(this, e.Delta); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LayoutChildren()
        {
            if (titleLabel == null || spinner == null || resetButton == null || slider == null)
            {
                return;
            }

            // The reset button is pinned to the right edge. The spinner sits 4 pixels to its left,
            // sized from the computed slot but never under 72 pixels, and the label fills the
            // space up to 4 pixels before the spinner, with at least 40 pixels.
            int slot = TextWidthCalculator.ComputeSlot(ClientSize.Width);
            int width = ClientSize.Width;
            resetButton.Location = new Point(width - resetButton.Width, 0);
            spinner.Width = Math.Max(72, slot - resetButton.Width - 4);
            spinner.Location = new Point(resetButton.Left - spinner.Width - 4, 0);
            titleLabel.Width = Math.Max(40, spinner.Left - 4);
            // The slider occupies the lower row and runs 4 pixels past each side of the control.
            slider.Location = new Point(-4, 24);
            slider.Width = ClientSize.Width + 8;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSpinnerValueChanged(object e, EventArgs h)
        {
            if (!syncing)
            {
                syncing = true;
                // Example with scale 100: a spinner value of 12.345 gives 1234.5, which Math.Round
                // on a decimal rounds to even, giving 1234.
                slider.Value = ClampToSlider(ToSliderRounded(spinner.Value));
                syncing = false;
                RaiseChanged();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSliderValueChanged(object e, EventArgs h)
        {
            if (!syncing)
            {
                syncing = true;
                // FromSlider divides by scale (1234 becomes 12.34), and the result is clamped in
                // case a rounded-out slider bound lies outside the spinner range.
                spinner.Value = ClampDecimal(FromSlider(slider.Value), spinner.Minimum, spinner.Maximum);
                syncing = false;
                RaiseChanged();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RaiseChanged()
        {
            // The local copy keeps a concurrent unsubscribe from emptying the list between the
            // null check and the call.
            EventHandler handler = changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ToSliderRounded(decimal e) { return (int)Math.Round(e * scale); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ToSliderFloor(decimal e) { return (int)Math.Floor(e * scale); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ToSliderCeiling(decimal e) { return (int)Math.Ceiling(e * scale); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ClampToSlider(int e) { return Math.Max(slider.Minimum, Math.Min(slider.Maximum, e)); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private decimal FromSlider(int e) { return (decimal)e / scale; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal ClampDecimal(decimal e, decimal h, decimal i)
        {
            // Assumes h is not above i; SetRange ensures this before calling.
            if (e < h) return h;
            if (e > i) return i;
            return e;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal GetPowerOfTen(int e)
        {
            // Zero or negative input returns 1; 3 returns 1000.
            decimal result = decimal.One;
            int index;
            for (index = 0; index < e; index++)
            {
                result *= 10;
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnResetClick(object e, EventArgs h) { Value = storedValue; }

        internal static void ConfigureControl(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

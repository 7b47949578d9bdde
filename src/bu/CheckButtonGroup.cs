using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using bb;
using Palette;
using Ui.Fonts;
using Ui.Input;

namespace bu {
  public partial class CheckButtonGroup : UserControl, AdjustmentSlider {
    private readonly Label titleLabel;
    private readonly Button[] buttons;
    private readonly bool[] checkedStates;
    private bool adjustmentActive;

    /// <summary>
    /// Fired whenever a toggle changes.
    /// </summary>
    public new event EventHandler Click;

    public void AddClick(EventHandler handler) => Click += handler;

    /// <summary>
    /// Initializes a new instance of the <see cref="CheckButtonGroup"/> class.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="labels">The labels.</param>
    /// <param name="initialStates">The initial states.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CheckButtonGroup(string title, string[] labels, bool[] initialStates) {
      this.adjustmentActive = true;
      InitializeControlStyle(this);
      this.Height = 26;
      this.BackColor = ThemeColors.Gray48;
      this.ForeColor = ThemeColors.Gray162;
      this.titleLabel = new Label();
      this.titleLabel.Text = title;
      this.titleLabel.AutoSize = false;
      this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;
      this.titleLabel.ForeColor = ThemeColors.Gray162;
      this.Controls.Add(this.titleLabel);
      // With no labels a single blank button is made, so the arrays are never empty and the layout
      // never divides by zero columns.
      if (labels == null || labels.Length == 0)
        labels = new string[1]{ string.Empty };
      this.buttons = new Button[labels.Length];
      this.checkedStates = new bool[labels.Length];
      for (int index = 0; index < labels.Length; ++index) {
        // The lambda captures this copy; capturing the loop variable itself would give every
        // handler the final index.
        int buttonIndex = index;
        // Missing or short initialStates leave the remaining toggles off.
        this.checkedStates[index] = initialStates != null && index < initialStates.Length && initialStates[index];
        Button button = new Button();
        button.Text = labels[index];
        button.FlatStyle = FlatStyle.Flat;
        button.UseVisualStyleBackColor = false;
        button.Font = AppFonts.CreateRegularFont();
        button.Margin = Padding.Empty;
        button.TabStop = false;
        button.Cursor = Cursors.Hand;
        button.FlatAppearance.BorderSize = 1;
        // A toggle flips its own state, restyles, then raises Click; UI clicks always notify.
        button.Click += (sender, args) => {
          this.checkedStates[buttonIndex] = !this.checkedStates[buttonIndex];
          this.UpdateAdjustmentControlColor();
          EventHandler eventHandler = this.Click;
          if (eventHandler != null)
            eventHandler(this, EventArgs.Empty);
        };
        this.buttons[index] = button;
        this.Controls.Add(button);
      }
      this.UpdateAdjustmentControlColor();
      this.UpdateButtonLayout();
    }

    /// <summary>
    /// Returns whether a given adjustment toggle is currently on.
    /// </summary>
    /// <param name="index">Zero-based index of the toggle.</param>
    /// <returns>True if the toggle is on; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsButtonChecked(int index) {
      // Out-of-range indexes read as off instead of throwing.
      return index >= 0 && index < this.checkedStates.Length && this.checkedStates[index];
    }

    /// <summary>
    /// Sets the state of a given adjustment toggle.
    /// </summary>
    /// <param name="index">Zero-based index of the toggle.</param>
    /// <param name="value">The new value for the toggle.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetButtonChecked(int index, bool value) {
      if (index < 0 || index >= this.checkedStates.Length)
        return;
      // Setting a toggle to its current value is a no-op and raises no Click.
      if (this.checkedStates[index] == value)
        return;
      this.checkedStates[index] = value;
      this.UpdateAdjustmentControlColor();
      EventHandler eventHandler = this.Click;
      if (eventHandler != null)
        eventHandler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Sets the visual state of the adjustments control.
    /// </summary>
    /// <param name="state">If set to <c>true</c>, the control is treated as in an adjustment operation and highlighted.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetAdjustmentVisualState(bool state) {
      this.adjustmentActive = state;
      this.BackColor = state ? ThemeColors.Gray48 : ThemeColors.Gray40;
      this.titleLabel.ForeColor = state ? ThemeColors.Gray162 : ThemeColors.Gray138;
      this.UpdateAdjustmentControlColor();
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.EnabledChanged" /> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEnabledChanged(EventArgs e) {
      base.OnEnabledChanged(e);
      this.UpdateAdjustmentControlColor();
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.Resize" /> event.
    /// </summary>
    /// <param name="e">Event data.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
      this.UpdateButtonLayout();
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.MouseWheel" /> event.
    /// </summary>
    /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs" /> that contains the event data.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnMouseWheel(MouseEventArgs e) {
      // The base handler is not called; the wheel is passed on through MouseWheelRouter instead of
      // being handled here.
      MouseWheelRouter.RouteWheel(this, e.Delta);
    }

    /// <summary>
    /// Updates button grid positions and widths.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateButtonLayout() {
      // The constructor sets Height before the buttons exist, which can trigger OnResize early;
      // skip layout until both fields are assigned.
      if (this.titleLabel == null || this.buttons == null)
        return;
      // The caption takes a third of the width, clamped to 72..100 pixels, so a 240-pixel panel
      // gets an 80-pixel caption.
      int labelWidth = Math.Min(100, Math.Max(72, this.Width / 3));
      this.titleLabel.SetBounds(0, 2, labelWidth, 22);
      int spacing = 3;
      int left = labelWidth + 6;
      // Never lays out in under 40 pixels, so a very narrow panel lets the buttons extend past the
      // right edge rather than collapse.
      int availableWidth = Math.Max(40, this.Width - left);
      int minButtonWidth = 36;
      // Columns are however many 36-pixel buttons with 3-pixel gaps fit, kept between 1 and the
      // button count. Example: 300 available gives (300+3)/39 = 7 columns.
      int columns = Math.Max(1, Math.Min(this.buttons.Length, (availableWidth + spacing) / (minButtonWidth + spacing)));
      int rows = (this.buttons.Length + columns - 1) / columns;
      // The leftover width is split evenly; integer division can leave a few unused pixels at the
      // right.
      int buttonWidth = Math.Max(1, (availableWidth - spacing * (columns - 1)) / columns);
      // Each row is 22 pixels with 3-pixel gaps and 2 pixels of padding above and below, so 3
      // buttons in one row give 26 and two rows give 51.
      int height = 4 + rows * 22 + (rows - 1) * spacing;
      // Setting Height raises another resize that re-enters this method; with an unchanged width
      // it computes the same height, so the guard ends the loop.
      if (this.Height != height)
        this.Height = height;
      for (int index = 0; index < this.buttons.Length; ++index) {
        int column = index % columns;
        int row = index / columns;
        this.buttons[index].SetBounds(left + column * (buttonWidth + spacing), 2 + row * (22 + spacing), buttonWidth, 22);
      }
    }

    /// <summary>
    /// Updates the visual styling of each toggle button.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateAdjustmentControlColor() {
      // Buttons are usable only when adjustment mode is on and the control itself is enabled;
      // either one off greys out every button regardless of its checked state.
      bool enabled = this.adjustmentActive && this.Enabled;
      for (int index = 0; index < this.buttons.Length; ++index) {
        Button button = this.buttons[index];
        bool isChecked = this.checkedStates[index];
        button.Enabled = enabled;
        button.BackColor = !enabled ? ThemeColors.Gray38Secondary : (isChecked ? ThemeColors.SlateBlue : ThemeColors.Gray44);
        button.ForeColor = !enabled ? ThemeColors.Gray138 : (isChecked ? ThemeColors.Gray208 : ThemeColors.Gray162);
        button.FlatAppearance.BorderColor = !enabled ? ThemeColors.Gray56 : (isChecked ? ThemeColors.BlueSteel : ThemeColors.Gray68);
        button.FlatAppearance.MouseOverBackColor = enabled ? ThemeColors.Gray52 : ThemeColors.Gray38Secondary;
        button.FlatAppearance.MouseDownBackColor = enabled ? ThemeColors.Gray58 : ThemeColors.Gray38Secondary;
      }
    }

    internal static void InitializeControlStyle(object control)
    {
      Diagnostics2.Bootstrapper.agzk();
    }
  }
}

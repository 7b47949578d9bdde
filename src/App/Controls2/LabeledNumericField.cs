/*
 * A two-row numeric editor: each row pairs a caption label with a whole-number spinner and a small
 * icon button to its right. Callers subscribe through Add/Remove method pairs that swap four
 * private delegate fields with a compare-and-swap loop, and the private handlers read those fields
 * to raise events with this control as sender. Either spinner's value change raises the same
 * value-changed event, while Enter in a spinner or focus leaving the control raises the submitted
 * event, and each button raises its own event. Values set from outside are clamped into each
 * spinner's range, and positions are recomputed from the client width on every resize.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using App.Controls3;
using App.Controls4;
using Diagnostics2;
using Localization;
using Palette;
using Resources2;
using TextLayout;
using Ui.Input;

namespace App.Controls2
{
	public partial class LabeledNumericField : UserControl
	{
		private readonly Label nodeText;
		private readonly Label nodeValue;
		private readonly BorderedNumericBox nodeUpDown;
		private readonly BorderedNumericBox nodeMultipy;
		private readonly Button nodeMultipyValue;
		private readonly Button nodeUpDownEx;
		private readonly ToolTip nodeToolTipMgr;
		/// <summary>
		/// Raised by a value change in either spinner, not just the first one.
		/// </summary>
		private EventHandler eventValueChanged;
		/// <summary>
		/// Raised both by Enter in a spinner and by the deferred check after focus leaves the
		/// control.
		/// </summary>
		private EventHandler eventLostFocus;
		/// <summary>
		/// Raised by clicks on the Lock button, nodeUpDownEx, in the top row.
		/// </summary>
		private EventHandler eventMultipyValueChanged;
		/// <summary>
		/// Raised by clicks on the Reset button, nodeMultipyValue, in the bottom row.
		/// </summary>
		private EventHandler eventMultipyLostFocus;

		public void AddValueChanged(EventHandler handler)
		{
			EventHandler current = eventValueChanged;
			EventHandler original;
			do
			{
				original = current;
				// Delegates are immutable, so Combine builds a new list; the swap succeeds only if
				// no other thread replaced the field since it was read, otherwise the loop retries
				// with the newer value.
				EventHandler updated = (EventHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange(ref eventValueChanged, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void RemoveValueChanged(EventHandler handler)
		{
			EventHandler current = eventValueChanged;
			EventHandler original;
			do
			{
				original = current;
				// Remove drops the last matching occurrence; if the handler is absent the list
				// comes back unchanged, and removing the final handler leaves null.
				EventHandler updated = (EventHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange(ref eventValueChanged, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void AddSubmitted(EventHandler handler)
		{
			EventHandler current = eventLostFocus;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange(ref eventLostFocus, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void RemoveSubmitted(EventHandler handler)
		{
			EventHandler current = eventLostFocus;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange(ref eventLostFocus, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void AddFirstButtonClicked(EventHandler handler)
		{
			EventHandler current = eventMultipyValueChanged;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange(ref eventMultipyValueChanged, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void RemoveFirstButtonClicked(EventHandler handler)
		{
			EventHandler current = eventMultipyValueChanged;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange(ref eventMultipyValueChanged, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void AddSecondButtonClicked(EventHandler handler)
		{
			EventHandler current = eventMultipyLostFocus;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange(ref eventMultipyLostFocus, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public void RemoveSecondButtonClicked(EventHandler handler)
		{
			EventHandler current = eventMultipyLostFocus;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange(ref eventMultipyLostFocus, updated, original);
			}
			while (!ReferenceEquals(current, original));
		}

		public LabeledNumericField(string displayName, decimal min, decimal max, decimal value, decimal multipyValue)
		{
			Bootstrapper.agzk();
			InitializeSurface(this);
			// Fits the two 22-pixel rows that LayoutChildren places at y 1 and y 29. Setting
			// Height can raise OnResize before the child fields below are assigned, which is why
			// LayoutChildren returns early when any of them is null.
			Height = 54;
			BackColor = ThemeColors.Gray48;
			ForeColor = ThemeColors.Gray162;

			nodeText = new Label();
			nodeText.Text = LocalizeText(138802);
			nodeText.AutoSize = false;
			nodeText.TextAlign = ContentAlignment.MiddleLeft;
			nodeText.ForeColor = ThemeColors.Gray162;
			nodeText.Location = new Point(0, 2);
			nodeText.Size = new Size(100, 22);

			nodeValue = new Label();
			nodeValue.Text = LocalizeText(138830);
			nodeValue.AutoSize = false;
			nodeValue.TextAlign = ContentAlignment.MiddleLeft;
			nodeValue.ForeColor = ThemeColors.Gray162;
			nodeValue.Location = new Point(0, 28);
			nodeValue.Size = new Size(100, 22);

			// Both spinners share the same min and max, and each starting value is clamped into
			// that range.
			nodeUpDown = CreateSpinnerWithBounds(min, max, value);
			nodeMultipy = CreateSpinnerWithBounds(min, max, multipyValue);
			nodeUpDown.ValueChanged += new EventHandler(OnFirstSpinnerValueChanged);
			nodeMultipy.ValueChanged += new EventHandler(OnSecondSpinnerValueChanged);
			nodeUpDown.KeyDown += new KeyEventHandler(OnSpinnerKeyDown);
			nodeMultipy.KeyDown += new KeyEventHandler(OnSpinnerKeyDown);

			nodeMultipyValue = CreateButtonOfKind(IconToggleButton.IconKind.Reset);
			nodeMultipyValue.Click += new EventHandler(OnSecondButtonClick);
			nodeUpDownEx = CreateButtonOfKind(IconToggleButton.IconKind.Lock);
			nodeUpDownEx.Click += new EventHandler(OnFirstButtonClick);

			nodeToolTipMgr = new ToolTip();
			nodeToolTipMgr.SetToolTip(nodeMultipyValue, LocalizeText(138860));
			nodeToolTipMgr.SetToolTip(nodeUpDownEx, LocalizeText(138908));

			Controls.Add(nodeText);
			Controls.Add(nodeValue);
			Controls.Add(nodeUpDown);
			Controls.Add(nodeMultipy);
			Controls.Add(nodeMultipyValue);
			Controls.Add(nodeUpDownEx);
			// Runs once here so the children are placed even if no resize follows construction.
			LayoutChildren();
		}

		public decimal GetFirstValue()
		{
			return nodeUpDown.Value;
		}

		public void SetFirstValue(decimal value)
		{
			// Out-of-range input is clamped rather than rejected; with Minimum 0 and Maximum 100,
			// passing 150 stores 100.
			nodeUpDown.Value = ClampToRange(value, nodeUpDown.Minimum, nodeUpDown.Maximum);
		}

		public decimal GetSecondValue()
		{
			return nodeMultipy.Value;
		}

		public void SetSecondValue(decimal value)
		{
			nodeMultipy.Value = ClampToRange(value, nodeMultipy.Minimum, nodeMultipy.Maximum);
		}

		/// <summary>
		/// Only the spinners get these names; the caption labels keep their localized text.
		/// </summary>
		public void ApplyLabels(string name, string nameMultiply)
		{
			nodeUpDown.Name = name;
			nodeUpDown.AccessibleName = name;
			nodeMultipy.Name = nameMultiply;
			nodeMultipy.AccessibleName = nameMultiply;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutChildren();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			// The check is posted instead of run now, so it happens after focus has settled; if
			// focus is back inside the control by then, no submit is raised.
			BeginInvoke(new MethodInvoker(RaiseSubmittedIfFocusLost));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// The base handler is not called, so the wheel delta goes only to MouseWheelRouter
			// with this control as the source.
			MouseWheelRouter.RouteWheel(this, e.Delta);
		}

		private void LayoutChildren()
		{
			if (nodeText == null || nodeValue == null || nodeUpDown == null || nodeMultipy == null || nodeMultipyValue == null || nodeUpDownEx == null)
			{
				return;
			}
			// The right-hand slot for spinner plus button comes from the client width, and labels
			// fill what remains minus a 4-pixel gap, never narrower than 40. If ComputeSlot
			// returned 130 for a width of 300, labels would start at 0 and be 166 wide, spinners
			// would start at 170 and be 104 wide, and buttons would sit at x 278.
			int valueWidth = TextWidthCalculator.ComputeSlot(ClientSize.Width);
			int labelLeft = ClientSize.Width - valueWidth;
			int labelWidth = Math.Max(40, labelLeft - 4);
			nodeText.SetBounds(0, 1, labelWidth, 22);
			nodeValue.SetBounds(0, 29, labelWidth, 22);
			int gap = 4;
			int buttonWidth = 22;
			// The spinner keeps at least 80 pixels even if the slot is too narrow, so the button
			// can then extend past the slot.
			int spinnerWidth = Math.Max(80, valueWidth - buttonWidth - gap);
			nodeUpDown.SetBounds(labelLeft, 1, spinnerWidth, 22);
			nodeUpDownEx.SetBounds(labelLeft + spinnerWidth + gap, 1, buttonWidth, 22);
			nodeMultipy.SetBounds(labelLeft, 29, spinnerWidth, 22);
			nodeMultipyValue.SetBounds(labelLeft + spinnerWidth + gap, 29, buttonWidth, 22);
		}

		public void UpdateToolTip(string toolTip)
		{
			// A null or empty tip clears the tooltips and turns the highlight off; any other text
			// sets both.
			bool hasText = !string.IsNullOrEmpty(toolTip);
			string text = string.IsNullOrEmpty(toolTip) ? string.Empty : toolTip;
			nodeToolTipMgr.SetToolTip(this, text);
			nodeToolTipMgr.SetToolTip(nodeUpDown, text);
			nodeToolTipMgr.SetToolTip(nodeMultipy, text);
			nodeUpDown.Highlighted = hasText;
			nodeMultipy.Highlighted = hasText;
			// Repaints so the highlight change shows at once.
			Invalidate();
		}

		private void OnSpinnerKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Return)
			{
				return;
			}
			// Stops Enter from reaching further key handling once it has been used as a submit
			// key.
			e.SuppressKeyPress = true;
			BorderedNumericBox box = sender as BorderedNumericBox;
			if (box != null)
			{
				// The box gets its ParseAndClampValue call before the submitted event is raised.
				box.ParseAndClampValue();
			}
			EventHandler handler = eventLostFocus;
			if (handler == null)
			{
				return;
			}
			handler(this, EventArgs.Empty);
		}

		private static BorderedNumericBox CreateSpinnerWithBounds(decimal min, decimal max, decimal value)
		{
			BorderedNumericBox upDown = new BorderedNumericBox();
			upDown.Minimum = min;
			upDown.Maximum = max;
			// Zero decimal places with an increment of one makes each spinner step through whole
			// numbers.
			upDown.DecimalPlaces = 0;
			upDown.Increment = decimal.One;
			upDown.Value = ClampToRange(value, min, max);
			upDown.BackColor = ThemeColors.Gray44;
			upDown.ForeColor = ThemeColors.Gray208;
			upDown.BorderStyle = BorderStyle.FixedSingle;
			upDown.TextAlign = HorizontalAlignment.Right;
			upDown.Size = new Size(54, 22);
			return upDown;
		}

		private static Button CreateButtonOfKind(IconToggleButton.IconKind kind)
		{
			return new IconToggleButton(kind);
		}

		/// <summary>
		/// Checks the lower bound first, so a value equal to either bound is returned unchanged.
		/// </summary>
		private static decimal ClampToRange(decimal value, decimal min, decimal max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		private static string LocalizeText(int resourceId)
		{
			// The resource id is looked up through ResourceStrings, and the result is passed
			// through CultureSettings before being cast to a string.
			return (string)CultureSettings.ResolveCultureName(ResourceStrings.agwv(resourceId));
		}

		private void OnFirstSpinnerValueChanged(object sender, EventArgs e)
		{
			EventHandler handler = eventValueChanged;
			if (handler == null) return;
			handler(this, EventArgs.Empty);
		}

		private void OnSecondSpinnerValueChanged(object sender, EventArgs e)
		{
			EventHandler handler = eventValueChanged;
			if (handler == null) return;
			handler(this, EventArgs.Empty);
		}

		private void OnSecondButtonClick(object sender, EventArgs e)
		{
			EventHandler handler = eventMultipyLostFocus;
			if (handler == null) return;
			handler(this, EventArgs.Empty);
		}

		private void OnFirstButtonClick(object sender, EventArgs e)
		{
			EventHandler handler = eventMultipyValueChanged;
			if (handler == null) return;
			handler(this, EventArgs.Empty);
		}

		private void RaiseSubmittedIfFocusLost()
		{
			// ContainsFocus is true when this control or any child holds focus, so moving between
			// the spinners and buttons never raises a submit.
			if (ContainsFocus)
			{
				return;
			}
			EventHandler handler = eventLostFocus;
			if (handler == null)
			{
				return;
			}
			handler(this, EventArgs.Empty);
		}

		internal static void InitializeSurface(object control)
		{
			Diagnostics2.Bootstrapper.agzk();
		}
	}
}

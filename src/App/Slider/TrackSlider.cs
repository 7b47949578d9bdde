using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace App.Slider
{
	/// <summary>
	/// A flat, owner-drawn horizontal slider with a rounded track and thumb.
	/// </summary>
	public partial class TrackSlider : System.Windows.Forms.Control
	{
		/// <summary>
		/// Occurs when the Value of the slider is changed.
		/// </summary>
		public event EventHandler ValueChanged;

		private const int WM_MOUSEWHEEL = 0x020A;

		private int minimum;
		private int maximum;
		private int value;

		private bool dragging;

		private System.Windows.Forms.TickStyle tickStyle;

		private int smallChange; // small change
		private int largeChange; // large change

		/// <summary>
		/// Initializes a new instance of the TrackSlider class.
		/// </summary>
		public TrackSlider()
		{
			maximum = 100;
			smallChange = 1;
			largeChange = 10;

			hyg(this);

			SetStyle(System.Windows.Forms.ControlStyles.UserPaint
				| System.Windows.Forms.ControlStyles.ResizeRedraw
				| System.Windows.Forms.ControlStyles.Selectable
				| System.Windows.Forms.ControlStyles.AllPaintingInWmPaint
				| System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);

			Height = 24;

			Cursor = System.Windows.Forms.Cursors.Hand;

			BackColor = Palette.ThemeColors.Gray48;
		}

		/// <summary>
		/// Gets or sets a value that represents the check style for the tick marks
		/// associated with the slider.
		/// </summary>
		[System.ComponentModel.DefaultValue(System.Windows.Forms.TickStyle.None)]
		public System.Windows.Forms.TickStyle TickMarks
		{
			get
			{
				return tickStyle;
			}

			set
			{
				tickStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum value of the slider.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int Minimum
		{
			get
			{
				return minimum;
			}

			set
			{
				minimum = value;

				// Keeps Maximum strictly above Minimum, so the range is never empty and the
				// position arithmetic has a nonzero span.
				if (maximum <= minimum) {
					maximum = minimum + 1;
				}

				// Re-clamps through the Value setter so ValueChanged fires when the new bound
				// moves the current value.
				Value = Clamp(this.value, minimum, maximum);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the maximum value of the slider.
		/// </summary>
		[System.ComponentModel.DefaultValue(100)]
		public int Maximum
		{
			get
			{
				return maximum;
			}

			set
			{
				// Raising Minimum can push Maximum up, but lowering Maximum never pushes Minimum
				// down; Maximum is held at Minimum + 1 or more.
				maximum = Math.Max(value, minimum + 1);
				Value = Clamp(this.value, minimum, maximum);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the current position of the slider.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int Value
		{
			get
			{
				return value;
			}

			set
			{
				int h = Clamp(value, minimum, maximum);

				// Returns early so that assigning the current value, or an out-of-range value that
				// clamps to it, neither repaints nor raises ValueChanged.
				if (this.value == h) {
					return;
				}

				this.value = h;

				Invalidate();

				if (ValueChanged != null) {
					ValueChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the small change value of the slider. The small change is applied when you
		/// press the arrow keys.
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int SmallChange
		{
			get
			{
				return smallChange;
			}

			set
			{
				smallChange = value;
			}
		}

		/// <summary>
		/// Gets or sets the large change value of the slider. The large change is applied when you
		/// press the Page Up and Page Down keys.
		/// </summary>
		[System.ComponentModel.DefaultValue(10)]
		public int LargeChange
		{
			get
			{
				return largeChange;
			}

			set
			{
				largeChange = value;
			}
		}

		/// <summary>
		/// Processes Windows messages.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message e) {
			switch (e.Msg) {
			case WM_MOUSEWHEEL: {
				// WParam's high word holds the signed wheel delta; casting through Int64 avoids
				// overflow on 64-bit handles, and the Int16 cast restores the sign, so a downward
				// notch gives -120 rather than 65416.
				int h = (Int16) (((Int64) e.WParam) >> 16 & 0xFFFF);

				global::Ui.Input.MouseWheelRouter.RouteWheel(this, h);

				// The message is consumed here and never reaches base.WndProc, so wheel input is
				// passed to the router instead of changing the slider value.
				e.Result = IntPtr.Zero;
				return;
			}
			}

			base.WndProc(ref e);
		}

		/// <summary>
		/// Raises the MouseWheel event.
		/// </summary>
		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e) {
			global::Ui.Input.MouseWheelRouter.RouteWheel(this, e.Delta);
		}


		/// <summary>
		/// Raises the MouseDown event.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
			base.OnMouseDown(e);

			if (e.Button == System.Windows.Forms.MouseButtons.Left) {
				Focus();
				// Capture keeps MouseMove arriving while the pointer leaves the control, so
				// dragging past either end pins the value at Minimum or Maximum.
				Capture = true;

				dragging = true;

				SetValueFromPosition(e.X);
			}
		}

		/// <summary>
		/// Raises the MouseMove event.
		/// </summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
			base.OnMouseMove(e);

			if (dragging) {
				SetValueFromPosition(e.X);
			}
		}

		/// <summary>
		/// Raises the MouseUp event.
		/// </summary>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
			base.OnMouseUp(e);

			dragging = false;
			Capture = false;
		}

		/// <summary>
		/// Raises the KeyDown event.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
			base.OnKeyDown(e);

			if (e.KeyCode == System.Windows.Forms.Keys.Left || e.KeyCode == System.Windows.Forms.Keys.Down) {
				// Math.Max keeps each key press moving by at least 1 even if SmallChange or
				// LargeChange is zero or negative.
				Value -= Math.Max(1, SmallChange);
				e.Handled = true;
			} else if (e.KeyCode == System.Windows.Forms.Keys.Right || e.KeyCode == System.Windows.Forms.Keys.Up) {
				Value += Math.Max(1, SmallChange);
				e.Handled = true;
			} else if (e.KeyCode == System.Windows.Forms.Keys.Next) {
				Value -= Math.Max(1, LargeChange);
				e.Handled = true;
			} else if (e.KeyCode == System.Windows.Forms.Keys.Prior) {
				Value += Math.Max(1, LargeChange);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Raises the Paint event.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			base.OnPaint(e);

			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			int h = ClientSize.Height/2;
			Rectangle i = new Rectangle(7, h - 3, Math.Max(1, ClientSize.Width - 14), 6);
			int j = ValueToPosition(value);
            // The filled part keeps a width of at least 1 so its rounded path still has a width
            // when the value sits at Minimum.
            Rectangle r = new Rectangle(i.Left, h - 3, Math.Max(1, j - i.Left), 6);
			// The thumb is 10 by 14 pixels, centred on the value position and on the track's
			// vertical middle.
			Rectangle k = new Rectangle(j - 5, h - 7, 10, 14);

			using (GraphicsPath l = GetRoundedRectanglePath(i, 3))
			using (GraphicsPath m = GetRoundedRectanglePath(r, 3))
			using (GraphicsPath n = GetRoundedRectanglePath(k, 3))
			using (SolidBrush o = new SolidBrush(Palette.ThemeColors.Gray44))
			using (Pen p = new Pen(Palette.ThemeColors.Gray68))
			using (SolidBrush q = new SolidBrush(Palette.ThemeColors.SlateBlue))
			using (SolidBrush s = new SolidBrush(Palette.ThemeColors.Gray162))
			using (Pen t = new Pen(Focused ? Palette.ThemeColors.BlueSteel : Palette.ThemeColors.Gray38)) {
				e.Graphics.FillPath(o, l);
				e.Graphics.DrawPath(p, l);

				e.Graphics.FillPath(q, m);

				e.Graphics.FillPath(s, n);
				e.Graphics.DrawPath(t, n);
			}
		}

		private void SetValueFromPosition(int e) {
			Value = PositionToValue(e);
		}

		private int ValueToPosition(int e) {
			// Fraction of the range covered by the value; the divisor is at least 1, so an empty
			// range cannot divide by zero.
			double h = (double)(e - minimum) / Math.Max(1, maximum - minimum);
			// Maps onto the track, which starts 7 pixels in and is 14 pixels narrower than the
			// client. With Width 114, Minimum 0, Maximum 100 and Value 50: 7 + round(0.5 * 100) =
			// 57.
			return 7 + (int)Math.Round(h * Math.Max(1, ClientSize.Width - 14));
		}

		private int PositionToValue(int e) {
			// Inverse of ValueToPosition. A press left of the track gives a negative fraction and
			// one past its end a fraction above 1; the clamp below pulls both back into range.
			double h = (double)(e - 7) / Math.Max(1, ClientSize.Width - 14);
			return Clamp(minimum + (int)Math.Round(h * (maximum - minimum)), minimum, maximum);
		}

		private static int Clamp(int e, int h, int i) {
			if (e < h) {
				return h;
			}
			if (e > i) {
				return i;
			}
			return e;
		}

		private static GraphicsPath GetRoundedRectanglePath(Rectangle e, int h) {
			int i = h * 2;

			GraphicsPath j = new GraphicsPath();

			// Corners are drawn clockwise from the top left; each arc uses a square twice the
			// radius, so the rectangle must be at least that wide and tall to keep the arcs from
			// overlapping.
			j.AddArc(e.X, e.Y, i, i, 180, 90);
			j.AddArc(e.Right - i, e.Y, i, i, 270, 90);
			j.AddArc(e.Right - i, e.Bottom - i, i, i, 0, 90);
			j.AddArc(e.X, e.Bottom - i, i, i, 90, 90);

			j.CloseFigure();

			return j;
		}

        internal static void hyg(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

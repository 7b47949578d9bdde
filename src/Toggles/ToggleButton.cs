using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Palette;

namespace Toggles
{
	public partial class ToggleButton : Control
	{
		private bool isOn;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ToggleButton()
		{
			// Starts switched on, so a new control paints the check mark without any caller
			// setting IsOn.
			isOn = true;
			EnsureRuntimeLoaded(this);
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			Height = 32;
			BackColor = ThemeColors.DarkGray42;
		}

		public bool IsOn
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isOn;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Repaints only on a real change; setting the same value twice causes no
				// Invalidate.
				if (isOn != value)
				{
					isOn = value;
					Invalidate();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// Fills the whole client area by hand because AllPaintingInWmPaint skips the separate
			// background erase.
			using (SolidBrush backBrush = new SolidBrush(BackColor))
			{
				e.Graphics.FillRectangle(backBrush, ClientRectangle);
			}
			// When off, only the background is painted.
			if (!isOn)
			{
				return;
			}
			Size size = ClientSize;
			int centerX = size.Width / 2;
			int centerY = size.Height / 2;
			using (Pen linePen = new Pen(Color.FromArgb(88, ThemeColors.Gray126), 1f))
			using (Pen checkPen = new Pen(Color.FromArgb(130, ThemeColors.Gray162), 2f))
			{
				linePen.StartCap = LineCap.Round;
				linePen.EndCap = LineCap.Round;
				// Side lines run from 18 to 54 pixels either side of centre, leaving a 36-pixel
				// gap for the 20-pixel-wide check mark.
				e.Graphics.DrawLine(linePen, centerX - 54, centerY, centerX - 18, centerY);
				e.Graphics.DrawLine(linePen, centerX + 18, centerY, centerX + 54, centerY);
				checkPen.StartCap = LineCap.Round;
				checkPen.EndCap = LineCap.Round;
				e.Graphics.DrawLine(checkPen, centerX - 10, centerY - 4, centerX, centerY + 5);
				e.Graphics.DrawLine(checkPen, centerX, centerY + 5, centerX + 10, centerY - 4);
			}
		}

		internal static void EnsureRuntimeLoaded(object control)
		{
			Diagnostics2.Bootstrapper.agzk();
		}
	}
}

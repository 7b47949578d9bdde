/*
 * Draws a two-stroke chevron that points down when Expanded is true and right when it is false,
 * centered in the client area. The stroke is lighter gray when Active and darker gray otherwise.
 * Both properties trigger a repaint only when their value changes. The constructor turns on user
 * painting with double buffering and sets a hand cursor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Palette;

namespace Widgets
{
	public partial class ExpandToggle : Control
	{
		private bool expanded;

		private bool active;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExpandToggle()
		{
			ResetHost();
			active = true;
			EnsureRuntimeLoaded(this);
			// ResizeRedraw repaints on every resize, so the center-based chevron stays centered.
			// AllPaintingInWmPaint with OptimizedDoubleBuffer draws off-screen to avoid flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
			Cursor = Cursors.Hand;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the expanded.
		/// </summary>
		[DefaultValue(false)]
		public bool Expanded
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return expanded;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Skips Invalidate when the value is unchanged, so setting the same state causes
				// no repaint.
				if (expanded != value)
				{
					expanded = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(true)]
		public bool Active
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return active;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (active != value)
				{
					active = value;
					Invalidate();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// Integer division truncates the center, so a width of 17 gives 8.
			int num = base.ClientSize.Width / 2;
			int num2 = base.ClientSize.Height / 2;
			Color color = (active ? ThemeColors.Gray162 : ThemeColors.Gray126);
			Pen pen = new Pen(color, 2f);
			try
			{
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;
				pen.LineJoin = LineJoin.Round;
				if (expanded)
				{
					// Down-pointing V: from (-5,-2) to the tip at (0,+3), then up to (+5,-2),
					// relative to the center.
					e.Graphics.DrawLine(pen, num - 5, num2 - 2, num, num2 + 3);
					e.Graphics.DrawLine(pen, num, num2 + 3, num + 5, num2 - 2);
				}
				else
				{
					// Right-pointing chevron: from (-2,-5) to the tip at (+3,0), then back to
					// (-2,+5).
					e.Graphics.DrawLine(pen, num - 2, num2 - 5, num + 3, num2);
					e.Graphics.DrawLine(pen, num + 3, num2, num - 2, num2 + 5);
				}
			}
			finally
			{
				// Runs even if drawing throws, so the pen is released on every paint.
				if (pen != null)
				{
					pen.Dispose();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ResetHost()
		{
			Diagnostics2.Bootstrapper.agzk();
		}

		internal static void EnsureRuntimeLoaded(object control)
		{
			Diagnostics2.Bootstrapper.agzk();
		}
	}
}

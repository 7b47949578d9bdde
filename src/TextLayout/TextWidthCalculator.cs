/*
 * Measures strings with WinForms text rendering to keep one shared maximum item width, and turns
 * an available width into a clamped slot width. UpdateMaxWidth raises the stored maximum with each
 * measured string, then caps it at 220. ComputeSlot later reads that shared value.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TextLayout
{
	internal static class TextWidthCalculator
	{
		private static int maxWidth;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateMaxWidth(object items, object font)
		{
			if (items == null || font == null)
			{
				return;
			}
			// The cast throws InvalidCastException if items is not a string array.
			string[] array = (string[])items;
			for (int num = 0; num < array.Length; num++)
			{
				string text = array[num];
				if (!IsEmptyText(text))
				{
					// The stored value only grows here, and each candidate is the measured width
					// plus 34 pixels of padding.
					maxWidth = Math.Max(maxWidth, MeasureTextSize(text, font).Width + 34);
				}
			}
			maxWidth = Math.Min(220, maxWidth);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int ComputeSlot(int e)
		{
			// The space left after removing 100 pixels, with a floor of 86; e = 300 gives 200, and
			// e = 150 gives 86.
			int num = Math.Max(86, e - 96 - 4);
			int num2 = Math.Min(maxWidth, num);
			// Keeps the result at least 86 even if the stored maximum is smaller; e = 300 with a
			// maximum of 220 gives 200.
			return Math.Max(86, num2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static TextWidthCalculator()
		{
			InitializeHost();
			maxWidth = 220;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEmptyText(object e)
		{
			return string.IsNullOrEmpty((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Size MeasureTextSize(object e, object h)
		{
			return TextRenderer.MeasureText((string)e, (Font)h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int Larger(int e, int h)
		{
			return Math.Max(e, h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int Smaller(int e, int h)
		{
			return Math.Min(e, h);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeHost()
		{
			Diagnostics2.Bootstrapper.agzk();
		}
	}
}

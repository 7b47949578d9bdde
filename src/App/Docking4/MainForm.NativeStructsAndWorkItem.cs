/*
 * Declares sequential-layout structs and a callback delegate for native calls, and runs one work
 * item off the UI thread. ProcessWorkItem marks the item as current, gives it a fresh cancellation
 * token, awaits GetWorkItem on the thread pool, then passes the result to ApplyTileResult unless
 * the form is closing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Resources2;

using Hosting;

namespace App.Docking4
{
	public partial class MainForm : Form, IImageHost
	{
		private delegate bool ChildWindowCallback(IntPtr hWnd, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential)]
		private struct CursorPoint
		{
			public int X;

			public int Y;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct IntQuad
		{
			public int Left;

			public int Top;

			public int Right;

			public int Bottom;
		}

		private struct PairGroup
		{
			public CursorPoint First;

			public CursorPoint Second;

			public CursorPoint Third;

			public CursorPoint Fourth;

			public CursorPoint Fifth;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct LayoutRecord
		{
			public int Flags;

			public int Count;

			public int Index;

			public CursorPoint Origin;

			public CursorPoint Extent;

			public IntQuad Margins;
		}

		private async void ProcessWorkItem(CacheEntry workItem)
		{
			WorkContext context = new WorkContext();
			context.workItem = workItem;
			currentItem = context.workItem;
			iconCache = new CancellationTokenSource();
			context.workItem.CancelToken = iconCache.Token;
			PendingState result = null;
			try
			{
				// A cancelled run ends up in the empty catch, so result stays null and
				// ApplyTileResult still gets called with it.
				PendingState awaited = await Task.Run(new Func<PendingState>(context.GetWorkItem));
				result = awaited;
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// Any other exception is reported with its type name and message, and result also
				// stays null.
				ReportFailure((string)ResourceStrings.GetString(273860) + ex.GetType().Name + (string)ResourceStrings.GetString(123126) + ex.Message);
			}
			// The await can resume after the form has closed, so the result is only applied while
			// the form is still alive.
			if (!base.IsDisposed && !base.Disposing)
			{
				ApplyTileResult(context.workItem, result);
			}
		}
	}
}

/*
 * Follows a mouse drag on the form and can place the form, without a border, at a computed
 * rectangle under the cursor. The flags isDragging2, isLocked and isMaximizable mark the drag
 * phase. ProcessMouseDrag advances that phase on mouse events and ends it through
 * ToggleBorderlessMode once the button is up. In the isLocked phase, once the cursor passes the
 * drag threshold, it calls IsPointInGrip, which gets a rectangle and grab offset from
 * ComputeBounds and applies them with ApplyWindowBounds.
 */
namespace App.Docking4;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Hosting;

public partial class MainForm : Form, IDockHost
{
	/// <summary>
	/// Returns everything to idle: stops polling, clears the three phase flags, the caption flag
	/// and the capture source, then resets tracking.
	/// </summary>
	private void StartUp()
	{
		WriteLog((string)ResolveString(195692));
		StopPollTimer();
		isDragging2 = false;
		isMaximizable = false;
		isLocked = false;
		CheckCaptureOwner();
		captureSource = null;
		isCaptionHot = false;
		ResetTracking(true);
	}

	private void HandleMouseCancel(object sender, MouseEventArgs e)
	{
		ProcessMouseDrag();
	}

	private void HandleCapturedMouseUp(object sender, MouseEventArgs e)
	{
		// Only a mouse-up from the control recorded as capture source advances the drag; others
		// are ignored.
		if (captureSource == sender)
		{
			ProcessMouseDrag();
		}
	}

	private void ProcessMouseDrag()
	{
		// If the button is already released, the drag is ended instead of advanced, so a lost
		// mouse-up still finishes it.
		if (!IsMouseHeld())
		{
			ToggleBorderlessMode();
			return;
		}
		if (contextMenu != null && IsMenuVisible(contextMenu))
		{
			lastMouseLocation = GetCursorPosition();
		}
		// In the pending phase, passing the threshold drops the pending drag through
		// ResetDragState; it does not start a move.
		if (isDragging2 && !isLocked && !isMaximizable)
		{
			CaptureMouse();
			Point current = GetCursorPosition();
			if (HasPassedDragThreshold(current))
			{
				isDragging2 = false;
				WriteLog((string)ResolveString(195734));
				ResetDragState();
			}
			return;
		}
		if (isLocked)
		{
			CaptureMouse();
			Point position = GetCursorPosition();
			// These distances are only logged.
			int x = Math.Abs(position.X - dragOrigin.X);
			int y = Math.Abs(position.Y - dragOrigin.Y);
			if (!HasPassedDragThreshold(position))
			{
				return;
			}
			WriteLog(string.Concat((string)ResolveString(195814), x.ToString(), (string)ResolveString(195870), y.ToString()));
			isDragging2 = false;
			isLocked = false;
			isCaptionHot = true;
			// IsPointInGrip also moves the window when it returns true; isCaptionHot stays set
			// only in that case, and FinishDrag runs.
			if (IsPointInGrip(anchorPoint))
			{
				FinishDrag(true);
			}
			else
			{
				isCaptionHot = false;
			}
		}
		// Reached after the locked branch as well; the code continues only if isMaximizable was
		// already set.
		if (!isMaximizable)
		{
			return;
		}
		CaptureMouse();
		Point cursor = GetCursorPosition();
		// Subtracting dragOffset keeps the grabbed point under the cursor, e.g. cursor (500,300)
		// with offset (120,20) gives (380,280).
		ShowSystemMenu(new Point(cursor.X - dragOffset.X, cursor.Y - dragOffset.Y));
		long now = Stopwatch.GetTimestamp();
		// A zero lastTickC means nothing has been logged yet, so the elapsed time counts as
		// infinite; after that, logging happens at most once every 35 ms.
		double elapsed = (lastTickC == 0L) ? double.MaxValue : ((now - lastTickC) * 1000d / Stopwatch.Frequency);
		if (elapsed >= 35d)
		{
			lastTickC = now;
			WriteLog((string)ResolveString(195882));
		}
	}

	private void HandleLeftButtonUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Left)
		{
			return;
		}
		ToggleBorderlessMode();
	}

	private void HandleMouseClick(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Left)
		{
			return;
		}
		if (captureSource != sender)
		{
			return;
		}
		ToggleBorderlessMode();
	}

	private void ToggleBorderlessMode()
	{
		WriteLog((string)ResolveString(195920));
		StopPollTimer();
		// Saved before clearing, because ResetLayout2 runs only if a pending drag was active and
		// the handle is still live.
		bool wasDragging = isDragging2;
		isDragging2 = false;
		if (isMaximizable || isLocked)
		{
			Cleanup();
		}
		else
		{
			CheckCaptureOwner();
			captureSource = null;
		}
		if (wasDragging && !IsDisposed && IsHandleCreated)
		{
			ResetLayout2();
		}
		WriteLog(string.Concat((string)ResolveString(195966), wasDragging.ToString()));
	}

	private void ScheduleRefresh()
	{
		WriteLog((string)ResolveString(196026));
		if (!isLocked && !isMaximizable && !isDragging2)
		{
			return;
		}
		// Prevents queueing a second RefreshDisplay; cleared again if BeginInvoke throws.
		if (isDirty3)
		{
			return;
		}
		if (IsDisposed || !IsHandleCreated)
		{
			return;
		}
		// Nothing is queued while this form's own handle holds mouse capture.
		if (GetCapture() == Handle)
		{
			return;
		}
		isDirty3 = true;
		WriteLog((string)ResolveString(196072));
		try
		{
			BeginInvoke(new MethodInvoker(RefreshDisplay));
		}
		catch (InvalidOperationException)
		{
			isDirty3 = false;
		}
	}

	private bool IsPointInGrip(Point position)
	{
		if (!ComputeBounds(position, out Rectangle bounds, out Point offset, out bool resizeDock))
		{
			return false;
		}
		dragOffset = offset;
		ApplyWindowBounds(bounds, resizeDock);
		return true;
	}

	private bool ComputeBounds(Point position, out Rectangle bounds, out Point offset, out bool resizeDock)
	{
		bounds = Rectangle.Empty;
		offset = Point.Empty;
		resizeDock = allowResize;
		if (!resizeDock && !IsCoveringScreen())
		{
			return false;
		}
		Point cursor = GetCursorPosition();
		Rectangle workingArea = Screen.FromPoint(cursor).WorkingArea;
		Rectangle startBounds = ComputeStartBounds();
		Size size = startBounds.Size;
		// The size falls back from the start bounds to defaultSize, then to 1000x700, and is
		// finally clamped to the working area.
		if (size.Width < 300 || size.Height < 200)
		{
			size = defaultSize;
		}
		if (size.Width < 300 || size.Height < 200)
		{
			size = new Size(Math.Min(1000, workingArea.Width), Math.Min(700, workingArea.Height));
		}
		size.Width = Math.Min(size.Width, workingArea.Width);
		size.Height = Math.Min(size.Height, workingArea.Height);
		Padding padding = dockPadding;
		int usableWidth = Math.Max(1, ClientSize.Width - padding.Horizontal);
		int clientX = Math.Max(0, Math.Min(position.X - padding.Left, usableWidth));
		// The grab point keeps its relative x position: client width 1200 with no padding, X 600
		// and width 800 give offsetX 400, then kept 8 px inside either edge.
		int offsetX = (int)Math.Round((double)clientX * (double)size.Width / usableWidth);
		offsetX = Math.Max(8, Math.Min(offsetX, size.Width - 8));
		int offsetY = position.Y - padding.Top;
		int extraHeight = MeasureExtraHeight();
		if (extraHeight > 0)
		{
			int gripSize = 6;
			// With grip size 6 the lower limit is 22, so offsetY lies in [22, extraHeight-1] when
			// extraHeight is at least 23.
			int minOffsetY = Math.Min(extraHeight - 1, Math.Max(gripSize * 3, gripSize + 16));
			offsetY = Math.Max(minOffsetY, Math.Min(offsetY, extraHeight - 1));
		}
		int left = cursor.X - offsetX;
		int top = cursor.Y - offsetY;
		int minVisibleWidth = Math.Min(160, size.Width);
		int visibleHeight = Math.Min(Math.Max((extraHeight <= 0) ? 32 : extraHeight, 32), size.Height);
		// At least 160 px of width (or the whole width) stays on the working area, and the top
		// stays between the area top and visibleHeight above its bottom.
		left = Math.Max(workingArea.Left - size.Width + minVisibleWidth, Math.Min(left, workingArea.Right - minVisibleWidth));
		top = Math.Max(workingArea.Top, Math.Min(top, workingArea.Bottom - visibleHeight));
		bounds = new Rectangle(new Point(left, top), size);
		offset = new Point(offsetX, offsetY);
		return true;
	}

	private void ApplyWindowBounds(Rectangle bounds, bool resizeDock)
	{
		if (bounds.Width <= 0 || bounds.Height <= 0)
		{
			return;
		}
		Rectangle workingArea = Screen.FromRectangle(bounds).WorkingArea;
		isTooltipVisible = true;
		clickDeadlineTicks = DateTime.Now.AddMilliseconds(1200.0).Ticks;
		ReportRectangle((string)ResolveString(196124), bounds);
		WriteLog((string)ResolveString(196182));
		bool composed = TryUpdateOverlay(bounds);
		bool layoutStarted = false;
		// Incremented before the try; the outer finally lowers it, never below zero, queues the
		// deferred update, runs EndLayout only if LayoutContents returned, and always flushes with
		// the TryUpdateOverlay result.
		deferCount++;
		try
		{
			LayoutContents();
			layoutStarted = true;
			deferredLayout = true;
			SuspendLayout();
			if (dockPanel != null && !dockPanel.IsDisposed)
			{
				dockPanel.SuspendLayout();
			}
			try
			{
				if (resizeDock)
				{
					// The resize permission is used once and cleared.
					allowResize = false;
					SetFormFlag(this, isWindowStateChanged);
				}
				MaximizedBounds = workingArea;
				bool restored = false;
				if (WindowState != FormWindowState.Normal)
				{
					// When the restore applies the bounds, they are only reported and not set
					// again.
					restored = ApplyRestoredBounds(bounds);
				}
				WriteLog((string)ResolveString(196252));
				if (restored)
				{
					ReportRectangle((string)ResolveString(196322), bounds);
				}
				else
				{
					ApplyWindowPosition(bounds);
				}
				WriteLog((string)ResolveString(196396));
				if (FormBorderStyle != FormBorderStyle.None)
				{
					SetBorderStyle(FormBorderStyle.None);
				}
				SetMenuItemChecked(cachedSlot94, false);
				SetButtonImage(RightControl, ActivateTag);
				UpdateFullScreenButton();
				ActivateHandle();
			}
			finally
			{
				if (dockPanel != null && !dockPanel.IsDisposed)
				{
					dockPanel.ResumeLayout(false);
				}
				ResumeLayout(false);
			}
			WriteLog((string)ResolveString(196466));
			WriteLog((string)ResolveString(196536));
			WriteLog((string)ResolveString(196606));
		}
		finally
		{
			deferCount = Math.Max(0, deferCount - 1);
			deferredLayout = false;
			QueueDeferredUpdate();
			try
			{
				if (layoutStarted)
				{
					EndLayout();
				}
			}
			finally
			{
				FlushComposition(composed);
			}
		}
	}

	private int MeasureExtraHeight()
	{
		int extra = 0;
		// Returns the taller of the two visible bars, or 0 if neither is visible.
		if (ContentPanel != null && !ContentPanel.IsDisposed && ContentPanel.Visible)
		{
			extra = Math.Max(extra, ContentPanel.Height);
		}
		if (BottomToolStrip != null && !BottomToolStrip.IsDisposed && BottomToolStrip.Visible)
		{
			extra = Math.Max(extra, BottomToolStrip.Height);
		}
		return extra;
	}

	private void ApplyWindowPosition(Rectangle bounds)
	{
		bool applied = false;
		if (IsHandleCreated)
		{
			Rectangle current = Bounds;
			bool sameSize = current.Size == bounds.Size;
			uint flags = 532u;
			if (sameSize)
			{
				flags |= 1u;
			}
			// If there is no handle or SetWindowPos fails, the Bounds setter is used. When the
			// size is unchanged, bit 1 is added to the flags and zero width and height are passed.
			applied = SetWindowPos(Handle, IntPtr.Zero, bounds.X, bounds.Y, sameSize ? 0 : bounds.Width, sameSize ? 0 : bounds.Height, flags);
		}
		if (!applied)
		{
			Bounds = bounds;
		}
		ReportRectangle((string)ResolveString(196660), bounds);
	}
}

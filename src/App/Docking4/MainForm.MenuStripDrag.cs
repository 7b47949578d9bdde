/*
 * Lets the form be dragged by pressing on empty parts of its menu strip or tool strip, and logs
 * each step. Mouse-down handlers check that no strip item is under the pointer, then
 * HandleMouseDown sets the shared flags isLocked, isMaximizable and isDragging2 along with
 * anchorPoint and dragOrigin. ProcessMessages can start the same path by itself when the left
 * button is held at the top edge of a covered screen; it then starts a poll timer and queues
 * ProcessPendingActions once. Each poll tick feeds cursor movement to ProcessMouseDrag until the
 * button is released or the flags clear. Cleanup and ProcessPendingEvents end that state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Hosting;

namespace App.Docking4
{
	public partial class MainForm : Form, IDockHost
	{
		/// <summary>
		/// Does nothing unless allowDrag or traceEnabled is set. The catch-all stops a logging
		/// failure from reaching the caller.
		/// </summary>
		private void ShowMessage(string e)
		{
			if (!allowDrag && !traceEnabled)
			{
				return;
			}

			try {
				// Builds one timestamped line. It is appended to a file next to the application's
				// parent folder when allowDrag is set, and also traced when traceEnabled is set.
				string h = (string)ConcatTexts(CurrentTime().ToString((string)xwr(125708)), xwr(8688), e, NewLineText());
				if (allowDrag)
				{
					AppendAllText(CombinePaths(GetParentDirectory(GetApplicationPath()), xwr(194878)), h);
				}
				
				if (traceEnabled) {
					TraceLine((string)ConcatTexts(xwr(194918), e));
				}
			} catch {
			}
		}

		private void MenuMouseDown(object e, MouseEventArgs h)
		{
			// If the sender is not a MenuStrip, ms is null and IsHitFree returns false, so the
			// event is only logged.
			MenuStrip ms = e as MenuStrip;
			bool state = IsHitFree(ms, GetEventLocation(h));
			
			WriteLog((string)ConcatParts(new string[]
			{
				(string)xwr(194938), GetEventButton(h).ToString(), 
				(string)xwr(194986), GetClickCount(h).ToString(), 
				(string)xwr(195006), GetEventX(h).ToString(), 
				(string)xwr(7648), GetEventY(h).ToString(), 
				(string)xwr(195024), state.ToString()
			}));
			
			// Passing true lets a double-click on the menu strip start the double-click path.
			if (state) { HandleMouseDown(ms, h, true); }
		}

		private void ToolStripMouseDown(object e, MouseEventArgs h)
		{
			ToolStrip ts = e as ToolStrip;
			bool state = IsHitFree(ts, GetEventLocation(h));
			
			WriteLog((string)ConcatParts(new string[]
			{
				(string)xwr(195042), 
				GetEventButton(h).ToString(), 
				(string)xwr(194986), 
				GetClickCount(h).ToString(), 
				(string)xwr(195006), 
				GetEventX(h).ToString(), 
				(string)xwr(7648), 
				GetEventY(h).ToString(), 
				(string)xwr(195024), 
				state.ToString()
			}));
			
			// Passing false means a double-click on a tool strip skips the drag branch in
			// HandleMouseDown.
			if (state) { HandleMouseDown(ts, h, false); }
		}

		private void HandleMouseDown(Control e, System.Windows.Forms.MouseEventArgs h, bool i)
		{
			if (e == null)
			{
				e = this;
			}

			// Returns for any button other than left, before the form is activated.
			if (GetEventButton(h) != MouseButtons.Left)
			{
				return;
			}
			
			WriteLog((string)ConcatParts(new string[]
			{
				(string)xwr(195096), 
				(string)ReadControlName(e), 
				(string)xwr(194986), 
				GetClickCount(h).ToString(), 
				(string)xwr(195162), 
				i.ToString() 
			}));

			// UpdateControlNow in the finally block must always pair with this call, including on every early
			// return below.
			ActivateForm(this);

			try
			{
				// Example: a menu strip (i true) with clicks 2 gives left true; a tool strip with
				// clicks 2 gives false, so only UpdateControlNow runs.
				bool left = i && GetClickCount(h) == 2; 
				
				if (GetClickCount(h) == 1 | left)
				{
					Point pt = GetCursorPosition();
					Point val = ScreenToClientPoint(this, pt);
					captureSource = e;
					isDragging2 = left;

					// In resize mode or on a covered screen, either click kind locks the drag
					// state and captures the mouse.
					if (allowResize || IsCoveringScreen())
					{
						isLocked = true;
						isMaximizable = false;
						anchorPoint = val;
						dragOrigin = pt;
						CaptureMouse();
						WriteLog((string)(left ? xwr(195236) : xwr(195192)));
						return;
					}

					// A single click outside that mode leaves the drag state through
					// ResetDragState.
					if (!left)
					{
						ResetDragState();
						return;
					}

					isLocked = false;
					isMaximizable = false;
					anchorPoint = val;
					dragOrigin = pt;
					CaptureMouse();
					WriteLog((string)xwr(195326));
				}
			}
			finally
			{
				UpdateControlNow(this);
			}
		}

		/// <summary>
		/// A point counts as free when the strip has no item under it; a null strip is never free.
		/// </summary>
		private static bool IsHitFree(object e, Point h)
		{
			if (e == null) { return false; }
			return GetStripItemAt(e, h) == null; 
		}

		private bool IsPointInMenu(MenuStrip e)
		{
			if (e == null) { return false; }
			if (IsControlDisposed(e)) { return false; }
			if (!IsControlShown(e)) { return false; }
			if (allowResize) { return false; }
			if (!IsCoveringScreen()) { return false; }

			Point h = GetCursorPosition();
			Screen screen = (Screen)ScreenFromPoint(h);
			Rectangle zero = GetScreenBounds(screen);

			// Only the top two pixel rows count. With screen Top 0, Y values 0 and 1 pass and 2
			// fails.
			if (h.Y < zero.Top) { return false; }
			if (h.Y > zero.Top + 1) { return false; }
			
			Point point = ToClientPoint(e, h);
			Rectangle bounds = GetClientArea(e);
			if (!bounds.Contains(point)) { return false; }
			
			return IsHitFree(e, point);
		}

		private bool BeginMenuDrag(MenuStrip e, bool h)
		{
			if (e == null) { return false; }
			if (IsControlDisposed(e)) { return false; }
			if (allowResize) { return false; }
			if (!IsCoveringScreen()) { return false; }

			Point cursor = GetCursorPosition();
			Point point = ToClientPoint(e, cursor);
			
			WriteLog((string)ConcatParts(new string[]
			{
				(string)xwr(195386),
				(string)(h ? xwr(195466) : xwr(124864)),
				(string)xwr(195006),
				point.X.ToString(),
				(string)xwr(7648),
				point.Y.ToString()
			}));
			
			// Synthesizes a left-button event at the cursor's client point, with a click count of
			// 2 when h is set, and goes through the menu path.
			HandleMouseDown(e, new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, h ? 2 : 1, point.X, point.Y, 0), true);
			return true;
		}

		private bool ProcessPendingEvents()
		{
			// If any drag flag is still set, the borderless mode is toggled and the event counts
			// as handled.
			if (isLocked || isMaximizable || isDragging2)
			{
				WriteLog((string)xwr(195472));
				ToggleBorderlessMode();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Starts an edge drag only when no drag flag is set, the button is down and the cursor is
		/// on a free spot of the menu at the top of the screen.
		/// </summary>
		private bool ProcessMessages()
		{
			if (isLocked)
			{
				return false;
			}

			if (isMaximizable)
			{
				return false;
			}

			if (isDragging2)
			{
				return false;
			}

			if (!IsLeftMouseButtonDown())
			{
				return false;
			}

			if (!IsPointInMenu((MenuStrip)ContentPanel))
			{
				return false;
			}

			WriteLog((string)xwr(195532));

			if (!BeginMenuDrag((MenuStrip)ContentPanel, false))
			{
				return false;
			}

			StartPollTimer();
			InstallHook();
			return true;
		}

		private void StartPollTimer()
		{
			lastMouseLocation = GetCursorPosition();

			// The timer is created and given its tick handler once, so repeated starts never
			// attach a second handler. The interval passed to it is 10.
			if (contextMenu == null)
			{
				contextMenu = new Timer();
				SetInterval(contextMenu, 10);
				AddTickHandler(contextMenu, new EventHandler(OnPollTick));
			}

			StartTicking(contextMenu);
		}

		private void StopPollTimer()
		{
			if (contextMenu != null)
			{
				StopTicking(contextMenu);
			}
		}

		private void OnPollTick(object e, EventArgs h)
		{
			if (HasBeenDisposed(this) || !HasHandle(this))
			{
				StopPollTimer();
				return;
			}

			if (!isLocked && !isMaximizable && !isDragging2)
			{
				StopPollTimer();
				return;
			}

			// If the condition checked by IsLeftMouseButtonDown no longer holds mid-drag, polling stops and the
			// borderless state is toggled back.
			if (!IsLeftMouseButtonDown())
			{
				StopPollTimer();
				ToggleBorderlessMode();
				return;
			}

			Point point = GetCursorPosition();

			// Ticks with an unmoved cursor skip ProcessMouseDrag.
			if (ArePointsEqual(point, lastMouseLocation))
			{
				return;
			}

			lastMouseLocation = point;
			ProcessMouseDrag();
		}

		private void InstallHook()
		{
			if (hookInstalled)
			{
				return;
			}

			if (HasBeenDisposed(this) || !HasHandle(this))
			{
				return;
			}

			// Set before queuing, so further calls do nothing. It is cleared only when BeginInvoke
			// throws, which lets a later call try again.
			hookInstalled = true;

			try
			{
				BeginInvokeDelegate(this, new MethodInvoker(ProcessPendingActions));
			}
			catch (InvalidOperationException)
			{
				hookInstalled = false;
			}
		}

		private Point GetCursorPosition()
		{
			MainForm.CursorPoint e;
			if (GetCursorPos(out e))
			{
				return new Point(e.X, e.Y);
			}
			
			// Used when GetCursorPos reports failure.
			return GetMousePosition(); 
		}

		private void CaptureMouse()
		{
			if (!HasHandle(this) || HasBeenDisposed(this))
			{
				return;
			}

			IntPtr e = GetCapture();
			// SetCapture is reached only when GetCapture already returns this form's handle. In
			// any other case the method returns without logging.
			if (!AreHandlesEqual(e, GetHandle(this)))
			{
				return;
			}

			SetCapture(GetHandle(this));
			WriteLog((string)ConcatTexts(xwr(195596), DescribeWindow(e), xwr(195638), DescribeWindow(GetCapture())));
		}

		private static bool IsLeftButtonDown()
		{
			// Tests the high bit of GetAsyncKeyState's result, which is set while the key is held.
			return (GetAsyncKeyState(1) & 0x8000) != 0;
		}

		private bool HasPassedDragThreshold(Point e)
		{
			int num = GetAbsoluteValue(e.X - dragOrigin.X);
			int num2 = GetAbsoluteValue(e.Y - dragOrigin.Y);
			Size size = GetDragSize();

			// The thresholds are half the drag size, and at least 1. Example: a 4x4 size gives 2
			// and 2, so a move of (1,2) passes on Y.
			int num3 = Max(1, size.Width / 2);
			int num4 = Max(1, size.Height / 2);

			if (num >= num3)
			{
				return true;
			}

			return num2 >= num4;
		}

		private void ResetDragState()
		{
			isDragging2 = false;
			captureSource = null;
			ReleaseCapture();
			// Message 161 with parameter 2 is sent to the form's own handle after capture is
			// released.
			SendMessage(GetHandle(this), 161, 2, 0);
			SetMaximizedBounds(this, GetScreenBounds(GetPrimaryScreen()));
			ApplyBorderStyle(FormBorderStyle.None, false);
			SetMenuItemChecked(cachedSlot94, false);
			SetButtonImage(RightControl, ActivateTag);
			UpdateFullScreenButton();
		}

		private void CheckCaptureOwner()
		{
			// Capture is released only when this form owns it.
			if (!AreHandlesEqual(GetCapture(), GetHandle(this)))
			{
				return;
			}

			ReleaseCapture();
			WriteLog((string)xwr(195656));
		}

		private void EndDrag()
		{
			FinishDrag(false);
		}

		private void FinishDrag(bool e)
		{
			isMaximizable = true;
			isCaptionHot = true;

			// Records where the cursor sits relative to the form. Example: cursor (500,20) with
			// the form at (300,0) gives an offset of (200,20).
			if (!e && !isPressed)
			{
				Point point = GetCursorPosition();
				dragOffset = new Point(point.X - GetFormLocation(this).X, point.Y - GetFormLocation(this).Y);
			}

			isPressed = false;
			CaptureMouse();
		}

		private void Cleanup()
		{
			if (!isMaximizable && !isLocked)
			{
				return;
			}

			// The value is saved before isMaximizable is cleared, because it decides whether
			// ResetLayoutFlag runs.
			bool e = isMaximizable;
			StopPollTimer();
			isMaximizable = false;
			isLocked = false;
			UpdateClickTracking(false);
			CheckCaptureOwner();
			captureSource = null;

			try
			{
				if (e)
				{
					isCaptionHot = false;
					ResetLayoutFlag();
				}
			}
			finally
			{
				// Clears isCaptionHot even if ResetLayoutFlag throws.
				isCaptionHot = false;
			}
		}
	}
}

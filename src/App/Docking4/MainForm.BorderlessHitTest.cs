/*
 * Gives a borderless main window its own resizing and keeps its look in sync when it is maximized
 * or restored. HitTest maps a client point to a Win32 hit-test code, and FillMinMaxInfo writes the
 * size limits used for maximizing. ProcessMessage handles raw mouse messages: a left press inside
 * the 6-pixel frame band starts a captured drag, and later moves and releases drive or end it
 * through the shared isDragging3, hitTestCode, dragOrigin2 and lastRectangle fields.
 * isChangingWindowState stops the style methods from running again inside themselves.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App.Docking4 {
	public partial class MainForm : Form, Hosting.IImageHost {
		private void ApplyBorderlessStyle() {
			// Each guard returns early, so the refresh runs only for a normal-state, already
			// borderless window that is not resizable.
			if (isChangingWindowState) {
				return;
			}
			if (allowResize) {
				return;
			}
			if (WindowState != FormWindowState.Normal) {
				return;
			}
			if (FormBorderStyle != FormBorderStyle.None) {
				return;
			}
			isChangingWindowState = true;
			try {
				SetBorderStyle(FormBorderStyle.None);
				SetMenuItemChecked(cachedSlot94, false);
				SetButtonImage(RightControl, ActivateTag);
				UpdateFullScreenButton();
				UpdateLayoutState();
			} finally {
				isChangingWindowState = false;
			}
		}

		private void ApplyWindowState2() {
			if (isChangingWindowState) {
				return;
			}
			if (allowResize) {
				return;
			}
			if (WindowState != FormWindowState.Maximized) {
				return;
			}
			// This flag blocks re-entry while the size and style changes below raise events
			// that call back into this method.
			isChangingWindowState = true;
			try {
				// The earlier bounds are kept only once, and a zero-sized RestoreBounds is
				// ignored, so a repeated call cannot overwrite a good restore rectangle.
				if (previousBounds.IsEmpty) {
					Rectangle bounds = RestoreBounds;
					if (bounds.Width > 0 && bounds.Height > 0) {
						previousBounds = bounds;
					}
				}
				// The window is sized to the monitor's working area, which leaves the taskbar
				// uncovered, instead of the full screen.
				Bounds = Screen.FromControl(this).WorkingArea;
				ApplyBorderStyle(FormBorderStyle.None, false);
				UpdateLayoutState();
				ScheduleDeferredAction();
				SetMenuItemChecked(cachedSlot94, false);
				SetButtonImage(RightControl, AlternateState);
				UpdateFullScreenButton();
			} finally {
				isChangingWindowState = false;
			}
		}

		private void FillMinMaxInfo(IntPtr lParam) {
			if (lParam == IntPtr.Zero) {
				return;
			}
			// The fields are filled relative to the monitor's top-left: Third gets the target
			// offset, Second gets the target size, and Fifth is only ever raised so it is never
			// smaller than the target.
			PairGroup info = (PairGroup)Marshal.PtrToStructure(lParam, typeof(PairGroup));
			Screen screen;
			if (IsHandleCreated) {
				screen = Screen.FromHandle(Handle);
			} else {
				screen = Screen.FromPoint(Control.MousePosition);
			}
			Rectangle screenBounds = screen.Bounds;
			Rectangle target = allowResize ? screenBounds : ComputeInflatedBounds(screen);
			info.Third.X = target.Left - screenBounds.Left;
			info.Third.Y = target.Top - screenBounds.Top;
			info.Second.X = target.Width;
			info.Second.Y = target.Height;
			info.Fifth.X = Math.Max(info.Fifth.X, target.Width);
			info.Fifth.Y = Math.Max(info.Fifth.Y, target.Height);
			Marshal.StructureToPtr(info, lParam, false);
		}

		private int HitTest(IntPtr lParam) {
			if (allowResize || isMaximizable || isLocked) {
				return 1;
			}
			if (IsLeftButtonHeld()) {
				return 1;
			}
			if (FormBorderStyle != FormBorderStyle.None) {
				return 1;
			}
			if (IsCoveringScreen()) {
				return 1;
			}
			if (WindowState != FormWindowState.Normal) {
				return 1;
			}
			if (!IsHandleCreated) {
				return 1;
			}
			long value = lParam.ToInt64();
			// The coordinates are signed 16-bit words, so the short cast keeps negative values on
			// monitors left of or above the primary; a low word of 0xFFF6 becomes -10.
			int screenX = (short)(value & 0xFFFFL);
			int screenY = (short)(value >> 16 & 0xFFFFL);
			Point point = PointToClient(new Point(screenX, screenY));
			Size size = ClientSize;
			bool left = point.X >= 0 && point.X < 6;
			bool right = point.X < size.Width && point.X >= size.Width - 6;
			bool top = point.Y >= 0 && point.Y < 6;
			bool bottom = point.Y < size.Height && point.Y >= size.Height - 6;
			// Corners are tested before single edges so that a point in two bands gets the
			// diagonal code. With an 800-pixel-wide client, X = 797 is in the right band (797 >=
			// 794) and returns 11, or 14 if Y is also below 6.
			if (top && left) {
				return 13;
			}
			if (top && right) {
				return 14;
			}
			if (bottom && left) {
				return 16;
			}
			if (bottom && right) {
				return 17;
			}
			if (left) {
				return 10;
			}
			if (right) {
				return 11;
			}
			if (top) {
				return 12;
			}
			if (bottom) {
				return 15;
			}
			return 1;
		}

		private bool ProcessMessage(ref Message m) {
			// 514 is the left-button-up message and clears click tracking at once; every other
			// message only lets tracking expire.
			if (m.Msg == 514) {
				ResetTracking(true);
			} else {
				UpdateClickTracking(false);
			}
			// While a drag is running, moves (512) resize toward the cursor, and button-up or 31
			// ends the drag. These messages are consumed by returning true.
			if (isDragging3) {
				if (m.Msg == 512) {
					ApplyResizeBounds(Cursor.Position);
					return true;
				}
				if (m.Msg == 514 || m.Msg == 31) {
					EndDrag2();
					return true;
				}
			}
			if (isCapturePending) {
				return false;
			}
			if (IsLeftButtonHeld()) {
				return false;
			}
			// Only mouse-move (512) and left-button-down (513) can start a drag. A move just sets
			// the edge cursor and is still passed on.
			if (m.Msg != 512 && m.Msg != 513) {
				return false;
			}
			if (!CanResize()) {
				return false;
			}
			if (!IsOwnHandle(m.HWnd)) {
				return false;
			}
			Point point = Cursor.Position;
			int code = HitTestFrame(point);
			if (code == 1) {
				return false;
			}
			Cursor.Current = GetEdgeCursor(code);
			if (m.Msg != 513) {
				return false;
			}
			if (IsResizeHitCode(code)) {
				BeginDrag(code, point);
			} else {
				BeginNonClientDrag(code, point);
			}
			return true;
		}

		private static bool IsHitTestIgnored(int code) {
			return false;
		}

		private static bool IsResizeHitCode(int code) {
			return code >= 10 && code <= 17;
		}

		private void BeginNonClientDrag(int hitCode, Point point) {
			isDragging3 = false;
			hitTestCode = 1;
			ReleaseCapture();
			if (!IsHandleCreated) {
				return;
			}
			isCapturePending = true;
			deferredLayout = false;
			try {
				// Message 161 hands the press to Windows as a non-client button-down; SendMessage
				// returns only after that handling ends, which is why the finally block clears
				// isCapturePending.
				SendMessage(Handle, 161, hitCode, MakeLParam(point));
			} finally {
				isCapturePending = false;
				deferredLayout = false;
				if (!isCaptionHot) {
					captureActive = false;
					captureOwner = null;
					captureMode = 1;
				}
			}
		}

		private static int MakeLParam(Point point) {
			// X goes in the low word and Y in the high word, each cut to 16 bits. For example,
			// (-5, 20) gives 0x0014FFFB.
			return (short)point.X & 0xFFFF | ((short)point.Y & 0xFFFF) << 16;
		}

		private bool CanResize() {
			if (allowResize || isMaximizable || isLocked) {
				return false;
			}
			// This matches the guard in HitTest, except that a Sizable border is also allowed
			// here.
			if (FormBorderStyle != FormBorderStyle.None && FormBorderStyle != FormBorderStyle.Sizable) {
				return false;
			}
			if (WindowState != FormWindowState.Normal) {
				return false;
			}
			return !IsCoveringScreen();
		}

		private bool IsOwnHandle(IntPtr handle) {
			if (handle == IntPtr.Zero) {
				return false;
			}
			Control control = Control.FromHandle(handle);
			if (control == null) {
				return false;
			}
			Form form = control.FindForm();
			return form == this;
		}

		private int HitTestFrame(Point point) {
			// Unlike HitTest, this works in screen coordinates against the whole window Bounds.
			// Points over the badge and RightControl return 1 so those controls keep their clicks.
			if (IsLeftButtonHeld()) {
				return 1;
			}
			if (IsOnGrip(point)) {
				return 1;
			}
			Rectangle bounds = Bounds;
			bool insideX = point.X >= bounds.Left && point.X < bounds.Right;
			bool insideY = point.Y >= bounds.Top && point.Y < bounds.Bottom;
			if (!insideX || !insideY) {
				return 1;
			}
			bool left = point.X < bounds.Left + 6;
			bool right = point.X >= bounds.Right - 6;
			bool top = point.Y < bounds.Top + 6;
			bool bottom = point.Y >= bounds.Bottom - 6;
			if (top && left) {
				return 13;
			}
			if (top && right) {
				return 14;
			}
			if (bottom && left) {
				return 16;
			}
			if (bottom && right) {
				return 17;
			}
			if (left) {
				return 10;
			}
			if (right) {
				return 11;
			}
			if (top) {
				return 12;
			}
			if (bottom) {
				return 15;
			}
			return 1;
		}

		private bool IsLeftButtonHeld() {
			if (!isTooltipVisible) {
				return false;
			}
			if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left) {
				return true;
			}
			// After release, the press still counts as held until clickDeadlineTicks passes, but
			// only while isTooltipVisible is set.
			return DateTime.Now.Ticks < clickDeadlineTicks;
		}

		private void UpdateClickTracking(bool reset) {
			if (reset) {
				ResetTracking(true);
				return;
			}
			if (!isTooltipVisible) {
				return;
			}
			bool pressed = (Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left;
			bool expired = DateTime.Now.Ticks >= clickDeadlineTicks;
			if (!pressed && expired) {
				ResetTracking(true);
			}
		}

		private void ResetTracking(bool reset) {
			if (reset) {
				isTooltipVisible = false;
				clickDeadlineTicks = 0L;
			}
		}

		private bool IsOnGrip(Point point) {
			return IsPointInBounds(LeftBadge, point) || IsPointInBounds(RightControl, point) || IsPointInBounds(RightBadge, point);
		}

		/// <summary>
		/// Anything that is not a live, visible Control counts as a miss.
		/// </summary>
		private static bool IsPointInBounds(object target, Point point) {
			Control control = target as Control;
			if (control == null) {
				return false;
			}
			if (control.IsDisposed) {
				return false;
			}
			if (!control.Visible) {
				return false;
			}
			Rectangle rectangle = control.RectangleToScreen(control.ClientRectangle);
			return rectangle.Contains(point);
		}

		private void BeginDrag(int hitCode, Point point) {
			isDragging3 = true;
			hitTestCode = hitCode;
			dragOrigin2 = point;
			// The starting Bounds and origin are stored for the mouse moves that follow, and
			// capture keeps those moves arriving even when the cursor leaves the window.
			lastRectangle = Bounds;
			if (IsHandleCreated) {
				SetCapture(Handle);
			}
			Cursor.Current = GetEdgeCursor(hitCode);
		}
	}
}

/*
 * Resizes the window by dragging its edges, and releases its resources when it is disposed. A
 * stored hit-test code from 10 to 17 picks which edges move. ApplyResizeBounds adds the mouse
 * offset from dragOrigin2 to lastRectangle, clamps the result to a minimum size and applies it.
 * GetEdgeCursor maps the same codes to resize cursors, and EndDrag2 clears the drag state. Dispose
 * stops each timer before it unhooks and disposes it, then drops the host event hooks, the
 * overlay, the handle and the images.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Hosting;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
	public partial class MainForm : Form, IDockHost
	{
		/// <summary>
		/// Ends an edge drag. The code 1 lies outside 10 to 17, so every edge predicate returns
		/// false and GetEdgeCursor gives the default cursor until a new edge is hit.
		/// </summary>
		private void EndDrag2()
		{
			this.isDragging3 = false;
			this.hitTestCode = 1;
			ReleaseCapture();
		}


		/// <summary>
		/// Builds the new bounds from lastRectangle plus the offset from dragOrigin2. Example:
		/// X=100, Width=400, dragOrigin2.X=50, location.X=80 and code 10 give X=130 and Width=370.
		/// </summary>
		private void ApplyResizeBounds(Point location)
		{
			Rectangle rectangle = this.lastRectangle;
			int num2 = location.X - this.dragOrigin2.X;
			int num3 = location.Y - this.dragOrigin2.Y;
			// Codes 10, 13 and 16 move the left edge: X shifts and Width shrinks by the same
			// amount, so the right edge stays where it is.
			if (IsVerticalEdge(this.hitTestCode))
			{
				rectangle.X += num2;
				rectangle.Width -= num2;
			}
			// Codes 11, 14 and 17 move only the right edge, so only Width changes.
			if (IsHorizontalEdge(this.hitTestCode))
			{
				rectangle.Width += num2;
			}
			// Codes 12, 13 and 14 move the top edge and keep the bottom fixed, the same way as the
			// left edge.
			if (IsTopEdge(this.hitTestCode))
			{
				rectangle.Y += num3;
				rectangle.Height -= num3;
			}
			if (IsBottomEdge(this.hitTestCode))
			{
				rectangle.Height += num3;
			}
			// If MinimumSize is zero or less on an axis, that axis falls back to 300 wide or 200
			// high.
			Size minimumSize = this.MinimumSize;
			if (minimumSize.Width <= 0)
			{
				minimumSize.Width = 300;
			}
			if (minimumSize.Height <= 0)
			{
				minimumSize.Height = 200;
			}
			// When a left-edge drag is clamped, X is taken again from lastRectangle.Right so the
			// right edge holds: Right=500 with a 300 minimum gives X=200.
			if (rectangle.Width < minimumSize.Width)
			{
				if (IsVerticalEdge(this.hitTestCode))
				{
					rectangle.X = this.lastRectangle.Right - minimumSize.Width;
				}
				rectangle.Width = minimumSize.Width;
			}
			if (rectangle.Height < minimumSize.Height)
			{
				if (IsTopEdge(this.hitTestCode))
				{
					rectangle.Y = this.lastRectangle.Bottom - minimumSize.Height;
				}
				rectangle.Height = minimumSize.Height;
			}
			// SetWindowPos needs a window handle. Until one exists, the bounds go through
			// TrySetBounds.
			if (this.IsHandleCreated)
			{
				SetWindowPos(this.Handle, IntPtr.Zero, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, 0x314u);
			}
			else
			{
				this.TrySetBounds(rectangle);
			}
		}


		private static bool IsVerticalEdge(int code)
		{
			return code == 10 || code == 13 || code == 16;
		}


		private static bool IsHorizontalEdge(int code)
		{
			return code == 11 || code == 14 || code == 17;
		}


		private static bool IsTopEdge(int code)
		{
			return code == 12 || code == 13 || code == 14;
		}


		private static bool IsBottomEdge(int code)
		{
			return code == 15 || code == 16 || code == 17;
		}


		/// <summary>
		/// Opposite corners share one diagonal cursor: 13 and 17 get SizeNWSE, and 14 and 16 get
		/// SizeNESW.
		/// </summary>
		private static Cursor GetEdgeCursor(int code)
		{
			switch (code)
			{
			case 10:
			case 11:
				return Cursors.SizeWE;
			case 12:
			case 15:
				return Cursors.SizeNS;
			case 13:
			case 17:
				return Cursors.SizeNWSE;
			case 14:
			case 16:
				return Cursors.SizeNESW;
			default:
				return Cursors.Default;
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.lastTickOwner != null)
				{
					this.WriteLog((string)GetString(202052));
					DisposeObject(this.lastTickOwner);
					this.lastTickOwner = null;
				}
				if (this.contextMenu != null)
				{
					// Timer fields follow one order: stop, unhook the tick handler, dispose, then
					// set to null, so a second Dispose call skips them.
					StopTimer(this.contextMenu);
					DetachTick(this.contextMenu, new EventHandler(this.OnPollTick));
					DisposeObject(this.contextMenu);
					this.contextMenu = null;
				}
				this.ResetState();
				if (this.layoutListener != null)
				{
					DisposeListener(this.layoutListener);
				}
				if (this.activationListener != null)
				{
					DisposeListener(this.activationListener);
				}
				if (this.readonlySlot3 != null)
				{
					DisposeListener(this.readonlySlot3);
				}
				if (this.clickListener != null)
				{
					DisposeListener(this.clickListener);
				}
				if (this.keyListener != null)
				{
					DisposeListener(this.keyListener);
				}
				if (this.paintListener != null)
				{
					DisposeListener(this.paintListener);
				}
				if (this.refreshTimer != null)
				{
					StopTimer(this.refreshTimer);
					DetachTick(this.refreshTimer, new EventHandler(this.OnRefreshTick));
					DisposeObject(this.refreshTimer);
					this.refreshTimer = null;
				}
				if (this.actionTarget != null)
				{
					StopTimer(this.actionTarget);
					DisposeObject(this.actionTarget);
					this.actionTarget = null;
				}
				if (this.autoHideTimer != null)
				{
					StopTimer(this.autoHideTimer);
					DetachTick(this.autoHideTimer, new EventHandler(this.OnAutoHideTick));
					DisposeObject(this.autoHideTimer);
				}
				// autoHideTimer is set to null whether or not it held a timer.
				this.autoHideTimer = null;
				if (this.autoHideTarget != null)
				{
					StopTimer(this.autoHideTarget);
					DetachTick(this.autoHideTarget, new EventHandler(this.OnTimerTick));
					DisposeObject(this.autoHideTarget);
					this.autoHideTarget = null;
				}
				// Disposing OverflowItem also drops the hovered and pressed item references and
				// empties caption.
				if (this.OverflowItem != null)
				{
					DisposeObject(this.OverflowItem);
					this.OverflowItem = null;
					this.LastHoveredItem = null;
					this.PressedItem = null;
					this.caption = string.Empty;
				}
				if (this.ToolTip != null)
				{
					StopTimer(this.ToolTip);
					DetachTick(this.ToolTip, new EventHandler(this.OnLayoutChanged));
					DisposeObject(this.ToolTip);
					this.ToolTip = null;
				}
				if (this.PopupWindow != null)
				{
					StopTimer(this.PopupWindow);
					DetachTick(this.PopupWindow, new EventHandler(this.OnMouseHoverCheck));
					DisposeObject(this.PopupWindow);
					this.PopupWindow = null;
				}
				// The host's resize, location and visibility events all go to HandleParentResize,
				// and all three are unhooked before the reference is dropped.
				if (this.hostObject != null)
				{
					DetachHostResize(this.hostObject, new EventHandler(this.HandleParentResize));
					DetachHostLocation(this.hostObject, new EventHandler(this.HandleParentResize));
					DetachHostVisibility(this.hostObject, new EventHandler(this.HandleParentResize));
					this.hostObject = null;
				}
				this.DisposeOverlay();
				this.ResetHandle();
				if (this.IconImage != null)
				{
					DisposeImage(this.IconImage);
					this.IconImage = null;
				}
				if (this.cachedSlot26 != null)
				{
					DisposeObject(this.cachedSlot26);
				}
			}
			// base.Dispose runs whether disposing is true or false.
			base.Dispose(disposing);
		}
	}
}

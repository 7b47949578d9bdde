/*
 * Scrolls two side-by-side panels by mouse drag, maps keys to navigation and form actions, and
 * steps both panels' zoom up or down through a shared list of zoom levels. During a drag, each
 * pointer move computes new scroll offsets from the drag anchor and the offsets saved in
 * selectionStart and selectionEnd; mouse-up clears the drag flags and drains the refresh queue.
 * Both zoom handlers move zoomIndex, keep each panel's visible centre fixed, clamp the offsets,
 * resize the panel content and raise zoomChanged. Both panels always end up at the same zoom.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ScrollablePanels;

namespace ImageViewer2
{
	public partial class ImageViewerForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The pointer's displacement from dragCurrent is subtracted from the saved offset, so
		/// content follows the pointer. With selectionStart.X 100 and a move from 200 to 230,
		/// deltaX is 30 and leftX is 70. Offsets are raised to at least 0 and then capped at
		/// content size minus client size. When both isSelecting and dragActive are set, both
		/// panels move by the same delta. When only dragActive is set, only the right panel
		/// scrolls.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMouseDrag2(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (isSelecting && dragActive)
			{
				Rectangle leftRect = GetClientBounds(LeftPlaceholder);
				int leftWidth = (int)(sourceWidth * zoomFactor);
				int leftHeight = (int)(sourceHeight * zoomFactor);
				System.Drawing.Point primaryPoint;
				System.Drawing.Point secondaryPoint;
				ConvertToSecondaryPoint(new System.Drawing.Point(GetMouseX(e), GetMouseY(e)), out primaryPoint, out secondaryPoint);
				int deltaX = secondaryPoint.X - dragCurrent.X;
				int deltaY = secondaryPoint.Y - dragCurrent.Y;
				int leftX = MinInt(leftWidth - leftRect.Width, MaxInt(-deltaX + selectionStart.X, 0));
				int leftY = MinInt(leftHeight - leftRect.Height, MaxInt(-deltaY + selectionStart.Y, 0));

				Rectangle rightRect = GetClientBounds(RightPlaceholder);
				int rightWidth = (int)(RightMarginX * RightZoom);
				int rightHeight = (int)(RightMarginY * RightZoom);
				int rightX = MinInt(rightWidth - rightRect.Width, MaxInt(-deltaX + selectionEnd.X, 0));
				int rightY = MinInt(rightHeight - rightRect.Height, MaxInt(-deltaY + selectionEnd.Y, 0));

				System.Drawing.Point leftScroll = GetScrollPosition(LeftPlaceholder);
				System.Drawing.Point rightScroll = GetScrollPosition(RightPlaceholder);
				// The read-back position is negated before the comparison, so an offset of 70
				// matches a read-back of -70. Skipping unchanged panels avoids redundant scroll
				// writes and refreshes.
				bool leftChanged = leftX != -leftScroll.X || leftY != -leftScroll.Y;
				bool rightChanged = rightX != -rightScroll.X || rightY != -rightScroll.Y;

				if (leftChanged)
					SetScrollPosition(LeftPlaceholder, new System.Drawing.Point(leftX, leftY));
				if (rightChanged)
					SetScrollPosition(RightPlaceholder, new System.Drawing.Point(rightX, rightY));
				if (leftChanged || rightChanged)
					ScheduleRefresh(true, true);
				return;
			}

			if (dragActive)
			{
				Rectangle rightRect = GetClientBounds(RightPlaceholder);
				int rightWidth = (int)(RightMarginX * RightZoom);
				int rightHeight = (int)(RightMarginY * RightZoom);
				System.Drawing.Point primaryPoint;
				System.Drawing.Point secondaryPoint;
				ConvertToSecondaryPoint(new System.Drawing.Point(GetMouseX(e), GetMouseY(e)), out primaryPoint, out secondaryPoint);
				int rightX = MinInt(rightWidth - rightRect.Width, MaxInt(-(secondaryPoint.X - dragCurrent.X) + selectionEnd.X, 0));
				int rightY = MinInt(rightHeight - rightRect.Height, MaxInt(-(secondaryPoint.Y - dragCurrent.Y) + selectionEnd.Y, 0));

				System.Drawing.Point rightScroll = GetScrollPosition(RightPlaceholder);
				if (rightX == -rightScroll.X && rightY == -rightScroll.Y)
					return;

				SetScrollPosition(RightPlaceholder, new System.Drawing.Point(rightX, rightY));
				// Unlike the two-panel branch, the first flag is false here.
				ScheduleRefresh(false, true);
			}
		}

		/// <summary>
		/// Only a drag that set dragFirstActive is finished here. The cursor is restored and both
		/// flags are cleared before ProcessRefreshQueue runs. Later move events then fall through
		/// both branches of HandleMouseDrag2 and stop scrolling.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMouseUp2(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			bool shouldRefresh = (isSelecting || dragActive) && dragFirstActive;

			if (shouldRefresh)
			{
				SetControlCursor(RightPlaceholder, historyCursor);
				isSelecting = false;
				dragActive = false;
				ProcessRefreshQueue();
			}
		}

		/// <summary>
		/// Each handled key is marked both handled and suppressed, so no further KeyPress follows
		/// it. Keys not listed are left untouched for normal processing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (GetKeyCode(e))
			{
				case System.Windows.Forms.Keys.Return: {
					StartDragOperation();
					SetHandled(e, true);
					SetSuppressKeyPress(e, true);
					break;
				}

				case System.Windows.Forms.Keys.Escape: {
					CloseForm(this);
					SetHandled(e, true);
					SetSuppressKeyPress(e, true);
					break;
				}

				case System.Windows.Forms.Keys.Left: {
					RefreshViewNegative();
					SetHandled(e, true);
					SetSuppressKeyPress(e, true);
					break;
				}

				case System.Windows.Forms.Keys.Right: {
					RefreshViewPositive();
					SetHandled(e, true);
					SetSuppressKeyPress(e, true);
					break;
				}

				case System.Windows.Forms.Keys.Space: {
					UpdateState();
					SetHandled(e, true);
					SetSuppressKeyPress(e, true);
					break;
				}
			}
		}

		/// <summary>
		/// Only keys pressed without Ctrl, Shift or Alt are routed to HandleCommandKey. A modified
		/// key such as Ctrl+Left, or any key it returns false for, goes to the base processing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			if ((keyData & System.Windows.Forms.Keys.Modifiers) == System.Windows.Forms.Keys.None && HandleCommandKey(keyData & System.Windows.Forms.Keys.KeyCode))
				return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Comma and period act as alternatives to Left and Right, and Home and End jump to the
		/// extremes. Returning true marks the key as consumed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HandleCommandKey(System.Windows.Forms.Keys keyCode)
		{
			switch (keyCode)
			{
				case System.Windows.Forms.Keys.Space: {
					UpdateState();
					return true;
				}
				case System.Windows.Forms.Keys.Left:
				case System.Windows.Forms.Keys.Oemcomma: {
					RefreshViewNegative();
					return true;
				}
				case System.Windows.Forms.Keys.Right:
				case System.Windows.Forms.Keys.OemPeriod: {
					RefreshViewPositive();
					return true;
				}
				case System.Windows.Forms.Keys.Home: {
					RefreshViewAtOrigin();
					return true;
				}
				case System.Windows.Forms.Keys.End: {
					RefreshViewScrolled();
					return true;
				}
				default: {
					return false;
				}
			}
		}

		/// <summary>
		/// Walks from the given control up its parent chain and reports whether it, or any
		/// ancestor, accepts typed input. A null argument returns false. An argument that is not a
		/// Control throws InvalidCastException at the cast.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsTextEditingControl(object control)
		{
			var current = (System.Windows.Forms.Control)control;

			while (current != null)
			{
				if ((current is System.Windows.Forms.TextBoxBase)) return true;
				if ((current is System.Windows.Forms.ComboBox)) return true;
				if ((current is System.Windows.Forms.NumericUpDown)) return true;
				if ((current is System.Windows.Forms.DomainUpDown)) return true;
				if ((current is System.Windows.Forms.DataGridView)) return true;
				current = (System.Windows.Forms.Control)ReadParentControl(current);
			}

			return false;
		}

		/// <summary>
		/// Zooms in one step, stopping at the last entry. If a panel's fit-to-client scale lies
		/// between the old and new zoom, scaling is measured from that fit scale instead of the old
		/// zoom.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateLayout(object sender, System.EventArgs e)
		{
			Size leftClient = GetClientSize(LeftPlaceholder);
			float leftFitX = (float)leftClient.Width / (float)sourceWidth;
			float leftFitY = (float)leftClient.Height / (float)sourceHeight;

			Size rightClient = GetClientSize(RightPlaceholder);
			float rightFitX = (float)rightClient.Width / (float)RightMarginX;
			float rightFitY = (float)rightClient.Height / (float)RightMarginY;

			float[] steps = (float[])zoomSteps;
			zoomIndex = zoomIndex + 1 > steps.Length - 1 ? steps.Length - 1 : zoomIndex + 1;
			float newZoom = steps[zoomIndex];

			float leftRatioX = (newZoom > leftFitX && leftFitX > zoomFactor) ? newZoom / leftFitX : newZoom / zoomFactor;
			float leftRatioY = (newZoom > leftFitY && leftFitY > zoomFactor) ? newZoom / leftFitY : newZoom / zoomFactor;
			float rightRatioX = (newZoom > rightFitX && rightFitX > RightZoom) ? newZoom / rightFitX : newZoom / RightZoom;
			float rightRatioY = (newZoom > rightFitY && rightFitY > RightZoom) ? newZoom / rightFitY : newZoom / RightZoom;

			// newZoom is read from steps, so this guard holds unless the list is not ascending.
			if (!(newZoom <= steps[steps.Length - 1]))
				return;

			System.Drawing.Point leftScroll = GetScrollPosition(LeftPlaceholder);
			leftClient = GetClientSize(LeftPlaceholder);
			// Keeps the client centre fixed. For example, offset 100, width 400 and ratio 2 give
			// (100 + 200) * 2 - 200 = 400. Adding 0.5 before truncating rounds the result.
			int leftX = (int)((-leftScroll.X + leftClient.Width / 2d) * leftRatioX - leftClient.Width / 2d + 0.5);
			int leftY = (int)((-leftScroll.Y + leftClient.Height / 2d) * leftRatioY - leftClient.Height / 2d + 0.5);
			// The outer MaxInt(0, …) keeps the upper bound at zero when the zoomed content is
			// narrower than the client.
			leftX = MinInt(MaxInt(0, leftX), MaxInt(0, (int)(sourceWidth * newZoom + 0.5) - leftClient.Width));
			leftY = MinInt(MaxInt(0, leftY), MaxInt(0, (int)(sourceHeight * newZoom + 0.5) - leftClient.Height));
			// zoomFactor is updated only after the ratios and offsets have used the old value.
			zoomFactor = newZoom;

			System.Drawing.Point rightScroll = GetScrollPosition(RightPlaceholder);
			rightClient = GetClientSize(RightPlaceholder);
			int rightX = (int)((-rightScroll.X + rightClient.Width / 2d) * rightRatioX - rightClient.Width / 2d + 0.5);
			int rightY = (int)((-rightScroll.Y + rightClient.Height / 2d) * rightRatioY - rightClient.Height / 2d + 0.5);
			rightX = MinInt(MaxInt(0, rightX), MaxInt(0, (int)(RightMarginX * newZoom + 0.5) - rightClient.Width));
			rightY = MinInt(MaxInt(0, rightY), MaxInt(0, (int)(RightMarginY * newZoom + 0.5) - rightClient.Height));
			RightZoom = newZoom;

			// ApplyPanelLayout receives the rounded content size together with the recomputed
			// offset. Listeners of zoomChanged are notified before the view is redrawn.
			ApplyPanelLayout((FlickerFreePanel)LeftPlaceholder, new Size((int)(sourceWidth * zoomFactor + 0.5), (int)(sourceHeight * zoomFactor + 0.5)), new System.Drawing.Point(leftX, leftY));
			ApplyPanelLayout((FlickerFreePanel)RightPlaceholder, new Size((int)(RightMarginX * RightZoom + 0.5), (int)(RightMarginY * RightZoom + 0.5)), new System.Drawing.Point(rightX, rightY));

			if (zoomChanged != null)
				InvokeEventHandler(zoomChanged, this, null);
			UpdateView();
		}

		/// <summary>
		/// Zooms out. The index steps down only when the current zoom is at or below its step;
		/// otherwise the zoom snaps down to the current step. With steps {0.5, 1, 2}, index 1 and
		/// zoom 1.3, the new zoom is 1. With zoom 1, it becomes 0.5.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ClampOffsets(object sender, System.EventArgs e)
		{
			float[] steps = (float[])zoomSteps;
			if (zoomFactor <= steps[zoomIndex])
				zoomIndex = zoomIndex - 1 < 0 ? 0 : zoomIndex - 1;

			float newZoom = steps[zoomIndex];
			// Ratios come straight from the old zooms, with no fit-scale case, because zooming out
			// cannot cross a fit scale from below.
			float leftRatioX = newZoom / zoomFactor;
			float leftRatioY = newZoom / zoomFactor;
			float rightRatioX = newZoom / RightZoom;
			float rightRatioY = newZoom / RightZoom;

			if (!(newZoom <= steps[steps.Length - 1]))
				return;

			System.Drawing.Point leftScroll = GetScrollPosition(LeftPlaceholder);
			Size leftClient = GetClientSize(LeftPlaceholder);
			int leftX = (int)((-leftScroll.X + leftClient.Width / 2d) * leftRatioX - leftClient.Width / 2d + 0.5);
			int leftY = (int)((-leftScroll.Y + leftClient.Height / 2d) * leftRatioY - leftClient.Height / 2d + 0.5);
			leftX = MinInt(MaxInt(0, leftX), MaxInt(0, (int)(sourceWidth * newZoom + 0.5) - leftClient.Width));
			leftY = MinInt(MaxInt(0, leftY), MaxInt(0, (int)(sourceHeight * newZoom + 0.5) - leftClient.Height));
			zoomFactor = newZoom;

			System.Drawing.Point rightScroll = GetScrollPosition(RightPlaceholder);
			Size rightClient = GetClientSize(RightPlaceholder);
			int rightX = (int)((-rightScroll.X + rightClient.Width / 2d) * rightRatioX - rightClient.Width / 2d + 0.5);
			int rightY = (int)((-rightScroll.Y + rightClient.Height / 2d) * rightRatioY - rightClient.Height / 2d + 0.5);
			rightX = MinInt(MaxInt(0, rightX), MaxInt(0, (int)(RightMarginX * newZoom + 0.5) - rightClient.Width));
			rightY = MinInt(MaxInt(0, rightY), MaxInt(0, (int)(RightMarginY * newZoom + 0.5) - rightClient.Height));
			RightZoom = newZoom;

			// Content sizes are truncated here instead of being rounded as in UpdateLayout.
			ApplyPanelLayout((FlickerFreePanel)LeftPlaceholder, new Size((int)(sourceWidth * zoomFactor), (int)(sourceHeight * zoomFactor)), new System.Drawing.Point(leftX, leftY));
			ApplyPanelLayout((FlickerFreePanel)RightPlaceholder, new Size((int)(RightMarginX * RightZoom), (int)(RightMarginY * RightZoom)), new System.Drawing.Point(rightX, rightY));

			if (zoomChanged != null)
				InvokeEventHandler(zoomChanged, this, null);
			UpdateView();
		}
	}
}

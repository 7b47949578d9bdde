/*
 * Turns mouse positions over docked image views into pixel readouts for this panel. There are two
 * paths. HandleMouseMove feeds TrackPoint and ApplyHitPoint, which draw onto ScaleLabel for
 * HandlerTarget. SetActiveElement subscribes to activeElement, whose moves reach UpdateStatus, and
 * UpdateStatus fills the coordinate, code and color labels. In both paths the point (-1, -1) means
 * "no position" and blanks the readouts. The event entry points return at once when
 * ShouldIgnoreTarget holds for OwnerDocument, so nothing is updated then.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using DockingEvents;
using Entries;
using gp;
using gq;
using Records;
using Ui.Colors;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
	public partial class HistogramPanel : DockContent
	{
		/// <summary>
		/// Events are acted on only when the sender is HandlerTarget and HandlerTarget still equals
		/// what ResolveTarget returns, so moves from a view that is no longer current are dropped.
		/// When CanActivate is true, the readout is cleared with (-1, -1) instead of tracking the
		/// point.
		/// </summary>
		private void HandleMouseMove(object sender, PositionEventArgs e)
		{
			if (OwnerDocument != null && ShouldIgnoreTarget(OwnerDocument))
			{
				return;
			}
			if (sender != HandlerTarget)
			{
				return;
			}
			if (HandlerTarget != (object)ResolveTarget())
			{
				return;
			}
			if (!CanActivate((ImageDockContent)HandlerTarget))
			{
				TrackPoint(GetLocation(e));
			}
			else
			{
				ApplyHitPoint(new Point(-1, -1));
			}
		}

		/// <summary>
		/// Returns true when the element is both ready and locked, or when it has a parent and that
		/// parent is active. A null element returns false, so callers keep tracking.
		/// </summary>
		private bool CanActivate(ImageDockContent element)
		{
			if ((object)element == null)
			{
				return false;
			}
			if (IsElementReady(element) && IsElementLocked(element))
			{
				return true;
			}
			if (GetParentElement(element) == null)
			{
				return false;
			}
			return IsParentActive(GetParentElement(element));
		}

		private void TrackPoint(Point point)
		{
			if (OwnerDocument != null && ShouldIgnoreTarget(OwnerDocument))
			{
				return;
			}
			// dragOrigin is overwritten on every call. isDragging lets only one UpdateDragState be
			// queued at a time, so further moves in the meantime only replace the stored point.
			dragOrigin = point;
			if (isDragging)
			{
				return;
			}
			isDragging = true;
			if (!IsControlDisposed(this) && IsControlHandleCreated(this))
			{
				InvokeAsync(this, new MethodInvoker(UpdateDragState));
				return;
			}
			// Without a live window handle nothing can be queued, so the flag is reset and the
			// point is applied directly.
			isDragging = false;
			ApplyHitPoint(point);
		}

		private void ApplyHitPoint(Point point)
		{
			LastPoint = point;
			if (ScaleLabel == null)
			{
				return;
			}
			// Size.Empty when there is no target, which makes every point fail the bounds test
			// below.
			Size size = (HandlerTarget != null) ? GetControlSize(HandlerTarget) : Size.Empty;
			Point cell;
			// A point outside the control (for example X equal to Width) or one that TryGetCell
			// cannot map to a cell clears the scale readout via RunPendingUpdate.
			if (HandlerTarget == null || GetImage(HandlerTarget) == null || point.X < 0 || point.Y < 0
				|| point.X >= size.Width || point.Y >= size.Height
				|| !((ImageDockContent)HandlerTarget).TryGetCell(point, out cell))
			{
				RunPendingUpdate(ScaleLabel);
				return;
			}
			try
			{
				BitmapSource source = (BitmapSource)ResolveValue2(HandlerTarget);
				int code;
				int left;
				int top;
				int extent;
				int level;
				// Three display modes are tried in order. With IsAllSelected and part info,
				// DrawStyledText is used. With IsNoneSelected and a triplet at the cell,
				// DrawMarker is used. Otherwise the color resolved by MainForm is passed through
				// ToGrayscale to DrawCaption.
				if (IsAllSelected() && TryGetPartInfo(cell, out code, out left, out top, out extent, out level))
				{
					DrawStyledText(ScaleLabel, point, code, left, top, extent, level, GetLabelText(),
						GetStateColor((string)LookupString(149912)),
						GetStateColor((string)LookupString(176508)),
						GetStateColor((string)LookupString(176582)),
						GetStateColor((string)LookupString(174954)));
					return;
				}
				IntTriple triple;
				if (IsNoneSelected() && source != null && source.TryGetTriplet(cell.X, cell.Y, out triple))
				{
					DrawMarker(ScaleLabel, point, triple.ValueA, triple.ValueB, triple.ValueC);
					return;
				}
				Color color;
				// No owner document or no resolvable color means there is nothing to caption, so
				// the readout is cleared.
				if (OwnerDocument == null || !((MainForm)OwnerDocument).TryResolveColor((ImageDockContent)HandlerTarget, cell, out color))
				{
					RunPendingUpdate(ScaleLabel);
					return;
				}
				color = ToGrayscale(color);
				DrawCaption(ScaleLabel, point, color, GetLabelText(),
					GetStateColor((string)LookupString(149912)),
					GetStateColor((string)LookupString(174948)),
					GetStateColor((string)LookupString(174954)),
					GetStateColor((string)LookupString(174960)));
			}
			catch
			{
				// Any exception while reading the source or drawing falls back to clearing the
				// readout rather than escaping the mouse handler.
				RunPendingUpdate(ScaleLabel);
			}
		}

		/// <summary>
		/// Returns an empty string when there is no list or nothing is selected, which matches none
		/// of the ToGrayscale cases.
		/// </summary>
		private string GetLabelText()
		{
			if (ItemList == null || GetSelectedItem(ItemList) == null)
			{
				return string.Empty;
			}
			return GetSelectedItem(ItemList).ToString();
		}

		/// <summary>
		/// The selected item's text chooses the conversion. Three texts copy the R, G or B channel
		/// into all three channels. Two others use luminance weights 0.299/0.587/0.114. Any other
		/// text returns the color unchanged.
		/// </summary>
		private Color ToGrayscale(Color color)
		{
			string text = GetLabelText();
			if (TextEquals(text, LookupString(149912)))
			{
				return ColorFromRgb(color.R, color.R, color.R);
			}
			if (TextEquals(text, LookupString(174948)))
			{
				return ColorFromRgb(color.G, color.G, color.G);
			}
			if (TextEquals(text, LookupString(174954)))
			{
				return ColorFromRgb(color.B, color.B, color.B);
			}
			if (!TextEquals(text, LookupString(174960)) && !TextEquals(text, LookupString(177160)))
			{
				return color;
			}
			// Example: (200, 100, 50) gives 59.8 + 58.7 + 5.7 = 124.2 before RoundValue, and the
			// result is clamped to 0..255.
			int gray = (int)RoundValue(color.R * 0.299 + color.G * 0.587 + color.B * 0.114);
			gray = MaxOf(0, MinOf(255, gray));
			return ColorFromRgb(gray, gray, gray);
		}

		private bool TryGetPartInfo(Point point, out int code, out int left, out int top, out int extent, out int level)
		{
			// Defaults are zero with level 255, so callers see these values whenever the lookup
			// fails.
			code = left = top = extent = 0;
			level = 255;
			BitmapSource source = (BitmapSource)ResolveValue2(HandlerTarget);
			if (source == null)
			{
				return false;
			}
			ElementBounds bounds;
			if (!source.TryGetBounds(point.X, point.Y, out bounds))
			{
				return false;
			}
			code = bounds.FirstValue;
			left = bounds.SecondValue;
			top = bounds.ThirdValue;
			extent = bounds.FourthValue;
			level = bounds.ValueMask;
			// The values are copied even when no flag is set. The result is true only if at least
			// one of the four values is present.
			return bounds.HasFirst || bounds.HasSecond || bounds.HasThird || bounds.HasFourth;
		}

		/// <summary>
		/// Passing the element that is already active only refreshes the text. The ignore check is
		/// skipped for null, so clearing the element always goes through.
		/// </summary>
		public void SetActiveElement(ImageDockContent element)
		{
			if ((object)element != null && OwnerDocument != null && ShouldIgnoreTarget(OwnerDocument))
			{
				return;
			}
			if (activeElement == (object)element)
			{
				RefreshTooltip();
				return;
			}
			if (activeElement != null)
			{
				AttachClickHandler(activeElement, new EventHandler(OnActiveElementChanged));
				// The change handler is unhooked from the previous element and hooked on the new
				// one, so only the active element drives UpdateStatus.
				UnhookChangeHandler(activeElement, new ImageDockContent.ChangeHandler(OnActiveElementMouseMove));
			}
			activeElement = element;
			if (HeaderPanel != null)
			{
				SetDocument(HeaderPanel, element);
			}
			if (activeElement != null)
			{
				DetachClickHandler(activeElement, new EventHandler(OnActiveElementChanged));
				HookChangeHandler(activeElement, new ImageDockContent.ChangeHandler(OnActiveElementMouseMove));
			}
			// The stored position and the status labels are reset because an old position means
			// nothing for the new element.
			lastMousePosition = new Point(-1, -1);
			RefreshTooltip();
			UpdateStatus(new Point(-1, -1));
		}

		private void OnActiveElementChanged(object sender, EventArgs e)
		{
			if (OwnerDocument != null && ShouldIgnoreTarget(OwnerDocument))
			{
				return;
			}
			RefreshTooltip();
		}

		private void OnActiveElementMouseMove(object sender, PositionEventArgs e)
		{
			if (OwnerDocument != null && ShouldIgnoreTarget(OwnerDocument))
			{
				return;
			}
			// Unlike HandleMouseMove, nothing is cleared here when CanActivate is true; the labels
			// keep their last values.
			if (!CanActivate((ImageDockContent)activeElement))
			{
				UpdateStatus(GetLocation(e));
			}
		}

		private void RefreshTooltip()
		{
			if (HeaderPanel != null)
			{
				RefreshHeader(HeaderPanel);
			}
			// With an image present, StatusLabel shows the row and column counts; otherwise every
			// label goes back to its default text.
			if (activeElement != null && GetImage(activeElement) != null)
			{
				SetControlText(StatusLabel, ConcatFour(LookupString(177172), GetRowCount(activeElement).ToString(), LookupString(157838), GetColumnCount(activeElement).ToString()));
			}
			else
			{
				ClearLabels();
			}
		}

		private void ClearLabels()
		{
			// Only StatusLabel is checked, so the other labels are assumed to exist whenever it
			// does.
			if (StatusLabel == null)
			{
				return;
			}
			SetControlText(StatusLabel, LookupString(177188));
			SetControlText(HeaderLabel, LookupString(177208));
			SetControlText(NameLabel, LookupString(177236));
			SetControlText(ValueLabel, LookupString(177236));
			SetControlText(UnitLabel, LookupString(177236));
			SetControlText(CaptionLabel, LookupString(177236));
			SetControlText(CaptionValueLabel, LookupString(177236));
			SetControlText(CaptionUnitLabel, LookupString(177236));
			SetControlText(TitleLabel2, LookupString(177236));
			SetControlText(TitleValueLabel, LookupString(177236));
			SetControlText(TitleUnitLabel, LookupString(177236));
		}

		private void UpdateStatus(Point point)
		{
			// The point is stored before any validation, so invalid positions are remembered too.
			lastMousePosition = point;
			if (activeElement == null || GetKey(activeElement) == null || point.X < 0 || point.Y < 0)
			{
				if (HeaderLabel == null)
				{
					return;
				}
				SetControlText(HeaderLabel, LookupString(177208));
				SetControlText(NameLabel, LookupString(177236));
				SetControlText(ValueLabel, LookupString(177236));
				SetControlText(UnitLabel, LookupString(177236));
				SetControlText(CaptionLabel, LookupString(177236));
				SetControlText(CaptionValueLabel, LookupString(177236));
				SetControlText(CaptionUnitLabel, LookupString(177236));
				SetControlText(TitleLabel2, LookupString(177236));
				SetControlText(TitleValueLabel, LookupString(177236));
				SetControlText(TitleUnitLabel, LookupString(177236));
				return;
			}
			Size size = GetControlSize(activeElement);
			Point cell;
			if (point.X >= size.Width || point.Y >= size.Height
				|| !((ImageDockContent)activeElement).TryGetCell(point, out cell))
			{
				// Re-entering with (-1, -1) always takes the negative-coordinate reset branch, so
				// the recursion stops after one level.
				UpdateStatus(new Point(-1, -1));
				return;
			}
			BitmapSource source = (BitmapSource)ResolveValue2(activeElement);
			SetControlText(HeaderLabel, ConcatFour(LookupString(177244), point.X.ToString(), LookupString(177254), point.Y.ToString()));
			TaggedEntry entry;
			// When Header has index 1 selected and the cell has a tagged entry, its code fills the
			// three first labels and the color labels are blanked.
			if (GetSelectedIndex(Header) == 1 && source != null && source.TryGetEntry(cell.X, cell.Y, out entry))
			{
				string code = entry.Code.ToString();
				SetControlText(NameLabel, code);
				SetControlText(ValueLabel, code);
				SetControlText(UnitLabel, code);
				SetControlText(CaptionLabel, LookupString(177236));
				SetControlText(CaptionValueLabel, LookupString(177236));
				SetControlText(CaptionUnitLabel, LookupString(177236));
				SetControlText(TitleLabel2, LookupString(177236));
				SetControlText(TitleValueLabel, LookupString(177236));
				SetControlText(TitleUnitLabel, LookupString(177236));
				return;
			}
			try
			{
				Color color;
				// Otherwise the pixel is shown as RGB, HSB and Lab, with the Lab parts formatted
				// by one shared format string.
				if (source != null && source.TryGetPixel(cell.X, cell.Y, out color))
				{
					SetRgbText(color);
					SetHsbText(color);
					double l;
					double a;
					double b;
					LabColorConverter.ToLab(color, out l, out a, out b);
					SetControlText(TitleLabel2, l.ToString((string)LookupString(124098)));
					SetControlText(TitleValueLabel, a.ToString((string)LookupString(124098)));
					SetControlText(TitleUnitLabel, b.ToString((string)LookupString(124098)));
				}
				else
				{
					SetControlText(NameLabel, LookupString(177236));
					SetControlText(ValueLabel, LookupString(177236));
					SetControlText(UnitLabel, LookupString(177236));
					SetControlText(CaptionLabel, LookupString(177236));
					SetControlText(CaptionValueLabel, LookupString(177236));
					SetControlText(CaptionUnitLabel, LookupString(177236));
					SetControlText(TitleLabel2, LookupString(177236));
					SetControlText(TitleValueLabel, LookupString(177236));
					SetControlText(TitleUnitLabel, LookupString(177236));
				}
			}
			catch
			{
				// A failure while reading or converting the pixel blanks the value labels but
				// keeps the coordinate text already set.
				SetControlText(NameLabel, LookupString(177236));
				SetControlText(ValueLabel, LookupString(177236));
				SetControlText(UnitLabel, LookupString(177236));
				SetControlText(CaptionLabel, LookupString(177236));
				SetControlText(CaptionValueLabel, LookupString(177236));
				SetControlText(CaptionUnitLabel, LookupString(177236));
				SetControlText(TitleLabel2, LookupString(177236));
				SetControlText(TitleValueLabel, LookupString(177236));
				SetControlText(TitleUnitLabel, LookupString(177236));
			}
		}
	}
}

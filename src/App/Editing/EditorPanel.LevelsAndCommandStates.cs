/*
 * Applies three level values to an image item and keeps the panel's command items enabled or
 * disabled to match the checked states and selected indexes of other items. Level values go either
 * to a curve path or to an adjustments object, depending on the kind of content. The view, data
 * and selection event handlers all run RefreshLayout and then HandleScrollUpdate. RefreshLayout
 * reads the scroll offset before changing any enabled state and asks for it back afterwards.
 * HandleScrollUpdate raises a selection change and restarts the ItemBy timer, and
 * OnRefreshRequested stops that timer and commits the layout.
 */
using System;
using System.Windows.Forms;
using App.Docking3;
using Contracts;
using ImageProcessing;
using bd;

namespace App.Editing
{
	public partial class EditorPanel : UserControl, ILayoutHost
	{
		/// <summary>
		/// Forwards to ApplyLayoutState with keepMode set to true and notify set to true.
		/// </summary>
		private void ApplyLayout(ImageDockContent content, decimal low, decimal mid, decimal high, bool enabled, bool commit)
		{
			this.ApplyLayoutState(content, low, mid, high, enabled, commit, true, true);
		}

		/// <summary>
		/// Does nothing unless isBusy is true. Curve content returns early through its own path,
		/// and any other non-null content has its adjustments updated and its binding refreshed.
		/// </summary>
		private void ApplyLayoutState(ImageDockContent content, decimal low, decimal mid, decimal high, bool enabled, bool commit, bool keepMode, bool notify = true)
		{
			if (!this.isBusy)
			{
				return;
			}
			// The three decimals are scaled by ToScale before conversion, and this happens before
			// the null check, so a null content still runs ToScale three times.
			double lowValue = (double)this.ToScale(low);
			double midValue = (double)this.ToScale(mid);
			double highValue = (double)this.ToScale(high);
			// For curve content the values are written even when commit is false. Applying the
			// mode and notifying happen only when commit is true.
			if (content != null && this.IsCurveContent(content))
			{
				this.ApplyCurveValues(content, lowValue, midValue, highValue, enabled);
				if (!commit)
				{
					return;
				}
				this.ApplyCurveMode(content, this.ItemBz, keepMode);
				// HandleEvent fires only for the item that is current right now, so applying
				// levels to a background item raises nothing.
				if (notify && content == this.currentItem)
				{
					this.HandleEvent(content);
				}
				return;
			}
			if (content == null)
			{
				return;
			}
			// A direct cast, so an adjustments object of any other type throws
			// InvalidCastException before anything is set.
			ImageAdjustments adjustments = (ImageAdjustments)GetAdjustments(content);
			this.SetAdjustmentEnabled(adjustments, enabled);
			this.SetLow(adjustments, lowValue);
			this.SetMid(adjustments, midValue);
			this.SetHigh(adjustments, highValue);
			// UpdateBinding receives the caller's commit flag, so a non-committing call still
			// pushes values through InvokeUim but passes false here.
			InvokeUim(content);
			this.UpdateBinding(commit, true);
		}

		/// <summary>
		/// Skipped while updating, while not busy, or when ItemBy is null. Otherwise each call
		/// stops the timer, sets its interval from GetRowHeight and starts it again, so every call
		/// restarts it from the beginning.
		/// </summary>
		private void HandleScrollUpdate(object sender, EventArgs e)
		{
			if (this.isUpdating || !this.isBusy || this.ItemBy == null)
			{
				return;
			}
			this.RaiseSelectionChanged(false);
			StopTimer(this.ItemBy);
			SetTimerInterval(this.ItemBy, this.GetRowHeight());
			StartTimer(this.ItemBy);
		}

		/// <summary>
		/// This handler and the handlers below it repeat the same two steps. The enabled states are
		/// refreshed first, and the timer restart comes after.
		/// </summary>
		private void OnViewResized(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnViewLoaded(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnSourceChanged(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnColumnResized(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnFocusChanged(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnDataBound(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnSelectionCleared(object sender, EventArgs e)
		{
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnVisibleChanged2(object sender, EventArgs e)
		{
			// Keeps ItemBl and ItemBm from both staying checked: this handler clears ItemBm when
			// both are checked, while OnEnabledChanged clears ItemBl in the same case.
			if (this.ItemBl != null && this.IsItemChecked(this.ItemBl) && this.ItemBm != null && this.IsItemChecked(this.ItemBm))
			{
				this.SetItemChecked(this.ItemBm, false);
			}
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void OnEnabledChanged(object sender, EventArgs e)
		{
			if (this.ItemBm != null && this.IsItemChecked(this.ItemBm) && this.ItemBl != null && this.IsItemChecked(this.ItemBl))
			{
				this.SetItemChecked(this.ItemBl, false);
			}
			this.RefreshLayout();
			this.HandleScrollUpdate(sender, e);
		}

		private void RefreshLayout()
		{
			// Captured before any SetItemEnabled call and passed to RequestScroll at the end, so
			// the offset from before the refresh is the one requested.
			int? requestedScrollY = this.GetRequestedScrollY();
			bool toggleChecked = this.ItemBg != null && this.IsItemChecked(this.ItemBg);
			bool sectionActive = this.ItemAa != null && this.IsItemChecked(this.ItemAa);
			// All four flags require sectionActive. For example, with the section checked and
			// ItemAe at index 2, modeTwo is true and modeOne is false. ItemAc is then enabled and
			// ItemAh is disabled.
			bool modeOne = sectionActive && this.ItemAe != null && this.GetItemIndex(this.ItemAe) == 1;
			bool modeTwo = sectionActive && this.ItemAe != null && this.GetItemIndex(this.ItemAe) == 2;
			bool kindOne = sectionActive && this.ItemAk != null && this.GetItemIndex(this.ItemAk) == 1;
			bool kindTwo = sectionActive && this.ItemAk != null && this.GetItemIndex(this.ItemAk) == 2;
			bool anyMode = modeOne | modeTwo | kindOne | kindTwo;
			// Only true while the section is inactive, so checking ItemAa turns off ItemZ and
			// ItemY even if ItemX stays checked.
			bool altChecked = !sectionActive && this.ItemX != null && this.IsItemChecked(this.ItemX);
			bool viewEnabled = toggleChecked | altChecked;
			// When checked, ItemBk and ItemBm are disabled and ItemBn is enabled. Each of them
			// also needs viewEnabled.
			bool soloChecked = this.ItemBl != null && this.IsItemChecked(this.ItemBl);

			if (this.ItemZ != null)
			{
				this.SetItemEnabled(this.ItemZ, altChecked);
			}
			if (this.ItemY != null)
			{
				this.SetItemEnabled(this.ItemY, altChecked);
			}
			if (this.ItemX != null)
			{
				this.SetItemEnabled(this.ItemX, !sectionActive);
			}
			if (this.ItemJ != null)
			{
				this.SetItemEnabled(this.ItemJ, !sectionActive);
			}
			if (this.ItemK != null)
			{
				this.SetItemEnabled(this.ItemK, !sectionActive);
			}
			if (this.ItemL != null)
			{
				this.SetItemEnabled(this.ItemL, !sectionActive);
			}
			if (this.ItemM != null)
			{
				this.SetItemEnabled(this.ItemM, !sectionActive);
			}
			if (this.ItemQ != null)
			{
				// Enabled for any ItemW index other than 0.
				this.SetItemEnabled(this.ItemQ, this.ItemW != null && this.GetItemIndex(this.ItemW) != 0);
			}
			if (this.ItemT != null)
			{
				// Index 1 of ItemR enables ItemT, ItemU and ItemV. Index 2 enables only ItemS, and
				// index 3 enables ItemU and ItemV.
				this.SetItemEnabled(this.ItemT, this.ItemR != null && this.GetItemIndex(this.ItemR) == 1);
			}
			if (this.ItemS != null)
			{
				this.SetItemEnabled(this.ItemS, this.ItemR != null && this.GetItemIndex(this.ItemR) == 2);
			}
			if (this.ItemU != null)
			{
				this.SetItemEnabled(this.ItemU, this.ItemR != null && (this.GetItemIndex(this.ItemR) == 1 || this.GetItemIndex(this.ItemR) == 3));
			}
			if (this.ItemV != null)
			{
				this.SetItemEnabled(this.ItemV, this.ItemR != null && (this.GetItemIndex(this.ItemR) == 1 || this.GetItemIndex(this.ItemR) == 3));
			}
			if (this.ItemAc != null)
			{
				this.SetItemEnabled(this.ItemAc, sectionActive && !modeOne);
			}
			if (this.ItemAb != null)
			{
				this.SetItemEnabled(this.ItemAb, anyMode);
			}
			if (this.ItemAd != null)
			{
				this.SetItemEnabled(this.ItemAd, sectionActive && !modeOne);
			}
			if (this.ItemAe != null)
			{
				this.SetItemEnabled(this.ItemAe, sectionActive);
			}
			if (this.ItemAf != null)
			{
				this.SetItemEnabled(this.ItemAf, modeOne | modeTwo);
			}
			if (this.ItemAg != null)
			{
				this.SetItemEnabled(this.ItemAg, modeOne | modeTwo);
			}
			if (this.ItemAh != null)
			{
				this.SetItemEnabled(this.ItemAh, modeOne);
			}
			if (this.ItemAi != null)
			{
				this.SetItemEnabled(this.ItemAi, sectionActive && !kindOne);
			}
			if (this.ItemAj != null)
			{
				this.SetItemEnabled(this.ItemAj, sectionActive && !kindOne);
			}
			if (this.ItemAk != null)
			{
				this.SetItemEnabled(this.ItemAk, sectionActive);
			}
			if (this.ItemAl != null)
			{
				this.SetItemEnabled(this.ItemAl, kindOne | kindTwo);
			}
			if (this.ItemAm != null)
			{
				this.SetItemEnabled(this.ItemAm, kindOne | kindTwo);
			}
			if (this.ItemAn != null)
			{
				this.SetItemEnabled(this.ItemAn, kindOne);
			}
			if (this.ItemAo != null)
			{
				this.SetItemEnabled(this.ItemAo, kindTwo);
			}
			if (this.ItemAp != null)
			{
				this.SetItemEnabled(this.ItemAp, kindTwo);
			}
			if (this.ItemAq != null)
			{
				this.SetItemEnabled(this.ItemAq, kindTwo);
			}
			if (this.ItemAr != null)
			{
				this.SetItemEnabled(this.ItemAr, kindTwo);
			}
			if (this.ItemAs != null)
			{
				this.SetItemEnabled(this.ItemAs, sectionActive && !modeOne);
			}
			if (this.ItemAt != null)
			{
				this.SetItemEnabled(this.ItemAt, sectionActive && !modeOne);
			}
			if (this.ItemAu != null)
			{
				this.SetItemEnabled(this.ItemAu, sectionActive && !modeOne);
			}
			if (this.ItemAv != null)
			{
				this.SetItemEnabled(this.ItemAv, sectionActive && !kindOne);
			}
			if (this.ItemAw != null)
			{
				this.SetItemEnabled(this.ItemAw, sectionActive && !kindOne);
			}
			if (this.ItemAx != null)
			{
				this.SetItemEnabled(this.ItemAx, sectionActive && !kindOne);
			}
			if (this.ItemAy != null)
			{
				this.SetItemEnabled(this.ItemAy, sectionActive);
			}
			if (this.ItemAz != null)
			{
				this.SetItemEnabled(this.ItemAz, sectionActive);
			}
			if (this.ItemBa != null)
			{
				this.SetItemEnabled(this.ItemBa, sectionActive && !modeOne);
			}
			if (this.ItemBb != null)
			{
				this.SetItemEnabled(this.ItemBb, sectionActive && !kindOne);
			}
			if (this.ItemBc != null)
			{
				this.SetItemEnabled(this.ItemBc, sectionActive);
			}
			if (this.ItemBd != null)
			{
				this.SetItemEnabled(this.ItemBd, sectionActive);
			}
			if (this.ItemBe != null)
			{
				this.SetItemEnabled(this.ItemBe, sectionActive);
			}
			if (this.ItemBi != null)
			{
				this.SetItemEnabled(this.ItemBi, toggleChecked);
			}
			if (this.ItemBj != null)
			{
				this.SetItemEnabled(this.ItemBj, toggleChecked);
			}
			if (this.ItemBh != null)
			{
				this.SetItemEnabled(this.ItemBh, toggleChecked);
			}
			if (this.ItemBk != null)
			{
				this.SetItemEnabled(this.ItemBk, viewEnabled && !soloChecked);
			}
			if (this.ItemBl != null)
			{
				this.SetItemEnabled(this.ItemBl, viewEnabled);
			}
			if (this.ItemBm != null)
			{
				this.SetItemEnabled(this.ItemBm, viewEnabled && !soloChecked);
			}
			if (this.ItemBn != null)
			{
				// The non-short-circuit & gives the same result here as &&, because both operands
				// are plain bools.
				this.SetItemEnabled(this.ItemBn, viewEnabled & soloChecked);
			}
			if (this.ItemBo != null)
			{
				this.SetItemEnabled(this.ItemBo, viewEnabled);
			}
			if (this.ItemBp != null)
			{
				this.SetItemEnabled(this.ItemBp, viewEnabled);
			}
			if (this.ItemBq != null)
			{
				this.SetItemEnabled(this.ItemBq, viewEnabled);
			}
			if (this.ItemBr != null)
			{
				this.SetItemEnabled(this.ItemBr, viewEnabled);
			}
			if (this.ItemBs != null)
			{
				this.SetItemEnabled(this.ItemBs, toggleChecked);
			}
			// Called with null when scrolling was not captured, in which case RequestScroll
			// returns without doing anything.
			this.RequestScroll(requestedScrollY);
		}

		/// <summary>
		/// Returns null while suspended or updating, while ResizeIndex is positive, or when the
		/// scroll host is missing or disposed.
		/// </summary>
		private int? GetRequestedScrollY()
		{
			if (this.isSuspended || this.isUpdating || this.ResizeIndex > 0 || this.scrollHost == null || ((Control)this.scrollHost).IsDisposed)
			{
				return null;
			}
			// AutoScrollPosition.Y is zero or negative once scrolled, so negating it gives the
			// offset. For example, -120 becomes 120, and Math.Max keeps the result at 0 or more.
			return Math.Max(0, -((ScrollableControl)this.scrollHost).AutoScrollPosition.Y);
		}

		private void RequestScroll(int? requestedScrollY)
		{
			EditorPanel.ScrollRequest request = new EditorPanel.ScrollRequest();
			request.ScrollOwner = this;
			request.requestedScrollY = requestedScrollY;
			// The request object is built before this check, but nothing is scheduled when there
			// is no offset or no usable host.
			if (!request.requestedScrollY.HasValue || this.scrollHost == null || ((Control)this.scrollHost).IsDisposed)
			{
				return;
			}
			// Each scheduled request stores a freshly incremented DragIndex, so later requests
			// carry higher numbers than earlier ones.
			request.restoreVersion = ++this.DragIndex;
			((DataBindingSource)this.scrollHost).SetScrollY(request.requestedScrollY.Value);
			// BeginInvoke needs a window handle, so before the handle exists only the immediate
			// SetScrollY happens.
			if (!this.IsHandleCreated)
			{
				return;
			}
			this.BeginInvoke(new MethodInvoker(request.RestoreScrollPosition));
		}

		private void OnRefreshRequested(object sender, EventArgs e)
		{
			// The timer is stopped before the commit, so a restart that is already pending does
			// not also fire after this refresh.
			StopTimer(this.ItemBy);
			this.CommitLayout(this.IsLayoutValid);
		}
	}
}

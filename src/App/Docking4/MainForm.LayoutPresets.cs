/*
 * Arranges the most recent document contents into preset split layouts on the dock panel, and
 * keeps the related menu items and toolbar images in step. Each Apply*Layout method reads a fixed
 * number of recent contents, stops early if there are too few, and otherwise docks them pane by
 * pane. It then arranges and activates them and always finishes through a batch object's
 * apply/revert pair. SetLayoutVisible stores the preview-lock flag and, the first time both
 * controls exist, loads all item images once. The remaining handlers forward to layout methods or
 * open a modal form and dispose it afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
	public partial class MainForm : Form, Hosting.IDockHost
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplySplitLayout(object sender, EventArgs e)
		{
			// The batch carries the owner and the content list, and its ApplyBatch/RevertBatch
			// delegates are handed to ExecuteGuarded in the finally block, so they run whether
			// docking succeeds or throws.
			DocumentBatchSeven batch = new DocumentBatchSeven();
			batch.Owner = this;
			batch.list = GetRecentContents(3);
			// Precondition: at least three recent contents. With fewer, the method returns before
			// any pane, flag or redraw state is touched.
			if (CountItems(batch.list) < 3)
			{
				return;
			}
			// Panes are notified and the layout flag is set before redraw is toggled and docking
			// starts.
			NotifyItems(DockPanes);
			SetLayoutVisible(true);
			int count = CountItems(batch.list);
			ToggleRedraw();
			try
			{
				// Item 0 becomes the document; items 1 and 2 are split off in turn. Worked
				// example: 0.6667 of the area goes to the first split and then half of that to the
				// second, which yields three equal thirds when the ratio is the new pane's share.
				for (int index = 0; index < count; index++)
				{
					ImageDockContent content = batch.list[index];
					if (index == 0)
					{
						ShowInDockPanel(content, dockPanel, DockState.Document);
					}
					else if (index == 1)
					{
						// Docked against the pane that now holds item 0, so the split happens
						// below the first document.
						ShowBesidePane(content, GetContentPane(batch.list[0]), DockAlignment.Bottom, 0.6666666666666666);
					}
					else if (index == 2)
					{
						// Splits the pane created for item 1 rather than the first pane, which
						// keeps the three rows stacked in order.
						ShowBesidePane(content, GetContentPane(batch.list[1]), DockAlignment.Bottom, 0.5);
					}
					else
					{
						// Any item past index 2 is added as a tab in the first item's pane instead
						// of creating another split.
						ShowDockContentInPane(content, GetContentPane(batch.list[0]), null);
					}
				}
				// Order matters: contents are arranged around the first item and all are
				// activated, then the last item (index count - 1) is activated so it ends up
				// focused.
				ShowContentsAround(batch.list, batch.list[0]);
				ActivateContents(batch.list);
				ActivateContent(batch.list[count - 1]);
				ResolveContents(batch.list);
			}
			finally
			{
				ExecuteGuarded(batch.ApplyBatch, batch.RevertBatch);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyStackLayout(object sender, EventArgs e)
		{
			// Same steps as ApplySplitLayout, but with Right alignment, so the three contents form
			// columns instead of rows.
			DocumentBatchEight batch = new DocumentBatchEight();
			batch.Owner = this;
			batch.list = GetRecentContents(3);
			if (CountItems(batch.list) < 3)
			{
				return;
			}
			NotifyItems(DockPanes);
			SetLayoutVisible(true);
			int count = CountItems(batch.list);
			ToggleRedraw();
			try
			{
				for (int index = 0; index < count; index++)
				{
					ImageDockContent content = batch.list[index];
					if (index == 0)
					{
						ShowInDockPanel(content, dockPanel, DockState.Document);
					}
					else if (index == 1)
					{
						ShowBesidePane(content, GetContentPane(batch.list[0]), DockAlignment.Right, 0.6666666666666666);
					}
					else if (index == 2)
					{
						ShowBesidePane(content, GetContentPane(batch.list[1]), DockAlignment.Right, 0.5);
					}
					else
					{
						ShowDockContentInPane(content, GetContentPane(batch.list[0]), null);
					}
				}
				ShowContentsAround(batch.list, batch.list[0]);
				ActivateContents(batch.list);
				ActivateContent(batch.list[count - 1]);
				ResolveContents(batch.list);
			}
			finally
			{
				ExecuteGuarded(batch.ApplyBatch, batch.RevertBatch);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyFullLayout(object sender, EventArgs e)
		{
			DocumentBatchNine batch = new DocumentBatchNine();
			batch.Owner = this;
			// Needs six contents; with fewer, nothing changes.
			batch.list = GetRecentContents(6);
			if (CountItems(batch.list) < 6)
			{
				return;
			}
			NotifyItems(DockPanes);
			SetLayoutVisible(true);
			int count = CountItems(batch.list);
			ToggleRedraw();
			try
			{
				for (int index = 0; index < count; index++)
				{
					ImageDockContent content = batch.list[index];
					if (index == 0)
					{
						ShowInDockPanel(content, dockPanel, DockState.Document);
					}
					else if (index == 1)
					{
						// Items 1 and 2 build three columns as in ApplyStackLayout.
						ShowBesidePane(content, GetContentPane(batch.list[0]), DockAlignment.Right, 0.6666666666666666);
					}
					else if (index == 2)
					{
						ShowBesidePane(content, GetContentPane(batch.list[1]), DockAlignment.Right, 0.5);
					}
					else if (index == 3)
					{
						// Items 3, 4 and 5 each take the lower half of columns 0, 1 and 2, which
						// gives a grid of two rows by three columns.
						ShowBesidePane(content, GetContentPane(batch.list[0]), DockAlignment.Bottom, 0.5);
					}
					else if (index == 4)
					{
						ShowBesidePane(content, GetContentPane(batch.list[1]), DockAlignment.Bottom, 0.5);
					}
					else if (index == 5)
					{
						ShowBesidePane(content, GetContentPane(batch.list[2]), DockAlignment.Bottom, 0.5);
					}
					else
					{
						// Items beyond index 5 are tabbed into the first item's pane.
						ShowDockContentInPane(content, GetContentPane(batch.list[0]), null);
					}
				}
				ShowContentsAround(batch.list, batch.list[0]);
				ActivateContents(batch.list);
				ActivateContent(batch.list[count - 1]);
				ResolveContents(batch.list);
			}
			finally
			{
				ExecuteGuarded(batch.ApplyBatch, batch.RevertBatch);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateMenuChecks(object sender, EventArgs e)
		{
			// A negative count is treated as unknown, and every item keeps its current enabled
			// state.
			int count = CountDocuments2();
			if (count < 0)
			{
				return;
			}
			// Items are enabled by minimum document counts of 1, 2, 3, 4 and 6. The thresholds 3
			// and 6 match the minimums that the split/stack and full layouts check before doing
			// anything.
			SetItemEnabled(cachedSlot93, count >= 1);
			SetItemEnabled(cachedSlot113, count >= 2);
			SetItemEnabled(cachedSlot90, count >= 2);
			SetItemEnabled(cachedSlot114, count >= 3);
			SetItemEnabled(cachedSlot91, count >= 3);
			SetItemEnabled(blockLabel, count >= 3);
			SetItemEnabled(cachedSlot92, count >= 4);
			SetItemEnabled(cachedSlot116, count >= 6);
			SetItemEnabled(cachedSlot111, count >= 1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ToggleVisibility(object sender, EventArgs e)
		{
			// The new state is the opposite of the menu item's current check mark, not of
			// IsPreviewLocked.
			SetLayoutVisible(!IsItemChecked(cachedSlot119));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetLayoutVisible(bool visible)
		{
			// If either control is absent, only the flag is stored; no images or check marks are
			// updated.
			if (cachedSlot119 == null || activeContentFactory == null)
			{
				IsPreviewLocked = visible;
				return;
			}
			// Runs the one-time image load before the check mark and the toggle image are set.
			RefreshLayoutControls();
			SetItemChecked(cachedSlot119, visible);
			IsPreviewLocked = visible;
			// The toggle image follows the new state: one resource when visible, the other when
			// not.
			SetItemImage(activeContentFactory, visible ? GetResourceObjectTwo() : GetResourceObjectOne());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshLayoutControls()
		{
			// The flag is set before any work, so later or nested calls return at once and images
			// are loaded only once.
			if (isLayoutBuilt)
			{
				return;
			}
			isLayoutBuilt = true;
			// Each control is checked on its own, so a missing one is skipped without blocking the
			// rest.
			if (cachedSlot133 != null)
			{
				SetItemImage(cachedSlot133, GetImageResourceNine());
			}
			if (cachedSlot146 != null)
			{
				SetItemImage(cachedSlot146, GetImageResourceTwo());
			}
			if (cachedSlot147 != null)
			{
				SetItemImage(cachedSlot147, GetResourceObjectThree());
			}
			if (cachedSlot148 != null)
			{
				SetItemImage(cachedSlot148, GetResourceObjectFour());
			}
			if (cachedSlot149 != null)
			{
				SetItemImage(cachedSlot149, GetResourceObjectFive());
			}
			if (cachedSlot151 != null)
			{
				SetItemImage(cachedSlot151, GetResourceObjectSix());
			}
			if (autoHidePane2 != null)
			{
				SetItemImage(autoHidePane2, GetResourceObjectSeven());
			}
			if (cachedSlot153 != null)
			{
				SetItemImage(cachedSlot153, GetResourceObjectEight());
			}
			if (cachedSlot152 != null)
			{
				SetItemImage(cachedSlot152, GetResourceObjectNine());
			}
			if (cachedSlot134 != null)
			{
				SetItemImage(cachedSlot134, GetImageResourceEight());
			}
			if (cachedSlot135 != null)
			{
				SetItemImage(cachedSlot135, GetImageResourceSeven());
			}
			if (cachedSlot136 != null)
			{
				SetItemImage(cachedSlot136, GetImageResourceSix());
			}
			if (bottomPanel != null)
			{
				SetItemImage(bottomPanel, GetImageResourceFive());
			}
			if (cachedSlot161 != null)
			{
				SetItemImage(cachedSlot161, GetImageResourceFour());
			}
			if (cachedSlot138 != null)
			{
				SetItemImage(cachedSlot138, GetImageResourceThree());
			}
			if (cachedSlot160 != null)
			{
				SetItemImage(cachedSlot160, GetImageResourceTwo());
			}
			if (bottomLabel != null)
			{
				SetItemImage(bottomLabel, GetImageResourceOne());
			}
			if (activeContentFactory != null)
			{
				// Uses the stored IsPreviewLocked value, so the image matches whatever state was
				// set before the first load.
				SetItemImage(activeContentFactory, IsPreviewLocked ? GetResourceObjectTwo() : GetResourceObjectOne());
			}
			// Texts are loaded after the images, inside the same one-time block.
			LoadRibbonTexts();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveLayoutClick(object sender, EventArgs e)
		{
			UpdateDockLayout();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleStateChanged(object sender, EventArgs e)
		{
			ToggleFullScreen(sender, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleContentClosed(object sender, EventArgs e)
		{
			ResetLayout(sender, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyNoneLayout(object sender, EventArgs e)
		{
			// Passes null for both arguments; the layout methods shown never read sender or e.
			ApplyRearrangeLayout(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyStackLayoutHandler(object sender, EventArgs e)
		{
			ApplyStackLayout(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleDocumentChanged(object sender, EventArgs e)
		{
			ApplyGridLayout(sender, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTypeChanged(object sender, EventArgs e)
		{
			// The sender's runtime type is passed as the sender argument, which ApplyFullLayout
			// does not read.
			ApplyFullLayout(sender.GetType(), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleSelectionChanged(object sender, EventArgs e)
		{
			ArrangeContents(sender, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ToggleVisibilityHandler(object sender, EventArgs e)
		{
			ToggleVisibility(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveLayoutToXml(object sender, EventArgs e)
		{
			// The form is shown modally, and the finally block disposes it even if showing the
			// dialog throws.
			global::App.Ui.MainForm form = new global::App.Ui.MainForm();
			try
			{
				ShowDialogCore(form);
			}
			finally
			{
				if (form != null)
				{
					DisposeObject(form);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveLayoutToBinary(object sender, EventArgs e)
		{
			LicensingUi.LicenseForm form = new LicensingUi.LicenseForm();
			try
			{
				ShowDialogCore(form);
			}
			finally
			{
				if (form != null)
				{
					DisposeObject(form);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveLayoutToRegistry(object sender, EventArgs e)
		{
			SystemInfo.SystemInfoForm form = new SystemInfo.SystemInfoForm();
			try
			{
				ShowDialogCore(form);
			}
			finally
			{
				if (form != null)
				{
					DisposeObject(form);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleDetailChanged(object sender, EventArgs e)
		{
			ApplyFullLayout(sender.GetType(), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResetLayoutHandler(object sender, EventArgs e)
		{
			ApplyRearrangeLayout(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTabChanged(object sender, EventArgs e)
		{
			StackContents(sender, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyStackLayoutOnShow(object sender, EventArgs e)
		{
			ApplyStackLayout(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyMainLayout(object sender, EventArgs e)
		{
			ApplySplitLayout(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTypeFormat(object sender, EventArgs e)
		{
			ApplyReorderLayout(sender.GetType(), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleDocumentActivated(object sender, EventArgs e)
		{
			ApplyGridLayout(sender, e);
		}
	}
}

/*
 * Handles pane toggling for the main docking form. Each Update…Pane method stores its flag on the
 * WindowSettings binder and keeps a menu check mark in step. It then either activates or docks a
 * lazily created panel, or hides the existing one, and most of them end with ClearState. The
 * layout helpers suspend the dock panel, redraw it and re-invalidate it. The marshalling helpers
 * turn structures into raw bytes and back so that two values can be compared by their memory
 * image.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Docking2;
using App.Docking3;
using Docking.Views;
using Hosting;
using ImageViewer3;
using Settings;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
	public partial class MainForm : Form, IDockHost
	{
		/// <summary>
		/// Copies a structure's unmanaged image into a new array through a temporary HGlobal
		/// buffer. For example, a struct of two int fields with default sequential layout gives 8
		/// bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] ReadBytes(object value)
		{
			int size = Marshal.SizeOf(value);
			byte[] bytes = new byte[size];
			IntPtr buffer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(value, buffer, false);
			Marshal.Copy(buffer, bytes, 0, size);
			Marshal.FreeHGlobal(buffer);
			return bytes;
		}

		/// <summary>
		/// Rebuilds an object of the given type from the first Marshal.SizeOf(type) bytes of data.
		/// For an 8-byte type, a 6-byte array returns null, while a 10-byte array uses bytes 0–7
		/// and ignores the rest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public object DeserializeObject(byte[] data, Type type)
		{
			int size = Marshal.SizeOf(type);
			IntPtr buffer = IntPtr.Zero;
			object result = null;
			if (size > data.Length)
			{
				return null;
			}
			buffer = Marshal.AllocHGlobal(size);
			Marshal.Copy(data, 0, buffer, size);
			result = Marshal.PtrToStructure(buffer, type);
			Marshal.FreeHGlobal(buffer);
			return result;
		}

		/// <summary>
		/// Compares the marshalled images of both values byte by byte and stops at the first
		/// difference. The loop runs over the length of the first image.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AreSameContent(object first, object second)
		{
			byte[] firstBytes = ReadBytes(first);
			byte[] secondBytes = ReadBytes(second);
			int length = firstBytes.Length;
			for (int index = 0; index < length; index++)
			{
				if (firstBytes[index] != secondBytes[index])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only an image document allows the active-view pane. If any other content is active, the
		/// setting is forced to false whatever was requested.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateActiveContent(bool visible)
		{
			DockContent content = (DockContent)GetActiveContent(dockPanel);
			ImageDockContent imageContent = content as ImageDockContent;
			if (imageContent == null)
			{
				((WindowSettings)Binder).ShowActiveView = false;
				return;
			}
			((WindowSettings)Binder).ShowActiveView = visible;
			if (visible)
			{
				// Showing docks the lazily ensured grid view on the left. Hiding acts on
				// CurrentItem, and only when it still exists and is not disposed.
				ShowContent(EnsureGridView(), dockPanel, DockState.DockLeft);
				return;
			}
			if (CurrentItem != null && !IsControlDisposed(CurrentItem))
			{
				HideContent(CurrentItem);
			}
		}

		/// <summary>
		/// Keeps ShowBorder, the auto-hide menu check and the histogram panel in step.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateLeftPane(bool visible)
		{
			((WindowSettings)Binder).ShowBorder = visible;
			if (autoHideToggle != null)
			{
				SetMenuItemChecked(autoHideToggle, visible);
			}
			if (visible)
			{
				HistogramPanel panel = EnsurePrimaryView();
				// A panel with a known dock state has been placed before, so it is only
				// re-activated. A new panel is docked next to the existing pane instead.
				if (GetDockState(panel) != DockState.Unknown)
				{
					ActivateContent(panel);
				}
				else
				{
					DockToRightPane(panel);
				}
			}
			else
			{
				if (pendingContent != null && !IsControlDisposed(pendingContent))
				{
					HideContent(pendingContent);
				}
				// The panel is hidden before the primary view is released.
				ReleasePrimaryView();
			}
			ClearState();
		}

		/// <summary>
		/// Creates the document panel on first use or after disposal, and wires its dock-state and
		/// settings events once per instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateDocumentPane(bool visible)
		{
			AttachHostEvents();
			((WindowSettings)Binder).ShowStatus = visible;
			if (ActiveContent == null || IsControlDisposed(ActiveContent))
			{
				ActiveContent = new DocumentPanel(this);
				SetContentText(ActiveContent, LoadString(145752));
				AddDockStateChangedHandler(ActiveContent, new EventHandler(OnDockStateChanged));
				AddSettingsChangedHandler(ActiveContent, new EventHandler(OnSettingsChanged));
			}
			if (VisibilityHost != null)
			{
				SetMenuItemChecked(VisibilityHost, visible);
			}
			if (SizeHost != null)
			{
				SetItemChecked(SizeHost, visible);
			}
			if (visible)
			{
				// The visibility is captured before showing, so host content is attached only when
				// the panel goes from hidden to shown.
				bool wasVisible = IsContentVisible(ActiveContent);
				if (GetDockState(ActiveContent) != DockState.Unknown)
				{
					ActivateContent(ActiveContent);
				}
				else
				{
					ShowContent(ActiveContent, dockPanel, DockState.DockRight);
				}
				if (!wasVisible)
				{
					AttachHostContent(ActiveContent, GetActiveContent(dockPanel) as ImageDockContent);
				}
			}
			else
			{
				HideContent(ActiveContent);
				RefreshLayout();
			}
			ClearState();
		}

		/// <summary>
		/// isRedrawNeeded acts as a re-entrancy guard, so a refresh already in progress makes later
		/// calls return at once. On the posted path, this method leaves the flag set. On the
		/// synchronous path, finally clears it even if the refresh throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshLayout()
		{
			LayoutRefreshState state = new LayoutRefreshState();
			state.Owner = this;
			if (dockPanel == null || IsControlDisposed(dockPanel))
			{
				return;
			}
			if (isRedrawNeeded)
			{
				return;
			}
			isRedrawNeeded = true;
			state.refresh = new Action(state.RefreshView);
			if (NeedsInvoke(this) && !IsShuttingDown(this))
			{
				PostAction(this, new Action(state.RunRefreshLoop));
				return;
			}
			try
			{
				RunAction(state.refresh);
			}
			finally
			{
				isRedrawNeeded = false;
			}
		}

		/// <summary>
		/// Layout is suspended while the active image content is hidden and the window is redrawn,
		/// then resumed once with a layout pass. After that the form itself is invalidated.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateDockingLayout()
		{
			if (dockPanel == null || IsControlDisposed(dockPanel))
			{
				return;
			}
			SuspendControlLayout(dockPanel);
			ImageDockContent content = GetActiveContent(dockPanel) as ImageDockContent;
			if (content != null && !IsControlDisposed(content))
			{
				content.HideWithEffect(false);
			}
			RedrawDockWindow();
			ResumeControlLayout(dockPanel, true);
			InvalidateControl(this, false);
		}

		/// <summary>
		/// Skipped until the dock panel has a native handle. The flag value is passed to the native
		/// RedrawWindow call unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RedrawDockWindow()
		{
			if (dockPanel == null || IsControlDisposed(dockPanel))
			{
				return;
			}
			if (HasHandle(dockPanel))
			{
				RedrawWindow(GetHandle(dockPanel), IntPtr.Zero, IntPtr.Zero, 1441u);
			}
		}

		/// <summary>
		/// Returns true as soon as any live DockContent is in a state that IsAutoHideState accepts.
		/// Non-DockContent entries and disposed entries are skipped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ContainsMatchingContent()
		{
			if (dockPanel == null || IsControlDisposed(dockPanel))
			{
				return false;
			}
			foreach (IDockContent item in GetContents(dockPanel))
			{
				DockContent content = item as DockContent;
				if (content == null || IsControlDisposed(content))
				{
					continue;
				}
				if (IsAutoHideState(GetDockState(content)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true only for the four edge auto-hide states. Hidden, Unknown, Float and docked
		/// states all give false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsHiddenState(DockState state)
		{
			return state == DockState.DockLeftAutoHide
				|| state == DockState.DockRightAutoHide
				|| state == DockState.DockTopAutoHide
				|| state == DockState.DockBottomAutoHide;
		}

		/// <summary>
		/// Returns true when the content is alive and has been placed somewhere other than Hidden
		/// or Unknown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsPanelState(object content)
		{
			if (content == null || IsControlDisposed(content))
			{
				return false;
			}
			if (GetDockState(content) == DockState.Hidden)
			{
				return false;
			}
			return GetDockState(content) != DockState.Unknown;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HasRightPane()
		{
			return IsPaneShown(activeContent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HasLeftPane()
		{
			return IsPaneShown(pendingContent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HasDocumentPane()
		{
			return IsPaneShown(ActiveContent);
		}

		/// <summary>
		/// When pendingContent is shown and has a pane, the content splits that pane and takes the
		/// top 25%. Otherwise it docks on the left edge.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DockToLeftPane(PreviewDockContent content)
		{
			if (content == null)
			{
				return;
			}
			if (HasLeftPane() && GetContentPane(pendingContent) != null)
			{
				ShowBesidePane(content, GetContentPane(pendingContent), DockAlignment.Top, 0.25);
				return;
			}
			ShowContent(content, dockPanel, DockState.DockLeft);
		}

		/// <summary>
		/// When activeContent is shown and has a pane, the panel goes below it with a 0.75
		/// proportion. The fallback is also the left edge.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DockToRightPane(HistogramPanel panel)
		{
			if (panel == null)
			{
				return;
			}
			if (HasRightPane() && GetContentPane(activeContent) != null)
			{
				ShowBesidePane(panel, GetContentPane(activeContent), DockAlignment.Bottom, 0.75);
				return;
			}
			ShowContent(panel, dockPanel, DockState.DockLeft);
		}

		/// <summary>
		/// Keeps ShowGrid, the toolbar menu check and the preview content in step. The preview is
		/// refreshed on every show, whether it was activated or newly docked.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateRightPane(bool visible)
		{
			((WindowSettings)Binder).ShowGrid = visible;
			if (ToolbarHost != null)
			{
				SetMenuItemChecked(ToolbarHost, visible);
			}
			if (visible)
			{
				PreviewDockContent preview = EnsureSecondaryView();
				if (GetDockState(preview) != DockState.Unknown)
				{
					ActivateContent(preview);
				}
				else
				{
					DockToLeftPane(preview);
				}
				RefreshPreview(preview);
			}
			else if (activeContent != null && !IsControlDisposed(activeContent))
			{
				HideContent(activeContent);
			}
			ClearState();
		}

		/// <summary>
		/// Mirrors UpdateActiveContent for IsLocked. When no image document is active, the setting
		/// is cleared and the menu check is left untouched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateTopPane(bool visible)
		{
			DockContent content = (DockContent)GetActiveContent(dockPanel);
			ImageDockContent imageContent = content as ImageDockContent;
			if (imageContent == null)
			{
				((WindowSettings)Binder).IsLocked = false;
				return;
			}
			((WindowSettings)Binder).IsLocked = visible;
			SetMenuItemChecked(cachedSlot49, visible);
			if (visible)
			{
				ShowContent(EnsureTextEditor(), dockPanel, DockState.DockRight);
				return;
			}
			if (activeDocument != null && !IsControlDisposed(activeDocument))
			{
				HideContent(activeDocument);
			}
		}

		/// <summary>
		/// Walks backward and re-reads the content list on each pass. This keeps the lower indices
		/// valid if hiding an item takes it out of the list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void HideInactiveContents()
		{
			for (int index = GetContents(dockPanel).Count - 1; index >= 0; index--)
			{
				ImageDockContent content = GetContents(dockPanel)[index] as ImageDockContent;
				if (content != null && ShouldHide(content))
				{
					HideImageContent(content);
				}
			}
		}

		/// <summary>
		/// Layout-change event handler that re-applies HideInactiveContents.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void HandleLayoutChanged(object sender, EventArgs e)
		{
			HideInactiveContents();
		}
	}
}

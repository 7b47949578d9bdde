/*
 * Keeps the editor panel's collapsible sections in step with the current dock document. It packs
 * which of seven sections are expanded into a bit mask stored on the document and restores that
 * mask later. It also shows or hides sections, reorders them in the scroll host, and loads the
 * document's metrics into the measure controls. Bulk expand and collapse run through
 * ForEachSection, which sets IsMenuOpen while sections change so that OnPanelResize does not write
 * a half-applied mask, and then writes the mask once at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using App.Sidebar;
using Contracts;
using Imaging9;

namespace App.Editing
{
	public partial class EditorPanel : UserControl, ILayoutHost
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplyLayout(ImageDockContent document)
		{
			HandleEvent(document);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPanelResize(object sender, EventArgs args)
		{
			// Layout runs on every resize, but the mask is not saved while isUpdating or
			// IsMenuOpen is set, so resizes caused by bulk changes or CommitFlags cannot overwrite
			// the stored state mid-change.
			LayoutSections();
			if (isUpdating || IsMenuOpen)
			{
				return;
			}
			// A null currentItem makes RefreshLayout return early.
			RefreshLayout((ImageDockContent)currentItem);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSelectionChanged(object sender, EventArgs args)
		{
			// Senders that are not CollapsibleSectionView are ignored.
			var section = sender as CollapsibleSectionView;
			if (section != null)
			{
				SelectSolo(section);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ExpandAll()
		{
			SetExpanded(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CollapseAll()
		{
			SetExpanded(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SelectSolo(CollapsibleSectionView section)
		{
			// Each section's expanded state becomes whatever filter.IsSoloSection returns for that
			// section.
			var filter = new SoloSectionFilter();
			filter.soloSection = section;
			ForEachSection(filter.IsSoloSection);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetExpanded(bool expanded)
		{
			// Each section's expanded state becomes whatever state.IsSectionExpanded returns for
			// that section.
			var state = new ExpandState();
			state.expanded = expanded;
			ForEachSection(state.IsSectionExpanded);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ForEachSection(Func<CollapsibleSectionView, bool> predicate)
		{
			// A null predicate returns before any state changes, so no mask is written.
			if (predicate == null)
			{
				return;
			}
			// The value returned here is handed back to EndUpdate in the finally block, so the
			// update state is restored even if the loop throws.
			var wasUpdating = TryEndUpdate();
			IsMenuOpen = true;
			try
			{
				foreach (var section in EnumerateSections())
				{
					if (section != null)
					{
						// ApplyFlag only calls the setter when the state differs, so unchanged
						// sections cause no extra work.
						ApplyFlag(section, predicate(section));
					}
				}
			}
			finally
			{
				// Cleared in finally so a throwing predicate cannot leave resize handling
				// suppressed.
				IsMenuOpen = false;
				EndUpdate(wasUpdating, null);
			}
			// The mask is written once, after all sections have changed. It is skipped if the loop
			// threw.
			RefreshLayout((ImageDockContent)currentItem);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IEnumerable<CollapsibleSectionView> EnumerateSections()
		{
			return new ItemIterator(-2)
			{
				Owner = this
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshLayout(ImageDockContent document)
		{
			if (document == null || IsControlDisposed(document))
			{
				return;
			}
			// Bit layout: Root 1, Folder 2, File 4, Image 8, Text 16, Number 32, Default 64. With
			// only Root and Image expanded, the mask is 1|8 = 9. A missing node counts as
			// collapsed. CommitFlags reads the same layout.
			var flags = 0;
			if (RootNode != null && GetExpanded(RootNode))
			{
				flags |= 1;
			}
			if (FolderNode != null && GetExpanded(FolderNode))
			{
				flags |= 2;
			}
			if (FileNode != null && GetExpanded(FileNode))
			{
				flags |= 4;
			}
			if (ImageNode != null && GetExpanded(ImageNode))
			{
				flags |= 8;
			}
			if (TextNode != null && GetExpanded(TextNode))
			{
				flags |= 16;
			}
			if (NumberNode != null && GetExpanded(NumberNode))
			{
				flags |= 32;
			}
			if (DefaultNode != null && GetExpanded(DefaultNode))
			{
				flags |= 64;
			}
			SetUazIndex(document, flags);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateBounds(ImageDockContent document)
		{
			if (document == null || IsControlDisposed(document))
			{
				return;
			}
			if (scrollHost == null || IsControlDisposed(scrollHost))
			{
				return;
			}
			// The scroll Y is negated and floored at 0. A Y of -120 stores 120, and a Y of 0 or
			// above stores 0.
			SetUaxIndex(document, MaxOf(0, -GetScrollOffset(scrollHost).Y));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommitFlags(ImageDockContent document)
		{
			// A null or disposed document gives a mask of 0, so every flag below is set false.
			var flags = document != null && !IsControlDisposed(document) ? GetCount(document) : 0;
			// Set so that resize events raised while flags are restored do not write the mask
			// back.
			IsMenuOpen = true;
			try
			{
				SetGkaFlag(RootNode, (flags & 1) != 0);
				SetGkaFlag(FolderNode, (flags & 2) != 0);
				SetGkaFlag(FileNode, (flags & 4) != 0);
				SetGkaFlag(ImageNode, (flags & 8) != 0);
				SetGkaFlag(TextNode, (flags & 16) != 0);
				SetGkaFlag(NumberNode, (flags & 32) != 0);
				SetGkaFlag(DefaultNode, (flags & 64) != 0);
			}
			finally
			{
				IsMenuOpen = false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ApplyFlag(object section, bool value)
		{
			if (section == null)
			{
				return;
			}
			if (GetExpanded(section) != value)
			{
				SetNodeExpanded(section, value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateSectionStates(bool showGeneral, bool showFolder, bool showMedia)
		{
			// The Default section shows only when media is shown and CheckSupport returns true.
			var showDefault = showMedia && CheckSupport();
			// Non-short-circuiting | runs every comparison. It must run before SetShown, because
			// afterwards no differences would remain. Root and File both follow showGeneral.
			var changed = VisibilityDiffers(RootNode, showGeneral) | VisibilityDiffers(FolderNode, showFolder) | VisibilityDiffers(FileNode, showGeneral) | VisibilityDiffers(ImageNode, showMedia) | VisibilityDiffers(TextNode, showMedia) | VisibilityDiffers(NumberNode, showMedia) | VisibilityDiffers(DefaultNode, showDefault);
			SetShown(RootNode, showGeneral);
			SetShown(FolderNode, showFolder);
			SetShown(FileNode, showGeneral);
			SetShown(ImageNode, showMedia);
			SetShown(TextNode, showMedia);
			SetShown(NumberNode, showMedia);
			SetShown(DefaultNode, showDefault);
			ApplyDockOrder(showGeneral, showFolder);
			// A relayout happens only if at least one section's visibility actually changed.
			if (changed)
			{
				LayoutSections();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyDockOrder(bool showGeneral, bool showFolder)
		{
			if (scrollHost == null)
			{
				return;
			}
			CollapsibleSectionView[] order;
			// The group matching what is shown goes first and hidden groups go last: general
			// first, else folder first, else media first.
			if (showGeneral)
			{
				order = new[]
				{
					(CollapsibleSectionView)RootNode,
					(CollapsibleSectionView)ImageNode,
					(CollapsibleSectionView)TextNode,
					(CollapsibleSectionView)FileNode,
					(CollapsibleSectionView)NumberNode,
					(CollapsibleSectionView)DefaultNode,
					(CollapsibleSectionView)FolderNode
				};
			}
			else if (showFolder)
			{
				order = new[]
				{
					(CollapsibleSectionView)FolderNode,
					(CollapsibleSectionView)ImageNode,
					(CollapsibleSectionView)TextNode,
					(CollapsibleSectionView)NumberNode,
					(CollapsibleSectionView)DefaultNode,
					(CollapsibleSectionView)RootNode,
					(CollapsibleSectionView)FileNode
				};
			}
			else
			{
				order = new[]
				{
					(CollapsibleSectionView)ImageNode,
					(CollapsibleSectionView)TextNode,
					(CollapsibleSectionView)NumberNode,
					(CollapsibleSectionView)DefaultNode,
					(CollapsibleSectionView)RootNode,
					(CollapsibleSectionView)FolderNode,
					(CollapsibleSectionView)FileNode
				};
			}
			// Layout stays frozen until every index is set. The finally block resumes it without
			// an immediate relayout.
			FreezeLayout(scrollHost);
			try
			{
				for (var index = 0; index < order.Length; index++)
				{
					var section = order[index];
					if (section == null)
					{
						continue;
					}
					// Sections that are not children of the scroll host are skipped rather than
					// inserted.
					if (!ControlsContain(GetChildControls(scrollHost), section))
					{
						continue;
					}
					// A section already at its target index is left alone, which avoids needless
					// reordering.
					if (GetChildIndex2(GetChildControls(scrollHost), section) == index)
					{
						continue;
					}
					SetChildIndex2(GetChildControls(scrollHost), section, index);
				}
				RefreshScroll();
			}
			finally
			{
				ResumeLayout2(scrollHost, false);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryMatchFlag(object target, bool value)
		{
			if (target == null)
			{
				return false;
			}
			// Returns true only when the state actually changed.
			if (GetEnabledState(target) != value)
			{
				SetActivated(target, value);
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetFlagIfPresent(object target, bool value)
		{
			if (target != null)
				SetNodeFlag(target, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyMeasures(ImageDockContent document, bool hasDocument)
		{
			// All seven controls are required. If any is null, nothing is touched.
			if (TitleLabel == null || SubtitleLabel == null || ToolbarItem == null || BufferD == null || ToolbarHost == null || CaptionText == null || LabelText == null)
			{
				return;
			}
			IsVisibleFlag = false;
			SetTagValue(BufferD, null);
			if (hasDocument && document != null)
			{
				var state = document.Metrics;
				// Width comes from state.Width if positive, else from the image's width, else
				// 1280, and is then clamped to 1..65536. For example, a Width of 0 with no image
				// gives 1280.
				SetLevelQ(TitleLabel, ClampDecimal(ToDecimal(state.Width <= 0 ? (GetImage(document) == null ? 1280 : GetImageWidth(GetImage(document))) : state.Width), decimal.One, new decimal(65536)));
				SetLevelS(TitleLabel, ClampDecimal(ToDecimal(state.Height <= 0 ? (GetImage(document) == null ? 720 : GetImageHeight(GetImage(document))) : state.Height), decimal.One, new decimal(65536)));
				// The format is clamped into the SelectionKey index range, which ApplySettings
				// repeats.
				SetItemIndex(SubtitleLabel, ClampInt(state.Format, 0, ((Array)SelectionKey).Length - 1));
				ApplySettings(state);
				SetItemIndex(ToolbarItem, ClampInt(state.MatrixPreset, 0, 2));
				var cells = state.ColorMatrix;
				if (cells == null)
				{
					// When no explicit matrix is stored, the cells are taken from the preset's
					// matrix.
					cells = (int[,])ToGlsObject(state.MatrixPreset);
				}
				SetToolbarState(ToolbarHost, state.ManualMatrix);
				FillCells(cells);
				SetCellsEnabled(state.ManualMatrix);
				// A frame rate of 0 or less falls back to 30. The value is then rounded and
				// clamped to 1..300.
				SetNlValue(LabelText, ClampDecimal(RoundAmount(state.FrameRate <= 0d ? new decimal(30) : ToDecimal(state.FrameRate)), decimal.One, new decimal(300)));
				SetActivated(LabelText, IsActive(document) || state.Mode != 0);
			}
			else
			{
				// With no document, fixed defaults are loaded: 1280x720, item 1, buffer 640 of
				// 1280, preset 0 with cells disabled, and 30.
				SetLevelQ(TitleLabel, new decimal(1280));
				SetLevelS(TitleLabel, new decimal(720));
				SetItemIndex(SubtitleLabel, 1);
				SetIkzFlag(BufferD, true);
				SetIlbAmount(BufferD, new decimal(1280));
				SetNumericValue(BufferD, new decimal(640));
				RefreshDisplay(1);
				SetItemIndex(ToolbarItem, 0);
				SetToolbarState(ToolbarHost, false);
				FillCells((int[,])ToGlsObject(0));
				SetCellsEnabled(false);
				SetNlValue(LabelText, new decimal(30));
				SetActivated(LabelText, false);
			}
			InvokeIbp(FolderNode);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsCompactMode(int mode)
		{
			return mode == 3 || mode == 4 || mode == 10;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsSpecialKind(int kind)
		{
			return kind == 1 || kind == 2 || kind == 8 || kind == 9 || kind == 11;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsAnyMode(int mode)
		{
			return IsGkgFlag(mode) || IsGkhFlag(mode);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplySettings(AnimatedImagePanel.DeviceState state)
		{
			var mode = ClampInt(state.Format, 0, ((Array)SelectionKey).Length - 1);
			var primary = IsGkgFlag(mode);
			var secondary = IsGkhFlag(mode);
			// Count comes from the UV stride for primary modes and the chroma stride for secondary
			// modes, and is 0 otherwise.
			var count = primary ? state.UvRowStride : (secondary ? state.ChromaRowStride : 0);
			var hasMode = primary | secondary;
			// The flag is true only when the Y stride is not positive and there is no mode with a
			// positive count.
			SetIkzFlag(BufferD, state.YRowStride <= 0 && (!hasMode || !(count > 0)));
			var maximum = MaxOf(1, state.YRowStride);
			var value = MaxOf(1, count);
			ImageInfo info;
			string error;
			// A header that parses overrides the stride-based values. Both values are floored at
			// 1.
			if (ImageInfo.TryParseHeader(state, out info, out error))
			{
				maximum = MaxOf(1, GetAgrgCount(info));
				if (primary)
				{
					value = MaxOf(1, GetAgriCount(info));
				}
				else if (secondary)
				{
					value = MaxOf(1, GetAgrkCount(info));
				}
			}
			// Both amounts are clamped to 1..int.MaxValue before being applied.
			SetIlbAmount(BufferD, ClampDecimal(ToDecimal(maximum), decimal.One, new decimal(int.MaxValue)));
			SetNumericValue(BufferD, ClampDecimal(ToDecimal(value), decimal.One, new decimal(int.MaxValue)));
			RefreshDisplay(mode);
		}
	}
}

/*
 * Opens image files into dock documents, restores saved dock panels, and loads decoded images into
 * existing documents, all on the main form. OpenDocument checks the path, lets ProcessImageAt
 * build the document, then shows and selects it. TryOpenDocumentCore instead fills an already
 * selected document from a decode request. It either queues the load or rebuilds the document's
 * images from the toolbar renderer. CreateDockContent maps persisted type names to lazily created
 * panels, each gated by a window setting, and SaveDocument runs a pending layout load guarded by
 * shared boolean flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking;
using App.Docking2;
using App.Docking3;
using App.Docking5;
using Common2;
using Docking.Views;
using ImageFilters2;
using ImageViewer3;
using PropertyGridDocking;
using Settings;
using fu;

namespace App.Docking4
{
	public partial class MainForm : Form, Hosting.IDockHost
	{
		#region Private Methods

		/// <summary>
		/// Returns null in both failure cases. A missing file asks the form to close, and a
		/// negative or empty ProcessImageAt result reports a shutdown with code 2. The theme's
		/// device state is set and its active item cleared before processing, so the new document
		/// starts from that state.
		/// </summary>
		private ImageDockContent OpenDocument(string path, string[] paths, AnimatedImagePanel.DeviceState deviceState)
		{
			TraceLine((string)ConcatTexts(xwr(228410), path));
			if (!FileExists(path))
			{
				TraceLine((string)ConcatTexts(xwr(228436), path));
				RequestClose((string)xwr(228456));
				return null;
			}

			GetDockTheme().Device = deviceState;
			SetActiveItem(GetDockTheme(), null);

			ImageDockContent document = null;
			// With no path list, the one-element array makes index 0 refer to path itself.
			if (ProcessImageAt(ref document, path, paths ?? new string[] { path }, 0) < 0 || document == null)
			{
				TraceLine((string)ConcatTexts(xwr(228484), path));
				ReportShutdown((string)xwr(228518), 2);
				return null;
			}

			TraceLine((string)ConcatTexts(xwr(228552), path));
			// The document is shown first, with AddPage handed over as its callback, and only then
			// selected and given its icon.
			ShowDocumentWithCallback(document, new Action<ImageDockContent>(AddPage));
			ToggleItemSelection(document);
			SetIconFromResource(document, xwr(228596));
			TraceLine((string)ConcatTexts(xwr(228654), path));
			return document;
		}

		/// <summary>
		/// Null or disposed entries are skipped, and only the file-name part of each Text is kept.
		/// For texts dir\a.png and b.jpg, the result is a.png and b.jpg joined by the resource
		/// separator. A null or empty list gives an empty string.
		/// </summary>
		private string GetDocumentNames(List<ImageDockContent> documents)
		{
			if (documents == null || documents.Count == 0)
				return string.Empty;

			List<string> names = new List<string>();
			for (int i = 0; i < documents.Count; i++)
			{
				ImageDockContent document = documents[i];
				if (document != null && !document.IsDisposed)
					names.Add(System.IO.Path.GetFileName(document.Text));
			}
			return string.Join(Resources2.ResourceStrings.agwv(7648), names.ToArray());
		}

		/// <summary>
		/// Level 0 gives 1, levels 1 to 4 and any negative level give 1.5, 5 to 10 give 2, 11 gives
		/// 3, and anything above 11 falls back to 1.5. For example, level 7 yields 2 and level 12
		/// yields 1.5.
		/// </summary>
		private static double ComputeZoomFactor(int level)
		{
			if (level == 0)
				return 1d;
			else if (level < 5)
				return 1.5d;
			else if (level <= 10)
				return 2d;
			else if (level == 11)
				return 3d;
			else
				return 1.5d;
		}

		/// <summary>
		/// Builds a blank placeholder document. The bitmap is filled with the workspace color, and
		/// the Graphics is disposed in finally before the bitmap is handed to the document. The
		/// document is then shown, event-wired, scaled, centered and repainted in that order.
		/// </summary>
		private void RenderThumbnail(int width, int height, string name)
		{
			Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			Graphics graphics = (Graphics)CreateGraphicsFromImage(bitmap);
			try
			{
				ClearGraphics(graphics, GetAppWorkspaceColor());
			}
			finally
			{
				if (graphics != null)
					DisposeObject(graphics);
			}

			ImageDockContent document = new ImageDockContent(bitmap, this, this);
			SetControlText(document, name);
			ShowInDockPanel(document, dockPanel);
			RefreshDocument(document);
			SubscribeDocumentEvents(document);
			document.Scale = 0.1769f;
			CenterImage(document);
			InvalidateDocument(document);
			TraceLine((string)ConcatTexts(xwr(228688), name));
		}

		/// <summary>
		/// Maps a persisted type name to a panel. Five names yield a panel only when their own
		/// WindowSettings flag is set, the filter and animated panel names always yield null, and
		/// any other string yields null as well. The finally block logs the name and the resulting
		/// type, or the fallback text when nothing was created, whether the method returns or
		/// throws.
		/// </summary>
		private DockContent CreateDockContent(string persistString)
		{
			WriteLog(ConcatTexts(xwr(228736), persistString ?? xwr(180264)));
			DockContent content = null;
			try
			{
				if (StringsEqual(persistString, typeof(HistogramPanel).ToString()))
				{
					if (((WindowSettings)Binder).ShowBorder)
						content = EnsurePrimaryView();
					else
						content = null;
				}
				else if (StringsEqual(persistString, typeof(PreviewDockContent).ToString()))
				{
					if (((WindowSettings)Binder).ShowGrid)
						content = EnsureSecondaryView();
					else
						content = null;
				}
				else if (StringsEqual(persistString, typeof(PropertyGridPanel).ToString()))
				{
					if (((WindowSettings)Binder).IsLocked)
						content = EnsureTextEditor();
					else
						content = null;
				}
				else if (StringsEqual(persistString, typeof(DocumentPanel).ToString()))
				{
					if (((WindowSettings)Binder).ShowStatus)
						content = GetOrCreateWatcher();
					else
						content = null;
				}
				else if (StringsEqual(persistString, typeof(ToolDockContent).ToString()))
				{
					if (((WindowSettings)Binder).abab)
						content = EnsureGridView();
					else
						content = null;
				}
				else if (StringsEqual(persistString, typeof(FilterPanel).ToString()))
				{
					content = null;
				}
				else if (StringsEqual(persistString, typeof(AnimatedImagePanel).ToString()))
				{
					content = null;
				}

				return content;
			}
			finally
			{
				WriteLog(ConcatTexts(xwr(228798), persistString ?? xwr(180264), xwr(228856), content == null ? xwr(180264) : TypeToString(content.GetType())));
			}
		}

		/// <summary>
		/// Runs a deferred dock layout load that was requested through isIconVisible.
		/// RefreshContents, AttachHostEvents and ClearState follow the load, so contents refresh
		/// and host events attach only once the layout is in place.
		/// </summary>
		private void SaveDocument()
		{
			// Re-entry guard: proceeds only when a deferred layout load was requested and none is
			// already running; isMenuVisible and isToolbarVisible are both set while it loads.
			if (!isIconVisible || isMenuVisible || isToolbarVisible)
				return;

			// A missing or disposed dock panel, or a target that fails the FileExists check, cancels the
			// pending request instead of leaving it set.
			if (dockPanel == null || IsControlDisposed(dockPanel) || !FileExists(CachedHint))
			{
				isIconVisible = false;
				return;
			}

			isMenuVisible = true;
			isToolbarVisible = true;
			try
			{
				WriteLog(xwr(228868));
				LoadDockLayout(dockPanel, CachedHint, DocumentTag);
				RefreshContents();
				AttachHostEvents();
				ClearState();
				WriteLog(xwr(228946));
			}
			catch (Exception ex)
			{
				// A failed load is logged and clears isAutoSizeSuppressed, and the exception is
				// not rethrown.
				WriteLog(xwr(229020));
				LogException(ex);
				isAutoSizeSuppressed = false;
			}
			finally
			{
				// Whether the load succeeds or fails, the request flag is cleared so the same
				// request is not retried, and isMenuVisible is reset.
				isIconVisible = false;
				isMenuVisible = false;
			}
		}

		/// <summary>
		/// The panel is cached in ActiveContent and recreated only when missing or disposed. Its
		/// title and two handlers are therefore attached once per panel instance, not on every
		/// call.
		/// </summary>
		private DocumentPanel GetOrCreateWatcher()
		{
			if (ActiveContent == null || IsControlDisposed(ActiveContent))
			{
				ActiveContent = new DocumentPanel(this);
				SetContentText(ActiveContent, xwr(145752));
				AddDockStateChangedHandler(ActiveContent, new EventHandler(OnDockStateChanged));
				AddSettingsChangedHandler(ActiveContent, new EventHandler(OnSettingsChanged));
			}
			return (DocumentPanel)ActiveContent;
		}

		private void SubscribeDocumentEvents(ImageDockContent document)
		{
			AddDocumentDocked(document, new EventHandler(OnContentDocked));
			AddDocumentResized(document, new EventHandler(OnContentClosed));
			AddDocumentActivated(document, new ImageDockContent.ChangeHandler(HandlePointer));
			AddDocumentStateChanged(document, new ImageDockContent.ChangeHandler(OnContentDragged));
			AddDocumentClosing(document, new ImageDockContent.ChangeHandler(SetBoundsText));
		}

		private void UnsubscribeDocumentEvents(ImageDockContent document)
		{
			RemoveDocumentDocked(document, new EventHandler(OnContentDocked));
			RemoveDocumentResized(document, new EventHandler(OnContentClosed));
			RemoveDocumentActivated(document, new ImageDockContent.ChangeHandler(HandlePointer));
			RemoveDocumentDropped(document, new ImageDockContent.ChangeHandler(OnContentDragged));
			RemoveDocumentPosition(document, new ImageDockContent.ChangeHandler(SetBoundsText));
		}

		#endregion Private Methods

		/// <summary>
		/// The flag and owner are captured in a FitToScreenContext whose ApplyLayout does the work.
		/// Nothing runs unless EnsureDockState succeeds for DockState2.Unknown, and the work then
		/// runs inside RunWithBusyState.
		/// </summary>
		public void SetFitToScreen(bool fitToScreen = false)
		{
			FitToScreenContext context = new FitToScreenContext();
			context.fitToScreen = fitToScreen;
			context.Owner = this;
			if (!EnsureDockState(this, DockState2.Unknown))
				return;
			RunWithBusyState(new Action(context.ApplyLayout));
		}

		/// <summary>
		/// EndWork and ResumeDockLayout run in finally. An exception from the action therefore
		/// still ends the busy state and resumes layout before it propagates.
		/// </summary>
		private void RunWithBusyState(Action action)
		{
			BeginWork();
			SuspendDockLayout();
			try
			{
				action();
			}
			finally
			{
				EndWork();
				ResumeDockLayout();
			}
		}

		public void ReportTimingStatus()
		{
			// One start timestamp serves every log, so the value logged after DoApplicationEvents
			// is cumulative and includes the time already reported before it.
			long start = GetTimestamp();
			bool pending;
			// Three outcomes are logged with elapsed time; only the pending case runs DoApplicationEvents and logs
			// a second timing after it.
			if (ProcessPageState(out pending))
			{
				WriteLog(FormatWithValue(xwr(229588), (object)ElapsedMilliseconds(start)));
				return;
			}

			if (!pending)
			{
				WriteLog(FormatWithValue(xwr(229214), (object)ElapsedMilliseconds(start)));
				return;
			}

			WriteLog(FormatWithValue(xwr(229334), (object)ElapsedMilliseconds(start)));
			DoApplicationEvents();
			WriteLog(FormatWithValue(xwr(229468), (object)ElapsedMilliseconds(start)));
		}

		/// <summary>
		/// Passes reload as false, which makes TryQueueLoad receive true.
		/// </summary>
		public bool TryOpenDocument(ImageDockContent document, FilterPanel.DecodeRequest request, bool activate, out string error)
		{
			return TryOpenDocumentCore(document, request, activate, false, out error);
		}

		/// <summary>
		/// Checks stop at the first failure, each with its own error text, in this order: no
		/// selected document, no toolbar renderer, an empty label, an extension that differs
		/// case-insensitively from the expected one, then the IsFileLongerThan test. Only
		/// ApplicationException is caught and turned into an error. Other exceptions propagate, and
		/// changes already made to the document stay in place.
		/// </summary>
		public bool TryOpenDocumentCore(ImageDockContent document, FilterPanel.DecodeRequest request, bool activate, bool reload, out string error)
		{
			error = null;
			if (document == null || !IsDocumentSelected(document))
			{
				error = (string)xwr(229696);
				return false;
			}

			if (GetToolbarRenderer() == null)
			{
				error = (string)xwr(229752);
				return false;
			}

			if (IsNullOrEmptyString(GetDocumentLabel(document)))
			{
				error = (string)xwr(229822);
				return false;
			}

			if (!StringsEqual(GetPathExtension(GetDocumentLabel(document)), xwr(117392), StringComparison.OrdinalIgnoreCase))
			{
				error = (string)xwr(229872);
				return false;
			}

			// The label is written into the caller's request before the size check, so the request
			// is changed even when that check fails.
			request.Make = (string)GetDocumentLabel(document);
			if (!IsFileLongerThan(request.Make, request.CropX, request.Model))
			{
				error = (string)ConcatTexts(request.Make, xwr(229952));
				return false;
			}

			bool result;
			try
			{
				FilterPanel.DecodeRequest options = ImageCodec.CopyState(request, true);
				options.Make = (string)GetDocumentLabel(document);
				if (IsNullOrEmptyString(options.Model))
					options.Model = (string)document.ThumbnailSource;
				// A Contrast outside 0 to 2, such as 3 or -1, is reset to 0 on options before
				// options is stored on the document.
				if (options.Contrast < 0 || options.Contrast > 2)
					options.Contrast = 0;

				document.Options = options;
				SetControlText(document, GetFileName(options.Make));
				SetDocumentFlag(document, true);
				SetColorCount(document, options.ColorCount);
				SetRawWidth(document, options.RawWidth);
				ResetDirty(document);
				ClearPendingFlags(document);

				// Content is loaded directly only for a document with no frame source and a
				// Contrast of 0.
				if (!HasFrameSource(document) && options.Contrast == 0)
					LoadContent(document);

				// When TryQueueLoad returns false, the toolbar renderer state is rebuilt from the request
				// and then copied back into the document options, so after this block
				// document.Options reflects the renderer rather than the copy made above.
				if (!TryQueueLoad(document, !reload))
				{
					GetToolbarRenderer().CloneState(request, ref GetToolbarRenderer().State);
					RefreshPanelDisplay(GetToolbarRenderer());
					RunExport(GetToolbarRenderer(), GetToolbarRenderer().State);
					GetToolbarRenderer().CloneState(GetToolbarRenderer().State, ref document.Options);
					SetControlText(document, GetFileName(GetToolbarRenderer().State.Make));
					SetDocumentFlag(document, true);
					SetDocumentImage(document, GetPanelImage(GetToolbarRenderer()));
					SetDocumentOriginal(document, GetPanelImage(GetToolbarRenderer()));
					SetHoverImage(document, GetPanelPreviewBitmap(GetToolbarRenderer()));
					SetPressedImage(document, GetPanelOverlayBitmap(GetToolbarRenderer()));
					SetDisabledImage(document, GetPanelMaskBitmap(GetToolbarRenderer()));
					document.PreviewOwner = GetToolbarRenderer().Output;
					document.PreviewHost = GetPanelHost(GetToolbarRenderer());
					document.CurrentMetadata = GetPanelMetadata(GetToolbarRenderer());
					SetSourceData(document, GetPanelScaledPixels(GetToolbarRenderer()), ParseSource(document.Options));
					SetColorCount(document, GetToolbarRenderer().State.ColorCount);
					SetRawWidth(document, GetToolbarRenderer().State.RawWidth);
					ApplyRenderer(document, null);

					// The Default, Linear and Nearest profiles pick the default, primary and
					// secondary renderer. Any other profile keeps the null renderer applied just
					// above.
					if (GetToolbarRenderer().State.Profile == Rendering4.RenderMode.Default)
						ApplyRenderer(document, GetDefaultRenderer(document));
					else if (GetToolbarRenderer().State.Profile == Rendering4.RenderMode.Linear)
						ApplyRenderer(document, GetPrimaryRenderer(document));
					else if (GetToolbarRenderer().State.Profile == Rendering4.RenderMode.Nearest)
						ApplyRenderer(document, GetSecondaryRenderer(document));
				}

				// Both paths, queued or rebuilt, end by refreshing and updating the document,
				// activating it only when asked, and returning true.
				RefreshDocument(document);
				UpdateDocumentState(document);
				if (activate)
					ActivateDockContent(document);
				result = true;
			}
			catch (ApplicationException ex)
			{
				error = (string)GetErrorMessage(ex);
				result = false;
			}
			return result;
		}
	}
}

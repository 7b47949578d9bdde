/*
 * Shows a dockable panel with a preview canvas of the host's active image document, above three
 * columns. Each column is a caption label over a three-row table of caption and value pairs. The
 * constructor styles the window, builds and themes the controls and lays them out, then lays them
 * out again on every resize. A mouse entering any control in the panel asks the host for its
 * active document and switches to it through SetActivePane when it is a different
 * ImageDockContent. SetActivePane moves the tick subscription to the new pane and resets the drag
 * and hover points; the next layout sizes the preview from that pane's image aspect ratio.
 */
using App.Docking3;
using App.Docking4;
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageViewer3
{
	public partial class PreviewDockContent : DockContent
	{
		/// <summary>
		/// Holds the MainForm passed to the constructor; it is cast back to MainForm for the canvas
		/// and queried for the active document.
		/// </summary>
		private readonly object hostContext;
		private object activeElement;
		private object nameLabel;
		private object titleLabel;
		private object footerLabel;
		private object dockPanel;
		private object greenControl;
		private object blueControl;
		private object firstKeyLabel;
		private object firstMidLabel;
		private object brightnessControl;
		private object firstComponentSink;
		private object alphaControl;
		private object previewControl;
		private object primarySwatch;
		private object firstRowPanel;
		private object tertiarySwatch;
		private object activePane;
		/// <summary>
		/// A value of (-1, -1) marks that no drag start is recorded; SetActivePane restores it
		/// whenever the pane changes.
		/// </summary>
		private Point dragStartPoint;
		/// <summary>
		/// Uses int.MinValue in both coordinates as its "no anchor" marker, unlike the (-1, -1)
		/// marker on the other points.
		/// </summary>
		private Point anchorPoint;
		private bool isDragging;
		private bool isLayoutSuspended;
		private Point pendingDropPoint;
		private PanelSide dockAnchor;
		private PanelSide previousDockAnchor;
		/// <summary>
		/// Reset to zero atomically through Interlocked.Exchange each time the active pane changes.
		/// </summary>
		private long lastTickStamp;

		/// <summary>Instance hook; nothing implements it.</summary>
		static partial void InitializeContent(PreviewDockContent instance);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PreviewDockContent(MainForm host)
		{
			ResetCache();
			dragStartPoint = new Point(-1, -1);
			anchorPoint = new Point(int.MinValue, int.MinValue);
			pendingDropPoint = new Point(-1, -1);
			dockAnchor = PanelSide.Right;
			InitializeContent(this);
			// Must be set before BuildControls, which passes this host to the ImageCanvas and
			// reads it for mouse-enter handling.
			hostContext = host;
			SetText(this, ResolveValue(LookupString(1016)));
			SetName(this, LookupString(179192));
			SetShowHint(this, DockState.DockLeft);
			SetDockAreas(this, DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom);
			SetHideOnClose(this, true);
			SetFont(this, GetHost());
			SetBackColor(this, MakeColor(42, 42, 42));
			SetForeColor(this, MakeColor(208, 208, 208));
			SetClientSize(this, new Size(280, 230));
			SetMinimumSize(this, new Size(180, 170));
			// BuildControls creates the row tables that LayoutRowPanels themes, so it must run
			// first; LayoutControls then places the controls for the initial 280 by 230 client
			// size.
			BuildControls();
			LayoutRowPanels();
			// Registered before the first layout so that later size changes, including docking and
			// floating, recompute the bounds.
			AddResizeHandler(this, new EventHandler(OnLayoutRequested));
			LayoutControls();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaching here removes the tick handler from the pane, so the pane's event no
				// longer holds a delegate to this disposed panel.
				SetActivePane(null);
			}
			base.Dispose(disposing);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BuildControls()
		{
			// The canvas is added before the labels and tables so it comes first in the panel's
			// control collection.
			activeElement = new ImageCanvas((MainForm)hostContext);
			AddControl(GetControls(this), activeElement);
			nameLabel = CreateLeftLabel((string)LookupString(171408));
			titleLabel = CreateLeftLabel((string)LookupString(179226));
			footerLabel = CreateLeftLabel((string)LookupString(179236));
			dockPanel = CreateRightLabel();
			greenControl = CreateRightLabel();
			blueControl = CreateRightLabel();
			firstKeyLabel = CreateRightLabel();
			firstMidLabel = CreateRightLabel();
			brightnessControl = CreateRightLabel();
			firstComponentSink = CreateRightLabel();
			alphaControl = CreateRightLabel();
			previewControl = CreateRightLabel();
			// The value labels above must already exist, because each table places them in its
			// second column, one per row.
			primarySwatch = CreateRowPanel(new string[3]
			{
				(string)LookupString(149912),
				(string)LookupString(174948),
				(string)LookupString(174954)
			}, new Label[3]
			{
				(Label)dockPanel,
				(Label)greenControl,
				(Label)blueControl
			});
			firstRowPanel = CreateRowPanel(new string[3]
			{
				(string)LookupString(177136),
				(string)LookupString(136618),
				(string)LookupString(176992)
			}, new Label[3]
			{
				(Label)firstKeyLabel,
				(Label)firstMidLabel,
				(Label)brightnessControl
			});
			tertiarySwatch = CreateRowPanel(new string[3]
			{
				(string)LookupString(177142),
				(string)LookupString(177148),
				(string)LookupString(177154)
			}, new Label[3]
			{
				(Label)firstComponentSink,
				(Label)alphaControl,
				(Label)previewControl
			});
			AddControl(GetControls(this), nameLabel);
			AddControl(GetControls(this), titleLabel);
			AddControl(GetControls(this), footerLabel);
			AddControl(GetControls(this), primarySwatch);
			AddControl(GetControls(this), firstRowPanel);
			AddControl(GetControls(this), tertiarySwatch);
			// The name label and first table share one click handler, and the title label and
			// second table share another; the footer label and third table get no click handler.
			SubscribeRecursive((Control)nameLabel, new EventHandler(OnPickerClick));
			SubscribeRecursive((Control)primarySwatch, new EventHandler(OnPickerClick));
			SubscribeRecursive((Control)titleLabel, new EventHandler(OnSecondaryClick));
			SubscribeRecursive((Control)firstRowPanel, new EventHandler(OnSecondaryClick));
			// Despite its name, this attaches OnActivePaneChanged to the MouseEnter event of the
			// panel and every control below it.
			UnsubscribeRecursive(this, new EventHandler(OnActivePaneChanged));
			ClearDockPanel();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Label CreateCenteredLabel()
		{
			Label result = new Label();
			SetFont(result, GetHost());
			SetTextAlign(result, ContentAlignment.MiddleCenter);
			SetForeColor(result, MakeColor(208, 208, 208));
			SetAutoEllipsis(result, true);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Label CreateLeftLabel(string text)
		{
			Label result = new Label();
			SetFont(result, GetCurrentSettings());
			SetText(result, text);
			SetTextAlign(result, ContentAlignment.MiddleLeft);
			SetForeColor(result, MakeColor(158, 164, 172));
			SetAutoEllipsis(result, true);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Label CreateRightLabel()
		{
			Label result = new Label();
			SetFont(result, GetMonoRuntime());
			SetDock(result, DockStyle.Fill);
			SetTextAlign(result, ContentAlignment.MiddleRight);
			SetMargin(result, new Padding(0));
			SetAutoEllipsis(result, true);
			SetForeColor(result, MakeColor(212, 212, 212));
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private TableLayoutPanel CreateRowPanel(string[] captions, Label[] values)
		{
			TableLayoutPanel result = new TableLayoutPanel();
			SetColumnCount(result, 2);
			SetRowCount(result, 3);
			SetMargin(result, new Padding(0));
			SetBackColor(result, MakeColor(42, 42, 42));
			// An 18-pixel caption column, with the value column taking the rest; three 15-pixel
			// rows total 45 pixels, matching the rowHeight used by LayoutControls.
			AddColumnStyle(GetColumnStyles(result), new ColumnStyle(SizeType.Absolute, 18f));
			AddColumnStyle(GetColumnStyles(result), new ColumnStyle(SizeType.Percent, 100f));
			for (int row = 0; row < 3; row++)
			{
				AddRowStyle(GetRowStyles(result), new RowStyle(SizeType.Absolute, 15f));
				Label label = new Label();
				SetFont(label, GetHost());
				SetText(label, captions[row]);
				SetDock(label, DockStyle.Fill);
				SetMargin(label, new Padding(0));
				SetTextAlign(label, ContentAlignment.MiddleLeft);
				SetForeColor(label, MakeColor(198, 198, 198));
				AddTableControl(GetTableControls(result), label, 0, row);
				AddTableControl(GetTableControls(result), values[row], 1, row);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LayoutRowPanels()
		{
			ApplyThemeRecursive((TableLayoutPanel)primarySwatch);
			ApplyThemeRecursive((TableLayoutPanel)firstRowPanel);
			ApplyThemeRecursive((TableLayoutPanel)tertiarySwatch);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyThemeRecursive(TableLayoutPanel panel)
		{
			// Returns quietly for a null panel, so a table that was not created is skipped.
			if (panel == null)
			{
				return;
			}
			SetBackColor(panel, GetBackColor(this));
			// Only the table's direct children are visited; each turns transparent so the panel
			// colour, copied from this form, shows behind every cell.
			IEnumerator enumerator = (IEnumerator)GetArrangedEnumerator(GetTableControls(panel));
			try
			{
				while (MoveNextItem(enumerator))
				{
					Control control = (Control)GetCurrent(enumerator);
					SetBackColor(control, GetTransparentColor());
				}
			}
			finally
			{
				// Disposes the enumerator when it supports it, matching what a foreach loop does.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					DisposeItem(disposable);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SubscribeRecursive(Control control, EventHandler handler)
		{
			// Each descendant also gets the handler and hand cursor, so a click on a nested
			// caption or value label reaches the same handler as a click on its table.
			AddClickHandler(control, handler);
			SetCursor(control, GetHandCursor());
			IEnumerator enumerator = (IEnumerator)GetArrangedEnumerator(GetControlsOf(control));
			try
			{
				while (MoveNextItem(enumerator))
				{
					Control child = (Control)GetCurrent(enumerator);
					SubscribeRecursive(child, handler);
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					DisposeItem(disposable);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UnsubscribeRecursive(Control control, EventHandler handler)
		{
			AddMouseEnterHandler(control, handler);
			IEnumerator enumerator = (IEnumerator)GetArrangedEnumerator(GetControlsOf(control));
			try
			{
				while (MoveNextItem(enumerator))
				{
					Control child = (Control)GetCurrent(enumerator);
					UnsubscribeRecursive(child, handler);
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					DisposeItem(disposable);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnActivePaneChanged(object sender, EventArgs e)
		{
			// With no host, or when the host's active document is not an ImageDockContent, the
			// current pane is kept; re-entering over the same pane does nothing.
			object content = hostContext == null ? null : GetActiveDocument(hostContext);
			ImageDockContent pane = content as ImageDockContent;
			if (pane == null || activePane == (object)pane)
			{
				return;
			}
			SetActivePane(pane);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLayoutRequested(object sender, EventArgs e)
		{
			LayoutControls();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LayoutControls()
		{
			int margin = 6;
			// Example at 280 by 230: width is 268 and height is 218; the lower limits of 80 and 1
			// keep both values positive for small clients.
			int width = MaxOf(80, GetClientSize(this).Width - margin * 2);
			int rowHeight = 45;
			int spacing = 14;
			int height = MaxOf(1, GetClientSize(this).Height - margin * 2);
			int previewHeight = ComputeColumnWidth(width, height, rowHeight, spacing);
			SetControlBounds(activeElement, margin, margin, width, previewHeight);
			// Three columns share the width with two 6-pixel gaps: (268 - 12) / 3 gives 85, so
			// columns start at x 6, 97 and 188, and the last ends at 273.
			int columnWidth = MaxOf(52, (width - 12) / 3);
			// Column captions sit 4 pixels below the preview, and the 45-pixel tables follow
			// directly under the 14-pixel caption row.
			int top = GetBottom(activeElement) + 4;
			SetControlBounds(nameLabel, margin, top, columnWidth, spacing);
			SetControlBounds(titleLabel, margin + columnWidth + 6, top, columnWidth, spacing);
			SetControlBounds(footerLabel, margin + (columnWidth + 6) * 2, top, columnWidth, spacing);
			top += spacing;
			SetControlBounds(primarySwatch, margin, top, columnWidth, rowHeight);
			SetControlBounds(firstRowPanel, margin + columnWidth + 6, top, columnWidth, rowHeight);
			SetControlBounds(tertiarySwatch, margin + (columnWidth + 6) * 2, top, columnWidth, rowHeight);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int ComputeColumnWidth(int width, int height, int rowHeight, int spacing)
		{
			// Reserves the table rows, the caption row and the 4 pixels above and below it: 45 +
			// 14 + 8 = 67.
			int reserved = rowHeight + spacing + 8;
			int available = MaxOf(0, height - reserved);
			// The cap is the smaller of the space left over and two thirds of the client height,
			// but at least 120: at 230 tall, min(151, max(120, 153)) = 151.
			int limit = MinOf(available, MaxOf(120, GetClientSize(this).Height * 2 / 3));
			// Without a pane the preview assumes a 16:9 shape: 268 * 9 / 16 = 150.
			int preferred = width * 9 / 16;
			if (activePane != null)
			{
				Size imageSize = GetImageSize(activePane);
				if (imageSize.Width > 0)
				{
					// Multiplying before dividing keeps integer precision; a 400 by 300 image at
					// width 268 gives 201, which the 151 cap then reduces.
					preferred = MaxOf(1, width * imageSize.Height / imageSize.Width);
				}
			}
			// Returns zero when the client is too short for the tables and captions, that is when
			// height minus 12 is at most 67.
			if (available <= 0)
			{
				return 0;
			}
			// Clamps the preferred height to the cap, with a floor of 18 pixels or the available
			// space if that is smaller; in the no-pane example this gives max(18, min(151, 150)) =
			// 150.
			return MaxOf(MinOf(18, available), MinOf(limit, preferred));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetActivePane(ImageDockContent pane)
		{
			// Setting the same pane again, including null twice, returns early so the tick handler
			// is never added twice.
			if (activePane == (object)pane)
			{
				return;
			}
			if (activePane != null)
			{
				// The old pane is unhooked before the field is replaced, so it stops calling
				// OnTimerTick on this panel.
				RemoveTickHandler(activePane, new EventHandler(OnTimerTick));
			}
			activePane = pane;
			AttachImage(activeElement, pane);
			Interlocked.Exchange(ref lastTickStamp, 0L);
			if (activePane != null)
			{
				AddTickHandler(activePane, new EventHandler(OnTimerTick));
			}
			// Drag and hover points go back to their "none" markers, so no point from the old pane
			// carries over to the new image.
			dragStartPoint = new Point(-1, -1);
			anchorPoint = new Point(int.MinValue, int.MinValue);
			ResetLayoutState();
			SetHoverPoint(new Point(-1, -1));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetDragOrigin()
		{
			// Passes the stored drag start on as the hover point; after a pane change this is (-1,
			// -1).
			SetHoverPoint(dragStartPoint);
		}
	}
}

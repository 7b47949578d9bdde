/*
 * Draws the left and right image views and keeps optional timing statistics for a diagnostics log.
 * Rendering flows from the refresh helpers (ScheduleRefresh, ProcessRefreshQueue, ApplyUpdate)
 * into RenderView, which lays out the panels and calls TryRenderSource for each visible side,
 * falling back to TryExportImage with a byte layer when drawing fails. A successful draw feeds
 * RecordMessage, and ReportStatistics periodically writes the accumulated counters through
 * WriteLogEntry. ResetStatistics must run first for any counting to happen, because it sets isBusy
 * from isDiagnosticsEnabled. The flags BothImagesLoaded and NeedsRedraw gate almost every path,
 * and a failed draw sets NeedsRedraw, which stops further drawing while it stays set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using App.Layout;
using Frames;
using ImageProcessing;
using Reading;
using ScrollablePanels;

namespace ImageViewer2
{
	/// <summary>
	/// Form that renders the left and right images and collects rendering statistics.
	/// </summary>
	public partial class ImageViewerForm : Form
	{
		/// <summary>
		/// Draws one frame of the source into the host panel; returns false when nothing could be drawn.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryRenderSource(IFrameSource source, int frameIndex, FlickerFreePanel canvas, Panel host, int marginX, int marginY, float zoom, string label)
		{
			// Any of these conditions means no draw is attempted, and the caller then falls back
			// to TryExportImage.
			if (!BothImagesLoaded || NeedsRedraw || host == null)
			{
				return false;
			}
			// Only sources deriving from at.FrameSourceBase that are marked ready can draw; any
			// other source returns false without logging.
			at.FrameSourceBase frameSource = source as at.FrameSourceBase;
			if (frameSource == null || !IsMarkedReady(frameSource))
			{
				return false;
			}
			RectangleF bounds = ComputeImageBounds(canvas, host, marginX, marginY, zoom);
			uint backgroundColor = ToArgbValue(GetBackgroundColor(canvas));
			// Picks a filter mode from the zoom: 0 < zoom < 0.25 gives 6, 0.25 <= zoom < 0.5 gives
			// 4, and anything else, including zoom <= 0 or zoom >= 0.5, keeps 0; for example, zoom
			// 0.3 selects 4.
			uint filterMode = 0u;
			if (zoom > 0f && zoom < 0.25f)
			{
				filterMode = 6u;
			}
			else if (zoom >= 0.25f && zoom < 0.5f)
			{
				filterMode = 4u;
			}
			// Because && binds tighter than ||, this is true for label 124118, or for label 125376
			// only while ShowGuides is set, which is the same side test as in ResolveLayout.
			ImageAdjustments adjustments = ResolveTarget(AreStringsEqual(label, ResolveResourceId(124118)) || AreStringsEqual(label, ResolveResourceId(125376)) && ShowGuides);
			FrameLayout layout = ResolveLayout(label);
			string error;
			// The client size is clamped to at least 1 in each dimension, so a collapsed host
			// never passes a zero size; zoom < 1 is passed as a separate flag.
			if (frameSource.TryDrawFrame(frameIndex, GetControlWindowHandle(host), MaxInt(1, GetClientSize(host).Width), MaxInt(1, GetClientSize(host).Height), bounds, (zoom < 1f), backgroundColor, filterMode, adjustments, layout, out error))
			{
				// Timings are only added when the source is an ImageFrameReader; other sources are
				// counted without timings.
				RecordMessage(label, source is ImageFrameReader);
				return true;
			}
			// Logs the label, the error text, the frame image, the client size, the bounds and the
			// zoom, so the failed call can be reconstructed from the log.
			WriteLogEntry(ConcatStrings(new string[]
			{
				(string)ResolveResourceId(125554), label, (string)ResolveResourceId(125474), error ?? string.Empty, (string)ResolveResourceId(125636), (string)GetFrameImage(source), (string)ResolveResourceId(125492),
				GetClientSize(host).Width.ToString(), (string)ResolveResourceId(115682), GetClientSize(host).Height.ToString(), (string)ResolveResourceId(125514), bounds.X.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(7648),
				bounds.Y.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(7648), bounds.Width.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(115682), bounds.Height.ToString((string)ResolveResourceId(124098)), (string)ResolveResourceId(125530),
				zoom.ToString((string)ResolveResourceId(125546))
			}));
			// Setting NeedsRedraw makes later calls here and in RenderView return early while the
			// flag stays set.
			NeedsRedraw = true;
			ResetViewState(false, false);
			return false;
		}

		/// <summary>
		/// Returns the layout of the document that belongs to the given side, or a fallback layout.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private FrameLayout ResolveLayout(string label)
		{
			// Chooses the right-hand document when the label is 124118, or when it is 125376 while
			// ShowGuides is set; otherwise the left-hand document.
			bool isRight = AreStringsEqual(label, ResolveResourceId(124118)) || (AreStringsEqual(label, ResolveResourceId(125376)) && ShowGuides);
			ImageDockContent document = (ImageDockContent)(isRight ? cachedHandle : cachedResult);
			// A disposed document is skipped, so the fallback layout is used instead of querying a
			// dead control.
			if (document != null && !IsControlDisposed(document))
			{
				return (FrameLayout)GetDocumentLayout(document);
			}
			object fallback = isRight ? defaultRightPen : defaultLeftPen;
			if (fallback != null)
			{
				return (FrameLayout)fallback;
			}
			// When neither a live document nor a fallback exists, FrameLayout.Empty is returned,
			// so the result is never null.
			return (FrameLayout)FrameLayout.Empty;
		}

		/// <summary>
		/// Renders the left view once.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RenderAll()
		{
			if (!BothImagesLoaded)
			{
				return;
			}
			// With ShowGuides set, the left panel shows activeSource at currentRow, and nothing is
			// drawn on the left when the right region is hidden.
			if (ShowGuides)
			{
				if (IsRightRegionVisible() && !TryRenderSource((IFrameSource)activeSource, currentRow, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(125376)))
				{
					TryExportImage((byte[])hintLayer, overlayDimensions, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(125376));
				}
			}
			else if (IsLeftRegionVisible() && !TryRenderSource((IFrameSource)lastInputMark, currentColumn, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(125376)))
			{
				TryExportImage((byte[])cursorLayer, leftDocument, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(125376));
			}
		}

		/// <summary>
		/// Renders both views.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshView()
		{
			RenderView(true, true);
		}

		/// <summary>
		/// Lays out the panels and renders the requested views.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RenderView(bool left, bool right)
		{
			if (!BothImagesLoaded || NeedsRedraw)
			{
				return;
			}
			// Panels are laid out before drawing so that ComputeImageBounds in TryRenderSource
			// sees current sizes.
			LayoutPanels(left, right);
			if (left)
			{
				if (ShowGuides)
				{
					if (IsRightRegionVisible() && !TryRenderSource((IFrameSource)activeSource, currentRow, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(125376)))
					{
						TryExportImage((byte[])hintLayer, overlayDimensions, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(125376));
					}
				}
				else if (IsLeftRegionVisible())
				{
					if (!TryRenderSource((IFrameSource)lastInputMark, currentColumn, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(124106)))
					{
						TryExportImage((byte[])cursorLayer, leftDocument, (FlickerFreePanel)LeftPlaceholder, (Panel)LeftImage, sourceWidth, sourceHeight, zoomFactor, (string)ResolveResourceId(124106));
					}
				}
				else
				{
					// With neither region visible, the left panel gets RenderFrame plus an
					// invalidate instead of a source draw.
					RenderFrame();
					InvalidateControl(LeftPlaceholder);
				}
			}
			if (right)
			{
				if (IsRightRegionVisible())
				{
					// The right side uses its own margins and zoom (RightMarginX, RightMarginY,
					// RightZoom) instead of the shared source size and zoomFactor.
					if (!TryRenderSource((IFrameSource)activeSource, currentRow, (FlickerFreePanel)RightPlaceholder, (Panel)RightImage, RightMarginX, RightMarginY, RightZoom, (string)ResolveResourceId(124118)))
					{
						TryExportImage((byte[])hintLayer, overlayDimensions, (FlickerFreePanel)RightPlaceholder, (Panel)RightImage, RightMarginX, RightMarginY, RightZoom, (string)ResolveResourceId(124118));
					}
				}
				else
				{
					RenderOverlay();
					InvalidateControl(RightPlaceholder);
				}
			}
		}

		/// <summary>
		/// Current high resolution timestamp.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static long GetTimestamp()
		{
			return ReadTimestamp();
		}

		/// <summary>
		/// Milliseconds elapsed since the given timestamp.
		/// </summary>
		/// <param name="start"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static double GetElapsedMillis(long start)
		{
			// Converts a tick difference to milliseconds using Stopwatch.Frequency; for example,
			// 5,000,000 ticks at a frequency of 10,000,000 gives 500 ms.
			return (ReadTimestamp() - start) * 1000d / Stopwatch.Frequency;
		}

		/// <summary>
		/// Current time as text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string FormatCurrentTime()
		{
			return (string)FormatTime(ConvertTime(GetCurrentTime()), ResolveResourceId(125656));
		}

		/// <summary>
		/// Appends a time-stamped line to the diagnostics log.
		/// </summary>
		/// <param name="message"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteLogEntry(object message)
		{
			// With diagnostics off, nothing is formatted or written.
			if (!isDiagnosticsEnabled)
			{
				return;
			}
			DateTime now = GetNow();
			string line = (string)ConcatFour(now.ToString((string)ResolveResourceId(125708)), ResolveResourceId(8688), message, GetNewLine());
			// The same lock guards ResetStatistics, so header and entry lines are never written to
			// the log target at the same time.
			lock (syncRoot)
			{
				AppendLogText(GetLogTarget(), line);
			}
		}

		/// <summary>
		/// Resets all statistics and starts a new diagnostics log.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResetStatistics()
		{
			// isBusy mirrors the diagnostics switch; when it is off, RecordMessage and
			// ReportStatistics return at once and the counters keep their old values.
			isBusy = isDiagnosticsEnabled;
			if (!isDiagnosticsEnabled)
			{
				return;
			}
			DateTime now = GetNow();
			// busyToken combines the start time with this form's hash code and is printed first in
			// each report, which separates sessions and forms in a shared log.
			busyToken = ConcatThree(now.ToString((string)ResolveResourceId(125758)), ResolveResourceId(125796), GetHashCode().ToString((string)ResolveResourceId(125802)));
			startTicks = ReadTimestamp();
			dropCount = 0;
			pageHeight = 0;
			pageIndex = 0;
			errorCount = 0;
			minPageIndex = 0;
			frameCount = 0;
			elapsedMs = 0d;
			renderMillis = 0d;
			layoutMillis = 0d;
			drawMillis = 0d;
			anchorX = 0d;
			anchorY = 0d;
			paintMillis = 0d;
			frameCounter = 0L;
			droppedFrames = 0L;
			cacheBytes = 0L;
			averageFrameTime = 0d;
			lock (syncRoot)
			{
				// Uses WriteLogText here rather than the AppendLogText used by WriteLogEntry,
				// writing a header with the reset time.
				WriteLogText(GetLogTarget(), ConcatThree(ResolveResourceId(125810), GetNow().ToString((string)ResolveResourceId(125708)), GetNewLine()));
			}
		}

		/// <summary>
		/// Records a render pass including its timings.
		/// </summary>
		/// <param name="label"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LogMessage(string label)
		{
			RecordMessage(label, true);
		}

		/// <summary>
		/// Counts a render pass for the given side and optionally adds its timings.
		/// </summary>
		/// <param name="label"></param>
		/// <param name="withTimings"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RecordMessage(string label, bool withTimings)
		{
			if (!isBusy)
			{
				return;
			}
			// pageHeight counts every pass, and each pass also increments exactly one of the three
			// per-label counters, so those three always sum to pageHeight since the last reset.
			pageHeight++;
			if (AreStringsEqual(label, ResolveResourceId(124106)))
			{
				pageIndex++;
			}
			else if (AreStringsEqual(label, ResolveResourceId(124118)))
			{
				errorCount++;
			}
			else
			{
				minPageIndex++;
			}
			if (!withTimings)
			{
				return;
			}
			// Timing totals are later divided by pageHeight, which counts passes recorded without
			// timings as well.
			drawMillis += ReadDrawTime();
			anchorX += ReadAnchorXTime();
			anchorY += ReadAnchorYTime();
			paintMillis += ReadPaintTime();
		}

		/// <summary>
		/// Writes a statistics report every 30 passes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReportStatistics()
		{
			// A report is written only when dropCount is positive and a multiple of 30, so counts
			// 30, 60 and 90 each produce one report.
			if (!isBusy || dropCount <= 0 || dropCount % 30 != 0)
			{
				return;
			}
			double elapsed = (ReadTimestamp() - startTicks) * 1000d / Stopwatch.Frequency;
			// Divisors are clamped to at least 1, so averages stay finite before any pass, draw or
			// drop has been counted.
			double passes = MaxInt(1, dropCount);
			double draws = MaxInt(1, pageHeight);
			double drops = MaxLong(1L, droppedFrames);
			string report = (string)FormatText(ResolveResourceId(125882), new object[]
			{
				busyToken,
				dropCount,
				dropCount * 1000d / MaxDouble(1d, elapsed),
				ComputeFrameTime(),
				ComputeFrameRate(),
				BothImagesLoaded ? 1 : 0,
				NeedsRedraw ? 1 : 0,
				pageHeight,
				pageIndex,
				errorCount,
				minPageIndex,
				frameCount,
				elapsedMs / passes,
				renderMillis / passes,
				layoutMillis / passes,
				drawMillis / draws,
				anchorX / draws,
				anchorY / draws,
				paintMillis / draws,
				frameCounter,
				droppedFrames,
				cacheBytes,
				averageFrameTime / drops,
				zoomFactor,
				ShowGuides ? 1 : 0
			});
			WriteLogEntry(report);
		}

		/// <summary>
		/// Updates both views.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateView()
		{
			ApplyUpdate(true, true);
		}

		/// <summary>
		/// Renders the requested views, or only invalidates them while the images are not loaded.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ApplyUpdate(bool left, bool right)
		{
			// While the images are not loaded, the views are only invalidated so their normal
			// painting runs.
			if (BothImagesLoaded)
			{
				RenderView(left, right);
				return;
			}
			if (left)
			{
				InvalidateControl(LeftPlaceholder);
			}
			if (right)
			{
				InvalidateControl(RightPlaceholder);
			}
		}

		/// <summary>
		/// Marks the requested views for refresh and schedules a single refresh pass.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ScheduleRefresh(bool left, bool right)
		{
			if (!BothImagesLoaded)
			{
				if (left)
				{
					InvalidateControl(LeftPlaceholder);
				}
				if (right)
				{
					InvalidateControl(RightPlaceholder);
				}
				return;
			}
			// isFullscreen and isMaximized serve here as pending flags for the left and right
			// views; requests made before the pass runs are merged into one.
			if (left)
			{
				isFullscreen = true;
			}
			if (right)
			{
				isMaximized = true;
			}
			// isLoading means a pass is already queued, and that pass will pick up the flags set
			// above.
			if (isLoading)
			{
				return;
			}
			isLoading = true;
			// Without a live window handle BeginInvoke cannot be used, so the queue is processed
			// right away on the calling thread.
			if (IsControlHandleCreated(this) && !IsControlDisposed(this))
			{
				BeginInvokeOn(this, new MethodInvoker(RefreshIfNotBusy));
			}
			else
			{
				ProcessRefreshQueue();
			}
		}

		/// <summary>
		/// Schedules a refresh of both views.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void QueueRefresh()
		{
			ScheduleRefresh(true, true);
		}

		/// <summary>
		/// Runs the pending refresh; with nothing marked, both views are refreshed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessRefreshQueue()
		{
			// isLoading is cleared before the work starts, so a request made during the update
			// queues a new pass instead of being lost.
			isLoading = false;
			bool left = isFullscreen;
			bool right = isMaximized;
			if (!left && !right)
			{
				left = true;
				right = true;
			}
			// The pending flags are cleared before ApplyUpdate, so marks made during the update
			// belong to the next pass.
			isFullscreen = false;
			isMaximized = false;
			ApplyUpdate(left, right);
		}

		/// <summary>
		/// Releases the active instance, the host context and the layers before closing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnClosing(CancelEventArgs e)
		{
			// Only clears activeInstance when it refers to this form, leaving a registration by
			// another form untouched.
			if (activeInstance == this)
			{
				activeInstance = null;
			}
			if (hostContext != null)
			{
				DisposeContext(hostContext);
			}
			ReleaseView();
			base.OnClosing(e);
		}
	}
}

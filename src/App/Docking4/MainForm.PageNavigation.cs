/*
 * Reloads the active image document through the toolbar renderer, and runs a counted page-progress
 * mode for the main form. ProcessPageState checks the active document, rebuilds its decode options
 * and, unless the layout is already ready, decodes the pixel buffer and extracts a preview before
 * pushing the results back into the document. IsEquivalentItem is the gate before decoding. The
 * progress mode shares isActive, hoverIndexA, currentPage and currentItem2: ApplyPendingState
 * starts it, each SetCurrentItem call advances it and redraws it through RefreshControls and
 * ReleaseItem, and ResetState ends it by handing an item to AttachItem.
 */
namespace App.Docking4
{

    using System;
    using System.Collections.Generic;

    using System.Windows.Forms;

    using App.Docking3;
    using Common2;
    using ei;
    using gq;
    using Hosting;
    using ImageFilters2;
    using global::Imaging.Raster;
    using global::Imaging3;

    public partial class MainForm : System.Windows.Forms.Form, IDockHost
    {

        /// <summary>
        /// Returns true only when the document was refreshed or fully decoded, and false on any
        /// failed check. Each stage is timed against stepStart and logged, and the last log also
        /// reports the total time since started.
        /// </summary>
        private bool ProcessPageState(out bool handled)
        {
            // handled is set before any return, so it is true on every path, including every false
            // return.
            handled = true;

            var started = GetTimestamp();

            WriteLog(LookupString(230032));

            ImageDockContent document = GetActiveDocument(dockPanel) as ImageDockContent;

            if (document == null ||
                !IsContentSelected(document) ||
                IsNullOrEmptyText(GetDocumentLabel(document)) ||
                GetToolbarRenderer() == null)
            {
                // The logged flags show which of the four conditions failed.
                WriteLog(FormatArray(LookupString(230092), new object[]
                {
                    document == null,
                    document != null && IsContentSelected(document),
                    document == null || IsNullOrEmptyText(GetDocumentLabel(document)),
                    GetToolbarRenderer() == null
                }));

                return false;
            }

            var extension = (string)GetPathExtension(GetDocumentLabel(document));

            // Only labels whose extension matches the looked-up string, ignoring case, go on; any
            // other extension is logged and rejected.
            if (!TextEquals(extension, LookupString(117392), StringComparison.OrdinalIgnoreCase))
            {
                WriteLog(FormatText(LookupString(230282), extension));
                return false;
            }

            var stepStart = GetTimestamp();

            var request = default(FilterPanel.DecodeRequest);

            // The request starts as a copy of the document's current options, with the label as
            // Make, and the document then takes what CopyState returns. The equivalence check
            // further down compares the request with these just-assigned options.
            GetToolbarRenderer().CloneState(document.Options, ref request);

            request.Make = (string)GetDocumentLabel(document);

            document.Options = ImageCodec.CopyState(request, true);

            // When the layout is ready, no decoding happens: the new options are kept and the
            // document is only refreshed and invalidated.
            if (IsLayoutReady(document))
            {
                RefreshDocument(document);
                InvalidateContent(document);

                WriteLog(FormatValue(LookupString(230370), ElapsedMilliseconds(started)));
                return true;
            }

            var source = (BitmapSource)GetBitmapSource(document);
            RasterBuffer buffer = null;

            if (source == null || !source.TryGetBuffer(out buffer))
            {
                WriteLog(LookupString(230492));
                return false;
            }

            // IsEquivalentItem also checks the buffer size and the supported modes, so a false
            // result here is logged with the fields it tests.
            if (!IsEquivalentItem(document, request))
            {
                WriteLog(FormatArray(LookupString(230616), new object[]
                {
                    ElapsedMilliseconds(stepStart),
                    request.Profile,
                    request.Exif,
                    request.RawHeight,
                    request.TopMargin
                }));

                return false;
            }

            WriteLog(FormatValue(LookupString(230834), ElapsedMilliseconds(stepStart)));

            stepStart = GetTimestamp();

            // The request is copied into the renderer's own State before decoding, so that
            // TryDecodeFrame and TryExtractPreview work from the same settings.
            GetToolbarRenderer().CloneState(request, ref GetToolbarRenderer().State);

            BitmapConverter.BitmapResult result;
            string error;

            if (!GetToolbarRenderer().TryDecodeFrame(request, (ushort[])GetPixelData(buffer), out result, out error))
            {
                WriteLog(FormatValues(LookupString(230926), ElapsedMilliseconds(stepStart), error));
                return false;
            }

            // A null result is logged as an empty report and does not count as a failure.
            WriteLog(FormatValues(
                LookupString(231050),
                ElapsedMilliseconds(stepStart),
                result == null ? string.Empty : ToDisplayText(GetResultReport(result))));

            stepStart = GetTimestamp();

            ushort[] preview;
            string previewError;

            if (!GetToolbarRenderer().TryExtractPreview(request, (ushort[])GetPixelData(buffer), out preview, out previewError))
            {
                WriteLog(FormatValues(LookupString(231146), ElapsedMilliseconds(stepStart), previewError));
                return false;
            }

            WriteLog(FormatValue(LookupString(231290), ElapsedMilliseconds(stepStart)));

            stepStart = GetTimestamp();

            // The document is changed only once decode and preview have both succeeded, so a
            // failure in either leaves its image and metadata as they were.
            GetToolbarRenderer().CloneState(request, ref document.Options);

            SetControlText(document, GetFileName(request.Make));
            SetDocumentFlag(document, true);
            // The same panel image is stored as both the current and the original image.
            SetDocumentImage(document, GetPanelImage(GetToolbarRenderer()));
            SetDocumentOriginal(document, GetPanelImage(GetToolbarRenderer()));

            document.PreviewOwner = preview;
            document.PreviewHost = GetPanelHost(GetToolbarRenderer());
            document.CurrentMetadata = GetPanelMetadata(GetToolbarRenderer());

            SetColorCount(document, request.ColorCount);
            SetRawWidth(document, request.RawWidth);
            ApplyLayout(document, ComputeLayout(document));
            RefreshDocument(document);

            WriteLog(FormatValue(LookupString(231384), ElapsedMilliseconds(stepStart)));

            stepStart = GetTimestamp();

            InvalidateContent(document);

            WriteLog(FormatValues(LookupString(231484), ElapsedMilliseconds(stepStart), ElapsedMilliseconds(started)));
            return true;
        }

        /// <summary>
        /// Returns false when there is no buffer, when the request is outside the supported range,
        /// or when its pixel count does not fit. Otherwise it returns whether the request matches
        /// the document's options field by field. Make is compared ignoring case and Model
        /// ordinally, with null read as empty.
        /// </summary>
        private static bool IsEquivalentItem(object content, FilterPanel.DecodeRequest request)
        {
            var source = (BitmapSource)GetBitmapSource(content);
            RasterBuffer buffer = null;

            if (source == null || !source.TryGetBuffer(out buffer))
            {
                return false;
            }

            // Both dimensions must be positive before the size check below can mean anything.
            if (request.RawHeight <= 0 || request.TopMargin <= 0)
            {
                return false;
            }

            FilterPanel.DecodeRequest current = ((ImageDockContent)content).Options;

            if (request.Profile != 0)
            {
                return false;
            }

            if (request.Exif != DemosaicMode.Quality &&
                request.Exif != DemosaicMode.Default &&
                request.Exif != DemosaicMode.Fast)
            {
                return false;
            }

            // ColorCount must be 0 to 3.
            if (request.ColorCount < 0 || request.ColorCount >= 4)
            {
                return false;
            }

            // The buffer must hold exactly RawHeight × TopMargin values: for example, 4000 × 6000
            // needs 24,000,000.
            if (((ushort[])GetPixelData(buffer)).Length != request.RawHeight * request.TopMargin)
            {
                return false;
            }

            return
                TextEquals(current.Make ?? string.Empty, request.Make ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
                TextEquals(current.Model ?? string.Empty, request.Model ?? string.Empty, StringComparison.Ordinal) &&
                current.RawHeight == request.RawHeight &&
                current.TopMargin == request.TopMargin &&
                current.RawWidth == request.RawWidth &&
                GetCropValue(current) == GetCropValue(request) &&
                current.CropX == request.CropX &&
                current.BlackLevel == request.BlackLevel &&
                current.ColorCount == request.ColorCount &&
                current.Orientation == request.Orientation &&
                current.ShutterCount == request.ShutterCount &&
                current.IsoSpeed == request.IsoSpeed &&
                current.FocalLength == request.FocalLength &&
                current.ApertureCode == request.ApertureCode;
        }


        /// <summary>
        /// Counts the non-blank entries of an object array. Null gives 0, and any other value that
        /// is not an object[] makes the cast throw.
        /// </summary>
        private static int CountMatching(object values)
        {

            if (values == null)
            {

                return 0;

            }

            var items = (object[])values;

            var count = 0;

            var index = 0;

            for (; index < items.Length; index++)
            {

                if (!IsBlank(items[index]))
                {

                    count++;

                }

            }

            return count;

        }

        /// <summary>
        /// Collects the non-blank entries other than one looked-up string, casts them to string and
        /// sorts them with CompareNames. Duplicates are kept, and null gives an empty array.
        /// </summary>
        private static string[] CollectSortedNames(object values)
        {

            if (values == null)
            {

                return new string[0];

            }

            var items = (object[])values;

            var names = new List<string>();

            for (var index = 0; index < items.Length; index++)
            {

                if (!IsBlank(items[index]) && !TextEquals(items[index], LookupString(177236), StringComparison.Ordinal))
                {

                    names.Add((string)items[index]);

                }

            }

            names.Sort(CompareNames);

            return (string[])ToArrayObject(names);

        }

        /// <summary>
        /// Starts progress mode only for more than one page. For example, 3 pages give isActive
        /// true, a total of 3 and page 0. With 1 page the fields are reset but the mode stays off,
        /// and neither the timer nor the controls are touched.
        /// </summary>
        private void ApplyPendingState(int pageCount)
        {

            isActive = pageCount > 1;

            hoverIndexA = MaxOf(0, pageCount);

            currentPage = 0;

            currentItem2 = null;

            if (!isActive)
            {

                return;

            }

            if (refreshTimer != null)
            {

                RestartTimer(refreshTimer);

            }

            RefreshControls();
        }

        /// <summary>
        /// Does nothing when the mode is off. currentItem2 keeps the last non-null item passed in,
        /// and a null item still advances the page count.
        /// </summary>
        private void SetCurrentItem(ImageDockContent item)
        {

            if (!isActive)
            {

                return;

            }

            if ((object)item != null)
            {

                currentItem2 = item;

            }

            // The page is capped at the total: with a total of 3, calls give 1, 2, 3, 3.
            currentPage = MinOf(hoverIndexA, currentPage + 1);

            RefreshControls();

            ReleaseItem(item);
        }

        private void RefreshControls()
        {
            if (cachedSlot124 != null)
            {
                // The label is built from the page and the total, joined by looked-up strings;
                // each slot is touched only if it exists.
                SetLabelText(cachedSlot124, ConcatText(LookupString(231610), currentPage.ToString(), LookupString(231648), hoverIndexA.ToString()));

                ApplyDocumentTitle(null);
            }

            if (cachedSlot125 != null)
            {
                SetControlTextItem(cachedSlot125, string.Empty);
                SetToolStripItemVisible(cachedSlot125, false);
            }

            if (cachedSlot126 != null)
            {
                SetControlTextItem(cachedSlot126, string.Empty);
                SetToolStripItemVisible(cachedSlot126, false);
            }

            if (cachedSlot127 != null)
            {
                SetToolStripItemVisible(cachedSlot127, false);
            }

            if (cachedSlot128 != null)
            {
                SetToolStripItemVisible(cachedSlot128, false);
            }

            if (ContentHost != null)
            {
                UpdateControl(ContentHost);
            }
        }

        /// <summary>
        /// Forces layout and repaint of the dock panel, the item and the content host while the
        /// mode is on, skipping any disposed control, then processes pending events.
        /// </summary>
        private void ReleaseItem(ImageDockContent item)
        {

            if (!isActive)
            {
                return;
            }
            try
            {
                if (dockPanel != null && !IsObjectDisposed(dockPanel))
                {
                    PerformControlLayout(dockPanel);
                    UpdateControl(dockPanel);
                }

                if ((object)item != null && !IsObjectDisposed(item))
                {
                    PerformControlLayout(item);
                    UpdateControl(item);
                }

                if (ContentHost != null && !IsObjectDisposed(ContentHost))
                {
                    UpdateControl(ContentHost);
                }

                ProcessPendingEvents();

                // The item is checked for disposal again after pending events are processed; only
                // a floating item is asked to close.
                if ((object)item != null && !IsObjectDisposed(item) && IsContentFloating(item))
                {
                    item.RequestClose(true);
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Ends progress mode. The tracked item is read before the fields are cleared, and if it is
        /// null or disposed, the dock panel's active document is used instead.
        /// </summary>
        private void ResetState()
        {
            if (!isActive)
            {
                return;
            }

            ImageDockContent item = (ImageDockContent)currentItem2;

            isActive = false;
            hoverIndexA = 0;
            currentPage = 0;
            currentItem2 = null;

            if ((object)item == null || IsObjectDisposed(item))
            {
                item = dockPanel != null ? GetActiveDocument(dockPanel) as ImageDockContent : null;
            }

            AttachItem(item);
        }

        /// <summary>
        /// A null or disposed item clears the window state by passing null to each updater, and
        /// returns before the refresh timer is configured.
        /// </summary>
        private void AttachItem(ImageDockContent item)
        {
            if ((object)item == null || IsObjectDisposed(item))
            {
                Activate(null);
                UpdateZoomLabel(null);
                UpdateCaption(null);
                RegisterContent(null);
                ToggleVisibility(null);
                return;
            }

            Activate(item);
            UpdateZoomLabel(item);
            UpdateCaption(item);
            RegisterContent(item);
            ToggleVisibility(item);

            if (pendingContent != null)
            {
                if (!IsObjectDisposed(pendingContent))
                {
                    AddContentToCollection(pendingContent, item);
                }
            }

            if (CurrentItem != null)
            {
                if (!IsObjectDisposed(CurrentItem))
                {
                    AddContentToContainer(CurrentItem, item);
                }
            }

            if (ActiveContent != null)
            {
                if (!IsObjectDisposed(ActiveContent))
                {
                    // While activeCount is positive, the item is only stored in cachedItem and is
                    // not attached to ActiveContent.
                    if (activeCount > 0)
                    {
                        cachedItem = item;
                    }
                    else
                    {
                        AttachHostContent(ActiveContent, item);
                    }
                }
            }

            ConfigureRefreshTimer(item);
        }
    }
}

/*
 * Carries the panel's control values into ImageDockContent documents and then renders or forwards
 * them. ApplyDocument and ApplyDocumentLayout read ItemG, ItemH and SelectedItem, build a lookup
 * table, and write either neutral settings or curve settings into a decode request or an
 * ImageAdjustments state. The document is then handed to ForwardToService or to a queued load.
 * HandleViewerEvent routes section toggles by sender, copies each section's flag into a panel
 * property and runs the matching refresh only while isBusy. MarginLeft and MarginTop are shared
 * state that RecalculateScales and AdjustScale keep within a limit.
 */
namespace App.Editing
{
    public partial class EditorPanel : System.Windows.Forms.UserControl, Contracts.ILayoutHost
    {
        /// <summary>
        /// Builds a decode request from the document's options and the panel controls, then stores
        /// it back on the document. Raw mode tries a render through TryRenderDocument, and other
        /// modes forward to the service. The editor is notified only when the document is the
        /// current item.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyDocument(App.Docking3.ImageDockContent document, bool apply, bool notify = true, bool refreshAnalysis = true, bool rawMode = false, bool queue = false)
        {
            if ((object)document == null)
            {
                return;
            }

            // The request stays detached from the document until the assignment below, so the
            // branches can overwrite fields freely.
            ImageFilters2.FilterPanel.DecodeRequest request = Common2.ImageCodec.CopyState(document.Options, !rawMode);

            // With no curve kind picked (the gamma amount) the curve is cleared, whatever
            // SelectedItem holds; the curve branch applies once a curve kind is picked.
            if (IsImageReady())
            {
                request.Exposure = (float)ToDoubleValue(GetSpinnerValue(ItemH));
                request.FlashMode = 0;
                request.WhiteBalance = null;
                request.Sharpness = 0;
            }
            else if (SelectedItem != null)
            {
                // The document's RawWidth sets the table size for BuildLookupTable; when the curve
                // is applied, the same value also becomes Sharpness.
                int mask = ComputeMask(request.RawWidth);
                ushort[] curve = (ushort[])BuildLookupTable(SelectedItem, mask);

                // When IsIdentityTable accepts the curve, the neutral settings are used (exposure 1, no flash,
                // no curve); otherwise the curve is applied with the mask as its sharpness value.
                if (IsIdentityTable(curve, mask))
                {
                    request.Exposure = 1f;
                    request.FlashMode = 0;
                    request.Sharpness = 0;
                    request.WhiteBalance = null;
                }
                else
                {
                    request.Exposure = (float)ToDoubleValue(GetSpinnerValue(ItemH));
                    request.FlashMode = 1;
                    request.Sharpness = mask;
                    request.WhiteBalance = curve;
                }
            }

            // The options are stored before ApplyPageState and InvokeUdo run, so both see the new
            // exposure and curve values.
            document.Options = request;
            ApplyPageState(document, document.Options, !rawMode);
            InvokeUdo(document);

            if (rawMode)
            {
                InvokeUmi(document);
            }
            else
            {
                InvokeUmr(document);
            }

            // When TryRenderDocument succeeds, the method returns at once: ForwardToService and
            // HandleEvent are skipped. When it fails, control falls through to the forward below.
            if (apply & rawMode)
            {
                if (TryRenderDocument(document, true, refreshAnalysis, queue))
                {
                    return;
                }
            }

            if (apply)
            {
                ForwardToService(document, ItemBz, refreshAnalysis);
            }

            // Notification is limited to the current item, so documents applied in the background
            // do not raise HandleEvent.
            if (notify && (object)document == currentItem)
            {
                HandleEvent(document);
            }
        }

        /// <summary>
        /// Returns false for a null or disposed document; otherwise it returns whatever
        /// TryQueueLoad reports. The DocumentRefresh carries the owner, the document and both
        /// flags, so that OnDocumentLoaded can finish the work later. That callback is passed only
        /// when queue is true; otherwise null is passed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryRenderDocument(App.Docking3.ImageDockContent document, bool raw, bool refreshAnalysis, bool queue)
        {
            EditorPanel.DocumentRefresh refresh = new EditorPanel.DocumentRefresh();
            System.Action<bool> callback = null;

            refresh.DocumentOwner = this;
            refresh.imageDoc = document;
            refresh.rawDocument = raw;
            refresh.refreshAnalysis = refreshAnalysis;

            if ((object)refresh.imageDoc == null)
            {
                return false;
            }

            if (HasBeenDisposed(refresh.imageDoc))
            {
                return false;
            }

            if (queue)
            {
                callback = new System.Action<bool>(refresh.OnDocumentLoaded);
            }

            return refresh.imageDoc.TryQueueLoad(queue, callback);
        }

        /// <summary>
        /// Takes one of three paths. With activate, only the current item is refreshed and changes
        /// are applied. With apply, the document is forwarded with select as the third argument.
        /// Otherwise the document is asked to close, and the current item's pending state is then
        /// updated.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateScrollBars(App.Docking3.ImageDockContent document, bool apply, bool select, bool activate)
        {
            if ((object)document == null)
            {
                return;
            }

            if (HasBeenDisposed(document))
            {
                return;
            }

            if (activate)
            {
                if ((object)document != currentItem)
                {
                    return;
                }

                RefreshPending(true);

                if (select)
                {
                    SetCurrentNode(document);
                }

                // The single & binds tighter than &&, so IsRunning is called only when both select
                // and apply are true.
                ApplyChanges(select & apply && IsRunning(document));
                return;
            }

            if (apply)
            {
                ForwardToService(document, ItemBz, select);
                return;
            }

            // Close is requested for any document, but the pending refresh and node selection that
            // follow apply only to the current item.
            document.RequestClose(true);

            if ((object)document != currentItem)
            {
                return;
            }

            RefreshPending(IsValid(document));

            if (select)
            {
                SetCurrentNode(document);
            }
        }

        /// <summary>
        /// Always requests the curve, so the identity check can reset gamma and clear the curve.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadDocument(App.Docking3.ImageDockContent document)
        {
            ApplyDocumentLayout(document, true);
        }

        /// <summary>
        /// Writes noise, gamma and curve settings into the document's ImageAdjustments state. It
        /// does nothing when the document or ItemG is null. Unlike ApplyDocument, it uses a fixed
        /// table size of 16 rather than one derived from RawWidth.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyDocumentLayout(App.Docking3.ImageDockContent document, bool useCurve)
        {
            if ((object)document == null)
            {
                return;
            }

            if (ItemG == null)
            {
                return;
            }

            ImageProcessing.ImageAdjustments adjustments = (ImageProcessing.ImageAdjustments)GetState(document);

            // The count from ItemG is bounded by ClampInt with 0 and 4, and this value drives the
            // zero check and the at-least-2 check below.
            SetNoiseRadius(adjustments, ClampInt(GetJcxCount(ItemG), 0, 4));
            // A curve is attached only when GetNoiseRadius is at least 2 and an item is selected; otherwise
            // null is passed.
            SetKernelWeights(adjustments, (GetNoiseRadius(adjustments) >= 2) && (SelectedItem != null) ? GetPointCoordinates(SelectedItem) : null);
            SetDenoise(adjustments, IsRefreshPending);
            // Without ItemH, gamma falls back to 1.
            SetGamma(adjustments, (ItemH == null) ? 1f : (float)ToDoubleValue(GetSpinnerValue(ItemH)));

            // When GetNoiseRadius is zero, flash mode, curve and curve length are all reset and the method
            // stops before SelectedItem is consulted.
            if (GetNoiseRadius(adjustments) == 0)
            {
                SetNoiseLevel(adjustments, 0);
                SetCurveTable(adjustments, null);
                SetCurveSize(adjustments, 0);
                return;
            }

            if (SelectedItem == null)
            {
                return;
            }

            // With useCurve false, no table is built and curve stays null.
            ushort[] curve = useCurve ? (ushort[])BuildLookupTable(SelectedItem, 16) : null;

            // An identity table overrides the gamma set above with 1, so an identity curve leaves
            // the image neutral.
            if (useCurve && IsIdentityTable(curve, 16))
            {
                SetGamma(adjustments, 1f);
                SetNoiseLevel(adjustments, 0);
                SetCurveSize(adjustments, 0);
                SetCurveTable(adjustments, null);
                return;
            }

            // This line is reached either with a table that is not an identity or with useCurve
            // false. In the second case, noise level 1 is stored with a curve size of 0 and a null
            // table.
            SetNoiseLevel(adjustments, 1);
            SetCurveSize(adjustments, useCurve ? 16 : 0);
            SetCurveTable(adjustments, curve);
        }

        /// <summary>
        /// True when ItemG is missing or its combo text is empty. ApplyDocument and UpdateControls
        /// treat this as having no curve kind picked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsImageReady()
        {
            return (ItemG == null) || IsTextNullOrEmpty(GetComboValue(ItemG));
        }

        /// <summary>
        /// Matches format against two resource strings using an ordinal, case-insensitive
        /// comparison.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsPrimaryFormat(object format)
        {
            return TextEqualsUsing(format, GetResource(138090), System.StringComparison.OrdinalIgnoreCase) ||
                TextEqualsUsing(format, GetResource(131250), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same test as IsPrimaryFormat, but against a different pair of resource strings.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsSecondaryFormat(object format)
        {
            return TextEqualsUsing(format, GetResource(138116), System.StringComparison.OrdinalIgnoreCase) ||
                TextEqualsUsing(format, GetResource(131264), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ItemH is both activated and shown only when IsImageReady is true, so its exposure value
        /// is offered only while no curve kind is picked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateControls()
        {
            if (ItemH != null)
            {
                bool ready = IsImageReady();

                SetActivated(ItemH, ready);
                SetShown(ItemH, ready);
            }

            if (NumberNode != null)
            {
                InvokeIbp(NumberNode);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetScrollBar()
        {
            // Runs only while not updating and while busy; the timer is started with a 16 ms
            // interval only if IsTimerEnabled reports it is not already running.
            if (isUpdating)
            {
                return;
            }

            if (!isBusy)
            {
                return;
            }

            if (ItemBx == null)
            {
                return;
            }

            // IsPinned is set even when the timer is already running. HandleViewerEvent clears it
            // and stops ItemBx when the NumberNode section toggles.
            IsPinned = true;

            if (!IsTimerEnabled(ItemBx))
            {
                SetTimerInterval(ItemBx, 16);
                StartTimer(ItemBx);
            }
        }

        /// <summary>
        /// The value returned here also becomes the request's Sharpness in ApplyDocument when the
        /// curve is applied.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ComputeMask(int bits)
        {
            // gyb and MinOf are applied to 1, 16 and bits; the result is the value ApplyDocument
            // passes to BuildLookupTable and IsIdentityTable.
            return MaxOf(1, MinOf(16, bits));
        }

        /// <summary>
        /// Ignored while isUpdating, or when the sender is not a CollapsibleSectionView.
        /// RaiseSelectionChanged(false) runs for every section that passes these checks, including
        /// unknown ones. For each known section, the flag is copied into a panel property. When not
        /// busy, the section flag is forced off, while the copied property keeps the value that was
        /// read, except for DefaultNode.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleViewerEvent(object sender, System.EventArgs args)
        {
            if (isUpdating)
            {
                return;
            }

            App.Sidebar.CollapsibleSectionView section = sender as App.Sidebar.CollapsibleSectionView;
            if (section == null)
            {
                return;
            }

            RaiseSelectionChanged(false);

            if (section == TextNode)
            {
                IsInitialized = GetAhazFlag(section);

                if (isBusy)
                {
                    // Stored values are read before the snapshot, so the state saved for the
                    // current item reflects them when Commit runs.
                    ReadStoredValues();
                    SnapshotState((App.Docking3.ImageDockContent)currentItem);
                    Commit(true, false);
                }
                else
                {
                    SetNodeFlag(section, false);
                }
            }
            else if (section == ImageNode)
            {
                IsCollapsed = GetAhazFlag(section);

                if (isBusy)
                {
                    // Margins are recalculated first, so that SaveViewState records the bounded
                    // values and RenderCurrentPage uses them. Passing false for activate skips
                    // HandleEvent.
                    RecalculateScales();
                    StopTimer(ItemBv);
                    SaveViewState((App.Docking3.ImageDockContent)currentItem);
                    RenderCurrentPage(true, false);
                }
                else
                {
                    SetNodeFlag(section, false);
                }
            }
            else if (section == NumberNode)
            {
                IsRefreshPending = GetAhazFlag(section);

                if (isBusy)
                {
                    // Undoes the pin and the timer that ResetScrollBar set up, before the view
                    // refreshes.
                    IsPinned = false;
                    StopTimer(ItemBx);
                    RefreshView(true, false, true, false, false);
                }
                else
                {
                    SetNodeFlag(section, false);
                }
            }
            else if (section == DefaultNode)
            {
                IsLayoutValid = GetAhazFlag(section);

                // If not busy or not supported, the section is forced back to invalid and
                // collapsed, but ApplySharpenControls still runs in both cases.
                if (isBusy && CheckSupport())
                {
                    StopTimer(ItemBy);
                    ApplySharpenControls(true);
                }
                else
                {
                    IsLayoutValid = false;
                    SetNodeFlag(section, false);
                    ApplySharpenControls(true);
                }
            }
            else if (!isReadOnly)
            {
                SetNodeFlag(section, false);
            }
        }

        /// <summary>
        /// Reads both spinners and bounds them with ClampDecimal between zero and GetScaleLimit. It
        /// does nothing when either spinner is missing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RecalculateScales()
        {
            if (ItemA == null || ItemB == null)
            {
                return;
            }

            decimal limit = GetScaleLimit();

            MarginLeft = ClampDecimal(GetSpinnerValue(ItemA), decimal.Zero, limit);
            MarginTop = ClampDecimal(GetSpinnerValue(ItemB), decimal.Zero, limit);
        }

        /// <summary>
        /// Renders the current item with the shared margins, IsCollapsed and the value from
        /// GetCurrentPageIndex, with render set to true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RenderCurrentPage(bool notify, bool activate = true)
        {
            RenderPageCore((App.Docking3.ImageDockContent)currentItem, MarginLeft, MarginTop, IsCollapsed, GetCurrentPageIndex(), notify, true, activate);
        }

        /// <summary>
        /// Snapshots the document, both margins, the collapsed flag and the GetCurrentPageIndex
        /// value. ColumnCount receives that value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveViewState(App.Docking3.ImageDockContent document)
        {
            ItemCd = document;
            ScaleX = MarginLeft;
            ScaleY = MarginTop;
            IsZoomed = IsCollapsed;
            ColumnCount = GetCurrentPageIndex();
        }

        /// <summary>
        /// Shows the document in ItemBz only when IsReady accepts it. A missing ItemBz or a null
        /// document does nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddDocument(App.Docking3.ImageDockContent document)
        {
            if (ItemBz == null)
            {
                return;
            }

            if ((object)document == null)
            {
                return;
            }

            if (IsReady(document))
            {
                ShowCurrentImage(ItemBz, document);
            }
        }

        /// <summary>
        /// Shorthand for RenderPageCore with both render and activate set to true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RenderPage(App.Docking3.ImageDockContent document, decimal left, decimal top, bool collapsed, int bitDepth, bool notify)
        {
            RenderPageCore(document, left, top, collapsed, bitDepth, notify, true, true);
        }

        /// <summary>
        /// Does nothing unless isBusy. A ready document receives scaled raw levels. When notify is
        /// set, the document is also forwarded, with render as the third argument, and HandleEvent
        /// is raised for the current item. Any other document gets its adjustments written from the
        /// rounded, unscaled margins, followed by a binding update.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RenderPageCore(App.Docking3.ImageDockContent document, decimal left, decimal top, bool collapsed, int bitDepth, bool notify, bool render, bool activate = true)
        {
            if (!isBusy)
            {
                return;
            }

            // A bitDepth of zero or less falls back to a limit of 65535 instead of
            // GetMaxValueForBits.
            decimal limit = (bitDepth > 0) ? GetMaxValueForBits(bitDepth) : new decimal(65535);
            ushort leftValue = (ushort)ScaleToUshort(ClampDecimal(left, decimal.Zero, limit), bitDepth);
            ushort topValue = (ushort)ScaleToUshort(ClampDecimal(top, decimal.Zero, limit), bitDepth);

            if ((object)document == null)
            {
                return;
            }

            if (IsReady(document))
            {
                ApplyRawLevels(document, leftValue, topValue, collapsed);

                if (!notify)
                {
                    return;
                }

                ForwardToService(document, ItemBz, render);

                if (activate && (object)document == currentItem)
                {
                    HandleEvent(document);
                }

                return;
            }

            // This path ignores leftValue and topValue; it uses left and top directly through
            // RoundAmount and ScaleLxi with 8.
            ImageProcessing.ImageAdjustments adjustments = (ImageProcessing.ImageAdjustments)GetState(document);

            SetLqlFlag(adjustments, collapsed);
            SetLqnValue(adjustments, ScaleLxi((double)RoundAmount(left), 8));
            SetLumaGreen(adjustments, ScaleLxi((double)RoundAmount(top), 8));

            UpdateBinding(notify, true);
        }

        /// <summary>
        /// Sets both spinner ranges and ItemB's maximum to the bounded limit. It then re-bounds
        /// MarginLeft and MarginTop, so the stored margins never sit outside the new range.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AdjustScale(decimal limit)
        {
            if (ItemA == null || ItemB == null)
            {
                return;
            }

            // The limit is kept within [1, GetMaxValueForBits(24)], so a zero or negative request still leaves a
            // non-empty range.
            limit = ClampDecimal(limit, decimal.One, GetMaxValueForBits(24));

            SetSpinnerRange(ItemA, decimal.Zero, limit);
            SetSpinnerRange(ItemB, decimal.Zero, limit);
            SetMaximum(ItemB, limit);

            MarginLeft = ClampDecimal(MarginLeft, decimal.Zero, limit);
            MarginTop = ClampDecimal(MarginTop, decimal.Zero, limit);
        }

        /// <summary>
        /// A read-only panel uses GetMaxValueForBits of the GetCurrentPageIndex value; an editable
        /// panel uses 255.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private decimal GetScaleLimit()
        {
            if (isReadOnly)
            {
                return GetMaxValueForBits(GetCurrentPageIndex());
            }

            return new decimal(255);
        }

        /// <summary>
        /// Returns the hosted document's RawWidth when that document is ready. Otherwise it returns
        /// 14 when HintText is missing, or else IndexToBitDepth of HintText's count. GetScaleLimit,
        /// RenderCurrentPage and SaveViewState consume this value as a bit depth.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetCurrentPageIndex()
        {
            App.Docking3.ImageDockContent document = (App.Docking3.ImageDockContent)GetHostContent(ItemBz);

            if ((object)document != null && IsReady(document))
            {
                return document.Options.RawWidth;
            }

            if (HintText == null)
            {
                return 14;
            }

            return IndexToBitDepth(GetJcxCount(HintText));
        }
    }
}

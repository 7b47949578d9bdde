/*
 * Fills the editor panel's controls from an image dock content item, or from fixed defaults when
 * there is no usable item. HandleEvent first notes whether the item differs from the current one
 * and captures the scroll position. When the item has changed, it reloads resources and layout for
 * the current item. It then writes every adjustment value into its field, clamped to that field's
 * range. Next it takes one of three paths: the item's decode options when the item is ready, its
 * adjustments alone when it has some, or built-in defaults otherwise. A finally block always ends
 * the update and restores or resets the scroll offset.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using Contracts;
using ImageFilters2;
using ImageProcessing;
using Rendering4;
using da;
using db;
using dd;
using de;
using ei;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        /// <summary>
        /// MethodImplOptions.NoInlining keeps the JIT from inlining this method. The guard below
        /// returns before any state is touched if even one control or buffer is null, so a
        /// half-built panel is left unchanged. That early return sits outside the try, so EndUpdate
        /// is not called on that path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEvent(ImageDockContent e)
        {
            if (RootNode == null || FolderNode == null || FileNode == null || NumberNode == null || DefaultNode == null
                || ImageNode == null || StatusLabel == null || TitleLabel == null || SubtitleLabel == null || ToolbarItem == null
                || BufferD == null || ToolbarHost == null || CaptionText == null || LabelText == null || ValueText == null
                || TooltipText == null || HintText == null || NoteText == null || SummaryText == null || BufferA == null
                || BufferB == null || BufferC == null || ExtraA == null || ExtraB == null || ExtraC == null
                || ItemA == null || ItemB == null || TextNode == null || ItemC == null || ItemD == null || ItemE == null
                || ItemG == null || SelectedItem == null || ItemH == null || ItemI == null || ItemJ == null || ItemK == null
                || ItemL == null || ItemM == null || ItemN == null || ItemO == null || ItemP == null || ItemQ == null
                || ItemR == null || ItemS == null || ItemT == null || ItemU == null || ItemV == null || ItemW == null
                || ItemX == null || ItemY == null || ItemZ == null || ItemAa == null || ItemAb == null || ItemAc == null
                || ItemAd == null || ItemAe == null || ItemAf == null || ItemAg == null || ItemAh == null || ItemAi == null
                || ItemAj == null || ItemAk == null || ItemAl == null || ItemAm == null || ItemAn == null || ItemAo == null
                || ItemAp == null || ItemAq == null || ItemAr == null || ItemAs == null || ItemAt == null || ItemAu == null
                || ItemAv == null || ItemAw == null || ItemAx == null || ItemAy == null || ItemAz == null || ItemBa == null
                || ItemBb == null || ItemBc == null || ItemBd == null || ItemBe == null || ItemBf == null || ItemBg == null
                || ItemBh == null || ItemBi == null || ItemBj == null || ItemBk == null || ItemBl == null || ItemBm == null
                || ItemBn == null || ItemBo == null || ItemBp == null || ItemBq == null || ItemBr == null || ItemBs == null)
            {
                return;
            }

            // A change of item is detected with != against currentItem. It must be read here,
            // before currentItem is reassigned further down.
            bool isNewItem = currentItem != e;
            // The scroll position is kept only when the same item is shown again. For example, Y =
            // -120 gives max(0, 120) = 120, while Y = 30 gives max(0, -30) = 0. For a new item the
            // value stays null until it is set below.
            int? scrollOffset = isNewItem ? (int?)null : MaxOf(0, -GetScrollOffset(scrollHost).Y);
            bool updateStarted = TryEndUpdate();
            // canEdit selects the decode-options branch further down, and it requires a non-null
            // item that IsReady accepts.
            bool canEdit = e != null && IsReady(e);

            try
            {
                if (isNewItem)
                {
                    ReleaseResources();
                    LoadDocument((ImageDockContent)currentItem);
                    RefreshLayout((ImageDockContent)currentItem);
                    UpdateBounds((ImageDockContent)currentItem);
                    // For a new item the offset passed to EndUpdate is 0 when e is null or
                    // floating, and GetUawIndex(e) otherwise.
                    scrollOffset = e == null || IsFloating(e) ? 0 : GetUawIndex(e);
                }

                bool hasImage = e != null && (HasImageSet(e) || HasRawData(e));
                bool hasAdjustments = HasAdjustments(e);
                bool bindPending = canEdit && IsMarked(e);
                // adjustments stays null whenever hasAdjustments is false, so every later null
                // check on it also covers items without adjustments.
                ImageAdjustments adjustments = hasAdjustments ? (ImageAdjustments)GetAdjustments(e) : null;
                if (canEdit && adjustments != null)
                {
                    // The page is bound only for an editable item that has adjustments, and
                    // bindPending comes from IsMarked.
                    BindPage(e, e.Options, bindPending, true);
                }

                // Each of these three flags is false when there are no adjustments, which hides
                // the matching nodes below.
                IsCollapsed = adjustments != null && IsSupportedFormat(adjustments);
                IsInitialized = adjustments != null && IsSupportedVersion(adjustments);
                IsRefreshPending = adjustments != null && IsSupportedMode(adjustments);
                // The timer is stopped and ItemCb cleared only on a change of item. This test has
                // to come before currentItem = e, because after that assignment it would always be
                // false.
                if (currentItem != e)
                {
                    if (AutoRefreshTimer != null)
                    {
                        StopTimer(AutoRefreshTimer);
                    }
                    ItemCb = null;
                }
                currentItem = e;
                isReadOnly = canEdit;
                IsSorted = hasImage;
                isBusy = hasAdjustments;
                // isUpdating stays true through every control write below and is cleared only in
                // the finally block.
                isUpdating = true;
                UpdateSectionStates(canEdit, hasImage, hasAdjustments);
                CommitFlags(e);
                SetShown(RootNode, canEdit);
                SetShown(FolderNode, hasImage);
                SetShown(FileNode, canEdit);
                SetShown(ImageNode, hasAdjustments && IsCollapsed);
                SetShown(TextNode, hasAdjustments && IsInitialized);
                SetShown(NumberNode, hasAdjustments && IsRefreshPending);

                // If the support check fails, smoothing is switched off in the adjustments object
                // itself. IsSmoothing then returns false, and DefaultNode is hidden.
                bool supportOk = hasAdjustments && CheckSupport();
                if (!CheckSupport() && adjustments != null)
                {
                    SetSmoothing(adjustments, false);
                }
                IsLayoutValid = supportOk && adjustments != null && IsSmoothing(adjustments);
                SetShown(DefaultNode, IsLayoutValid);

                // Each adjustment is clamped into its field's range before it is written. For
                // example, a sharpen amount of 10 is shown as 5, and a smoothing radius of -3 is
                // shown as 0.
                if (adjustments != null)
                {
                    SetDecimalValue(ItemI, Clamp(ToDecimal(GetSmoothingRadius(adjustments)), 0m, 5000m));
                    SetDecimalValue(ItemJ, Clamp(ToDecimal(GetSharpenAmount(adjustments)), 0.25m, 5m));
                    SetFieldEnabled(ItemK, HasRadiusLimit(adjustments));
                    SetDecimalValue(ItemL, Clamp(ToDecimal(GetSharpenThreshold(adjustments)), 0.25m, 5m));
                    SetFieldEnabled(ItemM, IsEdgeEnhanced(adjustments));
                    SetDecimalValue(ItemN, Clamp(ConvertIntToDecimal(GetKernelSize(adjustments)), 1m, 100m));
                    SetDecimalValue(ItemO, Clamp(ToDecimal(GetGainX(adjustments)), 0m, 100m));
                    SetDecimalValue(ItemP, Clamp(ToDecimal(GetGainY(adjustments)), 0m, 200m));
                    SetDecimalValue(ItemQ, Clamp(ToDecimal(GetOffsetX(adjustments)), 0m, 5m));
                    // The output side maps to a page index: Top gives 1, Right 2, Bottom 3, and
                    // any other value 0.
                    SetPageIndex(ItemR, GetOutputFormat(adjustments) == AnchorSide.Top ? 1
                        : GetOutputFormat(adjustments) == AnchorSide.Right ? 2
                        : GetOutputFormat(adjustments) == AnchorSide.Bottom ? 3 : 0);
                    SetDecimalValue(ItemS, Clamp(ToDecimal(GetOffsetY(adjustments)), 0m, 1m));
                    SetDecimalValue(ItemT, Clamp(ToDecimal(GetScaleX(adjustments)), 3m, 7m));
                    // The scale is shown in thousandths. For example, 0.25 becomes 250, and
                    // anything above 1 is capped at 1000.
                    SetDecimalValue(ItemU, Clamp(MultiplyDecimal(ToDecimal(GetScaleY(adjustments)), 1000m), 0m, 1000m));
                    SetDecimalValue(ItemV, Clamp(MultiplyDecimal(ToDecimal(GetAlphaLevel(adjustments)), 1000m), 0m, 1000m));
                    // The blend mode maps to a page index: the enum default gives 0, Blue 1, Red
                    // 2, and any other value 3.
                    SetPageIndex(ItemW, GetBlendMode(adjustments) == default(ChannelMap) ? 0
                        : GetBlendMode(adjustments) == ChannelMap.Blue ? 1
                        : GetBlendMode(adjustments) == ChannelMap.Red ? 2 : 3);
                    SetFieldEnabled(ItemX, IsInverted(adjustments));
                    SetFieldEnabled(ItemY, IsMirrored(adjustments));
                    SetDecimalValue(ItemZ, Clamp(ToDecimal(GetRotationAngle(adjustments)), 0m, 100m));
                    SetFieldEnabled(ItemAa, IsClipped(adjustments));
                    SetDecimalValue(ItemAb, Clamp(ToDecimal(GetBrightness(adjustments)), 0.1m, 4.0m));
                    SetDecimalValue(ItemAc, Clamp(ConvertIntToDecimal(GetContrastLevel(adjustments)), 0m, 256m));
                    SetDecimalValue(ItemAd, Clamp(ConvertIntToDecimal(GetHueShift(adjustments)), 0m, 256m));
                    // The color-space page index is 1 for Fit, 2 for Fill, and 0 otherwise.
                    SetPageIndex(ItemAe, GetColorSpace(adjustments) == BoundsBox.Fit ? 1
                        : GetColorSpace(adjustments) == BoundsBox.Fill ? 2 : 0);
                    SetDecimalValue(ItemAf, Clamp(ConvertIntToDecimal(GetChannelCount(adjustments)), 0m, 100m));
                    SetDecimalValue(ItemAg, Clamp(ConvertIntToDecimal(GetBitDepth(adjustments)), 1m, 1024m));
                    SetDecimalValue(ItemAh, Clamp(ToDecimal(GetSaturation(adjustments)), 0.1m, 4.0m));
                    SetDecimalValue(ItemAi, Clamp(ConvertIntToDecimal(GetTileSize(adjustments)), 0m, 256m));
                    SetDecimalValue(ItemAj, Clamp(ConvertIntToDecimal(GetPadding(adjustments)), 0m, 256m));
                    // The interpolation page index is 1 for AdobeRgb, 2 for ProPhoto, and 0
                    // otherwise.
                    SetPageIndex(ItemAk, GetInterpolationMode(adjustments) == ColorSpace.AdobeRgb ? 1
                        : GetInterpolationMode(adjustments) == ColorSpace.ProPhoto ? 2 : 0);
                    SetDecimalValue(ItemAl, Clamp(ConvertIntToDecimal(GetIterations(adjustments)), 0m, 100m));
                    SetDecimalValue(ItemAm, Clamp(ConvertIntToDecimal(GetSampleCount(adjustments)), 1m, 1024m));
                    SetDecimalValue(ItemAn, Clamp(ToDecimal(GetThresholdLow(adjustments)), 0.1m, 4.0m));
                    SetDecimalValue(ItemAo, Clamp(ToDecimal(GetThresholdHigh(adjustments)), 0.000m, 0.500m));
                    SetDecimalValue(ItemAp, Clamp(ConvertIntToDecimal(GetEdgeWidth(adjustments)), 0m, 100m));
                    SetDecimalValue(ItemAq, Clamp(ConvertIntToDecimal(GetEdgeHeight(adjustments)), 0m, 99m));
                    SetDecimalValue(ItemAr, Clamp(ConvertIntToDecimal(GetKernelRadius(adjustments)), 1m, 100m));
                    SetDecimalValue(ItemAs, Clamp(ConvertIntToDecimal(GetOverlap(adjustments)), 0m, 255m));
                    SetDecimalValue(ItemAt, Clamp(ConvertIntToDecimal(GetIndexOffset(adjustments)), 1m, 255m));
                    SetDecimalValue(ItemAu, Clamp(ConvertIntToDecimal(GetLevelCount(adjustments)), 0m, 2047m));
                    SetDecimalValue(ItemAv, Clamp(ConvertIntToDecimal(GetLaneCount(adjustments)), 0m, 255m));
                    SetDecimalValue(ItemAw, Clamp(ConvertIntToDecimal(GetStrideSize(adjustments)), 1m, 255m));
                    SetDecimalValue(ItemAx, Clamp(ConvertIntToDecimal(GetRowCount(adjustments)), 0m, 2047m));
                    SetDecimalValue(ItemAy, Clamp(ConvertIntToDecimal(GetColumnCount(adjustments)), 0m, 999m));
                    SetDecimalValue(ItemAz, Clamp(ConvertIntToDecimal(GetMaxValue(adjustments)), 1m, 1000m));
                    SetDecimalValue(ItemBa, Clamp(ConvertIntToDecimal(GetMinValue(adjustments)), 0m, 100m));
                    SetDecimalValue(ItemBb, Clamp(ConvertIntToDecimal(GetMidpoint(adjustments)), 0m, 100m));
                    SetDecimalValue(ItemBc, Clamp(ConvertIntToDecimal(GetWindowSize(adjustments)), 0m, 8m));
                    SetDecimalValue(ItemBd, Clamp(ConvertIntToDecimal(GetRetryCount(adjustments)), 0m, 2047m));
                    SetDecimalValue(ItemBe, Clamp(ConvertIntToDecimal(GetTimeoutSeconds(adjustments)), 1m, 2047m));
                    // The enum value is cast to int and limited to 0 or 1, so an out-of-range
                    // value lands on the nearer page.
                    SetPageIndex(ItemBf, ClampInt((int)GetRegionInfo(adjustments), 0, 1));
                    SetFieldEnabled(ItemBg, IsAutoAdjust(adjustments));
                    SetPageIndex(ItemBh, ClampInt((int)GetFilterKind(adjustments), 0, 1));
                    SetDecimalValue(ItemBi, Clamp(ToDecimal(GetDecayRate(adjustments)), 1m, 100m));
                    SetDecimalValue(ItemBj, Clamp(ToDecimal(GetGainFactor(adjustments)), 1m, 100m));
                    SetDecimalValue(ItemBk, Clamp(ToDecimal(GetBiasValue(adjustments)), 0.8m, 4.0m));
                    SetFieldEnabled(ItemBl, IsReversed(adjustments));
                    // ItemBm is enabled only when the adjustments are stabilized and not reversed.
                    SetFieldEnabled(ItemBm, IsStabilized(adjustments) && !IsReversed(adjustments));
                    // Seven flags fill positions 0 through 6 of ItemBn, in this order.
                    SetFlagAt(ItemBn, 0, ReadLwbFlag(adjustments));
                    SetFlagAt(ItemBn, 1, ReadLwdFlag(adjustments));
                    SetFlagAt(ItemBn, 2, ReadLwfFlag(adjustments));
                    SetFlagAt(ItemBn, 3, ReadLwhFlag(adjustments));
                    SetFlagAt(ItemBn, 4, ReadLwjFlag(adjustments));
                    SetFlagAt(ItemBn, 5, ReadLwlFlag(adjustments));
                    SetFlagAt(ItemBn, 6, ReadLwnFlag(adjustments));
                    SetDecimalValue(ItemBo, Clamp(ToDecimal(ReadLwpValue(adjustments)), 0m, 1.5m));
                    SetFieldEnabled(ItemBp, ReadLwrFlag(adjustments));
                    SetDecimalValue(ItemBq, Clamp(ToDecimal(ReadLwtValue(adjustments)), 0.005m, 0.08m));
                    SetDecimalValue(ItemBr, Clamp(ToDecimal(ReadLwvValue(adjustments)), 0.02m, 0.20m));
                    SetDecimalValue(ItemBs, Clamp(ToDecimal(ReadLwxValue(adjustments)), 0m, 0.05m));
                    // The layout is refreshed once, after all the adjustment fields have been
                    // written.
                    RefreshLayout();
                }

                // ApplyMeasures runs before the three branches split, so it applies on every path
                // that gets past the guard.
                ApplyMeasures(e, hasImage);

                // This branch is for a ready item. It fills the decode fields from e.Options and
                // returns, but the finally block still runs.
                if (canEdit)
                {
                    FilterPanel.DecodeRequest request = e.Options;
                    // Both dimensions are clamped to 1 to 65536, so zero or negative values show
                    // as 1.
                    SetLevelQ(StatusLabel, Clamp(ConvertIntToDecimal(request.RawHeight), 1m, 65536m));
                    SetLevelS(StatusLabel, Clamp(ConvertIntToDecimal(request.TopMargin), 1m, 65536m));
                    SetItemIndex(ValueText, ClampInt(request.ColorCount, 0, 4));
                    SetItemIndex(TooltipText, ClampInt(request.BlackLevel, 0, 1));
                    SetItemIndex(HintText, BitDepthToIndex(request.RawWidth));
                    // When the request holds the default pattern, a pattern is derived from
                    // RawWidth instead.
                    FilterPanel.BayerPattern pattern = request.Pattern == default(FilterPanel.BayerPattern)
                        ? ToSlotCode(request.RawWidth)
                        : request.Pattern;
                    SetItemIndex(NoteText, PatternToIndex(pattern));
                    UpdatePatternNote(pattern, request.RawWidth);
                    // Clamping to 0 through int.MaxValue only lifts negative crop values to 0.
                    SetNlValue(SummaryText, Clamp(ConvertIntToDecimal(request.CropX), 0m, int.MaxValue));
                    IsLoaded = false;
                    SetTagValue(SummaryText, null);
                    ApplyState(request);
                    SetNlValue(BufferC, Clamp(ConvertIntToDecimal(GetPfpCode(request)), 1m, 300m));
                    // BufferC is activated when the item is active or the request's Contrast is
                    // nonzero.
                    SetActivated(BufferC, IsActive(e) || request.Contrast != 0);
                    int profileIndex = ClampInt((int)request.Profile, 0, 2);
                    // request.Exif is replaced by ConvertRecord's result before it is turned into
                    // an index.
                    request.Exif = ConvertRecord(request.Exif);
                    // The name list is filled before GetNameCount is read, so the demosaic index
                    // is clamped against the current list.
                    SetNameList(ExtraB, GetModeNames());
                    int demosaicIndex = ClampInt((int)request.Exif, 0, GetNameCount(ExtraB) - 1);
                    SetItemIndex(ExtraA, profileIndex);
                    SetItemIndex(ExtraB, demosaicIndex);
                    SetDecimalValue(ExtraC, Clamp(ToDecimal(request.Saturation), 0m, 100m));
                    UpdateDisplay(request.Profile, request.Exif);
                    int bitDepth = request.RawWidth;
                    // RawWidth serves as the bit depth. Its maximum level sets the scale and
                    // ItemB's maximum before any level values are written.
                    decimal maxLevel = GetMaxValueForBits(bitDepth);
                    AdjustScale(maxLevel);
                    SetMaximum(ItemB, maxLevel);

                    // If no adjustments were read above, they are fetched again from e here.
                    ImageAdjustments levels = adjustments ?? (ImageAdjustments)GetAdjustments(e);
                    if (levels != null)
                    {
                        // Levels are first scaled to the bit depth and then clamped into 0 through
                        // maxLevel.
                        MarginLeft = ScaleLevel(GetMarginLeft(levels), bitDepth);
                        MarginTop = ScaleLevel(GetMarginTop(levels), bitDepth);
                        MarginLeft = Clamp(MarginLeft, 0m, maxLevel);
                        MarginTop = Clamp(MarginTop, 0m, maxLevel);
                    }
                    else
                    {
                        // Without levels, the range defaults to the full span from 0 to maxLevel.
                        MarginLeft = 0m;
                        MarginTop = maxLevel;
                    }
                    SetDecimalValue(ItemA, MarginLeft);
                    SetDecimalValue(ItemB, MarginTop);

                    if (levels != null)
                    {
                        // Each of these three values is rounded and limited to 0 through 16.
                        // Without levels, each defaults to 1 below.
                        MarginRight = Clamp(RoundToDecimal(GetMarginRight(levels)), 0m, 16m);
                        MarginBottom = Clamp(RoundToDecimal(GetMarginBottom(levels)), 0m, 16m);
                        ThresholdValue = Clamp(RoundToDecimal(GetThreshold(levels)), 0m, 16m);
                    }
                    else
                    {
                        MarginRight = 1m;
                        MarginBottom = 1m;
                        ThresholdValue = 1m;
                    }
                    SetDecimalValue(ItemC, MarginRight);
                    SetDecimalValue(ItemD, MarginBottom);
                    SetDecimalValue(ItemE, ThresholdValue);

                    // Without levels, ApplyEntry gets a scale of 1.0, index 0, a null source and
                    // true as its last argument. Otherwise the scale is clamped to 0.1 through 10.
                    ApplyEntry(
                        levels == null ? 1.0m : Clamp(ToDecimal(GetEntryScale(levels)), 0.1m, 10.0m),
                        levels == null ? 0 : GetEntryIndex(levels),
                        levels,
                        levels == null);
                    ApplyPageState(e, request, true);
                    return;
                }

                // This branch is for an item that has adjustments but is not ready. It uses fixed
                // 8-bit decode defaults instead of a request.
                if (hasAdjustments)
                {
                    ImageAdjustments pageAdjustments = (ImageAdjustments)GetAdjustments(e);
                    // The image's own width and height are used when it has one, and 1280 by 720
                    // when it does not.
                    SetLevelQ(StatusLabel, ConvertIntToDecimal(GetImage(e) == null ? 1280 : GetImageWidth(GetImage(e))));
                    SetLevelS(StatusLabel, ConvertIntToDecimal(GetImage(e) == null ? 720 : GetImageHeight(GetImage(e))));
                    SetItemIndex(ValueText, 0);
                    SetItemIndex(TooltipText, 0);
                    SetItemIndex(HintText, 0);
                    SetItemIndex(NoteText, PatternToIndex(FilterPanel.BayerPattern.Rggb));
                    UpdatePatternNote(FilterPanel.BayerPattern.Rggb, 8);
                    SetNlValue(SummaryText, 0m);
                    IsLoaded = false;
                    SetTagValue(SummaryText, null);
                    SetNlValue(BufferC, 30m);
                    SetActivated(BufferC, false);
                    SetItemIndex(ExtraA, 0);
                    SetItemIndex(ExtraB, 0);
                    SetDecimalValue(ExtraC, 100m);
                    UpdateDisplay(default(RenderMode), default(DemosaicMode));
                    // The levels here are on an 8-bit scale. The stored margins are treated as
                    // fractions of 255; for example, 0.2 times 255 gives 51.
                    AdjustScale(255m);
                    MarginLeft = Clamp(RoundToDecimal(ToDoubleValue(GetMarginLeft(pageAdjustments)) * 255d), 0m, 255m);
                    MarginTop = Clamp(RoundToDecimal(ToDoubleValue(GetMarginTop(pageAdjustments)) * 255d), 0m, 255m);
                    SetDecimalValue(ItemA, MarginLeft);
                    // In each branch ItemB's maximum is set before its value, so the value is
                    // written against the new range.
                    SetMaximum(ItemB, 255m);
                    SetDecimalValue(ItemB, MarginTop);
                    MarginRight = Clamp(RoundToDecimal(GetMarginRight(pageAdjustments)), 0m, 16m);
                    MarginBottom = Clamp(RoundToDecimal(GetMarginBottom(pageAdjustments)), 0m, 16m);
                    ThresholdValue = Clamp(RoundToDecimal(GetThreshold(pageAdjustments)), 0m, 16m);
                    SetDecimalValue(ItemC, MarginRight);
                    SetDecimalValue(ItemD, MarginBottom);
                    SetDecimalValue(ItemE, ThresholdValue);
                    ApplyEntry(Clamp(ToDecimal(GetEntryScale(pageAdjustments)), 0.1m, 10.0m), GetEntryIndex(pageAdjustments), pageAdjustments, false);
                    return;
                }

                // This is the fallback when the item is not ready and has no adjustments, and it
                // also covers a null item. It applies fixed defaults.
                SetLevelQ(StatusLabel, 1280m);
                SetLevelS(StatusLabel, 720m);
                SetItemIndex(ValueText, 0);
                SetItemIndex(TooltipText, 0);
                SetItemIndex(HintText, 3);
                // HintText is set to index 3 first, and its resulting value is read back to pick
                // the pattern and the note.
                FilterPanel.BayerPattern selectedPattern = ToSlotCode(ToInt32(GetItemValue(HintText)));
                SetItemIndex(NoteText, PatternToIndex(selectedPattern));
                UpdatePatternNote(selectedPattern, ToInt32(GetItemValue(HintText)));
                SetNlValue(SummaryText, 0m);
                IsLoaded = false;
                SetTagValue(SummaryText, null);
                SetNlValue(BufferC, 30m);
                SetActivated(BufferC, false);
                SetItemIndex(ExtraA, 0);
                SetItemIndex(ExtraB, 0);
                SetDecimalValue(ExtraC, 100m);
                UpdateDisplay(default(RenderMode), default(DemosaicMode));
                // The default range is based on 14 bits, and ItemB and MarginTop are both set to
                // the top of that range.
                decimal defaultMaxLevel = GetMaxValueForBits(14);
                AdjustScale(defaultMaxLevel);
                SetDecimalValue(ItemA, 0m);
                SetMaximum(ItemB, defaultMaxLevel);
                SetDecimalValue(ItemB, GetMaximum(ItemB));
                MarginLeft = 0m;
                MarginTop = GetMaximum(ItemB);
                SetDecimalValue(ItemC, 1m);
                SetDecimalValue(ItemD, 1m);
                SetDecimalValue(ItemE, 1m);
                MarginRight = 1m;
                MarginBottom = 1m;
                ThresholdValue = 1m;
                // The entry is reset to scale 1.0 and index 0, with no source.
                ApplyEntry(1.0m, 0, null, true);
            }
            finally
            {
                // The finally block runs after every return inside the try. RootNode is checked
                // again because the block runs even if the try exits by an exception.
                if (RootNode != null)
                {
                    EndNodeUpdate(RootNode);
                }
                isUpdating = false;
                // EndUpdate receives the flag captured before the try and the scroll offset worked
                // out above, which is either the kept position or the new item's offset.
                EndUpdate(updateStarted, scrollOffset);
            }
        }
    }
}

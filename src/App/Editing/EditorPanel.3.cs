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
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEvent(ImageDockContent e)
        {
            // Each control is written below without its own null check. If any of them is missing,
            // the whole refresh is skipped rather than left half applied.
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

            bool isNewItem = currentItem != e;
            // The scroll position is kept only when the same document is shown again. The Y value
            // is negated and floored at 0, so a raw Y of -120 restores to 120, and a positive Y
            // restores to 0.
            int? scrollOffset = isNewItem ? (int?)null : MaxOf(0, -GetScrollPosition(scrollHost).Y);
            // The result is handed to EndUpdate in the finally block, so the begin/end pairing
            // holds on every return path and on exceptions.
            bool updateStarted = TryEndUpdate();
            bool canEdit = e != null && CanEdit(e);

            try
            {
                if (isNewItem)
                {
                    ReleaseResources();
                    // Before currentItem is reassigned it still refers to the document being left,
                    // so these calls act on the outgoing document. Moving them below the
                    // assignment at 82 would make them act on the incoming one.
                    LoadDocument((ImageDockContent)currentItem);
                    RefreshLayout((ImageDockContent)currentItem);
                    UpdateBounds((ImageDockContent)currentItem);
                    // For a new document the offset is taken from the document itself, or reset to
                    // 0 when there is none or it is floating. This replaces the null set at 47.
                    scrollOffset = e == null || IsFloating(e) ? 0 : GetScrollOffset(e);
                }

                bool hasImage = e != null && (HasImage(e) || HasRawData(e));
                bool hasAdjustments = HasAdjustments(e);
                bool bindPending = canEdit && HasPendingPage(e);
                ImageAdjustments adjustments = hasAdjustments ? (ImageAdjustments)GetAdjustments(e) : null;
                if (canEdit && adjustments != null)
                {
                    BindPage(e, e.Options, bindPending, true);
                }

                IsCollapsed = adjustments != null && GetCollapsed(adjustments);
                IsInitialized = adjustments != null && GetInitialized(adjustments);
                IsRefreshPending = adjustments != null && GetRefreshPending(adjustments);
                // currentItem has not been reassigned yet, so this matches isNewItem. The
                // auto-refresh timer and ItemCb are reset only when the document changes.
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
                // isUpdating stays true until the finally block, for the whole time the controls
                // are being filled. That gives change handlers a flag that marks these writes as
                // programmatic.
                isUpdating = true;
                UpdateSectionStates(canEdit, hasImage, hasAdjustments);
                CommitFlags(e);
                SetVisible(RootNode, canEdit);
                SetVisible(FolderNode, hasImage);
                SetVisible(FileNode, canEdit);
                SetVisible(ImageNode, hasAdjustments && IsCollapsed);
                SetVisible(TextNode, hasAdjustments && IsInitialized);
                SetVisible(NumberNode, hasAdjustments && IsRefreshPending);

                bool supportOk = hasAdjustments && CheckSupport();
                // CheckSupport is called twice, once at 96 and again here. When support is
                // unavailable, the stored adjustments are forced to false so that they match the
                // hidden section.
                if (!CheckSupport() && adjustments != null)
                {
                    ApplySupport(adjustments, false);
                }
                // Layout validity needs support, adjustments and the stored flag all at once. If
                // any one is missing, DefaultNode is hidden.
                IsLayoutValid = supportOk && adjustments != null && GetLayoutValid(adjustments);
                SetVisible(DefaultNode, IsLayoutValid);

                if (adjustments != null)
                {
                    SetValue(ItemI, Clamp(ToDecimal(GetItemI(adjustments)), 0m, 5000m));
                    SetValue(ItemJ, Clamp(ToDecimal(GetItemJ(adjustments)), 0.25m, 5m));
                    SetChecked(ItemK, GetItemK(adjustments));
                    SetValue(ItemL, Clamp(ToDecimal(GetItemL(adjustments)), 0.25m, 5m));
                    SetChecked(ItemM, GetItemM(adjustments));
                    SetValue(ItemN, Clamp(IntToDecimal(GetItemN(adjustments)), 1m, 100m));
                    SetValue(ItemO, Clamp(ToDecimal(GetItemO(adjustments)), 0m, 100m));
                    SetValue(ItemP, Clamp(ToDecimal(GetItemP(adjustments)), 0m, 200m));
                    SetValue(ItemQ, Clamp(ToDecimal(GetItemQ(adjustments)), 0m, 5m));
                    // Anchor sides map to option indexes Top=1, Right=2 and Bottom=3. Every other
                    // side, including the default, falls to 0.
                    SetOptionIndex(ItemR, GetItemR(adjustments) == AnchorSide.Top ? 1
                        : GetItemR(adjustments) == AnchorSide.Right ? 2
                        : GetItemR(adjustments) == AnchorSide.Bottom ? 3 : 0);
                    SetValue(ItemS, Clamp(ToDecimal(GetItemS(adjustments)), 0m, 1m));
                    SetValue(ItemT, Clamp(ToDecimal(GetItemT(adjustments)), 3m, 7m));
                    // The stored values are fractions while the controls hold thousandths. For
                    // example, 0.375 is shown as 375, and anything above 1.0 is capped at 1000.
                    SetValue(ItemU, Clamp(Multiply(ToDecimal(GetItemU(adjustments)), 1000m), 0m, 1000m));
                    SetValue(ItemV, Clamp(Multiply(ToDecimal(GetItemV(adjustments)), 1000m), 0m, 1000m));
                    // The default ChannelMap maps to 0, Blue to 1 and Red to 2. Any other value
                    // falls to 3.
                    SetOptionIndex(ItemW, GetItemW(adjustments) == default(ChannelMap) ? 0
                        : GetItemW(adjustments) == ChannelMap.Blue ? 1
                        : GetItemW(adjustments) == ChannelMap.Red ? 2 : 3);
                    SetChecked(ItemX, GetItemX(adjustments));
                    SetChecked(ItemY, GetItemY(adjustments));
                    SetValue(ItemZ, Clamp(ToDecimal(GetItemZ(adjustments)), 0m, 100m));
                    SetChecked(ItemAa, GetItemAa(adjustments));
                    SetValue(ItemAb, Clamp(ToDecimal(GetItemAb(adjustments)), 0.1m, 4.0m));
                    SetValue(ItemAc, Clamp(IntToDecimal(GetItemAc(adjustments)), 0m, 256m));
                    SetValue(ItemAd, Clamp(IntToDecimal(GetItemAd(adjustments)), 0m, 256m));
                    SetOptionIndex(ItemAe, GetItemAe(adjustments) == BoundsBox.Fit ? 1
                        : GetItemAe(adjustments) == BoundsBox.Fill ? 2 : 0);
                    SetValue(ItemAf, Clamp(IntToDecimal(GetItemAf(adjustments)), 0m, 100m));
                    SetValue(ItemAg, Clamp(IntToDecimal(GetItemAg(adjustments)), 1m, 1024m));
                    SetValue(ItemAh, Clamp(ToDecimal(GetItemAh(adjustments)), 0.1m, 4.0m));
                    SetValue(ItemAi, Clamp(IntToDecimal(GetItemAi(adjustments)), 0m, 256m));
                    SetValue(ItemAj, Clamp(IntToDecimal(GetItemAj(adjustments)), 0m, 256m));
                    SetOptionIndex(ItemAk, GetItemAk(adjustments) == ColorSpace.AdobeRgb ? 1
                        : GetItemAk(adjustments) == ColorSpace.ProPhoto ? 2 : 0);
                    SetValue(ItemAl, Clamp(IntToDecimal(GetItemAl(adjustments)), 0m, 100m));
                    SetValue(ItemAm, Clamp(IntToDecimal(GetItemAm(adjustments)), 1m, 1024m));
                    SetValue(ItemAn, Clamp(ToDecimal(GetItemAn(adjustments)), 0.1m, 4.0m));
                    SetValue(ItemAo, Clamp(ToDecimal(GetItemAo(adjustments)), 0.000m, 0.500m));
                    SetValue(ItemAp, Clamp(IntToDecimal(GetItemAp(adjustments)), 0m, 100m));
                    SetValue(ItemAq, Clamp(IntToDecimal(GetItemAq(adjustments)), 0m, 99m));
                    SetValue(ItemAr, Clamp(IntToDecimal(GetItemAr(adjustments)), 1m, 100m));
                    SetValue(ItemAs, Clamp(IntToDecimal(GetItemAs(adjustments)), 0m, 255m));
                    SetValue(ItemAt, Clamp(IntToDecimal(GetItemAt(adjustments)), 1m, 255m));
                    SetValue(ItemAu, Clamp(IntToDecimal(GetItemAu(adjustments)), 0m, 2047m));
                    SetValue(ItemAv, Clamp(IntToDecimal(GetItemAv(adjustments)), 0m, 255m));
                    SetValue(ItemAw, Clamp(IntToDecimal(GetItemAw(adjustments)), 1m, 255m));
                    SetValue(ItemAx, Clamp(IntToDecimal(GetItemAx(adjustments)), 0m, 2047m));
                    SetValue(ItemAy, Clamp(IntToDecimal(GetItemAy(adjustments)), 0m, 999m));
                    SetValue(ItemAz, Clamp(IntToDecimal(GetItemAz(adjustments)), 1m, 1000m));
                    SetValue(ItemBa, Clamp(IntToDecimal(GetItemBa(adjustments)), 0m, 100m));
                    SetValue(ItemBb, Clamp(IntToDecimal(GetItemBb(adjustments)), 0m, 100m));
                    SetValue(ItemBc, Clamp(IntToDecimal(GetItemBc(adjustments)), 0m, 8m));
                    SetValue(ItemBd, Clamp(IntToDecimal(GetItemBd(adjustments)), 0m, 2047m));
                    SetValue(ItemBe, Clamp(IntToDecimal(GetItemBe(adjustments)), 1m, 2047m));
                    SetOptionIndex(ItemBf, ClampInt((int)GetItemBf(adjustments), 0, 1));
                    SetChecked(ItemBg, GetItemBg(adjustments));
                    SetOptionIndex(ItemBh, ClampInt((int)GetItemBh(adjustments), 0, 1));
                    SetValue(ItemBi, Clamp(ToDecimal(GetItemBi(adjustments)), 1m, 100m));
                    SetValue(ItemBj, Clamp(ToDecimal(GetItemBj(adjustments)), 1m, 100m));
                    SetValue(ItemBk, Clamp(ToDecimal(GetItemBk(adjustments)), 0.8m, 4.0m));
                    SetChecked(ItemBl, GetItemBl(adjustments));
                    // ItemBm is only shown as checked when ItemBl is off, so the two never appear
                    // checked together.
                    SetChecked(ItemBm, GetItemBm(adjustments) && !GetItemBl(adjustments));
                    SetEntry(ItemBn, 0, GetEntry0(adjustments));
                    SetEntry(ItemBn, 1, GetEntry1(adjustments));
                    SetEntry(ItemBn, 2, GetEntry2(adjustments));
                    SetEntry(ItemBn, 3, GetEntry3(adjustments));
                    SetEntry(ItemBn, 4, GetEntry4(adjustments));
                    SetEntry(ItemBn, 5, GetEntry5(adjustments));
                    SetEntry(ItemBn, 6, GetEntry6(adjustments));
                    SetValue(ItemBo, Clamp(ToDecimal(GetItemBo(adjustments)), 0m, 1.5m));
                    SetChecked(ItemBp, GetItemBp(adjustments));
                    SetValue(ItemBq, Clamp(ToDecimal(GetItemBq(adjustments)), 0.005m, 0.08m));
                    SetValue(ItemBr, Clamp(ToDecimal(GetItemBr(adjustments)), 0.02m, 0.20m));
                    SetValue(ItemBs, Clamp(ToDecimal(GetItemBs(adjustments)), 0m, 0.05m));
                    // This is called once after all the adjustment controls have been set, rather
                    // than after each one.
                    RefreshLayout();
                }

                ApplyMeasures(e, hasImage);

                if (canEdit)
                {
                    FilterPanel.DecodeRequest request = e.Options;
                    SetWidthValue(StatusLabel, Clamp(IntToDecimal(request.RawHeight), 1m, 65536m));
                    SetHeightValue(StatusLabel, Clamp(IntToDecimal(request.TopMargin), 1m, 65536m));
                    SetSelectedIndex(ValueText, ClampInt(request.ColorCount, 0, 4));
                    SetSelectedIndex(TooltipText, ClampInt(request.BlackLevel, 0, 1));
                    SetSelectedIndex(HintText, GetBitDepthIndex(request.RawWidth));
                    // When no pattern is stored, a pattern is derived from RawWidth, which is also
                    // passed to GetBitDepthIndex and GetMaxLevel here. The derived pattern is used
                    // for both the selection and ApplyPattern, so the two always agree.
                    FilterPanel.BayerPattern pattern = request.Pattern == default(FilterPanel.BayerPattern)
                        ? GetDefaultPattern(request.RawWidth)
                        : request.Pattern;
                    SetSelectedIndex(NoteText, GetPatternIndex(pattern));
                    ApplyPattern(pattern, request.RawWidth);
                    SetNumber(SummaryText, Clamp(IntToDecimal(request.CropX), 0m, int.MaxValue));
                    // IsLoaded is cleared and the SummaryText tag is dropped in all three
                    // branches. That way, state from the previous document is never carried over.
                    IsLoaded = false;
                    SetTag(SummaryText, null);
                    ApplyState(request);
                    SetNumber(BufferC, Clamp(IntToDecimal(GetRate(request)), 1m, 300m));
                    // The rate control stays editable when the document says so or when Contrast
                    // is nonzero. Otherwise it shows the value but is disabled.
                    SetEnabled(BufferC, IsAlwaysEnabled(e) || request.Contrast != 0);
                    int profileIndex = ClampInt((int)request.Profile, 0, 2);
                    // The demosaic mode is normalized and written back into the request before the
                    // list is filled. The clamp at 208 then uses the current item count, so an
                    // empty list gives an upper bound of -1.
                    request.Exif = NormalizeDemosaicMode(request.Exif);
                    SetItems(ExtraB, GetDemosaicModes());
                    int demosaicIndex = ClampInt((int)request.Exif, 0, GetItemCount(ExtraB) - 1);
                    SetSelectedIndex(ExtraA, profileIndex);
                    SetSelectedIndex(ExtraB, demosaicIndex);
                    SetValue(ExtraC, Clamp(ToDecimal(request.Saturation), 0m, 100m));
                    UpdateDisplay(request.Profile, request.Exif);
                    int bitDepth = request.RawWidth;
                    // maxLevel depends on the request bit depth. Levels are scaled to that depth
                    // and clamped to it, and ItemB's maximum must be set before its value at 232
                    // so the value is not rejected.
                    decimal maxLevel = GetMaxLevel(bitDepth);
                    AdjustScale(maxLevel);
                    SetMaximum(ItemB, maxLevel);

                    // Adjustments are fetched again here in case the earlier fetch was skipped.
                    // When there are none, levels reset to the full range 0..maxLevel with
                    // multipliers of 1.
                    ImageAdjustments levels = adjustments ?? (ImageAdjustments)GetAdjustments(e);
                    if (levels != null)
                    {
                        MarginLeft = ScaleLevel(GetMarginLeft(levels), bitDepth);
                        MarginTop = ScaleLevel(GetMarginTop(levels), bitDepth);
                        MarginLeft = Clamp(MarginLeft, 0m, maxLevel);
                        MarginTop = Clamp(MarginTop, 0m, maxLevel);
                    }
                    else
                    {
                        MarginLeft = 0m;
                        MarginTop = maxLevel;
                    }
                    SetValue(ItemA, MarginLeft);
                    SetValue(ItemB, MarginTop);

                    if (levels != null)
                    {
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
                    SetValue(ItemC, MarginRight);
                    SetValue(ItemD, MarginBottom);
                    SetValue(ItemE, ThresholdValue);

                    // With no levels, the entry uses scale 1.0 and index 0, and the final flag
                    // marks it as a default.
                    ApplyEntry(
                        levels == null ? 1.0m : Clamp(ToDecimal(GetEntryScale(levels)), 0.1m, 10.0m),
                        levels == null ? 0 : GetEntryIndex(levels),
                        levels,
                        levels == null);
                    ApplyPageState(e, request, true);
                    // Each branch returns on its own, so the branches are exclusive: editable
                    // request, then adjustments only, then plain defaults.
                    return;
                }

                if (hasAdjustments)
                {
                    ImageAdjustments pageAdjustments = (ImageAdjustments)GetAdjustments(e);
                    // Without a source image, the size falls back to 1280x720.
                    SetWidthValue(StatusLabel, IntToDecimal(GetSourceImage(e) == null ? 1280 : GetImageWidth(GetSourceImage(e))));
                    SetHeightValue(StatusLabel, IntToDecimal(GetSourceImage(e) == null ? 720 : GetImageHeight(GetSourceImage(e))));
                    SetSelectedIndex(ValueText, 0);
                    SetSelectedIndex(TooltipText, 0);
                    SetSelectedIndex(HintText, 0);
                    SetSelectedIndex(NoteText, GetPatternIndex(FilterPanel.BayerPattern.Rggb));
                    ApplyPattern(FilterPanel.BayerPattern.Rggb, 8);
                    SetNumber(SummaryText, 0m);
                    IsLoaded = false;
                    SetTag(SummaryText, null);
                    SetNumber(BufferC, 30m);
                    SetEnabled(BufferC, false);
                    SetSelectedIndex(ExtraA, 0);
                    SetSelectedIndex(ExtraB, 0);
                    SetValue(ExtraC, 100m);
                    UpdateDisplay(default(RenderMode), default(DemosaicMode));
                    AdjustScale(255m);
                    // Here the stored levels are treated as fractions of an 8-bit range. For
                    // example, 0.5 becomes round(127.5), clamped to 0..255.
                    MarginLeft = Clamp(RoundToDecimal(ToDouble(GetMarginLeft(pageAdjustments)) * 255d), 0m, 255m);
                    MarginTop = Clamp(RoundToDecimal(ToDouble(GetMarginTop(pageAdjustments)) * 255d), 0m, 255m);
                    SetValue(ItemA, MarginLeft);
                    // The maximum is set before the value so that 255 is accepted.
                    SetMaximum(ItemB, 255m);
                    SetValue(ItemB, MarginTop);
                    MarginRight = Clamp(RoundToDecimal(GetMarginRight(pageAdjustments)), 0m, 16m);
                    MarginBottom = Clamp(RoundToDecimal(GetMarginBottom(pageAdjustments)), 0m, 16m);
                    ThresholdValue = Clamp(RoundToDecimal(GetThreshold(pageAdjustments)), 0m, 16m);
                    SetValue(ItemC, MarginRight);
                    SetValue(ItemD, MarginBottom);
                    SetValue(ItemE, ThresholdValue);
                    ApplyEntry(Clamp(ToDecimal(GetEntryScale(pageAdjustments)), 0.1m, 10.0m), GetEntryIndex(pageAdjustments), pageAdjustments, false);
                    return;
                }

                SetWidthValue(StatusLabel, 1280m);
                SetHeightValue(StatusLabel, 720m);
                SetSelectedIndex(ValueText, 0);
                SetSelectedIndex(TooltipText, 0);
                SetSelectedIndex(HintText, 3);
                // The pattern follows the bit depth now selected at index 3 of HintText. It is
                // read back from the list instead of being hard-coded.
                FilterPanel.BayerPattern selectedPattern = GetDefaultPattern(ToInt32(GetSelectedItem(HintText)));
                SetSelectedIndex(NoteText, GetPatternIndex(selectedPattern));
                ApplyPattern(selectedPattern, ToInt32(GetSelectedItem(HintText)));
                SetNumber(SummaryText, 0m);
                IsLoaded = false;
                SetTag(SummaryText, null);
                SetNumber(BufferC, 30m);
                SetEnabled(BufferC, false);
                SetSelectedIndex(ExtraA, 0);
                SetSelectedIndex(ExtraB, 0);
                SetValue(ExtraC, 100m);
                UpdateDisplay(default(RenderMode), default(DemosaicMode));
                // With nothing loaded, the level range defaults to a 14-bit depth. ItemB is then
                // set to its own maximum, and MarginTop mirrors it.
                decimal defaultMaxLevel = GetMaxLevel(14);
                AdjustScale(defaultMaxLevel);
                SetValue(ItemA, 0m);
                SetMaximum(ItemB, defaultMaxLevel);
                SetValue(ItemB, GetMaximum(ItemB));
                MarginLeft = 0m;
                MarginTop = GetMaximum(ItemB);
                SetValue(ItemC, 1m);
                SetValue(ItemD, 1m);
                SetValue(ItemE, 1m);
                MarginRight = 1m;
                MarginBottom = 1m;
                ThresholdValue = 1m;
                ApplyEntry(1.0m, 0, null, true);
            }
            finally
            {
                // This null check is kept because the finally block also runs when an exception
                // escapes.
                if (RootNode != null)
                {
                    EndNodeUpdate(RootNode);
                }
                isUpdating = false;
                EndUpdate(updateStarted, scrollOffset);
            }
        }
    }
}

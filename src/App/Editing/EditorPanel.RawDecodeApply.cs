/*
 * Moves raw-decode settings between an image dock content's DecodeRequest options and the panel's
 * controls, and applies them. ApplyValues pushes stored options into the controls under an
 * isUpdating guard, while BuildState reads the controls back into a copy of the options. When
 * RawWidth changes, BuildState rescales the stored level pairs and the margin limits between bit
 * depths through RoundToPrecision and MaxForBits. TryComputeRange checks that the data size splits
 * into whole frames, and TryApplyEntry dispatches a request and installs the resulting sampler as
 * the content's animation. The two event handlers skip events raised while isUpdating is set, stop
 * a timer and then re-apply or re-validate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using App.Exporting;
using App.Packaging;
using Common;
using Common2;
using Contracts;
using ImageFilters2;
using ImageProcessing;
using Imaging7;
using Rendering2;
using Rendering5;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyValues(ImageDockContent content)
        {
            // Returns without touching any control when there is no content or StatusLabel is
            // missing.
            if (content == null || StatusLabel == null)
            {
                return;
            }

            // The previous flag is saved and restored in finally rather than cleared, so a nested
            // call cannot end an outer update early; the handlers below check isUpdating and
            // ignore events raised by these programmatic sets.
            bool wasUpdating = isUpdating;
            isUpdating = true;
            try
            {
                FilterPanel.DecodeRequest options = content.Options;
                // A non-positive RawHeight is shown as 1, then clamped to 1..65536; for example 0
                // becomes 1 and 70000 becomes 65536.
                SetLevelQ(StatusLabel, Clamp(ToDecimal(options.RawHeight <= 0
                    ? 1
                    : options.RawHeight), decimal.One, new decimal(65536)));
                SetLevelS(StatusLabel, Clamp(ToDecimal(options.TopMargin <= 0
                    ? 1
                    : options.TopMargin), decimal.One, new decimal(65536)));
                SetIhvText(StatusLabel, null);

                if (ValueText != null)
                {
                    // ColorCount is clamped to the item range 0..4, so a stored 7 selects index 4.
                    SetItemIndex(ValueText, ClampInt(options.ColorCount, 0, 4));
                }
                if (TooltipText != null)
                {
                    SetItemIndex(TooltipText, ClampInt(options.BlackLevel, 0, 1));
                }
                if (HintText != null)
                {
                    SetItemIndex(HintText, BitDepthToIndex(options.RawWidth));
                }

                // When Pattern is None, a pattern is derived from RawWidth through ToSlotCode.
                // Only the derived value reaches NoteText and UpdatePatternNote; options.Pattern
                // itself stays None.
                FilterPanel.BayerPattern pattern = options.Pattern == FilterPanel.BayerPattern.None
                    ? ToSlotCode(options.RawWidth)
                    : options.Pattern;
                if (NoteText != null)
                {
                    SetItemIndex(NoteText, PatternToIndex(pattern));
                }
                if (SummaryText != null)
                {
                    // CropX is clamped to be non-negative, so a stored -5 shows as 0.
                    SetNumericValue(SummaryText, Clamp(ToDecimal(options.CropX), decimal.Zero,
                        new decimal(int.MaxValue)));
                    SetLabelText(SummaryText, null);
                }

                IsLoaded = false;
                if (BufferA != null && BufferB != null)
                {
                    // ApplyState runs only when both buffers exist, matching BuildState, which
                    // reads IsJfuSet(BufferA) and BufferB's value.
                    ApplyState(options);
                }
                if (BufferC != null)
                {
                    // The value shown comes from GetPfpCode and is clamped to 1..300, not read
                    // from a stored field.
                    SetNumericValue(BufferC, Clamp(ToDecimal(GetPfpCode(options)), decimal.One, new decimal(300)));
                }

                UpdatePatternNote(pattern, options.RawWidth);
                // The scale follows the maximum value for the current RawWidth.
                AdjustScale(GetMaxValueForBits(options.RawWidth));
            }
            finally
            {
                isUpdating = wasUpdating;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryApplyEntry(ImageDockContent content, FilterPanel.DecodeRequest request, int index)
        {
            // Fails silently, with no dialog, when there is no content or its current value is
            // empty.
            if (content == null)
            {
                return false;
            }
            if (IsNullOrEmptyText(GetCurrentValue(content)))
            {
                return false;
            }

            // The request is altered before dispatch: Contrast is forced to 1 and Make is taken
            // from the content's current value.
            request.Contrast = 1;
            request.Make = (string)GetCurrentValue(content);

            StackSampler sampler;
            string error;
            // Dispatches with Relaxed matching and a one-element array holding the current value.
            // On failure the returned error is shown with a resource title, and the method returns
            // false before any content state changes.
            if (!ResultResolver.TryDispatchResult(request, MatchMode.Relaxed, new string[]
            {
                    (string)GetCurrentValue(content)
            }, GetPfpCode(request), IsSingleFrame(request), content, out sampler, out error))
            {
                MessageDialogs.ShowMessage(error, CastValue(GetResource(137054)), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand, true);
                return false;
            }

            // Only after a successful dispatch are the content's options replaced, using
            // ImageCodec.CopyState of the request.
            content.Options = ImageCodec.CopyState(request, true);
            // The title joins the value's base name, a resource string, the index and another
            // resource string.
            SetTitle(content, ConcatText(GetBaseName(GetCurrentValue(content)), GetResource(137094), index.ToString(),
                GetResource(124074)));
            SetModified(content, true);
            SetAnimation(content, new AnimationPlayer(sampler, 5));
            InvokeUim(content);
            content.RequestClose(true);
            InvokeUko(content);

            // Detaching and then attaching re-registers the content with ItemBz.
            if (ItemBz != null)
            {
                DetachItem(ItemBz, content);
                AttachItem(ItemBz, content);
            }

            HandleEvent(content);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryComputeRange(ImageDockContent content, FilterPanel.DecodeRequest request, out int frameCount, out
            string error)
        {
            // Defaults are set first, so each early true return reports one frame and no error.
            frameCount = 1;
            error = null;
            if (content == null)
            {
                return true;
            }
            // A non-positive WhiteLevel skips the size check entirely.
            if (request.WhiteLevel <= 0)
            {
                return true;
            }

            ImageHeader header;
            // Header creation uses Strict matching, unlike the Relaxed dispatch in TryApplyEntry.
            if (!ImageHeader.TryCreate(request, MatchMode.Strict, out header, out error))
            {
                return false;
            }

            // A non-positive size is a failure, with the error text coming from ComputeOffset.
            long dataSize = ComputeOffset(content, request, out error);
            if (dataSize <= 0L)
            {
                return false;
            }
            // GetAfyoIndex(header) acts as the size of one frame; a zero or negative size is
            // rejected before it is used as a divisor.
            if (GetAfyoIndex(header) <= 0)
            {
                error = (string)GetResource(137112);
                return false;
            }
            // The data must hold at least one frame and be an exact multiple of the frame size.
            // For example, 900 with a frame size of 300 gives 3 frames, while 1000 fails with a
            // remainder of 100.
            if (dataSize < GetAfyoIndex(header) || dataSize % GetAfyoIndex(header) != 0L)
            {
                error = (string)FormatText(GetResource(137162), new object[]
                {
                        request.RawHeight, request.TopMargin, request.RawWidth, request.Pattern,
                        GetAfyoIndex(header), dataSize
                });
                return false;
            }

            long frames = dataSize / GetAfyoIndex(header);
            // The frame count must fit in an int before the cast below.
            if (frames > int.MaxValue)
            {
                error = (string)GetResource(137490);
                return false;
            }

            frameCount = MaxOf(1, (int)frames);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private FilterPanel.DecodeRequest BuildState(ImageDockContent content)
        {
            // Works on a copy of the stored options. previousWidth is captured before the controls
            // overwrite RawWidth.
            FilterPanel.DecodeRequest request = ImageCodec.CopyState(content.Options, true);
            int previousWidth = request.RawWidth;
            // IsReady is read once, so every branch below sees the same value.
            bool ready = IsReady();

            request.RawHeight = ToInt32Value(GetIhpAmount(StatusLabel));
            request.TopMargin = ToInt32Value(GetIhrAmount(StatusLabel));
            request.ColorCount = ClampInt(GetItemValue(ValueText), 0, 4);
            request.BlackLevel = ClampInt(GetItemValue(TooltipText), 0, 1);
            request.RawWidth = ToInt32(GetItemValue(HintText));
            request.Pattern = IndexToPattern(GetJcxCount(NoteText));
            request.WhiteLevel = GetPdmCode(request);
            request.CropX = ToInt32Value(GetNumericValue(SummaryText));
            // LeftMargin is 0 when IsJfuSet(BufferA) holds; otherwise it takes BufferB's value.
            request.LeftMargin = IsJfuSet(BufferA) ? 0 : ToInt32Value(GetNumericValue(BufferB));
            // Without BufferC, the value falls back to GetPfpCode of the request built so far.
            request.NoiseLevel = BufferC == null ? GetPfpCode(request) : ToInt32Value(GetNumericValue(BufferC));
            request.Make = (string)GetCurrentValue(content);

            // On a width change, UpdateLimits runs only when not ready, but FillArrays always
            // rescales the request's arrays.
            if (previousWidth != request.RawWidth)
            {
                if (!ready)
                {
                    UpdateLimits(content, previousWidth, request.RawWidth);
                }
                FillArrays(ref request, previousWidth, ready);
            }

            WriteFlags(content, request, ready);
            return request;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteFlags(ImageDockContent content, FilterPanel.DecodeRequest request, bool enabled)
        {
            if (content == null)
            {
                return;
            }

            ImageAdjustments adjustments = (ImageAdjustments)GetAdjustments(content);
            // The flag always follows enabled, but the bounds are written only when enabled,
            // scaled for RawWidth. IsCollapsed is left unchanged when content is null.
            SetLqlFlag(adjustments, enabled);
            if (enabled)
            {
                SetLowerBound(adjustments, ScaleLxi(GetLowerLevel(request), request.RawWidth));
                SetUpperBound(adjustments, ScaleLxi(GetUpperLevel(request), request.RawWidth));
            }

            IsCollapsed = enabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateLimits(ImageDockContent content, int oldBits, int newBits)
        {
            // Converts MarginLeft and MarginTop from the old bit depth to the new one.
            ushort oldMax = MaxForBits(oldBits);
            ushort newMax = MaxForBits(newBits);
            ushort lower = (ushort)ScaleToUshort(MarginLeft, oldBits);
            ushort upper = (ushort)ScaleToUshort(MarginTop, oldBits);
            ushort scaledLower = RoundToPrecision(lower, oldBits, newBits, oldMax, newMax);
            ushort scaledUpper = RoundToPrecision(upper, oldBits, newBits, oldMax, newMax);

            // Keeps upper strictly above lower. If it is not, upper is raised to newMax, and if
            // that still fails, lower becomes newMax - 1. For example, at 8 bits with both at 255,
            // the result is lower 254 and upper 255. MaxForBits never returns 0, so the
            // subtraction cannot wrap.
            if (scaledUpper <= scaledLower)
            {
                scaledUpper = newMax;
                if (scaledUpper <= scaledLower && scaledLower > 0)
                {
                    scaledLower = (ushort)(scaledUpper - 1);
                }
            }

            // The margins are written back even when content is null; only the adjustments need
            // content.
            MarginLeft = ScaleFromUshort(scaledLower, newBits);
            MarginTop = ScaleFromUshort(scaledUpper, newBits);

            if (content == null)
            {
                return;
            }

            ImageAdjustments adjustments = (ImageAdjustments)GetAdjustments(content);
            SetLowerBound(adjustments, ScaleLxi(scaledLower, newBits));
            SetUpperBound(adjustments, ScaleLxi(scaledUpper, newBits));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FillArrays(ref FilterPanel.DecodeRequest request, int oldBits, bool enabled)
        {
            // RawImage and CurveTable are handled as four lower and upper pairs. A missing or
            // short RawImage becomes four zeros, and a missing or short CurveTable becomes four
            // copies of the old maximum.
            ushort newMax = MaxForBits(request.RawWidth);
            ushort oldMax = MaxForBits(oldBits);

            if (request.RawImage == null || request.RawImage.Length < 4)
            {
                request.RawImage = new ushort[4];
            }
            if (request.CurveTable == null || request.CurveTable.Length < 4)
            {
                request.CurveTable = new ushort[]
                {
                        oldMax, oldMax, oldMax, oldMax
                };
            }

            // Each pair is rescaled and then held to the same rule as UpdateLimits, with each
            // CurveTable entry kept above its RawImage entry.
            for (int index = 0; index < 4; index++)
            {
                request.RawImage[index] = RoundToPrecision(request.RawImage[index], oldBits, request.RawWidth, oldMax, newMax);
                request.CurveTable[index] = RoundToPrecision(request.CurveTable[index], oldBits, request.RawWidth, oldMax, newMax);
                if (request.CurveTable[index] > request.RawImage[index])
                {
                    continue;
                }

                request.CurveTable[index] = newMax;
                if (request.CurveTable[index] <= request.RawImage[index] && request.RawImage[index] > 0)
                {
                    request.RawImage[index] = (ushort)(request.CurveTable[index] - 1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort RoundToPrecision(ushort value, int fromBits, int toBits, ushort fromMax, ushort
            toMax)
        {
            // A zero source maximum maps to 0.
            if (fromMax == 0)
            {
                return 0;
            }
            // Full scale maps to full scale: 4095 at 12 bits becomes 65535 at 16 bits, not the
            // 65520 a plain shift would give.
            if (value >= fromMax)
            {
                return toMax;
            }

            // A non-positive bit count is treated as 14, matching MaxForBits' 16383, and both
            // counts are clamped to 1..16. A missing target count keeps the source count.
            int sourceBits = MaxOf(1, MinOf(16, fromBits <=
                0 ? 14 : fromBits));
            int targetBits = MaxOf(1, MinOf(16, toBits <= 0
                ? sourceBits
                : toBits));
            int shift = targetBits - sourceBits;

            long result = value;
            if (shift > 0)
            {
                result <<= shift;
            }
            else if (shift < 0)
            {
                // Adding half the divisor before shifting rounds half up. For 14 to 12 bits the
                // shift is 2, so 10 becomes (10 + 2) >> 2 = 3.
                result = result + (1L << -shift - 1) >> -shift;
            }

            // Rounding can overshoot: 65534 from 16 to 8 bits gives (65534 + 128) >> 8 = 256,
            // which is clamped to 255.
            if (result > toMax)
            {
                return toMax;
            }
            if (result < 0L)
            {
                return 0;
            }
            return (ushort)result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ushort MaxForBits(int bits)
        {
            // Counts of 16 or more give 65535, non-positive counts give 16383, and others give
            // 2^bits - 1, for example 12 bits gives 4095.
            if (bits >= 16)
            {
                return 65535;
            }
            if (bits <= 0)
            {
                return 16383;
            }
            return (ushort)((1 << bits) - 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLoaded(object sender, EventArgs args)
        {
            // Ignores events during programmatic updates, when ItemBz is absent, or when
            // isReadOnly is false.
            if (isUpdating || ItemBz == null || !isReadOnly)
            {
                return;
            }

            StopTimer(ItemBt);
            ImageDockContent content = (ImageDockContent)currentItem;

            // IsDirty is true only while ApplySelection runs and is reset in finally, even if
            // ApplySelection throws.
            IsDirty = true;
            bool applied;
            try
            {
                applied = ApplySelection(content, true);
            }
            finally
            {
                IsDirty = false;
            }
            if (!applied)
            {
                return;
            }

            CaptureState();
            IsEnabledFlag = false;
            IsLoaded = false;
            // The primary buffer is drained only when Validate succeeds.
            if (Validate())
            {
                DrainPrimaryBuffer();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleChanged2(object sender, EventArgs args)
        {
            if (isUpdating || ItemBz == null || !isReadOnly)
            {
                return;
            }

            StopTimer(ItemBt);
            // Swaps the two StatusLabel amounts: the GetIhpAmount value goes to SetLevelS and the
            // GetIhrAmount value to SetLevelQ. Both are read before either is set.
            decimal first = GetIhpAmount(StatusLabel);
            decimal second = GetIhrAmount(StatusLabel);
            SetLevelQ(StatusLabel, second);
            SetLevelS(StatusLabel, first);
            // Here Validate's result is not checked, and the buffer is drained either way.
            Validate();
            IsEnabledFlag = false;
            DrainPrimaryBuffer();
        }
    }
}

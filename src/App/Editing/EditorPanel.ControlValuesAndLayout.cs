/*
 * Copies the editor's control values into the current item's adjustments, converts between bit
 * depths, list indices and Bayer patterns, and keeps the scroll host's children sized with the
 * header control last. ApplyControlValues reads each spinner, check state and list index, converts
 * it, and stores it through a setter, then calls UpdateBinding once at the end. Sample values move
 * between a bit depth's own range and a 16-bit range through ScaleToUshort and ScaleFromUshort,
 * which share GetMaxValueForBits. Layout requests enter through ScheduleLayout: with a window
 * handle it restarts RefreshTimer, whose tick runs RebuildLayout and then RequestScroll; without
 * one it runs UpdateLayoutPreservingScroll at once. Both layout paths capture the vertical scroll
 * offset first and reapply it last, and all of them check isSuspended, disposal and visibility
 * before touching scrollHost.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using ImageFilters2;
using ImageProcessing;

namespace App.Editing
{
    public partial class EditorPanel : UserControl
    {
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyControlValues(bool notify)
        {
            // Nothing is written and UpdateBinding is not called unless isBusy is set and an item
            // is current.
            if (!isBusy || currentItem == null)
            {
                return;
            }

            ImageAdjustments adjustments;
            // The stored state must be an ImageAdjustments, or this cast throws
            // InvalidCastException before any setter runs.
            adjustments = (ImageAdjustments) GetState(currentItem);
            // A failed support check forces IsLayoutValid to false before it is passed to
            // SetSmoothing; nothing here sets it back to true.
            if (!CheckSupport())
            {
                IsLayoutValid = false;
            }

            SetSmoothing(adjustments, IsLayoutValid);
            // Spinner values are decimals, so each goes through double and is then narrowed to
            // float.
            SetSharpenAmount(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemI)));
            SetSharpenThreshold(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemJ)));
            SetSharpenRadiusLimit5x5(adjustments, IsJfuSet(ItemK));
            SetEdgeStrength(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemL)));
            SetEdgeEnabled(adjustments, IsJfuSet(ItemM));
            SetEdgeRadius(adjustments, ToInt32Value(GetSpinnerValue(ItemN)));
            SetSaturation(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemO)));
            SetHueShift(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemP)));
            SetContrast(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemQ)));
            // List index 1 gives Top, 2 Right and 3 Bottom; any other index, including 0 or -1 for
            // no selection, gives Left.
            SetVignetteMask(adjustments, GetItemIndex(ItemR) == 1 ? da.AnchorSide.Top
                : GetItemIndex(ItemR) == 2 ? da.AnchorSide.Right
                : GetItemIndex(ItemR) == 3 ? da.AnchorSide.Bottom
                : da.AnchorSide.Left);
            SetVignetteStrength(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemS)));
            SetVignetteRadius(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemT)));
            // The spinner holds thousandths, so a spinner value of 250 is stored as 0.25.
            SetBrightness(adjustments, (float) ToDoubleValue(DivideAmount(GetSpinnerValue(ItemU), new decimal(1000))));
            // The lower limit uses the scale Y value already held in adjustments, because
            // SetScaleY only runs further down. With a stored scale Y of 1.0 and a spinner value
            // of 500, the result is max(1.001, 0.5) = 1.001.
            SetExposure(adjustments, MaxFloat(GetScaleY(adjustments) + 0.001f, (float) ToDoubleValue(DivideAmount(GetSpinnerValue(ItemV), new decimal(1000)))));
            // Index 0 gives None, 1 Blue and 2 Red; any other index, including -1, gives Green.
            SetOutputFormat(adjustments, GetItemIndex(ItemW) == 0 ? db.ChannelMap.None
                : GetItemIndex(ItemW) == 1 ? db.ChannelMap.Blue
                : GetItemIndex(ItemW) == 2 ? db.ChannelMap.Red
                : db.ChannelMap.Green);
            // This flag is read back from the channel map just stored on the line before, so it
            // has to stay after SetOutputFormat.
            SetVignetteEnabled(adjustments, GetBlendMode(adjustments) == db.ChannelMap.Red);
            SetDither(adjustments, IsJfuSet(ItemX));
            SetInvert(adjustments, IsJfuSet(ItemY));
            SetTint(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemZ)));
            SetGrayscale(adjustments, IsJfuSet(ItemAa));
            SetJpegQuality(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemAb)));
            SetBlurRadius(adjustments, ToInt32Value(GetSpinnerValue(ItemAc)));
            SetBlurPasses(adjustments, ToInt32Value(GetSpinnerValue(ItemAd)));
            // Index 1 gives Inner and 2 Outer; every other index gives None.
            SetLutPalette(adjustments, GetItemIndex(ItemAe) == 1 ? de.BoundsBox.Inner
                : GetItemIndex(ItemAe) == 2 ? de.BoundsBox.Outer
                : de.BoundsBox.None);
            SetLutSize(adjustments, ToInt32Value(GetSpinnerValue(ItemAf)));
            SetLutOffset(adjustments, ToInt32Value(GetSpinnerValue(ItemAg)));
            SetLutScale(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemAh)));
            SetBorderWidth(adjustments, ToInt32Value(GetSpinnerValue(ItemAi)));
            SetBorderStyle(adjustments, ToInt32Value(GetSpinnerValue(ItemAj)));
            // Index 1 gives Hsv and 2 Lab; every other index falls back to Rgb.
            SetMetadataBlock(adjustments, GetItemIndex(ItemAk) == 1 ? dd.ColorSpace.Hsv
                : GetItemIndex(ItemAk) == 2 ? dd.ColorSpace.Lab
                : dd.ColorSpace.Rgb);
            SetTileWidth(adjustments, ToInt32Value(GetSpinnerValue(ItemAl)));
            SetTileHeight(adjustments, ToInt32Value(GetSpinnerValue(ItemAm)));
            SetScaleX(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemAn)));
            SetScaleY(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemAo)));
            SetRotation(adjustments, ToInt32Value(GetSpinnerValue(ItemAp)));
            SetCropLeft(adjustments, ToInt32Value(GetSpinnerValue(ItemAq)));
            // The lower limit is the value set on the line before plus one, so this setting always
            // stays strictly above it. The same pattern is used with SetThreadCount, PmIntSetterC,
            // PmIntSetterF and PmIntSetterK, so each of those setters has to keep running after
            // its partner.
            SetCropTop(adjustments, MaxOf(GetEdgeHeight(adjustments) + 1, ToInt32Value(GetSpinnerValue(ItemAr))));
            SetPngLevel(adjustments, ToInt32Value(GetSpinnerValue(ItemAs)));
            SetThreadCount(adjustments, MaxOf(GetOverlap(adjustments) + 1, ToInt32Value(GetSpinnerValue(ItemAt))));
            PmIntSetterA(adjustments, ToInt32Value(GetSpinnerValue(ItemAu)));
            PmIntSetterB(adjustments, ToInt32Value(GetSpinnerValue(ItemAv)));
            PmIntSetterC(adjustments, MaxOf(GetLaneCount(adjustments) + 1, ToInt32Value(GetSpinnerValue(ItemAw))));
            PmIntSetterD(adjustments, ToInt32Value(GetSpinnerValue(ItemAx)));
            PmIntSetterE(adjustments, ToInt32Value(GetSpinnerValue(ItemAy)));
            PmIntSetterF(adjustments, MaxOf(GetColumnCount(adjustments) + 1, ToInt32Value(GetSpinnerValue(ItemAz))));
            PmIntSetterG(adjustments, ToInt32Value(GetSpinnerValue(ItemBa)));
            PmIntSetterH(adjustments, ToInt32Value(GetSpinnerValue(ItemBb)));
            PmIntSetterI(adjustments, ToInt32Value(GetSpinnerValue(ItemBc)));
            PmIntSetterJ(adjustments, ToInt32Value(GetSpinnerValue(ItemBd)));
            PmIntSetterK(adjustments, MaxOf(GetRetryCount(adjustments) + 1, ToInt32Value(GetSpinnerValue(ItemBe))));
            // Only index 1 selects Logarithmic; every other index selects Linear.
            ForwardPmChannelValue(adjustments, GetItemIndex(ItemBf) == 1 ? cz.ChannelValue.Logarithmic : cz.ChannelValue.Linear);
            ForwardPmFlagA(adjustments, IsJfuSet(ItemBg));
            // Only index 1 selects Additive; every other index selects Normal.
            ForwardPmBlendMode(adjustments, GetItemIndex(ItemBh) == 1 ? dc.BlendMode.Additive : dc.BlendMode.Normal);
            ForwardPmFloatA(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBi)));
            ForwardPmFloatB(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBj)));
            ForwardPmFloatC(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBk)));
            ForwardPmFlagB(adjustments, IsJfuSet(ItemBl));
            // FlagC is set only when ItemBm is checked and ItemBl is not, so FlagB and FlagC are
            // never both true.
            ForwardPmFlagC(adjustments, IsJfuSet(ItemBm) && !IsJfuSet(ItemBl));
            // Entries 0 to 6 of ItemBn feed flags D to J in that order, so reordering the list's
            // entries changes which flag each entry drives.
            ForwardPmFlagD(adjustments, QueryPmEnabled(ItemBn, 0));
            ForwardPmFlagE(adjustments, QueryPmEnabled(ItemBn, 1));
            ForwardPmFlagF(adjustments, QueryPmEnabled(ItemBn, 2));
            ForwardPmFlagG(adjustments, QueryPmEnabled(ItemBn, 3));
            ForwardPmFlagH(adjustments, QueryPmEnabled(ItemBn, 4));
            ForwardPmFlagI(adjustments, QueryPmEnabled(ItemBn, 5));
            ForwardPmFlagJ(adjustments, QueryPmEnabled(ItemBn, 6));
            ForwardPmFloatD(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBo)));
            ForwardPmFlagK(adjustments, IsJfuSet(ItemBp));
            ForwardPmFloatE(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBq)));
            ForwardPmFloatF(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBr)));
            ForwardPmFloatG(adjustments, (float) ToDoubleValue(GetSpinnerValue(ItemBs)));
            // Runs once, after every setter, so the binding sees the full set of values; notify is
            // passed through unchanged.
            UpdateBinding(notify, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int Clamp(int value, int min, int max)
        {
            // The lower bound is tested first, so when min exceeds max it wins: with min 10 and
            // max 5, a value of 7 returns 10 and a value of 20 returns 5.
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int BitDepthToIndex(int bits)
        {
            // The supported even depths from 8 to 24 map to indices 0 to 8, that is (bits - 8) /
            // 2. Any other depth, such as 9 or 32, gives index 3, which IndexToBitDepth turns back
            // into 14.
            switch (bits)
            {
                case 8:
                    return 0;
                case 10:
                    return 1;
                case 12:
                    return 2;
                case 14:
                    return 3;
                case 16:
                    return 4;
                case 18:
                    return 5;
                case 20:
                    return 6;
                case 22:
                    return 7;
                case 24:
                    return 8;
                default:
                    return 3;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int IndexToBitDepth(int index)
        {
            // This is the inverse of BitDepthToIndex. An index outside 0 to 8 gives 14 bits, the
            // same fallback BitDepthToIndex uses, so an unknown value settles on 14 bits in both
            // directions.
            switch (index)
            {
                case 0:
                    return 8;
                case 1:
                    return 10;
                case 2:
                    return 12;
                case 3:
                    return 14;
                case 4:
                    return 16;
                case 5:
                    return 18;
                case 6:
                    return 20;
                case 7:
                    return 22;
                case 8:
                    return 24;
                default:
                    return 14;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int PatternToIndex(FilterPanel.BayerPattern pattern)
        {
            // Only three patterns have list indices. Every other pattern, Bggr included, maps to
            // index 1, which IndexToPattern turns into Grbg.
            switch (pattern)
            {
                case FilterPanel.BayerPattern.Rggb:
                    return 0;
                case FilterPanel.BayerPattern.Grbg:
                    return 1;
                case FilterPanel.BayerPattern.Gbrg:
                    return 2;
                default:
                    return 1;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static FilterPanel.BayerPattern IndexToPattern(int index)
        {
            // Index 1 and every unlisted index both give Grbg, matching the fallback in
            // PatternToIndex.
            switch (index)
            {
                case 0:
                    return FilterPanel.BayerPattern.Rggb;
                case 1:
                    return FilterPanel.BayerPattern.Grbg;
                case 2:
                    return FilterPanel.BayerPattern.Gbrg;
                default:
                    return FilterPanel.BayerPattern.Grbg;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdatePatternNote(FilterPanel.BayerPattern pattern, int bits)
        {
            // The method does nothing when no note control exists.
            if (NoteText == null)
            {
                return;
            }

            SetCurveModeName(NoteText, null);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetPatternName(FilterPanel.BayerPattern pattern)
        {
            // Each of the eight patterns has its own resource entry. An unlisted value reuses the
            // Grbg entry.
            switch (pattern)
            {
                case FilterPanel.BayerPattern.Rggb:
                    return (string) CastValue(GetResource(129614));
                case FilterPanel.BayerPattern.Grbg:
                    return (string) CastValue(GetResource(129650));
                case FilterPanel.BayerPattern.Gbrg:
                    return (string) CastValue(GetResource(129688));
                case FilterPanel.BayerPattern.Bggr:
                    return (string) CastValue(GetResource(138140));
                case FilterPanel.BayerPattern.Rgbg:
                    return (string) CastValue(GetResource(138174));
                case FilterPanel.BayerPattern.Grgb:
                    return (string) CastValue(GetResource(138208));
                case FilterPanel.BayerPattern.Gbgr:
                    return (string) CastValue(GetResource(138244));
                case FilterPanel.BayerPattern.Bgrg:
                    return (string) CastValue(GetResource(138280));
                default:
                    return (string) CastValue(GetResource(129650));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal GetMaxValue(int bits)
        {
            // Delegates unchanged, so both names follow the same rules for zero, negative and
            // oversized depths.
            return GetMaxValueForBits(bits);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal GetMaxValueForBits(int bits)
        {
            // A zero or negative depth returns 16383, the 14-bit maximum, which matches the 14-bit
            // fallback used by the index and bit helpers.
            if (bits <= 0)
            {
                return new decimal(16383);
            }

            int effectiveBits;
            // The depth is clamped to 1 to 24 before shifting. For example, 12 bits gives 4095,
            // and 30 bits is clamped to 24, giving 16777215.
            effectiveBits = MaxOf(1, MinOf(24, bits));
            return ConvertLongToDecimal((1L << effectiveBits) - 1L);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int GetEffectiveBits(int bits)
        {
            // Applies the same rules as GetMaxValueForBits but returns the bit count itself: 0 or
            // less gives 14, and 30 gives 24.
            if (bits <= 0)
            {
                return 14;
            }

            return MaxOf(1, MinOf(24, bits));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ScaleToUshort(decimal value, int bits)
        {
            int normalizedBits;
            normalizedBits = NormalizeInt(bits);
            decimal maxValue;
            maxValue = GetMaxValueForBits(bits);
            decimal clamped;
            // The input is clamped to the depth's range first, so a negative value becomes 0 and
            // an oversized value becomes the maximum.
            clamped = ClampDecimal(value, decimal.Zero, maxValue);
            // Above 16 bits, the value is rescaled to 0 to 65535, and half the maximum is added
            // before dividing so the result rounds to the nearest step. At 24 bits the maximum
            // 16777215 maps to 65535, and the product fits easily in a long. At 16 bits or fewer
            // the clamped value is returned as it is.
            if (normalizedBits > 16)
            {
                return (int) ((ConvertDecimalToLong(clamped) * 65535L + ConvertDecimalToLong(DivideAmount(maxValue, new decimal(2))))
                              / ConvertDecimalToLong(maxValue));
            }

            return ConvertDecimalToInt(clamped);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal ComputeDisplayValue(double value, int bits)
        {
            ushort scaled;
            // Routing through the 16-bit form means the displayed value is one that
            // ScaleFromUshort can produce from a stored sample.
            scaled = ComputePmUshort(value, bits);
            return ScaleFromUshort(scaled, bits);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal ScaleFromUshort(ushort value, int bits)
        {
            int normalizedBits;
            normalizedBits = NormalizeInt(bits);
            decimal maxValue;
            maxValue = GetMaxValueForBits(bits);
            // Reverses ScaleToUshort for depths above 16 bits: the sample is multiplied by the
            // maximum, 32767 (about half of 65535) is added for rounding, and the sum is divided
            // by 65535. At 16 bits or fewer the sample is returned unchanged.
            if (normalizedBits > 16)
            {
                return DivideAmount(ConvertLongToDecimal(value * ConvertDecimalToLong(maxValue) + 32767L), new decimal(65535));
            }

            return ConvertUshortToDecimal(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal GetCharValue(object values, int index)
        {
            // A null array, a negative index or an index past the end gives 0. Any non-null input
            // must be a char[], or the cast throws.
            if (values == null || index < 0)
            {
                return decimal.Zero;
            }

            if (index < ((Array) values).Length)
            {
                return ConvertUshortToDecimal(((char[]) values)[index]);
            }

            return decimal.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal GetCharScale(object values, int index)
        {
            // Elements are read in units of 1024, so 2048 gives a scale of 2 and 512 gives 0.5. A
            // missing array or element gives 1, which leaves a value unchanged.
            if (values == null || index < 0)
            {
                return decimal.One;
            }

            if (index < ((Array) values).Length)
            {
                return DivideAmount(ConvertUshortToDecimal(((char[]) values)[index]), new decimal(1024));
            }

            return decimal.One;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal GetPairScale(object values)
        {
            // With fewer than three elements the scale is 1. Otherwise elements 1 and 2 are added
            // as ints and divided by 2048, which averages their two 1024-based scales: 1024 and
            // 3072 give 2.
            if (values == null || ((Array) values).Length < 3)
            {
                return decimal.One;
            }

            return DivideAmount(ConvertIntToDecimal(((char[]) values)[1] + ((char[]) values)[2]), new decimal(2048));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ushort ToUshort(decimal value)
        {
            decimal clamped;
            // Clamping first keeps the conversion within range: -5 gives 0 and 70000 gives 65535.
            clamped = ClampDecimal(value, decimal.Zero, new decimal(65535));
            return ConvertDecimalToUshort(clamped);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static decimal ClampDecimal(decimal value, decimal min, decimal max)
        {
            // Same order as Clamp, so when min exceeds max, values below min return min.
            if (DecimalLessThan(value, min))
            {
                return min;
            }

            if (DecimalGreaterThan(value, max))
            {
                return max;
            }

            return value;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnsureHeaderLast()
        {
            // Without a header or a scroll host there is nothing to place.
            if (HeaderControl == null)
            {
                return;
            }

            if (scrollHost == null)
            {
                return;
            }

            // The width is set on every call, even when the header is already last.
            SetWidth2(HeaderControl, GetItemWidth());
            if (ControlsContain(GetChildControls(scrollHost), HeaderControl))
            {
                int lastIndex;
                // The last position is taken from GetArrangedCount, and the header is moved only
                // when it sits elsewhere, which avoids a needless reorder.
                lastIndex = GetArrangedCount(GetChildControls(scrollHost)) - 1;
                if (GetChildIndex2(GetChildControls(scrollHost), HeaderControl) == lastIndex)
                {
                    return;
                }

                SetChildIndex2(GetChildControls(scrollHost), HeaderControl, lastIndex);
            }
            else
            {
                // When the header is not yet a child of the host, it is added instead of moved.
                AddControl(GetChildControls(scrollHost), HeaderControl);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetItemWidth()
        {
            // The width is the host's client width minus its horizontal padding, but never less
            // than 120. A 300-pixel client with 10 pixels of padding gives 290, and a 100-pixel
            // client gives 120.
            return MaxOf(120,
                GetControlClientSize(scrollHost).Width - GetControlPadding(scrollHost).Horizontal);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResizeChildren()
        {
            int width;
            IEnumerator enumerator;
            width = GetItemWidth();
            // Every arranged child gets the same width, including the header if it is already
            // present.
            enumerator = (IEnumerator) GetArrangedEnumerator(GetChildControls(scrollHost));
            try
            {
                while (MoveNextElement(enumerator))
                {
                    Control control;
                    control = (Control) GetEnumeratorCurrent(enumerator);
                    SetWidth2(control, width);
                }
            }
            finally
            {
                // The enumerator is disposed in finally, so it is released even when SetWidth2
                // throws partway through.
                IDisposable disposable;
                disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    ReleaseResource(disposable);
                }
            }

            // Runs after the loop so that the header gets its width and its final position even
            // when it was not yet a child.
            EnsureHeaderLast();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RebuildLayout()
        {
            // Layout is skipped while suspended, after disposal, or while hidden, so queued timer
            // ticks are harmless then.
            if (isSuspended || IsControlDisposed(this) || !IsVisible(this))
            {
                return;
            }

            int scrollOffset;
            // The Y offset is negated and floored at 0: an offset of -240 is saved as 240, and a
            // positive offset is saved as 0.
            scrollOffset = MaxOf(0, -GetScrollOffset(scrollHost).Y);
            // Both the panel and the host are suspended, so resizing many children does not
            // trigger a layout pass for each one.
            SuspendControlLayout(this);
            SuspendControlLayoutAgain(scrollHost);
            try
            {
                ResizeChildren();
                RefreshLayoutHost(scrollHost);
            }
            finally
            {
                // The finally block restores visibility and layout even if resizing throws. The
                // saved scroll offset is applied after both layout passes, so it is the last value
                // set.
                SetVisible(scrollHost, true);
                ResumeControlLayout(this, true);
                PerformControlLayout(this);
                PerformControlLayoutAgain(scrollHost);
                SetLayoutHostValue(scrollHost, scrollOffset);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnRefreshTimerTick(object sender, EventArgs args)
        {
            // The timer is stopped first so that each schedule produces a single tick.
            StopTimer(RefreshTimer);
            RebuildLayout();
            RequestScroll();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateLayoutPreservingScroll()
        {
            // Same guards as RebuildLayout, plus a check that the host still exists and is not
            // disposed, since this path can run directly from ScheduleLayout.
            if (isSuspended || IsControlDisposed(this) || !IsVisible(this))
            {
                return;
            }

            if (scrollHost == null || HasBeenDisposed(scrollHost))
            {
                return;
            }

            // This synchronous path neither suspends layout nor forces extra layout passes. It
            // only resizes, refreshes and restores the scroll offset.
            int scrollOffset;
            scrollOffset = MaxOf(0, -GetScrollOffset(scrollHost).Y);
            ResizeChildren();
            RefreshLayoutHost(scrollHost);
            SetLayoutHostValue(scrollHost, scrollOffset);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ScheduleLayout()
        {
            if (isSuspended || IsControlDisposed(this) || scrollHost == null || !IsVisible(this))
            {
                return;
            }

            // Without a window handle, the layout is updated immediately rather than queued.
            if (!HandleExists(this))
            {
                UpdateLayoutPreservingScroll();
                return;
            }

            // Stopping before starting restarts the interval, so a burst of calls leads to a
            // single RebuildLayout after the last one.
            StopTimer(RefreshTimer);
            StartTimer(RefreshTimer);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RequestScroll()
        {
            // BeginInvoke needs a window handle, so the call is skipped before the handle exists
            // and while suspended, disposed or hidden.
            if (isSuspended || !HandleExists(this) || IsControlDisposed(this) || !IsVisible(this))
            {
                return;
            }

            // ProcessPendingScroll is queued on the control's thread instead of called directly,
            // so it runs after the current message finishes.
            BeginInvokeDelegate(this, new MethodInvoker(ProcessPendingScroll));
        }
    }
}

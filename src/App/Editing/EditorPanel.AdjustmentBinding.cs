/*
 * Maps a decode request's values into the per-page adjustment state, classifies requests by their
 * raw samples, curve, color matrix and exposure, and defers selection of the current item through
 * AutoRefreshTimer. BindPage fills an ImageAdjustments object from a DecodeRequest; ApplyPageState
 * calls it with merge off. UpdateBinding works on currentItem: it may call InvokeUdo, refreshes,
 * then either arms the timer through SetCurrentNode or cancels it, and last passes its pending
 * result to ApplyChanges. ItemCb holds the node waiting for the timer and is cleared wherever the
 * timer is stopped; OnChildChanged consumes it.
 */
using App.Docking3;
using Contracts;
using ImageProcessing;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using DecodeRequest = ImageFilters2.FilterPanel.DecodeRequest;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
	{
        /// <summary>
        /// Non-positive counts give 0. Inside the active level range (1 to 10 when extended, 1 to 4
        /// otherwise) an odd count is lowered by one before MaxOf with 1, so count 7 at level 3,
        /// not extended, becomes 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static int ComputeLevel(int count, int level, bool extended)
        {
            if (count <= 0)
                return 0;

            var inWideRange = extended && level >= 1 && level <= 10;
            var inNarrowRange = !extended && level >= 1 && level <= 4;
            if ((inWideRange || inNarrowRange) && count % 2 != 0)
                count--;
            return MaxOf(1, count);
        }

        /// <summary>
        /// Uses the same range test as ComputeLevel: false for non-positive counts, true outside
        /// the range, and inside it true only for even counts, which are the counts ComputeLevel
        /// does not decrement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool CheckParity(int count, int level, bool extended)
        {
            if (count <= 0)
                return false;

            var inWideRange = extended && level >= 1 && level <= 10;
            var inNarrowRange = !extended && level >= 1 && level <= 4;
            if (!(inWideRange || inNarrowRange))
                return true;
            return count % 2 == 0;
        }

        /// <summary>
        /// Null is false; otherwise any one of the readiness, engagement or image checks suffices,
        /// and a non-null frame is the last fallback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool HasResolvedTarget(object target)
        {
            if (target == null)
                return false;
            if (IsReady(target) || IsEngaged(target) || HasImage(target))
                return true;
            return GetFrame(target) != null;
        }

        /// <summary>
        /// Creates the state lazily on Source2, so later calls get the same object. A target that
        /// is not an ImageDockContent throws on the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ImageAdjustments GetOrCreateState(object target)
        {
            if (((ImageDockContent) target).Source2 == null)
                ((ImageDockContent) target).Source2 = new ImageAdjustments();
            return (ImageAdjustments) ((ImageDockContent) target).Source2;
        }

        /// <summary>
        /// With merge false, the three flags come only from what the state already holds; the
        /// request's flags are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ApplyPageState(ImageDockContent page, DecodeRequest request, bool copyBalance = true) =>
            BindPage(page, request, false, copyBalance);

        /// <summary>
        /// Without an ImageNode, readiness falls back to IsCollapsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IsReady() => ImageNode == null ? IsCollapsed : GetAhazFlag(ImageNode);

        [MethodImpl(MethodImplOptions.NoInlining)]
        void BindPage(ImageDockContent page, DecodeRequest request, bool merge, bool copyBalance = true)
        {
            if (page == null)
                return;

            var state = (ImageAdjustments) GetState(page);

            // These request flags matter only when merge is true.
            var first = IsGmtSet(request);
            var second = IsGmuSet(request) || request.IsLoaded;
            var third = IsGmvSet(request);

            // A flag already set in the state stays set; merge can only add the request's flag,
            // never clear one.
            var firstFlag = IsLqkSet(state) || (merge && first);
            var secondFlag = IsLqqSet(state) || (merge && second);
            var thirdFlag = IsLqySet(state) || (merge && third);

            SetLqlFlag(state, firstFlag);
            SetLqnValue(state, ScaleLxi(GetGmxValue(request), request.RawWidth));
            SetLumaGreen(state, ScaleLxi(GetGmyValue(request), request.RawWidth));
            SetClipHighlights(state, secondFlag);
            // Red and blue gains come from matrix positions 0 and 3, and green from the mean green
            // gain, each passed through ToScale.
            SetRedGain(state, (double) ToScale(GetGainAt(request.ColorMatrix, 0)));
            SetGreenGain(state, (double) ToScale(GetMeanGreenGain(request.ColorMatrix)));
            SetBlueGain(state, (double) ToScale(GetGainAt(request.ColorMatrix, 3)));
            SetDenoise(state, thirdFlag);
            // Invalid or non-positive exposures are stored as 1.
            SetGamma(state, GetNormalizedScale(request));
            SetNoiseLevel(state, request.FlashMode);
            // When the balance array is null, or copyBalance is false, the request's own array
            // reference is stored as is. Only a non-null array with copyBalance set goes through
            // CloneValues first.
            SetCurveTable(state, request.WhiteBalance == null || !copyBalance
                ? request.WhiteBalance
                : (ushort[]) CloneValues(request.WhiteBalance));
            SetCurveSize(state, request.Sharpness);
        }

        /// <summary>
        /// Null or not-ready targets are never detached, while a ready target with no state is. Any
        /// set flag, smoothing or curve data rules it out; otherwise it depends on HasImageChanges.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsDetached(object target)
        {
            if (target == null)
                return false;

            if (!IsReady(target))
                return false;

            var state = (ImageAdjustments) ((ImageDockContent) target).Source2;
            if (state == null)
                return true;

            if (IsLqkSet(state) || IsLqqSet(state) || IsLqySet(state) || IsSmoothing(state) || HasCurveData(state))
                return false;

            return !HasImageChanges(state);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool MatchesSequence(DecodeRequest request)
        {
            // A non-positive limit returns false before either array is examined.
            var limit = (int) RoundValue(MaxValueForBits(request.RawWidth));
            if (limit <= 0)
                return false;

            // Any non-zero raw sample, or any curve entry other than the limit, means a match. A
            // null array is skipped, so a request with both arrays null gives false.
            if (request.RawImage != null)
            {
                for (var i = 0; i < request.RawImage.Length; i++)
                    if (request.RawImage[i] != 0)
                        return true;
            }

            if (request.CurveTable != null)
            {
                for (var j = 0; j < request.CurveTable.Length; j++)
                    if (request.CurveTable[j] != limit)
                        return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ContainsValidData(DecodeRequest request)
        {
            if (request.ColorMatrix != null)
            {
                for (var index = 0; index < request.ColorMatrix.Length; index++)
                {
                    var value = request.ColorMatrix[index];
                    // A matrix holding only 0 and 1024 values, or a null matrix, gives false.
                    if (value != 0 && value != 1024)
                        return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool HasPositiveLength(DecodeRequest request)
        {
            // Flash mode 1 with a non-empty balance array is enough on its own.
            if (request.FlashMode == 1 && request.WhiteBalance != null && request.WhiteBalance.Length != 0)
                return true;

            // Otherwise the normalized exposure must differ from 1 by more than 0.000001, so an
            // exposure of -2, normalized to 1, gives false.
            return AbsValue(GetNormalizedScale(request) - 1.0f) > 0.000001f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static float GetNormalizedScale(DecodeRequest request)
        {
            // NaN, the values caught by IsInfinity, zero and negative exposures all fall back to a scale
            // of 1.
            if (IsNaN(request.Exposure) || IsInfinity(request.Exposure) || request.Exposure <= 0f)
                return 1;

            return request.Exposure;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ushort GetFirstCode(DecodeRequest request)
        {
            // Null or empty raw data yields 0.
            if (request.RawImage == null || request.RawImage.Length == 0)
                return 0;

            return request.RawImage[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ushort GetMaskValue(DecodeRequest request)
        {
            // A non-empty curve table's first entry takes precedence over the bit width.
            if (request.CurveTable != null && request.CurveTable.Length > 0)
            {
                return request.CurveTable[0];
            }

            // Widths of 16 or more give 0xFFFF, since 2 to the width minus 1 would not fit in a
            // ushort; otherwise width 12 gives 4095, and non-positive widths give 0x3FFF.
            if (request.RawWidth >= 16)
                return 0xFFFF;
            if (request.RawWidth <= 0)
                return 0x3FFF;
            return (ushort)((1 << request.RawWidth) - 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateBinding(bool enabled, bool rebind = true)
        {
            if (!enabled || currentItem == null)
                return;

            // Pending requires rebind, readiness and a running item; it reaches ApplyChanges at
            // the end, so TrackEntry happens only in that case.
            var attached = rebind && IsReady(currentItem);
            var pending = attached && IsRunning(currentItem);

            if (attached)
                InvokeUdo(currentItem);

            // If the item is neither valid nor connected it is repainted, and RefreshPending then
            // receives false.
            var refreshed = IsValid(currentItem);
            if (!refreshed)
                refreshed = IsConnected(currentItem);

            if (!refreshed)
                RepaintAll(currentItem);

            RefreshPending(refreshed);

            // Rebinding arms the deferred selection; otherwise any selection still waiting is
            // cancelled.
            if (rebind)
            {
                SetCurrentNode((ImageDockContent) currentItem);
            }
            else if (AutoRefreshTimer != null)
            {
                StopTimer(AutoRefreshTimer);
                ItemCb = null;
            }

            ApplyChanges(pending);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RefreshPending(bool refreshed)
        {
            // Returns early when the current item or ItemBz's value is disposed or missing.
            if (currentItem != null && IsItemDisposed(currentItem))
                return;

            if (ItemBz == null || GetWntValue(ItemBz) == null || HasBeenDisposed(GetWntValue(ItemBz)))
                return;

            // CanAcceptDrop is tried only after a successful refresh; InvokeSwb is the fallback
            // whenever it is skipped or returns false.
            var handled = refreshed && CanAcceptDrop(GetWntValue(ItemBz), currentItem, IsReady(currentItem));
            if (!handled)
                InvokeSwb(GetWntValue(ItemBz));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void SetCurrentNode(ImageDockContent node)
        {
            if (AutoRefreshTimer == null || node == null || HasBeenDisposed(node))
                return;

            // A node already active in ItemBz needs no deferred selection, so any pending one is
            // dropped.
            if (ItemBz != null && IsActiveElement(ItemBz, node))
            {
                StopTimer(AutoRefreshTimer);
                ItemCb = null;
                return;
            }

            // Stopping before starting restarts the interval of 200, so repeated calls push the
            // firing back and only the latest node is kept.
            ItemCb = node;
            StopTimer(AutoRefreshTimer);
            SetTimerInterval(AutoRefreshTimer, 200);
            StartTimer(AutoRefreshTimer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnChildChanged(object sender, EventArgs args)
        {
            // Stopping first makes the timer fire once per arming; ItemCb is cleared before the
            // checks so the handoff is consumed even on early return.
            StopTimer(AutoRefreshTimer);
            var node = (ImageDockContent) ItemCb;
            ItemCb = null;

            if (ItemBz == null || node == null || HasBeenDisposed(node))
                return;

            // Reference comparison: a node that stopped being current while the timer ran is not
            // selected.
            if ((object) node == currentItem)
                SetSelectedNode(ItemBz, node);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ApplyChanges(bool pending)
        {
            // Both ItemBz and currentItem must be present for tracking.
            if (pending && ItemBz != null && currentItem != null)
                TrackEntry(ItemBz, currentItem);
        }

        /// <summary>
        /// Fixed height of 16 whatever the content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int GetRowHeight() => 16;
	}
}

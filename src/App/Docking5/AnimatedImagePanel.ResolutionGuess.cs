/*
 * Guesses the width and height of raw image frames from a file's length, and keeps the width and
 * height boxes consistent with that length. ShowCustomResolutionDialog builds candidates from the
 * current size plus each row of the standard-size table divided by each divisor in cacheLock.
 * AddResolution keeps a candidate only when its parsed frame size divides the file length exactly.
 * The best one-frame candidate is then applied directly, or the user picks one in a dialog, and
 * UpdateSizeFields writes the choice back. A static family (AddStandardResolutions,
 * AddResolutionsForRatio, AddResolutionsForDivisors, AddResolutionEntry) searches widths near each
 * common aspect ratio, and the text-change handlers push edits into Device and derive the missing
 * dimension.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Imaging9;
using Rendering;
using ResolutionPicker;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateSettings()
        {
            // Any of the four row strides being positive is enough to return true; all four must
            // be zero or negative for false.
            DeviceState state = ReadState();
            return state.YRowStride > 0 || state.UvRowStride > 0 || state.ChromaRowStride > 0 || state.VRowStride > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShowCustomResolutionDialog(long fileLength, int width, int height, bool showDialog)
        {
            List<FrameInfo> candidates = new List<FrameInfo>();
            // When IsDeviceReady is true, only sizes that make the file exactly one frame are
            // accepted as candidates.
            bool singleFrameOnly = IsDeviceReady();
            // The current size goes in first, so AddResolution's duplicate check makes it keep its
            // own title if a standard size later yields the same dimensions.
            AddResolution(candidates, width, height, fileLength, ToText(Resources2.ResourceStrings.agwv(135908)), singleFrameOnly);

            // Each row of Payload holds a width in column 0 and a height in column 1. A row is
            // scaled down only by divisors that divide both values evenly.
            int[,] standardSizes = (int[,])Payload;
            int[] divisors = (int[])cacheLock;
            for (int row = 0; row < standardSizes.GetLength(0); row++)
            {
                for (int index = 0; index < divisors.Length; index++)
                {
                    int divisor = divisors[index];
                    if (standardSizes[row, 0] % divisor != 0 || standardSizes[row, 1] % divisor != 0)
                        continue;

                    string title = divisor == 1
                        ? ToText(Resources2.ResourceStrings.agwv(136122))
                        : string.Format(ToText(Resources2.ResourceStrings.agwv(136040)), (object)divisor);

                    AddResolution(candidates, standardSizes[row, 0] / divisor, standardSizes[row, 1] / divisor, fileLength, title, singleFrameOnly);
                }
            }

            // False means no size fitted the file length, and nothing was changed.
            if (candidates.Count == 0)
                return false;

            if (!showDialog)
            {
                // PickBestResolution can return null when several candidates exist but none is a
                // single frame, and the fields are then left untouched. The method still returns
                // true in that case.
                FrameInfo best = PickBestResolution(candidates);
                if (best != null)
                    UpdateSizeFields(best.Width, best.Height);
                return true;
            }

            using (ResolutionDialog dialog = new ResolutionDialog(ToText(Resources2.ResourceStrings.agwv(135978)), candidates, width, height))
            {
                Form parent = ParentForm;
                // The dialog is made topmost when this panel or its parent form is, so it does not
                // open behind them.
                dialog.TopMost = TopMost || parent != null && parent.TopMost;
                if (dialog.ShowDialog(GetDialogOwner()) == DialogResult.OK)
                {
                    FrameInfo selected = dialog.SelectedFrame;
                    if (selected != null)
                        UpdateSizeFields(selected.Width, selected.Height);
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddResolution(List<FrameInfo> list, int width, int height, long fileLength, string title, bool singleFrameOnly)
        {
            // Non-positive sizes or an empty file are dropped before the header is parsed.
            if (width <= 0 || height <= 0 || fileLength <= 0L)
                return;

            // The candidate's dimensions replace Width and Height in the state read from
            // ReadState, so the header parse sizes one frame at this resolution.
            DeviceState state = ReadState();
            state.Width = width;
            state.Height = height;
            ImageInfo info;
            string error;
            // GetMiddle is used as the per-frame size. It must be positive and divide fileLength
            // with no remainder, otherwise the file would end partway through a frame.
            if (!ImageInfo.TryParseHeader(state, out info, out error) || info.GetMiddle() <= 0 || fileLength % info.GetMiddle() != 0L)
                return;

            long frameCount = fileLength / info.GetMiddle();
            if (singleFrameOnly && frameCount != 1L)
                return;

            // The first entry with the same width and height wins, and later duplicates are
            // discarded along with their titles.
            for (int index = 0; index < list.Count; index++)
            {
                if (list[index].Width == width && list[index].Height == height)
                    return;
            }

            FrameInfo entry = new FrameInfo() { Width = width, Height = height, FrameCount = frameCount };
            entry.SetTitle(title);
            list.Add(entry);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static FrameInfo PickBestResolution(List<FrameInfo> list)
        {
            if (list == null || list.Count == 0)
                return null;
            // A lone candidate is returned even when its FrameCount is not 1. With two or more
            // candidates, only single-frame ones are scored.
            if (list.Count == 1)
                return list[0];

            FrameInfo best = null;
            double bestScore = double.MaxValue;
            for (int index = 0; index < list.Count; index++)
            {
                FrameInfo candidate = list[index];
                if (candidate != null && candidate.FrameCount == 1L)
                {
                    double score = ScoreResolution(candidate);
                    // Lower scores win. Scores within 0.0001 of each other count as a tie, and the
                    // wider frame takes it.
                    if (best == null || score < bestScore || Math.Abs(score - bestScore) < 0.0001 && candidate.Width > best.Width)
                    {
                        best = candidate;
                        bestScore = score;
                    }
                }
            }
            return best;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ScoreResolution(object value)
        {
            FrameInfo frame = value as FrameInfo;
            if (frame == null || frame.Width <= 0 || frame.Height <= 0)
                return double.MaxValue;
            // The score is the aspect-ratio error plus an alignment penalty. For example,
            // 1918x1078 is close to 16:9 but is not divisible by 4, so it scores higher than
            // 1920x1080, which scores 0.
            return ComputeScaleFactor(frame.Width, frame.Height) + GetTolerance(frame.Width, frame.Height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ComputeScaleFactor(int width, int height)
        {
            // The error for each ratio is the absolute log of actual over target, so being 10% too
            // wide and 10% too narrow score almost alike. For 1000x600, the ratio is 1.667: 16:9
            // gives about 0.065 and 3:2 gives about 0.105, so the result is 0.065.
            double ratio = (double)width / (double)height;
            double error = double.MaxValue;
            KeepSmallerError(ref error, ratio, 4, 3);
            KeepSmallerError(ref error, ratio, 3, 2);
            KeepSmallerError(ref error, ratio, 16, 9);
            KeepSmallerError(ref error, ratio, 17, 9);
            KeepSmallerError(ref error, ratio, 1, 1);
            return error;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void KeepSmallerError(ref double error, double ratio, int ratioWidth, int ratioHeight)
        {
            double target = (double)ratioWidth / (double)ratioHeight;
            double candidate = Math.Abs(Math.Log(ratio / target));
            if (candidate < error)
                error = candidate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double GetTolerance(int width, int height)
        {
            // Dimensions divisible by 4 get no penalty, even dimensions get 0.002 and odd ones get
            // 0.01. These penalties are small enough that they mostly break near-ties in aspect
            // error.
            if (width % 4 == 0 && height % 4 == 0)
                return 0d;
            if (width % 2 == 0 && height % 2 == 0)
                return 0.002;
            return 0.01;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IWin32Window GetDialogOwner()
        {
            // The owner is the first visible choice among this panel (only when topmost), its
            // top-level control and its parent form. If none of these apply, the panel itself is
            // the owner.
            if (TopMost && Visible)
                return this;

            Control topLevel = TopLevelControl;
            if (topLevel != null && topLevel.Visible)
                return topLevel;

            Form parent = ParentForm;
            if (parent != null && parent.Visible)
                return parent;

            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddResolutionEntry(List<FrameInfo> list, int width, int height, long fileLength, int formatIndex, object title, bool singleFrameOnly)
        {
            if (list == null || width <= 0 || height <= 0)
                return;
            // formatIndex decides whether a dimension must be even; see IsValidDimension.
            if (!IsValidDimension(width, formatIndex, true) || !IsValidDimension(height, formatIndex, false))
                return;

            // Here the file length is matched against width times height as a pixel count,
            // computed in long so large sizes cannot overflow int.
            long pixelCount = (long)width * (long)height;
            if (pixelCount <= 0L || fileLength <= 0L || fileLength % pixelCount != 0L)
                return;

            long frameCount = fileLength / pixelCount;
            if (singleFrameOnly && frameCount != 1L)
                return;

            for (int index = 0; index < list.Count; index++)
            {
                // A repeated size is not added again. Instead its new title is appended after the
                // separator string, unless the existing title already contains it, ignoring case.
                if (list[index].Width == width && list[index].Height == height)
                {
                    if (!string.IsNullOrEmpty((string)title) && list[index].GetTitle().IndexOf((string)title, StringComparison.OrdinalIgnoreCase) < 0)
                        list[index].SetTitle(list[index].GetTitle() + Resources2.ResourceStrings.agwv(136032) + (string)title);
                    return;
                }
            }

            FrameInfo entry = new FrameInfo() { Width = width, Height = height, FrameCount = frameCount };
            entry.SetTitle((string)title);
            list.Add(entry);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddResolutionsForDivisors(List<FrameInfo> list, int width, int height, long fileLength, int formatIndex, bool singleFrameOnly)
        {
            int[] divisors = (int[])cacheLock;
            for (int index = 0; index < divisors.Length; index++)
            {
                int divisor = divisors[index];
                // Only divisors that divide both sides evenly are used. For 1920x1080, a divisor
                // of 2 would add 960x540.
                if (width % divisor == 0 && height % divisor == 0)
                {
                    string title = divisor == 1
                        ? ToText(Resources2.ResourceStrings.agwv(136122))
                        : string.Format(ToText(Resources2.ResourceStrings.agwv(136040)), (object)divisor);

                    AddResolutionEntry(list, width / divisor, height / divisor, fileLength, formatIndex, title, singleFrameOnly);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddStandardResolutions(List<FrameInfo> list, long fileLength, int formatIndex, bool singleFrameOnly)
        {
            // Each call adds every exact factorisation of fileLength whose shape is close to that
            // ratio. Sizes found again under a later ratio get that ratio's title appended rather
            // than a second entry.
            AddResolutionsForRatio(list, fileLength, formatIndex, 4, 3, singleFrameOnly);
            AddResolutionsForRatio(list, fileLength, formatIndex, 3, 2, singleFrameOnly);
            AddResolutionsForRatio(list, fileLength, formatIndex, 16, 9, singleFrameOnly);
            AddResolutionsForRatio(list, fileLength, formatIndex, 17, 9, singleFrameOnly);
            AddResolutionsForRatio(list, fileLength, formatIndex, 1, 1, singleFrameOnly);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddResolutionsForRatio(List<FrameInfo> list, long fileLength, int formatIndex, int ratioWidth, int ratioHeight, bool singleFrameOnly)
        {
            if (fileLength <= 0L || ratioWidth <= 0 || ratioHeight <= 0)
                return;

            // width divided by height equals ratioWidth over ratioHeight and width times height
            // equals fileLength, so the ideal width is sqrt(fileLength × ratio). For 2,073,600 at
            // 16:9, this gives sqrt(3,686,400) = 1920.
            double idealWidth = Math.Sqrt((double)fileLength * (double)ratioWidth / ratioHeight);
            // The search window is 8% of the ideal width on each side, but never less than 512.
            // For 1920, round(153.6) = 154, so the range is 512 and widths 1408 to 2432 are tried.
            int range = Math.Max(512, (int)Math.Round(idealWidth * 0.08));
            int minWidth = Math.Max(1, (int)Math.Round(idealWidth) - range);
            int maxWidth = (int)Math.Round(idealWidth) + range;
            double targetRatio = (double)ratioWidth / (double)ratioHeight;
            string title = string.Format(ToText(Resources2.ResourceStrings.agwv(136188)), (object)ratioWidth, (object)ratioHeight);

            for (int width = minWidth; width <= maxWidth; width++)
            {
                if (fileLength % width != 0L)
                    continue;

                long height = fileLength / width;
                // Heights beyond int range are skipped because AddResolutionEntry takes an int.
                if (height <= 0L || height > int.MaxValue)
                    continue;

                double ratio = (double)width / (double)height;
                double error = Math.Abs(Math.Log(ratio / targetRatio));
                // A log error of 0.035 allows roughly a 3.5% deviation from the target ratio.
                if (error > 0.035)
                    continue;

                AddResolutionEntry(list, width, (int)height, fileLength, formatIndex, title, singleFrameOnly);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsValidDimension(int value, int formatIndex, bool isWidth)
        {
            if (value <= 0)
                return false;

            // Format indexes 1 to 10 need an even width, and indexes 1 to 4 also need an even
            // height. Every other index accepts any positive value.
            bool widthNeedsEven = isWidth && formatIndex >= 1 && formatIndex <= 10;
            bool heightNeedsEven = !isWidth && formatIndex >= 1 && formatIndex <= 4;
            if (widthNeedsEven || heightNeedsEven)
                return value % 2 == 0;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSizeFields(int width, int height)
        {
            ((Control)commandHost).Text = width.ToString();
            ((Control)heightBox).Text = height.ToString();
            // DisplayIndex becomes the side of a square with the same area, at least 1. For
            // 1920x1080, floor(sqrt(2,073,600)) = 1440. The product is computed in long to avoid
            // int overflow.
            DisplayIndex = Math.Max(1, (int)Math.Sqrt((long)width * (long)height));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private double GetScaleFactor2(int formatIndex)
        {
            // Forwards the format index unchanged to GetScaleFactor.
            return GetScaleFactor(formatIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWidthTextChanged(object sender, EventArgs e)
        {
            try
            {
                int value;
                // Text that does not parse as an int is ignored. Otherwise the height is
                // re-derived from the file before the inputs are committed and settings synced.
                if (int.TryParse(((Control)commandHost).Text, out value))
                {
                    Device.Width = value;
                    RecalculateHeight();
                    CommitInputs();
                    SyncSettings();
                }
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHeightTextChanged(object sender, EventArgs e)
        {
            try
            {
                // Editing the height only stores it and commits. The width is not recalculated
                // here.
                int value;
                if (int.TryParse(((Control)heightBox).Text, out value))
                {
                    Device.Height = value;
                    CommitInputs();
                    SyncSettings();
                }
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RecalculateHeight()
        {
            try
            {
                // Without a file path or a readable file length there is nothing to derive from,
                // so both boxes are left as typed.
                if (string.IsNullOrEmpty(Device.FilePath as string))
                    return;

                long fileLength;
                string error;
                if (!TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out error))
                    return;

                // The format factor is treated as bytes per pixel and must be positive.
                double bytesPerPixel = GetScaleFactor2(((ListControl)aspectBox).SelectedIndex);
                if (bytesPerPixel <= 0d)
                    return;

                int width;
                if (!int.TryParse(((Control)commandHost).Text, out width) || width <= 0)
                    return;

                // The pixel count is truncated toward zero. With a 3,110,400-byte file, a factor
                // of 1.5 and width 1920, it is 2,073,600, giving a height of 1080.
                long pixelCount = (long)(fileLength / bytesPerPixel);
                long height = pixelCount / width;
                // The height is written only when the width divides the pixel count exactly and
                // the result fits in int.
                if (pixelCount % width != 0L || height <= 0L || height > int.MaxValue)
                    return;

                int formatIndex = ((ListControl)aspectBox).SelectedIndex;
                // Formats 1 to 10 need both sides even, so an odd result leaves the height box
                // unchanged.
                if (formatIndex >= 1 && formatIndex <= 10 && (width % 2 != 0 || height % 2L != 0L))
                    return;

                ((Control)heightBox).Text = height.ToString();
                Device.Height = (int)height;
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RecalculateWidth()
        {
            try
            {
                // Mirrors RecalculateHeight with the roles swapped: the width is derived from the
                // typed height, under the same file, factor, divisibility and evenness checks.
                if (string.IsNullOrEmpty(Device.FilePath as string))
                    return;

                long fileLength;
                string error;
                if (!TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out error))
                    return;

                double bytesPerPixel = GetScaleFactor2(((ListControl)aspectBox).SelectedIndex);
                if (bytesPerPixel <= 0d)
                    return;

                int height;
                if (!int.TryParse(((Control)heightBox).Text, out height) || height <= 0)
                    return;

                long pixelCount = (long)(fileLength / bytesPerPixel);
                long width = pixelCount / height;
                if (pixelCount % height != 0L || width <= 0L || width > int.MaxValue)
                    return;

                int formatIndex = ((ListControl)aspectBox).SelectedIndex;
                if (formatIndex >= 1 && formatIndex <= 10 && (width % 2L != 0L || height % 2 != 0))
                    return;

                ((Control)commandHost).Text = width.ToString();
                Device.Width = (int)width;
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // headerLabel is disposed only on explicit disposal and before the base class releases
            // the rest of the control.
            if (disposing && headerLabel != null)
                ((IDisposable)headerLabel).Dispose();
            base.Dispose(disposing);
        }
    }
}

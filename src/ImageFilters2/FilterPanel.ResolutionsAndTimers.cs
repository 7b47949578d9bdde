/*
 * Builds lists of candidate frame sizes for a raw pixel total, keeps the width and height boxes
 * consistent with the open file, and drives the start, help and key actions of the filter panel.
 * The static Add* helpers fill a shared List<FrameInfo>: the scale and aspect helpers propose
 * sizes, and AddResolutionEntry filters them and merges duplicates. The Update* methods and
 * CanTranscode all read the file in State.Make and derive a sample size from State.Pattern and
 * AspectBox before working out or checking dimensions. OnStartClicked clears IsRunning for the
 * length of its work, and StopTimers and ToggleProgressTimer only restart their timers while it is
 * set. TryTranscode runs a fixed chain of decode comparisons on a throwaway panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Common;
using Rendering;
using Imaging7;
using Resources2;
using Imaging3;
using ei;
using Rendering5;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /// <summary>
        /// Accepts a size only if its area divides totalPixels evenly, or equals it when exact is
        /// set, and stores the quotient as FrameCount. For example, 1920x1080 against 8,294,400
        /// pixels gives 4 frames when exact is false and is rejected when exact is true. A size
        /// already in the list is not added twice; instead its label is appended to the existing
        /// title.
        /// </summary>
        private static void AddResolutionEntry(List<FrameInfo> entries, int width, int height, long totalPixels, object label, bool exact = false)
        {
            // A null list or a non-positive dimension silently adds nothing.
            if (entries == null || width <= 0 || height <= 0)
                return;
            // The area is computed in long so that two int dimensions cannot overflow before the
            // comparison.
            long pixels = (long)width * height;
            if (pixels <= 0 || totalPixels <= 0)
                return;
            if (exact)
            {
                if (pixels != totalPixels)
                    return;
            }
            else if (totalPixels % pixels != 0)
            {
                return;
            }
            // The label arrives as object and is cast here, so a caller must pass a string or
            // null.
            string text = (string)label;
            for (int index = 0; index < entries.Count; index++)
            {
                if (entries[index].Width == width && entries[index].Height == height)
                {
                    // The substring test ignores case and stops a label from being appended to a
                    // title that already contains it. The appended text is joined to the title
                    // with a separator resource string.
                    if (!string.IsNullOrEmpty(text) && entries[index].GetTitle().IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                        entries[index].SetTitle(entries[index].GetTitle() + ResourceStrings.GetString(136032) + text);
                    return;
                }
            }
            FrameInfo entry = new FrameInfo { Width = width, Height = height, FrameCount = totalPixels / pixels };
            entry.SetTitle(text);
            entries.Add(entry);
        }

        /// <summary>
        /// Proposes the size divided by each entry of Divisors, but only for divisors that divide
        /// both sides evenly. For example, 1920x1080 with divisor 2 proposes 960x540. Divisor 1
        /// proposes the size itself under its own label, while every other divisor formats that
        /// divisor into its label.
        /// </summary>
        private static void AddScaledResolutions(List<FrameInfo> entries, int width, int height, long totalPixels, bool exact = false)
        {
            for (int index = 0; index < Divisors.Length; index++)
            {
                int divisor = Divisors[index];
                if (width % divisor == 0 && height % divisor == 0)
                {
                    string label = divisor == 1
                        ? ReadString(ResourceStrings.GetString(137758))
                        : string.Format(ReadString(ResourceStrings.GetString(137676)), divisor);
                    AddResolutionEntry(entries, width / divisor, height / divisor, totalPixels, label, exact);
                }
            }
        }

        /// <summary>
        /// The five ratios are tried in a fixed order, which sets the order of new entries in the
        /// list. A size reached by more than one ratio, or already added by AddScaledResolutions,
        /// ends up as one entry with the labels merged.
        /// </summary>
        private static void AddStandardAspects(List<FrameInfo> entries, long totalPixels, bool exact = false)
        {
            AddAspectResolutions(entries, totalPixels, 4, 3, exact);
            AddAspectResolutions(entries, totalPixels, 3, 2, exact);
            AddAspectResolutions(entries, totalPixels, 16, 9, exact);
            AddAspectResolutions(entries, totalPixels, 17, 9, exact);
            AddAspectResolutions(entries, totalPixels, 1, 1, exact);
        }

        /// <summary>
        /// Scans widths around the ideal width for the ratio and keeps each width that divides
        /// totalPixels exactly and whose shape lies within the tolerance of the ratio.
        /// </summary>
        private static void AddAspectResolutions(List<FrameInfo> entries, long totalPixels, int ratioWidth, int ratioHeight, bool exact)
        {
            if (totalPixels <= 0 || ratioWidth <= 0 || ratioHeight <= 0)
                return;
            // The ideal width is the square root of total * ratioWidth / ratioHeight. For
            // 2,073,600 pixels at 16:9 this is sqrt(3,686,400) = 1920.
            double idealWidth = Math.Sqrt((double)totalPixels * ratioWidth / ratioHeight);
            // The search window is 8% of the ideal width, but never less than 512. At 1920, 8% is
            // 154, so the window is 512 and widths 1408 to 2432 are tried.
            int range = Math.Max(512, (int)Math.Round(idealWidth * 0.08));
            int minWidth = Math.Max(1, (int)Math.Round(idealWidth) - range);
            int maxWidth = (int)Math.Round(idealWidth) + range;
            double targetRatio = (double)ratioWidth / ratioHeight;
            string label = string.Format(ReadString(ResourceStrings.GetString(137824)), ratioWidth, ratioHeight);
            for (int candidateWidth = minWidth; candidateWidth <= maxWidth; candidateWidth++)
            {
                if (totalPixels % candidateWidth == 0)
                {
                    long candidateHeight = totalPixels / candidateWidth;
                    // Heights that do not fit in an int are skipped, because the entry stores int
                    // dimensions.
                    if (candidateHeight > 0 && candidateHeight <= 2147483647)
                    {
                        double ratio = (double)candidateWidth / candidateHeight;
                        // The deviation is the absolute log of the ratio over the target ratio, so
                        // being too wide and too narrow are judged alike. The limit of 0.035
                        // allows about 3.6% either way. For 1920x1080 at 16:9 the deviation is 0.
                        double deviation = Math.Abs(Math.Log(ratio / targetRatio));
                        if (!(deviation > 0.035))
                            AddResolutionEntry(entries, candidateWidth, (int)candidateHeight, totalPixels, label, exact);
                    }
                }
            }
        }

        /// <summary>
        /// Writes both boxes, stores the width in State.RawHeight and the height in
        /// State.TopMargin, and then redraws.
        /// </summary>
        private void SetDimensions(int width, int height)
        {
            // IsDirty is true only while the two boxes are being written.
            IsDirty = true;
            SetText(WidthBox, width.ToString());
            SetText(HeightBox, height.ToString());
            IsDirty = false;
            State.RawHeight = width;
            State.TopMargin = height;
            // PixelBudget is the integer square root of the area, with a floor of 1. For example,
            // 1920x1080 gives 1440.
            PixelBudget = Max(1, (int)Sqrt((long)width * height));
            RefreshDisplay();
        }

        /// <summary>
        /// Has two paths. When HasValidFrameCount holds, frames are packed directly from the full
        /// file length. Otherwise a sample size and byte range are worked out first and the frames
        /// are exported from that range. Each failure shows its own warning and returns early.
        /// </summary>
        private void OnStartClicked(object sender, EventArgs e)
        {
            try
            {
                // IsRunning stays false until the finally block, including on early returns and
                // exceptions, so timer restarts are skipped while this handler runs.
                IsRunning = false;
                if (IsEmpty(State.Make))
                {
                    MessageDialogs.ShowMessage(ToText(LoadString(167290)), ToText(LoadString(167338)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    return;
                }
                FileInfo file = new FileInfo(State.Make);
                long fileLength = GetLength(file);
                // A width or height that does not parse falls back to 1920x1080. These parsed
                // values are used only by the packing path.
                if (!int.TryParse((string)GetText(WidthBox), out int width))
                    width = 1920;
                if (!int.TryParse((string)GetText(HeightBox), out int height))
                    height = 1080;
                if (HasValidFrameCount())
                {
                    State.Pattern = ReadMode();
                    if (!TryPackFrames(fileLength, width, height, true))
                        MessageDialogs.ShowMessage(ToText(LoadString(167382)), ToText(LoadString(167448)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    return;
                }
                int aspect = ToInt(GetText(AspectBox));
                BayerPattern pattern = ReadMode();
                int sampleSize = GetSampleSize(pattern, aspect);
                // A non-positive sample size means the pattern and aspect give no usable layout,
                // so the user is warned and nothing is exported.
                if (sampleSize <= 0)
                    MessageDialogs.ShowMessage(ToText(LoadString(163326)), ToText(LoadString(167512)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                else
                {
                    long length;
                    if (!TryComputeRange(fileLength, sampleSize, out length, out string error))
                        MessageDialogs.ShowMessage(error, ToText(LoadString(167556)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    else
                    {
                        State.Pattern = pattern;
                        int exportWidth, exportHeight;
                        // The export path reads the boxes again with ToInt. If either read throws,
                        // both sides fall back to 1920x1080 together, rather than one side at a
                        // time.
                        try
                        {
                            exportWidth = ToInt(GetText(WidthBox));
                            exportHeight = ToInt(GetText(HeightBox));
                        }
                        catch (Exception)
                        {
                            exportWidth = 1920;
                            exportHeight = 1080;
                        }
                        if (!TryExportFrames(length, exportWidth, exportHeight, true))
                            MessageDialogs.ShowMessage(ToText(LoadString(167382)), ToText(LoadString(167448)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is reported with its message, using the Hand
                // icon instead of the Exclamation icon used for checks that fail.
                MessageDialogs.ShowMessage(CombineText(ToText(LoadString(167602)), GetMessage(ex)), ToText(LoadString(167650)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            }
            finally
            {
                IsRunning = true;
            }
        }

        /// <summary>
        /// The theme is applied first, then the pending input is committed, and only then is the
        /// display refreshed.
        /// </summary>
        private void OnLoadCompleted(object sender, EventArgs e)
        {
            ApplyTheme(this);
            CommitInput();
            RefreshDisplay();
        }

        /// <summary>
        /// Swaps the contents of the width and height boxes, using the local string to hold the old
        /// width, and then redraws.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            string width = (string)GetText(WidthBox);
            SetText(WidthBox, GetText(HeightBox));
            SetText(HeightBox, width);
            RefreshDisplay();
        }

        private void OnMouseEvent(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Enter triggers a click on PreviewControl. Every other key is ignored.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (GetKeyCode(e) != Keys.Return)
            {
                return;
            }

            PerformClick(PreviewControl);
        }
        private void OnHelpClicked(object sender, EventArgs e)
        {
            SetVisible(HelpControl, true);
            ShowHelp(HelpControl, HelpTooltip, LoadString(167720));
        }

        private void OnResized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Works out the height from the width: height = ReadLength(fileLength, sampleSize) /
        /// width, and only when the division is exact. For example, a total of 2,073,600 with width
        /// 1920 sets 1080, while width 1000 leaves 600 over and changes nothing. Any exception is
        /// swallowed and leaves the boxes as they were.
        /// </summary>
        private void UpdateDuration()
        {
            try
            {
                if (IsEmpty(State.Make))
                    return;
                FileInfo file = new FileInfo(State.Make);
                long fileLength = GetLength(file);
                int aspect = ToInt(GetText(AspectBox));
                int sampleSize = GetSampleSize(State.Pattern, aspect);
                if (sampleSize <= 0)
                    return;
                if (!int.TryParse((string)GetText(WidthBox), out int width) || width <= 0)
                    return;
                long total = ReadLength(fileLength, sampleSize);
                long height = total / width;
                if (total % width != 0)
                    return;
                // The result must fit an int, because it is stored in State.TopMargin.
                if (height <= 0 || height > 2147483647)
                    return;
                SetText(HeightBox, height.ToString());
                State.TopMargin = (int)height;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Mirrors UpdateDuration in the other direction: it reads the height, divides the same
        /// total by it, and writes an exact width into WidthBox and State.RawHeight.
        /// </summary>
        private void UpdateFrameCount()
        {
            try
            {
                if (IsEmpty(State.Make))
                    return;
                FileInfo file = new FileInfo(State.Make);
                long fileLength = GetLength(file);
                int aspect = ToInt(GetText(AspectBox));
                int sampleSize = GetSampleSize(State.Pattern, aspect);
                if (sampleSize <= 0)
                    return;
                if (!int.TryParse((string)GetText(HeightBox), out int height) || height <= 0)
                    return;
                long total = ReadLength(fileLength, sampleSize);
                long width = total / height;
                if (total % height != 0)
                    return;
                if (width <= 0 || width > 2147483647)
                    return;
                SetText(WidthBox, width.ToString());
                State.RawHeight = (int)width;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Performs the same width-to-height calculation as UpdateDuration, except that the
        /// HeightBox write happens while IsDirty is true.
        /// </summary>
        private void UpdateFrameRate()
        {
            try
            {
                if (IsEmpty(State.Make))
                    return;
                FileInfo file = new FileInfo(State.Make);
                long fileLength = GetLength(file);
                int aspect = ToInt(GetText(AspectBox));
                int sampleSize = GetSampleSize(State.Pattern, aspect);
                if (sampleSize <= 0)
                    return;
                if (!int.TryParse((string)GetText(WidthBox), out int width) || width <= 0)
                    return;
                long total = ReadLength(fileLength, sampleSize);
                long height = total / width;
                if (total % width != 0)
                    return;
                if (height <= 0 || height > 2147483647)
                    return;
                IsDirty = true;
                SetText(HeightBox, height.ToString());
                IsDirty = false;
                State.TopMargin = (int)height;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Performs the same height-to-width calculation as UpdateFrameCount, with the WidthBox
        /// write made while IsDirty is true.
        /// </summary>
        private void UpdateBitrate()
        {
            try
            {
                if (IsEmpty(State.Make))
                    return;
                FileInfo file = new FileInfo(State.Make);
                long fileLength = GetLength(file);
                int aspect = ToInt(GetText(AspectBox));
                int sampleSize = GetSampleSize(State.Pattern, aspect);
                if (sampleSize <= 0)
                    return;
                if (!int.TryParse((string)GetText(HeightBox), out int height) || height <= 0)
                    return;
                long total = ReadLength(fileLength, sampleSize);
                long width = total / height;
                if (total % height != 0)
                    return;
                if (width <= 0 || width > 2147483647)
                    return;
                IsDirty = true;
                SetText(WidthBox, width.ToString());
                IsDirty = false;
                State.RawHeight = (int)width;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Creates both timers at 500 ms and attaches their tick handlers, but does not start
        /// either one. Any later restart needs them to exist, so this must run first.
        /// </summary>
        private void StartTimers()
        {
            PreviewTimer = new System.Windows.Forms.Timer();
            SetInterval(PreviewTimer, 500);
            AddTickHandler(PreviewTimer, new EventHandler(OnPreviewTick));

            ProgressTimer = new System.Windows.Forms.Timer();
            SetInterval(ProgressTimer, 500);
            AddTickHandler(ProgressTimer, new EventHandler(OnProgressTick));
        }

        /// <summary>
        /// Stops and then starts PreviewTimer, which restarts its 500 ms interval. Nothing happens
        /// while IsRunning is false.
        /// </summary>
        private void StopTimers()
        {
            if (!IsRunning)
            {
                return;
            }
            StopTimer(PreviewTimer);
            StartTimer(PreviewTimer);
        }

        /// <summary>
        /// Restarts ProgressTimer in the same way, and only while IsRunning is set.
        /// </summary>
        private void ToggleProgressTimer()
        {
            if (IsRunning)
            {
                StopTimer(ProgressTimer);
                StartTimer(ProgressTimer);
            }
        }

        /// <summary>
        /// 判断当前采集配置是否有效。任何校验失败或超阈值都返回 false。
        /// </summary>
        private bool CanTranscode()
        {
            // Every failed check and every exception returns false, so callers never see an
            // exception from this method.
            try
            {
                if (IsEmpty(State.Make))
                {
                    return false;
                }

                FileInfo file = new FileInfo(State.Make);
                long fileLength = GetLength(file);

                int aspect = ToInt(GetText(AspectBox));
                int sampleSize = GetSampleSize(State.Pattern, aspect);
                if (sampleSize <= 0)
                {
                    return false;
                }

                int width, height;
                try
                {
                    width = ToInt(GetText(WidthBox)); height = ToInt(GetText(HeightBox));
                }
                catch (System.Exception)
                {
                    return false;
                }

                if (width <= 0 || height <= 0)
                {
                    return false;
                }
                // Each side is capped at 65,536.
                if (width > 65536 || height > 65536)
                {
                    return false;
                }

                int offset = ReadCount();
                // The offset from ReadCount must lie inside the file. It is also written to
                // State.CropX before the later checks run.
                if (offset < 0 || offset >= fileLength)
                {
                    return false;
                }

                State.CropX = offset;
                // The request is filled from the box values, the current mode and the value from
                // TryReadValue before a header is built with MatchMode.Exact.
                DecodeRequest request = State;
                request.RawHeight = width;
                request.TopMargin = height;
                request.Pattern = ReadMode();
                if (!TryReadValue(out int value, out _))
                {
                    return false;
                }
                request.LeftMargin = value;

                if (!ImageHeader.TryCreate(request, MatchMode.Exact, out ImageHeader header, out _))
                {
                    return false;
                }

                long frameSize = GetFrameSize(header);
                if (frameSize <= 0)
                {
                    return false;
                }

                // What follows the offset must be exactly one frame when CheckFrameCoverage holds,
                // and otherwise a whole number of frames (at least one). For example, 10,000 bytes
                // with offset 0 and a 2,500-byte frame passes as 4 frames, but fails in
                // single-frame mode.
                long remaining = fileLength - offset;
                if (CheckFrameCoverage())
                {
                    return remaining == frameSize;
                }
                return remaining >= frameSize && remaining % frameSize == 0;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a chain of consistency checks. Each stage's output is compared with a reference
        /// using CountDifferences, and any non-zero first count stops the chain with a
        /// stage-specific message in result.Label. Only when all five comparisons match is
        /// IsEnabled set, and the label then holds a summary of the four converter results.
        /// </summary>
        public static bool TryTranscode(DecodeRequest request, out RawImageInfo result)
        {
            ushort[] referencePixels;
            string error;
            // The result dimensions are seeded from request.RawHeight, TopMargin and RawWidth
            // before any check, so a failed result still carries them.
            result = new RawImageInfo { Width = request.RawHeight, Height = request.TopMargin, Top = request.RawWidth };
            // Only Profile 0 with Bilinear demosaicing is accepted, and ColorCount must lie
            // between 0 and 3.
            if ((int)request.Profile != 0 || request.Exif != DemosaicMode.Bilinear)
            {
                result.Label = LoadString(168114);
                return false;
            }
            if (request.ColorCount < 0 || request.ColorCount > 3)
            {
                result.Label = LoadString(168236);
                return false;
            }
            if (!TryDecodeReference(request, out referencePixels, out error))
            {
                result.Label = error;
                return false;
            }
            FilterPanel panel = null;
            try
            {
                // Exposure 1, FlashMode 0, no white balance and no sharpness are forced on the
                // pipeline settings used by the later stages.
                DecodeRequest settings = request;
                settings.Exposure = 1f;
                settings.FlashMode = 0;
                settings.WhiteBalance = null;
                settings.Sharpness = 0;
                // A fresh panel with a null argument runs the pipeline. The finally block disposes
                // it on every path once it exists.
                panel = new FilterPanel(null);
                int status = RunPipeline(panel, settings);
                if (status != 0)
                {
                    result.Label = AppendText(LoadString(168322), status.ToString());
                    return false;
                }
                CountDifferences(referencePixels, panel.Output, out result.Left, out result.Right);
                if (result.Left != 0)
                {
                    result.Label = LoadString(168358);
                    return false;
                }
                ushort[] decoded;
                if (!DecodeBlocks(settings, out decoded, out error))
                {
                    result.Label = error;
                    return false;
                }
                ushort[] preprocessed;
                BitmapConverter.BitmapResult preprocessResult;
                if (!BitmapConverter.RunRawPreprocess(settings, decoded, out preprocessed, out preprocessResult, out error))
                {
                    result.Label = AppendText(LoadString(168476), error);
                    return false;
                }
                // The preprocess output is compared with a plane extracted from the reference at
                // RawWidth, not with the full reference.
                ushort[] cropped = ExtractPlane(referencePixels, settings.RawWidth);
                CountDifferences(cropped, preprocessed, out result.Offset, out result.Stride);
                if (result.Offset != 0)
                {
                    result.Label = LoadString(168534);
                    return false;
                }
                ushort[] readBack;
                BitmapConverter.BitmapResult readResult;
                if (!BitmapConverter.TryReadUshortArray(settings, referencePixels, settings.RawWidth, out readBack, out readResult, out error))
                {
                    result.Label = AppendText(LoadString(168642), error);
                    return false;
                }
                // The read-back array is checked against the panel's output pixels, and then
                // reused as the baseline for the stats run and as the source for the tone copy.
                CountDifferences(readBack, GetOutputPixels(panel), out result.Bottom, out result.Margin);
                if (result.Bottom != 0)
                {
                    result.Label = LoadString(168714);
                    return false;
                }
                ushort[] statsPixels;
                BitmapConverter.BitmapResult statsResult;
                if (!BitmapConverter.RunRawPreprocessWithStats(settings, decoded, out statsPixels, out statsResult, out error))
                {
                    result.Label = AppendText(LoadString(168844), error);
                    return false;
                }
                CountDifferences(readBack, statsPixels, out result.Depth, out result.Scale);
                if (result.Depth != 0)
                {
                    result.Label = LoadString(168908);
                    return false;
                }
                // The tone stage uses Exposure 2.2. The curve is applied in place to a copy of
                // readBack at 16-bit output depth, and the result is compared with the converter's
                // own tone-curve output on panel.DecodedBuffer.
                DecodeRequest toneSettings = settings;
                toneSettings.Exposure = 2.2f;
                toneSettings.FlashMode = 0;
                toneSettings.WhiteBalance = null;
                toneSettings.Sharpness = 0;
                ushort[] tonePixels = CopyPixels(readBack);
                ApplyToneCurve(panel, toneSettings, tonePixels);
                SetOutputDepth(panel, toneSettings, 16);
                ushort[] tonedPixels;
                BitmapConverter.BitmapResult toneResult;
                if (!BitmapConverter.RunToneCurveProcess(toneSettings, decoded, panel.DecodedBuffer, out tonedPixels, out toneResult, out error))
                {
                    result.Label = AppendText(LoadString(169060), error);
                    return false;
                }
                CountDifferences(tonePixels, tonedPixels, out result.Gain, out result.Level);
                if (result.Gain != 0)
                {
                    result.Label = LoadString(169146);
                    return false;
                }
                result.IsEnabled = true;
                // Each converter result is described with its newlines replaced by a resource
                // string, and a null result contributes an empty string.
                string preprocessText = preprocessResult == null ? string.Empty : ReplaceText(DescribeResult(preprocessResult), GetNewLine(), LoadString(157970));
                string readText = readResult == null ? string.Empty : ReplaceText(DescribeResult(readResult), GetNewLine(), LoadString(157970));
                string statsText = statsResult == null ? string.Empty : ReplaceText(DescribeResult(statsResult), GetNewLine(), LoadString(157970));
                string toneText = toneResult == null ? string.Empty : ReplaceText(DescribeResult(toneResult), GetNewLine(), LoadString(157970));
                result.Label = ConcatAll(new string[] { LoadString(169274), preprocessText, LoadString(169290), readText, LoadString(169290), statsText, LoadString(169290), toneText });
                return true;
            }
            catch (Exception ex)
            {
                // An exception becomes a label built from its type name and message, and the
                // method returns false.
                result.Label = ConcatText(GetTypeName(GetExceptionType(ex)), LoadString(123126), GetMessage(ex));
                return false;
            }
            finally
            {
                if (panel != null)
                    DisposePanel(panel);
            }
        }
    }
}

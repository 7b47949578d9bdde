/*
 * Checks raw image files against a header size and a frame size, and manages a selection combo
 * whose choices depend on whether several frames are present. TryComputeRange takes a start offset
 * from firstTextBox or State.CropX, turns it into a whole-frame count, and saves the offset on
 * success; ReadLength wraps it. TryDescribeFiles takes its file list from GetFilePaths and builds
 * a localized report along one of three branches. Load stores the paths, calls ApplyState, and
 * brings State.Contrast into line with the combo. ApplyState and RefreshView share hasFrames,
 * choiceValues and isLoaded, and RefreshView does nothing until ApplyState has set choiceValues.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Imaging7;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /// <summary>
        /// Counts the whole frames between the offset and the end of the file. For example,
        /// fileLength 1000, offset 200 and frameSize 100 leave 800 bytes, so frameCount is 8 and
        /// State.CropX becomes 200.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryComputeRange(long fileLength, int frameSize, out long frameCount, out string error)
        {
            frameCount = 0;
            error = string.Empty;
            int offset;
            if (firstTextBox != null)
            {
                // Text that is not a number, or is negative, is rejected here. An offset taken
                // from State.CropX is range-checked further down instead.
                if (!int.TryParse(GetControlText(firstTextBox), out offset) || offset < 0)
                {
                    error = Localize(GetString(163262));
                    return false;
                }
            }
            else
            {
                offset = State.CropX;
            }
            // Has to run before the modulo below, because a frameSize of zero would throw
            // DivideByZeroException there.
            if (frameSize <= 0)
            {
                error = Localize(GetString(163326));
                return false;
            }
            // An offset equal to fileLength is rejected too, since it would leave no bytes to
            // split into frames.
            if (offset < 0 || offset >= fileLength)
            {
                error = FormatTwo(Localize(GetString(163374)), offset, fileLength);
                return false;
            }
            long remaining = fileLength - offset;
            // The remaining bytes must divide evenly into frames. For example, fileLength 1050
            // with offset 0 and frameSize 100 leaves 50 bytes over, so the call fails.
            if (remaining % frameSize != 0)
            {
                error = FormatTwo(Localize(GetString(163446)), remaining, frameSize);
                return false;
            }
            frameCount = remaining / frameSize;
            // Keeps the frame count within int range. frameCount is reset to 0 so that callers
            // never see a partial value.
            if (frameCount <= 0 || frameCount > int.MaxValue)
            {
                error = Localize(GetString(163504));
                frameCount = 0;
                return false;
            }
            // The offset is written back only after every check passes, so invalid input leaves
            // State.CropX unchanged.
            State.CropX = offset;
            return true;
        }

        /// <summary>
        /// Reduces any failure to 0 and drops the error text, so a return of 0 means the range was
        /// invalid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private long ReadLength(long fileLength, int frameSize)
        {
            long frameCount;
            string error;
            if (!TryComputeRange(fileLength, frameSize, out frameCount, out error))
            {
                return 0;
            }
            return frameCount;
        }

        /// <summary>
        /// Builds a user-facing report in message and returns whether the files fit the layout. A
        /// blank request.Make returns true with a default message before anything is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryDescribeFiles(DecodeRequest request, out string message)
        {
            message = Localize(GetString(163570));
            if (IsBlank(request.Make))
            {
                return true;
            }
            // When State.Contrast is 2, PerFile matching is used both for the header and for the
            // branch further down.
            Rendering5.MatchMode mode = request.Contrast == 2 ? Rendering5.MatchMode.PerFile : Rendering5.MatchMode.Default;
            ImageHeader header;
            string error;
            if (!ImageHeader.TryCreate(request, mode, out header, out error))
            {
                message = error;
                return false;
            }
            long fileLength;
            try
            {
                // File-access exceptions become a message via GetErrorMessage instead of
                // propagating.
                fileLength = GetFileLength(new FileInfo(request.Make));
            }
            catch (Exception ex)
            {
                message = GetErrorMessage(ex);
                return false;
            }
            long headerSize = GetHeaderSize(header);
            long frameSize = GetFrameSize(header);
            // A negative value means the header is larger than the file.
            long dataLength = fileLength - headerSize;
            if (dataLength < 0)
            {
                message = FormatTwo(Localize(GetString(163622)), headerSize, fileLength);
                return false;
            }

            // In PerFile mode every file must hold exactly one frame after the header. For
            // example, headerSize 64 and frameSize 4096 require each file to be 4160 bytes.
            if (request.Contrast == 2)
            {
                long expectedLength = headerSize + frameSize;
                string[] files = GetFilePaths(request);
                int fileCount = files.Length;
                int mismatches = 0;
                long firstLength = fileLength;
                for (int index = 0; index < files.Length; index++)
                {
                    long length;
                    try
                    {
                        length = GetFileLength(new FileInfo(files[index]));
                    }
                    catch
                    {
                        mismatches++;
                        continue;
                    }
                    // Only the first file's length is recorded, and it is reported only when the
                    // list has a single entry. If that file fails to open, the length of
                    // request.Make read earlier is kept.
                    if (index == 0)
                    {
                        firstLength = length;
                    }
                    if (length != expectedLength)
                    {
                        mismatches++;
                    }
                }
                bool allMatch = mismatches == 0;
                string sizeText = headerSize > 0
                    ? FormatThree(GetString(163724), headerSize, frameSize, expectedLength)
                    : FormatTwo(GetString(163682), frameSize, expectedLength);
                string countText;
                if (fileCount > 1)
                {
                    countText = allMatch
                        ? FormatOne(Localize(GetString(163896)), fileCount)
                        : FormatTwo(Localize(GetString(163832)), mismatches, fileCount);
                }
                else
                {
                    countText = FormatOne(Localize(GetString(163778)), firstLength);
                }
                message = FormatMany(Localize(GetString(163960)), new object[]
                {
                    fileCount,
                    allMatch ? Localize(GetString(164046)) : Localize(GetString(164014)),
                    sizeText,
                    countText
                });
                // Returns true only when no file failed or differed from expectedLength.
                return allMatch;
            }

            // Guards the divisions used by the remaining two branches.
            if (frameSize <= 0)
            {
                message = Localize(GetString(164066));
                return false;
            }
            string[] paths = GetFilePaths(request);
            // Takes this branch only when ApplyState marked the panel as multi-frame and more than
            // one path is listed. Each file is checked on its own: its payload after the header
            // must be a positive multiple of frameSize.
            if (hasFrames && paths.Length > 1)
            {
                int failures = 0;
                // A value of -1 means no valid file has been seen yet, so the first valid file's
                // frame count becomes the reference.
                long sharedFrames = -1;
                bool sameFrameCount = true;
                for (int index = 0; index < paths.Length; index++)
                {
                    long length;
                    try
                    {
                        length = GetFileLength(new FileInfo(paths[index]));
                    }
                    catch
                    {
                        failures++;
                        continue;
                    }
                    long payload = length - headerSize;
                    if (payload < frameSize || payload % frameSize != 0)
                    {
                        failures++;
                        continue;
                    }
                    long frames = payload / frameSize;
                    if (sharedFrames < 0)
                    {
                        sharedFrames = frames;
                    }
                    else if (sharedFrames != frames)
                    {
                        // Differing counts only change the layout text. For example, valid files
                        // of 300 and 500 bytes with frameSize 100 give 3 and 5 frames, and the
                        // result can still be true.
                        sameFrameCount = false;
                    }
                }
                bool allValid = failures == 0;
                string layoutText;
                // A combined total is shown only when all valid files agree and at least one file
                // was valid. Otherwise only the header and frame sizes are shown.
                if (sameFrameCount && sharedFrames > 0)
                {
                    long totalLength = headerSize + frameSize * sharedFrames;
                    layoutText = headerSize > 0
                        ? FormatMany(GetString(164168), new object[] { headerSize, frameSize, sharedFrames, totalLength })
                        : FormatThree(GetString(164122), frameSize, sharedFrames, totalLength);
                }
                else
                {
                    layoutText = headerSize > 0
                        ? FormatTwo(Localize(GetString(164286)), headerSize, frameSize)
                        : FormatOne(Localize(GetString(164226)), frameSize);
                }
                string countText = allValid
                    ? FormatOne(Localize(GetString(163896)), paths.Length)
                    : FormatTwo(Localize(GetString(163832)), failures, paths.Length);
                message = FormatMany(Localize(GetString(164358)), new object[]
                {
                    paths.Length,
                    allValid ? Localize(GetString(164046)) : Localize(GetString(164014)),
                    layoutText,
                    countText
                });
                // The result depends only on failures, not on whether the frame counts agreed.
                return allValid;
            }

            // Single-file case: counts whole frames, and any remainder is trailing bytes. For
            // example, dataLength 1050 with frameSize 100 gives 10 frames, a remainder of 50 and a
            // usedLength of headerSize + 1000.
            long frameCount = dataLength / frameSize;
            long remainder = dataLength % frameSize;
            // The first title is chosen only for an exact fit with more than one frame.
            string title = remainder == 0 && frameCount > 1
                ? Localize(GetString(164472))
                : Localize(GetString(164424));
            // An exact fit needs at least one full frame. A dataLength of 0 has no remainder but
            // is still not exact.
            bool exact = dataLength >= frameSize && remainder == 0;
            long usedLength = headerSize + frameSize * frameCount;
            string rangeText = headerSize > 0
                ? FormatMany(GetString(164168), new object[] { headerSize, frameSize, frameCount, usedLength })
                : FormatThree(GetString(164122), frameSize, frameCount, usedLength);
            string lengthText = remainder == 0
                ? FormatOne(Localize(GetString(163778)), fileLength)
                : FormatTwo(Localize(GetString(164506)), fileLength, remainder);
            message = FormatMany(Localize(GetString(164578)), new object[]
            {
                title,
                exact ? frameCount.ToString() : AppendText(frameCount.ToString(), GetString(164628)),
                exact ? Localize(GetString(164046)) : Localize(GetString(164014)),
                rangeText,
                lengthText
            });
            return exact;
        }

        /// <summary>
        /// A non-empty resultLabel set by Load takes priority. Otherwise the list is request.Make
        /// alone, or empty when that is blank.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] GetFilePaths(DecodeRequest request)
        {
            if (resultLabel != null && resultLabel.Length != 0)
            {
                return resultLabel;
            }
            if (!IsBlank(request.Make))
            {
                return new string[] { request.Make };
            }
            return new string[0];
        }

        /// <summary>
        /// Levels 0 through 8 map to 8 + 2 × level, so level 3 gives 14. Any other level also gives
        /// 14.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetRowHeight(int level)
        {
            switch (level)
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeControls()
        {
            locationGroup = new GroupBox();
            SetControlText(locationGroup, Localize(GetString(162846)));
            SetControlLocation(locationGroup, groupLocation);
            SetControlSize(locationGroup, new Size(157, 47));

            pathGroup = new GroupBox();
            SetControlText(pathGroup, Localize(GetString(162902)));
            SetControlLocation(pathGroup, pathLocation);
            SetControlSize(pathGroup, new Size(157, 47));

            filterCombo = new z.ChoiceBox();
            SetControlName(filterCombo, GetString(164650));
            SetAccessibleName(filterCombo, GetString(164650));
            SetDropDownStyle(filterCombo, ComboBoxStyle.DropDownList);
            SetFormattingEnabled(filterCombo, true);
            AddSelectionChangedHandler(filterCombo, new EventHandler(HandleSourceChanged));
            SetControlLocation(filterCombo, new Point(10, 19));
            SetControlSize(filterCombo, new Size(137, 20));
            // ApplyState returns at once while filterCombo is null, so this call must come after
            // the combo is created. Here it builds the single-entry list.
            ApplyState(false);

            secondaryLabel = new Label();
            SetAutoSize(secondaryLabel, true);
            SetControlText(secondaryLabel, GetString(130050));
            SetControlLocation(secondaryLabel, new Point(5, 22));

            countLabel = new TextBox();
            SetControlName(countLabel, GetString(164702));
            SetAccessibleName(countLabel, GetString(164702));
            // countLabel takes its font, colors and border style from WidthBox.
            SetControlFont(countLabel, GetControlFont(WidthBox));
            SetForeColor(countLabel, GetForeColor(WidthBox));
            SetBackColor(countLabel, GetBackColor(WidthBox));
            SetBorderStyle(countLabel, GetBorderStyle(WidthBox));
            SetControlBounds(countLabel, 49, 18, 95, 21);

            // Child controls go into their group boxes before the groups are added to the form.
            AddControl(GetChildControls(locationGroup), filterCombo);
            AddControl(GetChildControls(pathGroup), secondaryLabel);
            AddControl(GetChildControls(pathGroup), countLabel);
            AddControl(GetFormControls(this), locationGroup);
            AddControl(GetFormControls(this), pathGroup);

            UpdateSelectedIndex();
            RefreshLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load(bool multiFrame, string[] paths = null)
        {
            // A null paths clears resultLabel, so GetFilePaths falls back to request.Make.
            resultLabel = paths != null ? (string[])CopyArray(paths) : null;
            ApplyState(multiFrame);
            // In multi-frame mode any Contrast other than 2 becomes 0. In single mode, 2 becomes 0
            // and other values are kept. Either way, in multi mode Contrast ends up 0 or 2, the
            // same values as choiceValues.
            if (multiFrame)
            {
                if (State.Contrast != 2)
                {
                    State.Contrast = 0;
                }
            }
            else if (State.Contrast == 2)
            {
                State.Contrast = 0;
            }
            UpdateSelectedIndex();
            RefreshDisplay();
            ScheduleDeferredUpdate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetStatus()
        {
            // Settings are read from the input first, so the returned Contrast reflects the
            // current controls.
            UpdateSettingsFromInput();
            return State.Contrast;
        }

        /// <summary>
        /// Records hasFrames and rebuilds the combo items and choiceValues. isLoaded is true only
        /// while the list is cleared and refilled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyState(bool multiFrame)
        {
            if (filterCombo == null)
            {
                return;
            }
            hasFrames = multiFrame;
            if (locationGroup != null)
            {
                SetControlText(locationGroup, Localize(GetString(162846)));
                SetEnabled(locationGroup, true);
            }
            SetEnabled(filterCombo, true);
            SetFrameMode(filterCombo, multiFrame);
            int selected = State.Contrast;
            isLoaded = true;
            BeginListUpdate(filterCombo);
            ClearItems(GetItems(filterCombo));
            if (multiFrame)
            {
                // Entry positions line up with these values: the first entry stands for 0 and the
                // second for 2.
                choiceValues = new int[] { 0, 2 };
                AddItems(GetItems(filterCombo), new object[] { Localize(GetString(164742)), Localize(GetString(164796)) });
            }
            else
            {
                // A single zeroed element, so the only entry stands for 0. selected is forced to 0
                // to match it.
                choiceValues = new int[1];
                AddItem(GetItems(filterCombo), IsPageStale() ? Localize(GetString(164472)) : Localize(GetString(164424)));
                selected = 0;
            }
            EndListUpdate(filterCombo);
            // The selection is restored from the value read before the list was cleared.
            SetSelectedIndex(filterCombo, FindLookupIndex(selected));
            isLoaded = false;
            RefreshLayout();
        }

        /// <summary>
        /// Rebuilds the entry texts from hasFrames without touching choiceValues or hasFrames.
        /// Unlike ApplyState, it does not force the selection to 0 in single mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshView()
        {
            if (filterCombo == null || choiceValues == null)
            {
                return;
            }
            int selected = State.Contrast;
            isLoaded = true;
            BeginListUpdate(filterCombo);
            ClearItems(GetItems(filterCombo));
            if (hasFrames)
            {
                AddItems(GetItems(filterCombo), new object[] { Localize(GetString(164742)), Localize(GetString(164796)) });
            }
            else
            {
                AddItem(GetItems(filterCombo), IsPageStale() ? Localize(GetString(164472)) : Localize(GetString(164424)));
            }
            EndListUpdate(filterCombo);
            SetSelectedIndex(filterCombo, FindLookupIndex(selected));
            isLoaded = false;
        }
    }
}

/*
 * A dockable window that edits a frame setup (DeviceState) for raw multi-frame image files and
 * checks that setup against the lengths of its files. The constructor seeds defaults, then builds
 * the controls, and InitializeControls fills them from the stored setup through LoadSelection and
 * LayoutControls. ReadState and CommitInputs read the chosen layout and typed sizes back, and
 * CopySettings clones a setup's arrays. ValidateSpec compares each file's length with the expected
 * frame length, with separate rules for per-file, multi-file and single-file setups.
 * TryReadSettings sends the panel's own setup through it, using the list stored by SetActiveItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Imaging9;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        private object ownerState;
        private object userState;
        public int DisplayIndex;
        /// <summary>
        /// The constructor stores a six-row int[,] of width/height pairs here; because the field is
        /// typed object, readers must cast it back.
        /// </summary>
        public object Payload;
        
        private static readonly object cacheLock = new int[] { 1, 2, 4 };
        
        private bool isBusy;
        private object statusSource;
        private int frameCount;
        private object formPanel;
        private object titleLabel;
        private object pathBox;
        private object infoPanel;
        private object nameLabel;
        private object sizeLabel;
        private object toolStrip;
        private object exportButton;
        private object previewPane;
        private object applyButton;
        private object statusLabel;
        private object fileLink;
        private object enabledCheck;
        private bool isLoaded;
        private object tagSource;
        private bool isReadOnly;
        private static readonly Color activeColor;
        private static readonly Color inactiveColor;
        private object currentImage;
        private int cachedStride;
        public DeviceState Device;
        // The frame last rendered (RenderFromBytes) and the number of files set up (ApplyLevelWithFilters).
        public Image Image => (Image)currentImage;
        public int FrameCount => frameCount;
        // The file list the setup is checked against (ApplyLevelWithFilters sets it); null checks the setup's own files.
        public void SetActiveItem(string[] files) => statusSource = files;
        /// <summary>
        /// The string cast throws InvalidCastException when GetGlobalValue returns a non-string;
        /// null passes through as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static string ToText(object value) { return (string)GetGlobalValue(value); }

        private Container headerLabel;
        private TextBox commandHost;
        private Label dialogHost;
        private Label logBox;
        private TextBox heightBox;
        private CheckBox firstSource;
        private CheckBox secondSource;
        private CheckBox backupResource;
        private Button buttonPanel;
        private RadioButton overlayHandle;
        private RadioButton dropTarget;
        private RadioButton sourceBox;
        private Label autoRefreshCheck;
        public TextBox Cell20Text;
        public TextBox Cell21Text;
        public TextBox Cell22Text;
        public TextBox Cell10Text;
        public TextBox Cell11Text;
        public TextBox Cell12Text;
        public TextBox Cell02Text;
        public TextBox Cell01Text;
        public TextBox Cell00Text;
        private RadioButton groupBox;
        private GroupBox cacheToggle;
        private RadioButton captionLabel;
        private GroupBox footerBar;
        private z.ChoiceBox aspectBox;
        private GroupBox detailPane;
        public Button closeButton;
        public Button RefreshButton;
        private GroupBox cancelButton;
        private GroupBox dropdownPanel;
        private z.ChoiceBox countSource;
        private GroupBox errorLabel;
        private Label iconStrip;
        private CheckBox noticeBar;
        private ToolTip bindingSource;

        /// <summary>
        /// The multi-frame YUV setup of the main window; the standard sizes seed the size guesses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnimatedImagePanel(object owner)
        {
            // Runs before any field or control is set up.
            Diagnostics2.Bootstrapper.Initialize();
            ownerState = owner;
            // Each row is one {width, height} pair; for example Payload[2,0] is 1920 and
            // Payload[2,1] is 1080.
            Payload = new int[,] { { 640, 480 }, { 1280, 720 }, { 1920, 1080 }, { 2560, 1440 }, { 3840, 2160 }, { 4096, 3072 } };
            // Replaces any existing matrix with a 3×3 matrix of zeros.
            Device.ColorMatrix = new int[3, 3];
            Device.FrameRate = 30d;
            // The controls must exist before InitializeControls runs, because LoadSelection uses
            // aspectBox.Items and countSource.Items without null checks.
            InitializeControls2();
            InitializeControls();
        }

        /// <summary>
        /// Copies a setup into target; the file list and the matrix are cloned, so the two never
        /// share an array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopySettings(DeviceState source, ref DeviceState target)
        {
            // The whole setup is copied first, and then the two arrays are swapped for clones; a
            // null array stays null. A shallow Clone is enough because strings and ints are
            // immutable or plain values.
            target = source;
            target.FileNames = source.FileNames == null ? null : (string[])source.FileNames.Clone();
            target.ColorMatrix = source.ColorMatrix == null ? null : (int[,])source.ColorMatrix.Clone();
        }

        /// <summary>
        /// The setup as the boxes show it now: typed width and height, the chosen layout and its
        /// bytes per pixel, over the stored setup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DeviceState ReadState()
        {
            DeviceState state = Device;
            state.Format = GetListSelectedIndex(aspectBox);
            // The scale is always derived from the format just read, so the two stay in step.
            state.Scale = GetScaleFactor(state.Format);
            int value;
            // If a box doesn't parse (empty, letters, or beyond int range), the stored width is
            // kept. Negative numbers do parse and are taken.
            if (int.TryParse((string)GetControlText(commandHost), out value)) state.Width = value;
            if (int.TryParse((string)GetControlText(heightBox), out value)) state.Height = value;
            return state;
        }

        /// <summary>
        /// Stores the chosen layout and its bytes per pixel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CommitInputs()
        {
            // Unlike ReadState, this leaves width and height untouched.
            Device.Format = GetListSelectedIndex(aspectBox);
            Device.Scale = GetScaleFactor(Device.Format);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SyncSettings()
        {
            LayoutControls();
        }

        /// <summary>
        /// Shows the frame mode the setup has and refreshes the frame count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutControls()
        {
            // The three mode radios are set together, so a Mode outside 0–2 leaves all three
            // unchecked. Only overlayHandle is null-checked, which assumes the other two exist
            // whenever it does.
            if (overlayHandle != null)
            {
                overlayHandle.Checked = Device.Mode == 0;
                dropTarget.Checked = Device.Mode == 1;
                sourceBox.Checked = Device.Mode == 2;
            }
            UpdateQuotient();
        }

        /// <summary>
        /// Puts the stored setup into the boxes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSelection()
        {
            // The range check skips indexes the list lacks. For example, a Format of -1, or of 5
            // with four items, leaves the current selection alone.
            if (Device.Format >= 0 && Device.Format < aspectBox.Items.Count)
                SetListSelectedIndex(aspectBox, Device.Format);
            // A zero or negative stored size leaves the box text as it is.
            if (Device.Width > 0)
                SetControlText(commandHost, Device.Width.ToString());
            if (Device.Height > 0)
                SetControlText(heightBox, Device.Height.ToString());
            if (Device.MatrixPreset >= 0 && Device.MatrixPreset < countSource.Items.Count)
                SetListSelectedIndex(countSource, Device.MatrixPreset);
            // Both radios are always set, so exactly one of them ends up checked.
            SetRadioChecked(captionLabel, Device.ManualMatrix);
            SetRadioChecked(groupBox, !Device.ManualMatrix);
            // The preset pattern is applied only in preset mode, so a manually entered matrix is
            // not overwritten.
            if (Device.ColorMatrix != null && !Device.ManualMatrix)
                ApplyPattern(Device.MatrixPreset);
            // Runs after ApplyPattern so that the grid shows the preset's values.
            if (Device.ColorMatrix != null)
                RefreshGridText();
            // Runs last so that the mode radios and the frame count reflect the setup just loaded.
            LayoutControls();
        }

        /// <summary>
        /// Checks the setup against its files before it is taken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryReadSettings(ref DeviceState state, out string error)
        {
            // allowMultiple is true for any non-zero mode. Mode 2 takes its own branch in
            // ValidateSpec, so in effect the flag only matters for mode 1.
            return ValidateSpec(state, statusSource, state.Mode != 0, out error);
        }

        /// <summary>
        /// In per-file mode every file is one frame, so only single-frame sizes are offered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsDeviceReady()
        {
            // Modes 0 and 1 return false.
            return Device.Mode == 2;
        }

        /// <summary>
        /// Size guess: offers the sizes that divide the file into whole frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyHandleChanged()
        {
            long fileLength;
            string error;
            // With no path, or a length that can't be read, the method returns without showing
            // anything, and the error text is discarded.
            if (IsNullOrEmptyString(Device.FilePath) || !TryGetFileLength(Device.FilePath, Device.CacheKey, out fileLength, out error))
                return;
            int width, height;
            // A box that fails to parse leaves 0, so an empty width or height reaches the dialog
            // as 0.
            int.TryParse((string)GetControlText(commandHost), out width);
            int.TryParse((string)GetControlText(heightBox), out height);
            ShowCustomResolutionDialog(fileLength, width, height, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeControls()
        {
            // Every control except the form itself is null-checked, so controls that don't exist
            // are skipped.
            SetControlText(this, ForwardGetValue(LookupResourceValue(130096)));
            if (footerBar != null) SetControlText(footerBar, ForwardGetValue(LookupResourceValue(243514)));
            if (detailPane != null) SetControlText(detailPane, ForwardGetValue(LookupResourceValue(128918)));
            if (dropdownPanel != null) SetControlText(dropdownPanel, ForwardGetValue(LookupResourceValue(243536)));
            if (cacheToggle != null) SetControlText(cacheToggle, ForwardGetValue(LookupResourceValue(243566)));
            if (errorLabel != null) SetControlText(errorLabel, ForwardGetValue(LookupResourceValue(162846)));
            if (dialogHost != null) SetControlText(dialogHost, ForwardGetValue(LookupResourceValue(138802)));
            if (logBox != null) SetControlText(logBox, ForwardGetValue(LookupResourceValue(138830)));
            if (closeButton != null) SetControlText(closeButton, ForwardGetValue(LookupResourceValue(162730)));
            if (buttonPanel != null) SetControlText(buttonPanel, ForwardGetValue(LookupResourceValue(7600)));
            if (RefreshButton != null) SetControlText(RefreshButton, ForwardGetValue(LookupResourceValue(162766)));
            if (groupBox != null) SetControlText(groupBox, ForwardGetValue(LookupResourceValue(243588)));
            if (captionLabel != null) SetControlText(captionLabel, ForwardGetValue(LookupResourceValue(243612)));
            if (nameLabel != null) SetControlText(nameLabel, ForwardGetValue(LookupResourceValue(162902)));
            if (titleLabel != null) SetControlText(titleLabel, ForwardGetValue(LookupResourceValue(162810)));
            if (sizeLabel != null) SetControlText(sizeLabel, ForwardGetValue(LookupResourceValue(243634)));
            if (enabledCheck != null) SetControlText(enabledCheck, ForwardGetValue(LookupResourceValue(162700)));
            // The tooltip needs both the button and the ToolTip component.
            if (RefreshButton != null && bindingSource != null) SetToolTipText(bindingSource, RefreshButton, ForwardGetValue(LookupResourceValue(243656)));
            // Runs after the texts are set, so loading values doesn't depend on label text.
            LoadSelection();
        }

        protected override CreateParams CreateParams
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                CreateParams createParams = base.CreateParams;
                // 0x02000000 is the Win32 extended style WS_EX_COMPOSITED, which paints the window
                // and its children with double buffering and so reduces flicker.
                SetExStyle(createParams, GetExStyle(createParams) | 0x02000000);
                return createParams;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long ComputeLength(DeviceState state)
        {
            // Returns 0 when the header can't be parsed; the parse error is dropped.
            return ImageInfo.TryParseHeader(state, out var info, out var _) ? ReadBufferInt(info) : 0L;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateSpec(DeviceState state, object names, bool allowMultiple, out string message)
        {
            // The default message is set first, so the early return for an empty file list carries
            // it.
            message = (string)ForwardGetValue(LookupResourceValue(243842));
            string[] files = (string[])ComputeWithPageState(state, names);
            // Having no files counts as valid.
            if (files.Length == 0)
            {
                return true;
            }
            // expected is the length of one frame; the branches below divide file lengths by it.
            long expected = GetPageStateLength(state);
            // A zero or negative frame length makes comparison impossible, and this check also
            // guards the divisions below from dividing by zero.
            if (expected <= 0L)
            {
                message = (string)ForwardGetValue(LookupResourceValue(243894));
                return false;
            }

            // Per-file mode: every file must be exactly one frame long. mismatches also counts
            // unreadable files, while failures counts only unreadable ones.
            if (state.Mode == 2)
            {
                int mismatches = 0;
                int failures = 0;
                long firstLength = 0L;
                long knownLength = -1L;
                long minLength = long.MaxValue;
                long maxLength = 0L;
                for (int index = 0; index < files.Length; index++)
                {
                    long length;
                    string readError;
                    if (!TryGetFileLength(files[index], state.CacheKey, out length, out readError))
                    {
                        mismatches++;
                        failures++;
                        continue;
                    }
                    // knownLength takes the first readable length and stays -1 if no file is
                    // readable.
                    if (knownLength < 0L) knownLength = length;
                    if (length < minLength) minLength = length;
                    if (length > maxLength) maxLength = length;
                    // firstLength is set only when file 0 is readable; otherwise it stays 0.
                    if (index == 0) firstLength = length;
                    // Example: with expected 1000 and lengths 1000, 1000 and 999, mismatches is 1,
                    // minLength is 999 and maxLength is 1000.
                    if (length != expected) mismatches++;
                }
                bool allMatch = mismatches == 0;
                string detail;
                // The detail text is chosen in this order: a single file, all files matching, all
                // readable files sharing one wrong length, readable files of differing lengths,
                // and finally no readable file.
                if (files.Length <= 1)
                {
                    detail = (string)FormatWithObject(ForwardGetValue(LookupResourceValue(163778)), firstLength);
                }
                else if (allMatch)
                {
                    detail = (string)FormatThreeArgs(ForwardGetValue(LookupResourceValue(243950)), files.Length, expected);
                }
                else if (knownLength >= 0L && minLength == maxLength)
                {
                    // Example: three files of 1200 bytes with expected 1000 give mismatches 3 and
                    // minLength == maxLength, so this text is used.
                    detail = (string)FormatFourArgs(ForwardGetValue(LookupResourceValue(244012)), knownLength, mismatches, files.Length);
                }
                else if (knownLength >= 0L)
                {
                    detail = (string)FormatWithArray(ForwardGetValue(LookupResourceValue(244080)), new object[] { minLength, maxLength, mismatches, files.Length });
                }
                else
                {
                    detail = (string)FormatThreeArgs(ForwardGetValue(LookupResourceValue(244158)), failures, files.Length);
                }
                // expected is passed twice, once for each of two placeholders in the format text.
                message = (string)FormatWithArray(ForwardGetValue(LookupResourceValue(244216)), new object[] { files.Length, allMatch ? ForwardGetValue(LookupResourceValue(164046)) : ForwardGetValue(LookupResourceValue(164014)), expected, expected, detail });
                return allMatch;
            }

            // Multi-file mode: each file must hold a whole number of frames, at least one. The
            // frame counts are also compared across files.
            if (allowMultiple && files.Length > 1)
            {
                int invalid = 0;
                long frames = -1L;
                bool consistent = true;
                for (int index = 0; index < files.Length; index++)
                {
                    long length;
                    string readError;
                    // A file is counted invalid if it is unreadable, shorter than one frame, or
                    // leaves a remainder.
                    if (!TryGetFileLength(files[index], state.CacheKey, out length, out readError) || length < expected || length % expected != 0L)
                    {
                        invalid++;
                        continue;
                    }
                    long count = length / expected;
                    // Differing counts clear consistent. For example, lengths 2000 and 3000 with
                    // expected 1000 give counts 2 and 3.
                    if (frames < 0L) frames = count;
                    else if (frames != count) consistent = false;
                }
                bool allValid = invalid == 0;
                // If every file is invalid, frames stays -1 and the text falls back to the one
                // that shows only the frame length.
                string sizeText = consistent && frames > 0L
                    ? (string)FormatFourArgs(LookupResourceValue(164122), expected, frames, expected * frames)
                    : (string)FormatWithObject(ForwardGetValue(LookupResourceValue(164226)), expected);
                string countText = allValid
                    ? (string)FormatWithObject(ForwardGetValue(LookupResourceValue(163896)), files.Length)
                    : (string)FormatThreeArgs(ForwardGetValue(LookupResourceValue(163832)), invalid, files.Length);
                message = (string)FormatWithArray(ForwardGetValue(LookupResourceValue(164358)), new object[] { files.Length, allValid ? ForwardGetValue(LookupResourceValue(164046)) : ForwardGetValue(LookupResourceValue(164014)), sizeText, countText });
                return allValid;
            }

            // Single-file path, reached in mode 0 or when only one file is given. Only files[0] is
            // checked, so any further files are ignored when allowMultiple is false.
            long fileLength;
            string error;
            if (!TryGetFileLength(files[0], state.CacheKey, out fileLength, out error))
            {
                message = error;
                return false;
            }
            // Example with expected 1000: a length of 3000 gives 3 frames with remainder 0, so the
            // setup is exact. A length of 2500 gives 2 frames, remainder 500 and required 2000. A
            // length of 500 gives 0 frames, remainder 500.
            long frameTotal = fileLength / expected;
            long remainder = fileLength % expected;
            // The multi-frame text is used only for a whole count above one, so a single exact
            // frame uses the other text.
            string kindText = remainder == 0L && frameTotal > 1L ? (string)ForwardGetValue(LookupResourceValue(164472)) : (string)ForwardGetValue(LookupResourceValue(164424));
            bool exact = fileLength >= expected && remainder == 0L;
            long required = expected * frameTotal;
            string lengthText = remainder == 0L
                ? (string)FormatWithObject(ForwardGetValue(LookupResourceValue(163778)), fileLength)
                : (string)FormatThreeArgs(ForwardGetValue(LookupResourceValue(164506)), fileLength, remainder);
            // When the count is not exact, a suffix is appended to the frame total.
            message = (string)FormatWithArray(ForwardGetValue(LookupResourceValue(244276)), new object[] { kindText, exact ? frameTotal.ToString() : ConcatTwoStrings(frameTotal.ToString(), LookupResourceValue(164628)), exact ? ForwardGetValue(LookupResourceValue(164046)) : ForwardGetValue(LookupResourceValue(164014)), expected, frameTotal, required, lengthText });
            return exact;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] FilterNames(DeviceState state, object names)
        {
            // The explicit list wins over state.FileNames, which wins over FilePath. Empty entries
            // are dropped after a list is chosen, so a list like {"", null} yields an empty array
            // with no fallback.
            if (names != null && ((Array)names).Length != 0)
            {
                return ((IEnumerable<string>)names).Where(name => !string.IsNullOrEmpty(name)).ToArray();
            }
            if (state.FileNames != null && state.FileNames.Length != 0)
            {
                return state.FileNames.Where(name => !string.IsNullOrEmpty(name)).ToArray();
            }
            if (IsNullOrEmptyString(state.FilePath))
            {
                // An empty path gives an empty array, not null.
                return new string[0];
            }
            return new string[] { state.FilePath };
        }
    }
}

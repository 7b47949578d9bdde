/*
 * Reads a command-line array into MainForm fields in one left-to-right pass, matching each entry
 * case-insensitively against option names fetched with LoadText. Options that carry a value
 * consume the following entry. Entries that match no option and lack a given prefix become inputs,
 * routed into one of three lists by whichever of isContentDirty or ignoreErrors has been set
 * earlier in the array. After the pass, each of the three modes (isContentDirty, ignoreErrors,
 * traceEnabled) that is on stores its list in a field, replaces commandArgs with an empty array
 * and appends a one-line summary of its settings through AppendLogText.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Hosting;
using ei;

namespace App.Docking4
{
    public partial class MainForm : Form, IImageHost
    {
        /// <summary>
        /// Only assigns fields; nothing is reset first, so any field that no option touches keeps
        /// the value it had before the call. Options are applied in array order, so when two
        /// options write the same field, the later one wins.
        /// </summary>
        private void ParseArguments(string[] args)
        {
            // A null array leaves every field as it was and writes no log line, so none of the
            // three post-loop sections runs.
            if (args == null)
            {
                return;
            }

            // Each positional entry goes to exactly one of these three lists, chosen at the moment
            // it is read. The first list is stored only when traceEnabled ends up true; otherwise
            // its entries are discarded.
            var inputs = new List<string>();
            var layoutInputs = new List<string>();
            var colorInputs = new List<string>();

            // Traverse all arguments
            for (int index = 0; index < args.Length; index++)
            {
                // The loop index is advanced inside value-taking branches with ++index, so the
                // value entry is skipped by the loop and never re-read as an option or an input.
                var arg = args[index];

                // Flag options take no value and only switch a field on; repeating a flag has no
                // further effect, and nothing in this method switches one off.
                if (string.Equals(arg, LoadText(211042), StringComparison.OrdinalIgnoreCase))
                {
                    traceEnabled = true;
                }
                else if (string.Equals(arg, LoadText(211076), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // The value is consumed even when parsing fails or the number is not positive.
                    // The field then keeps its old value, and the bad text is not treated as an
                    // input. For example, "-5" parses to -5, fails the > 0 test and is dropped. If
                    // the option is the last entry, the index + 1 guard fails instead, and the
                    // entry falls through to the positional check at the end.
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        // One option sets three fields at once. Later options also write
                        // tabScrollOffset and borderWidth on their own, so array order decides the
                        // result. With this option given 8 followed by the borderWidth option
                        // given 3, borderWidth ends as 3 while minHeight and tabScrollOffset stay
                        // 8.
                        minHeight = value;
                        tabScrollOffset = value;
                        borderWidth = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211096), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // String-valued options take the next entry verbatim, with no check, even if
                    // it looks like another option name or is empty.
                    previewCacheA = args[++index];
                }
                else if (string.Equals(arg, LoadText(211112), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    previewCacheB = args[++index];
                }
                else if (string.Equals(arg, LoadText(211136), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    currentName = args[++index];
                }
                else if (string.Equals(arg, LoadText(211164), StringComparison.OrdinalIgnoreCase))
                {
                    isEnabled = true;
                }
                else if (string.Equals(arg, LoadText(211188), StringComparison.OrdinalIgnoreCase))
                {
                    isMoving = true;
                }
                else if (string.Equals(arg, LoadText(211222), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        resizeEdge = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211256), StringComparison.OrdinalIgnoreCase))
                {
                    // This flag and the three that follow all turn on isFloatingResizable. The
                    // next three also set one additional field each.
                    isFloatingResizable = true;
                }
                else if (string.Equals(arg, LoadText(211286), StringComparison.OrdinalIgnoreCase))
                {
                    isFloatingResizable = true;
                    isAutoHideEnabled = true;
                }
                else if (string.Equals(arg, LoadText(211316), StringComparison.OrdinalIgnoreCase))
                {
                    isFloatingResizable = true;
                    // ShowAll and HasSelection are assigned like the other flags, but unlike them
                    // they are not lowercase-named.
                    ShowAll = true;
                }
                else if (string.Equals(arg, LoadText(211352), StringComparison.OrdinalIgnoreCase))
                {
                    isFloatingResizable = true;
                    HasSelection = true;
                }
                else if (string.Equals(arg, LoadText(211382), StringComparison.OrdinalIgnoreCase))
                {
                    isLayoutDirty = true;
                }
                else if (string.Equals(arg, LoadText(211430), StringComparison.OrdinalIgnoreCase))
                {
                    isRedrawPending = true;
                }
                else if (string.Equals(arg, LoadText(211478), StringComparison.OrdinalIgnoreCase))
                {
                    isFocusLocked = true;
                }
                else if (string.Equals(arg, LoadText(211512), StringComparison.OrdinalIgnoreCase))
                {
                    isActivating = true;
                }
                else if (string.Equals(arg, LoadText(211548), StringComparison.OrdinalIgnoreCase))
                {
                    isDeactivating = true;
                }
                else if (string.Equals(arg, LoadText(211580), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        MaxPages = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211612), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        autoHideWidth = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211650), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        colorMask = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211676), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        gripOffsetX = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211704), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // The accepted range here is 0 to 11 inclusive, so zero is allowed, unlike the
                    // positive-only options. A value of 12 is consumed but ignored.
                    if (int.TryParse(args[++index], out int value) && value >= 0 && value <= 11)
                    {
                        dragMode = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211728), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // Accepts only 0, 1 or 2. Any other integer is consumed and leaves paddingHint
                    // unchanged.
                    if (int.TryParse(args[++index], out int value) && value >= 0 && value <= 2)
                    {
                        paddingHint = value;
                    }
                }
                else if (string.Equals(arg, LoadText(211760), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    dockStateCache = args[++index];
                }
                else if (string.Equals(arg, LoadText(211804), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    contentStateCache = args[++index];
                }
                else if (string.Equals(arg, LoadText(211840), StringComparison.OrdinalIgnoreCase))
                {
                    isTabSelecting = true;
                }
                else if (string.Equals(arg, LoadText(211872), StringComparison.OrdinalIgnoreCase))
                {
                    // The two options after the plain isTabSelecting flag also set isTabSelecting,
                    // each adding one extra flag.
                    isTabSelecting = true;
                    isShowingDiff = true;
                }
                else if (string.Equals(arg, LoadText(211912), StringComparison.OrdinalIgnoreCase))
                {
                    isTabSelecting = true;
                    isDiffAllowed = true;
                }
                else if (string.Equals(arg, LoadText(211952), StringComparison.OrdinalIgnoreCase))
                {
                    // isTabDragging later suppresses sorting of the trace inputs, keeping them in
                    // command-line order.
                    isTabDragging = true;
                }
                else if (string.Equals(arg, LoadText(211998), StringComparison.OrdinalIgnoreCase))
                {
                    isTabHovered = true;
                }
                else if (string.Equals(arg, LoadText(212044), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // These three path options switch on traceEnabled and isTabSelecting
                    // themselves, so giving any one of them is enough to make the trace section
                    // after the loop run.
                    traceEnabled = true;
                    isTabSelecting = true;
                    sourcePath = args[++index];
                }
                else if (string.Equals(arg, LoadText(212086), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    traceEnabled = true;
                    isTabSelecting = true;
                    tabOverflowHandle = args[++index];
                }
                else if (string.Equals(arg, LoadText(212128), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    traceEnabled = true;
                    isTabSelecting = true;
                    destinationPath = args[++index];
                }
                else if (string.Equals(arg, LoadText(212174), StringComparison.OrdinalIgnoreCase))
                {
                    // Setting ignoreErrors partway through only reroutes positional entries that
                    // come after it. Earlier entries stay in the list they were already added to.
                    ignoreErrors = true;
                }
                else if (string.Equals(arg, LoadText(212216), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        formatVersion = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212242), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        modeFlags = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212270), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        hitTestMargin = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212302), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        options = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212330), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value >= 0 && value <= 2)
                    {
                        // Same 0 to 2 range check as paddingHint.
                        iconSize = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212362), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        // This option overwrites tabScrollOffset, which is also set by the
                        // three-field option above; the later one in the array wins.
                        tabScrollOffset = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212390), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        batchSize = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212412), StringComparison.OrdinalIgnoreCase))
                {
                    isTabInitialized = true;
                }
                else if (string.Equals(arg, LoadText(212440), StringComparison.OrdinalIgnoreCase))
                {
                    isTabLoaded = true;
                }
                else if (string.Equals(arg, LoadText(212468), StringComparison.OrdinalIgnoreCase))
                {
                    isTabDisposed = true;
                }
                else if (string.Equals(arg, LoadText(212516), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    contentHostCache = args[++index];
                }
                else if (string.Equals(arg, LoadText(212544), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    contentRenderCache = args[++index];
                }
                else if (string.Equals(arg, LoadText(212596), StringComparison.OrdinalIgnoreCase))
                {
                    // When isContentDirty is on, it takes priority over ignoreErrors for routing
                    // later positional entries.
                    isContentDirty = true;
                }
                else if (string.Equals(arg, LoadText(212638), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        contentHeight = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212664), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        contentX = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212692), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        autoHideDelay = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212724), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value >= 0 && value <= 2)
                    {
                        // Unlike the neighbouring sizes, this field only accepts 0, 1 or 2.
                        contentMinWidth = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212756), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        // This is the single-field counterpart of the three-field option, and it
                        // competes with it by array order.
                        borderWidth = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212784), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value > 0)
                    {
                        captionHeight = value;
                    }
                }
                else if (string.Equals(arg, LoadText(212806), StringComparison.OrdinalIgnoreCase))
                {
                    allowCache = true;
                }
                else if (string.Equals(arg, LoadText(212834), StringComparison.OrdinalIgnoreCase))
                {
                    isContentEnabled = true;
                }
                else if (string.Equals(arg, LoadText(212882), StringComparison.OrdinalIgnoreCase))
                {
                    isContentFocused = true;
                }
                else if (string.Equals(arg, LoadText(212912), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // The mode entry is always consumed. If it matches none of the listed names,
                    // both isContentFocused and dockState are left untouched.
                    var mode = args[++index];

                    if (string.Equals(mode, LoadText(212944), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(mode, LoadText(212956), StringComparison.OrdinalIgnoreCase))
                    {
                        isContentFocused = true;
                        // Two different names lead to the same Nearest setting.
                        dockState = DemosaicMode.Nearest;
                    }
                    else if (string.Equals(mode, LoadText(212972), StringComparison.OrdinalIgnoreCase))
                    {
                        isContentFocused = true;
                        dockState = DemosaicMode.Bilinear;
                    }
                    else if (string.Equals(mode, LoadText(212990), StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(mode, LoadText(213004), StringComparison.OrdinalIgnoreCase))
                    {
                        isContentFocused = true;
                        // Unlike the other two cases, Adaptive is passed through
                        // ResolveDemosaicMode, and its return value is stored rather than Adaptive
                        // itself.
                        dockState = ResolveDemosaicMode(DemosaicMode.Adaptive);
                    }
                }
                else if (string.Equals(arg, LoadText(213020), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value >= 0)
                    {
                        // Zero is accepted here and for contentMaxHeight, unlike most numeric
                        // options, which require a positive value.
                        contentMaxWidth = value;
                    }
                }
                else if (string.Equals(arg, LoadText(213050), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    if (int.TryParse(args[++index], out int value) && value >= 0)
                    {
                        contentMaxHeight = value;
                    }
                }
                else if (string.Equals(arg, LoadText(213090), StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
                {
                    // outputFilter is stored verbatim; the log below writes an empty string in its
                    // place when it is null or empty.
                    outputFilter = args[++index];
                }
                else if (!arg.StartsWith(LoadText(177236), StringComparison.Ordinal))
                {
                    // Unrecognised entries that start with the prefix are dropped silently. The
                    // prefix test is ordinal and case-sensitive, while option names are matched
                    // ignoring case.
                    if (isContentDirty)
                    {
                        // This list is checked first, so isContentDirty outranks ignoreErrors for
                        // every entry read after it is set.
                        colorInputs.Add(arg);
                    }
                    else if (ignoreErrors)
                    {
                        layoutInputs.Add(arg);
                    }
                    else
                    {
                        // Entries read before any routing flag is set land here.
                        inputs.Add(arg);
                    }
                }
            }

            // The three post-loop sections are independent, so more than one can run. Each one
            // assigns an empty array to commandArgs, so running one or several leaves the same
            // result.
            if (isContentDirty)
            {
                // The collected list is stored in command-line order, with no sort applied.
                colorCache = colorInputs.ToArray();
                commandArgs = new string[0];
                // Builds one line consisting of a timestamp formatted with a loaded pattern,
                // label/value pairs for this mode's settings, the first input passed through
                // DescribePath (or empty when there is none), and a newline. It is appended to the
                // file returned by ReadDataPath.
                AppendLogText(ReadDataPath(), string.Concat(new string[]
                {
                    DateTime.Now.ToString(LoadText(125708)),
                    LoadText(213142), colorCache.Length.ToString(),
                    LoadText(213174), borderWidth.ToString(),
                    LoadText(213194), contentHeight.ToString(),
                    LoadText(213212), contentX.ToString(),
                    LoadText(213232), autoHideDelay.ToString(),
                    LoadText(213256), contentMinWidth.ToString(),
                    LoadText(213280), captionHeight.ToString(),
                    LoadText(186886), allowCache.ToString(),
                    LoadText(213294), isContentEnabled.ToString(),
                    LoadText(213332), isContentFocused.ToString(),
                    LoadText(213352), dockState.ToString(),
                    LoadText(213376), contentMaxWidth.ToString(),
                    LoadText(213398), contentMaxHeight.ToString(),
                    LoadText(213428), string.IsNullOrEmpty(outputFilter) ? string.Empty : outputFilter,
                    LoadText(213468), colorCache.Length != 0 ? DescribePath(colorCache[0]) : string.Empty,
                    Environment.NewLine
                }));
            }

            // Runs when ignoreErrors was set anywhere in the array. Entries read before it went to
            // another list and are not included here.
            if (ignoreErrors)
            {
                contentLayoutCache = layoutInputs.ToArray();
                commandArgs = new string[0];
                // Same line layout, written to the file from ReadLogPath. Several labels reuse the
                // same LoadText IDs as the section above, but are paired with different fields. A
                // null cache string contributes no text, because string.Concat treats null as
                // empty.
                AppendLogText(ReadLogPath(), string.Concat(new string[]
                {
                    DateTime.Now.ToString(LoadText(125708)),
                    LoadText(213142), contentLayoutCache.Length.ToString(),
                    LoadText(213174), tabScrollOffset.ToString(),
                    LoadText(213194), formatVersion.ToString(),
                    LoadText(213212), modeFlags.ToString(),
                    LoadText(213232), hitTestMargin.ToString(),
                    LoadText(213494), options.ToString(),
                    LoadText(213514), Convert.ToString(contentHostCache),
                    LoadText(213534), isTabLoaded.ToString(),
                    LoadText(213294), isTabDisposed.ToString(),
                    LoadText(213256), iconSize.ToString(),
                    LoadText(213280), batchSize.ToString(),
                    LoadText(186886), isTabInitialized.ToString(),
                    LoadText(213428), Convert.ToString(contentRenderCache),
                    LoadText(213468), contentLayoutCache.Length != 0 ? DescribePath(contentLayoutCache[0]) : string.Empty,
                    Environment.NewLine
                }));
            }

            // traceEnabled can come from its own flag or from any of the three path options.
            // Without it, the entries collected in the inputs list are never stored.
            if (traceEnabled)
            {
                if (!isTabDragging)
                {
                    // Sorting uses CompareNames. With isTabDragging set, inputPaths keeps the
                    // order the entries had on the command line.
                    inputs.Sort(CompareNames);
                }

                // inputPaths is assigned only here, so without tracing it keeps its previous
                // value.
                inputPaths = inputs.ToArray();
                commandArgs = new string[0];
                // The longest summary line is written to the file returned by ReadStartupPath. The
                // three path fields are checked for null before DescribePath is called, and the
                // line ends with the first input path (empty when none was given) followed by a
                // newline.
                AppendLogText(ReadStartupPath(), string.Concat(new string[]
                {
                    DateTime.Now.ToString(LoadText(125708)),
                    LoadText(213142), inputPaths.Length.ToString(),
                    LoadText(213174), minHeight.ToString(),
                    LoadText(186656), Convert.ToString(previewCacheA),
                    LoadText(213554), Convert.ToString(previewCacheB),
                    LoadText(213578), Convert.ToString(currentName),
                    LoadText(213604), isEnabled.ToString(),
                    LoadText(213626), isMoving.ToString(),
                    LoadText(213658), resizeEdge.ToString(),
                    LoadText(213688), isFloatingResizable.ToString(),
                    LoadText(213716), isAutoHideEnabled.ToString(),
                    LoadText(213744), ShowAll.ToString(),
                    LoadText(213778), HasSelection.ToString(),
                    LoadText(213806), isLayoutDirty.ToString(),
                    LoadText(213850), isRedrawPending.ToString(),
                    LoadText(213894), isFocusLocked.ToString(),
                    LoadText(213926), isActivating.ToString(),
                    LoadText(213950), isDeactivating.ToString(),
                    LoadText(213984), MaxPages.ToString(),
                    LoadText(214014), autoHideWidth.ToString(),
                    LoadText(214050), colorMask.ToString(),
                    LoadText(214074), gripOffsetX.ToString(),
                    LoadText(214100), dragMode.ToString(),
                    LoadText(214122), paddingHint.ToString(),
                    LoadText(213428), Convert.ToString(dockStateCache),
                    LoadText(214152), Convert.ToString(contentStateCache),
                    LoadText(214186), isTabSelecting.ToString(),
                    LoadText(214216), sourcePath == null ? string.Empty : DescribePath(sourcePath),
                    LoadText(214240), tabOverflowHandle == null ? string.Empty : DescribePath(tabOverflowHandle),
                    LoadText(214264), destinationPath == null ? string.Empty : DescribePath(destinationPath),
                    LoadText(214292), isTabDragging.ToString(),
                    LoadText(214334), isTabHovered.ToString(),
                    LoadText(213468), inputPaths.Length != 0 ? DescribePath(inputPaths[0]) : string.Empty,
                    Environment.NewLine
                }));
            }
        }
    }
}

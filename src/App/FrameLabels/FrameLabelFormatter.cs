/*
 * Turns an Animation.AnimationClip, passed in as object, into two UI values: a ResourceInfo
 * carrying title, subtitle, detail and footer text plus a visibility flag, and an OptionSet of
 * navigation flags. Both public builders use the same gates: a non-null clip that reports IsPaused
 * and has more than one frame. If any gate fails, each builder returns a default result. Each
 * builder then derives a clamped frame position from the clip's end index, or from its start index
 * when the end index is not positive, and fills its result through small wrappers that cast their
 * object arguments. Display text comes from Resources2.ResourceStrings by numeric id, and numbers
 * are formatted with the invariant culture.
 */
using System;
using System.Linq;

namespace App.FrameLabels
{
    public static class FrameLabelFormatter
    {

        /// <summary>
        /// Every field is set to empty text and visibility false before any gate, so every early
        /// return hands back a fully initialised, hidden label.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static App.Content.ResourceInfo BuildLabel(object e)
        {
            App.Content.ResourceInfo h;
            int i, j;
            App.Content.ResourceInfo y = new App.Content.ResourceInfo();
            SetTitle(y, string.Empty);
            SetSubtitle(y, string.Empty);
            SetDetail(y, string.Empty);
            SetFooter(y, string.Empty);
            SetVisible(y, false);
            h = y;
            // The null check must come first because every accessor below casts and dereferences
            // e. After it, a clip whose IsPaused reports false, or one with a FrameCount of 1 or
            // less, also gets the hidden label.
            if (e == null)
            {
                return h;
            }
            if (!CanAdvance(e))
            {
                return h;
            }
            if (!(GetFrameCount(e) > 1))
            {
                return h;
            }
            // i is the total frame count. The gate above already guarantees it is at least 2, so
            // the floor at 1 never changes it here.
            i = MaxOf(1, GetFrameCount(e));
            // The shown position is 1-based. A positive end index is used as it stands; otherwise
            // the start index is treated as 0-based and shifted up by one.
            if (GetLastIndex(e) > 0)
            {
                j = GetLastIndex(e);
            }
            else
            {
                j = GetCurrentIndex(e) + 1;
            }
            // Clamp into 1..i. Example with FrameCount 5 and end index 0: a start index of 7 gives
            // j = 8, clamped to 5; a start index of -3 gives j = -2, raised to 1.
            j = MinOf(MaxOf(1, j), i);
            // The title reads position, a looked-up separator, then the total, for example 3,
            // separator, 5. The invariant culture keeps the digits independent of the user's
            // locale.
            SetTitle(h, ConcatThree(j.ToString((IFormatProvider)GetInvariantCulture()), LookupText(124080), i.ToString((IFormatProvider)GetInvariantCulture())));
            // The subtitle appends FormatTiming's text, either the frame duration or the loop
            // count, to a looked-up prefix.
            SetSubtitle(h, ConcatTwo(LookupText(124086), FormatValue(e)));
            // The detail line describes the clip's sheet mode and its Repeat flag. The footer
            // names its image kind and stays empty for kinds DescribeKind does not list.
            SetDetail(h, GetDirectionText(GetDirection(e), IsRepeating(e)));
            SetFooter(h, GetKindText(GetKind(e)));
            SetVisible(h, true);
            return h;
        }

        /// <summary>
        /// Navigation flags for the same clips BuildLabel accepts. If any gate fails, the OptionSet
        /// comes back exactly as constructed, with none of its setters called.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static App.Media2.OptionSet BuildNavigation(object e)
        {
            App.Media2.OptionSet h;
            int i, j;
            h = new App.Media2.OptionSet();
            if (e == null)
            {
                return h;
            }
            if (!CanAdvance(e))
            {
                return h;
            }
            if (!(GetFrameCount(e) > 1))
            {
                return h;
            }
            i = MaxOf(1, GetFrameCount(e));
            // Here the position is 0-based: the start index by default, or a positive end index
            // minus one. This keeps the two builders on the same frame, since BuildLabel uses end
            // index or start index plus one.
            j = GetCurrentIndex(e);
            if (GetLastIndex(e) > 0)
            {
                j = GetLastIndex(e) - 1;
            }
            // Clamp into 0..i-1. Example: FrameCount 4 and end index 9 give j = 8, clamped to 3.
            // The flag set from j < i - 1 is then false, and the one set from j > 0 is true.
            j = MinOf(MaxOf(0, j), i - 1);
            // Once the gates pass, the start and end options are always true. The previous option
            // follows the clip's IsReversed result.
            SetNavStart(h, true);
            SetNavEnd(h, true);
            SetNavPrevious(h, CanRewind(e));
            SetNavNext(h, (j > 0));
            SetNavHasPrevious(h, (j < i - 1));
            // With Repeat on, the first and last options stay enabled even at the edges. Without
            // it, they are enabled only away from position 0 and position i-1 respectively.
            SetNavFirstEnabled(h, IsRepeating(e) || j > 0);
            SetNavLastEnabled(h, IsRepeating(e) || j < i - 1);
            SetNavRepeat(h, IsRepeating(e));
            return h;
        }

        /// <summary>
        /// A positive frame duration wins and is formatted with a looked-up numeric format string.
        /// Otherwise a positive loop count is shown as a plain integer. If both are 0 or below, a
        /// fixed looked-up text is returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatTiming(object e)
        {
            double h;
            int i;
            if (GetFrameValue(e) > 0d)
            {
                h = GetFrameValue(e);
                return h.ToString((string)LookupText(124098), (IFormatProvider)GetInvariantCulture());
            }
            if (GetFrameIndex(e) <= 0)
            {
                return (string)LookupText(177236);
            }
            i = GetFrameIndex(e);
            return i.ToString((IFormatProvider)GetInvariantCulture());
        }

        /// <summary>
        /// Three ImageKind values map to looked-up text. Any other value yields an empty string,
        /// which leaves the label footer blank.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string DescribeKind(hp.ImageKind e)
        {
            switch (e)
            {
                case hp.ImageKind.TAG:
                    return (string)LookupText(157534);
                case hp.ImageKind.VI:
                    return (string)LookupText(171408);
                case hp.ImageKind.LR:
                    return (string)LookupText(176998);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Picks one text for DSC, one for ASC, and a third for any other mode. It then appends a
        /// looked-up suffix when h is true; BuildLabel passes the clip's Repeat flag as h.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string DescribeDirection(Rendering5.MatchMode e, bool h)
        {
            string i;
            if (e == Rendering5.MatchMode.DSC)
            {
                i = (string)LookupText(261376);
            }
            else if (e == Rendering5.MatchMode.ASC)
            {
                i = (string)LookupText(261356);
            }
            else
            {
                i = (string)LookupText(175702);
            }
            if (h)
            {
                return (string)ConcatTwo(i, LookupText(261388));
            }
            return i;
        }

        /// <summary>
        /// These wrappers cast their object arguments. Passing anything other than a ResourceInfo,
        /// or a non-string value, throws InvalidCastException; a null value passes the string cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetTitle(object e, object h)
        {
            ((App.Content.ResourceInfo)e).SetTitle((string)h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSubtitle(object e, object h)
        {
            ((App.Content.ResourceInfo)e).SetSubtitle((string)h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDetail(object e, object h)
        {
            ((App.Content.ResourceInfo)e).SetSummary((string)h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFooter(object e, object h)
        {
            ((App.Content.ResourceInfo)e).SetNote((string)h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetVisible(object e, bool h)
        {
            ((App.Content.ResourceInfo)e).SetEnabled(h);
        }
        /// <summary>
        /// This is the second gate in both builders. It returns the clip's IsPaused result, so only
        /// clips reporting paused get a visible label or navigation flags.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool CanAdvance(object e)
        {
            return ((Animation.AnimationClip)e).IsPaused();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetFrameCount(object e)
        {
            return ((Animation.AnimationClip)e).FrameCount;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int MaxOf(int e, int h)
        {
            return Math.Max(e, h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetLastIndex(object e)
        {
            return ((Animation.AnimationClip)e).GetEndIndex();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetCurrentIndex(object e)
        {
            return ((Animation.AnimationClip)e).GetStartIndex();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int MinOf(int e, int h)
        {
            return Math.Min(e, h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetInvariantCulture()
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }
        /// <summary>
        /// Every display string is looked up here by numeric id. Callers cast the result to string,
        /// so a non-string result would throw at the call site.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupText(int e)
        {
            return Resources2.ResourceStrings.agwv(e);
        }
        /// <summary>
        /// string.Concat treats null pieces as empty, so a missing lookup shortens the text rather
        /// than throwing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatThree(object e, object h, object i)
        {
            return string.Concat((string)e, (string)h, (string)i);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatValue(object e)
        {
            return FormatTiming(e);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatTwo(object e, object h)
        {
            return string.Concat((string)e, (string)h);
        }
        /// <summary>
        /// Returns the clip's sheet value as a MatchMode, which DescribeDirection turns into text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Rendering5.MatchMode GetDirection(object e)
        {
            return ((Animation.AnimationClip)e).GetSheet();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsRepeating(object e)
        {
            return ((Animation.AnimationClip)e).Repeat;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDirectionText(Rendering5.MatchMode e, bool h)
        {
            return DescribeDirection(e, h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static hp.ImageKind GetKind(object e)
        {
            return ((Animation.AnimationClip)e).Kind;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetKindText(hp.ImageKind e)
        {
            return DescribeKind(e);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue() => true;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse() => false;

        /// <summary>
        /// The navigation setters map onto lettered options in a non-alphabetical order. Previous
        /// goes to C, next to F, has-previous to G, first to D, last to E, and repeat to H.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavStart(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionA(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavEnd(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionB(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool CanRewind(object e)
        {
            return ((Animation.AnimationClip)e).IsReversed();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavPrevious(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionC(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavNext(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionF(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavHasPrevious(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionG(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavFirstEnabled(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionD(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavLastEnabled(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionE(h);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNavRepeat(object e, bool h)
        {
            ((App.Media2.OptionSet)e).SetOptionH(h);
        }
        /// <summary>
        /// Returns the clip's frame duration. FormatTiming prefers this value whenever it is above
        /// zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double GetFrameValue(object e)
        {
            return ((Animation.AnimationClip)e).GetFrameDuration();
        }
        /// <summary>
        /// Returns the clip's loop count, not a frame position. FormatTiming shows it only when no
        /// positive duration is set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetFrameIndex(object e)
        {
            return ((Animation.AnimationClip)e).GetLoopCount();
        }
    }
}

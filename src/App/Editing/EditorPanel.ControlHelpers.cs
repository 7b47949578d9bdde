using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using AnimationClipAlias = Animation.AnimationClip;

namespace App.Editing
{
    /// <summary>Control, timer and value helpers of the panel.</summary>
    public partial class EditorPanel : UserControl
    {
        /// <summary>
        /// The native call is reached only through the wrapper below, so a missing user32 never
        /// reaches callers as a load exception.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageNative(IntPtr window, int message, IntPtr wParam, IntPtr lParam);

        /// <summary>Sends a window message; where user32 is missing (Mono) nothing is sent.</summary>
        private static IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam)
        {
            // Only the two load failures are caught; any other exception from the call still
            // propagates.
            try
            {
                return SendMessageNative(window, message, wParam, lParam);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            // A sent message can also return zero, so callers cannot tell a skipped send from a
            // real zero result.
            return IntPtr.Zero;
        }

        /// <summary>
        /// These helpers cast their object arguments directly, so an argument of the wrong type
        /// throws InvalidCastException instead of giving a default.
        /// </summary>
        internal static void StartTimer(object timer) { ((Timer)timer).Start(); }
        internal static bool IsTimerEnabled(object timer) { return ((Timer)timer).Enabled; }
        internal static int GetFrameWidth(object frame) { return ((global::Rendering.FrameInfo)frame).Width; }
        internal static void SetTagValue(object control, object tag) { ((Control)control).Tag = tag; }
        internal static void SetToolbarState(object panel, bool value) { ((Control)panel).Enabled = value; }
        /// <summary>
        /// Ordinal comparison: case and culture both count, two nulls are equal, and a null never
        /// equals a string.
        /// </summary>
        internal static bool TextEquals(object first, object second) { return string.Equals((string)first, (string)second, StringComparison.Ordinal); }
        internal static bool TextEqualsUsing(object first, object second, StringComparison comparison) { return string.Equals((string)first, (string)second, comparison); }
        internal static string ToText(object value) { return (string)WrapObject(value); }
        /// <summary>
        /// Strings are parsed with the invariant culture, whatever the user's locale; a null value
        /// gives 0.
        /// </summary>
        internal static int ToInt32(object value) { return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// Math.Round rounds halves to even on the double before the cast, so 2.5 with 0 digits
        /// gives 2; digits outside 0 to 15 throw.
        /// </summary>
        internal static decimal ToScaledAmount(double value, int digits) { return (decimal)Math.Round(value, digits); }
        internal static decimal RoundToDecimal(double value) { return ToGrvAmount(value, 3); }
        internal static bool GetEnabledState(object control) { return ((Control)control).Enabled; }
        /// <summary>
        /// A null section never reports a difference, whatever visible is.
        /// </summary>
        internal static bool VisibilityDiffers(object section, bool visible) { return section != null && GetVisible(section) != visible; }
        /// <summary>
        /// Row and column must lie inside the matrix bounds, or IndexOutOfRangeException is thrown.
        /// </summary>
        internal static int GetArrayItem(object matrix, int row, int column) { return ((int[,])matrix)[row, column]; }
        internal static void SetArrayItem(object matrix, int row, int column, int value) { ((int[,])matrix)[row, column] = value; }
        internal static AnimatedImagePanel GetAnimatedPanel(object host) { return (AnimatedImagePanel)GetWnzValue(host); }
        /// <summary>Takes the document out of the host window.</summary>
        internal static void EndUpdate(ImageDockContent document) { InvokeUey(document); }

        /// <summary>The value a numeric control shows; a pair of strides gives its second value.</summary>
        internal static decimal GetNumericValue(object control)
        {
            if (control is bs.PercentSpinner)
            {
                return ((bs.PercentSpinner)control).Value;
            }
            if (control is Numeric.Controls.NumericField)
            {
                return GetIlcAmount(control);
            }
            if (control is Widgets2.ComboBoxPanel)
            {
                return GetJcxCount(control);
            }
            return GetNlValue(control);
        }

        /// <summary>
        /// This method has no ComboBoxPanel branch, so such a control is written through SetNlValue
        /// although it is read through GetJcxCount.
        /// </summary>
        internal static void SetNumericValue(object control, decimal value)
        {
            if (control is bs.PercentSpinner)
            {
                SetDecimalValue(control, value);
            }
            else if (control is Numeric.Controls.NumericField)
            {
                SetIldAmount(control, value);
            }
            else
            {
                SetNlValue(control, value);
            }
        }

        /// <summary>The range of a level spinner; the maximum is kept in its tag.</summary>
        internal static void SetSpinnerRange(object spinner, decimal minimum, decimal maximum)
        {
            ((bs.PercentSpinner)spinner).SetRange(minimum, maximum);
            // The tag holds the maximum so GetMaximum can read it back later.
            SetTagValue(spinner, maximum);
        }

        internal static void SetMaximum(object spinner, decimal maximum) { SetSpinnerRange(spinner, 0m, maximum); }
        /// <summary>
        /// Without a decimal tag, for example when no range was set through SetSpinnerRange, the
        /// current value is returned instead of a maximum.
        /// </summary>
        internal static decimal GetMaximum(object spinner) { return ((Control)spinner).Tag is decimal ? (decimal)((Control)spinner).Tag : ((bs.PercentSpinner)spinner).Value; }

        internal static AnimationClipAlias GetClip(object document) { return (AnimationClipAlias)GetDefaultValue(document); }
        internal static AnimationClipAlias GetAnimationClip(object document) { return (AnimationClipAlias)GetDefaultValue(document); }
        internal static string GetDocumentSource(object document) { return (string)GetCurrentValue(document); }
        internal static Array GetClipFrames(object clip) { return (Array)GetContext(clip); }
        internal static int[,] CreateMatrix(int mode) { return (int[,])ToGlsObject(mode); }
        internal static double MaxValueForBits(int bits) { return (double)GetMaxValueForBits(bits); }
        internal static double ToDoubleValue(double value) { return value; }
        /// <summary>
        /// The value goes through the invariant ToInt32 first, so a null is clamped as 0.
        /// </summary>
        internal static int ClampInt(object value, int min, int max) { return ClampInt(ToInt32(value), min, max); }
        /// <summary>
        /// The decimal cast truncates toward zero, so 1.9 selects index 1; a value outside the int
        /// range throws OverflowException.
        /// </summary>
        internal static ImageFilters2.FilterPanel.BayerPattern IndexToPattern(decimal index) { return IndexToPattern((int)index); }
        internal static void RefreshView(ImageDockContent document) { InvokeUim(document); }
        private void SetItemEnabled(object item, bool enabled) { SetActivated(item, enabled); }
        private bool IsItemChecked(object item) { return IsJfuSet(item); }
        private void SetItemChecked(object item, bool value) { SetFieldEnabled(item, value); }

        /// <summary>Lays the sections out again in the host.</summary>
        private void LayoutSections()
        {
            if (scrollHost != null)
            {
                RefreshLayoutHost(scrollHost);
            }
        }
    }
}

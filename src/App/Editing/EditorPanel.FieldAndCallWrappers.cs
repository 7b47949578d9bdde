/*
 * Gives EditorPanel a flat set of static forwarding helpers. Most take their target as object,
 * cast it to one concrete type and make a single call or property access on it, returning the
 * result unchanged; the rest pass plain values straight to another method or a System library
 * call. No helper keeps state or calls another helper in this file, so they can be used in any
 * order. A target of the wrong type throws InvalidCastException, and a null target throws
 * NullReferenceException when it is dereferenced. NoInlining makes the JIT keep each helper as a
 * separate call instead of folding it into its caller.
 */
namespace App.Editing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public partial class EditorPanel : System.Windows.Forms.UserControl, Contracts.ILayoutHost
    {
        /// <summary>
        /// Reads one boolean option from an ImageAdjustments instance. The wrappers down to
        /// ReadLwxValue follow the same shape, and the value each returns is the getter it calls,
        /// whatever its own name says.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwbFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetPreserveAlpha(); }
        /// <summary>
        /// Forwards the index and state to CheckButtonGroup.SetButtonChecked without checking
        /// either, so any range rule for index belongs to that method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetFlagAt(object target, int index, bool value) { ((bu.CheckButtonGroup)target).SetButtonChecked(index, value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwdFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetPremultiply(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwfFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetClampRange(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwhFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetSmoothEdges(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwjFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetRoundCorners(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwlFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetUseCache(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwnFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetParallelExecution(); }
        /// <summary>
        /// Unlike the boolean readers around it, this one returns a float, the noise amount.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float ReadLwpValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetNoiseAmount(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ReadLwrFlag(object target) { return ((ImageProcessing.ImageAdjustments)target).GetDebugOverlay(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float ReadLwtValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetBlendRatio(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float ReadLwvValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetGammaCurve(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float ReadLwxValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetFalloff(); }
        /// <summary>
        /// Writes the first value of a LabeledNumericField; GetIhpAmount reads the same value back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLevelQ(object target, Decimal value) { ((App.Controls2.LabeledNumericField)target).SetFirstValue(value); }
        /// <summary>
        /// Writes the second value of the same field type; GetIhrAmount is the matching reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLevelS(object target, Decimal value) { ((App.Controls2.LabeledNumericField)target).SetSecondValue(value); }
        /// <summary>
        /// Forwards the int unchanged to MapLevelIndex and returns its result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetGrlValue(int value) { return MapLevelIndex(value); }
        /// <summary>
        /// Turns an int into a BayerPattern through FilterPanel.ToDepthClass. ToGroSlotCode does
        /// the same job through IndexToPattern, so the two may not agree for the same input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static ImageFilters2.FilterPanel.BayerPattern ToSlotCode(int value) { return ImageFilters2.FilterPanel.ToDepthClass(value); }
        /// <summary>
        /// Converts a pattern back to an int through PatternToIndex. Whether this round-trips with
        /// ToSlotCode or ToGroSlotCode depends entirely on those methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetGrnCode(ImageFilters2.FilterPanel.BayerPattern pattern) { return PatternToIndex(pattern); }
        /// <summary>
        /// Assigns the Value property of a LabeledNumericInput; GetNlValue reads it back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetNlValue(object target, Decimal value) { ((App.Controls5.LabeledNumericInput)target).Value = value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetPfpCode(ImageFilters2.FilterPanel.DecodeRequest request) { return ImageFilters2.FilterPanel.GetClampedDuration(request); }
        /// <summary>
        /// Passes the mode to LicenseChecks.NormalizeState and returns whatever mode comes back,
        /// which can differ from the input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static ei.DemosaicMode ConvertRecord(ei.DemosaicMode mode) { return App.Licensing.LicenseChecks.NormalizeState(mode); }
        /// <summary>
        /// The items must be a real string[]. An object[] holding strings fails the cast with
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetNameList(object target, object items) { ((Widgets2.ComboBoxPanel)target).SetItems((string[])items); }
        /// <summary>
        /// Returns the item count reported by the combo panel, which is separate from the selected
        /// index that GetJcxCount returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetNameCount(object target) { return ((Widgets2.ComboBoxPanel)target).GetItemCount(); }
        /// <summary>
        /// Widens an int to decimal through ConvertIntToDecimal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal ToGrrAmount(int value) { return ConvertIntToDecimal(value); }
        /// <summary>
        /// Hands the decimal to ConversionHelper.SetGamma with no range check here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetAmount(object target, Decimal value) { ((CurveControls.ConversionHelper)target).SetGamma(value); }
        /// <summary>
        /// Reads the red luma weight as a double; SetLqnValue writes the same setting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetLqmValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetLumaRed(); }
        /// <summary>
        /// Passes a double and a digit count to ToScaledAmount. Any rounding or scaling happens in
        /// that method, not here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal ToGrvAmount(double value, int digits) { return ToScaledAmount(value, digits); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetLqoValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetLumaGreen(); }
        /// <summary>
        /// The three gain readers use properties, not getter methods, and return double, while
        /// GetGamma returns float.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetRedGain(object target) { return ((ImageProcessing.ImageAdjustments)target).RedGain; }
        /// <summary>
        /// Plain explicit conversion. NaN, infinities and magnitudes beyond decimal's range of
        /// about 7.9e28 throw OverflowException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal ToDecimal(double value) { return (System.Decimal)value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetGreenGain(object target) { return ((ImageProcessing.ImageAdjustments)target).GreenGain; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double GetBlueGain(object target) { return ((ImageProcessing.ImageAdjustments)target).BlueGain; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static float GetGamma(object target) { return ((ImageProcessing.ImageAdjustments)target).Gamma; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetLrcValue(object target) { return ((ImageProcessing.ImageAdjustments)target).GetNoiseLevel(); }
        /// <summary>
        /// Returns the dock content's Image as object. Pass that result to GetImageWidth or
        /// GetImageHeight, which cast it back to Image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetImage(object target) { return ((App.Docking3.ImageDockContent)target).Image; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetImageWidth(object target) { return ((Image)target).Width; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetImageHeight(object target) { return ((Image)target).Height; }
        /// <summary>
        /// Returns ImageAdjustments.Clamp01 of the value as-is and applies no clamping of its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ApplyLxhScale(double value) { return ImageProcessing.ImageAdjustments.Clamp01(value); }
        /// <summary>
        /// Returns the combo panel's selected index, not a count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetJcxCount(object target) { return ((Widgets2.ComboBoxPanel)target).GetSelectedIndex(); }
        /// <summary>
        /// Forwards the int to MapChoiceIndex, which is separate from MapLevelIndex used by
        /// GetGrlValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ToGrmValue(int value) { return MapChoiceIndex(value); }
        /// <summary>
        /// Reads the stored decimal of a PercentSpinner through GetStoredValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal GetIutAmount(object target) { return ((bs.PercentSpinner)target).GetStoredValue(); }
        /// <summary>
        /// Asks the collapsible section to refresh its parent's layout and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeIbp(object target) { ((App.Sidebar.CollapsibleSectionView)target).RefreshParentLayout(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetExpanded(object target) { return ((App.Sidebar.CollapsibleSectionView)target).Expanded; }
        /// <summary>
        /// Sets the horizontal offset of the dock content. SetUazIndex sets the vertical offset,
        /// and GetUawIndex reads a horizontal value back through OffsetX2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetUaxIndex(object target, int value) { ((App.Docking3.ImageDockContent)target).SetOffsetX(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetUazIndex(object target, int value) { ((App.Docking3.ImageDockContent)target).SetOffsetY(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetUawIndex(object target) { return ((App.Docking3.ImageDockContent)target).OffsetX2(); }
        /// <summary>
        /// Passes the uncast target and flag straight to ApplyFlag. The next two helpers do the
        /// same with TryMatchFlag and SetFlagIfPresent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetGkaFlag(object target, bool value) { ApplyFlag(target, value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetGkdFlag(object target, bool value) { return TryMatchFlag(target, value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetGkeFlag(object target, bool value) { SetFlagIfPresent(target, value); }
        /// <summary>
        /// Takes a ControlCollection, not a Control, as target. It returns false for a control that
        /// is not a child.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ControlsContain(object target, object control) { return ((System.Windows.Forms.Control.ControlCollection)target).Contains((System.Windows.Forms.Control)control); }
        /// <summary>
        /// Returns the control's z-order position, where 0 is the front. WinForms throws
        /// ArgumentException if the control is not in the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetChildIndex2(object target, object control) { return ((System.Windows.Forms.Control.ControlCollection)target).GetChildIndex((System.Windows.Forms.Control)control); }
        /// <summary>
        /// Moves the control to the given z-order position. WinForms clamps an out-of-range index
        /// rather than throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetChildIndex2(object target, object control, int index) { ((System.Windows.Forms.Control.ControlCollection)target).SetChildIndex((System.Windows.Forms.Control)control, index); }
        /// <summary>
        /// Resumes layout on the control; pass true to run any pending layout right away, false to
        /// defer it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void ResumeLayout2(object target, bool value) { ((System.Windows.Forms.Control)target).ResumeLayout(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetVisible(object target) { return ((System.Windows.Forms.Control)target).Visible; }
        /// <summary>
        /// Sets the section's ShowAdvanced property from the flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetAhbaFlag(object target, bool value) { ((App.Sidebar.CollapsibleSectionView)target).ShowAdvanced = value; }
        /// <summary>
        /// The text argument is cast to string, so null passes through to UpdateToolTip, while a
        /// non-string throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIloText(object target, object text) { ((Numeric.Controls.NumericField)target).UpdateToolTip((string)text); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIkzFlag(object target, bool value) { ((Numeric.Controls.NumericField)target).ContentExpanded = value; }
        /// <summary>
        /// Writes the primary Value of a NumericField; GetIlaAmount reads it back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIlbAmount(object target, Decimal value) { ((Numeric.Controls.NumericField)target).Value = value; }
        /// <summary>
        /// Writes SecondaryValue; GetIlcAmount is its reader, and SetIlfFlag controls
        /// SecondaryEnabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIldAmount(object target, Decimal value) { ((Numeric.Controls.NumericField)target).SecondaryValue = value; }
        /// <summary>
        /// Boxes whatever BuildTemplate returns for the int as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ToGlsObject(int value) { return BuildTemplate(value); }
        /// <summary>
        /// Math.Round on decimal uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal RoundAmount(Decimal value) { return Math.Round(value); }
        /// <summary>
        /// Tests the int with IsCompactMode. IsGkhFlag and IsGkiFlag use IsSpecialKind and
        /// IsAnyMode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGkgFlag(int value) { return IsCompactMode(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGkhFlag(int value) { return IsSpecialKind(value); }
        /// <summary>
        /// Three int readers on ImageInfo, calling GetOuter, GetSpan and GetBaseValue in turn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetAgrgCount(object target) { return ((Imaging9.ImageInfo)target).GetOuter(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetAgriCount(object target) { return ((Imaging9.ImageInfo)target).GetSpan(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetAgrkCount(object target) { return ((Imaging9.ImageInfo)target).GetBaseValue(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGkiFlag(int value) { return IsAnyMode(value); }
        /// <summary>
        /// Sets ContentText, TitleText and UnitText here and in the next two helpers, each from an
        /// object cast to string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIlhText(object target, object text) { ((Numeric.Controls.NumericField)target).ContentText = (string)text; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIljText(object target, object text) { ((Numeric.Controls.NumericField)target).TitleText = (string)text; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIllText(object target, object text) { ((Numeric.Controls.NumericField)target).UnitText = (string)text; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIlfFlag(object target, bool value) { ((Numeric.Controls.NumericField)target).SecondaryEnabled = value; }
        /// <summary>
        /// Calls SetInteractive on the field rather than setting a property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetInFlag(object target, bool value) { ((Numeric.Controls.NumericField)target).SetInteractive(value); }
        /// <summary>
        /// Returns BoolSetting.IsSet for the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsJfuSet(object target) { return ((bw.BoolSetting)target).IsSet(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetIhvText(object target, object text) { ((App.Controls2.LabeledNumericField)target).UpdateToolTip((string)text); }
        /// <summary>
        /// Reads ContentExpanded back; SetIkzFlag writes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetIkyFlag(object target) { return ((Numeric.Controls.NumericField)target).ContentExpanded; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal GetIhpAmount(object target) { return ((App.Controls2.LabeledNumericField)target).GetFirstValue(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal GetIhrAmount(object target) { return ((App.Controls2.LabeledNumericField)target).GetSecondValue(); }
        /// <summary>
        /// decimal.ToInt32 truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. It throws
        /// OverflowException outside the int range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ToInt32Value(Decimal value) { return decimal.ToInt32(value); }
        /// <summary>
        /// Forwards the int to GetRatioFactor and returns the double unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ToGlxValue(int value) { return GetRatioFactor(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal GetIlaAmount(object target) { return ((Numeric.Controls.NumericField)target).Value; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal GetIlcAmount(object target) { return ((Numeric.Controls.NumericField)target).SecondaryValue; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal GetNlValue(object target) { return ((App.Controls5.LabeledNumericInput)target).Value; }
        /// <summary>
        /// Decimal to double can lose digits, since double holds about 15 to 17 significant digits
        /// against decimal's 28 to 29.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ToDoubleValue(Decimal value) { return (double)value; }
        /// <summary>
        /// Returns RecordsDiffer for the two states, so true means that method found them
        /// different.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool KeysEqual(App.Docking5.AnimatedImagePanel.DeviceState first, App.Docking5.AnimatedImagePanel.DeviceState second) { return RecordsDiffer(first, second); }
        /// <summary>
        /// Returns HandlesDiffer for the two states, a separate test from RecordsDiffer above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool KeysDistinct(App.Docking5.AnimatedImagePanel.DeviceState first, App.Docking5.AnimatedImagePanel.DeviceState second) { return HandlesDiffer(first, second); }
        /// <summary>
        /// Passes the flag to the IsActive method of the dock content; the next helper does the
        /// same with IsPinned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTztFlag(object target, bool value) { ((App.Docking3.ImageDockContent)target).IsActive(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTzrFlag(object target, bool value) { ((App.Docking3.ImageDockContent)target).IsPinned(value); }
        /// <summary>
        /// Casts the document to ImageDockContent and calls SyncNodeState on the main form with
        /// both flags in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeWyg(object target, object document, bool first, bool second) { ((App.Docking4.MainForm)target).SyncNodeState((App.Docking3.ImageDockContent)document, first, second); }
        /// <summary>
        /// Boxes the name GetChoiceName returns for the int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ToGkzObject(int value) { return GetChoiceName(value); }
        /// <summary>
        /// string.Format throws ArgumentNullException for a null format and FormatException when a
        /// placeholder index exceeds the argument count. For example, "{0}x{1}" with 640 and 480
        /// gives "640x480".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object FormatText(object format, object args) { return string.Format((string)format, (object[])args); }
        /// <summary>
        /// Calls AnimatedImagePanel.GetScaleFactor for the int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ToAbxiValue(int value) { return App.Docking5.AnimatedImagePanel.GetScaleFactor(value); }
        /// <summary>
        /// Returns ReportBuilder.FindActiveDocument for the value, typed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ConvertObject(object value) { return App.Reporting.ReportBuilder.FindActiveDocument(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static ImageFilters2.FilterPanel.BayerPattern ToGroSlotCode(int value) { return IndexToPattern(value); }
        /// <summary>
        /// Reads a bit count from the decode request through FilterPanel.GetBitCount. GetPfpCode
        /// reads the clamped duration through GetClampedDuration.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetPdmCode(ImageFilters2.FilterPanel.DecodeRequest request) { return ImageFilters2.FilterPanel.GetBitCount(request); }
        /// <summary>
        /// Returns the byte count of an ImageHeader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetAfyoIndex(object target) { return ((Imaging7.ImageHeader)target).GetByteCount(); }
        /// <summary>
        /// Forwards the object to IsValidHandle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGlfValid(object value) { return IsValidHandle(value); }
        /// <summary>
        /// Returns the main form's dock theme as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetWnzValue(object target) { return ((App.Docking4.MainForm)target).GetDockTheme(); }
        /// <summary>
        /// Forwards the state to SourceResolver.ReadFrameSize and returns the int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadFrameSize(App.Docking5.AnimatedImagePanel.DeviceState state) { return Resolution.SourceResolver.ReadFrameSize(state); }
        /// <summary>
        /// Calls SuspendUpdates on the dock content. ResumeUpdates is a separate wrapper,
        /// InvokeUey, so pairing them is up to the callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUex(object target) { ((App.Docking3.ImageDockContent)target).SuspendUpdates(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUko(object target) { ((App.Docking3.ImageDockContent)target).RefreshOverlay(); }
        /// <summary>
        /// RecycleFrames and, in the next helper, ClearBitmaps are separate calls on the same dock
        /// content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUmi(object target) { ((App.Docking3.ImageDockContent)target).RecycleFrames(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUmr(object target) { ((App.Docking3.ImageDockContent)target).ClearBitmaps(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUey(object target) { ((App.Docking3.ImageDockContent)target).ResumeUpdates(); }
        /// <summary>
        /// Raises the dock content's image-changed notification.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUhe(object target) { ((App.Docking3.ImageDockContent)target).RaiseImageChanged(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUim(object target) { ((App.Docking3.ImageDockContent)target).UpdateDisplay(); }
        /// <summary>
        /// Asks the main form to show the given dock content's current image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeXkp(object target, object document) { ((App.Docking4.MainForm)target).ShowCurrentImage((App.Docking3.ImageDockContent)document); }
        /// <summary>
        /// Shows an error through MessageDialogs.ShowError and returns the button the user chose.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static System.Windows.Forms.DialogResult ShowDialogResult(object message) { return Common.MessageDialogs.ShowError(message); }
        /// <summary>
        /// The data must be a byte[]. The panel's RenderFromBytes result is returned, and
        /// GetCodecImage then reads the panel's Image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int DecodeBytes(object target, object data, App.Docking5.AnimatedImagePanel.DeviceState state) { return ((App.Docking5.AnimatedImagePanel)target).RenderFromBytes((byte[])data, state); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetCodecImage(object target) { return ((App.Docking5.AnimatedImagePanel)target).Image; }
        /// <summary>
        /// Requires a Bitmap. Any other Image subclass, such as a Metafile, throws
        /// InvalidCastException before the assignment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetImage(object target, object image) { ((App.Docking3.ImageDockContent)target).Image = (Bitmap)image; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUmd(object target) { ((App.Docking3.ImageDockContent)target).ResetView(); }
        /// <summary>
        /// Calls ReleaseResources on the dock content; ResetView in the previous helper is a
        /// separate call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeUdo(object target) { ((App.Docking3.ImageDockContent)target).ReleaseResources(); }
        /// <summary>
        /// Returns the main form's main menu source as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetWntValue(object target) { return ((App.Docking4.MainForm)target).GetMainMenuSource(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeSwb(object target) { ((ImageViewer3.PreviewDockContent)target).RefreshDockLayout(); }
        /// <summary>
        /// Forwards both objects to IsSameGrid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGlwEqual(object first, object second) { return IsSameGrid(first, second); }
        /// <summary>
        /// Array.GetLength throws IndexOutOfRangeException when the dimension is negative or not
        /// below the array's rank.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetArrayLength(object target, int dimension) { return ((System.Array)target).GetLength(dimension); }
        /// <summary>
        /// Throws DivideByZeroException for a zero divisor. For example, 7 / 2 gives 3.5 exactly in
        /// decimal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal DivideAmount(Decimal dividend, Decimal divisor) { return dividend / divisor; }
        /// <summary>
        /// Decimals must be 0 to 28. With 2.345 and 2 decimals, AwayFromZero gives 2.35 and ToEven
        /// gives 2.34.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static Decimal RoundAmountMode(Decimal value, int decimals, MidpointRounding mode) { return Math.Round(value, decimals, mode); }
        /// <summary>
        /// Forwards the object to GetFileLength. GetFileLength2 instead reads FileInfo.Length
        /// directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static long ToGmkLong(object value) { return GetFileLength(value); }
        /// <summary>
        /// Double rounding is also to even, so 0.5 gives 0 and 1.5 gives 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double RoundValue(double value) { return Math.Round(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGkwValid(object value) { return IsReadOnlyItem(value); }
        /// <summary>
        /// Counts the entries of a List of FrameInfo; GetItemWidth and GetItemHeight read single
        /// entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetItemCount(object target) { return ((List<global::Rendering.FrameInfo>)target).Count; }
        /// <summary>
        /// FindForm returns null when the control is not hosted on a form, so check the result
        /// before passing it to the TopMost helpers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object FindParentForm(object target) { return ((Control)target).FindForm(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetTopMost(object target) { return ((Form)target).TopMost; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetTopMost(object target, bool value) { ((Form)target).TopMost = value; }
        /// <summary>
        /// Shows the form modally and blocks until it closes. WinForms throws
        /// InvalidOperationException if the form is already visible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static DialogResult ShowFormDialog(object target, object owner) { return ((Form)target).ShowDialog((IWin32Window)owner); }
        /// <summary>
        /// Returns the image selected in the resolution dialog, typed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetOsbValue(object target) { return ((ResolutionPicker.ResolutionDialog)target).GetSelectedImage(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetItemWidth(object target) { return ((global::Rendering.FrameInfo)target).Width; }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int GetItemHeight(object target) { return ((global::Rendering.FrameInfo)target).Height; }
        /// <summary>
        /// Forwards the width and height to FindClosestRatio. ComputeGme forwards them to
        /// GetTolerance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ComputeGmc(int width, int height) { return FindClosestRatio(width, height); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ComputeGme(int width, int height) { return GetTolerance(width, height); }
        /// <summary>
        /// Natural logarithm: 1 gives 0, 0 gives negative infinity, and a negative value gives NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double LogValue(double value) { return Math.Log(value); }
        /// <summary>
        /// Math.Abs on double returns NaN for NaN and never throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double AbsValue(double value) { return Math.Abs(value); }
        /// <summary>
        /// File.Exists returns false, not an exception, for null, empty or invalid paths and for
        /// directories.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool FileExists(object path) { return File.Exists((string)path); }
        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file is missing or the path names
        /// a directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static long GetFileLength2(object target) { return ((FileInfo)target).Length; }
        /// <summary>
        /// Reads the section's Checked state, separate from Expanded read by GetExpanded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool GetAhazFlag(object target) { return ((App.Sidebar.CollapsibleSectionView)target).Checked; }
        /// <summary>
        /// Three predicates on a decode request, forwarding to MatchesSequence, ContainsValidData
        /// and HasPositiveLength in turn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGmtSet(ImageFilters2.FilterPanel.DecodeRequest request) { return MatchesSequence(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGmuSet(ImageFilters2.FilterPanel.DecodeRequest request) { return ContainsValidData(request); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsGmvSet(ImageFilters2.FilterPanel.DecodeRequest request) { return HasPositiveLength(request); }
        /// <summary>
        /// Reads the AutoLevels option; SetLqlFlag writes the same option.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsLqkSet(object target) { return ((ImageProcessing.ImageAdjustments)target).GetAutoLevels(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsLqqSet(object target) { return ((ImageProcessing.ImageAdjustments)target).GetClipHighlights(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool IsLqySet(object target) { return ((ImageProcessing.ImageAdjustments)target).GetDenoise(); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLqlFlag(object target, bool value) { ((ImageProcessing.ImageAdjustments)target).SetAutoLevels(value); }
        /// <summary>
        /// Returns GetFirstCode for the request as a ushort. GetGmyValue does the same with
        /// GetMaskValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static ushort GetGmxValue(ImageFilters2.FilterPanel.DecodeRequest request) { return GetFirstCode(request); }
        /// <summary>
        /// Passes the value and bit count to ImageAdjustments.NormalizeToBits and returns its
        /// double.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ScaleLxi(double value, int bits) { return ImageProcessing.ImageAdjustments.NormalizeToBits(value, bits); }
        /// <summary>
        /// Writes the red luma weight that GetLqmValue reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetLqnValue(object target, double value) { ((ImageProcessing.ImageAdjustments)target).SetLumaRed(value); }
        [MethodImpl(MethodImplOptions.NoInlining)] internal static ushort GetGmyValue(ImageFilters2.FilterPanel.DecodeRequest request) { return GetMaskValue(request); }
    }
}

/*
 * Holds static forwarding helpers for the editor panel. Each one takes its target as object, casts
 * it to a concrete control, settings or content type, and makes one call, property read or
 * property write on it. The helpers cover several groups: WinForms plumbing such as disposal,
 * window handles, layout, visibility and invalidation; label, tooltip and EventHandler wiring on
 * the sidebar's section, field, combo and spinner widgets; queries on ImageDockContent and
 * AnimationClip; reads of ImageAdjustments values; and a few string, arithmetic and conversion
 * helpers. No fields are declared here. In the casting helpers, a wrong runtime type throws
 * InvalidCastException and a null target throws NullReferenceException at the member access. Every
 * static helper is marked NoInlining, so the JIT keeps each one as a separate call with its own
 * stack frame.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Timers;
using System.Linq;
using System.Management;
using AForge.Imaging;
using AForge.Math;
using Common2;
using App.Controls5;
using App.Sidebar;
using App.Controls2;
using Numeric.Controls;
using bs;
using Controls;
using bu;
using Widgets2;
using bw;
using da;
using Forms.TooltipLayout;
using CurveControls;
using cz;
using db;
using dc;
using dd;
using de;
using ImageProcessing;
using ProfileFiltering;
using App.Docking3;
using App.Docking4;
using Animation;
using hp;
using System.Runtime.CompilerServices;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, Contracts.ILayoutHost
    {
        /// <summary>
        /// Casts e to EditorPanel and passes h to DisposeBase as the disposing flag. Any other type
        /// fails the cast before anything is disposed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeContainer(object e, bool h)
        {
            ((EditorPanel)e).DisposeBase(h);
        }

        /// <summary>
        /// The base call is non-virtual. It runs the inherited UserControl Dispose(bool) directly
        /// and skips any Dispose(bool) override declared on EditorPanel itself.
        /// </summary>
        private void DisposeBase(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The (string) cast lets null through unchanged, so SetTooltip can receive null. A
        /// non-string h throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLabelText(object e, object h)
        {
            ((LabeledNumericInput)e).SetTooltip((string)h);
        }

        /// <summary>
        /// IsControlDisposed and HasBeenDisposed both return Control.IsDisposed. Either one can
        /// guard calls that must not reach a disposed control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsControlDisposed(object e) => ((Control)e).IsDisposed;

        /// <summary>
        /// Invalidate only marks the area for repainting; painting happens on a later paint
        /// message, not inside this call. With h true, child controls are invalidated as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvalidateControl(object e, bool h)
        {
            ((Control)e).Invalidate(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasBeenDisposed(object e) => ((Control)e).IsDisposed;

        /// <summary>
        /// Behaves the same as InvalidateControl: it passes h straight to Invalidate, so true also
        /// invalidates children.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RepaintControl(object e, bool h)
        {
            ((Control)e).Invalidate(h);
        }

        /// <summary>
        /// Reading IsHandleCreated never creates a window handle. Use this check before GetHandle
        /// when a handle must not be forced into existence.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsHandleAllocated(object e) => ((Control)e).IsHandleCreated;

        /// <summary>
        /// Reading Control.Handle creates the window handle if none exists yet. When cross-thread
        /// checks are on, calling it from a thread other than the control's creator can throw
        /// InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static nint GetHandle(object e) => ((Control)e).Handle;

        /// <summary>
        /// Same read as IsHandleAllocated; it does not create a handle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HandleExists(object e) => ((Control)e).IsHandleCreated;

        /// <summary>
        /// Same read as GetHandle, so it can also force the handle to be created.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static nint ReadHandle(object e) => ((Control)e).Handle;

        /// <summary>
        /// SuspendLayout calls nest. Layout resumes only after the same number of ResumeLayout
        /// calls on that control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PauseLayout(object e)
        {
            ((Control)e).SuspendLayout();
        }

        /// <summary>
        /// Same as PauseLayout; each call adds one more suspend level that needs its own
        /// ResumeLayout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FreezeLayout(object e)
        {
            ((Control)e).SuspendLayout();
        }

        /// <summary>
        /// Hiding a control also hides its children. A control set to visible still stays unseen
        /// while any parent is hidden.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetShown(object e, bool h)
        {
            ((Control)e).Visible = h;
        }

        /// <summary>
        /// SetNodeFlag and SetNodeExpanded each write one property on a CollapsibleSectionView. A
        /// failed cast throws before the write, so the section is left unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeFlag(object e, bool h)
        {
            ((CollapsibleSectionView)e).Checked = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeExpanded(object e, bool h)
        {
            ((CollapsibleSectionView)e).Expanded = h;
        }

        /// <summary>
        /// The Width setter goes through WinForms bounds handling, so the stored width can be
        /// adjusted by MinimumSize or MaximumSize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWidth2(object e, int h)
        {
            ((Control)e).Width = h;
        }

        /// <summary>
        /// Hands the string in h to the section's ApplyTooltip; null passes through the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeTitle(object e, object h)
        {
            ((CollapsibleSectionView)e).ApplyTooltip((string)h);
        }

        /// <summary>
        /// h must be an EventHandler instance. A delegate of any other type fails the cast even
        /// when its signature matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddNodeExpandedHandler(object e, object h)
        {
            ((CollapsibleSectionView)e).AddExpandedChanged((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to AddHeaderClicked, with the same EventHandler cast rule as above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddNodeCollapsedHandler(object e, object h)
        {
            ((CollapsibleSectionView)e).AddHeaderClicked((EventHandler)h);
        }

        /// <summary>
        /// Passes the string to ApplyControlNames on the section.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeName(object e, object h)
        {
            ((CollapsibleSectionView)e).ApplyControlNames((string)h);
        }

        /// <summary>
        /// Passes h to the section's AddCheckedChanged, with the same EventHandler cast
        /// requirement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveNodeHandler(object e, object h)
        {
            ((CollapsibleSectionView)e).AddCheckedChanged((EventHandler)h);
        }

        /// <summary>
        /// Casts h and then i to string and passes them in that order to ApplyLabels. Swapping the
        /// arguments swaps the two labels.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeKeyValue(object e, object h, object i)
        {
            ((LabeledNumericField)e).ApplyLabels((string)h, (string)i);
        }

        /// <summary>
        /// The LabeledNumericField helpers here forward one EventHandler each. This one passes it
        /// to AddValueChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachNgChanged(object e, object h)
        {
            ((LabeledNumericField)e).AddValueChanged((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to the field's AddSubmitted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DetachNgChanged(object e, object h)
        {
            ((LabeledNumericField)e).AddSubmitted((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to AddFirstButtonClicked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachNgSelected(object e, object h)
        {
            ((LabeledNumericField)e).AddFirstButtonClicked((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to AddSecondButtonClicked, the counterpart of AttachNgSelected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DetachNgSelected(object e, object h)
        {
            ((LabeledNumericField)e).AddSecondButtonClicked((EventHandler)h);
        }

        /// <summary>
        /// h must be a Control, or null. It is passed to the section's ApplyStyleToControl.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddNodeControl(object e, object h)
        {
            ((CollapsibleSectionView)e).ApplyStyleToControl((Control)h);
        }

        /// <summary>
        /// The ComboBoxPanel helpers forward a name string or a selection handler unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemText(object e, object h)
        {
            ((ComboBoxPanel)e).ApplyName((string)h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachItemChanged(object e, object h)
        {
            ((ComboBoxPanel)e).AddSelectionChanged((EventHandler)h);
        }

        /// <summary>
        /// The LabeledNumericInput helpers here and below forward one string or one handler each.
        /// This one passes a name to ApplyName.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLabelCaption(object e, object h)
        {
            ((LabeledNumericInput)e).ApplyName((string)h);
        }

        /// <summary>
        /// Passes the handler to the input's AddValueChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachLabelClick(object e, object h)
        {
            ((LabeledNumericInput)e).AddValueChanged((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to AddEnter on the same input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DetachLabelClick(object e, object h)
        {
            ((LabeledNumericInput)e).AddEnter((EventHandler)h);
        }

        /// <summary>
        /// The BoolSetting helpers forward a name string and a checked-changed handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFieldLabel(object e, object h)
        {
            ((BoolSetting)e).ApplyName((string)h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachFieldChanged(object e, object h)
        {
            ((BoolSetting)e).AddCheckedChanged((EventHandler)h);
        }

        /// <summary>
        /// Casts h, i and j to string and passes them in that order to SetControlNames. Each cast
        /// lets null through separately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRangeValues(object e, object h, object i, object j)
        {
            ((NumericField)e).SetControlNames((string)h, (string)i, (string)j);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachRangeChanged(object e, object h)
        {
            ((NumericField)e).AddValueChanged((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to the NumericField's AddSubmitted, the counterpart of
        /// AttachRangeChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DetachRangeChanged(object e, object h)
        {
            ((NumericField)e).AddSubmitted((EventHandler)h);
        }

        /// <summary>
        /// String concatenation treats a null operand as empty. For example, ("a", null, "c") gives
        /// "ac". A non-string argument throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object JoinThreeStrings(object e, object h, object i) => (object)((string)e + (string)h + (string)i);

        /// <summary>
        /// Passes the handler to the PercentSpinner's AddChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachValueChanged(object e, object h)
        {
            ((PercentSpinner)e).AddChanged((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to the TooltipLayoutPanel's AddActivated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachPanelChanged(object e, object h)
        {
            ((TooltipLayoutPanel)e).AddActivated((EventHandler)h);
        }

        /// <summary>
        /// Takes no arguments and returns GetDefaultIcons(), typed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDefaultInstance() => GetDefaultIcons();

        /// <summary>
        /// Subscribes directly with += on the ConversionHelper event. Adding the same delegate
        /// twice makes it run twice on each raise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachGridChanged(object e, object h)
        {
            ((ConversionHelper)e).ValueChanged += (EventHandler)h;
        }

        /// <summary>
        /// Also uses +=, here on EditFinished, so this helper adds a subscription rather than
        /// removing one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DetachGridChanged(object e, object h)
        {
            ((ConversionHelper)e).EditFinished += (EventHandler)h;
        }

        /// <summary>
        /// Passes h unchanged to SetSelectedIndex; no range check happens here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemIndex(object e, int h)
        {
            ((ComboBoxPanel)e).SetSelectedIndex(h);
        }

        /// <summary>
        /// Returns GetSelectedItemText() typed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemValue(object e) => (object)((ComboBoxPanel)e).GetSelectedItemText();

        /// <summary>
        /// Passes the string to ConversionHelper.ParseCurve, so the text is handed over to be
        /// parsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGridTitle(object e, object h)
        {
            ((ConversionHelper)e).ParseCurve((string)h);
        }

        /// <summary>
        /// Passes the index unchanged to OptionStrip.SetSelectedIndex.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPageIndex(object e, int h)
        {
            ((OptionStrip)e).SetSelectedIndex(h);
        }

        /// <summary>
        /// Setting Enabled to false also disables every child control, and none of them then takes
        /// user input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetActivated(object e, bool h)
        {
            ((Control)e).Enabled = h;
        }

        /// <summary>
        /// e must be an Array, or the cast throws. RuntimeHelpers.InitializeArray copies the static
        /// data block identified by h over the array's elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeArrayData(object e, System.RuntimeFieldHandle h)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.InitializeArray((Array)e, h);
        }

        /// <summary>
        /// Passes the handler to the OptionStrip's AddSelectionChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachPageChanged(object e, object h)
        {
            ((OptionStrip)e).AddSelectionChanged((EventHandler)h);
        }

        /// <summary>
        /// Passes the handler to the CheckButtonGroup's AddClick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AttachSliderChanged(object e, object h)
        {
            ((CheckButtonGroup)e).AddClick((EventHandler)h);
        }

        /// <summary>
        /// Casts h to string and returns the ProfileFilter's ContainsName result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasEntry(object e, object h) => ((ProfileFilter)e).ContainsName((string)h);

        /// <summary>
        /// Returns IsExcluded() from the filter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEntryEmpty(object e) => ((ProfileFilter)e).IsExcluded();

        /// <summary>
        /// Each ImageDockContent query helper returns one method's result without caching it, so
        /// every call asks the content again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsReady(object e) => ((ImageDockContent)e).IsSelected();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsActive(object e) => ((ImageDockContent)e).HasFrame();

        /// <summary>
        /// No cast happens here. All three arguments go unchanged to the static
        /// ImageCodec.UpdateLinkedFrame, which does any type checking.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ForwardToService(object e, object h, bool i)
        {
            ImageCodec.UpdateLinkedFrame(e, h, i);
        }

        /// <summary>
        /// Casts e to MainForm and h to ImageDockContent. A null h passes through to
        /// SetSelectedNode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BindSource(object e, object h)
        {
            ((MainForm)e).SetSelectedNode((ImageDockContent)h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsLoaded2(object e) => ((ImageDockContent)e).IsEngaged();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsValid(object e) => ((ImageDockContent)e).IsRefreshNeeded();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsConnected(object e) => ((ImageDockContent)e).TryLoad();

        /// <summary>
        /// GetLabel() and, below, Frame() are returned typed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentValue(object e) => (object)((ImageDockContent)e).GetLabel();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDefaultValue(object e) => (object)((ImageDockContent)e).Frame();

        /// <summary>
        /// The AnimationClip helpers read Kind, GetSheet() and GetTags() and return them with their
        /// own types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ImageKind GetKind(object e) => ((AnimationClip)e).Kind;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Rendering5.MatchMode GetPayload(object e) => ((AnimationClip)e).GetSheet();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetContext(object e) => (object)((AnimationClip)e).GetTags();

        /// <summary>
        /// A null e throws NullReferenceException and a non-IDisposable e throws
        /// InvalidCastException. What a repeated Dispose does depends on the concrete type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseResource(object e)
        {
            ((IDisposable)e).Dispose();
        }

        /// <summary>
        /// Concatenates two strings, for example ("ab", "cd") gives "abcd". A null operand counts
        /// as empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object JoinTwoStrings(object e, object h) => (object)((string)e + (string)h);

        /// <summary>
        /// The parameterless Invalidate leaves child controls alone, unlike RepaintControl(e,
        /// true).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RepaintAll(object e)
        {
            ((Control)e).Invalidate();
        }

        /// <summary>
        /// AutoScrollPosition reports negative coordinates once scrolled. For example, scrolling
        /// down 120 pixels reads as (0, -120).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Point GetScrollOffset(object e) => ((ScrollableControl)e).AutoScrollPosition;

        /// <summary>
        /// Returns the larger argument, for example (3, -5) gives 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int MaxOf(int e, int h) => Math.Max(e, h);

        /// <summary>
        /// Returns OffsetY2() from the content as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetCount(object e) => ((ImageDockContent)e).OffsetY2();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsPending(object e) => ((ImageDockContent)e).IsPinned();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsRunning(object e) => ((ImageDockContent)e).IsActive();

        /// <summary>
        /// IsFinished, IsMarked and GetState forward e unchanged to HasResolvedTarget, IsDetached
        /// and GetOrCreateState on this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsFinished(object e) => HasResolvedTarget(e);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsMarked(object e) => IsDetached(e);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetState(object e) => GetOrCreateState(e);

        /// <summary>
        /// These three pass e uncast to static ImageAdjustments checks, so any type check happens
        /// inside them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSupportedFormat(object e) => ImageAdjustments.HasAutoLevels(e);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSupportedVersion(object e) => ImageAdjustments.HasClipHighlights(e);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSupportedMode(object e) => ImageAdjustments.HasDenoise(e);

        /// <summary>
        /// Forwards h to SetSharpenEnabled on the ImageAdjustments instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSmoothing(object e, bool h)
        {
            ((ImageAdjustments)e).SetSharpenEnabled(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSmoothing(object e) => ((ImageAdjustments)e).GetSharpenEnabled();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetSmoothingRadius(object e) => ((ImageAdjustments)e).GetSharpenAmount();

        /// <summary>
        /// Converting float to decimal throws OverflowException for NaN, infinity or values beyond
        /// decimal's range. For example, 0.5f becomes 0.5m.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static decimal ConvertSingleToDecimal(float e) => (decimal)e;


        /// <summary>
        /// Writes the value straight to PercentSpinner.Value; any range handling belongs to that
        /// setter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDecimalValue(object e, decimal h)
        {
            ((PercentSpinner)e).Value = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetSharpenAmount(object e) => ((ImageAdjustments)e).GetSharpenThreshold();

        /// <summary>
        /// Reads the SharpenRadiusLimit5x5 property rather than calling a getter method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasRadiusLimit(object e) => ((ImageAdjustments)e).SharpenRadiusLimit5x5;

        /// <summary>
        /// Forwards h to BoolSetting.SetChecked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFieldEnabled(object e, bool h)
        {
            ((BoolSetting)e).SetChecked(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetSharpenThreshold(object e) => ((ImageAdjustments)e).GetEdgeStrength();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEdgeEnhanced(object e) => ((ImageAdjustments)e).GetEdgeEnabled();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetKernelSize(object e) => ((ImageAdjustments)e).GetEdgeRadius();

        /// <summary>
        /// Every int fits in decimal exactly, so this conversion never throws. For example, 7
        /// becomes 7m.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static decimal ConvertIntToDecimal(int e) => (decimal)e;

        /// <summary>
        /// Most helpers from here on cast e to ImageAdjustments and return one getter's result
        /// unchanged, with the type that getter declares.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetGainX(object e) => ((ImageAdjustments)e).GetSaturation();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetGainY(object e) => ((ImageAdjustments)e).GetHueShift();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetOffsetX(object e) => ((ImageAdjustments)e).GetContrast();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AnchorSide GetOutputFormat(object e) => ((ImageAdjustments)e).GetVignetteMask();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetOffsetY(object e) => ((ImageAdjustments)e).GetVignetteStrength();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetScaleX(object e) => ((ImageAdjustments)e).GetVignetteRadius();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetScaleY(object e) => ((ImageAdjustments)e).GetBrightness();

        /// <summary>
        /// A decimal product's scale is the sum of the operands' scales. For example, 0.5m * 200m
        /// gives 100.0m. A result beyond decimal's range throws OverflowException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static decimal MultiplyDecimal(decimal e, decimal h) => e * h;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetAlphaLevel(object e) => ((ImageAdjustments)e).GetExposure();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ChannelMap GetBlendMode(object e) => ((ImageAdjustments)e).GetOutputFormat();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsInverted(object e) => ((ImageAdjustments)e).GetDither();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsMirrored(object e) => ((ImageAdjustments)e).GetInvert();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetRotationAngle(object e) => ((ImageAdjustments)e).GetTint();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsClipped(object e) => ((ImageAdjustments)e).GetGrayscale();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetBrightness(object e) => ((ImageAdjustments)e).GetJpegQuality();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetContrastLevel(object e) => ((ImageAdjustments)e).GetBlurRadius();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetHueShift(object e) => ((ImageAdjustments)e).GetBlurPasses();

        /// <summary>
        /// Returns GetLutPalette() typed as BoundsBox.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static BoundsBox GetColorSpace(object e) => ((ImageAdjustments)e).GetLutPalette();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetChannelCount(object e) => ((ImageAdjustments)e).GetLutSize();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetBitDepth(object e) => ((ImageAdjustments)e).GetLutOffset();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetSaturation(object e) => ((ImageAdjustments)e).GetLutScale();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTileSize(object e) => ((ImageAdjustments)e).GetBorderWidth();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetPadding(object e) => ((ImageAdjustments)e).GetBorderStyle();

        /// <summary>
        /// Returns GetMetadataBlock() typed as ColorSpace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ColorSpace GetInterpolationMode(object e) => ((ImageAdjustments)e).GetMetadataBlock();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetIterations(object e) => ((ImageAdjustments)e).GetTileWidth();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetSampleCount(object e) => ((ImageAdjustments)e).GetTileHeight();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetThresholdLow(object e) => ((ImageAdjustments)e).GetScaleX();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetThresholdHigh(object e) => ((ImageAdjustments)e).GetScaleY();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetEdgeWidth(object e) => ((ImageAdjustments)e).GetRotation();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetEdgeHeight(object e) => ((ImageAdjustments)e).GetCropLeft();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetKernelRadius(object e) => ((ImageAdjustments)e).GetCropTop();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetOverlap(object e) => ((ImageAdjustments)e).GetPngLevel();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetIndexOffset(object e) => ((ImageAdjustments)e).GetThreadCount();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetLevelCount(object e) => ((ImageAdjustments)e).GetPassCount();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetLaneCount(object e) => ((ImageAdjustments)e).GetSeedValue();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetStrideSize(object e) => ((ImageAdjustments)e).GetFrameIndex();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetRowCount(object e) => ((ImageAdjustments)e).GetFrameCount();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetColumnCount(object e) => ((ImageAdjustments)e).GetChannelOrder();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMaxValue(object e) => ((ImageAdjustments)e).GetBitDepth();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMinValue(object e) => ((ImageAdjustments)e).GetMaxWidth();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMidpoint(object e) => ((ImageAdjustments)e).GetMaxHeight();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetWindowSize(object e) => ((ImageAdjustments)e).GetMinWidth();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetRetryCount(object e) => ((ImageAdjustments)e).GetMinHeight();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTimeoutSeconds(object e) => ((ImageAdjustments)e).GetPixelStride();

        /// <summary>
        /// Returns GetProfileSource() typed as ChannelValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ChannelValue GetRegionInfo(object e) => ((ImageAdjustments)e).GetProfileSource();

        /// <summary>
        /// Passes e, h and i to Clamp in that order, so argument order must match Clamp's
        /// parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ClampInt(int e, int h, int i) => Clamp(e, h, i);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAutoAdjust(object e) => ((ImageAdjustments)e).GetOutputEnabled();

        /// <summary>
        /// Returns GetProgressSink() typed as BlendMode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static BlendMode GetFilterKind(object e) => ((ImageAdjustments)e).GetProgressSink();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetDecayRate(object e) => ((ImageAdjustments)e).GetOffsetX();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetGainFactor(object e) => ((ImageAdjustments)e).GetOffsetY();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetBiasValue(object e) => ((ImageAdjustments)e).GetPadding();

        /// <summary>
        /// IsReversed and IsStabilized return the two flip getters, horizontal and vertical.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsReversed(object e) => ((ImageAdjustments)e).GetFlipHorizontal();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsStabilized(object e) => ((ImageAdjustments)e).GetFlipVertical();
    }
}

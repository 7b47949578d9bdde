/*
 * Bridges weakly typed callers to concrete image-adjustment, WinForms and layout objects. Most
 * top-level static helpers take their target as object, cast it and make exactly one call, so a
 * target of the wrong type throws InvalidCastException at the cast. The Pm helpers route an int,
 * float, bool, enum or ChannelValue to one ImageAdjustments setter each, while the conversion and
 * comparison helpers wrap plain decimal, long, ushort and double operations. The nested classes
 * hold the state that event handlers and deferred actions need: MenuCommands ties one section's
 * menu items to the owning EditorPanel, and ScrollRequest and LayoutDelegates reapply a scroll
 * position only after checking that the panel is still usable.
 */
using System;
using CurveControls;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using App.Docking3;
using App.Sidebar;
using bd;
using be;
using bu;
using ClipboardProfiles;
using Contracts;
using cz;
using dc;
using dn;
using ImageProcessing;
using ir;
using ProfileBridge;
using Toggles;
using Widgets2;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        /// <summary>
        /// Casts target to ImageAdjustments and hands the int to SetPassCount. A target of another
        /// type throws InvalidCastException, and a null target throws NullReferenceException at the
        /// call. The int and float setters below use the same cast-then-forward shape, each with
        /// its own setter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterA(object target, int value)
        {
            ((ImageAdjustments)target).SetPassCount(value);
        }

        /// <summary>
        /// Any int, negative included, reaches SetSeedValue unchanged, because no range check is
        /// done here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterB(object target, int value)
        {
            ((ImageAdjustments)target).SetSeedValue(value);
        }

        /// <summary>
        /// The index is not compared with anything here, not even with the count given through
        /// PmIntSetterD.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterC(object target, int value)
        {
            ((ImageAdjustments)target).SetFrameIndex(value);
        }

        /// <summary>
        /// This helper and PmIntSetterC never read each other's value, so the order in which frame
        /// count and frame index are set is left to the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterD(object target, int value)
        {
            ((ImageAdjustments)target).SetFrameCount(value);
        }

        /// <summary>
        /// The raw int goes to SetChannelOrder with no mapping in this helper.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterE(object target, int value)
        {
            ((ImageAdjustments)target).SetChannelOrder(value);
        }

        /// <summary>
        /// Forwards the bit depth unchanged. NormalizeInt and ComputePmUshort also deal with bit
        /// counts, but this helper calls neither of them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterF(object target, int value)
        {
            ((ImageAdjustments)target).SetBitDepth(value);
        }

        /// <summary>
        /// This helper does not compare the maximum width with the minimum set through
        /// PmIntSetterI, so keeping the minimum at or below the maximum is not enforced here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterG(object target, int value)
        {
            ((ImageAdjustments)target).SetMaxWidth(value);
        }

        /// <summary>
        /// Forwards the maximum height unchecked. It is the counterpart of PmIntSetterJ, and no
        /// check is made between the two values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterH(object target, int value)
        {
            ((ImageAdjustments)target).SetMaxHeight(value);
        }

        /// <summary>
        /// Forwards the minimum width unchecked against PmIntSetterG.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterI(object target, int value)
        {
            ((ImageAdjustments)target).SetMinWidth(value);
        }

        /// <summary>
        /// Forwards the minimum height unchecked against PmIntSetterH.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterJ(object target, int value)
        {
            ((ImageAdjustments)target).SetMinHeight(value);
        }

        /// <summary>
        /// The stride goes through as given. Zero and negative values are not filtered here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PmIntSetterK(object target, int value)
        {
            ((ImageAdjustments)target).SetPixelStride(value);
        }

        /// <summary>
        /// The value parameter is already typed as ChannelValue, so only the target needs a cast
        /// before SetProfileSource.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmChannelValue(object target, ChannelValue value)
        {
            ((ImageAdjustments)target).SetProfileSource(value);
        }

        /// <summary>
        /// Forwards the flag to SetOutputEnabled. Both true and false pass through, so this helper
        /// can switch the setting either way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagA(object target, bool value)
        {
            ((ImageAdjustments)target).SetOutputEnabled(value);
        }

        /// <summary>
        /// Takes a BlendMode and passes it unchanged to SetProgressSink.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmBlendMode(object target, BlendMode value)
        {
            ((ImageAdjustments)target).SetProgressSink(value);
        }

        /// <summary>
        /// The float goes to SetOffsetX unchecked, so NaN and infinities reach the setter too.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatA(object target, float value)
        {
            ((ImageAdjustments)target).SetOffsetX(value);
        }

        /// <summary>
        /// This is the Y counterpart of ForwardPmFloatA, with the same lack of checks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatB(object target, float value)
        {
            ((ImageAdjustments)target).SetOffsetY(value);
        }

        /// <summary>
        /// The padding float is forwarded without clamping. For example, -2f arrives as -2f.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatC(object target, float value)
        {
            ((ImageAdjustments)target).SetPadding(value);
        }

        /// <summary>
        /// The horizontal and vertical flips are set by separate helpers. Setting one here leaves
        /// the other untouched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagB(object target, bool value)
        {
            ((ImageAdjustments)target).SetFlipHorizontal(value);
        }

        /// <summary>
        /// Sets only the vertical flip. Pair it with ForwardPmFlagB when both flips are needed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagC(object target, bool value)
        {
            ((ImageAdjustments)target).SetFlipVertical(value);
        }

        /// <summary>
        /// Unlike its neighbours, this helper casts to CheckButtonGroup and reads instead of
        /// writing: it returns whether the button at index is checked. The index is passed through
        /// without a bounds check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool QueryPmEnabled(object target, int index)
        {
            return ((CheckButtonGroup)target).IsButtonChecked(index);
        }

        /// <summary>
        /// Forwards the alpha-preservation flag to SetPreserveAlpha.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagD(object target, bool value)
        {
            ((ImageAdjustments)target).SetPreserveAlpha(value);
        }

        /// <summary>
        /// Forwards the premultiply flag as given.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagE(object target, bool value)
        {
            ((ImageAdjustments)target).SetPremultiply(value);
        }

        /// <summary>
        /// Forwards the clamp flag. The value is not checked against other flags here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagF(object target, bool value)
        {
            ((ImageAdjustments)target).SetClampRange(value);
        }

        /// <summary>
        /// Forwards the edge-smoothing flag to SetSmoothEdges.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagG(object target, bool value)
        {
            ((ImageAdjustments)target).SetSmoothEdges(value);
        }

        /// <summary>
        /// Forwards the corner-rounding flag to SetRoundCorners.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagH(object target, bool value)
        {
            ((ImageAdjustments)target).SetRoundCorners(value);
        }

        /// <summary>
        /// Forwards the cache flag to SetUseCache.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagI(object target, bool value)
        {
            ((ImageAdjustments)target).SetUseCache(value);
        }

        /// <summary>
        /// Forwards the parallel-execution flag to SetParallelExecution.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagJ(object target, bool value)
        {
            ((ImageAdjustments)target).SetParallelExecution(value);
        }

        /// <summary>
        /// The noise amount is forwarded unclamped, negative values included.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatD(object target, float value)
        {
            ((ImageAdjustments)target).SetNoiseAmount(value);
        }

        /// <summary>
        /// Forwards the debug-overlay flag to SetDebugOverlay.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFlagK(object target, bool value)
        {
            ((ImageAdjustments)target).SetDebugOverlay(value);
        }

        /// <summary>
        /// The ratio is not clamped to any range here. For example, 1.5f arrives at SetBlendRatio
        /// as 1.5f.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatE(object target, float value)
        {
            ((ImageAdjustments)target).SetBlendRatio(value);
        }

        /// <summary>
        /// Forwards the gamma float to SetGammaCurve unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatF(object target, float value)
        {
            ((ImageAdjustments)target).SetGammaCurve(value);
        }

        /// <summary>
        /// Forwards the falloff float to SetFalloff unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ForwardPmFloatG(object target, float value)
        {
            ((ImageAdjustments)target).SetFalloff(value);
        }

        /// <summary>
        /// Both arguments are cast: target to ComboBoxPanel and name to string. A null name passes
        /// the cast and reaches SetCustomText, while a non-string name throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCurveModeName(object target, object name)
        {
            ((ComboBoxPanel)target).SetCustomText((string)name);
        }

        /// <summary>
        /// Every long fits exactly in a decimal, so long.MaxValue converts without rounding and
        /// this helper never throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static decimal ConvertLongToDecimal(long value)
        {
            return (decimal)value;
        }

        /// <summary>
        /// Returns GetEffectiveBits(value) as is. The mapping from the int is entirely that
        /// method's.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int NormalizeInt(int value)
        {
            return GetEffectiveBits(value);
        }

        /// <summary>
        /// The explicit cast truncates toward zero, so 3.9m gives 3 and -3.9m gives -3. A value
        /// outside the int range throws OverflowException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ConvertDecimalToInt(decimal value)
        {
            return (int)value;
        }

        /// <summary>
        /// Truncates toward zero in the same way, so 12.99m gives 12. Values beyond the long range
        /// throw OverflowException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long ConvertDecimalToLong(decimal value)
        {
            return (long)value;
        }

        /// <summary>
        /// Delegates to ImageAdjustments.ToUShortChannel, passing the double and the bit count
        /// unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ushort ComputePmUshort(double value, int bits)
        {
            return ImageAdjustments.ToUShortChannel(value, bits);
        }

        /// <summary>
        /// Exact for every ushort. For example, 65535 becomes 65535m.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static decimal ConvertUshortToDecimal(ushort value)
        {
            return (decimal)value;
        }

        /// <summary>
        /// Truncates first and then requires 0 to 65535. So 65535.9m gives 65535 and -0.5m gives 0,
        /// while 65536m and -1m throw OverflowException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ushort ConvertDecimalToUshort(decimal value)
        {
            return (ushort)value;
        }

        /// <summary>
        /// A strict comparison: equal values give false. Because decimal equality ignores scale, 5m
        /// and 5.00m count as equal here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool DecimalLessThan(decimal left, decimal right)
        {
            return left < right;
        }

        /// <summary>
        /// A strict comparison like DecimalLessThan, so equal values give false in both helpers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool DecimalGreaterThan(decimal left, decimal right)
        {
            return left > right;
        }

        /// <summary>
        /// Reads Count from the ArrangedElementCollection that the layout engine works over.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetArrangedCount(object collection)
        {
            return ((ArrangedElementCollection)collection).Count;
        }

        /// <summary>
        /// ClientSize excludes the control's non-client area, such as borders and standard scroll
        /// bars.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Size GetControlClientSize(object control)
        {
            return ((Control)control).ClientSize;
        }

        /// <summary>
        /// Returns the control's inner Padding as a value copy, since Padding is a struct.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Padding GetControlPadding(object control)
        {
            return ((Control)control).Padding;
        }

        /// <summary>
        /// Returns the enumerator boxed as object. Callers step it with MoveNextElement before
        /// reading GetEnumeratorCurrent, because Current is undefined before the first MoveNext and
        /// after MoveNext returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetArrangedEnumerator(object collection)
        {
            return ((ArrangedElementCollection)collection).GetEnumerator();
        }

        /// <summary>
        /// Valid only after MoveNextElement has returned true for this enumerator.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetEnumeratorCurrent(object enumerator)
        {
            return ((IEnumerator)enumerator).Current;
        }

        /// <summary>
        /// Returns false once the collection is exhausted, and that result is what ends a loop.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool MoveNextElement(object enumerator)
        {
            return ((IEnumerator)enumerator).MoveNext();
        }

        /// <summary>
        /// Calls RefreshLayout on the DataBindingSource host.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RefreshLayoutHost(object host)
        {
            ((DataBindingSource)host).RefreshLayout();
        }

        /// <summary>
        /// With performLayout true, any pending layout runs at once; with false, the suspension is
        /// only lifted. Calls must balance earlier SuspendLayout calls on the same control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        /// <summary>
        /// PerformLayout lays out the control and its children right away unless layout is
        /// suspended on it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PerformControlLayout(object control)
        {
            ((Control)control).PerformLayout();
        }

        /// <summary>
        /// Has the same body as PerformControlLayout, so the two are interchangeable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PerformControlLayoutAgain(object control)
        {
            ((Control)control).PerformLayout();
        }

        /// <summary>
        /// Makes the same SetScrollY call that ScrollRequest.SetLayoutScrollY makes, but without
        /// any of its guards.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetLayoutHostValue(object host, int value)
        {
            ((DataBindingSource)host).SetScrollY(value);
        }

        /// <summary>
        /// BeginInvoke queues the delegate on the thread that owns the control's handle and returns
        /// an IAsyncResult at once, without waiting. It throws InvalidOperationException if no
        /// handle has been created.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object BeginInvokeDelegate(object control, object method)
        {
            return ((Control)control).BeginInvoke((Delegate)method);
        }

        /// <summary>
        /// For a scrolling control, DisplayRectangle can be larger than the client area and is
        /// offset by the scroll position.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Rectangle GetDisplayRectangle(object control)
        {
            return ((Control)control).DisplayRectangle;
        }

        /// <summary>
        /// Returns the LayoutPanel's IsActive value with no further check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsMxReady(object panel)
        {
            return ((LayoutPanel)panel).IsActive;
        }

        /// <summary>
        /// Casts to ToggleButton and assigns IsOn.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBfFlag(object button, bool value)
        {
            ((ToggleButton)button).IsOn = value;
        }

        /// <summary>
        /// Returns whatever SetActive reports for force and count. This helper adds no logic of its
        /// own.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool TryMxUpdate(object panel, bool force, int count)
        {
            return ((LayoutPanel)panel).SetActive(force, count);
        }

        /// <summary>
        /// Calls CancelDrag on the LayoutPanel and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RunMxUpdate(object panel)
        {
            ((LayoutPanel)panel).CancelDrag();
        }

        /// <summary>
        /// Bounds is expressed in the parent's client coordinates, unlike DisplayRectangle.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Rectangle GetControlBounds(object control)
        {
            return ((Control)control).Bounds;
        }

        /// <summary>
        /// Marks the rectangle for repaint, and with invalidateChildren true also marks child
        /// controls under it. The painting itself happens later unless UpdateControl follows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InvalidateRegion(object control, Rectangle region, bool invalidateChildren)
        {
            ((Control)control).Invalidate(region, invalidateChildren);
        }

        /// <summary>
        /// Update paints any invalidated area synchronously instead of waiting for the next paint
        /// message.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void UpdateControl(object control)
        {
            ((Control)control).Update();
        }

        /// <summary>
        /// Has the same body as UpdateControl.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void UpdateControlAgain(object control)
        {
            ((Control)control).Update();
        }

        /// <summary>
        /// Despite taking a plain int, this helper calls AddHeightChange on the DataBindingSource,
        /// not a setter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetLayoutHostInt(object host, int value)
        {
            ((DataBindingSource)host).AddHeightChange(value);
        }

        /// <summary>
        /// Math.Min returns NaN if either argument is NaN. For example, MinDouble(NaN, 1) gives
        /// NaN.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double MinDouble(double left, double right)
        {
            return Math.Min(left, right);
        }

        /// <summary>
        /// Holds one section's context-menu items together with the owning panel. Each file handler
        /// raises RaiseItemEvent with its own FileRequestKind and the shared section, and
        /// UpdateMenuState switches the items on or off. The owner and section fields must be set
        /// before any handler fires.
        /// </summary>
        private sealed class MenuCommands
        {
            /// <summary>
            /// A null owner makes every handler throw NullReferenceException.
            /// </summary>
            public EditorPanel owner;
            /// <summary>
            /// The same section string goes to RaiseItemEvent and to every enable check, and it is
            /// compared ordinally there.
            /// </summary>
            public string section;
            /// <summary>
            /// Only UpdateMenuState reads the five item fields, to set Enabled. The action handlers
            /// never touch them.
            /// </summary>
            public ToolStripMenuItem copyItem;
            public ToolStripMenuItem saveItem;
            public ToolStripMenuItem openItem;
            public ToolStripMenuItem pasteItem;
            public ToolStripMenuItem resetItem;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void HandleCopyAction(object sender, EventArgs args)
            {
                // Sender and args are ignored: the request kind is fixed per handler, and the
                // section comes from the field.
                owner.RaiseItemEvent(FileRequestKind.Copy, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void HandleSaveAction(object sender, EventArgs args)
            {
                // Sends Save for the section. Its item is the only one not disabled for the fixed
                // sections.
                owner.RaiseItemEvent(FileRequestKind.Save, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void HandleOpenAction(object sender, EventArgs args)
            {
                // Sends Open for the section.
                owner.RaiseItemEvent(FileRequestKind.Open, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void HandlePasteAction(object sender, EventArgs args)
            {
                // Sends Paste. UpdateMenuState enables this item only when the clipboard check
                // passes.
                owner.RaiseItemEvent(FileRequestKind.Paste, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void HandleResetAction(object sender, EventArgs args)
            {
                // Sends Reset for the section.
                owner.RaiseItemEvent(FileRequestKind.Reset, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyGlobalActionA(object sender, EventArgs args)
            {
                // A global action: it ignores section and expands every section of the owner.
                owner.ExpandAll();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyGlobalActionB(object sender, EventArgs args)
            {
                // Collapses all sections. Like ExpandAll, it does not use section.
                owner.CollapseAll();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void UpdateMenuState(object sender, CancelEventArgs args)
            {
                // A currentItem of another type throws InvalidCastException here, while null
                // passes and reaches MatchesSection as null.
                ImageDockContent activeDocument = (ImageDockContent)owner.currentItem;
                // hasImage gates all five items: when it is false, every item is disabled.
                bool hasImage = MatchesSection(activeDocument, section);

                // Two sections, named by resource strings, count as fixed. The comparison is
                // ordinal, so it is case-sensitive and culture-free.
                bool isFixedSection = IsSectionEqual(section, GetResourceString(128196), StringComparison.Ordinal)
                    || IsSectionEqual(section, GetResourceString(128234), StringComparison.Ordinal);
                // For example, with hasImage true and a fixed section, Save is the only item left
                // enabled.
                SetItemEnabled(copyItem, hasImage && !isFixedSection);
                SetItemEnabled(saveItem, hasImage);
                SetItemEnabled(openItem, hasImage && !isFixedSection);
                // Because && short-circuits, IsPasteAllowed runs only when hasImage is true and
                // the section is not fixed.
                SetItemEnabled(pasteItem, hasImage && !isFixedSection && IsPasteAllowed(activeDocument, section));
                // IsResetAllowed looks at the section alone and never at the document. args is
                // never touched, so this handler never cancels.
                SetItemEnabled(resetItem, hasImage && !isFixedSection && IsResetAllowed(section));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool MatchesSection(object document, object section)
            {
                // Passes the document, which may be null, and the section to
                // ProfileMapper.IsSectionSupported.
                return ProfileMapper.IsSectionSupported(document, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int id)
            {
                // Looks up a string by numeric id. The two ids used above name the fixed sections.
                return ResourceStrings.GetString(id);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsSectionEqual(object left, object right, StringComparison comparison)
            {
                // The static string.Equals handles null: two nulls are equal, and one null gives
                // false. A non-string argument throws InvalidCastException at the cast.
                return string.Equals((string)left, (string)right, comparison);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetItemEnabled(object item, bool enabled)
            {
                ((ToolStripItem)item).Enabled = enabled;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsPasteAllowed(object document, object section)
            {
                // Pasting depends on ProfileClipboard.MatchesProfile for this document and
                // section.
                return ProfileClipboard.MatchesProfile(document, section);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsResetAllowed(object section)
            {
                // Depends only on ProfileMapper.HasRenderableSection for the section.
                return ProfileMapper.HasRenderableSection(section);
            }
        }

        /// <summary>
        /// Holds one section to compare others against, exposed as a predicate instance method.
        /// </summary>
        private sealed class SoloSectionFilter
        {
            public CollapsibleSectionView soloSection;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool IsSoloSection(CollapsibleSectionView section)
            {
                // Casting both sides to object forces reference equality even if
                // CollapsibleSectionView overloads ==. A null soloSection matches only a null
                // argument.
                return (object)section == (object)soloSection;
            }
        }

        /// <summary>
        /// Carries one flag that applies to every section alike.
        /// </summary>
        private sealed class ExpandState
        {
            public bool expanded;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool IsSectionExpanded(CollapsibleSectionView section)
            {
                // The argument is ignored, so the same stored flag is returned for each section,
                // which makes this a one-state-for-all predicate.
                return expanded;
            }
        }

        /// <summary>
        /// Links a curve-mode combo box to the ConversionHelper that parses the chosen mode.
        /// </summary>
        private sealed class CurveModeBinder
        {
            public ConversionHelper rgbCurve;
            public ComboBoxPanel curveMode;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void OnCurveModeChanged(object sender, EventArgs args)
            {
                // Reads the selected item text and passes it as the name to ParseCurve. Both
                // fields must be set before the event fires.
                SetRgbCurveName(rgbCurve, GetCurveModeName(curveMode));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetCurveModeName(object comboBox)
            {
                // Returns the selected item text boxed as object. The cast to string happens in
                // SetRgbCurveName.
                return ((ComboBoxPanel)comboBox).GetSelectedItemText();
            }

            /// <summary>
            /// A non-string name throws InvalidCastException before ParseCurve runs.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetRgbCurveName(object curve, object name)
            {
                ((ConversionHelper)curve).ParseCurve((string)name);
            }
        }

        /// <summary>
        /// Keeps the arguments that a later load callback hands on to the owning panel.
        /// </summary>
        private sealed class DocumentRefresh
        {
            public EditorPanel DocumentOwner;
            public ImageDockContent imageDoc;
            public bool rawDocument;
            public bool refreshAnalysis;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void OnDocumentLoaded(bool succeeded)
            {
                // Forwards the stored document and both stored flags, with the success result, to
                // UpdateScrollBars in that order.
                DocumentOwner.UpdateScrollBars(imageDoc, rawDocument, refreshAnalysis, succeeded);
            }
        }

        /// <summary>
        /// Holds a scroll Y to reapply and the DragIndex value that was current when the request
        /// was made.
        /// </summary>
        private sealed class ScrollRequest
        {
            /// <summary>
            /// If DragIndex has moved on, the request is stale and is dropped. For example, a
            /// request made at 3 does nothing once DragIndex is 4.
            /// </summary>
            public int restoreVersion;
            public EditorPanel ScrollOwner;
            /// <summary>
            /// Nullable, but read with .Value. If all guards pass while it is null,
            /// InvalidOperationException is thrown.
            /// </summary>
            public int? requestedScrollY;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RestoreScrollPosition()
            {
                // Each guard returns without effect. The version check comes first, so a stale
                // request touches nothing else.
                if (restoreVersion != ScrollOwner.DragIndex)
                    return;

                // A suspended owner skips the restore entirely.
                if (ScrollOwner.isSuspended)
                    return;

                // Skips work on a disposed panel before scrollHost is reached.
                if (IsScrollOwnerDisposed(ScrollOwner))
                    return;

                // Checks the host separately, since it can be disposed on its own.
                if (IsScrollOwnerDisposedCheck(ScrollOwner.scrollHost))
                    return;

                // Runs only after all four guards have passed.
                SetLayoutScrollY(ScrollOwner.scrollHost, requestedScrollY.Value);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsScrollOwnerDisposed(object control)
            {
                // Has the same body as IsScrollOwnerDisposedCheck.
                return ((Control)control).IsDisposed;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsScrollOwnerDisposedCheck(object control)
            {
                // Reads IsDisposed exactly as IsScrollOwnerDisposed does.
                return ((Control)control).IsDisposed;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetLayoutScrollY(object host, int value)
            {
                ((DataBindingSource)host).SetScrollY(value);
            }
        }

        private sealed partial class LayoutDelegates
        {
            /// <summary>
            /// The owner whose host is laid out and scrolled.
            /// </summary>
            public EditorPanel LayoutOwner;
            /// <summary>
            /// A plain int, so unlike ScrollRequest there is no null case.
            /// </summary>
            public int requestedScrollY;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyScrollRequest()
            {
                // There is no version check here. Suspension, disposal and visibility are the only
                // guards.
                if (LayoutOwner.isSuspended)
                    return;

                if (IsLayoutControlDisposed(LayoutOwner))
                    return;

                if (IsLayoutControlDisposedCheck(LayoutOwner.scrollHost))
                    return;

                // Visibility is checked on the owner only, not on scrollHost.
                if (!IsOwnerVisible(LayoutOwner))
                    return;

                // IsDragging stays true across the layout and scroll steps and is cleared before
                // RefreshScroll and SyncScrollBars, so those two run with the flag false.
                LayoutOwner.IsDragging = true;
                // The owner is laid out before the host, so the host's layout sees the owner's new
                // bounds.
                PerformOwnerLayout(LayoutOwner);
                InvokeLayout(LayoutOwner.scrollHost);
                ApplyScrollOffset(LayoutOwner.scrollHost, requestedScrollY);
                LayoutOwner.IsDragging = false;

                // Runs only after the offset is applied and IsDragging is back to false.
                LayoutOwner.RefreshScroll();
                LayoutOwner.SyncScrollBars();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsLayoutControlDisposed(object control)
            {
                // Has the same body as IsLayoutControlDisposedCheck.
                return ((Control)control).IsDisposed;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsLayoutControlDisposedCheck(object control)
            {
                // Used for scrollHost, while the other check is used for the owner.
                return ((Control)control).IsDisposed;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsOwnerVisible(object control)
            {
                // Visible is false when the control or any ancestor is hidden.
                return ((Control)control).Visible;
            }

            /// <summary>
            /// Forces an immediate layout of the owner unless its layout is suspended.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void PerformOwnerLayout(object control)
            {
                ((Control)control).PerformLayout();
            }
        }
    }
}

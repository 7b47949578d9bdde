/*
 * Static one-line helpers on the panel each take an untyped object, cast it to a concrete
 * WinForms, docking, array, list or dialog type, and make a single property read, property write
 * or method call on it. If the wrong type is passed, the cast throws InvalidCastException.
 * NoInlining keeps each helper as a separate call. The nested FilterSet runs a bootstrap step in
 * both its static and instance constructors. Its three path predicates all apply the same
 * non-empty string test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using AForge.Math;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        /// <summary>
        /// Arguments are red, green and blue in that order, each in 0–255, or Color.FromArgb throws
        /// ArgumentException; alpha is always 255, so (255, 128, 0) gives a fully opaque orange.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Color CreateColor(int e, int h, int i)
        {
            return Color.FromArgb(e, h, i);
        }

        /// <summary>
        /// Pairs with EndComboUpdate, so that clearing and adding items in between repaints the box
        /// once at the end. The argument here is the ComboBox itself, not its Items collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginComboUpdate(object e)
        {
            ((ComboBox)e).BeginUpdate();
        }

        /// <summary>
        /// Takes the Items collection rather than the ComboBox, so passing the control fails the
        /// cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearComboItems(object e)
        {
            ((ComboBox.ObjectCollection)e).Clear();
        }

        /// <summary>
        /// Returns the zero-based index where the item landed; in a sorted combo box that need not
        /// be the last position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int AddComboItem(object e, object h)
        {
            return ((ComboBox.ObjectCollection)e).Add(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EndComboUpdate(object e)
        {
            ((ComboBox)e).EndUpdate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetEntryColor(object e, Color h)
        {
            ((z.ChoiceBox)e).ButtonColor = h;
        }

        /// <summary>
        /// Invalidate only queues a repaint of the whole control; painting happens later on the
        /// message loop, not before this returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvalidateControl(object e)
        {
            ((Control)e).Invalidate();
        }

        /// <summary>
        /// On a form shown modally, any value other than None closes it and becomes the return
        /// value of ShowDialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogResult(object e, DialogResult h)
        {
            ((Form)e).DialogResult = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseForm(object e)
        {
            ((Form)e).Close();
        }

        /// <summary>
        /// Raises the item's Click event as though the user had clicked it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClickToolStripItem(object e)
        {
            ((ToolStripItem)e).PerformClick();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsCheckBoxChecked(object e)
        {
            return ((CheckBox)e).Checked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Keys GetKeyCode(object e)
        {
            return ((KeyEventArgs)e).KeyCode;
        }

        /// <summary>
        /// Button.PerformClick does nothing unless the button can currently be selected, for
        /// example when it is enabled and visible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClickButton(object e)
        {
            ((Button)e).PerformClick();
        }

        /// <summary>
        /// The dimension index h is zero-based: for an int[3,4], h = 0 gives 3 and h = 1 gives 4.
        /// An h outside the array's rank throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetArrayLength(object e, int h)
        {
            return ((Array)e).GetLength(h);
        }

        /// <summary>
        /// Reads element [h, i] of a two-dimensional int array, so GetArrayLength with 0 and with 1
        /// gives the valid ranges of h and i.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetItem(object e, int h, int i)
        {
            return ((int[,])e)[h, i];
        }

        /// <summary>
        /// Only a List of Rendering.FrameInfo is accepted; an array of frames fails the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetListCount(object e)
        {
            return ((System.Collections.Generic.List<global::Rendering.FrameInfo>)e).Count;
        }

        /// <summary>
        /// Reads the same Form.TopMost property as GetFormTopMost below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsFormTopMost(object e)
        {
            return ((Form)e).TopMost;
        }

        /// <summary>
        /// FindForm returns null while the control is not placed on a form, so callers need a null
        /// check before using the result as a form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FindParentForm(object e)
        {
            return ((Control)e).FindForm();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetFormTopMost(object e)
        {
            return ((Form)e).TopMost;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormTopMost(object e, bool h)
        {
            ((Form)e).TopMost = h;
        }

        /// <summary>
        /// Blocks until the dialog closes, then returns its DialogResult; the owner h is cast to
        /// IWin32Window.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowFormDialog(object e, object h)
        {
            return ((Form)e).ShowDialog((IWin32Window)h);
        }

        /// <summary>
        /// Returns the resolution dialog's GetSelectedImage result as a plain object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSourceValue(object e)
        {
            return ((ResolutionPicker.ResolutionDialog)e).GetSelectedImage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetItemWidth(object e)
        {
            return ((global::Rendering.FrameInfo)e).Width;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetItemHeight(object e)
        {
            return ((global::Rendering.FrameInfo)e).Height;
        }

        /// <summary>
        /// Forwards both integers unchanged to ComputeScaleFactor and returns its result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ComputePrimarySpan(int e, int h)
        {
            return ComputeScaleFactor(e, h);
        }

        /// <summary>
        /// Forwards both integers unchanged to GetTolerance and returns its result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ComputeSecondarySpan(int e, int h)
        {
            return GetTolerance(e, h);
        }

        /// <summary>
        /// Math.Log returns NaN for negative input and negative infinity for zero, instead of
        /// throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double NaturalLogarithm(double e)
        {
            return Math.Log(e);
        }

        /// <summary>
        /// The double overload never throws, and NaN stays NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double AbsoluteValue(double e)
        {
            return Math.Abs(e);
        }

        /// <summary>
        /// Same check as IsHandleAllocated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsControlHandleCreated(object e)
        {
            return ((Control)e).IsHandleCreated;
        }

        /// <summary>
        /// TopLevelControl is null when the control has no top-level ancestor yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTopLevelControl(object e)
        {
            return ((Control)e).TopLevelControl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsHandleAllocated(object e)
        {
            return ((Control)e).IsHandleCreated;
        }

        /// <summary>
        /// Math.Sqrt returns NaN for negative input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double SquareRoot(double e)
        {
            return Math.Sqrt(e);
        }

        /// <summary>
        /// Reaches the protected Dispose(bool) from inside the class. Passing true also releases
        /// managed resources, while false releases only unmanaged ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeForm(object e, bool h)
        {
            ((AnimatedImagePanel)e).Dispose(h);
        }

        /// <summary>
        /// Turns a runtime type handle, such as one produced by typeof, back into a Type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type ToRuntimeType(RuntimeTypeHandle e)
        {
            return Type.GetTypeFromHandle(e);
        }

        /// <summary>
        /// Layout suspension is counted, so every call here or in SuspendLayoutPass needs a
        /// matching ResumeLayout through ResumeControlLayout or ResumeLayoutDeferred. Otherwise
        /// layout stays suspended.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SuspendControlLayout(object e)
        {
            ((Control)e).SuspendLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SuspendLayoutPass(object e)
        {
            ((Control)e).SuspendLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTabIndex(object e, int h)
        {
            ((Control)e).TabIndex = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCheckBoxChecked(object e, bool h)
        {
            ((CheckBox)e).Checked = h;
        }

        /// <summary>
        /// Setting Checked or Indeterminate also makes Checked report true; only Unchecked makes it
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCheckState(object e, CheckState h)
        {
            ((CheckBox)e).CheckState = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUseVisualStyle(object e, bool h)
        {
            ((ButtonBase)e).UseVisualStyleBackColor = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRadioTabStop(object e, bool h)
        {
            ((RadioButton)e).TabStop = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGroupBoxTabStop(object e, bool h)
        {
            ((GroupBox)e).TabStop = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoHidePortion(object e, double h)
        {
            ((DockContent)e).AutoHidePortion = h;
        }

        /// <summary>
        /// In designer-style setup, the dimensions are assigned before SetAutoScaleMode, so scaling
        /// has a baseline to compare against.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleDimensions(object e, SizeF h)
        {
            ((ContainerControl)e).AutoScaleDimensions = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleMode(object e, AutoScaleMode h)
        {
            ((ContainerControl)e).AutoScaleMode = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDockAreas(object e, DockAreas h)
        {
            ((DockContent)e).DockAreas = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDoubleBuffered(object e, bool h)
        {
            ((AnimatedImagePanel)e).DoubleBuffered = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormBorderStyle(object e, FormBorderStyle h)
        {
            ((Form)e).FormBorderStyle = h;
        }

        /// <summary>
        /// With true, closing the content hides it instead of disposing it, so the same instance
        /// can be shown again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetHideOnClose(object e, bool h)
        {
            ((DockContent)e).HideOnClose = h;
        }

        /// <summary>
        /// GetObject returns null when no resource has that name; the name arrives as object and is
        /// cast to string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceObject(object e, object h)
        {
            return ((System.Resources.ResourceManager)e).GetObject((string)h);
        }

        /// <summary>
        /// With true, key events reach the form before the focused child, so a KeyDown handler
        /// added to the form through AddKeyDownHandler sees them first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetKeyPreview(object e, bool h)
        {
            ((Form)e).KeyPreview = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMaximizeBox(object e, bool h)
        {
            ((Form)e).MaximizeBox = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMinimizeBox(object e, bool h)
        {
            ((Form)e).MinimizeBox = h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetControlName2(object e, object h)
        {
            ((Control)e).Name = (string)h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetShowHint(object e, DockState h)
        {
            ((DockContent)e).ShowHint = h;
        }

        /// <summary>
        /// Only subscribes; the handler stays attached for the control's lifetime unless removed
        /// elsewhere.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddKeyDownHandler(object e, object h)
        {
            ((Control)e).KeyDown += (KeyEventHandler)h;
        }

        /// <summary>
        /// ResumeLayout(true) runs pending layout at once, while false only lowers the suspension
        /// count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object e, bool h)
        {
            ((Control)e).ResumeLayout(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PerformControlLayout(object e)
        {
            ((Control)e).PerformLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeLayoutDeferred(object e, bool h)
        {
            ((Control)e).ResumeLayout(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PerformLayoutDeferred(object e)
        {
            ((Control)e).PerformLayout();
        }

        /// <summary>
        /// Returns the shared ordinal, case-insensitive comparer: "ABC" and "abc" compare equal,
        /// and no culture rules apply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetOrdinalIgnoreCaseComparer()
        {
            return System.StringComparer.OrdinalIgnoreCase;
        }

        [Serializable]
        private sealed partial class FilterSet
        {
            /// <summary>
            /// The single shared instance, assigned once by the static constructor after the
            /// bootstrap has run.
            /// </summary>
            public static readonly AnimatedImagePanel.FilterSet Instance;
            public static Func<String, Boolean> IncludedFilter;
            public static Func<String, Boolean> AcceptedFilter;
            public static Func<String, Boolean> AllowedFilter;

            /// <summary>Instance hook; nothing implements it.</summary>
            static partial void InitializeInstance(FilterSet instance);

            /// <summary>
            /// Calls EnsureInitialized before creating Instance. Because the instance constructor
            /// calls it again, Bootstrapper.Initialize is reached twice while the type initializes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static FilterSet()
            {
                EnsureInitialized();
                Instance = new AnimatedImagePanel.FilterSet();
            }

            /// <summary>
            /// Every new instance runs the bootstrap first and then the partial InitializeInstance
            /// hook. The call to the hook compiles to nothing while no implementing body exists.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public FilterSet()
            {
                EnsureInitialized();
                InitializeInstance(this);
            }

            /// <summary>
            /// All three predicates share one rule: a path passes when it is neither null nor
            /// empty. Whitespace such as " " still passes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Boolean IsPathIncluded(String path)
            {
                return !IsNullOrEmptyPath(path);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Boolean IsPathAccepted(String path)
            {
                return !IsNullOrEmptyPath(path);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Boolean IsPathAllowed(String path)
            {
                return !IsNullOrEmptyPath(path);
            }

            /// <summary>
            /// Single entry point to Diagnostics2.Bootstrapper.Initialize, shared by both
            /// constructors.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void EnsureInitialized()
            {
                Diagnostics2.Bootstrapper.Initialize();
            }

            /// <summary>
            /// Constant predicate that ignores all state.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysTrueCheck()
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysFalseCheck()
            {
                return false;
            }

            /// <summary>
            /// The argument is cast to string, so a non-string object throws instead of returning
            /// false. Null passes the cast and yields true.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsNullOrEmptyPath(object e)
            {
                return string.IsNullOrEmpty((string)e);
            }
        }
    }
}

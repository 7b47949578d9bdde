/*
 * Holds small nested classes that carry the state for callbacks run by MainForm. Each class keeps
 * the fields a callback needs, such as the owning form, a document list, two bitmaps, a control or
 * a set of handles, and its instance methods act on those fields when invoked. FormHelpers wraps
 * single WinForms or reflection member accesses behind static methods that take object and cast it
 * to the type they expect. LayoutRefreshState runs a refresh action and, while the form's handle
 * is still usable, queues a second run on the UI thread, clearing MainForm.isRedrawNeeded when the
 * work ends or throws. ChildEnumState filters window handles into MainForm.childWindowHandles, and
 * the batch classes pair TerminateItems with HideItems over one shared list.
 */
using Resources2;
using App.Docking3;
using Hosting;
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Reflection;


namespace App.Docking4
{
	public partial class MainForm : System.Windows.Forms.Form, IDockHost
	{
        private sealed partial class FormHelpers
        {
            /// <summary>
            /// Each helper casts its argument, so a wrong type throws InvalidCastException and a
            /// null argument throws NullReferenceException at the member access. The NoInlining
            /// attribute keeps each one as a separate call.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StopTimer(object e)
            {
                ((System.Windows.Forms.Timer)e).Stop();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DisposeObject(object e)
            {
                ((Component)e).Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static IntPtr GetControlHandle(object e)
            {
                // Reading Handle creates the native window if it does not exist yet, so this call
                // can have that side effect.
                return ((Control)e).Handle;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Message CreateMessage(IntPtr e, int h, IntPtr i, IntPtr j)
            {
                // Message.Create only fills in the struct from the window handle, message id and
                // the two parameters; nothing is sent or posted here.
                return Message.Create(e, h, i, j);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetDocumentCount(object e)
            {
                // Passes the value of LastIndex through unchanged; any adjustment between an index
                // and a count is up to the caller.
                return ((ImageDockContent)e).LastIndex();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsDocumentReady(object e)
            {
                return ((ImageDockContent)e).IsActive2();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object LookupOption(int e)
            {
                // Maps the integer through ResourceStrings.agwv and returns the result untyped;
                // callers cast it to what they expect.
                return ResourceStrings.agwv(e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetText(object e)
            {
                return ((Control)e).Text;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetTypeName(object e)
            {
                // For a Type, MemberInfo.Name is the short name without the namespace, for example
                // "MainForm" rather than "App.Docking4.MainForm".
                return ((MemberInfo)e).Name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object JoinStrings(object e)
            {
                // string.Concat treats null elements as empty strings but throws
                // ArgumentNullException if the array itself is null.
                return string.Concat((string[])e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetControls(object e)
            {
                // Returns the control's live collection rather than a copy, so RemoveControl
                // called on it changes the control's children directly.
                return ((Control)e).Controls;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RemoveControl(object e, object h)
            {
                ((Control.ControlCollection)e).Remove((Control)h);
            }
        }

        /// <summary>
        /// Captures a single yes-or-no choice so that one parameterless callback can decide later
        /// which layout path runs.
        /// </summary>
        private sealed class FitToScreenContext
        {
            public bool fitToScreen;
            public MainForm Owner;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyLayout()
            {
                if (fitToScreen)
                {
                    Owner.FitAllToScreen();
                }
                else
                {
                    // When fitting is not requested, the static DoApplicationEvents runs instead,
                    // so the callback does something in both cases.
                    DoApplicationEvents();
                }
            }
        }

        /// <summary>
        /// Keeps two documents together so that each side of a comparison can be rendered by its
        /// own parameterless callback through the owner's GetContentBitmap.
        /// </summary>
        private sealed class ComparePair
        {
            public MainForm Owner;
            public ImageDockContent leftDoc;
            public ImageDockContent rightDoc;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Bitmap RenderLeft()
            {
                return Owner.GetContentBitmap(leftDoc);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Bitmap RenderRight()
            {
                return Owner.GetContentBitmap(rightDoc);
            }
        }

        /// <summary>
        /// Owns two bitmaps that must live until a form closes; OnFormClosed is meant to be
        /// attached to that form's FormClosed event.
        /// </summary>
        private sealed class ImageHolder
        {
            public Bitmap leftImage;
            public Bitmap rightImage;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnFormClosed(object e, FormClosedEventArgs h)
            {
                // Left is disposed before right, so a null leftImage throws before rightImage is
                // reached and the right bitmap is left undisposed.
                DisposeImage(leftImage);
                DisposeImage(rightImage);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DisposeImage(object e)
            {
                ((Image)e).Dispose();
            }
        }

        private sealed class LayoutRefreshState
        {
            public MainForm Owner;
            /// <summary>
            /// The action run by both run methods; RefreshView, which calls UpdateDockingLayout, is
            /// one method with a matching signature.
            /// </summary>
            public Action refresh;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RefreshView()
            {
                Owner.UpdateDockingLayout();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RunRefreshLoop()
            {
                try
                {
                    // The first pass runs synchronously on the calling thread before any second
                    // pass is queued.
                    InvokeAction(refresh);
                    // BeginInvoke throws InvalidOperationException when the handle is not created,
                    // so both checks must pass before queueing; otherwise the flag is cleared
                    // directly.
                    if (ybw(Owner) && !IsOwnerDisposed(Owner))
                    {
                        // The second pass runs after the current message finishes, and
                        // isRedrawNeeded stays true until RunRefreshSafely clears it.
                        BeginInvokeOnOwner(Owner, new Action(RunRefreshSafely));
                    }
                    else
                    {
                        Owner.isRedrawNeeded = false;
                    }
                }
                catch
                {
                    // Clears the flag so that it does not remain set after a failed pass, then
                    // rethrows with a bare throw, which keeps the original stack trace.
                    Owner.isRedrawNeeded = false;
                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RunRefreshSafely()
            {
                try
                {
                    InvokeAction(refresh);
                }
                finally
                {
                    // The finally block clears the flag whether or not the action throws, so the
                    // queued pass never leaves it set.
                    Owner.isRedrawNeeded = false;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InvokeAction(object e)
            {
                ((Action)e).Invoke();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ybw(object e)
            {
                return ((Control)e).IsHandleCreated;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsOwnerDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BeginInvokeOnOwner(object e, object h)
            {
                return ((Control)e).BeginInvoke((Delegate)h);
            }
        }

        /// <summary>
        /// Wraps one cache entry so a parameterless callback can build its tile result later; the
        /// cast throws InvalidCastException if BuildTileResult returns anything other than a
        /// PendingState or null.
        /// </summary>
        private sealed class WorkContext
        {
            public MainForm.CacheEntry workItem;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal MainForm.PendingState GetWorkItem()
            {
                return (MainForm.PendingState)LookupWork(workItem);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object LookupWork(object e)
            {
                return MainForm.BuildTileResult(e);
            }
        }

        private sealed class FocusRequest
        {
            public Control target;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void FocusTarget()
            {
                // Short-circuit order matters: a disposed target is rejected before CanFocus or
                // Focus is called on it, and the bool returned by Focus is discarded.
                if (!IsTargetDisposed(target) && CanTargetFocus(target))
                {
                    FocusControl(target);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsTargetDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool CanTargetFocus(object e)
            {
                return ((Control)e).CanFocus;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool FocusControl(object e)
            {
                return ((Control)e).Focus();
            }
        }

        /// <summary>
        /// ApplyBatch hands the list to TerminateItems and RevertBatch hands it to HideItems. Both
        /// methods use the same list reference, so anything added to or removed from the list
        /// between the two calls is seen by the second one.
        /// </summary>
        private sealed class DocumentBatchOne
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        private sealed class DocumentBatchTwo
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        private sealed class DocumentBatchThree
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        private sealed class DocumentBatchFour
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        /// <summary>
        /// Same shape as the numbered batch classes: ApplyBatch terminates and RevertBatch hides
        /// the one shared list.
        /// </summary>
        private sealed class DockLayoutContext
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        /// <summary>
        /// Again identical in behaviour to the batch classes, with one list passed to
        /// TerminateItems or HideItems.
        /// </summary>
        private sealed class DockGroupContext
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        private sealed class DocumentBatchSeven
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        private sealed class DocumentBatchEight
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        private sealed class DocumentBatchNine
        {
            public MainForm Owner;
            public List<ImageDockContent> list;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyBatch()
            {
                Owner.TerminateItems(list);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RevertBatch()
            {
                Owner.HideItems(list);
            }
        }

        /// <summary>
        /// Collects visible child window handles, skipping the handles of the owner's two tracked
        /// controls. Every branch returns true, so an enumeration that drives this callback never
        /// stops early because of it.
        /// </summary>
        private sealed class ChildEnumState
        {
            public MainForm Owner;
            public HashSet<IntPtr> seen;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool EnumChildProc(IntPtr childHandle, IntPtr parameter)
            {
                // Disposed and handle-created checks come before reading Handle, because reading
                // it on a control without a handle would create one and reading it on a disposed
                // control throws.
                if (Owner.activeContent2 != null
                    && !IsControlDisposed(Owner.activeContent2)
                    && IsControlHandleCreated(Owner.activeContent2)
                    && HandlesEqual(childHandle, GetControlHandle(Owner.activeContent2)))
                {
                    return true;
                }

                // Repeats the same guarded comparison for cachedSlot6, so a match on either
                // tracked control is skipped without being recorded.
                if (Owner.cachedSlot6 != null
                    && !IsControlDisposed(Owner.cachedSlot6)
                    && IsControlHandleCreated(Owner.cachedSlot6)
                    && HandlesEqual(childHandle, GetControlHandle(Owner.cachedSlot6)))
                {
                    return true;
                }

                // HashSet.Add returns false for a handle it already holds, so each handle is
                // appended once per seen set. Zero handles and windows that IsWindowVisible
                // reports as hidden are skipped.
                if (HandlesDiffer(childHandle, IntPtr.Zero)
                    && MainForm.IsWindowVisible(childHandle)
                    && seen.Add(childHandle))
                {
                    Owner.childWindowHandles.Add(childHandle);
                }

                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object e)
            {
                return ((Control)e).IsHandleCreated;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static IntPtr GetControlHandle(object e)
            {
                return ((Control)e).Handle;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool HandlesEqual(IntPtr e, IntPtr h)
            {
                return e == h;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool HandlesDiffer(IntPtr e, IntPtr h)
            {
                return e != h;
            }
        }

        private sealed partial class DeferredUpdate
        {
            /// <summary>
            /// These fields start at 0, null and IntPtr.Zero until the code that creates the
            /// instance sets them.
            /// </summary>
            public int queueVersion;
            public MainForm Owner;
            public IntPtr queuedHandle;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DeferredUpdate()
            {
                // Every construction runs Diagnostics2.Bootstrapper.EnsureInitialized before the
                // new instance is returned.
                Diagnostics2.Bootstrapper.EnsureInitialized();
            }
        }
    }
}

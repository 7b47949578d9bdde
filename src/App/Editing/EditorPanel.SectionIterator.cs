/*
 * Enumerates an EditorPanel's seven section views in a fixed order with a hand-written state
 * machine, and supplies small static helpers that cast a loosely typed argument before calling
 * into a control or binding source. ItemIterator is both the sequence and its cursor:
 * GetEnumerator hands out either itself or a fresh copy bound to the same Owner, and MoveNext then
 * reads one Owner property per call, moving an integer state from 0 to 7. Owner must be set before
 * the first MoveNext, since each step dereferences it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;
using WeifenLuo.WinFormsUI.Docking;
using AForge.Imaging.Filters;
using Diagnostics2;
using App.Sidebar;
using bd;
using Contracts;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        private sealed partial class LayoutDelegates
        {
            /// <summary>
            /// Casts to Control, so any other type throws InvalidCastException before layout runs,
            /// and a null argument fails on the PerformLayout call.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InvokeLayout(object control)
            {
                ((Control)control).PerformLayout();
            }

            /// <summary>
            /// The argument is cast to DataBindingSource and the offset is passed unchanged to
            /// SetScrollY, so a wrong type throws before any scrolling.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ApplyScrollOffset(object source, int offset)
            {
                ((DataBindingSource)source).SetScrollY(offset);
            }
        }

        private sealed partial class ItemIterator : IEnumerable<CollapsibleSectionView>, IEnumerable, IEnumerator<CollapsibleSectionView>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Values 0 to 6 pick the next section to yield, -1 marks a finished iterator or one in
            /// the middle of a step, and -2 is what Dispose stores; GetEnumerator treats -2 on the
            /// creating thread as free for reuse.
            /// </summary>
            private int state;
            private CollapsibleSectionView current;
            /// <summary>
            /// Thread that built this object; only that thread may reuse it as its own enumerator.
            /// </summary>
            private int threadId;
            /// <summary>
            /// Panel whose section properties MoveNext reads; GetEnumerator copies it into each
            /// fresh iterator it makes.
            /// </summary>
            public EditorPanel Owner;

            [System.Diagnostics.DebuggerHidden]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ItemIterator(int initialState)
            {
                // FlushPending and the creation hook run before state and threadId are assigned.
                FlushPending();
                OnItemIteratorCreated(this);
                state = initialState;
                threadId = GetCurrentThreadId();
            }

            [System.Diagnostics.DebuggerHidden]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            void IDisposable.Dispose()
            {
                // After this, MoveNext falls to the default case and returns false.
                state = -2;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            bool IEnumerator.MoveNext()
            {
                int num = state;
                EditorPanel owner = Owner;
                // Each case first sets state to -1, so if the cast throws, later calls return
                // false instead of retrying the same step. Example: a fresh iterator yields
                // RootNode on the first call (state 0 to 1) and DefaultNode on the seventh (6 to
                // 7); the eighth call returns false and leaves state at -1.
                switch (num)
                {
                    case 0:
                        state = -1;
                        // The cast throws InvalidCastException if the property holds another type;
                        // a null value passes through and is yielded as null.
                        current = (CollapsibleSectionView)owner.RootNode;
                        state = 1;
                        return true;
                    case 1:
                        state = -1;
                        current = (CollapsibleSectionView)owner.FolderNode;
                        state = 2;
                        return true;
                    case 2:
                        state = -1;
                        current = (CollapsibleSectionView)owner.ImageNode;
                        state = 3;
                        return true;
                    case 3:
                        state = -1;
                        current = (CollapsibleSectionView)owner.TextNode;
                        state = 4;
                        return true;
                    case 4:
                        state = -1;
                        current = (CollapsibleSectionView)owner.FileNode;
                        state = 5;
                        return true;
                    case 5:
                        state = -1;
                        current = (CollapsibleSectionView)owner.NumberNode;
                        state = 6;
                        return true;
                    case 6:
                        state = -1;
                        current = (CollapsibleSectionView)owner.DefaultNode;
                        state = 7;
                        return true;
                    // All seven sections have been yielded; state -1 keeps further calls on the
                    // default path.
                    case 7:
                        state = -1;
                        return false;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Null before the first successful MoveNext; after the end it still holds the last
            /// section yielded.
            /// </summary>
            CollapsibleSectionView IEnumerator<CollapsibleSectionView>.Current
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return current;
                }
            }

            [System.Diagnostics.DebuggerHidden]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            void IEnumerator.Reset()
            {
                // Rewinding is not supported; call GetEnumerator again for a new pass.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return current;
                }
            }

            [System.Diagnostics.DebuggerHidden]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            IEnumerator<CollapsibleSectionView> IEnumerable<CollapsibleSectionView>.GetEnumerator()
            {
                EditorPanel.ItemIterator enumerator;
                // This object is reused only when its state is -2 and the caller is on its
                // creating thread; otherwise two enumerations would share one state field.
                if (state == -2)
                {
                    if (threadId == Environment.CurrentManagedThreadId)
                    {
                        state = 0;
                        enumerator = this;
                        return enumerator;
                    }
                }

                // The fresh iterator starts at 0 and shares Owner, so both read the same panel's
                // properties at the time of each step.
                enumerator = new EditorPanel.ItemIterator(0);
                enumerator.Owner = Owner;
                return enumerator;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [System.Diagnostics.DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                // Non-generic callers get the same enumerator as the generic path.
                return ((IEnumerable<CollapsibleSectionView>)this).GetEnumerator();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void FlushPending()
            {
                Bootstrapper.agzk();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int GetCurrentThreadId()
            {
                // Managed thread id, compared in GetEnumerator against the caller's thread.
                return Environment.CurrentManagedThreadId;
            }
        }
    }
}

/*
 * Suspends layout and painting on the form and its docking controls around a relayout, then
 * resumes and repaints them in one pass. LayoutAll opens a nested section: only the outermost call
 * snapshots state, suspends layout on a tracked list of controls and sends message 11 with wParam
 * 0 to the form and its child windows. EndLayout or FinishLayout closes it: only the matching
 * outermost close lays out, resumes the controls in reverse order and sends wParam 1 back. It then
 * refreshes regions, frames and dock items. retryCount is the nesting depth shared by these
 * methods, and the deferred-update helpers check it so they wait while a section is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking3;

namespace App.Docking4
{
    public partial class MainForm
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FlushComposition(bool enabled)
        {
            // Each enabled call counts one frame down. DwmFlush runs only on the call that takes
            // frameCount from 1 to 0. With frameCount 3, the first two calls just decrement and
            // the third flushes.
            if (!enabled)
            {
                return;
            }

            if (frameCount <= 0)
            {
                return;
            }

            frameCount--;
            if (frameCount > 0)
            {
                return;
            }

            // Errors from DwmFlush are swallowed. The finally block still closes the adorner, so
            // it goes away even when the flush fails.
            try
            {
                DwmFlush();
            }
            catch
            {
            }
            finally
            {
                if (adorner != null && !IsObjectDisposed(adorner))
                {
                    CloseContentForm(adorner);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetHandle()
        {
            // Zeroing frameCount makes later FlushComposition calls return early until the count
            // is set again.
            frameCount = 0;
            if (adorner == null)
            {
                return;
            }

            DisposeObject(adorner);
            adorner = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TrackControl(Control control)
        {
            if (control == null || IsObjectDisposed(control))
            {
                return;
            }

            // controlSet guards against duplicates. childControls keeps first-seen order, so each
            // control is suspended once and later resumed in exact reverse order.
            if (controlSet.Add(control))
            {
                childControls.Add(control);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectControls2()
        {
            // The list is rebuilt from scratch on each call. The form goes first, followed by its
            // cached and active content, the panels, the dock host, then each shown pane and
            // content control. Null or disposed entries are dropped by TrackControl.
            childControls.Clear();
            controlSet.Clear();
            TrackControl(this);
            TrackControl((Control)cachedSlot6);
            TrackControl((Control)activeContent3);
            if (activeContent3 != null)
            {
                TrackControl((Control)GetInnerControl(activeContent3));
            }

            TrackControl((Control)auxiliaryControl);
            TrackControl((Control)layoutPanel);
            TrackControl((Control)dockPanel);
            // The dock panel is walked only while it is live. Only panes and contents that IsShown
            // accepts are tracked.
            if (dockPanel != null && !IsObjectDisposed(dockPanel))
            {
                TrackControl(FindHostControl());
                var enumerator = ((ReadOnlyCollection<IDockContent>)GetDockContents(dockPanel)).GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        var content = enumerator.Current;
                        var dockContent = content as DockContent;
                        var pane = dockContent != null ? (Control)GetContentPane(dockContent) : null;
                        if (pane != null && IsShown(pane))
                        {
                            TrackControl(pane);
                        }

                        var control = content as Control;
                        if (control != null && IsShown(control))
                        {
                            TrackControl(control);
                        }
                    }
                }
                finally
                {
                    // The enumerator is disposed in finally, so an exception thrown while walking
                    // the contents does not leave it open.
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
            }

            // Layout is suspended only after the whole list is built, going from the form outward.
            for (var index = 0; index < childControls.Count; index++)
            {
                SuspendControlLayout(childControls[index]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseControls()
        {
            Exception firstError = null;
            // Controls are resumed last-to-first, the reverse of the suspend order. Any control
            // disposed in between is skipped.
            for (var index = childControls.Count - 1; index >= 0; index--)
            {
                var control = childControls[index];
                if (control == null || IsObjectDisposed(control))
                {
                    continue;
                }

                try
                {
                    ResumeControlLayout(control, false);
                }
                catch (Exception ex)
                {
                    // A failing control does not stop the loop. Every other control is still
                    // resumed, and only the first exception is kept.
                    if (firstError == null)
                    {
                        firstError = ex;
                    }
                }
            }

            // Both collections are emptied before the rethrow, so a failed release cannot leave
            // stale entries for the next LayoutAll.
            childControls.Clear();
            controlSet.Clear();
            if (firstError != null)
            {
                throw firstError;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnumerateChildWindows()
        {
            var state = new ChildEnumState();
            state.Owner = this;
            // The handle list is cleared before the handle check, so a form without a window
            // handle ends up with an empty list.
            childWindowHandles.Clear();
            if (!IsHandleCreated)
            {
                return;
            }

            // Each enumeration gets a fresh seen set on a new state object. Nothing carries over
            // from the previous pass.
            state.seen = new HashSet<nint>();
            var callback = new ChildWindowCallback(state.EnumChildProc);
            EnumChildWindows(Handle, callback, IntPtr.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisableChildRedraw()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            EnumerateChildWindows();
            // The form receives wParam 0 first, then each child that is still a valid window. Dead
            // or zero handles are skipped.
            SendMessage(Handle, 11, 0, 0);
            for (var index = 0; index < childWindowHandles.Count; index++)
            {
                var handle = childWindowHandles[index];
                if (handle != IntPtr.Zero && IsWindow(handle))
                {
                    SendMessage(handle, 11, 0, 0);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnableChildRedraw()
        {
            // Children get wParam 1 in reverse order and the list is then cleared. The form itself
            // is handled separately by EnableRedraw, which FinishLayout calls afterwards.
            for (var index = childWindowHandles.Count - 1; index >= 0; index--)
            {
                var handle = childWindowHandles[index];
                if (handle != IntPtr.Zero && IsWindow(handle))
                {
                    SendMessage(handle, 11, 1, 0);
                }
            }

            childWindowHandles.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnableRedraw()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            SendMessage(Handle, 11, 1, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutContents()
        {
            LayoutAll(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutAll(bool skipRedraw)
        {
            // retryCount works as a nesting depth. Only the call that raises it to 1 does any
            // work, and deeper calls just count up so FinishLayout can unwind them. For example,
            // LayoutAll, LayoutAll, EndLayout, EndLayout does the work on the first call and the
            // last.
            retryCount++;
            if (retryCount != 1)
            {
                return;
            }

            // Snapshots are taken for FinishLayout. isRestoreNeeded keeps the caller's
            // deferredLayout value so it can be restored, and cachedSlot1 records the active
            // document so a later change can be detected.
            isRestoreDone = skipRedraw;
            lastSize = Size.Empty;
            isRestoreNeeded = deferredLayout;
            cachedSlot1 = ResolveActiveDocument();
            cachedSlot2 = null;
            // contentChanged is computed before the timer is stopped, so a running timer counts as
            // a change. Setting isControlAdded makes FinishLayout reconfigure the timer
            // afterwards.
            contentChanged = isControlAdded || refreshTimer != null && IsTimerEnabled(refreshTimer);
            if (refreshTimer != null && IsTimerEnabled(refreshTimer))
            {
                StopTimer(refreshTimer);
                isControlAdded = true;
            }

            try
            {
                if (!IsOverlayActive())
                {
                    InitializeOverlay();
                }

                RefreshDocumentLists();
                deferredLayout = true;
                CollectControls2();
                // With skipRedraw, no wParam 0 messages are sent and the handle list is emptied.
                // isRestoreDone then also stops FinishLayout from sending wParam 1 to the form.
                if (skipRedraw)
                {
                    childWindowHandles.Clear();
                }
                else
                {
                    DisableChildRedraw();
                }
            }
            catch
            {
                // Any failure closes the section at depth 1 without laying out. This resumes
                // whatever was tracked, re-enables redraw and resets retryCount before the
                // exception propagates.
                FinishLayout(false);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EndLayout()
        {
            FinishLayout(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FinishLayout(bool performLayout)
        {
            // A close with no open section is ignored. An inner close only decrements, and the
            // depth-1 close does the real work.
            if (retryCount <= 0)
            {
                return;
            }

            if (retryCount > 1)
            {
                retryCount--;
                return;
            }

            try
            {
                if (performLayout && WindowState != FormWindowState.Minimized)
                {
                    // The form size wins when both dimensions are positive. Otherwise the layout
                    // uses lastSize, which LayoutAll set to empty.
                    var size = lastSize;
                    if (GetFormSize(this).Width > 0 && GetFormSize(this).Height > 0)
                    {
                        size = GetFormSize(this);
                    }

                    // LayoutContent runs while the controls are still suspended. ReleaseControls
                    // then resumes them, so the new layout is applied in one step.
                    LayoutContent(size);
                }

                lastSize = Size.Empty;
                ReleaseControls();
                if (performLayout && WindowState != FormWindowState.Minimized)
                {
                    CollectControls();
                    PositionControls();
                    // These flags are read by ProcessPendingUpdates later in the finally block.
                    // isDirty2 leads to a region update and isDropAllowed to a frame refresh.
                    hasPendingLayout = false;
                    isDirty2 = true;
                    isDropAllowed = true;
                    UpdateOverlayLayout();
                }
            }
            finally
            {
                // Everything in finally runs even when the layout or resume throws, so redraw is
                // always re-enabled and the depth is always reset.
                deferredLayout = isRestoreNeeded;
                EnableChildRedraw();
                var canRefresh = performLayout && IsHandleCreated && WindowState != FormWindowState.Minimized && IsFormVisible(this);
                if (canRefresh)
                {
                    try
                    {
                        ResetVisitedItems();
                    }
                    catch (Exception ex)
                    {
                        // A failure here is logged and RefreshDockItems is used instead, so the
                        // remaining finally steps still run.
                        LogMessage(DecodeString(196934) + GetTypeName(GetExceptionType(ex)) + DecodeString(123126) + GetErrorMessage(ex));
                        RefreshDockItems();
                    }
                }
                else
                {
                    RefreshDockItems();
                }

                // hasActiveContent is taken once, before the redraw and region steps that depend
                // on it.
                var hasActiveContent = activeContent2 != null && !IsObjectDisposed(activeContent2) && IsShown(activeContent2);
                if (!isRestoreDone)
                {
                    EnableRedraw();
                }

                // The depth must be zero before UpdateLayout and ProcessPendingUpdates.
                // ProcessPendingUpdates and UpdateLayoutState treat retryCount above 0 as a
                // section still in progress.
                retryCount = 0;
                if (isDropPending)
                {
                    isDropPending = false;
                    UpdateLayout();
                }

                if (canRefresh)
                {
                    ProcessPendingUpdates();
                }

                if (canRefresh)
                {
                    // TryApplyRegion is attempted only with active content. If it fails,
                    // ReleaseBitmaps runs, and the fade timer starts only after a successful
                    // region.
                    var regionApplied = hasActiveContent && TryApplyRegion();
                    if (hasActiveContent && !regionApplied)
                    {
                        ReleaseBitmaps();
                    }

                    try
                    {
                        CollectNewItems();
                    }
                    catch (Exception ex)
                    {
                        LogMessage(DecodeString(197018) + GetTypeName(GetExceptionType(ex)) + DecodeString(123126) + GetErrorMessage(ex));
                        RefreshDockItems();
                    }

                    // The form repaints once, with flag value 1441U, after all layout and item
                    // updates are done.
                    RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, 1441U);
                    if (regionApplied)
                    {
                        StartFadeTimer();
                    }

                    if (hasActiveContent)
                    {
                        try
                        {
                            DwmFlush();
                        }
                        catch
                        {
                        }
                    }
                }
                else if (WindowState != FormWindowState.Minimized)
                {
                    // The bitmaps are released when no refresh happens, unless the form is
                    // minimized.
                    ReleaseBitmaps();
                }

                if (isControlAdded && WindowState != FormWindowState.Minimized)
                {
                    // The pane cached in cachedActivePane is preferred. ResolveActiveDocument is
                    // used only when that pane is missing or disposed.
                    var activeDocument = (ImageDockContent)cachedActivePane;
                    if (activeDocument == null || IsObjectDisposed(activeDocument))
                    {
                        activeDocument = ResolveActiveDocument();
                    }

                    // The document counts as changed when it differs from the one recorded in
                    // LayoutAll. Either kind of change sends the refresh timer through
                    // ConfigureRefreshTimer. Otherwise CurrentItem is added directly to the
                    // document, as long as both are live and the document differs from
                    // cachedSlot2.
                    var documentChanged = cachedSlot1 != (object)activeDocument;
                    var mustRefresh = contentChanged | documentChanged;
                    isControlAdded = false;
                    if (mustRefresh)
                    {
                        ConfigureRefreshTimer(activeDocument);
                    }
                    else if (CurrentItem != null && !IsObjectDisposed(CurrentItem) && IsShown(CurrentItem) && activeDocument != null && !IsObjectDisposed(activeDocument) && cachedSlot2 != (object)activeDocument)
                    {
                        AddContentToContainer(CurrentItem, activeDocument);
                    }
                }

                // While minimized, the isControlAdded block above is skipped, so isControlAdded
                // stays set. The next LayoutAll therefore treats the content as changed again.
                if (WindowState != FormWindowState.Minimized)
                {
                    contentChanged = false;
                    cachedSlot1 = null;
                }

                cachedSlot2 = null;
                isRestoreDone = false;
                if (performLayout && WindowState != FormWindowState.Minimized)
                {
                    ApplyCandidateDocuments(candidateDocuments);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetActivePane()
        {
            // The status is cleared only while CurrentItem exists and is not disposed.
            if (CurrentItem != null && !IsObjectDisposed(CurrentItem))
            {
                ClearStatus(CurrentItem);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivateHandle()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            RefreshNativeFrame(Handle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateLayoutState()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            // Inside a layout section the frame refresh is only flagged. ProcessPendingUpdates
            // picks it up once retryCount is back to 0.
            if (retryCount > 0)
            {
                isDropAllowed = true;
                return;
            }

            // When IsReady is false, the frame is refreshed at once. When IsReady is true, only
            // the flag is set, and ProcessPendingUpdates also waits while IsReady is true.
            if (!IsReady())
            {
                RefreshNativeFrameCore(Handle, true);
                return;
            }

            isDropAllowed = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessPendingUpdates()
        {
            if (!IsHandleCreated || IsFormDisposed(this))
            {
                return;
            }

            if (retryCount > 0 || IsReady())
            {
                return;
            }

            // Both flags are read and cleared before any work is done. A flag raised again during
            // UpdateWindowRegion therefore survives for the next call.
            var regionDirty = isDirty2;
            var frameDirty = isDropAllowed;
            isDirty2 = false;
            isDropAllowed = false;
            if (regionDirty)
            {
                hasPendingLayout = false;
                UpdateWindowRegion();
            }

            if (frameDirty)
            {
                RefreshNativeFrameCore(Handle, true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScheduleDeferredAction()
        {
            if (!IsHandleCreated || IsFormDisposed(this))
            {
                return;
            }

            // EnsureInitialized is posted for later through PostAction rather than run inside the
            // current call.
            PostAction(this, new Action(EnsureInitialized));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueueDeferredUpdate()
        {
            var update = new DeferredUpdate();
            update.Owner = this;
            // hasPendingLayout is set even when nothing is posted, so the region update stays
            // recorded as owed.
            hasPendingLayout = true;
            // isLayoutPending allows only one queued update at a time. Further calls only set
            // hasPendingLayout until it is cleared.
            if (!IsHandleCreated || IsFormDisposed(this) || isLayoutPending)
            {
                return;
            }

            // The handle and a fresh queueCounter value are stored on the update so a failed post
            // can check whether it is still the latest one.
            update.queuedHandle = Handle;
            update.queueVersion = ++queueCounter;
            isLayoutPending = true;
            try
            {
                PostAction(this, new Action(update.RunStateMachine));
            }
            catch (InvalidOperationException)
            {
                // The fallback runs only if no newer update was queued since this one. It then
                // runs the update inline only when the form still has the same live handle and
                // both deferCount and nestedSuspendCount are zero. In any other case
                // hasPendingLayout stays true.
                if (update.queueVersion == queueCounter)
                {
                    isLayoutPending = false;
                    if (!IsFormDisposed(this) && IsHandleCreated && Handle == update.queuedHandle && deferCount == 0 && nestedSuspendCount == 0)
                    {
                        hasPendingLayout = false;
                        UpdateWindowRegion();
                        UpdateLayoutState();
                    }
                }
            }
        }
    }
}

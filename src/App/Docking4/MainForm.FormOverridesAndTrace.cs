/*
 * Overrides the form's handle, size, location, show and paint hooks to reset drag, capture and
 * layout state, refresh the layout and window region, and queue follow-up work. WriteLog writes
 * trace lines at key points, but only when enableNcPaint is set. Handle creation and destruction
 * both clear the same group of drag and layout fields, so each handle lifetime starts from the
 * same values. ScheduleFlush queues its work item at most once while isScheduled stays nonzero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IImageHost
    {
        /// <summary>
        /// Read in this code only by WriteLog, which reports its type name or a fixed loaded string
        /// when it is null.
        /// </summary>
        private object toolWindow;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteLog(string message)
        {
            // Tracing is off unless enableNcPaint is set, so every WriteLog call in the overrides
            // below costs nothing otherwise.
            if (!enableNcPaint)
            {
                return;
            }
            try
            {
                // Each tracked object is reported by its type name, and a null one by the same
                // loaded string, so a line always has all its fields.
                string text = ((dockPanel != null) ? ((string)GetTypeName(GetExceptionType(dockPanel))) : ((string)LoadString(180264)));
                string text2 = ((auxiliaryControl != null) ? ((string)GetTypeName(GetExceptionType(auxiliaryControl))) : ((string)LoadString(180264)));
                string text3 = ((toolWindow != null) ? ((string)GetTypeName(GetExceptionType(toolWindow))) : ((string)LoadString(180264)));
                string text4 = ((StatusItem != null) ? ((string)GetTypeName(GetExceptionType(StatusItem))) : ((string)LoadString(180264)));
                string text5 = ((activeContent3 != null) ? ((string)GetTypeName(GetExceptionType(GetInnerControl(activeContent3)))) : ((string)LoadString(180264)));
                string text6 = ((dockPanel != null && GetActiveContent(dockPanel) != null) ? ((string)GetTypeName(GetActiveContent(dockPanel).GetType())) : ((string)LoadString(180264)));
                // The line joins elapsed milliseconds from clock, the message, handle and focus
                // state and the type names in a fixed order. Any exception is swallowed by the
                // empty catch, so a trace failure cannot break the override that called it.
                AppendLogText(ReadLabelText(), ConcatAll(new string[] { GetElapsed(clock).TotalMilliseconds.ToString((string)LoadString(158038)), (string)LoadString(158202), message, (string)LoadString(187246), GetHandleState(this).ToString(), (string)LoadString(183658), GetFocusState(this).ToString(), (string)LoadString(201394), (string)GetTypeName(GetExceptionType(this)), (string)LoadString(201420), text2, (string)LoadString(201448), text3, (string)LoadString(201478), text4, (string)LoadString(201508), text5, (string)LoadString(201540), text, (string)LoadString(201566), text6, (string)NewLineText() }));
            }
            catch
            {
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnHandleCreated(EventArgs e)
        {
            WriteLog((string)LoadString(201592));
            // The fields are cleared before base.OnHandleCreated, so HandleCreated handlers
            // already see no drag, pending layout or drop.
            queueCounter++;
            isLayoutPending = false;
            hasPendingLayout = false;
            dragIndex = -1;
            dragHandle = IntPtr.Zero;
            isAttached = false;
            isDropPending = false;
            base.OnHandleCreated(e);
            HandleStateChange(-1);
            // The form's own handle is removed from handleSet after the base call has created it.
            handleSet.Remove(GetHandle(this));
            UpdateLayoutState();
            UpdateWindowRegion();
            // actionIndex is zeroed atomically before ScheduleStart, and OnHandleDestroyed zeroes
            // it the same way.
            Interlocked.Exchange(ref actionIndex, 0);
            ScheduleStart();
            WriteLog((string)LoadString(201648));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnHandleDestroyed(EventArgs e)
        {
            Interlocked.Exchange(ref actionIndex, 0);
            queueCounter++;
            isLayoutPending = false;
            hasPendingLayout = false;
            dragIndex = -1;
            dragHandle = IntPtr.Zero;
            isAttached = false;
            isDropPending = false;
            // Capture state is cleared and captureMode set back to 1 before the overlay and handle
            // are released and the base method runs.
            captureActive = false;
            captureOwner = null;
            captureMode = 1;
            DisposeOverlay();
            ResetHandle();
            base.OnHandleDestroyed(e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Only a size change calls HandleStateChange(-1); a move refreshes layout and region
            // alone.
            HandleStateChange(-1);
            UpdateLayout();
            UpdateWindowRegion();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            UpdateLayout();
            UpdateWindowRegion();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnShown(EventArgs e)
        {
            WriteLog((string)LoadString(201702));
            base.OnShown(e);
            WriteLog((string)LoadString(201740));
            if (AllowRedraw)
            {
                // If AllowRedraw is set and isPending is true, neither ReportErrorAndReset nor
                // EnsureVisible is queued.
                if (!isPending)
                {
                    BeginInvokeAction(this, new Action(ReportErrorAndReset));
                }
            }
            else
            {
                BeginInvokeAction(this, new Action(EnsureVisible));
            }
            BeginInvokeAction(this, new Action(ScheduleFlush));
            // In trace mode the start-up paths are opened and the run the options ask for ends the
            // program; it is posted so it runs on the shown window.
            if (traceEnabled)
            {
                BeginInvokeAction(this, new Action(RestoreContents));
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScheduleFlush()
        {
            // Exchange stores 1 and returns the old value, so a second call sees 1 and returns
            // without queuing.
            if (Interlocked.Exchange(ref isScheduled, 1) != 0)
            {
                return;
            }
            // The delegate is built once and kept in CachedCallbacks.WorkCallback, so later calls
            // reuse it.
            WaitCallback callback = CachedCallbacks.WorkCallback;
            if (callback == null)
            {
                callback = new WaitCallback(CachedCallbacks.Instance.TimeAndLog);
                CachedCallbacks.WorkCallback = callback;
            }
            QueueWorkItem(callback);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Painting is traced only while captureX is below 12. OnPaint increments captureX, so
            // after twelve OnPaint calls neither method logs again.
            if (captureX < 12)
            {
                WriteLog((string)ConcatPair(LoadString(201776), captureX.ToString()));
            }
            // With deferredLayout set, the base background fill is skipped.
            if (!deferredLayout)
            {
                base.OnPaintBackground(e);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPaint(PaintEventArgs e)
        {
            if (captureX < 12)
            {
                WriteLog((string)ConcatPair(LoadString(201814), captureX.ToString()));
            }
            captureX++;
            base.OnPaint(e);
        }
    }
}

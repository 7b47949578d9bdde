/*
 * Nested helper types of MainForm that hold captured state for deferred callbacks and for an
 * asynchronous image comparison. The caller fills each holder's public fields and then passes one
 * of its instance methods as a delegate or event handler. Each holder keeps its owning MainForm
 * for that later call. The holders cover a queued layout update that runs only while it is still
 * the newest one, a dialog whose opacity is set once it has been shown, a document activation with
 * optional trace output, and reporters that trace a reason before passing an exit code to the
 * launcher. The comparison state machine picks a viewer for two documents, and if none fits it
 * renders both bitmaps on thread-pool threads.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using App.Imaging;
using App.Layout;
using Hosting;
using ImageProcessing;
using ImageViewer2;
using Reading;
using Resources2;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        private sealed partial class DeferredUpdate
        {
            /// <summary>
            /// Applies a queued layout update only if it is still current. If queueVersion no
            /// longer matches Owner.queueCounter, a newer update has been queued, so this one
            /// returns without touching any state. For example, with a counter of 3 and a captured
            /// version of 2, nothing happens and the version-3 instance does the work. A current
            /// instance re-queues itself when the handle has changed or updates are suspended.
            /// Otherwise it clears hasPendingLayout and updates the window region and then the
            /// layout state.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RunStateMachine()
            {
                if (queueVersion != Owner.queueCounter)
                {
                    return;
                }
                // Only the current instance clears isLayoutPending. A stale instance returns
                // before this line, so it never resets a flag that a newer queued update still
                // relies on.
                Owner.isLayoutPending = false;
                // A disposed owner, or one without a handle, gets no update. Checking
                // IsHandleCreated first also keeps GetOwnerHandle from forcing a new handle to be
                // created.
                if (IsOwnerDisposed(Owner) || !IsOwnerHandleCreated(Owner))
                {
                    return;
                }
                // queuedHandle is the handle captured when the update was queued. If the window
                // was recreated since then, pending work is handed to QueueDeferredUpdate instead
                // of being applied to the new window here.
                if (HandlesDiffer(GetOwnerHandle(Owner), queuedHandle))
                {
                    if (Owner.hasPendingLayout)
                    {
                        Owner.QueueDeferredUpdate();
                    }
                    return;
                }
                if (!Owner.hasPendingLayout)
                {
                    return;
                }
                // While either suspend counter is positive, the update is queued again.
                // hasPendingLayout stays true, so the work is kept until both counters reach zero.
                if (Owner.deferCount > 0 || Owner.nestedSuspendCount > 0)
                {
                    Owner.QueueDeferredUpdate();
                    return;
                }
                // The flag is cleared before the two update calls. Any code that sets it again
                // during those calls is therefore not overwritten afterwards.
                Owner.hasPendingLayout = false;
                Owner.UpdateWindowRegion();
                Owner.UpdateLayoutState();
            }

            /// <summary>
            /// These static helpers cast the object argument to Control and read a single property.
            /// A non-Control argument throws InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsOwnerDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsOwnerHandleCreated(object e)
            {
                return ((Control)e).IsHandleCreated;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static IntPtr GetOwnerHandle(object e)
            {
                return ((Control)e).Handle;
            }

            /// <summary>
            /// Plain inequality of two native handle values.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool HandlesDiffer(IntPtr e, IntPtr h)
            {
                return e != h;
            }
        }

        /// <summary>
        /// State for fading a dialog in after it first appears. The caller must store in
        /// shownHandler the same delegate it subscribed to Shown, so that OnDialogShown can remove
        /// exactly that subscription. targetOpacity is the final Opacity value applied to the
        /// dialog.
        /// </summary>
        private sealed class DialogState
        {
            public Form dialog;

            public EventHandler shownHandler;

            public MainForm owner;

            public double targetOpacity;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void OnDialogShown(object e, EventArgs h)
            {
                // The handler unsubscribes itself first, so each subscription leads to at most one
                // fade.
                UnsubscribeShown(dialog, shownHandler);
                if (!IsDialogDisposed(dialog))
                {
                    // FadeDialog is posted through BeginInvoke to run after the current Shown
                    // handling has finished, not inside it. The post is skipped for a dialog that
                    // is already disposed.
                    BeginInvokeOnDialog(dialog, new MethodInvoker(FadeDialog));
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void FadeDialog()
            {
                // The dialog can be disposed between the post and this call, so the check is
                // repeated here.
                if (IsDialogDisposed(dialog))
                {
                    return;
                }
                if (IsDialogHandleCreated(dialog))
                {
                    // The native frame is refreshed only when a handle already exists, because
                    // reading Handle would otherwise create one.
                    owner.RefreshNativeFrame(GetDialogHandle(dialog));
                }
                // Refresh repaints synchronously, so the new opacity is applied to a dialog that
                // is already painted.
                RefreshDialog(dialog);
                SetDialogOpacity(dialog, targetOpacity);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void UnsubscribeShown(object e, object h)
            {
                ((Form)e).Shown -= (EventHandler)h;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsDialogDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }

            /// <summary>
            /// Returns the IAsyncResult from BeginInvoke as an object. OnDialogShown ignores it.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object BeginInvokeOnDialog(object e, object h)
            {
                return ((Control)e).BeginInvoke((System.Delegate)h);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsDialogHandleCreated(object e)
            {
                return ((Control)e).IsHandleCreated;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static IntPtr GetDialogHandle(object e)
            {
                return ((Control)e).Handle;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void RefreshDialog(object e)
            {
                ((Control)e).Refresh();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetDialogOpacity(object e, double h)
            {
                ((Form)e).Opacity = h;
            }
        }

        /// <summary>
        /// Activates a document and, when yuvOpenTrace is set, reports what the activation
        /// produced. The report includes the TryActivate result, the document's visibility, its
        /// client width and height, and its title.
        /// </summary>
        private sealed class DocumentInfoLogger
        {
            public MainForm owner;

            public ImageDockContent doc;

            public bool yuvOpenTrace;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void LogDocumentInfo()
            {
                // Activation is attempted before any checks, so TryActivate is called even when
                // doc is null or the trace flag is off. Its result is kept for the message.
                bool activated = owner.TryActivate(doc, true);
                // Tracing needs the flag plus a live document. Otherwise the method ends after the
                // activation attempt.
                if (!yuvOpenTrace || doc == null || IsDocumentDisposed(doc))
                {
                    return;
                }
                // Five resource strings alternate with five values to build one line, for example
                // a result of True, visible True, width 800, height 600, and then the title. The
                // line is passed to MainForm.ReportFailure. ClientSize is read twice, once for
                // each dimension.
                ShowMessage(ConcatStrings(new string[]
                {
                    (string)LookupString(273396), activated.ToString(), (string)LookupString(183658), IsVisible(doc).ToString(), (string)LookupString(183478), GetClientSize(doc).Width.ToString(), (string)LookupString(115682), GetClientSize(doc).Height.ToString(), (string)LookupString(181062), (string)GetCaptionText(doc)
                }));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsDocumentDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupString(int e)
            {
                return ResourceStrings.GetString(e);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsVisible(object e)
            {
                return ((Control)e).Visible;
            }

            /// <summary>
            /// Casts to Form, so the document must be a Form for this to succeed.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static Size GetClientSize(object e)
            {
                return ((Form)e).ClientSize;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetCaptionText(object e)
            {
                return ((ImageDockContent)e).GetTitle();
            }

            /// <summary>
            /// string.Concat treats null elements as empty, so a missing resource string or title
            /// does not throw here.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object e)
            {
                return string.Concat((string[])e);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ShowMessage(object e)
            {
                MainForm.ReportFailure(e);
            }
        }

        /// <summary>
        /// Applies the active document to the owner together with the generation captured when this
        /// tracker was created. The active document is read from dockPanel when the method runs,
        /// not when the tracker was made. A document that is not an ImageDockContent is passed as
        /// null.
        /// </summary>
        private sealed class ActiveDocumentTracker
        {
            public MainForm owner;

            public int generation;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyActiveDocument()
            {
                owner.UpdateDocumentVisibility(generation, GetActiveDocument(owner.dockPanel) as ImageDockContent);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetActiveDocument(object e)
            {
                return ((WeifenLuo.WinFormsUI.Docking.DockPanel)e).ActiveDocument;
            }
        }

        /// <summary>
        /// Writes the resource prefix followed by reason to the owner's trace, then calls
        /// Launcher.Program.ForwardOrExit with 0.
        /// </summary>
        private sealed class ErrorReporter
        {
            public MainForm owner;

            public string reason;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ShowErrorAndExit()
            {
                // The trace line is written before ForwardOrExit, so the reason is recorded before
                // control passes to the launcher.
                owner.TraceLine((string)ConcatStrings(LookupString(214590), reason));
                ExitApplication(0);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupString(int e)
            {
                return ResourceStrings.GetString(e);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object e, object h)
            {
                return string.Concat((string)e, (string)h);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ExitApplication(int e)
            {
                Launcher.Program.ForwardOrExit(e);
            }
        }

        /// <summary>
        /// Turns a WinForms timer into a one-shot callback that asks the owner to close. It shares
        /// an ErrorReporter instance to reach both the owner and the reason text.
        /// </summary>
        private sealed class ExitTimerHandler
        {
            public System.Windows.Forms.Timer exitTimer;

            public MainForm.ErrorReporter errorReporter;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void OnExitTimerTick(object e, EventArgs h)
            {
                // The timer is stopped and disposed on its first tick, so the close request is
                // made only once.
                StopTimer(exitTimer);
                DisposeObject(exitTimer);
                // The reason is followed by a resource suffix, and the delay argument passed is 0.
                errorReporter.owner.RequestCloseAfter((string)ConcatStrings(errorReporter.reason, LookupString(273500)), 0);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void StopTimer(object e)
            {
                ((System.Windows.Forms.Timer)e).Stop();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void DisposeObject(object e)
            {
                ((System.ComponentModel.Component)e).Dispose();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupString(int e)
            {
                return ResourceStrings.GetString(e);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object e, object h)
            {
                return string.Concat((string)e, (string)h);
            }
        }

        /// <summary>
        /// Same trace-then-exit sequence as ErrorReporter, except that the caller supplies the exit
        /// code instead of using 0.
        /// </summary>
        private sealed class ExitReporter
        {
            public MainForm owner;

            public string reason;

            public int exitCode;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ShowExitMessage()
            {
                owner.TraceLine((string)ConcatStrings(LookupString(214590), reason));
                ExitApplication(exitCode);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupString(int e)
            {
                return ResourceStrings.GetString(e);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object e, object h)
            {
                return string.Concat((string)e, (string)h);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ExitApplication(int e)
            {
                Launcher.Program.ForwardOrExit(e);
            }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private partial struct ImageCompareStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Holds 0 while suspended at the render await and -2 once finished. Any other value
            /// makes MoveNext start from the beginning.
            /// </summary>
            public int state;

            /// <summary>
            /// Void async builder. SetResult and SetException on it end the operation.
            /// </summary>
            public System.Runtime.CompilerServices.AsyncVoidMethodBuilder builder;

            public MainForm owner;

            public ImageDockContent leftDoc;

            public ImageDockContent rightDoc;

            /// <summary>
            /// Holds the two rendered bitmaps until they are handed over. Its OnFormClosed method
            /// is attached to the comparison viewer's FormClosed event.
            /// </summary>
            private MainForm.ImageHolder imageHolder;

            /// <summary>
            /// Carries the owner and both documents. Its RenderLeft and RenderRight methods run on
            /// thread-pool threads.
            /// </summary>
            private MainForm.ComparePair comparePair;

            /// <summary>
            /// Keeps the WhenAll awaiter across the suspension so it can be read again on
            /// resumption.
            /// </summary>
            private System.Runtime.CompilerServices.TaskAwaiter<Bitmap[]> awaiter;

            /// <summary>
            /// Lets the builder keep the boxed copy of this struct, so later MoveNext calls act on
            /// that copy.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }

            /// <summary>
            /// On a fresh start this does all the synchronous viewer selection. Each branch that
            /// shows a viewer or an error completes the machine right away. Only the render
            /// fallback can suspend. When resumed with state 0, the method skips straight to
            /// reading the render results.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int currentState = state;
                MainForm mainForm = owner;
                try
                {
                    if (currentState != 0)
                    {
                        comparePair = new MainForm.ComparePair();
                        comparePair.Owner = mainForm;
                        comparePair.leftDoc = leftDoc;
                        comparePair.rightDoc = rightDoc;
                        // A missing document ends the comparison silently. Comparing a document
                        // with itself shows a translated message instead.
                        if (comparePair.leftDoc == null || comparePair.rightDoc == null)
                        {
                            SetCompleted();
                            return;
                        }
                        if (comparePair.leftDoc == comparePair.rightDoc)
                        {
                            ShowMessageBox(Translate(LookupString(273520)));
                            SetCompleted();
                            return;
                        }
                        // The owner's current contents are disposed before any viewer is chosen,
                        // including on paths that later fail.
                        mainForm.DisposeContents();
                        // When both documents have Metrics, their settings are copied into the
                        // owner's device-state fields and a full-screen viewer is built from them.
                        if (HasMetrics(comparePair.leftDoc) && HasMetrics(comparePair.rightDoc))
                        {
                            // Each field is reset to default first, because CopySettings fills it
                            // by reference.
                            mainForm.leftDocument = default(AnimatedImagePanel.DeviceState);
                            mainForm.GetDockTheme().CopySettings(comparePair.leftDoc.Metrics, ref mainForm.leftDocument);
                            mainForm.rightDocument = default(AnimatedImagePanel.DeviceState);
                            mainForm.GetDockTheme().CopySettings(comparePair.rightDoc.Metrics, ref mainForm.rightDocument);
                            ImageViewerForm fullScreenViewer;
                            try
                            {
                                fullScreenViewer = new ImageViewerForm(mainForm.leftDocument, mainForm.rightDocument, mainForm, (ImageAdjustments)FindPane(comparePair.leftDoc), (ImageAdjustments)FindPane(comparePair.rightDoc), (FrameLayout)GetFrameLayout(comparePair.leftDoc), (FrameLayout)GetFrameLayout(comparePair.rightDoc), comparePair.leftDoc, comparePair.rightDoc);
                            }
                            catch (Exception ex)
                            {
                                // A constructor failure is shown with the exception message. The
                                // device states are plain structs, so nothing needs releasing.
                                ShowMessageBox(FormatText(Translate(LookupString(273594)), GetExceptionMessage(ex)));
                                SetCompleted();
                                return;
                            }
                            // The viewer is made borderless and sized to the bounds of the screen
                            // that holds the main form. It is then maximized, focused, shown, and
                            // made topmost, in that order.
                            SetBorderStyle(fullScreenViewer, FormBorderStyle.None);
                            SetStartPosition(fullScreenViewer, FormStartPosition.CenterScreen);
                            Screen screen = (Screen)ScreenFromControl(mainForm);
                            SetDesktopBounds(fullScreenViewer, GetScreenBounds(screen));
                            SetFormWindowState(fullScreenViewer, FormWindowState.Maximized);
                            FocusControl(fullScreenViewer);
                            ShowControl(fullScreenViewer);
                            SetTopMost(fullScreenViewer, true);
                            SetCompleted();
                            return;
                        }
                        imageHolder = new MainForm.ImageHolder();
                        // This path is taken only when neither document passes IsRawDocument or
                        // IsFrameDocument and both pass HasStampSource. The viewer is then built from
                        // per-document state rather than from frame sources or rendered bitmaps.
                        if (!IsRawDocument(comparePair.leftDoc) && !IsRawDocument(comparePair.rightDoc) && !IsFrameDocument(comparePair.leftDoc) && !IsFrameDocument(comparePair.rightDoc) && HasStampSource(comparePair.leftDoc) && HasStampSource(comparePair.rightDoc))
                        {
                            // The drag state is converted to int and then to uint for the viewer's
                            // constructor.
                            App.Imaging.ImageViewer4 stateViewer = new App.Imaging.ImageViewer4(GetCacheStamp(comparePair.leftDoc), GetDocumentPreferredSize(comparePair.leftDoc), GetDocumentStamp(comparePair.leftDoc), (uint)(int)GetDocumentDragState(comparePair.leftDoc), IsDocumentDragging(comparePair.leftDoc), IsDocumentResizing(comparePair.leftDoc), GetCacheStamp(comparePair.rightDoc), GetDocumentPreferredSize(comparePair.rightDoc), GetDocumentStamp(comparePair.rightDoc), (uint)(int)GetDocumentDragState(comparePair.rightDoc), IsDocumentDragging(comparePair.rightDoc), IsDocumentResizing(comparePair.rightDoc), (string)GetText(comparePair.leftDoc), (string)GetText(comparePair.rightDoc));
                            mainForm.ConfigureContentWindow(stateViewer);
                            SetCompleted();
                            return;
                        }
                        IFrameSource leftSource = null;
                        IFrameSource rightSource = null;
                        string leftName;
                        string rightName;
                        // The && stops early. If the left lookup fails, the right lookup is never
                        // made and rightSource stays null, while leftSource may already be set.
                        bool hasSources = mainForm.TryGetContentInfo(comparePair.leftDoc, out leftSource, out leftName) && mainForm.TryGetContentInfo(comparePair.rightDoc, out rightSource, out rightName);
                        // Path equality is checked only when both sources were obtained.
                        bool sourcesMatch = hasSources && HaveSameFilePath(comparePair.leftDoc, comparePair.rightDoc, leftSource, rightSource);
                        if (hasSources)
                        {
                            // A source-based viewer is used when the paths match, when either
                            // source has several frames, or when either document is raw or
                            // frame-based. For example, two single-frame plain files with
                            // different paths fall through to the render path.
                            if (sourcesMatch || HasMultipleSourceFrames(leftSource) || HasMultipleSourceFrames(rightSource) || IsRawDocument(comparePair.leftDoc) || IsRawDocument(comparePair.rightDoc) || IsFrameDocument(comparePair.leftDoc) || IsFrameDocument(comparePair.rightDoc))
                            {
                                ImageViewerForm sourceViewer;
                                try
                                {
                                    sourceViewer = new ImageViewerForm(leftSource, rightSource, mainForm, (ImageAdjustments)FindPane(comparePair.leftDoc), (ImageAdjustments)FindPane(comparePair.rightDoc), (FrameLayout)GetFrameLayout(comparePair.leftDoc), (FrameLayout)GetFrameLayout(comparePair.rightDoc), comparePair.leftDoc, comparePair.rightDoc);
                                    // The locals are cleared once the viewer has the sources, so
                                    // the catch disposes them only when construction fails.
                                    leftSource = null;
                                    rightSource = null;
                                }
                                catch (Exception ex)
                                {
                                    if (leftSource != null)
                                    {
                                        DisposeObject(leftSource);
                                    }
                                    if (rightSource != null)
                                    {
                                        DisposeObject(rightSource);
                                    }
                                    ShowMessageBox(FormatText(Translate(LookupString(273660)), GetExceptionMessage(ex)));
                                    SetCompleted();
                                    return;
                                }
                                mainForm.ConfigureFloatingWindow(sourceViewer);
                                SetCompleted();
                                return;
                            }
                        }
                        // Sources that were obtained but not given to a viewer are disposed before
                        // the render fallback. This covers a failed right lookup or a false
                        // condition above.
                        if (leftSource != null)
                        {
                            DisposeObject(leftSource);
                        }
                        if (rightSource != null)
                        {
                            DisposeObject(rightSource);
                        }
                        // The holder starts empty, so the error paths below dispose only bitmaps
                        // that were actually produced.
                        imageHolder.leftImage = null;
                        imageHolder.rightImage = null;
                    }
                    try
                    {
                        System.Runtime.CompilerServices.TaskAwaiter<Bitmap[]> renderAwaiter;
                        if (currentState != 0)
                        {
                            // Both renders run at the same time. WhenAll returns their results in
                            // array order, left then right.
                            Task<Bitmap> leftTask = Task.Run<Bitmap>(new Func<Bitmap>(comparePair.RenderLeft));
                            Task<Bitmap> rightTask = Task.Run<Bitmap>(new Func<Bitmap>(comparePair.RenderRight));
                            renderAwaiter = Task.WhenAll<Bitmap>(new Task<Bitmap>[] { leftTask, rightTask }).GetAwaiter();
                            // If both renders have already finished, execution continues without
                            // suspending.
                            if (!renderAwaiter.IsCompleted)
                            {
                                currentState = 0;
                                state = 0;
                                awaiter = renderAwaiter;
                                // State 0 sends the resumed MoveNext into the else branch. The
                                // builder calls MoveNext again once both tasks complete.
                                builder.AwaitUnsafeOnCompleted(ref renderAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            // On resumption, the stored awaiter is taken back, the field is
                            // cleared, and state goes to -1 while the method runs.
                            renderAwaiter = awaiter;
                            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<Bitmap[]>);
                            currentState = -1;
                            state = -1;
                        }
                        // GetResult rethrows a render exception, which is caught below and shown
                        // with its message.
                        Bitmap[] images = renderAwaiter.GetResult();
                        imageHolder.leftImage = images[0];
                        imageHolder.rightImage = images[1];
                    }
                    catch (Exception ex)
                    {
                        // Disposes whatever bitmaps the holder already has before the message is
                        // shown.
                        Bitmap failedLeft = imageHolder.leftImage;
                        if (failedLeft != null)
                        {
                            DisposeImage(failedLeft);
                        }
                        Bitmap failedRight = imageHolder.rightImage;
                        if (failedRight != null)
                        {
                            DisposeImage(failedRight);
                        }
                        ShowMessageBox(FormatText(Translate(LookupString(273720)), GetExceptionMessage(ex)));
                        SetCompleted();
                        return;
                    }
                    // A render can return null. For example, if the left bitmap is valid and the
                    // right is null, the left one is disposed and a translated message is shown.
                    if (imageHolder.leftImage == null || imageHolder.rightImage == null)
                    {
                        Bitmap partialLeft = imageHolder.leftImage;
                        if (partialLeft != null)
                        {
                            DisposeImage(partialLeft);
                        }
                        Bitmap partialRight = imageHolder.rightImage;
                        if (partialRight != null)
                        {
                            DisposeImage(partialRight);
                        }
                        ShowMessageBox(Translate(LookupString(273790)));
                        SetCompleted();
                        return;
                    }
                    App.Imaging.ImageViewer4 compareViewer;
                    try
                    {
                        // If the viewer cannot be built, both bitmaps are disposed here. The
                        // exception is then rethrown to the outer catch, which passes it to
                        // SetException.
                        compareViewer = new App.Imaging.ImageViewer4(imageHolder.leftImage, imageHolder.rightImage, (string)GetText(comparePair.leftDoc), (string)GetText(comparePair.rightDoc));
                    }
                    catch
                    {
                        DisposeImage(imageHolder.leftImage);
                        DisposeImage(imageHolder.rightImage);
                        throw;
                    }
                    // The close handler is attached before the window is configured, so the
                    // holder's OnFormClosed runs whenever the viewer closes.
                    AddFormClosed(compareViewer, new FormClosedEventHandler(imageHolder.OnFormClosed));
                    mainForm.ConfigureContentWindow(compareViewer);
                    // The field is cleared once the holder is reachable through the viewer's
                    // FormClosed handler.
                    imageHolder = null;
                }
                catch (Exception ex)
                {
                    // Any exception that escapes the body ends the machine and is passed to the
                    // builder, as void async methods do.
                    state = -2;
                    comparePair = null;
                    builder.SetException(ex);
                    return;
                }
                SetCompleted();
            }

            /// <summary>
            /// Shared end point for every normal return. It marks the machine finished, drops the
            /// reference to comparePair, and completes the builder.
            /// </summary>
            private void SetCompleted()
            {
                state = -2;
                comparePair = null;
                builder.SetResult();
            }
        }
    }
}

/*
 * Holds three small deferred-work classes and a set of static casting helpers for them. Each class
 * gets its fields set by the caller and then runs one instance method that reads and updates the
 * owning canvas or dock content. PreviewState.ApplyPreview either hands a rendered bitmap to its
 * canvas or disposes it. DeferredUpdate.RefreshStatus clears a layout flag, refreshes the active
 * element's selection and can log how long that took. HoverState.ApplyLayout clears a drag flag
 * and applies the pending drop point unless the host context's checks stop it. Each constructor
 * calls Bootstrapper.agzk before its partial creation hook.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Diagnostics;
using App.Docking3;
using App.Docking4;
using Diagnostics2;
using Resources2;
using Rendering2;

namespace ImageViewer3
{
    public partial class PreviewDockContent : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private sealed partial class ImageCanvas : Control
        {
            internal sealed partial class PreviewHelpers
            {
                /// <summary>
                /// Returns false whatever happens; the NoInlining attribute keeps it a real call
                /// rather than a folded constant.
                /// </summary>
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool ReturnFalse()
                {
                    return false;
                }
                /// <summary>
                /// Like the other helpers here, this takes object and casts, so an argument of any
                /// other type throws InvalidCastException. Its body matches
                /// PreviewState.IsReadyToRender.
                /// </summary>
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool CanRender(object e)
                {
                    return ((ImageDockContent)e).HasStampSource();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static void DisposeImage(object e)
                {
                    ((Image)e).Dispose();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static object GetSourceValue(object e)
                {
                    return ((ImageDockContent)e).Source3;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool IsRenderableAvailable(object e)
                {
                    return ((AnimationPlayer)e).IsRunning();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool HasContent(object e)
                {
                    return ((ImageDockContent)e).HasMultipleLayers();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool IsPending(object e)
                {
                    return ((ImageDockContent)e).IsActive2();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static void InvalidateControl(object e)
                {
                    ((Control)e).Invalidate();
                }
            }
            internal sealed partial class PreviewState
            {
                /// <summary>
                /// The request this preview was rendered for. ApplyPreview compares its Source,
                /// Size and Retries with the host's current state.
                /// </summary>
                public ImageCanvas.PreviewRequest request;
                /// <summary>
                /// Ends up in exactly one place: ApplyPreview either stores it as Host.pendingImage
                /// or disposes it.
                /// </summary>
                public Bitmap preview;
                /// <summary>
                /// Read with no null check in ApplyPreview, so it must be set before that method
                /// runs.
                /// </summary>
                public ImageCanvas Host;
                /// <summary>Instance hook; nothing implements it.</summary>
                static partial void OnPreviewStateCreated(PreviewState instance);
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                public PreviewState()
                {
                    // Runtime setup runs before OnPreviewStateCreated, so that hook sees an initialised runtime.
                    InitializeRuntime();
                    OnPreviewStateCreated(this);
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal void ApplyPreview()
                {
                    // The preview is accepted only if all of these hold. The request's source is
                    // still the host's active content and is non-null. It has no stamp source, has
                    // multiple layers and reports IsActive2. Its Retries still equals
                    // Host.activeCount. Because && short-circuits, the casting helpers never see a
                    // null source. For example, Retries 3 against an activeCount that has moved on
                    // to 4 marks the preview as stale.
                    if (Host.activeContent == request.Source
                        && request.Source != null
                        && !IsReadyToRender(request.Source)
                        && HasPreviewContent(request.Source)
                        && IsPendingUpdate(request.Source)
                        && request.Retries == Host.activeCount)
                    {
                        // The clear runs first, so in this path the two assignments below are the
                        // last writes to pendingImage and cachedSize2.
                        Host.ClearCachedState();
                        Host.pendingImage = preview;
                        Host.cachedSize2 = request.Size;
                        // Queues a repaint so the canvas picks up the new image. The return then
                        // skips the dispose, because the host now owns the bitmap.
                        InvalidateHost(Host);
                        return;
                    }
                    // Any failed check leaves the bitmap unclaimed, so it is released here. The
                    // preview field still points at the disposed image afterwards.
                    DisposePreviewImage(preview);
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static void InitializeRuntime()
                {
                    // Makes the same bootstrap call as InitializeRuntime in DeferredUpdate and
                    // HoverState.
                    Bootstrapper.agzk();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool IsReadyToRender(object e)
                {
                    // Matches PreviewHelpers.CanRender, and ApplyPreview needs it to return false
                    // before it accepts a preview.
                    return ((ImageDockContent)e).HasStampSource();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool HasPreviewContent(object e)
                {
                    return ((ImageDockContent)e).HasMultipleLayers();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static bool IsPendingUpdate(object e)
                {
                    return ((ImageDockContent)e).IsActive2();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static void DisposePreviewImage(object e)
                {
                    ((Image)e).Dispose();
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                internal static void InvalidateHost(object e)
                {
                    ((Control)e).Invalidate();
                }
            }
        }
        private sealed partial class DeferredUpdate
        {
            /// <summary>
            /// When true, RefreshStatus takes a start timestamp and writes the elapsed time to the
            /// log.
            /// </summary>
            public bool trace;
            /// <summary>
            /// Dereferenced with no null check on the first line of RefreshStatus.
            /// </summary>
            public PreviewDockContent Owner;
            /// <summary>Instance hook; nothing implements it.</summary>
            static partial void OnDeferredUpdateCreated(DeferredUpdate instance);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public DeferredUpdate()
            {
                // Runtime setup runs before OnDeferredUpdateCreated, so that hook sees an initialised runtime.
                InitializeRuntime();
                OnDeferredUpdateCreated(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RefreshStatus()
            {
                // Holds 0 when not tracing. It is read again only inside the trace branch, so 0
                // never reaches ConvertTicks.
                long start = trace ? GetTimestamp() : 0L;
                // Cleared before the visibility checks, so the flag resets even when the control
                // is disposed or hidden.
                Owner.isLayoutSuspended = false;
                // The disposed check comes before Visible is read. The element is touched only if
                // it exists and the owner control is live and shown.
                if (Owner.activeElement != null && !IsControlDisposed(Owner) && IsControlVisible(Owner))
                {
                    // ClearPreview casts the element to ImageCanvas and calls its
                    // InvalidateSelection.
                    ClearPreview(Owner.activeElement);
                }
                if (trace)
                {
                    // Fetches format string 270732 through ResourceStrings.agwv. It then turns the
                    // ticks since start into milliseconds, formats them, inserts them as the
                    // single format argument and writes the result to the log.
                    ReportMessage(FormatMessage(GetResourceString(270732), WrapDouble(ConvertTicks(start))));
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeRuntime()
            {
                Bootstrapper.agzk();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static long GetTimestamp()
            {
                // Pairs with ConvertTicks: this value is what LogWriter.ElapsedMillisecondsSince
                // takes later.
                return LogWriter.StartStopwatchTicks();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object e)
            {
                return ((Control)e).IsDisposed;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsControlVisible(object e)
            {
                return ((Control)e).Visible;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ClearPreview(object e)
            {
                ((PreviewDockContent.ImageCanvas)e).InvalidateSelection();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int e)
            {
                return ResourceStrings.agwv(e);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static double ConvertTicks(long e)
            {
                return LogWriter.ElapsedMillisecondsSince(e);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object WrapDouble(double e)
            {
                return LogWriter.FormatMilliseconds(e);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object FormatMessage(object e, object h)
            {
                // Casts e to string, so a non-string format object throws InvalidCastException; h
                // is the only format argument.
                return string.Format((string)e, h);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ReportMessage(object e)
            {
                LogWriter.WriteLogEntry(e);
            }
        }
        private sealed partial class HoverState
        {
            /// <summary>
            /// Read with no null check in ApplyLayout, so it must be set before that runs.
            /// </summary>
            public PreviewDockContent Owner;
            /// <summary>
            /// When true, the early return for HasHiddenExtent writes a log entry; the other paths
            /// log nothing.
            /// </summary>
            public bool trace;
            /// <summary>Instance hook; nothing implements it.</summary>
            static partial void OnHoverStateCreated(HoverState instance);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public HoverState()
            {
                // Runtime setup runs before OnHoverStateCreated, so that hook sees an initialised runtime.
                InitializeRuntime();
                OnHoverStateCreated(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ApplyLayout()
            {
                // Cleared on every call, before either early return, so dragging ends even when
                // the hover point is left unchanged.
                Owner.isDragging = false;
                // If the host context reports IsActivating, the method stops here without applying
                // the drop point or logging.
                if (Owner.hostContext != null && IsSettled(Owner.hostContext))
                {
                    return;
                }
                // Reached only when the context is absent or not activating. HasHiddenExtent also
                // blocks the drop point, and only this return can log.
                if (Owner.hostContext != null && HasPendingWork(Owner.hostContext))
                {
                    if (trace)
                    {
                        ReportLayoutMessage(GetLayoutResourceString(270796));
                    }
                    return;
                }
                // Runs when hostContext is null or both checks are false. For example, a null
                // context skips both ifs and always applies pendingDropPoint.
                Owner.SetHoverPoint(Owner.pendingDropPoint);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeRuntime()
            {
                Bootstrapper.agzk();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsSettled(object e)
            {
                // The host context must be a MainForm; any other type throws InvalidCastException
                // here and in HasPendingWork.
                return ((MainForm)e).IsActivating();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool HasPendingWork(object e)
            {
                return ((MainForm)e).HasHiddenExtent();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetLayoutResourceString(int e)
            {
                return ResourceStrings.agwv(e);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ReportLayoutMessage(object e)
            {
                LogWriter.WriteLogEntry(e);
            }
        }
    }
}

/*
 * Hosts collapsible sections inside a scroll host and manages their lifecycle and batched redraws,
 * and applies a parameter profile to the current document. Hiding the control or destroying its
 * handle calls Teardown, which sets isSuspended, stops timers and clears cached items; showing it
 * again calls RefreshState, which lays out again only if that flag was set. TryEndUpdate and
 * EndUpdate form a nested pair counted by ResizeIndex: the outermost pair stops redraw and layout
 * on both this control and the scroll host, then restores them. TryApply takes a profile through
 * snapshot creation, an optional Reload check, a state copy and validation, and copies the Target
 * state back if a step fails after the copy.
 */
namespace App.Editing;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Animation;
using App.Docking3;
using App.Docking4;
using App.Sidebar;
using Common2;
using bd;
using Contracts;
using Globalization2;
using hp;
using hu;
using ImageFilters2;
using Loading;
using PixelScope;
using ProfileFiltering;
using ProfileMapping;
using Rendering5;
using Resources2;
using StateSnapshots;

#pragma warning disable 1591

public partial class EditorPanel : System.Windows.Forms.UserControl, ILayoutHost
{
    /// <summary>
    /// Win32 message id; a wParam of 0 stops a window from repainting and a wParam of 1 lets it
    /// repaint again.
    /// </summary>
    private const int WM_SETREDRAW = 0xb;

    /// <summary>
    /// Showing again after Teardown makes RefreshState see the suspend flag and run a full relayout
    /// and repaint.
    /// </summary>
    protected override void OnVisibleChanged(System.EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (!Visible)
        {
            Teardown();
            return;
        }

        RefreshState();
        RefreshScroll();
    }

    protected override void OnSizeChanged(System.EventArgs e)
    {
        base.OnSizeChanged(e);
        LayoutSections();
    }

    /// <summary>
    /// Teardown runs before the base handler, so timers stop and cached items clear before
    /// HandleDestroyed subscribers run.
    /// </summary>
    protected override void OnHandleDestroyed(System.EventArgs e)
    {
        Teardown();
        base.OnHandleDestroyed(e);
    }

    /// <summary>
    /// ReleaseTimer skips null fields, so timers that were never created need no check here; each
    /// handler is detached before its timer is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseSelection();
            ReleaseTimer(SplitterControl, OnScrollTick);
            ReleaseTimer(RefreshTimer, OnRefreshTimerTick);
            ReleaseTimer(ItemBx, UpdateState);
            ReleaseTimer(ItemBv, OnTick);
            ReleaseTimer(ItemBw, OnBitrateChanged);
            ReleaseTimer(ItemBy, OnRefreshRequested);
            ReleaseTimer(AutoRefreshTimer, OnChildChanged);
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Sets isSuspended so the next RefreshState does a full relayout. It stops the splitter and
    /// refresh timers, which ReleaseResources leaves alone.
    /// </summary>
    public void Teardown()
    {
        isSuspended = true;
        IsHighlighted = false;
        AnimationSpeed = 0d;
        StopIfPresent(SplitterControl);
        StopIfPresent(RefreshTimer);
        ReleaseResources();
    }

    /// <summary>
    /// TryApply also calls this before loading a document, so SplitterControl and RefreshTimer keep
    /// running in that path.
    /// </summary>
    private void ReleaseResources()
    {
        ReleaseSelection();
        StopIfPresent(ItemBt);
        StopIfPresent(ItemBu);
        StopIfPresent(ItemBx);
        IsPinned = false;
        StopIfPresent(ItemBv);
        StopIfPresent(ItemBw);
        StopIfPresent(ItemBy);
        StopIfPresent(AutoRefreshTimer);
        ItemCd = null;
        ItemCe = null;
        ItemCb = null;
        IsLoaded = false;
        if (SummaryText != null)
        {
            SetLabelText(SummaryText, null);
        }

        IsVisibleFlag = false;
    }

    /// <summary>
    /// The suspend flag is cleared on every call, even on the early return. Example: after
    /// Teardown, the first visible call lays out and invalidates; a second call finds the flag
    /// false and returns at once.
    /// </summary>
    public void RefreshState()
    {
        bool wasSuspended = isSuspended;
        isSuspended = false;
        if (!wasSuspended || IsDisposed || !Visible)
        {
            return;
        }

        LayoutSections();
        Invalidate(true);

        Control host = (Control)scrollHost;
        if (host != null && !host.IsDisposed)
        {
            host.Invalidate(true);
        }
    }

    /// <summary>
    /// Increments the nesting counter, and only the call that moves ResizeIndex from 0 to 1 freezes
    /// painting and layout. It returns the earlier isSuspended value for the matching EndUpdate.
    /// Example: two nested calls starting unsuspended return false and then true.
    /// </summary>
    private bool TryEndUpdate()
    {
        bool wasSuspended = isSuspended;
        ResizeIndex++;
        if (ResizeIndex != 1)
        {
            return wasSuspended;
        }

        // Keeps RefreshState from relaying out while a batch is open.
        isSuspended = true;
        StopIfPresent(RefreshTimer);

        if (IsHandleCreated)
        {
            SendMessage(Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        Control host = (Control)scrollHost;
        if (host != null && host.IsHandleCreated)
        {
            SendMessage(host.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        // Layout is suspended on this control, then on the host, and EndUpdate resumes the host
        // first.
        SuspendLayout();
        if (host != null)
        {
            host.SuspendLayout();
        }

        return wasSuspended;
    }

    /// <summary>
    /// A call with no open batch only restores the flag. Inner calls decrement the counter and
    /// restore the flag, and only the call that brings the counter to 0 lays out and repaints.
    /// </summary>
    private void EndUpdate(bool previousSuspended, int? scrollPosition)
    {
        if (ResizeIndex <= 0)
        {
            isSuspended = previousSuspended;
            return;
        }

        ResizeIndex--;
        if (ResizeIndex > 0)
        {
            isSuspended = previousSuspended;
            return;
        }

        Control host = (Control)scrollHost;
        // The finally block resumes layout and re-enables redraw even if LayoutSections or
        // RefreshLayout throws; without it both controls would stay frozen and never repaint.
        try
        {
            StopIfPresent(RefreshTimer);
            if (host != null && !host.IsDisposed)
            {
                LayoutSections();
                ((DataBindingSource)scrollHost).RefreshLayout();
            }
        }
        finally
        {
            if (host != null && !host.IsDisposed)
            {
                host.ResumeLayout(true);
            }

            ResumeLayout(true);
            PerformLayout();

            if (host != null && !host.IsDisposed)
            {
                host.PerformLayout();
                // The scroll offset is set after the host has performed layout, and RefreshLayout
                // runs once more after it.
                if (scrollPosition.HasValue)
                {
                    ((DataBindingSource)scrollHost).SetScrollY(scrollPosition.Value);
                }

                ((DataBindingSource)scrollHost).RefreshLayout();
            }

            // The flag is restored before redraw is turned back on.
            isSuspended = previousSuspended;

            if (host != null && host.IsHandleCreated)
            {
                SendMessage(host.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            }

            if (IsHandleCreated)
            {
                SendMessage(Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            }
        }

        // This step is skipped when the batch began inside an already suspended state. Example:
        // after Teardown, EndUpdate(true, 120) keeps the flag true and does not scroll or
        // invalidate, leaving that work to RefreshState.
        if (!previousSuspended && !IsDisposed && Visible)
        {
            if (scrollPosition.HasValue)
            {
                RequestScroll(scrollPosition.Value);
            }

            Invalidate(true);
            if (host != null && !host.IsDisposed)
            {
                host.Invalidate(true);
            }
        }
    }

    /// <summary>
    /// Defaults give an expanded, collapsible section with a header. Resize and collapse events are
    /// wired to OnPanelResize and OnSelectionChanged. Each call adds the section to the scroll host
    /// and lays out immediately.
    /// </summary>
    public CollapsibleSectionView AddItem(string title, bool collapsed = false, bool collapsible = true, bool showHeader = true)
    {
        CollapsibleSectionView section = new CollapsibleSectionView(title, showHeader);
        SetSectionAutoSize(section, false);
        SetSectionCollapsible(section, collapsible);
        SetSectionCollapsed(section, collapsed);
        SetWidth2(section, GetDefaultSectionWidth());
        SetNodeTitle(section, CastValue(GetResource(128762)));
        AddResizeHandler(section, new EventHandler(OnPanelResize));
        AddNodeCollapsedHandler(section, new EventHandler(OnSelectionChanged));
        AssignContextMenu(section, ContextMenu);
        ((Control)scrollHost).Controls.Add(section);
        LayoutSections();
        return section;
    }

    public void Attach(MainForm host)
    {
        AttachHost(host);
    }

    /// <summary>
    /// Uses ImportMode.Apply, so TryApply skips the TryResolve check, which runs only in Reload
    /// mode.
    /// </summary>
    internal bool TryLoad(PixelScopeParameterProfile profile, IEnumerable<string> paths, out string error)
    {
        return TryApply(profile, paths, ImportMode.Apply, out error);
    }

    internal bool TryApply(PixelScopeParameterProfile profile, IEnumerable<string> paths, ImportMode mode, out string error)
    {
        error = null;
        ImageDockContent document = (ImageDockContent)currentItem;
        // With no live current document, a localized message is chosen between two resource
        // strings and nothing is changed.
        if ((object)document == null || document.IsDisposed)
        {
            error = CultureHelper.SelectByLocale(ResourceStrings.GetString(134792), ResourceStrings.GetString(134852));
            return false;
        }

        ReleaseResources();
        LoadDocument(document);

        ProfileFilter filter;
        if (!ProfileConverter.TryCreateSnapshot(document, profile, paths, mode, out filter, out error))
        {
            return false;
        }

        // When the filter holds the name from resource 128234, the options are updated in place
        // through ref and checked. A failed check returns before the document is touched.
        if (filter.ContainsName(ResourceStrings.GetString(128234)))
        {
            UpdateRecordFlags(ref ((ProfileSnapshot)filter.Label).Options);
            string formatError;
            if (!TryFormatError(((ProfileSnapshot)filter.Label).Options, out formatError))
            {
                error = formatError;
                return false;
            }
        }

        // In Reload mode only, a trial frame build must succeed before any state is copied.
        if (mode == ImportMode.Reload && !TryResolve(document, filter, out error))
        {
            return false;
        }

        // Records whether the Label state has reached the document, so the catch block knows
        // whether it must copy the Target state back.
        bool applied = false;
        document.SuspendUpdates();
        try
        {
            ProfileConverter.CopyStateToTarget(document, filter.Label);
            applied = true;

            if (filter.ContainsName(ResourceStrings.GetString(128234)))
            {
                // Mode 0 pins the document and any other mode activates it, so exactly one of the
                // two is true.
                document.IsActive(document.Metrics.Mode != 0);
                document.IsPinned(document.Metrics.Mode == 0);
                StoreRecord(document.Metrics);
            }

            // A validation failure is thrown so the catch block performs the rollback; error is
            // already set, so the exception message does not replace it.
            if (!TryValidate(document, filter, out error))
            {
                throw new InvalidOperationException(error);
            }

            if (ItemBz != null)
            {
                ((MainForm)ItemBz).SyncNodeState(document, filter.ContainsName(ResourceStrings.GetString(128196)), filter.ContainsName(ResourceStrings.GetString(128234)));
            }

            if (ItemBz != null)
            {
                ((MainForm)ItemBz).ShowCurrentImage(document);
                ((MainForm)ItemBz).RenderElement(document);
            }

            return true;
        }
        catch (Exception ex)
        {
            if (string.IsNullOrEmpty(error))
            {
                error = ex.Message;
            }

            // The rollback restores the Target state, and active or pinned is set only if the
            // document is also engaged.
            if (applied)
            {
                ProfileConverter.CopyStateToTarget(document, filter.Target);
                document.IsActive(((ProfileSnapshot)filter.Target).Options.Mode != 0 && document.IsEngaged());
                document.IsPinned(((ProfileSnapshot)filter.Target).Options.Mode == 0 && document.IsEngaged());
                StoreRecord(document.Metrics);
                ProcessEvent(document, filter);
            }

            return false;
        }
        finally
        {
            // Runs on success and failure alike. HandleEvent is skipped if the document was
            // disposed, for example after TryValidate called RequestClose.
            document.ResumeUpdates();
            if (!document.IsDisposed)
            {
                HandleEvent(document);
            }
        }
    }

    /// <summary>
    /// Has three paths: a loaded image that needs reloading, a document where IsLoaded2 holds, and
    /// the rest. A reload is needed when the names from resources 128196 or 128272 are present or
    /// the layout changed.
    /// </summary>
    private bool TryValidate(ImageDockContent document, ProfileFilter filter, out string error)
    {
        error = null;
        bool reloadRequired = filter.ContainsName(ResourceStrings.GetString(128196))
            || filter.ContainsName(ResourceStrings.GetString(128272))
            || HasLayoutChanges(filter);

        if (IsImageLoaded(document) && reloadRequired)
        {
            // A decoded image gets its settings applied again. Otherwise MainForm opens the
            // document, with the reload flag set when the filter scope is Reload. Without ItemBz
            // this branch fails.
            if (filter.ContainsName(ResourceStrings.GetString(128196)))
            {
                if (HasDecodedImage(document))
                {
                    if (!LoadSettings(document, document.Options))
                    {
                        error = CultureHelper.SelectByLocale(ResourceStrings.GetString(134874), ResourceStrings.GetString(134990));
                        return false;
                    }
                }
                else if (ItemBz == null || !((MainForm)ItemBz).TryOpenDocumentCore(document, document.Options, false, filter.Scope == ImportMode.Reload, out error))
                {
                    // An error set by TryOpenDocumentCore is kept, and only a missing one is
                    // replaced with the generic localized text.
                    if (string.IsNullOrEmpty(error))
                    {
                        error = CultureHelper.SelectByLocale(ResourceStrings.GetString(135032), ResourceStrings.GetString(135150));
                    }

                    return false;
                }
            }
            else
            {
                // Other reload reasons only rebind the document host.
                BindDocumentHost(document, ItemBz, false);
            }

            if (ItemBz != null)
            {
                NotifyDocumentChanged(ItemBz, document);
            }

            return true;
        }

        if (IsLoaded2(document))
        {
            // With the 128234 name present, the result depends entirely on CommitEntry.
            if (filter.ContainsName(ResourceStrings.GetString(128234)))
            {
                if (CommitEntry(document, false))
                {
                    return true;
                }

                error = CultureHelper.SelectByLocale(ResourceStrings.GetString(135192), ResourceStrings.GetString(135310));
                return false;
            }

            if (!HasLayoutChanges(filter))
            {
                return true;
            }

            // The document is closed only when both IsValid and IsConnected fail, and closing
            // still counts as success.
            bool refreshed = IsValid(document);
            if (!refreshed)
            {
                refreshed = IsConnected(document);
            }

            if (!refreshed)
            {
                document.RequestClose(true);
            }

            return true;
        }

        if (!HasLayoutChanges(filter))
        {
            return true;
        }

        // In this last path only IsValid is checked before closing.
        if (!IsValid(document))
        {
            document.RequestClose(true);
        }

        return true;
    }

    /// <summary>
    /// Returns true without work unless the 128196 name is present and the image is loaded.
    /// Otherwise it trial-builds frames from a copy of the label session, with Make taken from the
    /// document source and Model falling back to ThumbnailSource.
    /// </summary>
    private bool TryResolve(ImageDockContent document, ProfileFilter filter, out string error)
    {
        error = null;
        if ((object)document == null || filter == null)
        {
            return false;
        }

        if (!filter.ContainsName(ResourceStrings.GetString(128196)) || !IsImageLoaded(document))
        {
            return true;
        }

        FilterPanel.DecodeRequest request = ImageCodec.CopyState(((ProfileSnapshot)filter.Label).Session, true);
        request.Make = GetDocumentSource(document);
        if (string.IsNullOrEmpty(request.Model))
        {
            request.Model = (string)document.ThumbnailSource;
        }

        // An animated clip supplies its own match mode. Otherwise a Contrast from 0 to 2 is cast
        // directly, so 1 gives (MatchMode)1, while 5 or -1 keeps Auto.
        MatchMode matchMode = MatchMode.Auto;
        AnimationClip clip = GetAnimationClip(document);
        bool isAnimated = clip != null && GetKind(clip) == ImageKind.Animated;
        if (isAnimated)
        {
            matchMode = GetPayload(clip);
        }
        else if (request.Contrast >= 0 && request.Contrast <= 2)
        {
            matchMode = (MatchMode)request.Contrast;
        }

        FrameSource frames;
        string detail;
        bool built;
        // Animated clips with frames build an array; a non-animated image or an empty clip builds
        // from the request alone.
        Array clipFrames = isAnimated ? GetClipFrames(clip) : null;
        if (clipFrames != null && clipFrames.Length > 0)
        {
            built = ResultFactory.TryBuildArray(clipFrames, request, matchMode, out frames, out detail);
        }
        else
        {
            built = ResultFactory.TryBuildSet(request, matchMode, out frames, out detail);
        }

        // The built frames are released at once, because only whether the build succeeded is used.
        if (frames != null)
        {
            ReleaseResource(frames);
        }

        if (built)
        {
            return true;
        }

        error = FormatMessage(CultureHelper.SelectByLocale(ResourceStrings.GetString(135352), ResourceStrings.GetString(135454)), detail);
        return false;
    }

    /// <summary>
    /// A null is ignored, and any object that is not a Forms Timer throws InvalidCastException.
    /// </summary>
    private static void StopIfPresent(object timer)
    {
        if (timer != null)
        {
            ((System.Windows.Forms.Timer)timer).Stop();
        }
    }

    /// <summary>
    /// The handler must be the one subscribed to Tick for the unsubscription to detach it.
    /// </summary>
    private static void ReleaseTimer(object timer, EventHandler tick)
    {
        if (timer == null)
        {
            return;
        }

        System.Windows.Forms.Timer windowsTimer = (System.Windows.Forms.Timer)timer;
        windowsTimer.Stop();
        windowsTimer.Tick -= tick;
        windowsTimer.Dispose();
    }
}

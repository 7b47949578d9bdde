using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Animation;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using Rendering2;

namespace App.Editing
{
    /// <summary>Helpers over the documents, their players and the main window.</summary>
    public partial class EditorPanel : UserControl
    {
        /// <summary>
        /// The order here is fixed in this array, not taken from the enum's declared values; the
        /// names follow renames of the DemosaicMode members through nameof.
        /// </summary>
        internal static string[] GetModeNames() { return new string[] { nameof(ei.DemosaicMode.Simple), nameof(ei.DemosaicMode.DcbVng), nameof(ei.DemosaicMode.AdvancedDcbVng), nameof(ei.DemosaicMode.Manual), nameof(ei.DemosaicMode.Direct), nameof(ei.DemosaicMode.Passthrough) }; }
        internal static bool HasImageSet(object document) { return ((ImageDockContent)document).Image != null; }
        internal static ImageDockContent ActiveDocument(object host) { return (ImageDockContent)((MainForm)host).HostContent(); }
        /// <summary>
        /// HasRawData, HasContent and IsImageLoaded all report IsSelected(), so they never differ
        /// from one another or from NeedsReset.
        /// </summary>
        internal static bool HasRawData(object document) { return ((ImageDockContent)document).IsSelected(); }
        internal static bool HasContent(object document) { return ((ImageDockContent)document).IsSelected(); }
        internal static bool IsImageLoaded(object document) { return ((ImageDockContent)document).IsSelected(); }
        /// <summary>As IsDecodePending: the document's frame player takes the new settings (LoadSettings needs one).</summary>
        internal static bool HasDecodedImage(object document) { return IsDecodePending(document); }
        /// <summary>The document decodes through a frame player, which takes new settings directly.</summary>
        internal static bool IsDecodePending(object document) { return ((ImageDockContent)document).HasFrame(); }
        /// <summary>
        /// IsDisposed is checked first and &amp;&amp; short-circuits, so IsSelected is never called
        /// on a disposed control.
        /// </summary>
        internal static bool IsDocumentReady(object document) { return !((Control)document).IsDisposed && ((ImageDockContent)document).IsSelected(); }
        internal static bool IsFloating(object document) { return ((ImageDockContent)document).IsFloat; }
        /// <summary>
        /// True exactly when IsDecodePending is false, that is, for documents with no frame;
        /// RequiresExactLength always gives the same answer.
        /// </summary>
        internal static bool RequiresExactSize(object document) { return !((ImageDockContent)document).HasFrame(); }
        internal static bool RequiresExactLength(object document) { return !((ImageDockContent)document).HasFrame(); }
        /// <summary>
        /// This and UsesCompression both return HasThumbnail, so they always agree.
        /// </summary>
        internal static bool IsSingleFrame(ImageFilters2.FilterPanel.DecodeRequest request) { return request.HasThumbnail; }
        internal static bool UsesCompression(ImageFilters2.FilterPanel.DecodeRequest request) { return request.HasThumbnail; }
        /// <summary>
        /// Any non-zero loop count counts as looping, including negative counts.
        /// </summary>
        internal static bool IsClipLooping(object clip) { return ((AnimationClip)clip).GetLoopCount() != 0; }
        internal static void SetAnimationPlayer(object document, AnimationPlayer player) { ((ImageDockContent)document).Attach(player); }
        internal static void SetAnimation(object document, AnimationPlayer player) { ((ImageDockContent)document).Attach(player); }
        internal static void StartAnimation(object document) { ((ImageDockContent)document).Source3.TryShowFirstFrame(); }
        internal static void EnableLooping(object document) { ((ImageDockContent)document).Frame().SetLoopCount(1); }
        /// <summary>
        /// Text that is not a string throws InvalidCastException.
        /// </summary>
        internal static void SetTitle(object document, object text) { ((Control)document).Text = (string)text; }
        internal static void SetModified(object document, bool value) { ((ImageDockContent)document).IsPinned(value); }
        /// <summary>
        /// Only the last extension is dropped, so "scan.raw.tif" gives "scan.raw".
        /// </summary>
        internal static object GetBaseName(object path) { return Path.GetFileNameWithoutExtension((string)path); }
        /// <summary>
        /// String concatenation treats a null part as empty, so ("a", null, "b", null) gives "ab".
        /// </summary>
        internal static object ConcatText(object first, object second, object third, object fourth) { return (string)first + (string)second + (string)third + (string)fourth; }
        /// <summary>
        /// A null host makes this a no-op, and BindDocumentHost forwards here unchanged.
        /// </summary>
        internal static void AttachToHost(object document, object host, bool activate) { if (host != null) ((MainForm)host).SyncNodeState((ImageDockContent)document, true, false); }
        internal static void BindDocumentHost(object document, object host, bool activate) { AttachToHost(document, host, activate); }
        internal static void AttachItem(object host, object document) { ((MainForm)host).TrackEntry((ImageDockContent)document); }
        internal static void DetachItem(object host, object document) { ((MainForm)host).StopTracking((ImageDockContent)document); }
        internal static void NotifyDocumentChanged(object host, object document) { ((MainForm)host).SetSelectedNode((ImageDockContent)document); }
        /// <summary>
        /// ItemBz is the host that AddDocument, GetCurrentPageIndex and the ForwardToService calls
        /// read later.
        /// </summary>
        internal void AttachHost(MainForm host) { ItemBz = host; }
        /// <summary>A failed apply leaves the document closed rather than half decoded.</summary>
        internal void HandleFailure(object document) { ((ImageDockContent)document).RequestClose(true); }
        internal bool MatchesFilter(object filter, object section) { return HasEntry(filter, section); }
        internal bool HasSavedSettings(object document) { return IsDecodePending(document); }
        /// <summary>The profile changes what is drawn: levels, white balance, tone curve or sharpen.</summary>
        internal static bool HasLayoutChanges(object filter)
        {
            return HasEntry(filter, GetResource(128314)) || HasEntry(filter, GetResource(128344))
                || HasEntry(filter, GetResource(128386)) || HasEntry(filter, GetResource(128422));
        }
        /// <summary>
        /// The product is computed in long, so 50000 × 50000 gives 2,500,000,000 instead of
        /// wrapping past int.MaxValue (2,147,483,647).
        /// </summary>
        internal static long GetFrameLength(AnimatedImagePanel.DeviceState state) { return (long)state.Width * state.Height; }
        /// <summary>The frame the panel rendered last, which the document then shows.</summary>
        internal static object GetFrameCount(object panel) { return GetCodecImage(panel); }
        internal static void SetFrameCount(object document, object frame) { SetImage(document, frame); }
        internal static int LoadFrames(object panel, byte[] data, AnimatedImagePanel.DeviceState state) { return DecodeBytes(panel, data, state); }
        /// <summary>
        /// This suspends the document's updates, and ClearState resumes them.
        /// </summary>
        internal static void SaveState(object document) { ((ImageDockContent)document).SuspendUpdates(); }
        internal static void ClearState(object document) { ((ImageDockContent)document).ResumeUpdates(); }
        internal static bool IsModified(object document) { return IsReady(document); }
        internal static bool NeedsReset(object document) { return ((ImageDockContent)document).IsSelected(); }
        internal static bool HasFocus(object control) { return ((Control)control).ContainsFocus; }
        /// <summary>
        /// True for null and for "". Whitespace-only text does not count as empty here, unlike in
        /// IsBlankText.
        /// </summary>
        internal static bool IsEmptyText(object text) { return string.IsNullOrEmpty((string)text); }
        /// <summary>
        /// False for null, and true for "" and for whitespace-only text such as "  ".
        /// </summary>
        internal static bool IsBlankText(object text) { return text != null && ((string)text).Trim().Length == 0; }
        internal static ushort GetLowerLevel(ImageFilters2.FilterPanel.DecodeRequest request) { return GetFirstCode(request); }
        internal static ushort GetUpperLevel(ImageFilters2.FilterPanel.DecodeRequest request) { return GetMaskValue(request); }
        internal static void SetLowerBound(object adjustments, double value) { SetLqnValue(adjustments, value); }
        internal static void SetUpperBound(object adjustments, double value) { SetLumaGreen(adjustments, value); }
        /// <summary>The second stride is offered only for formats that have one.</summary>
        internal void RefreshDisplay(int mode) { SetIlfFlag(BufferD, IsAnyMode(mode)); }
        internal static object GetHostContent(object host) { return ((MainForm)host).HostContent(); }
        internal static void ShowCurrentImage(object host, object document) { ((MainForm)host).ShowCurrentImage((ImageDockContent)document); }
        internal static void TrackEntry(object host, object document) { ((MainForm)host).TrackEntry((ImageDockContent)document); }
        internal static void SetSelectedNode(object host, object document) { ((MainForm)host).SetSelectedNode((ImageDockContent)document); }
        internal static bool IsActiveElement(object host, object document) { return ((MainForm)host).IsActiveElement((ImageDockContent)document); }
        /// <summary>
        /// A null preview gives false without touching the document.
        /// </summary>
        internal static bool CanAcceptDrop(object preview, object document, bool raw) { return preview != null && ((ImageViewer3.PreviewDockContent)preview).CanAcceptDrop((ImageDockContent)document, raw); }
        internal static bool IsItemDisposed(object document) { return ((Control)document).IsDisposed; }
        internal static bool IsTextNullOrEmpty(object text) { return string.IsNullOrEmpty((string)text); }
        internal static object GetComboValue(object combo) { return GetItemValue(combo); }
        internal static void SetFormTopMost(object dialog, bool topMost) { ((Form)dialog).TopMost = topMost; }
        internal static bool IsFormTopMost(object form) { return ((Form)form).TopMost; }
        internal static void SetVisible(object host, bool value) { ((Control)host).Visible = value; }
        /// <summary>
        /// Control.SuspendLayout nests, so after calling both this and SuspendControlLayoutAgain,
        /// two ResumeLayout calls are needed before layout runs again.
        /// </summary>
        internal static void SuspendControlLayout(object control) { ((Control)control).SuspendLayout(); }
        internal static void SuspendControlLayoutAgain(object control) { ((Control)control).SuspendLayout(); }
        internal static bool IsEngaged(object document) { return ((ImageDockContent)document).IsEngaged(); }
        internal static bool HasImage(object document) { return ((ImageDockContent)document).Image != null; }
        internal static object GetFrame(object document) { return ((ImageDockContent)document).Frame(); }
    }
}

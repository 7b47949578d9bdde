/*
 * Pushes an image document's option and metric state into shared settings and open panels, creates
 * tool panels on demand and caches them, and applies translated texts to labels, toolbar items and
 * menus. SyncNodeState handles options and metrics as two independent halves, each copied into a
 * saved field, merged into the binder's settings and then pushed to a live panel if one is open.
 * The Ensure methods return their cached panel unless it is null or disposed, and otherwise build
 * a new one, attach handlers and store it in the same field. LoadLabelTexts sets texts in fixed
 * groups, calls LoadBlockTexts, and also calls LoadRibbonTexts once the layout is built.
 */
using App.Docking;
using App.Docking3;
using App.Docking2;
using App.Docking5;
using Common2;
using FileTools;
using Hosting;
using ImageFilters2;
using ImageViewer3;
using PropertyGridDocking;
using Settings;
using System;
using System.Windows.Forms;


namespace App.Docking4
{


    public partial class MainForm : Form, IDockHost
    {

        /// <summary>
        /// Each half is gated twice: by its flag and by its CanApply check. Passing applyOptions
        /// false with applyMetrics true skips straight to the metrics half.
        /// </summary>
        internal void SyncNodeState(ImageDockContent content, bool applyOptions, bool applyMetrics)
        {
            // A null or disposed document returns before either half, so no saved field, binder
            // state or panel is touched.
            if (content == null || IsObjectDisposed(content))
            {
                return;
            }

            if (applyOptions && CanApplyOptions(content))
            {
                // The options are copied into a fresh value, which is stored in pendingPart with
                // hasSavedState set, separate from the merged copies made below.
                FilterPanel.DecodeRequest options = default(FilterPanel.DecodeRequest);
                WindowSettings.CopyCoreState(content.Options, ref options);
                pendingPart = options;
                hasSavedState = true;

                // The merge starts from a copy of the binder's current core state and applies the
                // options onto it. The result is assigned back through the property because the
                // change is made on a copy, and cachedDocument keeps its own further copy.
                FilterPanel.DecodeRequest coreState = ImageCodec.CopyState(((WindowSettings)Binder).CoreState, true);
                WindowSettings.CopyCoreState(options, ref coreState);
                ((WindowSettings)Binder).CoreState = coreState;
                cachedDocument = ImageCodec.CopyState(coreState, true);
                isDocked = true;

                // The filter panel is updated only when one exists and is not disposed; the binder
                // state above is changed either way.
                if (activeSession != null && !IsObjectDisposed(activeSession))
                {
                    // The same copy-merge-assign pattern is used on the panel's State, followed by
                    // a redraw so the panel shows the new values.
                    FilterPanel.DecodeRequest panelState = ImageCodec.CopyState(((FilterPanel)activeSession).State, true);
                    WindowSettings.CopyCoreState(options, ref panelState);
                    ((FilterPanel)activeSession).State = panelState;
                    RefreshPanelDisplay(activeSession);
                }
            }

            // Returning here ends the method, but the option changes above have already been
            // applied and stay in place.
            if (!applyMetrics || !CanApplyMetrics(content))
            {
                return;
            }

            // The metrics are first kept in fallbackField with isBusy set, mirroring the
            // pendingPart and hasSavedState pair used for options.
            AnimatedImagePanel.DeviceState metrics = default(AnimatedImagePanel.DeviceState);
            WindowSettings.CopyExtendedState(content.Metrics, ref metrics);
            fallbackField = metrics;
            isBusy = true;

            // Unlike the core state, the extended state is read straight from the binder without a
            // CopyState call before the merge.
            AnimatedImagePanel.DeviceState extendedState = ((WindowSettings)Binder).ExtendedState;
            WindowSettings.CopyExtendedState(metrics, ref extendedState);
            ((WindowSettings)Binder).ExtendedState = extendedState;
            // dockLayout receives the merged value, and isDirty marks that the extended state
            // changed.
            dockLayout = extendedState;
            isDirty = true;

            // With no live animated image panel, the binder and saved fields are still updated;
            // only the panel push and refresh are skipped.
            if (currentRecord == null || IsObjectDisposed(currentRecord))
            {
                return;
            }

            AnimatedImagePanel.DeviceState deviceState = ((AnimatedImagePanel)currentRecord).Device;
            WindowSettings.CopyExtendedState(metrics, ref deviceState);
            ((AnimatedImagePanel)currentRecord).Device = deviceState;
            RefreshImagePanel(currentRecord);
        }

        /// <summary>
        /// The name and the text both come from the same string id. Dock placement is restored from
        /// the saved dock fields only when hasSource is set. Binding happens only if the active
        /// document is an ImageDockContent, so a missing dockPanel or a different document type
        /// leaves the histogram unbound.
        /// </summary>
        private HistogramPanel EnsurePrimaryView()
        {
            if (pendingContent != null && !IsObjectDisposed(pendingContent))
            {
                return (HistogramPanel)pendingContent;
            }

            pendingContent = new HistogramPanel(this);
            SetContentName(pendingContent, GetString(178818));
            SetContentText(pendingContent, GetString(178818));
            AddChangedHandler(pendingContent, new EventHandler(OnActiveContentChanged));
            AddVisibilityHandler(pendingContent, new EventHandler(OnContentActivated));
            if (hasSource)
            {
                ApplyDockSettings(pendingContent, dockSide, bottomDockHeight, dockIndex, dockWidth, anchorSource, anchorTarget, hoverObject, opacity, autoHide);
            }

            ImageDockContent content = dockPanel == null ? null : GetActiveDocument(dockPanel) as ImageDockContent;
            if (content != null)
            {
                BindHistogram(pendingContent, content);
            }

            return (HistogramPanel)pendingContent;
        }

        /// <summary>
        /// Unlike the primary view, BindPreview is called even when there is no active image
        /// document, so it receives a null content in that case.
        /// </summary>
        private PreviewDockContent EnsureSecondaryView()
        {
            if (activeContent != null && !IsObjectDisposed(activeContent))
            {
                return (PreviewDockContent)activeContent;
            }

            activeContent = new PreviewDockContent(this);
            SetContentText(activeContent, GetString(179192));
            AddChangedHandler(activeContent, new EventHandler(OnPaneChanged));
            AddVisibilityHandler(activeContent, new EventHandler(OnContentHidden));
            SetCaptionFormat(activeContent, captionText, formatArgB);

            ImageDockContent content = dockPanel == null ? null : GetActiveDocument(dockPanel) as ImageDockContent;
            BindPreview(activeContent, content);
            return (PreviewDockContent)activeContent;
        }

        /// <summary>
        /// The property grid panel gets handlers only, with no text, dock settings or document
        /// binding.
        /// </summary>
        private PropertyGridPanel EnsureTextEditor()
        {
            if (activeDocument != null && !IsObjectDisposed(activeDocument))
            {
                return (PropertyGridPanel)activeDocument;
            }

            activeDocument = new PropertyGridPanel();
            AddChangedHandler(activeDocument, new EventHandler(OnDocumentChanged));
            AddVisibilityHandler(activeDocument, new EventHandler(OnPanelShown));
            return (PropertyGridPanel)activeDocument;
        }

        /// <summary>
        /// Only the changed handler is attached; no visibility handler is registered for this tool
        /// window.
        /// </summary>
        private ToolDockContent EnsureGridView()
        {
            if (CurrentItem != null && !IsObjectDisposed(CurrentItem))
            {
                return (ToolDockContent)CurrentItem;
            }

            CurrentItem = new ToolDockContent(this);
            AddChangedHandler(CurrentItem, new EventHandler(OnToolWindowChanged));
            return (ToolDockContent)CurrentItem;
        }

        /// <summary>
        /// The details form is constructed with this form and cached, and no handlers are attached.
        /// </summary>
        private FileDetailsForm EnsureOutlineView()
        {
            if (imageInfoValue != null && !IsObjectDisposed(imageInfoValue))
            {
                return (FileDetailsForm)imageInfoValue;
            }

            imageInfoValue = new FileDetailsForm(this);
            return (FileDetailsForm)imageInfoValue;
        }

        /// <summary>
        /// The cast throws InvalidCastException if GetText returns a non-string object; a null
        /// result passes through as null.
        /// </summary>
        private static string ReadLabelText(object item)
        {
            return (string)GetText(item);
        }

        /// <summary>
        /// Texts are applied in groups with WriteLog calls between them. SetLabels and
        /// LoadBlockTexts run at fixed points in the sequence, so controls they touch are updated
        /// in that order relative to the surrounding calls.
        /// </summary>
        private void LoadLabelTexts()
        {
            WriteLog(GetString(200014));
            SetLabelText(cachedSlot32, Translate(GetString(74)));
            SetLabelText(cachedSlot41, Translate(GetString(94)));
            SetLabelText(CachedSlot42, Translate(GetString(214)));
            SetLabelText(cachedSlot43, Translate(GetString(114)));
            SetLabelText(cachedSlot44, Translate(GetString(310)));
            SetLabelText(cachedSlot45, Translate(GetString(376)));
            SetLabelText(cachedSlot46, Translate(GetString(134)));
            WriteLog(GetString(200084));
            WriteLog(GetString(200150));
            SetLabelText(cachedSlot53, Translate(GetString(404)));
            SetLabelText(cachedSlot54, Translate(GetString(460)));
            SetLabelText(cachedSlot55, Translate(GetString(502)));
            SetLabels();
            SetLabelText(cachedSlot57, Translate(GetString(838)));
            SetLabelText(cachedSlot58, Translate(GetString(968)));
            SetLabelText(cachedSlot59, Translate(GetString(332)));
            SetLabelText(cachedSlot60, Translate(GetString(154)));
            SetLabelText(cachedSlot33, Translate(GetString(174)));
            SetLabelText(cachedSlot34, Translate(GetString(238)));
            SetLabelText(authorLabel, Translate(GetString(432)));
            WriteLog(GetString(200254));
            WriteLog(GetString(200354));
            SetLabelText(cachedSlot36, Translate(GetString(262)));
            SetLabelText(autoHideToggle, Translate(GetString(986)));
            SetLabelText(ToolbarHost, Translate(GetString(1016)));
            SetLabelText(VisibilityHost, Translate(GetString(1196)));
            SetLabelText(cachedSlot65, Translate(GetString(1046)));
            SetLabelText(cachedSlot93, Translate(GetString(1264)));
            SetLabelText(cachedSlot113, Translate(GetString(544)));
            SetLabelText(cachedSlot90, Translate(GetString(1316)));
            SetLabelText(cachedSlot114, Translate(GetString(1582)));
            SetLabelText(blockLabel, Translate(GetString(586)));
            SetLabelText(cachedSlot91, Translate(GetString(1858)));
            SetLabelText(cachedSlot92, Translate(GetString(286)));
            SetLabelText(cachedSlot116, Translate(GetString(354)));
            SetLabelText(cachedSlot111, Translate(GetString(864)));
            SetLabelText(cachedSlot119, Translate(GetString(1354)));
            SetLabelText(cachedSlot94, Translate(GetString(2058)));
            // The block items get their item texts here, right after the same controls received
            // label texts through SetLabelText above. When isLayoutBuilt is true, this runs a
            // second time through LoadRibbonTexts.
            LoadBlockTexts();
            SetLabelText(cachedSlot37, Translate(GetString(194)));
            SetLabelText(cachedSlot38, Translate(GetString(1076)));
            SetLabelText(cachedSlot39, Translate(GetString(890)));
            SetLabelText(cachedSlot40, Translate(GetString(628)));
            WriteLog(GetString(200438));
            WriteLog(GetString(200518));
            SetItemText(HelpButton, Translate(GetString(916)));
            SetItemText(SettingsButton, Translate(GetString(942)));
            SetItemText(ExportButton, Translate(GetString(1106)));
            SetItemText(ShareButton, Translate(GetString(2250)));
            SetItemText(ShowGridButton, Translate(GetString(2286)));
            SetItemText(SizeHost, Translate(GetString(1898)));
            SetItemText(ZoomInButton, Translate(GetString(1392)));
            SetItemText(ZoomOutButton, Translate(GetString(1136)));
            SetItemText(FitWidthButton, Translate(GetString(1430)));
            SetItemText(ActualSizeButton, Translate(GetString(1938)));
            SetItemText(FitPageButton, Translate(GetString(1628)));
            SetItemText(RotateLeftButton, Translate(GetString(670)));
            SetItemText(FlipButton, Translate(GetString(1166)));
            SetItemText(PrintButton, Translate(GetString(2090)));
            SetItemText(SaveButton, Translate(GetString(712)));
            SetItemText(OpenButton, Translate(GetString(1978)));
            SetItemText(CachedSlot74, Translate(GetString(754)));
            SetItemText(CachedSlot79, Translate(GetString(1230)));
            SetItemText(NextButton, Translate(GetString(1468)));
            SetItemText(PreviousButton, Translate(GetString(2430)));
            SetItemText(SearchButton, Translate(GetString(120968)));
            SetItemText(CachedSlot85, Translate(GetString(2322)));
            SetItemText(CachedSlot82, Translate(GetString(2358)));
            SetItemText(LastButton, Translate(GetString(2394)));
            // UpdateCaption gets true only when the tag is an IconKind equal to FullScreen. A null
            // or differently typed tag fails the is check first, so the cast never runs on it.
            UpdateCaption(GetItemTag(ShowLabelsButton) is IconKind && (IconKind)GetItemTag(ShowLabelsButton) == IconKind.FullScreen);
            SetItemText(CommentButton, Translate(GetString(2474)));
            UpdateFullScreenButton();
            ApplyRoleChanges();
            // Ribbon texts are set only after the layout has been built; before that, this step is
            // skipped and LoadBlockTexts runs just once.
            if (isLayoutBuilt)
            {
                LoadRibbonTexts();
            }

            // The document title and dock texts are refreshed after all item texts have been set.
            ApplyDocumentTitle(FindHostContent());
            RefreshDockTexts(dockPanel);
            WriteLog(GetString(200618));
            WriteLog(GetString(200714));
            SetMenuText(cachedSlot8, Translate(GetString(2122)));
            SetMenuText(ImageWriter, Translate(GetString(2154)));
            WriteLog(GetString(200780));
        }

        /// <summary>
        /// Many string ids here are the same ones LoadBlockTexts uses (2562, 2958, 2656, 2902, 796,
        /// 2854, 2518, 1766, 2806), but they are paired with different controls. The method ends by
        /// reapplying the block texts.
        /// </summary>
        private void LoadRibbonTexts()
        {
            SetItemText(cachedSlot133, Translate(GetString(2562)));
            SetItemText(cachedSlot146, Translate(GetString(1720)));
            SetItemText(cachedSlot134, Translate(GetString(2958)));
            SetItemText(cachedSlot135, Translate(GetString(2656)));
            SetItemText(cachedSlot136, Translate(GetString(2902)));
            SetItemText(bottomPanel, Translate(GetString(796)));
            SetItemText(cachedSlot161, Translate(GetString(2854)));
            SetItemText(cachedSlot138, Translate(GetString(2518)));
            SetItemText(cachedSlot160, Translate(GetString(1766)));
            SetItemText(bottomLabel, Translate(GetString(2806)));
            SetItemText(activeContentFactory, Translate(GetString(2018)));
            LoadBlockTexts();
        }

        /// <summary>
        /// Called from LoadLabelTexts, LoadRibbonTexts and OnSaveClicked, so block item texts are
        /// reset whenever any of these runs.
        /// </summary>
        private void LoadBlockTexts()
        {
            SetItemText(cachedSlot93, Translate(GetString(2806)));
            SetItemText(cachedSlot113, Translate(GetString(1766)));
            SetItemText(cachedSlot90, Translate(GetString(2518)));
            SetItemText(blockLabel, Translate(GetString(2854)));
            SetItemText(cachedSlot114, Translate(GetString(796)));
            SetItemText(cachedSlot91, Translate(GetString(2902)));
            SetItemText(cachedSlot92, Translate(GetString(2656)));
            SetItemText(cachedSlot116, Translate(GetString(2958)));
            SetItemText(cachedSlot111, Translate(GetString(2562)));
        }

        /// <summary>
        /// Rebuilds the buttons; no texts are reloaded here.
        /// </summary>
        private void OnRefreshClicked(object sender, EventArgs e)
        {
            InitializeButtons();
        }

        /// <summary>
        /// Icons and block texts are refreshed before the bound-item check, so they update even
        /// when nothing is bound and the method returns early.
        /// </summary>
        private void OnSaveClicked(object sender, EventArgs e)
        {
            RefreshIcons();
            LoadBlockTexts();
            if (GetBoundItem(cachedSlot36) == null)
            {
                return;
            }

            // GetBoundItem is called a second time here instead of reusing the first result; the
            // item is opened with true.
            OpenBoundItem(GetBoundItem(cachedSlot36), true);
        }


    }
}

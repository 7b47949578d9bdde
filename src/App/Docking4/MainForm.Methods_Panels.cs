/*
 * Keeps the main form's navigation buttons, status item, caption and layout controls in step with
 * whichever ImageDockContent is being shown. Activate is the hub: it sorts the given content into
 * no content, the resolved target, the focused element or another content, and sets the
 * per-content controls for that case. It then picks how many layout controls to show from the
 * count of live image documents. ApplyItem turns a content into an OptionSet through the
 * frame-label formatter and hands it to UpdateFromItem, which shows and enables the navigation
 * buttons. ApplyCaption writes a combined caption to the bottom control, its tooltip and the form
 * title, and RegisterContent maintains the DockPanes list of registered contents.
 */
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking3;
using App.Media2;
using DockingEvents;

namespace App.Docking4
{
    public partial class MainForm
    {
        /// <summary>
        /// Builds one caption from a primary part e and a secondary part h, skipping any part that
        /// is null or empty, and writes it to three places: the BottomControl text, its tooltip and
        /// the form's own title.
        /// </summary>
        private void ApplyCaption(string e, string h)
        {
            string i;

            // Without BottomControl the method returns before touching anything, so the form title
            // also keeps its previous text.
            if (BottomControl == null)
            {
                return;
            }

            i = string.Empty;
            if (!string.IsNullOrEmpty(e))
            {
                i = e;
            }

            if (!string.IsNullOrEmpty(h))
            {
                // If IsEmptyEntry treats the first part as empty, h replaces it; otherwise both
                // are joined around the separator string, so e "A" and h "B" give A, separator, B,
                // while an empty e and h "B" give just "B".
                if (IsEmptyEntry(i))
                {
                    i = h;
                }
                else
                {
                    i = JoinText(i, GetString(8688), h);
                }
            }

            SetControlText(BottomControl, i);
            // An empty caption falls back to a fixed tooltip string and clears the form title; a
            // non-empty one is inserted into a format string for both.
            SetStripToolTip(BottomControl, string.IsNullOrEmpty(i) ? GetString(121206) : FormatText(GetString(235216), i));
            SetControlText(this, string.IsNullOrEmpty(i) ? string.Empty : FormatText(GetString(235256), i));
        }

        private void ClearState()
        {
        }

        /// <summary>
        /// A null content passes null on, which makes UpdateFromItem hide the navigation controls;
        /// otherwise the content's record is built and converted into a navigation OptionSet.
        /// </summary>
        private void ApplyItem(ImageDockContent e)
        {
            UpdateFromItem(e != null ? App.FrameLabels.FrameLabelFormatter.BuildNavigation(BuildRecord(e)) : null);
        }

        /// <summary>
        /// Shows the seven navigation controls only for a non-null, browsable OptionSet, and when
        /// they are shown enables each button from the matching check on the set, with
        /// ShowLabelsButton always enabled.
        /// </summary>
        private void UpdateFromItem(OptionSet e)
        {
            bool h;

            h = e != null && IsBrowsable(e);

            SetControlVisible(cachedSlot102, h);
            SetControlVisible(NextButton, h);
            SetControlVisible(PreviousButton, h);
            SetControlVisible(LastButton, h);
            SetControlVisible(CachedSlot85, h);
            SetControlVisible(CachedSlot82, h);
            SetControlVisible(ShowLabelsButton, h);

            // When the controls are hidden, their enabled states are left as they were and the
            // caption and view mode are not updated.
            if (!h)
                return;

            SetItemEnabled(NextButton, CanMoveNext(e));
            SetItemEnabled(PreviousButton, CanMovePrevious(e));
            SetItemEnabled(LastButton, CanMoveLast(e));
            SetItemEnabled(CachedSlot85, IsSlot85Available(e));
            SetItemEnabled(CachedSlot82, IsSlot82Available(e));
            SetItemEnabled(ShowLabelsButton, true);
            // Caption and view mode are applied last, after the buttons, from flags read off the
            // same set.
            UpdateCaption(GetCaptionFlag(e));
            UpdateViewMode(GetViewModeFlag(e));
        }

        /// <summary>
        /// Position event handler that writes the sender's location and client size into
        /// cachedSlot125, formatted from X, Y, width and height.
        /// </summary>
        private void SetBoundsText(object e, PositionEventArgs h)
        {
            ImageDockContent i;

            i = e as ImageDockContent;
            // A sender that is not an ImageDockContent becomes null here; only an element that
            // IsActiveElement accepts updates the text, so position events from other contents do
            // not overwrite it.
            if (IsActiveElement(i))
            {
                SetItemText(cachedSlot125, string.Format(GetString(235290), new object[] { h.Location.X, h.Location.Y, h.ClientRectangle.Width, h.ClientRectangle.Height }));
            }
        }

        /// <summary>
        /// Refreshes the form for a newly activated content in two stages: per-content controls
        /// chosen by how e relates to the resolved target and the focused element, then layout
        /// controls chosen by the document count.
        /// </summary>
        public void Activate(ImageDockContent e)
        {
            ImageDockContent h, i;
            bool j, o, y;
            int x;

            h = ResolveTargetElement();
            i = FindFocusedElement();
            // The target match wins: o is set only when e is the focused element and not also the
            // target, so at most one of j and o is true.
            j = e != null && e == h;
            o = e != null && e == i && !j;

            // Panel state and caption are refreshed before branching, in every case including a
            // null content.
            UpdatePanelState(e);
            UpdateCaption();

            // No content: all per-content controls are hidden, the navigation buttons are
            // re-enabled and ShowLabelsButton is unchecked, so they start from a known state when
            // a content is later shown.
            if (e == null)
            {
                SetControlVisible(cachedSlot129, false);
                SetControlVisible(PublicSlot130, false);
                SetControlVisible(HeaderLabel, false);
                SetControlVisible(cachedSlot125, false);
                SetControlVisible(cachedSlot126, false);
                SetControlVisible(cachedSlot127, false);
                SetControlVisible(cachedSlot128, false);
                SetControlVisible(NextButton, false);
                SetControlVisible(PreviousButton, false);
                SetControlVisible(CachedSlot85, false);
                SetControlVisible(CachedSlot82, false);
                SetControlVisible(LastButton, false);
                SetControlVisible(ShowLabelsButton, false);
                SetControlVisible(cachedSlot102, false);
                SetItemEnabled(NextButton, true);
                SetItemEnabled(PreviousButton, true);
                SetItemEnabled(CachedSlot85, true);
                SetItemEnabled(CachedSlot82, true);
                SetItemEnabled(LastButton, true);
                SetItemEnabled(ShowLabelsButton, true);
                SetItemChecked(ShowLabelsButton, false);
            }
            else if (j)
            {
                // Target content: its labels and record are updated, and the four info slots are
                // cleared and hidden when the element is empty; otherwise only the first two are
                // shown.
                UpdateLabels(e, true);
                PublishRecord(e);

                y = IsElementEmpty(e);
                if (y)
                {
                    SetItemText(cachedSlot125, "");
                    SetItemText(cachedSlot126, "");
                    SetItemText(cachedSlot127, "");
                    SetItemText(cachedSlot128, "");
                    SetControlVisible(cachedSlot125, false);
                    SetControlVisible(cachedSlot126, false);
                    SetControlVisible(cachedSlot127, false);
                    SetControlVisible(cachedSlot128, false);
                }
                else
                {
                    SetControlVisible(cachedSlot125, true);
                    SetControlVisible(cachedSlot126, true);
                    SetControlVisible(cachedSlot127, false);
                    SetControlVisible(cachedSlot128, false);
                }
            }
            else if (o)
            {
                // Focused content: details are updated and ApplyItem rebuilds the navigation
                // buttons; the info slots follow the content's source, and a null source counts as
                // not empty, so slots 125 and 126 stay visible.
                UpdateDetails(e, true);
                ApplyItem(e);

                y = GetElementSource(e) != null && IsSourceEmpty(GetElementSource(e));
                if (y)
                {
                    SetItemText(cachedSlot125, "");
                    SetItemText(cachedSlot126, "");
                    SetItemText(cachedSlot127, "");
                    SetItemText(cachedSlot128, "");
                    SetControlVisible(cachedSlot125, false);
                    SetControlVisible(cachedSlot126, false);
                    SetControlVisible(cachedSlot127, false);
                    SetControlVisible(cachedSlot128, false);
                }
                else
                {
                    SetControlVisible(cachedSlot125, true);
                    SetControlVisible(cachedSlot126, true);
                    SetControlVisible(cachedSlot127, false);
                    SetControlVisible(cachedSlot128, false);
                }
            }
            else
            {
                // Any other content gets the same reset as the null case, except that slots 125
                // and 126 remain visible.
                SetControlVisible(cachedSlot129, false);
                SetControlVisible(PublicSlot130, false);
                SetControlVisible(HeaderLabel, false);
                SetControlVisible(cachedSlot125, true);
                SetControlVisible(cachedSlot126, true);
                SetControlVisible(cachedSlot127, false);
                SetControlVisible(cachedSlot128, false);
                SetControlVisible(NextButton, false);
                SetControlVisible(PreviousButton, false);
                SetControlVisible(CachedSlot85, false);
                SetControlVisible(CachedSlot82, false);
                SetControlVisible(LastButton, false);
                SetControlVisible(ShowLabelsButton, false);
                SetControlVisible(cachedSlot102, false);
                SetItemEnabled(NextButton, true);
                SetItemEnabled(PreviousButton, true);
                SetItemEnabled(CachedSlot85, true);
                SetItemEnabled(CachedSlot82, true);
                SetItemEnabled(LastButton, true);
                SetItemEnabled(ShowLabelsButton, true);
                SetItemChecked(ShowLabelsButton, false);
            }

            // The tiers below add controls as the count grows: one or fewer hides all twelve
            // layout controls, 2 shows activeContentFactory, cachedSlot141, cachedSlot142,
            // bottomLabel, cachedSlot160, cachedSlot138 and cachedSlot133, 3 adds cachedSlot161,
            // bottomPanel and cachedSlot136, 4 or 5 adds cachedSlot135, and 6 or more adds
            // cachedSlot134.
            x = CountDocuments2();

            if (x <= 1)
            {
                SetControlVisible(activeContentFactory, false);
                SetControlVisible(cachedSlot141, false);
                SetControlVisible(cachedSlot142, false);
                SetControlVisible(bottomLabel, false);
                SetControlVisible(cachedSlot160, false);
                SetControlVisible(cachedSlot138, false);
                SetControlVisible(cachedSlot161, false);
                SetControlVisible(bottomPanel, false);
                SetControlVisible(cachedSlot136, false);
                SetControlVisible(cachedSlot135, false);
                SetControlVisible(cachedSlot134, false);
                SetControlVisible(cachedSlot133, false);
            }
            else if (x == 2)
            {
                // RefreshLayoutControls runs before any control is shown in each tier above one
                // document; the lowest tier only hides controls and skips it.
                RefreshLayoutControls();
                SetControlVisible(activeContentFactory, true);
                SetControlVisible(cachedSlot141, true);
                SetControlVisible(cachedSlot142, true);
                SetControlVisible(bottomLabel, true);
                SetControlVisible(cachedSlot160, true);
                SetControlVisible(cachedSlot138, true);
                SetControlVisible(cachedSlot161, false);
                SetControlVisible(bottomPanel, false);
                SetControlVisible(cachedSlot136, false);
                SetControlVisible(cachedSlot135, false);
                SetControlVisible(cachedSlot134, false);
                SetControlVisible(cachedSlot133, true);
            }
            else if (x == 3)
            {
                RefreshLayoutControls();
                SetControlVisible(activeContentFactory, true);
                SetControlVisible(cachedSlot141, true);
                SetControlVisible(cachedSlot142, true);
                SetControlVisible(bottomLabel, true);
                SetControlVisible(cachedSlot160, true);
                SetControlVisible(cachedSlot138, true);
                SetControlVisible(cachedSlot161, true);
                SetControlVisible(bottomPanel, true);
                SetControlVisible(cachedSlot136, true);
                SetControlVisible(cachedSlot135, false);
                SetControlVisible(cachedSlot134, false);
                SetControlVisible(cachedSlot133, true);
                SetControlVisible(cachedSlot111, true);
            }
            else if (x == 4 || x == 5)
            {
                RefreshLayoutControls();
                SetControlVisible(activeContentFactory, true);
                SetControlVisible(cachedSlot141, true);
                SetControlVisible(cachedSlot142, true);
                SetControlVisible(bottomLabel, true);
                SetControlVisible(cachedSlot160, true);
                SetControlVisible(cachedSlot138, true);
                SetControlVisible(cachedSlot161, true);
                SetControlVisible(bottomPanel, true);
                SetControlVisible(cachedSlot136, true);
                SetControlVisible(cachedSlot135, true);
                SetControlVisible(cachedSlot134, false);
                SetControlVisible(cachedSlot133, true);
            }
            else
            {
                RefreshLayoutControls();
                SetControlVisible(activeContentFactory, true);
                SetControlVisible(cachedSlot141, true);
                SetControlVisible(cachedSlot142, true);
                SetControlVisible(bottomLabel, true);
                SetControlVisible(cachedSlot160, true);
                SetControlVisible(cachedSlot138, true);
                SetControlVisible(cachedSlot161, true);
                SetControlVisible(bottomPanel, true);
                SetControlVisible(cachedSlot136, true);
                SetControlVisible(cachedSlot135, true);
                SetControlVisible(cachedSlot134, true);
                SetControlVisible(cachedSlot133, true);
            }
        }

        /// <summary>
        /// Counts only documents that are ImageDockContent instances and are not disposed, so closing or
        /// foreign documents do not raise the tier. A missing or disposed dock panel counts as
        /// zero.
        /// </summary>
        private int CountDocuments2()
        {
            int e;

            if (dockPanel == null || IsControlDisposed(dockPanel))
            {
                return 0;
            }

            e = 0;

            foreach (DockContent k in ((DockPanel)dockPanel).Documents)
            {
                ImageDockContent i = k as ImageDockContent;

                if (i == null || IsControlDisposed(i))
                    continue;

                // For example, three open image documents plus one disposed one count as 3, which
                // Activate maps to its three-document tier.
                e++;
            }

            return e;
        }

        /// <summary>
        /// Any content hides StatusItem without refreshing it; with no content the item is shown
        /// again and then refreshed.
        /// </summary>
        public void ToggleVisibility(ImageDockContent e)
        {
            if (e != null)
            {
                SetControlVisible(StatusItem, false);
            }
            else
            {
                SetControlVisible(StatusItem, true);
                RefreshStatus(StatusItem);
            }
        }

        /// <summary>
        /// Records a content in DockPanes; a null content is ignored.
        /// </summary>
        public void RegisterContent(ImageDockContent e)
        {
            if (e == null)
            {
                return;
            }

            // While activeCount is positive or isActive is set, registration is skipped entirely,
            // so contents passed in that state are not recorded.
            if (activeCount > 0 || isActive)
            {
                return;
            }

            // A content already present is removed and added again rather than duplicated, which
            // in an ordered list moves it to the end so the last entry is the most recently
            // registered.
            if (DockPanes.Contains(e) == false)
            {
                DockPanes.Add(e);
            }
            else
            {
                DockPanes.Remove(e);
                DockPanes.Add(e);
            }
        }
    }
}

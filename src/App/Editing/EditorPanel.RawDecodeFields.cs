/*
 * Builds the panel's grouped settings controls and keeps a set of raw decode fields in step with
 * the open document. Edits to the numeric fields restart a short timer and recompute a derived
 * value in BufferB through CaptureState. Focus changes pass commits along through two flags,
 * IsEnabledFlag and IsLoaded, until one handler calls Validate. Validate rebuilds a decode request
 * from the controls and compares it with the document's current options through StatesEqual. It
 * then loads settings into a pending decode, applies a multi-entry range or reopens the document,
 * and falls back to ApplyValues on failure. Most handlers return early while isUpdating is set,
 * when ItemBz is null or when isReadOnly is false.
 */
using System;
using CurveControls;
using System.Drawing;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Sidebar;
using bs;
using ColorPicker;
using Common;
using Common2;
using Forms.ButtonLayout;
using ImageFilters2;
using Imaging7;
using Rendering5;
using Widgets2;

namespace App.Editing
{
    public partial class EditorPanel : UserControl
    {
        /// <summary>
        /// Each AddItem call opens a collapsible section, and the AddNodeControl calls after it
        /// fill that section in the order of these lines. LayoutSections runs once, after all five
        /// sections exist.
        /// </summary>
        public void InitializeSettingItems()
        {
            // One binder holds both the curve mode combo and the RGB curve control, so the change
            // handler wired below has both in hand.
            var binder = new CurveModeBinder();

            CollapsibleSectionView toneSection = AddItem((string)GetResource(136256), false, true, true);
            AddNodeControl(toneSection, new ButtonLayoutPanel(new string[] { (string)GetResource(136276), (string)GetResource(136288), (string)GetResource(115410) }));
            AddNodeControl(toneSection, new PercentSpinner((string)GetResource(136256), -5m, 5m, 0m, 0.1m, 1));
            AddNodeControl(toneSection, new PercentSpinner((string)GetResource(136306), -100m, 100m, 0m, 1m, 0));
            AddNodeControl(toneSection, new PercentSpinner((string)GetResource(136320), -100m, 100m, 0m, 1m, 0));
            AddNodeControl(toneSection, new ch.ColorSetting((string)GetResource(136342), 0, 255, 0, 255));
            AddNodeControl(toneSection, new PercentSpinner((string)GetResource(131542), -100m, 100m, 0m, 1m, 0));
            AddNodeControl(toneSection, new PercentSpinner((string)GetResource(136368), -100m, 100m, 0m, 1m, 0));

            CollapsibleSectionView colorSection = AddItem((string)GetResource(136392), false, true, true);
            AddNodeControl(colorSection, new PercentSpinner((string)GetResource(136406), -100m, 100m, 0m, 1m, 0));
            AddNodeControl(colorSection, new PercentSpinner((string)GetResource(136430), -100m, 100m, 0m, 1m, 0));
            AddNodeControl(colorSection, new PercentSpinner((string)GetResource(136450), 2000m, 12000m, 6500m, 100m, 0));
            AddNodeControl(colorSection, new PercentSpinner((string)GetResource(136476), -100m, 100m, 0m, 1m, 0));
            AddNodeControl(colorSection, new ComboBoxPanel((string)GetResource(136488), new string[] { (string)GetResource(136506), (string)GetResource(131264), (string)GetResource(136524), (string)GetResource(136540) }));
            AddNodeControl(colorSection, new ColorStrip((string)GetResource(136556), new Color[] { Color.FromArgb(220, 220, 220), Color.FromArgb(255, 220, 180), Color.FromArgb(180, 220, 255), Color.FromArgb(180, 255, 200) }));

            CollapsibleSectionView curveSection = AddItem((string)GetResource(136572), false, true, true);
            binder.rgbCurve = new ConversionHelper((string)GetResource(136596));
            binder.curveMode = new ComboBoxPanel((string)GetResource(115452), new string[] { (string)GetResource(130564), (string)GetResource(131276), (string)GetResource(131292) });
            // Index 2 selects the third mode entry before the change handler is attached, so this
            // initial selection cannot reach OnCurveModeChanged.
            SetItemIndex(binder.curveMode, 2);
            AttachItemChanged(binder.curveMode, new EventHandler(binder.OnCurveModeChanged));
            AddNodeControl(curveSection, binder.curveMode);
            AddNodeControl(curveSection, binder.rgbCurve);
            AddNodeControl(curveSection, new ButtonLayoutPanel(new string[] { (string)GetResource(136618), (string)GetResource(136624), (string)GetResource(115410) }));

            CollapsibleSectionView outputSection = AddItem((string)GetResource(136636), false, true, true);
            AddNodeControl(outputSection, new PercentSpinner((string)GetResource(136652), 0m, 100m, 0m, 1m, 0));
            AddNodeControl(outputSection, new PercentSpinner((string)GetResource(131350), 0.1m, 5m, 1m, 0.1m, 1));
            AddNodeControl(outputSection, new PercentSpinner((string)GetResource(136674), 0m, 255m, 0m, 1m, 0));
            AddNodeControl(outputSection, new PercentSpinner((string)GetResource(136696), 0m, 100m, 0m, 1m, 0));
            AddNodeControl(outputSection, new bw.BoolSetting((string)GetResource(136714), true));

            CollapsibleSectionView optionsSection = AddItem((string)GetResource(136760), false, true, true);
            AddNodeControl(optionsSection, new ComboBoxPanel((string)GetResource(136782), new string[] { (string)GetResource(136802), (string)GetResource(136816), (string)GetResource(136832), (string)GetResource(136850) }));
            AddNodeControl(optionsSection, new bw.BoolSetting((string)GetResource(136868), false));
            AddNodeControl(optionsSection, new bw.BoolSetting((string)GetResource(136902), false));
            AddNodeControl(optionsSection, new ButtonLayoutPanel(new string[] { (string)GetResource(136932), (string)GetResource(136942), (string)GetResource(136952) }));

            LayoutSections();
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            // Note the last check: this handler acts only while isReadOnly is true.
            if (isUpdating || ItemBz == null || !isReadOnly) return;

            // An edit on StatusLabel is applied on Enter or on leaving it (OnDataChanged): the
            // pending timer is stopped and not restarted, and the state is captured straight away.
            if (sender == StatusLabel)
            {
                StopTimer(ItemBt);
                IsEnabledFlag = true;
                SetIhvText(StatusLabel, GetResource(135538));
                CaptureState();
                return;
            }

            // Stopping here and starting again at the end restarts ItemBt's countdown on every
            // change. The interval is set back to 16 on each pass.
            StopTimer(ItemBt);
            SetTimerInterval(ItemBt, 16);
            UpdatePatternNote(IndexToPattern(GetNumericValue(NoteText)), ToInt32(GetNumericValue(HintText)));
            CaptureState();

            // When IsReady() is false, the margins are reset from the width value. For a HintText
            // of 4000, the left margin becomes 0 and the top margin becomes 4000, and both are
            // written back into ItemA and ItemB.
            decimal scale = ToInt32(GetNumericValue(HintText));
            AdjustScale(scale);
            if (!IsReady())
            {
                MarginLeft = 0m;
                MarginTop = scale;
                SetDecimalValue(ItemA, MarginLeft);
                SetDecimalValue(ItemB, MarginTop);
            }
            StartTimer(ItemBt);
        }

        /// <summary>
        /// Sets IsLoaded, which OnValidating requires before it does anything, and shows the
        /// resource text in SummaryText meanwhile.
        /// </summary>
        private void OnStatusRefresh(object sender, EventArgs e)
        {
            if (isUpdating || ItemBz == null || !isReadOnly) return;
            StopTimer(ItemBt);
            IsLoaded = true;
            SetLabelText(SummaryText, CastValue(GetResource(136964)));
        }

        private void OnValidating(object sender, EventArgs e)
        {
            if (!IsLoaded || isUpdating || ItemBz == null || !isReadOnly) return;

            // When nothing is dirty and focus has moved to StatusLabel, the commit is deferred.
            // IsEnabledFlag is set so that OnDataChanged validates once StatusLabel is left.
            if (!IsDirty && StatusLabel != null && HasFocus(StatusLabel))
            {
                IsEnabledFlag = true;
                SetIhvText(StatusLabel, GetResource(135538));
                return;
            }

            // Both flags are cleared before Validate, so neither OnDataChanged nor a later
            // OnValidating commits again by itself. SummaryText keeps its text after a failed
            // Validate because it is cleared only on success.
            StopTimer(ItemBt);
            IsLoaded = false;
            IsEnabledFlag = false;
            if (!Validate()) return;
            SetLabelText(SummaryText, null);
            DrainPrimaryBuffer();
        }

        /// <summary>
        /// Writes a value derived from the raw fields into BufferB only when IsJfuSet(BufferA) is
        /// true. In that same case UpdateEnabledState deactivates BufferB, so BufferB then shows
        /// the derived value instead of user input.
        /// </summary>
        private void CaptureState()
        {
            if (currentItem == null || BufferA == null || BufferB == null) return;
            if (!IsJfuSet(BufferA)) return;

            // Starts from the request CopyState returns for the document's options, then
            // overwrites the raw layout fields from the controls.
            FilterPanel.DecodeRequest request = ImageCodec.CopyState(((ImageDockContent)currentItem).Options, true);
            request.RawHeight = ToInt32Value(GetIhpAmount(StatusLabel));
            request.TopMargin = ToInt32Value(GetIhrAmount(StatusLabel));
            request.RawWidth = ToInt32(GetNumericValue(HintText));
            request.Pattern = IndexToPattern(GetNumericValue(NoteText));
            // WhiteLevel is derived after the dimensions and pattern are set, since GetPdmCode
            // receives this partly filled request.
            request.WhiteLevel = GetPdmCode(request);
            request.LeftMargin = 0;

            ImageHeader header;
            string error;
            // A request that cannot form a header leaves BufferB unchanged, with no message.
            if (!ImageHeader.TryCreate(request, default(MatchMode), out header, out error)) return;

            // isUpdating is raised around the write so that handlers fired by BufferB's change
            // return at their first check. The previous value is restored in finally, so a nested
            // call does not clear an outer call's flag.
            bool wasUpdating = isUpdating;
            isUpdating = true;
            try
            {
                SetNumericValue(BufferB, Clamp(GetAfyoIndex(header), 1m, int.MaxValue));
            }
            finally
            {
                isUpdating = wasUpdating;
            }
        }

        /// <summary>
        /// Refreshes BufferB's enabled state first, then reuses OnValueChanged, so a refresh takes
        /// the same timer and CaptureState path as an edit.
        /// </summary>
        private void OnRefresh(object sender, EventArgs e)
        {
            if (isUpdating || !isReadOnly || currentItem == null) return;
            UpdateEnabledState();
            OnValueChanged(sender, e);
        }

        /// <summary>
        /// Loads BufferA's enabled state and BufferB from a request. BufferA is enabled only when
        /// LeftMargin is 0 or less. BufferB gets the header's value or, if no header can be built,
        /// LeftMargin raised to at least 1. For example, LeftMargin -3 with a failing header gives
        /// 1, and LeftMargin 5 gives 5.
        /// </summary>
        private void ApplyState(FilterPanel.DecodeRequest request)
        {
            SetFieldEnabled(BufferA, request.LeftMargin <= 0);
            int value = Math.Max(1, request.LeftMargin);

            ImageHeader header;
            string error;
            if (ImageHeader.TryCreate(request, default(MatchMode), out header, out error))
                value = Math.Max(1, GetAfyoIndex(header));

            SetNumericValue(BufferB, Clamp(value, 1m, int.MaxValue));
            UpdateEnabledState();
        }

        private void UpdateEnabledState()
        {
            // BufferB is user-editable only while isReadOnly is true and BufferA is not set;
            // otherwise CaptureState fills it.
            if (BufferB != null && BufferA != null)
            {
                SetActivated(BufferB, isReadOnly && !IsJfuSet(BufferA));
            }
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            // Needs IsEnabledFlag, which only the StatusLabel branches of OnValueChanged and
            // OnValidating set in this file.
            if (!IsEnabledFlag || isUpdating || ItemBz == null || !isReadOnly) return;

            // If focus has moved to SummaryText, the commit is handed to OnValidating by setting
            // IsLoaded instead of validating now. IsEnabledFlag stays set.
            if (SummaryText != null && HasFocus(SummaryText))
            {
                IsLoaded = true;
                SetLabelText(SummaryText, CastValue(GetResource(136964)));
                return;
            }

            IsEnabledFlag = false;
            IsLoaded = false;
            StopTimer(ItemBt);
            if (Validate())
                DrainPrimaryBuffer();
        }

        /// <summary>
        /// Stops the timer and validates at once. The result is ignored, and unlike OnDataChanged
        /// and OnValidating, the flags are left as they are.
        /// </summary>
        private void OnReset(object sender, EventArgs e)
        {
            StopTimer(ItemBt);
            Validate();
        }

        /// <summary>
        /// Hides the inherited Validate. Returns true only when the request built from the controls
        /// has been applied to the document through one of three paths.
        /// </summary>
        private new bool Validate()
        {
            if (isUpdating || ItemBz == null || !isReadOnly) return false;

            // The cast gives null when currentItem is null, and the next check catches that. An
            // object of another type would throw InvalidCastException.
            ImageDockContent document = (ImageDockContent)currentItem;
            if (document == null || !IsDocumentReady(document)) return false;

            FilterPanel.DecodeRequest previous = ImageCodec.CopyState(document.Options, true);
            FilterPanel.DecodeRequest request = BuildState(document);
            // StatesEqual returns true when a compared field differs, so changed is true when the
            // rebuilt request differs from the current options. That value is passed on to
            // TryOpenDocumentCore.
            bool changed = StatesEqual(previous, request);

            // While a decode is pending, the settings are loaded into it instead of reopening the
            // document. A failure goes to ApplyValues and returns false.
            if (IsDecodePending(document))
            {
                if (LoadSettings(document, request))
                {
                    HandleEvent(document);
                    InvokeWyg(ItemBz, document, true, false);
                    return true;
                }
                ApplyValues(document);
                return false;
            }

            int count;
            string error;
            if (!TryComputeRange(document, request, out count, out error))
            {
                // An empty error skips the dialog but still runs ApplyValues and returns false.
                if (!IsNullOrEmptyText(error))
                    MessageDialogs.ShowMessage(error, CastValue(GetResource(137022)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                ApplyValues(document);
                return false;
            }

            // A count above 1 takes the entry path. A count of 0 or 1 falls through to reopening
            // the document.
            if (count > 1)
            {
                if (!TryApplyEntry(document, request, count))
                {
                    ApplyValues(document);
                    return false;
                }
                InvokeWyg(ItemBz, document, true, false);
                return true;
            }

            if (IsDecodePending(document))
                InvokeUdo(document);

            // Contrast is zeroed only on this reopen path, just before the request reaches
            // TryOpenDocumentCore.
            request.Contrast = 0;
            string openError;
            if (((MainForm)ItemBz).TryOpenDocumentCore(document, request, false, changed, out openError))
            {
                HandleEvent(document);
                InvokeWyg(ItemBz, document, true, false);
                return true;
            }

            if (!IsNullOrEmptyText(openError))
                MessageDialogs.ShowMessage(openError, CastValue(GetResource(137022)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            ApplyValues(document);
            return false;
        }

        /// <summary>
        /// Returns true at the first differing field among seven. WhiteLevel and Contrast are not
        /// compared, so requests that differ only there give false. Requests that are equal except
        /// for BlackLevel 64 against 0 give true.
        /// </summary>
        private static bool StatesEqual(FilterPanel.DecodeRequest first, FilterPanel.DecodeRequest second)
        {
            if (first.RawHeight != second.RawHeight) return true;
            if (first.TopMargin != second.TopMargin) return true;
            if (first.LeftMargin != second.LeftMargin) return true;
            if (first.CropX != second.CropX) return true;
            if (first.RawWidth != second.RawWidth) return true;
            if (first.Pattern != second.Pattern) return true;
            return first.BlackLevel != second.BlackLevel;
        }
    }
}

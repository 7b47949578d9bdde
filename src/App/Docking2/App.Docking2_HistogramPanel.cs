/*
 * A dockable WinForms panel that sets up a grid of caption and value labels plus chart controls,
 * then applies text, fonts and colors to them. The constructor runs a fixed sequence of setup
 * steps while isBuilding is true. Labels are created, moved onto this panel, given their text and
 * then given their fonts. WndProc hides both scroll bars before every message. Dispose releases
 * the target, the active element and the disposables collection, but only on the managed path.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using App.Docking4;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        private static Color[] ChannelColors;
        private object OwnerDocument;
        private int PendingCount;
        public bool HasData;
        public bool IsLive;
        private bool hasLegend;
        private int exportMode;
        private long[] firstSample;
        private long[] rawValues;
        private long[] baseValues;
        private object detailSeries;
        private object nameBox;
        private object emailBox;
        private object phoneBox;
        private object addressBox;
        private object cachedImage;
        private object channelSet;
        private Charting.SparkChart ValueSource;
        private Label RowOneValue;
        private Label AltRowFourCaption;
        private Label AltRowFourValue;
        private Label AltRowFiveCaption;
        private Label AltRowFiveValue;
        private Label RowFiveCaption;
        private Label RowFiveValue;
        private Label RowTwoCaption;
        private Label RowTwoValue;
        private Label AltRowOneCaption;
        private Label AltRowTwoCaption;
        private Label AltRowThreeCaption;
        private Label AltRowOneValue;
        private Label AltRowTwoValue;
        private Label AltRowThreeValue;
        private Label RowThreeCaption;
        private Label RowFourCaption;
        private Label RowThreeValue;
        private Label RowFourValue;
        private Label headerLabel01;
        private Label categoryBox;
        private Label endLabel;
        private Label codeBox;
        private Label firstPercentLabel;
        private Label firstPanel;
        private Label axisLabel;
        private Label blueRowLabel;
        private Label alphaRowLabel;
        private Label approvalBox;
        private Label checkBox;
        private Label firstNameBox;
        private Label eighthPanel;
        private Label cursorLabel;
        private Label blueMeanLabel;
        private Label alphaMeanLabel;
        private Charting.SparkChart autoHideCheckBox;
        private Label groupLabel;
        private Label meanLabel;
        private Label medianLabel;
        private Label modeLabel;
        private Label discountBox;
        private Label deviationLabel;
        private Label formatLabel;
        private Label grandTotalBox;
        private Label freightBox;
        private Label insuranceBox;
        private Label minimumLabel;
        private Label batchLabel;
        private Label countLabel;
        private Label percentileLabel;
        private Label captionLabel01;
        private Charting.SparkChart channelSwatch;
        private Label cancelButton;
        public Label OkButton;
        private z.ChoiceBox PrimaryButton;
        private Label TitleLabel;
        public z.ChoiceBox Header;
        public Label BackButton;
        private object ScaleLabel;
        private object HandlerTarget;
        /// <summary>
        /// Starts at (int.MinValue, int.MinValue), so it cannot match any real point until it is
        /// first assigned.
        /// </summary>
        private Point LastPoint;
        private object HeaderPanel;
        private object ContentPanel;
        private bool IsDragging;
        private int columnCount;
        private int rowCount;
        private int currentWidth;
        private object DividerPanel;
        private bool IsSuspended;
        private bool IsSelecting;
        private int SourceOffsetY;
        private int PreviousPosition;
        private int MinimumWidth;
        private int CurrentPosition;
        private static double AspectRatio;
        private object ActivePanel;
        private object DetailsPanel;
        private object ToolbarPanel;
        private object ItemTree;
        private object ButtonPanel;
        private object TopBarPanel;
        private object BottomBarPanel;
        private object toolTip;
        private object ItemList;
        private object errorLabel;
        private bool isPopulated;
        private bool hasPendingChanges;
        private object formatKey;
        private static int DefaultLeftMargin;
        private static int DefaultTopMargin;
        private static int MaxPageSize;
        private static int PageIndex;
        private static object cachedImage2;
        private static object cachedIcon;
        private static object cachedFont;
        private static object cachedBrush;
        private static bool isInitialized;
        private bool isActive;
        private object SeriesPanel;
        /// <summary>
        /// The constructor creates three rows whose inner arrays stay null, so any reader must
        /// allocate or null-check a row before indexing into it. SeriesTotals holds one entry per
        /// row.
        /// </summary>
        private long[][] SeriesValues;
        private long[] SeriesTotals;
        private object pendingImage;
        private object ContentHost;
        private object StatusLabel;
        private object HeaderLabel;
        private object NameLabel;
        private object ValueLabel;
        private object UnitLabel;
        private object CaptionLabel;
        private object CaptionValueLabel;
        private object CaptionUnitLabel;
        private object TitleLabel2;
        private object TitleValueLabel;
        private object TitleUnitLabel;
        private object FooterPanel;
        private object FooterTable;
        private object activeElement;
        private Point lastMousePosition;
        private ColorMode currentLayout;
        private ColorMode hsbMode;
        private bool isDragging;
        private Point dragOrigin;
        /// <summary>
        /// True from just before InitializeComponent until the constructor's finally block, so it
        /// is reset even if a setup step throws.
        /// </summary>
        private bool isBuilding;
        private object disposables;

        /// <summary>
        /// Win32 ShowScrollBar from user32. It returns nonzero on success; WndProc ignores the
        /// return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("USER32.DLL", EntryPoint = "ShowScrollBar")]
        private static extern int ShowScrollBar(nint handle, int bar, int show);

        /// <summary>
        /// A null from ResolveValue passes through as null. Any other non-string result throws
        /// InvalidCastException.
        /// </summary>
        private static string ReadText(object value)
        {
            return (string)ResolveValue(value);
        }

        /// <summary>
        /// Bar 3 is SB_BOTH and show 0 hides, so both scroll bars are hidden again before every
        /// message. This also undoes any scroll bars AutoScroll brings back. The two catches let
        /// the message still reach base.WndProc where user32 or its entry point is unavailable.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try { ShowScrollBar(GetControlHandle(this), 3, 0); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The order of steps matters. CreateLabels must run before InitializeControls and
        /// ApplyResourceText, because both use the fifth-row labels it creates. ResetLabelStyles
        /// runs after the text is applied. The resize handler is attached last, so HandleResize is
        /// not called for size changes during construction.
        /// </summary>
        public HistogramPanel(MainForm owner)
        {
            ResetAppState();
            exportMode = 14;
            LastPoint = new Point(int.MinValue, int.MinValue);
            currentWidth = 212;
            CurrentPosition = 220;
            formatKey = LookupString(172224);
            SeriesValues = new long[3][];
            SeriesTotals = new long[3];
            lastMousePosition = new Point(-1, -1);
            dragOrigin = new Point(-1, -1);
            // Runs before OwnerDocument is stored, so AttachToHost cannot rely on the owner being
            // set.
            AttachToHost(this);
            OwnerDocument = owner;
            isBuilding = true;
            try
            {
                InitializeComponent();
                SetControlFont(this, GetThemeValue());
                CreateLabels();
                SetAutoScroll(this, false);
                SetAutoScrollMinSize(this, Size.Empty);
                InitializeControls();
                InitializeLayout();
                SetUpTracker();
                InitializePanels();
                // Clamps the stored index to the item range. For example, DefaultLeftMargin 5 with
                // 3 items gives min(5, 2) = 2. With no items, min(5, -1) = -1, and MaxOf turns
                // that into 0.
                SetSelectedIndex(PrimaryButton, MaxOf(0, MinOf(DefaultLeftMargin, GetItemCount(GetComboItems(PrimaryButton)) - 1)));
                // Same clamp as the line above, using DefaultTopMargin and the Header box.
                SetSelectedIndex(Header, MaxOf(0, MinOf(DefaultTopMargin, GetItemCount(GetComboItems(Header)) - 1)));
                InitializeControls2();
                ApplyResourceText();
                ResetLabelStyles();
                ResetLabels();
                RefreshState();
                AddResizeHandler(this, new EventHandler(HandleResize));
            }
            finally
            {
                isBuilding = false;
            }
        }

        /// <summary>
        /// Each lookup key is applied to a group of up to three controls; for example, OkButton,
        /// alphaMeanLabel and captionLabel01 share one key. Only the two fifth-row captions and
        /// errorLabel are null-checked. Every other control listed here must already exist.
        /// </summary>
        private void ApplyResourceText()
        {
            SetControlText(this, WrapValue(LookupString(174986)));
            SetControlText(OkButton, WrapValue(LookupString(175018)));
            SetControlText(alphaMeanLabel, WrapValue(LookupString(175018)));
            SetControlText(captionLabel01, WrapValue(LookupString(175018)));
            SetControlText(RowTwoCaption, WrapValue(LookupString(175048)));
            SetControlText(firstNameBox, WrapValue(LookupString(175048)));
            SetControlText(batchLabel, WrapValue(LookupString(175048)));
            SetControlText(AltRowFourCaption, WrapValue(LookupString(175082)));
            SetControlText(cursorLabel, WrapValue(LookupString(175082)));
            SetControlText(percentileLabel, WrapValue(LookupString(175082)));
            SetControlText(RowThreeCaption, WrapValue(LookupString(175116)));
            SetControlText(codeBox, WrapValue(LookupString(175116)));
            SetControlText(modeLabel, WrapValue(LookupString(175116)));
            SetControlText(RowFourCaption, WrapValue(LookupString(175144)));
            SetControlText(endLabel, WrapValue(LookupString(175144)));
            SetControlText(medianLabel, WrapValue(LookupString(175144)));
            SetControlText(AltRowThreeCaption, WrapValue(LookupString(175172)));
            SetControlText(blueRowLabel, WrapValue(LookupString(175172)));
            SetControlText(grandTotalBox, WrapValue(LookupString(175172)));
            SetControlText(AltRowTwoCaption, WrapValue(LookupString(175214)));
            SetControlText(alphaRowLabel, WrapValue(LookupString(175214)));
            SetControlText(freightBox, WrapValue(LookupString(175214)));
            SetControlText(AltRowOneCaption, WrapValue(LookupString(175246)));
            SetControlText(approvalBox, WrapValue(LookupString(175246)));
            SetControlText(insuranceBox, WrapValue(LookupString(175246)));
            SetControlText(TitleLabel, WrapValue(LookupString(175278)));
            SetControlText(BackButton, WrapValue(LookupString(175308)));

            if (RowFiveCaption != null)
            {
                SetControlText(RowFiveCaption, WrapValue(LookupString(175342)));
            }

            if (AltRowFiveCaption != null)
            {
                SetControlText(AltRowFiveCaption, WrapValue(LookupString(175388)));
            }

            if (errorLabel != null)
            {
                SetControlText(errorLabel, WrapValue(LookupString(175420)));
                // Passes the text just assigned back to ConfigureLabel. It is read from the
                // control rather than reused from the lookup, so ConfigureLabel gets whatever
                // SetControlText stored.
                ConfigureLabel((Label)errorLabel, (string)GetControlText(errorLabel));
            }

            RefreshButtons();

            // SeriesPanel is not assigned in this constructor, so this step is skipped unless
            // something else has set it.
            if (SeriesPanel != null)
            {
                RefreshExportWorker(SeriesPanel);
            }
        }

        /// <summary>
        /// Gives the whole form the theme font first, then overrides it on the value-side labels
        /// listed below. Labels not in the array keep the theme font.
        /// </summary>
        private void ResetLabelStyles()
        {
            // ReleaseObject on the form runs before the font is set, so the theme font applies to
            // the form's state after that call.
            ReleaseObject(this);
            SetControlFont(this, GetThemeValue());

            Label[] labels = new Label[]
            {
                (Label)RowOneValue, (Label)RowTwoValue, (Label)RowThreeValue, (Label)RowFourValue, (Label)RowFiveValue,
                (Label)AltRowOneValue, (Label)AltRowTwoValue, (Label)AltRowThreeValue, (Label)AltRowFourValue, (Label)AltRowFiveValue,
                (Label)blueMeanLabel, (Label)checkBox, (Label)categoryBox, (Label)headerLabel01, (Label)eighthPanel,
                (Label)minimumLabel, (Label)meanLabel, (Label)groupLabel, (Label)countLabel
            };

            foreach (Label label in labels)
            {
                // Null entries are skipped, so a label that was never created does not stop the
                // rest from being styled.
                if (label != null)
                {
                    SetControlFont(label, GetLabelFont());
                }
            }
        }

        /// <summary>
        /// Sets the theme font only on labels, buttons, combo boxes, panels and group boxes. It
        /// then passes each direct child to ReleaseObject. This method never calls itself, so going
        /// deeper into the tree depends on what ReleaseObject does.
        /// </summary>
        private static void ApplyToControlTree(object target)
        {
            if (target == null)
            {
                return;
            }

            if (target is Label || target is Button || target is ComboBox || target is Panel || target is GroupBox)
            {
                SetControlFont(target, GetThemeValue());
            }

            // Each element is cast to Control by the foreach, so a non-Control element in the
            // collection throws InvalidCastException.
            foreach (Control child in (IEnumerable)GetControls(target))
            {
                ReleaseObject(child);
            }
        }

        /// <summary>
        /// Clearing the target and active element, and disposing the collection, run only on the
        /// disposing path. base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetTarget(null);
                SetActiveElement(null);
                // disposables is never assigned in the shown code, so this null check is what
                // keeps a panel that never filled it from throwing here.
                if (disposables != null)
                {
                    DisposeAll(disposables);
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeControls()
        {
            ActivePanel = null;
            // A dark background (42, 42, 42) with light gray text (208, 208, 208) is set on the
            // form before its children are moved onto it.
            SetBackColor(this, MakeColor(42, 42, 42));
            SetForeColor(this, MakeColor(208, 208, 208));
            // The fifth-row labels in this list were already added to this panel by CreateLabels,
            // so ReparentControls leaves them where they are.
            ReparentControls(new Control[]
            {
                (Control)ValueSource, (Control)autoHideCheckBox, (Control)channelSwatch, (Control)OkButton,
                (Control)RowOneValue, (Control)RowTwoCaption, (Control)RowTwoValue, (Control)RowThreeCaption,
                (Control)RowThreeValue, (Control)RowFourCaption, (Control)RowFourValue, (Control)RowFiveCaption,
                (Control)RowFiveValue, (Control)AltRowOneCaption, (Control)AltRowOneValue, (Control)AltRowTwoCaption,
                (Control)AltRowTwoValue, (Control)AltRowThreeCaption, (Control)AltRowThreeValue, (Control)AltRowFourCaption,
                (Control)AltRowFourValue, (Control)AltRowFiveCaption, (Control)AltRowFiveValue, (Control)alphaMeanLabel,
                (Control)blueMeanLabel, (Control)firstNameBox, (Control)checkBox, (Control)codeBox,
                (Control)categoryBox, (Control)endLabel, (Control)headerLabel01, (Control)approvalBox,
                (Control)axisLabel, (Control)alphaRowLabel, (Control)firstPanel, (Control)blueRowLabel,
                (Control)firstPercentLabel, (Control)cursorLabel, (Control)eighthPanel, (Control)captionLabel01,
                (Control)cancelButton, (Control)batchLabel, (Control)minimumLabel, (Control)modeLabel,
                (Control)meanLabel, (Control)medianLabel, (Control)groupLabel, (Control)insuranceBox,
                (Control)formatLabel, (Control)freightBox, (Control)deviationLabel, (Control)grandTotalBox,
                (Control)discountBox, (Control)percentileLabel, (Control)countLabel
            });
            // Runs after reparenting, so the action handler is added as a new child and is not in
            // the reparent list.
            CreateActionHandler();
        }

        /// <summary>
        /// Creates the fifth caption/value row in both columns. Captions start with looked-up text
        /// and values start empty, and all four are auto-sized. They are added to this panel in the
        /// order listed.
        /// </summary>
        private void CreateLabels()
        {
            AltRowFiveCaption = new Label();
            SetControlName(AltRowFiveCaption, LookupString(175458));
            SetControlText(AltRowFiveCaption, LookupString(175486));
            SetAutoSize(AltRowFiveCaption, true);

            AltRowFiveValue = new Label();
            SetControlName(AltRowFiveValue, LookupString(175504));
            SetControlText(AltRowFiveValue, string.Empty);
            SetAutoSize(AltRowFiveValue, true);

            RowFiveCaption = new Label();
            SetControlName(RowFiveCaption, LookupString(175534));
            SetControlText(RowFiveCaption, LookupString(175564));
            SetAutoSize(RowFiveCaption, true);

            RowFiveValue = new Label();
            SetControlName(RowFiveValue, LookupString(175578));
            SetControlText(RowFiveValue, string.Empty);
            SetAutoSize(RowFiveValue, true);

            AddControl(GetChildControls(this), AltRowFiveCaption);
            AddControl(GetChildControls(this), AltRowFiveValue);
            AddControl(GetChildControls(this), RowFiveCaption);
            AddControl(GetChildControls(this), RowFiveValue);
        }

        private void CreateActionHandler()
        {
            ScaleLabel = new ActionHandler();
            AddControl(GetChildControls(this), ScaleLabel);
        }

        /// <summary>
        /// A control owned by another parent is removed from that parent's collection first. A
        /// control already on this panel is left untouched, and null entries are skipped. The
        /// parent is read again after removal, so the control is added only if removal left it with
        /// no parent.
        /// </summary>
        private void ReparentControls(Control[] controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (Control control in controls)
            {
                if (control == null)
                {
                    continue;
                }

                if (GetParentControl(control) != null && GetParentControl(control) != (object)this)
                {
                    RemoveControl(GetControls(GetParentControl(control)), control);
                }

                if (GetParentControl(control) == null)
                {
                    AddControl(GetChildControls(this), control);
                }
            }
        }
    }
}

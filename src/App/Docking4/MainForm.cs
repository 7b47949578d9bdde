using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using App.Docking;
using App.Docking2;
using App.Docking3;
using App.Docking5;
using FileTools;
using Hosting;
using ImageFilters2;
using ImageViewer3;
using PropertyGridDocking;
using Rendering4;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4;

/// <summary>
/// The main window that hosts the user interface.
/// </summary>
public partial class MainForm : Form, IDockHost {
  /// <summary>
  /// This count is static, so one value is shared by every MainForm in the process.
  /// </summary>
  public static int InstanceCount;
  private static object CachedText;
  private static object CachedHint;
  private object DocumentTag;
  private int pendingIndex;
  public object Binder;
  private object pendingContent;
  private object CurrentItem;
  public object ActiveContent;
  private object activeContent;
  private object activeSession;
  private object currentRecord;
  private object imageInfoValue;
  private object activeDocument;
  private bool isDocked;
  private FilterPanel.DecodeRequest cachedDocument;
  private bool isDirty;
  private AnimatedImagePanel.DeviceState dockLayout;
  private bool hasSavedState;
  private FilterPanel.DecodeRequest pendingPart;
  private bool isBusy;
  private AnimatedImagePanel.DeviceState fallbackField;
  private bool hasSource;
  private int dockSide;
  private int bottomDockHeight;
  private int dockIndex;
  private int dockWidth;
  private object anchorSource;
  private object anchorTarget;
  private object hoverObject;
  private double opacity;
  private bool autoHide;
  private object captionText;
  private object formatArgB;
  public object ActiveContent2;
  private object LastSelected;
  private readonly List<ImageDockContent> allContents;
  private readonly List<ImageDockContent> contentList;
  private int activeCount;
  private object cachedItem;
  private object activePane;
  private object floatingCache;
  private object cachedDocument2;
  private object lastSource;
  private object pendingKey;
  private Rectangle lastBounds;
  private gg.ImageOptions floatingWindow;
  private int lastIndex;
  private int columnOffset;
  private int dockGripWidth;
  private int dockGripHeight;
  private int lastOffset;
  private object autoHidePane;
  private object documentPane;
  private object lastHandle;
  private Rectangle lastRegion;
  private gg.ImageOptions lastStatus;
  private int hashValue;
  private int lastClickX;
  private object pendingLabel;
  private object bottomAutoHidePane;
  private object activeSource;
  private Rectangle activeBounds;
  private gg.ImageOptions activeMode;
  private int activeIndex;
  private int activeLevel;
  private int activeOffset;
  private int activeLength;
  private int changeCount;
  private object currentItem;
  private object captionCache;
  private object iconCache;
  private object autoHideTarget;
  private object currentEntry;
  private object lastEntry;
  private int dragOffsetIndex;
  private bool isDragging;
  private int dragStartIndex;
  public object PreviewContent;
  public bool IsPreviewVisible;
  public bool IsPreviewLocked;
  private object commandArgs;
  private bool traceEnabled;
  private int minHeight;
  private object previewCacheA;
  private object previewCacheB;
  private object currentName;
  private bool isEnabled;
  private bool isMoving;
  private int resizeEdge;
  private bool isFloatingResizable;
  private bool isAutoHideEnabled;
  private bool ShowAll;
  private bool HasSelection;
  private bool isLayoutDirty;
  private bool isRedrawPending;
  private bool isFocusLocked;
  private bool isActivating;
  private bool isDeactivating;
  private int MaxPages;
  private int autoHideWidth;
  private int colorMask;
  private int gripOffsetX;
  private int dragMode;
  private int paddingHint;
  private object dockStateCache;
  private object contentStateCache;
  private bool isTabSelecting;
  private bool isShowingDiff;
  private bool isDiffAllowed;
  private bool isTabDragging;
  private bool isTabHovered;
  private object sourcePath;
  private object tabOverflowHandle;
  private object destinationPath;
  private object inputPaths;
  private bool ignoreErrors;
  private int tabScrollOffset;
  private int formatVersion;
  private int modeFlags;
  private int hitTestMargin;
  private int options;
  private int iconSize;
  private int batchSize;
  private bool isTabInitialized;
  private bool isTabLoaded;
  private bool isTabDisposed;
  private object contentHostCache;
  private object contentRenderCache;
  private object contentLayoutCache;
  private bool isContentDirty;
  private int borderWidth;
  private int contentHeight;
  private int contentX;
  private int autoHideDelay;
  private int contentMinWidth;
  private int captionHeight;
  private int contentMaxWidth;
  private int contentMaxHeight;
  private bool allowCache;
  private bool isContentEnabled;
  private bool isContentFocused;
  private ei.DemosaicMode dockState;
  private object outputFilter;
  private object colorCache;
  private object flashTimer;
  private object imageCache;
  private int flashCount;
  private object iconSource;
  private List<ImageDockContent> pages;
  private int pageIndex;
  private readonly bool enableNcPaint;
  private readonly bool enableNcActivate;
  private readonly object lockObject;
  private readonly List<string> hiddenNames;
  private bool isFlushing;
  private long lastTickA;
  private long lastTickB;
  private long lastTickC;
  private object lastTickOwner;
  private readonly bool allowDrag;
  private bool IsLocked;
  private bool deferredQueued;
  private int dockIndex2;
  private int isScheduled;
  private object hoverRegion;
  private object activeDocument2;
  private object autoHideTimer;
  private bool isActive;
  private int hoverIndexA;
  private int currentPage;
  private object currentItem2;
  private readonly object clock;
  private int captureX;
  private int attemptCount;
  private bool deferredLayout;
  private bool isCaptureEnabled;
  private bool isCaptureReleased;
  private Padding dockPadding;
  private bool floatFactoryLoaded;
  private bool isAutoSizeSuppressed;
  private bool isIconVisible;
  private bool isMenuVisible;
  private bool isToolbarVisible;
  private readonly HashSet<Form> childForms;
  private readonly HashSet<DockContent> dockedContents;
  private static readonly Color ActiveCaptionColor;
  private static readonly Color Charcoal;
  private static readonly Color ActiveCaptionColor2;
  private static readonly Color InactiveCaptionColor;
  private static readonly Color BorderColor;
  private static readonly Color BackdropColor;
  private static readonly Color Mist;
  private readonly bool AllowRedraw;
  private bool isPending;
  private bool isDeferred;
  private bool isClosing;
  private Point defaultLocation;
  private Size defaultSize;
  private bool isClientSizeChanged;
  private Rectangle bounds;
  private bool dummyCreated;
  private object refreshTimer;
  private object cachedActivePane;
  private int LastExtent;
  private bool isRedrawNeeded;
  private object hostObject;
  private bool isMaximizing;
  private bool isMaximizing2;
  private Rectangle hoverBounds;
  private readonly object cacheLock;
  private readonly Queue<QueuedCommand> pendingActions;
  private long actionTimestamp;
  private object actionTarget;
  private readonly int actionLimit;
  private int actionIndex;
  private bool isActionRunning;
  private bool isActionQueued;
  private int actionDepth;
  private int actionRetries;
  private object actionOwner;
  private AnimatedImagePanel.DeviceState leftDocument;
  private AnimatedImagePanel.DeviceState rightDocument;
  private bool allowResize;
  private FormWindowState previousWindowState;
  private bool isWindowStateChanged;
  private Rectangle previousBounds;
  private bool isMaximizable;
  private bool isLocked;
  private int deferCount;
  private int nestedSuspendCount;
  private int retryCount;
  private bool isRestoreNeeded;
  private bool isRestoreDone;
  private Size lastSize;
  private readonly List<IntPtr> childWindowHandles;
  private readonly List<Control> childControls;
  private readonly HashSet<Control> controlSet;
  private bool isControlAdded;
  private bool contentChanged;
  private object cachedSlot1;
  private object cachedSlot2;
  private object activeContent2;
  private object cachedSlot4;
  private object cachedSlot5;
  private readonly List<DockRecord> dockRecords;
  private readonly List<DockRecord> closedRecords;
  private Rectangle dropBounds;
  private Rectangle frameClip;
  private object fadeTimer;
  private object adorner;
  private int frameCount;
  private readonly List<ImageDockContent> dockItems;
  private readonly HashSet<ImageDockContent> collectedItems;
  private readonly List<ImageDockContent> candidateDocuments;
  private bool hasPendingLayout;
  private bool isLayoutPending;
  private int queueCounter;
  private bool isCaptionTracked;
  private bool isCaptionHot;
  private bool captureActive;
  private object captureOwner;
  private int captureMode;
  private bool IsHidden;
  private bool isMouseActive;
  private DragMode dragMode2;
  private Rectangle cachedBounds;
  private Rectangle anchorBounds;
  private int dragIndex;
  private IntPtr dragHandle;
  private bool isAttached;
  private bool isDirty2;
  private bool isDropAllowed;
  private bool isDropPending;
  private readonly HashSet<IntPtr> handleSet;
  private Point dragOrigin;
  private Point anchorPoint;
  private Point dragOffset;
  private bool isPressed;
  private object captureSource;
  private bool isDragging2;
  private bool isDirty3;
  private bool hookInstalled;
  private object contextMenu;
  private Point lastMouseLocation;
  private bool isTooltipVisible;
  private long clickDeadlineTicks;
  private bool isDragging3;
  private bool isCapturePending;
  private int hitTestCode;
  private Point dragOrigin2;
  private Rectangle lastRectangle;
  private object cachedSlot6;
  private object auxiliaryControl;
  private object cachedSlot8;
  private object ImageWriter;
  private object SelectedFormat;
  public object dockPanel;
  public object ContentHost;
  private object cachedSlot11;
  private object cachedSlot12;
  private object cachedSlot13;
  private object cachedSlot14;
  private object cachedSlot15;
  private object cachedSlot16;
  private object cachedSlot17;
  private object cachedSlot18;
  private object cachedSlot19;
  private object cachedSlot20;
  private object cachedSlot21;
  private object cachedSlot22;
  private object cachedSlot23;
  public object CachedSlot24;
  private object activeContent3;
  private object cachedSlot26;
  private object Theme;
  private object cachedSlot28;
  private readonly object cachedSlot29;
  private object ContentPanel;
  private object IconImage;
  private object cachedSlot32;
  private object cachedSlot33;
  private object cachedSlot34;
  private object authorLabel;
  private object cachedSlot36;
  private object cachedSlot37;
  private object cachedSlot38;
  private object cachedSlot39;
  private object cachedSlot40;
  private object cachedSlot41;
  public object CachedSlot42;
  private object cachedSlot43;
  private object cachedSlot44;
  private object cachedSlot45;
  private object cachedSlot46;
  private object autoHideToggle;
  private object ToolbarHost;
  private object cachedSlot49;
  private object VisibilityHost;
  private object cachedSlot51;
  private object cachedSlot52;
  private object cachedSlot53;
  private object cachedSlot54;
  private object cachedSlot55;
  private object cachedSlot56;
  private object cachedSlot57;
  private object cachedSlot58;
  private object cachedSlot59;
  private object cachedSlot60;
  private object cachedSlot61;
  private object cachedSlot62;
  private object cachedSlot63;
  private object cachedSlot64;
  private object cachedSlot65;
  private object BottomToolStrip;
  private object ZoomInButton;
  private object cachedSlot68;
  private object ZoomOutButton;
  private object FitWidthButton;
  private object ActualSizeButton;
  private object FitPageButton;
  private object RotateLeftButton;
  public object CachedSlot74;
  private object FlipButton;
  private object PrintButton;
  private object SaveButton;
  private object OpenButton;
  public object CachedSlot79;
  private object NextButton;
  private object PreviousButton;
  public object CachedSlot82;
  private object LastButton;
  private object ShowLabelsButton;
  public object CachedSlot85;
  private object cachedSlot86;
  private object LeftBadge;
  private object RightBadge;
  private object RightControl;
  private object cachedSlot90;
  private object cachedSlot91;
  private object cachedSlot92;
  private object cachedSlot93;
  private object cachedSlot94;
  private new object HelpButton;
  private object SettingsButton;
  private object ExportButton;
  private object ShareButton;
  private object ShowGridButton;
  private object SizeHost;
  private object CommentButton;
  private object cachedSlot102;
  private object Selection;
  private readonly List<ToolStripButton> buttons;
  private object cachedSlot104;
  private BitmapCacheKey activeSlot;
  private readonly Dictionary<ImageDockContent, BitmapCacheKey> contentToolMap;
  private readonly Dictionary<ImageDockContent, Dictionary<RenderMode, BitmapCacheKey>> contentToolStateMap;
  private object cachedSlot105;
  private object cachedSlot106;
  private object cachedBitmap;
  private readonly Dictionary<BitmapCacheKey, Bitmap> bitmapByKind;
  private object cachedSlot108;
  private object cachedSlot109;
  private RenderMode dockPosition;
  private int dockOffsetX;
  private int dockOffsetY;
  private int dockWidthA;
  private int dockHeightA;
  private int dockWidthB;
  private int bottomEdge;
  private int dockIndexC;
  private object RendererSource;
  private object cachedSlot111;
  private object cachedSlot112;
  private object cachedSlot113;
  private object cachedSlot114;
  private object blockLabel;
  private object cachedSlot116;
  private object cachedSlot117;
  private object cachedSlot118;
  private object cachedSlot119;
  private object cachedSlot120;
  private object cachedSlot121;
  private object cachedSlot122;
  /// <summary>
  /// The bottom toolbar. ConfigureToolStrip and InitializeComponents do nothing while it is null.
  /// </summary>
  private ToolStrip BottomControl;
  private object cachedSlot123;
  private object cachedSlot124;
  private object cachedSlot125;
  private object cachedSlot126;
  private object cachedSlot127;
  private object cachedSlot128;
  private object cachedSlot129;
  public object PublicSlot130;
  public object HeaderLabel;
  private object cachedSlot132;
  private object cachedSlot133;
  private object cachedSlot134;
  private object cachedSlot135;
  private object cachedSlot136;
  private object bottomPanel;
  private object cachedSlot138;
  private object bottomLabel;
  private object activeContentFactory;
  private object cachedSlot141;
  private object cachedSlot142;
  /// <summary>
  /// Despite its name, this is the tooltip component for the bottom toolbar. It is created once, by
  /// InitializeComponents.
  /// </summary>
  private System.Windows.Forms.ToolTip OverflowItem;
  private object LastHoveredItem;
  private object PressedItem;
  private object caption;
  /// <summary>
  /// Despite its name, this is a Timer, not a tooltip. Its interval follows the tooltip's initial
  /// delay, and its Tick runs OnLayoutChanged.
  /// </summary>
  private Timer ToolTip;
  /// <summary>
  /// Despite its name, this is a Timer. It ticks every 160 ms and runs OnMouseHoverCheck.
  /// </summary>
  private Timer PopupWindow;
  private object cachedSlot146;
  private object cachedSlot147;
  private object cachedSlot148;
  private object cachedSlot149;
  private object autoHidePane2;
  private object cachedSlot151;
  private object cachedSlot152;
  private object cachedSlot153;
  private object cachedSlot154;
  private object cachedSlot155;
  private object cachedSlot156;
  private object cachedSlot157;
  private object cachedSlot158;
  private object SearchButton;
  private object cachedSlot160;
  private object cachedSlot161;
  private bool isLayoutBuilt;
  private bool isInitialized;
  private bool isLoaded;
  private object StatusItem;
  public List<ImageDockContent> DockPanes;
  private object cachedSlot163;
  private object cachedSlot164;
  private Point anchorPoint2;
  private object cachedSlot165;
  private object cachedSlot166;
  private object cachedSlot167;
  private object exportPath;
  private long PaintEventCount;
  private long LayoutEventCount;
  private long ChildPaintCount;
  private long ChildLayoutCount;
  private long CaptionClickCount;
  private long TimerTickCount;
  private long ResizeCount;
  private long ActivateCount;
  private long HandleCreatedCount;
  private long DeactivateCount;
  private long MessageCount;
  private long NonClientCount;
  private long FocusCount;
  private readonly object layoutListener;
  private readonly object activationListener;
  private readonly object readonlySlot3;
  private readonly object clickListener;
  private readonly object keyListener;
  private readonly object paintListener;
  private bool cacheInvalid;
  private bool isCancelled;
  private static readonly object DefaultRenderer;
  private static readonly object ActivateTag;
  private static readonly object AlternateState;
  private static readonly object DefaultPen;
  private static readonly object DefaultIcon;
  private static readonly object DefaultLayout;

  /// <summary>
  /// Reads a window's style word; the form uses it with index -16 (GWL_STYLE). CharSet.Auto binds
  /// the Unicode entry point on Windows NT-based systems.
  /// </summary>
  [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
  public static extern int GetWindowLong(HandleRef hWnd, int nIndex);

  /// <summary>
  /// Writes the style word read by GetWindowLong. The new style must be built from the current
  /// value, or existing bits are lost.
  /// </summary>
  [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
  public static extern IntPtr SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

  [DllImport("USER32.DLL")]
  private static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

  [DllImport("USER32.DLL")]
  public static extern int SendMessage(IntPtr p0, int p1, int p2, int p3);

  [DllImport("USER32.DLL")]
  public static extern bool ReleaseCapture();

  [DllImport("USER32.DLL")]
  private static extern IntPtr SetCapture(IntPtr p0);

  [DllImport("USER32.DLL")]
  private static extern IntPtr GetCapture();

  [DllImport("USER32.DLL")]
  private static extern bool GetCursorPos(out CursorPoint p0);

  [DllImport("USER32.DLL")]
  private static extern short GetAsyncKeyState(int p0);

  [DllImport("USER32.DLL")]
  private static extern IntPtr WindowFromPoint(CursorPoint p0);

  [DllImport("USER32.DLL")]
  private static extern IntPtr GetForegroundWindow();

  [DllImport("USER32.DLL")]
  private static extern IntPtr GetAncestor(IntPtr p0, uint p1);

  [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
  private static extern int GetClassName(IntPtr p0, StringBuilder p1, int p2);

  [DllImport("USER32.DLL")]
  private static extern uint GetWindowThreadProcessId(IntPtr p0, out uint p1);

  [DllImport("USER32.DLL")]
  private static extern uint GetDpiForWindow(IntPtr p0);

  [DllImport("USER32.DLL")]
  private static extern IntPtr GetFocus();

  [DllImport("USER32.DLL")]
  private static extern bool EnumChildWindows(IntPtr p0, ChildWindowCallback p1, IntPtr p2);

  [DllImport("USER32.DLL")]
  private static extern bool IsWindow(IntPtr p0);

  [DllImport("USER32.DLL")]
  private static extern bool IsWindowVisible(IntPtr p0);

  [DllImport("USER32.DLL")]
  private static extern bool PrintWindow(IntPtr p0, IntPtr p1, uint p2);

  [DllImport("USER32.DLL", SetLastError = true)]
  private static extern bool SetWindowPos(IntPtr p0, IntPtr p1, int p2, int p3, int p4, int p5, uint p6);

  [DllImport("USER32.DLL", SetLastError = true)]
  private static extern bool GetWindowRect(IntPtr p0, out IntQuad p1);

  [DllImport("USER32.DLL", SetLastError = true)]
  private static extern bool GetWindowPlacement(IntPtr p0, ref LayoutRecord p1);

  [DllImport("USER32.DLL", SetLastError = true)]
  private static extern bool SetWindowPlacement(IntPtr p0, ref LayoutRecord p1);

  [DllImport("USER32.DLL")]
  private static extern int GetSystemMetrics(int p0);

  [DllImport("USER32.DLL")]
  private static extern bool RedrawWindow(IntPtr p0, IntPtr p1, IntPtr p2, uint p3);

  [DllImport("USER32.DLL")]
  private static extern bool RedrawWindow(IntPtr p0, ref IntQuad p1, IntPtr p2, uint p3);

  [DllImport("USER32.DLL")]
  private static extern bool ShowWindow(IntPtr p0, int p1);

  [DllImport("USER32.DLL")]
  private static extern bool SetForegroundWindow(IntPtr p0);

  [DllImport("USER32.DLL")]
  private static extern bool IsWindowEnabled(IntPtr p0);

  /// <summary>
  /// Blocks until the Desktop Window Manager has finished composing the current frame.
  /// </summary>
  [DllImport("dwmapi.dll")]
  private static extern int DwmFlush();

  /// <summary>
  /// Sets a Desktop Window Manager attribute on a window. The value is passed by reference, and the
  /// last argument must be its size in bytes (4 for an int).
  /// </summary>
  [DllImport("dwmapi.dll")]
  public static extern int DwmSetWindowAttribute(IntPtr p0, DwmAttribute p1, ref int p2, int p3);

  /// <summary>
  /// Reading goes through EnsurePrimaryView, while writing only stores the value in pendingContent.
  /// The getter and setter do not touch the same field directly.
  /// </summary>
  public HistogramPanel GetDockPanelHost() {
    return EnsurePrimaryView();
  }

  public void SetDockPanelHost(HistogramPanel value) {
    pendingContent = value;
  }

  /// <summary>
  /// Reading goes through EnsureSecondaryView; writing stores the value in CurrentItem.
  /// </summary>
  public PreviewDockContent GetMainMenuSource() {
    return EnsureSecondaryView();
  }

  public void SetMainMenuSource(PreviewDockContent value) {
    CurrentItem = value;
  }

  /// <summary>
  /// Reading goes through EnsureGridView; writing stores the value in activeContent.
  /// </summary>
  public ToolDockContent GetStatusProvider() {
    return EnsureGridView();
  }

  public void SetStatusProvider(ToolDockContent value) {
    activeContent = value;
  }

  /// <summary>
  /// Reading goes through GetOrCreateOptionsDialog; writing stores the value in activeSession.
  /// </summary>
  public FilterPanel GetToolbarRenderer() {
    return GetOrCreateOptionsDialog();
  }

  public void SetToolbarRenderer(FilterPanel value) {
    activeSession = value;
  }

  /// <summary>
  /// Reading goes through GetOrCreateLayoutWindow; writing stores the value in currentRecord.
  /// </summary>
  public AnimatedImagePanel GetDockTheme() {
    return GetOrCreateLayoutWindow();
  }

  public void SetDockTheme(AnimatedImagePanel value) {
    currentRecord = value;
  }

  /// <summary>
  /// The getter goes through EnsureOutlineView; the setter stores into imageInfoValue.
  /// </summary>
  public FileDetailsForm imageinfocurrent {
    get {
      return EnsureOutlineView();
    }

    set {
      imageInfoValue = value;
    }
  }

  /// <summary>
  /// Reading goes through EnsureTextEditor; writing stores the value in activeDocument.
  /// </summary>
  public PropertyGridPanel GetFontProvider() {
    return EnsureTextEditor();
  }

  public void SetFontProvider(PropertyGridPanel value) {
    activeDocument = value;
  }

  /// <summary>
  /// Calls to this method, and the evaluation of their arguments, are removed at compile time
  /// unless DEBUG or WINDOW_TRANSITION_PROFILE is defined. Do not put needed side effects in the
  /// argument expression.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("WINDOW_TRANSITION_PROFILE")]
  private void TraceDebug(string e) {}

  /// <summary>
  /// Same rule: compiled away unless WINDOW_TRANSITION_PROFILE or DEBUG is defined.
  /// </summary>
  [System.Diagnostics.Conditional("WINDOW_TRANSITION_PROFILE")]
  [System.Diagnostics.Conditional("DEBUG")]
  private void TraceTransition(string e) {}

  /// <summary>
  /// Same rule as the other trace methods; argument expressions are not evaluated in builds without
  /// either symbol.
  /// </summary>
  [System.Diagnostics.Conditional("WINDOW_TRANSITION_PROFILE")]
  [System.Diagnostics.Conditional("DEBUG")]
  private void TraceProfile(string e) {}

  /// <summary>
  /// Returns exportPath as a string. A null field gives null. Any other non-string object in the
  /// field makes the cast throw InvalidCastException.
  /// </summary>
  public string Title {
    get {
      return (string) exportPath;
    }
  }

  /// <summary>
  /// Adds the system-menu (WS_SYSMENU, 0x80000) and minimize-box (WS_MINIMIZEBOX, 0x20000) bits to
  /// a window whose handle already exists. Index -16 is GWL_STYLE. The new bits are ORed onto the
  /// current style, so any bits already set stay set, and calling this again changes nothing.
  /// Reading Handle here creates the window handle if it does not exist yet.
  /// </summary>
  public void UpdateWindowStyles() {
    int sysMenu = 524288;
    int minimizeBox = 131072;
    // Read the current style first; writing only the two constants would clear every other style
    // bit the form depends on.
    int style = GetWindowLong(new HandleRef(this, Handle), -16);
    SetWindowLong(new HandleRef(this, Handle), -16, style | sysMenu | minimizeBox);
  }

  /// <summary>
  /// These style bits apply only when the handle is created or recreated. Use UpdateWindowStyles to
  /// add the system-menu and minimize bits to a window that is already live.
  /// </summary>
  protected override CreateParams CreateParams {
    get {
      CreateParams createParams = base.CreateParams;
      // Beyond the system menu and minimize box, this adds WS_MAXIMIZEBOX (0x10000) and
      // WS_THICKFRAME (0x40000). The borderless frame then gets the standard sizing border, the
      // taskbar minimize and restore, and maximize behaviour from Windows. The base style is kept
      // by ORing onto it.
      createParams.Style = createParams.Style | 524288 | 131072 | 65536 | 262144;
      return createParams;
    }
  }

  /// <summary>
  /// Gives the bottom toolbar a fixed 25-pixel height with no padding or margin, then wires its
  /// events. It does nothing when BottomControl is null.
  /// </summary>
  private void ConfigureToolStrip() {
    if (BottomControl == null)
      return;
    // AutoSize must be off, or the toolbar sizes itself to its items and ignores the fixed Height
    // set next.
    BottomControl.AutoSize = false;
    BottomControl.Height = 25;
    BottomControl.Stretch = true;
    BottomControl.Padding = Padding.Empty;
    BottomControl.Margin = Padding.Empty;
    // Items that do not fit go to the overflow button instead of being clipped.
    BottomControl.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
    // Event and tooltip wiring runs after the layout settings, so it applies to the toolbar in its
    // final configuration.
    InitializeComponents();
  }

  /// <summary>
  /// Wires the bottom toolbar's mouse events to the form's own tooltip and hover logic. It may run
  /// more than once. Each handler is removed before it is added, so repeated calls leave exactly
  /// one subscription per event instead of firing handlers twice. The tooltip and the two timers
  /// are created only on the first call.
  /// </summary>
  private void InitializeComponents() {
    if (BottomControl == null)
      return;
    // The built-in item tooltips are turned off so they do not show alongside the tooltip this
    // form drives itself.
    BottomControl.ShowItemToolTips = false;
    // Unsubscribing a handler that was never attached does nothing, so this block works on the
    // first call too.
    BottomControl.MouseUp -= new MouseEventHandler(OnItemMouseUp);
    BottomControl.MouseLeave -= new EventHandler(OnHostDeactivated);
    BottomControl.MouseMove -= new MouseEventHandler(OnItemMouseHover);
    BottomControl.MouseUp += new MouseEventHandler(OnItemMouseUp);
    BottomControl.MouseLeave += new EventHandler(OnHostDeactivated);
    BottomControl.MouseMove += new MouseEventHandler(OnItemMouseHover);
    // Item wiring runs on every call, before the early return below. Items added after the first
    // call are still hooked up.
    WireToolItems();
    // If the tooltip already exists, its timers were created with it on an earlier call, so both
    // are skipped.
    if (OverflowItem != null)
      return;
    OverflowItem = new System.Windows.Forms.ToolTip();
    // Hover 500 ms before the tooltip first appears, 100 ms between tooltips when moving across
    // items, and 5000 ms before it hides.
    OverflowItem.InitialDelay = 500;
    OverflowItem.ReshowDelay = 100;
    OverflowItem.AutoPopDelay = 5000;
    // The tooltip shows even while the form is not the active window.
    OverflowItem.ShowAlways = true;
    ToolTip = new Timer();
    // The tick interval is tied to the tooltip's initial delay (500 ms). Changing InitialDelay
    // above changes this timer too, but only for instances created afterwards.
    ToolTip.Interval = OverflowItem.InitialDelay;
    ToolTip.Tick += new EventHandler(OnLayoutChanged);
    PopupWindow = new Timer();
    // A 160 ms interval for the hover check, shorter than the tooltip delay so hover changes are
    // picked up before a tooltip would appear.
    PopupWindow.Interval = 160;
    PopupWindow.Tick += new EventHandler(OnMouseHoverCheck);
  }
}

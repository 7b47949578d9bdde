/*
 * Sets up the application's main docking window and its link to the Windows API. The constructor
 * creates the window's collections, records which thread created the window, builds the layout,
 * reads the start-up arguments and then registers a message filter. Each user32 and dwmapi import
 * sits behind a wrapper with the same name. When the native library or entry point is missing, the
 * wrapper answers from Windows Forms state or returns a fixed failure value. The public get and
 * set pairs hand out the dockable panels through Ensure… and GetOrCreate… methods, while each
 * setter only stores into a backing field. The window style is widened each time the handle is
 * created and can also be widened on demand, and the bottom tool strip is given a fixed size and
 * its own tooltip and timers.
 */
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
using Settings;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4;

/// <summary>
/// The main window that hosts the user interface.
/// </summary>
public partial class MainForm : Form, IDockHost {
  /// <summary>
  /// The main window for the start-up arguments: the menus, toolbars and dock panel are built
  /// here, and OnFormLoad later applies the theme, the saved settings and layout, then opens the
  /// files among the arguments.
  /// </summary>
  public MainForm(string[] args) {
    // Every collection field is readonly and is created here, before InitializeLayout2 and
    // ParseArguments run, so none of them is null during those calls or afterwards.
    allContents = new List<ImageDockContent>();
    contentList = new List<ImageDockContent>();
    hiddenNames = new List<string>();
    childForms = new HashSet<Form>();
    dockedContents = new HashSet<DockContent>();
    pendingActions = new Queue<QueuedCommand>();
    childWindowHandles = new List<IntPtr>();
    childControls = new List<Control>();
    controlSet = new HashSet<Control>();
    dockRecords = new List<DockRecord>();
    closedRecords = new List<DockRecord>();
    dockItems = new List<ImageDockContent>();
    collectedItems = new HashSet<ImageDockContent>();
    candidateDocuments = new List<ImageDockContent>();
    handleSet = new HashSet<IntPtr>();
    buttons = new List<ToolStripButton>();
    // These three maps chain by key type. The inner values of contentToolStateMap are
    // BitmapCacheKey, the same type bitmapByKind takes as its key, so a content and a RenderMode
    // lead to a key and the key leads to a Bitmap.
    contentToolMap = new Dictionary<ImageDockContent, BitmapCacheKey>();
    contentToolStateMap = new Dictionary<ImageDockContent, Dictionary<RenderMode, BitmapCacheKey>>();
    bitmapByKind = new Dictionary<BitmapCacheKey, Bitmap>();
    DockPanes = new List<ImageDockContent>();
    // Three bare object instances with nothing in them but their identity. Because the fields are
    // readonly, each instance stays the same for the window's lifetime.
    lockObject = new object();
    cacheLock = new object();
    cachedSlot29 = new object();
    // The stopwatch starts at construction, so its elapsed time is measured from when the window
    // was built. The field is typed object, so a reader must cast it back to Stopwatch.
    clock = System.Diagnostics.Stopwatch.StartNew();
    // Commands queued from other threads run only on the thread that made the window.
    actionLimit = System.Threading.Thread.CurrentThread.ManagedThreadId;
    Binder = new WindowSettings();
    // The DockPanel library's DeserializeDockContent callback turns a persisted content string
    // into a content instance when a saved layout is loaded. Here it is bound to CreateDockContent
    // and kept in an object-typed field.
    DocumentTag = new DeserializeDockContent(CreateDockContent);
    cacheInvalid = true;
    // A null argument array is stored as an empty array, so commandArgs is never null.
    commandArgs = args ?? new string[0];
    // The stored placement is applied on load (ApplyWindowState, ToggleMaximize).
    AllowRedraw = true;
    // The layout is built before the arguments are parsed.
    InitializeLayout2();
    ParseArguments(args);
    // Keys meant for floating panes and other windows of the application pass this filter too.
    paintListener = new MessageFilter(this);
    // Application.AddMessageFilter registers the filter with the message pump of the calling
    // thread. The filter is registered last, after the menus, toolbars and dock panel exist, and
    // stays in place until it is removed with RemoveMessageFilter.
    Application.AddMessageFilter((IMessageFilter)paintListener);
  }

  /// <summary>
  /// A public static field, so a single value is shared by every MainForm in the process.
  /// </summary>
  public static int InstanceCount;
  private static string CachedText;
  private static string CachedHint;
  /// <summary>
  /// Typed object even though the constructor stores a DeserializeDockContent delegate here, so
  /// callers have to cast it.
  /// </summary>
  private object DocumentTag;
  private int pendingIndex;
  public WindowSettings Binder;
  private HistogramPanel pendingContent;
  private ToolDockContent CurrentItem;
  public global::Docking.Views.DocumentPanel ActiveContent;
  private PreviewDockContent activeContent;
  private FilterPanel activeSession;
  private AnimatedImagePanel currentRecord;
  private FileDetailsForm imageInfoValue;
  private PropertyGridPanel activeDocument;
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
  private string pendingLabel;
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
  private System.Threading.CancellationTokenSource iconCache;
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
  private string currentName;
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
  private string[] inputPaths;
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
  private string[] contentLayoutCache;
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
  private string outputFilter;
  private string[] colorCache;
  private Timer flashTimer;
  private object imageCache;
  private int flashCount;
  private Timer iconSource;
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
  /// <summary>
  /// Commands queued by other threads wait here. The constructor creates the queue and records the
  /// owning thread id in actionLimit.
  /// </summary>
  private readonly Queue<QueuedCommand> pendingActions;
  private long actionTimestamp;
  private Timer actionTarget;
  /// <summary>
  /// Holds the managed thread id of the thread that ran the constructor, which is the thread that
  /// owns the window handle.
  /// </summary>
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
  private OverlayWindow activeContent2;
  private Bitmap cachedSlot4;
  private object cachedSlot5;
  private readonly List<DockRecord> dockRecords;
  private readonly List<DockRecord> closedRecords;
  private Rectangle dropBounds;
  private Rectangle frameClip;
  private Timer fadeTimer;
  private Form adorner;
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
  private Timer contextMenu;
  private Point lastMouseLocation;
  private bool isTooltipVisible;
  private long clickDeadlineTicks;
  private bool isDragging3;
  private bool isCapturePending;
  private int hitTestCode;
  private Point dragOrigin2;
  private Rectangle lastRectangle;
  private Control cachedSlot6;
  private Panel auxiliaryControl;
  private Panel layoutPanel;
  private OpenFileDialog cachedSlot8;
  private SaveFileDialog ImageWriter;
  private string SelectedFormat;
  public DockPanel dockPanel;
  public StatusStrip ContentHost;
  private ToolStripStatusLabel cachedSlot11;
  private ToolStripStatusLabel cachedSlot12;
  private ToolStripStatusLabel cachedSlot13;
  private ToolStripStatusLabel cachedSlot14;
  private ToolStripStatusLabel cachedSlot15;
  private ToolStripStatusLabel cachedSlot16;
  private ToolStripStatusLabel cachedSlot17;
  private ToolStripStatusLabel cachedSlot18;
  private ToolStripStatusLabel cachedSlot19;
  private ToolStripStatusLabel cachedSlot20;
  private ToolStripStatusLabel cachedSlot21;
  private ToolStripStatusLabel cachedSlot22;
  private ToolStripStatusLabel cachedSlot23;
  public ToolStripStatusLabel CachedSlot24;
  private ToolStripContainer activeContent3;
  private System.ComponentModel.Container cachedSlot26;
  private ThemeBase Theme;
  private VisualStudioToolStripExtender cachedSlot28;
  private readonly object cachedSlot29;
  private SystemMenuStrip ContentPanel;
  private Image IconImage;
  private ToolStripMenuItem cachedSlot32;
  private ToolStripMenuItem cachedSlot33;
  private ToolStripMenuItem cachedSlot34;
  private ToolStripMenuItem authorLabel;
  private ToolStripMenuItem cachedSlot36;
  private ToolStripMenuItem cachedSlot37;
  private ToolStripMenuItem cachedSlot38;
  private ToolStripMenuItem cachedSlot39;
  private ToolStripMenuItem cachedSlot40;
  private ToolStripMenuItem cachedSlot41;
  public ToolStripMenuItem CachedSlot42;
  private ToolStripMenuItem cachedSlot43;
  private ToolStripMenuItem cachedSlot44;
  private ToolStripMenuItem cachedSlot45;
  private ToolStripMenuItem cachedSlot46;
  private ToolStripMenuItem autoHideToggle;
  private ToolStripMenuItem ToolbarHost;
  private ToolStripMenuItem cachedSlot49;
  private ToolStripMenuItem VisibilityHost;
  private ToolStripMenuItem cachedSlot51;
  private ToolStripMenuItem cachedSlot52;
  private ToolStripMenuItem cachedSlot53;
  private ToolStripMenuItem cachedSlot54;
  private ToolStripMenuItem cachedSlot55;
  private ToolStripMenuItem cachedSlot56;
  private ToolStripMenuItem cachedSlot57;
  private ToolStripMenuItem cachedSlot58;
  private ToolStripMenuItem cachedSlot59;
  private ToolStripMenuItem cachedSlot60;
  private ToolStripMenuItem cachedSlot61;
  private ToolStripMenuItem cachedSlot62;
  private ToolStripMenuItem cachedSlot63;
  private ContextMenuStrip cachedSlot64;
  private ToolStripMenuItem cachedSlot65;
  private ToolStrip BottomToolStrip;
  private ToolStripButton ZoomInButton;
  private ImageList cachedSlot68;
  private ToolStripButton ZoomOutButton;
  private ToolStripButton FitWidthButton;
  private ToolStripButton ActualSizeButton;
  private ToolStripButton FitPageButton;
  private ToolStripButton RotateLeftButton;
  public ToolStripButton CachedSlot74;
  private ToolStripButton FlipButton;
  private ToolStripButton PrintButton;
  private ToolStripButton SaveButton;
  private ToolStripButton OpenButton;
  public ToolStripButton CachedSlot79;
  private ToolStripButton NextButton;
  private ToolStripButton PreviousButton;
  public ToolStripButton CachedSlot82;
  private ToolStripButton LastButton;
  private ToolStripButton ShowLabelsButton;
  public ToolStripButton CachedSlot85;
  private object cachedSlot86;
  private Button LeftBadge;
  private NoFocusButton RightBadge;
  private NoFocusButton RightControl;
  private ToolStripMenuItem cachedSlot90;
  private ToolStripMenuItem cachedSlot91;
  private ToolStripMenuItem cachedSlot92;
  private ToolStripMenuItem cachedSlot93;
  private ToolStripMenuItem cachedSlot94;
  private new ToolStripButton HelpButton;
  private ToolStripButton SettingsButton;
  private ToolStripButton ExportButton;
  private ToolStripButton ShareButton;
  private ToolStripButton ShowGridButton;
  private ToolStripButton SizeHost;
  private ToolStripButton CommentButton;
  private ToolStripSeparator cachedSlot102;
  private object Selection;
  private readonly List<ToolStripButton> buttons;
  private object cachedSlot104;
  private BitmapCacheKey activeSlot;
  private readonly Dictionary<ImageDockContent, BitmapCacheKey> contentToolMap;
  private readonly Dictionary<ImageDockContent, Dictionary<RenderMode, BitmapCacheKey>> contentToolStateMap;
  private object cachedSlot105;
  private object cachedSlot106;
  private object cachedBitmap;
  /// <summary>
  /// Bitmaps looked up by BitmapCacheKey. Being readonly, the dictionary instance itself is never
  /// replaced, only its entries.
  /// </summary>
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
  private Items.ContextBinding RendererSource;
  private ToolStripMenuItem cachedSlot111;
  private ToolStripSeparator cachedSlot112;
  private ToolStripMenuItem cachedSlot113;
  private ToolStripMenuItem cachedSlot114;
  private ToolStripMenuItem blockLabel;
  private ToolStripMenuItem cachedSlot116;
  private ToolStripSeparator cachedSlot117;
  private ToolStripSeparator cachedSlot118;
  private ToolStripMenuItem cachedSlot119;
  private ToolStripSeparator cachedSlot120;
  private ToolStripSeparator cachedSlot121;
  private ToolStripSeparator cachedSlot122;
  private ToolStrip BottomControl;
  private ToolStripLabel cachedSlot123;
  private ToolStripLabel cachedSlot124;
  private ToolStripLabel cachedSlot125;
  private ToolStripLabel cachedSlot126;
  private ToolStripLabel cachedSlot127;
  private ToolStripLabel cachedSlot128;
  private ToolStripLabel cachedSlot129;
  public ToolStripLabel PublicSlot130;
  public ToolStripLabel HeaderLabel;
  private ToolStripButton cachedSlot132;
  private ToolStripButton cachedSlot133;
  private ToolStripButton cachedSlot134;
  private ToolStripButton cachedSlot135;
  private ToolStripButton cachedSlot136;
  private ToolStripButton bottomPanel;
  private ToolStripButton cachedSlot138;
  private ToolStripButton bottomLabel;
  private ToolStripButton activeContentFactory;
  private ToolStripLabel cachedSlot141;
  private ToolStripLabel cachedSlot142;
  private System.Windows.Forms.ToolTip OverflowItem;
  private ToolStripItem LastHoveredItem;
  private ToolStripItem PressedItem;
  private string caption;
  private Timer ToolTip;
  private Timer PopupWindow;
  private ToolStripDropDownButton cachedSlot146;
  private ToolStripMenuItem cachedSlot147;
  private ToolStripMenuItem cachedSlot148;
  private ToolStripMenuItem cachedSlot149;
  private ToolStripMenuItem autoHidePane2;
  private ToolStripMenuItem cachedSlot151;
  private ToolStripMenuItem cachedSlot152;
  private ToolStripMenuItem cachedSlot153;
  private ToolStripPanel cachedSlot154;
  private ToolStripPanel cachedSlot155;
  private ToolStripPanel cachedSlot156;
  private ToolStripPanel cachedSlot157;
  private ToolStripContentPanel cachedSlot158;
  private ToolStripButton SearchButton;
  private ToolStripButton cachedSlot160;
  private ToolStripButton cachedSlot161;
  private bool isLayoutBuilt;
  private bool isInitialized;
  private bool isLoaded;
  private Panel StatusItem;
  /// <summary>
  /// A public list created in the constructor. Code outside the form can add or remove entries
  /// directly, because the field hands out the list itself.
  /// </summary>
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
  private static readonly Image DefaultRenderer;
  private static readonly Image ActivateTag;
  private static readonly Image AlternateState;
  private static readonly Image DefaultPen;
  private static readonly Image DefaultIcon;
  private static readonly Image DefaultLayout;

  // Each user32 and dwmapi import below has a wrapper under the import's own name: on a system
  // without the library or the entry point (Mono) the wrapper answers from the toolkit or with a
  // failure value, so the job goes on.
  /// <summary>
  /// Reads a window's style word; the form uses it with index -16 (GWL_STYLE). CharSet.Auto binds
  /// the Unicode entry point on Windows NT-based systems.
  /// </summary>
  [DllImport("USER32.DLL", CharSet = CharSet.Auto, EntryPoint = "GetWindowLong")]
  private static extern int GetWindowLongNative(HandleRef hWnd, int nIndex);
  /// <summary>
  /// Only DllNotFoundException and EntryPointNotFoundException are caught here and in every wrapper
  /// below; any other exception from the native call reaches the caller. A result of 0 looks like a
  /// window with no style bits set.
  /// </summary>
  public static int GetWindowLong(HandleRef hWnd, int nIndex) {
    try {
      return GetWindowLongNative(hWnd, nIndex);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 0;
  }

  [DllImport("USER32.DLL", CharSet = CharSet.Auto, EntryPoint = "SetWindowLong")]
  private static extern IntPtr SetWindowLongNative(HandleRef hWnd, int nIndex, int dwNewLong);
  /// <summary>
  /// Returns IntPtr.Zero when user32 is missing, which is the same value the native call gives on
  /// failure, so a caller can't tell the two cases apart.
  /// </summary>
  public static IntPtr SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong) {
    try {
      return SetWindowLongNative(hWnd, nIndex, dwNewLong);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return IntPtr.Zero;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetGuiResources")]
  private static extern uint GetGuiResourcesNative(IntPtr hProcess, uint uiFlags);
  /// <summary>
  /// GetGuiResources counts the GDI or USER objects a process holds, depending on uiFlags. Without
  /// user32 the count reads 0.
  /// </summary>
  private static uint GetGuiResources(IntPtr hProcess, uint uiFlags) {
    try {
      return GetGuiResourcesNative(hProcess, uiFlags);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 0u;
  }

  [DllImport("USER32.DLL", EntryPoint = "SendMessage")]
  private static extern int SendMessageNative(IntPtr p0, int p1, int p2, int p3);
  /// <summary>
  /// The message is sent synchronously, so the call blocks until the target window has handled it.
  /// Without user32 nothing is sent and 0 comes back.
  /// </summary>
  public static int SendMessage(IntPtr p0, int p1, int p2, int p3) {
    try {
      return SendMessageNative(p0, p1, p2, p3);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 0;
  }

  [DllImport("USER32.DLL", EntryPoint = "ReleaseCapture")]
  private static extern bool ReleaseCaptureNative();
  /// <summary>
  /// Returns false without user32, the same as a failed release, so a caller that checks the result
  /// treats capture as still held.
  /// </summary>
  public static bool ReleaseCapture() {
    try {
      return ReleaseCaptureNative();
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "SetCapture")]
  private static extern IntPtr SetCaptureNative(IntPtr p0);
  /// <summary>
  /// Returns the previous capture window. IntPtr.Zero means no window had capture, and it is also
  /// what comes back when user32 is missing.
  /// </summary>
  private static IntPtr SetCapture(IntPtr p0) {
    try {
      return SetCaptureNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return IntPtr.Zero;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetCapture")]
  private static extern IntPtr GetCaptureNative();
  /// <summary>
  /// Returns IntPtr.Zero when no window of the calling thread has mouse capture, and also when
  /// user32 is missing.
  /// </summary>
  private static IntPtr GetCapture() {
    try {
      return GetCaptureNative();
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return IntPtr.Zero;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetCursorPos")]
  private static extern bool GetCursorPosNative(out CursorPoint p0);
  /// <summary>
  /// Without user32 the toolkit's Cursor.Position is used. It gives the same screen coordinates, so
  /// this wrapper always returns true on that path.
  /// </summary>
  private static bool GetCursorPos(out CursorPoint p0) {
    try {
      return GetCursorPosNative(out p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    p0 = new CursorPoint { X = Cursor.Position.X, Y = Cursor.Position.Y };
    return true;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetAsyncKeyState")]
  private static extern short GetAsyncKeyStateNative(int p0);
  /// <summary>
  /// When the native call succeeds, the full native result is passed through, including its low
  /// bit. The fallback sets only the high bit.
  /// </summary>
  private static short GetAsyncKeyState(int p0) {
    try {
      return GetAsyncKeyStateNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    // The mouse buttons and modifier keys as the toolkit reports them, high bit set when down.
    bool down = p0 == 1 ? (Control.MouseButtons & MouseButtons.Left) != 0
      : p0 == 2 ? (Control.MouseButtons & MouseButtons.Right) != 0
      : p0 == 16 ? (Control.ModifierKeys & Keys.Shift) != 0
      : p0 == 17 ? (Control.ModifierKeys & Keys.Control) != 0
      : p0 == 18 && (Control.ModifierKeys & Keys.Alt) != 0;
    // Only the codes 1, 2, 16, 17 and 18 are answered in the fallback; any other key code reads as
    // up. For example, p0 = 17 with Ctrl held gives 0x8000 cast to short, a negative value, so a
    // test for result < 0 works on both paths.
    return down ? unchecked((short)0x8000) : (short)0;
  }

  [DllImport("USER32.DLL", EntryPoint = "WindowFromPoint")]
  private static extern IntPtr WindowFromPointNative(CursorPoint p0);
  /// <summary>
  /// The fallback returns IntPtr.Zero for every point, so a caller sees no window under the cursor.
  /// </summary>
  private static IntPtr WindowFromPoint(CursorPoint p0) {
    try {
      return WindowFromPointNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return IntPtr.Zero;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetForegroundWindow")]
  private static extern IntPtr GetForegroundWindowNative();
  /// <summary>
  /// The fallback only knows this application's forms. Form.ActiveForm is null when another program
  /// is in front, and IntPtr.Zero is returned then.
  /// </summary>
  private static IntPtr GetForegroundWindow() {
    try {
      return GetForegroundWindowNative();
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return Form.ActiveForm == null ? IntPtr.Zero : Form.ActiveForm.Handle;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetAncestor")]
  private static extern IntPtr GetAncestorNative(IntPtr p0, uint p1);
  /// <summary>
  /// The fallback ignores the ancestor kind in p1 and always answers with the top-level control's
  /// handle. A handle that doesn't belong to a control of this process gives IntPtr.Zero.
  /// </summary>
  private static IntPtr GetAncestor(IntPtr p0, uint p1) {
    try {
      return GetAncestorNative(p0, p1);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return Control.FromHandle(p0) == null || Control.FromHandle(p0).TopLevelControl == null ? IntPtr.Zero : Control.FromHandle(p0).TopLevelControl.Handle;
  }

  [DllImport("USER32.DLL", CharSet = CharSet.Auto, EntryPoint = "GetClassName")]
  private static extern int GetClassNameNative(IntPtr p0, StringBuilder p1, int p2);
  /// <summary>
  /// CharSet.Auto marshals the StringBuilder as Unicode on NT-based Windows, and p2 is its capacity
  /// in characters. The fallback returns 0 characters and leaves the builder as it was.
  /// </summary>
  private static int GetClassName(IntPtr p0, StringBuilder p1, int p2) {
    try {
      return GetClassNameNative(p0, p1, p2);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 0;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetWindowThreadProcessId")]
  private static extern uint GetWindowThreadProcessIdNative(IntPtr p0, out uint p1);
  /// <summary>
  /// On the fallback path both the thread id that is returned and the process id put in p1 are 0.
  /// </summary>
  private static uint GetWindowThreadProcessId(IntPtr p0, out uint p1) {
    try {
      return GetWindowThreadProcessIdNative(p0, out p1);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    p1 = default;
    return 0u;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetDpiForWindow")]
  private static extern uint GetDpiForWindowNative(IntPtr p0);
  /// <summary>
  /// 96 is the standard 100 percent DPI, so without user32 callers scale by a factor of 1.
  /// </summary>
  private static uint GetDpiForWindow(IntPtr p0) {
    try {
      return GetDpiForWindowNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 96u;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetFocus")]
  private static extern IntPtr GetFocusNative();
  /// <summary>
  /// Returns the focus window of the calling thread's message queue. Without user32, IntPtr.Zero
  /// comes back, which looks like nothing having focus.
  /// </summary>
  private static IntPtr GetFocus() {
    try {
      return GetFocusNative();
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return IntPtr.Zero;
  }

  [DllImport("USER32.DLL", EntryPoint = "EnumChildWindows")]
  private static extern bool EnumChildWindowsNative(IntPtr p0, ChildWindowCallback p1, IntPtr p2);
  /// <summary>
  /// The fallback calls the callback for no child at all and returns false, so a caller that
  /// collects handles ends up with an empty result.
  /// </summary>
  private static bool EnumChildWindows(IntPtr p0, ChildWindowCallback p1, IntPtr p2) {
    try {
      return EnumChildWindowsNative(p0, p1, p2);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "IsWindow")]
  private static extern bool IsWindowNative(IntPtr p0);
  /// <summary>
  /// Without user32, a handle counts as a window only if it belongs to a control of this process.
  /// Handles from other processes read as invalid.
  /// </summary>
  private static bool IsWindow(IntPtr p0) {
    try {
      return IsWindowNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return Control.FromHandle(p0) != null;
  }

  [DllImport("USER32.DLL", EntryPoint = "IsWindowVisible")]
  private static extern bool IsWindowVisibleNative(IntPtr p0);
  /// <summary>
  /// The fallback reads the control's own Visible property. Handles that aren't controls of this
  /// process read as hidden.
  /// </summary>
  private static bool IsWindowVisible(IntPtr p0) {
    try {
      return IsWindowVisibleNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return Control.FromHandle(p0) != null && Control.FromHandle(p0).Visible;
  }

  [DllImport("USER32.DLL", EntryPoint = "PrintWindow")]
  private static extern bool PrintWindowNative(IntPtr p0, IntPtr p1, uint p2);
  /// <summary>
  /// The fallback draws nothing into the device context in p1 and returns false, so a caller that
  /// checks the result can tell that no picture was taken.
  /// </summary>
  private static bool PrintWindow(IntPtr p0, IntPtr p1, uint p2) {
    try {
      return PrintWindowNative(p0, p1, p2);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", SetLastError = true, EntryPoint = "SetWindowPos")]
  private static extern bool SetWindowPosNative(IntPtr p0, IntPtr p1, int p2, int p3, int p4, int p5, uint p6);
  /// <summary>
  /// SetLastError = true on the import means Marshal.GetLastWin32Error is valid right after a
  /// failed native call. The Mono check makes the result of the native call count only outside
  /// Mono.
  /// </summary>
  private static bool SetWindowPos(IntPtr p0, IntPtr p1, int p2, int p3, int p4, int p5, uint p6) {
    try {
      bool placed = SetWindowPosNative(p0, p1, p2, p3, p4, p5, p6);
      if (Type.GetType("Mono.Runtime") == null) return placed;
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    // Without user32 (Mono answers the call and does nothing) a window of this process is placed
    // through its bounds; flag 1 keeps the size (SWP_NOSIZE), flag 2 the position (SWP_NOMOVE).
    Control control = Control.FromHandle(p0);
    if (control == null) return false;
    // Worked case: p6 = 1 gives BoundsSpecified.Location only, so the window moves and keeps its
    // size. p6 = 3 sets neither part, yet the method still returns true.
    control.SetBounds(p2, p3, p4, p5, ((p6 & 2u) == 0 ? BoundsSpecified.Location : BoundsSpecified.None) | ((p6 & 1u) == 0 ? BoundsSpecified.Size : BoundsSpecified.None));
    return true;
  }

  [DllImport("USER32.DLL", SetLastError = true, EntryPoint = "GetWindowRect")]
  private static extern bool GetWindowRectNative(IntPtr p0, out IntQuad p1);
  /// <summary>
  /// The native rectangle covers the whole window, including its frame.
  /// </summary>
  private static bool GetWindowRect(IntPtr p0, out IntQuad p1) {
    try {
      return GetWindowRectNative(p0, out p1);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    Control control = Control.FromHandle(p0);
    // A child control gives its client area in screen coordinates. A Form's Bounds already are
    // screen coordinates and include the frame, which comes closer to the native result.
    Rectangle bounds = control == null ? Rectangle.Empty : control.RectangleToScreen(control.ClientRectangle);
    if (control is Form) bounds = control.Bounds;
    p1 = new IntQuad { Left = bounds.Left, Top = bounds.Top, Right = bounds.Right, Bottom = bounds.Bottom };
    // Returns false for a handle that doesn't belong to a control of this process, and the
    // rectangle is empty then.
    return control != null;
  }

  [DllImport("USER32.DLL", SetLastError = true, EntryPoint = "GetWindowPlacement")]
  private static extern bool GetWindowPlacementNative(IntPtr p0, ref LayoutRecord p1);
  /// <summary>
  /// The fallback returns false and leaves the record passed in by ref exactly as it was.
  /// </summary>
  private static bool GetWindowPlacement(IntPtr p0, ref LayoutRecord p1) {
    try {
      return GetWindowPlacementNative(p0, ref p1);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", SetLastError = true, EntryPoint = "SetWindowPlacement")]
  private static extern bool SetWindowPlacementNative(IntPtr p0, ref LayoutRecord p1);
  /// <summary>
  /// The fallback returns false and applies nothing, so the window keeps its current placement.
  /// </summary>
  private static bool SetWindowPlacement(IntPtr p0, ref LayoutRecord p1) {
    try {
      return SetWindowPlacementNative(p0, ref p1);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "GetSystemMetrics")]
  private static extern int GetSystemMetricsNative(int p0);
  /// <summary>
  /// Every metric reads 0 in the fallback, so a caller that sizes from these values gets zero-sized
  /// frames, borders or screens.
  /// </summary>
  private static int GetSystemMetrics(int p0) {
    try {
      return GetSystemMetricsNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 0;
  }

  [DllImport("USER32.DLL", EntryPoint = "RedrawWindow")]
  private static extern bool RedrawWindowNative(IntPtr p0, IntPtr p1, IntPtr p2, uint p3);
  /// <summary>
  /// This overload passes the update rectangle as a raw pointer. IntPtr.Zero there means the whole
  /// window, as the Windows API defines it.
  /// </summary>
  private static bool RedrawWindow(IntPtr p0, IntPtr p1, IntPtr p2, uint p3) {
    try {
      return RedrawWindowNative(p0, p1, p2, p3);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "RedrawWindow")]
  private static extern bool RedrawWindowNative(IntPtr p0, ref IntQuad p1, IntPtr p2, uint p3);
  /// <summary>
  /// This overload limits the redraw to the rectangle passed by ref, given in client coordinates.
  /// </summary>
  private static bool RedrawWindow(IntPtr p0, ref IntQuad p1, IntPtr p2, uint p3) {
    try {
      return RedrawWindowNative(p0, ref p1, p2, p3);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "ShowWindow")]
  private static extern bool ShowWindowNative(IntPtr p0, int p1);
  /// <summary>
  /// The native return value tells whether the window was visible before the call, not whether the
  /// call worked. The fallback returns false.
  /// </summary>
  private static bool ShowWindow(IntPtr p0, int p1) {
    try {
      return ShowWindowNative(p0, p1);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
  private static extern bool SetForegroundWindowNative(IntPtr p0);
  /// <summary>
  /// The fallback returns false and leaves the window order unchanged.
  /// </summary>
  private static bool SetForegroundWindow(IntPtr p0) {
    try {
      return SetForegroundWindowNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return false;
  }

  [DllImport("USER32.DLL", EntryPoint = "IsWindowEnabled")]
  private static extern bool IsWindowEnabledNative(IntPtr p0);
  /// <summary>
  /// The fallback counts a handle it can't match to a control as enabled, and otherwise reads the
  /// control's Enabled property.
  /// </summary>
  private static bool IsWindowEnabled(IntPtr p0) {
    try {
      return IsWindowEnabledNative(p0);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return Control.FromHandle(p0) == null || Control.FromHandle(p0).Enabled;
  }

  [DllImport("dwmapi.dll", EntryPoint = "DwmFlush")]
  private static extern int DwmFlushNative();
  /// <summary>
  /// Returns 0 (S_OK) without dwmapi, the same value as a successful flush, so callers go on as if
  /// the composition flush had completed.
  /// </summary>
  private static int DwmFlush() {
    try {
      return DwmFlushNative();
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return 0;
  }

  [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
  private static extern int DwmSetWindowAttributeNative(IntPtr p0, DwmAttribute p1, ref int p2, int p3);
  /// <summary>
  /// -1 is a negative HRESULT and so a failure code. Without dwmapi the attribute is not applied
  /// and callers see a failure.
  /// </summary>
  public static int DwmSetWindowAttribute(IntPtr p0, DwmAttribute p1, ref int p2, int p3) {
    try {
      return DwmSetWindowAttributeNative(p0, p1, ref p2, p3);
    } catch (DllNotFoundException) {
    } catch (EntryPointNotFoundException) {
    }
    return -1;
  }

  /// <summary>
  /// The getter never reads pendingContent; it returns whatever EnsurePrimaryView returns.
  /// </summary>
  public HistogramPanel GetDockPanelHost() {
    return EnsurePrimaryView();
  }

  /// <summary>
  /// Only stores the value. The getter does not read this field directly.
  /// </summary>
  public void SetDockPanelHost(HistogramPanel value) {
    pendingContent = value;
  }

  /// <summary>
  /// Reading goes through EnsureSecondaryView; writing stores the value in activeContent, the
  /// field EnsureSecondaryView keeps the preview pane in.
  /// </summary>
  public PreviewDockContent GetMainMenuSource() {
    return EnsureSecondaryView();
  }

  public void SetMainMenuSource(PreviewDockContent value) {
    activeContent = value;
  }

  /// <summary>
  /// Reading goes through EnsureGridView; writing stores the value in CurrentItem, the field
  /// EnsureGridView keeps the status pane in.
  /// </summary>
  public ToolDockContent GetStatusProvider() {
    return EnsureGridView();
  }

  public void SetStatusProvider(ToolDockContent value) {
    CurrentItem = value;
  }

  /// <summary>
  /// Reading goes through GetOrCreateOptionsDialog, while writing only stores the value in
  /// activeSession.
  /// </summary>
  public FilterPanel GetToolbarRenderer() {
    return GetOrCreateOptionsDialog();
  }

  public void SetToolbarRenderer(FilterPanel value) {
    activeSession = value;
  }

  /// <summary>
  /// Reading goes through GetOrCreateLayoutWindow, while writing only stores the value in
  /// currentRecord.
  /// </summary>
  public AnimatedImagePanel GetDockTheme() {
    return GetOrCreateLayoutWindow();
  }

  public void SetDockTheme(AnimatedImagePanel value) {
    currentRecord = value;
  }

  /// <summary>
  /// Reading calls EnsureOutlineView, while writing only stores the value in imageInfoValue. This
  /// is the one pair written as a property rather than as get and set methods.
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
  /// Reading goes through EnsureTextEditor, while writing only stores the value in activeDocument.
  /// </summary>
  public PropertyGridPanel GetFontProvider() {
    return EnsureTextEditor();
  }

  public void SetFontProvider(PropertyGridPanel value) {
    activeDocument = value;
  }

  /// <summary>
  /// With Conditional attributes, the compiler drops every call and its argument expressions unless
  /// DEBUG or WINDOW_TRANSITION_PROFILE is defined. Even when a call is kept, the body does
  /// nothing.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("WINDOW_TRANSITION_PROFILE")]
  private void TraceDebug(string e) {}

  [System.Diagnostics.Conditional("WINDOW_TRANSITION_PROFILE")]
  [System.Diagnostics.Conditional("DEBUG")]
  private void TraceTransition(string e) {}

  [System.Diagnostics.Conditional("WINDOW_TRANSITION_PROFILE")]
  [System.Diagnostics.Conditional("DEBUG")]
  private void TraceProfile(string e) {}

  /// <summary>
  /// exportPath is object-typed, so a null field gives a null title, and a value that isn't a
  /// string makes the cast throw InvalidCastException.
  /// </summary>
  public string Title {
    get {
      return (string) exportPath;
    }
  }

  /// <summary>
  /// Reading the Handle property creates the window handle if it doesn't exist yet.
  /// </summary>
  public void UpdateWindowStyles() {
    int sysMenu = 524288;
    int minimizeBox = 131072;
    // The current style is read with GWL_STYLE and ORed with WS_SYSMENU and WS_MINIMIZEBOX. No bit
    // is cleared, and calling this a second time changes nothing.
    int style = GetWindowLong(new HandleRef(this, Handle), -16);
    SetWindowLong(new HandleRef(this, Handle), -16, style | sysMenu | minimizeBox);
  }

  /// <summary>
  /// Windows Forms reads CreateParams each time the handle is created, so these style bits are
  /// applied again after any handle re-creation, not only the first time.
  /// </summary>
  protected override CreateParams CreateParams {
    get {
      CreateParams createParams = base.CreateParams;
      // Adds WS_SYSMENU (0x80000), WS_MINIMIZEBOX (0x20000), WS_MAXIMIZEBOX (0x10000) and
      // WS_THICKFRAME (0x40000) on top of the base style. Together these give the window a system
      // menu, minimize and maximize buttons and a resizable border.
      createParams.Style = createParams.Style | 524288 | 131072 | 65536 | 262144;
      return createParams;
    }
  }

  private void ConfigureToolStrip() {
    // Without the bottom tool strip, nothing is configured and InitializeComponents isn't reached
    // from here.
    if (BottomControl == null)
      return;
    // AutoSize is turned off first, so the fixed height of 25 pixels set next is not recalculated
    // from the strip's items.
    BottomControl.AutoSize = false;
    BottomControl.Height = 25;
    BottomControl.Stretch = true;
    BottomControl.Padding = Padding.Empty;
    BottomControl.Margin = Padding.Empty;
    // HorizontalStackWithOverflow moves the items that don't fit onto the overflow drop-down
    // instead of wrapping them to another row.
    BottomControl.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
    InitializeComponents();
  }

  private void InitializeComponents() {
    if (BottomControl == null)
      return;
    // The strip's own item tooltips are turned off, leaving OverflowItem as the only tooltip shown
    // for the strip.
    BottomControl.ShowItemToolTips = false;
    // Each handler is removed before it is added, so calling this method more than once leaves
    // exactly one subscription per event. Removing a handler that was never added does nothing.
    BottomControl.MouseUp -= new MouseEventHandler(OnItemMouseUp);
    BottomControl.MouseLeave -= new EventHandler(OnHostDeactivated);
    BottomControl.MouseMove -= new MouseEventHandler(OnItemMouseHover);
    BottomControl.MouseUp += new MouseEventHandler(OnItemMouseUp);
    BottomControl.MouseLeave += new EventHandler(OnHostDeactivated);
    BottomControl.MouseMove += new MouseEventHandler(OnItemMouseHover);
    // WireToolItems runs on every call, before the check below, so it can run even when the
    // tooltip already exists.
    WireToolItems();
    // The tooltip and both timers are created only on the first call; later calls stop here.
    if (OverflowItem != null)
      return;
    OverflowItem = new System.Windows.Forms.ToolTip();
    OverflowItem.InitialDelay = 500;
    OverflowItem.ReshowDelay = 100;
    OverflowItem.AutoPopDelay = 5000;
    OverflowItem.ShowAlways = true;
    ToolTip = new Timer();
    // The hover timer uses the tooltip's InitialDelay, so with 500 ms the OnLayoutChanged tick
    // fires half a second after the timer starts. Neither timer is started here.
    ToolTip.Interval = OverflowItem.InitialDelay;
    ToolTip.Tick += new EventHandler(OnLayoutChanged);
    PopupWindow = new Timer();
    // The second timer ticks every 160 ms into OnMouseHoverCheck, once it is started.
    PopupWindow.Interval = 160;
    PopupWindow.Tick += new EventHandler(OnMouseHoverCheck);
  }
}

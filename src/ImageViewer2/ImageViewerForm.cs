/*
 * Shows two frame sequences side by side for comparison. Each side is either read from a file
 * through an ImageDecoder opened from a device state, or supplied by an IFrameSource. The public
 * and internal constructors fill in nulls and chain down to one of two full constructors. Each of
 * those runs the shared private constructor, stores its decoders or sources, and passes titles,
 * frame counts and sizes to InitializeCompare, which builds the view. Each side keeps its own
 * frame index: currentColumn for the left side and currentRow for the right. TryGetPageBitmap
 * turns the current index into a bitmap, and the diagnostics methods report on those bitmaps and
 * indices. ResumeRender and ReleaseOverlay start and stop a background playback thread and signal
 * a shared ManualResetEvent.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Animation;
using at;
using App.Docking3;
using App.Docking4;
using App.Docking5;
using App.Layout;
using Decoding2;
using ImageProcessing;
using Reading;

namespace ImageViewer2
{
    public partial class ImageViewerForm : Form
    {
        /// <summary>
        /// Holds the bitmap passed through SetPrimaryBitmap and GetPrimaryBitmap; it is stored as
        /// object and cast back to Bitmap on read.
        /// </summary>
        private object sourceImage;
        /// <summary>
        /// Backing store for GetSecondaryBitmap and SetSecondaryBitmap, also cast back to Bitmap on
        /// read.
        /// </summary>
        private object loadedImage;
        private object cachedThumbnail;
        /// <summary>
        /// Left side's frame width and height, followed by the right side's as RightMarginX and
        /// RightMarginY; all four are set from the sizes passed to InitializeCompare.
        /// </summary>
        private int sourceWidth;
        private int sourceHeight;
        private int RightMarginX;
        private int RightMarginY;
        /// <summary>
        /// Zoom of each side; InitializeCompare starts both at 1, the value at zoomSteps[8].
        /// </summary>
        private float zoomFactor;
        private float RightZoom;
        private System.Drawing.Point dragStart;
        private System.Drawing.Point dragCurrent;
        private bool dragFirstActive;
        private bool isSelecting;
        private bool dragActive;
        private System.Drawing.Point selectionStart;
        private System.Drawing.Point selectionEnd;
        /// <summary>
        /// Backing delegate for the handlers that AddChangedHandler and RemoveChangedHandler attach
        /// and detach; it is null while none are attached.
        /// </summary>
        private System.EventHandler zoomChanged;
        /// <summary>
        /// Seventeen zoom levels from 1/16 to 16, set in InitializeCompare; zoomIndex points into
        /// this table.
        /// </summary>
        private object zoomSteps;
        private int zoomIndex;
        /// <summary>
        /// Titles of the left and right sides: the decoder paths, or the frame source names.
        /// </summary>
        private object firstPath;
        private object bannerText;
        private object historyCursor;
        private object clipboardData;
        /// <summary>
        /// The owning MainForm; TryGetPageBitmap passes its snapshot to ProcessImageBytes when
        /// converting decoded bytes.
        /// </summary>
        private object sourceHandle;
        /// <summary>
        /// Frame count of the left side; bufferLength is the right side's count. Either may be
        /// zero.
        /// </summary>
        private int columns;
        private int bufferLength;
        /// <summary>
        /// Number of playback steps, returned by GetRotationAngle: the larger of the two frame
        /// counts, never below 1.
        /// </summary>
        private int rotationAngle;
        /// <summary>
        /// True when the two sides have different frame counts; returned by IsPanning.
        /// </summary>
        private bool axesDiffer;
        private object statusText;
        /// <summary>
        /// Zero-based current frame of the left side (currentColumn) and of the right side
        /// (currentRow). Both stay at -1 until InitializeCompare sets them to 0.
        /// </summary>
        private int currentColumn = -1;
        private int currentRow = -1;
        /// <summary>
        /// Bytes per frame of the left and right decoders, taken from GetBufferSize; TryReadChunk
        /// sizes its buffer from these values.
        /// </summary>
        private long expectedLength;
        private long elapsedTicks;
        /// <summary>
        /// Left and right decoders (lastInput, baseLayer), then left and right frame sources
        /// (lastInputMark, activeSource). The device-state constructor fills the first pair and the
        /// frame-source constructor fills the second.
        /// </summary>
        private object lastInput;
        private object baseLayer;
        private object lastInputMark;
        private object activeSource;
        private object cursorLayer;
        private object hintLayer;
        private object leftLayer;
        private object overlayWorkingBitmap;
        private object frameBitmapA;
        private object frameBitmapB;
        /// <summary>
        /// Per-side defaults set once in the private constructor: adjustments in the two brushes,
        /// layouts in the two pens, and dock contents (cachedResult left, cachedHandle right).
        /// ResolveTarget falls back to the adjustments.
        /// </summary>
        private readonly object defaultLeftBrush;
        private readonly object defaultRightBrush;
        private readonly object defaultLeftPen;
        private readonly object defaultRightPen;
        private readonly object cachedResult;
        private readonly object cachedHandle;
        private Panel LeftImage;
        private Panel RightImage;
        private bool BothImagesLoaded;
        private bool NeedsRedraw;
        /// <summary>
        /// Device states of the left and right sides; TryGetPageBitmap sizes decoded bitmaps from
        /// their width and height.
        /// </summary>
        private AnimatedImagePanel.DeviceState leftDocument;
        private AnimatedImagePanel.DeviceState overlayDimensions;
        private bool ShowGuides;
        private static readonly object syncRoot;
        private static readonly bool isDiagnosticsEnabled;
        private static readonly ToolStripRenderer defaultHandler = new ButtonRenderer();
        private ToolStrip lastError;
        private ToolStrip lastWarning;
        private bool isBusy;
        private object busyToken;
        private long startTicks;
        private int dropCount;
        private int pageHeight;
        private int pageIndex;
        private int errorCount;
        private int minPageIndex;
        private int frameCount;
        private double elapsedMs;
        private double renderMillis;
        private double layoutMillis;
        private double drawMillis;
        private double anchorX;
        private double anchorY;
        private double paintMillis;
        private long frameCounter;
        private long droppedFrames;
        private long cacheBytes;
        private double averageFrameTime;
        /// <summary>
        /// The playback thread; it is null when none has been started, and again after
        /// ReleaseOverlay.
        /// </summary>
        private object activeFilter;
        /// <summary>
        /// Set to the form by ReleaseOverlay before it signals gridBrush.
        /// </summary>
        private object activeEffect;
        private int filterIndex;
        private long filterSeed;
        private int paletteIndex;
        /// <summary>
        /// Stopwatch tick at which the current one-second frame-rate window began; frameCount2
        /// counts the frames shown within that window.
        /// </summary>
        private long lastTick;
        private int frameCount2;
        private bool isFullscreen;
        private bool isMaximized;
        private bool isMinimized;
        private int dpiScale;
        private bool isReadyToCommit;
        private bool hasPendingChange;
        private bool isTargetValid;
        /// <summary>
        /// ManualResetEvent created unsignalled; ResumeRender and ReleaseOverlay both signal it.
        /// </summary>
        private readonly object gridBrush;
        /// <summary>
        /// HotkeyFilter for this form; PreFilterKey passes synthesized key messages to it.
        /// </summary>
        private readonly object hostContext;
        private object RefreshTimer;
        private bool isLoading;
        /// <summary>
        /// The form that CheckStateValid inspects; null means there is no valid instance.
        /// </summary>
        private static object activeInstance;
        private bool isClosing;
        private bool isLoadingPage;
        /// <summary>
        /// Starts true in InitializeCompare; IsNotLocked returns its negation.
        /// </summary>
        private bool IsLocked;
        private object firstPageHandle;
        private ToolStripPanel secondPageHandle;
        private ToolStripPanel horizontalScrollBar;
        private ToolStripPanel verticalScrollBar;
        private ToolStripPanel leftScrollHandle;
        private ToolStripContentPanel rightScrollHandle;
        private TableLayoutPanel mainLayout;
        private SplitContainer FallbackControl;
        private ScrollablePanels.FlickerFreePanel LeftPlaceholder;
        private ScrollablePanels.FlickerFreePanel RightPlaceholder;
        private ToolStrip FailureTarget;
        private ToolStrip ReleaseTarget;
        private ToolStrip footerToolStrip;
        private ToolStripLabel homeButton;
        private ToolStripButton backButton;
        private ToolStripButton forwardButton;
        private ToolStripButton panelHandle;
        private ToolStripButton buttonHandle;
        private ToolStripButton labelHandle;
        private ToolStripLabel footerControl;
        private ToolStripContainer ActiveHost;
        private ToolStripButton editHandle;
        private ToolStripButton addressItem;
        private ToolStripSeparator checkHandle;
        private ToolStripLabel borderControl;
        private ToolStripButton groupHandle;
        private ToolStripLabel bannerControl;
        private ToolStripLabel accentControl;
        private ToolStripButton gripHandle;
        private ToolStripButton printItem;
        private ToolStripButton exitItem;
        private ToolStripButton canvasHandle;
        private ToolStripLabel openItem;
        private ToolStripLabel cursorHandle;
        private ToolStripButton iconHandle;
        private ToolStripButton copyItem;
        private ToolStripLabel brushHandle;
        private ToolStripButton penHandle;
        private ToolStripButton countField;
        private ToolStripButton fullscreenItem;

        // Windows API

        [DllImport("USER32.DLL", EntryPoint = "SendMessage")]
        private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

        [DllImport("USER32.DLL", EntryPoint = "ShowScrollBar")]
        private static extern int ShowScrollBar(nint hWnd, int bar, int show);

        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern uint timeBeginPeriod(uint period);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
        private static extern uint timeEndPeriod(uint period);

        /// <summary>
        /// Adds a handler without taking a lock. It combines the new handler with the delegate it
        /// last read, then uses CompareExchange to publish the result only if zoomChanged still
        /// holds that delegate. If another thread changed the field in between, CompareExchange
        /// returns the newer delegate and the loop retries with it, so neither thread's handler is
        /// lost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler h;
            var i = zoomChanged;

            while (true)
            {
                h = i;
                var j = (EventHandler)CombineHandlers(h, value);
                i = System.Threading.Interlocked.CompareExchange<EventHandler>(ref zoomChanged, j, h);
                // Reference comparison: a match means the field still held h at the moment of the
                // exchange, so j is now published.
                if ((object)i == (object)h)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Removes a handler using the same read, compute and CompareExchange retry loop as
        /// AddChangedHandler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler h;
            EventHandler i = zoomChanged;

            while (true)
            {
                h = i;
                EventHandler j = (EventHandler)RemoveHandler(h, value);
                i = System.Threading.Interlocked.CompareExchange<EventHandler>(ref zoomChanged, j, h);
                if ((object)i == (object)h)
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertToText(object value)
        {
            return (string)Translate(value);
        }

        /// <summary>
        /// True only when an active instance exists, has not been disposed and is visible. The
        /// disposed check short-circuits before visibility is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckStateValid()
        {
            var form = (ImageViewerForm)activeInstance;
            return form != null && !IsControlDisposed(form) && IsControlVisible(form);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool IsNotLocked()
        {
            return !IsLocked;
        }

        /// <summary>
        /// One-based position of the left frame for display. It is 0 before InitializeCompare,
        /// because currentColumn starts at -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int NextColumn()
        {
            return currentColumn + 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int NextRow()
        {
            return currentRow + 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool IsPanning()
        {
            return axesDiffer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int GetRotationAngle()
        {
            return rotationAngle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetTitleText()
        {
            return (string)statusText;
        }

        /// <summary>
        /// True when both images are loaded and no redraw is pending.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal bool CanUndo()
        {
            return BothImagesLoaded && !NeedsRedraw;
        }

        /// <summary>
        /// Wraps the key as a window message for this form's handle, with the key code in wParam,
        /// and lets the HotkeyFilter decide whether it is handled. Returns false when hostContext
        /// is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool PreFilterKey(Keys key)
        {
            Message message = CreateWindowMessage(GetControlWindowHandle(this), 256, new IntPtr((int)key), IntPtr.Zero);
            return hostContext != null && ((IMessageFilter)hostContext).PreFilterMessage(ref message);
        }

        /// <summary>
        /// Renders the given number of frames, then reports the positions, the counts and whether
        /// both indices are in range. The return value is that range check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TryBuildReport(int iterations, out string report)
        {
            bool columnValid, rowValid, bothValid;
            report = string.Empty;
            // A negative count renders nothing instead of failing.
            if (iterations < 0)
            {
                iterations = 0;
            }

            try
            {
                for (int x = 0; x < iterations; x++)
                {
                    RenderFrame2();
                }

                // Each index must lie in [0, count), with a count of 0 treated as 1. With columns
                // 0 and currentColumn 0, the left side is still valid; currentColumn -1, the value
                // before InitializeCompare, is not.
                columnValid = currentColumn >= 0 && currentColumn < MaxInt(1, columns);
                rowValid = currentRow >= 0 && currentRow < MaxInt(1, bufferLength);
                bothValid = columnValid & rowValid;
                // Positions are written one-based, and each value follows its resource-string
                // label.
                report = (string)ConcatStrings(new string[] { (string)ResolveResourceId(122820), (currentColumn + 1).ToString(), (string)ResolveResourceId(
                    122844), (currentRow + 1).ToString(), (string)ResolveResourceId(122872), columns.ToString(), (string)ResolveResourceId(
                    122898), bufferLength.ToString(), (string)ResolveResourceId(122926), NextPageNumber().ToString(), (string)ResolveResourceId(
                    122952), axesDiffer.ToString(), (string)ResolveResourceId(122976), (string)statusText, (string)ResolveResourceId(
                    122996), columnValid.ToString(), (string)ResolveResourceId(123026), rowValid.ToString(), (string)ResolveResourceId(123058), bothValid
                    .ToString() });
                return columnValid & rowValid;
            }
            catch (Exception ex)
            {
                // Any exception from rendering or from building the report becomes a report of the
                // exception type name and message. The method then returns false instead of
                // throwing.
                report = (string)ConcatFour(ResolveResourceId(123102), GetMemberName(GetExceptionType(ex)), ResolveResourceId(123126), GetExceptionMessage(ex));
                return false;
            }
        }

        /// <summary>
        /// Reads the current frame of each side and reports whether each one loaded and looks
        /// non-blank. Returns true only when both sides pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool BuildDiagnosticsText(out string report)
        {
            string firstMessage, secondMessage;
            Bitmap firstBitmap, secondBitmap;
            bool firstLoaded, secondLoaded;
            string firstDescription = string.Empty, secondDescription = string.Empty;

            firstLoaded = TryGetPageBitmap(1, out firstBitmap, out firstMessage);
            secondLoaded = TryGetPageBitmap(2, out secondBitmap, out secondMessage);

            // A side with neither a decoder nor a frame source loads with a null bitmap and the
            // empty-page message. That case counts as passing without any pixels being sampled.
            bool firstEmpty = firstLoaded && firstBitmap == null && AreStringsEqual(firstMessage, ResolveResourceId(123134));
            bool secondEmpty = secondLoaded && secondBitmap == null && AreStringsEqual(secondMessage, ResolveResourceId(123134));
            // Otherwise a side passes only if it loaded and DescribeDimensions finds a sample
            // brighter than 4. Short-circuiting means a failed load never reaches the sampler and
            // keeps the empty description.
            bool firstOk = firstEmpty || (firstLoaded && DescribeDimensions(firstBitmap, out firstDescription));
            bool secondOk = secondEmpty || (secondLoaded && DescribeDimensions(secondBitmap, out secondDescription));

            // Empty sides get a fixed description in place of the sampler's summary.
            if (firstEmpty)
            {
                firstDescription = (string)ResolveResourceId(123160);
            }

            if (secondEmpty)
            {
                secondDescription = (string)ResolveResourceId(123160);
            }

            report = (string)ConcatStrings(new string[] { (string)ResolveResourceId(123170), firstLoaded.ToString(), (string)ResolveResourceId(123194), firstOk.ToString(),
                (string)ResolveResourceId(123224), firstMessage, (string)ResolveResourceId(123250), firstDescription, (string)ResolveResourceId(123276), secondLoaded.ToString(),
                (string)ResolveResourceId(123304), secondOk.ToString(), (string)ResolveResourceId(123336), secondMessage, (string)ResolveResourceId(123364), secondDescription });
            return firstOk & secondOk;
        }

        /// <summary>
        /// Reads one frame's raw bytes from a decoder into buffer. The caller's array is reused
        /// when its length already equals length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryReadChunk(object decoder, int index, long length, ref byte[] buffer, out string message)
        {
            message = string.Empty;
            // length must fit an int-indexed array, from 1 to int.MaxValue. Zero, negative or
            // larger values fail with a message and leave buffer untouched.
            if (decoder == null || length <= 0L || length > 2147483647L)
            {
                message = (string)ResolveResourceId(123466);
                return false;
            }

            int size = (int)length;
            // Any other size is replaced: a 1000-byte buffer for a 1200-byte frame becomes a new
            // 1200-byte array, and the caller receives the new array through ref.
            if (buffer == null || buffer.Length != size)
            {
                buffer = new byte[size];
            }

            string error;
            // On failure, the decoder's own error text is appended to a fixed prefix.
            if (!((ImageDecoder)decoder).TryRead(index, buffer, out error))
            {
                message = (string)ConcatTwo(ResolveResourceId(123498), error);
                return false;
            }

            message = (string)ResolveResourceId(123526);
            return true;
        }

        /// <summary>
        /// Samples a grid of roughly 32 by 32 pixels and summarises the brightest and the average
        /// brightness. Returns false for a missing or empty image, and for one whose brightest
        /// sample is 4 or less.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DescribeDimensions(object image, out string summary)
        {
            // Set before the checks so that every return leaves a summary.
            summary = (string)ResolveResourceId(123538);
            if (image == null || GetImageWidth(image) <= 0 || GetImageHeight(image) <= 0)
            {
                return false;
            }

            // Step sizes: a 640 by 480 image gives steps of 20 and 15, so 32 columns by 32 rows,
            // or 1024 samples. A side under 32 pixels divides to 0 and is clamped to step 1, so
            // every pixel along it is sampled.
            int stepX = MaxInt(1, GetImageWidth(image) / 32);
            int stepY = MaxInt(1, GetImageHeight(image) / 32);
            int maxBrightness = 0;
            long total = 0L;
            int samples = 0;

            for (int py = 0; py < GetImageHeight(image); py += stepY)
            {
                for (int px = 0; px < GetImageWidth(image); px += stepX)
                {
                    System.Drawing.Color color = GetBitmapPixel(image, px, py);
                    // A pixel's brightness is its largest channel, so pure red (255, 0, 0) counts
                    // as 255.
                    int brightness = MaxByte(color.R, MaxByte(color.G, color.B));
                    if (brightness > maxBrightness)
                    {
                        maxBrightness = brightness;
                    }

                    total += brightness;
                    samples++;
                }
            }

            // Integer average over all samples. Both dimensions were checked to be positive, so
            // the loops always take at least one sample; the guard only rules out division by
            // zero.
            int average = samples > 0 ? (int)(total / samples) : 0;
            summary = (string)ConcatStrings(new string[] { (string)ResolveResourceId(123550), maxBrightness.ToString(), (string)ResolveResourceId(123562), average.ToString(), (string)ResolveResourceId(123578), samples.ToString() });
            // The threshold of 4 means a frame of near-black noise still counts as blank.
            return maxBrightness > 4;
        }

        /// <summary>
        /// After normal handling of every message, hides the scroll bars of each placeholder panel
        /// whose handle exists, so any bars the panels show again are removed on the next message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (LeftPlaceholder != null && IsControlHandleCreated(LeftPlaceholder))
            {
                // ShowScrollBar with bar 3 and show 0 hides the horizontal and vertical bars
                // together. A missing USER32 or entry point is ignored, so the form still runs
                // without it.
                try { ShowScrollBar(GetControlWindowHandle(LeftPlaceholder), 3, 0); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
            }

            if (RightPlaceholder != null && IsControlHandleCreated(RightPlaceholder))
            {
                try { ShowScrollBar(GetControlWindowHandle(RightPlaceholder), 3, 0); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public Bitmap GetPrimaryBitmap()
        {
            return (Bitmap)sourceImage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPrimaryBitmap(Bitmap value)
        {
            sourceImage = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public Bitmap GetSecondaryBitmap()
        {
            return (Bitmap)loadedImage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetSecondaryBitmap(Bitmap value)
        {
            loadedImage = value;
        }

        /// <summary>
        /// Compares two device-state sides with no adjustments. Each level of the constructor chain
        /// calls InitializeSettings after the constructor it delegates to has returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner)
            : this(leftState, rightState, owner, (ImageAdjustments)null, (ImageAdjustments)null)
        {
            InitializeSettings();
        }

        /// <summary>
        /// Adds per-side adjustments; the layouts default to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments) : this(leftState, rightState, owner, leftAdjustments, rightAdjustments, (FrameLayout)null,
            (FrameLayout)null)
        {
            InitializeSettings();
        }

        /// <summary>
        /// Adds per-side layouts; the dock contents default to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments, FrameLayout leftLayout, FrameLayout rightLayout) : this(leftState,
            rightState, owner, leftAdjustments, rightAdjustments, leftLayout, rightLayout, (ImageDockContent)null, (ImageDockContent)null)
        {
            InitializeSettings();
        }

        /// <summary>
        /// Frame-source counterpart: adjustments are given, while layouts and dock contents default
        /// to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ImageViewerForm(IFrameSource leftSource, IFrameSource rightSource, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments) : this(leftSource, rightSource, owner, leftAdjustments, rightAdjustments, (FrameLayout)null,
            (FrameLayout)null)
        {
            InitializeSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ImageViewerForm(IFrameSource leftSource, IFrameSource rightSource, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments, FrameLayout leftLayout, FrameLayout rightLayout) : this(leftSource,
            rightSource, owner, leftAdjustments, rightAdjustments, leftLayout, rightLayout, (ImageDockContent)null, (ImageDockContent)null)
        {
            InitializeSettings();
        }

        /// <summary>
        /// Compares two YUV settings: each side reads its frames from the file that its settings
        /// name, and the main window's YUV panel converts them. A setting whose file cannot be
        /// opened fails the constructor with the reader's message.
        /// </summary>
        internal ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments, FrameLayout leftLayout, FrameLayout rightLayout, ImageDockContent leftContent, ImageDockContent rightContent)
            : this(owner, leftAdjustments, rightAdjustments, leftLayout, rightLayout, leftContent, rightContent)
        {
            // The device states are stored first; TryGetPageBitmap later needs their width and
            // height to build each side's bitmap.
            leftDocument = leftState;
            overlayDimensions = rightState;
            ImageDecoder leftDecoder = OpenDecoder(leftState);
            ImageDecoder rightDecoder;
            try
            {
                // If the right side cannot be opened, the already-open left decoder is disposed
                // before the exception propagates, so a failed constructor leaves no open decoder
                // behind.
                rightDecoder = OpenDecoder(rightState);
            }
            catch
            {
                leftDecoder.Dispose();
                throw;
            }
            lastInput = leftDecoder;
            baseLayer = rightDecoder;
            // Frame sizes in bytes for each side, used by TryReadChunk on every frame read.
            expectedLength = leftDecoder.GetBufferSize();
            elapsedTicks = rightDecoder.GetBufferSize();
            InitializeCompare(leftDecoder.GetPath(), rightDecoder.GetPath(), leftDecoder.FrameCount, rightDecoder.FrameCount, new Size(leftState.Width, leftState.Height), new Size(rightState.Width, rightState.Height));
        }

        /// <summary>
        /// Compares two frame sources; the form owns them from here on and disposes them when it
        /// closes.
        /// </summary>
        internal ImageViewerForm(IFrameSource leftSource, IFrameSource rightSource, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments, FrameLayout leftLayout, FrameLayout rightLayout, ImageDockContent leftContent, ImageDockContent rightContent)
            : this(owner, leftAdjustments, rightAdjustments, leftLayout, rightLayout, leftContent, rightContent)
        {
            // The sources are kept as given. No decoder is set, so TryGetPageBitmap asks these
            // sources for frames.
            lastInputMark = leftSource;
            activeSource = rightSource;
            InitializeCompare(leftSource.GetName(), rightSource.GetName(), leftSource.FrameCount, rightSource.FrameCount, new Size(leftSource.Width, leftSource.Height), new Size(rightSource.Width, rightSource.Height));
        }

        /// <summary>
        /// What both kinds of compare share: each side's default adjustments, layout and document,
        /// the playback signal and the window's hotkey filter.
        /// </summary>
        private ImageViewerForm(MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments, FrameLayout leftLayout, FrameLayout rightLayout, ImageDockContent leftContent, ImageDockContent rightContent)
        {
            // The readonly defaults and the event, filter and owner fields below can only be
            // assigned inside a constructor such as this one.
            InitializeSettings();
            defaultLeftBrush = leftAdjustments;
            defaultRightBrush = rightAdjustments;
            defaultLeftPen = leftLayout;
            defaultRightPen = rightLayout;
            cachedResult = leftContent;
            cachedHandle = rightContent;
            // Starts unsignalled; ResumeRender signals it.
            gridBrush = new ManualResetEvent(false);
            hostContext = new HotkeyFilter(this);
            sourceHandle = owner;
        }

        private static ImageDecoder OpenDecoder(AnimatedImagePanel.DeviceState state)
        {
            ImageDecoder decoder;
            string message;
            if (!Resolution.SourceResolver.TryResolveSource(state, out decoder, out message))
            {
                throw new InvalidOperationException(message);
            }
            return decoder;
        }

        /// <summary>
        /// Both sides open paused on their first frame at 100 % (level 8 of the zoom table), with
        /// panning on. The step count is the longer side's; sides of different lengths are
        /// recorded as such.
        /// </summary>
        private void InitializeCompare(string leftTitle, string rightTitle, int leftFrames, int rightFrames, Size leftSize, Size rightSize)
        {
            firstPath = leftTitle;
            bannerText = rightTitle;
            columns = leftFrames;
            bufferLength = rightFrames;
            // Step count: 300 left frames and 250 right frames give 300, with axesDiffer true; two
            // empty sides give 1.
            rotationAngle = MaxInt(MaxInt(1, columns), bufferLength);
            axesDiffer = columns != bufferLength;
            sourceWidth = leftSize.Width;
            sourceHeight = leftSize.Height;
            RightMarginX = rightSize.Width;
            RightMarginY = rightSize.Height;
            zoomSteps = new float[] { 1f / 16f, 1f / 12f, 1f / 8f, 1f / 6f, 1f / 4f, 1f / 3f, 1f / 2f, 2f / 3f, 1f, 1.5f, 2f, 3f, 4f, 6f, 8f, 12f, 16f };
            zoomIndex = 8;
            zoomFactor = RightZoom = 1f;
            dragFirstActive = true;
            IsLocked = true;
            // The frame indices move from -1 to 0 here, before any control or render call below
            // reads them.
            currentColumn = 0;
            currentRow = 0;
            // Controls are created only after all the fields above are set. The status text, both
            // renders and the layout follow once the controls exist.
            InitializeComponent();
            InitializeView();
            SetOutputText(ResolveResourceId(126758));
            RenderFrame();
            RenderOverlay();
            ApplyLayout();
        }

        static ImageViewerForm()
        {
            syncRoot = new object();
        }

        private void ShowPageLabel()
        {
            // Shows the left position as current/count, for example "1/300"; a side with no frames
            // shows "1/1".
            SetItemText(cursorHandle, NextColumn() + "/" + MaxInt(1, columns));
        }

        private void ShowRowLabel()
        {
            SetItemText(brushHandle, NextRow() + "/" + MaxInt(1, bufferLength));
        }

        private void ShowPageLabels()
        {
            ShowPageLabel();
            ShowRowLabel();
        }

        /// <summary>The frame numbers are painted before the frames, while playback keeps the UI thread busy.</summary>
        private void ResetControls()
        {
            InvalidateItem(cursorHandle);
            InvalidateItem(brushHandle);
        }

        /// <summary>
        /// The larger of the two one-based positions, written into the report from TryBuildReport.
        /// </summary>
        private int NextPageNumber()
        {
            return MaxInt(NextColumn(), NextRow());
        }

        /// <summary>
        /// True when either side has more than one frame.
        /// </summary>
        private bool IsMultiPage()
        {
            return HasMultipleColumns() || HasMultipleRows();
        }

        private bool HasMultipleColumns()
        {
            return columns > 1;
        }

        private bool HasMultipleRows()
        {
            return bufferLength > 1;
        }

        /// <summary>Moves both sides by the same number of frames; each wraps round its own length.</summary>
        private void ShiftOffsets(int delta)
        {
            // Sides of different lengths drift apart. With 300 and 250 frames, stepping +1 from
            // 249 on both sides gives 250 on the left and 0 on the right.
            currentColumn = WrapFrame(currentColumn + delta, columns);
            currentRow = WrapFrame(currentRow + delta, bufferLength);
        }

        /// <summary>
        /// Wraps any index into [0, count). C# % keeps the sign of the left operand, so -1 % 300 is
        /// -1; adding count and taking % again gives 299, and 300 gives 0. A count of 0 or less is
        /// treated as 1, which always yields 0.
        /// </summary>
        private static int WrapFrame(int index, int count)
        {
            count = MaxInt(1, count);
            return (index % count + count) % count;
        }

        /// <summary>
        /// Keeps the untranslated text for GetTitleText and the report, and shows the translated
        /// form on the strip label.
        /// </summary>
        private void SetOutputText(string text)
        {
            statusText = text;
            SetItemText(openItem, Translate(text));
        }

        /// <summary>Counts the frames shown in the current second of playback.</summary>
        private void MeasureFrameRate(long now)
        {
            // Compares against Stopwatch.Frequency, which is ticks per second, so now is expected
            // in Stopwatch ticks. Once a full second has passed since lastTick, the window
            // restarts at now with a count of zero.
            frameCount2++;
            if (now - lastTick >= System.Diagnostics.Stopwatch.Frequency)
            {
                lastTick = now;
                frameCount2 = 0;
            }
        }

        /// <summary>Starts the paced playback thread once and lets it run.</summary>
        private void ResumeRender()
        {
            // A new thread is created only when none exists or the last one has ended, so repeated
            // calls share one playback thread. As a background thread, it does not keep the
            // process alive at exit.
            if (activeFilter == null || !IsThreadAlive(activeFilter))
            {
                Thread thread = new Thread(new ThreadStart(RunLoop));
                SetThreadBackground(thread, true);
                activeFilter = thread;
                StartThread(thread);
            }
            BeginTimerPeriod();
            SignalEvent(gridBrush);
        }

        /// <summary>Stops the playback thread for good (the form is closing).</summary>
        private void ReleaseOverlay()
        {
            // The stop marker is set before the event is signalled, so anything that wakes on
            // gridBrush already sees it.
            activeEffect = this;
            SignalEvent(gridBrush);
            // The join is skipped when this runs on the playback thread itself, because a thread
            // cannot wait for its own end. Otherwise the wait is bounded by the 1000 passed to
            // JoinThreadFor, and activeFilter is cleared afterwards whether or not the thread has
            // finished.
            if (activeFilter != null && activeFilter != CurrentThreadObject())
            {
                JoinThreadFor(activeFilter, 1000);
            }
            activeFilter = null;
            EndTimerPeriod();
        }

        /// <summary>One tick after the window is shown: the native surfaces are tried once.</summary>
        private void ProcessPendingItems(object sender, EventArgs e)
        {
            // Stopping the timer first makes this handler run only once per start of RefreshTimer.
            StopTimer(RefreshTimer);
            TryPrepareImages();
        }

        private void RefreshIfNotBusy()
        {
            // A disposed form clears the loading flag and skips the refresh queue.
            if (IsControlDisposed(this))
            {
                isLoading = false;
                return;
            }
            ProcessRefreshQueue();
        }

        private void RefreshLayout(object sender, EventArgs e)
        {
            RefreshLayout();
        }

        private void RefreshLayout()
        {
            LayoutToolbar();
        }

        private void HandleSplitterMoved(object sender, SplitterEventArgs e)
        {
            RefreshLayout();
        }

        private void HandleResize(object sender, EventArgs e)
        {
            RefreshLayout();
        }

        /// <summary>
        /// Shown and Activated both request a refresh, with the two flags swapped.
        /// </summary>
        private void HandleFormShown(object sender, EventArgs e)
        {
            ScheduleRefresh(true, false);
        }

        private void HandleFormActivated(object sender, EventArgs e)
        {
            ScheduleRefresh(false, true);
        }

        /// <summary>
        /// Sizes the toolbar columns: the flip button sits over the splitter, the zoom buttons to
        /// its left, the playback buttons to its right; the left strip takes the room before them.
        /// </summary>
        private void LayoutToolbar()
        {
            // Needs the layout, both strips and at least five column styles. The first four
            // columns are sized here; the fifth keeps its own style and takes whatever room is
            // left.
            if (mainLayout == null || lastError == null || lastWarning == null || mainLayout.ColumnStyles.Count < 5)
            {
                return;
            }
            int zoomWidth = MeasureStrip(footerToolStrip);
            int flipWidth = MeasureStrip(lastError);
            int playWidth = MeasureStrip(lastWarning);
            // Centre of the splitter in layout pixels: the splitter distance plus half the
            // splitter width.
            int centre = FallbackControl.SplitterDistance + FallbackControl.SplitterWidth / 2;
            // The spacer is the smaller of two values: the room left of the centred flip button,
            // and the room left after all three strips; neither is allowed to go negative.
            // Splitter at 500 with width 4 gives centre 502. With zoom 120, flip 40, play 200 and
            // width 1000, the spacer is min(362, 640) = 362, which puts the flip button's middle
            // at 362 + 120 + 20 = 502. At width 500 the spacer drops to 140, so the strips still
            // fit.
            int spacer = MinInt(MaxInt(0, centre - zoomWidth - flipWidth / 2), MaxInt(0, mainLayout.ClientSize.Width - zoomWidth - flipWidth - playWidth));
            int[] widths = { spacer, zoomWidth, flipWidth, playWidth };
            for (int index = 0; index < widths.Length; index++)
            {
                mainLayout.ColumnStyles[index].SizeType = SizeType.Absolute;
                mainLayout.ColumnStyles[index].Width = widths[index];
            }
            // Applies the new widths immediately.
            mainLayout.PerformLayout();
        }

        /// <summary>
        /// Sums the widths of the available items only, each including its horizontal margin;
        /// unavailable items add nothing.
        /// </summary>
        private static int MeasureStrip(ToolStrip strip)
        {
            int width = 0;
            foreach (ToolStripItem item in strip.Items)
            {
                if (item.Available)
                {
                    width += item.Width + item.Margin.Horizontal;
                }
            }
            return width;
        }

        /// <summary>
        /// The frame a side shows now, as a bitmap (page 1 is the left side, 2 the right); a side
        /// with nothing to read reports the empty-page message.
        /// </summary>
        private bool TryGetPageBitmap(int page, out Bitmap bitmap, out string message)
        {
            // Page 1 selects the left side; any other value selects the right.
            bool left = page == 1;
            bitmap = null;
            object decoder = left ? lastInput : baseLayer;
            object source = left ? lastInputMark : activeSource;
            // The index is clamped to 0, which covers the -1 held before InitializeCompare.
            int index = MaxInt(0, left ? currentColumn : currentRow);
            // A decoder takes precedence over a frame source when both are set.
            if (decoder != null)
            {
                byte[] buffer = null;
                if (!TryReadChunk(decoder, index, left ? expectedLength : elapsedTicks, ref buffer, out message))
                {
                    return false;
                }
                AnimatedImagePanel.DeviceState state = left ? leftDocument : overlayDimensions;
                // The bitmap is sized from the side's device state and is not stored by the form;
                // on success it is handed to the caller.
                bitmap = new Bitmap(state.Width, state.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                // A negative result from the conversion disposes the bitmap and fails, while
                // message still holds TryReadChunk's success text.
                if (ProcessImageBytes(ReadSnapshot(sourceHandle), buffer, state, bitmap) < 0)
                {
                    bitmap.Dispose();
                    bitmap = null;
                    return false;
                }
                return true;
            }
            if (source != null)
            {
                return ((IFrameSource)source).TryGetFrame(index, out bitmap, out message);
            }
            // With neither a decoder nor a source, the method succeeds with a null bitmap and the
            // empty-page message; BuildDiagnosticsText treats this case as empty.
            message = ResolveResourceId(123134);
            return true;
        }

        /// <summary>The native image panels pass their mouse events on to the view under them.</summary>
        private void HandleLeftMouseDown(object sender, MouseEventArgs e)
        {
            // Coordinates are translated from the native panel to the placeholder before the view
            // handler runs.
            OnViewMouseDown(LeftPlaceholder, TranslateMouseEvent(e, LeftImage, LeftPlaceholder));
        }

        private void HandleLeftMouseMove(object sender, MouseEventArgs e)
        {
            OnViewMouseMove(LeftPlaceholder, TranslateMouseEvent(e, LeftImage, LeftPlaceholder));
        }

        private void HandleLeftMouseUp(object sender, MouseEventArgs e)
        {
            OnViewMouseUp(LeftPlaceholder, TranslateMouseEvent(e, LeftImage, LeftPlaceholder));
        }

        private void HandleLeftMouseClick(object sender, MouseEventArgs e)
        {
            // A click gives the form focus, so keyboard input goes to it.
            Focus();
        }

        private void HandleLeftMouseDoubleClick(object sender, MouseEventArgs e)
        {
            HandleMaximizeClick(LeftPlaceholder, TranslateMouseEvent(e, LeftImage, LeftPlaceholder));
        }

        private void HandleRightMouseDown(object sender, MouseEventArgs e)
        {
            // The right side routes to its own down, move, up and double-click handlers, again
            // with translated coordinates.
            HandleMouseDown(RightPlaceholder, TranslateMouseEvent(e, RightImage, RightPlaceholder));
        }

        private void HandleRightMouseMove(object sender, MouseEventArgs e)
        {
            HandleMouseDrag2(RightPlaceholder, TranslateMouseEvent(e, RightImage, RightPlaceholder));
        }

        private void HandleRightMouseUp(object sender, MouseEventArgs e)
        {
            HandleMouseUp2(RightPlaceholder, TranslateMouseEvent(e, RightImage, RightPlaceholder));
        }

        private void HandleRightMouseClick(object sender, MouseEventArgs e)
        {
            Focus();
        }

        private void HandleRightMouseDoubleClick(object sender, MouseEventArgs e)
        {
            HandleFullscreenClick(RightPlaceholder, TranslateMouseEvent(e, RightImage, RightPlaceholder));
        }

        /// <summary>
        /// Returns the adjustments for one side. When the dock content exists, is not disposed and
        /// has a Source2, the result comes from Source2.Clone2(true). Otherwise it is the default
        /// passed to the constructor, which may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageAdjustments ResolveTarget(bool useSecond)
        {
            ImageDockContent content = (ImageDockContent)(useSecond ? cachedHandle : cachedResult);
            ImageAdjustments fallback = (ImageAdjustments)(useSecond ? defaultRightBrush : defaultLeftBrush);

            if (content == null || IsControlDisposed(content) || content.Source2 == null)
            {
                return fallback;
            }

            ImageAdjustments copy = ((ImageAdjustments)content.Source2).Clone2(true);
            // When the content's entry is ready, the enabled, visible and lock states are set to
            // false on the result of Clone2, not on Source2 directly.
            if (IsEntryReady(content))
            {
                SetEnabledState(copy, false);
                SetVisibleState(copy, false);
                SetLockState(copy, false);
            }

            return copy;
        }

        /// <summary>
        /// True only for a FrameSourceBase that is marked ready; null or any other type gives
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsImageReference(object value)
        {
            FrameSourceBase source = value as FrameSourceBase;
            return source != null && IsMarkedReady(source);
        }

        /// <summary>
        /// Compares the left decoder field with the left frame source field through IsSameTarget;
        /// the right-side version pairs baseLayer with activeSource.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsLeftRegionVisible()
        {
            return IsSameTarget(lastInput, lastInputMark);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsRightRegionVisible()
        {
            return IsSameTarget(baseLayer, activeSource);
        }
    }
}

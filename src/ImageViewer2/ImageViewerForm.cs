using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Animation;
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
        private object sourceImage;
        private object loadedImage;
        private object cachedThumbnail;
        private int sourceWidth;
        private int sourceHeight;
        private int RightMarginX;
        private int RightMarginY;
        private float zoomFactor;
        private float RightZoom;
        private System.Drawing.Point dragStart;
        private System.Drawing.Point dragCurrent;
        private bool dragFirstActive;
        private bool isSelecting;
        private bool dragActive;
        private System.Drawing.Point selectionStart;
        private System.Drawing.Point selectionEnd;
        private System.EventHandler zoomChanged;
        private object zoomSteps;
        private int zoomIndex;
        private object firstPath;
        private object bannerText;
        private object historyCursor;
        private object clipboardData;
        private object sourceHandle;
        private int columns;
        private int bufferLength;
        private int rotationAngle;
        private bool axesDiffer;
        private object statusText;
        private int currentColumn = -1;
        private int currentRow = -1;
        private long expectedLength;
        private long elapsedTicks;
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
        private readonly object defaultLeftBrush;
        private readonly object defaultRightBrush;
        private readonly object defaultLeftPen;
        private readonly object defaultRightPen;
        private readonly object cachedResult;
        private readonly object cachedHandle;
        private object LeftImage;
        private object RightImage;
        private bool BothImagesLoaded;
        private bool NeedsRedraw;
        private AnimatedImagePanel.DeviceState leftDocument;
        private AnimatedImagePanel.DeviceState overlayDimensions;
        private bool ShowGuides;
        private static readonly object syncRoot;
        private static readonly bool isDiagnosticsEnabled;
        private static readonly object defaultHandler;
        private object lastError;
        private object lastWarning;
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
        private object activeFilter;
        private object activeEffect;
        private int filterIndex;
        private long filterSeed;
        private int paletteIndex;
        private long lastTick;
        private int frameCount2;
        private bool isFullscreen;
        private bool isMaximized;
        private bool isMinimized;
        private int dpiScale;
        private bool isReadyToCommit;
        private bool hasPendingChange;
        private bool isTargetValid;
        private readonly object gridBrush;
        private readonly object hostContext;
        private object RefreshTimer;
        private bool isLoading;
        private static object activeInstance;
        private bool isClosing;
        private bool isLoadingPage;
        private bool IsLocked;
        private object firstPageHandle;
        private object secondPageHandle;
        private object horizontalScrollBar;
        private object verticalScrollBar;
        private object leftScrollHandle;
        private object rightScrollHandle;
        private object mainLayout;
        private object FallbackControl;
        private object LeftPlaceholder;
        private object RightPlaceholder;
        private object FailureTarget;
        private object ReleaseTarget;
        private object footerToolStrip;
        private object homeButton;
        private object backButton;
        private object forwardButton;
        private object panelHandle;
        private object buttonHandle;
        private object labelHandle;
        private object footerControl;
        private object ActiveHost;
        private object editHandle;
        private object addressItem;
        private object checkHandle;
        private object borderControl;
        private object groupHandle;
        private object bannerControl;
        private object accentControl;
        private object gripHandle;
        private object printItem;
        private object exitItem;
        private object canvasHandle;
        private object openItem;
        private object cursorHandle;
        private object iconHandle;
        private object copyItem;
        private object brushHandle;
        private object penHandle;
        private object countField;
        private object fullscreenItem;

        // Windows API

        [DllImport("USER32.DLL", EntryPoint = "SendMessage")]
        private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

        [DllImport("USER32.DLL", EntryPoint = "ShowScrollBar")]
        private static extern int ShowScrollBar(nint hWnd, int bar, int show);

        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern uint timeBeginPeriod(uint period);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
        private static extern uint timeEndPeriod(uint period);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler h;
            // This is a lock-free add. It builds the combined delegate from a snapshot of the
            // field and stores it only if the field still holds that snapshot. If another thread
            // changed the field in between, the loop tries again with the newer value, so no
            // concurrent subscription is lost.
            var i = zoomChanged;

            while (true)
            {
                h = i;
                var j = (EventHandler)CombineHandlers(h, value);
                i = System.Threading.Interlocked.CompareExchange<EventHandler>(ref zoomChanged, j, h);
                // Reference equality is used here because CompareExchange returns the value it
                // actually found. Only an exact match proves the new delegate was stored.
                if ((object)i == (object)h)
                {
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler h;
            // This mirrors AddChangedHandler. The compare-and-swap loop retries until the removal
            // is applied to the value that was actually current.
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
            return (string)LookupValue(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckStateValid()
        {
            var form = (ImageViewerForm)activeInstance;
            // This is false when there is no current instance or when it has been disposed. A form
            // that exists but is hidden is also reported as invalid.
            return form != null && !IsControlDisposed(form) && IsControlVisible(form);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool IsNotLocked()
        {
            return !IsLocked;
        }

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal bool CanUndo()
        {
            // This holds only while both images are loaded and no redraw is pending.
            return BothImagesLoaded && !NeedsRedraw;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool PreFilterKey(Keys key)
        {
            // Message 256 is WM_KEYDOWN, and the key code goes in wParam. The hand-made message is
            // offered to the host filter as if the form had received that keystroke.
            Message message = CreateWindowMessage(GetControlHandle(this), 256, new IntPtr((int)key), IntPtr.Zero);
            // When there is no host context, the key is reported as not filtered.
            return hostContext != null && ((IMessageFilter)hostContext).PreFilterMessage(ref message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TryBuildReport(int iterations, out string report)
        {
            bool columnValid, rowValid, bothValid;
            report = string.Empty;
            // A negative iteration count is treated as zero, so no frames are rendered and only
            // the report is built.
            if (iterations < 0)
            {
                iterations = 0;
            }

            // Any exception from rendering or from building the report turns into a failure report
            // that holds the exception type name and message. The caller never sees the exception
            // itself.
            try
            {
                for (int x = 0; x < iterations; x++)
                {
                    RenderFrame2();
                }

                // currentColumn and currentRow start at -1, so the report is invalid until a
                // position has been set. MaxInt makes a zero count act as 1, which means index 0
                // still passes when columns or bufferLength is 0.
                columnValid = currentColumn >= 0 && currentColumn < MaxInt(1, columns);
                rowValid = currentRow >= 0 && currentRow < MaxInt(1, bufferLength);
                bothValid = columnValid & rowValid;
                // Positions are shown one-based. For example, currentColumn 0 prints as 1.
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
                report = (string)ConcatFour(ResolveResourceId(123102), GetMemberName(GetExceptionType(ex)), ResolveResourceId(123126), GetExceptionMessage(ex));
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool BuildDiagnosticsText(out string report)
        {
            string firstMessage, secondMessage;
            Bitmap firstBitmap, secondBitmap;
            bool firstLoaded, secondLoaded;
            string firstDescription = string.Empty, secondDescription = string.Empty;

            firstLoaded = TryGetPageBitmap(1, out firstBitmap, out firstMessage);
            secondLoaded = TryGetPageBitmap(2, out secondBitmap, out secondMessage);

            // A page counts as empty only when it was reported as loaded, has no bitmap, and
            // carries that specific message. Such a page passes without being sampled and gets a
            // fixed description in place of brightness figures.
            bool firstEmpty = firstLoaded && firstBitmap == null && AreStringsEqual(firstMessage, ResolveResourceId(123134));
            bool secondEmpty = secondLoaded && secondBitmap == null && AreStringsEqual(secondMessage, ResolveResourceId(123134));
            // The check short-circuits, so DescribeDimensions is not called for empty pages or for
            // pages that failed to load. Their descriptions stay as the empty string.
            bool firstOk = firstEmpty || (firstLoaded && DescribeDimensions(firstBitmap, out firstDescription));
            bool secondOk = secondEmpty || (secondLoaded && DescribeDimensions(secondBitmap, out secondDescription));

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
            // Non-short-circuit AND is used here. The report has already been built from both
            // results, and the method succeeds only if both pages pass.
            return firstOk & secondOk;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryReadChunk(object decoder, int index, long length, ref byte[] buffer, out string message)
        {
            message = string.Empty;
            // Anything above int.MaxValue is rejected, because a byte array cannot be larger than
            // that. Lengths of zero or less are rejected too.
            if (decoder == null || length <= 0L || length > 2147483647L)
            {
                message = (string)ResolveResourceId(123466);
                return false;
            }

            // The caller's buffer is reused when its length already matches. Otherwise it is
            // replaced, and the new array goes back to the caller through the ref parameter.
            int size = (int)length;
            if (buffer == null || buffer.Length != size)
            {
                buffer = new byte[size];
            }

            string error;
            // The decoder's error text is added to the failure message, so the caller sees why the
            // read failed.
            if (!((ImageDecoder)decoder).TryRead(index, buffer, out error))
            {
                message = (string)ConcatTwo(ResolveResourceId(123498), error);
                return false;
            }

            message = (string)ResolveResourceId(123526);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DescribeDimensions(object image, out string summary)
        {
            // The summary starts as the default text, so every early return still leaves the out
            // value set.
            summary = (string)ResolveResourceId(123538);
            if (image == null || GetImageWidth(image) <= 0 || GetImageHeight(image) <= 0)
            {
                return false;
            }

            // Sampling is limited to about a 32-by-32 grid. For example, a 1000-by-500 image gives
            // stepX 31 and stepY 15. The row and column loops then visit about 33 by 34 points,
            // not every pixel. MaxInt keeps the step at least 1 for images narrower or shorter
            // than 32 pixels.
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
                    // Brightness is the largest of the R, G and B channels, so a pure red or blue
                    // pixel counts as fully bright.
                    int brightness = MaxByte(color.R, MaxByte(color.G, color.B));
                    if (brightness > maxBrightness)
                    {
                        maxBrightness = brightness;
                    }

                    total += brightness;
                    samples++;
                }
            }

            // Integer division truncates the average. The zero-sample guard cannot trigger once
            // width and height are positive, but it keeps the method safe from division by zero.
            int average = samples > 0 ? (int)(total / samples) : 0;
            summary = (string)ConcatStrings(new string[] { (string)ResolveResourceId(123550), maxBrightness.ToString(), (string)ResolveResourceId(123562), average.ToString(), (string)ResolveResourceId(123578), samples.ToString() });
            // The bitmap only passes if at least one sampled pixel has a channel above 4. An image
            // that is all black or nearly black fails, even though the summary is still written.
            return maxBrightness > 4;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so anything it does to the placeholders is already in
            // place before the scroll bars are hidden.
            base.WndProc(ref m);

            // The handle check matters because ShowScrollBar needs a real window handle. Before
            // the placeholder creates its handle, there is nothing to hide yet.
            if (LeftPlaceholder != null && IsControlHandleCreated(LeftPlaceholder))
            {
                // Runs after every message the form handles, because the child controls can bring
                // their scroll bars back on later layout or resize messages. Bar value 3 is
                // SB_BOTH and show value 0 hides them, so both bars go away together.
                ShowScrollBar(GetControlWindowHandle(LeftPlaceholder), 3, 0);
            }

            if (RightPlaceholder != null && IsControlHandleCreated(RightPlaceholder))
            {
                ShowScrollBar(GetControlWindowHandle(RightPlaceholder), 3, 0);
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
        /// Each shorter overload passes nulls for the parameters it does not take and then calls
        /// InitializeSettings. Because InitializeSettings runs once for every constructor in the
        /// chain, it is called several times for one form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner)
            : this(leftState, rightState, owner, (ImageAdjustments)null, (ImageAdjustments)null)
        {
            InitializeSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments) : this(leftState, rightState, owner, leftAdjustments, rightAdjustments, (FrameLayout)null,
            (FrameLayout)null)
        {
            InitializeSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ImageViewerForm(AnimatedImagePanel.DeviceState leftState, AnimatedImagePanel.DeviceState rightState, MainForm owner, ImageAdjustments leftAdjustments, ImageAdjustments rightAdjustments, FrameLayout leftLayout, FrameLayout rightLayout) : this(leftState,
            rightState, owner, leftAdjustments, rightAdjustments, leftLayout, rightLayout, (ImageDockContent)null, (ImageDockContent)null)
        {
            InitializeSettings();
        }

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CountMatchingItems(object item, int limit)
        {
            // A null or disposed item counts as having no entries.
            if (item == null || IsControlDisposed(item))
            {
                return 0;
            }

            int count = 0;
            AnimationClip clip = (AnimationClip)GetEntryName(item);
            if (clip != null)
            {
                count = GetCharacterCount(clip);
            }
            else if (IsEntryValid(item))
            {
                count = GetEntryLength(item);
            }

            // Limit is raised to at least 1, and the count is capped at limit minus 1. For
            // example, with limit 10 and count 25 the result is 9. With limit 0 or 1 the result is
            // always 0.
            limit = MaxInt(1, limit);
            return MaxInt(0, MinInt(count, limit - 1));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageAdjustments ResolveTarget(bool useSecond)
        {
            // The second flag selects the right-hand content and defaults, and a false flag
            // selects the left-hand ones.
            ImageDockContent content = (ImageDockContent)(useSecond ? cachedHandle : cachedResult);
            ImageAdjustments fallback = (ImageAdjustments)(useSecond ? defaultRightBrush : defaultLeftBrush);

            // If the content is missing, disposed or has no Source2, the method returns the shared
            // default object itself, not a copy.
            if (content == null || IsControlDisposed(content) || content.Source2 == null)
            {
                return fallback;
            }

            // The adjustments are cloned, so changing enabled, visible or lock state below does
            // not affect the object held by the content.
            ImageAdjustments copy = ((ImageAdjustments)content.Source2).Clone2(true);
            // When the content reports ready, the copy has enabled, visible and lock all turned
            // off.
            if (IsEntryReady(content))
            {
                SetEnabledState(copy, false);
                SetVisibleState(copy, false);
                SetLockState(copy, false);
            }

            return copy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsImageReference(object value)
        {
            FrameSourceBase source = value as FrameSourceBase;
            return source != null && IsMarkedReady(source);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsLeftRegionVisible()
        {
            return AreEqualValues(lastInput, lastInputMark);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsRightRegionVisible()
        {
            return AreEqualValues(baseLayer, activeSource);
        }
    }
}

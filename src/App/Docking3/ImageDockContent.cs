/*
 * Wraps an attached animation player as dockable document content. AttachSource swaps in a player,
 * subscribes frame and error handlers, and can put off preparation until IsReady is first asked.
 * Refresh toggles the player between suspended and resumed. When it has just suspended the player,
 * it pushes a frame to the dock host's target or clears that target. OnImageLoaded does similar
 * work whenever the player reports a new frame, progress or bitmap. Layer and index queries are
 * derived from two flags, isLoaded (IsPinned) and fixedSize (IsActive), together with FrameLimit
 * and CurrentIndex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Animation;
using App.Content;
using App.Docking5;
using App.Media2;
using ImageFilters2;
using Imaging.Metadata;
using Notifications;
using Rendering2;
using WeifenLuo.WinFormsUI.Docking;
using ErrorEventArgs = Errors.ErrorEventArgs;

namespace App.Docking3
{
	public partial class ImageDockContent : DockContent, IDockContentListImageProvider
	{
		private static readonly Color ActiveTabColor;

		public object ThumbnailSource;

		private object ownedBitmap;

		public object SourceImage;

		private object cachedListImage;

		private object cachedSourceBitmap;

		private Size cachedListImageSize;

		private readonly object imageLock;

		private object Bitmap;

		private object ScaledImage;

		private object ScaledSource;

		private object ScaledKey;

		private readonly object PrimaryLock;

		private object cachedBitmap;

		private string cachedKey;

		private readonly object BitmapLock;

		private static int instanceCount;

		private readonly uint cacheStamp;

		private bool isDirty;

		private long lastLayoutTicks;

		private object stampSource;

		private object cache;

		private bool isCollapsed;

		private object Pixels;

		private object LastBitmap;

		private bool isAnimating;

		private object Label;

		private long Stamp;

		public object FrameSource;

		private readonly object frameLock;

		private object cachedBrush;

		private object Data;

		private int LastWidth;

		private int LastHeight;

		private static readonly PixelFormat Format24Bpp;

		private readonly Queue<Bitmap> bitmapPool;

		private readonly HashSet<Bitmap> activeBitmaps;

		private readonly HashSet<Bitmap> keptBitmaps;

		private readonly object bitmapLock;

		private Control Source;

		private readonly object cacheLock;

		private readonly object decodeQueueLock;

		private readonly object renderLock;

		private object queuedItem;

		private bool isRendering;

		private long renderTicks;

		private object Buffer;

		internal object Overlay;

		private object renderRegion;

		private object renderCache;

		private IntPtr windowHandle;

		private int cachedWidth;

		private int cachedHeight;

		private RectangleF relativeBounds;

		private bool hasVisibleBounds;

		private Size cellSize;

		private int cellCount;

		private bool isAutoHide;

		private bool isCellPressed;

		private bool isCellSelected;

		private Point cachedLocation;

		private bool isMouseInside;

		private int failureCount;

		private bool faulted;

		private int suspendDepth;

		private bool isDisposing;

		private bool closeRequested;

		private int keyRepeatCount;

		private int keyRepeatLimit;

		private int columnIndex;

		private int autoHideDeadline;

		private object ownedFont;

		private static readonly bool DebugLayout;

		private object normalImage;

		private object hoverImage;

		private object cachedBitmap2;

		private static readonly bool verboseLogging;

		private static readonly bool EnableAnimation;

		private static readonly bool EnableCaching;

		private static readonly object DefaultOptions;

		private static readonly object DefaultResource;

		private object activeImage;

		private object disabledImage;

		private new ColorAdjustment Pane;

		internal DockPanel2 Panel;

		/// <summary>
		/// Backs the Index method pair; it is a different field from the public CurrentIndex.
		/// </summary>
		private int currentIndex;

		public object PreviewOwner;

		public object PreviewHost;

		public object CurrentMetadata;

		public object ActiveSource;

		private ImageDescriptor? cacheKey;

		private object gdiCache;

		private object hintTarget;

		private object hintState;

		public FilterPanel.DecodeRequest Options;

		public AnimatedImagePanel.DeviceState Metrics;

		public object Source2;

		internal readonly PageLoading.PageLoader previewLayer;

		public object FrameTimer;

		private int contentWidth;

		private int contentHeight;

		public new float Scale;

		private object dockHost;

		private object ZoomLevels;

		private int ZoomIndex;

		public bool IsDragCanceled;

		public bool CropEnabled;

		private bool IsDragging;

		private bool IsPressed;

		public new bool AllowDrop;

		private bool IsSplitterDragging;

		private bool IsSizing;

		private bool IsLocked;

		private bool IsPendingDrop;

		private DockAlignment Rotation;

		private bool FlipHorizontal;

		private bool FlipVertical;

		private bool isHeaderVisible;

		private bool IsAutoHideActive;

		private bool IsLocked2;

		private bool isLayoutPending;

		private bool isInitialized;

		private readonly List<ImageDockContent> childPreviews;

		private readonly List<ImageDockContent> hiddenContents;

		/// <summary>
		/// Read and written through the IsActive pair; when set, ComputeLayer reports FrameLimit
		/// layers rather than one.
		/// </summary>
		private bool fixedSize;

		/// <summary>
		/// Read and written through the IsPinned pair; on its own it makes the content engaged with
		/// exactly one layer.
		/// </summary>
		private bool isLoaded;

		/// <summary>
		/// Returned by IsSelected; when true, Refresh loads and shows a bitmap frame instead of the
		/// plain frame.
		/// </summary>
		private bool applyOnResize;

		public bool IsInteractive;

		public Point DragStart;

		public Point AnchorPoint;

		public Point CurrentPoint;

		public Point DragOffset;

		private Point OffsetPoint;

		private Point GrabPoint;

		/// <summary>
		/// Public counter also exposed as ItemCount; LastIndex derives from it, and it is separate
		/// from currentIndex.
		/// </summary>
		public int CurrentIndex;

		/// <summary>
		/// Host consulted by Refresh and OnImageLoaded; when it is null, both skip every target
		/// update, and Refresh resumes the player without a visibility check.
		/// </summary>
		private object dockHost2;

		public Rectangle CropArea;

		public bool IsBoundsLocked;

		/// <summary>
		/// Backs the Rows method pair.
		/// </summary>
		private int layerIndex;

		private object PendingContent;

		private object PendingDockState;

		public int PreviewStride;

		public object ActiveTool;

		public object PreviewMask;

		private int DragIndex;

		private object DropTarget;

		private int LeftOffset;

		private int TopOffset;

		private Rectangle DropArea;

		public object PreviewBrush;

		public bool IsClosing;

		public bool IsClosing2;

		public object PreviewPalette;

		private object paletteState;

		/// <summary>
		/// Attached player, held as object and cast to AnimationPlayer on each use; null means no
		/// source, and the methods that call into the player test it first.
		/// </summary>
		private object Label2;

		/// <summary>
		/// Set by AttachSource when preparation is deferred, and cleared by IsReady, DetachSource
		/// and OnImageLoaded, so IsReady runs TryPrepare at most once per attach.
		/// </summary>
		private bool isFrozen;

		private readonly object sourceLock;

		/// <summary>
		/// Layer count used by ComputeLayer while IsActive is set; values below 1 are treated as 1.
		/// </summary>
		public int FrameLimit;

		public bool IsDepthLocked;

		public bool AutoRestart;

		public bool IsClosing3;

		private double zoomLevel;

		private int columnCount;

		private int reentryFlag;

		private object backBuffer;

		private object gridOwner;

		private object Waiter;

		private object gridTarget;

		private int activeCount;

		private int callbackPending;

		private long gridTicks;

		private int gridOffset;

		private readonly object gridLock;

		private object gridCache;

		private readonly object gridSync;

		private Queue<ContentHelpers> frameQueue;

		private int pendingCount;

		private readonly Queue<byte[]> bufferPool;

		private long byteTicks;

		private int byteCount;

		private long byteLimit;

		private int byteOffset;

		private long byteMark;

		private int byteIndex;

		private double speedX;

		private double speedY;

		private double speedZ;

		private double accelX;

		private double accelY;

		private double accelZ;

		private double dampX;

		private double dampY;

		private double dampZ;

		private double biasX;

		private double biasY;

		private double biasZ;

		private int countCapture;

		private int countDecode;

		private int countPaint;

		private int countSkipped;

		private double minValue;

		private double maxValue;

		private double sumSquares;

		private long elapsedTicks;

		private int countTicks;

		private double peakValue;

		private long lastFrameStamp;

		private int countFrames;

		private double ratioValue;

		private long ratioMark;

		private int countStale;

		private double lastValue;

		private int countDrop;

		private double bytesSent;

		private double bytesReceived;

		private double curveC;

		private int curveIndex;

		private long curveTicks;

		private int curveCount;

		private double curveValue;

		private int curveStep;

		private int curveLimit;

		private double curveScale;

		private object curveOwner;

		private int curveDepth;

		private object curveSource;

		private static readonly object SyncRoot;

		private static long DecodedTicks;

		private static long PaintTicks;

		private static long CopyTicks;

		private static long OwnerMismatchCount;

		private object buffer;

		private bool isBufferDirty;

		private object contextMenu;

		private ToolStripMenuItem copyItem;

		private ToolStripMenuItem curveBinding;

		private ToolStripMenuItem curveListener;

		private ToolStripMenuItem curveSubscriber;

		private ToolStripMenuItem curveObserver;

		private object curveHelper;

		private ToolStripMenuItem curveFilter;

		private ToolStripMenuItem closeItem;

		private ToolStripMenuItem curveMarker;

		private object curveLabel;

		private object curveNote;

		private object curveTag;

		private object components;

		private int OffsetX;

		private int OffsetY;

		private new EventHandler OnShown;

		private EventHandler ImageChanged;

		private EventHandler OnResized;

		private ChangeHandler OnStateChanged;

		private ChangeHandler OnClosing3;

		private ChangeHandler CurrentPane;

		private Rectangle dirtyRect;

		[DllImport("USER32.DLL", EntryPoint = "SendMessage")]
		private static extern IntPtr SendWindowMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
		private static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

		/// <summary>
		/// Raises the system timer resolution; each call has to be matched by TimeEndPeriod with
		/// the same period.
		/// </summary>
		[DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
		private static extern uint TimeBeginPeriod(uint period);

		[DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
		private static extern uint TimeEndPeriod(uint period);

		[DllImport("USER32.DLL", EntryPoint = "ShowScrollBar")]
		private static extern int ShowScrollBar(IntPtr hWnd, int bar, int show);

		protected override CreateParams CreateParams
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				CreateParams createParams = base.CreateParams;
				// ORs extra window style bits onto the base parameters and keeps every style the
				// base class already set.
				createParams.Style |= 0x6000000;
				return createParams;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string ToText(object value)
		{
			return (string)GetText(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Bitmap LoadThumbnail(object rawFrame)
		{
			// GetImageData has to yield a byte array, because the cast throws for any other type.
			byte[] data = (byte[])GetImageData(rawFrame);
			MemoryStream stream = new MemoryStream(data);
			Bitmap result;
			try
			{
				Image image = Image.FromStream(stream);
				try
				{
					// Copies the decoded image into a new Bitmap, so the result no longer depends
					// on the stream or image disposed below; the caller owns the returned bitmap.
					result = new Bitmap(image);
				}
				finally
				{
					if (image != null)
					{
						((IDisposable)image).Dispose();
					}
				}
			}
			finally
			{
				if (stream != null)
				{
					((IDisposable)stream).Dispose();
				}
			}
			// Both disposals run even when decoding throws, and the exception still reaches the
			// caller.
			return result;
		}

		/// <summary>
		/// Readable by anyone, but only this class can change the zoom.
		/// </summary>
		public double Zoom
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return zoomLevel;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				zoomLevel = value;
			}
		}

		public int Columns
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return columnCount;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				columnCount = value;
			}
		}

		/// <summary>
		/// Get and set pairs written as overloaded methods rather than properties; each pair reads
		/// and writes one field.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Rows()
		{
			return layerIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Rows(int value)
		{
			layerIndex = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Index()
		{
			return currentIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Index(int value)
		{
			currentIndex = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Bitmap HoverImage()
		{
			// The setters only accept Bitmap, so this cast returns either the stored bitmap or
			// null.
			return (Bitmap)hoverImage;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void HoverImage(Bitmap value)
		{
			hoverImage = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Bitmap NormalImage()
		{
			return (Bitmap)normalImage;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void NormalImage(Bitmap value)
		{
			normalImage = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Bitmap PressedImage()
		{
			return (Bitmap)cachedBitmap2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void PressedImage(Bitmap value)
		{
			cachedBitmap2 = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Bitmap DisabledImage()
		{
			return (Bitmap)disabledImage;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DisabledImage(Bitmap value)
		{
			disabledImage = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Bitmap ActiveImage()
		{
			return (Bitmap)activeImage;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ActiveImage(Bitmap value)
		{
			activeImage = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsSelected()
		{
			return applyOnResize;
		}

		/// <summary>
		/// Property view of the public CurrentIndex field, not of currentIndex.
		/// </summary>
		public int ItemCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return CurrentIndex;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				CurrentIndex = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsPinned()
		{
			return isLoaded;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void IsPinned(bool value)
		{
			isLoaded = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsActive()
		{
			return fixedSize;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void IsActive(bool value)
		{
			fixedSize = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsEngaged()
		{
			// Engaged means pinned, active, or both.
			if (isLoaded)
			{
				return true;
			}
			if (fixedSize)
			{
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int ComputeLayer()
		{
			// Returns 0 when not engaged. Active gives max(1, FrameLimit): with FrameLimit 0 that
			// is 1, with 5 it is 5. Pinned alone gives 1.
			if (!IsEngaged())
			{
				return 0;
			}
			if (fixedSize)
			{
				return Math.Max(1, FrameLimit);
			}
			return 1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasMultipleLayers()
		{
			if (IsEngaged())
			{
				// This is true only when IsActive is set and FrameLimit is above 1.
				return ComputeLayer() > 1;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasFrame()
		{
			// False when no player is attached or when the player's current clip fails
			// ContainsFrame.
			AnimationClip clip = Frame();
			if (clip != null)
			{
				return ContainsFrame(clip);
			}
			return false;
		}

		public AnimationPlayer Source3
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Returns null when nothing is attached, since casting a null reference succeeds.
				return (AnimationPlayer)Label2;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AnimationClip Frame()
		{
			if (Label2 == null)
			{
				return null;
			}
			return (AnimationClip)GetFrame(Label2);
		}

		public ResourceInfo Strip
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (Label2 == null)
				{
					return null;
				}
				return (ResourceInfo)GetStrip(Label2);
			}
		}

		public OptionSet Queue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (Label2 == null)
				{
					return null;
				}
				return (OptionSet)GetQueue(Label2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int LastIndex()
		{
			if (IsEngaged())
			{
				// Steps back one from CurrentIndex without going below zero: 3 gives 2, and 0
				// gives 0. A content that is not engaged always reports 0.
				return Math.Max(0, CurrentIndex - 1);
			}
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Attach(AnimationPlayer source)
		{
			// Plain attach defers preparation until IsReady is called.
			AttachSource(source, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AttachSource(AnimationPlayer source, bool deferOutputReady)
		{
			// Detaching first unhooks and releases any previous player, so handlers are never
			// registered twice and the old source is never left attached.
			DetachSource();
			Label2 = source;
			// The deferral flag only applies when there is a real source to prepare.
			isFrozen = Label2 != null && deferOutputReady;
			if (Label2 != null)
			{
				((AnimationPlayer)Label2).AddFrameChangedHandler(new EventHandler<ValueChangedEventArgs>(OnImageLoaded));
				((AnimationPlayer)Label2).AddFrameLoadedHandler(new EventHandler<ValueChangedEventArgs>(OnImageLoaded));
				((AnimationPlayer)Label2).AddErrorRaisedHandler(new EventHandler<ErrorEventArgs>(ResetAndRefresh));
			}
			// When a player is replaced, state is refreshed twice, once inside DetachSource and
			// once here.
			RefreshState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DetachSource()
		{
			if (Label2 == null)
			{
				return;
			}
			((AnimationPlayer)Label2).RemoveFrameChangedHandler(new EventHandler<ValueChangedEventArgs>(OnImageLoaded));
			((AnimationPlayer)Label2).RemoveFrameLoadedHandler(new EventHandler<ValueChangedEventArgs>(OnImageLoaded));
			((AnimationPlayer)Label2).RemoveErrorRaisedHandler(new EventHandler<ErrorEventArgs>(ResetAndRefresh));
			ReleaseSource(Label2);
			Label2 = null;
			isFrozen = false;
			RefreshState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsReady()
		{
			// This is a one-shot check: with a deferred source, the first call clears the flag and
			// returns TryPrepare's result, and later calls return true.
			if (!isFrozen)
			{
				return true;
			}
			if (Label2 == null)
			{
				return true;
			}
			isFrozen = false;
			return TryPrepare(Label2);
		}

		/// <summary>
		/// Hides Control.Refresh. It toggles the player, suspending it if it is active and resuming
		/// it otherwise.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public new void Refresh()
		{
			if (Label2 == null)
			{
				return;
			}
			// The state is captured before toggling, so the host update below runs only after an
			// active player has been suspended.
			bool wasActive = IsSourceActive(Label2);
			if (IsSourceActive(Label2))
			{
				SuspendSource(Label2);
			}
			else
			{
				// Resuming is skipped, along with the state refresh, while the host exists but is
				// not in the Visible state.
				if (dockHost2 != null && !IsInState(dockHost2, fu.DockState2.Visible))
				{
					return;
				}
				ResumeSource(Label2);
			}
			RefreshState();
			if (!wasActive || dockHost2 == null)
			{
				return;
			}
			if (GetTarget(dockHost2) != null && !IsTargetDisposed(GetTarget(dockHost2)))
			{
				// Selected content shows a freshly loaded bitmap. Engaged content shows its
				// current frame. Anything else clears the target. A failed show also falls back to
				// clearing.
				if (IsSelected())
				{
					LoadBitmap2();
					if (!TryShowFrame(GetTarget(dockHost2), this, true))
					{
						ClearTarget(GetTarget(dockHost2));
					}
				}
				else if (IsEngaged() || HasMultipleLayers())
				{
					if (!TryShowFrame(GetTarget(dockHost2), this, false))
					{
						ClearTarget(GetTarget(dockHost2));
					}
				}
				else
				{
					ClearTarget(GetTarget(dockHost2));
				}
			}
			// Runs whenever the host exists, even when its target is missing or disposed.
			EndUpdate(dockHost2, this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RequestNext()
		{
			// The Request methods and Prepare are no-ops when no player is attached.
			if (Label2 != null)
			{
				NextFrame(Label2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RequestPrevious()
		{
			if (Label2 != null)
			{
				PreviousFrame(Label2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Prepare()
		{
			if (Label2 != null)
			{
				TryPrepare(Label2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RequestLast()
		{
			if (Label2 != null)
			{
				LastFrame(Label2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnImageLoaded(object sender, ValueChangedEventArgs eventArgs)
		{
			// Any frame event ends the deferral, so a later IsReady returns true without calling
			// TryPrepare.
			isFrozen = false;
			RefreshState();
			// While the player is active, the event's value is shown directly, and the method
			// returns without calling FinishUpdate.
			if (Label2 != null && IsSourceActive(Label2) && dockHost2 != null && GetTarget(dockHost2) != null && !IsTargetDisposed(GetTarget(dockHost2)))
			{
				ShowValue(GetTarget(dockHost2), this, GetValue(eventArgs));
			}
			if (Label2 == null || IsSourceActive(Label2) || dockHost2 == null)
			{
				return;
			}
			if (GetTarget(dockHost2) != null && !IsTargetDisposed(GetTarget(dockHost2)))
			{
				// For a progress value, the count is shifted by one before it is reported: a count
				// of 4 is sent as 5.
				if (eventArgs != null && GetValue(eventArgs) != null && GetKind(GetValue(eventArgs)) == hp.ImageKind.Progress)
				{
					ReportProgress(GetTarget(dockHost2), this, GetPosition(GetValue(eventArgs)), GetCount(GetValue(eventArgs)) + 1);
				}
				else if (eventArgs != null && GetValue(eventArgs) != null && GetKind(GetValue(eventArgs)) == hp.ImageKind.Bitmap)
				{
					LoadBitmap2();
					if (!TryShowFrame(GetTarget(dockHost2), this, true))
					{
						ClearTarget(GetTarget(dockHost2));
					}
				}
				else
				{
					// A null event, a null value, or any other kind clears the target.
					ClearTarget(GetTarget(dockHost2));
				}
			}
			// FinishUpdate is only reached when the player is inactive and the host exists, even
			// if the target was missing or disposed.
			FinishUpdate(dockHost2, this);
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Docking4;
using DockingEvents;
using Hosting;
using Notifications;
using WeifenLuo.WinFormsUI.Docking;
using ErrorEventArgs = Errors.ErrorEventArgs;

namespace App.Docking3
{
    /// <summary>
    /// The image document's construction, painting and mouse handling.
    /// </summary>
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        /// <summary>
        /// A document showing the given bitmap, which it now owns.
        /// </summary>
        public ImageDockContent(Bitmap bitmap, IDockHost host, MainForm mainForm)
            : this(host, mainForm)
        {
            SourceImage = bitmap;
            UpdateDefaultSize();
        }

        /// <summary>
        /// A document showing the image file at path. The file is read into memory, so it is not
        /// kept open; a file that cannot be read throws ApplicationException.
        /// </summary>
        public ImageDockContent(string path, IDockHost host, MainForm mainForm)
            : this(host, mainForm)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
                using (Image image = Image.FromStream(stream))
                {
                    SourceImage = new Bitmap(image);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException || ex is OutOfMemoryException)
            {
                throw new ApplicationException(ex.Message, ex);
            }
            Label = path;
            UpdateDefaultSize();
        }

        private ImageDockContent(IDockHost host, MainForm mainForm)
        {
            imageLock = new object();
            PrimaryLock = new object();
            BitmapLock = new object();
            frameLock = new object();
            bitmapLock = new object();
            cacheLock = new object();
            decodeQueueLock = new object();
            renderLock = new object();
            sourceLock = new object();
            gridSync = new object();
            previewLayer = new PageLoading.PageLoader();
            gridLock = new ManualResetEvent(false);
            bitmapPool = new Queue<Bitmap>();
            activeBitmaps = new HashSet<Bitmap>();
            keptBitmaps = new HashSet<Bitmap>();
            bufferPool = new Queue<byte[]>();
            childPreviews = new List<ImageDockContent>();
            hiddenContents = new List<ImageDockContent>();
            cacheStamp = (uint)Interlocked.Increment(ref instanceCount);
            // Index 8 holds 1, the level the 1:1 zoom (ArrangeDockedContents) sets.
            ZoomLevels = new float[] { 1f / 16f, 1f / 12f, 1f / 8f, 1f / 6f, 1f / 4f, 1f / 3f, 1f / 2f, 2f / 3f, 1f, 1.5f, 2f, 3f, 4f, 6f, 8f, 12f, 16f };
            ZoomIndex = 8;
            Scale = 1f;
            ActiveTool = new ArrayList();
            PreviewMask = new ArrayList();
            dockHost = host;
            dockHost2 = mainForm;
            InitializeView();
        }

        /// <summary>
        /// The image the document shows. Setting it takes the new size but leaves the old image to
        /// the caller.
        /// </summary>
        public Image Image
        {
            get
            {
                return (Image)SourceImage;
            }
            set
            {
                SourceImage = value;
                UpdateDefaultSize();
            }
        }

        public Bitmap ImageSnapshot => (Bitmap)SourceImage;

        /// <summary>
        /// Paints the background around the image, the image at the current scale, rotation, flip
        /// and channel view, the selections, and the selection being drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            Rectangle view = GetScaledBounds();
            Rectangle display = CenterWithin(view);
            PaintOutsideArea(graphics, view, display);
            Bitmap bitmap = LoadBitmap();
            if (IsRenderable(bitmap))
            {
                // Enlarged pixels stay square blocks; reduced images are smoothed.
                graphics.InterpolationMode = Scale >= 1f ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                DrawImage(graphics, bitmap, display);
            }
            using (SolidBrush fill = new SolidBrush(ColorFromArgb(36, 0, 229, 255)))
            using (SolidBrush border = new SolidBrush(ColorFromArgb(255, 0, 229, 255)))
            {
                for (int index = 0; index < GetItemCount(ActiveTool); index++)
                {
                    Rectangle bounds;
                    ComputeDrawBounds(GetNodeBounds(GetItemAt(ActiveTool, index)), out bounds);
                    PaintGridCells(graphics, bounds, fill, border);
                }
            }
            if (IsDragging)
                PaintSelection(graphics);
            Zoom = Scale;
            paintedOrigin = ComputeOrigin();
            base.OnPaint(e);
        }

        /// <summary>
        /// Mouse moves: mirrored to the other documents while the preview is locked on this one,
        /// then the pixel under the mouse is reported, and a drawn, sized or moved selection or a
        /// dragged view follows the mouse.
        /// </summary>
        private void ProcessMouseEvent(object sender, MouseEventArgs e)
        {
            MainForm host = (MainForm)dockHost2;
            if (host.IsPreviewLocked && host.PreviewContent == this && !IsLocked && !CropEnabled && !IsDragCanceled)
            {
                foreach (IDockContent content in ((DockPanel)host.dockPanel).Documents)
                {
                    if (content != this && content is ImageDockContent other)
                        ProcessMouseMove(other, sender, e);
                }
            }

            Rectangle display = CenterWithin(GetScaledBounds());
            Point cell;
            Point location = new Point((int)Math.Floor((MouseX(e) - display.X) / Scale), (int)Math.Floor((MouseY(e) - display.Y) / Scale));
            if (!TryGetCell(location, out cell))
                cell = new Point(-1, -1);
            if (OnStateChanged != null)
                RaiseEvent(OnStateChanged, this, new PositionEventArgs(cell, new Size(contentWidth, contentHeight)));

            if (host.PreviewContent != this)
                return;
            Point imagePoint;
            Point screenPoint;
            ComputeImagePoint(new Point(MouseX(e), MouseY(e)), out imagePoint, out screenPoint);
            if ((IsDragCanceled || CropEnabled) && IsDragging)
            {
                Rectangle previous = GetSelectionBounds();
                AnchorPoint = imagePoint;
                DragOffset = screenPoint;
                IsPressed = true;
                Rectangle bounds = UnionRect(previous, GetSelectionBounds());
                bounds.Inflate(2, 2);
                InvalidateRegion(this, bounds);
                if (CurrentPane != null)
                {
                    Rectangle selection = GetSelectionRectangle();
                    RaiseEvent(CurrentPane, this, new PositionEventArgs(selection.Location, selection.Size));
                }
                return;
            }
            if (CropEnabled && DropTarget != null && (IsSizing || IsSplitterDragging))
            {
                Rectangle area;
                if (IsSizing)
                {
                    area = ComputeDragRectangle(DropArea, DragIndex, imagePoint);
                }
                else
                {
                    // The moved selection keeps its size and stays inside the image.
                    Rectangle current = GetNodeBounds(DropTarget);
                    int left = Math.Min(Math.Max(0, LeftOffset + imagePoint.X - DragStart.X), Math.Max(0, contentWidth - current.Width));
                    int top = Math.Min(Math.Max(0, TopOffset + imagePoint.Y - DragStart.Y), Math.Max(0, contentHeight - current.Height));
                    area = new Rectangle(left, top, current.Width, current.Height);
                }
                ApplyBounds(DropTarget, area);
                SetVisibleState(DropTarget, false);
                Invalidate();
                if (CurrentPane != null)
                    RaiseEvent(CurrentPane, this, new PositionEventArgs(area.Location, area.Size));
                return;
            }
            if (CropEnabled)
            {
                int handle;
                if (Layout2.SpatialNode.FindNodeInGap(ActiveTool, imagePoint.X, imagePoint.Y, GetCellStep(), out handle) != null)
                    SetControlCursor(this, GetResizeCursor(handle));
                else if (GetRenderedItem(ActiveTool, imagePoint.X, imagePoint.Y) != null)
                    SetControlCursor(this, GetSizeAllCursor());
                else
                    SetControlCursor(this, GetCrossCursor());
                return;
            }
            if (AllowDrop && IsLocked)
            {
                // The view follows the mouse from where the drag started.
                IsPendingDrop = true;
                ApplyLocation(new Point(OffsetPoint.X + GrabPoint.X - MouseX(e), OffsetPoint.Y + GrabPoint.Y - MouseY(e)));
                if (Overlay == null)
                    InvalidateContent(this);
                if (dockHost2 != null && GetImageHost(dockHost2) != null && !IsHostUnavailable(GetImageHost(dockHost2)))
                    NotifyRegionChanged(GetImageHost(dockHost2), this, GetVisibleRegion());
                if (host.IsPreviewLocked)
                    UpdateLayout(false, true);
            }
        }

        /// <summary>
        /// The wheel zooms one level in or out about the mouse point, mirrored to the other
        /// documents while the preview is locked on this one.
        /// </summary>
        private void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            if (WheelDelta(e) == 0 || SourceImage == null)
                return;
            float[] levels = (float[])ZoomLevels;
            int index = ZoomIndex;
            if (WheelDelta(e) > 0)
                index = Math.Min(levels.Length - 1, index + 1);
            else if (Scale <= levels[index])
                index = Math.Max(0, index - 1);
            LayoutTabStrip(levels[index], MouseX(e), MouseY(e), true);
            RefreshDocking(true, true, MouseX(e), MouseY(e), true);
        }

        /// <summary>
        /// Sets the scrolled size and origin of the scaled image: the kept origin while the view
        /// scrolls itself, otherwise the form's auto-scroll range and position.
        /// </summary>
        private void ApplyScrollState(Size contentSize, Point location)
        {
            if (isAutoHide)
            {
                cachedLocation = ClampLocation(location, contentSize);
                ProcessLayoutQueue();
                RaiseRefreshRequested();
                return;
            }
            bool previous = isHeaderVisible;
            try
            {
                isHeaderVisible = true;
                SetAutoScrollMinSize(this, contentSize);
                SetAutoScrollPosition(this, location);
            }
            finally
            {
                isHeaderVisible = previous;
            }
            if (Buffer != null)
                UpdateClientBounds();
        }

        /// <summary>
        /// Places the hidden render panel over the view area.
        /// </summary>
        private void UpdateClientBounds()
        {
            if (Source == null || IsControlDisposed(Source))
                return;
            Source.Bounds = GetScaledBounds();
        }

        // The last painted scale and origin.
        private bool IsScaleOutdated() => Math.Abs(Zoom - Scale) > 0.0001;

        private Point paintedOrigin;

        private bool IsOriginOutdated() => ComputeOrigin() != paintedOrigin;

        private bool NeedsRedraw() => NeedsLayoutUpdate();

        private bool NeedsRepaint() => NeedsLayoutUpdate();

        internal void RefreshOverlay(bool update = false)
        {
            Invalidate();
            if (update)
                Update();
        }

        /// <summary>
        /// True when the raw data differs from the data last rendered.
        /// </summary>
        private bool HasRasterChanged(ushort[] data, out string reason)
        {
            reason = null;
            if (hintTarget == data)
                return false;
            reason = GetString(180782);
            return true;
        }

        /// <summary>
        /// True when the view is rotated or flipped.
        /// </summary>
        internal bool HasActiveState() => Rotation != DockAlignment.None || FlipHorizontal || FlipVertical;

        private void ClearCachedImageLocked()
        {
            ClearPendingData();
            ClearCachedBitmap();
        }

        /// <summary>
        /// A copy of the image as it is shown, with rotation, flips and channel view applied (the
        /// unchanged source too: saving and the viewers take it), or null when nothing is shown.
        /// </summary>
        public Bitmap CloneImageProcessed(bool processed)
        {
            Bitmap shown = LoadBitmap();
            if (!IsRenderable(shown))
                return null;
            return ApplyColorAdjustment(ApplyRotation(new Bitmap(shown)));
        }

        private static object CloneImage(object image) => new Bitmap((Image)image);

        /// <summary>
        /// Takes the newest frame the player queued and returns the image then shown.
        /// </summary>
        public Image GetThumbnail()
        {
            RefreshThumbnail();
            return Image;
        }

        /// <summary>
        /// Shows a decoded bitmap together with its pixels (one 0x00RRGGBB value a pixel), which
        /// are kept for the adjusted rendering.
        /// </summary>
        public void SetImageWithPixelData(Bitmap bitmap, uint[] pixels, bool notify)
        {
            Image = bitmap;
            Pixels = pixels;
            LastBitmap = bitmap;
            if (notify)
                RaiseImageChanged();
        }

        /// <summary>
        /// Hands raw samples straight to the native renderer's surface; without one the caller
        /// renders a bitmap instead.
        /// </summary>
        public bool TryRenderDirect(ushort[] samples, out string error)
        {
            error = null;
            if (Buffer == null)
                return false;
            SetSourceData(samples);
            RequestRepaint(this);
            return true;
        }

        internal void ApplyPendingImage(bool refresh)
        {
            Overlay = null;
            Buffer = null;
            if (refresh)
                Invalidate();
        }

        private void IncrementVersion() => Interlocked.Increment(ref activeCount);

        // The native renderer's cached texture of this document.
        private static void ReleaseStamp(uint stamp) => PixelScope2.PixelScopeInterop.ReleaseCachedTexture(stamp);

        private void ReportStage(string stage)
        {
            if (verboseLogging)
                WriteTrace(JoinText(stage, GetString(181062), Text));
        }

        private void LogState(string message, bool always)
        {
            if (always || verboseLogging)
                WriteTrace(JoinText(message, GetString(181062), Scale.ToString(), GetString(181062), ComputeOrigin().ToString()));
        }

        private void RecalculateLayout()
        {
            UpdateDefaultSize();
            Invalidate();
        }

        // The zoom steps applied to the other documents while the preview is locked on this one.
        private static void SetPendingFlag(ImageDockContent content, bool enabled) => content.UpdateDocumentStates(enabled);
        private static void StartPendingUpdate(ImageDockContent content) => content.ArrangeDockedContents();
        private static void StopPendingUpdate(ImageDockContent content) => content.ArrangeAllContents();
        private static void ResetUpdateState(ImageDockContent content) => content.LayoutImage();
        private static void FinishUpdate(ImageDockContent content) => content.FitToViewport();

        private void RefreshDocumentStates(object sender, EventArgs e)
        {
            UpdateScrollBars();
            RefreshTooltips();
        }

        private void OnOwnerChanged(object sender, EventArgs e)
        {
            UpdateScrollBars();
        }

        /// <summary>
        /// An error of the player ends playback and shows its message.
        /// </summary>
        private void ResetAndRefresh(object sender, ErrorEventArgs e)
        {
            isFrozen = false;
            RefreshState();
            ShowStatus(e.Message);
        }

        /// <summary>
        /// The play button shows the default image whenever the player is not running.
        /// </summary>
        private void RefreshState()
        {
            if (dockHost2 != null && ((MainForm)dockHost2).CachedSlot85 != null && (Label2 == null || !IsSourceActive(Label2)))
                SetItemImage(((MainForm)dockHost2).CachedSlot85, GetDefaultResource());
            Invalidate();
        }

        private void UpdateFrameState() => RefreshState();

        private void NotifyFrameShown(object content) => ((Control)content).Update();

        private void ShowStatus(object text) => WriteTrace(text);

        /// <summary>
        /// Reads frame 1..n of the sequence file into buffer; the file stays open for the next
        /// frame.
        /// </summary>
        private bool ProcessFrom(int frame, byte[] buffer)
        {
            if (frame < 1 || buffer == null || buffer.Length == 0 || string.IsNullOrEmpty(Metrics.FilePath))
                return false;
            lock (sourceLock)
            {
                try
                {
                    if (PreviewPalette == null)
                        PreviewPalette = new FileStream(Metrics.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    Stream stream = (Stream)PreviewPalette;
                    stream.Position = (long)(frame - 1) * buffer.Length;
                    int read = 0;
                    while (read < buffer.Length)
                    {
                        int count = stream.Read(buffer, read, buffer.Length - read);
                        if (count <= 0)
                            return false;
                        read += count;
                    }
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        private int ComputeBufferSize(App.Docking5.AnimatedImagePanel.DeviceState state) => (int)App.Docking5.AnimatedImagePanel.ComputeLength(state);

        /// <summary>
        /// Without the native renderer's surface there is nothing to hand raw pixels to, and the
        /// caller decodes the frame instead.
        /// </summary>
        private bool TryApplyPixels(byte[] data, int index)
        {
            if (Buffer == null)
                return false;
            SetBuffer(data, index);
            RequestRepaint(this);
            return true;
        }

        private void ResetView(bool clearCache)
        {
            if (clearCache)
                ResetCache();
            Invalidate();
        }

        // Playback: the frame timer shows the next frame of the sequence while running.
        internal void AdvanceState()
        {
            if (IsActive2())
                Shutdown();
            else
                Stop();
        }

        private void PrepareFrames()
        {
            if (FrameTimer != null)
                return;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = Math.Max(1, (int)(1000.0 / (Metrics.FrameRate > 0 ? Metrics.FrameRate : 25.0)));
            timer.Tick += new EventHandler(OnTimerTick);
            FrameTimer = timer;
        }

        private void SelectFrame(int index) => Volatile.Write(ref cellCount, Math.Max(1, index));

        private bool IsConnected(object adjustments) => Buffer != null;

        private void UpdateDocumentState(bool running)
        {
            if (FrameTimer != null)
                SetTimerEnabled(FrameTimer, running);
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            if (!IsActive2() || FrameLimit < 1)
                return;
            int next = Volatile.Read(ref cellCount) % FrameLimit + 1;
            byte[] frame = EnsureBuffer(ComputeBufferSize(Metrics));
            if (ProcessFrom(next, frame) && TryDecodeImage(frame, next, false))
            {
                Volatile.Write(ref cellCount, next);
                AttachDocument();
            }
        }

        private void BeginTimerResolution()
        {
            try
            {
                TimeBeginPeriod(1);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        private void EndTimerResolution()
        {
            try
            {
                TimeEndPeriod(1);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        private static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                return SendWindowMessage(hWnd, msg, wParam, lParam);
            }
            catch (DllNotFoundException)
            {
                return IntPtr.Zero;
            }
            catch (EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        // Accessors the other panes read.
        public string FilePath => (string)Label;

        public DockAlignment DragState() => Rotation;

        public bool IsDragging2() => FlipHorizontal;

        public bool IsResizing() => FlipVertical;

        public Size PreferredSize() => GetImageSize();

        public string GetTitle() => GetTabText();

        public uint CacheStamp() => cacheStamp;

        public bool IsStamped() => isDirty;

        public bool HasStampSource() => stampSource != null;

        public bool CanLoadImage() => SourceImage != null && !IsEngaged();
    }
}

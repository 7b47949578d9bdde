/*
 * Holds the drawing and layout helpers of the ImageCanvas control nested in PreviewDockContent,
 * plus a long run of static wrappers that take plain object arguments and cast them to Control,
 * ImageDockContent, ImageBuffer, Image or the other concrete types before calling one member.
 * SampleColor2 turns one Y/U/V byte triple into an RGB Color through an integer matrix.
 * GetImageSize feeds both GetFitScale and GetCenteredBounds, and it prefers activeContent over the
 * passed bitmap, so the layout follows the content whenever content is set. ResetImage and
 * ClearCachedState split teardown between the displayed bitmap and the pending preview work, and
 * Dispose calls both before stopping the animation timer.
 */
namespace ImageViewer3
{
    #region using

    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using App.Diagnostics;
    using App.Docking3;
    using App.Reporting2;
    using Diagnostics2;
    using Resources2;
    using WeifenLuo.WinFormsUI.Docking;

    #endregion using

    /// <summary>
    /// 이미지 표시 다큐먼트
    /// </summary>
    public partial class PreviewDockContent : DockContent
    {
        /// <summary>
        /// 이미지 표시용 Control
        /// </summary>
        private sealed partial class ImageCanvas : Control
        {
            /// <summary>
            /// The runtime runs a static constructor once, before the type is first used;
            /// Bootstrapper.Initialize is called here ahead of building the two shared colors.
            /// </summary>
            static ImageCanvas()
            {
                InitializeResources();
                ClearColor = MakeArgbColor(38, 38, 38);
                AccentColor = MakeArgbColor(225, 42, 42);
            }

            /// <summary>
            /// YUV로 변환될 RGB Color를 계산한다
            /// https://en.wikipedia.org/wiki/YUV
            /// https://stackoverflow.com/q/12043187
            /// </summary>
            /// <param name="matrix">변환 행렬. 없으면 흑백으로 처리한다.</param>
            /// <param name="y">Y에 해당하는 Pixel의 Byte 값</param>
            /// <param name="u">U에 해당하는 Pixel의 Byte 값</param>
            /// <param name="v">V에 해당하는 Pixel의 Byte 값</param>
            /// <returns>YUV로 환환된 RGB Color</returns>
            private static Color SampleColor2(object matrix, int y, int u, int v)
            {
                // A null matrix, or one whose first or second dimension (as reported by
                // GetArrayLength) is under 3, takes the grayscale path: Y alone is passed through
                // ComputeIndex and used for all three channels, and U and V are ignored.
                if (matrix == null || GetArrayLength(matrix, 0) < 3 || GetArrayLength(matrix, 1) < 3)
                {
                    var gray = ComputeIndex(y);
                    return MakeArgbColor(gray, gray, gray);
                }

                var luma = y;
                // U and V are stored offset by 128, so a byte value of 128 means zero chroma; for
                // example u = 128 gives chromaU = 0, and u = 0 gives -128.
                var chromaU = u - 128;
                var chromaV = v - 128;

                // Each channel is a dot product of one matrix row with (Y, U-128, V-128) followed
                // by >> 10, so the coefficients act in units of 1/1024. For example, with row
                // (1024, 0, 1436), y = 100 and v = 228, r = (102400 + 143600) >> 10 = 240. The
                // shift is arithmetic, so negative sums round toward negative infinity and stay
                // negative.
                var r = (GetMatrixElement(matrix, 0, 0) * luma + GetMatrixElement(matrix, 0, 1) * chromaU + GetMatrixElement(matrix, 0, 2) * chromaV) >> 10;
                var g = (GetMatrixElement(matrix, 1, 0) * luma + GetMatrixElement(matrix, 1, 1) * chromaU + GetMatrixElement(matrix, 1, 2) * chromaV) >> 10;
                var b = (GetMatrixElement(matrix, 2, 0) * luma + GetMatrixElement(matrix, 2, 1) * chromaU + GetMatrixElement(matrix, 2, 2) * chromaV) >> 10;

                // Each channel goes through ComputeIndex, not ClampByte, before the Color is
                // built.
                return MakeArgbColor(ComputeIndex(r), ComputeIndex(g), ComputeIndex(b));
            }

            /// <summary>
            /// 주어진 수치를 [0 ~ 255] 범위로 제한한다
            /// </summary>
            /// <param name="i">입력 수치</param>
            /// <returns>[0 ~ 255] 범위로 제한된 수치</returns>
            private static int GetMatrixElement(object matrix, int row, int column)
            {
                // The matrix arrives as object and is cast to int[,] on every read; any other
                // runtime type throws InvalidCastException, and an index outside the array throws
                // IndexOutOfRangeException.
                return ((int[,])matrix)[row, column];
            }

            /// <summary>
            /// Limits an int to 0..255: -5 gives 0, 300 gives 255, and 128 is returned unchanged.
            /// </summary>
            private static int ClampByte(int i)
            {
                if (i < 0)
                {
                    return 0;
                }
                if (i > 255)
                {
                    return 255;
                }

                return i;
            }

            /// <summary>
            /// 표시중인 이미지의 상태 문자열을 반환한다
            /// </summary>
            /// <param name="bitmap"></param>
            /// <param name="imageSize"></param>
            /// <returns>표시중인 이미지의 상태 문자열</returns>
            private string BuildStatusText(Bitmap bitmap, Size imageSize)
            {
                // The text always starts with width, a resource separator and height. If
                // activeContent is null, this is the whole result.
                var result = (string)ConcatThree(imageSize.Width.ToString(), GetResourceString(115682), imageSize.Height.ToString());

                if (activeContent == null)
                {
                    return result;
                }

                // Each block below adds text only when its own check passes, so the result can
                // hold any mix of the count, the three state values and the last part.
                if (IsReady(activeContent))
                {
                    result = (string)ConcatThree(result, GetResourceString(270690), GetCount(activeContent).ToString());
                }

                if (IsVisible(activeContent))
                {
                    // The three appended values are the content's DragState(), IsDragging2() and
                    // IsResizing() results, rendered with ToString and separated by the same
                    // resource string.
                    result = (string)ConcatStrings(new string[]
                    {
                        result,
                        (string)GetResourceString(270124),
                        GetTileSource(activeContent).ToString(),
                        (string)GetResourceString(7648),
                        HasTransparency(activeContent).ToString(),
                        (string)GetResourceString(7648),
                        IsAnimated(activeContent).ToString()
                    });
                }

                // When HasImage is true, the name is appended and the method returns right away,
                // so the Source2 comparison below is never added in that case.
                if (HasImage(activeContent))
                {
                    return (string)ConcatThree(result, GetResourceString(270704), GetName(activeContent));
                }

                if (HasSelection(activeContent) && IsEmptyValue(((ImageDockContent)activeContent).Source2))
                {
                    // Both the HasSelection check and the IsEmptyValue check on Source2 must pass.
                    // The text comes from CompareValues on the passed bitmap and Source2, and its
                    // result is cast to string for the concatenation.
                    result = (string)ConcatThree(result, GetResourceString(270718), CompareValues(bitmap, ((ImageDockContent)activeContent).Source2));
                }

                return result;
            }

            /// <summary>
            /// 표시중인 이미지를 해제한다
            /// </summary>
            private void ResetImage()
            {
                // The bitmap is disposed before the field is cleared, so a second call finds null
                // and does not dispose it again.
                if (cachedBitmap != null)
                {
                    DisposeImage(cachedBitmap);
                    cachedBitmap = null;
                }

                // The input, size and key are cleared together with the bitmap even when no bitmap
                // was cached.
                lastInput = null;
                cachedSize = Size.Empty;
                cachedKey = string.Empty;
            }

            /// <summary>
            /// 대기중인 작업과 캐시된 이미지를 정리한다
            /// </summary>
            private void ClearCachedState()
            {
                // The counter is incremented in the same lock that drops all three pending fields,
                // so code that reads them under previewLock sees both changes together.
                lock (previewLock)
                {
                    activeCount++;
                    pendingRequest = null;
                    pendingRequest2 = null;
                    pendingJob = null;
                }

                // pendingImage is disposed outside the lock; only the request and job fields are
                // changed under previewLock.
                if (pendingImage != null)
                {
                    DisposeImage(pendingImage);
                    pendingImage = null;
                }

                cachedSize2 = Size.Empty;
            }

            /// <summary>
            /// 이미지를 화면 가운데에 표시할 영역을 반환한다
            /// </summary>
            private Rectangle GetCenteredBounds(Bitmap bitmap)
            {
                var imageSize = GetImageSize(bitmap);

                // A zero or negative size for either the image or the control returns
                // Rectangle.Empty. This also covers the case where GetFitScale would return 0.
                if (imageSize.Width <= 0 || imageSize.Height <= 0 || this.Width <= 0 || this.Height <= 0)
                {
                    return Rectangle.Empty;
                }

                var zoomFactor = GetFitScale(bitmap);

                // Each side is scaled, truncated to int and passed through MaxInt with 1. For
                // example, an 800x400 image in a 400x300 control gets scale 0.5, which gives
                // 400x200.
                var width = MaxInt(1, (int)(imageSize.Width * zoomFactor));
                var height = MaxInt(1, (int)(imageSize.Height * zoomFactor));

                // Any leftover space is split evenly by integer division; in the example above,
                // the origin is ((400-400)/2, (300-200)/2) = (0, 50). If the image is larger than
                // the control, the offsets become negative.
                return new Rectangle((this.Width - width) / 2, (this.Height - height) / 2, width, height);
            }

            /// <summary>
            /// 표시중인 이미지의 확대비율를 반환한다
            /// </summary>
            /// <param name="bitmap"></param>
            /// <returns>이미지의 확대비율</returns>
            private float GetFitScale(Bitmap bitmap)
            {
                var imageSize = GetImageSize(bitmap);

                // The guard stops division by a zero image side and returns 0 whenever the image
                // or the control has no area.
                if (imageSize.Width <= 0 || imageSize.Height <= 0 || this.Width <= 0 || this.Height <= 0)
                {
                    return 0;
                }

                // The width ratio and height ratio are computed in float and passed to MinFloat.
                // For example, a 400x300 control and an 800x400 image give 0.5 and 0.75.
                return MinFloat(this.Width / (float)imageSize.Width, this.Height / (float)imageSize.Height);
            }

            /// <summary>
            /// 표시중인 이미지의 크기를 반환한다
            /// </summary>
            /// <param name="bitmap"></param>
            /// <returns>표시중인 이미지의 크기</returns>
            private Size GetImageSize(Bitmap bitmap)
            {
                // Content size, taken from GetThumbnailSize, takes priority. The bitmap argument
                // is read only when activeContent is null, and with neither present the size is
                // Size.Empty.
                if (activeContent != null)
                {
                    return GetThumbnailSize(activeContent);
                }

                if (bitmap != null)
                {
                    return bitmap.Size;
                }

                return Size.Empty;
            }

            /// <summary>
            /// <see cref="Control.Dispose(bool)" />
            /// </summary>
            /// <param name="disposing">true if the managed and unmanaged resources should be disposed; otherwise, false.</param>
            protected override void Dispose(bool disposing)
            {
                // Managed resources are released only on the disposing path; base.Dispose runs in
                // both cases.
                if (disposing)
                {
                    ResetImage();
                    ClearCachedState();

                    if (animationTimer != null)
                    {
                        // The timer is stopped before it is disposed, and the field is set to null
                        // so a repeated Dispose skips this block.
                        StopTimer(animationTimer);
                        DisposeComponent(animationTimer);
                        animationTimer = null;
                    }
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Image 영역 경계선을 그린다
            /// </summary>
            /// <param name="graphics"></param>
            private void PaintBackground(Graphics graphics)
            {
                // With no area there is nothing to outline, and Height - 1 or Width - 1 would
                // place a line outside the control.
                if (this.Width <= 0 || this.Height <= 0)
                {
                    return;
                }

                // Color.FromArgb with three ints builds an opaque RGB color; the using block
                // disposes the brush after the four strokes.
                using (Brush lineBrush = new SolidBrush(Color.FromArgb(78, 78, 78)))
                {
                    // The top, bottom, left and right edges are filled as 1-pixel-thick
                    // rectangles, giving a one-pixel frame at the control's outer border.
                    FillRect(graphics, lineBrush, 0, 0, this.Width, 1);
                    FillRect(graphics, lineBrush, 0, this.Height - 1, this.Width, 1);
                    FillRect(graphics, lineBrush, 0, 0, 1, this.Height);
                    FillRect(graphics, lineBrush, this.Width - 1, 0, 1, this.Height);
                }
            }

            internal static void InitializeResources()
            {
                Bootstrapper.Initialize();
            }

            internal static object GetSizeAllCursor()
            {
                return Cursors.SizeAll;
            }

            /// <summary>
            /// The cast is to ImageCanvas, not Control, because Control.SetStyle is protected and
            /// can be called here only through this derived type.
            /// </summary>
            internal static void SetControlStyle(object control, ControlStyles style, bool value)
            {
                ((ImageCanvas)control).SetStyle(style, value);
            }

            internal static void SetBackColor(object control, Color color)
            {
                ((Control)control).BackColor = color;
            }

            internal static void SetCapture(object control, bool value)
            {
                ((Control)control).Capture = value;
            }

            internal static object GetArrowCursor()
            {
                return Cursors.Arrow;
            }

            internal static void SetCursor(object control, object cursor)
            {
                ((Control)control).Cursor = (Cursor)cursor;
            }

            internal static void InvalidateControl(object control)
            {
                ((Control)control).Invalidate();
            }

            internal static bool GetEnvironmentFlag()
            {
                return LogWriter.GetIsEnabled();
            }

            internal static long GetTimestampTicks()
            {
                return LogWriter.StartStopwatchTicks();
            }

            internal static Rectangle UnionRectangles(Rectangle first, Rectangle second)
            {
                return Rectangle.Union(first, second);
            }

            internal static Rectangle GetClientRectangle(object control)
            {
                return ((Control)control).ClientRectangle;
            }

            /// <summary>
            /// The invalidateChildren flag is passed straight to Control.Invalidate(Rectangle,
            /// bool), which decides whether child controls are invalidated too.
            /// </summary>
            internal static void InvalidateRegion(object control, Rectangle region, bool invalidateChildren)
            {
                ((Control)control).Invalidate(region, invalidateChildren);
            }

            internal static object GetResourceString(int id)
            {
                return ResourceStrings.GetString(id);
            }

            internal static double ConvertToDouble(long startTicks)
            {
                return LogWriter.ElapsedMillisecondsSince(startTicks);
            }

            internal static object ConvertToObject(double milliseconds)
            {
                return LogWriter.FormatMilliseconds(milliseconds);
            }

            internal static object BoxRectangle(Rectangle rectangle)
            {
                return FormatRectangle(rectangle);
            }

            internal static object FormatString(object format, object args)
            {
                // args must be an object[] at runtime, since it becomes the format argument array;
                // a null format makes string.Format throw.
                return string.Format((string)format, (object[])args);
            }

            internal static void WriteDiagnostic(object entry)
            {
                LogWriter.WriteLogEntry(entry);
            }

            /// <summary>
            /// Control.Update paints any invalidated region right away instead of waiting for the
            /// message queue, so it is normally called after InvalidateControl or InvalidateRegion.
            /// </summary>
            internal static void UpdateControl(object control)
            {
                ((Control)control).Update();
            }

            internal static ImageDockContent.DockAlignment GetTileSource(object content)
            {
                // Returns the content's DragState() result, typed as
                // ImageDockContent.DockAlignment.
                return ((ImageDockContent)content).DragState();
            }

            internal static bool HasTransparency(object content)
            {
                return ((ImageDockContent)content).IsDragging2();
            }

            internal static bool IsAnimated(object content)
            {
                return ((ImageDockContent)content).IsResizing();
            }

            internal static void ExitLock(object lockObject)
            {
                // Monitor.Exit throws SynchronizationLockException if the calling thread does not
                // hold lockObject, so each call must match an earlier enter on the same thread.
                Monitor.Exit(lockObject);
            }

            internal static bool QueueWorkItem(object callback)
            {
                // callback must be a WaitCallback at runtime. The bool reports whether the work
                // item was queued, and the callback then runs on a thread-pool thread, not the UI
                // thread.
                return ThreadPool.QueueUserWorkItem((WaitCallback)callback);
            }

            internal static bool IsBusy(object content)
            {
                return ((ImageDockContent)content).HasStampSource();
            }

            internal static object CopyObject(object source)
            {
                // The result comes from ToMediaRecord, whatever that returns for the given source.
                return ToMediaRecord(source);
            }

            internal static hp.ImageKind GetImageKind(object buffer)
            {
                // This getter and setter, and each pair below, cast buffer to ImageBuffer and read
                // or write one property or accessor method; a wrong runtime type throws
                // InvalidCastException.
                return ((ImageBuffer)buffer).Kind;
            }

            internal static void SetImageKind(object buffer, hp.ImageKind kind)
            {
                ((ImageBuffer)buffer).Kind = kind;
            }

            internal static int GetImageIndex(object buffer)
            {
                return ((ImageBuffer)buffer).GetFrameIndex();
            }

            internal static void SetImageIndex(object buffer, int index)
            {
                ((ImageBuffer)buffer).SetFrameIndex(index);
            }

            internal static int GetImageWidth(object buffer)
            {
                return ((ImageBuffer)buffer).Width;
            }

            internal static void SetImageWidth(object buffer, int width)
            {
                ((ImageBuffer)buffer).Width = width;
            }

            internal static int GetImageHeight(object buffer)
            {
                return ((ImageBuffer)buffer).Height;
            }

            internal static void SetImageHeight(object buffer, int height)
            {
                ((ImageBuffer)buffer).Height = height;
            }

            internal static int GetBitDepth(object buffer)
            {
                return ((ImageBuffer)buffer).BitDepth;
            }

            internal static void SetBitDepth(object buffer, int bitDepth)
            {
                ((ImageBuffer)buffer).BitDepth = bitDepth;
            }

            internal static object GetImageName(object buffer)
            {
                return ((ImageBuffer)buffer).GetName();
            }

            internal static void SetImageName(object buffer, object label)
            {
                ((ImageBuffer)buffer).SetName((string)label);
            }

            internal static object GetPixelData(object buffer)
            {
                return ((ImageBuffer)buffer).GetPixelData();
            }

            internal static object CloneArray(object array)
            {
                // Array.Clone makes a shallow copy, so a byte or ushort array gets new storage,
                // but an array of references would still share its elements.
                return ((Array)array).Clone();
            }

            /// <summary>
            /// data must be a byte[] at runtime, while the SetPalette wrapper below requires a
            /// ushort[].
            /// </summary>
            internal static void SetPixelData(object buffer, object data)
            {
                ((ImageBuffer)buffer).SetPixelData((byte[])data);
            }

            internal static object GetPalette(object buffer)
            {
                return ((ImageBuffer)buffer).GetPalette();
            }

            internal static void SetPalette(object buffer, object palette)
            {
                ((ImageBuffer)buffer).SetPalette((ushort[])palette);
            }

            internal static object GetCompression(object buffer)
            {
                return ((ImageBuffer)buffer).GetCompression();
            }

            internal static void SetCompression(object buffer, object compression)
            {
                ((ImageBuffer)buffer).SetCompression((string)compression);
            }

            internal static int GetStride(object buffer)
            {
                return ((ImageBuffer)buffer).Stride;
            }

            internal static void SetStride(object buffer, int stride)
            {
                ((ImageBuffer)buffer).Stride = stride;
            }

            internal static object GetStorageFormat(object buffer)
            {
                return ((ImageBuffer)buffer).StorageFormat;
            }

            internal static void SetStorageFormat(object buffer, object format)
            {
                ((ImageBuffer)buffer).StorageFormat = (string)format;
            }

            internal static int GetChannels(object buffer)
            {
                return ((ImageBuffer)buffer).GetChannels();
            }

            internal static void SetChannels(object buffer, int channels)
            {
                ((ImageBuffer)buffer).SetChannels(channels);
            }

            internal static int GetPlanes(object buffer)
            {
                return ((ImageBuffer)buffer).GetPlanes();
            }

            internal static void SetPlanes(object buffer, int planes)
            {
                ((ImageBuffer)buffer).SetPlanes(planes);
            }

            internal static object GetComment(object buffer)
            {
                return ((ImageBuffer)buffer).GetComment();
            }

            internal static void SetComment(object buffer, object comment)
            {
                ((ImageBuffer)buffer).SetComment((string)comment);
            }

            internal static bool IsPlanar(object buffer)
            {
                return ((ImageBuffer)buffer).Planar;
            }

            internal static void SetPlanar(object buffer, bool planar)
            {
                ((ImageBuffer)buffer).Planar = planar;
            }

            internal static object GetImageData(object source)
            {
                return RenderThumbnail(source);
            }

            internal static void DisposeImage(object image)
            {
                ((Image)image).Dispose();
            }

            internal static bool IsControlDisposed(object control)
            {
                return ((Control)control).IsDisposed;
            }

            internal static bool IsHandleCreated(object control)
            {
                return ((Control)control).IsHandleCreated;
            }

            internal static object BeginInvokeDelegate(object control, object method)
            {
                // Control.BeginInvoke queues the delegate to the control's UI thread and returns
                // the IAsyncResult as object. It throws if the handle has not been created, which
                // is what IsHandleCreated checks.
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            internal static long GetStopwatchTimestamp()
            {
                // Stopwatch.GetTimestamp counts in Stopwatch.Frequency units, not DateTime ticks,
                // so differences must be divided by that frequency to get seconds.
                return Stopwatch.GetTimestamp();
            }

            internal static double RoundUp(double value)
            {
                // Math.Ceiling rounds toward positive infinity: 2.1 gives 3, and -2.1 gives -2.
                return Math.Ceiling(value);
            }
        }
    }
}

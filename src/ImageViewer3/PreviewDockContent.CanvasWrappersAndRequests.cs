/*
 * Helpers for the canvas control: most static members cast `object` arguments to concrete
 * framework or viewer types and make one call, so the rest of the class can pass values around
 * untyped. Because static code cannot reach `base`, the Raise* wrappers go through private
 * instance forwarders to the protected Control handlers. `RenderBitmap` turns a raw byte plane
 * into a 24-bit thumbnail. Three plain request records carry data between steps. `RenderState` and
 * `PreviewHelpers` each finish with a preview bitmap: they either store it in the owner, along
 * with its size, and repaint, or dispose it when the request no longer matches the owner's active
 * content and count.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using ImageFilters;
using ImageFilters2;
using Rendering2;
using WeifenLuo.WinFormsUI.Docking;
using Timer = System.Windows.Forms.Timer;

namespace ImageViewer3
{
    public partial class PreviewDockContent : DockContent
    {
        private sealed partial class ImageCanvas : Control
        {
            /// <summary>
            /// Passing a value of the wrong type to any of these object-typed wrappers fails at run
            /// time with an InvalidCastException, not at compile time.
            /// </summary>
            internal static int MaxInt(int e, int h)
            {
                return Math.Max(e, h);
            }

            internal static void SleepThread(int e)
            {
                Thread.Sleep(e);
            }

            /// <summary>
            /// Forwards to DecodeThumbnail and returns its result unchanged.
            /// </summary>
            internal static object Identity(object e)
            {
                return DecodeThumbnail(e);
            }

            internal static bool IsEmptyValue(object e)
            {
                return GuidedFilter.IsSupportedValue(e);
            }

            internal static object CombineValues(object e, object h)
            {
                return GuidedFilter.CreateLutBitmap(e, h);
            }

            /// <summary>
            /// Passes the flags and both booleans straight through to RotateImage.
            /// </summary>
            internal static void ApplyFlags(object e, uint h, bool i, bool j)
            {
                RotateImage(e, h, i, j);
            }

            internal static object GetGraphicsFromImage(object e)
            {
                return Graphics.FromImage((Image)e);
            }

            internal static void ClearGraphics(object e, Color h)
            {
                ((Graphics)e).Clear(h);
            }

            internal static void SetInterpolationMode(object e, InterpolationMode h)
            {
                ((Graphics)e).InterpolationMode = h;
            }

            internal static void SetPixelOffsetMode(object e, PixelOffsetMode h)
            {
                ((Graphics)e).PixelOffsetMode = h;
            }

            internal static void DrawImageRect(object e, object h, Rectangle i)
            {
                ((Graphics)e).DrawImage((Image)h, i);
            }

            internal static void DisposeObject(object e)
            {
                ((IDisposable)e).Dispose();
            }

            internal static void RotateFlipImage(object e, RotateFlipType h)
            {
                ((Image)e).RotateFlip(h);
            }

            internal static object ReadSource(object e)
            {
                // Reads the snapshot property of the viewer content, so a non-ImageDockContent
                // argument throws on the cast.
                return ((ImageDockContent)e).ImageSnapshot;
            }

            /// <summary>
            /// Static code cannot call base.OnPaint, so this casts to the canvas and goes through
            /// the private forwarder that does; the mouse and dispose wrappers below follow the
            /// same route.
            /// </summary>
            internal static void RaisePaint(object e, object h)
            {
                ((ImageCanvas)e).BaseOnPaint((PaintEventArgs)h);
            }

            internal static object GetPaintGraphics(object e)
            {
                return ((PaintEventArgs)e).Graphics;
            }

            internal static Rectangle GetPaintClipRect(object e)
            {
                return ((PaintEventArgs)e).ClipRectangle;
            }

            /// <summary>
            /// Takes exactly two format arguments, so the format string may use only {0} and {1};
            /// the cast means a non-string format throws.
            /// </summary>
            internal static object FormatText(object e, object h, object i)
            {
                return string.Format((string)e, h, i);
            }

            internal static bool IsReady(object e)
            {
                return ((ImageDockContent)e).HasMultipleLayers();
            }

            internal static bool IsActive(object e)
            {
                return ((ImageDockContent)e).IsActive2();
            }

            internal static object GetSourceObject(object e)
            {
                return ((ImageDockContent)e).Source3;
            }

            internal static bool IsLoaded(object e)
            {
                return ((AnimationPlayer)e).IsRunning();
            }

            internal static bool HasImage(object e)
            {
                return ((ImageDockContent)e).IsSelected();
            }

            internal static bool CanLoad(object e)
            {
                return ((ImageDockContent)e).CanLoadImage();
            }

            internal static object GetTag(object e)
            {
                return ((ImageDockContent)e).LoadBitmap();
            }

            /// <summary>
            /// A null or non-Image argument fails the type pattern and gives false, as does an
            /// image with zero width or height.
            /// </summary>
            internal static bool CanRender(object e)
            {
                return e is Image image && image.Width > 0 && image.Height > 0;
            }

            /// <summary>
            /// Draws at the given point with no destination size, unlike DrawImageRect, which
            /// stretches the image to fill its rectangle.
            /// </summary>
            internal static void DrawImageAt(object e, object h, Point i)
            {
                ((Graphics)e).DrawImageUnscaled((Image)h, i);
            }

            internal static void RenderBitmap(object e, object h, object i, Rectangle j)
            {
                ((ImageDockContent)e).PaintImage((Graphics)h, (Bitmap)i, j);
            }

            internal static RectangleF GetBounds(object e)
            {
                return ((ImageDockContent)e).GetVisibleArea();
            }

            /// <summary>
            /// Rounds each coordinate up: (0.2, 0.2, 10.1, 10.1) becomes (1, 1, 11, 11), whereas
            /// ToRoundedRectangle gives (0, 0, 10, 10).
            /// </summary>
            internal static Rectangle ToCeilingRectangle(RectangleF e)
            {
                return Rectangle.Ceiling(e);
            }

            internal static bool IsVisible(object e)
            {
                return ((ImageDockContent)e).HasActiveState();
            }

            internal static object GetInvariantCulture()
            {
                return CultureInfo.InvariantCulture;
            }

            /// <summary>
            /// string.Concat treats null entries in the array as empty strings.
            /// </summary>
            internal static object ConcatStrings(object e)
            {
                return string.Concat((string[])e);
            }

            internal static void RaiseMouseDown(object e, object h)
            {
                ((ImageCanvas)e).BaseOnMouseDown((MouseEventArgs)h);
            }

            internal static MouseButtons GetMouseButton(object e)
            {
                return ((MouseEventArgs)e).Button;
            }

            internal static object GetImage(object e)
            {
                return ((ImageDockContent)e).Image;
            }

            internal static int GetMouseX(object e)
            {
                return ((MouseEventArgs)e).X;
            }

            internal static int GetMouseY(object e)
            {
                return ((MouseEventArgs)e).Y;
            }

            internal static void RaiseMouseMove(object e, object h)
            {
                ((ImageCanvas)e).BaseOnMouseMove((MouseEventArgs)h);
            }

            internal static Point GetMouseLocation(object e)
            {
                return ((MouseEventArgs)e).Location;
            }

            internal static void RaiseMouseUp(object e, object h)
            {
                ((ImageCanvas)e).BaseOnMouseUp((MouseEventArgs)h);
            }

            internal static void RaiseMouseLeave(object e, object h)
            {
                ((ImageCanvas)e).BaseOnMouseLeave((EventArgs)h);
            }

            internal static Size GetThumbnailSize(object e)
            {
                return ((ImageDockContent)e).PreferredSize();
            }

            internal static float MinFloat(float e, float h)
            {
                return Math.Min(e, h);
            }

            internal static void SetSmoothingMode(object e, SmoothingMode h)
            {
                ((Graphics)e).SmoothingMode = h;
            }

            internal static Rectangle ToRoundedRectangle(RectangleF e)
            {
                return Rectangle.Round(e);
            }

            internal static void FillRect(object e, object h, int i, int j, int o, int x)
            {
                ((Graphics)e).FillRectangle((Brush)h, i, j, o, x);
            }

            internal static float MaxFloat(float e, float h)
            {
                return Math.Max(e, h);
            }

            internal static void SetTimerInterval(object e, int h)
            {
                ((Timer)e).Interval = h;
            }

            /// <summary>
            /// Each call adds another subscription, so calling it twice with the same handler makes
            /// the handler run twice per tick.
            /// </summary>
            internal static void AddTimerTick(object e, object h)
            {
                ((Timer)e).Tick += (EventHandler)h;
            }

            internal static bool IsTimerEnabled(object e)
            {
                return ((Timer)e).Enabled;
            }

            /// <summary>
            /// Start sets the timer's Enabled flag to true, which IsTimerEnabled then reports.
            /// </summary>
            internal static void StartTimer(object e)
            {
                ((Timer)e).Start();
            }

            internal static void StopTimer(object e)
            {
                ((Timer)e).Stop();
            }

            internal static void SetOffset(object e, float h, float i)
            {
                ((ImageDockContent)e).ScrollBy(h, i);
            }

            /// <summary>
            /// Calls the one-argument RenderBitmap overload, so the argument must be a
            /// PreviewRequest.
            /// </summary>
            internal static object Resolve(object e)
            {
                return RenderBitmap(e);
            }

            /// <summary>
            /// Draws a raw frame into a thumbnail of the request's size: each thumbnail pixel takes
            /// the nearest sample of the first plane (rows Index bytes apart), turned into a colour
            /// through the frame's matrix.
            /// </summary>
            internal static Bitmap RenderBitmap(object e)
            {
                // Request fields used here: Target is the byte plane, Width and Height give the
                // source size, Index is the byte distance between rows, Size is the output size
                // and Tag goes to the colour lookup.
                PreviewRequest request = (PreviewRequest)e;
                byte[] pixels = (byte[])request.Target;
                int width = request.Size.Width;
                int height = request.Size.Height;
                // A missing plane or any non-positive size returns null before a bitmap is
                // allocated, so callers must handle null.
                if (pixels == null || width <= 0 || height <= 0 || request.Width <= 0 || request.Height <= 0)
                    return null;
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData data = (BitmapData)LockBitmap(bitmap, new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                try
                {
                    // The buffer is one full locked row long; GDI+ pads rows to four bytes, so for
                    // a width of 5 the stride is 16 and the one byte after the 15 pixel bytes
                    // stays zero.
                    byte[] row = new byte[GetStride2(data)];
                    for (int y = 0; y < height; y++)
                    {
                        // Nearest-neighbour row choice: with a source height of 480 and a
                        // thumbnail height of 120, row y = 10 maps to 10 * 480 / 120 = 40, and
                        // with Index 640 the row begins at byte 25600; MinInt keeps the result at
                        // or below the last source row.
                        int sourceRow = MinInt(request.Height - 1, y * request.Height / height) * request.Index;
                        for (int x = 0; x < width; x++)
                        {
                            // The column uses the same scaling: with a source width of 640 and a
                            // thumbnail width of 160, x = 5 maps to 20, giving byte 25620 in that
                            // row.
                            int offset = sourceRow + MinInt(request.Width - 1, x * request.Width / width);
                            // An offset beyond the array reads as 0 instead of throwing; the other
                            // two colour inputs are fixed at 128.
                            Color color = GetColorAt(request.Tag, offset < pixels.Length ? pixels[offset] : 0, 128, 128);
                            // Format24bppRgb keeps each pixel in memory as blue, green, red, so
                            // the bytes are written in that order.
                            row[x * 3] = color.B;
                            row[x * 3 + 1] = color.G;
                            row[x * 3 + 2] = color.R;
                        }
                        // Each row is copied to its place in locked memory, Scan0 plus y times the
                        // stride, so padding never shifts later rows.
                        CopyBytesToBitmap(row, 0, GetScan0(data) + y * GetStride2(data), row.Length);
                    }
                }
                finally
                {
                    // Unlocking in finally releases the lock even when sampling or copying throws
                    // partway through.
                    UnlockBitmap(bitmap, data);
                }
                return bitmap;
            }

            internal static object LockBitmap(object e, Rectangle h, ImageLockMode i, PixelFormat j)
            {
                return ((Bitmap)e).LockBits(h, i, j);
            }

            internal static int GetStride2(object e)
            {
                return ((BitmapData)e).Stride;
            }

            internal static int AbsInt(int e)
            {
                return Math.Abs(e);
            }

            /// <summary>
            /// Looks only at the lowest bit: 3 gives true, while 2 gives false even though it is
            /// not zero.
            /// </summary>
            internal static bool IsNonZero(uint e)
            {
                return (e & 1u) != 0u;
            }

            /// <summary>
            /// Same call as MakeColor; both forward their arguments to SampleColor2 unchanged.
            /// </summary>
            internal static Color GetColorAt(object e, int h, int i, int j)
            {
                return SampleColor2(e, h, i, j);
            }

            internal static IntPtr GetScan0(object e)
            {
                return ((BitmapData)e).Scan0;
            }

            internal static void CopyBytesToBitmap(object e, int h, IntPtr i, int j)
            {
                Marshal.Copy((byte[])e, h, i, j);
            }

            internal static void UnlockBitmap(object e, object h)
            {
                ((Bitmap)e).UnlockBits((BitmapData)h);
            }

            internal static double FloorDouble(double e)
            {
                return Math.Floor(e);
            }

            /// <summary>
            /// The second argument is the lower bound and the third is the upper bound:
            /// ClampInt(300, 0, 255) is 255 and ClampInt(-4, 0, 255) is 0. If the lower bound
            /// exceeds the upper, the lower bound wins.
            /// </summary>
            internal static int ClampInt(int e, int h, int i)
            {
                return Math.Max(h, Math.Min(i, e));
            }

            internal static bool SizesEqual(Size e, Size h)
            {
                return e == h;
            }

            /// <summary>
            /// The casts make == compare string contents rather than references; two nulls compare
            /// equal, and a non-string argument throws.
            /// </summary>
            internal static bool StringsEqual(object e, object h)
            {
                return (string)e == (string)h;
            }

            internal static int GetImageWidth2(object e)
            {
                return ((Image)e).Width;
            }

            internal static int GetImageHeight2(object e)
            {
                return ((Image)e).Height;
            }

            internal static int MinInt(int e, int h)
            {
                return Math.Min(e, h);
            }

            internal static Color MakeColor(object e, int h, int i, int j)
            {
                return SampleColor2(e, h, i, j);
            }

            /// <summary>
            /// The second argument is the dimension index, 0 for rows of a two-dimensional array;
            /// an index past the array's rank throws.
            /// </summary>
            internal static int GetArrayLength(object e, int h)
            {
                return ((Array)e).GetLength(h);
            }

            internal static int ComputeIndex(int e)
            {
                return ClampByte(e);
            }

            /// <summary>
            /// Builds a fully opaque colour from red, green and blue; any component outside 0 to
            /// 255 throws ArgumentException.
            /// </summary>
            internal static Color MakeArgbColor(int e, int h, int i)
            {
                return Color.FromArgb(e, h, i);
            }

            internal static object ConcatThree(object e, object h, object i)
            {
                return string.Concat((string)e, (string)h, (string)i);
            }

            internal static int GetCount(object e)
            {
                return ((ImageDockContent)e).LastIndex();
            }

            internal static object GetName(object e)
            {
                return ((ImageDockContent)e).BuildCacheKey();
            }

            internal static bool HasSelection(object e)
            {
                return ((ImageDockContent)e).IsEngaged();
            }

            internal static object CompareValues(object e, object h)
            {
                return GuidedFilter.DescribeSettings(e, h);
            }

            internal static int GetControlWidth(object e)
            {
                return ((Control)e).Width;
            }

            internal static int GetControlHeight(object e)
            {
                return ((Control)e).Height;
            }

            internal static Size GetImageSize(object e)
            {
                return ((Image)e).Size;
            }

            internal static void DisposeComponent(object e)
            {
                ((Component)e).Dispose();
            }

            internal static void DisposeControl(object e, bool h)
            {
                ((ImageCanvas)e).BaseDispose(h);
            }

            /// <summary>
            /// These forwarders exist so the static Raise* and DisposeControl wrappers can reach
            /// the protected Control members through a canvas instance.
            /// </summary>
            private void BaseOnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
            }

            private void BaseOnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
            }

            private void BaseOnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
            }

            private void BaseOnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
            }

            private void BaseOnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
            }

            private void BaseDispose(bool disposing)
            {
                base.Dispose(disposing);
            }

            /// <summary>
            /// Input for RenderBitmap; the remaining fields are not read in this part of the class.
            /// </summary>
            internal sealed class PreviewRequest
            {
                public object Source;
                public object Target;
                public int Width;
                public int Height;
                /// <summary>
                /// Bytes from one source row to the next; it can exceed Width when rows are padded.
                /// </summary>
                public int Index;
                public int Count;
                public AnimatedImagePanel.DeviceState Info;
                public object Tag;
                public object State;
                /// <summary>
                /// Output thumbnail size, which is separate from the source dimensions in Width and
                /// Height.
                /// </summary>
                public Size Size;
                public uint Flags;
                public bool IsReady;
                public bool IsCancelled;
                public int Retries;
            }

            internal sealed class RenderRequest
            {
                public object Source;
                public object Key;
                /// <summary>
                /// Only Source, Generation and ThumbnailSize are read by RenderState.
                /// </summary>
                public FilterPanel.DecodeRequest Cache;
                public object Data;
                public Size ThumbnailSize;
                public uint Version;
                public bool IsLoaded;
                public bool IsPending;
                /// <summary>
                /// Compared with the owner's activeCount; a mismatch marks the request as outdated.
                /// </summary>
                public int Generation;
            }

            internal sealed class CacheRecord
            {
                public object Source;
                public int Priority;
                public bool IsCached;
                /// <summary>
                /// Only when this is set does RunUpdate apply the extra checks chosen by IsCached.
                /// </summary>
                public bool IsForced;
                public Size ThumbSize;
                public uint Version;
                public bool IsLoaded;
                public bool IsPending;
                public int Generation;
            }

            /// <summary>
            /// Finishes a RenderRequest: it owns preview until RunStateMachine either hands it to
            /// Owner or disposes it, so the bitmap is never left orphaned.
            /// </summary>
            internal sealed class RenderState
            {
                public RenderRequest request;
                public Bitmap preview;
                public ImageCanvas Owner;

                internal void RunStateMachine()
                {
                    // Every condition must hold: the owner still shows this source, the source is
                    // non-null, the source is not stale, its image exists and reports running, and
                    // the generation matches. The null test comes before the calls that cast and
                    // dereference the source, so a null source with a null activeContent falls
                    // through to disposal instead of throwing.
                    if (Owner.activeContent == request.Source
                        && request.Source != null
                        && !IsCacheStale(request.Source)
                        && GetSourceImage(request.Source) != null
                        && IsLoadComplete(GetSourceImage(request.Source))
                        && request.Generation == Owner.activeCount)
                    {
                        // ClearCachedState runs before the new preview and size are stored;
                        // Invalidate then queues a repaint of the control.
                        Owner.ClearCachedState();
                        Owner.pendingImage = preview;
                        Owner.cachedSize2 = request.ThumbnailSize;
                        InvalidateControl(Owner);
                    }
                    else
                    {
                        // Any failed check discards the bitmap, so an outdated result never
                        // replaces what the owner currently shows.
                        DisposeImage(preview);
                    }
                }

                internal static bool IsCacheStale(object e)
                {
                    return ((ImageDockContent)e).HasStampSource();
                }

                internal static object GetSourceImage(object e)
                {
                    return ((ImageDockContent)e).Source3;
                }

                internal static bool IsLoadComplete(object e)
                {
                    return ((AnimationPlayer)e).IsRunning();
                }

                internal static void DisposeImage(object e)
                {
                    ((Image)e).Dispose();
                }

                internal static void InvalidateControl(object e)
                {
                    ((Control)e).Invalidate();
                }
            }

            internal sealed partial class PreviewHelpers
            {
                /// <summary>
                /// Owns preview until RunUpdate stores it in Owner or disposes it.
                /// </summary>
                public CacheRecord request;
                public Bitmap preview;
                public ImageCanvas Owner;

                internal void RunUpdate()
                {
                    // The early exit covers a changed active content, a null source, a source that
                    // is an Image with positive size, and an outdated generation; in each case the
                    // preview is disposed.
                    if (Owner.activeContent != request.Source
                        || request.Source == null
                        || CanRender(request.Source)
                        || request.Generation != Owner.activeCount)
                    {
                        DisposeImage(preview);
                        return;
                    }

                    // Unforced requests skip straight to installation. Forced ones also need
                    // either a renderable source value (when IsCached) or content that is still
                    // pending (when not).
                    if (request.IsForced)
                    {
                        if (request.IsCached)
                        {
                            // The value is fetched twice, so the availability check runs on the
                            // same fetch only if repeated calls return the same object.
                            if (GetSourceValue(request.Source) == null
                                || !IsRenderableAvailable(GetSourceValue(request.Source)))
                            {
                                DisposeImage(preview);
                                return;
                            }
                        }
                        else if (!HasContent(request.Source) || !IsPending(request.Source))
                        {
                            DisposeImage(preview);
                            return;
                        }
                    }

                    // Same installation sequence as RenderState, but with ThumbSize taken from the
                    // CacheRecord.
                    Owner.ClearCachedState();
                    Owner.pendingImage = preview;
                    Owner.cachedSize2 = request.ThumbSize;
                    InvalidateControl(Owner);
                }
            }
        }
    }
}

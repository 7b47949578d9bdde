/*
 * Turns a bitmap into packed 0x00RRGGBB pixel arrays, caches a byte buffer for the current frame,
 * and lets handlers join or leave several delegate fields without locks. BuildPixels and
 * EnsureBuffer each keep one cached result. Each result is keyed on what produced it: the bitmap
 * reference, or the frame index and buffer size. Each is rebuilt only when that key changes.
 * TryLoad and TryGetPixels run the same checks on Metrics and clamp CurrentIndex the same way,
 * then take the frame bytes from EnsureBuffer; TryLoad also stores the clamped index and hands the
 * bytes to TryApplyPixels or TryDecodeImage. SetBuffer and ResetCache write the same cache from
 * outside.
 */
using System;

namespace App.Docking3
{
    public partial class ImageDockContent : WeifenLuo.WinFormsUI.Docking.DockContent, WeifenLuo.WinFormsUI.Docking.IDockContentListImageProvider
    {
        /// <summary>
        /// Returns the pixels of SourceImage, reusing Pixels when they were built from the same
        /// bitmap object and still hold Width*Height entries; a 4x3 bitmap needs exactly 12.
        /// Decoding goes through uwy, and a null from it leaves the old Pixels and LastBitmap in
        /// place.
        /// </summary>
        private uint[] BuildPixels()
        {
            System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)SourceImage;
            System.Drawing.Size size;
            if (!TryGetImageSize(bitmap, out size))
            {
                ClearOverlays();
                return null;
            }
            int count = size.Width * size.Height;
            // The bitmap is compared by reference, so a different Bitmap object with identical
            // content is decoded again.
            if (Pixels != null && LastBitmap == (object)bitmap && ((System.Array)Pixels).Length == count)
            {
                return (uint[])Pixels;
            }
            uint[] pixels = (uint[])uwy(bitmap);
            if (pixels == null)
            {
                return null;
            }
            Pixels = pixels;
            LastBitmap = bitmap;
            return (uint[])Pixels;
        }

        /// <summary>
        /// Reads any image that TryGetImageSize accepts into one uint per pixel in row-major order,
        /// at index y*Width+x, each packed as 0x00RRGGBB with alpha dropped. Returns null when the
        /// size can't be read or when GDI+ raises ArgumentException.
        /// </summary>
        public static uint[] ReadPixels(object source)
        {
            System.Drawing.Size size;
            if (!TryGetImageSize(source, out size))
            {
                return null;
            }
            System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)source;
            System.Drawing.Bitmap converted = null;
            System.Drawing.Imaging.BitmapData data = null;
            try
            {
                System.Drawing.Imaging.PixelFormat format = bitmap.PixelFormat;
                // In the 24- and 32-bit formats listed here, the first three bytes of each pixel
                // are blue, green and red. Every other format is first drawn onto a new 32bppArgb
                // bitmap, so the loop below can read all images the same way.
                switch (format)
                {
                    case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                        break;
                    default:
                        converted = new System.Drawing.Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(converted))
                        {
                            graphics.DrawImage(bitmap, 0, 0, size.Width, size.Height);
                        }
                        // From here on bitmap refers to the converted copy, which is the one
                        // locked and later unlocked in finally.
                        bitmap = converted;
                        // Size and format are read again so the lock rectangle and the byte width
                        // match the converted copy.
                        size = bitmap.Size;
                        format = bitmap.PixelFormat;
                        break;
                }
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, size.Width, size.Height);
                data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, format);
                // Gives 3 for 24bpp and 4 for the 32-bit formats, whose fourth byte is skipped.
                int bytesPerPixel = System.Drawing.Image.GetPixelFormatSize(format) / 8;
                // Rows are copied one at a time because Stride can exceed rowLength. For example,
                // a 3-pixel row at 24bpp holds 9 bytes of pixels, but GDI+ pads the stride to 12.
                int stride = data.Stride;
                int rowLength = size.Width * bytesPerPixel;
                byte[] row = new byte[rowLength];
                uint[] result = new uint[size.Width * size.Height];
                for (int y = 0; y < size.Height; y++)
                {
                    IntPtr rowPointer = IntPtr.Add(data.Scan0, y * stride);
                    System.Runtime.InteropServices.Marshal.Copy(rowPointer, row, 0, rowLength);
                    int offset = y * size.Width;
                    for (int x = 0; x < size.Width; x++)
                    {
                        int index = x * bytesPerPixel;
                        byte blue = row[index];
                        byte green = row[index + 1];
                        byte red = row[index + 2];
                        // Bytes B=0x10, G=0x20, R=0x30 give 0x00302010.
                        result[offset + x] = (uint)red << 16 | (uint)green << 8 | blue;
                    }
                }
                return result;
            }
            catch (ArgumentException)
            {
                return null;
            }
            finally
            {
                // Unlocking comes before Dispose. Data is null if LockBits itself failed, so only
                // a locked bitmap is unlocked.
                if (data != null)
                {
                    bitmap.UnlockBits(data);
                }
                if (converted != null)
                {
                    converted.Dispose();
                }
            }
        }

        /// <summary>
        /// Prepares the current frame only when HasMultipleLayers is true and IsActive2 is false.
        /// Returns false on invalid Metrics, a non-positive buffer size or a failed fetch.
        /// </summary>
        public bool TryLoad()
        {
            if (!HasMultipleLayers() || IsActive2())
            {
                return false;
            }
            // Both dimensions must be positive and Scale above zero before ComputeBufferSize is
            // used.
            if (Metrics.Width <= 0 || Metrics.Height <= 0 || Metrics.Scale <= 0d)
            {
                return false;
            }
            int size = ComputeBufferSize(Metrics);
            if (size <= 0)
            {
                return false;
            }
            // CurrentIndex is clamped to at least 1 and, when FrameLimit is positive, to at most
            // FrameLimit: 0 becomes 1, and 9 with FrameLimit 5 becomes 5.
            int index = CurrentIndex;
            if (index < 1)
            {
                index = 1;
            }
            if (FrameLimit > 0 && index > FrameLimit)
            {
                index = FrameLimit;
            }
            byte[] buffer;
            if (!EnsureBuffer(index, size, out buffer))
            {
                return false;
            }
            // The clamped index is stored only after a buffer was obtained, so a failed fetch
            // leaves CurrentIndex as it was.
            CurrentIndex = index;
            if (TryApplyPixels(buffer, index))
            {
                return true;
            }
            // The decode step is reached only when TryApplyPixels reports false for this buffer.
            return TryDecodeImage(buffer, index, true);
        }

        /// <summary>
        /// Runs the same checks and clamping as TryLoad, but neither writes CurrentIndex back nor
        /// applies the bytes. On any failure buffer stays null and index stays 0.
        /// </summary>
        public bool TryGetPixels(out byte[] buffer, out int index)
        {
            buffer = null;
            index = 0;
            if (!HasMultipleLayers())
            {
                return false;
            }
            if (Metrics.Width <= 0 || Metrics.Height <= 0 || Metrics.Scale <= 0d)
            {
                return false;
            }
            int size = ComputeBufferSize(Metrics);
            if (size <= 0)
            {
                return false;
            }
            int frame = CurrentIndex;
            if (frame < 1)
            {
                frame = 1;
            }
            if (FrameLimit > 0 && frame > FrameLimit)
            {
                frame = FrameLimit;
            }
            byte[] data;
            // While IsActive2 is true, the frame is read into a fresh array and the cache is
            // bypassed. Otherwise the returned buffer is the cached array itself, shared with
            // later callers.
            if (IsActive2())
            {
                data = new byte[size];
                if (!ProcessFrom(frame, data))
                {
                    return false;
                }
            }
            else if (!EnsureBuffer(frame, size, out data))
            {
                return false;
            }
            buffer = data;
            index = frame;
            return true;
        }

        /// <summary>
        /// The cache is keyed on the frame index, kept in LastWidth, and the buffer size, kept in
        /// LastHeight. A hit returns Data without calling ProcessFrom.
        /// </summary>
        private bool EnsureBuffer(int index, int size, out byte[] buffer)
        {
            buffer = null;
            if (size <= 0)
            {
                return false;
            }
            if (Data != null && LastWidth == index && LastHeight == size && ((System.Array)Data).Length == size)
            {
                buffer = (byte[])Data;
                return true;
            }
            byte[] data = new byte[size];
            // If ProcessFrom fails, the previous cache is kept and buffer stays null.
            if (!ProcessFrom(index, data))
            {
                return false;
            }
            Data = data;
            LastWidth = index;
            LastHeight = size;
            buffer = (byte[])Data;
            return true;
        }

        private void ResetCache()
        {
            Data = null;
            LastWidth = 0;
            LastHeight = 0;
        }

        /// <summary>
        /// Stores a copy of data as the cached frame, so later changes to the caller's array don't
        /// reach the cache. The index is raised to at least 1, matching TryLoad's clamp, and the
        /// size key becomes the array length. A later EnsureBuffer with that index and size
        /// therefore hits this entry. Null or empty data clears the cache instead.
        /// </summary>
        public void SetBuffer(byte[] data, int index)
        {
            if (data == null || data.Length == 0)
            {
                ResetCache();
                return;
            }
            Data = (byte[])data.Clone();
            LastWidth = Math.Max(1, index);
            LastHeight = ((System.Array)Data).Length;
        }

        /// <summary>
        /// A pending refresh counts as ready without loading; otherwise the result is whatever
        /// TryLoad returns.
        /// </summary>
        private bool IsReady2()
        {
            if (IsRefreshNeeded())
            {
                return true;
            }
            return TryLoad();
        }

        public System.Drawing.Bitmap RenderedBitmap()
        {
            return (System.Drawing.Bitmap)Bitmap;
        }

        public int GetWidth()
        {
            return contentWidth;
        }

        public int GetHeight()
        {
            return contentHeight;
        }

        public double GetScale()
        {
            return Scale;
        }

        public string GetLabel()
        {
            return (string)Label;
        }

        public void SetLabel(string label)
        {
            Label = label;
        }

        public long GetStamp()
        {
            return Stamp;
        }

        public void SetStamp(long stamp)
        {
            Stamp = stamp;
        }

        /// <summary>
        /// Adds handler to OnShown without a lock. It combines onto the value it read and swaps the
        /// result in with CompareExchange, retrying when another thread changed the field in
        /// between, so no concurrent add or remove is lost. Combining onto null yields the handler
        /// alone.
        /// </summary>
        public void AddShown(EventHandler handler)
        {
            EventHandler current = OnShown;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref OnShown, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Uses the same retry loop as AddShown. Removing a handler that isn't subscribed leaves
        /// the list unchanged, and removing the last one sets OnShown to null.
        /// </summary>
        public void RemoveShown(EventHandler handler)
        {
            EventHandler current = OnShown;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref OnShown, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Uses the same lock-free add as AddShown, applied to ImageChanged.
        /// </summary>
        public void AddHidden(EventHandler handler)
        {
            EventHandler current = ImageChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref ImageChanged, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Uses the same lock-free removal as RemoveShown, applied to ImageChanged.
        /// </summary>
        public void RemoveHidden(EventHandler handler)
        {
            EventHandler current = ImageChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref ImageChanged, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Lock-free add to OnResized, retried until no other thread changed the field mid-swap.
        /// </summary>
        public void AddResized(EventHandler handler)
        {
            EventHandler current = OnResized;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref OnResized, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Lock-free removal from OnResized; the field becomes null when its last handler goes.
        /// </summary>
        public void RemoveResized(EventHandler handler)
        {
            EventHandler current = OnResized;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref OnResized, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Lock-free add to OnStateChanged, which holds ChangeHandler delegates rather than
        /// EventHandler.
        /// </summary>
        public void AddStateChanged(ChangeHandler handler)
        {
            ChangeHandler current = OnStateChanged;
            ChangeHandler previous;
            do
            {
                previous = current;
                ChangeHandler combined = (ChangeHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref OnStateChanged, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Lock-free removal from OnStateChanged, with the same retry on a concurrent change.
        /// </summary>
        public void RemoveStateChanged(ChangeHandler handler)
        {
            ChangeHandler current = OnStateChanged;
            ChangeHandler previous;
            do
            {
                previous = current;
                ChangeHandler remaining = (ChangeHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref OnStateChanged, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Lock-free add to OnClosing3, using the same CompareExchange loop.
        /// </summary>
        public void AddClosing(ChangeHandler handler)
        {
            ChangeHandler current = OnClosing3;
            ChangeHandler previous;
            do
            {
                previous = current;
                ChangeHandler combined = (ChangeHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref OnClosing3, combined, previous);
            }
            while ((object)current != (object)previous);
        }
    }
}

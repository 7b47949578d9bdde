/*
 * Turns a raw frame of one byte per pixel into two 24-bit RGB bitmaps, which it stores in
 * currentBitmap and bitmapCache. DemosaicFrame chooses a filters value from the mode, fills three
 * single-byte planes with two Parallel.For passes over the rows, and then has DecodeTileBlock
 * write two interleaved RGB buffers, which are wrapped in UnmanagedImage and converted. Mode 4
 * goes to ProcessRegion instead, which picks a plane-filling path by pixel count, and each of
 * those paths switches on the mode. The ScanPixelRows methods loop over a row range and call a
 * per-pixel routine with each row's start offset and parity.
 */
using AForge.Imaging;
using System;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ImageFilters2
{
    public partial class FilterPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// The raw buffer is read through a byte pointer. Every buffer from AllocateMemory is sized
        /// from width*height: one byte per pixel for each plane and three for each output.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private unsafe void DemosaicFrame(nint rawAddress, int width, int height, int mode)
        {
            // FrameState carries the pointers and sizes, so the row delegates InterpolateRow and
            // FillRowChannels can reach them from worker threads.
            FrameState frame = new FrameState();
            frame.Owner = this;
            frame.raw_addr = rawAddress;
            frame.width = width;
            frame.height = height;

            // Mode 4 returns here after ProcessRegion has finished, so none of the planes below
            // are allocated for it.
            if (mode == 4)
            {
                ProcessRegion(frame.raw_addr, frame.width, frame.height, mode);
                return;
            }

            // The switch has no default, so a mode outside 0 to 3, such as 5 or -1, reaches
            // DecodeTileBlock with filters still 0.
            frame.filters = 0u;

            switch (mode)
            {
                case 0:
                    frame.filters = 2492765332u;
                    break;

                case 1:
                    frame.filters = 370546198u;
                    break;

                case 2:
                    frame.filters = 1633771873u;
                    break;

                case 3:
                    frame.filters = 1229539657u;
                    break;
            }

            // Each plane holds one byte per pixel, indexed row*width+column. For 640x480 that is
            // 307,200 bytes per plane.
            IntPtr greenPlane = AllocateMemory(frame.width * frame.height);
            IntPtr redPlane = AllocateMemory(frame.width * frame.height);
            IntPtr bluePlane = AllocateMemory(frame.width * frame.height);

            // raw_addr is an nint, so it is cast to IntPtr before it becomes a byte pointer.
            frame.raw_p = (byte*)((IntPtr)frame.raw_addr).ToPointer();
            frame.green_p = (byte*)greenPlane.ToPointer();
            frame.red_p = (byte*)redPlane.ToPointer();
            frame.blue_p = (byte*)bluePlane.ToPointer();
            frame.inputWidth = frame.width;

            int rows = frame.height;
            // The first pass uses the thread-local overload of Parallel.For: CreateScratch makes a
            // ChunkState for each worker, InterpolateRow gets it with every row index, and
            // RecycleScratch takes it back when that worker ends. Parallel.For returns only after
            // all of its rows are done, so FillRowChannels starts only once every row of the first
            // pass is complete.
            Parallel.For<ChunkState>(0, rows, DelegateCache.Instance.CreateScratch, frame.InterpolateRow, DelegateCache.Instance.RecycleScratch);
            Parallel.For(0, rows, frame.FillRowChannels);

            // The outputs are interleaved at three bytes per pixel, which matches the stride
            // width*3 given to UnmanagedImage. For 640x480 that is 921,600 bytes each.
            int pixelCount = frame.width * frame.height;
            IntPtr firstOutput = AllocateMemory(pixelCount * 3);
            IntPtr secondOutput = AllocateMemory(pixelCount * 3);
            byte* firstOutputPtr = (byte*)firstOutput.ToPointer();
            byte* secondOutputPtr = (byte*)secondOutput.ToPointer();

            // DecodeTileBlock reads the raw frame and all three planes, and it fills both outputs
            // in a single call using the filters value chosen above.
            DecodeTileBlock(frame.width, frame.height, frame.raw_p, frame.red_p, frame.green_p, frame.blue_p, firstOutputPtr, secondOutputPtr, frame.filters);

            // The bitmap from ToManagedImage is stored before DisposeImage releases the wrapper, and the buffers are
            // released only after both conversions, so neither bitmap is built from a buffer that
            // has already been released.
            UnmanagedImage image = new UnmanagedImage(firstOutput, frame.width, frame.height, frame.width * 3, PixelFormat.Format24bppRgb);
            currentBitmap = ToManagedImage(image);
            DisposeImage(image);

            // The same local is reused for the second wrapper, which is built over secondOutput
            // and converted into bitmapCache.
            image = new UnmanagedImage(secondOutput, frame.width, frame.height, frame.width * 3, PixelFormat.Format24bppRgb);
            bitmapCache = ToManagedImage(image);
            DisposeImage(image);

            // Only the five AllocateMemory buffers are released here. The buffer at rawAddress is
            // not freed in this method.
            FreeMemory(secondOutput);
            FreeMemory(firstOutput);
            FreeMemory(greenPlane);
            FreeMemory(redPlane);
            FreeMemory(bluePlane);
        }

        /// <summary>
        /// Passes its four arguments through unchanged to ProcessFrame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Run(nint e, int h, int i, int j)
        {
            ProcessFrame(e, h, i, j);
        }

        /// <summary>
        /// Follows the same steps as DemosaicFrame, except that the planes are filled by a routine
        /// chosen by image size and mode, and any exception is reported instead of thrown.
        /// DemosaicFrame calls this with mode 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private unsafe void ProcessRegion(IntPtr rawAddress, int width, int height, int mode)
        {
            // Mode 4 matches no case, so on that path DecodeTileBlock receives filters 0.
            uint filters = 0u;

            switch (mode)
            {
                case 0:
                    filters = 2492765332u;
                    break;

                case 1:
                    filters = 370546198u;
                    break;

                case 2:
                    filters = 1633771873u;
                    break;

                case 3:
                    filters = 1229539657u;
                    break;
            }

            UnmanagedImage image = null;

            try
            {
                int pixelCount = width * height;

                IntPtr greenPlane = AllocateMemory(pixelCount);
                IntPtr redPlane = AllocateMemory(pixelCount);
                IntPtr bluePlane = AllocateMemory(pixelCount);

                byte* greenPtr = (byte*)greenPlane.ToPointer();
                byte* redPtr = (byte*)redPlane.ToPointer();
                byte* bluePtr = (byte*)bluePlane.ToPointer();
                byte* rawPtr = (byte*)rawAddress.ToPointer();

                // These are the indexes of the last column and last row. They go to every fill
                // routine except the mode 4 ones, which take only width and height.
                int widthMinusOne = width - 1;
                int heightMinusOne = height - 1;

                // The comparisons are strict. 3000x2000 (6,000,000 pixels) goes to ProcessChunks,
                // 1920x1080 (2,073,600) goes to DispatchFilter, and 1280x720 (921,600) goes to
                // ApplyFilterMode. Exactly 4,000,000 pixels goes to DispatchFilter, and exactly
                // 1,000,000 goes to ApplyFilterMode.
                if (pixelCount > 4000000)
                    ProcessChunks(mode, width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                else if (pixelCount > 1000000)
                    DispatchFilter(mode, width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                else
                    ApplyFilterMode(mode, width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);

                // The outputs are allocated only after the planes are filled, because
                // DecodeTileBlock needs both the planes and the outputs.
                IntPtr firstOutput = AllocateMemory(pixelCount * 3);
                IntPtr secondOutput = AllocateMemory(pixelCount * 3);
                byte* firstOutputPtr = (byte*)firstOutput.ToPointer();
                byte* secondOutputPtr = (byte*)secondOutput.ToPointer();

                DecodeTileBlock(width, height, rawPtr, redPtr, greenPtr, bluePtr, firstOutputPtr, secondOutputPtr, filters);

                image = new UnmanagedImage(firstOutput, width, height, width * 3, PixelFormat.Format24bppRgb);
                currentBitmap = ToManagedImage(image);

                // In mode 4 both fields hold the same Bitmap object, and secondOutput is never
                // converted.
                if (mode == 4)
                {
                    bitmapCache = currentBitmap;
                }
                else
                {
                    image = new UnmanagedImage(secondOutput, width, height, width * 3, PixelFormat.Format24bppRgb);
                    bitmapCache = ToManagedImage(image);
                }

                // The output buffers are released before DisposeImage(image) runs, and DisposeImage then receives
                // only the most recent wrapper. In mode 4 that is the wrapper for firstOutput.
                FreeMemory(secondOutput);
                FreeMemory(firstOutput);
                FreeMemory(greenPlane);
                FreeMemory(redPlane);
                FreeMemory(bluePlane);

                DisposeImage(image);
            }
            catch (Exception ex)
            {
                // Any failure here, allocation included, is reported through ShowErrorMessage and not thrown
                // again. Buffers that were already allocated are not released on this path, and
                // currentBitmap and bitmapCache may have been left unset.
                ShowErrorMessage(GetExceptionText(ex));
            }
        }

        /// <summary>
        /// ChunkContext holds everything a chunk needs, including the mode as pattern and a
        /// reference back to this panel. RenderChunk then runs once for each chunk index in
        /// parallel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void ProcessChunks(int pattern, int width, int height, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int widthMinusOne, int heightMinusOne)
        {
            ChunkContext context = new ChunkContext();
            context.width = width;
            context.height = height;
            // Rows are shared out by the value from GetProcessorCount, and MaxInt keeps chunk_size from going below
            // 1. For example, 3000 rows with GetProcessorCount() = 8 gives chunks of 375 rows.
            context.chunk_size = MaxInt(1, context.height / GetProcessorCount());
            context.raw_p = rawPtr;
            context.red_p = redPtr;
            context.green_p = greenPtr;
            context.blue_p = bluePtr;
            context.width_minus_1 = widthMinusOne;
            context.height_minus_1 = heightMinusOne;
            context.pattern = pattern;
            context.owner = this;
            // The chunk count is height divided by chunk_size, rounded up. With chunk_size 375,
            // 3000 rows gives 8 chunks, while 3001 rows gives (3001+374)/375 = 9, and the last
            // chunk holds a single row.
            Parallel.For(0, (context.height + context.chunk_size - 1) / context.chunk_size, context.RenderChunk);
        }

        /// <summary>
        /// Serves frames of 1,000,001 to 4,000,000 pixels. A mode outside 0 to 4 calls nothing, so
        /// the planes keep whatever AllocateMemory returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void DispatchFilter(int mode, int width, int height, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int widthMinusOne, int heightMinusOne)
        {
            switch (mode)
            {
                case 0:
                    DecodeSetup(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 1:
                    DecodeFirstPass(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 2:
                    SetupFrameDescriptor(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 3:
                    DecodeInParallel(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 4:
                    // Mode 4 is the only case here that takes no edge indexes.
                    SetupPlanePointers(width, height, rawPtr, redPtr, greenPtr, bluePtr);
                    break;
            }
        }

        /// <summary>
        /// Serves frames of up to 1,000,000 pixels and uses the same mode numbering as
        /// DispatchFilter but calls different routines. A mode outside 0 to 4 calls nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void ApplyFilterMode(int mode, int width, int height, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int widthMinusOne, int heightMinusOne)
        {
            switch (mode)
            {
                case 0:
                    DecodeFilteredRows(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 1:
                    ReconstructTilePass(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 2:
                    FilterBlocks(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 3:
                    ReconstructScanlineColumns(width, height, rawPtr, redPtr, greenPtr, bluePtr, widthMinusOne, heightMinusOne);
                    break;

                case 4:
                    CopyFrameToBuffers(width, height, rawPtr, redPtr, greenPtr, bluePtr);
                    break;
            }
        }

        /// <summary>
        /// Copies rows startRow up to, but not including, endRow from source into all three buffers
        /// byte for byte. All four buffers must be width bytes per row with no padding. If startRow
        /// is not below endRow, nothing is copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void CopyPixelRows(int startRow, int endRow, int width, byte* source, byte* first, byte* second, byte* third)
        {
            for (int row = startRow; row < endRow; row++)
            {
                int rowStart = row * width;

                for (int column = 0; column < width; column++)
                {
                    int index = rowStart + column;

                    first[index] = source[index];

                    second[index] = source[index];

                    third[index] = source[index];
                }
            }
        }

        /// <summary>
        /// Visits every pixel in rows startRow up to, but not including, endRow. It works out each
        /// row's offset and parity once, so ScaleRowSmooth gets them for every column without
        /// recomputing them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void ScanPixelRowsA(int startRow, int endRow, int width, int widthMinusOne, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int heightMinusOne, int pattern)
        {
            for (int row = startRow; row < endRow; row++)
            {
                int rowStart = row * width;
                // Testing the low bit gives row 4 as even and row 5 as odd. For non-negative rows
                // this matches row % 2 == 0.
                bool evenRow = (row & 1) == 0;

                for (int column = 0; column < width; column++)
                {
                    ScaleRowSmooth(rawPtr, redPtr, greenPtr, bluePtr, row, column, rowStart, evenRow, width, widthMinusOne, heightMinusOne, pattern);
                }
            }
        }

        /// <summary>
        /// Same row and column walk as ScanPixelRowsA, but each pixel goes to ScaleRowSharp.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void ScanPixelRowsB(int startRow, int endRow, int width, int widthMinusOne, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int heightMinusOne, int pattern)
        {
            for (int row = startRow; row < endRow; row++)
            {
                int rowStart = row * width;
                bool evenRow = (row & 1) == 0;

                for (int column = 0; column < width; column++)
                {
                    ScaleRowSharp(rawPtr, redPtr, greenPtr, bluePtr, row, column, rowStart, evenRow, width, widthMinusOne, heightMinusOne, pattern);
                }
            }
        }

        /// <summary>
        /// Same row and column walk as ScanPixelRowsA, but each pixel goes to ScaleRowEdge.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void ScanPixelRowsC(int startRow, int endRow, int width, int widthMinusOne, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int heightMinusOne, int pattern)
        {
            for (int row = startRow; row < endRow; row++)
            {
                int rowStart = row * width;
                bool evenRow = (row & 1) == 0;

                for (int column = 0; column < width; column++)
                {
                    ScaleRowEdge(rawPtr, redPtr, greenPtr, bluePtr, row, column, rowStart, evenRow, width, widthMinusOne, heightMinusOne, pattern);
                }
            }
        }

        /// <summary>
        /// Same row and column walk as ScanPixelRowsA, but each pixel goes to FilterPixels with the
        /// same offset, parity and edge arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveInlining)]
        private unsafe void ScanPixelRowsD(int startRow, int endRow, int width, int widthMinusOne, byte* rawPtr, byte* redPtr, byte* greenPtr, byte* bluePtr, int heightMinusOne, int pattern)
        {
            for (int row = startRow; row < endRow; row++)
            {
                int rowStart = row * width;
                bool evenRow = (row & 1) == 0;

                for (int column = 0; column < width; column++)
                {
                    FilterPixels(rawPtr, redPtr, greenPtr, bluePtr, row, column, rowStart, evenRow, width, widthMinusOne, heightMinusOne, pattern);
                }
            }
        }
    }
}

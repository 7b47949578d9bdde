/*
 * Turns a source frame into a float raw plane, demosaics it by two routes, blends the two RGB
 * results using per-pixel edge weights, and then publishes a 16-bit RGB bitmap plus a 24-bit image
 * built from the source bytes. ProcessFrame drives the whole path. Per-pixel work goes either to
 * worker objects passed to Parallel.For or to matching serial loops, and ShouldParallelize picks
 * which. Channel buffers live in frameData and are reused across frames, and packedBuffer is kept
 * between calls while its length still fits. The static helpers pack and unpack RGB triplets, pick
 * seeds, and map pixel parity to a channel or site index for four 2x2 patterns.
 */
using AForge.Imaging;
using Imaging3;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /// <summary>
        /// Mode 4 is handed to ProcessRegion. Every other mode sets currentBitmap, but bitmapCache
        /// and the seeded tile decode are reached only when the locked render fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private unsafe void ProcessFrame(IntPtr source, int width, int height, int mode)
        {
            if (mode == 4)
            {
                ProcessRegion(source, width, height, mode);
                return;
            }

            // The seed is consumed only by DecodeTileBlock at the end of the method.
            uint seed = GetSeed(mode);
            ChannelBuffers2 buffers = new ChannelBuffers2();
            byte* sourcePixels = (byte*)source.ToPointer();
            int pixelCount = width * height;
            bool parallel = ShouldParallelize(width, height);

            // The channel buffers are created once and reused for every later frame. AllocateChannelBuffers is then
            // given the pixel count before any buffer is read.
            object frame = frameData;
            if (frame == null)
            {
                frame = frameData = new ChannelBuffers();
            }
            ChannelBuffers channels = (ChannelBuffers)frame;
            AllocateChannelBuffers(channels, pixelCount);

            buffers.rawData = (float[])channels.BufferA;
            ushort[] output = (ushort[])Output;
            // Output is used only when it covers every pixel and RawWidth is positive. Otherwise
            // the 8-bit source bytes are read instead.
            bool hasOutput = output != null && output.Length >= pixelCount && State.RawWidth > 0;
            // RawWidth is clamped to 1..16 bits. For example, 12 gives a sourceMax of 4095, and 20
            // clamps to 16, which gives 65535.
            int bitDepth = MaxInt(1, MinInt(16, State.RawWidth));
            buffers.sourceMax = bitDepth >= 16 ? 65535 : (1 << bitDepth) - 1;

            // All four branches fill rawData. They differ only in the input they read (16-bit
            // Output or 8-bit bytes) and in whether the work runs in parallel.
            if (hasOutput && parallel)
            {
                ChannelBlock block = new ChannelBlock();
                block.floatBuffers = buffers;
                block.rawLocal = output;
                Parallel.For(0, pixelCount, new Action<int>(block.ConvertSample));
            }
            else if (hasOutput)
            {
                for (int index = 0; index < pixelCount; index++)
                {
                    buffers.rawData[index] = ToWorkingRange(output[index], buffers.sourceMax);
                }
            }
            else if (parallel)
            {
                ByteToFloatConverter converter = new ByteToFloatConverter();
                converter.floatBuffers = buffers;
                converter.rawLocal = sourcePixels;
                Parallel.For(0, pixelCount, new Action<int>(converter.ConvertSample));
            }
            else
            {
                for (int index = 0; index < pixelCount; index++)
                {
                    // Scaling by 257 maps 255 to 65535 and 128 to 32896, so 8-bit input spans the
                    // same full 16-bit range as 16-bit input.
                    buffers.rawData[index] = sourcePixels[index] * 257f;
                }
            }

            // Saturation is a percentage mapped to 0..1. For example, 150 clamps to 1 and -20
            // clamps to 0.
            float saturation = ClampFloat(State.Saturation / 100f, 0f, 1f);
            ushort[] decoded = null;
            // The decoded buffer is loaded only for flash mode 1 or an exposure more than 0.001
            // away from 1. Otherwise decoded stays null.
            bool needsDecode = State.FlashMode == 1 || AbsFloat(State.Exposure - 1f) >= 0.001f;
            if (needsDecode)
            {
                LoadImage(State, 16);
                decoded = (ushort[])DecodedBuffer;
            }

            Bitmap lockedBitmap;
            BitmapConverter.BitmapResult lockedResult;
            string lockedMessage;
            // On success this shortcut returns at once, so no demosaicing, no packing and no
            // bitmapCache update happen for the frame.
            if (BitmapConverter.TryRenderBitmapLocked(buffers.rawData, width, height, mode, saturation, decoded, out lockedBitmap, out lockedResult, out lockedMessage))
            {
                packedBuffer = null;
                currentBitmap = lockedBitmap;
                return;
            }

            // Buffers B, C and D hold the first-pass planes. The blend below later overwrites them
            // in place with the final colours.
            buffers.red = (float[])channels.BufferB;
            buffers.green = (float[])channels.BufferC;
            buffers.blue = (float[])channels.BufferD;
            float[] planeWeights;
            // When SplitRgbPlanes fails, the DCB tile demosaic fills the planes, and BufferJ,
            // after InterleavePlanes is given it with those planes, stands in as planeWeights.
            bool split = SplitRgbPlanes(buffers.rawData, width, height, mode, buffers.red, buffers.green, buffers.blue, out planeWeights);
            if (!split)
            {
                DemosaicDcbTiles(buffers.rawData, width, height, mode, 2, true, buffers.red, buffers.green, buffers.blue);
                planeWeights = (float[])channels.BufferJ;
                InterleavePlanes(buffers.red, buffers.green, buffers.blue, planeWeights, pixelCount, parallel);
            }

            buffers.luminance = (float[])channels.BufferE;
            if (parallel)
            {
                Parallel.For(0, pixelCount, new Action<int>(buffers.ComputeLuminance));
            }
            else
            {
                for (int index = 0; index < pixelCount; index++)
                {
                    // These weights sum to exactly 1.0, so a pixel with equal red, green and blue
                    // gets that same value as its luminance.
                    buffers.luminance[index] = 0.212671f * buffers.red[index] + 0.71516f * buffers.green[index] + 0.072169f * buffers.blue[index];
                }
            }

            // Because this copy is passed by ref, ComputeEdgeWeights may change it without
            // touching the saturation passed to the locked render.
            float blendStrength = State.Saturation / 100f;
            blendStrength = ClampFloat(blendStrength, 0f, 1f);
            buffers.blend = (float[])channels.BufferF;
            ComputeEdgeWeights(buffers.luminance, buffers.blend, width, height, ref blendStrength, false, channels.BufferM);

            buffers.redTarget = (float[])channels.BufferG;
            buffers.green2 = (float[])channels.BufferH;
            buffers.blue2 = (float[])channels.BufferI;
            // The alternate render is only considered when the first split succeeded and the
            // environment switch is set. The merge receives the negated flag.
            bool useGpu = split && IsEnvironmentSwitchSet(pnz(169570));
            float[] mergedWeights;
            bool merged = MergeRgbPlanes(buffers.rawData, width, height, mode, buffers.redTarget, buffers.green2, buffers.blue2, parallel, !useGpu, out mergedWeights);
            if (!merged)
            {
                // When the merge fails, RunDecodeImageLayers fills the second-pass planes, and
                // BufferK, after InterleavePlanes is given it with them, becomes mergedWeights.
                RunDecodeImageLayers(buffers.rawData, width, height, mode, buffers.redTarget, buffers.green2, buffers.blue2, channels.BufferL);
                mergedWeights = (float[])channels.BufferK;
                InterleavePlanes(buffers.redTarget, buffers.green2, buffers.blue2, mergedWeights, pixelCount, parallel);
            }

            ushort[] renderDecoded = null;
            // Under the same condition as before, LoadImage runs again and DecodedBuffer is read
            // afresh for the render.
            if (State.FlashMode == 1 || AbsFloat(State.Exposure - 1f) >= 0.001f)
            {
                LoadImage(State, 16);
                renderDecoded = (ushort[])DecodedBuffer;
            }

            Bitmap renderedBitmap = null;
            BitmapConverter.BitmapResult renderResult = null;
            string renderMessage = null;
            // The && short-circuit calls TryRenderBitmap only when the switch path and a
            // successful merge both apply. Otherwise rendered is false and the CPU blend runs.
            bool rendered = useGpu && merged && BitmapConverter.TryRenderBitmap(State, planeWeights, mergedWeights, buffers.blend, renderDecoded, out renderedBitmap, out renderResult, out renderMessage);

            if (rendered)
            {
                // The rendered bitmap replaces the packed data, so the next CPU-path frame
                // allocates packedBuffer again.
                packedBuffer = null;
            }
            else
            {
                if (merged)
                {
                    // This step applies only to merge results. The fallback merge already applied
                    // its weights through InterleavePlanes above.
                    DeinterleavePlanes(mergedWeights, buffers.redTarget, buffers.green2, buffers.blue2, pixelCount, parallel);
                }

                if (parallel)
                {
                    // Each pixel's blend weight picks between the first-pass planes and the
                    // second-pass planes, and the result is written back into red, green and blue.
                    Parallel.For(0, pixelCount, new Action<int>(buffers.BlendChannels));
                }
                else
                {
                    for (int index = 0; index < pixelCount; index++)
                    {
                        float weight = buffers.blend[index];
                        buffers.red[index] = Lerp(weight, buffers.red[index], buffers.redTarget[index]);
                        buffers.green[index] = Lerp(weight, buffers.green[index], buffers.green2[index]);
                        buffers.blue[index] = Lerp(weight, buffers.blue[index], buffers.blue2[index]);
                    }
                }

                // The buffer is reused when the frame size is unchanged. For example, a 4000x3000
                // frame needs 36,000,000 ushorts.
                int packedLength = pixelCount * 3;
                if (packedBuffer == null || ((Array)packedBuffer).Length != packedLength)
                {
                    packedBuffer = new ushort[packedLength];
                }

                if (parallel)
                {
                    FloatToRgb16Packer packer = new FloatToRgb16Packer();
                    packer.floatBuffers = buffers;
                    packer.rgb16Local = (ushort[])packedBuffer;
                    Parallel.For(0, pixelCount, new Action<int>(packer.PackRgb16));
                }
                else
                {
                    for (int index = 0; index < pixelCount; index++)
                    {
                        // Pixel 5 occupies packed slots 15, 16 and 17 as red, green and blue.
                        int offset = index * 3;
                        ((ushort[])packedBuffer)[offset] = ToUShortSample(buffers.red[index]);
                        ((ushort[])packedBuffer)[offset + 1] = ToUShortSample(buffers.green[index]);
                        ((ushort[])packedBuffer)[offset + 2] = ToUShortSample(buffers.blue[index]);
                    }
                }

                // ProcessPixels receives the packed samples before CreateBitmapFromRgb16 reads
                // them.
                ProcessPixels(State, (ushort[])packedBuffer);
            }

            // Three bytes per pixel are allocated, matching the 24bpp stride below. This runs
            // whether or not the alternate render succeeded.
            IntPtr target = AllocateMemory(pixelCount * 3);
            byte* targetPixels = (byte*)target.ToPointer();
            // The decode reads the original source bytes, not the float planes, and writes RGB
            // bytes into target using the seed from GetSeed.
            DecodeTileBlock(width, height, sourcePixels, null, null, null, null, targetPixels, seed);

            if (rendered)
            {
                currentBitmap = renderedBitmap;
            }
            else
            {
                currentBitmap = CreateBitmapFromRgb16(packedBuffer, width, height);
            }

            // A stride of width*3 means rows carry no padding, which matches the pixelCount*3
            // allocation.
            UnmanagedImage image = new UnmanagedImage(target, width, height, width * 3, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bitmapCache = ToManagedImage(image);
            // The image over the target is handed to DisposeImage before FreeMemory releases the memory it wraps.
            DisposeImage(image);
            FreeMemory(target);
        }

        /// <summary>
        /// Packs three planes of count samples into rgb as R,G,B triplets, so rgb must hold at
        /// least 3*count floats. The parallel path runs worker.Interleave once per index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InterleaveChannels(object red, object green, object blue, object rgb, int count, bool parallel)
        {
            InterleaveWorker worker = new InterleaveWorker();
            worker.rgb = (float[])rgb;
            worker.red = (float[])red;
            worker.green = (float[])green;
            worker.blue = (float[])blue;
            if (parallel)
            {
                Parallel.For(0, count, new Action<int>(worker.Interleave));
                return;
            }
            for (int index = 0; index < count; index++)
            {
                int offset = index * 3;
                worker.rgb[offset] = worker.red[index];
                worker.rgb[offset + 1] = worker.green[index];
                worker.rgb[offset + 2] = worker.blue[index];
            }
        }

        /// <summary>
        /// Inverse of InterleaveChannels. It splits each R,G,B triplet of rgb back into the three
        /// planes at the same index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeinterleaveChannels(object rgb, object red, object green, object blue, int count, bool parallel)
        {
            DeinterleaveWorker worker = new DeinterleaveWorker();
            worker.red = (float[])red;
            worker.rgb = (float[])rgb;
            worker.green = (float[])green;
            worker.blue = (float[])blue;
            if (parallel)
            {
                Parallel.For(0, count, new Action<int>(worker.Deinterleave));
                return;
            }
            for (int index = 0; index < count; index++)
            {
                int offset = index * 3;
                worker.red[index] = worker.rgb[offset];
                worker.green[index] = worker.rgb[offset + 1];
                worker.blue[index] = worker.rgb[offset + 2];
            }
        }

        /// <summary>
        /// Indices 0 to 3 each map to their own constant. Any other index, including a negative
        /// one, returns the same value as index 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint SelectSeed(int index)
        {
            switch (index)
            {
                case 0:
                    return 2492765332u;
                case 1:
                    return 370546198u;
                case 2:
                    return 1633771873u;
                case 3:
                    return 1229539657u;
                default:
                    return 2492765332u;
            }
        }

        /// <summary>
        /// Maps a pixel's column and row parity to channel 0, 1 or 2 for one of four 2x2 layouts.
        /// In every layout 0 and 2 sit on one diagonal and 1 fills the other, so channel 1 appears
        /// twice per cell.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ResolveMode(int column, int row, int pattern)
        {
            // The & 1 test also gives the right parity for negative coordinates in two's
            // complement, for example -1 & 1 = 1.
            int columnOdd = column & 1;
            int rowOdd = row & 1;
            switch (pattern)
            {
                // Pattern 0 traced: even column and even row give 0, even column and odd row give
                // 1, odd column and even row give 1, odd column and odd row give 2.
                case 0:
                    if (columnOdd == 0)
                    {
                        return rowOdd != 0 ? 1 : 0;
                    }
                    return rowOdd == 0 ? 1 : 2;
                case 1:
                    if (columnOdd == 0)
                    {
                        return rowOdd == 0 ? 2 : 1;
                    }
                    return rowOdd == 0 ? 1 : 0;
                case 2:
                    if (columnOdd == 0)
                    {
                        return rowOdd == 0 ? 1 : 0;
                    }
                    return rowOdd == 0 ? 2 : 1;
                case 3:
                    if (columnOdd == 0)
                    {
                        return rowOdd == 0 ? 1 : 2;
                    }
                    return rowOdd != 0 ? 1 : 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Returns a distinct site index 0..3 for each position in the 2x2 cell. It equals
        /// ResolveMode where that gives 0 or 2. Of the two channel-1 sites, the one in the even
        /// column gets 1 and the one in the odd column gets 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ResolveAlignment(int column, int row, int pattern)
        {
            int columnOdd = column & 1;
            int rowOdd = row & 1;
            switch (pattern)
            {
                case 0:
                    if (columnOdd == 0)
                    {
                        return rowOdd != 0 ? 1 : 0;
                    }
                    // For pattern 0, odd column and even row give 3, where ResolveMode gives 1.
                    return rowOdd == 0 ? 3 : 2;
                case 1:
                    if (columnOdd == 0)
                    {
                        return rowOdd == 0 ? 2 : 1;
                    }
                    return rowOdd == 0 ? 3 : 0;
                case 2:
                    if (columnOdd == 0)
                    {
                        return rowOdd == 0 ? 1 : 0;
                    }
                    return rowOdd == 0 ? 2 : 3;
                case 3:
                    if (columnOdd == 0)
                    {
                        return rowOdd == 0 ? 1 : 2;
                    }
                    return rowOdd == 0 ? 0 : 3;
                default:
                    // Unknown patterns return 1, the same as ResolveMode.
                    return 1;
            }
        }
    }
}

/*
 * Decides which bitmap the dock content shows, and when. It decodes the current raster into a
 * bitmap, reuses a cached scaled copy, and builds an FNV-1a style hash over the decode settings.
 * LoadBitmap2 and SetSourceData record the raster data and adjustment key of the last decode in
 * hintTarget and hintState. LoadBitmap2 compares against that pair to skip repeat work, and
 * ResetState clears it. ResolveImage does its work under PrimaryLock. BeginLoad and TryEndLoad
 * form a nesting counter in which only the outermost pair touches columnIndex and isCellSelected.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using App.Rendering;
using Common2;
using ImageFilters2;
using ImageProcessing;
using Imaging.Raster;
using Imaging3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint ComputeOptionsHash(FilterPanel.DecodeRequest request)
        {
            // Starts from the FNV-1a 32-bit offset basis. It mixes cacheStamp, the layout time and
            // every request field, so a change to any of them gives a different key. A result of 0
            // is returned as 1, so this never returns 0.
            uint hash = 2166136261;
            MixHashUInt(ref hash, cacheStamp);
            // Interlocked.Read gives an untorn 64-bit value even on 32-bit processes. The value is
            // then mixed as its low half followed by its high half.
            long ticks = Interlocked.Read(ref lastLayoutTicks);
            MixHashUInt(ref hash, (uint)ticks);
            MixHashUInt(ref hash, (uint)(ticks >> 32));
            MixHashUInt(ref hash, (uint)request.RawHeight);
            MixHashUInt(ref hash, (uint)request.TopMargin);
            MixHashUInt(ref hash, (uint)request.LeftMargin);
            MixHashUInt(ref hash, (uint)request.RawWidth);
            MixHashUInt(ref hash, (uint)request.ColorCount);
            MixHashUInt(ref hash, (uint)request.BlackLevel);
            MixHashUInt(ref hash, (uint)request.Pattern);
            MixHashUInt(ref hash, (uint)request.Profile);
            MixHashUInt(ref hash, (uint)request.Exif);
            // Saturation is folded in through its GetHashCode, not its raw bits.
            MixHashUInt(ref hash, (uint)request.Saturation.GetHashCode());
            MixHashChars(ref hash, request.RawImage);
            MixHashChars(ref hash, request.CurveTable);
            MixHashChars(ref hash, request.ColorMatrix);
            if (hash == 0)
                return 1;
            return hash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MixHashUInt(ref uint hash, uint value)
        {
            // In C#, & binds tighter than ^, and >> binds tighter than &. So each step XORs one
            // byte, lowest first, then multiplies by the FNV prime. For example, 0x0102 mixes the
            // bytes 0x02, 0x01, 0x00, 0x00.
            hash = hash ^ value & 255;
            hash = hash * 16777619;
            hash = hash ^ value >> 8 & 255;
            hash = hash * 16777619;
            hash = hash ^ value >> 16 & 255;
            hash = hash * 16777619;
            hash = hash ^ value >> 24;
            hash = hash * 16777619;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MixHashChars(ref uint hash, object values)
        {
            // The length is mixed before the elements, so two arrays that are adjacent but split
            // differently still hash apart. A null array and an empty array both mix only a length
            // of 0, so they hash the same.
            MixHashUInt(ref hash, (uint)(values == null ? 0 : ((Array)values).Length));
            if (values == null)
                return;
            for (int i = 0; i < ((Array)values).Length; i++)
                MixHashUInt(ref hash, ((char[])values)[i]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsCacheValidFor(FilterPanel.DecodeRequest request)
        {
            // The cache counts as valid only when a source is active, a key has been stored and
            // the request's descriptor matches that key.
            return ActiveSource != null && cacheKey.HasValue && DescriptorsMatch(cacheKey.Value, DescribeRequest(request));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap ResolveImage()
        {
            object gate = PrimaryLock;
            bool lockTaken = false;
            try
            {
                // The ref lockTaken form lets the finally block release the lock only if it was
                // actually acquired.
                Monitor.Enter(gate, ref lockTaken);
                bool scalingRequested = Source2 != null && IsScalingRequested(Source2);
                // When an overlay is ready, the unscaled source is returned before any scaling or
                // animation handling.
                if (Overlay != null && Source != null && IsOverlayReady(Source))
                    return (Bitmap)SourceImage;

                bool active = SourceImage != null && fixedSize && IsActive2();
                if (active && scalingRequested && ShouldAnimate())
                {
                    // While animating, cached resources are released and the debug message is
                    // logged only on the first frame, which is tracked by isAnimating.
                    ReleaseResources();
                    if (!isAnimating)
                    {
                        isAnimating = true;
                        LogDebug(GetText(180614));
                    }
                    return (Bitmap)SourceImage;
                }

                isAnimating = false;
                // Scaling is skipped when there is no source, when applyOnResize is set or when no
                // scaling was asked for. Pending data is cleared first.
                if (SourceImage == null || applyOnResize || !scalingRequested)
                {
                    ClearPendingData();
                    return (Bitmap)SourceImage;
                }

                string key = (string)BuildScaleKey(SourceImage, Source2);
                // The scaled copy is reused only if it was made from this same SourceImage object
                // and its scale key still matches.
                if (ScaledImage != null && ScaledSource == SourceImage && ScaleKeysMatch(ScaledKey, key))
                    return (Bitmap)ScaledImage;

                ReleaseResources();
                ScaledImage = CreateScaledImage(SourceImage, Source2);
                ScaledSource = SourceImage;
                ScaledKey = key;
                // If CreateScaledImage returns null, the unscaled source is shown instead.
                return (Bitmap)(ScaledImage ?? SourceImage);
            }
            finally
            {
                if (lockTaken) ExitLock(gate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bitmap LoadBitmap2()
        {
            // Every path returns ImageSnapshot. Decoding only changes which bitmap backs it.
            if (!IsSelected())
                return ImageSnapshot;

            ImageAdjustments adjustments = CreatePageSource();
            string key = BuildKeyFor(adjustments);
            gq.BitmapSource source = (gq.BitmapSource)FindBitmapSource(this);
            RasterBuffer raster = null;
            bool hasRaster = source != null && source.TryGetRaster(out raster);

            // This skips decoding when the raster data and adjustment key equal those recorded by
            // the last decode or by SetSourceData.
            if (SourceImage != null && hasRaster && hintTarget == GetRasterData(raster) && TextEquals(hintState, key, StringComparison.Ordinal))
                return ImageSnapshot;
            if (Options.Profile == Rendering4.RenderMode.Original || Options.Profile == Rendering4.RenderMode.Embedded)
                return ImageSnapshot;
            if (!CanRenderSource() || !hasRaster)
                return ImageSnapshot;

            Bitmap bitmap = null;
            App.Rendering.ImageDescriptor descriptor = null;
            FilterPanel.DecodeRequest request = ImageCodec.ExtractSettings(this, true);
            BitmapConverter.BitmapResult result;
            string error;
            bool decoded;
            // Choosing a decoder: any adjustments take the adjusted RGB path, and Passthrough mode
            // converts raw data directly. All other cases use the adjusted dispatch, which is the
            // only one that fills the descriptor.
            if (HasAdjustments(adjustments))
                decoded = BitmapConverter.RunAdjustedRgbBufferProcess(request, GetRasterData(raster), adjustments, out bitmap, out result, out error);
            else if (request.Exif == ei.DemosaicMode.Passthrough)
                decoded = BitmapConverter.RunRawToBitmapDispatch(request, GetRasterData(raster), out bitmap, out result, out error);
            else
                decoded = BitmapConverter.RunAdjustedBitmapDispatch(request, GetRasterData(raster), out bitmap, out descriptor, out result, out error);

            // On failure the current image and hints stay unchanged, so the next call retries the
            // decode.
            if (!decoded || bitmap == null)
            {
                LogDebug(Concat(GetText(180782), error ?? string.Empty));
                return ImageSnapshot;
            }

            // The old bitmap is kept until the new one is installed, then disposed, unless it is
            // the same object.
            Bitmap previous = (Bitmap)SourceImage;
            ActiveImage(bitmap);
            DisabledImage(bitmap);
            Image = bitmap;
            CurrentMetadata = descriptor;
            // Recording the hint only after success is what lets the early check above skip the
            // next identical request.
            hintTarget = GetRasterData(raster);
            hintState = key;
            if (previous != null && previous != bitmap)
                DisposeImage(previous);
            return ImageSnapshot;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ResetState()
        {
            // With the hints cleared, the next LoadBitmap2 cannot take the skip path and decodes
            // again.
            hintTarget = null;
            hintState = string.Empty;
            CurrentMetadata = null;
            ClearCachedBitmap();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetSourceData(ushort[] data)
        {
            // This marks the given data as already decoded under the current adjustments.
            // LoadBitmap2 then skips it as long as SourceImage is set.
            hintTarget = data;
            hintState = BuildKeyFor(CreatePageSource());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ushort[] GetScratchBuffer(int length)
        {
            // Non-positive lengths return null. The buffer only grows, so asking for 100 and then
            // 50 returns the same array of length 100, with its old contents.
            if (length <= 0)
                return null;
            if (gdiCache == null || ((Array)gdiCache).Length < length)
                gdiCache = new ushort[length];
            return (ushort[])gdiCache;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanRenderImage()
        {
            // Each condition must hold: debug layout on, loaded, a single layer, a non-empty
            // cachedBrush and positive width and height.
            if (!DebugLayout)
                return false;
            if (!isLoaded)
                return false;
            if (HasMultipleLayers())
                return false;
            if (cachedBrush == null || ((Array)cachedBrush).Length == 0)
                return false;
            if (Metrics.Width <= 0)
                return false;
            return Metrics.Height > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsRefreshNeeded()
        {
            // While updates are suspended, this reports no refresh needed. It also returns false
            // whenever TryLoadFile takes the request.
            if (IsUpdateSuspended())
                return false;
            if (TryLoadFile((string)GetText(180868)))
                return false;

            if (CanRenderSource())
            {
                gq.BitmapSource source = (gq.BitmapSource)FindBitmapSource(this);
                RasterBuffer raster;
                string reason;
                // A changed raster forces a refresh even when no SourceImage exists yet.
                if (source != null && source.TryGetRaster(out raster) && HasRasterChanged((ushort[])GetRasterData(raster), out reason))
                    return true;
                if (SourceImage == null)
                    return false;
                return NeedsRedraw();
            }

            if (HasImage())
                return NeedsRedraw();
            if (HasMultipleLayers())
                return TryLoad();
            if (!CanRenderImage())
                return false;
            return NeedsRepaint();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RequestClose(bool force = false)
        {
            bool handled = false;
            // When updates are suspended, closing is deferred. ORing in force keeps an earlier
            // forced request from being lost to a later unforced one.
            if (IsUpdateSuspended())
            {
                isDisposing = true;
                closeRequested |= force;
                return;
            }
            if (TryLoadFile((string)Concat(GetText(180918), force.ToString())))
                return;

            if (verboseLogging && IsEngaged())
                WriteLog(ConcatText(GetText(180984), force.ToString(), GetText(181062), GetStackInfo()));

            // If a refresh is still pending, the close is counted as handled and the document
            // stays open. Otherwise it is closed.
            if (HasImage() || HasMultipleLayers() || CanRenderImage())
            {
                if (IsRefreshNeeded())
                    handled = true;
                else
                    CloseDocument(this);
            }
            else if (Overlay != null || Buffer != null)
            {
                RefreshOverlay(false);
                handled = true;
            }
            else
            {
                CloseDocument(this);
            }

            // keyRepeatCount counts requests that were absorbed instead of closing the document.
            if (handled)
                keyRepeatCount++;
            if (force && IsFloatingWindow(this))
                DetachWindow(this);

            if (verboseLogging && IsEngaged())
                WriteLog(ConcatAll(new string[] { (string)GetText(181080), handled.ToString(), (string)GetText(181154), force.ToString(), (string)GetText(181062), GetStackInfo() }));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void BeginLoad()
        {
            keyRepeatLimit++;
            // Only the outermost BeginLoad advances columnIndex. For example, two Begin calls and
            // two TryEndLoad calls advance it by 2 in total.
            if (keyRepeatLimit != 1)
                return;
            columnIndex++;
            isCellSelected = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryEndLoad()
        {
            // An unbalanced end call returns false and leaves the counter at zero instead of going
            // negative.
            if (keyRepeatLimit <= 0)
                return false;
            keyRepeatLimit--;
            // The counter returns true only when the outermost load ends.
            if (keyRepeatLimit > 0)
                return false;
            columnIndex++;
            isCellSelected = false;
            return true;
        }
    }
}

/*
 * Renders the current page of a left (main) image and a right (overlay) image into bitmaps, and
 * tracks which bitmaps are live so that a replaced one is disposed only when no displayed field
 * still points to it. RenderFrame and RenderOverlay each try several routes in turn: rendering
 * from a frame source into the visible region, exporting freshly read raw bytes, decoding a whole
 * frame, and finally processing raw bytes into a working bitmap sized by EnsureMainBitmap or
 * EnsureOverlayBitmap. Results are published through SwapBuffers or ResetBuffers, which update
 * sourceImage, loadedImage, cachedThumbnail and frameBitmapA/B. ReleaseBitmap checks every one of
 * those fields before disposing anything. InitializeView prepares cursors, paint styles,
 * scrolling, labels and layout.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ImageViewer2
{
    public partial class ImageViewerForm : Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderFrame()
        {
            // With no decoder, no bytes are read; only the guides check, rendering from
            // lastInputMark, and frame decoding are tried.
            if (this.lastInput == null)
            {
                // With both images loaded and guides on, the left side is not redrawn; only the
                // page label is refreshed.
                if (this.BothImagesLoaded && this.ShowGuides)
                {
                    this.ShowPageLabel();
                    return;
                }
                if (this.IsLeftRegionVisible() && this.TryRenderSource((Reading.IFrameSource)this.lastInputMark, this.currentColumn, (ScrollablePanels.FlickerFreePanel)this.LeftPlaceholder, (Panel)this.LeftImage, this.sourceWidth, this.sourceHeight, this.zoomFactor, (string)ResolveResourceId(124106)))
                {
                    this.ShowPageLabel();
                    return;
                }
                if (this.TryDecodeMain())
                {
                    this.ShowPageLabel();
                }
                // Reached only when every route failed, so the page label is left unchanged.
                return;
            }

            // The buffer is reallocated only when expectedLength changes, so repeated reads of,
            // say, 4096 bytes reuse one array.
            int length = (int)this.expectedLength;
            if (this.cursorLayer == null || ((Array)this.cursorLayer).Length != length)
            {
                this.cursorLayer = new byte[length];
            }
            // A failed read ends the render but still refreshes the label; the out value is
            // discarded.
            if (!((Decoding2.ImageDecoder)this.lastInput).TryRead(this.currentColumn, (byte[])this.cursorLayer, out _))
            {
                this.ShowPageLabel();
                return;
            }
            // The guides check comes after the read here, so cursorLayer holds the new bytes even
            // when nothing is drawn.
            if (this.BothImagesLoaded && this.ShowGuides)
            {
                this.ShowPageLabel();
                return;
            }
            if (this.IsLeftRegionVisible() && this.TryExportImage((byte[])this.cursorLayer, this.leftDocument, (ScrollablePanels.FlickerFreePanel)this.LeftPlaceholder, (Panel)this.LeftImage, this.sourceWidth, this.sourceHeight, this.zoomFactor, (string)ResolveResourceId(124106)))
            {
                this.ShowPageLabel();
                return;
            }
            // The frame-source decode is still tried even though bytes were already read for this
            // column.
            if (this.TryDecodeMain())
            {
                this.ShowPageLabel();
                return;
            }

            // The working bitmap must match leftDocument before ProcessImageBytes writes into it.
            this.EnsureMainBitmap();
            if (this.isBusy) { this.frameCount++; }
            // A negative result abandons the frame before publishing, so the previously shown
            // bitmaps stay in place and the label is not refreshed.
            if (this.ProcessImageBytes(ReadSnapshot(this.sourceHandle), this.cursorLayer, this.leftDocument, this.leftLayer) < 0) return;
            this.SwapBuffers();
            this.ShowPageLabel();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderOverlay()
        {
            // Mirrors RenderFrame for the right side, keyed by currentRow, but with no guides
            // short-circuit.
            if (this.baseLayer == null)
            {
                if (this.IsRightRegionVisible() && this.TryRenderSource((Reading.IFrameSource)this.activeSource, this.currentRow, (ScrollablePanels.FlickerFreePanel)this.RightPlaceholder, (Panel)this.RightImage, this.RightMarginX, this.RightMarginY, this.RightZoom, (string)ResolveResourceId(124118)))
                {
                    this.ShowRowLabel();
                    return;
                }
                if (this.TryDecodeOverlay())
                {
                    this.ShowRowLabel();
                }
                return;
            }

            // elapsedTicks supplies the byte count for hintLayer, which is reused while that size
            // stays the same.
            int length = (int)this.elapsedTicks;
            if (this.hintLayer == null || ((Array)this.hintLayer).Length != length)
            {
                this.hintLayer = new byte[length];
            }
            if (!((Decoding2.ImageDecoder)this.baseLayer).TryRead(this.currentRow, (byte[])this.hintLayer, out _))
            {
                this.ShowRowLabel();
                return;
            }
            if (this.IsRightRegionVisible() && this.TryExportImage((byte[])this.hintLayer, this.overlayDimensions, (ScrollablePanels.FlickerFreePanel)this.RightPlaceholder, (Panel)this.RightImage, this.RightMarginX, this.RightMarginY, this.RightZoom, (string)ResolveResourceId(124118)))
            {
                this.ShowRowLabel();
                return;
            }
            if (this.TryDecodeOverlay())
            {
                this.ShowRowLabel();
                return;
            }

            this.EnsureOverlayBitmap();
            if (this.isBusy) { this.frameCount++; }
            // The overlay shares sourceHandle's snapshot with the main render but writes into its
            // own buffer and bitmap.
            if (this.ProcessImageBytes(ReadSnapshot(this.sourceHandle), this.hintLayer, this.overlayDimensions, this.overlayWorkingBitmap) < 0) return;
            // ResetBuffers publishes overlayWorkingBitmap the way SwapBuffers publishes leftLayer.
            this.ResetBuffers();
            this.ShowRowLabel();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnsureMainBitmap()
        {
            // The bitmap is reused only when width, height and 32bppRgb format all match; an
            // 800x600 bitmap stays for an 800x600 document but is replaced for 1024x768.
            if (this.leftLayer != null && GetImageWidth(this.leftLayer) == this.leftDocument.Width && GetImageHeight(this.leftLayer) == this.leftDocument.Height && GetImagePixelFormat(this.leftLayer) == PixelFormat.Format32bppRgb) return;

            object previous = this.leftLayer;
            if (previous != null) { DisposeImage(previous); }
            this.leftLayer = new Bitmap(this.leftDocument.Width, this.leftDocument.Height, PixelFormat.Format32bppRgb);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnsureOverlayBitmap()
        {
            // Same reuse test as EnsureMainBitmap, against overlayDimensions and
            // overlayWorkingBitmap.
            if (this.overlayWorkingBitmap != null && GetImageWidth(this.overlayWorkingBitmap) == this.overlayDimensions.Width && GetImageHeight(this.overlayWorkingBitmap) == this.overlayDimensions.Height && GetImagePixelFormat(this.overlayWorkingBitmap) == PixelFormat.Format32bppRgb) return;

            object previous = this.overlayWorkingBitmap;
            if (previous != null) { DisposeImage(previous); }
            this.overlayWorkingBitmap = new Bitmap(this.overlayDimensions.Width, this.overlayDimensions.Height, PixelFormat.Format32bppRgb);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryDecodeMain()
        {
            // Without a frame source there is nothing to decode, and the caller moves on.
            if (this.lastInputMark == null) return false;

            // A null frame counts as failure even if TryGetFrame returned true; a null error is
            // logged as an empty string.
            if (!((Reading.IFrameSource)this.lastInputMark).TryGetFrame(this.currentColumn, out Bitmap frame, out string error) || frame == null)
            {
                WriteLogEntry(ConcatTwo(ResolveResourceId(124132), error ?? string.Empty));
                return false;
            }

            // The decoded frame replaces leftLayer, and the old one is released only after
            // SwapBuffers, so ReleaseBitmap compares it against the newly published fields.
            Bitmap previous = (Bitmap)this.leftLayer;
            this.leftLayer = frame;
            if (this.isBusy) { this.frameCount++; }
            this.SwapBuffers();
            this.ReleaseBitmap(previous);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryDecodeOverlay()
        {
            if (this.activeSource == null) return false;

            // Same failure handling as TryDecodeMain, using currentRow and a different log prefix.
            if (!((Reading.IFrameSource)this.activeSource).TryGetFrame(this.currentRow, out Bitmap frame, out string error) || frame == null)
            {
                WriteLogEntry(ConcatTwo(ResolveResourceId(124228), error ?? string.Empty));
                return false;
            }

            // Release happens after ResetBuffers for the same reason as in TryDecodeMain.
            Bitmap previous = (Bitmap)this.overlayWorkingBitmap;
            this.overlayWorkingBitmap = frame;
            if (this.isBusy) { this.frameCount++; }
            this.ResetBuffers();
            this.ReleaseBitmap(previous);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseBitmap(Bitmap bitmap)
        {
            // A bitmap is disposed only when none of the seven tracked fields still points to it;
            // any match means it is still in use.
            if (bitmap == null) return;
            if (bitmap == this.leftLayer || bitmap == this.overlayWorkingBitmap) return;
            if (bitmap == this.sourceImage || bitmap == this.loadedImage || bitmap == this.cachedThumbnail) return;
            if (bitmap == this.frameBitmapA || bitmap == this.frameBitmapB) return;
            DisposeImageSafely(bitmap);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SwapBuffers()
        {
            Bitmap previous = (Bitmap)this.frameBitmapA;
            // frameBitmapA holds GetWrappedValue's result for leftLayer; if that result is null,
            // leftLayer itself is published on the next line.
            this.frameBitmapA = GetWrappedValue(this.leftLayer, this.ResolveTarget(false));
            Bitmap current = (Bitmap)(this.frameBitmapA ?? this.leftLayer);
            // With guides on, the left result goes to cachedThumbnail and sourceImage mirrors the
            // overlay's loadedImage; otherwise sourceImage shows the left result.
            if (this.ShowGuides)
            {
                this.cachedThumbnail = current;
                this.sourceImage = this.loadedImage;
            }
            else
            {
                this.sourceImage = current;
            }

            // The old frameBitmapA is disposed unless it is still published as sourceImage or
            // cachedThumbnail.
            if (previous == null || previous == this.sourceImage || previous == this.cachedThumbnail) return;
            DisposeImageSafely(previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetBuffers()
        {
            Bitmap previous = (Bitmap)this.frameBitmapB;
            this.frameBitmapB = GetWrappedValue(this.overlayWorkingBitmap, this.ResolveTarget(true));
            // loadedImage falls back to overlayWorkingBitmap when GetWrappedValue gives null.
            this.loadedImage = this.frameBitmapB ?? this.overlayWorkingBitmap;
            // With guides on, sourceImage follows the overlay so both views show the same bitmap.
            if (this.ShowGuides)
            {
                this.sourceImage = this.loadedImage;
            }

            // The old frameBitmapB survives only while sourceImage or loadedImage still points to
            // it.
            if (previous == null || previous == this.sourceImage || previous == this.loadedImage) return;
            DisposeImageSafely(previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeView()
        {
            Assembly assembly = GetObjectType(this).Assembly;
            // Two cursors are loaded from the assembly's embedded resources; only historyCursor is
            // applied to the placeholders here.
            this.historyCursor = LoadCursor((Stream)OpenResourceStream(assembly, ResolveResourceId(8098)));
            this.clipboardData = LoadCursor((Stream)OpenResourceStream(assembly, ResolveResourceId(8170)));
            SetControlCursor(this.LeftPlaceholder, this.historyCursor);
            SetControlCursor(this.RightPlaceholder, this.historyCursor);

            SetKeyPreview(this, true);
            // A message filter is registered only when hostContext exists.
            if (this.hostContext != null) { RegisterMessageFilter(this.hostContext); }
            this.AddChangedHandler(new EventHandler(this.OnZoomChanged));
            // These styles turn on user painting with double buffering, so the form paints
            // everything itself in WM_PAINT.
            SetControlStyle(this, ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);

            SetAutoScroll(GetHostPanel(this.ActiveHost), true);
            SetAutoScroll(GetFirstPanel(this.FallbackControl), true);
            SetAutoScroll(GetSecondPanel(this.FallbackControl), true);

            // Both placeholders get vertical and horizontal scrollbars that are enabled and
            // visible.
            SetAutoScroll(this.LeftPlaceholder, true);
            SetScrollEnabled(GetVerticalScroll(this.LeftPlaceholder), true);
            SetScrollVisible(GetVerticalScroll(this.LeftPlaceholder), true);
            SetScrollEnabled(GetHorizontalScroll(this.LeftPlaceholder), true);
            SetScrollVisible(GetHorizontalScroll(this.LeftPlaceholder), true);

            SetAutoScroll(this.RightPlaceholder, true);
            SetScrollEnabled(GetVerticalScroll(this.RightPlaceholder), true);
            SetScrollVisible(GetVerticalScroll(this.RightPlaceholder), true);
            SetScrollEnabled(GetHorizontalScroll(this.RightPlaceholder), true);
            SetScrollVisible(GetHorizontalScroll(this.RightPlaceholder), true);

            // Label texts are filled from the current paths and image sizes before layout runs.
            SetItemText(this.footerControl, ToStringSafe(this.firstPath));
            SetItemText(this.borderControl, ToStringSafe(this.bannerText));
            SetItemText(this.bannerControl, FormatValue(this.sourceImage, this.sourceWidth, this.sourceHeight));
            SetItemText(this.accentControl, FormatValue(this.loadedImage, this.RightMarginX, this.RightMarginY));

            // Layout, sizing, colours and texts are applied in this order, and mouse handlers are
            // wired last, once the controls are arranged.
            this.BuildLayout();
            this.UpdateContentSizes();
            this.ApplyColors();
            this.SetItemTexts();
            this.RefreshLayout();
            this.WireMouseEvents();
        }
    }
}

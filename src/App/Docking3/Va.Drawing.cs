/*
 * Applies imaging filters to the document's bitmap, chooses which bitmap stands for the document,
 * and changes the zoom while keeping the view centred. Filtering and new-document creation both
 * start by choosing among a processed copy, a loaded bitmap, the bitmap source held in Tag, and
 * SourceImage. ApplyFilter2 then either opens the result as a new document or swaps it into
 * SourceImage, optionally keeping the old image in ownedBitmap. The layout helpers share the
 * isCellPressed flag: SuspendLayout sets it, ResumeLayout clears it, and a set flag makes the next
 * FlushPendingLayout skip its work once. Both zoom methods set Scale, clear the flag, apply scroll
 * state, flush and raise ImageChanged, in that order.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AForge.Imaging.Filters;
using WeifenLuo.WinFormsUI.Docking;

using Common;
using App.Docking4;
using gq;


namespace App.Docking3 {
    /// <summary>
    /// Documento immagine - Metodi di gestione filtri, sorgenti bitmap e ingrandimento
    /// </summary>
    public partial class ImageDockContent: DockContent, IDockContentListImageProvider {

        #region Drawing

        /// <summary>
        /// Applica il filtro all'immagine corrente
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyFilter2(IFilter filter) {

            // ArgumentException thrown anywhere in the block, including by the filter or by bitmap
            // allocation, ends in the limits-reached message instead of propagating.
            try {
                Bitmap bitmapToDisplay = LoadCurrentBitmap();
                if (bitmapToDisplay == null) return;

                // The filter result is a new bitmap; from here on, this method decides who owns
                // it.
                Bitmap filtered = (Bitmap)filter.Apply(bitmapToDisplay);
                // While its own image can be shown, a selected document hands over either that
                // image or a fresh processed copy; the copy is no longer needed now.
                if (IsSelected() && IsRenderable(SourceImage) && (object)bitmapToDisplay != SourceImage)
                    bitmapToDisplay.Dispose();

                // In these cases the current document is left untouched and the filtered bitmap is
                // handed to a new document.
                if (GetCreateNewDocumentOnChange(dockHost) || applyOnResize || IsEngaged()) {

                    NewDocumentFromBitmap(dockHost, filtered);
                    return;
                }

                // With remembering on, the previous image becomes ownedBitmap, so only one earlier
                // image is kept; an older ownedBitmap is disposed first.
                if (GetRememberOnChange(dockHost)) {

                    if (ownedBitmap != null)
                        ((IDisposable)ownedBitmap).Dispose();
                    // SourceImage is not disposed on this branch because ownedBitmap now holds it.
                    ownedBitmap = SourceImage;

                } else {

                    // Without remembering, the old image is released and disposed before
                    // SourceImage is replaced, so nothing else may still hold it.
                    ReleaseResources();
                    ((IDisposable)SourceImage).Dispose();
                }

                // Only after the old image has been handled is the filtered bitmap installed and
                // the change announced.
                SourceImage = filtered;
                RaiseImageChanged();
            }catch(ArgumentException) {

                // The final argument is passed as true; its meaning depends on MessageDialogs.
                MessageDialogs.ShowMessage(ChildResources.exceptionLimitsReached, ChildResources.exceptionDisplayError, MessageBoxButtons.OK, MessageBoxIcon.Hand, true);

            }
        }

        /// <summary>
        /// Crea un nuovo documento dalla bitmap sorgente
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateFilterTarget() {

            // Without a host there is nowhere to open a new document.
            if (dockHost == null)
                return;

            Bitmap source = ResolveSourceBitmap();
            if (source == null)
                return;

            // When the new document is not created, no one has taken the bitmap, so it is disposed
            // here.
            if (!NewClonedDocument2(dockHost, source, GetTabText()))
                source.Dispose();
        }

        /// <summary>
        /// Ritorna il titolo del documento
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTabText() {

            // A blank Label falls back to the form Text; otherwise the title is derived from Label
            // through GetFileNameWithoutExtension.
            string text = IsBlank(Label) ? Text : (string)GetFileNameWithoutExtension(Label);
            if (IsBlank(text))
                text = "";

            return text;
        }

        /// <summary>
        /// Ritorna una copia della bitmap sorgente
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap ResolveSourceBitmap() {

            // Candidates are tried in order: processed copy, loaded bitmap (only when selected),
            // Tag source (only when engaged), and finally SourceImage. The first renderable one
            // wins.
            Bitmap clone = CloneImageProcessed(true);
            if (IsRenderable(clone))
                return clone;

            // The loaded bitmap is cloned so that the caller can dispose the result without
            // touching the loaded one.
            if (IsSelected()) {

                Bitmap loaded = LoadBitmap2();
                if (IsRenderable(loaded))
                    return (Bitmap)CloneImage(loaded);
            }

            // The Tag result is returned as given, not cloned.
            if (IsEngaged()) {

                BitmapSource source = (BitmapSource)Tag;
                Bitmap fromSource = (Bitmap)(source != null ? GetImageSource(source) : null);
                if (IsRenderable(fromSource))
                    return fromSource;
            }

            // SourceImage is cloned as well, so the new document never shares the live image.
            if (IsRenderable(SourceImage))
                return (Bitmap)CloneImage(SourceImage);

            return null;
        }

        /// <summary>
        /// Ritorna l'immagine da mostrare
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap LoadCurrentBitmap() {

            // Unlike ResolveSourceBitmap, this returns the loaded bitmap and SourceImage
            // themselves rather than clones. This is why ApplyFilter2 compares against SourceImage
            // before disposing.
            if (IsSelected()) {

                Bitmap clone = CloneImageProcessed(true);
                if (IsRenderable(clone))
                    return clone;

                Bitmap loaded = LoadBitmap2();
                if (IsRenderable(loaded))
                    return loaded;
            }

            // When engaged, a missing Tag source gives null and SourceImage is not tried.
            if (IsEngaged()) {

                BitmapSource source = (BitmapSource)Tag;
                Bitmap fromSource = (Bitmap)(source != null ? GetImageSource(source) : null);
                return IsRenderable(fromSource) ? fromSource : null;
            }

            return IsRenderable(SourceImage) ? (Bitmap)SourceImage : null;
        }

        /// <summary>
        /// Controlla se una Bitmap è inizializzata e ha le dimensioni corrette
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsRenderable(Object map) {

            if (map == null)
                return false;

            // Width and Height on a disposed GDI+ Bitmap throw ArgumentException, so a disposed
            // bitmap reads as not renderable.
            try {
                if ((((Bitmap)map).Width > 0) && ((Bitmap)map).Height > 0)
                    return true;
                else
                    return false;            
            }
            catch (ArgumentException) {

                // A zero width or height also yields false through the branch above.
                return false;
            }
        
        }
        #endregion

        #region Layout

        /// <summary>
        /// Aggiorna la superficie di disegno e notifica il cambio immagine
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateLayout() {

            // Repainting is requested only when no Overlay is present and updates are not
            // suspended.
            if (Overlay == null && !IsUpdateSuspended())
                Invalidate();

            // The flag is cleared first so that FlushPendingLayout below is not skipped.
            ResumeLayout();
            ApplyScrollState(ScaleSize(Scale), ComputeOrigin());

            if (!IsUpdateSuspended())
                FlushPendingLayout();

            // Listeners receive null event arguments.
            if (ImageChanged != null)
                ImageChanged(this, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FlushPendingLayout() {

            if (IsUpdateSuspended())
                return;

            // A set flag consumes exactly one flush: it is cleared and nothing else happens.
            if (isCellPressed) {
                isCellPressed = false;
                return;
            }

            // There is nothing to lay out when there is no Buffer, no Overlay and no image
            // content.
            if (Buffer == null && Overlay == null && (!HasImage() || !HasImageContent()))
                return;

            UpdateClientBounds();
            IsReady2();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private new void SuspendLayout() {

            // This hides the Control method and only sets the flag; base layout suspension is not
            // involved.
            isCellPressed = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private new void ResumeLayout() {

            isCellPressed = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessLayoutQueue() {

            if (IsUpdateSuspended())
                return;

            if (Buffer == null)
                return;

            UpdateClientBounds();

            // IsReady2 runs only when neither the scale nor the origin is outdated.
            if (!NeedsLayoutUpdate())
                IsReady2();

            // Setting the flag here makes the next FlushPendingLayout skip, since bounds were just
            // updated.
            SuspendLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool NeedsLayoutUpdate() {

            // This is true if either the scale or the origin is outdated; the scale is checked
            // first.
            if (IsScaleOutdated())
                return true;

            return IsOriginOutdated();
        }
        #endregion

        #region Zoom_methods

        /// <summary>
        /// Porta l'ingrandimento alla dimensione reale mantenendo il centro della vista
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ArrangeDockedContents() {

            MainForm mainForm = (MainForm)dockHost2;
            // With the preview locked and this document active, every other image document gets
            // StartPendingUpdate.
            if (mainForm.IsPreviewLocked && GetActiveDocument(mainForm.dockPanel) == (object)this) {

                foreach (DockContent content in ((DockPanel)mainForm.dockPanel).Documents) {

                    ImageDockContent other = content as ImageDockContent;
                    if (other == null || other == this)
                        continue;

                    StartPendingUpdate(other);
                }
            }

            Rectangle bounds = GetScaledBounds();
            int width = Math.Max(1, bounds.Width);
            int height = Math.Max(1, bounds.Height);
            Size baseSize = GetBaseSize();
            // The fit ratios are the scales at which the base image fills the view; the width and
            // height were clamped to at least 1 above.
            float fitX = (float)width / (float)baseSize.Width;
            float fitY = (float)height / (float)baseSize.Height;

            float newZoomScale = 1f;
            ZoomIndex = 8;

            float factorX;
            float factorY;
            if (newZoomScale > Scale) {

                // When zooming in past the fit scale from below it, the factor is measured from
                // fit. Example: view 400, base 800, so fitX = 0.5; Scale 0.25 gives factorX = 1 /
                // 0.5 = 2 rather than 4.
                factorX = newZoomScale > fitX && fitX > Scale ? newZoomScale / fitX : newZoomScale / Scale;
                factorY = newZoomScale > fitY && fitY > Scale ? newZoomScale / fitY : newZoomScale / Scale;

            } else {

                // When zooming out or staying level, the factor is simply the ratio of the new
                // scale to the old one.
                factorX = newZoomScale / Scale;
                factorY = newZoomScale / Scale;
            }

            float[] levels = (float[])ZoomLevels;
            if (newZoomScale > levels[levels.Length - 1])
                return;

            Point origin = ComputeOrigin();
            int halfWidth = width / 2;
            int halfHeight = height / 2;
            Size scaledSize = ScaleSize(newZoomScale);
            Rectangle visible = GetBoundsForSize(scaledSize);

            // Keep the view centre fixed: take the centre in old coordinates, scale it, and
            // subtract half the view. Continuing the example with origin.X = 0: (0 + 200) * 2 −
            // 200 + 0.5 gives 200.
            int x = (int)((origin.X + halfWidth) * factorX - halfWidth + 0.5);
            int y = (int)((origin.Y + halfHeight) * factorY - halfHeight + 0.5);
            int maxX = scaledSize.Width - visible.Width;
            int maxY = scaledSize.Height - visible.Height;
            // This clamps to [0, maxX]. If the scaled image is narrower than the visible area,
            // maxX is negative and the position becomes 0. With 800 scaled and 400 visible, 200
            // stays.
            x = Math.Min(Math.Max(0, x), Math.Max(0, maxX));
            y = Math.Min(Math.Max(0, y), Math.Max(0, maxY));

            // Scale must change before ApplyScrollState and FlushPendingLayout so that they see
            // the new zoom.
            Scale = newZoomScale;

            if (Overlay == null)
                Invalidate();

            // This clears a pending skip so that the following flush actually runs.
            ResumeLayout();
            ApplyScrollState(scaledSize, new Point(x, y));
            FlushPendingLayout();

            if (ImageChanged != null)
                ImageChanged(this, null);
        }

        /// <summary>
        /// Aumenta l'ingrandimento di un livello mantenendo il centro della vista
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ArrangeAllContents() {

            LogState("", false);

            MainForm mainForm = (MainForm)dockHost2;
            // Under the same preview lock, the other image documents get StopPendingUpdate
            // instead.
            if (mainForm.IsPreviewLocked && GetActiveDocument(mainForm.dockPanel) == (object)this) {

                foreach (DockContent content in ((DockPanel)mainForm.dockPanel).Documents) {

                    ImageDockContent other = content as ImageDockContent;
                    if (other == null || other == this)
                        continue;

                    StopPendingUpdate(other);
                }
            }

            Rectangle bounds = GetScaledBounds();
            int width = Math.Max(1, bounds.Width);
            int height = Math.Max(1, bounds.Height);
            Size baseSize = GetBaseSize();
            float fitX = (float)width / (float)baseSize.Width;
            float fitY = (float)height / (float)baseSize.Height;

            float[] levels = (float[])ZoomLevels;
            // The index advances by one but stops at the last level. With 12 levels and ZoomIndex
            // 11, it stays 11 and the scale is unchanged.
            ZoomIndex = ZoomIndex + 1 > levels.Length - 1 ? levels.Length - 1 : ZoomIndex + 1;
            float newZoomScale = levels[ZoomIndex];

            // This uses the same fit-based factor rule as the zoom to actual size, with the
            // stepped level as the target.
            float factorX = newZoomScale > fitX && fitX > Scale ? newZoomScale / fitX : newZoomScale / Scale;
            float factorY = newZoomScale > fitY && fitY > Scale ? newZoomScale / fitY : newZoomScale / Scale;

            if (newZoomScale > levels[levels.Length - 1])
                return;

            // The centring and clamping steps match those of the actual-size zoom.
            Point origin = ComputeOrigin();
            int halfWidth = width / 2;
            int halfHeight = height / 2;
            Size scaledSize = ScaleSize(newZoomScale);
            Rectangle visible = GetBoundsForSize(scaledSize);

            int x = (int)((origin.X + halfWidth) * factorX - halfWidth + 0.5);
            int y = (int)((origin.Y + halfHeight) * factorY - halfHeight + 0.5);
            int maxX = scaledSize.Width - visible.Width;
            int maxY = scaledSize.Height - visible.Height;
            x = Math.Min(Math.Max(0, x), Math.Max(0, maxX));
            y = Math.Min(Math.Max(0, y), Math.Max(0, maxY));

            Scale = newZoomScale;

            if (Overlay == null)
                Invalidate();

            ResumeLayout();
            ApplyScrollState(scaledSize, new Point(x, y));
            FlushPendingLayout();

            // The state is logged both before and after the zoom, around the scroll change.
            LogState("", false);

            if (ImageChanged != null)
                ImageChanged(this, null);
        }
        #endregion
    }
}

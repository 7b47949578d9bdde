/*
 * Loads image buffers into the shared dock panel, binds them to document tabs, and saves a
 * screenshot of the docked area. ProcessImage refreshes an existing ImageDockContent from the
 * settings already stored in its Metrics. ProcessImageAt goes through ProcessImageCore, which
 * fills the Device settings on GetDockTheme(), may show the settings dialog, and then creates or
 * updates the tab. Both branch on Mode: 0 reads a cached raw buffer that must match the computed
 * size exactly, 1 reads the whole cached file as a frame sequence, and 2 decodes the first frame
 * of the listed files through a resolved decoder. Every path calls LoadImageData before copying
 * the panel image, caption and data onto the content, and the cacheInvalid field carries between
 * calls whether a session-less ProcessImageCore must reopen the dialog. Negative results mean
 * failure, while 0 also covers an unsupported mode, a cancelled dialog and an exception caught in
 * ProcessImageCore.
 */
using App.Docking3;
using App.Docking5;
using Common;
using Resolution;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {

        /// <summary>
        /// 打开虚拟路径渲染文件
        /// </summary>
        /// <param name="imageInfo">图像信息</param>
        /// <param name="itemText">显示名称</param>
        /// <param name="attachments">附件列表</param>
        /// <param name="visibleDockContent">是否需要显示</param>
        /// <returns>0，已处理，-1，失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ProcessImage(ref ImageDockContent imageInfo, string itemText, string[] attachments, bool visibleDockContent = true)
        {
            // GetBufferSize derives the expected byte count from the stored Metrics; a zero or
            // negative size aborts before any allocation, read or dialog.
            int size = GetBufferSize(imageInfo.Metrics);
            if (size <= 0)
                return -1;

            byte[] data = new byte[size];

            // Mode 0 treats the cached bytes as one raw image whose length must equal size
            // exactly.
            if (imageInfo.Metrics.Mode == 0)
            {
                byte[] cached;
                string cacheError;
                // On a failed read the error text from TryReadCached is shown and nothing on the
                // content is changed.
                if (!AnimatedImagePanel.TryReadCached(imageInfo.Metrics.FilePath, imageInfo.Metrics.CacheKey, out cached, out cacheError))
                {
                    ShowError(cacheError);
                    return -1;
                }

                long cachedLength = cached.Length;
                // A short cache is rejected before copying, so CopyBytes never reads past the end
                // of cached.
                if (cached.Length < data.Length)
                {
                    MessageDialogs.ShowMessage(FormatSizeMismatch(imageInfo.Metrics, data.Length, cachedLength), Translate(LookupString(233258)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                    return -1;
                }

                CopyBytes(cached, 0, data, 0, data.Length);
                // A longer cache passes the first check but is rejected here, after the copy; for
                // example, size 1000 with a 1200-byte cache copies 1000 bytes into data, then
                // returns -1 without touching the content.
                if (size != cachedLength)
                {
                    MessageDialogs.ShowMessage(FormatSizeMismatch(imageInfo.Metrics, data.Length, cachedLength), Translate(LookupString(233258)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                    return -1;
                }

                // The preview is refreshed only when a brush exists and ShouldRefreshPreview
                // returns true; the 200 ms wait follows that refresh and comes before the panel is
                // reloaded.
                if (imageInfo.PreviewBrush != null && ShouldRefreshPreview(imageInfo.PreviewBrush))
                {
                    RefreshPreview(imageInfo);
                    WaitMilliseconds(200);
                }

                // LoadImageData fills the shared panel from data, and the panel image and device
                // path are read back right after, so these calls must stay in this order.
                if (LoadImageData(GetDockTheme(), data, imageInfo.Metrics) < 0)
                    return -1;

                SetContentImage(imageInfo, GetPanelImage(GetDockTheme()));
                SetContentCaption(imageInfo, GetFileName(GetDockTheme().Device.FilePath));
                SetContentLoaded(imageInfo, true);
                // In mode 0 the content keeps the raw buffer as its data, whereas modes 1 and 2
                // set the data to null and store frames instead.
                SetContentData(imageInfo, data);
                // With visibleDockContent false the content is updated but not activated or shown,
                // and the call still reports 0.
                if (!visibleDockContent)
                    return 0;

                ActivateContent(imageInfo);
                // ShowContentDocked runs only for content not already shown; an already shown tab
                // is just activated and focused.
                if (!IsContentShown(imageInfo))
                    ShowContentDocked(imageInfo);
                FocusContent(imageInfo);
                return 0;
            }

            if (imageInfo.Metrics.Mode == 1)
            {
                Decoding2.ImageDecoder decoder;
                string resolveError;
                // The resolved decoder only confirms that the source can be opened; it is disposed
                // at once, and the frames are read from the cache file instead.
                if (!SourceResolver.TryResolveSource(imageInfo.Metrics, out decoder, out resolveError))
                {
                    TryQueueName(resolveError);
                    return -1;
                }

                DisposeObject(decoder);
                PrepareFile(imageInfo.Metrics.FilePath);
                string readError;
                // TryReadCached replaces data through its out parameter, so the preallocated
                // buffer serves only to pass the expected length.
                if (!AnimatedImagePanel.TryReadCached(imageInfo.Metrics.FilePath, imageInfo.Metrics.CacheKey, out data, out readError))
                {
                    TryQueueName(readError);
                    return -1;
                }

                // Any running preview is stopped and given 200 ms before the frame timer is
                // cleared and the new data is loaded.
                if (imageInfo.PreviewBrush != null)
                {
                    StopPreview(imageInfo);
                    WaitMilliseconds(200);
                }

                if (imageInfo != null)
                {
                    // ResetContent and the timer stop clear the playback state of the previous
                    // frames; nulling the timer field lets later code see that no timer is
                    // running.
                    ResetContent(imageInfo);
                    if (imageInfo.FrameTimer != null)
                    {
                        StopTimer(imageInfo.FrameTimer);
                        imageInfo.FrameTimer = null;
                    }
                }

                if (LoadImageData(GetDockTheme(), data, imageInfo.Metrics) < 0)
                    return -1;

                SetContentImage(imageInfo, GetPanelImage(GetDockTheme()));
                SetContentText(imageInfo, itemText);
                SetContentCaption(imageInfo, GetFileName(GetDockTheme().Device.FilePath));
                // The raw data slot is emptied, and the whole file buffer becomes the single frame
                // entry, added with a count of 1.
                SetContentData(imageInfo, null);
                ClearContentFrames(imageInfo);
                AddContentFrame(imageInfo, data, 1);
                // When visible, the content is activated, registered and laid out before
                // RequestClose(true) and ShowCurrentImage; when hidden, only the busy flag is
                // cleared.
                if (visibleDockContent)
                {
                    ActivateContent(imageInfo);
                    RegisterContent(imageInfo);
                    UpdateContentLayout(imageInfo);
                    imageInfo.RequestClose(true);
                    ShowCurrentImage(imageInfo);
                }

                // SetBusy(false) runs on success whether or not the tab was shown; the failure
                // returns above exit without reaching it.
                SetBusy(false);
                return 0;
            }

            // Any mode other than 0, 1 or 2 is treated as nothing to do and reported as handled.
            if (imageInfo.Metrics.Mode != 2)
                return 0;

            // Playback cleanup runs before the file list is checked, so even a rejected call
            // leaves the content's timer stopped.
            ProcessItem(imageInfo);
            ResetContent(imageInfo);
            if (imageInfo.FrameTimer != null)
            {
                StopTimer(imageInfo.FrameTimer);
                imageInfo.FrameTimer = null;
            }

            // Mode 2 needs at least one file name to resolve a decoder; null and empty lists are
            // both rejected with a message.
            if (imageInfo.Metrics.FileNames == null || imageInfo.Metrics.FileNames.Length == 0)
            {
                MessageDialogs.ShowMessage(LookupString(233300), LookupString(233378), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return -1;
            }

            Decoding2.ImageDecoder imageDecoder;
            string decodeError;
            if (!SourceResolver.TryResolveSource(imageInfo.Metrics, out imageDecoder, out decodeError))
            {
                TryQueueName(decodeError);
                return -1;
            }

            byte[] decoded;
            try
            {
                // The buffer is sized by the decoder, and TryRead fills it with the frame at index
                // 0 only.
                decoded = new byte[GetDecodedSize(imageDecoder)];
                if (!imageDecoder.TryRead(0, decoded, out decodeError))
                {
                    TryQueueName(decodeError);
                    return -1;
                }
            }
            finally
            {
                // The finally disposes the decoder on every exit from the read, including the
                // early failure return and any exception thrown by TryRead.
                if (imageDecoder != null)
                    DisposeObject(imageDecoder);
            }

            if (LoadImageData(GetDockTheme(), decoded, imageInfo.Metrics) < 0)
                return -1;

            SetContentImage(imageInfo, GetPanelImage(GetDockTheme()));
            SetContentText(imageInfo, itemText);
            // Mode 2 captions come from GetSettingsTitle on the metrics rather than from a file
            // name.
            SetContentCaption(imageInfo, GetSettingsTitle(imageInfo.Metrics));
            SetContentMultiFrame(imageInfo, true);
            SetContentData(imageInfo, null);
            ClearContentFrames(imageInfo);
            AddContentFrame(imageInfo, decoded, 1);
            if (visibleDockContent)
            {
                ActivateContent(imageInfo);
                imageInfo.RequestClose(true);
                ShowCurrentImage(imageInfo);
            }

            SetBusy(false);
            return 0;
        }

        /// <summary>
        /// 打开虚拟路径渲染文件
        /// </summary>
        /// <param name="imageInfo">图像信息</param>
        /// <param name="itemText">显示名称</param>
        /// <param name="attachments">附件列表</param>
        /// <param name="index">激活页面</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ProcessImageAt(ref ImageDockContent imageInfo, string itemText, string[] attachments, int index)
        {
            // A null session makes ProcessImageCore use the cacheInvalid field to decide whether
            // the settings dialog is shown.
            return ProcessImageCore(ref imageInfo, itemText, attachments, index, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ProcessImageCore(ref ImageDockContent imageInfo, string itemText, string[] attachments, int index, ImageSession session)
        {
            // BeginWork is paired with EndWork in the outer finally, so every return below ends
            // the work scope, including the cancel, the retries and caught exceptions; a retry
            // nests a second pair inside the first.
            BeginWork();
            try
            {
                string cacheKey;
                // An existing tab keeps its thumbnail source as the cache key. A new or blank one
                // gets a fresh GUID, formatted with a looked-up format string; a format the runtime
                // refuses (the hidden-string stand-in's placeholder) leaves the GUID's default form.
                if (imageInfo == null || IsBlank(imageInfo.ThumbnailSource))
                {
                    Guid id = NewGuid();
                    try { cacheKey = id.ToString((string)LookupString(150940)); }
                    catch (FormatException) { cacheKey = id.ToString(); }
                }
                else
                {
                    cacheKey = (string)imageInfo.ThumbnailSource;
                }

                // The Device key, path and file list are set after RestoreItemState, so these
                // three hold this call's values going into the dialog.
                RestoreItemState(session);
                GetDockTheme().Device.CacheKey = cacheKey;
                GetDockTheme().Device.FilePath = itemText;
                GetDockTheme().Device.FileNames = SortedOrEmpty(attachments, false);

                // With a session, a clean one (IsDirty false) triggers the reload; without one,
                // cacheInvalid decides, so once a successful load sets it to false, a later
                // session-less call skips the dialog.
                bool needsReload = session == null ? cacheInvalid : !session.IsDirty;
                if (needsReload)
                {
                    try
                    {
                        ResetPanel(GetDockTheme());
                        // A null attachments array is passed with a count of 1 alongside the null
                        // array itself.
                        SetPanelAttachments(GetDockTheme(), attachments == null ? 1 : attachments.Length, attachments);
                        // Any result other than OK marks the operation cancelled and returns 0
                        // without loading, so a cancellation is not reported as a failure.
                        if (ShowDialogCore(GetDockTheme()) != DialogResult.OK)
                        {
                            isCancelled = true;
                            return 0;
                        }

                        ApplyPanelSettings(GetDockTheme());
                        // After the dialog, mode 2 takes its file list from attachments again and,
                        // when that list is non-empty, uses its first name as FilePath.
                        if (GetDockTheme().Device.Mode == 2)
                        {
                            GetDockTheme().Device.FileNames = SortedOrEmpty(attachments, false);
                            if (GetDockTheme().Device.FileNames != null && GetDockTheme().Device.FileNames.Length != 0)
                                GetDockTheme().Device.FilePath = GetDockTheme().Device.FileNames[0];
                        }

                        SetItemSource(session, itemText);
                    }
                    catch (Exception ex)
                    {
                        // An exception in the dialog step is shown, and loading then continues
                        // with whatever settings the Device holds.
                        ShowError(GetErrorMessage(ex));
                    }
                }

                PreparePanel(GetDockTheme());
                // The size is computed from the Device as the dialog step left it, so the buffer
                // length follows the settings chosen there.
                int size = GetBufferSize(GetDockTheme().Device);
                if (size <= 0)
                    return -1;

                byte[] data = new byte[size];
                try
                {
                    if (GetDockTheme().Device.Mode == 0)
                    {
                        byte[] cached;
                        string cacheError;
                        // Unlike ProcessImage, the path comes from the panel, and a failed read
                        // returns -5 instead of -1.
                        if (!AnimatedImagePanel.TryReadCached(GetPanelPath(GetDockTheme()), cacheKey, out cached, out cacheError))
                        {
                            ShowError(cacheError);
                            return -5;
                        }

                        long cachedLength = cached.Length;
                        // On a short or overlong cache, ShouldRetry decides whether to reset the
                        // session, mark the cache invalid and run this method again; a
                        // session-less retry therefore always goes back through the dialog.
                        if (cached.Length < data.Length)
                        {
                            MessageDialogs.ShowMessage(FormatSizeMismatch(GetDockTheme().Device, data.Length, cachedLength), Translate(LookupString(233258)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                            data = null;
                            if (!ShouldRetry(session, itemText))
                                return -1;

                            ResetSession(session);
                            cacheInvalid = true;
                            // The nested call can replace imageInfo through ref, so the caller's
                            // variable reflects the retry even though this call returns -1
                            // whatever the nested one returned.
                            ProcessImageCore(ref imageInfo, itemText, attachments, index, session);
                            return -1;
                        }

                        CopyBytes(cached, 0, data, 0, data.Length);
                        if (size != cachedLength)
                        {
                            MessageDialogs.ShowMessage(FormatSizeMismatch(GetDockTheme().Device, data.Length, cachedLength), Translate(LookupString(233258)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                            data = null;
                            if (!ShouldRetry(session, itemText))
                                return -1;

                            ResetSession(session);
                            cacheInvalid = true;
                            ProcessImageCore(ref imageInfo, itemText, attachments, index, session);
                            return -1;
                        }

                        // A null imageInfo means a new tab: it is built from the panel image,
                        // registered, and given cacheKey as ThumbnailSource, so a later call for
                        // the same tab reuses that key.
                        if (imageInfo == null)
                        {
                            if (LoadImageData(GetDockTheme(), data, GetDockTheme().Device) < 0)
                                return -1;

                            imageInfo = new ImageDockContent((Bitmap)GetPanelImage(GetDockTheme()), this, this);
                            RegisterContent(imageInfo);
                            SetContentCaption(imageInfo, GetFileName(GetDockTheme().Device.FilePath));
                            imageInfo.ThumbnailSource = cacheKey;
                            SetContentText(imageInfo, itemText);
                            SetContentLoaded(imageInfo, true);
                            // CopySettings stores the Device settings in the content's Metrics,
                            // which is what ProcessImage reads to reload this tab without the
                            // dialog.
                            GetDockTheme().CopySettings(GetDockTheme().Device, ref imageInfo.Metrics);
                            SetContentData(imageInfo, data);
                        }
                        else
                        {
                            if (LoadImageData(GetDockTheme(), data, GetDockTheme().Device) < 0)
                                return -1;

                            GetDockTheme().CopySettings(GetDockTheme().Device, ref imageInfo.Metrics);
                            SetContentImage(imageInfo, GetPanelImage(GetDockTheme()));
                            SetContentText(imageInfo, itemText);
                            SetContentCaption(imageInfo, GetFileName(GetDockTheme().Device.FilePath));
                            SetContentLoaded(imageInfo, true);
                            SetContentData(imageInfo, data);
                        }

                        data = null;
                        ShowCurrentImage(imageInfo);
                        // A successful load clears cacheInvalid and the closing flag, so the next
                        // session-less call skips the dialog.
                        cacheInvalid = false;
                        imageInfo.IsClosing = false;
                        return 0;
                    }

                    if (GetDockTheme().Device.Mode == 1)
                    {
                        Decoding2.ImageDecoder decoder;
                        string resolveError;
                        // As in ProcessImage, the decoder only proves that the source resolves and
                        // is disposed straight away.
                        if (!SourceResolver.TryResolveSource(GetDockTheme().Device, out decoder, out resolveError))
                        {
                            TryQueueName(resolveError);
                            return -1;
                        }

                        DisposeObject(decoder);
                        PrepareFile(GetPanelPath(GetDockTheme()));
                        string readError;
                        // The read replaces data, so the buffer allocated from size is dropped and
                        // data now holds the whole file.
                        if (!AnimatedImagePanel.TryReadCached(GetPanelPath(GetDockTheme()), GetDockTheme().Device.CacheKey, out data, out readError))
                        {
                            TryQueueName(readError);
                            return -1;
                        }

                        ProcessItem(imageInfo);
                        if (imageInfo != null)
                        {
                            ResetContent(imageInfo);
                            if (imageInfo.FrameTimer != null)
                            {
                                StopTimer(imageInfo.FrameTimer);
                                imageInfo.FrameTimer = null;
                            }
                        }

                        // A new content object is built when none exists or NeedsNewContent
                        // returns true; unlike mode 0, this branch does not call RegisterContent.
                        if (imageInfo == null || NeedsNewContent(imageInfo))
                        {
                            if (LoadImageData(GetDockTheme(), data, GetDockTheme().Device) < 0)
                                return -1;

                            imageInfo = new ImageDockContent((Bitmap)GetPanelImage(GetDockTheme()), this, this);
                            SetContentMultiFrame(imageInfo, true);
                            SetContentData(imageInfo, null);
                            imageInfo.ThumbnailSource = cacheKey;
                            SetContentText(imageInfo, itemText);
                            SetContentCaption(imageInfo, GetFileName(GetDockTheme().Device.FilePath));
                            GetDockTheme().CopySettings(GetDockTheme().Device, ref imageInfo.Metrics);
                        }
                        else
                        {
                            GetDockTheme().CopySettings(GetDockTheme().Device, ref imageInfo.Metrics);
                            if (LoadImageData(GetDockTheme(), data, GetDockTheme().Device) < 0)
                                return -1;

                            SetContentImage(imageInfo, GetPanelImage(GetDockTheme()));
                            SetContentText(imageInfo, itemText);
                            SetContentCaption(imageInfo, GetFileName(GetDockTheme().Device.FilePath));
                            SetContentData(imageInfo, null);
                        }

                        ShowCurrentImage(imageInfo);
                        SetText(cachedSlot129, "");
                        SetBusy(false);
                        ClearContentFrames(imageInfo);
                        // The whole read buffer is added as one frame entry; for example, with a
                        // size of 1000 and a 3500-byte file, FrameLimit below becomes 3, and the
                        // trailing 500 bytes form no whole frame.
                        AddContentFrame(imageInfo, data, 1);
                        // The file's whole frames are the positions the document's frame keys step through.
                        imageInfo.FrameLimit = data.Length / size;
                        data = null;
                        ActivateContent(imageInfo);
                        imageInfo.RequestClose(true);
                        cacheInvalid = false;
                        return 0;
                    }

                    if (GetDockTheme().Device.Mode == 2)
                    {
                        ProcessItem(imageInfo);
                        if (imageInfo != null)
                        {
                            ResetContent(imageInfo);
                            if (imageInfo.FrameTimer != null)
                            {
                                StopTimer(imageInfo.FrameTimer);
                                imageInfo.FrameTimer = null;
                            }
                        }

                        // When mode 2 has no file names, the frame cleanup above still runs but
                        // nothing is loaded, and the method falls through to return 0.
                        if (GetDockTheme().Device.FileNames != null && GetDockTheme().Device.FileNames.Length != 0)
                        {
                            Decoding2.ImageDecoder decoder;
                            string decodeError;
                            if (!SourceResolver.TryResolveSource(GetDockTheme().Device, out decoder, out decodeError))
                            {
                                TryQueueName(decodeError);
                                return -1;
                            }

                            try
                            {
                                // Only frame 0 is decoded; the finally below disposes the decoder
                                // on every exit, including the early returns inside this block.
                                byte[] decoded = new byte[GetDecodedSize(decoder)];
                                if (!decoder.TryRead(0, decoded, out decodeError))
                                {
                                    TryQueueName(decodeError);
                                    return -1;
                                }

                                if (imageInfo == null || NeedsNewContent(imageInfo))
                                {
                                    if (LoadImageData(GetDockTheme(), decoded, GetDockTheme().Device) < 0)
                                        return -1;

                                    imageInfo = new ImageDockContent((Bitmap)GetPanelImage(GetDockTheme()), this, this);
                                    SetContentMultiFrame(imageInfo, true);
                                    SetContentData(imageInfo, null);
                                    imageInfo.ThumbnailSource = cacheKey;
                                    SetContentText(imageInfo, itemText);
                                    SetContentCaption(imageInfo, GetSettingsTitle(GetDockTheme().Device));
                                    GetDockTheme().CopySettings(GetDockTheme().Device, ref imageInfo.Metrics);
                                }
                                else
                                {
                                    GetDockTheme().CopySettings(GetDockTheme().Device, ref imageInfo.Metrics);
                                    if (LoadImageData(GetDockTheme(), decoded, GetDockTheme().Device) < 0)
                                        return -1;

                                    SetContentImage(imageInfo, GetPanelImage(GetDockTheme()));
                                    SetContentText(imageInfo, itemText);
                                    SetContentCaption(imageInfo, GetSettingsTitle(GetDockTheme().Device));
                                    SetContentData(imageInfo, null);
                                }

                                ShowCurrentImage(imageInfo);
                                SetText(cachedSlot129, "");
                                SetBusy(false);
                                ClearContentFrames(imageInfo);
                                AddContentFrame(imageInfo, decoded, 1);
                                ActivateContent(imageInfo);
                                imageInfo.RequestClose(true);
                                cacheInvalid = false;
                                return 0;
                            }
                            finally
                            {
                                if (decoder != null)
                                    DisposeObject(decoder);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the loading paths is queued through TryQueueName, and the
                    // method still returns 0.
                    data = null;
                    TryQueueName((string)GetErrorMessage(ex));
                }
                finally
                {
                    // ReleaseBuffers runs after every load attempt, successful or not, and before
                    // EndWork.
                    data = null;
                    ReleaseBuffers();
                }

                // Reached after a caught exception, when mode 2 has no files, or when the mode is
                // none of 0, 1 and 2.
                return 0;
            }
            finally
            {
                EndWork();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CaptureToFile()
        {
            // The capture proceeds only when EnsureDockState accepts the document dock state for
            // this form.
            if (!EnsureDockState(this, fu.DockState2.Document))
                return;

            var rect = ComputeDockBounds();
            // A non-positive width or height ends the capture, since a Bitmap cannot be created
            // with such dimensions.
            if (rect.Width <= 0)
                return;

            if (rect.Height <= 0)
                return;

            // The 24-bit RGB bitmap has no alpha channel; the screen region at rect.Location is
            // copied to its top-left corner.
            using (var image1 = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb))
            {
                // The Graphics is disposed before the save dialog opens, so the screen copy is
                // finished before the dialog appears on screen.
                using (var g = (Graphics)CreateGraphicsFromImage(image1))
                {
                    CopyScreenRegion(g, rect.Location, Point.Empty, rect.Size);
                }

                using (var sf = new SaveFileDialog())
                {
                    SetDialogCaption(sf, Translate(LookupString(1506)));
                    SetDialogFilter(sf, Translate(LookupString(2186)));
                    SetDialogExtension(sf, LookupString(209030));
                    SetDialogOption(sf, true);
                    // Nothing is written unless the dialog returns OK; the bitmap is then saved to
                    // the chosen path in the format returned by GetSaveFormat.
                    if (ShowDialogFor(sf, this) == DialogResult.OK)
                    {
                        var path = GetDialogFileName(sf).ToString();
                        SaveImage(image1, path, GetSaveFormat());
                    }
                }
            }
        }
    }
}

/*
 * Opens multi-frame image stacks as dockable documents on the main form. A stack is either several
 * files sorted by name (TryCreateEntry, TryLoadEntry) or one file whose size holds a whole number
 * of frames (TryGetPageCount, TryAddEntry, TryOpenPath). Each route renders frame 0 through
 * TryRenderPage into a bitmap that becomes the document's image. It then asks ResultResolver for a
 * sampler and attaches an AnimationPlayer built from it, disposing the document if that step
 * fails. TryOpenDocument also waits for the loaded document's text to settle, checks the
 * document's state and logs each decision through LogWarning.
 */
namespace App.Docking4
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using App.Docking3;
    using App.Exporting;
    using App.Reporting2;
    using App.Packaging;
    using Common;
    using Common2;
    using Hosting;
    using ImageDecoders;
    using ImageFilters2;
    using global::Imaging.Raster;
    using Imaging10;
    using global::Imaging3;
    using Loading;
    using Rendering2;
    using Rendering5;
    using gq;
    using hu;

    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Returns false with error set on each failed step; true means the stack was loaded,
        /// shown, accepted and benchmarked. The colorCache field is cast to a string array and used
        /// as the file list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryOpenDocument(FilterPanel.DecodeRequest request, MatchMode mode, out string error)
        {
            ImageDockContent content;
            error = null;
            if (!this.TryLoadEntry(request, mode, (string[])this.colorCache, out content, out error))
            {
                return false;
            }

            // If the content reports no frame source, the method fails here with a message.
            AnimationPlayer player = (AnimationPlayer)GetContentFrameSource(content);
            if (player == null)
            {
                error = (string)xwr(220414);
                return false;
            }

            // Pumps messages for up to 600 ms so the document's text can change before it is read
            // below.
            this.UpdatePageProgress(content, 600);
            string targetLog = (string)GetContentText(content);

            // Strict checking applies only while content is focused and ColorCount is 0 to 3; for
            // example, ColorCount 4 or -1 skips it.
            bool strictCheck = this.isContentFocused && request.ColorCount >= 0 && request.ColorCount < 4;

            // The document counts as having details only when it is the dock panel's active
            // document, no status item is visible, and its label is non-empty.
            bool hasDetails;
            if (GetPanelActiveDocument(this.dockPanel) != (object)content)
            {
                hasDetails = false;
            }
            else if (this.StatusItem != null && GetControlVisible(this.StatusItem))
            {
                hasDetails = false;
            }
            else
            {
                hasDetails = !IsNullOrEmptyString(GetContentLabel(content));
            }

            // Without details the stack is rejected. With details but no strict check it is
            // accepted. Under the strict check the text must contain all four ordinal substrings.
            bool accepted;
            if (!hasDetails)
            {
                accepted = false;
            }
            else if (!strictCheck)
            {
                accepted = true;
            }
            else
            {
                accepted = targetLog.IndexOf((string)xwr(219746), StringComparison.Ordinal) >= 0
                    && targetLog.IndexOf((string)xwr(220510), StringComparison.Ordinal) >= 0
                    && targetLog.IndexOf((string)xwr(219810), StringComparison.Ordinal) >= 0
                    && targetLog.IndexOf((string)xwr(219772), StringComparison.Ordinal) >= 0;
            }

            // Logs every input of the decision (text, active state, status visibility, label) and
            // the result before acting on it, so a rejected open can be traced.
            this.LogWarning(string.Concat(new string[]
            {
                (string)xwr(220542),
                targetLog,
                (string)xwr(220608),
                (GetPanelActiveDocument(this.dockPanel) == (object)content).ToString(),
                (string)xwr(198618),
                (this.StatusItem != null && GetControlVisible(this.StatusItem)).ToString(),
                (string)xwr(198660),
                (string)(GetContentLabel(content) ?? string.Empty),
                (string)xwr(220078),
                accepted.ToString()
            }));

            if (!accepted)
            {
                // The rejection message carries both the document text and its label, with an
                // empty label when none is set.
                error = string.Concat((string)xwr(220644), targetLog, (string)xwr(198660), (string)(GetContentLabel(content) ?? string.Empty));
                return false;
            }

            // When this environment variable reads as a true setting, the whole raster conversion
            // check is skipped.
            if (!IsTrueSetting(ReadEnvironmentVariable(xwr(157544))))
            {
                // The bitmap source must expose a raw raster; its measurements and storage format
                // are copied into a settings copy taken from the document.
                BitmapSource source = (BitmapSource)GetBitmapSource(content);
                RasterBuffer raster;
                if (source == null || !source.TryGetRaster(out raster))
                {
                    error = (string)xwr(220804);
                    return false;
                }

                FilterPanel.DecodeRequest settings = ImageCodec.ExtractSettings(content, true);
                settings.RawHeight = GetRasterWidth(raster);
                settings.TopMargin = GetRasterHeight(raster);
                settings.RawWidth = GetRasterBitDepth(raster);
                settings.ColorCount = GetRasterStorageFormat(raster);

                Bitmap bitmap;
                BitmapConverter.BitmapResult result;
                string convertError;
                // Conversion runs only to prove it succeeds. The produced bitmap is disposed at
                // once and not kept.
                if (!BitmapConverter.RunAdjustedRgbBufferProcess(settings, GetRasterSamples(raster), content.Source2, out bitmap, out result, out convertError))
                {
                    error = (string)xwr(220922) + convertError;
                    return false;
                }

                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
                this.LogWarning((string)xwr(220976));
            }

            // Benchmarks the document's player with borderWidth and captionHeight, sending output
            // to LogWarning.
            this.RunBenchmark(content, player, this.borderWidth, this.captionHeight, new Action<string>(this.LogWarning));
            this.LogWarning((string)xwr(221066) + GetContentText(content));
            return true;
        }

        /// <summary>
        /// Builds, shows and activates a stack document from a file list. A null or empty list
        /// fails with a message before anything is rendered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryLoadEntry(FilterPanel.DecodeRequest request, MatchMode mode, string[] files, out ImageDockContent content, out string error)
        {
            content = null;
            error = null;
            if (files == null || files.Length == 0)
            {
                error = (string)xwr(221128);
                return false;
            }

            Bitmap bitmap;
            if (!this.TryRenderPage(request, mode, files, out bitmap, out error))
            {
                return false;
            }

            try
            {
                content = new ImageDockContent(bitmap, (IDockHost)this, this);
                // Clearing the local after the constructor succeeds hands the bitmap to the
                // document, so the finally block leaves it alone. If the constructor throws, the
                // bitmap is still disposed there.
                bitmap = null;
                content.Options = ImageCodec.CopyState(request, true);
                SetColorCount(content, request.ColorCount);
                SetRawWidth(content, request.RawWidth);
                // The first file names the document, and the title is formatted from the whole
                // list and the match mode.
                SetDocumentLabel(content, files[0]);
                SetControlText(content, FormatStackTitle(files, mode));
                SetDocumentFlag(content, true);

                StackSampler sampler;
                // If no sampler is produced, the half-built document is disposed and content is
                // returned as null.
                if (!ResultResolver.TryDispatchResult(request, mode, files, this.captionHeight, this.allowCache, content, out sampler, out error))
                {
                    DisposeObject(content);
                    content = null;
                    return false;
                }

                AnimationPlayer player = new AnimationPlayer(sampler, 5);
                AttachPlayer(content, player);
                // ApplyPendingState gets the file count before the document is shown. ResetState
                // runs in finally, so that state is cleared even if showing throws.
                this.ApplyPendingState(files.Length);
                try
                {
                    this.ShowDocumentWithCallback(content, new Action<ImageDockContent>(this.RemovePage));
                    this.SetCurrentItem(content);
                }
                finally
                {
                    this.ResetState();
                }

                // The icon, redraw and activation happen only after the document was shown and
                // made current.
                SetIconFromResource(content, xwr(221202));
                InvalidateDocument(content);
                this.Activate(content);
                return true;
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Pumps application events every 50 ms for up to timeout ms, logging the elapsed time
        /// whenever the content's text differs from the last value seen. Returns at once for null
        /// or disposed content or a non-positive timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePageProgress(ImageDockContent content, int timeout)
        {
            if (content == null)
            {
                return;
            }
            if (IsControlDisposed(content))
            {
                return;
            }
            if (timeout <= 0)
            {
                return;
            }

            string lastLog = null;
            // With timeout 600 the loop polls at 0, 50, ..., 600 (13 polls) and breaks after the
            // last, so it waits 12 times. With 120 it polls at 0, 50 and 100 and waits three
            // times.
            for (int elapsed = 0; elapsed <= timeout; elapsed += 50)
            {
                DoApplicationEvents();
                string log = (string)GetContentText(content);
                // The first poll logs unless the text is null, since lastLog starts as null.
                if (!string.Equals(log, lastLog, StringComparison.Ordinal))
                {
                    this.LogWarning(string.Concat((string)xwr(221260), elapsed.ToString(), (string)xwr(181062), log));
                    lastLog = log;
                }
                if (elapsed >= timeout)
                {
                    break;
                }
                WaitMilliseconds(50);
            }
        }

        /// <summary>
        /// Renders frame 0 of the stack built from the files, request and mode into a new bitmap
        /// the caller owns. The frame source is disposed in finally on every exit after it was
        /// built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryRenderPage(FilterPanel.DecodeRequest request, MatchMode mode, string[] files, out Bitmap bitmap, out string error)
        {
            bitmap = null;
            error = null;

            FrameSource frames;
            if (!ResultFactory.TryBuildArray(files, request, mode, out frames, out error))
            {
                return false;
            }

            try
            {
                ImageBuffer buffer;
                if (!frames.TryReadFrame(0, out buffer, out error))
                {
                    return false;
                }
                return BitmapCodec.TryOpenBitmap(buffer, request, out bitmap, out error);
            }
            finally
            {
                if (frames != null)
                {
                    DisposeObject(frames);
                }
            }
        }

        /// <summary>
        /// Creates a document for a stack of two or more files but does not show it. A null array
        /// or a single path fails with a message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryCreateEntry(string[] paths, out ImageDockContent content, out string error)
        {
            content = null;
            error = null;
            if (paths == null || paths.Length <= 1)
            {
                error = (string)xwr(221330);
                return false;
            }

            // Sorting a clone leaves the caller's array order unchanged. After sorting by
            // CompareNames, files[0] names the document and supplies the settings.
            string[] files = (string[])paths.Clone();
            Array.Sort<string>(files, new Comparison<string>(CompareNames));

            // Starts from the toolbar renderer's state when one exists, otherwise from a default
            // request. After ApplyFileSettings loads the first file's settings, the state is
            // copied again so the request reflects them. Make is set to the first file both times.
            FilterPanel.DecodeRequest request = this.GetToolbarRenderer() != null
                ? ImageCodec.CopyState(this.GetToolbarRenderer().State, true)
                : default(FilterPanel.DecodeRequest);
            request.Make = files[0];

            if (this.GetToolbarRenderer() != null)
            {
                this.ApplyFileSettings(files[0]);
                request = ImageCodec.CopyState(this.GetToolbarRenderer().State, true);
                request.Make = files[0];
            }
            // Contrast is set after normalisation, so 2 is its final value here. TryAddEntry uses
            // 1 for the single-file sequence case.
            FilterPanel.NormalizeConfirmedRequest(ref request);
            request.Contrast = 2;

            Bitmap bitmap;
            if (!this.TryRenderPage(request, MatchMode.Multiple, files, out bitmap, out error))
            {
                return false;
            }

            content = new ImageDockContent(bitmap, (IDockHost)this, this);
            content.Options = ImageCodec.CopyState(request, true);
            SetColorCount(content, request.ColorCount);
            SetRawWidth(content, request.RawWidth);
            SetDocumentLabel(content, files[0]);
            SetControlText(content, FormatStackTitle(files, MatchMode.Multiple));
            SetDocumentFlag(content, true);

            StackSampler sampler;
            // Shutter count and thumbnail presence come from the request here, where TryLoadEntry
            // passes captionHeight and allowCache.
            if (!ResultResolver.TryDispatchResult(request, MatchMode.Multiple, files, GetShutterCount(request), HasRequestThumbnail(request), content, out sampler, out error))
            {
                DisposeObject(content);
                content = null;
                return false;
            }

            AnimationPlayer player = new AnimationPlayer(sampler, 5);
            AttachPlayer(content, player);
            return true;
        }

        /// <summary>
        /// Tries to open one file as a multi-frame sequence. If the file does not qualify as a
        /// stack, it returns false with handled still false. If it qualifies but the document
        /// cannot be built, the error is shown in a message box and handled is set to true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryOpenPath(string path, out ImageDockContent content, out bool handled)
        {
            content = null;
            handled = false;

            int pageCount;
            string countError;
            if (!this.TryGetPageCount(path, this.GetToolbarRenderer().State, out pageCount, out countError))
            {
                return false;
            }

            string error;
            if (this.TryAddEntry(path, this.GetToolbarRenderer().State, pageCount, out content, out error))
            {
                return true;
            }

            MessageDialogs.ShowMessage(error, TranslateText(xwr(137054)), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
            handled = true;
            return false;
        }

        /// <summary>
        /// Infers the frame count from the file size. The header's palette size is subtracted, and
        /// the rest must be an exact multiple, greater than one, of the header's per-frame byte
        /// count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetPageCount(string path, FilterPanel.DecodeRequest request, out int pageCount, out string error)
        {
            pageCount = 0;
            error = null;
            if (IsNullOrEmptyString(path) || !FileExists(path))
            {
                // A null, empty or missing path fails with a message.
                error = (string)xwr(221436);
                return false;
            }

            Imaging7.ImageHeader header;
            if (!Imaging7.ImageHeader.TryCreate(request, MatchMode.None, out header, out error))
            {
                return false;
            }

            long fileLength;
            try
            {
                fileLength = new FileInfo(path).Length;
            }
            catch (Exception ex)
            {
                error = (string)GetErrorMessage(ex);
                return false;
            }

            // For example, a file of 3,000,256 bytes with a 256-byte palette and 1,000,000 bytes
            // per frame leaves 3,000,000 bytes, giving 3 pages. Data of exactly one frame, a
            // remainder, or more than int.MaxValue pages fails.
            long dataLength = fileLength - GetPaletteSize(header);
            if (dataLength <= GetByteCount(header))
            {
                // These size checks return false without setting error, so TryOpenPath shows no
                // message for such a file.
                return false;
            }
            if (dataLength % GetByteCount(header) != 0L)
            {
                return false;
            }

            long pages = dataLength / GetByteCount(header);
            if (pages <= 1L)
            {
                return false;
            }
            if (pages > 2147483647L)
            {
                return false;
            }

            pageCount = (int)pages;
            return true;
        }

        /// <summary>
        /// Builds a sequence document from one file. It renders frame 0 with Contrast set to 1,
        /// titles the document with the file name and page count, and attaches a player. The
        /// document is not shown here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryAddEntry(string path, FilterPanel.DecodeRequest request, int pageCount, out ImageDockContent content, out string error)
        {
            content = null;
            error = null;

            FilterPanel.DecodeRequest settings = ImageCodec.CopyState(request, true);
            settings.Make = path;
            FilterPanel.NormalizeConfirmedRequest(ref settings);
            settings.Contrast = 1;

            Bitmap bitmap;
            if (!this.TryRenderPage(settings, MatchMode.Sequence, new string[] { path }, out bitmap, out error))
            {
                return false;
            }

            content = new ImageDockContent(bitmap, (IDockHost)this, this);
            content.Options = ImageCodec.CopyState(settings, true);
            SetColorCount(content, settings.ColorCount);
            SetRawWidth(content, settings.RawWidth);
            SetDocumentLabel(content, path);
            SetControlText(content, string.Concat(GetFileName(path), xwr(137094), pageCount.ToString(), xwr(124074)));
            SetDocumentFlag(content, true);

            StackSampler sampler;
            // On failure the document built above is disposed and content returned as null,
            // matching the other builders.
            if (!ResultResolver.TryDispatchResult(settings, MatchMode.Sequence, new string[] { path }, GetShutterCount(settings), HasRequestThumbnail(settings), content, out sampler, out error))
            {
                DisposeObject(content);
                content = null;
                return false;
            }

            AnimationPlayer player = new AnimationPlayer(sampler, 5);
            AttachPlayer(content, player);
            return true;
        }

        /// <summary>
        /// Reads frame 0 the same way as TryRenderPage, but builds the frame source from a header
        /// instead of a request and decodes it with RawImageImporter. The frame source is disposed
        /// on every exit after it was built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryReadPreview(App.Imaging5.ImageHeader header, string[] files, out Bitmap bitmap, out string error)
        {
            bitmap = null;
            error = null;

            FrameSource frames;
            if (!ResultFactory.TryBuildCollection(files, header, out frames, out error))
            {
                return false;
            }

            try
            {
                ImageBuffer buffer;
                if (!frames.TryReadFrame(0, out buffer, out error))
                {
                    return false;
                }
                return RawImageImporter.TryReadBitmap(buffer, out bitmap, out error);
            }
            finally
            {
                if (frames != null)
                {
                    DisposeObject(frames);
                }
            }
        }
    }
}

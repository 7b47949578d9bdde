/*
 * Opens image files as dock documents for MainForm, and supplies helpers that label, sort and
 * describe file entries. OpenDocument swaps the toolbar FilterPanel for a copy and may show its
 * settings dialog. It then tries, in order, a series export, TryOpenPath, a size check, a
 * lightweight preview from TryCreatePreview, and a full export; the export either feeds a
 * batch-save progress window or builds an ImageDockContent from the panel's bitmaps. LoadContent
 * and UpdateRecentInfo then attach a player and an icon. The cacheInvalid field links calls:
 * failures set it so the next call without options shows the dialog, and successes clear it.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using App.Docking3;
using App.Docking5;
using App.Exporting;
using App.Media;
using App.Packaging;
using App.Reporting2;
using Common;
using Common2;
using ImageFilters2;
using Imaging7;
using Installer;
using Loading;
using Rendering2;

namespace App.Docking4
{
    public partial class MainForm : System.Windows.Forms.Form, Hosting.IDockHost
    {
        /// <summary>
        /// Builds a label of the form "name (count)" from a device state. For example, FileNames
        /// {"x/a.cur", "b.cur"} gives the name from "x/a.cur" and the label "a.cur (2)".
        /// </summary>
        private static string FormatEntryLabel(AnimatedImagePanel.DeviceState state)
        {
            string path;
            // The first entry of FileNames takes priority; FilePath is used only when the array is
            // null or empty.
            if (state.FileNames != null && state.FileNames.Length > 0)
            {
                path = state.FileNames[0];
            }
            else
            {
                path = state.FilePath;
            }
            int count = state.FileNames != null ? state.FileNames.Length : 0;
            string name = (string)GetFileName(path);
            // An empty or null name becomes an empty string, so the result is still well formed,
            // such as " (1)".
            if (IsNullOrEmptyString(name))
            {
                name = "";
            }
            // A single-file state has no FileNames, so its count is shown as 1 rather than 0.
            if (count <= 0)
            {
                count = 1;
            }
            return (string)ConcatTexts(name, " (", count.ToString(), ")");
        }
        /// <summary>
        /// Natural-order comparison: runs of digits compare by numeric value and all other
        /// characters compare case-insensitively. The result is negative, zero or positive in the
        /// usual comparer sense. For example, "img9" sorts before "img10" because the run "9" is
        /// shorter than "10".
        /// </summary>
        private static int CompareEntries(object left, object right)
        {
            int leftIndex = 0;
            int rightIndex = 0;
            // Both indexes advance together over letters, but across digit runs they can drift
            // apart, because each side skips its own run length.
            while (leftIndex < GetLengthOfText(left) && rightIndex < GetLengthOfText(right))
            {
                char leftChar = CharAt(left, leftIndex);
                char rightChar = CharAt(right, rightIndex);
                if (IsDigit(leftChar) && IsDigit(rightChar))
                {
                    int leftStart = leftIndex;
                    int rightStart = rightIndex;
                    // Scans each side to the end of its digit run; the two runs can have different
                    // widths.
                    while (leftIndex < GetLengthOfText(left) && IsDigit(CharAt(left, leftIndex)))
                    {
                        leftIndex++;
                    }
                    while (rightIndex < GetLengthOfText(right) && IsDigit(CharAt(right, rightIndex)))
                    {
                        rightIndex++;
                    }
                    // Strips leading zeros so that numeric size can be judged by length alone, and
                    // all-zero runs are kept as "0" below. This avoids parsing, so runs of any
                    // length cannot overflow.
                    string leftNumber = (string)TrimStartChars(GetSubstring(left, leftStart, leftIndex - leftStart), new char[] { '0' });
                    string rightNumber = (string)TrimStartChars(GetSubstring(right, rightStart, rightIndex - rightStart), new char[] { '0' });
                    if (GetLengthOfText(leftNumber) == 0)
                    {
                        leftNumber = "0";
                    }
                    if (GetLengthOfText(rightNumber) == 0)
                    {
                        rightNumber = "0";
                    }
                    // After zero stripping, a longer digit string is a larger number. For example,
                    // "100" against "99" gives length 3 against 2, so it returns positive without
                    // comparing characters.
                    int lengthResult = GetLengthOfText(leftNumber).CompareTo(GetLengthOfText(rightNumber));
                    if (lengthResult != 0)
                    {
                        return lengthResult;
                    }
                    // Equal-length digit strings compare correctly by ordinal order, since '0'
                    // through '9' are consecutive code points.
                    int textResult = CompareStrings(leftNumber, rightNumber, StringComparison.Ordinal);
                    if (textResult != 0)
                    {
                        return textResult;
                    }
                    // Equal values still differ in padding. "01" against "1" has width 2 against
                    // 1, so "01" sorts after "1" and the comparison stays total.
                    int widthResult = (leftIndex - leftStart).CompareTo(rightIndex - rightStart);
                    if (widthResult != 0)
                    {
                        return widthResult;
                    }
                }
                else
                {
                    // Non-digit characters are compared after lowering, so "A" and "a" tie and the
                    // scan moves on.
                    char lowerLeft = ToLowerChar(leftChar);
                    int charResult = lowerLeft.CompareTo(ToLowerChar(rightChar));
                    if (charResult != 0)
                    {
                        return charResult;
                    }
                    leftIndex++;
                    rightIndex++;
                }
            }
            // When one string runs out first, the one with fewer characters left sorts first. For
            // example, "abc" sorts before "abc1".
            int remaining = GetLengthOfText(left) - leftIndex;
            return remaining.CompareTo(GetLengthOfText(right) - rightIndex);
        }
        /// <summary>
        /// Opens path as a document and returns it through content; on several return paths content
        /// is left as it was. total sizes the batch progress window, files lists a multi-file
        /// selection, and options (when given) decides whether the dialog is skipped. Every exit
        /// goes through the finally block, which restores the original toolbar panel and calls
        /// EndWork.
        /// </summary>
        private void OpenDocument(ref ImageDockContent content, string path, int total, string[] files = null, FormOptions options = null)
        {
            BeginWork();
            FilterPanel replacement = null;
            FilterPanel original = GetToolbarRenderer();
            bool wasVisible = false;
            DockState previousState = DockState.Unknown;
            bool applied = false;
            try
            {
                // When the toolbar panel is live and docked or shown, it is hidden and replaced by
                // a FilterPanel holding a copy of its state. All later GetToolbarRenderer calls
                // then work on that copy, and the original's state changes only if the finally
                // block copies it back.
                if (original != null && !IsControlDisposed(original))
                {
                    if (GetDockPanel(original) != null || !IsContentHidden(original))
                    {
                        wasVisible = GetControlVisible(original);
                        // The dock state and visibility are recorded here so that the finally
                        // block can show the panel again where it was.
                        previousState = GetContentDockState(original);
                        if (wasVisible)
                        {
                            HideDockContent(original);
                        }
                        replacement = new FilterPanel(this);
                        replacement.State = ImageCodec.CopyState(original.State, true);
                        SetToolbarRenderer(replacement);
                    }
                }
                bool multiple = files != null && files.Length > 1;
                LoadOptions(options);
                // Without options, the dialog is shown only while cacheInvalid is set; with
                // options, it is shown when they are not enabled.
                bool showDialog = options == null ? cacheInvalid : !options.IsEnabled;
                string id;
                ImageDockContent opened;
                bool handled;
                // A fresh GUID in "D" form (hyphenated) is stored as State.Model and reused as the
                // document's ThumbnailSource, tying both to this single open.
                id = NewGuid().ToString("D");
                GetToolbarRenderer().State.Make = path;
                GetToolbarRenderer().State.Model = id;
                string error;
                if (showDialog)
                {
                    // These defaults (single frame, orientation 1) are seeded before the dialog
                    // loads, so the user starts from a one-image request.
                    GetToolbarRenderer().State.Description = "image/png";
                    GetToolbarRenderer().State.Orientation = 1;
                    GetToolbarRenderer().State.ShutterCount = 1;
                    ParseCommand(path);
                    RefreshPanelDisplay(GetToolbarRenderer());
                    GetToolbarRenderer().Load(multiple, files);
                    // Any result other than OK cancels the open through isCancelled, and applied
                    // stays false, so the original panel keeps its state.
                    if (ShowDialogCore(GetToolbarRenderer()) == DialogResult.OK)
                    {
                        ValidateConfiguration(GetToolbarRenderer());
                        FilterPanel.NormalizeConfirmedRequest(ref GetToolbarRenderer().State);
                        // applied is set once the settings are confirmed, so even a later
                        // validation failure copies the edited settings back to the original
                        // panel.
                        applied = true;
                        ApplyFileSettings(path);
                        if (!TryValidateSource(GetToolbarRenderer(), true))
                        {
                            isCancelled = true;
                            return;
                        }
                        SaveOptions(options);
                        // With several files and Contrast 2, the files become a single entry
                        // through TryCreateEntry instead of a normal document. A failure there
                        // shows an error and leaves cacheInvalid unchanged.
                        if (multiple && GetToolbarRenderer().State.Contrast == 2)
                        {
                            if (!TryCreateEntry(files, out content, out error))
                            {
                                MessageDialogs.ShowMessage(error, TranslateText("Kann Cursor-Animation nicht laden"), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                                return;
                            }
                            else
                            {
                                cacheInvalid = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        isCancelled = true;
                        return;
                    }
                }
                else
                {
                    // Skipping the dialog still counts as applied, and it sets Make and Model
                    // again before validating the source.
                    applied = true;
                    GetToolbarRenderer().State.Make = path;
                    GetToolbarRenderer().State.Model = id;
                    if (!TryValidateSource(GetToolbarRenderer(), true))
                    {
                        isCancelled = true;
                        return;
                    }
                }
                string[] pendingFiles;
                // An Orientation above 1 takes the series path. It scales RawHeight by
                // ShutterCount on a copy; for example, 64 × 4 gives 256. The copy leaves the
                // panel's own state unscaled.
                if (GetToolbarRenderer().State.Orientation > 1)
                {
                    FilterPanel.DecodeRequest seriesRequest = ImageCodec.CopyState(GetToolbarRenderer().State, true);
                    seriesRequest.RawHeight = seriesRequest.RawHeight * seriesRequest.ShutterCount;
                    pendingFiles = (string[])ExportImageFiles(GetToolbarRenderer(), seriesRequest);
                    ProcessFiles(pendingFiles);
                    // When the export yields no files, the method sets cacheInvalid and calls
                    // itself without files or options, so the nested call shows the dialog. The
                    // nested call treats the current copy as its original and restores it before
                    // this call's finally block restores the real panel.
                    if (pendingFiles == null)
                    {
                        cacheInvalid = true;
                        OpenDocument(ref content, path, total, null, null);
                    }
                    return;
                }
                // TryOpenPath may handle the path itself. Its own document wins. Otherwise,
                // handled alone ends the open without changing cacheInvalid.
                if (TryOpenPath(path, out opened, out handled))
                {
                    content = opened;
                    cacheInvalid = false;
                    return;
                }
                if (handled)
                {
                    return;
                }
                // A failed size check sets cacheInvalid, so the next plain open shows the dialog
                // again.
                if (!ValidateFile(path))
                {
                    cacheInvalid = true;
                    return;
                }
                ImageDockContent preview;
                string previewError;
                // The lightweight preview is skipped while the panel is suspended; that mode needs
                // the full export below to produce a saved image.
                if (!GetToolbarRenderer().IsSuspended && TryCreatePreview(path, id, out preview, out previewError))
                {
                    content = preview;
                    cacheInvalid = false;
                    return;
                }
                RunExport(GetToolbarRenderer(), GetToolbarRenderer().State);
                // In suspended mode, each call saves one rendered PNG and advances a shared
                // progress window instead of opening a document.
                if (GetToolbarRenderer().IsSuspended)
                {
                    string message;
                    int position;
                    // The existing SetupForm is reused until its bar reaches its maximum. For
                    // example, with total 3, the third call shows "3/3" and enables the buttons,
                    // and the next call disposes the full form and starts a new one.
                    if (actionOwner == null || IsControlDisposed(actionOwner) || GetProgressValue(((SetupForm)actionOwner).progressBar) == GetProgressMaximum(((SetupForm)actionOwner).progressBar))
                    {
                        if (actionOwner != null)
                        {
                            DisposeObject(actionOwner);
                        }
                        actionOwner = new SetupForm();
                        ((SetupForm)actionOwner).HelpTarget = GetToolbarRenderer().LastError;
                        SetFormOwner(actionOwner, this);
                        SetStartPosition(actionOwner, FormStartPosition.CenterScreen);
                        SetProgressValue(((SetupForm)actionOwner).progressBar, 0);
                        SetProgressMaximum(((SetupForm)actionOwner).progressBar, total);
                        SetEnabled(((SetupForm)actionOwner).launchButton, false);
                        SetEnabled(((SetupForm)actionOwner).cancelButton, false);
                        ShowFormWindow(actionOwner);
                    }
                    // The output name is LastError, then " - ", then the file name of State.Make,
                    // with ")" appended.
                    message = (string)ConcatTexts(GetToolbarRenderer().LastError, " - ", GetFileName(GetToolbarRenderer().State.Make), ")");
                    SaveImageAs(GetPanelImage(GetToolbarRenderer()), message, GetPngFormat());
                    object progress = ((SetupForm)actionOwner).progressBar;
                    SetProgressValue(progress, GetProgressValue(progress) + 1);
                    object status = ((SetupForm)actionOwner).statusLabel;
                    position = GetProgressValue(((SetupForm)actionOwner).progressBar);
                    SetControlText(status, ConcatTexts(position.ToString(), "/", total.ToString()));
                    if (GetProgressValue(((SetupForm)actionOwner).progressBar) == total)
                    {
                        SetEnabled(((SetupForm)actionOwner).cancelButton, true);
                        SetEnabled(((SetupForm)actionOwner).launchButton, true);
                    }
                    RefreshForm(actionOwner);
                    cacheInvalid = false;
                    return;
                }
                System.Drawing.Bitmap bitmap = null;
                Rendering4.RenderMode mode = GetToolbarRenderer().State.Profile;
                // The flip modes use the normal image; only rotate180 and rotate90 pick other
                // panel bitmaps.
                if (mode == Rendering4.RenderMode.flipHorizontal || mode == Rendering4.RenderMode.flipVertical)
                {
                    mode = Rendering4.RenderMode.normal;
                }
                if (mode == Rendering4.RenderMode.normal)
                {
                    bitmap = (System.Drawing.Bitmap)GetPanelImage(GetToolbarRenderer());
                }
                else if (mode == Rendering4.RenderMode.rotate180)
                {
                    bitmap = (System.Drawing.Bitmap)GetPanelPreviewBitmap(GetToolbarRenderer());
                }
                else if (mode == Rendering4.RenderMode.rotate90)
                {
                    bitmap = (System.Drawing.Bitmap)GetPanelOverlayBitmap(GetToolbarRenderer());
                }
                if (bitmap == null)
                {
                    // If the preferred bitmap is missing, the first non-null of the image, the
                    // preview and the overlay is used, in that order.
                    bitmap = (System.Drawing.Bitmap)(GetPanelImage(GetToolbarRenderer()) ?? GetPanelPreviewBitmap(GetToolbarRenderer()) ?? GetPanelOverlayBitmap(GetToolbarRenderer()));
                }
                if (bitmap == null)
                {
                    // The file size is only added to the exception text, so a failed lookup is
                    // ignored and reported as 0.
                    long fileSize = 0;
                    try
                    {
                        fileSize = GetFileLength(new System.IO.FileInfo(GetToolbarRenderer().State.Make));
                    }
                    catch
                    {
                    }
                    throw new System.ApplicationException((string)FormatWithArgs("Bild: {0} - {1}x{2}px, {3}bit/px, {4}, {5} / {6}, {7} Byte", new[] { (object)GetToolbarRenderer().State.RawHeight, (object)GetToolbarRenderer().State.TopMargin, (object)GetToolbarRenderer().State.RawWidth, (object)GetToolbarRenderer().State.Pattern, (object)GetToolbarRenderer().State.WhiteLevel, (object)GetToolbarRenderer().State.Profile, (object)GetToolbarRenderer().State.Exif, (object)fileSize }));
                }
                // The new document takes the panel's bitmaps for each of its image roles.
                content = new ImageDockContent(bitmap, this, this);
                content.ThumbnailSource = id;
                SetControlText(content, GetFileName(GetToolbarRenderer().State.Make));
                SetDocumentFlag(content, true);
                SetDocumentImage(content, GetPanelImage(GetToolbarRenderer()));
                SetDocumentOriginal(content, GetPanelImage(GetToolbarRenderer()));
                SetHoverImage(content, GetPanelPreviewBitmap(GetToolbarRenderer()));
                SetDisabledImage(content, GetPanelMaskBitmap(GetToolbarRenderer()));
                SetPressedImage(content, GetPanelOverlayBitmap(GetToolbarRenderer()));
                // The panel's Output moves to the document; clearing it afterwards means the panel
                // no longer refers to the document's preview owner.
                content.PreviewOwner = GetToolbarRenderer().Output;
                content.PreviewHost = GetPanelHost(GetToolbarRenderer());
                content.CurrentMetadata = GetPanelMetadata(GetToolbarRenderer());
                GetToolbarRenderer().Output = null;
                SetDocumentLabel(content, path);
                SetColorCount(content, GetToolbarRenderer().State.ColorCount);
                SetRawWidth(content, GetToolbarRenderer().State.RawWidth);
                // The final panel state is copied into content.Options, which LoadContent later
                // reads to rebuild the decode request.
                GetToolbarRenderer().CloneState(GetToolbarRenderer().State, ref content.Options);
                SetSourceData(content, GetPanelScaledPixels(GetToolbarRenderer()), ParseSource(content.Options));
                LoadContent(content);
                UpdateRecentInfo(content);
                cacheInvalid = false;
            }
            finally
            {
                // The panel is restored only when it was swapped and the original is still alive.
                // Confirmed settings are copied back first, and the panel is shown again in its
                // recorded dock state, or with a default show when that state was Unknown.
                if (replacement != null && replacement != original && original != null && !IsControlDisposed(original))
                {
                    if (applied)
                    {
                        replacement.CloneState(replacement.State, ref original.State);
                        RefreshPanelDisplay(original);
                    }
                    SetToolbarRenderer(original);
                    if (wasVisible && dockPanel != null && !IsControlDisposed(dockPanel))
                    {
                        if (previousState == DockState.Unknown)
                        {
                            ShowInDockPanel(original, dockPanel);
                        }
                        else
                        {
                            ShowDocked(original, dockPanel, previousState);
                        }
                    }
                }
                EndWork();
            }
        }
        /// <summary>
        /// Attaches an animation player to a selected document, built from the document's stored
        /// options and label. Any guard or dispatch failure returns silently and leaves the
        /// document without a player.
        /// </summary>
        private void LoadContent(ImageDockContent content)
        {
            FilterPanel.DecodeRequest request;
            if ((object)content == null || IsControlDisposed(content))
            {
                return;
            }
            if (!IsDocumentSelected(content))
            {
                return;
            }
            if (IsNullOrEmptyString(GetDocumentLabel(content)))
            {
                return;
            }
            // The request is a copy of the stored options with Make pointed at the document label
            // and Contrast reset to 0. This leaves content.Options itself unchanged.
            request = ImageCodec.CopyState(content.Options, true);
            request.Make = (string)GetDocumentLabel(content);
            request.Contrast = 0;
            StackSampler sampler; string error;
            // Dispatches a single-path request (count 1) for this document and returns a sampler
            // that the player then wraps.
            if (!ResultResolver.TryDispatchResult(request, Rendering5.MatchMode.None, new string[] { (string)GetDocumentLabel(content) }, 1, false, content, out sampler, out error))
            {
                return;
            }
            AnimationPlayer player = new AnimationPlayer(sampler, 5);
            AttachSource(content, player, false);
        }
        /// <summary>
        /// Tries to open path as a document without the full render. It returns true with a ready
        /// document, or false with error set; the error is empty when there is no toolbar panel.
        /// </summary>
        private bool TryCreatePreview(string path, string id, out ImageDockContent preview, out string error)
        {
            FilterPanel.DecodeRequest request = default(FilterPanel.DecodeRequest);
            preview = null;
            error = null;
            if (GetToolbarRenderer() != null)
            {
                request = ImageCodec.CopyState(GetToolbarRenderer().State, true);
                request.Make = path;
            }
            else
            {
                error = "";
                return false;
            }
            request.Model = id;
            request.Contrast = 0;
            System.Drawing.Bitmap bitmap = null;
            StackSampler sampler = null;
            ImageDockContent content = null;
            try
            {
                // A 1×1 placeholder bitmap is created because the document constructor needs an
                // image. The real frames come from the player attached below.
                bitmap = new System.Drawing.Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                content = new ImageDockContent(bitmap, this, this);
                // Once the document holds the bitmap, the local is cleared so that the finally
                // block does not dispose it.
                bitmap = null;
                content.ThumbnailSource = id;
                SetControlText(content, GetFileName(path));
                SetDocumentFlag(content, true);
                SetDocumentLabel(content, path);
                SetColorCount(content, request.ColorCount);
                SetRawWidth(content, request.RawWidth);
                content.Options = request;
                if (!ResultResolver.TryDispatchResult(request, Rendering5.MatchMode.None, new string[] { path }, 1, false, content, out sampler, out error))
                {
                    DisposeObject(content);
                    return false;
                }
                ImageBuffer buffer; AnimationPlayer player;
                // Reading the current frame checks that the source can decode before the document
                // is handed out; if it cannot, the document is disposed.
                if (!sampler.TryReadCurrent(out buffer, out error))
                {
                    DisposeObject(content);
                    return false;
                }
                player = new AnimationPlayer(sampler, 5);
                // The player now owns the sampler, so clearing the local keeps the finally block
                // from disposing it. On every failure the sampler is still set and gets disposed
                // there.
                sampler = null;
                AttachSource(content, player, false);
                preview = content;
                return true;
            }
            catch (System.Exception ex)
            {
                error = (string)GetErrorMessage(ex);
                if ((object)content != null)
                {
                    DisposeObject(content);
                }
                return false;
            }
            finally
            {
                if (sampler != null)
                {
                    DisposeObject(sampler);
                }
                if (bitmap != null)
                {
                    DisposeObject(bitmap);
                }
            }
        }
        /// <summary>
        /// Marks a selected document with a film icon when its source is a video of exactly one
        /// frame that a video codec accepts for this document. Every failure, including exceptions,
        /// returns silently, and the resolved source is always disposed in the finally block.
        /// </summary>
        private void UpdateRecentInfo(ImageDockContent content)
        {
            hu.FrameSource source = null;
            if ((object)content == null || IsControlDisposed(content))
            {
                return;
            }
            if (!IsDocumentSelected(content))
            {
                return;
            }
            try
            {
                string error; if (!ResultFactory.TryResolve(content, out source, out error))
                {
                    return;
                }
                // Only sources of kind Video with a single frame go on; any other kind or frame
                // count leaves the icon unchanged.
                if (GetSourceKind(source) != hp.ImageKind.Video || GetSourceFrameCount(source) != 1)
                {
                    return;
                }
                ImageBuffer buffer;
                if (!source.TryReadFrame(0, out buffer, out error))
                {
                    return;
                }
                gw.ComponentBase codec;
                if (!CodecFactory.TryCreateCodec(hp.ImageKind.Video, out codec, out error))
                {
                    return;
                }
                if (codec.TryValidate(buffer, content, out error))
                {
                    SetIconFromResource(content, "film_2.png");
                }
                return;
            }
            catch (System.Exception)
            {
                return;
            }
            finally
            {
                if (source != null)
                {
                    DisposeObject(source);
                }
            }
        }
        /// <summary>
        /// Checks that the file on disk fits the header built from the current panel state. It
        /// shows a message box and returns false when there is no panel, the header cannot be
        /// built, the file cannot be read, or the sizes differ.
        /// </summary>
        private bool ValidateFile(string path)
        {
            if (GetToolbarRenderer() == null)
            {
                return false;
            }
            ImageHeader header;
            string error;
            if (!ImageHeader.TryCreate(GetToolbarRenderer().State, Rendering5.MatchMode.None, out header, out error))
            {
                MessageDialogs.ShowMessage(error, TranslateText("Datei geändert"), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return false;
            }
            long size;
            try
            {
                size = GetFileLength(new System.IO.FileInfo(path));
            }
            catch (System.Exception ex)
            {
                MessageDialogs.ShowMessage(GetErrorMessage(ex), TranslateText("Kann Zieldatei nicht lesen"), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return false;
            }
            // The file size minus the palette size must equal the header's byte count. For
            // example, a size of 41,024 with a 1,024-byte palette leaves 40,000, which passes only
            // if the byte count is 40,000.
            long difference = size - GetPaletteSize(header);
            if (difference != GetByteCount(header))
            {
                // The message fills its placeholders from the state, the header, the difference
                // and the size. The dialog offers only an OK button, and the method returns false
                // either way.
                MessageDialogs.ShowMessage(FormatWithArgs("Sowohl die Zieldatei als auch die zuletzt angezeigte Datei wurden am {0} zwischen {1} und {2} verändert. Die Zieldatei wurde am {3} zuletzt geändert. Größenänderung der Zieldatei: {4} beziehungsweise {5} = {6}.{0}{0}Trotzdem speichern?", new object[] { GetToolbarRenderer().State.RawHeight, GetToolbarRenderer().State.TopMargin, GetToolbarRenderer().State.RawWidth, GetToolbarRenderer().State.Pattern, GetPaletteSize(header), GetByteCount(header), difference, size }), TranslateText("Datei geändert"), MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a title from the state's width, height and format plus the two byte sizes, in the
        /// order currentSize then totalSize.
        /// </summary>
        private static string FormatTitle(AnimatedImagePanel.DeviceState state, long currentSize, long totalSize)
        {
            return (string)FormatWithArgs("{0} - {1}px² ({2}), {3} Byte / {4} Byte", new object[] { state.Width, state.Height, ConvertToString(state.Format), currentSize, totalSize });
        }
        /// <summary>
        /// Maps codes 0 to 11 to fixed display labels, and any other value to its decimal text. For
        /// example, 12 gives "12".
        /// </summary>
        private static string GetCategoryLabel(int value)
        {
            switch (value)
            {
                case 0:
                    return "Ja";
                case 1:
                    return "Nein";
                case 2:
                    return "Nur aufwärts";
                case 3:
                    return "Nur abwärts";
                case 4:
                    return "Nur manuelle Änderungen";
                case 5:
                    return "0 Grad";
                case 6:
                    return "90° im Uhrzeigersinn";
                case 7:
                    return "180°";
                case 8:
                    return "90° gegen Uhrzeigersinn";
                case 9:
                    return "Umschalten";
                case 10:
                    return "Nicht umschalten";
                case 11:
                    return "Vorheriger Modus";
                default:
                    return value.ToString();
            }
        }
    }
}

/*
 * Opens one image file or a sequence of image files from a list of paths as a docked, animated
 * view, and can step its player on a timer and save frames to disk. TryOpenFromArguments is the
 * entry path. It checks the file count for the mode and builds a header from the file names
 * through TryLoadImageFile, TryParseDimensions and ParseFrameNumber. A dialog may then replace
 * that header, and TryCountFrames checks the file lengths against it before the preview, the
 * content and an AnimationPlayer are created. RunBenchmark and CaptureFrames drive such a player
 * through fixed time steps and log each step; CaptureFrames also returns the frame its event
 * handlers keep. SaveViewImage and SaveCapturedFrame write a bitmap in a format chosen from the
 * target path's extension.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Docking3;
using App.Exporting;
using App.Imaging5;
using App.Packaging;
using App.Reporting2;
using ImageDecoders;
using ImageDialogs;
using Notifications;
using Rendering2;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        /// <summary>
        /// Builds a ready-to-show ImageDockContent from file paths, or returns false with a message
        /// in error. The steps run in order: count check by mode, header from names (or the
        /// fallback), optional dialog, frame count, preview, content, then result validation. Each
        /// step can stop the method, and only the last one has a content object to clean up. On
        /// success the player is already attached and positioned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryOpenFromArguments(string[] arguments, Rendering5.MatchMode mode, bool showOptions, out ImageDockContent content, out string error)
        {
            content = null;
            error = null;
            if (arguments == null || arguments.Length == 0)
            {
                error = (string)xwr(221488);
                return false;
            }

            // In FrameSequence mode the sort below is applied to this array, not to arguments, and
            // files[0] after sorting is the name used for the header fallback, the label and the
            // offset.
            string[] files = (string[])CopyArray(arguments);
            // A sequence needs at least two paths, while every other mode needs exactly one;
            // TryCountFrames repeats the same checks for the mode that is in force after the
            // dialog.
            if (mode == Rendering5.MatchMode.FrameSequence)
            {
                if (files.Length <= 1)
                {
                    error = (string)xwr(221560);
                    return false;
                }
                Array.Sort<string>(files, new Comparison<string>(CompareNames));
            }
            else if (files.Length != 1)
            {
                error = (string)xwr(221666);
                return false;
            }

            ImageHeader header;
            string loadError;
            // If the strict multi-file check fails, the method falls back to building a header
            // from the first file alone. It uses its parsed size, or 3840 by 2160 when the name
            // gives none, along with its offset. The fallback is skipped, and the original load
            // error is kept, when IsNullOrEmptyString accepts the extension.
            if (!TryLoadImageFile(files, mode, out header, out loadError))
            {
                string extension = (string)GetFileExtension(files[0]);
                if (IsNullOrEmptyString(extension))
                {
                    error = loadError;
                    return false;
                }

                // TryParseDimensions can leave a partly parsed width behind when it fails, so both
                // values are set here rather than kept.
                int width;
                int height;
                if (!TryParseDimensions(files[0], out width, out height))
                {
                    width = 3840;
                    height = 2160;
                }

                int offset = ParseFrameNumber(files[0]);
                if (!ImageHeader.TryCreate(width, height, 8, extension, offset, false, mode, out header, out error))
                {
                    return false;
                }
            }

            // These defaults are only shown in the dialog and passed on to validation; without
            // showOptions they reach ResultResolver unchanged as 30 and false.
            int frameRate = 30;
            bool looping = false;
            if (showOptions)
            {
                // The dialog starts from the current header's values, so accepting it unchanged
                // rebuilds an equivalent header.
                ImageOptionsDialog dialog = new ImageOptionsDialog(GetHeaderWidth(header), GetHeaderHeight(header), (string)GetHeaderCompression(header), GetHeaderBitDepth(header), GetHeaderStride(header), IsHeaderPlanar(header), mode, frameRate, looping);
                try
                {
                    // Any result other than OK, including closing the dialog, cancels the whole
                    // open with an error.
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        error = (string)xwr(221766);
                        return false;
                    }

                    // The dialog can change the mode. Frame counting below uses the new mode, so
                    // switching a single path to FrameSequence fails there with the sequence
                    // error.
                    mode = GetDialogPalette(dialog);
                    frameRate = GetDialogScale(dialog);
                    looping = GetDialogRepeat(dialog);
                    if (!ImageHeader.TryCreate(GetDialogWidth(dialog), GetDialogHeight(dialog), GetDialogBitDepth(dialog), GetDialogFormat(dialog), GetDialogStride(dialog), IsDialogPlanar(dialog), mode, out header, out error))
                    {
                        return false;
                    }
                }
                finally
                {
                    // The finally block disposes the dialog on every path out of the try,
                    // including the cancel and TryCreate failure returns.
                    if (dialog != null)
                    {
                        DisposeObject(dialog);
                    }
                }
            }

            int frameCount;
            // frameCount is only used for the tab title here; the size check inside TryCountFrames
            // is what decides whether the files fit the header.
            if (!TryCountFrames(files, header, mode, out frameCount, out error))
            {
                return false;
            }

            Bitmap preview;
            if (!TryReadPreview(header, files, out preview, out error))
            {
                return false;
            }

            // From here a content object exists, so later failures must dispose it rather than
            // just return.
            content = new ImageDockContent(preview, this, this);
            SetDocumentLabel(content, files[0]);
            SetControlText(content, GetSequenceTitle(files, mode, frameCount));

            StackSampler sampler;
            if (!ResultResolver.TryValidateResult(header, files, frameRate, looping, content, out sampler, out error))
            {
                // Disposing and nulling content ensures a caller that sees false never receives a
                // partly built view.
                DisposeObject(content);
                content = null;
                return false;
            }

            // The player is attached to the content before SeekToNow is called on it.
            AnimationPlayer player = new AnimationPlayer(sampler, 5);
            AttachPlayer(content, player);
            SeekToNow(player);
            return true;
        }

        /// <summary>
        /// Checks the on-disk lengths against the header's data size and returns how many frames
        /// are available. It applies one rule per mode: one frame per file for FrameSequence,
        /// exactly one frame for SingleFrame, and a whole multiple of frames for any other mode.
        /// Null or empty files, or a null header, fail first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryCountFrames(string[] files, ImageHeader header, Rendering5.MatchMode mode, out int frameCount, out string error)
        {
            frameCount = 0;
            error = null;
            if (files == null || files.Length == 0 || header == null)
            {
                error = (string)xwr(221812);
                return false;
            }

            if (mode == Rendering5.MatchMode.FrameSequence)
            {
                if (files.Length <= 1)
                {
                    error = (string)xwr(221908);
                    return false;
                }

                // In a sequence, every file must have a length of exactly GetHeaderDataSize(header). The first
                // mismatch stops the check and is reported with the expected and actual lengths.
                // frameCount is left at zero in that case.
                for (int index = 0; index < files.Length; index++)
                {
                    // The length is read separately for each file, so sequence frames can live in
                    // different folders as long as each has the exact size.
                    long length = GetFileLength(new FileInfo(files[index]));
                    if (length != GetHeaderDataSize(header))
                    {
                        error = (string)ConcatParts(new string[] { (string)xwr(222004), (string)GetFileName(files[index]), (string)xwr(222086), GetHeaderDataSize(header).ToString(), (string)xwr(222130), length.ToString() });
                        return false;
                    }
                }

                // For a sequence the count is simply the number of files, since each one has been
                // shown to hold exactly one frame.
                frameCount = files.Length;
                return true;
            }

            if (files.Length != 1)
            {
                error = (string)xwr(222156);
                return false;
            }

            long fileLength = GetFileLength(new FileInfo(files[0]));
            if (mode == Rendering5.MatchMode.SingleFrame)
            {
                if (fileLength == GetHeaderDataSize(header))
                {
                    frameCount = 1;
                    return true;
                }

                error = (string)ConcatParts(new string[] { (string)xwr(222262), (string)GetFileName(files[0]), (string)xwr(222086), GetHeaderDataSize(header).ToString(), (string)xwr(222130), fileLength.ToString() });
                return false;
            }

            // A multi-frame file must hold a whole number of frames: its length has to be at least
            // GetHeaderDataSize(header) and an exact multiple of it. For example, with GetHeaderDataSize(header) at 1000, a
            // length of 3000 gives three frames, while 2500 or 800 is rejected.
            if (fileLength < GetHeaderDataSize(header) || fileLength % GetHeaderDataSize(header) != 0L)
            {
                error = (string)ConcatParts(new string[] { (string)xwr(222352), (string)GetFileName(files[0]), (string)xwr(222470), GetHeaderDataSize(header).ToString(), (string)xwr(222130), fileLength.ToString() });
                return false;
            }

            // With GetHeaderDataSize(header) at 1000 and a length of 1000 this gives 1, which the
            // next check rejects: a multi-frame file needs at least two frames. The upper bound
            // keeps the cast to int below from overflowing.
            long frames = fileLength / GetHeaderDataSize(header);
            if (frames <= 1L || frames > int.MaxValue)
            {
                error = (string)ConcatTexts(xwr(222498), GetFileName(files[0]));
                return false;
            }

            frameCount = (int)frames;
            return true;
        }

        /// <summary>
        /// Derives the header from file names alone, without opening any file. The first path
        /// supplies the width, height, extension and frame offset, and every further path must
        /// agree on all of them. Bit depth is fixed at 8 and planar at false. Callers must pass at
        /// least one path, because files[0] is read without a check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryLoadImageFile(string[] files, Rendering5.MatchMode mode, out ImageHeader header, out string error)
        {
            header = null;
            error = null;

            int width;
            int height;
            if (!TryParseDimensions(files[0], out width, out height))
            {
                error = (string)xwr(222620);
                return false;
            }

            string extension = (string)GetFileExtension(files[0]);
            if (IsNullOrEmptyString(extension))
            {
                error = (string)xwr(222804);
                return false;
            }

            int firstOffset = ParseFrameNumber(files[0]);
            // For single-file modes this loop does not run, so only the first name is checked.
            for (int index = 1; index < files.Length; index++)
            {
                int otherWidth;
                int otherHeight;
                if (!TryParseDimensions(files[index], out otherWidth, out otherHeight) || otherWidth != width || otherHeight != height)
                {
                    error = (string)ConcatTexts(xwr(222980), GetFileName(files[index]));
                    return false;
                }

                string otherExtension = (string)GetFileExtension(files[index]);
                // Extensions are compared case-insensitively, so two files whose extensions differ
                // only in letter case pass this check.
                if (!StringsEqual(extension, otherExtension, StringComparison.OrdinalIgnoreCase))
                {
                    error = (string)ConcatTexts(xwr(223154), GetFileName(files[index]));
                    return false;
                }

                int offset = ParseFrameNumber(files[index]);
                // Two zero offsets always pass. Otherwise the numbers must be equal: first 0 and
                // other 5 fails, while both 7 passes.
                if ((firstOffset > 0 || offset > 0) && firstOffset != offset)
                {
                    error = (string)ConcatTexts(xwr(223282), GetFileName(files[index]));
                    return false;
                }
            }

            return ImageHeader.TryCreate(width, height, 8, extension, firstOffset, false, mode, out header, out error);
        }

        /// <summary>
        /// Reads a width and a height from capture groups 1 and 2 of a pattern matched against the
        /// file name only, not the whole path. It returns true only when the pattern matches, both
        /// groups parse as integers and both values are positive. On a false result the out values
        /// are not reliable: width can hold a parsed number when height fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool TryParseDimensions(object path, out int width, out int height)
        {
            width = 0;
            height = 0;
            // A null file name becomes an empty string, so the match simply fails instead of
            // throwing.
            string name = (string)GetFileName(path) ?? string.Empty;
            Match match = (Match)MatchRegex(name, xwr(223446));
            if (!IsMatchSuccess(match))
            {
                return false;
            }

            if (!int.TryParse((string)GetGroupValue(GetGroup(GetMatchGroups(match), 1)), out width))
            {
                return false;
            }

            if (!int.TryParse((string)GetGroupValue(GetGroup(GetMatchGroups(match), 2)), out height))
            {
                return false;
            }

            // The width is checked first, so for example 0 by 1080 fails here without the height
            // being looked at.
            if (width <= 0)
            {
                return false;
            }

            return height > 0;
        }

        /// <summary>
        /// Returns the number in group 1 of a pattern matched against the file name, or 0 when
        /// there is no match, the group does not parse, or the value is zero or negative. Zero
        /// therefore stands for both "no number" and "no offset" for the callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ParseFrameNumber(object path)
        {
            string name = (string)GetFileName(path) ?? string.Empty;
            Match match = (Match)MatchRegex(name, xwr(223520));
            if (!IsMatchSuccess(match))
            {
                return 0;
            }

            int number;
            if (!int.TryParse((string)GetGroupValue(GetGroup(GetMatchGroups(match), 1)), out number))
            {
                return 0;
            }

            return number > 0 ? number : 0;
        }

        /// <summary>
        /// Maps a path's extension, compared case-insensitively, to one of five label strings, and
        /// returns null for any other extension, an empty one or none at all.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetKindLabel(object path)
        {
            string extension = (string)GetPathExtension(path);
            if (StringsEqual(extension, xwr(223642), StringComparison.OrdinalIgnoreCase))
            {
                return (string)xwr(171408);
            }

            if (StringsEqual(extension, xwr(223654), StringComparison.OrdinalIgnoreCase))
            {
                return (string)xwr(171418);
            }

            if (StringsEqual(extension, xwr(223666), StringComparison.OrdinalIgnoreCase))
            {
                return (string)xwr(171428);
            }

            if (StringsEqual(extension, xwr(223680), StringComparison.OrdinalIgnoreCase))
            {
                return (string)xwr(171440);
            }

            if (StringsEqual(extension, xwr(223694), StringComparison.OrdinalIgnoreCase))
            {
                return (string)xwr(171452);
            }

            return null;
        }

        /// <summary>
        /// Builds display text from the first file's name plus a count suffix. FrameSequence
        /// appends the number of paths, and MultiFrame appends frameCount only when it is above
        /// one. With no paths, a fixed text is used instead of a name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string BuildSummaryText(object files, Rendering5.MatchMode mode, int frameCount)
        {
            string text;
            if (files == null || ((Array)files).Length == 0)
            {
                text = (string)xwr(223708);
            }
            else
            {
                // The object[] cast works for a string[] argument through array covariance; an
                // array of a value type would throw here.
                text = (string)GetFileName(((object[])files)[0]);
            }

            if (mode == Rendering5.MatchMode.FrameSequence && files != null)
            {
                return (string)ConcatTexts(text, xwr(223736), ((Array)files).Length.ToString(), xwr(124074));
            }

            if (mode == Rendering5.MatchMode.MultiFrame && frameCount > 1)
            {
                return (string)ConcatTexts(text, xwr(137094), frameCount.ToString(), xwr(124074));
            }

            return text;
        }

        /// <summary>
        /// Steps the player through time and logs how long each AdvanceToTime call takes, along
        /// with its status, sequence metadata and last message. It then refreshes the view and
        /// stops playback. It does nothing when content or player is null, and log must not be
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RunBenchmark(ImageDockContent content, AnimationPlayer player, int frameCount, int framesPerSecond, Action<string> log)
        {
            if (content == null || player == null)
            {
                return;
            }

            // Even zero or negative counts and rates give at least one step of at least 1 ms. At
            // 30 frames per second, 1000/30 is 33.3, which rounds up to 34 ms; at 0 the rate is
            // treated as 1, which gives 1000 ms; at 2000 the step is 1 ms.
            int steps = Math.Max(1, frameCount);
            int stepMilliseconds = Math.Max(1, (int)Math.Ceiling(1000d / Math.Max(1, framesPerSecond)));
            // Seeking to zero first makes the first step, at time 0, start from the beginning
            // whatever position the player had before.
            player.SeekToTime(0L);
            log(Resources2.ResourceStrings.agwv(223760) + steps.ToString() + Resources2.ResourceStrings.agwv(223800) + stepMilliseconds.ToString() + Resources2.ResourceStrings.agwv(181062) + DescribeMetadata(player.GetSequence()));
            for (int step = 0; step < steps; step++)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The cast to long is made before multiplying, so step times such as 100000 steps
                // at 34 ms do not overflow int.
                hg.FrameStatus status = player.AdvanceToTime((long)step * stepMilliseconds);
                stopwatch.Stop();
                log(Resources2.ResourceStrings.agwv(223824) + step.ToString() + Resources2.ResourceStrings.agwv(223850) + status.ToString() + Resources2.ResourceStrings.agwv(223870) + stopwatch.Elapsed.TotalMilliseconds.ToString(Resources2.ResourceStrings.agwv(158038)) + Resources2.ResourceStrings.agwv(181062) + DescribeMetadata(player.GetSequence()) + Resources2.ResourceStrings.agwv(223896) + (player.GetLastMessage() ?? string.Empty));
                // These three statuses end the loop early, so fewer than steps frames may be
                // visited; any other status continues.
                if (status == hg.FrameStatus.EndOfStream || status == hg.FrameStatus.Error || status == hg.FrameStatus.None)
                {
                    break;
                }
            }

            // The view is refreshed before playback stops, so the last frame reached stays drawn.
            content.Update();
            player.StopPlayback();
            log(Resources2.ResourceStrings.agwv(223922) + DescribeMetadata(player.GetSequence()));
        }

        /// <summary>
        /// Runs the same timed stepping as RunBenchmark, without refreshing a view, and returns
        /// whatever frame the two event handlers leave in state.currentFrame. The result is null
        /// when the player is null or no handler stored a frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ImageBuffer CaptureFrames(AnimationPlayer player, int frameCount, int framesPerSecond, Action<string> log)
        {
            FrameCaptureState state = new FrameCaptureState();
            if (player == null)
            {
                return null;
            }

            state.currentFrame = null;
            // The handlers are registered before the seek and the steps, so events raised during
            // them reach state.
            player.AddFrameChangedHandler(new EventHandler<ValueChangedEventArgs>(state.OnFrameChanged));
            player.AddFrameLoadedHandler(new EventHandler<ValueChangedEventArgs>(state.OnFrameReported));
            int steps = Math.Max(1, frameCount);
            int stepMilliseconds = Math.Max(1, (int)Math.Ceiling(1000d / Math.Max(1, framesPerSecond)));
            player.SeekToTime(0L);
            log(Resources2.ResourceStrings.agwv(223760) + steps.ToString() + Resources2.ResourceStrings.agwv(223800) + stepMilliseconds.ToString() + Resources2.ResourceStrings.agwv(181062) + DescribeMetadata(player.GetSequence()));
            for (int step = 0; step < steps; step++)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                hg.FrameStatus status = player.AdvanceToTime((long)step * stepMilliseconds);
                stopwatch.Stop();
                log(Resources2.ResourceStrings.agwv(223824) + step.ToString() + Resources2.ResourceStrings.agwv(223850) + status.ToString() + Resources2.ResourceStrings.agwv(223870) + stopwatch.Elapsed.TotalMilliseconds.ToString(Resources2.ResourceStrings.agwv(158038)) + Resources2.ResourceStrings.agwv(181062) + DescribeMetadata(player.GetSequence()) + Resources2.ResourceStrings.agwv(223896) + (player.GetLastMessage() ?? string.Empty));
                if (status == hg.FrameStatus.EndOfStream || status == hg.FrameStatus.Error || status == hg.FrameStatus.None)
                {
                    break;
                }
            }

            player.StopPlayback();
            log(Resources2.ResourceStrings.agwv(223922) + DescribeMetadata(player.GetSequence()));
            return state.currentFrame;
        }

        /// <summary>
        /// Saves the view's current Image to path and returns true only when a non-empty file
        /// exists there afterwards. Missing content or image, and any exception, are logged and
        /// return false instead of propagating.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SaveViewImage(ImageDockContent content, string path, Action<string> log)
        {
            try
            {
                if (content == null || content.Image == null)
                {
                    log(Resources2.ResourceStrings.agwv(223956));
                    return false;
                }

                string directory = Path.GetDirectoryName(path);
                // A bare file name has an empty directory part and is written relative to the
                // current directory; only a named directory that is missing gets created.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Bitmap is the default, used for every extension other than the one resource
                // value that selects PNG and the two that select JPEG.
                ImageFormat format = ImageFormat.Bmp;
                string extension = Path.GetExtension(path);
                if (string.Equals(extension, Resources2.ResourceStrings.agwv(117356), StringComparison.OrdinalIgnoreCase))
                {
                    format = ImageFormat.Png;
                }
                else if (string.Equals(extension, Resources2.ResourceStrings.agwv(117332), StringComparison.OrdinalIgnoreCase) || string.Equals(extension, Resources2.ResourceStrings.agwv(117416), StringComparison.OrdinalIgnoreCase))
                {
                    format = ImageFormat.Jpeg;
                }

                content.Image.Save(path, format);
                // The size is read back from disk, so a save that left no file or an empty file is
                // reported as failure.
                long length = File.Exists(path) ? new FileInfo(path).Length : 0L;
                log(Resources2.ResourceStrings.agwv(224028) + path + Resources2.ResourceStrings.agwv(224086) + length.ToString() + Resources2.ResourceStrings.agwv(224104) + content.Image.Width.ToString() + Resources2.ResourceStrings.agwv(115682) + content.Image.Height.ToString());
                return length > 0L;
            }
            catch (Exception exception)
            {
                log(Resources2.ResourceStrings.agwv(224120) + exception.GetType().Name + Resources2.ResourceStrings.agwv(123126) + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns a captured frame into a Bitmap and saves it the same way SaveViewImage does. Raw
        /// frames go through RawImageImporter and Encoded frames through BitmapCodec. Any other
        /// kind, a decode failure or an exception is logged and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SaveCapturedFrame(ImageBuffer frame, string path, Action<string> log)
        {
            try
            {
                if (frame == null)
                {
                    log(Resources2.ResourceStrings.agwv(224182));
                    return false;
                }

                Bitmap bitmap;
                string error;
                if (frame.Kind == hp.ImageKind.Raw)
                {
                    if (!RawImageImporter.TryReadBitmap(frame, out bitmap, out error))
                    {
                        log(Resources2.ResourceStrings.agwv(224254) + error);
                        return false;
                    }
                }
                else if (frame.Kind == hp.ImageKind.Encoded)
                {
                    if (!Imaging10.BitmapCodec.TryDecodeBitmap(frame, out bitmap, out error))
                    {
                        log(Resources2.ResourceStrings.agwv(224254) + error);
                        return false;
                    }
                }
                else
                {
                    log(Resources2.ResourceStrings.agwv(224310) + frame.Kind.ToString());
                    return false;
                }

                // The decoded bitmap belongs to this method and is disposed after saving,
                // including when Save throws.
                using (bitmap)
                {
                    string directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    ImageFormat format = ImageFormat.Bmp;
                    string extension = Path.GetExtension(path);
                    if (string.Equals(extension, Resources2.ResourceStrings.agwv(117356), StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Png;
                    }
                    else if (string.Equals(extension, Resources2.ResourceStrings.agwv(117332), StringComparison.OrdinalIgnoreCase) || string.Equals(extension, Resources2.ResourceStrings.agwv(117416), StringComparison.OrdinalIgnoreCase))
                    {
                        format = ImageFormat.Jpeg;
                    }

                    bitmap.Save(path, format);
                    long length = File.Exists(path) ? new FileInfo(path).Length : 0L;
                    log(Resources2.ResourceStrings.agwv(224028) + path + Resources2.ResourceStrings.agwv(224086) + length.ToString() + Resources2.ResourceStrings.agwv(224104) + bitmap.Width.ToString() + Resources2.ResourceStrings.agwv(115682) + bitmap.Height.ToString());
                    return length > 0L;
                }
            }
            catch (Exception exception)
            {
                log(Resources2.ResourceStrings.agwv(224120) + exception.GetType().Name + Resources2.ResourceStrings.agwv(123126) + exception.Message);
                return false;
            }
        }
    }
}

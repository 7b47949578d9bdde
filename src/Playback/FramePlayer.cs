/*
 * Wraps one of two frame backends behind one playback API: each constructor stores either a
 * docking content object or a frame source, and the other field stays null. Most members branch on
 * that choice. The content case goes through the static helpers at the bottom, which cast the
 * stored object and call its methods. The frame-source case uses a local index, rate and repeat
 * flag. Transport calls take the content path only when the content passes both the IsNativeSource
 * and HasEnded checks; otherwise they fall back to Step or SeekFrame. Content that must be read as
 * frames is resolved into a temporary frame source, which is disposed after each read.
 */
using System;
using static System.Math;
using System.Runtime.CompilerServices;




namespace Playback
{
    public sealed partial class FramePlayer
    {
        /// <summary>
        /// Typed as object but only ever holds an ImageDockContent; the helpers cast it back, so
        /// any other type would throw InvalidCastException there.
        /// </summary>
        private readonly object content;
        private readonly object frameSource;
        /// <summary>
        /// Used only by frame-source players; SeekFrame keeps it within 0 to FrameCount - 1, or at
        /// 0 when there are no frames.
        /// </summary>
        private int currentIndex;
        private int frameRate;
        private bool repeat;

        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void Register(FramePlayer instance);

        /// <summary>
        /// Runs the bootstrap, defaults and Register before the null check, so they happen even
        /// when the argument is null and the constructor throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FramePlayer(App.Docking3.ImageDockContent content)
        {
            ResetSharedState();
            frameRate = 30;
            repeat = true;
            Register(this);
            if (content == null) throw new ArgumentNullException((string)LookupMessage(260822));
            this.content = content;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FramePlayer(hu.FrameSource source)
        {
            ResetSharedState();
            frameRate = 30;
            repeat = true;
            Register(this);
            if (source == null) throw new ArgumentNullException((string)LookupMessage(121992));
            frameSource = source;
        }

        /// <summary>
        /// With content, the answer comes from HasEnded, that is the content's HasMultipleLayers
        /// result; a frame source counts as animated only with two or more frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAnimated()
        {
            if (content != null) { return HasEnded(content); }
            return GetManagedFrameCount(frameSource) > 1;
        }

        /// <summary>
        /// Content that fails IsNativeSource yields Unknown, because frameSource is null in a
        /// content-backed player.
        /// </summary>
        public hp.ImageKind Kind
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (content != null && IsNativeSource(content)) { return hp.ImageKind.Document; }
                if (frameSource != null) { return GetManagedKind(frameSource); }
                return hp.ImageKind.Unknown;
            }
        }

        public int FrameCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (content != null) { return GetNativeFrameCount(content); }
                return GetManagedFrameCount(frameSource);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CurrentFrame()
        {
            if (content != null) { return GetNativeIndex(content); }
            return currentIndex;
        }

        /// <summary>
        /// For native content the stored rate is rounded with Math.Round, which sends midpoints to
        /// the even integer, then clamped; 24.5 gives 24, and 0.4 rounds to 0 and is raised to 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int FrameRate()
        {
            if (content != null && IsNativeSource(content)) { return ApplyFrameRateLimit((int)RoundValue(((App.Docking3.ImageDockContent)content).Metrics.FrameRate)); }
            return frameRate;
        }

        public bool Repeat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (content != null && IsNativeSource(content)) { return ((App.Docking3.ImageDockContent)content).Metrics.Repeat; }
                return repeat;
            }
        }

        /// <summary>
        /// For content, a temporary frame source is resolved, its profile is read and it is
        /// disposed in the finally block; any resolve error text is discarded and null is returned.
        /// </summary>
        public Imaging6.ImageDescriptor Profile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (frameSource != null) { return (Imaging6.ImageDescriptor)GetManagedProfile(frameSource); }
                if (!Loading.ResultFactory.TryResolve(content, out hu.FrameSource resolved, out string error)) { return null; }
                try { return (Imaging6.ImageDescriptor)GetManagedProfile(resolved); }
                finally
                { if (resolved != null) { ReleaseResource(resolved); } }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Pause()
        {
            if (content == null) { return; }
            if (!IsNativeSource(content)) { return; }
            PauseNative(content);
        }

        /// <summary>
        /// Acts only when content is set, passes IsNativeSource and passes HasEnded; in every other
        /// case it returns without effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resume()
        {
            if (content == null) { return; }
            if (!IsNativeSource(content)) { return; }
            if (!HasEnded(content)) { return; }
            ResetNative(content);
        }

        /// <summary>
        /// When the native checks fail, the player steps back one frame, wrapping to the last frame
        /// if Repeat is on. For content-backed players that step changes nothing, because SeekFrame
        /// returns early.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rewind()
        {
            if (content != null && IsNativeSource(content) && HasEnded(content))
            {
                RewindNative(content);
                return;
            }
            Step(-1);
        }

        /// <summary>
        /// Same gate as Rewind; the fallback steps forward by one instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            if (content != null && IsNativeSource(content) && HasEnded(content))
            {
                StopNative(content);
                return;
            }
            Step(1);
        }

        /// <summary>
        /// The fallback seeks to frame 0, which only has an effect for frame-source players.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play()
        {
            if (content != null && IsNativeSource(content) && HasEnded(content))
            {
                PlayNative(content);
                return;
            }
            SeekFrame(0);
        }

        /// <summary>
        /// The fallback seeks to FrameCount - 1; with zero frames that is -1, and SeekFrame resets
        /// the index to 0 and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Complete()
        {
            if (content != null && IsNativeSource(content) && HasEnded(content))
            {
                CompleteNative(content);
                return;
            }
            SeekFrame(FrameCount - 1);
        }

        /// <summary>
        /// Clamps rather than rejects: with 10 frames, index 15 stores 9 and index -3 stores 0,
        /// both returning true. Content-backed players always get false with no change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SeekFrame(int index)
        {
            if (content != null) { return false; }
            if (FrameCount > 0)
            {
                currentIndex = Maximum(0, Minimum(index, FrameCount - 1));
                return true;
            }
            currentIndex = 0;
            return false;
        }

        /// <summary>
        /// The value is clamped before either store, so both the content metrics and the local
        /// field only ever receive 1 to 300.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFrameRate(int value)
        {
            int limited = ApplyFrameRateLimit(value);
            if (content != null && IsNativeSource(content))
            {
                ((App.Docking3.ImageDockContent)content).Metrics.FrameRate = limited;
                return;
            }
            frameRate = limited;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRepeat(bool value)
        {
            if (content != null && IsNativeSource(content))
            {
                ((App.Docking3.ImageDockContent)content).Metrics.Repeat = value;
                return;
            }
            repeat = value;
        }

        /// <summary>
        /// Returns true only for a non-looping, non-ended sequence of at least two frames sitting
        /// on its last index; for example index 4 of count 5 gives true, and any index with count 1
        /// gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAtLastFrame(bool ended, bool looping, int index, int count)
        {
            if (ended) return false;
            if (looping) return false;
            if (count <= 1) { return false; }
            return index >= count - 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetCurrentFrame(out App.Reporting2.ImageBuffer frame, out string error)
        {
            return TryGetFrame(CurrentFrame(), out frame, out error);
        }

        /// <summary>
        /// On the frame-source path, SeekFrame first clamps the index and stores it, so reading
        /// also moves the current position. With 10 frames, index 15 reads frame 9. A source with
        /// zero frames fails with message 260842.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetFrame(int index, out App.Reporting2.ImageBuffer frame, out string error)
        {
            if (frameSource != null)
            {
                if (SeekFrame(index)) { return ((hu.FrameSource)frameSource).TryReadFrame(currentIndex, out frame, out error); }
                frame = null;
                error = (string)LookupMessage(260842);
                return false;
            }
            // On the content path the index is passed to TryReadFrame unclamped, and currentIndex
            // is left untouched.
            if (!Loading.ResultFactory.TryResolve(content, out hu.FrameSource resolved, out error))
            {
                frame = null;
                return false;
            }
            try { return resolved.TryReadFrame(index, out frame, out error); }
            finally { if (resolved != null) { ReleaseResource(resolved); } }
        }

        /// <summary>
        /// Moves by a signed delta; wraps around when repeat is on, otherwise the seek clamps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Step(int delta)
        {
            // Example with 10 frames at index 9: delta 1 gives target 10, which wraps to 0 when
            // Repeat is on. Without Repeat, SeekFrame clamps it back to 9.
            if (FrameCount <= 0)
            {
                currentIndex = 0;
                return;
            }
            int target = currentIndex + delta;
            if (Repeat)
            {
                if (target < 0) { target = FrameCount - 1; }
                else if (target >= FrameCount) { target = 0; }
            }
            SeekFrame(target);
        }

        /// <summary>
        /// Keeps rates within 1 to 300; for example 0 becomes 1 and 500 becomes 300.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ClampFrameRate(int value)
        {
            if (value < 1) { return 1; }
            if (value > 300) { return 300; }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetSharedState() { Diagnostics2.Bootstrapper.Initialize(); }
        /// <summary>
        /// Callers cast the returned object to string for exception and error text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupMessage(int id) { return Resources2.ResourceStrings.Get(id); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasEnded(object e) { return ((App.Docking3.ImageDockContent)e).HasMultipleLayers(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetManagedFrameCount(object e) { return ((hu.FrameSource)e).FrameCount; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNativeSource(object e) { return ((App.Docking3.ImageDockContent)e).IsEngaged(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static hp.ImageKind GetManagedKind(object e) { return ((hu.FrameSource)e).Kind; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetNativeFrameCount(object e) { return ((App.Docking3.ImageDockContent)e).ComputeLayer(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetNativeIndex(object e) { return ((App.Docking3.ImageDockContent)e).LastIndex(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double RoundValue(double e) { return Round(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ApplyFrameRateLimit(int e) { return ClampFrameRate(e); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetManagedProfile(object e) { return ((hu.FrameSource)e).Profile; }
        /// <summary>
        /// The cast requires the argument to implement IDisposable; it is used here only on
        /// resolved frame sources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseResource(object e) { ((IDisposable)e).Dispose(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PauseNative(object e) { ((App.Docking3.ImageDockContent)e).AdvanceState(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetNative(object e) { ((App.Docking3.ImageDockContent)e).LoadDocument(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RewindNative(object e) { ((App.Docking3.ImageDockContent)e).MoveToPrevious(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StopNative(object e) { ((App.Docking3.ImageDockContent)e).MoveToNext(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PlayNative(object e) { ((App.Docking3.ImageDockContent)e).ResetPosition(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CompleteNative(object e) { ((App.Docking3.ImageDockContent)e).AdvancePosition(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Minimum(int e, int h) { return Min(e, h); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Maximum(int e, int h) { return Max(e, h); }
    }
}

/*
 * Adapts an ImageDecoder into a frame source that returns ImageBuffer objects. The constructor
 * checks the decoder, then builds one ImageDescriptor profile from the decoder and the panel's
 * device state, and every later read copies the profile's values into each new frame. TryReadFrame
 * asks the decoder to fill a byte buffer, either a new one or one the caller supplies, and wraps
 * it with the profile data. Fields are held as object and reached through small static helpers
 * that cast them back, and Dispose passes through to the decoder.
 */
namespace Reading2
{
    public sealed partial class FrameReader : hu.FrameSource, System.IDisposable
    {
        #region section: Fields

        private readonly object source;
        private readonly object profile;

        #endregion


        #region section: Constructors

        public FrameReader(Decoding2.ImageDecoder decoder, App.Docking5.AnimatedImagePanel.DeviceState state)
        {
            // Tracing and the creation hook run before the decoder check, so they still run when
            // the constructor then throws.
            FlushTracing();
            OnReaderCreated(this);
            // A null decoder throws ArgumentNullException, with its message taken from the
            // resource table. The profile built below queries this same decoder for frame count,
            // buffer size and path.
            source = (decoder != null ? decoder : throw new System.ArgumentNullException((string)LoadString(261888)));
            Imaging6.ImageDescriptor descriptor = new Imaging6.ImageDescriptor();
            SetKind(descriptor, hp.ImageKind.Frame);
            // state.Mode == 2 selects Animated regardless of frame count; otherwise more than one
            // decoder frame gives Sequence and one or zero gives Single.
            SetChannelMode(descriptor, state.Mode == 2 ? Rendering5.MatchMode.Animated : GetFrameCount(decoder) > 1 ? Rendering5.MatchMode.Sequence : Rendering5.MatchMode.Single);
            // Width and height come from the device state, not from the decoder, and bit depth is
            // fixed at 8.
            SetWidth(descriptor, state.Width);
            SetHeight(descriptor, state.Height);
            SetBitDepth(descriptor, 8);
            // The profile name is a resource prefix followed by the device state's format text;
            // string.Concat treats a null part as empty.
            SetDescription(descriptor, ConcatStrings(LoadString(261902), state.Format.ToString()));
            // The descriptor's channel count receives the decoder's buffer size, and its
            // description receives the decoder's path. TryReadFrame later reads that description
            // back as each frame's compression.
            SetPlaneCount(descriptor, QueryBufferSize(decoder));
            SetStorageFormat(descriptor, QueryStorageFormat(decoder));
            // The Profile property hands out this same instance, so changes made through it show
            // up in frames read afterwards.
            profile = descriptor;
        }
        #endregion


        #region section: Properties

        public hp.ImageKind Kind
            => hp.ImageKind.Frame;

        /// <summary>
        /// Queried from the decoder on each access, not cached.
        /// </summary>
        public int FrameCount
            => GetFrameCount(source);

        public int GetBufferSize()
            => QueryBufferSize(source);

        public string GetPath()
            => (string)QueryStorageFormat(source);

        public Imaging6.ImageDescriptor Profile
            => (Imaging6.ImageDescriptor)profile;

        #endregion

        #region section: Methods

        /// <summary>
        /// Allocates a fresh buffer on each call, sized from the decoder at that moment, so each
        /// returned frame owns its own pixel array.
        /// </summary>
        public bool TryReadFrame(int index, out App.Reporting2.ImageBuffer frame, out string error)
        {
            byte[] buffer = new byte[QueryBufferSize(source)];
            return TryReadFrame(index, buffer, out frame, out error);
        }
        /// <summary>
        /// A null buffer, or one shorter than the decoder's buffer size, fails with the same
        /// resource message. A longer buffer is accepted and stored whole as the pixel data, as the
        /// caller's array and not a copy.
        /// </summary>
        public bool TryReadFrame(int index, byte[] buffer, out App.Reporting2.ImageBuffer frame, out string error)
        {
            frame = null;
            if (buffer == null)
            {
                error = (string)LoadString(261914);
                return false;
            }
            if (buffer.Length < QueryBufferSize(source))
            {
                error = (string)LoadString(261914);
                return false;
            }

            if ( !((Decoding2.ImageDecoder)source).TryRead(index, buffer, out error) )
            {
                // The decoder's own error text is passed out unchanged, and frame stays null.
                return false;
            }
            // Every value copied below comes from the profile built at construction, not from the
            // decoder at read time.
            App.Reporting2.ImageBuffer result = new App.Reporting2.ImageBuffer();
            AssignKind(result, hp.ImageKind.Frame);
            // Only the recorded index is clamped into 0 to FrameCount-1; the decoder received the
            // raw index. With 5 frames, index 7 is recorded as 4 and index -2 as 0. With 0 frames
            // the upper bound max(0,-1) is 0, so every index is recorded as 0.
            SetFrameIndex(result, TakeMax(0, TakeMin(index, TakeMax(0, GetFrameCount(source) - 1))));
            WriteWidth(result, ReadProfileWidth(profile));
            WriteHeight(result, ReadProfileHeight(profile));
            WriteBitDepth(result, ReadProfileBitDepth(profile));
            WriteName(result, ReadProfileName(profile));
            WritePixelData(result, buffer);
            WriteCompression(result, ReadProfileCompression(profile));
            frame = result;
            return true;
        }
        public void Dispose()
            => DisposeSource(source);

        internal static void FlushTracing()
        {
            // Makes the same bootstrap call as ImageBuffer.InitializeTracing.
            Diagnostics2.Bootstrapper.agzk();
        }
        internal static void OnReaderCreated(object reader)
        {
        }
        internal static object LoadString(int id)
        {
            // Returns object, and callers cast the result to string.
            return Resources2.ResourceStrings.agwv(id);
        }
        internal static void SetKind(object descriptor, hp.ImageKind kind)
        {
            ((Imaging6.ImageDescriptor)descriptor).Kind = kind;
        }
        internal static int GetFrameCount(object decoder)
        {
            return ((Decoding2.ImageDecoder)decoder).FrameCount;
        }
        internal static void SetChannelMode(object descriptor, Rendering5.MatchMode mode)
        {
            ((Imaging6.ImageDescriptor)descriptor).SetMode(mode);
        }
        internal static void SetWidth(object descriptor, int value)
        {
            ((Imaging6.ImageDescriptor)descriptor).Width = value;
        }
        internal static void SetHeight(object descriptor, int value)
        {
            ((Imaging6.ImageDescriptor)descriptor).Height = value;
        }
        internal static void SetBitDepth(object descriptor, int value)
        {
            ((Imaging6.ImageDescriptor)descriptor).BitDepth = value;
        }
        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }
        internal static void SetDescription(object descriptor, object value)
        {
            ((Imaging6.ImageDescriptor)descriptor).SetName((string)value);
        }
        internal static int QueryBufferSize(object decoder)
        {
            // The decoder is asked anew on each call, so a size change there affects the next
            // buffer allocation and length check.
            return ((Decoding2.ImageDecoder)decoder).GetBufferSize();
        }
        internal static void SetPlaneCount(object descriptor, int value)
        {
            ((Imaging6.ImageDescriptor)descriptor).SetChannels(value);
        }
        internal static object QueryStorageFormat(object decoder)
        {
            return ((Decoding2.ImageDecoder)decoder).GetPath();
        }
        internal static void SetStorageFormat(object descriptor, object value)
        {
            ((Imaging6.ImageDescriptor)descriptor).SetDescription((string)value);
        }
        internal static void AssignKind(object buffer, hp.ImageKind kind)
        {
            ((App.Reporting2.ImageBuffer)buffer).Kind = kind;
        }
        internal static int TakeMax(int first, int second)
        {
            // Used only by the frame index clamp in TryReadFrame, together with TakeMin.
            return System.Math.Max(first, second);
        }
        internal static int TakeMin(int first, int second)
        {
            return System.Math.Min(first, second);
        }
        internal static void SetFrameIndex(object buffer, int value)
        {
            ((App.Reporting2.ImageBuffer)buffer).SetFrameIndex(value);
        }
        internal static int ReadProfileWidth(object descriptor)
        {
            return ((Imaging6.ImageDescriptor)descriptor).Width;
        }
        internal static void WriteWidth(object buffer, int value)
        {
            ((App.Reporting2.ImageBuffer)buffer).Width = value;
        }
        internal static int ReadProfileHeight(object descriptor)
        {
            return ((Imaging6.ImageDescriptor)descriptor).Height;
        }
        internal static void WriteHeight(object buffer, int value)
        {
            ((App.Reporting2.ImageBuffer)buffer).Height = value;
        }
        internal static int ReadProfileBitDepth(object descriptor)
        {
            return ((Imaging6.ImageDescriptor)descriptor).BitDepth;
        }
        internal static void WriteBitDepth(object buffer, int value)
        {
            ((App.Reporting2.ImageBuffer)buffer).BitDepth = value;
        }
        internal static object ReadProfileName(object descriptor)
        {
            return ((Imaging6.ImageDescriptor)descriptor).GetName();
        }
        internal static void WriteName(object buffer, object value)
        {
            ((App.Reporting2.ImageBuffer)buffer).SetName((string)value);
        }
        internal static void WritePixelData(object buffer, object value)
        {
            ((App.Reporting2.ImageBuffer)buffer).SetPixelData((byte[])value);
        }
        internal static object ReadProfileCompression(object descriptor)
        {
            return ((Imaging6.ImageDescriptor)descriptor).GetDescription();
        }
        internal static void WriteCompression(object buffer, object value)
        {
            ((App.Reporting2.ImageBuffer)buffer).SetCompression((string)value);
        }
        internal static void DisposeSource(object decoder)
        {
            ((System.IDisposable)decoder).Dispose();
        }
        #endregion

    }
}

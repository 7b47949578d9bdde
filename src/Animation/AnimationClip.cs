/*
 * Holds the settings of one animation clip in plain fields, each read and written through a
 * matching getter and setter or property. No setter validates its value or checks it against
 * another, so start index, end index, frame count and loop count are never compared. Construction
 * runs the bootstrap call first and then the creation hook.
 */
using hp;
using Rendering5;
using Imaging6;

namespace Animation
{
    public sealed partial class AnimationClip
    {
        private ImageKind kind;
        private string label;
        private int startIndex;
        private int endIndex;
        private int frameCount;
        private int loopCount;
        /// <summary>
        /// Stored as given, so zero or negative values are accepted and nothing ties this value to
        /// frameCount or loopCount.
        /// </summary>
        private double frameDuration;
        private bool repeat;
        private bool paused;
        private bool reversed;
        private bool visible;
        private MatchMode sheet;
        private ImageDescriptor profile;
        /// <summary>
        /// The array reference is kept as passed in. GetTags returns that same array, so a change
        /// made to it through either the caller or the clip shows up on both sides.
        /// </summary>
        private string[] tags;
        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void OnCreated(AnimationClip instance);
        public ImageKind Kind { get => kind; set => kind = value; }
        public string GetLabel() => label;
        public void SetLabel(string value) => label = value;
        public int GetStartIndex() => startIndex;
        public void SetStartIndex(int value) => startIndex = value;
        public int GetEndIndex() => endIndex;
        public void SetEndIndex(int value) => endIndex = value;
        public int FrameCount { get => frameCount; set => frameCount = value; }
        public int GetLoopCount() => loopCount;
        public void SetLoopCount(int value) => loopCount = value;
        public double GetFrameDuration() => frameDuration;
        public void SetFrameDuration(double value) => frameDuration = value;
        public bool Repeat { get => repeat; set => repeat = value; }
        public bool IsPaused() => paused;
        public void SetPaused(bool value) => paused = value;
        public bool IsReversed() => reversed;
        public void SetReversed(bool value) => reversed = value;
        public bool IsVisible() => visible;
        public void SetVisible(bool value) => visible = value;
        public MatchMode GetSheet() => sheet;
        public void SetSheet(MatchMode value) => sheet = value;
        public ImageDescriptor Profile { get => profile; set => profile = value; }
        public string[] GetTags() => tags;
        public void SetTags(string[] value) => tags = value;

        /// <summary>
        /// Initialize runs before OnCreated, so the bootstrap call finishes before the hook sees
        /// the instance. At this point every field still holds its default: null references, zero
        /// numbers and false flags.
        /// </summary>
        public AnimationClip() { Initialize(); OnCreated(this); }

        internal static bool AlwaysTrue() => true;
        internal static bool AlwaysFalse() => false;
        internal static void Initialize() { Diagnostics2.Bootstrapper.EnsureInitialized(); }
    }
}

/*
 * Groups image-decoding and adjustment parameters into a top-level profile that carries
 * descriptive metadata, a list of included sections and one nested object for each processing
 * stage. Every class is a public property bag with lowercase get/set names, so a serializer such
 * as the imported JavaScriptSerializer maps each property to a key of the same name. Each
 * parameterless constructor runs the shared bootstrapper and then the per-instance partial hook.
 * Only RawDecodeProfile and RawDemosaicProfile are defined among the nested types; the other stage
 * types come from elsewhere in the namespace.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace PixelScope
{
    public sealed partial class PixelScopeParameterProfile
    {
        public string format { get; set; }
        public int formatVersion { get; set; }
        public string appVersion { get; set; }
        public string name { get; set; }
        public string createdUtc { get; set; }
        public string[] includedSections { get; set; }
        public RawDecodeProfile rawDecode { get; set; }
        public RawDemosaicProfile rawDemosaic { get; set; }
        public YuvDecodeProfile yuvDecode { get; set; }
        public LevelsProfile levels { get; set; }
        public WhiteBalanceProfile whiteBalance { get; set; }
        public ToneCurveProfile toneCurve { get; set; }
        /// <summary>
        /// Kept as a dictionary of objects with string keys instead of a typed profile, so its keys
        /// and value types are not checked here.
        /// </summary>
        public Dictionary<string, object> sharpen { get; set; }

        public PixelScopeParameterProfile()
        {
            Initialize();
            InitializeInstance(this);
        }

        internal static void Initialize()
        {
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }

        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void InitializeInstance(PixelScopeParameterProfile instance);
    }

    public sealed partial class RawDecodeProfile
    {
        public int width { get; set; }
        public int height { get; set; }
        public int bitDepth { get; set; }
        public int bayerPattern { get; set; }
        public int byteOrder { get; set; }
        /// <summary>
        /// The storage format and stride mode are plain strings, and these classes neither validate
        /// them nor check them against width, height or bitDepth.
        /// </summary>
        public string storageFormat { get; set; }
        public int headerOffset { get; set; }
        public string rowStrideMode { get; set; }
        public int rowStrideBytes { get; set; }
        public int framesPerSecond { get; set; }
        public bool repeat { get; set; }

        public RawDecodeProfile()
        {
            Initialize();
            InitializeInstance(this);
        }

        internal static void Initialize()
        {
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }

        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void InitializeInstance(RawDecodeProfile instance);
    }

    public sealed partial class RawDemosaicProfile
    {
        public string renderMode { get; set; }
        public string demosaicMode { get; set; }
        /// <summary>
        /// Stored as given; no range is enforced here.
        /// </summary>
        public float edge { get; set; }

        public RawDemosaicProfile()
        {
            Initialize();
            InitializeInstance(this);
        }

        internal static void Initialize()
        {
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }

        /// <summary>Instance hook; nothing implements it.</summary>
        static partial void InitializeInstance(RawDemosaicProfile instance);
    }
}

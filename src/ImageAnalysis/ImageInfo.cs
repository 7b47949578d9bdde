/*
 * Presents one ImageDescriptor to a design-time property view, split into a general group and a
 * channels group. Scalar properties forward to static Read helpers, which cast the stored
 * descriptor and return one value. Each channel property resolves a name through LookupString and
 * passes it to GetChannel. GetChannel searches the descriptor's channel list for a LatencyStats
 * with that name and wraps the match in a ChannelStatistic. When no name matches, it wraps a new,
 * unattached LatencyStats instead, so a channel property never returns null.
 */
namespace ImageAnalysis
{
    using Diagnostics2;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using ChannelStatistics;
    using Metrics;
    using Resources2;
    using gf;
    using gg;
    using gh;
    using gi;
    using App.Rendering;

    /// <summary>
    /// Wraps an image descriptor and provides
    /// properties accessible at design-time.
    /// </summary>
    public sealed partial class ImageInfo
    {
        /// <summary>
        /// Stored as object and cast to ImageDescriptor at each use; the constructor only takes an
        /// ImageDescriptor, so the casts hold.
        /// </summary>
        private readonly object descriptor;

        /// <summary>
        /// As in ChannelStatistic, Halt and RegisterInstance run before the descriptor is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public ImageInfo(ImageDescriptor descriptor)
        {
            Halt();
            RegisterInstance(this);
            this.descriptor = descriptor;
        }

        /// <summary>
        /// The numeric prefixes in the category names place "0: General" ahead of "1: Channels"
        /// when categories are sorted by name.
        /// </summary>
        [Category( "0: General" )]
        public SourceKind Source { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadSource(descriptor); } }

        [Category( "0: General" )]
        public ImageOptions Info { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadInfo(descriptor); } }

        [Category( "0: General" )]
        public Rectangle Bounds { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadBounds(descriptor); } }

        [Category( "0: General" )]
        public ProcessingStage Stage { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadStage(descriptor); } }

        [Category( "0: General" )]
        public ChannelMode Layout { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadLayout(descriptor); } }

        [Category( "0: General" )]
        public int Width { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadWidth(descriptor); } }

        [Category( "0: General" )]
        public int Height { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadHeight(descriptor); } }

        [Category( "0: General" )]
        public long DataSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadDataSize(descriptor); } }

        [Category( "0: General" )]
        public int BitDepth { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadBitDepth(descriptor); } }

        [Category( "0: General" )]
        public int ChannelCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadChannelCount(descriptor); } }

        /// <summary>
        /// Returns the first channel whose name matches exactly, because the comparison is string
        /// ==, which is ordinal and case-sensitive. For channels named A, B, B, asking for B stops
        /// at index 1. Duplicates after the first match are never reached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private ChannelStatistic GetChannel( string name )
        {
            // CountChannels casts Channels to List<LatencyStats>, and the count is read again on
            // every pass.
            for ( int index = 0; index < CountChannels(((ImageDescriptor)descriptor).Channels); index++ )
            {
                if ( NamesEqual( GetChannelName(((ImageDescriptor)descriptor).Channels[ index ]), name ) ) { return new ChannelStatistic( ((ImageDescriptor)descriptor).Channels[ index ] ); }
            }

            // The fallback is never added to the descriptor. Each call with a missing name
            // therefore builds a new LatencyStats carrying only the name, with its other values at
            // whatever a new instance holds.
            LatencyStats channel = new LatencyStats();
            SetChannelName(channel, name);
            return new ChannelStatistic( channel );
        }

        /// <summary>
        /// Each read builds a new ChannelStatistic, so two reads give separate wrappers, even when
        /// both wrap the same stored channel.
        /// </summary>
        [Category( "1: Channels" )]
        public ChannelStatistic Red { [MethodImpl(MethodImplOptions.NoInlining)] get { return GetChannel( (string)LookupString(177360) ); } }

        [Category( "1: Channels" )]
        public ChannelStatistic Green { [MethodImpl(MethodImplOptions.NoInlining)] get { return GetChannel( (string)LookupString(177374) ); } }

        [Category( "1: Channels" )]
        public ChannelStatistic Alpha { [MethodImpl(MethodImplOptions.NoInlining)] get { return GetChannel( (string)LookupString(177390) ); } }

        [Category( "1: Channels" )]
        public ChannelStatistic Luminance { [MethodImpl(MethodImplOptions.NoInlining)] get { return GetChannel( (string)LookupString(177420) ); } }

        [Category( "1: Channels" )]
        public ChannelStatistic Blue { [MethodImpl(MethodImplOptions.NoInlining)] get { return GetChannel( (string)LookupString(177406) ); } }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static void Halt() { Bootstrapper.agzk(); }

        internal static void RegisterInstance(object info) { }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static SourceKind ReadSource(object source) { return ((ImageDescriptor)source).Source; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static ImageOptions ReadInfo(object source) { return ((ImageDescriptor)source).GetSourceInfo(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static Rectangle ReadBounds(object source) { return ((ImageDescriptor)source).GetBounds(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static ProcessingStage ReadStage(object source) { return ((ImageDescriptor)source).Stage; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static ChannelMode ReadLayout(object source) { return ((ImageDescriptor)source).GetOriginInfo(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadWidth(object source) { return ((ImageDescriptor)source).Width; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadHeight(object source) { return ((ImageDescriptor)source).Height; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static long ReadDataSize(object source) { return ((ImageDescriptor)source).GetLength(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadBitDepth(object source) { return ((ImageDescriptor)source).BitDepth; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadChannelCount(object source) { return ((ImageDescriptor)source).GetLevel(); }

        /// <summary>
        /// Maps a numeric id to the channel name used by the channel properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object LookupString(int source) { return ResourceStrings.agwv(source); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetChannelName(object source) { return ((LatencyStats)source).Name; }

        /// <summary>
        /// Both arguments are cast to string before the == comparison, so two null names also count
        /// as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static bool NamesEqual( object source, object other) { return (string)source == (string)other; }

        /// <summary>
        /// Throws InvalidCastException unless the channel collection is exactly a
        /// List&lt;LatencyStats&gt;.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static int CountChannels(object source) { return ((List<LatencyStats>)source).Count; }

        /// <summary>
        /// Sets the name on the fallback channel only, so its wrapper reports the name that was
        /// asked for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void SetChannelName( object source, object other) { ((LatencyStats)source).Name = (string)other; }
    }
}

/*
 * Exposes one LatencyStats object through read-only members so a design-time view can display its
 * figures. The constructor runs Halt and RegisterInstance and then stores the source as a plain
 * object. Every public member forwards to a matching static Read helper, which casts that object
 * back to LatencyStats and returns one of its values. Nothing is cached, so each read reflects the
 * source's state at that moment.
 */
namespace ChannelStatistics
{
    using Diagnostics2;
    using System.Runtime.CompilerServices;
    using Metrics;

    /// <summary>
    /// Wraps the channel statistics and provides
    /// properties accessible at design-time.
    /// </summary>
    public sealed partial class ChannelStatistic
    {
        /// <summary>
        /// Held as object and cast back in every Read helper; the constructor only accepts a
        /// LatencyStats, so these casts hold. No null check is made, so a null source fails only
        /// when a member is first read.
        /// </summary>
        private readonly object statistics;

        /// <summary>
        /// Halt and RegisterInstance both run before the field is assigned, so neither can see the
        /// source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public ChannelStatistic( LatencyStats source)
        {
            Halt();
            RegisterInstance(this);
            statistics = source;
        }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get { return (string)ReadName(statistics); } }

        /// <summary>
        /// Written as methods rather than properties, SampleCount, P25, P75, Sum, SumSquares,
        /// Variance and Skewness are not listed among the properties a property grid shows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public long SampleCount() { return ReadSampleCount(statistics); }

        public int Min { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadMin(statistics); } }

        public int Max { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadMax(statistics); } }

        public double Mean { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadMean(statistics); } }

        public double StdDev { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadStdDev(statistics); } }

        public int Median { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadMedian(statistics); } }

        public int P1 { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadP1(statistics); } }

        /// <summary>
        /// Returns whatever ReadP25 yields, which is the source's GetP5 result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public int P25() { return ReadP25(statistics); }

        /// <summary>
        /// Returns whatever ReadP75 yields, which is the source's GetP95 result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public int P75() { return ReadP75(statistics); }

        public int P99 { [MethodImpl(MethodImplOptions.NoInlining)] get { return ReadP99(statistics); } }

        /// <summary>
        /// Returns the source's GetSlowTotal result, through ReadSum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public long Sum() { return ReadSum(statistics); }

        /// <summary>
        /// Returns the source's GetFastTotal result, through ReadSumSquares.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public long SumSquares() { return ReadSumSquares(statistics); }

        /// <summary>
        /// Returns the source's GetSlowPercent result, through ReadVariance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public double Variance() { return ReadVariance(statistics); }

        /// <summary>
        /// Returns the source's GetFastPercent result, through ReadSkewness.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public double Skewness() { return ReadSkewness(statistics); }

        /// <summary>
        /// Delegates entirely to Bootstrapper.agzk and is called at the start of the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void Halt() { Bootstrapper.agzk(); }

        internal static void RegisterInstance(object statistic) { }

        /// <summary>
        /// Each Read helper takes the stored object, casts it to LatencyStats and returns a single
        /// member. An object of any other type would throw InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static object ReadName(object source) { return ((LatencyStats)source).Name; }

        /// <summary>
        /// The sample count comes from the source's GetTotal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static long ReadSampleCount(object source) { return ((LatencyStats)source).GetTotal(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadMin(object source) { return ((LatencyStats)source).Min; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadMax(object source) { return ((LatencyStats)source).Max; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ReadMean(object source) { return ((LatencyStats)source).Mean; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ReadStdDev(object source) { return ((LatencyStats)source).StdDev; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadMedian(object source) { return ((LatencyStats)source).Median; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadP1(object source) { return ((LatencyStats)source).P1; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadP25(object source) { return ((LatencyStats)source).GetP5(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadP75(object source) { return ((LatencyStats)source).GetP95(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static int ReadP99(object source) { return ((LatencyStats)source).P99; }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static long ReadSum(object source) { return ((LatencyStats)source).GetSlowTotal(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static long ReadSumSquares(object source) { return ((LatencyStats)source).GetFastTotal(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ReadVariance(object source) { return ((LatencyStats)source).GetSlowPercent(); }

        [MethodImpl(MethodImplOptions.NoInlining)] internal static double ReadSkewness(object source) { return ((LatencyStats)source).GetFastPercent(); }
    }
}

/*
 * Holds a named, tinted set of three long arrays plus counts, extremes, mean, spread, percentiles
 * and totals, each exposed through a plain property or a get/set method pair with no checks. Only
 * GetSlowPercent and GetFastPercent compute anything, dividing the slow or fast total by the total
 * count. The constructor runs the diagnostics bootstrapper, then sets an empty name, a gray tint
 * and three empty arrays; every numeric field starts at zero. Setting one value never recomputes
 * another, so callers must keep the counts, totals and statistics consistent themselves.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Metrics
{
    public sealed partial class LatencyStats
    {
        /// <summary>
        /// Starts as string.Empty, but the Name setter accepts null.
        /// </summary>
        private string name;
        private Color color;
        /// <summary>
        /// Reached through GetSamples/SetSamples; the array reference itself is stored and
        /// returned, so writes into it by a caller show up here.
        /// </summary>
        private long[] red;
        /// <summary>
        /// Reached through GetBuffer/SetBuffer, with the same shared-reference behaviour.
        /// </summary>
        private long[] green;
        /// <summary>
        /// Reached through GetHistory/SetHistory, with the same shared-reference behaviour.
        /// </summary>
        private long[] blue;
        /// <summary>
        /// Reached through GetLowCount/SetLowCount, not through the Min property, which reads
        /// pixelMin.
        /// </summary>
        private int min;
        /// <summary>
        /// Reached through GetHighCount/SetHighCount, not through the Max property, which reads
        /// pixelMax.
        /// </summary>
        private int max;
        /// <summary>
        /// Denominator of both percent methods; while it is zero they return 0.
        /// </summary>
        private long totalCount;
        private int pixelMin;
        private int pixelMax;
        private double mean;
        private double stdDev;
        private int median;
        /// <summary>
        /// p1 and p99 are properties while p5 and p95 use GetP5/SetP5 and GetP95/SetP95.
        /// </summary>
        private int p1;
        private int p5;
        private int p95;
        private int p99;
        private int tailCount;
        private long sum;
        /// <summary>
        /// Numerator of GetSlowPercent, set independently of totalCount and fastTotal.
        /// </summary>
        private long slowTotal;
        /// <summary>
        /// Numerator of GetFastPercent, set independently of totalCount and slowTotal.
        /// </summary>
        private long fastTotal;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.name = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Color GetTint()
        {
            return this.color;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTint(Color value)
        {
            this.color = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long[] GetSamples()
        {
            return this.red;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSamples(long[] value)
        {
            this.red = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long[] GetBuffer()
        {
            return this.green;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBuffer(long[] value)
        {
            this.green = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long[] GetHistory()
        {
            return this.blue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHistory(long[] value)
        {
            this.blue = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetLowCount()
        {
            return this.min;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLowCount(int value)
        {
            this.min = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHighCount()
        {
            return this.max;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHighCount(int value)
        {
            this.max = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetTotal()
        {
            return this.totalCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTotal(long value)
        {
            this.totalCount = value;
        }

        public int Min
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.pixelMin;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.pixelMin = value;
            }
        }

        public int Max
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.pixelMax;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.pixelMax = value;
            }
        }

        public double Mean
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mean;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.mean = value;
            }
        }

        public double StdDev
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.stdDev;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.stdDev = value;
            }
        }

        public int Median
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.median;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.median = value;
            }
        }

        public int P1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.p1;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.p1 = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetP5()
        {
            return this.p5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetP5(int value)
        {
            this.p5 = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetP95()
        {
            return this.p95;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetP95(int value)
        {
            this.p95 = value;
        }

        public int P99
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.p99;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.p99 = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetTailCount()
        {
            return this.tailCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTailCount(int value)
        {
            this.tailCount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetSum()
        {
            return this.sum;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSum(long value)
        {
            this.sum = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetSlowTotal()
        {
            return this.slowTotal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSlowTotal(long value)
        {
            this.slowTotal = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetFastTotal()
        {
            return this.fastTotal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFastTotal(long value)
        {
            this.fastTotal = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetSlowPercent()
        {
            // The zero check avoids double division by zero, which would give NaN or infinity; the
            // value is converted to double before scaling, so a total of 200 with a slow total of
            // 25 gives 25 * 100.0 / 200 = 12.5.
            if (this.GetTotal() != 0)
            {
                // No clamping: a slow total of 300 over a total of 200 yields 150.
                return (double)this.GetSlowTotal() * 100.0 / this.GetTotal();
            }
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetFastPercent()
        {
            if (this.GetTotal() != 0)
            {
                // Slow and fast percentages need not add up to 100, since both totals are stored
                // separately.
                return (double)this.GetFastTotal() * 100.0 / this.GetTotal();
            }
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LatencyStats()
        {
            // Runs first, so the bootstrapper has been called before any default below is
            // assigned.
            Initialize(this);
            this.Name = string.Empty;
            this.SetTint(GetDefaultTint());
            // Empty arrays rather than null let callers read Length at once, until a setter stores
            // null.
            this.SetSamples(new long[0]);
            this.SetBuffer(new long[0]);
            this.SetHistory(new long[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize(LatencyStats stats)
        {
            // Invoked on every construction; the stats argument is not read.
            Diagnostics2.Bootstrapper.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Color GetDefaultTint()
        {
            return Color.Gray;
        }
    }
}

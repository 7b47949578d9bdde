// Stand-in for AForge.NET's AForge.Math.Histogram: counts per value (bin index = value) and their
// statistics, computed from the counts. The callers read the counts as long[].
namespace AForge.Math
{
    public class Histogram
    {
        public Histogram(long[] values)
        {
            Values = values;
            long total = 0;
            double sum = 0;
            Min = -1;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == 0)
                    continue;
                if (Min < 0)
                    Min = i;
                Max = i;
                total += values[i];
                sum += (double)i * values[i];
            }
            if (Min < 0)
                Min = 0;
            TotalCount = total;
            if (total == 0)
                return;
            Mean = sum / total;
            double squares = 0;
            long cumulative = 0;
            bool medianFound = false;
            for (int i = 0; i < values.Length; i++)
            {
                double delta = i - Mean;
                squares += delta * delta * values[i];
                cumulative += values[i];
                if (!medianFound && cumulative * 2 >= total)
                {
                    Median = i;
                    medianFound = true;
                }
            }
            StdDev = System.Math.Sqrt(squares / total);
        }

        public long[] Values { get; }
        public long TotalCount { get; }
        public double Mean { get; }
        public double StdDev { get; }
        public int Median { get; }
        /// <summary>The lowest and highest values that occur (0 when none does).</summary>
        public int Min { get; }
        public int Max { get; }
    }
}

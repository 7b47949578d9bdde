/*
 * Builds 7x7 weight kernels by blending rows of a 125-entry table, and builds 5x5 Gaussian
 * kernels. Each filtering stage copies its arguments and clamped settings into a job object, then
 * runs one of that object's row methods across all rows with Parallel.For. The stages with a
 * strength setting copy source to destination and stop when the strength clamps to zero. Integer
 * helpers pack values into a log-like code, choose one of eight indices, and interpolate in fixed
 * point.
 */
using System;
using System.Threading.Tasks;
using App.Support;

namespace ImageFilters
{
    internal static partial class GuidedFilter
    {
        /// <summary>
        /// Needs an int array of at least 8 entries, paired as (0,1), (4,6), (2,3) and (5,7). A
        /// pair scores the packed code of its own max plus the packed mins of the other three
        /// pairs. Ties go to the later pair, and within the winning pair the first index wins ties.
        /// Example with [10,20,5,5,5,5,5,5]: the first pair scores 68+36+36+36=176 and each other
        /// pair scores 160, so it returns 1.
        /// </summary>
        private static int ClassifyRegion(object e)
        {
            int[] values = (int[])e;

            int maxFirst = MaxInt(values[0], values[1]);
            int minFirst = MinInt(values[0], values[1]);
            int maxSecond = MaxInt(values[4], values[6]);
            int minSecond = MinInt(values[4], values[6]);
            int maxThird = MaxInt(values[2], values[3]);
            int minThird = MinInt(values[2], values[3]);
            int maxFourth = MaxInt(values[5], values[7]);
            int minFourth = MinInt(values[5], values[7]);

            int firstScore = CombineFourValues(maxFirst, minSecond, minThird, minFourth);
            int secondScore = CombineFourValues(maxSecond, minFirst, minThird, minFourth);
            int thirdScore = CombineFourValues(maxThird, minFirst, minSecond, minFourth);
            int fourthScore = CombineFourValues(maxFourth, minFirst, minSecond, minThird);

            if (firstScore > secondScore && firstScore > thirdScore && firstScore > fourthScore)
                return values[1] > values[0] ? 1 : 0;

            if (secondScore > thirdScore && secondScore > fourthScore)
                return values[6] > values[4] ? 6 : 4;

            if (thirdScore > fourthScore)
                return values[3] > values[2] ? 3 : 2;

            return values[7] > values[5] ? 7 : 5;
        }

        private static int CombineFourValues(int e, int h, int i, int j)
        {
            return PackBlockCode(e) + PackBlockCode(h) + PackBlockCode(i) + PackBlockCode(j);
        }

        /// <summary>
        /// Returns 16 times the position of the highest set bit, plus the four bits just below it.
        /// The position is capped at 10, and inputs below 1 count as 1. Example: 100 is 1100100, so
        /// the top bit is 6 and the next four bits are 1001. That gives 96+9=105, and 1 gives 0.
        /// </summary>
        private static int PackBlockCode(int e)
        {
            int value = MaxInt(1, e);
            int exponent = 10;
            while (exponent > 0 && (value >> exponent) == 0)
                exponent--;

            // The shift puts the leading bit at bit 11, and mask 1920 keeps bits 7 to 10.
            int mantissa = (value << (11 - exponent)) & 1920;
            return (mantissa >> 7) + (exponent << 4);
        }

        /// <summary>
        /// Returns lowValue or highValue outside the range. Inside it, the weighted sum is not
        /// divided by upper-lower, so scale/2^shift has to supply that division. Example with range
        /// 0..10, values 0..100, position 5 and the pair from ComputeScaledPair(10), which is shift
        /// 11 and scale 205: (500*205+1024)&gt;&gt;11 gives 50.
        /// </summary>
        private static int InterpolateValue(int lower, int upper, int lowValue, int highValue, int position, int shift, int scale)
        {
            if (position <= lower)
                return lowValue;
            if (position >= upper)
                return highValue;

            int weighted = (position - lower) * highValue + (upper - position) * lowValue;
            int rounding = shift > 0 ? 1 << (shift - 1) : 0;
            return (weighted * scale + rounding) >> shift;
        }

        /// <summary>
        /// Finds the largest bit count up to 22 where round(2^bits/divisor) fits in a byte.
        /// Example: divisor 10 gives shift 11 and multiplier 205, and divisor 1 gives 7 and 128. A
        /// zero divisor throws. Very large divisors can yield multiplier 0 at shift 22.
        /// </summary>
        private static void ComputeScaledPair(int divisor, out int shift, out int multiplier)
        {
            shift = 0;
            multiplier = 0;

            for (int bits = 22; bits >= 0; bits--)
            {
                long scaled = ((1L << bits) + divisor / 2) / divisor;
                if (scaled <= 255L)
                {
                    shift = bits;
                    multiplier = (int)scaled;
                    return;
                }
            }
        }

        /// <summary>
        /// Slot 0 is built from ReservedSlotOne at level e. Slots 1 to 8 come from the first eight
        /// entries of ReservedSlotTwo at level h.
        /// </summary>
        private static double[][] CreateKernelBank(int e, int h)
        {
            double[][] kernels = new double[9][];
            kernels[0] = (double[])CalculateWeightMatrix(RuntimeUtilities.ReservedSlotOne, e);

            for (int index = 0; index < 8; index++)
                kernels[index + 1] = (double[])CalculateWeightMatrix(((object[])RuntimeUtilities.ReservedSlotTwo)[index], h);

            return kernels;
        }

        /// <summary>
        /// The table holds five rows of 25 entries. The row chosen by level h is blended with the
        /// next row in 1/256 steps.
        /// </summary>
        private static double[] CalculateWeightMatrix(object e, int h)
        {
            const int expectedLength = 125;

            if (e == null || ((Array)e).Length != expectedLength)
                throw new ArgumentException((string)GetLookupObject(149918), (string)GetLookupObject(150016));

            int[] table = (int[])e;
            int level = MaxInt(0, MinInt(256, h));
            // Example: h=100 gives 400/256=1, so rows 1 and 2 are used with fraction 400-256=144.
            // An h of 256 uses row 4 alone with fraction 0.
            int lowerIndex = level * 4 / 256;
            int upperIndex = MinInt(4, lowerIndex + 1);
            int fraction = level * 4 - 256 * lowerIndex;

            int[] blended = new int[25];
            for (int index = 0; index < blended.Length; index++)
            {
                int value = fraction * table[upperIndex * blended.Length + index]
                    + (256 - fraction) * table[lowerIndex * blended.Length + index];
                // Rounds to the nearest integer, with halves rounded away from zero for both
                // signs.
                blended[index] = value < 0 ? -((-value + 128) >> 8) : (value + 128) >> 8;
            }

            // The 25 blended values fill rows 0 to 2 and the first four cells of row 3 of a 7x7
            // grid. Those four cells reach the center at index 24.
            double[] weights = new double[49];
            for (int index = 0; index < blended.Length; index++)
                weights[index] = blended[index];

            // Mirrors each cell through the center, so the kernel is symmetric under a 180-degree
            // rotation. Row 3 runs from column 6 downward so that columns 0 to 2 are read before
            // anything in that row is overwritten.
            for (int row = 3; row < 7; row++)
            {
                for (int column = 6; column >= 0; column--)
                    weights[row * 7 + column] = weights[(6 - row) * 7 + (6 - column)];
            }

            double sum = 0d;
            for (int index = 0; index < weights.Length; index++)
                sum += weights[index];

            // When the sum is not positive, the center becomes 1 and the divisor becomes 1. The
            // other weights stay as blended.
            if (sum <= 0d)
            {
                weights[24] = 1d;
                sum = 1d;
            }

            for (int index = 0; index < weights.Length; index++)
                weights[index] /= sum;

            return weights;
        }

        /// <summary>
        /// Each row index is handed to FilterJob.ComposeRow, and every row shares the same buffers
        /// and kernel bank.
        /// </summary>
        private static void ExecuteParallelFilter(object e, object h, int i, int j, object o, object x)
        {
            FilterJob job = new FilterJob();
            job.width = i;
            job.source = (double[])e;
            job.height = j;
            job.kernels = (double[][])x;
            job.guide = (GuideBuffers)o;
            job.destination = (double[])h;
            Parallel.For(0, job.height, new Action<int>(job.ComposeRow));
        }

        private static void ConfigureFilterState(object e, object h, object i, int j, int o, object x, object y,
            int @as, int by, float @do, int dx, int dy, int @if)
        {
            CorrectionEstimator estimator = new CorrectionEstimator();
            estimator.width = j;
            estimator.guide = (GuideBuffers)x;
            estimator.kernels = (double[][])y;
            estimator.guideLuminance = (double[])i;
            estimator.height = o;
            estimator.source = (double[])e;
            estimator.destination = (double[])h;
            // The percent setting is clamped to 0..100 and becomes a fraction from 0 to 1.
            estimator.strength = MaxInt(0, MinInt(100, @as)) / 100d;

            if (estimator.strength <= 0d)
            {
                CopyArray(estimator.source, estimator.destination, estimator.source.Length);
                return;
            }

            double rangeSigma = MaxInt(1, MinInt(1024, by));
            estimator.rangeDenominator = 2d * rangeSigma * rangeSigma;

            double consistency = MaxDouble(0d, MinDouble(0.5, @do));
            estimator.correctionConsistencyEnabled = consistency > 0d;
            // When consistency is zero the denominator is set to 1, which avoids dividing by zero.
            estimator.correctionDenominator = estimator.correctionConsistencyEnabled ? 2d * consistency * consistency : 1d;
            estimator.oppositeCorrectionWeight = MaxInt(0, MinInt(100, dx)) / 100d;
            estimator.correctionSupportLow = MaxInt(0, MinInt(99, dy)) / 100d;
            // The upper support is kept at least 0.01 above the lower one. Example: dy=80 and
            // @if=50 give a low of 0.80 and a high of max(0.81, 0.50)=0.81.
            estimator.correctionSupportHigh = MaxDouble(estimator.correctionSupportLow + 0.01, MaxInt(1, MinInt(100, @if)) / 100d);
            estimator.correctionDeadZone = MaxDouble(0.001, consistency * 0.25);

            Parallel.For(0, estimator.height, new Action<int>(estimator.EstimateCorrectionRow));
        }

        /// <summary>
        /// For the saturated values, o+x+y always equals 1 algebraically. Example with first 0.2,
        /// shared 0.5 and last 0.5: o=0.4, x=0.2, y=0.4.
        /// </summary>
        private static void SplitChannelWeights(double e, double h, double i, double j, out double o, out double x, out double y)
        {
            double first = Saturate(e);
            double shared = Saturate(h) * Saturate(i);
            double last = Saturate(j);

            o = (1d - first) * (1d - shared);
            x = (1d - first) * shared * (1d - last);
            y = first + (1d - first) * shared * last;
        }

        /// <summary>
        /// The 5x5 weights are stored row-major and left unnormalized, so the center weight is
        /// always 1. The only caller shown clamps sigma to at least 0.1 first.
        /// </summary>
        private static double[] BuildGaussianKernel(double e)
        {
            double denominator = 2d * e * e;
            double[] kernel = new double[25];
            int index = 0;

            for (int row = -2; row <= 2; row++)
            {
                for (int column = -2; column <= 2; column++)
                    kernel[index++] = ExpDouble(-(column * column + row * row) / denominator);
            }

            return kernel;
        }

        /// <summary>
        /// Sigma is clamped to 0.1..4 and the kernel is normalized to sum 1. The guide buffer
        /// matches the luminance length, and each row is filled by ConvolveLuminanceRow in
        /// parallel.
        /// </summary>
        private static double[] BuildGuideKernel(object e, int h, int i, float j)
        {
            KernelJob job = new KernelJob();
            job.originalLuminance = (double[])e;
            job.width = h;
            job.height = i;

            double sigma = MaxDouble(0.1, MinDouble(4d, j));
            double denominator = 2d * sigma * sigma;

            job.kernel = new double[25];
            double sum = 0d;
            int index = 0;

            for (int row = -2; row <= 2; row++)
            {
                for (int column = -2; column <= 2; column++)
                {
                    double weight = ExpDouble(-(column * column + row * row) / denominator);
                    job.kernel[index++] = weight;
                    sum += weight;
                }
            }

            for (int k = 0; k < job.kernel.Length; k++)
                job.kernel[k] /= sum;

            job.guide = new double[job.originalLuminance.Length];
            Parallel.For(0, job.height, new Action<int>(job.ConvolveLuminanceRow));
            return job.guide;
        }

        private static void ApplyRangeFilter(object e, object h, object i, int j, int o, int x, int y, float @as)
        {
            BilateralFilter filter = new BilateralFilter();
            filter.source = (double[])e;
            filter.width = j;
            filter.guideLuminance = (double[])i;
            filter.height = o;
            filter.destination = (double[])h;
            filter.strength = MaxInt(0, MinInt(100, x)) / 100d;

            if (filter.strength <= 0d)
            {
                CopyArray(filter.source, filter.destination, filter.source.Length);
                return;
            }

            // The range sigma is clamped to 1..1024, so the denominator 2σ² runs from 2 to
            // 2,097,152.
            double rangeSigma = MaxInt(1, MinInt(1024, y));
            filter.rangeDenominator = 2d * rangeSigma * rangeSigma;

            double spatialSigma = MaxDouble(0.1, MinDouble(4d, @as));
            filter.spatialWeights = (double[])BuildGaussianKernel(spatialSigma);

            Parallel.For(0, filter.height, new Action<int>(filter.ApplyRow));
        }
    }
}

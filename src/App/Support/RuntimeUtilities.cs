using System;

namespace App.Support
{
    /// <summary>
    /// Kernel tables of the guided sharpen (GuidedFilter.CreateKernelBank). Each table holds five
    /// layers of 25 integer taps, from light to strong smoothing; a layer is the upper half of a
    /// point-symmetric 7x7 kernel in row-major order, ending at the centre tap (row 3, column 3).
    /// ReservedSlotOne is isotropic; ReservedSlotTwo holds one elongated kernel per edge feature
    /// of GuidedFilter.ExtractEdgeFeatures (vertical, horizontal, diagonal, anti-diagonal, steep
    /// falling, shallow falling, shallow rising, steep rising), stretched along the edge that the
    /// feature measures across.
    /// </summary>
    internal static class RuntimeUtilities
    {
        private const int Layers = 5;
        private const int Taps = 25;
        private const double TapScale = 1024d;

        /// <summary>Edge orientation, in degrees from the x axis with y pointing down, per feature.</summary>
        private static readonly double[] FeatureOrientations = { 0d, 90d, 135d, 45d, 157.5d, 112.5d, 67.5d, 22.5d };

        internal static readonly int[] ReservedSlotOne = BuildTable(layer => 0.5 + 0.4 * layer, layer => 0.5 + 0.4 * layer, 0d);

        internal static readonly object[] ReservedSlotTwo = BuildDirectionalTables();

        private static object[] BuildDirectionalTables()
        {
            object[] tables = new object[FeatureOrientations.Length];
            for (int feature = 0; feature < tables.Length; feature++)
                tables[feature] = BuildTable(layer => 0.8 + 0.5 * layer, layer => 0.5 + 0.1 * layer, FeatureOrientations[feature] * Math.PI / 180d);
            return tables;
        }

        private static int[] BuildTable(Func<int, double> sigmaAlong, Func<int, double> sigmaAcross, double angle)
        {
            int[] table = new int[Layers * Taps];
            double cosine = Math.Cos(angle);
            double sine = Math.Sin(angle);
            for (int layer = 0; layer < Layers; layer++)
            {
                double along = sigmaAlong(layer);
                double across = sigmaAcross(layer);
                for (int tap = 0; tap < Taps; tap++)
                {
                    int dx = tap % 7 - 3;
                    int dy = tap / 7 - 3;
                    double u = dx * cosine + dy * sine;
                    double v = -dx * sine + dy * cosine;
                    table[layer * Taps + tap] = (int)Math.Round(TapScale * Math.Exp(-0.5 * (u * u / (along * along) + v * v / (across * across))));
                }
            }
            return table;
        }
    }
}

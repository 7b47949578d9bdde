/*
 * Converts a bitmap into a 256-bin luminance histogram plus summary figures. ComputeOtsuThreshold
 * walks every pixel once, accumulating bin counts, sum, sum of squares and extremes, then fills a
 * Metrics.LatencyStats. Its percentile fields come from FindPercentileBin's cumulative scan.
 * GetHistogramCount and GetHistogramRow read entries by index from SeriesTotals and SeriesValues.
 */
using System.Drawing;

namespace App.Docking2
{
   public partial class HistogramPanel : WeifenLuo.WinFormsUI.Docking.DockContent
   {
      // Builds brightness statistics from the luminance of every pixel
      private Metrics.LatencyStats ComputeOtsuThreshold(Bitmap bitmap)
      {
         if (bitmap == null)
            return null;

         long[] histogram = new long[256];
         long count = 0L;
         double sum = 0d;
         double sumOfSquares = 0d;
         int minimum = 255;
         int maximum = 0;

         for (int y = 0; y < GetImageHeight(bitmap); y++)
         {
            for (int x = 0; x < GetImageWidth(bitmap); x++)
            {
               Color pixel = GetBitmapPixel(bitmap, x, y);
               // Rec. 601 luma weights; pure red (255,0,0) gives 0.299*255 = 76.245, rounded to
               // 76, and the clamps keep rounding inside 0..255.
               int gray = (int)RoundValue(0.299 * pixel.R + 0.587 * pixel.G + 0.114 * pixel.B);
               if (gray < 0)
                  gray = 0;
               if (gray > 255)
                  gray = 255;

               histogram[gray]++;
               count++;
               sum += gray;
               // gray*gray is at most 65025, so the int product cannot overflow.
               sumOfSquares += gray * gray;

               if (gray < minimum)
                  minimum = gray;
               if (gray > maximum)
                  maximum = gray;
            }
         }

         Metrics.LatencyStats stats = new Metrics.LatencyStats();
         SetName(stats, LookupString(174960));
         SetBaseColor(stats, ((Color[])ChannelColors)[3]);
         SetValues(stats, histogram);
         SetSortedValues(stats, histogram);
         SetTotal(stats, count);
         SetBinCount(stats, 0);
         SetSampleTotal(stats, 255);

         // A zero-pixel bitmap returns here with minimum, maximum, mean and percentiles left
         // unset.
         if (count <= 0L)
            return stats;

         SetMinimum(stats, minimum);
         SetMaximum(stats, maximum);
         SetMean(stats, sum / count);
         // Variance is E[x²] minus mean²; floating error can push it slightly negative, hence
         // MaxOf before the square root.
         double variance = sumOfSquares / count - GetMean(stats) * GetMean(stats);
         SetStdDev(stats, SquareRoot(MaxOf(0d, variance)));
         SetMedian(stats, FindPercentileBin(histogram, count, 50));
         SetPercentile1(stats, FindPercentileBin(histogram, count, 1));
         SetQuartileLow(stats, FindPercentileBin(histogram, count, 5));
         SetQuartileHigh(stats, FindPercentileBin(histogram, count, 95));
         SetPercentile99(stats, FindPercentileBin(histogram, count, 99));
         SetPercentile95(stats, FindPeakIndex(histogram));
         SetSum(stats, GetPeakLevel(stats) >= 0 ? histogram[GetPeakLevel(stats)] : 0L);
         SetSumOfSquares(stats, histogram[0]);
         SetRange(stats, histogram[255]);
         return stats;
      }

      // Returns the first bin at which the cumulative count reaches the given percent of the total
      private int FindPercentileBin(long[] histogram, long total, int percent)
      {
         if (total <= 0L)
            return 0;

         // With total 10 and percent 95, ceiling(9.5) gives 10, so the bin holding the tenth pixel
         // is returned; percent 0 gives target 0, raised to 1 so the first nonempty bin is
         // returned.
         long target = (long)CeilingValue(total * (percent / 100d));
         if (target < 1L)
            target = 1L;

         long cumulative = 0L;
         for (int bin = 0; bin < histogram.Length; bin++)
         {
            cumulative += histogram[bin];
            if (cumulative >= target)
               return bin;
         }
         // Reached only when the bins sum to less than total.
         return histogram.Length - 1;
      }

      private long GetHistogramCount(int index)
      {
         return ((long[])SeriesTotals)[index];
      }

      private long[] GetHistogramRow(int index)
      {
         return (long[])((object[])SeriesValues)[index];
      }
   }
}

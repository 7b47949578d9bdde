/*
 * Demosaics a Bayer-style raw float image into red, green and blue planes through four row passes,
 * each run with Parallel.For or a serial loop depending on image size. A DemosaicWorker holds the
 * dimensions, the arrays and the lookup tables, so the parallel row callbacks share one state. The
 * passes go in a fixed order: scatter raw samples into an interleaved four-slot buffer, blend
 * neighbours through a 16x16 lookup table, estimate green from directional gradients, then filter
 * scanlines. A tiled transform finishes the work.
 */
using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        private static void DecodeImageLayers(object rawData, int width, int height, int pattern, object red, object green, object blue, object image)
        {
            // The arrays arrive typed as object and are cast here, so an argument of the wrong
            // type throws InvalidCastException before any work is done.
            DemosaicWorker worker = new DemosaicWorker();
            worker.width = width;
            worker.pattern = pattern;
            worker.image = (float[])image;
            worker.rawData = (float[])rawData;
            worker.green = (float[])green;
            worker.red = (float[])red;
            worker.blue = (float[])blue;
            worker.height = height;

            // Scans the 2x2 pattern cell and returns with no output if any position maps to code 3
            // from GetMosaicColor. The colour planes are then left exactly as they were passed in.
            for (int y = 0; y < 2; y++)
            {
                for (int x = 0; x < 2; x++)
                {
                    if (GetMosaicColor(y, x, worker.pattern) == 3)
                        return;
                }
            }

            // The tables depend only on width and pattern, and the later passes read all four
            // parts of the returned node.
            CacheNode node = (CacheNode)BuildVngTables(worker.width, worker.pattern);
            worker.lcode = (int[,,])node.Source;
            worker.mul = (float[,,])node.Target;
            worker.csum = (float[,,])node.Scratch;
            worker.code = (int[][][])node.Output;

            // Each pixel has four float slots, so a 100x50 image clears 20000 floats; slots the
            // scatter pass never writes stay zero.
            int size = worker.width * worker.height * 4;
            ClearArray(worker.image, 0, size);

            // This single decision picks parallel or serial execution for all four passes below.
            bool result = ShouldParallelize(worker.width, worker.height);

            // spread the raw samples into their colour slots
            if (result)
            {
                Parallel.For(0, worker.height, worker.MapRow);
            }
            else
            {
                for (int row = 0; row < worker.height; row++)
                {
                    int offset = row * worker.width;

                    for (int col = 0; col < worker.width; col++)
                    {
                        int index = offset + col;
                        // Each raw sample goes into exactly one of the pixel's four slots, chosen
                        // by its position in the pattern.
                        int channel = GetMosaicColorOfFour(row, col, worker.pattern);
                        worker.image[index * 4 + channel] = worker.rawData[index];
                    }
                }
            }

            // weighted neighbour blending
            if (result)
            {
                // The init delegate gives each worker thread its own scratch array, the body
                // reuses it across rows, and the final delegate hands it back. Rows 0 and height-1
                // are skipped because table offsets reach neighbouring pixels.
                Parallel.For<float[]>(1, worker.height - 1,
                    DelegateCache.Instance.CreateFloatArray,
                    worker.FilterRow,
                    DelegateCache.Instance.RecycleFloatArray);
            }
            else
            {
                float[] sums = new float[4];

                for (int row = 1; row < worker.height - 1; row++)
                {
                    int offset = row * worker.width;
                    // The blend table repeats every 16 rows and columns, so row 37 uses table row
                    // 5.
                    int lutRow = row & 15;

                    for (int col = 1; col < worker.width - 1; col++)
                    {
                        sums[0] = sums[1] = sums[2] = sums[3] = 0f;

                        int pixel = (offset + col) * 4;
                        int lutCol = col & 15;
                        int index = 0;

                        // Entries 0 to 15 hold eight (offset, channel) pairs. Offsets are relative
                        // to this pixel's first slot, so they can reach slots of neighbouring
                        // pixels in the interleaved buffer.
                        for (int k = 0; k < 8; k++)
                        {
                            int source = GetCodeEntry(worker.lcode, lutRow, lutCol, index);
                            int channel = GetCodeEntry(worker.lcode, lutRow, lutCol, index + 1);
                            sums[channel] += worker.image[pixel + source] * GetWeightEntry(worker.mul, lutRow, lutCol, k);
                            index += 2;
                        }

                        // Entries 16 to 18 name the three channels that are overwritten, each with
                        // its summed value times a csum weight.
                        for (int k = 0; k < 3; k++)
                        {
                            int channel = GetCodeEntry(worker.lcode, lutRow, lutCol, index++);
                            worker.image[pixel + channel] = sums[channel] * GetWeightEntry(worker.csum, lutRow, lutCol, k);
                        }
                    }
                }
            }

            // These masks select the gradient code table by row & 7 and col & 1, so that table
            // repeats every 8 rows and 2 columns.
            worker.prow = 7;
            worker.pcol = 1;

            // gradient based interpolation
            if (result)
            {
                // The two-pixel border is skipped because gradient offsets reach two pixels away.
                Parallel.For<float[]>(2, worker.height - 2,
                    DelegateCache.Instance.CreateWideFloatArray,
                    worker.InterpolateChannel,
                    DelegateCache.Instance.RecycleWideFloatArray);
            }
            else
            {
                float[] gradients = new float[8];

                for (int row = 2; row < worker.height - 2; row++)
                {
                    int offset = row * worker.width;
                    int codeRow = row & worker.prow;

                    for (int col = 2; col < worker.width - 2; col++)
                    {
                        for (int k = 0; k < 8; k++)
                            gradients[k] = 0f;

                        int pixel = (offset + col) * 4;
                        int color = GetMosaicColorOfFour(row, col, worker.pattern);
                        int[] code = worker.code[codeRow][col & worker.pcol];
                        int tab = 0;

                        // Each record adds the absolute difference of two slots, times an integer
                        // weight, to the direction named in its fourth int; int.MaxValue ends the
                        // list.
                        while (code[tab] != int.MaxValue)
                        {
                            float diff = AbsFloat(worker.image[pixel + code[tab]] - worker.image[pixel + code[tab + 1]]) * code[tab + 2];
                            gradients[code[tab + 3]] += diff;
                            tab += 5;

                            // A -1 in the fifth int means the record is five ints long. Any other
                            // value names a second direction, and the record then takes six ints.
                            if (code[tab - 1] == -1)
                                continue;

                            gradients[code[tab - 1]] += diff;
                            tab++;
                        }
                        // This steps past the terminator to eight (neighbour offset, second
                        // offset) pairs, one per direction.
                        tab++;

                        float minValue = gradients[0];
                        float maxValue = gradients[0];

                        for (int k = 1; k < 8; k++)
                        {
                            if (gradients[k] < minValue) minValue = gradients[k];
                            if (gradients[k] > maxValue) maxValue = gradients[k];
                        }

                        // The threshold is the minimum plus half the maximum: with min 2 and max
                        // 10 it is 7, so only directions with a gradient of 7 or less contribute.
                        float threshold = minValue + maxValue * 0.5f;
                        float sameSum = 0f;
                        float otherSum = 0f;
                        float current = worker.image[pixel + color];
                        int count = 0;

                        if ((color & 1) == 0)
                        {
                            // tab advances by 2 for every direction, passing or not, so each pair
                            // stays aligned with its gradient index.
                            for (int k = 0; k < 8; k++, tab += 2)
                            {
                                if (gradients[k] <= threshold)
                                {
                                    if (code[tab + 1] != 0)
                                        sameSum += current + worker.image[pixel + code[tab + 1]];

                                    // An even colour sums the neighbour's slots 1 and 3.
                                    otherSum += worker.image[pixel + code[tab] + 1] + worker.image[pixel + code[tab] + 3];
                                    count++;
                                }
                            }
                        }
                        else
                        {
                            // This maps slot 1 to 3 and 3 to 1, so an odd colour reads the other
                            // odd slot of the neighbour.
                            color ^= 2;

                            for (int k = 0; k < 8; k++, tab += 2)
                            {
                                if (gradients[k] <= threshold)
                                {
                                    if (code[tab + 1] != 0)
                                        sameSum += current + worker.image[pixel + code[tab + 1]];

                                    otherSum += worker.image[pixel + code[tab] + color];
                                    count++;
                                }
                            }

                            // Only this odd-colour branch halves the same-colour sum before the
                            // green estimate.
                            sameSum *= 0.5f;
                        }

                        // When no direction passes the threshold, green is left as it was. MaxFloat is
                        // given 0 as its first argument together with the result.
                        if (count > 0)
                            worker.green[offset + col] = MaxFloat(0f, current + (otherSum - sameSum) / (2f * count));
                    }
                }
            }

            if (result)
            {
                // This pass leaves a three-row border at the top and bottom.
                Parallel.For(3, worker.height - 3, worker.ProcessRow);
            }
            else
            {
                for (int row = 3; row < worker.height - 3; row++)
                {
                    RunFilterScanline(worker.rawData, worker.green, worker.red, worker.blue, worker.width, worker.height, worker.pattern, row);
                }
            }

            // The tiled pass runs last, after every row pass has written the planes, with a border
            // of 3.
            RunTransformTiles(worker.width, worker.height, 3, worker.rawData, worker.red, worker.green, worker.blue, worker.pattern);
        }
    }
}

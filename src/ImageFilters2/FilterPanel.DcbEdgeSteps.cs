/*
 * Four in-place passes over a region buffer that is 212 cells per row, with three floats per cell,
 * apply weighted neighbour filters to the channels. Buffer cell (row, col) is mapped to mosaic
 * position (top - 10 + row, left - 10 + col) for GetMosaicColor. Three passes rewrite only the
 * middle float (index 1) at every second column. Each reads mask bytes to weigh vertical against
 * horizontal neighbours. BlendEdgeChannels instead rewrites floats 0 and 2 of every cell from its
 * eight surrounding cells.
 */
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SmoothLumaPass(object pixels, object weights, int height, int width, int filters, int left, int top)
        {
            // The buffer is flat, so a cell one row down is 212 cells further on and its floats
            // start at (index + stride) * 3.
            const int stride = 212;
            float[] image = (float[])pixels;
            byte[] mask = (byte[])weights;
            int colStart, rowStart, colEnd, rowEnd;
            // The loops below read mask and image cells up to two rows and two columns away, so
            // these bounds must leave that much room inside the buffer.
            ComputeRegionBounds(height, width, left, top, 2, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                // Only every second column is processed, and the parity from GetMosaicColor picks which one
                // starts each row.
                int firstCol = colStart + (GetMosaicColor(top - 10 + row, left - 10 + colStart, filters) & 1);
                int index = row * stride + firstCol;
                for (int col = firstCol; col < colEnd; col += 2, index += 2)
                {
                    // The coefficients 4, 2 (four times) and 1 (four times) sum to 16. When each
                    // mask byte is 0 or 1, weight lies in 0..16 and splits the blend below.
                    float weight = 4 * mask[index] + 2 * (mask[index + stride] + mask[index - stride] + mask[index + 1] + mask[index - 1]) + mask[index + 2 * stride] + mask[index - 2 * stride] + mask[index + 2] + mask[index - 2];
                    float west = image[(index - 1) * 3 + 1];
                    float east = image[(index + 1) * 3 + 1];
                    float north = image[(index - stride) * 3 + 1];
                    float south = image[(index + stride) * 3 + 1];
                    // Dividing by 32 normalises the blend, since the two weights total 16 and each
                    // pair has two terms. For example, with all four neighbours equal to g, (16 -
                    // w) * 2g + w * 2g = 32g, which yields g for any weight.
                    image[index * 3 + 1] = ((16f - weight) * (west + east) + weight * (north + south)) * 0.03125f;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BlendEdgeChannels(object pixels, int height, int width, int filters, int left, int top)
        {
            const int stride = 212;
            float[] image = (float[])pixels;
            int colStart, rowStart, colEnd, rowEnd;
            // Unlike the other passes, this loop visits every column, so every cell in the bounds
            // gets new outer channels.
            ComputeRegionBounds(height, width, left, top, 2, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                int index = row * stride + colStart;
                for (int col = colStart; col < colEnd; col++, index++)
                {
                    float red = 0f;
                    float green = 0f;
                    float blue = 0f;
                    for (int rowOffset = -1; rowOffset <= 1; rowOffset++)
                    {
                        for (int colOffset = -1; colOffset <= 1; colOffset++)
                        {
                            if (rowOffset == 0 && colOffset == 0)
                            {
                                continue;
                            }
                            // The centre cell is skipped, so eight neighbours contribute and 0.125
                            // below turns each sum into their mean.
                            int neighbour = (index + rowOffset * stride + colOffset) * 3;
                            red += image[neighbour];
                            green += image[neighbour + 1];
                            blue += image[neighbour + 2];
                        }
                    }
                    red *= 0.125f;
                    green *= 0.125f;
                    blue *= 0.125f;
                    float centreGreen = image[index * 3 + 1];
                    // Each outer channel keeps the neighbours' mean difference from the middle
                    // channel. For example, a red mean of 0.5, a green mean of 0.4 and a centre
                    // green of 0.6 give red 0.7.
                    red += centreGreen - green;
                    blue += centreGreen - green;
                    image[index * 3] = red;
                    image[index * 3 + 2] = blue;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FilterLumaNeighbours(object pixels, object weights, int height, int width, int filters, int left, int top)
        {
            const int stride = 212;
            float[] image = (float[])pixels;
            byte[] mask = (byte[])weights;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(height, width, left, top, 4, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                // Columns advance by two, so every visited cell in the row shares this parity. The
                // channel found for the first of them is reused for the whole row.
                int firstCol = colStart + (GetMosaicColor(top - 10 + row, left - 10 + colStart, filters) & 1);
                int index = row * stride + firstCol;
                int channel = GetMosaicColor(top - 10 + row, left - 10 + firstCol, filters);
                for (int col = firstCol; col < colEnd; col += 2, index += 2)
                {
                    float weight = 4 * mask[index] + 2 * (mask[index + stride] + mask[index - stride] + mask[index + 1] + mask[index - 1]) + mask[index + 2 * stride] + mask[index - 2 * stride] + mask[index + 2] + mask[index - 2];
                    float west = image[(index - 1) * 3 + 1];
                    float east = image[(index + 1) * 3 + 1];
                    float north = image[(index - stride) * 3 + 1];
                    float south = image[(index + stride) * 3 + 1];
                    // These same-channel samples two cells away are paired with the adjacent
                    // middle-channel samples as a difference along each axis.
                    float farWest = image[(index - 2) * 3 + channel];
                    float farEast = image[(index + 2) * 3 + channel];
                    float farNorth = image[(index - 2 * stride) * 3 + channel];
                    float farSouth = image[(index + 2 * stride) * 3 + channel];
                    // The result is the cell's own channel value plus the weighted difference term
                    // divided by 32. With flat surroundings, where adjacent middle values equal
                    // the far channel values, that term is zero and the cell's own channel value
                    // is copied through.
                    image[index * 3 + 1] = image[index * 3 + channel] + ((16f - weight) * (west + east - (farEast + farWest)) + weight * (north + south - (farNorth + farSouth))) * 0.03125f;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReweightDirectionalEdges(object pixels, object weights, int height, int width, int filters, int left, int top)
        {
            const int stride = 212;
            float[] image = (float[])pixels;
            byte[] mask = (byte[])weights;
            int colStart, rowStart, colEnd, rowEnd;
            ComputeRegionBounds(height, width, left, top, 4, out colStart, out rowStart, out colEnd, out rowEnd);
            for (int row = rowStart; row < rowEnd; row++)
            {
                int firstCol = colStart + (GetMosaicColor(top - 10 + row, left - 10 + colStart, filters) & 1);
                int index = row * stride + firstCol;
                int channel = GetMosaicColor(top - 10 + row, left - 10 + firstCol, filters);
                for (int col = firstCol; col < colEnd; col += 2, index += 2)
                {
                    // The weight is built as in the other passes, except the last two terms are
                    // summed in a different order, which does not change the result.
                    float weight = 4 * mask[index] + 2 * (mask[index + stride] + mask[index - stride] + mask[index + 1] + mask[index - 1]) + mask[index + 2 * stride] + mask[index - 2 * stride] + mask[index - 2] + mask[index + 2];
                    float colour = image[index * 3 + channel];
                    // Each direction gets three ratio estimates. The added 1 keeps every
                    // denominator at least 1 while the channel values are non-negative.
                    float vertical = (image[(index - stride) * 3 + 1] + image[(index + stride) * 3 + 1]) / (1f + 2f * colour);
                    float north = 2f * image[(index - stride) * 3 + 1] / (1f + image[(index - 2 * stride) * 3 + channel] + colour);
                    float south = 2f * image[(index + stride) * 3 + 1] / (1f + image[(index + 2 * stride) * 3 + channel] + colour);
                    float verticalSum = vertical + north + south;
                    float horizontal = (image[(index - 1) * 3 + 1] + image[(index + 1) * 3 + 1]) / (1f + 2f * colour);
                    float west = 2f * image[(index - 1) * 3 + 1] / (1f + image[(index - 2) * 3 + channel] + colour);
                    float east = 2f * image[(index + 1) * 3 + 1] / (1f + image[(index + 2) * 3 + channel] + colour);
                    float horizontalSum = horizontal + west + east;
                    // The directional sums each hold three terms, and the weights total 16, so 48
                    // normalises. With every adjacent middle value g and every channel value c,
                    // each term is 2g/(1 + 2c), and the factor is 2g/(1 + 2c).
                    colour *= (weight * verticalSum + (16f - weight) * horizontalSum) / 48f;
                    float low = MinFloat(image[(index - 1) * 3 + 1], MinFloat(image[(index + 1) * 3 + 1], MinFloat(image[(index - stride) * 3 + 1], image[(index + stride) * 3 + 1])));
                    float high = MaxFloat(image[(index - 1) * 3 + 1], MaxFloat(image[(index + 1) * 3 + 1], MaxFloat(image[(index - stride) * 3 + 1], image[(index + stride) * 3 + 1])));
                    // The scaled value goes to ClampFloat with the smallest and largest of the
                    // four adjacent middle values as bounds.
                    image[index * 3 + 1] = ClampFloat(colour, low, high);
                }
            }
        }
    }
}

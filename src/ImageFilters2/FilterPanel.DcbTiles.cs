/*
 * Demosaics one square tile of a mosaic image and writes its red, green and blue results into
 * full-size planes, and builds horizontal and vertical estimates for one scanline. ProcessRows
 * fills the tile, runs a fixed series of green and red/blue interpolation and smoothing steps,
 * then copies the interior back out. The tile and temp buffers are cleared on every call, so each
 * call depends only on source, not on leftovers from an earlier tile.
 */
using System;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessRows(int tileIndex, object tile, object work, object extra, object temp, object source, int width, int height, int pattern, int passes, bool extraPass, object red, object green, object blue, int tilesX, int tilesY)
        {
            // Tiles are numbered row by row in steps of 192 pixels; with tilesX = 4, index 5 gives
            // tileX 1, tileY 1, so left = top = 192.
            int tileX = tileIndex % tilesX;
            int tileY = tileIndex / tilesX;
            int left = tileX * 192;
            int top = tileY * 192;

            ClearArray(tile, 0, ((Array)tile).Length);
            ClearArray(temp, 0, ((Array)temp).Length);
            FillTileSamples(tile, source, width, height, pattern, left, top);

            // Only tiles touching an image border get FillEdgeMeans, with 6 as its extra argument.
            if (tileX == 0 || tileY == 0 || tileX == tilesX - 1 || tileY == tilesY - 1)
            {
                FillEdgeMeans(tile, width, height, pattern, 6, left, top);
            }

            // The work buffer holds the red/blue values saved here until RestoreRedBlue puts them
            // back near the end, so every step in between may overwrite them.
            SaveRedBlue(work, tile);
            InterpolateGreenMean(tile, width, height, pattern, left, top);

            // Each requested pass runs three green corrections followed by one direction map and
            // one smoothing step; passes of 0 or less skip the loop.
            for (int remaining = passes; remaining > 0; remaining--)
            {
                InterpolateGreenCorrected(tile, width, height, pattern, left, top);
                InterpolateGreenCorrected(tile, width, height, pattern, left, top);
                InterpolateGreenCorrected(tile, width, height, pattern, left, top);
                BuildDirectionMap(tile, temp, width, height, pattern, left, top);
                SmoothLumaPass(tile, temp, width, height, pattern, left, top);
            }

            InterpolateRedBlue(tile, width, height, pattern, left, top);
            BlendEdgeChannels(tile, width, height, pattern, left, top);
            BuildDirectionMap(tile, temp, width, height, pattern, left, top);
            FilterLumaNeighbours(tile, temp, width, height, pattern, left, top);
            BuildDirectionMap(tile, temp, width, height, pattern, left, top);
            SmoothLumaPass(tile, temp, width, height, pattern, left, top);
            InterpolateRedBlue(tile, width, height, pattern, left, top);
            BuildDirectionMap(tile, temp, width, height, pattern, left, top);
            SmoothLumaPass(tile, temp, width, height, pattern, left, top);
            BuildDirectionMap(tile, temp, width, height, pattern, left, top);
            SmoothLumaPass(tile, temp, width, height, pattern, left, top);
            BuildDirectionMap(tile, temp, width, height, pattern, left, top);
            RestoreRedBlue(tile, work);

            // With extraPass, extra is zeroed first because ReconstructFromDifferences receives
            // it; otherwise one more red/blue interpolation finishes the tile.
            if (extraPass)
            {
                ClearArray(extra, 0, ((Array)extra).Length);
                ReweightDirectionalEdges(tile, temp, width, height, pattern, left, top);
                ReconstructFromDifferences(tile, width, height, pattern, left, top, extra);
            }
            else
            {
                InterpolateRedBlue(tile, width, height, pattern, left, top);
            }

            float[] values = (float[])tile;
            float[] redPlane = (float[])red;
            float[] greenPlane = (float[])green;
            float[] bluePlane = (float[])blue;

            // A tile on the right or bottom edge may extend past the image, so both loops break at
            // width or height and copy only the part that exists.
            for (int row = 0; row < 192; row++)
            {
                int y = top + row;
                if (y >= height)
                {
                    break;
                }

                int rowOffset = y * width;
                // The tile uses rows 212 floats-triples wide with a 10-pixel margin; row 0, col 0
                // maps to padded index 2130, so source3 = 6390.
                int paddedRow = (row + 10) * 212 + 10;

                for (int col = 0; col < 192; col++)
                {
                    if (left + col >= width)
                    {
                        break;
                    }

                    int source3 = (paddedRow + col) * 3;
                    int target = rowOffset + left + col;
                    // Negative results are clamped to 0 in every output channel.
                    redPlane[target] = MaxFloat(0f, values[source3]);
                    greenPlane[target] = MaxFloat(0f, values[source3 + 1]);
                    bluePlane[target] = MaxFloat(0f, values[source3 + 2]);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FilterScanline(object reference, object values, object first, object second, int width, int height, int pattern, int row)
        {
            float[] refData = (float[])reference;
            float[] valueData = (float[])values;

            int rowStart = row * width;
            int prevRow = (row - 1) * width;
            int nextRow = (row + 1) * width;

            // If the row holds a green-on-red site at column 0 or 1, first and second trade roles,
            // so which array gets horizontal results depends on the row.
            bool swap = IsGreenOnRedRow(row, 0, pattern) || IsGreenOnRedRow(row, 1, pattern);
            float[] horizontal = (float[])(swap ? second : first);
            float[] vertical = (float[])(swap ? first : second);

            // Columns 0–2 and the last three are never written, and the row above and below are
            // read, so row must lie between 1 and height - 2.
            for (int col = 3; col < width - 3; col++)
            {
                int index = rowStart + col;

                if (IsRedOrBlueSite(row, col, pattern))
                {
                    // The value plus the mean of (reference - value) at the two horizontal
                    // neighbours; value 10 with differences 2 and 4 gives 13.
                    horizontal[index] = MaxFloat(0f, valueData[index] + (refData[index - 1] - valueData[rowStart + col - 1] + refData[index + 1] - valueData[rowStart + col + 1]) * 0.5f);
                    vertical[index] = MaxFloat(0f, valueData[index] + (refData[prevRow + col] - valueData[prevRow + col] + refData[nextRow + col] - valueData[nextRow + col]) * 0.5f);
                }
                else
                {
                    // At other sites the horizontal estimate is the reference itself, while the
                    // vertical one adds a quarter of the four diagonal differences.
                    horizontal[index] = refData[index];
                    float sum = refData[prevRow + col - 1] - valueData[prevRow + col - 1] + refData[nextRow + col - 1] - valueData[nextRow + col - 1];
                    sum += refData[prevRow + col + 1] - valueData[prevRow + col + 1] + refData[nextRow + col + 1] - valueData[nextRow + col + 1];
                    vertical[index] = MaxFloat(0f, valueData[index] + sum * 0.25f);
                }
            }
        }
    }
}

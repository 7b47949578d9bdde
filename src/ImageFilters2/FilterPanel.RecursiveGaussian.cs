/*
 * Applies a separable recursive Gaussian blur to a flat, row-major float image, where pixel (x, y)
 * sits at y * width + x. FilterRows smooths each row and FilterBlocks smooths each column. Each
 * runs a third-order causal pass and then an anticausal pass, whose start values come from a 3x3
 * boundary matrix. Both get their coefficients and that matrix from ComputeGaussianCoefficients
 * and scale the matrix by the same normalisation before use. Input and output arrive as object and
 * are cast to float[] at every access.
 */
using System;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel: DockContent
    {
        /// <summary>
        /// Blurs each of the height rows of width pixels on its own. One row is buffered in a
        /// Double array, so both passes run at double precision and the result is rounded to float
        /// only at the end. Needs width of at least 3, because the boundary step reads line[width -
        /// 3]. NoInlining keeps the JIT from inlining the method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void FilterRows(object input, object output, int width, int height,
                               double scale)
        {
            Double[]   line;
            Double[,]  boundary;
            Double     b1,     //  recursive coefficients
                       b2,
                       b3,
                       b0,     //  input gain
                       norm;   //  boundary matrix normalisation
            Int32 start,       //  index of row start
                  r,           //  boundary matrix indices
                  c,
                  row,
                  k;
            Double next1,
                   next2,
                   next3;

            //  Filter coefficients and boundary matrix.

            boundary = new Double[3, 3];
            // Fills b1 to b3, b0 and the nine boundary entries from scale; everything below
            // depends on these values, so this call must come first.
            ComputeGaussianCoefficients(scale, out b1, out b2, out b3, out b0, boundary);
            // The normalisation factor is built only from the three recursive coefficients. Every
            // boundary entry is divided by it before any row is filtered, so all rows share one
            // unchanged matrix.
            norm = (1d + b1 - b2 + b3) * (1d + b2 + (b1 - b3) * b3);
            for (r = 0; r < 3; r++)
            {
                for (c = 0; c < 3; c++)
                {
                    boundary[r, c] = boundary[r, c] / norm;
                }
            }

            //   PROCESS ROWS

            line = new Double[width];
            // Each row is read completely from input into line before any of its output is
            // written, and rows are never revisited, so an output row depends only on the same
            // input row.
            for (row = 0;    //    row index
                 row < height; row++)
            {
                // The row start in the flat array; for example, row 2 of a 640-wide image starts
                // at 1280.
                start = row * width;  //     flat index to row start
                                      //  Forward filter, left boundary conditions.
                line[0] = b0 * ((float[])input)[start] + b1 * ((float[])input)[start] +
                          b2 * ((float[])input)[start]
                          + b3 * ((float[])input)[start];
                // The first three samples lack three earlier outputs, so the missing terms use the
                // row's first input pixel, as if the row extended left with that value. line[0]
                // uses it for all three terms, and line[1] and line[2] for the ones still missing.
                line[1] = b0 * ((float[])input)[start + 1] + b1 * line[0] + b2 * ((float[])input)[start] +
                          b3 * ((float[])input)[start];
                line[2] = b0 * ((float[])input)[start + 2] + b1 * line[1] + b2 * line[0] +
                          b3 * ((float[])input)[start];
                // Steady-state causal recursion: each output is b0 times the input plus b1, b2 and
                // b3 times the three previous outputs.
                for (k = 3; k < width; k++)
                    line[k] = b0 * ((float[])input)[start + k] + b1 * line[k - 1] +
                              b2 * line[k - 2]
                              + b3 * line[k - 3];
                //  Right boundary conditions.
                next1 = ((float[])input)[start + width - 1] +
                        GetMatrixValue(boundary, 0,
                            0) * (line[width - 1] - ((float[])input)[start + width - 1]) +
                        GetMatrixValue(boundary, 0, 1) * (line[width - 2] - ((float[])input)[start + width - 1]) +
                        GetMatrixValue(boundary,
                            0,
                            2) * (line[width - 3] - ((float[])input)[start + width - 1]);
                // next1 to next3 estimate the anticausal outputs past the right edge. Each is the
                // last input pixel plus a boundary matrix row applied to how far the last three
                // causal outputs differ from it. If those outputs equal the last pixel, every
                // difference is zero and each estimate is just that pixel.
                next2 = ((float[])input)[start + width - 1] +
                        GetMatrixValue(boundary, 1,
                            0) * (line[width - 1] - ((float[])input)[start + width - 1]) +
                        GetMatrixValue(boundary,
                            1,
                            1) * (line[width - 2] - ((float[])input)[start + width - 1]) +
                        GetMatrixValue(boundary,
                            1,
                            2) * (line[width - 3] - ((float[])input)[start + width - 1]);
                // All three estimates must be computed before line[width - 1] is overwritten
                // below, since each reads the causal values there.
                next3 = ((float[])input)[start + width - 1] +
                        GetMatrixValue(boundary, 2,
                            0) * (line[width - 1] - ((float[])input)[start + width - 1]) +
                        GetMatrixValue(boundary,
                            2,
                            1) * (line[width - 2] - ((float[])input)[start + width - 1]) +
                        GetMatrixValue(boundary,
                            2,
                            2) * (line[width - 3] - ((float[])input)[start + width - 1]);
                //   Backward pass.

                line[width - 1] = next1;
                // The anticausal pass has begun; line[width - 1] already holds next1, and the
                // terms that would reach past the edge take next2 and next3 instead.
                line[width - 2] = b0 * line[width - 2] + b1 * line[width - 1] + b2 * next2 +
                                  b3 * next3;
                // Only one term of line[width - 3] reaches past the edge, and next2 fills it.
                line[width - 3] = b0 * line[width - 3] + b1 * line[width - 2] + b2 * line[width - 1] +
                                  b3 * next2;
                // Each step overwrites line[k] in place. Its causal value is read as the b0 term
                // before being replaced, while k + 1 to k + 3 already hold anticausal results.
                for (k = width - 4; k >= 0; k--)
                    line[k] = b0 * line[k] + b1 * line[k + 1] + b2 * line[k + 2] +
                              b3 * line[k + 3];
                // Only now is the row narrowed to float and stored, at the same flat positions it
                // was read from.
                for (k = 0; k < width; k++)
                    ((float[])output)[start + k] = (float)line[k];
            }
        }


        /// <summary>
        /// Blurs along columns. Eight neighbouring columns are filtered together, interleaved in
        /// lines so that row r of column col + k sits at lines[r * 8 + k], and each step reads
        /// eight adjacent input floats of one row. Columns left after the last whole block are
        /// handled one at a time. Needs height of at least 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void FilterBlocks(object input, object output, int width, int height,
                                 double scale)
        {
            Double[]  lines,
                      column,
                      next1,
                      next2,
                      next3;
            Double[,] boundary;
            Double    b1,     //  recursive coefficients
                      b2,
                      b3,
                      b0,     //  input gain
                      norm;   //  boundary matrix normalisation
            Int32     blockEnd,
                      col,
                      start,
                      offset,
                      last1,
                      last2,
                      last3,
                      r,
                      c,
                      row,
                      k;
            Double edge,
                   tail1,
                   tail2,
                   tail3;

            //  Filter coefficients and boundary matrix.

            boundary = new Double[3, 3];
            // Same coefficient setup and normalisation as in FilterRows; the block path and the
            // single-column path below share this one matrix.
            ComputeGaussianCoefficients(scale, out b1, out b2, out b3, out b0, boundary);
            norm = (1d + b1 - b2 + b3) * (1d + b2 + (b1 - b3) * b3);
            for (r = 0; r < 3; r++)
            {
                for (c = 0; c < 3; c++)
                {
                    boundary[r, c] = boundary[r, c] / norm;
                }
            }

            //  Filter all columns of all blocks of 8 columns.

            lines = new Double[height * 8];
            // Together with next2 and next3, holds the past-the-bottom estimates for the eight
            // columns of the current block; all three are reused for every block.
            next1 = new Double[8];
            next2 = new Double[8];
            next3 = new Double[8];
            // The block loop runs while col < blockEnd, so a block starting at col covers col to
            // col + 7 only when col + 7 is at most width - 1; with width 20 the blocks start at 0
            // and 8.
            blockEnd = MaxInt(0, width - 8 + 1);
            for (col = 0;      //    first column of block
                 col < blockEnd; col += 8)
            {
                //  Forward filter, top boundary conditions.

                for (k = 0; k < 8; k++)
                {
                    // For the top rows, the first input pixel of each column fills in for outputs
                    // above the image, as the left edge does in FilterRows.
                    lines[k] = b0 * ((float[])input)[col + k] + b1 * ((float[])input)[col + k] +
                               b2 * ((float[])input)[col + k]
                               + b3 * ((float[])input)[col + k];
                    lines[8 + k] = b0 * ((float[])input)[width + col + k] + b1 * lines[k] +
                                   b2 * ((float[])input)[col + k]
                                   + b3 * ((float[])input)[col + k];
                    lines[16 + k] = b0 * ((float[])input)[2 * width + col + k] + b1 * lines[8 + k] +
                                    b2 * lines[k]
                                    + b3 * ((float[])input)[col + k];
                }
                // Causal recursion down the image for all eight columns of the block at once.
                for (row = 3;    //    row index
                     row < height; row++)
                {
                    start = row * width + col;     //        flat index of line start
                    // offset is the interleaved row start in lines; for example, row 5 begins at
                    // 40.
                    offset = row * 8;
                    for (k = 0; k < 8; k++)
                        lines[offset + k] = b0 * ((float[])input)[start + k] +
                                            b1 * lines[(row - 1) * 8 + k] +
                                            b2 * lines[(row - 2) * 8 + k]
                                            + b3 * lines[(row - 3) * 8 + k];
                }

                //   Bottom boundary conditions.

                start = (height - 1) * width + col;
                // last1 to last3 index the interleaved entries of the bottom three rows.
                last1 = (height - 1) * 8;
                last2 = (height - 2) * 8;
                last3 = (height - 3) * 8;
                for (k = 0; k < 8; k++)
                {
                    edge = ((float[])input)[start + k];
                    // Same edge estimate as at the right edge in FilterRows, with the column's
                    // bottom input pixel as the reference value.
                    next1[k] = edge + GetMatrixValue(boundary, 0,
                                   0) *
                               (lines[last1 + k] - edge) +
                               GetMatrixValue(boundary, 0,
                                   1) *
                               (lines[last2 + k] - edge) +
                               GetMatrixValue(boundary, 0,
                                   2) * (lines[last3 + k] - edge);
                    next2[k] = edge + GetMatrixValue(boundary, 1,
                                   0) * (lines[last1 + k] - edge) +
                               GetMatrixValue(boundary, 1,
                                   1) * (lines[last2 + k] - edge) +
                               GetMatrixValue(boundary, 1,
                                   2) * (lines[last3 + k] - edge);
                    next3[k] = edge + GetMatrixValue(boundary, 2,
                                   0) * (lines[last1 + k] - edge) +
                               GetMatrixValue(boundary, 2,
                                   1) * (lines[last2 + k] - edge) +
                               GetMatrixValue(boundary, 2,
                                   2) * (lines[last3 + k] - edge);
                }

                //  Backward filter.

                for (k = 0; k < 8; k++)
                {
                    ((float[])output)[start + k] = (float)(lines[last1 + k] = next1[k]);
                    ((float[])output)[(height - 2) * width + col + k] =
                        (float)(lines[last2 + k] = b0 * lines[last2 + k] + b1 * lines[last1 + k] +
                                                   b2 * next2[k] + b3 * next3[k]);
                    ((float[])output)[(height - 3) * width + col + k] =
                        (float)(lines[last3 + k] = b0 * lines[last3 + k] + b1 * lines[last2 + k] +
                                                   b2 * lines[last1 + k] + b3 * next2[k]);
                }
                // Anticausal recursion up the image. Each new value is written back into lines,
                // where the rows above read it in later steps, and is stored to output at once.
                for (row = height - 4; row >= 0; row--)
                {
                    start = row * width + col;
                    offset = row * 8;
                    for (k = 0; k < 8; k++)
                    {
                        lines[offset + k] = b0 * lines[offset + k] + b1 * lines[(row + 1) * 8 + k] +
                                            b2 * lines[(row + 2) * 8 + k]
                                            + b3 * lines[(row + 3) * 8 + k];
                        ((float[])output)[start + k] = (float)lines[offset + k];
                    }
                }
            }

            //  Filter the remaining columns one at a time.

            for (col = width - width % 8;      //    column index
                 col < width; col++)
            {
                // The loop starts at width - width % 8, which gives columns 16 to 19 for width 20
                // and none when width is a multiple of 8. A fresh column buffer is allocated for
                // each column, and the arithmetic matches the block path for one column.
                column = new Double[height];
                //  Forward filter.

                column[0] = b0 * ((float[])input)[col] + b1 * ((float[])input)[col]
                            + b2 * ((float[])input)[col]
                            + b3 * ((float[])input)[col];
                // Rows 1 and 2 fill the missing earlier outputs with the top input pixel, as in
                // the block path.
                column[1] = b0 * ((float[])input)[width + col] + b1 * column[0] + b2 * ((float[])input)[col] +
                            b3 * ((float[])input)[col];
                column[2] = b0 * ((float[])input)[2 * width + col] + b1 * column[1] + b2 * column[0] +
                            b3 * ((float[])input)[col];
                for (row = 3; row < height; row++)
                    column[row] = b0 * ((float[])input)[row * width + col] + b1 * column[row - 1] + b2
                                  * column[row - 2]
                                  + b3 * column[row - 3];
                //  Backward filter.

                edge = ((float[])input)[(height - 1) * width + col];
                // tail1 to tail3 are the bottom-edge estimates for this column, all computed from
                // the three causal values before any of them is overwritten.
                tail1 = edge + GetMatrixValue(boundary, 0,
                                   0) * (column[height - 1] - edge) + GetMatrixValue(boundary, 0, 1) * (column[height - 2] - edge) +
                        GetMatrixValue(boundary, 0,
                            2) * (column[height - 3] - edge);
                tail2 = edge + GetMatrixValue(boundary, 1,
                                   0) * (column[height - 1] - edge) + GetMatrixValue(boundary, 1, 1) * (column[height - 2] - edge) +
                        GetMatrixValue(boundary, 1,
                            2) * (column[height - 3] - edge);
                tail3 = edge + GetMatrixValue(boundary, 2,
                                   0) * (column[height - 1] - edge) + GetMatrixValue(boundary, 2, 1) * (column[height - 2] - edge) +
                        GetMatrixValue(boundary, 2,
                            2) * (column[height - 3] - edge);
                ((float[])output)[(height - 1) * width + col] = (float)(column[height - 1] = tail1);
                ((float[])output)[(height - 2) * width + col] =
                    (float)(column[height - 2] = b0 * column[height - 2] + b1 * column[height - 1] +
                                                 b2 * tail2 + b3 * tail3);
                ((float[])output)[(height - 3) * width + col] =
                    (float)(column[height - 3] = b0 * column[height - 3] + b1 * column[height - 2] +
                                                 b2 * column[height - 1] + b3 * tail2);
                // Walks upward, overwriting each causal value with its anticausal result and
                // storing it.
                for (row = height - 4; row >= 0; row--)
                {
                    column[row] = b0 * column[row] + b1 * column[row + 1] + b2 * column[row + 2] +
                                  b3 * column[row + 3];
                    ((float[])output)[row * width + col] = (float)column[row];
                }
            }
        }

        /// <summary>
        /// Returns value times itself in float, so large magnitudes overflow to infinity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static float Square(float value)
        {
            return value * value;
        }

        /// <summary>
        /// UnregisterInstance also runs only when disposing is true. base.Dispose is called last in
        /// every case, so the docking content's own cleanup follows the panel's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The buffer is handed to DisposeResource only on an explicit dispose, never from the finaliser
            // path.
            if (disposing && bufferHandle != null)
                DisposeResource(bufferHandle);
            if (disposing)
                UnregisterInstance();
            base.Dispose(disposing);
        }
    }
}

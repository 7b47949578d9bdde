namespace ImageFilters2
{
    public partial class FilterPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        unsafe void ReconstructScanlineRow(byte* source, byte* blue, byte* green, byte* red, int row, int column, int rowOffset, bool evenRow, int stride, int height, int lastColumn, int lastRow, int* state)
        {
            int index = rowOffset + column;
            bool evenColumn = (column & 1) == 0;

            int topLeft = (row > 0 && column > 0) ? index - stride - 1 : index;
            int top = row > 0 ? index - stride : index;
            int topRight = (row > 0 && column < lastColumn) ? index - stride + 1 : index;
            int left = column > 0 ? index - 1 : index;
            int right = column < lastColumn ? index + 1 : index;
            int bottomLeft = (row < lastRow && column > 0) ? index + stride - 1 : index;
            int bottom = row < lastRow ? index + stride : index;
            int bottomRight = (row < lastRow && column < lastColumn) ? index + stride + 1 : index;

            if (evenRow && evenColumn)
            {
                if (row == 0 || column == 0)
                {
                    blue[index] = source[right];
                    green[index] = source[index];
                    red[index] = source[bottom];
                }
                else
                {
                    blue[index] = (byte)(source[left] + source[right] >> 1);
                    green[index] = source[index];
                    red[index] = (byte)(source[top] + source[bottom] >> 1);
                }
            }
            else if (evenRow)
            {
                if (row == 0 || column == lastColumn)
                {
                    blue[index] = source[index];
                    green[index] = source[left];
                    red[index] = source[bottomLeft];
                }
                else
                {
                    blue[index] = source[index];
                    green[index] = (byte)(source[top] + source[bottom] + source[left] + source[right] >> 2);
                    red[index] = (byte)(source[topLeft] + source[topRight] + source[bottomLeft] + source[bottomRight] >> 2);
                }
            }
            else if (evenColumn)
            {
                if (row == lastRow || column == 0)
                {
                    blue[index] = source[topRight];
                    green[index] = source[right];
                    red[index] = source[index];
                }
                else
                {
                    blue[index] = (byte)(source[topLeft] + source[topRight] + source[bottomLeft] + source[bottomRight] >> 2);
                    green[index] = (byte)(source[top] + source[bottom] + source[left] + source[right] >> 2);
                    red[index] = source[index];
                }
            }
            else
            {
                if (row == lastRow || column == lastColumn)
                {
                    blue[index] = source[top];
                    green[index] = source[index];
                    red[index] = source[left];
                }
                else
                {
                    blue[index] = (byte)(source[top] + source[bottom] >> 1);
                    green[index] = source[index];
                    red[index] = (byte)(source[left] + source[right] >> 1);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        unsafe void ReconstructScanlineColumns(int width, int height, byte* source, byte* red, byte* green, byte* blue, int lastColumn, int lastRow)
        {
            for (int row = 0; row < height; row++)
            {
                int rowOffset = row * width;
                bool evenRow = (row & 1) == 0;
                for (int column = 0; column < width; column++)
                {
                    int index = rowOffset + column;
                    bool evenColumn = (column & 1) == 0;

                    int topLeft = (row > 0 && column > 0) ? index - width - 1 : index;
                    int top = row > 0 ? index - width : index;
                    int topRight = (row > 0 && column < lastColumn) ? index - width + 1 : index;
                    int left = column > 0 ? index - 1 : index;
                    int right = column < lastColumn ? index + 1 : index;
                    int bottomLeft = (row < lastRow && column > 0) ? index + width - 1 : index;
                    int bottom = row < lastRow ? index + width : index;
                    int bottomRight = (row < lastRow && column < lastColumn) ? index + width + 1 : index;

                    if (evenRow && evenColumn)
                    {
                        if (row == 0 || column == 0)
                        {
                            red[index] = source[bottom];
                            green[index] = source[index];
                            blue[index] = source[right];
                        }
                        else
                        {
                            red[index] = (byte)(source[top] + source[bottom] >> 1);
                            green[index] = source[index];
                            blue[index] = (byte)(source[left] + source[right] >> 1);
                        }
                    }
                    else if (evenRow)
                    {
                        if (row == 0 || column == lastColumn)
                        {
                            blue[index] = source[index];
                            green[index] = source[left];
                            red[index] = source[bottomLeft];
                        }
                        else
                        {
                            blue[index] = source[index];
                            green[index] = (byte)(source[top] + source[bottom] + source[left] + source[right] >> 2);
                            red[index] = (byte)(source[topLeft] + source[topRight] + source[bottomLeft] + source[bottomRight] >> 2);
                        }
                    }
                    else if (evenColumn)
                    {
                        if (row == lastRow || column == 0)
                        {
                            blue[index] = source[topRight];
                            green[index] = source[right];
                            red[index] = source[index];
                        }
                        else
                        {
                            blue[index] = (byte)(source[topLeft] + source[topRight] + source[bottomLeft] + source[bottomRight] >> 2);
                            green[index] = (byte)(source[top] + source[bottom] + source[left] + source[right] >> 2);
                            red[index] = source[index];
                        }
                    }
                    else
                    {
                        if (row == lastRow || column == lastColumn)
                        {
                            blue[index] = source[top];
                            green[index] = source[index];
                            red[index] = source[left];
                        }
                        else
                        {
                            blue[index] = (byte)(source[top] + source[bottom] >> 1);
                            green[index] = source[index];
                            red[index] = (byte)(source[left] + source[right] >> 1);
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        unsafe void DecodeInParallel(int width, int height, byte* source, byte* red, byte* green, byte* blue, int lastColumn, int lastRow)
        {
            DemosaicPatternB pattern = new DemosaicPatternB();
            pattern.width = width;
            pattern.width_minus_1 = lastColumn;
            pattern.height_minus_1 = lastRow;
            pattern.red_p = red;
            pattern.raw_p = source;
            pattern.green_p = green;
            pattern.blue_p = blue;
            System.Threading.Tasks.Parallel.For(0, height, pattern.InterpolateRow);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        unsafe void ReconstructTilePass(int width, int height, byte* source, byte* red, byte* green, byte* blue, int lastColumn, int lastRow)
        {
            for (int row = 0; row < height; row++)
            {
                int rowOffset = row * width;
                bool evenRow = (row & 1) == 0;
                for (int column = 0; column < width; column++)
                {
                    int index = rowOffset + column;
                    bool evenColumn = (column & 1) == 0;

                    int topLeft = (row > 0 && column > 0) ? index - width - 1 : index;
                    int top = row > 0 ? index - width : index;
                    int topRight = (row > 0 && column < lastColumn) ? index - width + 1 : index;
                    int left = column > 0 ? index - 1 : index;
                    int right = column < lastColumn ? index + 1 : index;
                    int bottomLeft = (row < lastRow && column > 0) ? index + width - 1 : index;
                    int bottom = row < lastRow ? index + width : index;
                    int bottomRight = (row < lastRow && column < lastColumn) ? index + width + 1 : index;

                    if (evenRow && evenColumn)
                    {
                        if (row == 0 || column == 0)
                        {
                            red[index] = source[bottomRight];
                            green[index] = source[right];
                            blue[index] = source[index];
                        }
                        else
                        {
                            red[index] = (byte)(source[topLeft] + source[topRight] + source[bottomLeft] + source[bottomRight] >> 2);
                            green[index] = (byte)(source[top] + source[bottom] + source[left] + source[right] >> 2);
                            blue[index] = source[index];
                        }
                    }
                    else if (evenRow)
                    {
                        if (row == 0 || column == lastColumn)
                        {
                            blue[index] = source[left];
                            green[index] = source[index];
                            red[index] = source[bottom];
                        }
                        else
                        {
                            blue[index] = (byte)(source[left] + source[right] >> 1);
                            green[index] = source[index];
                            red[index] = (byte)(source[top] + source[bottom] >> 1);
                        }
                    }
                    else if (evenColumn)
                    {
                        if (row == lastRow || column == 0)
                        {
                            blue[index] = source[top];
                            green[index] = source[index];
                            red[index] = source[right];
                        }
                        else
                        {
                            blue[index] = (byte)(source[top] + source[bottom] >> 1);
                            green[index] = source[index];
                            red[index] = (byte)(source[left] + source[right] >> 1);
                        }
                    }
                    else
                    {
                        if (row == lastRow || column == lastColumn)
                        {
                            blue[index] = source[topLeft];
                            green[index] = source[left];
                            red[index] = source[index];
                        }
                        else
                        {
                            blue[index] = (byte)(source[topLeft] + source[topRight] + source[bottomLeft] + source[bottomRight] >> 2);
                            green[index] = (byte)(source[top] + source[bottom] + source[left] + source[right] >> 2);
                            red[index] = source[index];
                        }
                    }
                }
            }
        }
    }
}

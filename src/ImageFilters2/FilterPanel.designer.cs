namespace ImageFilters2
{
    using System;

    public partial class FilterPanel : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private unsafe void InterpolateVng(IntPtr source, int width, int height, int pattern)
        {
            uint filters = 0u;
            switch (pattern)
            {
                case 0:
                    filters = 2492765332U;
                    break;
                case 1:
                    filters = 370546198U;
                    break;
                case 2:
                    filters = 1633771873U;
                    break;
                case 3:
                    filters = 1229539657U;
                    break;
            }

            IntPtr greenBuffer = AllocateMemory(width * height);
            IntPtr redBuffer = AllocateMemory(width * height);
            IntPtr blueBuffer = AllocateMemory(width * height);
            byte* src = (byte*)source.ToPointer();
            byte* green = (byte*)greenBuffer.ToPointer();
            byte* red = (byte*)redBuffer.ToPointer();
            byte* blue = (byte*)blueBuffer.ToPointer();

            int[] sums = new int[4];
            int[] estimates = new int[4];
            int[][] window = new int[5][];
            for (int k = 0; k < 5; k++)
            {
                window[k] = new int[5];
            }
            int[] gradients = new int[8];

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    for (int dr = -2; dr <= 2; dr++)
                    {
                        for (int dc = -2; dc <= 2; dc++)
                        {
                            window[dr + 2][dc + 2] = ReadPixelByte(source, width, height, row + dr, col + dc);
                        }
                    }

                    gradients[0] = AbsInt(window[0][2] - window[2][2]) + AbsInt(window[0][1] - window[2][1]) / 2 + AbsInt(window[0][3] - window[2][3]) / 2 + AbsInt(window[1][2] - window[3][2]) + AbsInt(window[1][1] - window[3][1]) / 2 + AbsInt(window[1][3] - window[3][3]) / 2;
                    gradients[1] = AbsInt(window[4][2] - window[2][2]) + AbsInt(window[4][1] - window[2][1]) / 2 + AbsInt(window[4][3] - window[2][3]) / 2 + AbsInt(window[1][2] - window[3][2]) + AbsInt(window[1][1] - window[3][1]) / 2 + AbsInt(window[1][3] - window[3][3]) / 2;
                    gradients[2] = AbsInt(window[2][4] - window[2][2]) + AbsInt(window[1][4] - window[1][2]) / 2 + AbsInt(window[3][4] - window[3][2]) / 2 + AbsInt(window[2][1] - window[2][3]) + AbsInt(window[1][1] - window[1][3]) / 2 + AbsInt(window[3][1] - window[3][3]) / 2;
                    gradients[3] = AbsInt(window[2][0] - window[2][2]) + AbsInt(window[1][0] - window[1][2]) / 2 + AbsInt(window[3][0] - window[3][2]) / 2 + AbsInt(window[2][1] - window[2][3]) + AbsInt(window[1][1] - window[1][3]) / 2 + AbsInt(window[3][1] - window[3][3]) / 2;
                    gradients[4] = AbsInt(window[0][4] - window[2][2]) + AbsInt(window[0][3] - window[2][1]) / 2 + AbsInt(window[2][3] - window[4][1]) / 2 + AbsInt(window[1][3] - window[3][1]) + AbsInt(window[1][2] - window[3][0]) / 2 + AbsInt(window[1][4] - window[3][2]) / 2;
                    gradients[5] = AbsInt(window[0][0] - window[2][2]) + AbsInt(window[0][1] - window[2][3]) / 2 + AbsInt(window[2][1] - window[4][3]) / 2 + AbsInt(window[1][1] - window[3][3]) + AbsInt(window[1][0] - window[3][2]) / 2 + AbsInt(window[1][2] - window[3][4]) / 2;
                    gradients[6] = AbsInt(window[4][4] - window[2][2]) + AbsInt(window[0][1] - window[2][3]) / 2 + AbsInt(window[2][1] - window[4][3]) / 2 + AbsInt(window[1][1] - window[3][3]) + AbsInt(window[1][0] - window[3][2]) / 2 + AbsInt(window[1][2] - window[3][4]) / 2;
                    gradients[7] = AbsInt(window[4][0] - window[2][2]) + AbsInt(window[0][3] - window[2][1]) / 2 + AbsInt(window[2][3] - window[4][1]) / 2 + AbsInt(window[1][3] - window[3][1]) + AbsInt(window[1][2] - window[3][0]) / 2 + AbsInt(window[1][4] - window[3][2]) / 2;

                    int gradMin = gradients[0];
                    for (int k = 1; k < 8; k++)
                    {
                        if (gradMin > gradients[k])
                        {
                            gradMin = gradients[k];
                        }
                    }
                    int threshold = 2 * gradMin;

                    sums[0] = sums[1] = sums[2] = sums[3] = 0;
                    int count = 0;
                    for (int k = 0; k < 8; k++)
                    {
                        if (gradients[k] > threshold)
                        {
                            continue;
                        }
                        sums[0] += PredictPixelAverage(k, 0, window);
                        sums[1] += PredictPixelAverage(k, 1, window);
                        sums[2] += PredictPixelAverage(k, 2, window);
                        sums[3] += PredictPixelAverage(k, 3, window);
                        count++;
                    }

                    estimates[0] = window[2][2];
                    estimates[1] = estimates[0] + (sums[1] - sums[0]) / count;
                    estimates[2] = estimates[0] + (sums[2] - sums[0]) / count;
                    estimates[3] = estimates[0] + (sums[3] - sums[0]) / count;

                    uint color = ExtractTwoBits(row, col, filters);
                    int index = row * width + col;
                    if (color == 0u)
                    {
                        red[index] = src[index];
                    }
                    else if (color == 1u)
                    {
                        green[index] = src[index];
                    }
                    else if (color == 2u)
                    {
                        blue[index] = src[index];
                    }

                    if (color == 0u || color == 2u)
                    {
                        int gradH = gradients[2] + gradients[3];
                        int gradV = gradients[0] + gradients[1];
                        if (gradH == 0)
                        {
                            gradH = 1;
                        }
                        if (gradV == 0)
                        {
                            gradV = 1;
                        }
                        int value;
                        if (gradH > gradV)
                        {
                            value = estimates[2];
                        }
                        else if (gradH < gradV)
                        {
                            value = estimates[1];
                        }
                        else
                        {
                            value = (estimates[1] + estimates[2]) / 2;
                        }
                        green[index] = (byte)ClampToBounds(value, 0, 255);
                    }
                }
            }

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    uint color = ExtractTwoBits(row, col, filters);
                    uint leftColor = ExtractTwoBits(row, col - 1, filters);
                    int index = row * width + col;
                    int value;
                    if (color == 1u)
                    {
                        value = (ReadPixelByte(source, width, height, row, col - 1) + ReadPixelByte(source, width, height, row, col + 1) - green[row * width + ((col - 1 < 0) ? 0 : col - 1)] - green[row * width + ((col + 1 > width - 1) ? width - 1 : col + 1)]) / 2 + ReadPixelByte(source, width, height, row, col);
                        if (leftColor == 0u)
                        {
                            red[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                        else if (leftColor == 1u)
                        {
                            green[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                        else if (leftColor == 2u)
                        {
                            blue[index] = (byte)ClampToBounds(value, 0, 255);
                        }

                        value = (ReadPixelByte(source, width, height, row - 1, col) + ReadPixelByte(source, width, height, row + 1, col) - green[((row - 1 < 0) ? 0 : row - 1) * width + col] - green[((row + 1 > height - 1) ? height - 1 : row + 1) * width + col]) / 2 + ReadPixelByte(source, width, height, row, col);
                        if (leftColor == 2u)
                        {
                            red[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                        else if (leftColor == 1u)
                        {
                            green[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                        else if (leftColor == 0u)
                        {
                            blue[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                    }
                    else
                    {
                        value = (ReadPixelByte(source, width, height, row - 1, col - 1) + ReadPixelByte(source, width, height, row - 1, col + 1) + ReadPixelByte(source, width, height, row + 1, col - 1) + ReadPixelByte(source, width, height, row + 1, col + 1) - (green[((row - 1 < 0) ? 0 : row - 1) * width + ((col - 1 < 0) ? 0 : col - 1)] + green[((row - 1 < 0) ? 0 : row - 1) * width + ((col + 1 > width - 1) ? width - 1 : col + 1)] + green[((row + 1 > height - 1) ? height - 1 : row + 1) * width + ((col - 1 < 0) ? 0 : col - 1)] + green[((row + 1 > height - 1) ? height - 1 : row + 1) * width + ((col + 1 > width - 1) ? width - 1 : col + 1)])) / 4 + green[index];
                        if (color == 0u)
                        {
                            blue[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                        else if (color == 2u)
                        {
                            red[index] = (byte)ClampToBounds(value, 0, 255);
                        }
                    }
                }
            }

            IntPtr outputBuffer = AllocateMemory(width * height * 3);
            byte* dst = (byte*)outputBuffer.ToPointer();
            int dstIndex = 0;
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int srcIndex = row * width + col;
                    dst[dstIndex++] = blue[srcIndex];
                    dst[dstIndex++] = green[srcIndex];
                    dst[dstIndex++] = red[srcIndex];
                }
            }

            AForge.Imaging.UnmanagedImage image = new AForge.Imaging.UnmanagedImage(outputBuffer, width, height, width * 3, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            currentBitmap = ToManagedImage(image);
            FreeMemory(outputBuffer);
            FreeMemory(greenBuffer);
            FreeMemory(redBuffer);
            FreeMemory(blueBuffer);
        }
    }

}

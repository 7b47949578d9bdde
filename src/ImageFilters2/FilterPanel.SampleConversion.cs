/*
 * Converts raw sensor samples into 16-bit values and hands them on for image measurements.
 * DecodeBlocks averages the samples at each position of the repeating 2x2 tile and assigns those
 * averages to red, two greens and blue by pattern. ComputeSample and ComputeScaled map one raw
 * value through byte swapping, masking, black subtraction, fixed-point scale and gain in 1/1024
 * steps, and optional tone correction, then clamp it. TryDecode checks the request, loads its
 * bytes, unpacks them into a short array by sample width and passes that to ImageQualityMetrics.
 * BuildTable fills a power-of-two lookup table through ApplyCurve.
 */
using App.Imaging3;
using WeifenLuo.WinFormsUI.Docking;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /* Averages the four positions of each 2x2 block of the sensor data and hands them out
           as red, first green, second green and blue according to the pattern (0..3). */
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DecodeBlocks(short[] ps, int pattern, int ws, int hs, out int r, out int g1, out int g2, out int b, int maxValue)
        {
            int row, col;
            // Sums are kept per tile position: the first digit is row parity, the second column
            // parity.
            double sum00 = 0, sum01 = 0, sum10 = 0, sum11 = 0;
            long n00 = 0, n01 = 0, n10 = 0, n11 = 0;
            // An average stays 0 when no sample at that position passes the bounds check.
            int avg00 = 0, avg01 = 0, avg10 = 0, avg11 = 0;
            int ind;
            // Samples are read through ushort so a stored short of -1 counts as 65535 rather than
            // a negative number.
            ushort v0, v1;

            for (row = 0; row < hs; row++)
            {
                // Each step reads the pair at col and col+1, so an even ws keeps every pair within
                // one row.
                for (col = 0; col < ws; col += 2)
                {
                    ind = row * ws + col;
                    v0 = (ushort)ps[ind];
                    v1 = (ushort)ps[ind + 1];
                    // A sample rejected by IsWithinBounds with 32 and maxValue is left out of both
                    // the sum and the count.
                    if (IsWithinBounds(v0, 32, maxValue))
                    {
                        // Even rows feed the top tile positions (00, 01), odd rows the bottom ones
                        // (10, 11).
                        if (row % 2 == 0)
                        {
                            sum00 += v0;
                            n00++;
                        }
                        else
                        {
                            sum10 += v0;
                            n10++;
                        }
                    }
                    if (IsWithinBounds(v1, 32, maxValue))
                    {
                        if (row % 2 == 0)
                        {
                            sum01 += v1;
                            n01++;
                        }
                        else
                        {
                            sum11 += v1;
                            n11++;
                        }
                    }
                }
            }

            // Each division is guarded so a position with no accepted samples keeps 0 instead of
            // dividing by zero.
            if (n00 != 0)
                avg00 = RoundToInt(sum00 / n00);
            if (n01 != 0)
                avg01 = RoundToInt(sum01 / n01);
            if (n10 != 0)
                avg10 = RoundToInt(sum10 / n10);
            if (n11 != 0)
                avg11 = RoundToInt(sum11 / n11);

            // Pattern 0 puts red top-left and blue bottom-right, pattern 1 the reverse, pattern 2
            // red top-right and blue bottom-left; any other value falls to default, with red
            // bottom-left and blue top-right. Every branch sets all four outputs.
            switch (pattern)
            {
                case 0:
                    r = avg00;
                    g1 = avg01;
                    g2 = avg10;
                    b = avg11;
                    break;
                case 1:
                    b = avg00;
                    g2 = avg01;
                    g1 = avg10;
                    r = avg11;
                    break;
                case 2:
                    g1 = avg00;
                    r = avg01;
                    b = avg10;
                    g2 = avg11;
                    break;
                default:
                    g2 = avg00;
                    b = avg01;
                    r = avg10;
                    g1 = avg11;
                    break;
            }
        }

        /*	3 utilities for simplifying the ugly type conversions in C#	*/
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort SubtractSaturated(ushort v, ushort subtrahend)
        {
            // Subtraction stops at 0: 100 minus 300 returns 0 instead of wrapping to 65336.
            if (v > subtrahend)
                return (ushort)(v - subtrahend);
            else return (ushort)0;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort ClampUShort(ushort v, ushort lo, ushort hi)
        {
            if (v > hi) { return (ushort)hi; }
            else if (v < lo) { return (ushort)lo; }
            return (ushort)v;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private long ClampLong(long v, long lo, long hi)
        {
            if (v > hi) { return (long)(hi); }
            else if (v < lo) { return (long)(lo); }
            return (long)v;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ClampInt(int v, int lo, int hi)
        {
            if (v > hi) { return (int)(hi); }
            else if (v < lo) { return (int)(lo); }
            return (int)v;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort SwapBytes(ushort hu1)
        {                     //byte swap for pixels.
            // The shift is done in int, so 0x1234 gives 0x123400 | 0x12 = 0x123412, and the cast
            // keeps 0x3412.
            return (ushort)(hu1 << 8 | hu1 >> 8);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ushort ReadUInt16At(object list, int hu1, bool pyv)
        {
            // With pyv true the byte at hu1 is the high byte: bytes 0x12, 0x34 give 0x1234; with
            // pyv false they give 0x3412.
            if (pyv)
            {      //bigendian if True
                return (ushort)((((byte[])list)[hu1] << 8) + ((byte[])list)[hu1 + 1]);
            }
            return (ushort)(((byte[])list)[hu1] + (((byte[])list)[hu1 + 1] << 8));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static uint ReadUInt32At(object list, int hu1, bool pyv)
        {
            if (pyv)
            {
                // The sum is built in int, so a top byte of 0x80 or more goes negative there, and
                // the uint cast restores the same bit pattern.
                return (uint)((((byte[])list)[hu1] << 24) + (((byte[])list)[hu1 + 1] << 16)
                    + (((byte[])list)[hu1 + 2] << 8) + ((byte[])list)[hu1 + 3]);
            }
            return (uint)(((byte[])list)[hu1] + (((byte[])list)[hu1 + 1] << 8)
                + (((byte[])list)[hu1 + 2] << 16) + (((byte[])list)[hu1 + 3] << 24));
        }

        // Move 2-byte words from a byte list into a word array.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ReadShortsInto(object ls, object lb1, bool pyv)
        {           // input list, output array, byte order
            int i;
            // The output length drives the loop; word i comes from bytes 2i and 2i+1, so the input
            // needs twice as many bytes as the array has elements.
            for (i = 0; i < ((short[])lb1).Length; i++)
            {
                ((short[])lb1)[i] = (short)(ReadUInt16Value(ls, i * 2, pyv));
            }
        }

        // Move 4-byte values from a byte list into a word array, shifted right by the given amount.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void WriteSamples(object ls, object lut, bool pyv, int red)
        {                               //input list, output array, byte order, shift
            int i;
            uint bit32;
            for (i = 0; i < ((short[])lut).Length; i++)
            {
                // Element i takes bytes 4i to 4i+3. A shift of zero or less stores the low 16 bits
                // as they are; otherwise the value is shifted first, e.g. 0x00012340 >> 4 gives
                // 0x1234.
                bit32 = ReadUInt32Value(ls, i * 4, pyv);
                ((short[])lut)[i] = red <= 0 ? (short)(bit32) : (short)(bit32 >> red);
            }
        }

        // Scale a sample between the black and white levels, apply the gain and the optional tone correction.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort ComputeSample(ushort value, ushort black, ushort white, ushort gain, int byteOrder, int maxValue, float exp)
        {
            int bits;
            int iclipmask;
            long scale;
            long level;
            long rv;

            // The mask has as many one bits as the bit length of maxValue, capped at 16: if
            // BitLength gives 12, the mask is 4095.
            bits = BitLength(maxValue);
            if (bits >= 16)
                iclipmask = 65535;
            else
                iclipmask = (1 << bits) - 1;

            // Scale, in 1/1024 steps, stretches black..white over 0..mask: mask 4095, black 256,
            // white 4095 gives 4193280 / 3839 = 1092, about 1.066. With white 0 the factor is
            // 2^bits instead.
            if (white != 0)
                scale = (iclipmask << 10) / (white - black);
            else
                scale = 1 << (bits + 10);

            // Swapping happens before masking, so the mask applies to the corrected byte order.
            if (byteOrder == 1)
                value = SwapBytes(value);
            value = (ushort)(value & iclipmask);

            // The difference is computed in int, so a value below black clamps to 0 instead of
            // wrapping.
            level = ClampInt(value - black, 0, iclipmask);
            // Adding 512 before the shift rounds to the nearest 1/1024 step: level 1000 with scale
            // 1092 gives (1092000 + 512) >> 10 = 1066.
            rv = (level * scale + 512L) >> 10;
            // Gain uses the same steps: 1024 leaves rv unchanged, 2048 doubles it.
            rv = (rv * gain + 512L) >> 10;

            // exp only decides whether correction runs; its value is not passed to
            // GetCorrectedValue here.
            if (exp != 1f)	// use tone correction
            {
                ushort limited = (ushort)LimitValue(rv, iclipmask);
                rv = GetCorrectedValue(limited, maxValue);
            }
            return (ushort)ClampLong(rv, 0L, iclipmask);
        }

        // Scale a sample after its black level, a scale factor and a gain, each given in 1/1024 steps.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort ComputeScaled(ushort b1, int hi, int lo, long k1, ushort gain, bool swap, bool correct, int bits)
        {
            int level;
            long k1rv;        // return value.

            // hi serves as both the bit mask and the upper clamp, so it behaves as a range limit
            // when it has the form 2^n - 1, such as 4095.
            if (swap)
                b1 = SwapBytes(b1);
            b1 = (ushort)(b1 & hi);

            // lo is subtracted as the black level and the result is held within 0..hi.
            level = b1 - lo;
            if (level < 0)
                level = 0;
            else if (level > hi)
                level = hi;

            // Same rounded fixed-point steps as ComputeSample, with k1 as the scale factor.
            k1rv = (level * k1 + 512L) >> 10;
            k1rv = (k1rv * gain + 512L) >> 10;

            // The value given to the correction is capped at hi first, so its ushort cast never
            // exceeds the range.
            if (correct)
                k1rv = GetCorrectedValue((ushort)(k1rv > hi ? hi : k1rv), bits);

            if (k1rv < 0)
                k1rv = 0;
            else if (k1rv > hi)
                k1rv = hi;
            return (ushort)k1rv;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int ClampToMax(int i, int sf)
        {
            // Negative input gives 0, input above sf gives sf.
            if (i < 0)
                return 0;
            return i > sf ? sf : i;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryDecode(DecodeRequest request, out double primary, out double secondary, out string e)
        {
            int width, height;
            int margin;
            int colors;
            byte[] bdata;
            BayerPattern dataformat;
            int bytesPerSample;
            int count;
            short[] shlist = null;
            long needed;

            // Both outputs start at 1 and keep that value on every early false return.
            primary = 1d;
            secondary = 1d;
            e = null;

            width = request.RawWidth;
            height = request.RawHeight;
            margin = request.TopMargin;
            colors = request.ColorCount;

            // The sample count is height times margin, so both must be positive.
            if (height <= 0 || margin <= 0)
            {
                e = (string)GetText(157180);
                return false;
            }

            if (colors < 0 || colors > 3)
            {
                e = (string)GetText(157218);
                return false;
            }

            // TryReadBytes replaces bdata with its own output; a failure in either call returns
            // its message in e.
            if (!TryLoadFileData(request.Make, request.CropX, request.Model, out bdata, out e))
                return false;
            if (!TryReadBytes(bdata, request, out bdata, out e))
                return false;

            // A non-positive byte count per sample means the format is reported as unsupported.
            dataformat = GetSampleFormat(request);
            bytesPerSample = GetBytesPerSample(dataformat, width);
            if (bytesPerSample <= 0)
            {
                e = (string)FormatText(GetText(165472), dataformat);
                return false;
            }

            // needed is computed as long per format, so the length check does not overflow for
            // wide samples.
            count = height * margin;
            switch (dataformat)   //choice on datatype
            {
                // Each byte is widened to a short, giving values 0 to 255.
                case BayerPattern.Bits8:
                    needed = count;
                    if (bdata.Length < needed)
                    {
                        e = (string)FormatTextArgs(GetText(165546), new object[] { height, margin, width, dataformat, request.CropX, needed, bdata.Length });
                        return false;
                    }
                    shlist = new short[count];
                    for (int i = 0; i < count; i++)
                        shlist[i] = bdata[i];
                    break;
                // The byte order flag given to CopyWords is true when request.BlackLevel is 1.
                case BayerPattern.Bits16:
                    needed = count * 2L;
                    if (bdata.Length < needed)
                    {
                        e = (string)FormatTextArgs(GetText(165546), new object[] { height, margin, width, dataformat, request.CropX, needed, bdata.Length });
                        return false;
                    }
                    shlist = new short[count];
                    CopyWords(bdata, shlist, request.BlackLevel == 1);
                    break;
                // The shift from GetShift(width) is applied during the copy; width is then
                // replaced by BitLength(width), and that value is what reaches the metrics call.
                case BayerPattern.Bits32:
                    needed = count * 4L;
                    if (bdata.Length < needed)
                    {
                        e = (string)FormatTextArgs(GetText(165546), new object[] { height, margin, width, dataformat, request.CropX, needed, bdata.Length });
                        return false;
                    }
                    int shift = GetShift(width);
                    shlist = new short[count];
                    CopyDWords(bdata, shlist, request.BlackLevel == 1, shift);
                    width = BitLength(width);
                    break;
                // Any other format gives the same unsupported-format message as the size check.
                default:
                    e = (string)FormatText(GetText(165472), dataformat);
                    return false;
            }

            // The metrics call's middle output is dropped; primary and secondary take its first
            // and third.
            double unused;
            return ImageQualityMetrics.TryComputeFromShorts(request, shlist, width, out primary, out unused, out secondary, out e);
        }

        #region supporting functions

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double ClampRatio(double v)
        {
            // NaN or infinity gives the neutral 1; finite values are held within 0.01..16, so 20
            // becomes 16 and 0.001 becomes 0.01.
            if (IsNaNValue(v) || IsInfiniteValue(v))
                return 1d;
            if (v < 0.01)
                return 0.01;
            if (v > 16d)
                return 16d;
            return v;
        }

        /// <summary>
        /// Builds a tone table with one entry per level of the given maximum value.
        /// </summary>
        /// <returns> array of ushort</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ushort[] BuildTable(int lut, double v)
        {
            int i, size;
            ushort[] table;
            double top;
            double level;

            // The table has 2^BitLength(lut) entries: if BitLength(4095) is 12, it has 4096
            // entries and top is 4095.
            i = BitLength(lut);
            size = 1 << i;
            table = new ushort[size];
            top = size - 1;

            for (int row = 0; row < size; row++)
            {
                // Each index is normalized to 0..1 and passed through ApplyCurve with v. A result
                // of 0.5 becomes 2047.5 + 0.5 = 2048 after truncation.
                level = ApplyCurve(row / top, v);
                table[row] = (ushort)(level * top + 0.5);
            }
            return table;
        }
        #endregion

    }
}

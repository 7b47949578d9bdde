/*
 * Renders an I420 (YU12) frame as BGR24 images that show chosen planes: U alone, V alone, Y with
 * U, Y with V, or U with V. The frame is a full-size Y plane followed by quarter-size U and V
 * planes, and luma is held at 128 wherever Y is left out. Each method allocates its own output
 * through AllocateBuffer, hands it back through _out and shares no state with the others, so they
 * can be called in any order. All five use the same fixed-point arithmetic with 20 fractional
 * bits: scale, add a rounding half, clamp to the 0..255 range, shift back down and store blue,
 * green, red.
 */
using System;
using AForge.Imaging;
using System.Runtime.CompilerServices;

namespace App.Imaging4
{
    partial class YuvConverter
    {
        /// <summary>
        /// YU12的U分量转BGR24(亮度固定为128)
        /// 一个像素点由三个字节组成
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void DecodeFrameRowsA(IntPtr _in, int w, int h, int stride, ref IntPtr _out)
        {
            // Rows are written at hh*stride, so the output holds h rows of the larger of stride
            // and w*3 bytes.
            _out = AllocateBuffer(Math.Max(stride, w * 3) * h);

            unsafe
            {
                // Input layout: bytes 0..wh-1 are Y, the next wh/4 are U and the next wh/4 are V,
                // so the input must hold at least wh*3/2 bytes.
                byte* pwd = (byte*)_in.ToPointer();
                byte* ptr = (byte*)_out.ToPointer();
                // wh is the size of the Y plane and also the offset where U starts.
                int wh = w * h;
                int UIndex;  //u-component index
                int yy;     //y-component
                int u1 = 0;    //u-component

                int R;
                int G;
                int B;

                // Rows run from bottom to top, but each row is written at its own offset
                // hh*stride, so the image is not flipped: input row hh lands at output row hh.
                for (int hh = h - 1; hh >= 0; --hh)
                {
                    // Two input rows share one chroma row of w/2 samples. For w=4, h=4 the U plane
                    // starts at 16, and row 3 reads from 16 + 1*2 = 18.
                    UIndex = wh + ((hh >> 1) * (w >> 1));
                    // Each row occupies w*3 bytes from hh*stride, so rows stay apart only when
                    // stride is at least w*3.
                    int o = hh * stride;

                    for (int ww = 0; ww < w; ++ww)
                    {
                        if ((ww & 1) == 0)
                        {
                            // A U sample is read only on even columns, so each one covers two
                            // neighboring pixels. u1 is centered on zero, in the range -128..127.
                            u1 = pwd[UIndex++] - 128;
                        }

                        // Luma is fixed at 128 in 20-bit fixed point: 128 << 20 = 134217728.
                        yy = 134217728;
                        // 524288 is 0.5 in this scale, so the later shift rounds to nearest
                        // instead of truncating. With no V term, red stays at 128.
                        R = yy + 524288;
                        // 360857 / 2^20 ≈ 0.344 and 1858077 / 2^20 ≈ 1.772. Example with u = 200:
                        // u1 = 72, so G = 134217728 - 25981704 + 524288 = 108760312, which shifts
                        // to 103. B comes to 268523560, which is above the limit.
                        G = yy - (360857 * u1) + 524288;
                        B = yy + (1858077 * u1) + 524288;

                        // 268435455 is (256 << 20) - 1, the largest value whose shift by 20 gives
                        // 255, so B in the example above clamps to it and becomes 255. Clamping
                        // before the shift also keeps negative values from reaching the byte cast.
                        if (R > 268435455)
                        {
                            R = 268435455;
                        }
                        else if (R < 0)
                        {
                            R = 0;
                        }
                        if (G > 268435455)
                        {
                            G = 268435455;
                        }
                        else if (G < 0)
                        {
                            G = 0;
                        }
                        if (B > 268435455)
                        {
                            B = 268435455;
                        }
                        else if (B < 0)
                        {
                            B = 0;
                        }
                        // Bytes go out in blue, green, red order, three per pixel.
                        ptr[o++] = (byte)(B >> 20);
                        ptr[o++] = (byte)(G >> 20);
                        ptr[o++] = (byte)(R >> 20);
                    }
                }
            }
        }

        /// <summary>
        /// YU12的V分量转BGR24(亮度固定为128)
        /// 一个像素点由三个字节组成
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void DecodeFrameRowsB(IntPtr _in, int w, int h, int stride, ref IntPtr _out)
        {
            // Same sizing as the U-only view.
            _out = AllocateBuffer(Math.Max(stride, w * 3) * h);

            unsafe
            {
                byte* pwd = (byte*)_in.ToPointer();
                byte* ptr = (byte*)_out.ToPointer();
                int wh = w * h;
                int VIndex;  //v-component index
                int yy;     //y-component
                int v1 = 0;    //v-component

                int R;
                int G;
                int B;

                for (int hh = h - 1; hh >= 0; --hh)
                {
                    // V follows U, so its offset adds the U plane size wh/4. For w=4, h=4, row 3
                    // reads from 16 + 4 + 2 = 22.
                    VIndex = wh + (wh >> 2) + ((hh >> 1) * (w >> 1));
                    int o = hh * stride;

                    for (int ww = 0; ww < w; ++ww)
                    {
                        if ((ww & 1) == 0)
                        {
                            // Each V sample covers two neighboring pixels, as U does in the U-only
                            // view.
                            v1 = pwd[VIndex++] - 128;
                        }

                        yy = 134217728;
                        // 1470104 / 2^20 ≈ 1.402 and 748830 / 2^20 ≈ 0.714, and blue has no V
                        // term, so it stays at 128. Example with v = 0: v1 = -128, so R =
                        // 134742016 - 188173312 < 0 and red clamps to 0. G = 134742016 + 95850240
                        // = 230592256, which shifts to 219.
                        R = yy + (1470104 * v1) + 524288;
                        G = yy - (748830 * v1) + 524288;
                        B = yy + 524288;

                        if (R > 268435455)
                        {
                            R = 268435455;
                        }
                        else if (R < 0)
                        {
                            R = 0;
                        }
                        if (G > 268435455)
                        {
                            G = 268435455;
                        }
                        else if (G < 0)
                        {
                            G = 0;
                        }
                        if (B > 268435455)
                        {
                            B = 268435455;
                        }
                        else if (B < 0)
                        {
                            B = 0;
                        }
                        ptr[o++] = (byte)(B >> 20);
                        ptr[o++] = (byte)(G >> 20);
                        ptr[o++] = (byte)(R >> 20);
                    }
                }
            }
        }

        /// <summary>
        /// YU12的Y与U分量转BGR24
        /// 一个像素点由三个字节组成
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void DecodeFrameRowsC(IntPtr _in, int w, int h, int stride, ref IntPtr _out)
        {
            // Same sizing; this view adds real luma to the U contribution.
            _out = AllocateBuffer(Math.Max(stride, w * 3) * h);

            unsafe
            {
                byte* pwd = (byte*)_in.ToPointer();
                byte* ptr = (byte*)_out.ToPointer();
                int wh = w * h;
                int YIndex;  //y-component index
                int UIndex;  //u-component index
                int yy;     //y-component
                int u1 = 0;    //u-component

                int R;
                int G;
                int B;

                for (int hh = h - 1; hh >= 0; --hh)
                {
                    // The Y plane has no padding, so row hh starts at hh*w and the index advances
                    // one byte per pixel.
                    YIndex = hh * w;
                    UIndex = wh + ((hh >> 1) * (w >> 1));
                    int o = hh * stride;

                    for (int ww = 0; ww < w; ++ww)
                    {
                        if ((ww & 1) == 0)
                        {
                            u1 = pwd[UIndex++] - 128;
                        }

                        // Luma goes into the same 20-bit scale. The largest sum, 255 << 20 plus
                        // 1858077*127 plus the rounding half, is about 504 million and stays below
                        // int.MaxValue, so the clamp always sees the true value.
                        yy = pwd[YIndex++] << 20;
                        R = yy + 524288;
                        G = yy - (360857 * u1) + 524288;
                        B = yy + (1858077 * u1) + 524288;

                        if (R > 268435455)
                        {
                            R = 268435455;
                        }
                        else if (R < 0)
                        {
                            R = 0;
                        }
                        if (G > 268435455)
                        {
                            G = 268435455;
                        }
                        else if (G < 0)
                        {
                            G = 0;
                        }
                        if (B > 268435455)
                        {
                            B = 268435455;
                        }
                        else if (B < 0)
                        {
                            B = 0;
                        }
                        ptr[o++] = (byte)(B >> 20);
                        ptr[o++] = (byte)(G >> 20);
                        ptr[o++] = (byte)(R >> 20);
                    }
                }
            }
        }

        /// <summary>
        /// YU12的Y与V分量转BGR24
        /// 一个像素点由三个字节组成
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void DecodeFrameRowsD(IntPtr _in, int w, int h, int stride, ref IntPtr _out)
        {
            // Same sizing; this view pairs real luma with V.
            _out = AllocateBuffer(Math.Max(stride, w * 3) * h);

            unsafe
            {
                byte* pwd = (byte*)_in.ToPointer();
                byte* ptr = (byte*)_out.ToPointer();
                int wh = w * h;
                int YIndex;  //y-component index
                int VIndex;  //v-component index
                int yy;     //y-component
                int v1 = 0;    //v-component

                int R;
                int G;
                int B;

                for (int hh = h - 1; hh >= 0; --hh)
                {
                    YIndex = hh * w;
                    // Same V offset as the V-only view: past the Y plane and past the wh/4 bytes
                    // of U.
                    VIndex = wh + (wh >> 2) + ((hh >> 1) * (w >> 1));
                    int o = hh * stride;

                    for (int ww = 0; ww < w; ++ww)
                    {
                        if ((ww & 1) == 0)
                        {
                            v1 = pwd[VIndex++] - 128;
                        }

                        // Because B = yy + 0.5 and the shift drops the rounding half, blue
                        // reproduces the luma byte exactly.
                        yy = pwd[YIndex++] << 20;
                        R = yy + (1470104 * v1) + 524288;
                        G = yy - (748830 * v1) + 524288;
                        B = yy + 524288;

                        if (R > 268435455)
                        {
                            R = 268435455;
                        }
                        else if (R < 0)
                        {
                            R = 0;
                        }
                        if (G > 268435455)
                        {
                            G = 268435455;
                        }
                        else if (G < 0)
                        {
                            G = 0;
                        }
                        if (B > 268435455)
                        {
                            B = 268435455;
                        }
                        else if (B < 0)
                        {
                            B = 0;
                        }
                        ptr[o++] = (byte)(B >> 20);
                        ptr[o++] = (byte)(G >> 20);
                        ptr[o++] = (byte)(R >> 20);
                    }
                }
            }
        }

        /// <summary>
        /// YU12的U与V分量转BGR24(亮度固定为128)
        /// 一个像素点由三个字节组成
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void DecodeFrameRowsE(IntPtr _in, int w, int h, int stride, ref IntPtr _out)
        {
            // Same sizing; luma is fixed and both chroma planes contribute.
            _out = AllocateBuffer(Math.Max(stride, w * 3) * h);

            unsafe
            {
                byte* pwd = (byte*)_in.ToPointer();
                byte* ptr = (byte*)_out.ToPointer();
                int wh = w * h;
                int UIndex;  //u-component index
                int VIndex;  //v-component index
                int yy;     //y-component
                int u1 = 0;    //u-component
                int v1 = 0;    //v-component

                int R;
                int G;
                int B;

                for (int hh = h - 1; hh >= 0; --hh)
                {
                    UIndex = wh + ((hh >> 1) * (w >> 1));
                    // The U and V rows use the same in-plane offset, so the two indices move in
                    // step.
                    VIndex = wh + (wh >> 2) + ((hh >> 1) * (w >> 1));
                    int o = hh * stride;

                    for (int ww = 0; ww < w; ++ww)
                    {
                        // Both samples are read on the same even column, so one U/V pair colors
                        // two pixels across and, through the row offset, two rows down.
                        if ((ww & 1) == 0)
                        {
                            u1 = pwd[UIndex++] - 128;
                            v1 = pwd[VIndex++] - 128;
                        }

                        //YUV420转RGB
                        yy = 134217728;
                        R = yy + (1470104 * v1) + 524288;
                        // Green takes both chroma terms. Example with u1 = v1 = 0: every channel
                        // is 134742016, which shifts to 128, giving a mid-gray pixel.
                        G = yy - (748830 * v1) - (360857 * u1) + 524288;
                        B = yy + (1858077 * u1) + 524288;

                        if (R > 268435455)
                        {
                            R = 268435455;
                        }
                        else if (R < 0)
                        {
                            R = 0;
                        }
                        if (G > 268435455)
                        {
                            G = 268435455;
                        }
                        else if (G < 0)
                        {
                            G = 0;
                        }
                        if (B > 268435455)
                        {
                            B = 268435455;
                        }
                        else if (B < 0)
                        {
                            B = 0;
                        }
                        // Each pixel is stored as blue, green, red, three bytes.
                        ptr[o++] = (byte)(B >> 20);
                        ptr[o++] = (byte)(G >> 20);
                        ptr[o++] = (byte)(R >> 20);
                    }
                }
            }
        }
    }
}

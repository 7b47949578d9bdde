/*
 * Converts a planar 4:2:0 YUV image into packed three-byte pixels, using nine integer coefficients
 * fetched once from ser through GetCoefficient. The two public entry points differ only in which
 * chroma plane is read as the first chroma component, and both forward to ConvertPlanar. Each
 * chroma pair is shared by two adjacent luma samples in two consecutive rows. Every matrix product
 * goes through Clamp before its ten fraction bits are shifted out.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Imaging4 {

    internal partial class YuvConverter {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToBytes(IntPtr input, object ser, int stride, int bys, int core, ref nint output) {
            ConvertPlanar(input, ser, stride, bys, core, ref output, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void ConvertYuvToBytesAlternate(IntPtr input, object ser, int stride, int bys, int core, ref nint output) {
            ConvertPlanar(input, ser, stride, bys, core, ref output, true);
        }

        /// <summary>
        /// Input holds a stride*bys luma plane followed by two chroma planes, each a quarter of
        /// that size. Output rows start core bytes apart.
        /// </summary>
        private static unsafe void ConvertPlanar(IntPtr input, object ser, int stride, int bys, int core, ref nint output, bool swapChroma) {
            unchecked {
                // When output is the zero pointer, a bys*core buffer is obtained and stored back
                // through the ref, so a later call with the same variable skips allocation.
                if (IsSamePointer(output, IntPtr.Zero))
                    output = AllocateBuffer(bys * core);
                byte* ptr = (byte*)input.ToPointer();
                byte* dest = (byte*)((IntPtr)output).ToPointer();
                int lumaSize = stride * bys;
                // Example with stride 4 and bys 2: lumaSize is 8 and each chroma plane holds 2
                // bytes, so the planes start at 8 and 10, or at 10 and 8 when swapped.
                int firstPlane = swapChroma ? lumaSize + (lumaSize >> 2) : lumaSize;
                int secondPlane = swapChroma ? lumaSize : lumaSize + (lumaSize >> 2);
                int chromaA = 0;
                int chromaB = 0;
                int m00 = GetCoefficient(ser, 0, 0);
                int m01 = GetCoefficient(ser, 0, 1);
                int m02 = GetCoefficient(ser, 0, 2);
                int m10 = GetCoefficient(ser, 1, 0);
                int m11 = GetCoefficient(ser, 1, 1);
                int m12 = GetCoefficient(ser, 1, 2);
                int m20 = GetCoefficient(ser, 2, 0);
                int m21 = GetCoefficient(ser, 2, 1);
                int m22 = GetCoefficient(ser, 2, 2);
                for (int row = bys - 1; row >= 0; row--) {
                    int lumaIndex = row * stride;
                    // Two luma rows share one chroma row of stride/2 samples: for example, rows 4
                    // and 5 both map to chroma row 2.
                    int chromaRow = (row >> 1) * (stride >> 1);
                    int indexA = firstPlane + chromaRow;
                    int indexB = secondPlane + chromaRow;
                    int destIndex = row * core;
                    int col = 0;
                    for (; col + 1 < stride; col += 2) {
                        int luma0 = ptr[lumaIndex];
                        int luma1 = ptr[lumaIndex + 1];
                        // Subtracting 128 centres chroma on zero, so mid-grey chroma adds nothing
                        // to the products.
                        chromaA = ptr[indexA++] - 128;
                        chromaB = ptr[indexB++] - 128;

                        // Bytes are written in matrix row order 2, 1, 0, so the third coefficient
                        // row fills the first byte of each pixel.
                        dest[destIndex++] = (byte)(Clamp(m20 * luma0 + m21 * chromaA + m22 * chromaB) >> 10);
                        dest[destIndex++] = (byte)(Clamp(m10 * luma0 + m11 * chromaA + m12 * chromaB) >> 10);
                        dest[destIndex++] = (byte)(Clamp(m00 * luma0 + m01 * chromaA + m02 * chromaB) >> 10);

                        dest[destIndex++] = (byte)(Clamp(m20 * luma1 + m21 * chromaA + m22 * chromaB) >> 10);
                        dest[destIndex++] = (byte)(Clamp(m10 * luma1 + m11 * chromaA + m12 * chromaB) >> 10);
                        dest[destIndex++] = (byte)(Clamp(m00 * luma1 + m01 * chromaA + m02 * chromaB) >> 10);

                        lumaIndex += 2;
                    }
                    // Handles a last odd column. It always starts at an even col, so it reads a
                    // fresh chroma pair.
                    for (; col < stride; col++) {
                        int luma = ptr[lumaIndex];
                        if ((col & 1) == 0) {
                            chromaA = ptr[indexA++] - 128;
                            chromaB = ptr[indexB++] - 128;
                        }

                        dest[destIndex++] = (byte)(Clamp(m20 * luma + m21 * chromaA + m22 * chromaB) >> 10);
                        dest[destIndex++] = (byte)(Clamp(m10 * luma + m11 * chromaA + m12 * chromaB) >> 10);
                        dest[destIndex++] = (byte)(Clamp(m00 * luma + m01 * chromaA + m02 * chromaB) >> 10);

                        lumaIndex++;
                    }
                }
            }
        }

        private static int Clamp(int value) {
            // Adding 512 makes the later >>10 round to nearest, and the 262143 ceiling shifts down
            // to 255, keeping results within a byte. Example: 1024*128 = 131072, plus 512, shifted
            // right by 10, gives 128.
            value += 512;
            if (value < 0)
                return 0;
            if (value > 262143)
                return 262143;
            return value;
        }
    }

}

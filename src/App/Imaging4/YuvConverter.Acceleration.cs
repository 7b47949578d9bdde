/*
 * Two static entry points for the converter: an availability check that reports false for any
 * device, and a frame conversion that passes its arguments unchanged to EncodeTile.
 */
using System;
using System.Collections.Concurrent;
using System.Management;

namespace App.Imaging4
{
    internal partial class YuvConverter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsAccelerationAvailable(int device)
        {
            // The device number is never read.
            return false;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ConvertFrameViaHelper(nint source, object settings, int width, int height, int stride, ref nint destination)
        {
            // Because destination is passed by ref, any value EncodeTile assigns to it reaches
            // this method's caller.
            EncodeTile(source, settings, width, height, stride, ref destination);
        }
    }
}

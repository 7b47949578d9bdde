/*
 * Holds one or two integers as event data. Each constructor runs the static Initialize and ayn
 * hooks first, then stores its arguments, which the read-only properties return; Min and Position
 * both return the first value.
 */
using System;
using System.Drawing.Imaging;

namespace App.Ranges
{
    public partial class RangeEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the first constructor argument and backs both Min and Position.
        /// </summary>
        private int ayh;
        /// <summary>
        /// Backs Max; the one-argument constructor never sets it, so Max stays 0 in that case.
        /// </summary>
        private int ayi;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RangeEventArgs(int e)
        {
            // Runs before the fields are assigned, so the values are stored only after Initialize
            // returns.
            Initialize();
            ayn(this);
            ayh = e;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RangeEventArgs(int e, int h)
        {
            Initialize();
            ayn(this);
            ayh = e;
            ayi = h;
        }

        public int Min
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ayh;
            }
        }

        public int Max
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ayi;
            }
        }

        /// <summary>
        /// Returns the same field as Min, so new RangeEventArgs(5, 9) gives Position 5, Min 5 and
        /// Max 9.
        /// </summary>
        public int Position
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ayh;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            // Only calls Diagnostics2.Bootstrapper.agzk.
            Diagnostics2.Bootstrapper.agzk();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ayn(object args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsReady()
        {
            // Returns true on every call.
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsDeferred()
        {
            // Returns false on every call.
            return false;
        }
    }
}

/*
 * A mutable value type holding three ints set together; ImageAdapter.TryGetTriplet only ever
 * outputs its all-zero default.
 */
using System.Runtime.CompilerServices;

namespace Records
{
    public struct IntTriple
    {
        public int ValueA;
        public int ValueB;
        public int ValueC;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntTriple(int valueA, int valueB, int valueC)
        {
            this.ValueA = valueA;
            this.ValueB = valueB;
            this.ValueC = valueC;
        }
    }
}

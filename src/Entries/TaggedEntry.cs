/*
 * A mutable value type bundling a ushort code, an int value, a string and an int offset;
 * ImageAdapter.TryGetEntry only ever outputs its default, whose Text is null.
 */
using System.Runtime.CompilerServices;

namespace Entries
{
    public struct TaggedEntry
    {
        public ushort Code;
        public int Value;
        public string Text;
        public int Offset;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaggedEntry(ushort code, int value, string text, int offset)
        {
            this.Code = code;
            this.Value = value;
            this.Text = text;
            this.Offset = offset;
        }
    }
}

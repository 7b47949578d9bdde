using System.Threading;

namespace Diagnostics2
{
    /// <summary>
    /// One-time start-up step that classes call before their first work (also reached as
    /// agzk, Initialize and Run). Reset lets a source start over.
    /// </summary>
    internal static class Bootstrapper
    {
        private static int initialized;

        internal static void EnsureInitialized() => Interlocked.Exchange(ref initialized, 1);

        internal static void agzk() => EnsureInitialized();

        internal static void Initialize() => EnsureInitialized();

        internal static void Run() => EnsureInitialized();

        internal static void Reset() => Interlocked.Exchange(ref initialized, 0);
    }
}

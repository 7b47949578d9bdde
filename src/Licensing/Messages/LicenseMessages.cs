/*
 * Returns message text from Resources2.ResourceStrings by numeric id: LookupText always yields the
 * entry for one fixed id, and LookupResource passes any id straight through.
 */
namespace Licensing.Messages
{
    internal static class LicenseMessages
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string LookupText(object key)
        {
            return (string)LookupResource(255766);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupResource(int id)
        {
            return Resources2.ResourceStrings.GetString(id);
        }
    }
}

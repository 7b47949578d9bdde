/*
 * Thrown by LicenseClient when the licensing server rejects a request with a client-side HTTP
 * status.
 */
using System;
namespace Licensing.Errors
{
    internal sealed class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {
        }
    }
}

/*
 * Holds the token and public key text taken from activation, validation or refresh replies.
 */
namespace Licensing.Models
{
    internal sealed class LicenseInfo
    {
        public string LicenseToken
        {
            get;
            set;
        }

        public string PublicKeyPem
        {
            get;
            set;
        }
    }
}

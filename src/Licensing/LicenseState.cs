/*
 * Holds a license token, a PEM public key and two time stamps as plain mutable properties with no
 * validation, and an unset time reads as DateTime.MinValue.
 */
using System;

namespace Licensing
{
    internal sealed class LicenseState
    {
        private string _licenseTokenValue;
        private string _publicKeyPemValue;
        private DateTime _lastSuccessTsValue;
        private DateTime _savedAtValue;

        public string LicenseToken
        {
            get { return _licenseTokenValue; }
            set { _licenseTokenValue = value; }
        }

        public string PublicKeyPem
        {
            get { return _publicKeyPemValue; }
            set { _publicKeyPemValue = value; }
        }

        public DateTime LastSuccessfulOnlineCheckAtUtc
        {
            get { return _lastSuccessTsValue; }
            set { _lastSuccessTsValue = value; }
        }

        public DateTime SavedAtUtc
        {
            get { return _savedAtValue; }
            set { _savedAtValue = value; }
        }
    }
}

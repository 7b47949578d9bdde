/*
 * Carries the outcome of a license check, and it is built only through three factory methods
 * because every setter is private.
 */
using Licensing.Model;

namespace LicenseVerification
{
    internal sealed class LicenseCheckResult
    {
        private bool _isLicensed;
        private bool _usedOfflineClaim;
        private string _reasonValue;
        private LicenseInfo _claimValue;

        public bool GetSuccess() { return _isLicensed; }
        private void SetLicensed(bool v) { _isLicensed = v; }

        public bool GetCached() { return _usedOfflineClaim; }
        private void SetOfflineClaim(bool v) { _usedOfflineClaim = v; }

        public string GetMessage() { return _reasonValue; }
        private void SetReason(string v) { _reasonValue = v; }

        public LicenseInfo GetLicense() { return _claimValue; }
        private void SetClaim(LicenseInfo v) { _claimValue = v; }

        public static LicenseCheckResult CreateSuccess(object claim)
        {
            var s = new LicenseCheckResult();
            s.SetLicensed(true);
            // A non-null claim that is not a LicenseInfo throws here, and the message stays null
            // on success.
            s.SetClaim((LicenseInfo)claim);
            return s;
        }

        public static LicenseCheckResult CreateFailure(object reason)
        {
            var s = new LicenseCheckResult();
            s.SetLicensed(false);
            // A null reason becomes "Unknown error", and a non-string reason throws on the cast.
            s.SetReason((string)(reason ?? "Unknown error"));
            return s;
        }

        /// <summary>
        /// This reports failure with GetCached true and no license or message, so GetSuccess alone
        /// cannot tell it from a rejection.
        /// </summary>
        public static LicenseCheckResult CreateCached()
        {
            var s = new LicenseCheckResult();
            s.SetLicensed(false);
            s.SetOfflineClaim(true);
            return s;
        }
    }
}

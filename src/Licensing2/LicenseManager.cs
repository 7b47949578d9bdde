using System;
using System.Threading;
using fy;
using Licensing;
using Licensing.Client;
using Licensing.Errors;
using Licensing.Messages;
using Licensing.Model;
using Licensing.Parsing;
using LicenseVerification;
using Licensing3;
using Localization;
using MachineId;
using Resources2;

namespace Licensing2
{
    /// <summary>
    /// Holds the licence of this run. The stored token is checked against the built-in public key
    /// at start; the licence server confirms it later (background check, refresh timer, Refresh in
    /// the licence dialog). A licence that was refused, expired or not confirmed online within its
    /// offline allowance no longer counts.
    /// </summary>
    internal static class LicenseManager
    {
        private static readonly object syncRoot = new object();
        private static LicenseInfo currentLicense;
        private static LicenseState storedState;
        private static LicenseCheckResult lastResult;
        private static RefreshState refreshState;
        private static string statusMessage;

        /// <summary>
        /// The start-up check. A failure that was already reported once comes back as a cached
        /// result, which ends the start without a second message.
        /// </summary>
        public static LicenseCheckResult RunActivationFlow()
        {
            lock (syncRoot)
            {
                if (lastResult != null && !lastResult.GetSuccess())
                    return LicenseCheckResult.CreateCached();
            }

            LicenseCheckResult result;
            try
            {
                LicenseInfo license = LoadStoredLicense();
                string expiration = GetExpirationMessage();
                if (license == null)
                    result = LicenseCheckResult.CreateFailure(ResourceStrings.agwv(248000));
                else if (!string.IsNullOrEmpty(expiration))
                    result = LicenseCheckResult.CreateFailure(expiration);
                else
                    result = LicenseCheckResult.CreateSuccess(license);
            }
            catch (Exception ex)
            {
                result = LicenseCheckResult.CreateFailure(ex.Message);
            }

            lock (syncRoot)
            {
                lastResult = result;
            }
            return result;
        }

        public static LicenseInfo GetCurrentLicense()
        {
            lock (syncRoot)
            {
                return currentLicense;
            }
        }

        public static bool HasActiveLicense()
        {
            lock (syncRoot)
            {
                return currentLicense != null && refreshState != RefreshState.Suspended && refreshState != RefreshState.Revoked;
            }
        }

        public static RefreshState GetLicenseStatus()
        {
            lock (syncRoot)
            {
                return refreshState;
            }
        }

        /// <summary>
        /// The last error the licence server gave, or an empty string.
        /// </summary>
        public static string GetStatusMessage()
        {
            lock (syncRoot)
            {
                return statusMessage ?? string.Empty;
            }
        }

        /// <summary>
        /// Checks the current licence against the end of its validity and its offline allowance
        /// (the last online confirmation plus the licence's offline days; none means no limit). A
        /// licence past either is dropped, and the reason is returned; otherwise the result is
        /// empty. The validity ends at the date the licence dialog's status row turns at; the reason
        /// is the text that row and the dialog's offline row show then.
        /// </summary>
        public static string GetExpirationMessage()
        {
            lock (syncRoot)
            {
                if (currentLicense == null)
                    return string.Empty;

                DateTime now = DateTime.UtcNow;
                DateTime expiry = currentLicense.GetIssuedDate();
                if (expiry != DateTime.MinValue && expiry <= now)
                {
                    refreshState = RefreshState.Revoked;
                    currentLicense = null;
                    return ResourceStrings.agwv(248292);
                }

                // The same allowance the licence dialog shows: the first count when positive,
                // otherwise the second.
                int offlineDays = currentLicense.GetMaxUsers() > 0 ? currentLicense.GetMaxUsers() : currentLicense.GetSeatCount();
                DateTime lastOnline = storedState == null ? DateTime.MinValue : storedState.LastSuccessfulOnlineCheckAtUtc;
                if (offlineDays > 0 && refreshState != RefreshState.Active && (lastOnline == DateTime.MinValue || lastOnline.AddDays(offlineDays) <= now))
                {
                    refreshState = RefreshState.Suspended;
                    currentLicense = null;
                    return ResourceStrings.agwv(248292);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The licence's end date, shown at start when it comes within the next 30 days, else empty.
        /// </summary>
        public static string GetLicenseExpiryText(LicenseInfo license)
        {
            if (license == null || license.GetIssuedDate() == DateTime.MinValue)
                return string.Empty;

            TimeSpan left = license.GetIssuedDate() - DateTime.UtcNow;
            if (left.TotalDays > 30d)
                return string.Empty;

            return license.GetIssuedDate().ToLocalTime().ToShortDateString();
        }

        /// <summary>
        /// Asks the licence server about the current licence on a background thread, then hands
        /// the outcome to the callback: empty when all is well, else the reason.
        /// </summary>
        public static void StartBackgroundCheck(Action<string> callback)
        {
            Thread thread = new Thread(() =>
            {
                string message;
                try
                {
                    RefreshOnline();
                    message = GetExpirationMessage();
                }
                catch (LicenseException ex)
                {
                    message = (string)DescribeError(ex.Message);
                }
                catch (Exception)
                {
                    // The server could not be reached; the offline allowance decides.
                    message = GetExpirationMessage();
                }

                if (callback != null)
                    callback(message);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Reads the stored licence again and has the server confirm it (Refresh in the licence
        /// dialog). A refusal by the server is thrown as a LicenseException.
        /// </summary>
        public static object LoadLicense()
        {
            if (LoadStoredLicense() == null)
                return null;

            RefreshOnline();
            return GetCurrentLicense();
        }

        /// <summary>
        /// Records a successful answer of the licence server: the licence is active and the time
        /// is stored as its last online confirmation.
        /// </summary>
        public static void VerifyOnlineStatus()
        {
            LicenseState state;
            lock (syncRoot)
            {
                refreshState = RefreshState.Active;
                statusMessage = null;
                state = storedState;
            }

            if (state != null)
            {
                state.LastSuccessfulOnlineCheckAtUtc = DateTime.UtcNow;
                LicenseStore.SaveLicenseState(state);
            }
        }

        /// <summary>
        /// Keeps a licence error of the server as the status message and returns it in the
        /// user's language.
        /// </summary>
        public static object DescribeError(object message)
        {
            lock (syncRoot)
            {
                statusMessage = (string)message;
            }
            return LocalizeMessage(message);
        }

        public static object LocalizeMessage(object message)
        {
            return CultureSettings.ResolveCultureName(message);
        }

        /// <summary>
        /// Activates a licence key on the server for this machine and stores the licence it
        /// returns. The server's refusal is thrown.
        /// </summary>
        public static LicenseInfo ActivateLicense(string licenseKey)
        {
            Licensing.Models.LicenseInfo activated = new LicenseClient().ActivateLicense(licenseKey, MachineIdentity.ComputeMachineHash());
            LicenseInfo license = LicenseParser.ParseLicense(activated.LicenseToken, LicenseMessages.LookupText(activated.PublicKeyPem));

            LicenseState state = new LicenseState();
            state.LicenseToken = activated.LicenseToken;
            state.PublicKeyPem = activated.PublicKeyPem;
            state.LastSuccessfulOnlineCheckAtUtc = DateTime.UtcNow;
            LicenseStore.SaveLicenseState(state);

            lock (syncRoot)
            {
                storedState = state;
                currentLicense = license;
                refreshState = RefreshState.Active;
                statusMessage = null;
                lastResult = null;
            }
            return license;
        }

        /// <summary>
        /// Removes the licence from this machine: the server releases it first, then the stored
        /// files are deleted. The server's refusal is thrown and leaves everything in place.
        /// </summary>
        public static void SaveLicense()
        {
            LicenseState state = LicenseStore.LoadLicenseState();
            if (state != null)
                new LicenseClient().DeactivateLicense(state.LicenseToken, MachineIdentity.ComputeMachineHash());

            LicenseStore.CleanUpStaleFiles();
            lock (syncRoot)
            {
                storedState = null;
                currentLicense = null;
                refreshState = RefreshState.Unknown;
            }
        }

        /// <summary>
        /// Loads the stored token and checks it against the built-in public key. No stored licence
        /// gives null; a token that fails the check throws.
        /// </summary>
        private static LicenseInfo LoadStoredLicense()
        {
            LicenseState state = LicenseStore.LoadLicenseState();
            LicenseInfo license = state == null ? null : LicenseParser.ParseLicense(state.LicenseToken, LicenseMessages.LookupText(state.PublicKeyPem));
            lock (syncRoot)
            {
                storedState = state;
                currentLicense = license;
            }
            return license;
        }

        /// <summary>
        /// Has the server renew the stored token. A refusal revokes the licence of this run.
        /// </summary>
        private static void RefreshOnline()
        {
            LicenseState state;
            lock (syncRoot)
            {
                state = storedState;
            }
            if (state == null)
                return;

            try
            {
                Licensing.Models.LicenseInfo refreshed = new LicenseClient().RefreshLicense(state.LicenseToken, MachineIdentity.ComputeMachineHash());
                if (!string.IsNullOrEmpty(refreshed.LicenseToken))
                {
                    LicenseInfo license = LicenseParser.ParseLicense(refreshed.LicenseToken, LicenseMessages.LookupText(state.PublicKeyPem));
                    state.LicenseToken = refreshed.LicenseToken;
                    lock (syncRoot)
                    {
                        currentLicense = license;
                    }
                }
            }
            catch (LicenseException)
            {
                lock (syncRoot)
                {
                    refreshState = RefreshState.Revoked;
                    currentLicense = null;
                }
                throw;
            }
            VerifyOnlineStatus();
        }
    }
}

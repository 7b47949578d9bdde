/*
 * Keeps a license session alive from a thread-pool timer. StartRefreshTimer creates the timer only
 * when a current license has raw data. Each tick either fetches a fresh status message and machine
 * hash through RetryRefresh or reports the stored pair through ApplyRefresh. The timer, the
 * pending message and the hash are shared under _lock, and _runningTick keeps ticks from
 * overlapping. ReleaseTimer clears all state and submits any pending message as a final report.
 */
using System;
using System.Threading;
using fy;
using Licensing.Client;
using Licensing.Errors;
using Licensing.Model;
using Licensing.Status;
using Licensing2;
using MachineId;
using Resources2;

namespace Cache.Refresh
{
    // Background license session refresh on a one-minute interval.
    // Uses System.Threading.Timer to avoid blocking the main message loop.
    internal static class RefreshScheduler
    {
        /// <summary>
        /// Guards _timer, _pending and _machineHash. Network calls run outside it, so a slow server
        /// never holds the lock.
        /// </summary>
        private static readonly object _lock = new object();
        private static Timer _timer;
        private static string _pending;
        private static string _machineHash;

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void StartRefreshTimer()
        {
            LicenseInfo license = LicenseManager.GetCurrentLicense();
            if (license == null || string.IsNullOrEmpty(license.GetRawData()))
                return;

            lock (_lock)
            {
                // A repeated call while a timer exists does nothing; a due time of 0 runs the
                // first tick at once.
                if (_timer != null) return;
                _timer = new Timer(OnTimerTick, null, 0, 60000);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ReleaseTimer()
        {
            // State is swapped out under the lock, and disposal and the final report then run
            // outside it so ticks are not blocked meanwhile.
            Timer toDispose = null;
            string pending = null;
            lock (_lock)
            {
                toDispose = _timer;
                _timer = null;
                pending = _pending;
                _pending = null;
                _machineHash = null;
            }

            if (toDispose != null)
            {
                toDispose.Dispose();
            }

            if (!string.IsNullOrEmpty(pending))
            {
                // A failed final report is swallowed; the state is already cleared either way.
                try { new LicenseClient().SubmitReport(pending); } catch { }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnTimerTick(object state)
        {
            // Timer callbacks can overlap when one outlasts the period; Exchange returns the old
            // value, so a tick that sees 1 leaves at once.
            if (Interlocked.Exchange(ref _runningTick, 1) != 0)
                return;
            try
            {
                LicenseManager.GetExpirationMessage();
                RefreshState refreshState = LicenseManager.GetLicenseStatus();

                // With no license, or a Suspended or Revoked status, the tick does nothing but
                // keeps the timer, so the check repeats on the next tick.
                if (LicenseManager.GetCurrentLicense() == null
                    || refreshState == RefreshState.Suspended
                    || refreshState == RefreshState.Revoked)
                {
                    return;
                }

                string pending;
                string machineHash;
                lock (_lock)
                {
                    pending = _pending;
                    machineHash = _machineHash;
                }

                // The pair is set and cleared together, so either one missing means no session is
                // held yet and one must be fetched before reporting.
                if (string.IsNullOrEmpty(pending) || string.IsNullOrEmpty(machineHash))
                {
                    RetryRefresh();
                    return;
                }

                ApplyRefresh(pending, machineHash);
            }
            finally
            {
                // Always release the re-entry guard. A missed Exchange(0)
                // here silently wedges the refresh for the rest of
                // the process lifetime because every subsequent tick sees
                // the guard as busy.
                Interlocked.Exchange(ref _runningTick, 0);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RetryRefresh()
        {
            try
            {
                LicenseInfo license = LicenseManager.GetCurrentLicense();
                if (license == null || string.IsNullOrEmpty(license.GetRawData()))
                    return;

                string machineHash = MachineIdentity.ComputeMachineHash();
                LicenseClient client = new LicenseClient();
                LicenseStatus status = client.GetLicenseStatus(license.GetRawData(), machineHash);
                // An empty message leaves state and interval unchanged, so the next tick fetches
                // again.
                if (string.IsNullOrEmpty(status.GetStatusMessage()))
                    return;

                LicenseManager.VerifyOnlineStatus();
                lock (_lock)
                {
                    _machineHash = machineHash;
                    _pending = status.GetStatusMessage();
                    // The timer is checked because ReleaseTimer may have cleared it while the
                    // request ran.
                    if (_timer != null)
                    {
                        // The status code is taken as seconds with a 30-second floor: a code of
                        // 120 gives 120000 ms, and a code of 10 gives 30000 ms.
                        int interval = Math.Max(30000, status.GetStatusCode() * 1000);
                        _timer.Change(interval, interval);
                    }
                }
            }
            catch (LicenseException ex)
            {
                LicenseManager.DescribeError(ex.Message);
            }
            catch
            {
                // Any other failure restores the one-minute interval, undoing a longer one set
                // from an earlier status.
                LicenseManager.GetExpirationMessage();
                lock (_lock)
                {
                    if (_timer != null)
                    {
                        _timer.Change(60000, 60000);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ApplyRefresh(string pending, string machineHash)
        {
            try
            {
                LicenseClient client = new LicenseClient();
                client.ReportEvent(pending, machineHash);
                LicenseManager.VerifyOnlineStatus();
            }
            catch (LicenseException ex)
            {
                // Only this exact message, compared ordinally, counts as a rejected token; other
                // license errors keep the pair for a retry.
                if (string.Equals(ex.Message, ResourceStrings.agwv(253276), StringComparison.Ordinal))
                {
                    // The server rejected this token; drop it and
                    // request a new one on the next tick.
                    lock (_lock)
                    {
                        _pending = null;
                        _machineHash = null;
                        if (_timer != null)
                        {
                            // The period restarts at one minute with no delay; with the pair
                            // cleared, the next tick that passes the guard goes to RetryRefresh.
                            _timer.Change(0, 60000);
                        }
                    }
                    return;
                }
                LicenseManager.DescribeError(ex.Message);
            }
            catch
            {
                // Other failures keep the pair, so the same report is sent again on the next tick.
                LicenseManager.GetExpirationMessage();
            }
        }

        /// <summary>
        /// Re-entry flag for OnTimerTick: 0 when idle and 1 while a tick runs, changed only through
        /// Interlocked.Exchange.
        /// </summary>
        private static int _runningTick;
    }
}

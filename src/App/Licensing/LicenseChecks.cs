/*
 * Gates the HighQuality demosaic mode behind a license test. CheckLicense passes when a
 * resource-named environment variable holds a value, or when the current license's type matches a
 * resource string. NormalizeState and IsValidState consult it only for HighQuality.
 */
using System;
using System.Runtime.CompilerServices;
using ei;
using Licensing.Model;
using Licensing2;
using Resources2;

namespace App.Licensing
{
    internal static class LicenseChecks
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckLicense()
        {
            // Any value that is not blank counts, whatever its content.
            string raw = Environment.GetEnvironmentVariable(GetResourceText(157544));
            if (!string.IsNullOrWhiteSpace(raw)) return true;

            // The as cast yields null for a license that is not a LicenseInfo, which counts as
            // unlicensed.
            LicenseInfo val = LicenseManager.GetCurrentLicense() as LicenseInfo;
            if (val == null) return false;

            return string.Equals(val.LicenseType, GetResourceText(157610), StringComparison.OrdinalIgnoreCase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DemosaicMode NormalizeState(DemosaicMode value)
        {
            // Unlicensed HighQuality falls back to Bilinear.
            if (!CheckLicense() && value == DemosaicMode.HighQuality) return DemosaicMode.Bilinear;
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidState(DemosaicMode value)
        {
            return value != DemosaicMode.HighQuality || CheckLicense();
        }

        private static string GetResourceText(int id)
        {
            return ResourceStrings.agwv(id);
        }
    }
}

/*
 * Reports the running assembly's version and a fixed build timestamp as display text. The version
 * methods read the version fresh through reflection (assembly, then its name, then its Version)
 * and split it into parts through small object-typed helpers. They fill format strings that
 * Resources2.ResourceStrings looks up by numeric id. A null version counts as missing: the major
 * number falls back to 1 and the version text to a separate resource string. The static
 * constructor runs the Diagnostics2 step before BuildDate is assigned, on first use of any member.
 */
using System;

namespace Versioning
{
    internal static class VersionInfo
    {
        /// <summary>
        /// Set only in the static constructor and stored with DateTimeKind.Utc, so readers must
        /// convert it before showing a local time.
        /// </summary>
        public static readonly DateTime BuildDate;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public static Version GetAssemblyVersion()
        {
            // Reads the version of the assembly that contains this class, not the entry assembly;
            // AssemblyName.Version may be null, which the callers test for.
            return (Version)GetVersionOf(GetAssemblyName(GetExecutingAssembly()));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public static int GetMajorVersion()
        {
            // Version's == operator handles null, so this is a null test; the version is read a
            // second time for its major part, and a null version yields 1.
            if (!VersionsEqual(GetCurrentVersion(), null))
            {
                return GetMajor(GetCurrentVersion());
            }
            return 1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public static string GetVersionString()
        {
            Version version = (Version)GetCurrentVersion();
            if (!VersionsEqual(version, null))
            {
                return (string)FormatVersionText(GetResourceString(7500), GetMajor(version), GetMinor(version), GetBuild(version));
            }
            return (string)GetResourceString(7526);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public static string GetReleaseLabel()
        {
            // Goes through GetMajorVersion, so a missing version shows as major 1 here too.
            return (string)FormatText(GetResourceString(7540), GetCurrentMajorVersion());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public static string GetBuildDateLocal()
        {
            DateTime buildDate = BuildDate;
            // Because the stored kind is Utc, ToLocalTime shifts by the machine's current offset;
            // the result lands in the local copy and leaves the readonly field unchanged.
            buildDate = buildDate.ToLocalTime();
            return buildDate.ToString((string)GetResourceString(7576));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static VersionInfo()
        {
            // Runs before BuildDate is assigned; if it throws, the type initializer fails and the
            // class can't be used afterwards.
            InitializeDependencies();
            BuildDate = new DateTime(2026, 8, 5, 0, 0, 0, DateTimeKind.Utc);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetExecutingAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAssemblyName(object assembly)
        {
            return ((System.Reflection.Assembly)assembly).GetName();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetVersionOf(object assemblyName)
        {
            return ((System.Reflection.AssemblyName)assemblyName).Version;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCurrentVersion()
        {
            return GetAssemblyVersion();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool VersionsEqual(object left, object right)
        {
            // Casts both sides back to Version so the overloaded operator decides equality; == on
            // the object parameters would only compare references.
            return (Version)left == (Version)right;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetMajor(object version)
        {
            return ((Version)version).Major;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int id)
        {
            // Returns object, so every caller casts the result to string before use.
            return Resources2.ResourceStrings.agwv(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetMinor(object version)
        {
            return ((Version)version).Minor;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetBuild(object version)
        {
            return ((Version)version).Build;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatVersionText(object format, object major, object minor, object build)
        {
            // The boxed numbers fill the format's placeholders in order: major, minor, build.
            return string.Format((string)format, major, minor, build);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetCurrentMajorVersion()
        {
            return GetMajorVersion();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FormatText(object format, object value)
        {
            // Single-argument form, used for the release label with the major number.
            return string.Format((string)format, value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeDependencies()
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}

using System;
using App.Docking3;
using dk;
using PixelScope;
using PixelScope.Serialization;
using ProfileBridge;

namespace ProfileAccess
{
    /// <summary>
    /// Records on a document's preview layer which profile its settings came from, with a key
    /// that is the document's settings as profile text, so later edits can be told apart.
    /// </summary>
    internal static class ProfileFields
    {
        /// <summary>The settings no longer match the key recorded at the last apply or save.</summary>
        public static bool IsProfileChanged(ImageDockContent document)
        {
            return !string.Equals(DescribeState(document), document.previewLayer.GetKey(), StringComparison.Ordinal);
        }

        /// <summary>Stores the document's current settings as its own (custom) profile.</summary>
        public static void SaveProfile(ImageDockContent document)
        {
            PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, null, null);
            document.previewLayer.Initialize(profile, DescribeState(document));
        }

        /// <summary>Records that the document now follows the given profile source.</summary>
        public static void ApplyProfile(ImageDockContent document, LoadMode mode, string path, string name)
        {
            document.previewLayer.Load(mode, path, name, DescribeState(document));
        }

        /// <summary>
        /// Every supported section of the document as profile text, without the creation time,
        /// so equal settings give equal text.
        /// </summary>
        internal static string DescribeState(ImageDockContent document)
        {
            PixelScopeParameterProfile profile = ProfileMapper.CreateProfileFromSections(document, null, null);
            profile.createdUtc = null;
            return ProfileSerializer.ProfileToJson(profile);
        }
    }
}

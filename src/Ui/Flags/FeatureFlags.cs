namespace Ui.Flags
{
    /// <summary>
    /// Switches for optional parts of the user interface.
    /// </summary>
    internal static class FeatureFlags
    {
        /// <summary>
        /// True when the hidden accessibility text boxes of the dialogs are wanted. They are off
        /// in this build, as FileManifest.IsDisabled also reports.
        /// </summary>
        internal static bool IsDisabled()
        {
            return FileManifests.FileManifest.IsDisabled();
        }
    }
}

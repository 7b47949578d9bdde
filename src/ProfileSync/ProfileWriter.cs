using App.Docking3;
using dk;
using ProfileAccess;

namespace ProfileSync
{
    /// <summary>Starts a document's profile record from its own settings.</summary>
    internal static class ProfileWriter
    {
        /// <summary>
        /// A document whose record is not started yet follows its own settings (Document mode);
        /// one already started keeps its record.
        /// </summary>
        public static void SyncProfile(object content)
        {
            ImageDockContent document = (ImageDockContent)content;
            if (document == null || document.IsDisposed || document.previewLayer.GetIsBusy())
            {
                return;
            }
            document.previewLayer.Load(LoadMode.Document, null, null, ProfileFields.DescribeState(document));
        }
    }
}

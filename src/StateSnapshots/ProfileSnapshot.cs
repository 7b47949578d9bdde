using App.Docking3;
using App.Docking5;
using Common2;
using ImageFilters2;
using ImageProcessing;

namespace StateSnapshots
{
    /// <summary>
    /// A copy of the settings a profile can change on a document: its adjustments (Metadata), raw
    /// decode request (Session) and YUV decode state (Options). Fields, so callers can set the
    /// members of the two structs in place.
    /// </summary>
    internal sealed class ProfileSnapshot
    {
        public object Metadata;
        public FilterPanel.DecodeRequest Session;
        public AnimatedImagePanel.DeviceState Options;

        /// <summary>Copies the document's current settings; nothing is shared with it.</summary>
        public static ProfileSnapshot Capture(object target)
        {
            ImageDockContent page = (ImageDockContent)target;
            ProfileSnapshot snapshot = new ProfileSnapshot();
            snapshot.Metadata = page.Source2 == null ? null : ((ImageAdjustments)page.Source2).Clone2(true);
            snapshot.Session = ImageCodec.CopyState(page.Options, true);
            snapshot.Options = CopyOptions(page.Metrics);
            return snapshot;
        }

        /// <summary>
        /// A copy to edit. It always has adjustments, so sections can be written into it; a
        /// snapshot without them gets defaults.
        /// </summary>
        public ProfileSnapshot Duplicate()
        {
            ProfileSnapshot copy = new ProfileSnapshot();
            copy.Metadata = Metadata == null ? new ImageAdjustments() : ((ImageAdjustments)Metadata).Clone2(true);
            copy.Session = ImageCodec.CopyState(Session, true);
            copy.Options = CopyOptions(Options);
            return copy;
        }

        private static AnimatedImagePanel.DeviceState CopyOptions(AnimatedImagePanel.DeviceState state)
        {
            if (state.FileNames != null)
            {
                state.FileNames = (string[])state.FileNames.Clone();
            }
            if (state.ColorMatrix != null)
            {
                state.ColorMatrix = (int[,])state.ColorMatrix.Clone();
            }
            return state;
        }
    }
}

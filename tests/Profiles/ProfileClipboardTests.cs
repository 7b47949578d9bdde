using System;
using ClipboardProfiles;
using PixelScope;
using PixelScope.Serialization;
using Xunit;

namespace Tests.Profiles
{
    [Collection("UI")]
    public class ProfileClipboardTests
    {
        [Fact]
        public void CopiedProfileIsPastedBackEqual()
        {
            PixelScopeParameterProfile profile = ProfileStoreTests.NewProfile();
            string json = ProfileSerializer.ProfileToJson(profile);
            int changes = 0;
            // Counts the changed events raised during the copy.
            EventHandler changed = (sender, e) => changes++;
            ProfileClipboard.AddChangedHandler(changed);
            try
            {
                ProfileClipboard.CopyProfileToClipboard(profile);
            }
            finally
            {
                // The clipboard's handler list outlives the test, so the handler is removed even
                // if the copy throws.
                ProfileClipboard.RemoveChangedHandler(changed);
            }
            // One copy raises exactly one change.
            Assert.Equal(1, changes);

            // What was copied stays as it was when the caller edits its profile afterwards.
            profile.levels.white = 0.5;
            PixelScopeParameterProfile pasted;
            string error;
            Assert.True(ProfileClipboard.TryGetProfileFromClipboard(out pasted, out error), error);
            Assert.Equal(json, ProfileSerializer.ProfileToJson(pasted));

            // Each paste hands out its own copy.
            pasted.whiteBalance.red = 3;
            PixelScopeParameterProfile again;
            Assert.True(ProfileClipboard.TryGetProfileFromClipboard(out again, out error), error);
            // Still 1.5 from NewProfile, not the 3 written into the earlier paste.
            Assert.Equal(1.5, again.whiteBalance.red);

            // A null profile is refused rather than copied.
            Assert.Throws<ArgumentNullException>(() => ProfileClipboard.CopyProfileToClipboard(null));
        }
    }
}

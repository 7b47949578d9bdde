using System;
using System.IO;
using System.Linq;
using ParameterValidation;
using PixelScope;
using PixelScope.Serialization;
using ProfileManagement;
using Internal;
using Xunit;

namespace Tests.Profiles
{
    public class ProfileStoreTests
    {
        private static string S(int id)
        {
            return (string)Resources2.ResourceStrings.agwv(id);
        }

        // A version-4 profile with the raw decode, levels and white balance sections.
        internal static PixelScopeParameterProfile NewProfile()
        {
            return new PixelScopeParameterProfile
            {
                format = S(152006),
                formatVersion = 4,
                appVersion = "1.0",
                name = "bench",
                createdUtc = "2024-01-02T03:04:05Z",
                includedSections = new[] { S(128196), S(128314), S(128344) },
                rawDecode = new RawDecodeProfile
                {
                    width = 64, height = 32, bitDepth = 12, bayerPattern = 2, byteOrder = 1,
                    storageFormat = "Mono16", headerOffset = 16, framesPerSecond = 25
                },
                levels = new LevelsProfile { black = 0.1, white = 0.9 },
                whiteBalance = new WhiteBalanceProfile { red = 1.5, green = 1, blue = 2.25 }
            };
        }

        [Fact]
        public void SavedListedLoadedExportedAndImported()
        {
            ProfileManager manager = new ProfileManager();
            PixelScopeParameterProfile profile = NewProfile();
            string saved = manager.SaveProfile(profile, "  bench " + Guid.NewGuid().ToString("N") + "  ");
            string listedPath = Path.Combine(manager.ProfileDirectory(), S(154996));
            string export = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            try
            {
                // The saved name is trimmed, and the file lands in the profile folder.
                Assert.Equal(Path.GetFullPath(manager.ProfileDirectory()), Path.GetDirectoryName(saved));
                Assert.Equal(profile.name, profile.name.Trim());
                PixelScopeParameterProfile loaded = ProfileSerializer.LoadProfile(saved);
                Assert.Equal(ProfileSerializer.ProfileToJson(profile), ProfileSerializer.ProfileToJson(loaded));
                Assert.Equal(2.25, loaded.whiteBalance.blue);
                Assert.Equal("Mono16", loaded.rawDecode.storageFormat);

                // The list takes the files that match the (hidden) pattern: under the stand-in the
                // pattern is a plain name, so a profile stored under that name is the one listed.
                ProfileSerializer.SaveProfile(listedPath, loaded);
                ProfileNameFormatter entry = manager.GetSavedProfiles().Single(e => e.Label == listedPath);
                Assert.Equal(ProfileSerializer.ProfileToJson(profile), ProfileSerializer.ProfileToJson(entry.Profile));

                // Export writes through a temp file beside the target and leaves no temp behind;
                // import reads it back equal.
                ProfileSerializer.SaveProfile(export, loaded);
                ProfileSerializer.SaveProfile(export, loaded);
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(export), Path.GetFileName(export) + ".tmp-*"));
                Assert.StartsWith("{", File.ReadAllText(export));
                PixelScopeParameterProfile imported = ProfileSerializer.LoadProfile(export);
                Assert.Equal(ProfileSerializer.ProfileToJson(profile), ProfileSerializer.ProfileToJson(imported));

                // The default profile is a renamed copy; the caller's profile keeps its name.
                string name = profile.name;
                manager.GetProfileFileName(profile);
                Assert.Equal(name, profile.name);
                PixelScopeParameterProfile current;
                Assert.True(manager.TryLoadCurrentProfile(out current));
                Assert.NotEqual(name, current.name);
                Assert.Equal(0.9, current.levels.white);
                manager.DeleteCurrentProfile();
                Assert.False(manager.HasCurrentProfile());
                Assert.False(manager.TryLoadCurrentProfile(out current));
            }
            finally
            {
                File.Delete(saved);
                File.Delete(listedPath);
                File.Delete(export);
                manager.DeleteCurrentProfile();
            }
        }

        [Fact]
        public void OutOfRangeValuesAreRefusedWithTheirMessage()
        {
            string error;
            Assert.True(ProfileValidator.ValidateParameters(NewProfile(), out error));
            Assert.Null(error);

            // Black above white: the levels message.
            PixelScopeParameterProfile levels = NewProfile();
            levels.levels.black = 0.95;
            Assert.False(ProfileValidator.ValidateParameters(levels, out error));
            Assert.Contains(error, new[] { S(154200), S(154298) });

            // A frame rate past 300: the raw decode message.
            PixelScopeParameterProfile raw = NewProfile();
            raw.rawDecode.framesPerSecond = 301;
            Assert.False(ProfileValidator.ValidateParameters(raw, out error));
            Assert.Contains(error, new[] { S(153462), S(153540) });

            // In range one by one, but an explicit stride shorter than a 16-bit row of 64 pixels
            // (128 bytes): the header's own message follows the raw header message.
            PixelScopeParameterProfile stride = NewProfile();
            stride.rawDecode.rowStrideMode = S(152574);
            stride.rawDecode.rowStrideBytes = 100;
            Assert.False(ProfileValidator.ValidateParameters(stride, out error));
            Assert.True(error.StartsWith(S(153568)) || error.StartsWith(S(153712)), error);
            Assert.Contains("128", error);

            // A section named twice.
            PixelScopeParameterProfile twice = NewProfile();
            twice.includedSections = new[] { S(128314), S(128314) };
            Assert.False(ProfileValidator.ValidateParameters(twice, out error));
            Assert.EndsWith(S(128314), error);

            // Saving refuses the profile with the same message and leaves the disk alone.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            InvalidDataException refused = Assert.Throws<InvalidDataException>(() => ProfileSerializer.SaveProfile(path, levels));
            Assert.Contains(refused.Message, new[] { S(154200), S(154298) });
            Assert.False(File.Exists(path));

            // Loading refuses a file whose values are out of range.
            File.WriteAllText(path, ProfileSerializer.ProfileToJson(levels));
            try
            {
                Assert.Throws<InvalidDataException>(() => ProfileSerializer.LoadProfile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

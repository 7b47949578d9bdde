/*
 * Checks that WindowSettings round-trips through an XML file and that Load returns false and keeps
 * the defaults when the file is missing or holds some other XML. Each test works on a file in the
 * temp folder under a fresh GUID name and deletes it in finally, so runs never share a file or
 * leave one behind.
 */
using System;
using System.Drawing;
using System.IO;
using Settings;
using Xunit;

namespace Tests.StartupAndSettings
{
    public class WindowSettingsTests
    {
        [Fact]
        public void SettingsSavedAreLoadedBack()
        {
            // The GUID name keeps repeated or parallel runs apart, and the finally block removes
            // the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                WindowSettings saved = new WindowSettings();
                saved.Location = new Point(12, 34);
                saved.WindowSize = new Size(1024, 700);
                saved.ShowGrid = true;
                saved.AspectRatio = 0.75;
                saved.AutoSaveEnabled = true;
                saved.RawDecode.RawWidth = 10;
                saved.RawDecode.RawHeight = 640;
                saved.RawDecode.NoiseLevel = 25;
                saved.Device.Width = 1280;
                saved.Device.Format = 5;
                saved.Device.Repeat = true;
                // One cell of the two-dimensional matrix is set, so the round trip must restore
                // indexed entries as well as plain values.
                saved.Device.ColorMatrix[1, 2] = 7;
                saved.Save(path);

                // A fresh instance, so every value checked below has to come from the file and not
                // from the saving object.
                WindowSettings loaded = new WindowSettings();
                Assert.True(loaded.Load(path));
                Assert.Equal(new Point(12, 34), loaded.Location);
                Assert.Equal(new Size(1024, 700), loaded.WindowSize);
                Assert.True(loaded.ShowGrid);
                Assert.Equal(0.75, loaded.AspectRatio);
                Assert.True(loaded.CreateNewDocumentOnChange);
                Assert.Equal(10, loaded.CoreState.RawWidth);
                Assert.Equal(640, loaded.RawDecode.RawHeight);
                Assert.Equal(25, loaded.RawDecode.NoiseLevel);
                Assert.Equal(1280, loaded.PanelState.Width);
                // The bytes a pixel follow the loaded format (5: 2 bytes), not the default one.
                Assert.Equal(2.0, loaded.Device.Scale);
                Assert.True(loaded.Device.Repeat);
                Assert.Equal(7, loaded.Device.ColorMatrix[1, 2]);
                // The grid view pane is not kept across starts.
                Assert.False(loaded.ShowActiveView);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AMissingOrForeignFileGivesTheDefaults()
        {
            WindowSettings settings = new WindowSettings();
            // A path that does not exist: Load returns false and the default 800x600 size stays.
            Assert.False(settings.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml")));
            Assert.Equal(new Size(800, 600), settings.WindowSize);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<other width=\"5\"/>");
            try
            {
                // The same instance is reused after the first failed load, so these defaults have
                // to survive two failed loads in a row.
                Assert.False(settings.Load(path));
                Assert.Equal(new Point(100, 50), settings.Location);
                Assert.Equal(30.0, settings.Device.FrameRate);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

using System.IO;
using System.Xml;
using AppStorage;
using Localization;
using Resources2;
using Xunit;

namespace Tests.StartupAndSettings
{
    [Collection("UI")]
    public class CultureSettingsTests
    {
        [Fact]
        public void BuiltInKeysAreTranslatedForTheCurrentLanguage()
        {
            // Key 968's row: its text for the matching language, else its text for any other.
            bool matching = CultureSettings.GetUiCultureName().StartsWith(ResourceStrings.agwv(66), System.StringComparison.OrdinalIgnoreCase);
            Assert.Equal(ResourceStrings.agwv(matching ? 3132 : 4440), CultureSettings.ResolveCultureName(ResourceStrings.agwv(968)));
        }

        [Fact]
        public void TheChosenLanguageIsStoredAsItsLabelInTheSettingsFile()
        {
            string path = (string)StorageLocator.GetStoragePath(ResourceStrings.agwv(6754));
            File.Delete(path); // the main window's tests write the same settings file
            // Only an existing settings file with the language element is updated.
            CultureSettings.PersistCulture(ResourceStrings.agwv(66));
            Assert.False(File.Exists(path));

            File.WriteAllText(path, "<" + ResourceStrings.agwv(6690) + "/>");
            try
            {
                CultureSettings.PersistCulture(ResourceStrings.agwv(66));
                XmlDocument document = new XmlDocument();
                document.Load(path);
                Assert.Equal(ResourceStrings.agwv(6644), document.DocumentElement.GetAttribute(ResourceStrings.agwv(6734)));

                CultureSettings.PersistCulture("xx-YY");
                document.Load(path);
                Assert.Equal(ResourceStrings.agwv(6676), document.DocumentElement.GetAttribute(ResourceStrings.agwv(6734)));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

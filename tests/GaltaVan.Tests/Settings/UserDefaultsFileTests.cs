using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Filters;
using Xunit;

namespace GaltaVan.Tests.Settings
{
    // The default session settings and the preferences edited in Options are kept in files beside
    // the other user-state files; without a readable file they stay at their defaults.
    public class UserDefaultsFileTests
    {
        /// <summary>
        /// Each test starts without a file: a file left by an earlier run is deleted. The folder is
        /// shared with SettingsFileProvider below.
        /// </summary>
        private static string FreshPath(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "user-defaults");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            if (File.Exists(path))
                File.Delete(path);
            return path;
        }

        [Fact]
        public void EditedDefaultSettingsReadBack_MissingFileKeepsDefaults()
        {
            string path = FreshPath("DefaultSessionSettings.xml");
            var settings = new SessionSettings();
            // A missing file makes LoadSettings return false and leaves the settings at their
            // defaults.
            Assert.False(ProfilerApplicationCore.LoadSettings(path, settings));
            Assert.Equal(new SessionSettings().InstanceTracking, settings.InstanceTracking);

            settings.InstanceTracking = InstanceTracking.None;
            settings.CollectRealTime = false;
            settings.AutosaveFolder = @"C:\Sessions";
            ProfilerApplicationCore.SaveSettings(path, settings);

            var read = new SessionSettings();
            Assert.True(ProfilerApplicationCore.LoadSettings(path, read));
            Assert.Equal(InstanceTracking.None, read.InstanceTracking);
            Assert.False(read.CollectRealTime);
            Assert.Equal(@"C:\Sessions", read.AutosaveFolder);
        }

        [Fact]
        public void UneditedDefaultSettingsReadBackAsSaved()
        {
            string path = FreshPath("DefaultSessionSettings.xml");
            var settings = new SessionSettings();
            // Unedited defaults must still save a file that loads.
            ProfilerApplicationCore.SaveSettings(path, settings);

            var read = new SessionSettings();
            Assert.True(ProfilerApplicationCore.LoadSettings(path, read));
            Assert.Equal(settings.PeakMemoryTreshold, read.PeakMemoryTreshold);
        }

        [Fact]
        public void DefaultFiltersLedByOneWithNoSettingsReadInANewRun()
        {
            string path = FreshPath("DefaultFilters.xml");
            // The first filter is created with no settings; the second has a name and generation.
            var filters = new FilterDefinitionCollection { new DisposedInstancesFilterDefinition(), new GenerationFilterDefinition(2) { Name = "Old" } };
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(FilterDefinitionCollection)).Serialize(stream, filters);

            // The file is read through NewRun.Call. Names come back in the saved order, and the
            // first is the name its filter has by default.
            Assert.Equal(new[] { "Disposed instances", "Old" }, NewRun.Call(ReadDefaultFilters, path));
        }

        // As ProfilerApplicationCore.DefaultFilters reads the user's DefaultFilters.xml.
        private static void ReadDefaultFilters()
        {
            // The method takes no parameters, so the path comes from, and the names go back
            // through, the current AppDomain's "path" and "result" data slots.
            using (var stream = File.OpenRead((string)AppDomain.CurrentDomain.GetData("path")))
            {
                var filters = (FilterDefinitionCollection)new XmlSerializer(typeof(FilterDefinitionCollection)).Deserialize(stream);
                AppDomain.CurrentDomain.SetData("result", filters.Select(f => f.Name).ToArray());
            }
        }

        [Fact]
        public void EditedPreferencesReadBack_UnreadableFileKeepsDefaults()
        {
            string path = FreshPath("UserPreferences.xml");
            // Content that is not XML makes LoadPreferences return false without throwing, and
            // MatchVsTheme keeps its default of true.
            File.WriteAllText(path, "not xml");
            var preferences = new UserPreferences();
            Assert.False(ProfilerApplicationCore.LoadPreferences(path, preferences));
            Assert.True(preferences.MatchVsTheme);

            preferences.MatchVsTheme = false;
            preferences.Theme = "Dark";
            preferences.SyntaxLanguage = SyntaxLanguage.FSharp;
            ProfilerApplicationCore.SavePreferences(path, preferences);

            var read = new UserPreferences();
            Assert.True(ProfilerApplicationCore.LoadPreferences(path, read));
            Assert.False(read.MatchVsTheme);
            Assert.Equal("Dark", read.Theme);
            // The syntax language is read through the NameProvider, so loading must pass it on to
            // the provider.
            Assert.Equal(SyntaxLanguage.FSharp, read.NameProvider.Language);
        }

        // The window layout and the other user settings go through PortableSettingsProvider; its
        // roaming and local settings share the one file beside the program.
        private sealed class SettingsFileProvider : GaltaVan.NetMemProfiler.Settings.PortableSettingsProvider
        {
            /// <summary>
            /// Roaming and local settings both resolve to the same folder, whatever the flag.
            /// </summary>
            public override string GetAppSettingsPath(bool roaming) { return Path.Combine(Path.GetTempPath(), "user-defaults"); }

            public override string GetAppSettingsFilename() { return "Profiler.user.config"; }
        }

        [Fact]
        public void RoamingAndLocalSettingsBothReadBackFromTheSharedFile()
        {
            // Called only to delete an old file; the returned path is not needed here.
            FreshPath("Profiler.user.config");
            var roaming = new SettingsProperty("Layout") { PropertyType = typeof(string), SerializeAs = SettingsSerializeAs.String };
            // Only "Layout" is marked roaming, and "LastFolder" is not, so the two take different
            // paths into the one file.
            roaming.Attributes.Add(typeof(SettingsManageabilityAttribute), new SettingsManageabilityAttribute(SettingsManageability.Roaming));
            var local = new SettingsProperty("LastFolder") { PropertyType = typeof(string), SerializeAs = SettingsSerializeAs.String };
            var values = new SettingsPropertyValueCollection
            {
                new SettingsPropertyValue(roaming) { PropertyValue = "Docked" },
                new SettingsPropertyValue(local) { PropertyValue = @"C:\Sessions" }
            };
            // Separate provider instances write and read, so the values must come back from the
            // file.
            new SettingsFileProvider().SetPropertyValues(new SettingsContext(), values);

            var props = new SettingsPropertyCollection { roaming, local };
            SettingsPropertyValueCollection read = new SettingsFileProvider().GetPropertyValues(new SettingsContext(), props);
            // Both properties serialize as strings, so the serialized form is the value itself.
            Assert.Equal("Docked", read["Layout"].SerializedValue);
            Assert.Equal(@"C:\Sessions", read["LastFolder"].SerializedValue);
        }
    }
}

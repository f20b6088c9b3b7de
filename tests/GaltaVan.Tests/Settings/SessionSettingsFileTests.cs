using System.IO;
using GaltaVan.Profiler;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Settings
{
    // The session-file and memory-leak settings pages edit options that project files keep:
    // they are read from the file's settings and written back unchanged.
    public class SessionSettingsFileTests
    {
        [Fact]
        public void AutosaveAndHaltThreadOptionsSurviveTheProjectFile()
        {
            var data = new Data.SessionSettings { AutosaveFolder = @"C:\Sessions", AutosaveFilePattern = "Run %DATE%", MemLeakHaltThread = false };
            var settings = new SessionSettings(data);

            Assert.Equal(@"C:\Sessions", settings.AutosaveFolder);
            Assert.Equal("Run %DATE%", settings.AutosaveFilePattern);
            Assert.False(settings.MemLeakHaltThread);

            // ToSerialized fills the data object it is given. A fresh one shows the values come
            // from the settings and not from the original data.
            var written = settings.ToSerialized(new Data.SessionSettings());
            Assert.Equal(@"C:\Sessions", written.AutosaveFolder);
            Assert.Equal("Run %DATE%", written.AutosaveFilePattern);
            Assert.False(written.MemLeakHaltThread);
        }

        [Fact]
        public void OlderHaltThreadValueWinsOverTheDefault()
        {
            // Only the older HaltThread field is set. Its false must carry into MemLeakHaltThread
            // instead of the default.
            var settings = new SessionSettings(new Data.SessionSettings { HaltThread = false });

            Assert.False(settings.MemLeakHaltThread);
        }

        [Fact]
        public void PeakThresholdAndCallStackOptionsSurviveTheSettingsFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "session-settings-peak.xml");
            // The property name is spelled "Treshold"; a rename would break the saved files.
            var settings = new SessionSettings { PeakMemoryTreshold = 42 };
            settings.CallStacksSettings.PerformNativeStackWalk = true;
            settings.CallStacksSettings.MaxStackDepth = 64;
            ProfilerApplicationCore.SaveSettings(path, settings);

            var read = new SessionSettings();
            Assert.True(ProfilerApplicationCore.LoadSettings(path, read));
            Assert.Equal(42, read.PeakMemoryTreshold);
            Assert.True(read.CallStacksSettings.PerformNativeStackWalk);
            Assert.Equal(64, read.CallStacksSettings.MaxStackDepth);

            // Clearing the depth must round-trip as well. Loading into the same object that
            // already holds 64 must leave null, not keep the old value.
            settings.CallStacksSettings.MaxStackDepth = null;
            ProfilerApplicationCore.SaveSettings(path, settings);
            Assert.True(ProfilerApplicationCore.LoadSettings(path, read));
            Assert.Null(read.CallStacksSettings.MaxStackDepth);
        }

        [Fact]
        public void ProjectWithNoCollectionRulesReadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "no-rules.prfproj");
            // With CollectInstances false, reading back must keep it false rather than fall to the
            // default, and must add no rules.
            var rules = new GaltaVan.Profiler.Memory.DataCollectionRuleCollection(false) { CollectInstances = false };
            new ProfilerProject(new ProfileProcessStartInfo(), new SessionSettings(), rules).Save(path);

            var read = new ProfilerProject(path);
            Assert.Empty(read.InstanceDataCollectionRules);
            Assert.False(read.InstanceDataCollectionRules.CollectInstances);
        }
    }
}

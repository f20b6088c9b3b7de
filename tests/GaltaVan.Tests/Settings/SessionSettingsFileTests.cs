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

            var written = settings.ToSerialized(new Data.SessionSettings());
            Assert.Equal(@"C:\Sessions", written.AutosaveFolder);
            Assert.Equal("Run %DATE%", written.AutosaveFilePattern);
            Assert.False(written.MemLeakHaltThread);
        }

        [Fact]
        public void OlderHaltThreadValueWinsOverTheDefault()
        {
            var settings = new SessionSettings(new Data.SessionSettings { HaltThread = false });

            Assert.False(settings.MemLeakHaltThread);
        }
    }
}

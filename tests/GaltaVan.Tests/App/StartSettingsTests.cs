using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.App
{
    /// <summary>
    /// The settings that StandaloneProfilerApplication.Start takes from the command line before
    /// any window exists.
    /// </summary>
    public class StartSettingsTests
    {
        [Fact]
        public void DebugModeFollowsTheCommandLine()
        {
            try
            {
                ProfilerSettings.Init(new[] { "/debugmode" });
                Assert.True(ProfilerSettings.DebugMode);

                ProfilerSettings.Init(new[] { "/debugmode:-", "app.exe" });
                Assert.False(ProfilerSettings.DebugMode);
            }
            finally
            {
                ProfilerSettings.Init(new string[0]);
            }
        }
    }
}

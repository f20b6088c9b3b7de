using System;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// How a profiled program is started: the starter chosen for the start info, and the
    /// environment that makes the runtime load the agent and connect to the session.
    /// </summary>
    public class ProcessStarterTests
    {
        [Fact]
        public void FactoryPicksTheStarterOfTheTestFramework()
        {
            var factory = new StandardProcessStarterFactory();
            var nunit = new ProfileProcessStartInfo(ProfilingType.UnitTest, "t") { TestFramework = UnitTestFramework.NUnit };
            var custom = new ProfileProcessStartInfo(ProfilingType.UnitTest, "t") { TestFramework = UnitTestFramework.Custom };

            Assert.IsType<NUnitStarter>(factory.Create(null, nunit));
            Assert.IsType<ProcessStarter>(factory.Create(null, new ProfileProcessStartInfo(ProfilingType.Application, "a")));
            Assert.Throws<NotImplementedException>(() => factory.Create(null, custom));
        }

        [Fact]
        public void StartedProcessGetsTheAgentAndTheSessionPipe()
        {
            var starter = new ProcessStarter(new ProfileProcessStartInfo(ProfilingType.Application, "a")) { ConnectorPipeName = "pipe1" };

            using (var context = starter.BeginStartProcess(true))
            {
                var environment = context.GetProfilerEnvironment();

                // COR_PROFILER takes the profiler's CLSID in braced form. Cor_Enable_Profiling=1
                // makes the CLR load the profiler at all.
                Assert.Equal(ProfilerSettings.ProfilerCallbackClsId.ToString("B"), environment["COR_PROFILER"]);
                Assert.Equal("1", environment["Cor_Enable_Profiling"]);
                // The pipe name tells the agent in the started process which session to connect
                // to.
                Assert.Equal("pipe1", environment["NETProfiler_PipeName"]);
            }
        }
    }
}

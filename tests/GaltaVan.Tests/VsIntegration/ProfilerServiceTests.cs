using System;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration;
using Xunit;

namespace GaltaVan.Tests.VsIntegration
{
    /// <summary>
    /// The profiler service that other extensions get from the package: a session id that the
    /// profiler doesn't know (never created, or already gone) is not available, and stopping it
    /// does nothing. Creating a session needs Visual Studio's application (its views).
    /// </summary>
    public class ProfilerServiceTests
    {
        [Fact]
        public async Task UnknownSessionIsNotAvailableAndStoppingItLeavesTheApplicationAlone()
        {
            IProfilerService service = new ProfilerService(null, new SessionFileManager());
            var sessionId = new SessionId(Guid.NewGuid().ToString());

            Assert.False(service.IsSessionAvailable(sessionId));
            await service.StopSessionAsync(sessionId, SessionCloseAction.Always);
        }
    }
}

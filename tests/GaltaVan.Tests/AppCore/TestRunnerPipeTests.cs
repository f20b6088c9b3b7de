using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler.VsIntegration.NmpTestRunner;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// What the Visual Studio package tells the test runner of its own process when tests are
    /// run under the profiler, and when that ends.
    /// </summary>
    public class TestRunnerPipeTests
    {
        [Fact]
        public void ProfilerIsSetAndClearedThroughThePipeOfThisProcess()
        {
            var clsId = Guid.NewGuid();

            using (var reader = Receive(() => NmpTestRunnerClient.UpdateEnvironment(clsId, "session-pipe")))
            {
                // Message layout: an Int16 kind (0 sets the profiler), then the 16 GUID bytes,
                // then a length-prefixed string.
                Assert.Equal(0, reader.ReadInt16());
                Assert.Equal(clsId, new Guid(reader.ReadBytes(16)));
                Assert.Equal("session-pipe", reader.ReadString());
            }

            // An empty session pipe name clears the profiler: kind 1 and nothing after it.
            using (var reader = Receive(() => NmpTestRunnerClient.UpdateEnvironment(clsId, "")))
            {
                Assert.Equal(1, reader.ReadInt16());
                Assert.Equal(-1, reader.PeekChar());
            }
        }

        private static BinaryReader Receive(Action send)
        {
            // The pipe name carries this process's id, so the client reaches the runner of its own
            // process.
            string name = "NmpTestRunnerPipe_" + Process.GetCurrentProcess().Id;
            var server = new NamedPipeServerStream(name, PipeDirection.In);
            // The client runs on another task because WaitForConnection and CopyTo block until it
            // has connected and closed its end.
            Task sending = Task.Run(send);
            server.WaitForConnection();
            var data = new MemoryStream();
            // CopyTo reads until the client closes the pipe, so the whole message is captured
            // before parsing.
            server.CopyTo(data);
            sending.Wait();
            server.Dispose();
            data.Position = 0;
            return new BinaryReader(data);
        }
    }
}

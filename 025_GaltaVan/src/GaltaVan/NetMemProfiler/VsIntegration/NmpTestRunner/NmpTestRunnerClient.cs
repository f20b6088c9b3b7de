using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace GaltaVan.NetMemProfiler.VsIntegration.NmpTestRunner
{
    /// <summary>
    /// Tells the test runner of this Visual Studio instance which profiler its test executors
    /// start with. The runner listens on NmpTestRunnerCommon.PipeName, formatted with the id of
    /// the Visual Studio process. An empty CLSID or pipe name clears the environment.
    /// </summary>
    static class NmpTestRunnerClient
    {
        private const string PipePrefix = @"\\.\pipe\";
        private const int ConnectTimeout = 2000;

        public static void UpdateEnvironment(Guid clsId, string pipeName)
        {
            string name = string.Format(NmpTestRunnerCommon.PipeName, Process.GetCurrentProcess().Id);
            using (var pipe = new NamedPipeClientStream(".", name.Substring(PipePrefix.Length), PipeDirection.Out))
            {
                pipe.Connect(ConnectTimeout);
                WriteCommand(pipe, clsId, pipeName);
            }
        }

        /// <summary>
        /// A command is a short: CmdInitEnvironment is followed by the CLSID's 16 bytes and the
        /// pipe name (length-prefixed UTF-8), CmdClearEnvironment by nothing.
        /// </summary>
        internal static void WriteCommand(Stream stream, Guid clsId, string pipeName)
        {
            var writer = new BinaryWriter(stream);
            if (clsId == Guid.Empty || string.IsNullOrEmpty(pipeName))
            {
                writer.Write(NmpTestRunnerCommon.CmdClearEnvironment);
            }
            else
            {
                writer.Write(NmpTestRunnerCommon.CmdInitEnvironment);
                writer.Write(clsId.ToByteArray());
                writer.Write(pipeName);
            }

            writer.Flush();
        }
    }
}

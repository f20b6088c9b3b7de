/*
 * Constants for a named-pipe protocol: a pipe-name format pattern and three distinct short command
 * codes.
 */
namespace GaltaVan.NetMemProfiler.VsIntegration.NmpTestRunner
{
    static class NmpTestRunnerCommon
    {
        /// <summary>
        /// The {0} placeholder must be filled, as by string.Format, to get a pipe name.
        /// </summary>
        internal const string PipeName = @"\\.\pipe\NmpTestRunnerPipe_{0}";
        internal const short CmdInitEnvironment = 0;
        internal const short CmdClearEnvironment = 1;
        internal const short CmdQuit = 2;

    }
}

using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Runs the unit tests of the program path under the profiler with vstest.console, taken from
    /// the tool path or the newest Visual Studio installation.
    /// </summary>
    internal class VsTestStarter : InstalledToolProcessStarter
    {
        /// <summary>
        /// Wildcards cover the year and edition folders of newer installations under both
        /// program-files roots, and the versioned folder of older installations.
        /// </summary>
        private static readonly string[] VsTestPaths =
        {
            @"%PROGRAMFILES(x86)%\Microsoft Visual Studio\*\*\Common7\IDE\Extensions\TestPlatform\vstest.console.exe",
            @"%PROGRAMFILES%\Microsoft Visual Studio\*\*\Common7\IDE\Extensions\TestPlatform\vstest.console.exe",
            @"%PROGRAMFILES(x86)%\Microsoft Visual Studio *\Common7\IDE\CommonExtensions\Microsoft\TestWindow\vstest.console.exe",
        };

        internal VsTestStarter(ProfileProcessStartInfo startInfo)
            : base(startInfo)
        {
        }

        /// <summary>
        /// The runner is started synchronously, so the returned task is already complete when the
        /// process has been launched.
        /// </summary>
        protected override Task StartProcessAsync(bool resourceTrackerEnabled, OpInfoToken opInfo)
        {
            // An empty result means no runner was found in the tool path or in any of these
            // locations.
            string runnerPath = GetBestVersion(null, VsTestPaths);
            if (string.IsNullOrEmpty(runnerPath))
                throw new ProfilerException("Cannot locate VSTest console runner.");

            var p = new System.Diagnostics.ProcessStartInfo(runnerPath);
            p.Arguments = QuotedProgramWithArguments();
            StartProfilingFromStartInfo(StartInfo, p, resourceTrackerEnabled);
            return Task.FromResult(true);
        }

        private string QuotedProgramWithArguments()
        {
            // The program path is quoted so that a path with spaces stays one argument. Extra
            // arguments are appended unchanged and unquoted.
            string args = "\"" + StartInfo.ProgramPath + "\"";
            if (!string.IsNullOrEmpty(StartInfo.ProgramArguments))
                args += " " + StartInfo.ProgramArguments;
            return args;
        }
    }
}

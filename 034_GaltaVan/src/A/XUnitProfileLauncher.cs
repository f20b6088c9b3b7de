/*
 * Profiles a test assembly by starting the xUnit console runner, with the assembly path as its
 * first argument. When no tool path is configured, the runner is looked up in the
 * xunit.runner.console packages and GetBestVersion picks one. Startup itself goes through the base
 * class's StartProfilingFromStartInfo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace A
{
    internal class XUnitProfileLauncher : InstalledToolProcessStarter
    {
        internal XUnitProfileLauncher(ProfileProcessStartInfo startInfo)
            : base(startInfo)
        {

        }


        protected override Task StartProcessAsync(bool resourceTrackerEnabled, GaltaVan.Threading.OpInfoToken opInfo)
        {

            List<string> runnerPaths = null;

            if (string.IsNullOrEmpty(StartInfo.ToolPath))
            {
                // The x86 runner is chosen on a 32-bit OS or when 64-bit is explicitly off, so the
                // runner's bitness matches the profiled tests.
                bool asX86 = !GaltaVan.Diagnostics.ProcessInfo.Is64BitOS || StartInfo.RunAs64Bit == false;
                string exeName = asX86 ? "tools\\xunit.console.x86.exe" : "tools\\xunit.console.exe"; 
                runnerPaths = GetFoldersInPackages("xunit.runner.console", exeName);
            }

            string runnerPath = GetBestVersion(null, runnerPaths);
            // Failing to find any runner stops the launch with ProfilerException instead of
            // starting an empty path.
            if (string.IsNullOrEmpty(runnerPath))
            {
                throw new ProfilerException("Cannot locate XUnit console runner.");
            }

            var p = new System.Diagnostics.ProcessStartInfo(runnerPath);
            // Only the assembly path is quoted; extra arguments are appended exactly as given. For
            // example, Tests.dll with "-verbose" becomes "\"Tests.dll\" -verbose".
            string qpath = "\"" + StartInfo.ProgramPath + "\"";
            string args = StartInfo.ProgramArguments ?? "";
            if (!string.IsNullOrEmpty(args))
            {
                qpath += " " + args;
            }
            p.Arguments = qpath;
            StartProfilingFromStartInfo(StartInfo, p, resourceTrackerEnabled);
            // The start happens synchronously above, so an already completed task is returned.
            return Task.FromResult(true);
        }
    }
}

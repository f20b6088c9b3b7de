using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Runs the NUnit tests of the program path under the profiler with nunit3-console, taken from
    /// the tool path, the NUnit.ConsoleRunner package or the NUnit installation.
    /// </summary>
    internal class NUnitStarter : InstalledToolProcessStarter
    {
        internal NUnitStarter(ProfileProcessStartInfo startInfo)
            : base(startInfo)
        {
        }

        protected override Task StartProcessAsync(bool resourceTrackerEnabled, OpInfoToken opInfo)
        {
            // The installed console runner is always a candidate. The NUnit.ConsoleRunner package
            // copies are added only when no tool path is set.
            List<string> runnerPaths = new List<string> { @"%PROGRAMFILES(x86)%\NUnit.org\nunit-console\nunit3-console.exe" };
            if (string.IsNullOrEmpty(StartInfo.ToolPath))
                runnerPaths.AddRange(GetFoldersInPackages("NUnit.ConsoleRunner", "tools\\nunit3-console.exe"));

            string runnerPath = GetBestVersion(null, runnerPaths);
            // If none of the candidates gives a runner path, the start stops here and no process
            // is launched.
            if (string.IsNullOrEmpty(runnerPath))
                throw new ProfilerException("Cannot locate NUnit console runner.");

            var p = new System.Diagnostics.ProcessStartInfo(runnerPath);
            // The program path is quoted so a path with spaces stays one argument. Example: "C:\My
            // Tests\A.dll" --x86.
            string args = "\"" + StartInfo.ProgramPath + "\"";
            // --x86 is added only when RunAs64Bit is false. A null value leaves the choice to the
            // runner.
            if (StartInfo.RunAs64Bit == false)
                args += " --x86";
            // The user's arguments come last, after the options set here.
            if (!string.IsNullOrEmpty(StartInfo.ProgramArguments))
                args += " " + StartInfo.ProgramArguments;
            p.Arguments = args;
            StartProfilingFromStartInfo(StartInfo, p, resourceTrackerEnabled);
            return Task.FromResult(true);
        }
    }
}

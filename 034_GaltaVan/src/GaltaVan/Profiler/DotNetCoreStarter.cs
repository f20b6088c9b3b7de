using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Runs "dotnet test" on the program path (a test project or assembly) under the profiler.
    /// The dotnet host is the tool path, or the one in the Program Files dotnet folder.
    /// </summary>
    internal class DotNetCoreStarter : InstalledToolProcessStarter
    {
        private static readonly string[] DotNetPaths = { @"%PROGRAMFILES%\dotnet\dotnet.exe", @"%PROGRAMFILES(x86)%\dotnet\dotnet.exe" };

        internal DotNetCoreStarter(ProfileProcessStartInfo startInfo)
            : base(startInfo)
        {
        }

        protected override Task StartProcessAsync(bool resourceTrackerEnabled, OpInfoToken opInfo)
        {
            string dotnetPath = GetBestVersion(null, DotNetPaths);
            if (string.IsNullOrEmpty(dotnetPath))
                throw new ProfilerException("Cannot locate the dotnet host.");

            var p = new System.Diagnostics.ProcessStartInfo(dotnetPath);
            string args = "test \"" + StartInfo.ProgramPath + "\"";
            if (!string.IsNullOrEmpty(StartInfo.ProgramArguments))
                args += " " + StartInfo.ProgramArguments;
            p.Arguments = args;
            StartProfilingFromStartInfo(StartInfo, p, resourceTrackerEnabled);
            return Task.FromResult(true);
        }
    }
}

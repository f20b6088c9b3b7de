using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.ServiceProcess;

namespace A
{
    internal class XUnitProfileLauncher : LN
    {
        internal XUnitProfileLauncher(ProfileProcessStartInfo startInfo)
            : base(startInfo)
        {

        }


        protected override Task StartProcessAsync(bool resourceTrackerEnabled, GaltaVan.Threading.OpInfoToken opInfo)
        {

            List<string> runnerPaths = null;

            if (string.IsNullOrEmpty(NQ.ToolPath))
            {
                bool asX86 = !GaltaVan.Diagnostics.ProcessInfo.Is64BitOS || NQ.RunAs64Bit == false;
                string exeName = asX86 ? "tools\\xunit.console.x86.exe" : "tools\\xunit.console.exe"; 
                runnerPaths = DI("xunit.runner.console", exeName);
            }

            string runnerPath = CI(null, runnerPaths);
            if (string.IsNullOrEmpty(runnerPath))
            {
                throw new ProfilerException("Cannot locate XUnit console runner.");
            }

            var p = new System.Diagnostics.ProcessStartInfo(runnerPath);
            string qpath = "\"" + NQ.ProgramPath + "\"";
            string args = NQ.ProgramArguments ?? "";
            if (!string.IsNullOrEmpty(args))
            {
                qpath += " " + args;
            }
            p.Arguments = qpath;
            StartProfilingFromStartInfo(NQ, p, resourceTrackerEnabled);
            return Task.FromResult(true);
        }
    }
}

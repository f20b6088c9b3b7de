/*
 * Implements the project helper so that launch settings are always reported as unavailable: both
 * the property and the async check answer false. The capability check is the only member that does
 * real work. It passes the hierarchy and the capability expression to the Visual Studio package
 * utilities.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EnvDTE;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GaltaVan.Profiler.VsIntegration
{
    public class VsProjectHelper : IVsProjectHelper
    {
        public bool CanGetProjectLaunchSettings => false;

        public Task<IReadOnlyList<ProjectLaunchSettings>> TryGetProjectLaunchSettingsAsync(Project dteProject,
            IDictionary<string, string>? profilerEnvironment, bool isDebugging)
        {
            return null;
        }

        public bool IsCapabilityMatch(IVsHierarchy? vsProject, string capabilities)
        {
            try
            {
                return PackageUtilities.IsCapabilityMatch(vsProject, capabilities);
            }
            catch (Exception)
            {
            }

            // Any exception from the capability lookup is swallowed and ends here as false, so
            // callers never see it.
            return false;
        }

        public Task OnAfterLaunchAsync() => throw new NotImplementedException();

        public async Task<bool> CanGetProjectLaunchSettingsAsync(Project dteProject)
        {
            return false;
        }
    }
}

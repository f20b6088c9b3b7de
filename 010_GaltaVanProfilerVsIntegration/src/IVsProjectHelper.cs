using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell.Interop;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Reads a Visual Studio project's launch settings and capabilities, for starting the project
    /// under the profiler. OnAfterLaunchAsync is called after the settings were used for a launch.
    /// </summary>
    public interface IVsProjectHelper
    {
        bool CanGetProjectLaunchSettings { get; }

        bool IsCapabilityMatch(IVsHierarchy vsProject, string capabilities);

        Task<bool> CanGetProjectLaunchSettingsAsync(EnvDTE.Project dteProject);

        Task<IReadOnlyList<ProjectLaunchSettings>> TryGetProjectLaunchSettingsAsync(EnvDTE.Project dteProject, IDictionary<string, string> profilerEnvironment, bool isDebugging);

        Task OnAfterLaunchAsync();
    }
}

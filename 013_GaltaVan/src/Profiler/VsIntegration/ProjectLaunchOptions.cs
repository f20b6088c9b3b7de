using System;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Launch flags of the debug target; the values are those of its LaunchFlags field (__VSDBGLAUNCHFLAGS).
    /// </summary>
    [Flags]
    public enum ProjectLaunchOptions
    {
        /// <summary>
        /// The environment given is merged into the inherited one (DBGLAUNCH_MergeEnv).
        /// </summary>
        MergeEnvironment = 0x80
    }
}

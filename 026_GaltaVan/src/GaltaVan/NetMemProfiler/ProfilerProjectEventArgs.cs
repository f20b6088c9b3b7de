using System;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Tells which project the application loaded or unloaded.
    /// </summary>
    public class ProfilerProjectEventArgs : EventArgs
    {
        public ProfilerProjectEventArgs(ProfilerProject project)
        {
            this.Project = project;
        }

        public ProfilerProject Project { get; }
    }
}

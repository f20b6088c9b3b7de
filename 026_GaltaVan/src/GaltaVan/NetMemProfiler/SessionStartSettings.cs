using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// How a profiling session is started: the project it belongs to, whether the symbols of
    /// the project's assemblies are loaded, and the host's own process starter, if any.
    /// </summary>
    public class SessionStartSettings
    {
        public ProfilerProject Project { get; set; }

        public bool LoadSymbols { get; set; }

        /// <summary>
        /// Starts the processes instead of the profiler, e.g. under the IDE's debugger; null
        /// for the profiler's own start.
        /// </summary>
        public ICustomProcessStarter ProcessStarter { get; set; }
    }
}

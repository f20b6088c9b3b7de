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

        /// <summary>
        /// The session settings, collection rules and real-time layouts chosen for this start (in
        /// the profiling wizard); null for those of the project, else the defaults.
        /// </summary>
        public SessionSettings Settings { get; set; }

        public GaltaVan.Profiler.Memory.DataCollectionRuleCollection DataCollectionRules { get; set; }

        public GaltaVan.Profiler.RealTime.Presenters.RealTimeLayoutsStorage RealTimeLayouts { get; set; }
    }
}

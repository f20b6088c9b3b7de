using System.Collections.Generic;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// What a session download asks for: the snapshots (by number) whose data is downloaded, and
    /// whether the real-time streams are downloaded too.
    /// </summary>
    internal class QuerySessionOptions
    {
        public ICollection<int> IncludeSnapshots { get; set; }

        public bool IncludeRealTime { get; set; }
    }
}

using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The analysis progress that a session keeps in memory for the comparisons of its snapshots,
    /// by engine id: the id of the compared snapshots, which a comparison sets here when its
    /// analysis takes its state (see ProfilerComparison.DuplicatesState).
    /// </summary>
    internal class CachedIssueSource
    {
        private readonly Dictionary<string, DuplicatesAnalysisState> duplicatesStates = new Dictionary<string, DuplicatesAnalysisState>();

        /// <summary>
        /// The id of the snapshots that the last analysis of the session worked on.
        /// </summary>
        internal string EngineId { get; set; }

        /// <summary>
        /// The duplicates analysis state saved for the snapshots of <paramref name="engineId"/>;
        /// null when none was saved.
        /// </summary>
        internal DuplicatesAnalysisState GetDuplicatesState(string engineId)
        {
            lock (this.duplicatesStates)
            {
                DuplicatesAnalysisState state;
                this.duplicatesStates.TryGetValue(engineId, out state);
                return state;
            }
        }

        internal void SetDuplicatesState(string engineId, DuplicatesAnalysisState state)
        {
            lock (this.duplicatesStates)
                this.duplicatesStates[engineId] = state;
        }
    }
}

/*
 * Bundles a managed runtime, a profiler id and a sparse set of session items into one value so
 * they can be passed and stored together.
 */
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;

namespace ProfilerSessions
{
    internal partial class SessionAnalyser : IssueAnalyser
    {
        private struct SessionState
        {
            #region Construction

            /// <summary>
            /// Stores the three arguments as given, without checks.
            /// </summary>
            internal SessionState( ManagedRuntime runtime, uint id, SparseSet<SessionItem> sources )
            {
                this.Runtime = runtime;
                this.ProfilerId = id;
                this.Sources = sources;
            }

            #endregion

            #region Fields

            internal ManagedRuntime Runtime;
            internal uint ProfilerId;
            internal SparseSet<SessionItem> Sources;

            #endregion
        }
    }
}

/*
 * Lifecycle of an analysis result: none, pending, completed or failed.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    internal enum AnalysisResultState : int {
        None = 0,
        Pending = 1,
        Completed = 2,
        Failed = 3,
    }
}

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The kind of session an analysis runs on. Instance states (leaks, pinning, disposal) are only
    /// examined for an unmerged session.
    /// </summary>
    internal enum AnalyserProfilerSessionType
    {
        Unmerged,

        Merged
    }
}

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// One instance of an <see cref="InstanceIssueData"/>, with the data and links of its issue.
    /// </summary>
    internal struct InstanceIssueItem
    {
        internal TypeInstanceId InstanceId;
        internal object Data;
        internal IssueLink[] Links;
    }
}

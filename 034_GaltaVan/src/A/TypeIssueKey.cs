namespace A
{
    using GaltaVan.Profiler.Memory.Analysis;

    /// <summary>
    /// Key of a type issue: the issue id (IssueId) and the type (Type). No file held it; written from
    /// UndisposedAnalyser, its caller, which gathers call stacks per key.
    /// </summary>
    internal struct TypeIssueKey : System.IEquatable<TypeIssueKey>
    {
        internal readonly AnalysisIssueId IssueId;

        internal readonly GaltaVan.Metadata.Managed.ManagedType Type;

        internal TypeIssueKey(AnalysisIssueId issueId, GaltaVan.Metadata.Managed.ManagedType type)
        {
            IssueId = issueId;
            Type = type;
        }

        public bool Equals(TypeIssueKey other)
        {
            return IssueId == other.IssueId && Equals(Type, other.Type);
        }

        public override bool Equals(object obj)
        {
            return obj is TypeIssueKey && Equals((TypeIssueKey)obj);
        }

        public override int GetHashCode()
        {
            return IssueId.GetHashCode() ^ (Type != null ? Type.GetHashCode() : 0);
        }
    }
}

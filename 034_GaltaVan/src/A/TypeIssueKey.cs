namespace A
{
    using GaltaVan.Profiler.Memory.Analysis;

    /// <summary>
    /// Key of a type issue: the issue id (Q) and the type (R). No file held it; written from
    /// UndisposedAnalyser, its caller, which gathers call stacks per key.
    /// </summary>
    internal struct TypeIssueKey : System.IEquatable<TypeIssueKey>
    {
        internal readonly AnalysisIssueId Q;

        internal readonly GaltaVan.Metadata.Managed.ManagedType R;

        internal TypeIssueKey(AnalysisIssueId issueId, GaltaVan.Metadata.Managed.ManagedType type)
        {
            Q = issueId;
            R = type;
        }

        public bool Equals(TypeIssueKey other)
        {
            return Q == other.Q && Equals(R, other.R);
        }

        public override bool Equals(object obj)
        {
            return obj is TypeIssueKey && Equals((TypeIssueKey)obj);
        }

        public override int GetHashCode()
        {
            return Q.GetHashCode() ^ (R != null ? R.GetHashCode() : 0);
        }
    }
}

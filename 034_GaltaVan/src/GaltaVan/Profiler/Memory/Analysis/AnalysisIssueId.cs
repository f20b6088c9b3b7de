using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Identifies a kind of analysis issue by a fixed name, which is also what stored ignore rules
    /// keep. Empty means no issue.
    /// </summary>
    [Serializable]
    public struct AnalysisIssueId : IEquatable<AnalysisIssueId>
    {
        /// <summary>
        /// The default value has a null id: IsEmpty is true and ToString gives "".
        /// </summary>
        public static readonly AnalysisIssueId Empty;

        private readonly string id;

        public AnalysisIssueId(string id)
        {
            this.id = id;
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(id); }
        }

        public override string ToString()
        {
            // Null and "" are treated alike, so Equals and GetHashCode agree and Empty equals new
            // AnalysisIssueId("").
            return id ?? string.Empty;
        }

        public bool Equals(AnalysisIssueId other)
        {
            // Ordinal, so the comparison is case-sensitive: "A" and "a" are different issues.
            return string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is AnalysisIssueId && Equals((AnalysisIssueId)obj);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(ToString());
        }

        public static bool operator ==(AnalysisIssueId x, AnalysisIssueId y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(AnalysisIssueId x, AnalysisIssueId y)
        {
            return !x.Equals(y);
        }
    }
}

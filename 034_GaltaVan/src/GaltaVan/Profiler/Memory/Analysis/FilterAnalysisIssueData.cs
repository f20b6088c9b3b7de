using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A type issue found on a type as a whole (such as possible duplicate instances): the type,
    /// its source and links, a count, and the data that the issue text is formatted from.
    /// </summary>
    internal class FilterAnalysisIssueData : IssueData
    {
        private readonly ManagedType type;
        private readonly int count;
        private readonly object data;

        internal FilterAnalysisIssueData(ManagedType type, CombinedIssueSource source, IssueLink[] links, int count, object data)
        {
            this.type = type;
            this.Source = source;
            this.Links = links;
            this.count = count;
            this.data = data;
        }

        internal ManagedType Type
        {
            get { return this.type; }
        }

        internal int Count
        {
            get { return this.count; }
        }

        internal object Data
        {
            get { return this.data; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to the failed memory assertions of an issue; clicking it shows MemAssertions.
    /// </summary>
    public class MemoryAssertionIssueLink : IssueLink
    {
        private readonly IReadOnlyList<MemoryLeak> memAssertions;

        public MemoryAssertionIssueLink(IReadOnlyList<MemoryLeak> memAssertions)
        {
            this.memAssertions = memAssertions;
        }

        public IReadOnlyList<MemoryLeak> MemAssertions
        {
            get { return this.memAssertions; }
        }

        public override bool Equals(IssueLink other)
        {
            MemoryAssertionIssueLink link = other as MemoryAssertionIssueLink;
            if (link == null)
                return false;
            // Two null lists are equal; a null list never equals a non-null one.
            if (link.memAssertions == null || this.memAssertions == null)
                return link.memAssertions == this.memAssertions;
            // Compared element by element in order, so the same assertions in another order are
            // unequal.
            return link.memAssertions.SequenceEqual(this.memAssertions);
        }
    }
}

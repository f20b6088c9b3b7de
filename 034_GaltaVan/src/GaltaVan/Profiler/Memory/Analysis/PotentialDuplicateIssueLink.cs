/*
 * Issue link that names the types a duplicate analysis should cover, a null array meaning all
 * types; two links are equal when both mean all types or both list equal types in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link that starts the full duplicate instances analysis of Types. A null type (and so null
    /// Types) analyses all types.
    /// </summary>
    public class PotentialDuplicateIssueLink : IssueLink
    {
        private readonly ManagedType[] types;

        public PotentialDuplicateIssueLink(ManagedType type)
        {
            // A null type leaves the array null rather than holding one null item, so the link
            // means all types.
            this.types = type != null ? new ManagedType[] { type } : null;
        }

        public PotentialDuplicateIssueLink(IEnumerable<ManagedType> types)
        {
            this.types = types != null ? types.ToArray() : null;
        }

        public IEnumerable<ManagedType> Types
        {
            get { return this.types; }
        }

        public override bool Equals(IssueLink other)
        {
            PotentialDuplicateIssueLink link = other as PotentialDuplicateIssueLink;
            if (link == null)
                return false;
            if (link.types == null || this.types == null)
                return link.types == this.types;
            // Order counts here: two links that list the same types in a different order are not
            // equal.
            return link.types.SequenceEqual(this.types);
        }
    }
}

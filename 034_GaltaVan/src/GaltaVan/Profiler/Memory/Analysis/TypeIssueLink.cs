using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to a type; clicking it shows the type's details. Type may be null, which shows an
    /// empty name.
    /// </summary>
    public class TypeIssueLink : IssueLink
    {
        private readonly ManagedType type;

        public TypeIssueLink(ManagedType type)
        {
            this.type = type;
        }

        public ManagedType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Equal when other is a link of the same kind to the same type.
        /// </summary>
        public override bool Equals(IssueLink other)
        {
            return other != null && other.GetType() == this.GetType() && ((TypeIssueLink)other).type == this.type;
        }
    }
}

using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A link in the text of a found analysis issue (a type, an instance, a duplicate set, ...),
    /// handed to the link handler when clicked. Each kind of link decides when two links are the
    /// same.
    /// </summary>
    public abstract class IssueLink : IEquatable<IssueLink>
    {
        public abstract bool Equals(IssueLink other);
    }
}

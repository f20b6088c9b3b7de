/*
 * Issue link that holds two instances and a direction for a references path; the values are kept
 * unchanged, and two links are equal only when all three match.
 */
using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link that expands the references path between two instances: from FromInstance through its
    /// references, or through its referrers, toward ToInstance, as Direction says.
    /// </summary>
    public class ReferencesPathLink : IssueLink
    {
        private readonly TypeInstanceId fromInstance;
        private readonly TypeInstanceId toInstance;
        private readonly ReferencesPathDirection direction;

        /// <summary>
        /// No argument is checked; each value is stored exactly as given.
        /// </summary>
        public ReferencesPathLink(TypeInstanceId fromInstance, TypeInstanceId toInstance, ReferencesPathDirection direction)
        {
            this.fromInstance = fromInstance;
            this.toInstance = toInstance;
            this.direction = direction;
        }

        public TypeInstanceId FromInstance
        {
            get { return this.fromInstance; }
        }

        public TypeInstanceId ToInstance
        {
            get { return this.toInstance; }
        }

        public ReferencesPathDirection Direction
        {
            get { return this.direction; }
        }

        public override bool Equals(IssueLink other)
        {
            ReferencesPathLink link = other as ReferencesPathLink;
            // Because equality compares all three fields, a link with the from and to instances
            // swapped, or with the other direction, is a different link.
            return link != null && link.fromInstance == this.fromInstance && link.toInstance == this.toInstance && link.direction == this.direction;
        }
    }
}

using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The instances of one type that an analyser keeps for an instance issue itself, instead of
    /// adding them one at a time; the analysis result holds one per issue and type.
    /// </summary>
    internal abstract class InstanceIssueData : IssueData
    {
        internal abstract ManagedType Type { get; }

        internal abstract IEnumerable<InstanceIssueItem> InstanceItems { get; }

        internal abstract IEnumerable<TypeInstanceId> Instances { get; }

        internal abstract int InstanceCount { get; }

        /// <summary>
        /// True when the data holds only some of the instances with the issue.
        /// </summary>
        internal abstract bool IsPartial { get; }

        internal abstract bool ContainsInstance(TypeInstanceId instanceId);

        internal abstract void RemoveInstances(Predicate<InstanceIssueItem> match);
    }
}

/*
 * Declares the issue payloads used with IssueData. A combined payload carries a source, links and
 * a tag. A type payload adds the managed type and a link total stored apart from the links array.
 * An abstract instance payload leaves the type, the instance ids, the entries, the count, the
 * filtering state, membership tests and predicate removal to subclasses.
 */
using System;
using System.Collections.Generic;

namespace A
{
    class CombinedIssueData : GaltaVan.Profiler.Memory.Analysis.IssueData
    {
        internal GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource Source;
        internal GaltaVan.Profiler.Memory.Analysis.IssueLink[] Links;
        internal object Tag;

        internal CombinedIssueData(GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource source, GaltaVan.Profiler.Memory.Analysis.IssueLink[] links, object tag)
        {
            Source = source;
            Links = links;
            Tag = tag;
        }
    }

    class TypeIssueData : GaltaVan.Profiler.Memory.Analysis.IssueData
    {
        internal readonly GaltaVan.Metadata.Managed.ManagedType Type;
        internal GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource Source;
        internal readonly GaltaVan.Profiler.Memory.Analysis.IssueLink[] Links;
        /// <summary>
        /// Stored apart from Links, so the total can differ from the array length.
        /// </summary>
        internal readonly int TotalLinkCount;
        internal readonly object Tag;

        internal TypeIssueData(GaltaVan.Metadata.Managed.ManagedType type, GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource source, GaltaVan.Profiler.Memory.Analysis.IssueLink[] links, int totalLinkCount, object tag)
        {
            Type = type;
            Source = source;
            Links = links;
            TotalLinkCount = totalLinkCount;
            Tag = tag;
        }
    }

    /// <summary>
    /// Subclasses decide how instances are stored; RemoveAll takes a predicate over
    /// IssueInstanceData entries and removes those matching it.
    /// </summary>
    abstract class InstancesIssueData : GaltaVan.Profiler.Memory.Analysis.IssueData
    {
        internal abstract GaltaVan.Metadata.Managed.ManagedType Type { get; }

        internal abstract IEnumerable<GaltaVan.Profiler.Memory.TypeInstanceId> InstanceIds { get; }

        internal abstract IEnumerable<GaltaVan.Profiler.Memory.Analysis.IssueInstanceData> Entries { get; }

        internal abstract int InstanceCount { get; }

        internal abstract bool IsFiltered { get; }

        internal abstract bool Contains(GaltaVan.Profiler.Memory.TypeInstanceId instanceId);

        internal abstract void RemoveAll(Predicate<GaltaVan.Profiler.Memory.Analysis.IssueInstanceData> match);
    }
}

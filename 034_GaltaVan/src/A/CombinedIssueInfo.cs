/*
 * A plain value record that pairs a type instance id with its issue source, its linked issues and
 * an untyped tag.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;
    using System;

    internal struct CombinedIssueInfo
    {
        internal GaltaVan.Profiler.Memory.TypeInstanceId InstanceId;
        internal GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource IssueSource;
        internal GaltaVan.Profiler.Memory.Analysis.IssueLink[] IssueLinks;
        internal object Tag;
    }
}

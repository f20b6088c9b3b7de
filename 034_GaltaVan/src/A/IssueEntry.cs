/*
 * Ties a type instance id to a combined issue source, its array of issue links, and an untyped Tag
 * object.
 */
namespace A
{
    #region Using Directives

    using System;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;

    #endregion

    internal struct IssueEntry
    {
        internal TypeInstanceId InstanceId;
        internal GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource Source;
        internal IssueLink[] Links;
        internal object Tag;
    }
}

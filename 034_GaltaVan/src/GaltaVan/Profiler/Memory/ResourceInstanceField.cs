/*
 * Fields of a resource instance, numbered AnalysisIssue 0 through CreationContext 6.
 */
using GaltaVan.ComponentModel;

using System;

namespace GaltaVan.Profiler.Memory
{
    public enum ResourceInstanceField
    {
        AnalysisIssue,

        IsNew,

        InstanceId,

        Size,

        Identifier,

        WrappedByCount,

        CreationContext
    }
}

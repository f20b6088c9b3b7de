/*
 * View that displays found analysis issues for a profiler comparison, resolves issue links through
 * the given handler, and raises InstanceLinkClicked for instance links.
 */
using System;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IAnalysisIssueView
	{
        void SetCurrentIssues(IList<FoundAnalysisIssue> issues, ProfilerComparison comparison, IAnalysisIssueLinkHandler linkHandler);

		event EventHandler<IssueLinkEventArgs> InstanceLinkClicked;
	}
}

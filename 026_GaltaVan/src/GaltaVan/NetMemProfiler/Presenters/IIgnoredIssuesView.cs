/*
 * Storable-list view for ignored analysis issues, adding a tooltip request event and a
 * runtime-issues toggle.
 */
using System;
using System.Windows.Forms;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    interface IIgnoredIssuesView : ISessionStorablesView<IgnoredIssue>
    {
        event EventHandler<IgnoredIssueToolTipEventArgs> IssueToolTip;

        bool IncludeRuntimeIssues { get; set; }
    }
}

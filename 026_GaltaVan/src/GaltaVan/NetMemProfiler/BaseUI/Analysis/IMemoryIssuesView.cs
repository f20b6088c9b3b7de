using System;
using GaltaVan.NetMemProfiler.BaseUI;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.BaseUI.Analysis {
    /// <summary>
    /// Interface specific to the results found in the Analysis page.
    /// </summary>
    interface IMemoryIssuesView : IIgnorable<IgnoredIssue> {
        /// <summary>
        /// Raised when the user selects an issue in the results.
        /// </summary>
        event EventHandler<IssueSelectedEventArgs> IssueSelected;

        /// <summary>
        /// When false, issues on the ignored list are hidden from the results.
        /// </summary>
        bool ShowIgnoredIssues { get; set; }
    }
}

/*
 * Contract for an analysis view with a display name, enabled and read-only flags, a selected issue
 * filter and an analysis result. It raises events for content, state and data loading, and can
 * take several filters at once with an append flag.
 */
using System;

using GaltaVan.Profiler.Memory.Analysis;

using j;

namespace ProfilerUi
{
    internal interface IAnalysisSource : IPresenterView, IPresenterAware
    {
        string DisplayName { get; set; }

        bool IsEnabled { get; set; }

        event EventHandler ContentChanged;

        event EventHandler StateChanged;

        bool IsReadOnly { get; set; }

        IssueFilter SelectedItems { get; set; }

        void ApplySelection(IssueFilter[] filters, bool append);

        event EventHandler DataLoaded;

        AnalysisResult AnalysisResult { get; set; }

        IColumnDefinition Presenter { get; }
    }
}

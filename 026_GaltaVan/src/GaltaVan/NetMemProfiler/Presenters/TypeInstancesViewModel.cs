/*
 * Declares the instance-list contracts. ITypeInstancesBaseView covers what flat and grouped
 * instance views share: the active filter, the sort state, whether held and reachable instances
 * are visible, selection read-back, predicate-based selection, and events for sorting, filtering,
 * visible-field and selection changes. ITypeInstancesView adds the flat entry list, bulk
 * assignment with summary flags, a details kind, and progress and label text for
 * size-with-children calculations.
 */
using System;
using System.Collections;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal interface ITypeInstancesBaseView
    {
        InstancesFilter GetInstancesFilter();
        bool IsSortingOnSizeWithChildren { get; }
        bool IsSortingOnHeldInstances { get; }
        bool HeldInstancesVisible { get; }
        bool ReachableInstancesVisible { get; }
        /// <summary>
        /// Nullable, so null is a third state besides true and false.
        /// </summary>
        bool? IncludeNewInstances { get; set; }
        bool Visible { get; set; }

        event EventHandler SortingOrFilteringChanged;
        event EventHandler VisibleFieldsChanged;

        UICommandBindingCollection CommandBindings { get; }

        InstanceEntry[] GetSelectedEntries();
        InstanceEntry[] GetFilteredItems();
        void SelectInstances(Predicate<TypeInstanceId> predicate);

        event EventHandler SelectedEntriesChanged;

        InstanceEntry FocusedItem { get; }
        AnalysisResult AnalysisResult { get; set; }
    }

    internal interface ITypeInstancesView : ITypeInstancesBaseView
    {
        GridList<InstanceEntry> Entries { get; }
        void AssignEntries(IList newEntries, InstancesSummaryFlags summaryFlags);
        TypeDetailsKind DetailsKind { get; set; }
        IProgressView CalculationProgressView { get; }
        string SizeWithChildrenProgressText { get; set; }
        string TruncatedInstancesLabel { get; set; }
    }
}

/*
 * Declares a view that exposes call stack, method list and call graph sub-views, together with
 * settings, a filter and a change event, plus enums for its display options.
 */
using System;

using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.BaseUI {
    internal interface ICallStacksAndMethodsView : IView {
        CallStacksAndMethodsViewSettings ViewSettings { get; set; }

        CallStacksTreeView CallStacksView { get; }

        MethodsListView MethodsView { get; }

        CallGraphView CallGraphView { get; }

        bool IsCallGraphVisible { get; set; }

        CallStacksFilter Filter { get; set; }

        event EventHandler ViewSettingsChanged;
    }

    public enum CallStacksViewMode {
        Tree = 0,
        List = 1,
    }

    /// <summary>
    /// Flags enum: All = 7 equals Managed | Native | Runtime (1 + 2 + 4).
    /// </summary>
    [Flags]
    public enum CallStackParts {
        None = 0,
        Managed = 1,
        Native = 2,
        Runtime = 4,
        All = 7,
    }

    /// <summary>
    /// AllStatistics = 60 = 4 + 8 + 16 + 32, which covers the four statistics columns but not Name
    /// or Namespace.
    /// </summary>
    [Flags]
    public enum MethodColumns {
        None = 0,
        Name = 1,
        Namespace = 2,
        Count = 4,
        Bytes = 8,
        InclusiveCount = 16,
        InclusiveBytes = 32,
        AllStatistics = 60,
    }

    public enum MethodsGrouping {
        None = 0,
        ByType = 1,
        ByNamespace = 2,
    }
}

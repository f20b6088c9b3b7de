/*
 * Declares two root path view contracts. The base one exposes a settable selected root path, a
 * settable read-only collection of root paths, a flag for showing all of them, a change event for
 * each, and a read-only call stack view.
 */
using System;
using System.Collections.ObjectModel;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    public interface IRootPathsView : ISelectionView, IBaseMemoryDataView
    {
        RootPath SelectedRootPath
        {
            get;
            set;
        }

        ReadOnlyCollection<RootPath> RootPaths
        {
            get;
            set;
        }

        bool ShowAllRootPaths
        {
            get;
            set;
        }

        event EventHandler SelectedRootPathChanged;

        event EventHandler RootPathsChanged;

        ICallStackView CallStackView
        {
            get;
        }
    }

    /// <summary>
    /// Extends the base contract with item details for a managed type, two instance flags, filter
    /// text and a root paths settings object. It also lists ISelectionView and IBaseMemoryDataView
    /// again, which IRootPathsView already brings in.
    /// </summary>
    public interface ITypeRootPathsView : IItemDetailsView<ManagedType>, IRootPathsView, ISelectionView, IBaseMemoryDataView
    {
        bool IncludeInstances
        {
            get;
            set;
        }

        bool ShowInstancesOnly
        {
            get;
            set;
        }

        string FilterText
        {
            get;
            set;
        }

        RootPathsSettings RootPathsSettings
        {
            get;
            set;
        }
    }
}

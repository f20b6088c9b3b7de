/*
 * Declares browser view contracts in two layers. The first is a navigable browser with a
 * navigation text format and a navigator-button refresh. The second is a sortable variant that
 * adds sort items, a zero-entry hiding toggle with change events, and an entry details pane.
 */
using System;
using System.Collections.ObjectModel;

using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IProfilerBrowserView : IProfilerView
    {
        INavigatableControl NavigatableControl { get; set; }
        string NavigationTextStringFormat { get; set; }
        void UpdateNavigatorButtons();
    }

    public interface ISortableProfilerBrowserView : IProfilerBrowserView
    {
        BrowserSortItem SelectedSortItem { get; set; }
        ReadOnlyCollection<BrowserSortItem> SortItems { get; set; }
        bool HideZeroSortEntries { get; set; }

        event EventHandler SelectedSortItemChanged;
        event EventHandler HideZeroSortEntriesChanged;

        IInfoView EntryDetailsInfo { get; }
    }
}

using System.Collections.ObjectModel;

using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// View model of a browser whose entries are sorted by a chosen field: the sort choices, the
    /// "hide zero values" option and the details info (header and contents) of the selected entry.
    /// </summary>
    public class SortableProfilerBrowserViewModel : ProfilerBrowserViewModel
    {
        private ReadOnlyCollection<BrowserSortItem> sortItems;
        private BrowserSortItem selectedSortItem;
        private bool hideZeroSortEntries;
        private object detailsInfoHeader;
        private object detailsInfoContents;
        private bool showDetailsVisible;

        public ReadOnlyCollection<BrowserSortItem> SortItems
        {
            get { return this.sortItems; }
            set
            {
                // Compared by reference: a new collection always notifies, but the items of one
                // already assigned can't change, so the view never needs a refresh for them.
                if (this.sortItems != value)
                {
                    this.sortItems = value;
                    this.RaisePropertyChanged(nameof(this.SortItems));
                }
            }
        }

        public BrowserSortItem SelectedSortItem
        {
            get { return this.selectedSortItem; }
            set
            {
                if (this.selectedSortItem != value)
                {
                    this.selectedSortItem = value;
                    this.RaisePropertyChanged(nameof(this.SelectedSortItem));
                }
            }
        }

        public bool HideZeroSortEntries
        {
            get { return this.hideZeroSortEntries; }
            set
            {
                if (this.hideZeroSortEntries != value)
                {
                    this.hideZeroSortEntries = value;
                    this.RaisePropertyChanged(nameof(this.HideZeroSortEntries));
                }
            }
        }

        public object DetailsInfoHeader
        {
            get { return this.detailsInfoHeader; }
            set
            {
                // Unlike the other setters, this notifies even when the same object is assigned
                // again, so bindings re-read its contents; an equality check here would stop that.
                this.detailsInfoHeader = value;
                this.RaisePropertyChanged(nameof(this.DetailsInfoHeader));
            }
        }

        public object DetailsInfoContents
        {
            get { return this.detailsInfoContents; }
            set
            {
                // Notifies on every assignment, the same object included, as with
                // DetailsInfoHeader.
                this.detailsInfoContents = value;
                this.RaisePropertyChanged(nameof(this.DetailsInfoContents));
            }
        }

        public bool ShowDetailsVisible
        {
            get { return this.showDetailsVisible; }
            set
            {
                if (this.showDetailsVisible != value)
                {
                    this.showDetailsVisible = value;
                    this.RaisePropertyChanged(nameof(this.ShowDetailsVisible));
                }
            }
        }
    }
}

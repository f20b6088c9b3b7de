/*
 * A details view model that keeps a history of detail states, exposes it to the view only as a
 * read-only list, and tracks which entry is selected and whether the history holds enough entries
 * to navigate. Only the internal UpdateDetailsHistory writes the history, and it recomputes
 * HasDetailsHistory straight afterwards so the two stay in step.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    using System.Collections.Generic;
    using GaltaVan.Collections;
    using GaltaVan.Mvvm;
    using GaltaVan.NetMemProfiler.Presenters;

    public class NavigatableDetailsViewModel : DetailsViewModel
    {
        readonly BulkObservableCollection<DetailsPresenterStateKey> detailsHistory = new BulkObservableCollection<DetailsPresenterStateKey>();

        DetailsPresenterStateKey selectedDetails;

        private bool hasDetailsHistory;

        public NavigatableDetailsViewModel()
        {
            // The read-only wrapper is built once over the private collection, and DetailsHistory
            // has no setter, so outside code never receives the writable list.
            this.DetailsHistory = new ReadOnlyObservableCollectionEx<DetailsPresenterStateKey>(this.detailsHistory);
        }

        public DetailsPresenterStateKey SelectedDetails
        {
            get { return this.selectedDetails; }
            set
            {
                if (this.selectedDetails != value)
                {
                    this.selectedDetails = value;
                    this.RaisePropertyChanged(nameof(this.SelectedDetails));
                }
            }
        }

        public IReadOnlyObservableList<DetailsPresenterStateKey> DetailsHistory { get; }

        public bool HasDetailsHistory
        {
            get => this.hasDetailsHistory;
            set
            {
                if (this.hasDetailsHistory != value)
                {
                    this.hasDetailsHistory = value;
                    this.RaisePropertyChanged(nameof(this.HasDetailsHistory));
                }
            }
        }

        internal void UpdateDetailsHistory(IReadOnlyList<DetailsPresenterStateKey> newHistory)
        {
            // The collection is updated before Count is read, so the flag set below reflects the
            // new contents.
            this.detailsHistory.Update(newHistory);
            // A count of 0 or 1 gives false and 2 or more gives true; for example, a one-entry
            // history leaves HasDetailsHistory false.
            this.HasDetailsHistory = this.detailsHistory.Count > 1;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Base of the browsers that list entries of type T (root paths, call stacks, ...) and let the
    /// user step through them with the view model's navigator. The entries are retrieved by the
    /// derived class, synchronously or asynchronously, then filtered/ordered by GetActiveEntries,
    /// capped at MaxEntries, and the selected entry is handed to UpdateEntry.
    /// </summary>
    public abstract class ProfilerBrowser<T> : DetailsPresenterBase where T : class
    {
        private static readonly T[] NoEntries = new T[0];

        private readonly ProfilerBrowserViewModel browserViewModel;

        private IList<T> currentEntries;

        private IList<T> activeEntries = NoEntries;

        private T selectedEntry;

        private int maxEntries = int.MaxValue;

        private bool entriesTruncated;

        private OpInfo retrieveOp;

        private int updateCount;

        private bool updatePending;

        private bool settingPosition;

        protected ProfilerBrowser(ProfilerMainPresenter mainPresenter, ProfilerBrowserViewModel browserViewModel)
            : base(mainPresenter, browserViewModel)
        {
            this.browserViewModel = browserViewModel;
            browserViewModel.Navigator.PositionChanged += this.navigator_PositionChanged;
        }

        /// <summary>
        /// Raised when another entry (or none) has been selected.
        /// </summary>
        public event EventHandler EntrySelected;

        /// <summary>
        /// Raised when the active entries have been rebuilt, before the selection is restored.
        /// </summary>
        public event EventHandler<BrowserEntriesUpdatedEventArgs<T>> EntriesUpdated;

        public ProfilerBrowserViewModel BrowserViewModel => this.browserViewModel;

        public ISnapshotNavigator SnapshotNavigator => this.MainPresenter;

        public ProcessSnapshotHeader PrimarySnapshot => this.Comparison.PrimarySnapshot;

        protected bool HasNewAndRemovedData => this.Comparison.HasNewAndRemovedData;

        protected UserPreferences Preferences => this.Application.Preferences;

        protected bool EnableGCHandleIdentification => this.Preferences.EnableGCHandleIdentification;

        /// <summary>
        /// The entries shown, after filtering, ordering and capping to MaxEntries.
        /// </summary>
        public IList<T> ActiveEntries => this.activeEntries;

        /// <summary>
        /// Largest number of entries shown; EntriesTruncated tells whether more were found.
        /// </summary>
        public int MaxEntries
        {
            get { return this.maxEntries; }
            set { this.maxEntries = value; }
        }

        public bool EntriesTruncated => this.entriesTruncated;

        /// <summary>
        /// True while an asynchronous retrieval has not completed.
        /// </summary>
        public bool IsRetrieving => this.retrieveOp != null;

        public T SelectedEntry
        {
            get { return this.selectedEntry; }
            set { this.SelectIndex(value != null ? this.activeEntries.IndexOf(value) : -1); }
        }

        /// <summary>
        /// Index of the selected entry among the active entries, -1 when none is selected.
        /// </summary>
        public int SelectedIndex
        {
            get { return this.selectedEntry != null ? this.activeEntries.IndexOf(this.selectedEntry) : -1; }
            set { this.SelectIndex(value >= 0 && value < this.activeEntries.Count ? value : -1); }
        }

        protected virtual bool UseAsyncRetrieve => false;

        protected virtual IList<T> RetrieveEntries()
        {
            return null;
        }

        protected virtual Task<IList<T>> RetrieveEntriesAsync(OpInfoToken opInfo)
        {
            return Task.FromResult(this.RetrieveEntries());
        }

        /// <summary>
        /// Called with the selected entry (null when none) so that the derived browser shows it.
        /// </summary>
        protected abstract void UpdateEntry(T entry);

        protected virtual IList<T> GetActiveEntries(IList<T> currentEntries)
        {
            return currentEntries;
        }

        /// <summary>
        /// Finds the active entry that stands for the given entry of an earlier retrieval.
        /// </summary>
        public virtual T FindMatchingEntry(T entry)
        {
            return entry != null && this.activeEntries.Contains(entry) ? entry : null;
        }

        protected virtual void OnEntriesUpdated(BrowserEntriesUpdatedEventArgs<T> e)
        {
            this.EntriesUpdated?.Invoke(this, e);
        }

        /// <summary>
        /// Defers the rebuilding of the active entries until the matching EndUpdate.
        /// </summary>
        public new void BeginUpdate()
        {
            this.updateCount++;
        }

        public void EndUpdate()
        {
            if (--this.updateCount == 0 && this.updatePending)
            {
                this.UpdateFromCurrentEntries();
            }
        }

        public void RetrieveAndUpdateEntries()
        {
            if (this.UseAsyncRetrieve)
            {
                this.RetrieveAndUpdateEntriesAsync();
            }
            else
            {
                this.currentEntries = this.RetrieveEntries();
                this.UpdateFromCurrentEntries();
            }
        }

        private async void RetrieveAndUpdateEntriesAsync()
        {
            this.retrieveOp?.Cancel();
            var op = new OpInfo();
            this.retrieveOp = op;

            IList<T> entries;
            try
            {
                entries = await this.RetrieveEntriesAsync(op.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                if (this.retrieveOp == op)
                {
                    this.retrieveOp = null;
                }
            }

            // A later retrieval (or a reset) has replaced this one: its result is stale.
            if (op.IsCancelled)
                return;

            this.currentEntries = entries;
            this.UpdateFromCurrentEntries();
        }

        /// <summary>
        /// Rebuilds the active entries from the last retrieved ones and selects the entry matching
        /// the previous selection (or the first entry).
        /// </summary>
        protected void UpdateFromCurrentEntries()
        {
            if (this.updateCount > 0)
            {
                this.updatePending = true;
                return;
            }
            this.updatePending = false;

            T prevSelected = this.selectedEntry;

            IList<T> entries = this.currentEntries != null ? this.GetActiveEntries(this.currentEntries) : null;
            if (entries == null)
                entries = NoEntries;

            this.entriesTruncated = entries.Count > this.maxEntries;
            if (this.entriesTruncated)
            {
                T[] truncated = new T[this.maxEntries];
                for (int i = 0; i < truncated.Length; i++)
                    truncated[i] = entries[i];
                entries = truncated;
            }

            this.activeEntries = entries;
            this.selectedEntry = null;

            var e = new BrowserEntriesUpdatedEventArgs<T>(entries);
            this.OnEntriesUpdated(e);

            if (!e.Handled)
            {
                T match = this.FindMatchingEntry(prevSelected);
                if (match == null && entries.Count > 0)
                    match = entries[0];
                this.SelectIndex(match != null ? entries.IndexOf(match) : -1);
            }
            else if (this.selectedEntry == null)
            {
                this.SelectIndex(-1);
            }
        }

        private void SelectIndex(int index)
        {
            this.selectedEntry = index >= 0 ? this.activeEntries[index] : null;

            this.settingPosition = true;
            try
            {
                this.browserViewModel.Navigator.SetCountAndPosition(this.activeEntries.Count, index >= 0 ? index + 1 : (int?)null);
            }
            finally
            {
                this.settingPosition = false;
            }

            this.UpdateEntry(this.selectedEntry);
            this.OnEntrySelected(this.selectedEntry);
        }

        protected virtual void OnEntrySelected(T entry)
        {
            this.EntrySelected?.Invoke(this, EventArgs.Empty);
        }

        private void navigator_PositionChanged(object sender, EventArgs e)
        {
            if (this.settingPosition)
                return;

            int? position = this.browserViewModel.Navigator.Position;
            this.SelectIndex(position.HasValue && position.Value >= 1 && position.Value <= this.activeEntries.Count ? position.Value - 1 : -1);
        }

        /// <summary>
        /// Drops the retrieved entries (and cancels a running retrieval).
        /// </summary>
        public virtual void Reset()
        {
            this.retrieveOp?.Cancel();
            this.retrieveOp = null;
            this.currentEntries = null;
            this.UpdateFromCurrentEntries();
        }

        protected internal override void ComparedSnapshotsChanged()
        {
            base.ComparedSnapshotsChanged();
            this.RetrieveAndUpdateEntries();
        }

        public override void Dispose()
        {
            this.retrieveOp?.Cancel();
            this.retrieveOp = null;
            this.browserViewModel.Navigator.PositionChanged -= this.navigator_PositionChanged;
            base.Dispose();
        }
    }
}

/*
 * Keeps a history of details states with one entry per state key, and mirrors it into the view
 * model's history list so an earlier state can be picked again. Subclasses call
 * NotifyBeforeStateKeyChange before applying a new key, which saves the outgoing state, and call
 * UpdateDetailsHistory to refresh the list. Picking an entry in the view model restores the newest
 * saved state for that key. A session change empties the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Properties;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public abstract class NavigatableDetailsPresenterBase : DetailsPresenterBase, INavigatableDetailsPresenter
    {
        /// <summary>
        /// Occurs just before the state key is changed, i.e. just before the new statekey parameters are applied.
        /// </summary>
        public event EventHandler BeforeStateKeyChange;

        public event EventHandler StatesHistoryChanged;

        /// <summary>
        /// Ordered from oldest to newest; AddStateToHistory keeps at most one entry per key.
        /// </summary>
        private List<DetailsPresenterState> statesHistory = new List<DetailsPresenterState>();

        protected NavigatableDetailsPresenterBase(ProfilerMainPresenter mainPresenter,
            NavigatableDetailsViewModel viewModel)
            : base(mainPresenter, viewModel)
        { }

        public new NavigatableDetailsViewModel ViewModel => (NavigatableDetailsViewModel)base.ViewModel;

        public IReadOnlyList<DetailsPresenterState> StatesHistory => statesHistory;

        public abstract DetailsPresenterStateKey GetPresenterStateKey();

        /// <summary>
        /// Builds the list with the current key first, then the saved keys from newest to oldest,
        /// skipping duplicates. For example, current key C and history A, B, C give C, B, A.
        /// Nothing changes when the subclass returns no key.
        /// </summary>
        protected void UpdateDetailsHistory()
        {
            List<DetailsPresenterStateKey> historyKeys = new List<DetailsPresenterStateKey>();

            DetailsPresenterStateKey currentKey = GetPresenterStateKey();
            if (currentKey != null)
            {
                historyKeys.Add(currentKey);
                foreach (var presenterState in StatesHistory.Reverse())
                {
                    if (!historyKeys.Contains(presenterState.Key))
                        historyKeys.Add(presenterState.Key);
                }
                // The update scope makes IsUpdating true, so setting SelectedDetails here does not
                // reach the restore path in OnViewModelPropertyChanged.
                using (var updateHandle = BeginUpdate())
                {
                    ViewModel.UpdateDetailsHistory(historyKeys);
                    ViewModel.SelectedDetails = historyKeys[0];
                }
            }
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            if (e.IsPropertyChanged(nameof(NavigatableDetailsViewModel.SelectedDetails)) && !IsUpdating)
            {
                // LastOrDefault picks the newest matching entry; empty states are ignored, so
                // selecting them restores nothing.
                var state = StatesHistory.LastOrDefault(de => this.ViewModel.SelectedDetails.Equals(de.Key));
                if (state != null && !state.IsEmpty)
                {
                    ApplyPresenterState(state);
                    this.Activate();
                }
            }
        }

        internal protected override void SessionChanged()
        {
            base.SessionChanged();
            // States from the previous session are dropped before the list is rebuilt, leaving
            // only the current key.
            this.statesHistory.Clear();
            OnStatesHistoryChanged(EventArgs.Empty);
            UpdateDetailsHistory();
        }

        protected void NotifyBeforeStateKeyChange()
        {
            // The outgoing state is saved before the event is raised, so handlers already see it
            // in StatesHistory.
            AddStateToHistory(GetPresenterState());

            OnBeforeStateKeyChange(EventArgs.Empty);
        }

        protected virtual void OnBeforeStateKeyChange(EventArgs e)
        {
            BeforeStateKeyChange?.Invoke(this, e);
        }

        protected virtual void OnStatesHistoryChanged(EventArgs e)
        {
            StatesHistoryChanged?.Invoke(this, e);
        }

        private void AddStateToHistory(DetailsPresenterState presenterState)
        {
            if (presenterState != null && !presenterState.IsEmpty)
            {
                // Removing the old entry for the key and then appending moves that key to the
                // newest position: A, B, C plus a new B becomes A, C, B.
                statesHistory.RemoveAll(s => object.Equals(s.Key, presenterState.Key));
                statesHistory.Add(presenterState);
                OnStatesHistoryChanged(EventArgs.Empty);
            }
        }
    }
}

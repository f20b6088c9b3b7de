/*
 * Drives a dialog that lists storable items drawn from several storages: an application default,
 * one for the primary session of each open main presenter, and one for each loaded project. The
 * constructor wires the view model's commands and builds the storages. It then offers a list of
 * combined choices: all storages, optionally the storages relevant to the active session, and then
 * each storage on its own. Selecting a choice, or any storage raising Modified, refills the item
 * list from the chosen storages. Apply pushes pending changes into every storage and closes the
 * dialog, and Dispose unhooks the Modified handlers. Subclasses supply the captions, the storage
 * factories, item extraction, collection building and reset.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.ComponentModel;

using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal abstract class StorablePresenter<TStorable> : IDisposable where TStorable : class, ISessionStorableItem
    {
        internal StorablePresenter(SessionStorablesViewModel<TStorable> view, object activeIssuesSource)
        {
            this.ViewModel = view;
            this.ViewModel.RemoveItemCommand = new DelegateCommand(RemoveSelectedItems);
            this.ViewModel.ApplyCommand = new DelegateCommand(this.Apply);
            this.ViewModel.ResetDefaultCommand = new DelegateCommand(ResetDefault);
            // The handler is attached before SelectedStorage is assigned below, so the initial
            // selection fills the item list if the view model raises PropertyChanged for it.
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;

            // Must run before the combined list is built, because the slot count and every entry
            // come from m_storages and m_actualSessionStorages.
            InitStorages(activeIssuesSource);

            // One slot per single storage plus one for the "all" choice, plus one more when a
            // session-relevant set exists. For example, 3 storages and an active session give 5
            // slots: all, session, then the 3 single storages.
            int combinedStructCount = this.m_storages.Length + 1;
            if (m_actualSessionStorages.Length > 0)
                combinedStructCount++;

            var combinedStorages = new CombinedStoragesItem<TStorable>[combinedStructCount];
            var actualSessionStoragesItem = default(CombinedStoragesItem<TStorable>);
            int storageIndex = 0;
            combinedStorages[storageIndex++] = new CombinedStoragesItem<TStorable>(this.AllCombinedStoragesText, this.m_storages);
            // The session-relevant set is non-empty whenever the active source is a
            // ProfilerSession, because InitStorages always adds the default storage to it first.
            if (m_actualSessionStorages.Length > 0)
            {
                var item = new CombinedStoragesItem<TStorable>(this.CombinedSessionStoragesText, this.m_actualSessionStorages);
                combinedStorages[storageIndex++] = item;
                actualSessionStoragesItem = item;
            }

            foreach (var s in m_storages)
            {
                var item = new CombinedStoragesItem<TStorable>(s);
                combinedStorages[storageIndex++] = item;
                // When the active source is a storage object rather than a session, the first
                // single storage wrapping it becomes the initial selection, but only if no
                // session-relevant choice was already picked.
                if (s.Storage == activeIssuesSource && actualSessionStoragesItem == null)
                {
                    actualSessionStoragesItem = item;
                }
            }

            this.ViewModel.CombinedStorages = combinedStorages;
            this.ViewModel.SeparateStorages = this.m_storages;

            if (actualSessionStoragesItem != null)
            {
                this.ViewModel.SelectedStorage = actualSessionStoragesItem;
            }
            else
            {
                // With nothing relevant to the active source, the dialog opens on the "all
                // storages" choice, which is always in slot 0.
                this.ViewModel.SelectedStorage = combinedStorages[0];
            }
        }

        protected virtual void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
        {
            // Only a change of the selected choice triggers a refill; other view-model properties
            // are ignored here but remain visible to overrides.
            if (e.IsPropertyChanged(nameof(this.ViewModel.SelectedStorage)))
            {
                UpdateStorableItems();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnViewModelPropertyChanged(e);
        }

        public SessionStorablesViewModel<TStorable> ViewModel { get; private set; }

        protected abstract string AllCombinedStoragesText { get; }
        protected abstract string CombinedSessionStoragesText { get; }

        protected abstract StorableStorageItem<TStorable> CreateProjectStorageItem(ProfilerProject project);

        protected abstract StorableStorageItem<TStorable> CreateSessionStorageItem(ProfilerSession session);

        protected abstract StorableStorageItem<TStorable> CreateDefaultStorageItem(ProfilerApplication application);

        protected abstract IEnumerable<StorableItem<TStorable>> GetStorableItems(StorableStorageItem<TStorable> storage);

        private StorableStorageItem<TStorable>[] m_storages;

        private StorableStorageItem<TStorable>[] m_actualSessionStorages;

        private StorableStorageItem<TStorable> m_defaultIgnoredIssuesSource;

        private void InitStorages(object activeStorage)
        {
            // Re-running would add a second set of storages and a second Modified subscription on
            // each storage, so a repeat call is refused.
            if (this.m_storages != null && this.m_storages.Length > 0)
                throw new System.InvalidOperationException("Storages should only be initialized once.");

            // A non-session active source leaves activeSession null, so only the default storage
            // and the other storages are collected and the session-relevant set stays empty.
            var activeSession = activeStorage as ProfilerSession;
            var storagesBuilder = new List<StorableStorageItem<TStorable>>();
            var actualSessionStoragesBuilder = new List<StorableStorageItem<TStorable>>();
            m_defaultIgnoredIssuesSource = this.CreateDefaultStorageItem(ProfilerApplication.Current);
            storagesBuilder.Add(m_defaultIgnoredIssuesSource);
            if (activeSession != null)
                actualSessionStoragesBuilder.Add(this.m_defaultIgnoredIssuesSource);

            foreach (var p in ProfilerApplication.Current.GetAllPresenters())
            {
                // The cast assumes every registered presenter is a ProfilerMainPresenter.
                // Presenters whose comparison has no primary session contribute no storage.
                var session = ((ProfilerMainPresenter)p).Comparison.PrimarySession;
                if (session != null)
                {
                    var storage = this.CreateSessionStorageItem(session);
                    storagesBuilder.Add(storage);

                    if (session == activeSession)
                        actualSessionStoragesBuilder.Add(storage);
                }
            }

            foreach (var loadedProject in ProfilerApplication.Current.GetLoadedProjects())
            {
                var storage = this.CreateProjectStorageItem(loadedProject);
                storagesBuilder.Add(storage);

                // A loaded project joins the session-relevant set when it contains the active
                // session.
                if (activeSession != null && loadedProject.Contains(activeSession))
                    actualSessionStoragesBuilder.Add(storage);
            }

            this.m_storages = storagesBuilder.ToArray();
            this.m_actualSessionStorages = actualSessionStoragesBuilder.ToArray();

            // Every storage is watched, not just the selected ones, so edits anywhere refresh the
            // list; Dispose removes the same handlers.
            foreach (var s in this.m_storages)
            {
                s.Modified += this.storage_Modified;
            }
        }

        private void storage_Modified(object sender, EventArgs e)
        {
            UpdateStorableItems();
        }

        protected StorableStorageItem<TStorable> DefaultStorageItem => m_defaultIgnoredIssuesSource;

        /// <summary>
        /// Searches in build order (default, sessions, projects) and returns the first storage of
        /// the given type, or null when none matches.
        /// </summary>
        protected StorableStorageItem<TStorable> FindStorageItem(ProfilerStorageType storageType)
        {
            foreach (var i in this.m_storages)
            {
                if (i.Type == storageType)
                    return i;
            }

            return null;
        }

        protected virtual void OnChangesApplied()
        {
        }

        /// <summary>
        /// Always reports success, so Apply always closes the dialog after every storage has
        /// applied its changes and OnChangesApplied has run.
        /// </summary>
        private bool ApplyChanges()
        {
            foreach (var s in this.m_storages)
            {
                s.ApplyChanges();
            }

            OnChangesApplied();
            return true;
        }

        protected void UpdateStorableItems()
        {
            // Items are concatenated in the order of the selected choice's storages. A null
            // selection yields an empty collection rather than leaving the old items.
            var items = new List<StorableItem<TStorable>>();
            var combinedStorages = this.ViewModel.SelectedStorage;

            if (combinedStorages != null)
            {
                foreach (var s in combinedStorages.Storages)
                {
                    // The cast assumes the combined choice only holds storages created by this
                    // presenter.
                    items.AddRange(GetStorableItems((StorableStorageItem<TStorable>)s));
                }
            }

            this.ViewModel.StorableItems = CreateStorableItemsCollection(items);
        }

        protected abstract IReadOnlyCollection<StorableItem<TStorable>> CreateStorableItemsCollection(IEnumerable<StorableItem<TStorable>> items);

        private void Apply()
        {
            bool closeDialog = this.ApplyChanges();
            if (closeDialog)
                this.ViewModel.DialogResult = true;
        }

        private void RemoveSelectedItems()
        {
            bool hasModified = false;

            // The selection is copied first so that removals and the refresh they may cause cannot
            // change the sequence being looped over.
            foreach (var i in this.ViewModel.SelectedItems.ToArray())
            {
                var removed = i.Storage.Remove(i.Value);
                if (removed)
                    hasModified = true;
            }

            // The list is rebuilt only when at least one item was actually removed from its
            // storage.
            if (hasModified)
                UpdateStorableItems();
        }

        protected abstract void ResetDefault();

        public virtual void Dispose()
        {
            foreach (var s in this.m_storages)
            {
                s.Modified -= this.storage_Modified;
            }
        }
    }
}

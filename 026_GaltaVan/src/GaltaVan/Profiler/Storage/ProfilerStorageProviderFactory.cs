/*
 * Builds storage providers that gather layout storages from a single collection, a session, a
 * project and, depending on ProfilerStorages flags, other open sessions, loaded projects and the
 * application's default layouts. The factory only holds the application and a collection
 * retriever, and passes them to each LayoutStorageProvider it creates. The provider builds an
 * ordered list of storage items in UpdateAvailableStorages. It then merges their contents into
 * CombinedItems, keeping the first item of each Name. Storage Changed events rebuild the merged
 * list, project load or unload events rebuild both lists, and Dispose detaches these handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.Profiler.Storage
{
    /// <summary>
    /// Generic over the storage type and its stored items; TStorage must be a reference type so
    /// that GetStorageItem can match storages by reference.
    /// </summary>
    public class ProfilerStorageProviderFactory<TStorage, TStorable> : IProfilerStorageProviderFactory<TStorage, TStorable>
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        private readonly ProfilerApplication application;
        private readonly IStorableCollectionRetriever<TStorage, TStorable> collectionRetriever;

        /// <summary>
        /// The application and retriever are stored as given and handed to every provider this
        /// factory creates.
        /// </summary>
        internal ProfilerStorageProviderFactory(ProfilerApplication application, IStorableCollectionRetriever<TStorage, TStorable> collectionRetriever)
        {
            this.application = application;
            this.collectionRetriever = collectionRetriever;
        }

        /// <summary>
        /// With no session or project, the list holds only storages picked by the flags. For
        /// example, passing ProfilerStorages.Default with an application yields just the Default
        /// layouts storage, which also becomes DefaultStorage.
        /// </summary>
        public IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(ProfilerStorages includeStorages, bool cloneStorages)
        {
            return new LayoutStorageProvider(null, null, application, includeStorages, this.collectionRetriever, cloneStorages);
        }

        /// <summary>
        /// No session is given here, so the project's storage comes first and becomes
        /// DefaultStorage.
        /// </summary>
        public IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(ProfilerProject project, ProfilerStorages additionalStorages, bool cloneStorages)
        {
            return new LayoutStorageProvider(null, project, application, additionalStorages, this.collectionRetriever, cloneStorages);
        }

        public IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(ProfilerSession session, ProfilerStorages additionalStorages, bool cloneStorages)
        {
            // Only an active session belongs to a project; session must not be null.
            return new LayoutStorageProvider(session, (session as ActiveSession)?.Project, application, additionalStorages, collectionRetriever, cloneStorages);
        }

        /// <summary>
        /// Passes no application, so the provider lists only the single collection, labelled
        /// Real-time layouts, and never subscribes to project events.
        /// </summary>
        public IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(TStorage collection, bool cloneStorage)
        {
            return new LayoutStorageProvider(collection, cloneStorage);
        }

        /// <summary>
        /// Keeps a list of storage items and a merged list of their items, and keeps both current
        /// through storage and application events; Dispose detaches those handlers.
        /// </summary>
        internal class LayoutStorageProvider : IProfilerStorageProvider<TStorage, TStorable>, IDisposable
        {
            private readonly ProfilerSession session;
            private readonly ProfilerProject project;
            private readonly ProfilerApplication application;
            private readonly TStorage singleCollection;
            private readonly ProfilerStorages additionalStorages;
            private readonly IStorableCollectionRetriever<TStorage, TStorable> collectionRetriever;
            private List<ProfilerProject> activeProjects = new List<ProfilerProject>();
            private readonly bool cloneStorages;


            /// <summary>
            /// Used for session, project and flag-only providers. Session, project and application
            /// may each be null. Init runs last so every field is set before the lists are built.
            /// </summary>
            internal LayoutStorageProvider(ProfilerSession session, ProfilerProject project, ProfilerApplication application, ProfilerStorages additionalStorages, IStorableCollectionRetriever<TStorage, TStorable> collectionRetriever, bool cloneStorages)
            {
                this.collectionRetriever = collectionRetriever;

                this.session = session;
                this.project = project;
                this.application = application;
                this.additionalStorages = additionalStorages;
                this.cloneStorages = cloneStorages;
                this.Init();
            }

            /// <summary>
            /// Leaves session, project and application null, so UpdateAvailableStorages adds only
            /// the single collection.
            /// </summary>
            internal LayoutStorageProvider(TStorage singleCollection, bool cloneStorage)
            {
                this.singleCollection = singleCollection;
                this.additionalStorages = ProfilerStorages.None;
                this.cloneStorages = cloneStorage;
                this.Init();
            }

            private void Init()
            {
                // Empty collections are set first because the update methods copy the current
                // AvailableStorages and CombinedItems into a List and a HashSet, whose
                // constructors throw on null.
                this.AvailableStorages = GaltaVan.Collections.ArrayUtilities<StorableStorageItem<TStorage, TStorable>>.EmptyCollection;
                this.CombinedItems = GaltaVan.Collections.ArrayUtilities<TStorable>.EmptyCollection;
                this.UpdateAvailableStorages();
                this.UpdateCombinedItems();

                // Project events are hooked only when SessionProjects is requested. Dispose
                // removes them under the same condition, so both checks must stay in step.
                if (application != null && (additionalStorages & ProfilerStorages.SessionProjects) != 0)
                {
                    this.application.ProjectLoaded += this.Application_ProjectLoadedUnloaded;
                    this.application.ProjectUnloaded += this.Application_ProjectLoadedUnloaded;
                }
            }

            public ReadOnlyCollection<StorableStorageItem<TStorage, TStorable>> AvailableStorages { get; private set; }

            public ReadOnlyCollection<TStorable> CombinedItems { get; private set; }

            public ProfilerStorageType SourceStorageType
            {
                get; }

            public event EventHandler AvailableStoragesChanged;

            public event EventHandler CombinedItemsChanged;

            public StorableStorageItem<TStorage, TStorable> DefaultStorage { get; private set; }

            /// <summary>
            /// Forwards ApplyChanges to every listed storage item in list order.
            /// </summary>
            public void ApplyChanges()
            {
                foreach (var i in this.AvailableStorages)
                {
                    i.ApplyChanges();
                }
            }

            /// <summary>
            /// A project qualifies if AllProjects is set, if it is the provider's own project, or
            /// if SessionProjects is set and it contains the current session.
            /// </summary>
            protected bool IsProjectIncluded(ProfilerProject project)
            {
                if ((additionalStorages & ProfilerStorages.AllProjects) != 0)
                    return true;

                if (project == this.project)
                    return true;

                if ((additionalStorages & ProfilerStorages.SessionProjects) != 0 && session != null)
                    if (project.Contains(this.session))
                        return true;

                return false;
            }

            /// <summary>
            /// Only AllSessions admits other sessions here, because UpdateAvailableStorages skips
            /// this.session before calling this method.
            /// </summary>
            protected bool IsSessionIncluded(ProfilerSession session)
            {
                if ((additionalStorages & ProfilerStorages.AllSessions) != 0)
                    return true;

                if (session == this.session)
                    return true;

                return false;
            }

            protected string GetProjectDestinationName(ProfilerProject project)
            {
                // For example, a project whose NameWithoutExtension is Demo yields Project: Demo,
                // formatted with the profiler's current culture.
                return String.Format(ProfilerCultureInfo.CurrentCulture, "Project: {0}", project.NameWithoutExtension);
            }

            protected string GetSessionDestinationName(ProfilerSession session)
            {
                return String.Format(ProfilerCultureInfo.CurrentCulture, "Session: {0}", session.DisplayName);
            }


            /// <summary>
            /// Rebuilds the list in a fixed order: single collection, current session, own project,
            /// other open sessions, other loaded projects, then Default layouts. DefaultStorage is
            /// the first present of single collection, current session, own project or Default
            /// layouts; other sessions and projects are never chosen. Example: a provider for an
            /// active session inside a project defaults to Current session.
            /// </summary>
            private void UpdateAvailableStorages()
            {
                var availableStorages = new List<StorableStorageItem<TStorage, TStorable>>();
                // currItems holds the previous items. GetStorageItem removes each one it reuses,
                // so whatever remains afterwards are the storages that dropped out.
                var currItems = new List<StorableStorageItem<TStorage, TStorable>>(this.AvailableStorages);

                StorableStorageItem<TStorage, TStorable> defaultItem = null;

                if (singleCollection != null)
                {
                    var item = this.GetStorageItem(currItems, "Real-time layouts", ProfilerStorageType.Single, singleCollection);
                    defaultItem = item;
                    availableStorages.Add(item);
                }

                if (session != null)
                {
                    var item = GetStorageItem(currItems,
                       "Current session", ProfilerStorageType.Session,
                       this.collectionRetriever.GetSessionCollection(session));

                    if (defaultItem == null)
                        defaultItem = item;
                    availableStorages.Add(item);
                }

                if (project != null)
                {
                    var destName = GetProjectDestinationName(project);

                    var item = this.GetStorageItem(currItems, destName,
                       ProfilerStorageType.Project,
                       this.collectionRetriever.GetProjectCollection(project));

                    if (defaultItem == null)
                        defaultItem = item;
                    availableStorages.Add(item);
                }

                // Other sessions, other projects and default layouts are considered only when some
                // flag is set and an application is available.
                if (this.additionalStorages != ProfilerStorages.None && application != null)
                {
                    var presenters = application.GetAllPresenters();
                    foreach (var presenter in presenters)
                    {
                        // Every presenter is cast to ProfilerMainPresenter, and its comparison's
                        // primary session is the candidate; presenters without one are skipped.
                        var session = ((ProfilerMainPresenter)presenter).Comparison.PrimarySession;

                        if (session != null && session != this.session && this.IsSessionIncluded(session))
                        {
                            var destName = GetSessionDestinationName(session);

                            var item = this.GetStorageItem(currItems, destName,
                                ProfilerStorageType.Session,
                                this.collectionRetriever.GetSessionCollection(session));
                            availableStorages.Add(item);
                        }
                    }

                    // Other loaded projects are offered only when the edition is not Standard.
                    if (ProfilerSettings.Edition != ProfilerEdition.Standard)
                    {
                        // Add non-selected running project
                        var projects = application.GetLoadedProjects();
                        foreach (var p in projects)
                        {
                            if (p != this.project && this.IsProjectIncluded(p))
                            {
                                var destName = GetProjectDestinationName(p);

                                var item = this.GetStorageItem(currItems, destName,
                                    ProfilerStorageType.Project,
                                    this.collectionRetriever.GetProjectCollection(p));
                                availableStorages.Add(item);
                            }
                        }
                    }

                    if ((additionalStorages & ProfilerStorages.Default) != 0)
                    {
                        var item = this.GetStorageItem(currItems, "Default layouts",
                            ProfilerStorageType.Default,
                            this.collectionRetriever.GetDefaultCollection(application));
                        if (defaultItem == null)
                            defaultItem = item;
                        availableStorages.Add(item);
                    }


                }

                // Unsubscribe from any event handlers for items that are removed
                foreach (var oldItem in currItems)
                {
                    // Only items that were not reused reach this loop; removing their handler
                    // stops dropped storages from triggering merges.
                    oldItem.Storage.Changed -= StorageItemsCollection_Changed;
                }

                this.AvailableStorages = new ReadOnlyCollection<StorableStorageItem<TStorage, TStorable>>(availableStorages);
                // The event fires on every rebuild, even when the content is unchanged. It also
                // fires before DefaultStorage is assigned, so handlers still read the previous
                // default.
                this.AvailableStoragesChanged?.Invoke(this, EventArgs.Empty);

                this.DefaultStorage = defaultItem;
            }

            /// <summary>
            /// Walks the storages in list order and keeps the first item for each Name, so an
            /// earlier storage hides a same-named item from a later one. Example: if Current
            /// session and Default layouts both hold a layout named Grid, only the session's Grid
            /// is kept.
            /// </summary>
            private void UpdateCombinedItems()
            {
                // oldItems uses default equality, while newItemsSet compares by Name through
                // StorableComparer.
                HashSet<TStorable> oldItems = new HashSet<TStorable>(this.CombinedItems);
                var comparer = new StorableComparer();
                HashSet<TStorable> newItemsSet = new HashSet<TStorable>(comparer);
                List<TStorable> newItems = new List<TStorable>();
                bool changed = false;

                foreach (var i in this.AvailableStorages)
                {
                    foreach (var item in i.Storage.Collection)
                    {
                        // Finding and removing the item means it was already merged; an item that
                        // is not found means the merged contents differ.
                        if (!oldItems.Remove(item))
                            changed = true;
                        if (newItemsSet.Add(item))
                        {
                            newItems.Add(item);
                        }
                    }
                }

                // Old items left unmatched no longer appear in any storage, which also counts as a
                // change.
                if (oldItems.Count > 0)
                    changed = true;

                // CombinedItems is replaced and its event raised only when a change was detected.
                if (changed)
                {
                    this.CombinedItems = new ReadOnlyCollection<TStorable>(newItems);
                    this.CombinedItemsChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            private StorableStorageItem<TStorage, TStorable> GetStorageItem(List<StorableStorageItem<TStorage, TStorable>> currItems, string name, ProfilerStorageType type, TStorage storage)
            {
                // Matches by storage reference, not by name, so a renamed session or project keeps
                // its existing item.
                var currItemIndex = currItems.FindIndex(i => i.Storage == storage);
                StorableStorageItem<TStorage, TStorable> item;
                if (currItemIndex >= 0)
                {
                    var currItem = currItems[currItemIndex];
                    // Removing the match marks it as kept, so the caller does not unsubscribe it
                    // afterwards.
                    currItems.RemoveAt(currItemIndex);
                    // Only the name is refreshed; the item's type and clone setting stay as they
                    // were when it was first created.
                    currItem.Name = name;
                    item = currItem;
                }
                else
                {
                    item = new StorableStorageItem<TStorage, TStorable>(name, type, storage, this.cloneStorages);
                    // Only new items subscribe, so a reused item is never subscribed twice.
                    item.Storage.Changed += this.StorageItemsCollection_Changed;
                }

                return item;
            }

            /// <summary>
            /// Detaches the Changed handler of every listed storage and, under the same condition
            /// as Init, the project load and unload handlers.
            /// </summary>
            public void Dispose()
            {
                foreach (var i in this.AvailableStorages)
                {
                    i.Storage.Changed -= this.StorageItemsCollection_Changed;
                }

                if (application != null && (additionalStorages & ProfilerStorages.SessionProjects) != 0)
                {
                    this.application.ProjectLoaded -= this.Application_ProjectLoadedUnloaded;
                    this.application.ProjectUnloaded -= this.Application_ProjectLoadedUnloaded;
                }


            }

            private void StorageItemsCollection_Changed(object sender, EventArgs e)
            {
                // Any change inside one storage can alter the merged list, but the set of storages
                // stays the same.
                this.UpdateCombinedItems();
            }

            /// <summary>
            /// Loading or unloading a project can change which projects and sessions qualify, so
            /// both lists are rebuilt. Storages come first because the merge reads
            /// AvailableStorages.
            /// </summary>
            private void Application_ProjectLoadedUnloaded(object sender, ProfilerProjectEventArgs e)
            {
                this.UpdateAvailableStorages();
                this.UpdateCombinedItems();
            }
        }

        /// <summary>
        /// Treats items as equal when their Name strings match, so distinct instances sharing a
        /// name count as one in the merged list.
        /// </summary>
        private class StorableComparer : IEqualityComparer<TStorable>
        {
            public bool Equals(TStorable x, TStorable y)
            {
                return x.Name == y.Name;
            }

            public int GetHashCode(TStorable obj)
            {
                // The hash must agree with Equals, so it is also taken from Name alone.
                return obj.Name.GetHashCode();
            }
        }
    }
}

/*
 * Shows and edits ignored memory-analysis issues held in default, project and session storages.
 * IgnoredIssuesPresenter makes a typed storage item for each kind of store, and lists each
 * storage's items with runtime issues included only when the view model's flag is set. Changing
 * that flag copies it into a field and rebuilds the list. Applying changes saves the default
 * ignored issues and notifies the application, and resetting clears the default store after a
 * confirmation. IgnoreRuleDestinationItem pairs a display name with a destination and compares by
 * destination alone.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using DevExpress.Xpf.Grid;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.UI;
    using GaltaVan.NetMemProfiler.ViewModels;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Presenters;
    using System.Collections.ObjectModel;
    using GaltaVan.Profiler.Memory.Analysis;
    
    /// <summary>
    /// Equality and hashing look only at the destination, so two items with different names or
    /// actual destinations but the same destination are equal, and a HashSet would keep just one of
    /// them.
    /// </summary>
    public class IgnoreRuleDestinationItem: IEquatable<IgnoreRuleDestinationItem>
    {
        private string m_name;
        private IgnoreRuleDestination m_destination;
        private object m_actualDestinaton;

        internal IgnoreRuleDestinationItem(string name, IgnoreRuleDestination destination, object actualDestination)
        {
            this.m_name = name;
            this.m_destination = destination;
            m_actualDestinaton = actualDestination;
        }

        internal string Name
        {
            get { return m_name; }
        }

        internal IgnoreRuleDestination Destination
        {
            get { return m_destination; }
        }

        internal object ActualDestination
        {
            get { return m_actualDestinaton; }
        }

        /// <summary>
        /// Returns a String that represents the current object.
        /// </summary>
        /// <returns>A String that represents the current object.</returns>
        public override string ToString()
        {
            // Returning the name lets controls that show an item through ToString display its
            // name.
            return m_name;
        }

        public bool Equals(IgnoreRuleDestinationItem other)
        {
            // A null argument gives false; the name and actual destination are ignored.
            return other != null && other.m_destination == m_destination;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IgnoreRuleDestinationItem);
        }

        public override int GetHashCode()
        {
            return m_destination.GetHashCode();
        }
    }

    internal class IgnoredIssuesPresenter : StorablePresenter<IgnoredIssue>
    {
        /// <summary>
        /// Copy of the view model flag that GetStorableItems reads, so the list follows the last
        /// value copied in.
        /// </summary>
        private bool m_includeRuntimeIssues;

        internal IgnoredIssuesPresenter(object activeIssuesSource) : base(IgnoredIssuesViewModel.Create(), activeIssuesSource)
        {
            // The field and the view model start out matching; a property change copies the
            // view model's value back before the refresh.
            m_includeRuntimeIssues = false;
            ViewModel.IncludeRuntimeIssues = m_includeRuntimeIssues;
        }

        public new IgnoredIssuesViewModel ViewModel
        {
            get
            {
                return (IgnoredIssuesViewModel)base.ViewModel;
            }
        }

        protected override string AllCombinedStoragesText => "(All ignored issues)";

        protected override string CombinedSessionStoragesText => "(Combined ignored session issues)";

        protected override StorableStorageItem<IgnoredIssue> CreateProjectStorageItem(ProfilerProject project)
        {
            return new IgnoredIssuesStorageItem(
                string.Format(ProfilerCultureInfo.CurrentCulture,
                    "Project: {0}", project.NameWithoutExtension),
                    ProfilerStorageType.Project, project.IgnoredIssues);
        }

        protected override StorableStorageItem<IgnoredIssue> CreateSessionStorageItem(ProfilerSession session)
        {
            return new IgnoredIssuesStorageItem(
                string.Format(ProfilerCultureInfo.CurrentCulture,
                    "Session: {0}", session.DisplayName),
                    ProfilerStorageType.Session, session.IgnoredIssues);
        }

        protected override StorableStorageItem<IgnoredIssue> CreateDefaultStorageItem(ProfilerApplication application)
        {
            return new IgnoredIssuesStorageItem("Default ignored issues",
                ProfilerStorageType.Default, ((ProfilerApplicationCore)ProfilerApplication.Current).DefaultIgnoredIssues);
        }

        protected override IEnumerable<StorableItem<IgnoredIssue>>
            GetStorableItems(StorableStorageItem<IgnoredIssue> storage)
        {
            // The cast holds for storages built by the three Create overrides, which all return
            // IgnoredIssuesStorageItem; any other storage type throws InvalidCastException.
            return ((IgnoredIssuesStorageItem)storage).GetIgnoreIssueItems(m_includeRuntimeIssues);
        }

        protected override IReadOnlyCollection<StorableItem<IgnoredIssue>>
            CreateStorableItemsCollection(IEnumerable<StorableItem<IgnoredIssue>> items)
        {
            // ToArray takes a snapshot of the items, and a ReadOnlyCollection of IgnoredIssueItem
            // can be returned as the wider read-only interface. An item that is not an
            // IgnoredIssueItem throws on the cast.
            return new ReadOnlyCollection<IgnoredIssueItem>(items.Select(i => ((IgnoredIssueItem)i)).ToArray());
        }

        protected override void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
        {
            // The field is updated before UpdateStorableItems, so GetStorableItems already sees
            // the new flag; swapping these steps would rebuild the list with the old value.
            base.OnViewModelPropertyChanged(e);
            if (e.PropertyName == nameof(IgnoredIssuesViewModel.IncludeRuntimeIssues))
            {
                m_includeRuntimeIssues = ViewModel.IncludeRuntimeIssues;
                UpdateStorableItems();
            }
        }

        protected override void OnChangesApplied()
        {
            ((ProfilerApplicationCore)ProfilerApplication.Current).SaveDefaultIgnoredIssues();
            ((ProfilerApplicationCore)ProfilerApplication.Current).NotifyIgnoredIssuesChanged();
        }

        protected override void ResetDefault()
        {
            ProfilerApplication profilerApplication = ProfilerApplication.Current;
            // With a null view model the ?. yields null, which is not Yes, so the storage stays
            // untouched, just as with a No answer.
            if (ViewModel?.MessageBoxService.ShowMessage(
                "Resetting default ignored issues will remove all user customizations.\r\n" +
                "Do you want to continue?",
                ".NET Memory Profiler",
                MessageButton.YesNo,
                MessageIcon.Warning) == MessageResult.Yes)
            {
                // The collection is cleared in place, and the following refresh rebuilds the shown
                // list from the now empty store.
                DefaultStorageItem.Storage.Collection.Clear();
                UpdateStorableItems();
            }
        }

        public override void Dispose()
        {
        }
    }

}

/*
 * Exposes the ignored issues of a session as typed items and keeps their change notification in
 * step with the shared storable items of the base view model. A storage item builds those items
 * from its ignored issue collection and can leave out runtime issues.
 */
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The support behind the ignored issues dialog.
    /// </summary>
    public class IgnoredIssuesViewModel : SessionStorablesViewModel<IgnoredIssue>
    {
        /// <summary>
        /// Creates a new ignored issues view model. 
        /// </summary>
        protected IgnoredIssuesViewModel()
        {
        }

        /// <summary>
        /// Factory method for creating the dialog view model. 
        /// </summary>
        public static readonly new Func<IgnoredIssuesViewModel> Create =
            DevExpress.Mvvm.POCO.ViewModelSource.Factory(() => new IgnoredIssuesViewModel());

        /// <summary>
        /// Gets the Ignored issues. 
        /// </summary>
        public IReadOnlyCollection<IgnoredIssueItem> IgnoredIssueItems
        {
            // Relies on StorableItems holding IgnoredIssueItem instances, which is what
            // GetIgnoreIssueItems creates.
            get { return (IReadOnlyCollection<IgnoredIssueItem>)this.StorableItems; }
        }

        public virtual bool IncludeRuntimeIssues { get; set; }

        /// <summary>
        /// Returns null here; when built through the POCO factory, the generated subclass supplies
        /// the registered message box service instead.
        /// </summary>
        protected internal virtual DevExpress.Mvvm.IMessageBoxService MessageBoxService { get { return null; } }

        protected override void OnStorableItemsChanged()
        {
            base.OnStorableItemsChanged();
            // Raised after the base notification so bindings to IgnoredIssueItems re-read the new
            // storable items.
            this.RaisePropertyChanged(nameof(this.IgnoredIssueItems));
        }
    }

    internal class IgnoredIssuesStorageItem : StorableStorageItem<IgnoredIssue>
    {
        internal IgnoredIssuesStorageItem(string name, ProfilerStorageType storageType, IgnoredIssuesCollection collection)
            : base(name, storageType, collection, true)
        {
        }

        internal IList<StorableItem<IgnoredIssue>> GetIgnoreIssueItems(bool includeRuntimeIssues)
        {
            var list = new List<StorableItem<IgnoredIssue>>();
            foreach (var item in this.Storage.Collection)
            {
                // When runtime issues are excluded, they are skipped outright rather than added
                // and hidden later.
                if (!includeRuntimeIssues && item.IsRuntimeIssue)
                    continue;

                list.Add(new IgnoredIssueItem(this, item));
            }

            return list;
        }
    }
}

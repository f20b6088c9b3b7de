using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The support behind the memory instances filter definition dialog.
    /// </summary> 
    public class ManageFiltersViewModel : SessionStorablesViewModel<TypeInstancesFilterDefinition>
    {
        /// <summary>
        /// Creates a new type filters view model. 
        /// </summary>
        protected ManageFiltersViewModel()
        {
        }

        /// <summary>
        /// Factory method for creating the dialog view model. 
        /// </summary>
        public static new Func<ManageFiltersViewModel> Create =
            DevExpress.Mvvm.POCO.ViewModelSource.Factory(() => new ManageFiltersViewModel());

        /// <summary>
        /// Gets the items of defined for the filters to manage. 
        /// </summary>
        public IReadOnlyCollection<FilterDefinitionItem> FilterItems
        {
            // The cast only holds while every stored item is a FilterDefinitionItem; any other
            // item type makes this getter throw InvalidCastException.
            get { return (IReadOnlyCollection<FilterDefinitionItem>)this.StorableItems; }
        }

        /// <summary>
        /// Gets or sets the currently selected add filter stoage. 
        /// </summary>
        public virtual StorableStorageItem<TypeInstancesFilterDefinition> SelectedAddFilterStorage { get; set; }

        /// <summary>
        /// Gets the available predefined filters.
        /// </summary>
        public virtual IReadOnlyCollection<PredefinedFilterItem> PredefinedFilters { get; protected internal set; }

        /// <summary>
        /// Gets or sets the currently selected predefined filters to add.
        /// </summary>
        public virtual List<object> SelectedPredefinedFilters { get; set; }

        /// <summary>
        /// Gets the text related to the add filters button/command.
        /// </summary>
        public virtual string AddFiltersText { get; protected internal set; }

        /// <summary>
        /// Gets whether the add filters button/command is enabled.
        /// </summary>
        public virtual bool AddFiltersEnabled { get; protected internal set; }

        /// <summary>
        /// Gets the command for adding the selected predefined filters.
        /// </summary>
        public ICommand AddFiltersCommand { get; protected internal set; }

        /// <summary>
        /// Gets the command for showing a filter help dialog.
        /// </summary>
        public ICommand ShowFilterHelpCommand { get; protected internal set; }

        /// <summary>
        /// Refreshes FilterItems alongside the base notification, because the view binds to
        /// FilterItems and would otherwise not see the new collection.
        /// </summary>
        protected override void OnStorableItemsChanged()
        {
            base.OnStorableItemsChanged();
            this.RaisePropertyChanged(nameof(this.FilterItems));
        }
    }

    /// <summary>
    /// Wraps a predefined filter for display in a selection list. Equality and hashing defer to the
    /// wrapped filter, so two items over equal filters count as the same selection.
    /// </summary>
    public sealed class PredefinedFilterItem : IEquatable<PredefinedFilterItem>
    {
        private TypeInstancesFilterDefinition m_filter;

        /// <summary>
        /// The filter is stored as given; a null filter makes Name, ToString, Equals and
        /// GetHashCode throw.
        /// </summary>
        internal PredefinedFilterItem(TypeInstancesFilterDefinition filter)
        {
            this.m_filter = filter;
        }

        internal TypeInstancesFilterDefinition Filter
        {
            get { return this.m_filter; }
        }

        public string Name
        {
            get { return this.m_filter.Name; }
        }

        /// <summary>
        /// Returns the filter name so list controls without a display member still show something
        /// readable.
        /// </summary>
        public override string ToString()
        {
            return this.m_filter.Name;
        }

        #region IEquatable<PredefinedFilterItem> Members

        /// <summary>
        /// Null compares unequal; otherwise the result depends only on the wrapped filters.
        /// </summary>
        public bool Equals(PredefinedFilterItem other)
        {
            return other != null && this.m_filter.Equals(other.m_filter);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PredefinedFilterItem);
        }

        public override int GetHashCode()
        {
            return this.m_filter.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// A stored filter paired with the storage it came from, exposing its name for binding.
    /// </summary>
    public sealed class FilterDefinitionItem : StorableItem<TypeInstancesFilterDefinition>
    {
        internal FilterDefinitionItem(StorableStorageItem<TypeInstancesFilterDefinition> storage, TypeInstancesFilterDefinition filter)
            : base(storage, filter)
        {
        }

        public string FilterName
        {
            get { return this.Value.Name; }
        }
    }
}

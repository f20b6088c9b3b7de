/*
 * Storable-list view for filter definitions that also offers predefined filters. A presenter fills
 * the predefined list, reads the user's picks when SelectedPredefinedFiltersChanged or
 * AddFiltersClick fires, and controls the add button's text and enabled state.
 * SelectedAddFilterStorage picks the storage item for added filters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    interface IManageFiltersView : ISessionStorablesView<TypeInstancesFilterDefinition>
    {
        StorableStorageItem<TypeInstancesFilterDefinition> SelectedAddFilterStorage { get; set; }
        void SetPredefinedFilters(ICollection<PredefinedFilterItem> filters);

        ICollection<PredefinedFilterItem> GetSelectedPredefinedFilters();

        string AddFiltersText { get; set; }
        bool AddFiltersEnabled { get; set; }

        event EventHandler AddFiltersClick;

        event EventHandler SelectedPredefinedFiltersChanged;
    }
}

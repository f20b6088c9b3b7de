/*
 * Presents compared type and resource analysis results in a types tab. It keeps the view's
 * type-issue filter and the results presenter's filter in step, and it narrows arrays of compared
 * type or resource entries by issue filter, disposable category and GC handle pseudo types. It
 * also pulls managed types, filter definitions or unmanaged resources out of mixed arrays of
 * entries. Control comes in through view events, command bindings and the base-class overrides,
 * which call OnSessionChanged, OnDetailsUpdated and OnResultUpdated in fixed combinations.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.Application
{
	/// <summary>
	/// Presenter for a types tab control.
	/// </summary>
	internal sealed partial class TypesPresenter : TypesPresenterBase, ITypesPresenter, IFilterablePresenter, IDisposable
	{
        static TypesPresenter()
        {
            // Built once per type by the static constructor, so every presenter instance shares
            // the same array of display names, starting with the unfiltered "All" choice.
            TypeIssueFilterNames = new string[]
            {
                "All",
                "With additional instances (delta > 0)",
                "With new or removed instances",
                "With allocated instances",
                "With live instances",
                "With live and/or allocated instances",
                "With disposed and/or undisposed instances",
                "With potential memory leak instances",
                "With unreachable instances"
            };
        }

        #region Public Properties

		internal GaltaVan.Profiler.Memory.ComparedInstanceSetInfo TypesInfo
		{
			// The cast assumes ResultsPresenter is a TypesResultsPresenter; any other results
			// presenter makes this getter throw InvalidCastException.
			get { return ((TypesResultsPresenter)this.ResultsPresenter).AnalysisResult; }
		}

		#endregion

        #region Private Methods

        private void View_TypeIssueFilterChanged(object sender, EventArgs e)
        {
			// Details are refreshed before the new state is pushed to the results presenter. When
			// the filter is disabled, only the flag is cleared and the results presenter keeps its
			// last filter value, which OnRestoreTypeIssueFilter can later put back into the view.
			OnDetailsUpdated();
            this.ResultsPresenter.IsTypeIssueFilterEnabled = View.IsTypeIssueFilterEnabled();
            if (View.IsTypeIssueFilterEnabled())
                this.ResultsPresenter.TypeIssueFilter = View.GetTypeIssueFilter();
        }

		private void View_TypeCategoryFilterChanged(object sender, EventArgs e)
		{
			OnDetailsUpdated();
        }

        private void ResultsPresenter_TypeIssueFilterEnabledChanged(object sender, EventArgs e)
        {
            // Mirrors a change made on the results side back into the view's enabled state, the
            // reverse direction of View_TypeIssueFilterChanged.
            View.SetTypeIssueFilterEnabled(this.ResultsPresenter.IsTypeIssueFilterEnabled);
        }

        private void OnClearTypeIssueFilter(object sender, EventArgs e)
        {
            // Only the view's selection is reset; the filter stored in the results presenter is
            // left unchanged.
            View.SetTypeIssueFilter(TypeIssueFilter.All);
        }

        private void OnRestoreTypeIssueFilter(object sender, EventArgs e)
        {
            // The view may be absent, so nothing is restored until one is attached.
            if (View != null)
            {
                View.SetTypeIssueFilter(this.ResultsPresenter.TypeIssueFilter);
                // Restoring a specific filter also turns filtering on; restoring All leaves the
                // enabled flag as it was.
                if (View.GetTypeIssueFilter() != TypeIssueFilter.All)
                    this.ResultsPresenter.IsTypeIssueFilterEnabled = true;
            }
        }

		/// <summary>
		/// Holds no state of its own; reads and writes go straight to the results presenter.
		/// </summary>
		public bool ShowHandles
		{
			get { return this.ResultsPresenter.ShowHandles; }
			set { this.ResultsPresenter.ShowHandles = value; }
		}

        private bool IsDisposableOnlyFiltered
        {
            get
            {
                // True only for the Disposable category; every other category filter leaves
                // disposability untested.
                return View.GetTypeCategoryFilter() == TypeCategoryFilter.Disposable;
            }
        }

        /// <summary>
        /// Each case returns true when its count test holds, otherwise it breaks to the final
        /// false, and a filter value with no case also yields false. For example,
        /// WithAdditionalInstances rejects a delta of -3 or 0 and accepts a delta of 2.
        /// </summary>
        private bool PassesTypeIssueFilter(ComparedSingleTypeInfo type, TypeIssueFilter filter)
        {
            switch (filter)
            {
                case TypeIssueFilter.All:
                    return true;
                case TypeIssueFilter.WithLiveInstances:
                    if (type.LiveInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithLiveOrAllocatedInstances:
                    if (type.LiveInstancesCount > 0 || type.AllocatedInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithAdditionalInstances:
                    if (type.DeltaLiveInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithAddedOrRemovedInstances:
                    // When deltas are not split into new and removed counts, or handles are shown,
                    // the separate new/removed counts decide. Otherwise any nonzero delta passes,
                    // so a delta of -2 with zero new and removed counts still matches.
                    if (!this.ShowDeltaAsNewAndRemovedField || this.ShowHandlesField)
                    {
                        if (type.NewLiveInstancesCount > 0 || type.RemovedLiveInstancesCount > 0)
                            return true;
                    }
                    else
                    {
                        if (type.DeltaLiveInstancesCount != 0)
                            return true;
                    }
                    break;
                case TypeIssueFilter.WithAllocatedInstances:
                    if (type.AllocatedInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithDisposedAndUndisposedInstances:
                    if (type.DisposedInstancesCount > 0 || type.UndisposedInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithPotentialMemoryLeakInstances:
                    if (type.MemoryLeakInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithUnreachableInstances:
                    if (type.UnreachableInstancesCount > 0)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns a new array that keeps the input order. An entry survives only if it passes the
        /// disposable category test, the issue filter, and the GC handle pseudo-type test. A
        /// disabled issue filter is treated as All, so an empty input or no matches gives an empty
        /// array.
        /// </summary>
        private ComparedSingleTypeInfo[] GetFilteredMatchingTypes(ComparedSingleTypeInfo[] types, bool showTypeWithIssues)
        {
            ArrayList ls = new ArrayList();
            TypeIssueFilter filter;
            if (View.IsTypeIssueFilterEnabled())
                filter = View.GetTypeIssueFilter();
            else
                filter = TypeIssueFilter.All;
            // Read once before the loop so the view is not queried for each entry.
            bool testIsDisposableOnly = this.IsDisposableOnlyFiltered;

            foreach (ComparedSingleTypeInfo entry in types)
            {
                if (!testIsDisposableOnly || entry.TypeInfo.IsDisposable)
                {
                    if (PassesTypeIssueFilter(entry, filter))
                    {
                        // GC handle pseudo types are kept only when the caller asks for types with
                        // issues.
                        if (showTypeWithIssues || !entry.TypeInfo.IsGCHandlePseudoType)
                            ls.Add(entry);
                    }
                }
            }
            ComparedSingleTypeInfo[] arr = new ComparedSingleTypeInfo[ls.Count];
            ls.CopyTo(arr, 0);
            return arr;
        }

        /// <summary>
        /// Handles only six filter values. The disposed, memory-leak and unreachable filters fall
        /// through to false, so with one of those selected every resource is rejected. The
        /// added-or-removed case has no delta fallback here.
        /// </summary>
        private bool PassesTypeIssueFilter(ComparedResourceInfo resource, TypeIssueFilter filter)
        {
            switch (filter)
            {
                case TypeIssueFilter.All:
                    return true;
                case TypeIssueFilter.WithLiveInstances:
                    if (resource.LiveInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithLiveOrAllocatedInstances:
                    if (resource.LiveInstancesCount > 0 || resource.AllocatedInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithAdditionalInstances:
                    if (resource.DeltaLiveInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithAddedOrRemovedInstances:
                    if (resource.NewLiveInstancesCount > 0 || resource.RemovedLiveInstancesCount > 0)
                        return true;
                    break;
                case TypeIssueFilter.WithAllocatedInstances:
                    if (resource.AllocatedInstancesCount > 0)
                        return true;
                    break;
            }
            return false;
        }

        private ComparedResourceInfo[] GetFilteredMatchingTypes(ComparedResourceInfo[] resources)
        {
            ArrayList ls = new ArrayList();
            TypeIssueFilter filter;
            if (View.IsTypeIssueFilterEnabled())
                filter = View.GetTypeIssueFilter();
            else
                filter = TypeIssueFilter.All;

            foreach (ComparedResourceInfo entry in resources)
            {
                // Resources are dropped whenever the Disposable category filter is active, and
                // that property is re-read from the view for each entry.
                if (!this.IsDisposableOnlyFiltered && PassesTypeIssueFilter(entry, filter))
                {
                    ls.Add(entry);
                }
            }
            ComparedResourceInfo[] arr = new ComparedResourceInfo[ls.Count];
            ls.CopyTo(arr, 0);
            return arr;
        }


        #endregion

        #region Protected Methods

        #region Commands

        /// <summary>
        /// The results presenter gets two bindings, and the details presenter binds the same
        /// ShowFilterDetails command to its own process and update handlers.
        /// </summary>
        private void InitializeCommands()
        {
            this.ResultsPresenter.CommandBindings.Add(new UICommandBinding(TypesCommands.ShowFilterDetails, new ProcessUICommandEventHandler(OnShowFilterDetails), new UpdateUICommandEventHandler(OnShowFilterDetailsUpdate)));
            this.ResultsPresenter.CommandBindings.Add(new UICommandBinding(TypesCommands.ShowTypeIssueFilter, new ProcessUICommandEventHandler(OnShowTypeIssueFilter), new UpdateUICommandEventHandler(OnShowTypeIssueFilterUpdate)));
            this.DetailsPresenter.CommandBindings.Add(new UICommandBinding(TypesCommands.ShowFilterDetails, new ProcessUICommandEventHandler(OnFilterDetails), new UpdateUICommandEventHandler(OnFilterDetailsUpdate)));
        }

        private void OnFilterDetailsUpdate(object sender, UpdateUICommandEventArgs commandManager)
        {
            commandManager.CommandUpdater.Text = "Show Filter Details";
            // Enabled only when the details presenter reports at least one matching type.
            commandManager.CommandUpdater.Enabled = this.DetailsPresenter.TotalMatchingTypes > 0;
            // Marks the update as processed so the command state set here is the one used.
            commandManager.Handled = true;
        }

		#endregion

		/// <summary>
		/// Gets all managed types as an array of ManagedTypes.
		/// </summary>
		/// <param name="tentries">An array containing all types entries</param>
		/// <param name="skipNonTypeEntries">If skipNonTypeEntries is true, the call always succeeds, even
		/// if not all of the entries are managed types entries</param>
		/// <returns>An array of all the managed types or null, if skipNonTypeEntries 
		/// is false and there exists unmanged type entries</returns>
		private static ManagedType[] GetManagedTypes(object[] tentries, bool skipNonTypeEntries)
		{
			// Two passes: the first counts matching entries so the result array can be sized
			// exactly, and the second fills it in input order. With skipping on, [type, filter,
			// type] yields two managed types.
			int counter = 0;
			foreach (object tentry in tentries)
			{
				if (tentry is ComparedSingleTypeInfo)
					counter++;
				else if (!skipNonTypeEntries)
				{
					Debug.Fail("Warning. An unknown type was found in openTypes");
                    // Without skipping, the first entry of another kind aborts the whole call,
                    // even if matching entries came before it.
                    return null;
				}
			}

			int i = 0;
			ManagedType[] ar = new ManagedType[counter];
			foreach (object tentry in tentries)
			{
                ComparedSingleTypeInfo ttype = tentry as ComparedSingleTypeInfo;
                if (ttype != null)
                    ar[i++] = ttype.TypeInfo;
			}
			return ar;
		}
        /// <summary>
        /// Same count-then-fill pattern as GetManagedTypes, but for ComparedFilterInfo entries.
        /// Each filter's Definition is reached through a cast to ComparedTypeInfo, and null is
        /// returned for a foreign entry when skipping is off.
        /// </summary>
        private static TypeInstancesFilterDefinition[] GetTypeFilterDefinitions(object[] tentries, bool skipNonTypeEntries)
        {
            int counter = 0;
            foreach (object tentry in tentries)
            {
                if (tentry is ComparedFilterInfo)
                    counter++;
                else if (!skipNonTypeEntries)
                {
                    Debug.Fail("Warning. An unknown type was found in openTypes");
                    return null;
                }
            }

            int i = 0;
            TypeInstancesFilterDefinition[] ar = new TypeInstancesFilterDefinition[counter];
            foreach (object tentry in tentries)
            {
                ComparedFilterInfo ttype = tentry as ComparedFilterInfo;
                if (ttype != null)
                    ar[i++] = ((ComparedTypeInfo)ttype).Filter.Definition; 
            }
            return ar;
        }
        /// <summary>
        /// Same count-then-fill pattern for ComparedResourceInfo entries, returning each entry's
        /// Resource, or null for a foreign entry when skipping is off.
        /// </summary>
        private static UnmanagedResource[] GetResourceTypes(object[] tentries, bool skipNonTypeEntries)
        {
            int counter = 0;
            foreach (object tentry in tentries)
            {
                if (tentry is ComparedResourceInfo)
                    counter++;
                else if (!skipNonTypeEntries)
                {
                    Debug.Fail("Warning. An unknown type was found in openTypes");
                    return null;
                }
            }

            int i = 0;
            UnmanagedResource[] ar = new UnmanagedResource[counter];
            foreach (object tentry in tentries)
            {
                ComparedResourceInfo ttype = tentry as ComparedResourceInfo;
                if (ttype != null)
                    ar[i++] = ttype.Resource;
            }
            return ar;
        }

        #endregion

        #region Protected override Methods

		#region Event related
		protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs aArgs)
		{
            OnSessionChanged();
            // Details are refreshed only when the view's issue filter differs from the one last
            // applied, which avoids a redundant refresh when other settings change.
            if (this.appliedTypeIssueFilter != View.GetTypeIssueFilter())
                OnDetailsUpdated();
		}

		protected internal override void SessionChanged()
		{
            OnSessionChanged();
		}
        /// <summary>
        /// Refreshes session state first, then details, then results, so the later steps see the
        /// updated session; UpdateUI below skips the session step.
        /// </summary>
        protected internal override void UpdateData()
        {
            OnSessionChanged();
            OnDetailsUpdated();
            OnResultUpdated();
        }
        protected internal override void UpdateUI()
        {
            OnDetailsUpdated();
            OnResultUpdated();
        }

        protected internal override void PreferencesChanged()
        {
            OnDetailsUpdated();
        }

        protected internal override void InitialUpdate()
        {
            OnSessionChanged();
        }
		#endregion


		#endregion

        /// <summary>
        /// Collects only the ComparedSingleTypeInfo entries from the analysis results, in their
        /// source order, and skips every other kind of instance set. No matching results give an
        /// empty array, not null.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetTypeInfos()
        {
            List<ComparedSingleTypeInfo> types = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in ((TypesResultsPresenter)this.ResultsPresenter).GetAnalysisResults())
            {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;
                if (typeInfo != null)
                    types.Add(typeInfo);
            }
            return types.ToArray();
        }
    }
}

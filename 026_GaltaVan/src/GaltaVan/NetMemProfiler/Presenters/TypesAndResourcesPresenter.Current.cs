using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using DevExpress.Mvvm;
using GaltaVan.Metadata.Native;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the "Types/Resources" page of the main window, the page that the main
    /// presenter starts on and falls back to when a session changes.
    /// </summary>
    internal sealed class TypesAndResourcesPresenter : DetailsPresenterBase, ITypesAndResourcesPresenter
    {
        internal TypesAndResourcesPresenter(ProfilerMainPresenter mainPresenter)
            : base(mainPresenter, new TypesAndResourcesViewModel(new TypesAndResourcesListViewModel(mainPresenter.FieldCaptions)))
        {
            // A double-clicked row opens its details page.
            this.ViewModel.ListViewModel.ActivateCommand = new DelegateCommand<MergedInstanceSetEntry>(
                entry => this.ShowDetails(entry.InstanceSetInfo), entry => entry != null);
            // The analysis issue cell's tooltip lists the issues that the analysis found for the row's type.
            this.ViewModel.ListViewModel.AnalysisIssueToolTipCommand = new AnalysisIssueToolTipPresenter(mainPresenter,
                row => (row as MergedInstanceSetEntry)?.InstanceSetInfo is ComparedSingleTypeInfo type
                    ? mainPresenter.AnalysisResult?.GetTypeIssues(type.TypeInfo) : null).DynamicToolTipCommand;
            // The main view's "Show details" (ShowDetailsCommandData) opens the focused row while
            // this page is shown.
            mainPresenter.ViewModel.CommandMappings.Add<NewCommandData>(ProfilerCommands.ShowDetails,
                cd => this.ShowDetails(this.ActiveItem),
                cd =>
                {
                    string text = GetShowDetailsText(this.ActiveItem);
                    if (cd != null)
                    {
                        cd.Text = text ?? "Show Type Details";
                    }
                    return text != null && this.IsActive;
                });
        }

        public new TypesAndResourcesViewModel ViewModel => (TypesAndResourcesViewModel)base.ViewModel;

        /// <summary>
        /// Gets or sets the filter of the listed types and resources; it is kept by the presenter
        /// settings, and any filter other than None is in use.
        /// </summary>
        internal ClassFilter TypesAndResourcesFilter
        {
            get { return PresenterSettings.ClassFilterSetting; }
            set
            {
                PresenterSettings.ClassFilterSetting = value;
                PresenterSettings.UseClassFilter = value != ClassFilter.None;
            }
        }

        /// <summary>
        /// Gets the type or resource of the list's focused row, as the list's view sets it.
        /// </summary>
        internal ComparedInstanceSetInfo ActiveItem
        {
            get { return this.ViewModel.ListViewModel.ActiveItem?.InstanceSetInfo; }
        }

        /// <summary>
        /// Gets the types and resources of the list's selected rows, in selection order, as the
        /// list's view sets them.
        /// </summary>
        internal ComparedInstanceSetInfo[] SelectedItems
        {
            get
            {
                List<ComparedInstanceSetInfo> infos = new List<ComparedInstanceSetInfo>();
                if (this.ViewModel.ListViewModel.SelectedItems != null)
                {
                    foreach (object item in this.ViewModel.ListViewModel.SelectedItems)
                    {
                        MergedInstanceSetEntry entry = item as MergedInstanceSetEntry;
                        if (entry != null)
                        {
                            infos.Add(entry.InstanceSetInfo);
                        }
                    }
                }
                return infos.ToArray();
            }
        }

        /// <summary>
        /// Keeps only the single-type sets from the selection, in selection order; resources and
        /// other sets are skipped.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetSelectedTypes()
        {
            List<ComparedSingleTypeInfo> typeInfos = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in this.SelectedItems)
            {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;
                if (typeInfo != null)
                {
                    typeInfos.Add(typeInfo);
                }
            }
            return typeInfos.ToArray();
        }

        /// <summary>
        /// The text of the "Show details" command for the focused row; null when the row opens no
        /// details page.
        /// </summary>
        internal static string GetShowDetailsText(ComparedInstanceSetInfo info)
        {
            if (info is ComparedSingleTypeInfo)
            {
                return "Show Type Details";
            }
            if (info is ComparedFilterInfo)
            {
                return "Show Filter Details";
            }
            return info is ComparedResourceInfo ? "Show Resource Details" : null;
        }

        /// <summary>
        /// Opens the details page of a type, filter or resource row; the selected rows of the
        /// same kind are the page's navigation list.
        /// </summary>
        private void ShowDetails(ComparedInstanceSetInfo info)
        {
            ComparedInstanceSetInfo[] selection = this.SelectedItems;
            if (info is ComparedSingleTypeInfo typeInfo)
            {
                this.MainPresenter.ShowTypeDetails(typeInfo.TypeInfo, Array.ConvertAll(this.GetSelectedTypes(), t => t.TypeInfo), true, true);
            }
            else if (info is ComparedFilterInfo filterInfo)
            {
                this.MainPresenter.ShowFilterDetails(filterInfo.ComparisonFilter,
                    selection.OfType<ComparedFilterInfo>().Select(f => f.ComparisonFilter).ToArray(), true, true);
            }
            else if (info is ComparedResourceInfo resourceInfo)
            {
                this.MainPresenter.ShowResourceDetails(resourceInfo.Resource,
                    new UnmanagedResourceCollection(selection.OfType<ComparedResourceInfo>().Select(r => r.Resource)), true, true);
            }
        }

        /// <summary>
        /// The items of the previous session's comparison are no longer shown.
        /// </summary>
        protected internal override void SessionChanged()
        {
            TypesAndResourcesListViewModel listViewModel = this.ViewModel.ListViewModel;
            listViewModel.ActiveItem = null;
            listViewModel.SelectedItems = null;
            listViewModel.Entries = new MergedInstanceSetEntry[0];
        }

        protected internal override void ComparedSnapshotsChanged()
        {
            this.RefreshEntries();
        }

        protected internal override void ComparisonVersionChanged()
        {
            this.RefreshEntries();
        }

        /// <summary>
        /// The rows are built again, so that their analysis issues come from the new result.
        /// </summary>
        protected internal override void AnalysisResultsChanged()
        {
            this.RefreshEntries();
        }

        /// <summary>
        /// The filter rows follow the active filters, which are compared after the snapshots.
        /// </summary>
        protected internal override void ActiveFiltersChanged()
        {
            this.RefreshEntries();
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            if (e.PropertyName == nameof(ProfilerPresenterSettings.UseClassFilter)
                || e.PropertyName == nameof(ProfilerPresenterSettings.ClassFilterSetting))
            {
                this.RefreshEntries();
            }
        }

        /// <summary>
        /// Lists a row for each compared type, each compared active filter and, with the resource
        /// tracker, each compared resource of the comparison that passes the class filter; the
        /// types with issues in the current analysis result are marked.
        /// </summary>
        internal void RefreshEntries()
        {
            ProfilerComparison comparison = this.Comparison;
            TimeSpan timeBetweenSnapshots = comparison.PrimarySnapshot.AccumulatedRuntime - comparison.ComparisonSnapshot.AccumulatedRuntime;
            MergedInstanceSetEntry.DataProvider dataProvider = new MergedInstanceSetEntry.DataProvider(
                this.PresenterSettings, this.NameProvider, this.Process, timeBetweenSnapshots.TotalSeconds, this.DualSessions);

            AnalysisResult analysisResult = this.MainPresenter.AnalysisResult;

            List<MergedInstanceSetEntry> entries = new List<MergedInstanceSetEntry>();
            foreach (ComparedTypeInfo typeInfo in comparison.GetComparedTypes())
            {
                if (this.IsIncluded(typeInfo))
                {
                    ComparedSingleTypeInfo singleTypeInfo = typeInfo as ComparedSingleTypeInfo;
                    FoundAnalysisIssue[] issues = singleTypeInfo != null ? analysisResult?.GetTypeIssues(singleTypeInfo.TypeInfo) : null;
                    if (issues != null && issues.Length > 0)
                    {
                        dataProvider.m_cachedTypeIssues[singleTypeInfo.TypeInfo] = new CachedAnalysisIssues(issues);
                    }
                    entries.Add(new MergedInstanceSetEntry(typeInfo, dataProvider));
                }
            }
            foreach (ComparedFilterInfo filterInfo in this.MainPresenter.GetAvailableComparedFilters())
            {
                if (this.IsIncluded(filterInfo))
                {
                    entries.Add(new MergedInstanceSetEntry(filterInfo, dataProvider));
                }
            }
            if (this.ResourceTrackerEnabled)
            {
                foreach (ComparedResourceInfo resourceInfo in comparison.GetComparedResources())
                {
                    if (this.IsIncluded(resourceInfo))
                    {
                        entries.Add(new MergedInstanceSetEntry(resourceInfo, dataProvider));
                    }
                }
            }
            this.ViewModel.ListViewModel.Entries = entries;
        }

        /// <summary>
        /// With the NewInstances class filter in use, only sets with new live instances are listed.
        /// </summary>
        private bool IsIncluded(ComparedInstanceSetInfo info)
        {
            return !this.PresenterSettings.UseClassFilter
                || this.PresenterSettings.ClassFilterSetting != ClassFilter.NewInstances
                || info.NewLiveInstancesCount > 0;
        }
    }
}

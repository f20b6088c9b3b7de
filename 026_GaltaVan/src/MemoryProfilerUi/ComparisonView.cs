/*
 * Backs a comparison view of memory data. It filters compared rows by instance category, collects
 * managed types, filter definitions or unmanaged resources out of row lists, and sets the text and
 * enabled state of the details, duplicates and filter-details commands. Most of its state is read
 * through m_ViewModel: the clicked info, the focused selection and the visible info list.
 * InitCommandBindings attaches the command handlers. The refresh overrides each call some
 * combination of UpdateSummary, UpdateDisplay and UpdateIssues.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraCharts;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace MemoryProfilerUi
{
    internal sealed partial class ComparisonView : PresenterBase, IComparisonSource, IPresenterComponent, IDisposable
    {
        /// <summary>
        /// Runs once for the type, before its first use, so FilterNames is filled before any
        /// instance reads it; the labels keep this fixed order.
        /// </summary>
        static ComparisonView()
        {
            FilterNames = new string[]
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

        /// <summary>
        /// Any display-setting change only redraws the display; it does not touch the summary or
        /// issues.
        /// </summary>
        private void OnDisplaySettingChanged(object sender, EventArgs e)
        {
            this.UpdateDisplay();
        }

        /// <summary>
        /// Holds no state of its own; reads and writes go straight to the view model.
        /// </summary>
        public bool AutoRefreshEnabled
        {
            get { return this.m_ViewModel.AutoRefresh; }
            set { this.m_ViewModel.AutoRefresh = value; }
        }

        /// <summary>
        /// Each case returns true or breaks to the final false. For example, LiveInstancesCount 0
        /// and AllocatedInstancesCount 3 gives false for WithLive but true for LiveAndAllocated and
        /// WithAllocated. A category with no case here also ends at the final false.
        /// </summary>
        private bool IsResourceIncluded(ComparedResourceInfo info, InstanceCategory filterType)
        {
            switch (filterType)
            {
                case InstanceCategory.All:
                    return true;
                case InstanceCategory.WithLive:
                    if ((info.LiveInstancesCount > 0))
                        return true;
                    break;
                case InstanceCategory.LiveAndAllocated:
                    if ((info.LiveInstancesCount > 0) || (info.AllocatedInstancesCount > 0))
                        return true;

                    break;
                case InstanceCategory.DeltaLive:
                    return (info.DeltaLiveInstancesCount > 0);
                case InstanceCategory.NewAndRemoved:
                    if ((info.NewLiveInstancesCount > 0) ||
                        (info.RemovedLiveInstancesCount > 0))
                        return true;

                    break;
                case InstanceCategory.WithAllocated:
                    if ((info.AllocatedInstancesCount > 0))
                        return true;

                    break;
                case InstanceCategory.DisposedAndUndisposed:
                case InstanceCategory.PotentialLeaks:
                    // Resources are always left out for these two categories, whatever their
                    // counts.
                    return false;
            }
            return false;
        }

        /// <summary>
        /// ToggleTypeDetails is bound twice: on the view model it runs ShowDetails, and on the
        /// filter presenter it runs ShowFilterDetails. Which handler runs depends on which binding
        /// collection handles the command.
        /// </summary>
        private void InitCommandBindings()
        {
            this.m_ViewModel.CommandBindings.Add(new UICommandBinding(CommandIds.ToggleTypeDetails,
                    new ProcessUICommandEventHandler(this.ShowDetails), new UpdateUICommandEventHandler(this.UpdateShowDetailsCommand)));

            this.m_ViewModel.CommandBindings.Add(new UICommandBinding(CommandIds.ShowDuplicateInstances,
                new ProcessUICommandEventHandler(this.ShowDuplicates), new UpdateUICommandEventHandler(this.UpdateShowDuplicatesCommand)));

            this.m_FilterPresenter.CommandBindings.Add(new UICommandBinding(CommandIds.ToggleTypeDetails,
                    new ProcessUICommandEventHandler(this.ShowFilterDetails), new UpdateUICommandEventHandler(this.UpdateShowFilterDetailsCommand)));
        }

        /// <summary>
        /// Only ever sets Enabled to true, and only when at least one visible single-type row has
        /// potential duplicates in MemoryCache; otherwise Enabled stays as it was received. Rows of
        /// other kinds are ignored.
        /// </summary>
        private void UpdateShowDuplicatesCommand(object info, UpdateUICommandEventArgs e)
        {
            foreach (ComparedInstanceSetInfo currentInfo in this.m_ViewModel.GetVisibleInfoList())
            {
                ComparedSingleTypeInfo ctInfo = currentInfo as ComparedSingleTypeInfo;
                if (ctInfo != null && this.MemoryCache.HasPotentialDuplicates(ctInfo.TypeInfo))
                {
                    e.CommandUpdater.Enabled = true;
                }

            }

            e.Handled = true;
        }


        /// <summary>
        /// A focused selection whose node is a ComparedTypeInfo wins over everything else.
        /// Otherwise the label follows the kind of the clicked info.
        /// </summary>
        private void UpdateShowDetailsCommand(object info, UpdateUICommandEventArgs e)
        {
            e.Handled = true;
            bool typesVisible = false;
            bool resourcesVisible = false;
            ComparedInstanceSetInfo currentInfo = this.m_ViewModel.ClickedInfo;
            if (currentInfo is ComparedTypeInfo)
            {
                typesVisible = true;
            }
            else if (currentInfo is ComparedResourceInfo)
            {
                resourcesVisible = true;
            }

            ComparisonSelection currentSelection = ((ComparisonViewModel)this.m_ViewModel).FocusedSelection;

            // The cast assumes m_ViewModel is a ComparisonViewModel; any other view model would
            // throw here.
            if (currentSelection != null && currentSelection.Node is ComparedTypeInfo)
            {
                e.CommandUpdater.Text = "Show details";
                e.CommandUpdater.Enabled = true;
            }
            else if (IsResourceTrackerView)
            {
                // The clicked info is a single object, so both flags cannot be true at once; equal
                // flags mean it is neither kind or is null, and the command is then disabled.
                if (typesVisible != resourcesVisible)
                {
                    if (typesVisible)
                    {
                        e.CommandUpdater.Text = "Show Type Details";
                        e.CommandUpdater.Enabled = true;
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show Resource Details";
                        e.CommandUpdater.Enabled = currentInfo != null;
                    }
                }
                else
                {
                    e.CommandUpdater.Text = "Show Type/Resource Details";
                    e.CommandUpdater.Enabled = false;
                }
            }
            else
            {
                // Outside the resource tracker view, only a clicked ComparedTypeInfo enables the
                // command.
                e.CommandUpdater.Text = "Show Type Details";
                e.CommandUpdater.Enabled = typesVisible;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Enabled once the filter presenter holds at least one filter.
        /// </summary>
        private void UpdateShowFilterDetailsCommand(object info, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Text = "Show Filter Details";
            e.CommandUpdater.Enabled = this.m_FilterPresenter.FilterCount > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Works in two passes: the first counts matching rows so the array can be sized exactly,
        /// and the second fills it in order. With allowEmpty false, any row that is not a
        /// ComparedSingleTypeInfo makes the result null. With it true, such rows are skipped.
        /// Example: [type, filter, type] gives a two-element array with allowEmpty true and null
        /// with it false. An empty list gives a zero-length array in both cases.
        /// </summary>
        private static ManagedType[] GetManagedTypes(object[] infoList, bool allowEmpty)
        {
            int count = 0;
            foreach (object info in infoList)
            {
                if (info is ComparedSingleTypeInfo)
                {
                    count++;
                }
                else if (!allowEmpty)
                {
                    return null;
                }
            }

            int i = 0;
            ManagedType[] typeInfoList = new ManagedType[count];
            foreach (object info in infoList)
            {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;
                if (typeInfo != null)
                {
                    typeInfoList[i++] = typeInfo.TypeInfo;
                }
            }
            return typeInfoList;
        }

        /// <summary>
        /// Follows the same count-then-fill and allowEmpty rule as GetManagedTypes, but matches
        /// ComparedFilterInfo rows.
        /// </summary>
        private static TypeInstancesFilterDefinition[] GetFilterDefinitions(object[] infoList, bool allowEmpty)
        {
            int count = 0;
            foreach (object info in infoList)
            {
                if (info is ComparedFilterInfo)
                {
                    count++;
                }
                else if (!allowEmpty)
                {
                    return null;
                }
            }

            int i = 0;
            TypeInstancesFilterDefinition[] typeInfoList = new TypeInstancesFilterDefinition[count];
            foreach (object info in infoList)
            {
                ComparedFilterInfo filterInfo = info as ComparedFilterInfo;
                if (filterInfo != null)
                {
                    // Stores each filter's definition, not the ComparedFilterInfo row itself.
                    typeInfoList[i++] = filterInfo.Filter.Definition;
                }
            }
            return typeInfoList;
        }

        /// <summary>
        /// Follows the same count-then-fill and allowEmpty rule as GetManagedTypes, but matches
        /// ComparedResourceInfo rows and collects their Resource.
        /// </summary>
        private static UnmanagedResource[] GetUnmanagedResources(object[] infoList, bool allowEmpty)
        {
            int count = 0;
            foreach (object info in infoList)
            {
                if (info is ComparedResourceInfo)
                {
                    count++;
                }
                else if (!allowEmpty)
                {
                    return null;
                }
            }

            int i = 0;
            UnmanagedResource[] typeInfoList = new UnmanagedResource[count];
            foreach (object info in infoList)
            {
                ComparedResourceInfo resourceInfo = info as ComparedResourceInfo;
                if (resourceInfo != null)
                {
                    typeInfoList[i++] = resourceInfo.Resource;
                }
            }
            return typeInfoList;
        }

        /// <summary>
        /// A session change refreshes only the summary; results and issues are left alone.
        /// </summary>
        protected internal override void SessionChanged()
        {
            this.UpdateSummary();
        }

        /// <summary>
        /// Refreshes the summary, then the display, then the issues.
        /// </summary>
        protected internal override void RefreshAll()
        {
            this.UpdateSummary();
            this.UpdateDisplay();
            this.UpdateIssues();
        }

        /// <summary>
        /// Same as RefreshAll, but without the summary.
        /// </summary>
        protected internal override void RefreshResults()
        {
            this.UpdateDisplay();
            this.UpdateIssues();
        }

        /// <summary>
        /// Preference changes affect only the display.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            this.UpdateDisplay();
        }

        protected internal override void RefreshSummary()
        {
            this.UpdateSummary();
        }

        /// <summary>
        /// Returns the clicked info rather than the focused selection, and it can be null, as the
        /// null test in UpdateShowDetailsCommand allows.
        /// </summary>
        internal ComparedInstanceSetInfo CurrentInstanceSet
        {
            get
            {
                return this.m_ViewModel.ClickedInfo;
            }
        }

        /// <summary>
        /// Unlike GetManagedTypes, returns the compared rows themselves and skips other kinds
        /// instead of returning null. The order of the visible list is kept.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetComparedTypes()
        {
            List<ComparedSingleTypeInfo> typeInfoList = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in this.m_ViewModel.GetVisibleInfoList())
            {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;
                if (typeInfo != null)
                {
                    typeInfoList.Add(typeInfo);
                }
            }

            return typeInfoList.ToArray();
        }
    }
}

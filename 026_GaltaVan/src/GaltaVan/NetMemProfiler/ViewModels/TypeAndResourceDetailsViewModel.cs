/*
 * Holds the view state of a details page that switches between type, filter and resource sub
 * views. It covers the page header, a navigator, the chosen sub view, a list of instance sets with
 * the selected item and its cached index, and show derived and save filter button flags, next to
 * child type and resource detail view models assigned from inside the assembly. Each setter stores
 * the value and raises PropertyChanged only when the value differs. The selected index is never
 * set directly: UpdateIndex recomputes it whenever either the selected item or the list is
 * replaced. DetailsViewModel, the base for detail sub views, adds only an Active flag.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.Profiler.Memory.Presenters;
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class TypeAndResourceDetailsViewModel : NavigatableDetailsViewModel
    {
        public TypeAndResourceDetailsViewModel()
        {
            this.Header = "Type/Filter/Resource details";
            // Starting on Types makes AllowIncrementalSelect true from the outset.
            this.selectedSubView = DetailsSubView.Types;

            this.Navigator = new NavigatorViewModel();
        }

        public NavigatorViewModel Navigator { get; private set; }

        private IList<DetailsSubView> subViewItems;

        public IList<DetailsSubView> SubViewItems
        {
            get
            {
                return this.subViewItems;
            }

            set
            {
                if (this.subViewItems != value)
                {
                    this.subViewItems = value;
                    this.RaisePropertyChanged("SubViewItems");
                }
            }
        }

        private DetailsSubView selectedSubView;
        public DetailsSubView SelectedSubView
        {
            get
            {
                return this.selectedSubView;
            }
            set
            {
                if (this.selectedSubView != value)
                {
                    this.selectedSubView = value;
                    this.RaisePropertyChanged("SelectedSubView");
                    // AllowIncrementalSelect has no backing field and is computed from
                    // SelectedSubView, so its change has to be announced here along with the sub
                    // view itself.
                    this.RaisePropertyChanged("AllowIncrementalSelect");
                }
            }
        }

        /// <summary>
        /// -1 stands for no selection; UpdateIndex is the only writer.
        /// </summary>
        private int selectedInstanceSetIndex = -1;
        public int SelectedInstanceSetIndex
        {
            get
            {
                return this.selectedInstanceSetIndex;
            }
        }

        private string? noSelectionText;
        public string? NoSelectionText
        {
            get
            {
                return this.noSelectionText;
            }
            set
            {
                if (this.noSelectionText != value)
                {
                    this.noSelectionText = value;
                    this.RaisePropertyChanged("NoSelectionText");
                }
            }
        }

        public bool AllowIncrementalSelect
        {
            get
            {
                // True for every sub view except Filters.
                return this.SelectedSubView != DetailsSubView.Filters;
            }
        }

        private InstanceSetItem? selectedInstanceSetItem;
        public InstanceSetItem? SelectedInstanceSetItem
        {
            get
            {
                return this.selectedInstanceSetItem;
            }

            set
            {
                if (this.selectedInstanceSetItem != value)
                {
                    this.selectedInstanceSetItem = value;
                    // The index is updated before the notification, so handlers of
                    // SelectedInstanceSetItem that read SelectedInstanceSetIndex already see the
                    // new position.
                    this.UpdateIndex();
                    this.RaisePropertyChanged("SelectedInstanceSetItem");
                }
            }
        }

        /// <summary>
        /// Finds the position of the selected item in the current list. With list [a, b, c] and b
        /// selected the index is 1; a selected item that is not in the list gives -1 from IndexOf;
        /// a null or empty list, or a null selection, also gives -1.
        /// </summary>
        private void UpdateIndex()
        {
            if (this.instanceSetList != null && this.instanceSetList.Count > 0 && this.selectedInstanceSetItem!=null)
            {
                this.selectedInstanceSetIndex = this.instanceSetList.IndexOf(this.selectedInstanceSetItem);
            }
            else
            {
                this.selectedInstanceSetIndex = -1;
            }
        }

        private IList<InstanceSetItem>? instanceSetList;

        public IList<InstanceSetItem>? InstanceSetItems
        {
            get
            {
                return this.instanceSetList;
            }
            set
            {
                if (this.instanceSetList != value)
                {
                    this.instanceSetList = value;
                    // Replacing the list keeps the selected object but recomputes its position in
                    // the new list, so an item missing from the new list yields -1.
                    this.UpdateIndex();
                    this.RaisePropertyChanged("InstanceSetItems");
                }
            }
        }

        public int InstanceSetItemsCount
        {
            get
            {
                // A null list counts as zero items.
                return this.instanceSetList == null ? 0 : this.instanceSetList.Count;
            }
        }

        /// <summary>
        /// Assigned from inside the assembly only; null until then.
        /// </summary>
        public TypeDetailsViewModel? TypeDetails { get; internal set; }

        public ResourceDetailsViewModel? ResourceDetails { get; internal set; }

        private bool showDerivedVisible;
        private bool showDerivedEnabled;
        private bool saveFilterVisible;
        private bool saveFilterEnabled;

        public bool ShowDerivedVisible
        {
            get
            {
                return this.showDerivedVisible;
            }
            set
            {
                if (this.showDerivedVisible != value)
                {
                    this.showDerivedVisible = value;
                    this.RaisePropertyChanged("ShowDerivedVisible");
                }
            }
        }

        public bool ShowDerivedEnabled
        {
            get
            {
                return this.showDerivedEnabled;
            }
            set
            {
                if (this.showDerivedEnabled != value)
                {
                    this.showDerivedEnabled = value;
                    this.RaisePropertyChanged("ShowDerivedEnabled");
                }
            }
        }

        public bool SaveFilterVisible
        {
            get
            {
                return this.saveFilterVisible;
            }
            set
            {
                if (this.saveFilterVisible != value)
                {
                    this.saveFilterVisible = value;
                    this.RaisePropertyChanged("SaveFilterVisible");
                }
            }
        }

        public bool SaveFilterEnabled
        {
            get
            {
                return this.saveFilterEnabled;
            }
            set
            {
                if (this.saveFilterEnabled != value)
                {
                    this.saveFilterEnabled = value;
                    this.RaisePropertyChanged("SaveFilterEnabled");
                }
            }
        }

        /// <summary>
        /// Assigning the first item before null makes the setter see a change even when the
        /// selection was already null, so PropertyChanged for SelectedInstanceSetItem is raised and
        /// ends with a null selection and index -1. With an empty or null list only the null
        /// assignment runs, which does nothing if nothing was selected.
        /// </summary>
        internal void ClearSelectedInstanceSetItem()
        {
            if( this.InstanceSetItems != null && this.InstanceSetItems.Count > 0)
            {
                this.SelectedInstanceSetItem = this.InstanceSetItems[0];
            }
            this.SelectedInstanceSetItem = null;
        }
    }
    /// <summary>
    /// Base for detail sub views; its only state is whether the sub view is the one shown.
    /// </summary>
    public class DetailsViewModel : ProfilerViewModelBase
    {
        private bool active;

        public DetailsViewModel()
        {
                
        }

        /// <summary>
        /// Gets or sets whether this is the shown sub view of its page.
        /// </summary>
        public bool Active
        {
            get
            {
                return this.active;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises nothing.
                if (this.active != value)
                {
                    this.active = value;
                    this.RaisePropertyChanged("Active");
                }
            }
        }
    }
}

using System.Collections.Generic;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the "Types/Resources" page of the main window, the page that the main
    /// presenter starts on and falls back to when a session changes.
    /// </summary>
    internal sealed class TypesAndResourcesPresenter : DetailsPresenterBase, ITypesAndResourcesPresenter
    {
        private ComparedInstanceSetInfo[] selectedItems = new ComparedInstanceSetInfo[0];

        internal TypesAndResourcesPresenter(ProfilerMainPresenter mainPresenter)
            : base(mainPresenter, new TypesAndResourcesViewModel())
        {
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
        /// Gets or sets the type or resource of the list's focused row, as the list's view sets it.
        /// </summary>
        internal ComparedInstanceSetInfo ActiveItem { get; set; }

        /// <summary>
        /// Gets or sets the types and resources of the list's selected rows, in selection order.
        /// </summary>
        internal ComparedInstanceSetInfo[] SelectedItems
        {
            get { return this.selectedItems; }
            set { this.selectedItems = value ?? new ComparedInstanceSetInfo[0]; }
        }

        /// <summary>
        /// Keeps only the single-type sets from the selection, in selection order; resources and
        /// other sets are skipped.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetSelectedTypes()
        {
            List<ComparedSingleTypeInfo> typeInfos = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in this.selectedItems)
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
        /// The items of the previous session's comparison are no longer shown.
        /// </summary>
        protected internal override void SessionChanged()
        {
            this.ActiveItem = null;
            this.selectedItems = new ComparedInstanceSetInfo[0];
        }
    }
}

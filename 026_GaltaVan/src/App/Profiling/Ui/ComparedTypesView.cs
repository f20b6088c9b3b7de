/*
 * Builds a header bar above two overlapping detail subviews: a category combo ("Type:", "Filter:",
 * "Resource:"), a lookup combo of items, a record navigator and a right-aligned "Show derived" or
 * "Save filter" button. CurrentView comes from the category combo's index, and within the type
 * view, filterMode chooses between types and filters. RefreshDetailList takes snapshots of the
 * lists in D and q, builds the lookup items from them plus extra entries, and syncs the selection,
 * navigation indices and header layout. Picking an item or pressing a navigator button navigates
 * through f. The updateCount counter marks changes the view makes itself, so the change handlers
 * do not echo them back as navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan;
using GaltaVan.Profiler.Memory;
using System.Windows.Forms;
using GaltaVan.Collections;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System.Drawing;
using GaltaVan.Metadata.Managed;
using System.ComponentModel;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System.Globalization;

namespace App.Profiling.Ui
{
    /// <summary>
    /// Displays a view of compared type instances, filters or resources.
    /// </summary>
    public class ComparedTypesView : ProfilerViewBase
    {
        private Panel headerPanel;
        private const int MaxNameLength = 30;
        internal TypeDetailsControl typeDetailsView;
        internal ResourceDetailsControl allocationView;
        /// <summary>
        /// Snapshot of D.v taken by RefreshDetailList. It starts empty so Count and IndexOf work
        /// before any data arrives. Lookup items at indices below its Count come from this list,
        /// and later items are extras.
        /// </summary>
        private ReadOnlyCollection<ManagedType> typeList = ArrayUtilities<ManagedType>.EmptyCollection;
        /// <summary>
        /// Snapshot of D.J, used like typeList but in filter mode.
        /// </summary>
        private ReadOnlyCollection<TypeInstancesFilterDefinition> filterList = ArrayUtilities<TypeInstancesFilterDefinition>.EmptyCollection;
        private Label typeLabel;
        private ComboBoxEdit categoryCombo;
        /// <summary>
        /// Snapshot of q.M. OnSelectedResourceChanged compares it by reference with q.M to notice
        /// when the resource list has been replaced.
        /// </summary>
        private AppServices.ResourceCollection resourceList = AppServices.ResourceCollection.i;
        private IContainer components;
        /// <summary>
        /// Nesting counter that is non-zero while this view is changing its own controls. During
        /// that time OnDetailValueChanged does not navigate, OnCategoryChanged does not refresh,
        /// and the FilterMode setter leaves D.u alone.
        /// </summary>
        private int updateCount;
        /// <summary>
        /// Category indices match the order of the items in categoryCombo; CurrentView and
        /// OnCategoryChanged rely on 0, 1 and 2.
        /// </summary>
        private const int TypeCategory = 0;
        private const int FilterCategory = 1;
        /// <summary>
        /// Position of the current type or filter in typeList or filterList, or -1 when nothing is
        /// selected or it is not in the snapshot. NavigatorAdapter reads it as the current
        /// position.
        /// </summary>
        private int typeIndex = -1;
        /// <summary>
        /// Position of q.E's resource in resourceList, or -1; used by NavigatorAdapter in the
        /// resource view.
        /// </summary>
        private int resourceIndex = -1;
        private LookUpEdit detailCombo;
        private SimpleButton showDerivedButton;
        private SimpleButton saveFilterButton;
        private InstanceNavigator navigator;
        /// <summary>
        /// Gap between header controls, measured once in the constructor and reused by
        /// UpdateHeader.
        /// </summary>
        private int controlSpacing;
        private const int ResourceCategory = 2;
        /// <summary>
        /// Created in BindViewModel and null until then, which is why OnCategoryChanged checks for
        /// null before calling uR.
        /// </summary>
        private ViewBinding typeBinding;
        private ViewBinding resourceBinding;

        /// <summary>
        /// Items last handed to detailCombo in filter mode, or null otherwise.
        /// OnSelectedTypeChanged uses it to tell whether the current filter is already listed.
        /// </summary>
        private IList<FilterItem> filterItems;
        /// <summary>
        /// FilterMode.E is used for category index 0 (types) and FilterMode.P for index 1
        /// (filters).
        /// </summary>
        private FilterMode filterMode;

        /// <summary>
        /// Initializes a new instance of the ComparedTypesView class.
        /// </summary>
        public ComparedTypesView()
        {
            // Controls must exist before the measurements and settings below.
            this.InitializeComponent();

            // With the designer layout, categoryCombo spans 0 to 84 and detailCombo starts at 86,
            // so the spacing is 2.
            this.controlSpacing = this.detailCombo.Left - this.categoryCombo.Right;

            // AutoFilter lets typed text narrow the lookup list. OnDetailKeyPress and
            // UpdateSortOrder work with the AutoSearchText this produces.
            this.detailCombo.Properties.SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoFilter;

            // Selecting "Type:" goes through OnCategoryChanged. RefreshDetailList returns early
            // there while o is still null.
            this.categoryCombo.SelectedIndex = 0;

            // The navigator asks the adapter for item count and position, and sends its button
            // presses to it.
            navigator.NavigatableControl = new ComparedTypesView.NavigatorAdapter(this);
        }

        #region Event Overrides ...
        /// <inheritdoc />
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #endregion

        internal void ShowToolTip(RuntimeToolbar toolbar, ProfilerSnapshot snapshot,
            DevExpress.Utils.ToolTipController c)
        {
            // Passes the arguments straight through to the type details grid.
            this.typeDetailsView.ConfigureGrid(toolbar, snapshot, c);
        }

        
        /// <inheritdoc />
        public override void BindViewModel(AppServices.ProfilerState c)
        {
            base.BindViewModel(c);

            // Each subview gets a binding tagged with its ViewKind, so activating that binding
            // switches this view's category (see ViewBinding).
            typeBinding = new ViewBinding(this, ViewKind.O, c);
            typeDetailsView.Fr(typeBinding);

            this.resourceBinding = new ViewBinding(this, ViewKind.A, c);
            allocationView.Fr(resourceBinding);
        }

        /// <inheritdoc />
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The first layout runs once a handle exists; OnResize needs a handle for BeginInvoke.
            this.LayoutSubviews();
        }

        /// <inheritdoc />
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // BeginInvoke defers the layout until after the current resize message has been
            // handled. BeginInvoke needs a window handle, hence the check.
            if (this.IsHandleCreated)
                this.BeginInvoke((MethodInvoker)this.LayoutSubviews);
        }

        /// <summary>
        /// Fills the client area below the header with the current subview; the hidden one keeps
        /// its old bounds. Example: client 900x504 with header bottom 24 gives bounds (0, 24, 900,
        /// 480).
        /// </summary>
        private void LayoutSubviews()
        {
            Rectangle cr = this.ClientRectangle;
            cr.Y = this.headerPanel.Bottom;
            cr.Height -= this.headerPanel.Bottom;

            switch (this.CurrentView)
            {
                case ViewKind.O:
                    this.typeDetailsView.Bounds = cr;
                    break;
                case ViewKind.A:
                    this.allocationView.Bounds = cr;
                    break;
            }
        }

        /// <summary>
        /// Sets the caption M from the selected type, filter or resource, truncated to 30
        /// characters plus "...". Example: a 45-character name shows as its first 30 characters
        /// followed by "..." (33 in all). Without D, or without a selection, it falls back to a
        /// generic title.
        /// </summary>
        private void UpdateCaption()
        {
            bool autoSet = false;

            if (this.D != null)
            {
                switch (this.CurrentView)
                {
                    case ViewKind.O:
                        // In the type view, filterMode decides whether the caption names D.N or
                        // D.u.
                        if (this.filterMode == FilterMode.E)
                        {
                            ManagedType currentType = this.D.N;
                            if (currentType != null)
                            {
                                string typeName = this.A.GetNestedName(currentType);
                                if (typeName.Length > 30)
                                    typeName = typeName.Substring(0, 30) + "...";

                                this.M = string.Format(CultureHelper.FormatCulture, "Type details - {0}", typeName);
                                autoSet = true;
                            }
                        }
                        else
                        {
                            TypeInstancesFilterDefinition filterDef = this.D.u;
                            if (filterDef != null)
                            {
                                string filterName = filterDef.Name;
                                if (filterName.Length > 30)
                                    filterName = filterName.Substring(0, 30) + "...";

                                this.M = string.Format(CultureHelper.FormatCulture, "Filter details - {0}", filterName);
                                autoSet = true;
                            }
                        }
                        break;

                    case ViewKind.A:
                        ComparedResourceInfo resInfo = this.q.E;

                        if (resInfo != null)
                        {
                            string resourceName = resInfo.Resource.ResourceName;
                            if (resourceName.Length > 30)
                                resourceName = resourceName.Substring(0, 30) + "...";

                            this.M = string.Format(CultureHelper.FormatCulture, "Resource details - {0}", resourceName);
                            autoSet = true;
                        }
                        break;
                }
            }

            // The fallback mentions resources only when D tests true, matching the category items
            // that UpdateHeader offers.
            if (!autoSet)
                if (this.D)
                    this.M = "Type/Resource/Filter details";
                else
                    this.M = "Type/Filter details";
        }

        /// <summary>
        /// Indices 0 and 1 both mean the type/filter subview and 2 the resource subview. Any other
        /// index, including -1 with no selection, throws, so callers rely on a selection existing.
        /// </summary>
        internal ViewKind CurrentView
        {
            get
            {
                switch (this.categoryCombo.SelectedIndex)
                {
                    case 0:
                    case 1:
                        return ViewKind.O;
                    case 2:
                        return ViewKind.A;
                    default:
                        throw new InvalidOperationException("Unexpected combobox selection");
                }
            }
            set
            {
                // Only acts on a real change. Switching to O restores index 0 or 1 according to
                // the remembered filterMode.
                if (value != this.CurrentView)
                {
                    switch (value)
                    {
                        case ViewKind.O:
                            if (this.filterMode == FilterMode.E)
                                this.categoryCombo.SelectedIndex = 0;
                            else
                                this.categoryCombo.SelectedIndex = 1;
                            break;
                        case ViewKind.A:
                            this.categoryCombo.SelectedIndex = 2;
                            break;
                        default:
                            throw new ArgumentException("value");
                    }
                    this.UpdateCategorySelection();
                }
            }
        }

        /// <summary>
        /// Keeps the category index consistent with CurrentView and filterMode, and sets the
        /// lookup's empty-text prompt to match.
        /// </summary>
        private void UpdateCategorySelection()
        {
            if (this.CurrentView == ViewKind.O)
            {
                if (this.filterMode == FilterMode.E)
                {
                    this.categoryCombo.SelectedIndex = 0;
                    this.detailCombo.Properties.NullValuePrompt = "Select type";
                }
                else
                {
                    this.categoryCombo.SelectedIndex = 1;
                    this.detailCombo.Properties.NullValuePrompt = "Select filter";
                }
            }
            else
            {
                this.categoryCombo.SelectedIndex = 2;
                this.detailCombo.Properties.NullValuePrompt = "Select resource";
            }
        }

        internal FilterMode FilterMode
        {
            get { return filterMode; }
            set
            {
                if (filterMode != value)
                {
                    filterMode = value;

                    // Outside an update, a mode switch clears D.u so the detail list is rebuilt
                    // for the new mode. OnSelectedTypeChanged changes the mode while D already
                    // holds the wanted selection, so it raises updateCount to keep that selection.
                    if (updateCount == 0)
                    {
                        // Force the detail to be updated
                        D.u = null;
                    }
                    UpdateCategorySelection();
                }
            }
        }

        /// <summary>
        /// Both properties return the ViewBinding objects as their ProfilerState base type; they
        /// are null before BindViewModel.
        /// </summary>
        internal AppServices.ProfilerState TypeSubviewControl
        {
            get { return this.typeBinding; }
        }

        internal AppServices.ProfilerState ResourceSubviewControl
        {
            get { return this.resourceBinding; }
        }

        /// <inheritdoc />
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Visibility and parent changes can change D, so the category items and layout are
            // rebuilt.
            this.UpdateHeader();
        }

        /// <inheritdoc />
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            this.UpdateHeader();
        }

        /// <summary>
        /// Rebuilds the category items, then lays out the header from right to left. In the type
        /// view the mode button comes first, then the navigator, and the lookup combo stretches
        /// across the rest. Button states follow the current selection.
        /// </summary>
        private void UpdateHeader()
        {
            this.UpdateCaption();

            this.categoryCombo.Visible = true;
            this.typeLabel.Visible = false;

            int typeComboRight = this.categoryCombo.Right + controlSpacing;

            bool ShowDerived = false;
            bool DerivedEnabled = false;

            bool ShowSave = false;
            bool SaveEnabled = false;


            string[] comboValues;

            // The "Resource:" category is offered only when D tests true.
            if (this.D)
                comboValues = new string[] { "Type:", "Filter:", "Resource:" };
            else
                comboValues = new string[] { "Type:", "Filter:" };

            // Keeps the current category across the rebuild. Example: with "Resource:" (index 2)
            // selected and D now false, only two items remain, so the index falls back to 0,
            // "Type:".
            int index = categoryCombo.SelectedIndex;
            if (index >= comboValues.Length)
                index = 0;

            this.categoryCombo.Properties.Items.Clear();
            this.categoryCombo.Properties.Items.AddRange(comboValues);

            this.categoryCombo.SelectedIndex = index;


            // In the resource view no button is placed, so the navigator aligns with the header's
            // right edge.
            int cLeft = this.headerPanel.Right;

            if (this.CurrentView == ViewKind.O)
            {
                Rectangle rc;
                if (this.FilterMode == FilterMode.E)
                {
                    // Right-aligns the button. Example: header right 900 and width 79 give X =
                    // 821.
                    rc = this.showDerivedButton.Bounds;
                    rc.X = this.headerPanel.Right - rc.Width;
                    this.showDerivedButton.Bounds = rc;
                    ShowDerived = true;

                    // "Show derived" is enabled only for a selected type that is neither a value
                    // type nor an interface.
                    ManagedType selectedType = this.D.N;
                    if (selectedType != null)
                        DerivedEnabled = !selectedType.IsValueType &&
                            !selectedType.IsInterface;
                }
                else
                {
                    rc = this.saveFilterButton.Bounds;
                    rc.X = this.headerPanel.Right - rc.Width;
                    this.saveFilterButton.Bounds = rc;
                    ShowSave = true;
                    TypeInstancesFilterDefinition selectedFilter = this.D.u;
                    if (selectedFilter != null)
                    {

                        // True when the selected filter's definition equals one of the filters
                        // returned by o.Kq(). Saving is enabled only when it is not among them and
                        // the filter is persistable.
                        bool editableShown = null != Array.Find(this.o.Kq(),
                                        delegate(ComparedFilterInfo c)
                                        {

                                            return c.Filter.Definition.Equals(selectedFilter);
                                        }
                                        );
                        SaveEnabled = !editableShown && selectedFilter.IsPersistable;
                    }
                }
                cLeft = rc.X;
            }

            this.showDerivedButton.Visible = ShowDerived;
            this.showDerivedButton.Enabled = DerivedEnabled;

            this.saveFilterButton.Visible = ShowSave;
            this.saveFilterButton.Enabled = SaveEnabled;
            // Example: cLeft 821, navigator width 68 and spacing 2 put the navigator at 751. The
            // lookup then runs from 86 (84 + 2) with width 665.
            this.navigator.Left = cLeft - this.navigator.Width - controlSpacing;

            cLeft = this.navigator.Left;
            Rectangle detailRect = this.detailCombo.Bounds;
            detailRect.Width = cLeft - typeComboRight;
            detailRect.X = typeComboRight;
            this.detailCombo.Bounds = detailRect;
            

        }

        /// <summary>
        /// Rebuilds the header when the comparison changes; Dispose detaches this handler through
        /// o.q.BQ.
        /// </summary>
        private void OnComparisonChanged(object sender, EventArgs e)
        {
            this.UpdateHeader();
        }


        /// <summary>
        /// Syncs the header with D's selected type or filter. updateCount is raised so setting
        /// FilterMode keeps D.u and setting EditValue does not navigate back.
        /// </summary>
        private void OnSelectedTypeChanged(object sender, EventArgs e)
        {
            this.updateCount++;
            try
            {
                ManagedType selectedType = this.D.N;
                TypeInstancesFilterDefinition selectedFilter = this.D.u;
                bool update = false;

                // A selected type takes precedence over a selected filter; each switches
                // filterMode to its own mode and forces a rebuild.
                if (selectedType != null)
                {
                    if (this.FilterMode != FilterMode.E)
                    {
                        update = true;
                        this.FilterMode = FilterMode.E;
                    }
                }
                else if (selectedFilter != null)
                {
                    if (this.FilterMode != FilterMode.P)
                    {
                        update = true;
                        this.FilterMode = FilterMode.P;
                    }
                }

                // The lookup is touched only while the type/filter subview is showing. The
                // resource view updates itself through OnSelectedResourceChanged.
                if (this.CurrentView == ViewKind.O)
                {
                    object newValue = null;
                    if (selectedType != null)
                    {
                        newValue = new TypeItem(selectedType, this.A.GetFullName(selectedType));
                        // A reference comparison detects that D.v now holds a different list,
                        // which needs new items.
                        if (this.typeList != this.D.v)
                            update = true;
                    }
                    else if (selectedFilter != null)
                    {
                        newValue = new FilterItem(selectedFilter);
                        // Rebuilds when the filter list was replaced, when no filter items have
                        // been built yet, or when the current filter is not among them. FilterItem
                        // equality compares the definitions.
                        if (this.filterList != this.D.J|| this.filterItems == null|| !this.filterItems.Contains((FilterItem)newValue))
                            update = true;
                    }

                    // Without a rebuild, only the edit value is replaced; this relies on the
                    // existing items already holding an equal entry.
                    if (update)
                        this.RefreshDetailList();
                    else
                        this.detailCombo.EditValue = newValue;

                    this.UpdateNavigationIndices();
                    this.UpdateHeader();
                }
            }
            finally
            {
                this.updateCount--;
            }
        }

        /// <summary>
        /// Resource counterpart of OnSelectedTypeChanged, with the same updateCount guard against
        /// echoing the change as navigation.
        /// </summary>
        private void OnSelectedResourceChanged(object sender, EventArgs e)
        {
            this.updateCount++;
            try
            {
                if (this.CurrentView == ViewKind.A)
                {
                    // A replaced q.M list means the lookup items are stale and must be rebuilt;
                    // otherwise only the edit value follows q.E.
                    if (!Object.ReferenceEquals(this.resourceList, this.q.M))
                    {
                        RefreshDetailList();
                    }
                    else
                    {
                        ComparedResourceInfo resInfo = this.q.E;
                        this.detailCombo.EditValue = resInfo != null ?
                            new ResourceItem(resInfo.Resource) : null;
                    }
                    this.UpdateNavigationIndices();
                    this.UpdateCaption();
                }
            }
            finally
            {
                this.updateCount--;
            }
        }

        /// <summary>
        /// Recomputes the navigator positions against the snapshot lists, not the lookup items, so
        /// a selection found only among the extras gets -1. Example: with 3 types and an unlisted
        /// selection, the index is -1. First and Prev are then disabled, while Next is enabled (0
        /// &lt; 3) and jumps to index 0.
        /// </summary>
        private void UpdateNavigationIndices()
        {
            this.typeIndex = -1;
            ManagedType selectedType = this.D.N;
            TypeInstancesFilterDefinition selectedFilter = this.D.u;
            if (selectedType != null)
            {
                this.typeIndex = this.typeList.IndexOf(selectedType);
            }
            else if (selectedFilter != null)
            {
                this.typeIndex = this.filterList.IndexOf(selectedFilter);
            }
            this.resourceIndex = -1;
            
            ComparedResourceInfo resInfo = this.q.E;
            if (resInfo != null)
            {
                UnmanagedResource res = resInfo.Resource;
                this.resourceIndex = resourceList.IndexOf(res);
            }

            // Makes the navigator re-read IsActionEnabled for the new positions.
            this.navigator.Buttons.UpdateButtonsState();
        }

        /// <inheritdoc />
        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);


            this.RefreshDetailList();
        }

        /// <summary>
        /// Rebuilds the lookup items for the current category and restores the selection in them.
        /// The snapshots are taken first so the navigation indices and item lists agree. Nothing
        /// happens while o is null.
        /// </summary>
        private void RefreshDetailList()
        {
            if (this.o == null)
                return;

            typeList = this.D.v;
            filterList = this.D.J;
            resourceList = this.q.M;

            this.UpdateNavigationIndices();

            // Setting DataSource and EditValue raises change events; the raised counter keeps
            // OnDetailValueChanged from navigating.
            this.updateCount++;
            try
            {
                this.detailCombo.Properties.BeginUpdate();
                // Cleared so items from an earlier filter mode never survive into type or resource
                // mode.
                filterItems = null;
                switch (CurrentView)
                {
                    case ViewKind.O:
                        if (filterMode == FilterMode.E)
                        {
                            IList<TypeItem> types = this.CreateTypeItems();
                            this.detailCombo.Properties.DataSource = types;

                            ManagedType selectedType = this.D.N;
                            this.detailCombo.EditValue = selectedType != null ? new TypeItem(selectedType, this.A.GetFullName(selectedType)) : null;

                        }
                        else
                        {
                            this.filterItems = CreateFilterItems();
                            this.detailCombo.Properties.DataSource = filterItems;

                            TypeInstancesFilterDefinition selectedFilter = this.D.u;
                            // A fresh FilterItem is used because equality by definition lets it
                            // stand for the listed item.
                            this.detailCombo.EditValue = selectedFilter != null ? new FilterItem(selectedFilter) : null;
                        }
                        this.typeDetailsView.Visible = true;
                        this.allocationView.Visible = false;
                        break;

                    case ViewKind.A:
                        {
                            IList<ResourceItem> resources = this.CreateResourceItems();
                            this.detailCombo.Properties.DataSource = resources;

                            ComparedResourceInfo resInfo = this.q.E;
                            this.detailCombo.EditValue = resInfo != null ?
                                new ResourceItem(resInfo.Resource) : null;

                            this.typeDetailsView.Visible = false;
                            this.allocationView.Visible = true;
                            break;
                        }
                }

                this.detailCombo.Properties.EndUpdate();

                // The header depends on the new selection (button states, caption), so it is
                // refreshed last.
                this.UpdateHeader();
            }
            finally
            {
                this.updateCount--;
            }
        }

        /// <summary>
        /// Orders the filters as follows: the snapshot filters in their own order, then compared
        /// filters from o.Kq() sorted by name, then the current filter at the front if still
        /// missing. Every item passes through the shared contains.ex check before it is added,
        /// across both sources.
        /// </summary>
        private IList<FilterItem> CreateFilterItems()
        {
            ComparedFilterInfo[] ComparedFilters = this.o.Kq();
            List<FilterItem> filters = new List<FilterItem>();
            v.UniqueItemFilter<FilterItem> contains = new v.UniqueItemFilter<FilterItem>();
            foreach (TypeInstancesFilterDefinition filter in this.filterList)
            {
                FilterItem item = new FilterItem(filter);
                if (contains.ex(item))
                    filters.Add(item);
            }
            List<FilterItem> comparedFilters = new List<FilterItem>();
            foreach (ComparedFilterInfo ComparedFilter in ComparedFilters)
            {
                FilterItem item = new FilterItem(ComparedFilter.Filter.Definition);
                if (contains.ex(item))
                    comparedFilters.Add(item);
            }
            // The sort uses each filter's name (FilterItem.ToString) with String.CompareTo, which
            // is culture-sensitive.
            comparedFilters.Sort(delegate(FilterItem left, FilterItem right)
                {
                    return left.ToString().CompareTo(right.ToString());
                });

            filters.AddRange(comparedFilters);
            

            TypeInstancesFilterDefinition currentFilter = this.D.u;
            FilterItem currentItem = null;
            if (currentFilter != null)
            { 
                currentItem = new FilterItem(currentFilter);
                // Inserting at index 0 keeps a selected filter that is absent from both sources
                // available in the lookup.
                if (!filters.Contains(currentItem))
                    filters.Insert(0, currentItem);

            }

            return filters;
        }

        /// <summary>
        /// Collects type items from up to three sources in order: the snapshot typeList, the
        /// compared types from K, and every type from l when l is set. The two later sources skip
        /// GC-handle pseudo-types unless P is true. From l it also skips element types, generic
        /// parameters, open generic types and interfaces. Only the tail after the snapshot items is
        /// sorted.
        /// </summary>
        private IList<TypeItem> CreateTypeItems()
        {
            ComparedSingleTypeInfo[] comparedTypes = this.K.GetComparedTypes();

            List<TypeItem> types = new List<TypeItem>();

            v.UniqueItemFilter<TypeItem> contains = new v.UniqueItemFilter<TypeItem>();
            foreach (ManagedType type in this.typeList)
            {
                TypeItem item = new TypeItem(type, this.A.GetFullName(type));
                if (contains.ex(item))
                    types.Add(item);
            }

            // P is read once so both loops apply the same GC-handle setting.
            bool showGCHandles = this.P;

            foreach (ComparedSingleTypeInfo typeInfo in comparedTypes)
            {
                if (!typeInfo.TypeInfo.IsGCHandlePseudoType || showGCHandles)
                {
                    TypeItem item = new TypeItem(typeInfo, this.A.GetFullName(typeInfo.TypeInfo));
                    if (contains.ex(item))
                        types.Add(item);
                }
            }
            

            if (this.l != null)
            {

                IEnumerable<ManagedType> allTypes = this.l.GetManagedTypes();
                foreach (ManagedType type in allTypes)
                {
                    if (!type.IsGCHandlePseudoType || showGCHandles)
                    {
                        if (!type.HasElementType && !type.IsGenericParameter &&
                            !type.ContainsGenericParameters && !type.IsInterface)
                        {
                            TypeItem item = new TypeItem(type, A.GetFullName(type));
                            if (contains.ex(item))
                                types.Add(item);
                        }
                    }
                }
            }

            // The range sort assumes the first typeList.Count entries are the snapshot's own
            // items. Example: 5 listed types and 12 added ones sort indices 5 to 16, putting
            // compared types first (TypeItemComparer).
            int newStart = typeList.Count;

            // Sort the new types
            types.Sort(newStart, types.Count - newStart, new TypeItemComparer());

            return types;

        }

        /// <summary>
        /// Same scheme as CreateTypeItems: the resourceList entries keep their order, and the
        /// compared resources from K are appended behind them and sorted by their text.
        /// </summary>
        private IList<ResourceItem> CreateResourceItems()
        {
            ComparedResourceInfo[] comparedResources = this.K.GetComparedResources();

            List<ResourceItem> resources = new List<ResourceItem>();

            v.UniqueItemFilter<ResourceItem> contains = new v.UniqueItemFilter<ResourceItem>();
            foreach (UnmanagedResource resource in this.resourceList)
            {
                ResourceItem item = new ResourceItem(resource);
                if (contains.ex(item))
                    resources.Add(item);
            }

            foreach (ComparedResourceInfo resInfo in comparedResources)
            {
                ResourceItem item = new ResourceItem(resInfo.Resource);
                if (contains.ex(item))
                    resources.Add(item);
            }

            // Example: 4 listed resources followed by 3 compared ones sort only indices 4 to 6.
            int newStart = this.resourceList.Count;

            // Sort the new resources
            resources.Sort(newStart, resources.Count - newStart, new ResourceItemComparer());

            return resources;

        }


        /// <summary>
        /// Lookup row for a type. Equality and hash use Type only, so a compared-type item and a
        /// plain item for the same ManagedType count as equal. ComparedTypeInfo stays null for the
        /// plain constructor, and TypeItemComparer relies on that. Name feeds the combo's "Name"
        /// display column.
        /// </summary>
        private sealed class TypeItem : IEquatable<TypeItem>
        {
            internal readonly ManagedType Type;
            internal readonly ComparedSingleTypeInfo ComparedTypeInfo;

            internal TypeItem(ComparedSingleTypeInfo comparedTypeInfo, string name)
            {
                this.ComparedTypeInfo = comparedTypeInfo;
                this.Type = comparedTypeInfo.TypeInfo;

                this.Name = name;
            }

            internal TypeItem(ManagedType type, string name)
            {
                this.Type = type;

                this.Name = name;
            }

            public override string ToString()
            {
                return this.Name;
            }

            public string Name { get; private set; }

            public bool Equals(TypeItem other)
            {
                return (other != null) && (this.Type == other.Type);
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as TypeItem);
            }

            public override int GetHashCode()
            {
                return Type.GetHashCode();
            }
        }

        /// <summary>
        /// Lookup row for a filter definition. Equality and hash delegate to the definition, and
        /// the name shown comes from Filter.Name.
        /// </summary>
        private sealed class FilterItem : IEquatable<FilterItem>
        {
            internal readonly TypeInstancesFilterDefinition Filter;

            internal FilterItem(TypeInstancesFilterDefinition filter)
            {
                this.Filter = filter;
               
            }

            public override string ToString()
            {
                return this.Filter.Name;
            }
            
            public string Name
            {
                get
                {
                    return this.Filter.Name;
                }
            }


            #region IEquatable<FilterItem> Members

            public bool Equals(FilterItem other)
            {
                return (other != null) &&
                    this.Filter.Equals(other.Filter);
            }


            #endregion

            public override bool Equals(object obj)
            {
                return this.Equals(obj as FilterItem);
            }

            public override int GetHashCode()
            {
                return this.Filter.GetHashCode();
            }
        }
        
        /// <summary>
        /// Lookup row for an unmanaged resource, compared with == on the resource. Its text is the
        /// resource's ToString, which is also the sort key in ResourceItemComparer.
        /// </summary>
        private sealed class ResourceItem : IEquatable<ResourceItem>
        {
            internal readonly UnmanagedResource Resource;

            internal ResourceItem(UnmanagedResource resource)
            {
                this.Resource = resource;
            }

            public override string ToString()
            {
                return this.Resource.ToString();
            }

            public string Name
            {
                get
                {
                    return this.Resource.ToString();
                }
            }

            #region IEquatable<ResourceItem> Members

            public bool Equals(ResourceItem other)
            {
                return (other != null) &&
                    this.Resource == other.Resource;
            }

            #endregion

            public override bool Equals(object obj)
            {
                return this.Equals(obj as ResourceItem);
            }

            public override int GetHashCode()
            {
                return this.Resource.GetHashCode();

            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Detaches OnComparisonChanged through o.q.BQ when o is set, then disposes designer
            // components.
            if (disposing)
            {
                if (this.o != null)
                    this.o.q.BQ(this.OnComparisonChanged);

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Both subviews are placed at the same spot under the 24-pixel header, so only visibility
        /// decides which one shows. The lookup's single "Name" column binds to the Name property of
        /// the item classes. The event handlers for both combos and both buttons are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.headerPanel = new Panel();
            this.showDerivedButton = new DevExpress.XtraEditors.SimpleButton();
            this.detailCombo = new DevExpress.XtraEditors.LookUpEdit();
            this.categoryCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.navigator = new InstanceNavigator();
            this.typeLabel = new Label();
            this.saveFilterButton = new DevExpress.XtraEditors.SimpleButton();
            this.typeDetailsView = new TypeDetailsControl();
            this.allocationView = new ResourceDetailsControl();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.detailCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.categoryCombo.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.showDerivedButton);
            this.headerPanel.Controls.Add(this.detailCombo);
            this.headerPanel.Controls.Add(this.categoryCombo);
            this.headerPanel.Controls.Add(this.navigator);
            this.headerPanel.Controls.Add(this.typeLabel);
            this.headerPanel.Controls.Add(this.saveFilterButton);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "l";
            this.headerPanel.Size = new Size(900, 24);
            this.headerPanel.TabIndex = 0;
            // 
            // showDerivedButton
            // 
            this.showDerivedButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.showDerivedButton.Location = new Point(821, 0);
            this.showDerivedButton.Name = "G";
            this.showDerivedButton.Size = new Size(79, 23);
            this.showDerivedButton.TabIndex = 14;
            this.showDerivedButton.Text = "Show derived";
            this.showDerivedButton.Click += new EventHandler(this.OnShowDerivedClick);
            // 
            // detailCombo
            // 
            this.detailCombo.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.detailCombo.Location = new Point(86, 2);
            this.detailCombo.Name = "O";
            this.detailCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.detailCombo.Properties.Columns.AddRange(new LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Name")});
            this.detailCombo.Properties.DisplayMember = "Name";
            this.detailCombo.Properties.NullText = "";
            this.detailCombo.Properties.NullValuePrompt = "Select type";
            this.detailCombo.Properties.ShowHeader = false;
            this.detailCombo.Size = new Size(659, 20);
            this.detailCombo.TabIndex = 13;
            this.detailCombo.EditValueChanged += new EventHandler(this.OnDetailValueChanged);
            this.detailCombo.KeyPress += new KeyPressEventHandler(this.OnDetailKeyPress);
            this.detailCombo.Popup +=new EventHandler(OnDetailPopup);
            this.detailCombo.CloseUp += new CloseUpEventHandler(this.OnDetailCloseUp);

            // 
            // categoryCombo
            // 
            this.categoryCombo.Location = new Point(0, 2);
            this.categoryCombo.Name = "k";
            this.categoryCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.categoryCombo.Properties.Items.AddRange(new object[] {
            "Type:",
            "Filter:",
            "Resource:"});

            this.categoryCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.categoryCombo.Size = new Size(84, 20);
            this.categoryCombo.TabIndex = 12;
            this.categoryCombo.SelectedIndexChanged += new EventHandler(this.OnCategoryChanged);

            // 
            // navigator
            // 
            this.navigator.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.navigator.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.navigator.Buttons.Append.Visible = false;
            this.navigator.Buttons.CancelEdit.Visible = false;
            this.navigator.Buttons.Edit.Visible = false;
            this.navigator.Buttons.EndEdit.Visible = false;
            this.navigator.Buttons.NextPage.Visible = false;
            this.navigator.Buttons.PrevPage.Visible = false;
            this.navigator.Buttons.Remove.Visible = false;
            this.navigator.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            this.navigator.Location = new Point(747, 2);
            this.navigator.Name = "N";
            this.navigator.Size = new Size(68, 20);
            this.navigator.TabIndex = 10;
            this.navigator.Text = "rightNavigator";
            // 
            // typeLabel
            // 
            this.typeLabel.FlatStyle = FlatStyle.System;
            this.typeLabel.Location = new Point(0, 4);
            this.typeLabel.Name = "H";
            this.typeLabel.Size = new Size(32, 14);
            this.typeLabel.TabIndex = 0;
            this.typeLabel.Text = "Type:";
            // 
            // saveFilterButton
            // 
            this.saveFilterButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.saveFilterButton.Image = ImageResources.JB;
            this.saveFilterButton.Location = new Point(821, 0);
            this.saveFilterButton.Name = "Z";
            this.saveFilterButton.Size = new Size(79, 23);
            this.saveFilterButton.TabIndex = 15;
            this.saveFilterButton.Text = "Save filter";
            this.saveFilterButton.Click += new EventHandler(this.OnSaveFilterClick);
            // 
            // typeDetailsView
            // 
            this.typeDetailsView.Location = new Point(0, 22);
            this.typeDetailsView.M = "Class Details";
            this.typeDetailsView.Name = "p";
            this.typeDetailsView.Size = new Size(900, 482);
            this.typeDetailsView.TabIndex = 1;
            // 
            // allocationView
            // 
            this.allocationView.Location = new Point(0, 22);
            this.allocationView.HiddenStackMessage = "Allocation call stack is hidden for the selected instance(s)";
            this.allocationView.Name = "a";
            this.allocationView.Size = new Size(900, 482);
            this.allocationView.TabIndex = 2;
            // 
            // ComparedTypesView
            // 
            this.Controls.Add(this.typeDetailsView);
            this.Controls.Add(this.allocationView);
            this.Controls.Add(this.headerPanel);
            this.Name = "AKx";
            this.M = "Class Details";
            this.Size = new Size(900, 504);
            this.headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.detailCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.categoryCombo.Properties)).EndInit();
            this.ResumeLayout(false);


        }
        #endregion

        /// <summary>
        /// Skips navigation while the popup is open or the user is typing a search; OnDetailCloseUp
        /// handles that case. It also skips navigation when this view set the value itself
        /// (updateCount non-zero).
        /// </summary>
        private void OnDetailValueChanged(object sender, EventArgs e)
        {
            this.UpdateSortOrder();
            
            if (this.detailCombo.IsPopupOpen || this.detailCombo.AutoSearchText.Length > 0)
                return;

            if (this.updateCount == 0)
            {
                // The cast yields null for filter and resource items. NavigateToItem then reads
                // them from EditValue instead.
                NavigateToItem(this.detailCombo.EditValue as TypeItem);
            }
        }

        /// <summary>
        /// Navigates through f with the item and its snapshot list. A TypeItem passed in wins;
        /// otherwise the current EditValue is tried as a filter, then as a resource.
        /// </summary>
        private void NavigateToItem(TypeItem typeItem)
        {
            if (typeItem != null)
            {
                this.f.u(typeItem.Type, this.typeList, false, true);
            }
            else
            {
                FilterItem filterItem = this.detailCombo.EditValue as FilterItem;
                if (filterItem != null)
                {

                    this.f.j(filterItem.Filter, this.filterList, false, true);
                }
                else
                {
                    ResourceItem resourceItem = this.detailCombo.EditValue as ResourceItem;
                    if (resourceItem != null)
                    {

                        this.f.l(resourceItem.Resource, this.resourceList, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Indices 0 and 1 set filterMode. Index 2 leaves it unchanged, so a later switch back to
        /// the type view through CurrentView restores the previous mode.
        /// </summary>
        private void OnCategoryChanged(object sender, EventArgs e)
        {

            switch (this.categoryCombo.SelectedIndex)
            {
                case 0: this.FilterMode = FilterMode.E; break;
                case 1: this.FilterMode = FilterMode.P; break;
            }

            // Changes made during an update (for example, the index reset in UpdateHeader inside
            // RefreshDetailList) do not trigger another refresh.
            if (updateCount == 0)
            {
                this.UpdateSubviewVisibility();

                this.RefreshDetailList();
                if (typeBinding != null)
                    typeBinding.uR();
                if (this.resourceBinding != null)
                    this.resourceBinding.uR();
            }
        }

        /// <summary>
        /// Shows the subview for CurrentView and lays it out. updateCount stays raised during the
        /// changes.
        /// </summary>
        private void UpdateSubviewVisibility()
        {
            this.updateCount++;
            try
            {
                switch (this.CurrentView)
                {
                    case ViewKind.A:
                        this.allocationView.Visible = true;
                        this.typeDetailsView.Visible = false;
                        break;
                    case ViewKind.O:
                        this.allocationView.Visible = false;
                        this.typeDetailsView.Visible = true;
                        break;
                    default:
                        throw new InvalidOperationException(
                            String.Format(CultureInfo.CurrentCulture, 
                                "Unexpected subview '{0}'.", this.CurrentView));
                }
                this.LayoutSubviews();
            }
            finally
            {
                this.updateCount--;
            }
        }

        /// <summary>
        /// Draws items beyond the snapshot list (the extras appended by the Create methods) in
        /// ControlDark. Example: with 4 listed types, rows 4 and later are dimmed; with an empty
        /// list no row is dimmed.
        /// </summary>
        private void OnDetailListDrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            int count;
            if (this.CurrentView == ViewKind.O)
            {
                if (this.FilterMode == FilterMode.E)
                {
                    count = this.typeList.Count;
                }
                else
                {
                    count = this.filterList.Count;
                }
            }
            else
            {
                count = resourceList.Count;
            }
            if (count > 0 && e.Index >= count)
            {
                e.Appearance.ForeColor = SystemColors.ControlDark;
            }
            else
            {
                e.Appearance.ForeColor = SystemColors.WindowText;
            }
        }

        /// <summary>
        /// With no search text the name column is unsorted, so the lookup keeps the built order:
        /// snapshot items, then extras. While the user types, rows are sorted ascending by name.
        /// </summary>
        private void UpdateSortOrder()
        {
            if (this.detailCombo.AutoSearchText.Length == 0)
            {
                LookUpColumnInfo nameColumn = this.detailCombo.Properties.Columns[0];
                nameColumn.SortOrder = DevExpress.Data.ColumnSortOrder.None;
            }
            else
            {
                LookUpColumnInfo nameColumn = this.detailCombo.Properties.Columns[0];
                if (nameColumn.SortOrder != DevExpress.Data.ColumnSortOrder.Ascending)
                {
                    nameColumn.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                }
            }
        }

        /// <summary>
        /// Only a close that is not Immediate counts as a choice and triggers navigation; the sort
        /// order is reset either way.
        /// </summary>
        private void OnDetailCloseUp(object sender, CloseUpEventArgs e)
        {
            if (e.CloseMode != PopupCloseMode.Immediate)
            {
                TypeItem ti = e.Value as TypeItem;
                NavigateToItem(ti);
            }
            this.UpdateSortOrder();
        }

        private void OnDetailPopup(object sender, EventArgs e)
        {
            this.UpdateSortOrder();
        }

        /// <summary>
        /// Typing '.' extends the search text to the next dot after the typed part. Example: typed
        /// "Sys" with Text "System.IO.File" gives IndexOf('.', 3) = 6, so the search text becomes
        /// "System". With no further dot the whole text is taken.
        /// </summary>
        private void OnDetailKeyPress(object sender, KeyPressEventArgs e)
        {
            LookUpColumnInfo nameColumn = this.detailCombo.Properties.Columns[0];
            if (nameColumn.SortOrder != DevExpress.Data.ColumnSortOrder.Ascending)
            {
                nameColumn.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }
            if (e.KeyChar == '.' )
            {
                string currentEnteredText = this.detailCombo.AutoSearchText;
                int finalDot = this.detailCombo.Text.IndexOf('.', currentEnteredText.Length);
                if (finalDot > 0)
                {
                    this.detailCombo.AutoSearchText = this.detailCombo.Text.Substring(0, finalDot);
                }
                else
                    this.detailCombo.AutoSearchText = this.detailCombo.Text;
            }
        }

        /// <summary>
        /// Both buttons only forward to typeDetailsView, which handles the actual work.
        /// </summary>
        private void OnShowDerivedClick(object sender, EventArgs e)
        {
            this.typeDetailsView.RaiseDataRefreshed();
        }

        private void OnSaveFilterClick(object sender, EventArgs e)
        {
            this.typeDetailsView.RaiseDetailsRefreshed();
        }

        /// <summary>
        /// Items with ComparedTypeInfo come before items without it. Within a group they are
        /// ordered by Type.ToString (not Name), and a null Type on either side counts as equal.
        /// </summary>
        private sealed class TypeItemComparer : IComparer<TypeItem>
        {
            public int Compare(TypeItem left, TypeItem right)
            {
                /* Sort all compared types before all other types */
                if ((left.ComparedTypeInfo == null) != (right.ComparedTypeInfo == null))
                {
                    if (left.ComparedTypeInfo == null)
                        return 1;
                    else
                        return -1;
                }
                else
                {
                    ManagedType l = left.Type;
                    ManagedType r = right.Type;
                    if (l != null && r != null)
                    {
                        return l.ToString().CompareTo(r.ToString());
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Orders by display text; a null item on either side counts as equal.
        /// </summary>
        private sealed class ResourceItemComparer : IComparer<ResourceItem>
        {
            public int Compare(ResourceItem left, ResourceItem right)
            {
                if (left != null && right != null)
                {
                    return left.ToString().CompareTo(right.ToString());
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Connects the navigator to the snapshot list for the current category and to the
        /// typeIndex or resourceIndex position. AddNavigator and RemoveNavigator do nothing.
        /// </summary>
        private sealed class NavigatorAdapter : INavigatableControl
        {
            private ComparedTypesView owner;
            internal NavigatorAdapter(ComparedTypesView ci)
            {
                this.owner = ci;
            }

            public int ItemCount
            {
                get
                {
                    if (this.owner.CurrentView == ViewKind.O)
                    {
                        if (this.owner.FilterMode == FilterMode.E)
                        {
                            return this.owner.typeList.Count;
                        }
                        else
                        {
                            return this.owner.filterList.Count;
                        }
                    }
                    else
                    {
                        return owner.resourceList.Count;
                    }
                }
            }

            public void RemoveNavigator(INavigatorOwner owner)
            {
            }

            /// <summary>
            /// Example: position 2 of 5 enables all four buttons, while position -1 enables only
            /// Next and Last (0 &lt; 5).
            /// </summary>
            public bool IsActionEnabled(NavigatorButtonType btn)
            {


                switch (btn)
                {
                    case NavigatorButtonType.First:
                    case NavigatorButtonType.Prev:
                        return this.CurrentIndex > 0;

                    case NavigatorButtonType.Next:
                    case NavigatorButtonType.Last:
                        return this.CurrentIndex + 1 < this.ItemCount;

                    default:
                        return false;
                }
            }

            public void AddNavigator(INavigatorOwner owner)
            {
            }

            public int CurrentIndex
            {
                get
                {
                    if (this.owner.CurrentView == ViewKind.O)
                    {
                        return this.owner.typeIndex;
                    }
                    else
                    {
                        return this.owner.resourceIndex;
                    }
                }
            }

            /// <summary>
            /// Moves to the new index and navigates through f. The owner's index is set first so
            /// the navigator reflects it even before the selection change comes back. Example: Last
            /// at position 2 of 5 moves to 4; Prev at 0 does nothing.
            /// </summary>
            public void DoAction(NavigatorButtonType btn)
            {
                int newIndex = -1;
                switch (btn)
                {
                    case NavigatorButtonType.First: newIndex = 0; break;
                    case NavigatorButtonType.Prev:
                        if (CurrentIndex > 0)
                            newIndex = CurrentIndex - 1;
                        break;
                    case NavigatorButtonType.Next:
                        if (this.CurrentIndex + 1 < this.ItemCount)
                            newIndex = CurrentIndex + 1;
                        break;
                    case NavigatorButtonType.Last:
                        if (this.CurrentIndex + 1 < this.ItemCount)
                            newIndex = this.ItemCount - 1;
                        break;
                }

                if (newIndex >= 0)
                {
                    if (this.owner.CurrentView == ViewKind.O)
                    {
                        this.owner.typeIndex = newIndex;
                        if (this.owner.FilterMode == FilterMode.E)
                        {
                            ManagedType selectedType = this.owner.typeList[newIndex];
                            this.owner.f.u(selectedType, this.owner.typeList, true, true);
                        }
                        else
                        {
                            TypeInstancesFilterDefinition selectedFilter = this.owner.filterList[newIndex];
                            this.owner.f.j(selectedFilter, this.owner.filterList, true, true);
                        }
                    }
                    else
                    {
                        this.owner.resourceIndex = newIndex;
                        UnmanagedResource resourceTrackerInfo = this.owner.resourceList[newIndex];
                        this.owner.f.l(resourceTrackerInfo, this.owner.resourceList, true, true);
                    }
                }
            }

            #region INavigatableControl Members

            /// <summary>
            /// Explicit members that hand the navigator the same count and position as ItemCount
            /// and CurrentIndex.
            /// </summary>
            int INavigatableControl.RecordCount
            {
                get { return this.ItemCount; }
            }

            int INavigatableControl.Position
            {
                get
                {
                    return this.CurrentIndex;
                }
            }


            #endregion
        }

        /// <summary>
        /// Ties a subview to one ViewKind of the owner. Activating it first switches the owner to
        /// that view, and it reports active only while the owner is actually showing its kind.
        /// </summary>
        private sealed class ViewBinding : SubviewBase
        {
            private ComparedTypesView owner;
            private ViewKind viewKind;
            internal ViewBinding(ComparedTypesView classInstances, ViewKind category, AppServices.ProfilerState cr)
                : base(cr)
            {
                this.owner = classInstances;
                this.viewKind = category;
            }
            public override void ActivateView()
            {
                this.owner.CurrentView = this.viewKind;
                base.ActivateView();
            }
            public override bool IsActive
            {
                get
                {
                    return base.IsActive && this.owner.CurrentView == this.viewKind;
                }
            }
        }
      
    }
}

/*
 * Shows a details panel with a toolbar strip above two detail controls that share the same area:
 * one for a managed type or instance filter, one for an unmanaged resource. The toolbar combo box
 * picks the subview (indexes 0 and 1 give ToolbarMode.Idle, 2 gives ToolbarMode.Active) and, for
 * Idle, whether the lookup box lists types (ViewMode.Standard) or filters (ViewMode.Advanced).
 * BindSession must run before any list is built. Its change handlers snapshot the current
 * collections, refill the lookup box and move the navigator. Picks go out through
 * SelectionManager, while the disableSearchEvents counter stops control events from echoing the
 * view's own updates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Collections;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;

using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;

namespace ProfilerUi
{
    public class ClassDetailsView : DetailPanelBase
	{
		/// <summary>
		/// Longest name kept in the title before it is cut. A 45-character type name becomes its
		/// first 30 characters plus "...", 33 characters in all.
		/// </summary>
		private const int maxLength = 30;

		/// <summary>
		/// Combo box indexes. They must match the order of the items array built in updateLayout,
		/// where the resource entry exists only when SupportsResources is true.
		/// </summary>
		private const int comboBoxType = 0;
		private const int comboBoxFilter = 1;
		private const int comboBoxResource = 2;

        private System.Windows.Forms.Panel panel1;
        internal TypeDetailsControl typeView;
        internal ResourceDetailsControl allocationView;
        private System.Windows.Forms.Label typeLabel;
        private DevExpress.XtraEditors.ComboBoxEdit typeComboBox;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Reentrancy counter. While it is above zero, the edit-value and combo-change handlers do
        /// not push selections out, and the ViewMode setter keeps the presenter's filter. Each
        /// increment is paired with a decrement in a finally block, so nested updates unwind
        /// correctly.
        /// </summary>
        private int disableSearchEvents = 0;
        private NavigatorControl rightNavigator;
        /// <summary>
        /// Horizontal gap between toolbar widgets, taken from the designer layout (86 - 84 = 2
        /// pixels). It is reused when right-aligning the navigator and sizing the lookup box.
        /// </summary>
        private int widgetSpace;
        private SubviewBinding typeBinding;
        private DevExpress.XtraEditors.LookUpEdit searchTypeBox;
        private DevExpress.XtraEditors.SimpleButton showAllTypesButton;
        private DevExpress.XtraEditors.SimpleButton showAttachFilterButton;
        private SubviewBinding resourceBinding;
		/// <summary>
		/// Filter rows last bound to the lookup box. The field is null unless the list was built in
		/// filter mode, and onViewUpdated treats null as a reason to rebuild.
		/// </summary>
		private IList<FilterItem> typeNames;
        private ViewMode currentManagedView;

		/// <summary>
		/// Snapshots of the presenter's and selection's collections, taken in
		/// updateViewAndNavLists. Handlers compare them by reference with the live collections to
		/// choose between a full rebuild and just moving the displayed value, and the navigator
		/// indexes into them.
		/// </summary>
		private ReadOnlyCollection<ManagedType> currentManagedTypes = ArrayUtilities<ManagedType>.EmptyCollection;
		private ReadOnlyCollection<TypeInstancesFilterDefinition> currentFiltersDefs = ArrayUtilities<TypeInstancesFilterDefinition>.EmptyCollection;
        private ProcessingHost.ValueSource currentResources = ProcessingHost.ValueSource.Empty2;

        /// <summary>
        /// Position of the selected type or filter, and of the selected resource, in the snapshots
        /// above. The value is -1 when nothing is selected or the item is not in the snapshot.
        /// </summary>
        private int current_type_index = -1;
		private int current_resource_index = -1;

        public ClassDetailsView()
        {
            InitializeComponent();

            // Measured before any layout pass moves the widgets, so it reflects the designer
            // spacing.
            this.widgetSpace = searchTypeBox.Left - typeComboBox.Right;

            searchTypeBox.Properties.SearchMode = SearchMode.AutoFilter;

            // Index 0 starts the view in type mode.
            typeComboBox.SelectedIndex = 0;

            // The navigator reads its counts and positions through an adapter over this view.
            rightNavigator.NavigatableControl = new NavigatorAdapter(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Tooltip setup goes to the type subview only.
        /// </summary>
        internal void ShowTooltipForType(ViewPresenter presenter, DetailsContext context, ToolTipController toolTipController)
        {
            typeView.InitializeToolTips(presenter, context, toolTipController);
        }

        /// <summary>
        /// Order matters here. The presenter and selection are stored before updateViewAndNavLists
        /// runs, since that method reads both and returns early without a Client. The subscriptions
        /// on the presenter, the selection and the name indexes keep the toolbar and title current
        /// afterwards.
        /// </summary>
        internal void BindSession(TypeDetailsPresenter presenter, ResourceComparisonSelection selection)
        {
            base.AttachClient(presenter.Client);
            typeView.SetPresenter(presenter);
            allocationView.ShowResourceDetails(selection);
            this.typePresenter = presenter;
            this.resourceSelection = selection;
            presenter.AddChangedHandler(new EventHandler(onViewUpdated));
            selection.ComparisonChanged += new EventHandler(onResourceInfoUpdated);
            Client.NameIndexes.AddUpdatedHandler(new EventHandler(onNameIndexesUpdated));
            updateViewAndNavLists();
            updateLayout();
        }

        /// <summary>
        /// Creates two bindings over the same source, one per subview. Each one switches this view
        /// to its own mode when activated (see SubviewBinding).
        /// </summary>
        public override void SetBindingContext(ProcessingHost.DetailsSource source)
        {
            base.SetBindingContext(source);
            typeBinding = new SubviewBinding(this, ToolbarMode.Idle, source);
            typeView.BindContext(typeBinding);
            resourceBinding = new SubviewBinding(this, ToolbarMode.Active, source);
            allocationView.SetBindingContext(resourceBinding);
        }

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			layoutSubControl();
		}

		/// <summary>
		/// Layout is queued with BeginInvoke, which needs a window handle, so it runs after the
		/// current resize message is handled. Before the handle exists, OnHandleCreated does the
		/// first layout.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.IsHandleCreated)
				this.BeginInvoke(new MethodInvoker(layoutSubControl));
        }

		/// <summary>
		/// Gives the visible subview the client area below the toolbar panel. With a 504-pixel-high
		/// view and the panel bottom at 24, the subview gets Y 24 and height 480.
		/// </summary>
		private void layoutSubControl()
		{
			Rectangle r = this.ClientRectangle;
			r.Y = panel1.Bottom;
            r.Height -= panel1.Bottom;

            switch (CurrentSubview)
            {
                case ToolbarMode.Active:
                    allocationView.Bounds = r;
                    break;
                case ToolbarMode.Idle:
                    typeView.Bounds = r;
                    break;
            }
        }

        /// <summary>
        /// Builds the title from the current selection: the type's nested name in type mode, the
        /// filter name in filter mode, or the resource name in resource mode, each cut to
        /// maxLength. With no presenter bound or nothing selected, a generic title naming the
        /// available modes is used.
        /// </summary>
        private void updateTitle()
        {
            bool updated = false;

            if (this.typePresenter != null)
            {
                switch (CurrentSubview)
                {
                    case ToolbarMode.Idle:
                        if (currentManagedView == ViewMode.Standard)
                        {
                            ManagedType managedType = typePresenter.SelectedType;
                            if (managedType != null)
                            {
                                string typeName = TypeNameFormatter.GetNestedName(managedType);
                                if (typeName.Length > maxLength)
                                    typeName = typeName.Substring(0, maxLength) + "...";
                                this.Title = String.Format(
                                    CultureHelper.FormatCulture, "Type details - {0}", typeName);

                                updated = true;
                            }
                        }
                        else
                        {
                            TypeInstancesFilterDefinition filterDef = this.typePresenter.TypeFilter;
                            if (filterDef != null)
                            {
                                string name = filterDef.Name;
                                if (name.Length > maxLength)
                                    name = name.Substring(0, maxLength) + "...";

                                this.Title = String.Format(
                                    CultureHelper.FormatCulture, "Filter details - {0}", name);
                                updated = true;
                            }
                        }
                        break;
                    case ToolbarMode.Active:
                        {
                            ResourceTracker.ComparedResourceInfo resourceInfo = resourceSelection.SelectedResource;
                            if (resourceInfo != null)
                            {
                                string resourceName = resourceInfo.Resource.ResourceName;
                                if (resourceName.Length > maxLength)
                                    resourceName = resourceName.Substring(0, maxLength) + "...";
                                this.Title = String.Format(
                                    CultureHelper.FormatCulture, "Resource details - {0}", resourceName);

                                updated = true;
                            }
                        }
                        break;
                }
            }

            if (!updated)
            {
                if (SupportsResources)
                    Title = "Type/Resource/Filter details";
                else
                    Title = "Type/Filter details";
            }
        }

        /// <summary>
        /// Derived entirely from the combo box index. Any index other than the three constants,
        /// such as -1 with no selection, throws.
        /// </summary>
        internal ToolbarMode CurrentSubview
        {
            get
            {
                switch (typeComboBox.SelectedIndex)
                {
                    case comboBoxType:
                    case comboBoxFilter:
                        return ToolbarMode.Idle;
                    case comboBoxResource:
                        return ToolbarMode.Active;
                    default:
                        throw new InvalidOperationException("Unexpected combobox selection");

                }
            }
            // Changing the index raises the combo's change event, which swaps the subviews when
            // not suppressed, and updateDetailsView then aligns the index and prompt with the
            // type/filter mode. Returning to Idle restores Standard or Advanced from
            // currentManagedView rather than always choosing types.
            set
            {
                if (value != CurrentSubview)
                {
                    switch (value)
                    {
                        case ToolbarMode.Active:
                            typeComboBox.SelectedIndex = comboBoxResource;
                            break;
                        case ToolbarMode.Idle:
                            if (currentManagedView == ViewMode.Standard)
                                typeComboBox.SelectedIndex = comboBoxType;
                            else
                                typeComboBox.SelectedIndex = comboBoxFilter;
                            break;
                        default:
                            throw new ArgumentException("value");
                    }

                    updateDetailsView();
                }
            }
        }

        /// <summary>
        /// Forces the combo index to agree with the current subview and ViewMode, and sets the
        /// lookup box's empty prompt to match.
        /// </summary>
        private void updateDetailsView()
        {
            if (CurrentSubview == ToolbarMode.Idle)
            {
                if (currentManagedView == ViewMode.Standard)
                {
                    typeComboBox.SelectedIndex = comboBoxType;
                    searchTypeBox.Properties.NullValuePrompt = "Select type";
                }
                else
                {
                    typeComboBox.SelectedIndex = comboBoxFilter;
                    searchTypeBox.Properties.NullValuePrompt = "Select filter";
                }
            }
            else
            {
                typeComboBox.SelectedIndex = comboBoxResource;
                searchTypeBox.Properties.NullValuePrompt = "Select resource";
            }
        }

        /// <summary>
        /// A change made while disableSearchEvents is zero comes from the user switching modes, so
        /// the presenter's filter selection is cleared. Changes made inside handlers keep it.
        /// </summary>
        internal ViewMode ViewMode
        {
            get { return currentManagedView; }
            set
            {
                if (currentManagedView != value)
                {
                    this.currentManagedView = value;
                    if (disableSearchEvents == 0)
                        typePresenter.TypeFilter = null;

                    updateDetailsView();
                }
            }
        }

		/// <summary>
		/// Bindings through which outer code routes detail sources to the type subview or the
		/// resource subview.
		/// </summary>
		internal ProcessingHost.DetailsSource TypeBinding
		{
			get {return this.typeBinding;}
		}

        internal ProcessingHost.DetailsSource ResourceBinding
        {
            get { return this.resourceBinding; }
        }

		protected override void OnVisibleLayout(EventArgs e)
		{
			base.OnVisibleLayout(e);
			updateLayout();
        }

		protected override void OnEnabledLayout(EventArgs e)
		{
			base.OnEnabledLayout(e);
			updateLayout();
        }

		/// <summary>
		/// Rebuilds the combo items (two or three, depending on SupportsResources) and lays the
		/// toolbar out from right to left: mode button, then navigator, then the lookup box in the
		/// remaining space. With the 900-pixel designer panel in type mode, the button X is 900 -
		/// 79 = 821, the navigator Left is 821 - 68 - 2 = 751, and the lookup box sits at X 86 with
		/// width 751 - 86 = 665. Without a button, rightPos stays at 900, giving a navigator Left
		/// of 830 and a width of 744.
		/// </summary>
		private void updateLayout()
		{
            updateTitle();
            
            this.typeComboBox.Visible = true;
			this.typeLabel.Visible = false;

			int leftPos = typeComboBox.Right + widgetSpace;
            bool showHdrButton = false;
            bool enableHdrButton = false;
            bool showSaveButton = false;
            bool enableSaveButton = false;

            string[] items;
            if (SupportsResources)
                items = new string[] { "Type:", "Filter:", "Resource:" };
            else
                items = new string[] { "Type:", "Filter:" };

			// If the resource entry was selected but resources are no longer supported (index 2
			// with only two items), fall back to the type entry.
			var selIndex = typeComboBox.SelectedIndex;
            if (selIndex >= items.Length)
                selIndex = comboBoxType;
            
			this.typeComboBox.Properties.Items.Clear();
            this.typeComboBox.Properties.Items.AddRange(items);
            this.typeComboBox.SelectedIndex = selIndex;

			int rightPos = panel1.Right;
            
			// Buttons appear only for the type/filter subview with a bound presenter. Both buttons
			// use the same right-edge slot, and only one of them is shown.
			if (CurrentSubview == ToolbarMode.Idle && typePresenter != null)
			{
                Rectangle r;
                if (ViewMode == ViewMode.Standard)
                {
                    // Set the button left-edge directly to the right border of the panel
                    r = showAllTypesButton.Bounds;
                    r.X = panel1.Right - r.Width;
                    showAllTypesButton.Bounds = r;

                    showHdrButton = true;
                    ManagedType managedType = typePresenter.SelectedType;
                    if (managedType != null)
                    {
                        // Enabled only for a selected type that is neither a value type nor an
                        // interface.
                        enableHdrButton = !managedType.IsValueType &&
                            !managedType.IsInterface;
                    }
                }
                else
                {
                    r = showAttachFilterButton.Bounds;
                    r.X = panel1.Right - r.Width;
                    showAttachFilterButton.Bounds = r;

                    showSaveButton = true;
                    TypeInstancesFilterDefinition filterDef = typePresenter.TypeFilter;
                    if (filterDef != null)
                    {
                        // Save is enabled when a persistable filter is selected whose definition
                        // does not already match an attached filter's definition.
                        var filters = Client.GetAttachedFilters();
                        bool isAttached = Array.Find(filters,
                            item => item.Filter.Definition.Equals(filterDef)) != null;
                        enableSaveButton = !isAttached && filterDef.IsPersistable;
                    }
                }

                rightPos = r.X;
			}

            this.showAllTypesButton.Visible = showHdrButton;
            this.showAllTypesButton.Enabled = enableHdrButton;

            this.showAttachFilterButton.Visible = showSaveButton;
            this.showAttachFilterButton.Enabled = enableSaveButton;

			// Right-align navigator
            rightNavigator.Left = (rightPos - rightNavigator.Width - widgetSpace);

			rightPos = rightNavigator.Left;

			Rectangle nameBounds = searchTypeBox.Bounds;

			// searchTypeBox should start where we can- label may not be
            // visible at left edge
			nameBounds.Width = rightPos - leftPos;
			nameBounds.X = leftPos;
            searchTypeBox.Bounds = nameBounds;
        }

        private void onNameIndexesUpdated(object sender, EventArgs e)
        {
            updateLayout();
        }

        /// <summary>
        /// Runs when the presenter's selection changes. The counter keeps the ViewMode changes
        /// below from clearing the presenter's filter, and keeps EditValue changes from sending the
        /// selection back out. A selected type forces Standard mode; a filter with no type forces
        /// Advanced.
        /// </summary>
        private void onViewUpdated(object sender, EventArgs e)
        {
            disableSearchEvents++;
            try
            {
                ManagedType managedType = typePresenter.SelectedType;
                TypeInstancesFilterDefinition filter = typePresenter.TypeFilter;
                bool rebuildList = false;
                if (managedType != null)
                {
                    if (ViewMode != ViewMode.Standard)
                    {
                        rebuildList = true;
                        ViewMode = ViewMode.Standard;
                    }
                }
                else if (filter != null && ViewMode != ViewMode.Advanced)
                {
                    rebuildList = true;
                    ViewMode = ViewMode.Advanced;
                }

                // The lookup list is rebuilt when the mode just changed, when the presenter now
                // exposes a different Types or TypeFilters instance, or when the filter is missing
                // from the bound rows. Otherwise only the displayed value moves.
                if (CurrentSubview == ToolbarMode.Idle)
                {
                    object newItem = null;
                    if (managedType != null)
                    {
                        newItem = new TypeItem(managedType, TypeNameFormatter.GetFullName(managedType));
                        if (this.currentManagedTypes != typePresenter.Types)
                            rebuildList = true;
                    }
                    else if (filter != null)
                    {
                        newItem = new FilterItem(filter);
                        if (this.currentFiltersDefs != typePresenter.TypeFilters
                            || this.typeNames == null || !this.typeNames.Contains((FilterItem)newItem))
                            rebuildList = true;
                    }

                    if (rebuildList)
                        updateViewAndNavLists();
                    else
                        searchTypeBox.EditValue = newItem;

                    updateNavButtonHints();
                    updateLayout();
                }
            }
            finally
            {
                disableSearchEvents--;
            }
        }

        /// <summary>
        /// Resource counterpart of onViewUpdated. It is ignored while the type/filter subview is
        /// shown, and switching the combo to resources later rebuilds the lists anyway.
        /// </summary>
        private void onResourceInfoUpdated(object sender, EventArgs e)
        {
            disableSearchEvents++;
            try
            {
                if (CurrentSubview == ToolbarMode.Active)
                {
                    if (this.currentResources != resourceSelection.Resources)
                        updateViewAndNavLists();
                    else
                    {
                        ResourceTracker.ComparedResourceInfo resourceInfo = resourceSelection.SelectedResource;
                        // Shows the selected resource, or clears the box when nothing is selected.
                        searchTypeBox.EditValue = resourceInfo != null ? new ResourceItem(resourceInfo.Resource) : null;
                    }

                    updateNavButtonHints();
                    updateTitle();
                }
            }
            finally
            {
                disableSearchEvents--;
            }
        }

		/// <summary>
		/// Recomputes both navigator positions in the snapshots with IndexOf, then has the
		/// navigator re-query its button states through NavigatorAdapter. A selected type takes
		/// precedence over a selected filter.
		/// </summary>
		private void updateNavButtonHints()
		{
			current_type_index = -1;
            ManagedType managedType = typePresenter.SelectedType;
            TypeInstancesFilterDefinition filterDefinition = typePresenter.TypeFilter;
            if (managedType != null)
                current_type_index = currentManagedTypes.IndexOf(managedType);
            else if (filterDefinition != null)
                current_type_index = currentFiltersDefs.IndexOf(filterDefinition);

			current_resource_index = -1;
			ResourceTracker.ComparedResourceInfo resourceInfo = resourceSelection.SelectedResource;
			if (resourceInfo != null)
			{
				UnmanagedResource resource = resourceInfo.Resource;
				current_resource_index = currentResources.IndexOf(resource);
			}

            rightNavigator.Buttons.UpdateButtonsState();
		}

		protected override void OnDataSourceChanged(EventArgs e)
		{
			base.OnDataSourceChanged(e);
            updateViewAndNavLists();
        }

		/// <summary>
		/// Takes fresh snapshots of all three collections, then refills the lookup box for the
		/// visible subview inside BeginUpdate/EndUpdate with events suppressed. It then sets the
		/// box's value to the current selection and shows the matching subview.
		/// </summary>
		private void updateViewAndNavLists()
		{
            if (Client == null)
                return;

            currentManagedTypes = typePresenter.Types;
            currentFiltersDefs = typePresenter.TypeFilters;
			this.currentResources = resourceSelection.Resources;
			updateNavButtonHints();
            disableSearchEvents++;
            
            try
			{
                searchTypeBox.Properties.BeginUpdate();
                // Cleared so that only filter mode leaves typeNames non-null.
                this.typeNames = null;

				switch (CurrentSubview)
				{
                    case ToolbarMode.Idle:
                        if (currentManagedView == ViewMode.Standard)
                        {
                            IList<TypeItem> types = getCurrentManagedTypes();
                            searchTypeBox.Properties.DataSource = types;

                            ManagedType managedType = typePresenter.SelectedType;
                            searchTypeBox.EditValue = managedType != null ? new TypeItem(managedType, TypeNameFormatter.GetFullName(managedType)) : null;
                        }
                        else
                        {
                            this.typeNames = getCurrentFilters();
                            searchTypeBox.Properties.DataSource = typeNames;

                            TypeInstancesFilterDefinition filterDef = typePresenter.TypeFilter;
                            searchTypeBox.EditValue = filterDef != null ? new FilterItem(filterDef) : null;
                            
                        }

                        typeView.Visible = true;
                        allocationView.Visible = false;

                        break;
                    case ToolbarMode.Active:
					    {
						    IList<ResourceItem> names = getResourceNames();
                            searchTypeBox.Properties.DataSource = names;

                            ResourceTracker.ComparedResourceInfo resourceInfo = resourceSelection.SelectedResource;
                            searchTypeBox.EditValue = resourceInfo != null ? new ResourceItem(resourceInfo.Resource) : null;

                            typeView.Visible = false;
                            allocationView.Visible = true;
					    }
					    break;
				}

                searchTypeBox.Properties.EndUpdate();
                updateLayout();
            }
			finally
			{
                disableSearchEvents--;
            }
        }

        /// <summary>
        /// Builds filter rows: the presenter's filters in their own order, then attached filters
        /// not already listed, sorted by name. A selected filter found in neither is inserted at
        /// the front so the box can display it. A row is added only when used.Add accepts it, with
        /// FilterItem equality on the definition.
        /// </summary>
        private IList<FilterItem> getCurrentFilters()
        {
            var attachedFilters = Client.GetAttachedFilters();
            List<FilterItem> items = new List<FilterItem>();

            CollectionHelpers.UniqueFilter<FilterItem> used = new CollectionHelpers.UniqueFilter<FilterItem>();
            foreach (var filterDef in currentFiltersDefs)
            {
                FilterItem item = new FilterItem(filterDef);
                if (used.Add(item))
                    items.Add(item);
            }

            var attachedItems = new List<FilterItem>();
            foreach(var attachedFilter in attachedFilters)
            {
                FilterItem item = new FilterItem(attachedFilter.Filter.Definition);
                if (used.Add(item))
                    attachedItems.Add(item);
            }

            attachedItems.Sort(CompareTypeNames);
            items.AddRange(attachedItems);
            
            var selectedFilter = typePresenter.TypeFilter;
            FilterItem selItem = null;
            if (selectedFilter != null)
            {
                selItem = new FilterItem(selectedFilter);
                if (!items.Contains(selItem))
                    items.Insert(0, selItem);
            }

            return items;
        }
        
        /// <summary>
        /// Builds type rows in three passes: the presenter's types in order, then compared snapshot
        /// types, then the current resource's managed types. GC-handle pseudo types are skipped
        /// unless showSystemTypes is set. Resource types are also skipped when they have an element
        /// type, are or contain generic parameters, or are interfaces. Duplicates (same Type) keep
        /// the first row.
        /// </summary>
        private IList<TypeItem> getCurrentManagedTypes()
        {
            var comparedTypes = SnapshotComparison.GetComparedTypes();

            List<TypeItem> items = new List<TypeItem>();

            CollectionHelpers.UniqueFilter<TypeItem> used = new CollectionHelpers.UniqueFilter<TypeItem>();

            foreach (var type in currentManagedTypes)
            {
                TypeItem item = new TypeItem(type, TypeNameFormatter.GetFullName(type));
                if (used.Add(item))
                    items.Add(item);
            }

            bool showSystemTypes = this.showSystemTypes;
            foreach (var comparedType in comparedTypes)
            {
                if (!comparedType.TypeInfo.IsGCHandlePseudoType || showSystemTypes)
                {
                    TypeItem item = new TypeItem(comparedType, TypeNameFormatter.GetFullName(comparedType.TypeInfo));
                    if (used.Add(item))
                        items.Add(item);
                }
            }

            if (this.CurrentResource != null)
            {
                foreach (var type in this.CurrentResource.GetManagedTypes())
                {
                    if (!type.IsGCHandlePseudoType || showSystemTypes)
                    {
                        if (!type.HasElementType &&
                            !type.IsGenericParameter &&
                            !type.ContainsGenericParameters &&
                            !type.IsInterface)
                        {
                            TypeItem item = new TypeItem(type, TypeNameFormatter.GetFullName(type));
                            if (used.Add(item))
                                items.Add(item);
                        }
                    }
                }
            }

            // Only the appended rows are sorted by name, so the leading block keeps the
            // presenter's order, which the navigator indexes follow. With 3 presenter types and 5
            // added rows, Sort(3, 5, ...) orders positions 3 to 7.
            int managedIndex = currentManagedTypes.Count;
            items.Sort(managedIndex, items.Count - managedIndex, new TypeItemComparer());

            return items;
        }

        /// <summary>
        /// Resource rows: the selection's resources first, in order, then compared resources not
        /// already listed. Only the appended part is sorted by display name.
        /// </summary>
        private IList<ResourceItem> getResourceNames()
        {
            var resourceInfos = SnapshotComparison.GetComparedResources();

            List<ResourceItem> items = new List<ResourceItem>();

            CollectionHelpers.UniqueFilter<ResourceItem> used = new CollectionHelpers.UniqueFilter<ResourceItem>();

            // Begin with all resource instances
            foreach (var resource in currentResources)
            {
                ResourceItem item = new ResourceItem(resource);
                if (used.Add(item))
                    items.Add(item);
            }

            foreach (var resourceInfo in resourceInfos)
            {
                ResourceItem item = new ResourceItem(resourceInfo.Resource);
                if (used.Add(item))
                    items.Add(item);
            }

            // Sort instances-added types
            int comparedIndex = currentResources.Count;
            items.Sort(comparedIndex, items.Count - comparedIndex, new ResourceItemComparer());

            return items;
        }

		/// <summary>
		/// Unsubscribes from the client's name-index updates using a new delegate for the same
		/// method, then disposes the designer components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (this.Client != null)
                    Client.NameIndexes.RemoveUpdatedHandler(new EventHandler(onNameIndexesUpdated));

				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Designer setup. panel1 is docked to the top as a 24-pixel toolbar, and typeView and
        /// allocationView share the same bounds below it, with one visible at a time. updateLayout
        /// replaces the combo's initial three items.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.showAllTypesButton = new DevExpress.XtraEditors.SimpleButton();
            this.searchTypeBox = new DevExpress.XtraEditors.LookUpEdit();
            this.typeComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.rightNavigator = new NavigatorControl();
            this.typeLabel = new System.Windows.Forms.Label();
            this.showAttachFilterButton = new DevExpress.XtraEditors.SimpleButton();
            this.typeView = new TypeDetailsControl();
            this.allocationView = new ResourceDetailsControl();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchTypeBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeComboBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.showAllTypesButton);
            this.panel1.Controls.Add(this.searchTypeBox);
            this.panel1.Controls.Add(this.typeComboBox);
            this.panel1.Controls.Add(this.rightNavigator);
            this.panel1.Controls.Add(this.typeLabel);
            this.panel1.Controls.Add(this.showAttachFilterButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(900, 24);
            this.panel1.TabIndex = 0;
            // 
            // showAllTypesButton
            // 
            this.showAllTypesButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.showAllTypesButton.Location = new System.Drawing.Point(821, 0);
            this.showAllTypesButton.Name = "showAllTypesButton";
            this.showAllTypesButton.Size = new System.Drawing.Size(79, 23);
            this.showAllTypesButton.TabIndex = 14;
            this.showAllTypesButton.Text = "Show derived";
            this.showAllTypesButton.Click += new System.EventHandler(this.showAllTypesButton_Click);
            // 
            // searchTypeBox
            // 
            this.searchTypeBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.searchTypeBox.Location = new System.Drawing.Point(86, 2);
            this.searchTypeBox.Name = "searchTypeBox";
            this.searchTypeBox.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.searchTypeBox.Properties.Columns.AddRange(new LookUpColumnInfo[] {
                new LookUpColumnInfo("Name", "Name")});
            this.searchTypeBox.Properties.DisplayMember = "Name";
            this.searchTypeBox.Properties.NullText = "";
            this.searchTypeBox.Properties.NullValuePrompt = "Select type";
            this.searchTypeBox.Properties.ShowHeader = false;
            this.searchTypeBox.Size = new System.Drawing.Size(659, 20);
            this.searchTypeBox.TabIndex = 13;
            this.searchTypeBox.EditValueChanged += new System.EventHandler(this.searchTypeBox_EditValueChanged);
            this.searchTypeBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.searchTypeBox_KeyPress);
            this.searchTypeBox.Popup += new System.EventHandler(this.searchTypeBox_Popup);
            this.searchTypeBox.CloseUp += new CloseUpEventHandler(this.searchTypeBox_CloseUp);
            // 
            // typeComboBox
            // 
            this.typeComboBox.Location = new System.Drawing.Point(0, 2);
            this.typeComboBox.Name = "typeComboBox";
            this.typeComboBox.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.typeComboBox.Properties.Items.AddRange(new object[] {
                "Type:",
                "Filter:",
                "Resource:"});
            this.typeComboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.typeComboBox.Size = new System.Drawing.Size(84, 20);
            this.typeComboBox.TabIndex = 12;
            this.typeComboBox.SelectedIndexChanged += new System.EventHandler(this.showManagedTypesComboChanged);
            // 
            // rightNavigator
            // 
            this.rightNavigator.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.rightNavigator.BorderStyle = BorderStyles.NoBorder;
            this.rightNavigator.Buttons.Append.Visible = false;
            this.rightNavigator.Buttons.CancelEdit.Visible = false;
            this.rightNavigator.Buttons.Edit.Visible = false;
            this.rightNavigator.Buttons.EndEdit.Visible = false;
            this.rightNavigator.Buttons.NextPage.Visible = false;
            this.rightNavigator.Buttons.PrevPage.Visible = false;
            this.rightNavigator.Buttons.Remove.Visible = false;
            this.rightNavigator.ButtonStyle = BorderStyles.UltraFlat;
            this.rightNavigator.Location = new System.Drawing.Point(747, 2);
            this.rightNavigator.Name = "rightNavigator";
            this.rightNavigator.Size = new System.Drawing.Size(68, 20);
            this.rightNavigator.TabIndex = 10;
            this.rightNavigator.Text = "rightNavigator";
            // 
            // typeLabel
            // 
            this.typeLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.typeLabel.Location = new System.Drawing.Point(0, 4);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(32, 14);
            this.typeLabel.TabIndex = 0;
            this.typeLabel.Text = "Type:";
            // 
            // showAttachFilterButton
            // 
            this.showAttachFilterButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.showAttachFilterButton.Image = ButtonImages.SaveFilter;
            this.showAttachFilterButton.Location = new System.Drawing.Point(821, 0);
            this.showAttachFilterButton.Name = "showAttachFilterButton";
            this.showAttachFilterButton.Size = new System.Drawing.Size(79, 23);
            this.showAttachFilterButton.TabIndex = 15;
            this.showAttachFilterButton.Text = "Save filter";
            this.showAttachFilterButton.Click += new System.EventHandler(this.showAttachFilterButton_Click);
            // 
            // typeView
            // 
            this.typeView.Location = new System.Drawing.Point(0, 22);
            this.typeView.Name = "typeView";
            this.typeView.Title = "Class Details";
            this.typeView.Size = new System.Drawing.Size(900, 482);
            this.typeView.TabIndex = 1;
            // 
            // allocationView
            // 
            this.allocationView.Location = new System.Drawing.Point(0, 22);
            this.allocationView.Name = "allocationView";
            this.allocationView.Size = new System.Drawing.Size(900, 482);
            this.allocationView.HiddenStackNotice = "Allocation call stack is hidden for the selected instance(s)";
            this.allocationView.TabIndex = 2;
            // 
            // ClassDetailsView
            // 
            this.Controls.Add(this.typeView);
            this.Controls.Add(this.allocationView);
            this.Controls.Add(this.panel1);
            this.Name = "ClassDetailsView";
            this.Title = "Class Details";
            this.Size = new System.Drawing.Size(900, 504);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.searchTypeBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeComboBox.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #region Control-related methods
		/// <summary>
		/// Each edit resets the sort order first. While the popup is open or an auto-search is in
		/// progress, selection waits for CloseUp; changes the view makes under the counter are
		/// ignored.
		/// </summary>
		private void searchTypeBox_EditValueChanged(object sender, EventArgs e)
        {
            updateBrowserSortOrder();

            if (searchTypeBox.IsPopupOpen || searchTypeBox.AutoSearchText.Length > 0)
                return;

            if (disableSearchEvents == 0)
            {
                selectManagedType(searchTypeBox.EditValue as TypeItem);
            }
       }

        /// <summary>
        /// Sends the row picked in the lookup box to SelectionManager along with the matching
        /// snapshot. When the argument is null, it falls back to reading a filter or resource row
        /// from the box's current value. If there is neither, nothing is selected.
        /// </summary>
        private void selectManagedType(TypeItem managedType)
        {
            if (managedType != null)
            {
                SelectionManager.SetSelectedType(managedType.Type, this.currentManagedTypes, false, true);
                return;
            }

            FilterItem item = searchTypeBox.EditValue as FilterItem;
            if (item != null)
            {
                SelectionManager.SetSelectedFilter(item.Filter, this.currentFiltersDefs, false, true);
                return;
            }

            ResourceItem resourceItem = searchTypeBox.EditValue as ResourceItem;
            if (resourceItem != null)
            {
                SelectionManager.SetSelectedResource(
                    resourceItem.Resource, this.currentResources, false, true);
            }
        }
		
		/// <summary>
		/// Maps the combo index to ViewMode; the resource index leaves ViewMode unchanged, so the
		/// type/filter choice survives. When not suppressed, it swaps subviews, rebuilds the lists
		/// and refreshes both bindings.
		/// </summary>
		private void showManagedTypesComboChanged(object sender, EventArgs e)
		{
            switch (typeComboBox.SelectedIndex)
            {
                case comboBoxType:
                    ViewMode = ViewMode.Standard;
                    break;
                case comboBoxFilter:
                    ViewMode = ViewMode.Advanced;
                    break;
            }

			if (disableSearchEvents == 0)
			{
                detailsTabChanged();
                updateViewAndNavLists();
                if (typeBinding != null)
				    typeBinding.Refresh();
				if (resourceBinding != null)
					resourceBinding.Refresh();
			}
		}

        /// <summary>
        /// Shows exactly one subview and lays it out under the toolbar, with the counter held so
        /// visibility changes do not trigger selection handlers.
        /// </summary>
        private void detailsTabChanged()
        {
            disableSearchEvents++;
            try
            {
                switch (CurrentSubview)
                {
                    case ToolbarMode.Active:
                        allocationView.Visible = true;
                        typeView.Visible = false;
                        break;
                    case ToolbarMode.Idle:
                        allocationView.Visible = false;
                        typeView.Visible = true;
                        break;
                    default:
                        throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                            "Unexpected subview '{0}'.", CurrentSubview));
                }

                layoutSubControl();
            }
            finally
            {
                disableSearchEvents--;
            }
        }

		/// <summary>
		/// Grays rows past the snapshot count, which are the rows appended from compared or
		/// resource data. With an empty snapshot nothing is grayed. With 3 managed types, rows 0 to
		/// 2 are normal and rows from 3 onward use ControlDark.
		/// </summary>
		private void searchTypeBox_DrawItem(object sender, ListBoxDrawItemEventArgs e)
		{
            int count;
            switch (CurrentSubview)
            {
                case ToolbarMode.Idle:
                    if (ViewMode == ViewMode.Standard)
                        count = currentManagedTypes.Count;
                    else
                        count = currentFiltersDefs.Count;
                    break;
                default:
                    count = currentResources.Count;
                    break;
            }

			bool grayText = (count > 0) && (e.Index >= count);
			e.Appearance.ForeColor = grayText ? SystemColors.ControlDark : SystemColors.WindowText;
		}

        /// <summary>
        /// With no typed search text the column is unsorted, so rows keep their built order. While
        /// the user is typing, the column sorts ascending.
        /// </summary>
        private void updateBrowserSortOrder()
        {
            if (searchTypeBox.AutoSearchText.Length == 0)
            {
                LookUpColumnInfo typeColumn = searchTypeBox.Properties.Columns[0];
                typeColumn.SortOrder = DevExpress.Data.ColumnSortOrder.None;
            }
            else
            {
                LookUpColumnInfo typeColumn = searchTypeBox.Properties.Columns[0];
                if (typeColumn.SortOrder != DevExpress.Data.ColumnSortOrder.Ascending)
                    typeColumn.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }
        }

        /// <summary>
        /// Commits the picked row unless the popup was cancelled.
        /// </summary>
        private void searchTypeBox_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e)
        {
            if (e.CloseMode != PopupCloseMode.Cancel)
            {
                selectManagedType(e.Value as TypeItem);
            }
            updateBrowserSortOrder();
        }

        private void searchTypeBox_Popup(object sender, EventArgs e)
        {
            updateBrowserSortOrder();
        }

        /// <summary>
        /// Typing starts an ascending sort. A '.' extends the auto-search text to the next dot in
        /// the current text. With text "System.Collections.Generic" and search text "Sys",
        /// IndexOf('.', 3) is 6, so the search text becomes "System". With no later dot, the whole
        /// text is used.
        /// </summary>
        private void searchTypeBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            LookUpColumnInfo typeColumn = searchTypeBox.Properties.Columns[0];
            if (typeColumn.SortOrder != DevExpress.Data.ColumnSortOrder.Ascending)
                typeColumn.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;

            if (e.KeyChar == '.')
            {
                string autoSearchText = searchTypeBox.AutoSearchText;
                int index = searchTypeBox.Text.IndexOf('.', autoSearchText.Length);
                if (index > 0)
                {
                    searchTypeBox.AutoSearchText = searchTypeBox.Text.Substring(0, index);
                }
                else
                {
                    searchTypeBox.AutoSearchText = searchTypeBox.Text;
                }
            }
        }

        private void showAllTypesButton_Click(object sender, EventArgs e)
        {
            this.typeView.NotifyStacksShown();
        }

        private void showAttachFilterButton_Click(object sender, EventArgs e)
        {
            this.typeView.NotifyStacksHidden();
        }
        #endregion

        /// <summary>
        /// Compares display names with String.CompareTo, which is culture-sensitive; this orders
        /// the attached filters.
        /// </summary>
        private static int CompareTypeNames(FilterItem a, FilterItem b)
        {
            return a.ToString().CompareTo(b.ToString());
        }

        /// <summary>
        /// Orders type rows by display name for the appended part of the list.
        /// </summary>
        private sealed class TypeItemComparer : IComparer<TypeItem>
        {
            public int Compare(TypeItem a, TypeItem b)
            {
                return a.ToString().CompareTo(b.ToString());
            }
        }

        /// <summary>
        /// Lookup row for a managed type. Name is the display member, and equality uses only Type,
        /// so rows from different sources with the same type count as duplicates.
        /// </summary>
        private sealed class TypeItem : IEquatable<TypeItem>
        {
            internal readonly ManagedType Type;
            /// <summary>
            /// Set only by the constructor that takes compared type info; otherwise null.
            /// </summary>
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

            #region IEquatable<TypeItem> Members

            public bool Equals(TypeItem other)
            {
                return other != null && this.Type == other.Type;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as TypeItem);
            }

            public override int GetHashCode()
            {
                return this.Type.GetHashCode();
            }
            #endregion
        }

        /// <summary>
        /// The object class used for binding to the name combo-box lookups
        /// </summary>
        private sealed class FilterItem : IEquatable<FilterItem>
        {
            /// <summary>
            /// Lookup row for an instance filter, displayed by the filter's name.
            /// </summary>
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
                get { return this.Filter.Name; }
            }

            #region IEquatable<FilterItem> Members

            /// <summary>
            /// Equality defers to the filter definition's Equals. This drives deduplication and the
            /// Contains checks in onViewUpdated and getCurrentFilters.
            /// </summary>
            public bool Equals(FilterItem other)
            {
                return other != null && this.Filter.Equals(other.Filter);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as FilterItem);
            }

            public override int GetHashCode()
            {
                return this.Filter.GetHashCode();
            }
            #endregion
        }
        /// <summary>
        /// The object class used for binding to the lookups
        /// </summary>
        private sealed class ResourceItem : IEquatable<ResourceItem>
        {
            /// <summary>
            /// Lookup row for an unmanaged resource, displayed through the resource's ToString.
            /// </summary>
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
                get { return this.Resource.ToString(); }
            }

            #region IEquatable<ResourceItem> Members

            /// <summary>
            /// Two rows are equal when they hold the same resource by ==.
            /// </summary>
            public bool Equals(ResourceItem other)
            {
                return other != null && this.Resource == other.Resource;
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as ResourceItem);
            }

            public override int GetHashCode()
            {
                return this.Resource.GetHashCode();
            }
            #endregion
        }

        /// <summary>
        /// Orders resource rows by display name. A null on either side compares as equal.
        /// </summary>
        private sealed class ResourceItemComparer : IComparer<ResourceItem>
        {
            public int Compare(ResourceItem a, ResourceItem b)
            {
                if (a != null && b != null)
                    return a.ToString().CompareTo(b.ToString());
                else
                    return 0;
            }
        }

        /// <summary>
        /// Adapts this view to the navigator: counts and positions come from the snapshot for the
        /// visible subview's list.
        /// </summary>
        private sealed class NavigatorAdapter : INavigatableControl
        {
            private ClassDetailsView owner;

            internal NavigatorAdapter(ClassDetailsView owner)
            {
                this.owner = owner;
            }

            public int ItemCount
            {
                get
                {
                    if (owner.CurrentSubview == ToolbarMode.Idle)
                    {
                        if (owner.ViewMode == ViewMode.Standard)
                            return owner.currentManagedTypes.Count;
                        else
                            return owner.currentFiltersDefs.Count;
                    }
                    else
                    {
                        return owner.currentResources.Count;
                    }
                }
            }

            public void RemoveNavigator(INavigatorOwner navigatorOwner)
            {
            }

            /// <summary>
            /// With CurrentIndex -1 (nothing selected) and 5 items, First and Prev are disabled and
            /// Next and Last are enabled. At index 4, Next and Last are disabled because 5 &lt; 5
            /// fails.
            /// </summary>
            public bool IsActionEnabled(NavigatorButtonType buttonType)
            {
                switch (buttonType)
                {
                    case NavigatorButtonType.First:
                    case NavigatorButtonType.Prev:
                        return CurrentIndex > 0;
                    case NavigatorButtonType.Next:
                    case NavigatorButtonType.Last:
                        return CurrentIndex + 1 < ItemCount;
                    default:
                        return false;
                }
            }

            public void AddNavigator(INavigatorOwner navigatorOwner)
            {
            }

            public int CurrentIndex
            {
                get
                {
                    if (owner.CurrentSubview == ToolbarMode.Idle)
                        return owner.current_type_index;
                    else
                        return owner.current_resource_index;
                }

            }

            int INavigatableControl.Position
            {
                get { return CurrentIndex; }
            }

            int INavigatableControl.RecordCount
            {
                get { return ItemCount; }
            }

            /// <summary>
            /// Computes a target index and, when it is non-negative, stores it and selects that
            /// item through SelectionManager with the matching snapshot. From index -1 with 5
            /// items, Next targets 0 and Last targets 4. Prev at index 0 leaves -1 and does
            /// nothing.
            /// </summary>
            public void DoAction(NavigatorButtonType buttonType)
            {
                int targetIndex = -1;
                switch (buttonType)
                {
                    case NavigatorButtonType.First:
                        targetIndex = 0;
                        break;
                    case NavigatorButtonType.Prev:
                        if (CurrentIndex > 0)
                            targetIndex = CurrentIndex - 1;
                        break;
                    case NavigatorButtonType.Next:
                        if (CurrentIndex + 1 < ItemCount)
                            targetIndex = CurrentIndex + 1;
                        break;
                    case NavigatorButtonType.Last:
                        if (CurrentIndex + 1 < ItemCount)
                            targetIndex = ItemCount - 1;
                        break;
                }

                if (targetIndex >= 0)
                {
                    if (owner.CurrentSubview == ToolbarMode.Idle)
                    {
                        owner.current_type_index = targetIndex;
                        if (owner.ViewMode == ViewMode.Standard)
                        {
                            ManagedType type = owner.currentManagedTypes[targetIndex];
                            owner.SelectionManager.SetSelectedType(type, owner.currentManagedTypes, true, true);
                        }
                        else
                        {
                            TypeInstancesFilterDefinition filter = owner.currentFiltersDefs[targetIndex];
                            owner.SelectionManager.SetSelectedFilter(filter, owner.currentFiltersDefs, true, true);
                        }
                    }
                    else
                    {
                        owner.current_resource_index = targetIndex;
                        UnmanagedResource resource = owner.currentResources[targetIndex];
                        owner.SelectionManager.SetSelectedResource(resource, owner.currentResources, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Binding tied to one subview. Activating it switches the owner to that subview before
        /// base activation, and it reports active only while that subview is shown.
        /// </summary>
        private sealed class SubviewBinding : BindingBase
        {
            private ClassDetailsView owner;
            private ToolbarMode mode;

            internal SubviewBinding(ClassDetailsView owner, ToolbarMode mode, ProcessingHost.DetailsSource source)
                : base(source)
            {
                this.owner = owner;
                this.mode = mode;
            }

            public override void Activate()
            {
                owner.CurrentSubview = mode;
                base.Activate();
            }

            public override bool IsActive
            {
                get { return base.IsActive && owner.CurrentSubview == mode; }
            }
        }
    }
}

/*
 * Shows the details of one profiled instance, either a managed type instance or an unmanaged
 * resource instance, in a grid for the active mode. A mode combo box, visible only while docked,
 * picks the mode. A second combo box lists the compared types or resources, and choosing one
 * selects that entry's first instance. The instance combo box and the navigator step through the
 * ids held in the selection service's collection for that mode. UpdateInstanceComboBox refills the
 * type or resource list and then calls UpdateInstanceList, which rebuilds the instance list and
 * the navigator positions; the docking and mode handlers decide which grid is shown before calling
 * it. Every programmatic change to a combo box is wrapped in mInstanceChangeLock, so the
 * SelectedIndexChanged handlers do not feed that change back into the selection services.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace App.Profiling.Ui
{
    /// <summary>
    /// Detail view with two modes, Type and Resource. Both grids sit in the same bounds and only
    /// the grid for the current ViewMode is visible.
    /// </summary>
    public class InstanceDetailsView : ProfilerViewBase
    {
        /// <summary>
        /// Names longer than this are cut to 30 characters and "..." is appended, so a 45-character
        /// name becomes a 33-character title part.
        /// </summary>
        private const int TITLE_NAME_MAX_LENGTH = 30;

        /// <summary>
        /// Chunk size passed to InstanceManager each time the instance combo box is filled with
        /// ids.
        /// </summary>
        private const int INSTANCE_CHUNK_SIZE = 5000;

        private const int TYPE_MODE_INDEX = 0;
        private const int RESOURCE_MODE_INDEX = 1;

        /// <summary>
        /// Position of the selected type instance in mTypeInstanceIds, or -1 when nothing is
        /// selected or the id is not in the collection. The navigator adapter reads it as its
        /// current position.
        /// </summary>
        private int mTypeInstanceIndex = -1;
        private int mResourceInstanceIndex = -1;

        /// <summary>
        /// Holds the same reference as TypeSelection.Instances. UpdateInstanceList compares the two
        /// by reference to detect a new collection, and a new one also clears mLoaderManagedType.
        /// </summary>
        private AppServices.TypeInstanceCollection mTypeInstanceIds = AppServices.TypeInstanceCollection.Empty;
        private AppServices.ResourceInstanceCollection mResourceInstanceIds = AppServices.ResourceInstanceCollection.Empty;

        /// <summary>
        /// Set while this class changes combo selections itself. The SelectedIndexChanged handlers
        /// check it and ignore those changes instead of pushing them back into the selection
        /// services.
        /// </summary>
        private bool mInstanceChangeLock;
        private bool mLoadInstancesOnEnter;
        /// <summary>
        /// Type whose instances currently fill the instance combo box. While it matches the
        /// selected type, UpdateInstanceList only moves the selection and skips the refetch.
        /// </summary>
        private ManagedType mLoaderManagedType;
        /// <summary>
        /// Resource whose instances currently fill the instance combo box, used the same way as
        /// mLoaderManagedType in Resource mode.
        /// </summary>
        private UnmanagedResource mLoadedResource;
        /// <summary>
        /// Horizontal gap kept between the left-hand control and mInstanceComboBox whenever
        /// DockChanged moves the combo box.
        /// </summary>
        private int mControlPadding;
        private SubviewPage mViewMode;
        private SubviewPage mViewModeRes;

        public InstanceDetailsView()
        {
            this.InitializeComponent();
            // Measured right after InitializeComponent, while the designer positions are still in
            // place: 86 - (0 + 84) = 2 pixels.
            this.mControlPadding = this.mInstanceComboBox.Left - this.mInstanceModeButton.Right;

            // The lock keeps OnInstanceModeComboBoxItem_Changed from running for the initial
            // selection of Type mode.
            this.mInstanceChangeLock = true;
            this.mInstanceModeButton.SelectedIndex = 0;
            this.mInstanceChangeLock = false;

            mInstanceTypeButton.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(OnInstanceType_DrawItem);
            // The adapter reports the count and position of the active mode's instance collection
            // to the navigator buttons.
            mInstanceNavigator.NavigatableControl = new NavigatorAdapter(this);
        }

        /// <summary>
        /// Greys out instance items whose index is at or past the collection count. For example,
        /// with 3 ids in the collection and 5 combo items, items 3 and 4 are drawn in ControlDark.
        /// These are the fetched ids appended after the collection, which the navigator cannot
        /// reach. When the collection is empty, every item uses WindowText.
        /// </summary>
        void OnInstanceType_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            int itemCount;

            if (ViewMode == ViewKind.Type)
                itemCount = mTypeInstanceIds.Count;
            else
                itemCount = mResourceInstanceIds.Count;

            if (itemCount > 0 && e.Index >= itemCount)
            {
                e.Appearance.ForeColor = SystemColors.ControlDark;
            }
            else
            {
                e.Appearance.ForeColor = SystemColors.WindowText;
            }
        }

        /// <summary>
        /// Only the type grid receives the snapshot and the tooltip controller.
        /// </summary>
        internal void ShowToolTip(ProfilerSnapshot snapshot, DevExpress.Utils.ToolTipController toolTipController)
        {
            typeInstanceGrid.SetProfilerSnapshot(snapshot, toolTipController);
        }

        /// <summary>
        /// Creates one SubviewPage per mode over the same state. The type page goes to the type
        /// grid's presenters and the resource page is bound to the resource grid. Both pages stay
        /// null until this runs.
        /// </summary>
        public override void BindSource(AppServices.ProfilerState state)
        {
            mViewMode = new SubviewPage(this, ViewKind.Type, state);
            typeInstanceGrid.UpdatePresenters(mViewMode);

            mViewModeRes = new SubviewPage(this, ViewKind.Resource, state);
            resourceInstanceGrid.BindSource(mViewModeRes);
        }

        /// <summary>
        /// Rebuilds the instance list and the title whenever the instance set changes.
        /// </summary>
        private void OnInstancesChanged(object sender, AppServices.ItemEventArgs e)
        {
            this.UpdateInstanceList(true);
            this.UpdateTitle();
        }

        /// <summary>
        /// Reacts only while the mode combo box is at index 0 (Type). A type change that happens in
        /// Resource mode is ignored here.
        /// </summary>
        private void OnSelectedTypeChanged(object sender, EventArgs e)
        {
            if (mInstanceModeButton.SelectedIndex == 0)
            {
                this.SetManagedType(TypeSelection.SelectedType);
                this.UpdateInstanceList(true);
            }
        }

        private void OnSelectedInstanceChanged(object sender, EventArgs e)
        {
            this.UpdateInstanceList(true);
            this.UpdateTitle();
        }

        private void OnSelectedResourceChanged(object sender, EventArgs e)
        {
            if (ViewMode == ViewKind.Resource)
            {
                // The lock lets the combo box mirror the selected resource without
                // OnInstanceComboBox_SelectedIndexChanged jumping to that resource's first
                // instance.
                this.mInstanceChangeLock = true;
                if (ResourceSelection.SelectedResource != null)
                {
                    mInstanceComboBox.SelectedItem = InstanceManager.GetComparedResource(ResourceSelection.SelectedResource);
                }
                else
                {
                    mInstanceComboBox.SelectedItem = null;
                }
                this.mInstanceChangeLock = false;
                this.UpdateInstanceList(true);
            }
        }

        /// <summary>
        /// Updates the navigator positions from the current selection.
        /// </summary>
        private void UpdateNavigatorIndices()
        {
            // The index stays -1 if the selected id is missing from the collection. With -1, First
            // and Prev are disabled, and Next moves to index 0 because 0 < count.
            mTypeInstanceIndex = -1;
            TypeInstance typeInstance = TypeSelection.SelectedInstance;
            if (typeInstance != null)
            {
                TypeInstanceId instanceId = typeInstance.InstanceId;
                mTypeInstanceIndex = mTypeInstanceIds.IndexOf(instanceId);
            }

            mResourceInstanceIndex = -1;
            ResourceInstanceBase resourceInstance = ResourceSelection.SelectedInstance;
            if (resourceInstance != null)
            {
                ResourceInstanceId instanceId = resourceInstance.InstanceId;
                mResourceInstanceIndex = mResourceInstanceIds.IndexOf(instanceId);
            }

            // The buttons re-query the adapter, so they must refresh after both indexes are
            // updated.
            mInstanceNavigator.Buttons.UpdateButtonsState();
        }

        protected override void OnHandleLayout(EventArgs e)
        {
            // Layout passes and docking changes both lead here, so the controls keep following the
            // docking state.
            base.OnHandleLayout(e);
            this.DockChanged();
        }

        protected override void OnLayoutPerformed(EventArgs e)
        {
            // Same as OnHandleLayout: re-applies the docked or undocked arrangement after each
            // layout.
            base.OnLayoutPerformed(e);
            this.DockChanged();
        }

        /// <summary>
        /// Called whenever the docking state changes.
        /// </summary>
        private void DockChanged()
        {
            // Left edge where mInstanceComboBox must start: right after the mode combo box when
            // docked, or after the "Type:" label when undocked.
            int startOfChangeIndex;
            if (IsDocked)
            {
                mInstanceModeButton.Visible = true;
                mInstanceTypeLabel.Visible = false;

                startOfChangeIndex = this.mInstanceModeButton.Right + this.mControlPadding;
            }
            else
            {
                mInstanceModeButton.Visible = false;
                mInstanceTypeLabel.Visible = true;

                this.mInstanceChangeLock = true;
                // While undocked the mode combo box is hidden, so Type mode is forced. The lock
                // suppresses the mode handler, and the calls at the end of this method refresh the
                // view instead.
                mInstanceModeButton.SelectedIndex = 0;
                this.mInstanceChangeLock = false;

                startOfChangeIndex = this.mInstanceTypeLabel.Right
                    + this.mControlPadding;
            }

            // Moves the left edge while keeping the right edge fixed. For example, with Right at
            // 652 and a start of 90, the width becomes 562 and X becomes 90.
            if (this.mInstanceComboBox.Left != startOfChangeIndex)
            {
                System.Drawing.Rectangle bounds = this.mInstanceComboBox.Bounds;
                bounds.Width = this.mInstanceComboBox.Right - startOfChangeIndex;
                bounds.X = startOfChangeIndex;
                this.mInstanceComboBox.Bounds = bounds;
            }

            this.UpdateActiveView();
            this.UpdateInstanceComboBox();
        }

        /// <summary>
        /// Mode is read straight from the mode combo box, and any index other than 0 counts as
        /// Resource.
        /// </summary>
        internal ViewKind ViewMode
        {
            get
            {
                if (mInstanceModeButton.SelectedIndex != 0)
                {
                    return ViewKind.Resource;
                }
                else
                {
                    return ViewKind.Type;
                }
            }
            set
            {
                // Setting the same mode does nothing. Changing the index fires
                // OnInstanceModeComboBoxItem_Changed, which refreshes the view because this setter
                // does not take the lock. Any other ViewKind throws.
                if (value != ViewMode)
                {
                    ViewKind viewMode = value;
                    switch (viewMode)
                    {
                        case ViewKind.Resource:
                            mInstanceModeButton.SelectedIndex = 1;
                            break;
                        case ViewKind.Type:
                            mInstanceModeButton.SelectedIndex = 0;
                            break;
                        default:
                            throw new ArgumentException("value");
                    }
                }
            }
        }

        /// <summary>
        /// State page for Type mode created in BindSource; it is null before then.
        /// </summary>
        internal AppServices.ProfilerState TypeSubview
        {
            get { return mViewMode; }
        }

        internal AppServices.ProfilerState ResourceSubview
        {
            get { return mViewModeRes; }
        }

        /// <summary>
        /// Fills the instance list used for selection and navigation.
        /// </summary>
        private void UpdateInstanceList(bool currentOnly)
        {
            // A new collection object from the service means the cached resource list no longer
            // matches, so clearing mLoadedResource forces a refetch below.
            if (!object.ReferenceEquals(ResourceSelection.Instances, mResourceInstanceIds))
            {
                mResourceInstanceIds = ResourceSelection.Instances;
                mLoadedResource = null;
            }

            if (!object.ReferenceEquals(TypeSelection.Instances, mTypeInstanceIds))
            {
                mTypeInstanceIds = TypeSelection.Instances;
                mLoaderManagedType = null;
            }

            currentOnly = false;

            // Only the selection for the current mode is used. The other one stays null, so its
            // branch is skipped.
            bool typeMode = ViewMode == ViewKind.Type;
            ManagedType managedType = typeMode ? TypeSelection.SelectedType : null;
            UnmanagedResource resource = !typeMode ? ResourceSelection.SelectedResource : null;

            // The finally block releases the lock and EndUpdate and recomputes the navigator
            // indexes, on the early returns as well.
            this.mInstanceChangeLock = true;
            mInstanceTypeButton.Properties.BeginUpdate();
            try
            {
                if (typeMode)
                {
                    // Fast path: the combo box already holds this type's ids, so only the selected
                    // item is synced to the current instance.
                    if (managedType != null && object.ReferenceEquals(mLoaderManagedType, managedType))
                    {
                        if (TypeSelection.SelectedInstance != null)
                        {
                            mInstanceTypeButton.SelectedItem = TypeSelection.SelectedInstance.InstanceId;
                        }
                        else
                        {
                            mInstanceTypeButton.SelectedIndex = -1;
                        }
                        return;
                    }
                }
                else if (resource != null && object.ReferenceEquals(mLoadedResource, resource))
                {
                    if (ResourceSelection.SelectedInstance != null)
                    {
                        mInstanceTypeButton.SelectedItem = ResourceSelection.SelectedInstance.InstanceId;
                    }
                    else
                    {
                        mInstanceTypeButton.SelectedIndex = -1;
                    }
                    return;
                }

                // Full rebuild. The cached markers are cleared first and set again only after the
                // items are added, so a fetch that throws leaves them null and the next call tries
                // again.
                mInstanceTypeButton.Properties.Items.Clear();
                mLoadInstancesOnEnter = false;
                mLoaderManagedType = null;
                mLoadedResource = null;

                if (managedType != null)
                {
                    if (currentOnly)
                    {
                        if (TypeSelection.SelectedInstance != null)
                        {
                            mInstanceTypeButton.Properties.Items.Add(TypeSelection.SelectedInstance.InstanceId);
                            mInstanceTypeButton.SelectedIndex = 0;
                        }
                        else
                        {
                            mInstanceTypeButton.SelectedIndex = -1;
                        }
                        mLoadInstancesOnEnter = true;
                    }
                    else
                    {
                        RetrievedInstances retInstances;
                        TypeInstanceId currentId = TypeSelection.SelectedInstance != null
                            ? TypeSelection.SelectedInstance.InstanceId
                            : TypeInstanceId.Empty;
                        // Fetches up to INSTANCE_CHUNK_SIZE ids for the type, passing the selected
                        // id. The id is Empty when nothing is selected.
                        TypeInstanceId[] instanceIds = InstanceManager.GetTypeInstances(
                            managedType, true, INSTANCE_CHUNK_SIZE, currentId, out retInstances);

                        // When the service's collection is empty, the fetched ids become the
                        // navigation collection, so the navigator and the greying use them.
                        if (mTypeInstanceIds.Count == 0)
                        {
                            mTypeInstanceIds = new AppServices.TypeInstanceCollection(instanceIds);
                        }

                        // Merges the lists: collection entries first in their own order, then
                        // fetched ids not already present. The filter is checked before each
                        // append, so duplicates are skipped.
                        v.UniqueItemFilter<TypeInstanceId> addedIds = new v.UniqueItemFilter<TypeInstanceId>();
                        ArrayList items = new ArrayList(instanceIds.Length);
                        for (int index = 0; index < mTypeInstanceIds.Count; index++)
                        {
                            TypeInstanceId id = mTypeInstanceIds[index];
                            items.Add(id);
                            addedIds.Add(id);
                        }

                        for (int index = 0; index < instanceIds.Length; index++)
                        {
                            TypeInstanceId id = instanceIds[index];
                            if (!addedIds.Contains(id))
                            {
                                items.Add(id);
                                addedIds.Add(id);
                            }
                        }

                        // Only the appended part is sorted, using the ids' default comparison, so
                        // combo index i equals collection index i for every i below sortStart. For
                        // example, collection [7,3] and fetch [5,3,1] give [7,3,5,1], which sorts
                        // from index 2 to [7,3,1,5].
                        int sortStart = mTypeInstanceIds.Count;
                        items.Sort(sortStart, items.Count - sortStart, null);
                        mInstanceTypeButton.Properties.Items.AddRange(items);
                        mLoaderManagedType = managedType;

                        if (TypeSelection.SelectedInstance != null)
                        {
                            mInstanceTypeButton.SelectedItem = TypeSelection.SelectedInstance.InstanceId;
                        }
                        else
                        {
                            mInstanceTypeButton.SelectedItem = null;
                        }
                    }
                }
                else if (resource != null)
                {
                    if (currentOnly)
                    {
                        if (ResourceSelection.SelectedInstance != null)
                        {
                            mInstanceTypeButton.Properties.Items.Add(ResourceSelection.SelectedInstance.InstanceId);
                            mInstanceTypeButton.SelectedIndex = 0;
                        }
                        mLoadInstancesOnEnter = true;
                    }
                    else
                    {
                        RetrievedInstances retInstances;
                        ResourceInstanceId currentId = ResourceSelection.SelectedInstance != null
                            ? ResourceSelection.SelectedInstance.InstanceId
                            : ResourceInstanceId.Empty;
                        ResourceInstanceId[] instanceIds = InstanceManager.GetResourceInstances(
                            resource, INSTANCE_CHUNK_SIZE, currentId, out retInstances);

                        // Same seeding as the type branch: an empty resource collection takes the
                        // fetched ids.
                        if (mResourceInstanceIds.Count == 0)
                        {
                            mResourceInstanceIds = new AppServices.ResourceInstanceCollection(instanceIds);
                        }

                        v.UniqueItemFilter<ResourceInstanceId> addedIds = new v.UniqueItemFilter<ResourceInstanceId>();
                        ArrayList items = new ArrayList(instanceIds.Length);
                        for (int index = 0; index < mResourceInstanceIds.Count; index++)
                        {
                            items.Add(mResourceInstanceIds[index]);
                            addedIds.Add(mResourceInstanceIds[index]);
                        }

                        for (int index = 0; index < instanceIds.Length; index++)
                        {
                            ResourceInstanceId id = instanceIds[index];
                            if (!addedIds.Contains(id))
                            {
                                addedIds.Add(id);
                                items.Add(id);
                            }
                        }

                        // As in the type branch, the collection prefix keeps its navigation order
                        // and only the extra ids are sorted.
                        int sortStart = mResourceInstanceIds.Count;
                        items.Sort(sortStart, items.Count - sortStart, null);
                        mInstanceTypeButton.Properties.Items.AddRange(items);
                        mLoadedResource = resource;

                        // Selection here is driven by currentId. An Empty id leaves the combo box
                        // without a selected item.
                        if (currentId != ResourceInstanceId.Empty)
                        {
                            mInstanceTypeButton.SelectedItem = currentId;
                        }
                        else
                        {
                            mInstanceTypeButton.SelectedItem = null;
                        }
                    }
                }
            }
            finally
            {
                this.UpdateNavigatorIndices();
                this.mInstanceChangeLock = false;
                mInstanceTypeButton.Properties.EndUpdate();
            }
        }

        /// <summary>
        /// Refills the type or resource list for the current mode under the lock, then rebuilds the
        /// instance list once the lock is released.
        /// </summary>
        private void UpdateInstanceComboBox()
        {
            this.mInstanceChangeLock = true;
            this.mInstanceComboBox.Properties.BeginUpdate();
            this.mInstanceComboBox.Properties.Items.Clear();
            if (ViewMode == ViewKind.Type)
            {
                ManagedType comparedType = TypeSelection.SelectedType;
                NameProvider nameProvider = this.NameProvider;
                ComparedSingleTypeInfo[] typeList = InstanceManager.GetComparedTypes();
                // Each compared type becomes an item labelled with its full name. The items are
                // then sorted by that label.
                TypeListItem[] ItemList = System.Array.ConvertAll(
                    typeList,
                    compInfo => new TypeListItem(
                            compInfo.TypeInfo,
                            nameProvider.GetFullName(compInfo.TypeInfo)));
                Array.Sort(ItemList, CompareToString);
                this.mInstanceComboBox.Properties.Items.AddRange(ItemList);
                // Re-selects the selected type. The type is appended if it is not among the
                // compared types, so the combo box can still show it.
                this.SetManagedType(comparedType);
                typeInstanceGrid.Visible = true;
                resourceInstanceGrid.Visible = false;
            }
            else
            {
                UnmanagedResource loadedResource = ResourceSelection.SelectedResource;
                ComparedResourceInfo[] ItemList = InstanceManager.GetComparedResources();
                Array.Sort(ItemList, new ResourceInfoComparer());
                this.mInstanceComboBox.Properties.Items.AddRange(ItemList);
                // Maps the selected resource to its compared entry so that entry is shown as
                // selected.
                this.mInstanceComboBox.SelectedItem = InstanceManager.GetComparedResource(loadedResource);
                resourceInstanceGrid.Visible = true;
                typeInstanceGrid.Visible = false;
            }
            this.mInstanceComboBox.Properties.EndUpdate();
            this.mInstanceChangeLock = false;
            this.UpdateInstanceList(true);
        }

        /// <summary>
        /// Only acts in Type mode. A null type clears the selection. TypeListItem equality uses
        /// TargetType only, so Contains finds an existing entry even though the item is a new
        /// object.
        /// </summary>
        private void SetManagedType(ManagedType type)
        {
            if (ViewMode == ViewKind.Type)
            {
                this.mInstanceChangeLock = true;
                TypeListItem item = type != null ?
                    new TypeListItem(type, NameProvider.GetFullName(type)) : null;
                if (type != null && !this.mInstanceComboBox.Properties.Items.Contains(item))
                {
                    this.mInstanceComboBox.Properties.Items.Add(item);
                }

                mInstanceComboBox.SelectedItem = item;
                this.mInstanceChangeLock = false;
            }
        }

        /// <summary>
        /// Builds the title from the current mode's selected instance and shortens long names. It
        /// falls back to "Instance details" when that mode has nothing selected.
        /// </summary>
        private void UpdateTitle()
        {
            bool hasTitle = false;
            if (ViewMode == ViewKind.Type)
            {
                TypeInstance typeInstance = TypeSelection.SelectedInstance;
                if (typeInstance != null)
                {
                    string name = NameProvider.GetNestedName(typeInstance.ManagedType);
                    if (name.Length > TITLE_NAME_MAX_LENGTH)
                    {
                        name = name.Substring(0, TITLE_NAME_MAX_LENGTH) + "...";
                    }
                    Title = System.String.Format(CultureHelper.FormatCulture,
                        "Type instance details - {0} ({1})",
                        typeInstance.InstanceId, name);
                    hasTitle = true;
                }
            }
            else
            {
                ResourceInstanceBase resourceInstance = ResourceSelection.SelectedInstance;
                if (resourceInstance != null)
                {
                    string name = resourceInstance.Resource.ResourceName;
                    if (name.Length > TITLE_NAME_MAX_LENGTH)
                    {
                        name = name.Substring(0, TITLE_NAME_MAX_LENGTH) + "...";
                    }
                    Title = System.String.Format(
                        CultureHelper.FormatCulture,
                        "Resource instance details - {0} ({1})",
                        resourceInstance.ToString(), name);
                    hasTitle = true;
                }
            }

            if (!hasTitle)
            {
                Title = "Instance details";
            }
        }

        /// <summary>
        /// The runtime type of the selected item decides which navigation call runs. The mode's
        /// instance collection is passed along with the chosen id.
        /// </summary>
        private void OnInstanceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.mInstanceChangeLock)
            {
                if (mInstanceTypeButton.SelectedItem is TypeInstanceId)
                {
                    TypeInstanceId instance = (TypeInstanceId)mInstanceTypeButton.SelectedItem;

                    InstanceNavigation.SetTypeInstance(instance, mTypeInstanceIds, false, true);
                }
                else if (mInstanceTypeButton.SelectedItem is ResourceInstanceId)
                {
                    ResourceInstanceId instance = (ResourceInstanceId)mInstanceTypeButton.SelectedItem;

                    InstanceNavigation.SetResourceInstance(
                        instance,
                        mResourceInstanceIds,
                        false,
                        true);
                }
            }
        }

        /// <summary>
        /// Choosing a type or resource jumps to its first instance. If it has no instances, the
        /// type or resource itself is selected and the instance is cleared with Empty. Clearing the
        /// combo box clears the instance.
        /// </summary>
        private void OnInstanceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mInstanceChangeLock)
            {
                return;
            }

            if (ViewMode == ViewKind.Type)
            {
                TypeListItem comparedItem = this.mInstanceComboBox.SelectedItem as TypeListItem;
                if (comparedItem != null)
                {
                    TypeInstanceId[] typeInstances = InstanceManager.GetTypeInstances(comparedItem.TargetType, true);
                    if (typeInstances.Length > 0)
                    {
                        InstanceSelection.SelectTypeInstance(typeInstances[0], false, true);
                    }
                    else
                    {
                        TypeSelection.SelectedType = comparedItem.TargetType;
                        InstanceSelection.SelectTypeInstance(TypeInstanceId.Empty, false, true);
                    }
                }
                else
                {
                    InstanceSelection.SelectTypeInstance(TypeInstanceId.Empty, false, true);
                }
            }
            else
            {
                ComparedResourceInfo comparedItem = mInstanceComboBox.SelectedItem as ComparedResourceInfo;
                if (comparedItem != null)
                {
                    ResourceInstanceId[] resources = InstanceManager.GetResourceInstances(comparedItem.Resource);
                    if (resources.Length > 0)
                    {
                        InstanceSelection.SelectResourceInstance(resources[0], false, true);
                    }
                    else
                    {
                        ResourceSelection.SelectedResource = comparedItem.Resource;
                        InstanceSelection.SelectResourceInstance(ResourceInstanceId.Empty, false, true);
                    }
                }
                else
                {
                    InstanceSelection.SelectResourceInstance(ResourceInstanceId.Empty, false, true);
                }
            }
        }

        /// <summary>
        /// Runs a full UpdateInstanceList when a previous update left mLoadInstancesOnEnter set.
        /// </summary>
        void OnInstanceMode_EnterInstance(object sender, EventArgs e)
        {
            if (mLoadInstancesOnEnter)
            {
                this.UpdateInstanceList(false);
            }
        }

        /// <summary>
        /// Repeats DockChanged's show and hide logic without moving the combo box. Type mode is
        /// forced under the lock while undocked, and the lists are then refilled.
        /// </summary>
        protected override void ApplyModeVisibility(EventArgs e)
        {
            base.ApplyModeVisibility(e);
            bool isDocked = IsDocked;
            this.mInstanceChangeLock = true;
            if (isDocked)
            {
                mInstanceModeButton.Visible = true;
                mInstanceTypeLabel.Visible = false;
            }
            else
            {
                mInstanceModeButton.Visible = false;
                mInstanceTypeLabel.Visible = true;
                mInstanceModeButton.SelectedIndex = 0;
            }
            this.mInstanceChangeLock = false;
            this.UpdateInstanceComboBox();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container only on an explicit dispose. The base
            // class handles the controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The mode combo box is at x=0 with width 84 and the list combo box
        /// starts at 86, which gives the 2-pixel padding. The mode items are "Type:" at index 0 and
        /// "Resource:" at index 1, matching the ViewMode getter.
        /// </summary>
        private void InitializeComponent()
        {
            this.mInstanceLabel = new System.Windows.Forms.Label();
            this.mInstanceTypeLabel = new System.Windows.Forms.Label();
            this.typeInstanceGrid = new TypeInstanceDetailsView();
            this.resourceInstanceGrid = new ResourceGridView();
            this.mInstanceNavigator = new InstanceNavigator();
            this.mInstanceTypeButton = new DevExpress.XtraEditors.ComboBoxEdit();
            this.mInstanceComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.mInstanceModeButton = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.mInstanceTypeButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mInstanceComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mInstanceModeButton.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // mInstanceLabel
            // 
            this.mInstanceLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mInstanceLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.mInstanceLabel.Location = new System.Drawing.Point(660, 4);
            this.mInstanceLabel.Name = "mInstanceLabel";
            this.mInstanceLabel.Size = new System.Drawing.Size(48, 16);
            this.mInstanceLabel.TabIndex = 3;
            this.mInstanceLabel.Text = "Instance:";
            // 
            // mInstanceTypeLabel
            // 
            this.mInstanceTypeLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.mInstanceTypeLabel.Location = new System.Drawing.Point(0, 4);
            this.mInstanceTypeLabel.Name = "mInstanceTypeLabel";
            this.mInstanceTypeLabel.Size = new System.Drawing.Size(32, 14);
            this.mInstanceTypeLabel.TabIndex = 0;
            this.mInstanceTypeLabel.Text = "Type:";
            // 
            // typeInstanceGrid
            // 
            this.typeInstanceGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.typeInstanceGrid.Location = new System.Drawing.Point(0, 22);
            this.typeInstanceGrid.Name = "typeInstanceGrid";
            this.typeInstanceGrid.Size = new System.Drawing.Size(900, 506);
            this.typeInstanceGrid.TabIndex = 1;
            // 
            // resourceInstanceGrid
            // 
            this.resourceInstanceGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resourceInstanceGrid.Location = new System.Drawing.Point(0, 22);
            this.resourceInstanceGrid.Name = "resourceInstanceGrid";
            this.resourceInstanceGrid.Size = new System.Drawing.Size(900, 506);
            this.resourceInstanceGrid.TabIndex = 2;
            // 
            // mInstanceNavigator
            // 
            this.mInstanceNavigator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mInstanceNavigator.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            // 
            // mInstanceNavigator.Buttons
            // 
            this.mInstanceNavigator.Buttons.Append.Visible = false;
            this.mInstanceNavigator.Buttons.CancelEdit.Visible = false;
            this.mInstanceNavigator.Buttons.Edit.Visible = false;
            this.mInstanceNavigator.Buttons.EndEdit.Visible = false;
            this.mInstanceNavigator.Buttons.NextPage.Visible = false;
            this.mInstanceNavigator.Buttons.PrevPage.Visible = false;
            this.mInstanceNavigator.Buttons.Remove.Visible = false;
            this.mInstanceNavigator.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            this.mInstanceNavigator.Location = new System.Drawing.Point(832, 0);
            this.mInstanceNavigator.Name = "mInstanceNavigator";
            this.mInstanceNavigator.Size = new System.Drawing.Size(68, 20);
            this.mInstanceNavigator.TabIndex = 9;
            this.mInstanceNavigator.Text = "rightNavigator";
            // 
            // mInstanceTypeButton
            // 
            this.mInstanceTypeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mInstanceTypeButton.Location = new System.Drawing.Point(712, 0);
            this.mInstanceTypeButton.Name = "mInstanceTypeButton";
            this.mInstanceTypeButton.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mInstanceTypeButton.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.mInstanceTypeButton.Size = new System.Drawing.Size(120, 20);
            this.mInstanceTypeButton.TabIndex = 10;
            this.mInstanceTypeButton.SelectedIndexChanged += new System.EventHandler(this.OnInstanceType_SelectedIndexChanged);
            this.mInstanceTypeButton.Enter += new System.EventHandler(this.OnInstanceMode_EnterInstance);
            // 
            // mInstanceComboBox
            // 
            this.mInstanceComboBox.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.mInstanceComboBox.Location = new System.Drawing.Point(86, 0);
            this.mInstanceComboBox.Name = "mInstanceComboBox";
            this.mInstanceComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mInstanceComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.mInstanceComboBox.Size = new System.Drawing.Size(566, 20);
            this.mInstanceComboBox.TabIndex = 11;
            this.mInstanceComboBox.SelectedIndexChanged += new System.EventHandler(this.OnInstanceComboBox_SelectedIndexChanged);
            // 
            // mInstanceModeButton
            // 
            this.mInstanceModeButton.Location = new System.Drawing.Point(0, 0);
            this.mInstanceModeButton.Name = "mInstanceModeButton";
            this.mInstanceModeButton.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mInstanceModeButton.Properties.Items.AddRange(new object[] {"Type:", "Resource:"});
            this.mInstanceModeButton.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.mInstanceModeButton.Size = new System.Drawing.Size(84, 20);
            this.mInstanceModeButton.TabIndex = 12;
            this.mInstanceModeButton.SelectedIndexChanged += new System.EventHandler(this.OnInstanceModeComboBoxItem_Changed);
            // 
            // InstanceDetailsView
            // 
            this.Controls.Add(this.typeInstanceGrid);
            this.Controls.Add(this.mInstanceNavigator);
            this.Controls.Add(this.mInstanceLabel);
            this.Controls.Add(this.mInstanceTypeLabel);
            this.Controls.Add(this.resourceInstanceGrid);
            this.Controls.Add(this.mInstanceTypeButton);
            this.Controls.Add(this.mInstanceComboBox);
            this.Controls.Add(this.mInstanceModeButton);
            this.Name = "InstanceDetailsView";
            this.Size = new System.Drawing.Size(900, 528);
            ((System.ComponentModel.ISupportInitialize)(this.mInstanceTypeButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mInstanceComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mInstanceModeButton.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The order matters: grid visibility first, then the list refill, which also rebuilds the
        /// instance list, then both pages' states, and finally the title from the new mode's
        /// selection. The pages are skipped while still null before BindSource.
        /// </summary>
        private void OnInstanceModeComboBoxItem_Changed(object sender, EventArgs e)
        {
            if (!mInstanceChangeLock)
            {
                this.UpdateActiveView();
                this.UpdateInstanceComboBox();
                if (this.mViewMode != null)
                {
                    this.mViewMode.UpdateState();
                }
                if (this.mViewModeRes != null)
                {
                    this.mViewModeRes.UpdateState();
                }
                this.UpdateTitle();
            }
        }

        internal void UpdateActiveView()
        {
            // The lock is released in finally, so a throw here does not leave the handlers muted.
            this.mInstanceChangeLock = true;
            try
            {
                switch (ViewMode)
                {
                    case ViewKind.Resource:
                        resourceInstanceGrid.Visible = true;
                        typeInstanceGrid.Visible = false;
                        break;
                    case ViewKind.Type:
                        resourceInstanceGrid.Visible = false;
                        typeInstanceGrid.Visible = true;
                        break;
                    default:
                        throw new InvalidOperationException(
                            System.String.Format(System.Globalization.CultureInfo.CurrentCulture,
                            "Unexpected subview '{0}'.", this.ViewMode));
                }
            }
            finally
            {
                mInstanceChangeLock = false;
            }
        }

        /// <summary>
        /// Orders type items by label using string.CompareTo, which compares with the current
        /// culture.
        /// </summary>
        private static int CompareToString(TypeListItem left, TypeListItem right)
        {
            return left.ToString().CompareTo(right.ToString());
        }

        private System.Windows.Forms.Label mInstanceLabel;
        private System.Windows.Forms.Label mInstanceTypeLabel;
        private DevExpress.XtraEditors.ComboBoxEdit mInstanceTypeButton;
        private DevExpress.XtraEditors.ComboBoxEdit mInstanceComboBox;
        private DevExpress.XtraEditors.ComboBoxEdit mInstanceModeButton;
        private InstanceNavigator mInstanceNavigator;
        private System.ComponentModel.Container components = null;
        internal TypeInstanceDetailsView typeInstanceGrid;
        internal ResourceGridView resourceInstanceGrid;

        /// <summary>
        /// Feeds the navigator from the owner's fields and reads the active mode on every call, so
        /// a mode switch changes what the navigator counts with no extra wiring.
        /// </summary>
        private sealed class NavigatorAdapter : DevExpress.XtraEditors.INavigatableControl
        {
            private InstanceDetailsView mOwner;

            internal NavigatorAdapter(InstanceDetailsView owner)
            {
                mOwner = owner;
            }

            public int ItemCount
            {
                get
                {
                    if (mOwner.ViewMode == ViewKind.Type)
                    {
                        return mOwner.mTypeInstanceIds.Count;
                    }
                    return mOwner.mResourceInstanceIds.Count;
                }
            }

            public int CurrentPosition
            {
                get
                {
                    if (mOwner.ViewMode == ViewKind.Type)
                    {
                        return mOwner.mTypeInstanceIndex;
                    }
                    return mOwner.mResourceInstanceIndex;
                }
            }

            int DevExpress.XtraEditors.INavigatableControl.RecordCount
            {
                get { return ItemCount; }
            }

            int DevExpress.XtraEditors.INavigatableControl.Position
            {
                get { return CurrentPosition; }
            }

            public void AddNavigator(DevExpress.XtraEditors.INavigatorOwner owner)
            {
            }

            public void RemoveNavigator(DevExpress.XtraEditors.INavigatorOwner owner)
            {
            }

            /// <summary>
            /// First and Prev need a current position above 0, and Next and Last need a later item.
            /// For example, with count 4 and position 3, Next and Last are disabled. All other
            /// buttons are always disabled.
            /// </summary>
            public bool IsActionEnabled(DevExpress.XtraEditors.NavigatorButtonType type)
            {
                switch (type)
                {
                    case DevExpress.XtraEditors.NavigatorButtonType.First:
                    case DevExpress.XtraEditors.NavigatorButtonType.Prev:
                        return CurrentPosition > 0;
                    case DevExpress.XtraEditors.NavigatorButtonType.Next:
                    case DevExpress.XtraEditors.NavigatorButtonType.Last:
                        return CurrentPosition + 1 < ItemCount;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Moves to another instance when a navigator button is pressed.
            /// </summary>
            public void DoAction(DevExpress.XtraEditors.NavigatorButtonType type)
            {
                // newIndex stays -1 when a move is not possible, and then nothing happens. For
                // example, Last with count 5 and position 1 gives index 4.
                int newIndex = -1;
                switch (type)
                {
                    case DevExpress.XtraEditors.NavigatorButtonType.First:
                        newIndex = 0;
                        break;
                    case DevExpress.XtraEditors.NavigatorButtonType.Prev:
                        if (CurrentPosition > 0)
                        {
                            newIndex = CurrentPosition - 1;
                        }
                        break;
                    case DevExpress.XtraEditors.NavigatorButtonType.Next:
                        if (CurrentPosition + 1 < ItemCount)
                        {
                            newIndex = CurrentPosition + 1;
                        }
                        break;
                    case DevExpress.XtraEditors.NavigatorButtonType.Last:
                        if (CurrentPosition + 1 < ItemCount)
                        {
                            newIndex = ItemCount - 1;
                        }
                        break;
                }

                if (newIndex >= 0)
                {
                    if (mOwner.ViewMode == ViewKind.Type)
                    {
                        // The index is stored before the navigation call, so the button states and
                        // the position stay correct even if the selection events arrive later.
                        mOwner.mTypeInstanceIndex = newIndex;
                        TypeInstanceId instanceId = mOwner.mTypeInstanceIds[newIndex];
                        mOwner.InstanceNavigation.SetTypeInstance(instanceId, mOwner.mTypeInstanceIds, true, true);
                    }
                    else
                    {
                        mOwner.mResourceInstanceIndex = newIndex;
                        ResourceInstanceId instanceId = mOwner.mResourceInstanceIds[newIndex];
                        mOwner.InstanceNavigation.SetResourceInstance(instanceId, mOwner.mResourceInstanceIds, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// One page per mode. Activating a page switches the owner into its mode, and a page
        /// reports active only while the owner is in that mode, so at most one of the two pages is
        /// active at a time.
        /// </summary>
        private sealed class SubviewPage : SubviewBase
        {
            private InstanceDetailsView mOwner;
            private ViewKind mViewKind;

            internal SubviewPage(InstanceDetailsView owner, ViewKind viewKind, AppServices.ProfilerState state)
                : base(state)
            {
                mOwner = owner;
                mViewKind = viewKind;
            }

            public override void ActivateMode()
            {
                base.ActivateMode();
                mOwner.ViewMode = mViewKind;
            }

            public override bool IsActive
            {
                get { return base.IsActive && mOwner.ViewMode == mViewKind; }
            }
        }

        /// <summary>
        /// Combo box item for a compared type. Equality and the hash use only TargetType, so two
        /// items for the same type match even when their labels differ.
        /// </summary>
        private sealed class TypeListItem : IEquatable<TypeListItem>
        {
            internal readonly ManagedType TargetType;
            internal readonly string Label;

            internal TypeListItem(ManagedType targetType, string label)
            {
                TargetType = targetType;
                Label = label;
            }

            public override string ToString()
            {
                return Label;
            }

            public bool Equals(TypeListItem other)
            {
                return other != null && ((object)TargetType).Equals(other.TargetType);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as TypeListItem);
            }

            public override int GetHashCode()
            {
                return TargetType.GetHashCode();
            }
        }

        private sealed class TypeNameComparer : IComparer
        {
            public int Compare(Object first, Object second)
            {
                ManagedType typeA = first as ManagedType;
                ManagedType typeB = second as ManagedType;

                if (typeA != null && typeB != null)
                    return typeA.FullName.CompareTo(typeB.FullName);

                return 0;
            }
        }
    }
}

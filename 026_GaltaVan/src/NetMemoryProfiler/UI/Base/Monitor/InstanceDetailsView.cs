/*
 * Shows the details of one inspected instance, either a managed type instance or an unmanaged
 * resource instance, by stacking a TypeView and a ResourceView in the same bounds and showing one
 * of them. Three combo boxes drive the view: the subview selector chooses Type or Resource, the
 * view combo lists compared types or resources, and the instance combo lists instance ids. A
 * navigator steps through the non-empty instance list. The current state comes from TypeProfiling
 * and ResourceProfiling (inspected type, resource, instance and non-empty lists), and user choices
 * go out through NavigationUI and DetailsUI. HandleVisibleControl fills the view combo and then
 * calls UpdateComboBoxEditors, which refills the instance combo and finally calls UpdateIndices to
 * refresh the navigator buttons. Code that sets a combo selection itself raises _updatingControls
 * first, so the change handlers do not navigate in response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using DevExpress.Accessibility;

using GaltaVan;
using GaltaVan.Text;
using GaltaVan.Drawing;
using GaltaVan.UI;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace NetMemoryProfiler.UI.Base.Monitor
{
    public class InstanceDetailsView : ProfilerSubView
    {
        /// <summary>
        /// UpdateControlTitles uses this limit: a 45-character name is cut to its first 30
        /// characters and then "..." is appended.
        /// </summary>
        private const int MaxNameLength = 30; // Max length in label, longer names are trimmed.

        /// <summary>
        /// Number of instances to include in the instance combobox.
        /// </summary>
        private const int maxIncludedBeginInstanceCount = 5000;


    #region Constants for current subview

        /// <summary>
        /// These are indices into the _subviewComboBox items "Type:" and "Resource:", which are
        /// added in that order in InitializeComponent. The SelectedSubview property maps them to
        /// InstanceSubview.
        /// </summary>
        private const int TypeSubview = 0;
        private const int ResourceSubview = 1;

    #endregion // Constants for current subview

        private System.Windows.Forms.Label _viewInstanceLabel;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// This is true while this class changes combo selections itself. The SelectedIndexChanged
        /// handlers check it and return early, so a programmatic change does not trigger navigation
        /// or a view switch.
        /// </summary>
        private bool _updatingControls;

        /// <summary>
        /// When true, the instance combo holds only the inspected instance. Entering the combo then
        /// calls UpdateComboBoxEditors(false) to load the full list.
        /// </summary>
        private bool _isEmpty;

        internal TypeView _typeView;

        internal ResourceView _resourceView;
        private System.Windows.Forms.Label _viewTypeLabel;

        /// <summary>
        /// This is the type for which the instance combo was last fully filled. When it matches the
        /// inspected type, UpdateComboBoxEditors only reselects the instance instead of reloading.
        /// It is cleared when the non-empty type list is replaced.
        /// </summary>
        private ManagedType _lastSelectedType;

        /// <summary>
        /// This is the resource counterpart of _lastSelectedType. It is cleared when
        /// ResourceProfiling supplies a different non-empty list object.
        /// </summary>
        private UnmanagedResource _lastSelectedResource;
        private ComboBoxEdit _instanceComboBox;
        private ProfilerControlNavigator _rightNavigator;
        private ComboBoxEdit _subviewComboBox;
        private ComboBoxEdit _viewComboBox;

        /// <summary>
        /// This is the horizontal gap in pixels kept between the visible subview control and the
        /// view combo. UpdateSubviewLayout uses it.
        /// </summary>
        private int switchBetweenSubviewControlsWidth;

        /// <summary>
        /// The navigator steps through this list, and its ids come first in the instance combo. It
        /// is compared by reference with TypeProfiling.NonEmptyInstances to detect when profiling
        /// has replaced it.
        /// </summary>
        private ManagedTypeList _nonEmptyTypeList = ManagedTypeList.Empty;

        private ResourceInstanceIdList _nonEmptyResources = ResourceInstanceIdList.Empty;

        /// <summary>
        /// This is the position of the inspected type instance in _nonEmptyTypeList, or -1 when
        /// nothing is inspected. The navigator reads it as its Position.
        /// </summary>
        private int _nonEmptyTypeIndex = -1;

        /// <summary>
        /// This is the position of the inspected resource instance in _nonEmptyResources, or -1
        /// when nothing is inspected.
        /// </summary>
        private int _nonEmptyResourceIndex = -1;

        public InstanceDetailsView()
        {
            InitializeComponent();

            // With the designer layout the gap is 2 pixels: the view combo's Left of 86 minus the
            // subview combo's Right of 0 + 84.
            switchBetweenSubviewControlsWidth = this._viewComboBox.Left - this._subviewComboBox.Right;

            // Selecting the Type subview with the flag raised keeps
            // cboSubview_SelectedIndexChanged from switching views and loading data during
            // construction.
            _updatingControls = true;
            _subviewComboBox.SelectedIndex = 0;
            _updatingControls = false;
            
            _instanceComboBox.DrawItem += new ListBoxDrawItemEventHandler(cboInstances_DrawItem);

            // The navigator reads RecordCount and Position from this adapter and calls DoAction on
            // it, so it always works on the active subview's non-empty list.
            this._rightNavigator.NavigatableControl = new MyNavigatableControl( this );
        }

        /// <summary>
        /// Items at or past the count of the active non-empty list are drawn in ControlDark. For
        /// example, with 3 non-empty ids, items 0 to 2 are drawn normally and item 3 onwards is
        /// grayed. When the non-empty list is empty, every item keeps the normal color.
        /// </summary>
        private void cboInstances_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            int beginInstanceCount;
            if ((int)SelectedSubview == TypeSubview)
                beginInstanceCount = this._nonEmptyTypeList.Count;
            else
                beginInstanceCount = this._nonEmptyResources.Count;

            if (beginInstanceCount > 0 && e.Index >= beginInstanceCount)
                e.Appearance.ForeColor = SystemColors.ControlDark;
            else
                e.Appearance.ForeColor = SystemColors.WindowText;
        }

        /// <summary>
        /// Only the type view takes part in background painting.
        /// </summary>
        internal void HandlePaintBackground(BaseView view, ToolTipController toolTipController)
        {
            _typeView.HandlePaintBackground(view,toolTipController);
        }

        /// <summary>
        /// Creates one SubViewHandler per subview with the same initial interval and hands each to
        /// its view. Until this runs, both handler fields are null, which is why
        /// cboSubview_SelectedIndexChanged checks them.
        /// </summary>
        public override void InitializeSubView(UpdateInterval initialUpdateInterval)
        {
            typeSubviewHandler = new SubViewHandler(this, InstanceSubview.Type, initialUpdateInterval);
            _typeView.InitializeSubView(typeSubviewHandler);

            resourceSubviewHandler = new SubViewHandler(this, InstanceSubview.Resource, initialUpdateInterval);
            _resourceView.InitializeSubView(resourceSubviewHandler);
        }

        /// <summary>
        /// After a live update, refreshes the instance combo and the title so they match the new
        /// profiling data.
        /// </summary>
        private void HandleMonitorLiveUpdate(object sender, LiveProfilingUpdateEventArgs e)
        {
            UpdateComboBoxEditors(true);
            UpdateControlTitles();
        }

        /// <summary>
        /// Applies only to the Type subview. It reselects the inspected type in the view combo,
        /// adding it if missing, and then refreshes the instance combo.
        /// </summary>
        private void cboMetric_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_subviewComboBox.SelectedIndex == TypeSubview)
            {
                SetMetricSelection(TypeProfiling.InspectedType);
                UpdateComboBoxEditors(true);
            }
        }

        /// <summary>
        /// Keeps the instance combo selection and the title in step with the newly inspected
        /// instance.
        /// </summary>
        private void HandleInspectedInstanceChanged(object sender, EventArgs e)
        {
            UpdateComboBoxEditors(true);
            UpdateControlTitles();
        }

        /// <summary>
        /// Applies only to the Resource subview. It selects the compared-resource entry for the
        /// inspected resource, or nothing, with the flag raised so
        /// cboMetricType_SelectedIndexChanged does not navigate.
        /// </summary>
        private void cboMetrics_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedSubview == InstanceSubview.Resource)
            {
                this._updatingControls = true;
                if( ResourceProfiling.InspectedResource  != null )
                    _viewComboBox.SelectedItem = CurrentApplication.GetComparedResource( ResourceProfiling.InspectedResource );
                else
                    _viewComboBox.SelectedItem = null;
                this._updatingControls = false;
                UpdateComboBoxEditors(true);
            }
        }

        /// <summary>
        /// Finds the inspected type and resource instances in their non-empty lists. Both indices
        /// restart at -1 and stay there when nothing is inspected. Updating the navigator buttons
        /// afterwards lets First/Prev/Next/Last reflect the new Position.
        /// </summary>
        private void UpdateIndices()
        {
            this._nonEmptyTypeIndex = -1;
            TypeInstance selectedType = TypeProfiling.InspectedInstance;
            if (selectedType != null)
            {
                TypeInstanceId selectedTypeId = selectedType.InstanceId;
                this._nonEmptyTypeIndex = this._nonEmptyTypeList.IndexOf(selectedTypeId);
            }
            this._nonEmptyResourceIndex = -1;
            ResourceInstanceBase selectedResourceBase = ResourceProfiling.InspectedInstance;
            if (selectedResourceBase != null)
            {
                ResourceInstanceId selectedResourceId = selectedResourceBase.InstanceId;
                this._nonEmptyResourceIndex = this._nonEmptyResources.IndexOf(selectedResourceId);
            }

            this._rightNavigator.Buttons.UpdateButtonsState();
        }

        /// <summary>
        /// The control texts may change width with the language, so the view combo is laid out
        /// again.
        /// </summary>
        protected override void OnLanguageChanged(System.EventArgs e)
        {
            base.OnLanguageChanged(e);
            UpdateSubviewLayout();
        }

        protected override void OnEnableChanged(System.EventArgs e)
        {
            base.OnEnableChanged(e);
            UpdateSubviewLayout();
        }

        /// <summary>
        /// Shows the subview combo when the resource tracker is enabled; otherwise it shows the
        /// static "Type:" label and forces the Type subview. It then moves the view combo's left
        /// edge next to whichever control is visible. The width changes by the same amount, so the
        /// right edge stays put.
        /// </summary>
        private void UpdateSubviewLayout()
        {
            int subviewControlRight;
            if (ResourceTrackerEnabled)
            {
                this._subviewComboBox.Visible = true;
                this._viewTypeLabel.Visible = false;

                subviewControlRight = this._subviewComboBox.Right + switchBetweenSubviewControlsWidth;
            }
            else
            {
                this._subviewComboBox.Visible = false;
                this._viewTypeLabel.Visible = true;

                _updatingControls = true;
                // With the selector hidden, only the Type subview can be reached. Setting index 0
                // under the flag avoids running the subview change handler here, because the two
                // calls below do that work.
                this._subviewComboBox.SelectedIndex = 0;
                _updatingControls = false;

                subviewControlRight = this._viewTypeLabel.Right + switchBetweenSubviewControlsWidth;
            }

            if (this._viewComboBox.Left != subviewControlRight)
            {
                Rectangle bounds = this._viewComboBox.Bounds;
                // Worked example with the label visible: the label's Right of 32 plus a gap of 2
                // gives 34. The width grows by 86 - 34 = 52, from 566 to 618, and X becomes 34, so
                // the right edge stays at 652.
                bounds.Width += bounds.Left - subviewControlRight;
                bounds.X = subviewControlRight;

                this._viewComboBox.Bounds = bounds;
            }

            HandleVisibleSubview();
            HandleVisibleControl();
        }

        /// <summary>
        /// The getter maps index 0 to Type and any other index, including -1, to Resource. The
        /// setter is a no-op when the value is unchanged. Otherwise, setting the index raises
        /// SelectedIndexChanged without the flag, so the full subview switch runs. Any other enum
        /// value throws.
        /// </summary>
        internal InstanceSubview SelectedSubview
        {
            get
            {
                if( this._subviewComboBox.SelectedIndex == TypeSubview )
                    return InstanceSubview.Type;
                else
                    return InstanceSubview.Resource;
            }
            set
            {
                if (value == SelectedSubview)
                    return;

                switch (value)
                {
                    case InstanceSubview.Resource:
                        this._subviewComboBox.SelectedIndex = 1;
                        return;
                    case InstanceSubview.Type:
                        this._subviewComboBox.SelectedIndex = 0;
                        return;
                    default:
                        throw new ArgumentException("value");
                }
            }
        }

        internal UpdateInterval TypeSubviewHandler
        {
            get { return typeSubviewHandler; }
        }

        internal UpdateInterval ResourceSubviewHandler
        {
            get { return resourceSubviewHandler; }
        }

        /// <summary>
        /// Rebuilds or reselects the instance combo for the active subview. It first adopts any new
        /// non-empty lists from profiling. Then it either reselects the inspected instance (fast
        /// path) or clears the combo and loads the non-empty ids plus the retrieved ids.
        /// </summary>
        private void UpdateComboBoxEditors(bool refreshData)
        {
            // Reset last selected type/resource if the non-empty instance lists have been replaced
            if (!object.ReferenceEquals(ResourceProfiling.NonEmptyInstances, this._nonEmptyResources))
            {
                this._nonEmptyResources = ResourceProfiling.NonEmptyInstances;
                _lastSelectedResource = null;
            }

            if (!object.ReferenceEquals(TypeProfiling.NonEmptyInstances, this._nonEmptyTypeList))
            {
                this._nonEmptyTypeList = TypeProfiling.NonEmptyInstances;
                _lastSelectedType = null;
            }

            refreshData = false;

            // The inspected type or resource is taken only for the active subview and the other
            // stays null. As a result, at most one of the fill branches below runs, and with
            // neither selected the combo is just left cleared.
            bool isType = SelectedSubview == InstanceSubview.Type;
            ManagedType newSelectedType = isType ? TypeProfiling.InspectedType : null;
            UnmanagedResource newSelectedResource = !isType  ? ResourceProfiling.InspectedResource : null;

            _updatingControls = true;
            // The flag and BeginUpdate are undone in the finally block. That block also runs on
            // each early return, so the indices and navigator are refreshed on every exit.
            _instanceComboBox.Properties.BeginUpdate();
            try
            {
                if (isType)
                {
                    // Fast path: the combo was already filled for this type, so only the selection
                    // is moved to the inspected instance, or to no item when there is none.
                    if( newSelectedType != null && _lastSelectedType == newSelectedType)
                    {
                        if (TypeProfiling.InspectedInstance != null)
                        {
                            this._instanceComboBox.SelectedItem = TypeProfiling.InspectedInstance.InstanceId;
                        }
                        else
                        {
                            this._instanceComboBox.SelectedIndex = -1;
                        }
                        return;
                    }
                }
                else if( newSelectedResource != null && _lastSelectedResource == newSelectedResource)
                {
                    if (ResourceProfiling.InspectedInstance != null)
                    {
                        this._instanceComboBox.SelectedItem = ResourceProfiling.InspectedInstance.InstanceId;
                    }
                    else
                    {
                        this._instanceComboBox.SelectedIndex = -1;
                    }
                    return;
                }
                // Slow path: clearing the last-selected markers before filling means a failed load
                // leaves no stale fast-path match.
                this._instanceComboBox.Properties.Items.Clear();
                this._isEmpty = false;

                this._lastSelectedType = null;
                this._lastSelectedResource = null;

                if (newSelectedType != null)
                {
                    // This stores only the inspected instance and marks _isEmpty, so the full,
                    // possibly large, list is fetched later when the combo is entered.
                    if (refreshData)
                    {
                        if (TypeProfiling.InspectedInstance != null)
                        {
                            this._instanceComboBox.Properties.Items.Add(TypeProfiling.InspectedInstance.InstanceId);
                            this._instanceComboBox.SelectedIndex = 0;
                        }
                        else
                        {
                            this._instanceComboBox.SelectedIndex = -1;
                        }
                        this._isEmpty = true;
                        return;
                    }
                    else
                    {
                        RetrievedInstances result;
                        // The inspected instance's id, or Empty, is passed as the id to include
                        // together with up to maxIncludedBeginInstanceCount ids.
                        TypeInstanceId includedTypeId = TypeProfiling.InspectedInstance != null ? TypeProfiling.InspectedInstance.InstanceId : TypeInstanceId.Empty;
                        TypeInstanceId[] typeIds = CurrentApplication.GetTypeInstances(newSelectedType, true, maxIncludedBeginInstanceCount, includedTypeId, out result);
                        // When profiling has no non-empty list, the retrieved ids become the list,
                        // so the navigator and the gray/normal split use them.
                        if (this._nonEmptyTypeList.Count == 0)
                            this._nonEmptyTypeList = new ManagedTypeList(typeIds);

                        // Merges the lists: the non-empty ids come first in their own order, then
                        // each retrieved id not yet present. The set keeps duplicates out. For
                        // example, non-empty [a, b] and retrieved [c, b, d] give [a, b, c, d].
                        Set<TypeInstanceId> alreadyAddedTypes = new Set<TypeInstanceId>();

                        ArrayList allTypes = new ArrayList(typeIds.Length);
                        for (int i = 0; i < this._nonEmptyTypeList.Count; i++)
                        {
                            TypeInstanceId typeInfo = this._nonEmptyTypeList[i];

                            allTypes.Add(typeInfo);
                            alreadyAddedTypes.Add(typeInfo);
                        }

                        for (int i = 0; i < typeIds.Length; i++)
                        {
                            TypeInstanceId typeInfo = typeIds[i];

                            if (!alreadyAddedTypes.Contains(typeInfo))
                            {
                                allTypes.Add(typeInfo);
                                alreadyAddedTypes.Add(typeInfo);
                            }
                        }

                        int fixedItemCount = this._nonEmptyTypeList.Count;

                        // Only the tail after the non-empty ids is sorted, and a null comparer
                        // means each element's own IComparable ordering. In the example, [c, d] is
                        // sorted while [a, b] keeps its order.
                        allTypes.Sort(fixedItemCount, allTypes.Count-fixedItemCount, null);
                        
                        this._instanceComboBox.Properties.Items.AddRange(allTypes);
                        
                        // Recording the type lets the next call take the fast path for it.
                        this._lastSelectedType = newSelectedType;
                        
                        if (TypeProfiling.InspectedInstance != null)
                        {
                            this._instanceComboBox.SelectedItem = TypeProfiling.InspectedInstance.InstanceId;
                        }
                        else
                        {
                            this._instanceComboBox.SelectedItem = null;
                        }
                    }
                }
                else if( newSelectedResource != null )
                {
                    if (refreshData)
                    {
                        if (ResourceProfiling.InspectedInstance != null)
                        {
                            this._instanceComboBox.Properties.Items.Add(ResourceProfiling.InspectedInstance.InstanceId);
                            this._instanceComboBox.SelectedIndex = 0;
                        }
                        this._isEmpty = true;
                        return;
                    }
                    else
                    {
                        RetrievedInstances result;
                        ResourceInstanceId includedResourceId = ResourceProfiling.InspectedInstance != null ? ResourceProfiling.InspectedInstance.InstanceId : ResourceInstanceId.Empty;
                        // Same merge as for types: the non-empty resource ids first, then the new
                        // retrieved ids, with only the tail sorted.
                        ResourceInstanceId[] resourceIds = CurrentApplication.GetResourceInstances(newSelectedResource, maxIncludedBeginInstanceCount, includedResourceId, out result);

                        if (this._nonEmptyResources.Count == 0)
                            this._nonEmptyResources = new ResourceInstanceIdList(resourceIds);

                        Set<ResourceInstanceId> alreadyAddedResources = new Set<ResourceInstanceId>();

                        ArrayList allResources = new ArrayList(resourceIds.Length);
                        for (int i = 0; i < this._nonEmptyResources.Count; i++)
                        {
                            allResources.Add(this._nonEmptyResources[i]);
                            alreadyAddedResources.Add(this._nonEmptyResources[i]);
                        }

                        for (int i = 0; i < resourceIds.Length; i++)
                        {
                            ResourceInstanceId resourceInstanceInfo = resourceIds[i];
                            if (!alreadyAddedResources.Contains(resourceInstanceInfo))
                            {
                                alreadyAddedResources.Add(resourceInstanceInfo);
                                allResources.Add(resourceInstanceInfo);
                            }
                        }

                        int fixedItemCount = this._nonEmptyResources.Count;
                        allResources.Sort(fixedItemCount, allResources.Count - fixedItemCount, null);

                        this._instanceComboBox.Properties.Items.AddRange(allResources);
                        
                        this._lastSelectedType = newSelectedType;
                        // The selection uses the id captured before retrieval rather than reading
                        // the inspected instance again.
                        if (includedResourceId != ResourceInstanceId.Empty)
                        {
                            this._instanceComboBox.SelectedItem = includedResourceId;
                        }
                        else
                        {
                            this._instanceComboBox.SelectedItem = null;
                        }
                    }
                }
            }
            finally
            {
                // This runs on every exit, including the early returns, so the navigator buttons
                // always match the final selection.
                this.UpdateIndices();
                this._updatingControls = false;
                this._instanceComboBox.Properties.EndUpdate();
            }
        }

        /// <summary>
        /// Rebuilds the view combo for the active subview, selects the inspected type or resource,
        /// shows the matching view, and then refreshes the instance combo.
        /// </summary>
        private void HandleVisibleControl()
        {
            this._updatingControls = true;
            this._viewComboBox.Properties.BeginUpdate();
            this._viewComboBox.Properties.Items.Clear();

            if ((int)SelectedSubview == TypeSubview)
            {
                ManagedType typeInfo = TypeProfiling.InspectedType;
                NameProvider nameProvider = NameProvider;
                ComparedSingleTypeInfo[] comparedTypeInfos = CurrentApplication.GetComparedTypes();
                // Each compared type is wrapped with its full name, so the combo displays the name
                // while its equality depends on the ManagedType alone.
                ManagedTypeListItem[] comparedTypes = Array.ConvertAll(comparedTypeInfos, info => new ManagedTypeListItem(info.TypeInfo, nameProvider.GetFullName(info.TypeInfo)));
                // Sorted by the displayed full name through SortManagedTypeListItems.
                Array.Sort<ManagedTypeListItem>(comparedTypes, new Comparison<ManagedTypeListItem>(SortManagedTypeListItems));

                this._viewComboBox.Properties.Items.AddRange(comparedTypes);

                SetMetricSelection(typeInfo);
                
                this._typeView.Visible = true;
                this._resourceView.Visible = false;
            }
            else
            {
                UnmanagedResource selectedResource = ResourceProfiling.InspectedResource;
                ComparedResourceInfo[] comparedResources = CurrentApplication.GetComparedResources();
                Array.Sort(comparedResources, new ComparedResourceReferenceComparer() );
                this._viewComboBox.Properties.Items.AddRange(comparedResources);

                // Selects the compared-resource entry that CurrentApplication returns for the
                // inspected resource.
                this._viewComboBox.SelectedItem = CurrentApplication.GetComparedResource( selectedResource );
                this._resourceView.Visible = true;
                this._typeView.Visible = false;
            }

            this._viewComboBox.Properties.EndUpdate();
            this._updatingControls = false;
            UpdateComboBoxEditors(true);
        }

        /// <summary>
        /// A new wrapper is created on each call. Contains still finds an existing entry because
        /// ManagedTypeListItem equality compares only TypeInfo. If the type is missing, it is added
        /// so it can be selected. A null type clears the selection.
        /// </summary>
        private void SetMetricSelection(ManagedType selectedType)
        {
            if ((int)SelectedSubview == TypeSubview)
            {
                this._updatingControls = true;

                ManagedTypeListItem typeInfo 
                    = (selectedType != null) ? new ManagedTypeListItem(selectedType, NameProvider.GetFullName(selectedType)) : null;

                if (selectedType != null && !this._viewComboBox.Properties.Items.Contains(typeInfo))
                    this._viewComboBox.Properties.Items.Add(typeInfo);

                this._viewComboBox.SelectedItem = typeInfo;
                this._updatingControls = false;
            }
        }

        /// <summary>
        /// Builds the title from the inspected instance of the active subview, for example "Type
        /// instance details - {id} ({name})" with the name trimmed to MaxNameLength plus "...".
        /// With nothing inspected, it falls back to "Instance details".
        /// </summary>
        private void UpdateControlTitles()
        {
            bool hasTitle = false;
            if ((int)SelectedSubview == TypeSubview)
            {
                TypeInstance detailsType = TypeProfiling.InspectedInstance;
                if (detailsType != null)
                {
                    string typeName = NameProvider.GetNestedName(detailsType.ManagedType);
                    if (typeName.Length > MaxNameLength)
                        typeName = typeName.Substring(0, MaxNameLength) + "...";
                    Title = string.Format(DisplayCulture.Current,"Type instance details - {0} ({1})", detailsType.InstanceId, typeName);
                    hasTitle = true;
                }
            }
            else
            {
                ResourceInstanceBase detailsResource = ResourceProfiling.InspectedInstance;
                if (detailsResource != null)
                {
                    string resourceName = detailsResource.Resource.ResourceName;
                    if (resourceName.Length > MaxNameLength)
                        resourceName = resourceName.Substring(0, MaxNameLength) + "...";
                    Title = string.Format(DisplayCulture.Current, "Resource instance details - {0} ({1})", detailsResource.ToString(), resourceName);
                    hasTitle = true;
                }
            }

            if (!hasTitle)
                this.Title = "Instance details";
        }

        /// <summary>
        /// Runs when the user picks an instance. The is-checks handle either id kind in the combo,
        /// and a null selection does nothing. The non-empty list is passed along with the id. This
        /// call differs from the navigator's DoAction call only in its third argument.
        /// </summary>
        private void instanceComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_updatingControls)
                return;

            if (this._instanceComboBox.SelectedItem is TypeInstanceId)
            {
                TypeInstanceId typeId = (TypeInstanceId)this._instanceComboBox.SelectedItem;
                DetailsUI.NavigateTo(typeId,_nonEmptyTypeList,false,true);
            }
            else if (this._instanceComboBox.SelectedItem is ResourceInstanceId)
            {
                ResourceInstanceId resourceId = (ResourceInstanceId)this._instanceComboBox.SelectedItem;
                DetailsUI.NavigateTo(resourceId,_nonEmptyResources,false,true);
            }                                    
        }

        /// <summary>
        /// Runs when the user picks a type or resource in the view combo and navigates to its first
        /// instance. When it has no instances, the inspected type or resource is set directly and
        /// the navigation goes to the Empty id. A null selection navigates to Empty.
        /// </summary>
        private void cboMetricType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_updatingControls)
                return;

            if ((int)SelectedSubview == TypeSubview)
            {
                ManagedTypeListItem selectedTypeItem = this._viewComboBox.SelectedItem as ManagedTypeListItem;
                if (selectedTypeItem != null)
                {
                    TypeInstanceId[] instanceInfos = CurrentApplication.GetTypeInstances(selectedTypeItem.TypeInfo,true);
                    if( instanceInfos.Length > 0)
                        NavigationUI.NavigateToType(instanceInfos[0], false, true);
                    else
                    {
                        TypeProfiling.InspectedType = selectedTypeItem.TypeInfo;
                        NavigationUI.NavigateToType(TypeInstanceId.Empty, false, true);
                    }
                }
                else
                    NavigationUI.NavigateToType(TypeInstanceId.Empty, false, true);
            }
            else
            {
                ComparedResourceInfo selectedResourceItem = this._viewComboBox.SelectedItem as ComparedResourceInfo;
                if (selectedResourceItem != null )
                {
                    ResourceInstanceId[] instanceInfos = CurrentApplication.GetResourceInstances(selectedResourceItem.Resource);
                    if( instanceInfos.Length > 0)
                        NavigationUI.NavigateToResource(instanceInfos[0], false, true);
                    else
                    {
                        ResourceProfiling.InspectedResource = selectedResourceItem.Resource;
                        NavigationUI.NavigateToResource(ResourceInstanceId.Empty, false, true);
                    }
                }
                else
                    NavigationUI.NavigateToResource(ResourceInstanceId.Empty, false, true);    
            }
        }

        /// <summary>
        /// InitializeComponent wires this to the instance combo's Enter event. The full list is
        /// loaded only when the combo holds just the inspected instance.
        /// </summary>
        private void cboInstances_DropDown(object sender, System.EventArgs e)
        {
            if (this._isEmpty)
            {
                this.UpdateComboBoxEditors(false);
            }
        }

        /// <summary>
        /// Applies the same selector/label visibility as UpdateSubviewLayout, without moving the
        /// view combo, and then rebuilds the combos for the new session.
        /// </summary>
        protected override void OnSessionChanged(System.EventArgs e)
        {
            base.OnSessionChanged(e);

            bool enabled = ResourceTrackerEnabled;
            _updatingControls = true;

            if (enabled)
            {
                _subviewComboBox.Visible = true;
                _viewTypeLabel.Visible = false;
            }
            else
            {
                _subviewComboBox.Visible = false;
                _viewTypeLabel.Visible = true;
                _subviewComboBox.SelectedIndex = 0;
            }

            _updatingControls = false;

            this.HandleVisibleControl();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Both views share the bounds (0, 22, 900 x 506) and overlap; only their visibility
        /// decides which one shows. The subview items must stay in the order given by TypeSubview
        /// and ResourceSubview.
        /// </summary>
        private void InitializeComponent()
        {
            this._viewInstanceLabel = new System.Windows.Forms.Label();
            this._viewTypeLabel = new System.Windows.Forms.Label();
            this._typeView = new TypeView();
            this._resourceView = new ResourceView();
            this._rightNavigator = new ProfilerControlNavigator();
            this._instanceComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this._viewComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this._subviewComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this._instanceComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._viewComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._subviewComboBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // _viewInstanceLabel
            // 
            this._viewInstanceLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._viewInstanceLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._viewInstanceLabel.Location = new System.Drawing.Point(660, 4);
            this._viewInstanceLabel.Name = "_viewInstanceLabel";
            this._viewInstanceLabel.Size = new System.Drawing.Size(48, 16);
            this._viewInstanceLabel.TabIndex = 3;
            this._viewInstanceLabel.Text = "Instance:";
            // 
            // _viewTypeLabel
            // 
            this._viewTypeLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._viewTypeLabel.Location = new System.Drawing.Point(0, 4);
            this._viewTypeLabel.Name = "_viewTypeLabel";
            this._viewTypeLabel.Size = new System.Drawing.Size(32, 14);
            this._viewTypeLabel.TabIndex = 0;
            this._viewTypeLabel.Text = "Type:";
            // 
            // _typeView
            // 
            this._typeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._typeView.Location = new System.Drawing.Point(0, 22);
            this._typeView.Name = "_typeView";
            this._typeView.Size = new System.Drawing.Size(900, 506);
            this._typeView.TabIndex = 1;
            // 
            // _resourceView
            // 
            this._resourceView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._resourceView.Location = new System.Drawing.Point(0, 22);
            this._resourceView.Name = "_resourceView";
            this._resourceView.Size = new System.Drawing.Size(900, 506);
            this._resourceView.TabIndex = 2;
            // 
            // _rightNavigator
            // 
            this._rightNavigator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._rightNavigator.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._rightNavigator.Buttons.Append.Visible = false;
            this._rightNavigator.Buttons.CancelEdit.Visible = false;
            this._rightNavigator.Buttons.Edit.Visible = false;
            this._rightNavigator.Buttons.EndEdit.Visible = false;
            this._rightNavigator.Buttons.NextPage.Visible = false;
            this._rightNavigator.Buttons.PrevPage.Visible = false;
            this._rightNavigator.Buttons.Remove.Visible = false;
            this._rightNavigator.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            this._rightNavigator.Location = new System.Drawing.Point(832, 0);
            this._rightNavigator.Name = "_rightNavigator";
            this._rightNavigator.Size = new System.Drawing.Size(68, 20);
            this._rightNavigator.TabIndex = 9;
            this._rightNavigator.Text = "rightNavigator";
            // 
            // _instanceComboBox
            // 
            this._instanceComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._instanceComboBox.Location = new System.Drawing.Point(712, 0);
            this._instanceComboBox.Name = "_instanceComboBox";
            this._instanceComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                        new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._instanceComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this._instanceComboBox.Size = new System.Drawing.Size(120, 20);
            this._instanceComboBox.TabIndex = 10;
            this._instanceComboBox.SelectedIndexChanged += new System.EventHandler(this.instanceComboBox_SelectedIndexChanged);
            this._instanceComboBox.Enter += new System.EventHandler(this.cboInstances_DropDown);
            // 
            // _viewComboBox
            // 
            this._viewComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._viewComboBox.Location = new System.Drawing.Point(86, 0);
            this._viewComboBox.Name = "_viewComboBox";
            this._viewComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                        new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._viewComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this._viewComboBox.Size = new System.Drawing.Size(566, 20);
            this._viewComboBox.TabIndex = 11;
            this._viewComboBox.SelectedIndexChanged += new System.EventHandler(this.cboMetricType_SelectedIndexChanged);
            // 
            // _subviewComboBox
            // 
            this._subviewComboBox.Location = new System.Drawing.Point(0, 0);
            this._subviewComboBox.Name = "_subviewComboBox";
            this._subviewComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._subviewComboBox.Properties.Items.AddRange(new object[] {
            "Type:",
            "Resource:"});
            this._subviewComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this._subviewComboBox.Size = new System.Drawing.Size(84, 20);
            this._subviewComboBox.TabIndex = 12;
            this._subviewComboBox.SelectedIndexChanged += new System.EventHandler(this.cboSubview_SelectedIndexChanged);
            // 
            // InstanceDetailsView
            // 
            this.Controls.Add(this._typeView);
            this.Controls.Add(this._rightNavigator);
            this.Controls.Add(this._viewInstanceLabel);
            this.Controls.Add(this._viewTypeLabel);
            this.Controls.Add(this._resourceView);
            this.Controls.Add(this._instanceComboBox);
            this.Controls.Add(this._viewComboBox);
            this.Controls.Add(this._subviewComboBox);
            this.Name = "InstanceDetailsView";
            this.Size = new System.Drawing.Size(900, 528);
            ((System.ComponentModel.ISupportInitialize)(this._instanceComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._viewComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._subviewComboBox.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// On a user switch, this swaps the visible view and rebuilds both combos. Both handlers
        /// then re-evaluate their update interval, because IsSelected depends on the active
        /// subview. Finally the title is refreshed.
        /// </summary>
        private void cboSubview_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_updatingControls)
            {
                HandleVisibleSubview();
                HandleVisibleControl();
                if (typeSubviewHandler != null)
                    typeSubviewHandler.UpdateInterval();
                if (resourceSubviewHandler != null)
                    resourceSubviewHandler.UpdateInterval();
                UpdateControlTitles();
            }
        }

        /// <summary>
        /// These are null until InitializeSubView creates them. Each is bound to one subview.
        /// </summary>
        SubViewHandler typeSubviewHandler, resourceSubviewHandler;

        /// <summary>
        /// The default case cannot be reached through the current getter, which returns only Type
        /// or Resource.
        /// </summary>
        private void HandleVisibleSubview()
        {
            _updatingControls = true;
            try
            {
                switch (SelectedSubview)
                {
                    case InstanceSubview.Resource:
                        _resourceView.Visible = true;
                        _typeView.Visible = false;
                        break;
                    case InstanceSubview.Type:
                        _resourceView.Visible = false;
                        _typeView.Visible = true;
                        break;
                    default:
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unexpected subview '{0}'.", SelectedSubview));
                }
            }
            finally
            {
                _updatingControls = false;
            }
        }

        #region Comparer methods

        /// <summary>
        /// Orders the view combo by the displayed full name, using string.CompareTo, which compares
        /// by the current culture.
        /// </summary>
        private static int SortManagedTypeListItems(ManagedTypeListItem item1, ManagedTypeListItem item2)
        {
            return item1.ToString().CompareTo(item2.ToString());
        }

        /// <summary>
        /// Adapts this view for the navigator. RecordCount and Position come from the active
        /// subview's non-empty list and index. AddNavigator and RemoveNavigator keep no state.
        /// </summary>
        private sealed class MyNavigatableControl : INavigatableControl
        {
            private InstanceDetailsView _owner;
            internal MyNavigatableControl(InstanceDetailsView owner)
            {
                _owner = owner;
            }

            #region INavigatableControl Members

            public int RecordCount
            {
                get
                {
                    if ((int)_owner.SelectedSubview == TypeSubview)
                        return _owner._nonEmptyTypeList.Count;
                    else
                        return _owner._nonEmptyResources.Count;
                }
            }

            public void RemoveNavigator(INavigatorOwner service)
            {
            }

            /// <summary>
            /// With Position -1 (nothing inspected), First and Prev are disabled, while Next and
            /// Last are enabled whenever the list is non-empty, because -1 + 1 &lt; count. For
            /// example, with 4 records and Position 3, Next and Last are disabled. Any other button
            /// is disabled.
            /// </summary>
            public bool IsActionEnabled(NavigatorButtonType buttonType)
            {
                switch (buttonType)
                {
                    case NavigatorButtonType.First:
                    case NavigatorButtonType.Prev:
                        return Position > 0;
                    case NavigatorButtonType.Next:
                    case NavigatorButtonType.Last:
                        return Position+1 < RecordCount;
                }
                return false;
            }

            public void AddNavigator(INavigatorOwner service)
            {
            }

            public int Position
            {
                get 
                {
                    if ((int)_owner.SelectedSubview == TypeSubview)
                        return _owner._nonEmptyTypeIndex;
                    else
                        return _owner._nonEmptyResourceIndex;
                }
            }

            /// <summary>
            /// Computes the target index, where -1 means no move. For example, from Position -1,
            /// Next gives 0; with 4 records, Last from Position 1 gives 3. The index is stored
            /// before navigating so the position is current while the navigation runs.
            /// </summary>
            public void DoAction(NavigatorButtonType buttonType)
            {
                int newIndex = -1;
                switch (buttonType)
                {
                    case NavigatorButtonType.First:
                        newIndex = 0;
                        break;
                    case NavigatorButtonType.Prev:
                        if (Position > 0)
                        {
                            newIndex = Position - 1;
                        }                        
                        break;
                    case NavigatorButtonType.Next:
                        if (Position+1 < RecordCount)
                        {
                            newIndex = Position + 1;
                        }
                        break;
                    case NavigatorButtonType.Last:
                        if( Position+1 < RecordCount )
                        {
                            newIndex = RecordCount-1;
                        }
                        break;
                }
                if (newIndex >= 0)
                {
                    if ((int)_owner.SelectedSubview == TypeSubview)
                    {
                        _owner._nonEmptyTypeIndex = newIndex;
                        TypeInstanceId typeId = _owner._nonEmptyTypeList[newIndex];
                        _owner.DetailsUI.NavigateTo(typeId, _owner._nonEmptyTypeList, true, true);
                    }
                    else
                    {
                        _owner._nonEmptyResourceIndex = newIndex;
                        ResourceInstanceId resourceId = _owner._nonEmptyResources[newIndex];
                        _owner.DetailsUI.NavigateTo(resourceId, _owner._nonEmptyResources, true, true);
                    }       
                }
            }

            #endregion
        }

        /// <summary>
        /// Ties a ProfilingEventHandler to one subview. UpdateComboBoxes switches the view to that
        /// subview through the SelectedSubview setter, and IsSelected also requires that subview to
        /// be the active one.
        /// </summary>
        private sealed class SubViewHandler : ProfilingEventHandler
        {
            private InstanceDetailsView _owner;
            private InstanceSubview _subview;
            internal SubViewHandler(InstanceDetailsView owner, InstanceSubview subview, UpdateInterval updateInterval)
                : base(updateInterval)
            {
                _owner = owner;
                _subview = subview;
            }

            #region ProfilingEventHandler Members

            public override void UpdateComboBoxes()
            {
                base.UpdateComboBoxes ();
                _owner.SelectedSubview = _subview;
            }

            public override bool IsSelected
            {
                get
                {
                    return base.IsSelected && _owner.SelectedSubview == _subview;
                }
            }

            #endregion
        }
        
        /// <summary>
        /// A display wrapper for a ManagedType in the view combo. ToString returns the name, while
        /// equality and the hash code use only TypeInfo, so two wrappers with different names for
        /// the same type are equal.
        /// </summary>
        private sealed class ManagedTypeListItem : IEquatable<ManagedTypeListItem>
        {
            #region Instance Fields

            internal readonly ManagedType TypeInfo;
            internal readonly string TypeName;

            #endregion

            #region Constructors

            internal ManagedTypeListItem(ManagedType typeInfo, string typeName)
            {
                this.TypeInfo = typeInfo;
                this.TypeName = typeName;
            }

            #endregion

            #region Public methods

            public override string ToString()
            {
                return TypeName;
            }

            public bool Equals( ManagedTypeListItem other )
            {
                return other != null && TypeInfo.Equals(other.TypeInfo);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ManagedTypeListItem);
            }

            public override int GetHashCode()
            {
                return TypeInfo.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Orders ManagedType objects by FullName. If either argument is null or not a ManagedType,
        /// the two are treated as equal (0).
        /// </summary>
        private sealed class ManagedTypeComparer : System.Collections.IComparer
        {
            #region IComparer Members

            public int Compare(object obj1, object obj2)
            {
                ManagedType type1 = obj1 as ManagedType;
                ManagedType type2 = obj2 as ManagedType;
                if (type1 != null && type2 != null)
                {
                    return type1.FullName.CompareTo(type2.FullName);
                }
                else
                    return 0;
            }

            #endregion
        }
    
        #endregion // Comparer methods
    }
}

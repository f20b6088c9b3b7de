/*
 * Shows the details of one instance from a session comparison and switches between a managed-type
 * view and an unmanaged-resource view with the cbView combo. Index 0 selects the type view,
 * reported as ToolbarMode.Idle, and any other index selects the resource view, reported as
 * ToolbarMode.Active. BindModels wires a type presenter and a resource selection, whose change
 * events drive DoUpdateUI (fills cbInstance with instance ids) and UpdateTitle, while UpdateUI
 * fills cbType with the compared types or resources. Picks made in cbType, cbInstance or the
 * navigator go to the host or browser, which raise the model events that refresh this view. The
 * updatingControls flag is raised around programmatic combo changes so the SelectedIndexChanged
 * handlers ignore them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace ProfilerUi
{
	public class InstanceComparisonView : DetailsViewBase
	{
		/// <summary>
		/// Longest type or resource name kept in the title before it is cut and "..." is appended.
		/// </summary>
		private const int MaxShortNameLength = 30;

		/// <summary>
		/// The maximum number of instances to list.
		/// </summary>
		private const int MaxNumberOfInstances = 5000;
		/// <summary>
		/// cbView item indexes: 0 is "Type:", 1 is "Resource:", matching the items added in
		/// InitializeComponent.
		/// </summary>
		private const int TypeViewIndex = 0;
		private const int ResourceViewIndex = 1;

		System.Windows.Forms.Label label3;
		System.ComponentModel.Container components;

		/// <summary>
		/// Set while this code changes combo selections itself; the selection handlers return at
		/// once while it is true, so refilling a combo does not navigate.
		/// </summary>
		private bool updatingControls;
		/// <summary>
		/// True when cbInstance holds only the current instance and the full list still has to be
		/// built; comboBrowsing_Enter checks it when the combo gets focus.
		/// </summary>
		private bool instancesDeferred;

		internal TypeInstanceDetailsControl typeView;
		internal InstanceDetailsView resourceView;
		private System.Windows.Forms.Label lType;
		/// <summary>
		/// Type and resource whose instances cbInstance currently lists; DoUpdateUI compares
		/// against them to skip a rebuild and only move the selection.
		/// </summary>
		ManagedType selectedType;
		UnmanagedResource selectedResource;
		private DevExpress.XtraEditors.ComboBoxEdit cbInstance;
		private InstanceNavigator rightNavigator;

		private ComboBoxEdit cbType;
		private ComboBoxEdit cbView;
		/// <summary>
		/// Horizontal gap between the header control and cbType, measured once from the designer
		/// layout so UpdateControlLayout can keep it when the header control changes.
		/// </summary>
		private int instanceControlOffset;
		private ViewModeItem typeModeItem;
		private ViewModeItem resourceModeItem;

        /// <summary>
        /// Id lists the navigator steps through, cached from the presenter and selection. Each
        /// index is the current instance's position in its list, or -1 when there is no instance or
        /// it is not in the list.
        /// </summary>
        private InstanceIdList typeInstanceIds = InstanceIdList.Empty;
        private int typeInstanceIndex = -1;
        private ResourceInstanceIdList resourceInstanceIds = ResourceInstanceIdList.Empty;
        private int resourceInstanceIndex = -1;

		public InstanceComparisonView()
		{
            // The designer places cbView at x 0 with width 84 and cbType at x 86, so the offset
            // starts as 86 - 84 = 2.
            InitializeComponent();
			
			this.instanceControlOffset = cbType.Left - cbView.Right;

			// Selecting the type view at start-up is done with the flag raised so
			// typeOrResourceChanged does not run before any model is bound.
			this.updatingControls = true;
			this.cbView.SelectedIndex = 0;
			this.updatingControls = false;

			this.cbInstance.DrawItem += new ListBoxDrawItemEventHandler(cbInstance_DrawItem);

			// The navigator reads its count and position from this view and sends its button
			// actions back through the adapter.
			this.rightNavigator.NavigatableControl = new NavigatorAdapter(this);
		}

        /// <summary>
        /// Draws instances that are not in the navigation list in a grey color. Those entries sit
        /// after the list's own ids in cbInstance, so any index at or beyond the list count is one
        /// of them.
        /// </summary>
        void cbInstance_DrawItem(
            object sender,
            ListBoxDrawItemEventArgs e)
        {
            int instanceCount;
            if (this.CurrentMode == ToolbarMode.Idle)
            {
                instanceCount = typeInstanceIds.Count;
            }
            else
            {
                instanceCount = resourceInstanceIds.Count;
            }

            // With an empty navigation list no item is greyed, because then the combo shows only
            // the retrieved instances.
            if (instanceCount > 0 &&
                e.Index >= instanceCount)
            {
                e.Appearance.ForeColor = SystemColors.ControlDark;
            }
            else
            {
                e.Appearance.ForeColor = SystemColors.WindowText;
            }
        }
		
        /// <summary>
        /// Must be called before the view is laid out or shown, because UpdateControlLayout,
        /// UpdateUI and DoUpdateUI read the presenter and selection stored here. The host is
        /// attached first and the sub views are bound before the events are subscribed. Title and
        /// layout are refreshed last, once both models are in place.
        /// </summary>
        internal void BindModels(
            TypeInstanceDetailsPresenter presenter,
            ResourceInstanceSelection selection)
        {
            base.AttachHost(((BasePresenter)presenter).Host);
            
            this.typeView.BindViewModel(presenter);
            this.resourceView.AttachViewer(selection);

            this.typePresenter = presenter;
            presenter.SelectedTypeChanged += new EventHandler(presenter_SelectedTypeChanged);
            presenter.InstancesChanged += new InstanceChangedHandler(presenter_InstancesChanged);

            this.resourceSelection = selection;
            selection.ResourceChanged += new EventHandler(selection_ResourceChanged);
            selection.InstanceChanged += new EventHandler(selection_InstanceChanged);

            UpdateTitle();
            UpdateControlLayout();
        }

        /// <summary>
        /// Forwards the tooltip setup to the type sub view only; the resource view gets no tooltip
        /// controller here.
        /// </summary>
        internal void ShowInstanceToolTip(
            InstanceTipSource tipSource,
            DevExpress.Utils.ToolTipController toolTipController)
        {
            this.typeView.SetToolTipController(tipSource, toolTipController);
        }

		/// <summary>
		/// Builds one mode item per sub view from the same context: the type view gets the Idle
		/// mode and the resource view gets Active. typeOrResourceChanged later calls RemoveRef on
		/// these same items.
		/// </summary>
		public override void OnContextChanged( ContextArgs args )
		{
            this.typeModeItem = new ViewModeItem(this, ToolbarMode.Idle, args);
            this.typeView.OnContextChanged( this.typeModeItem);

            this.resourceModeItem = new ViewModeItem(this, ToolbarMode.Active, args);
            this.resourceView.OnContextChanged( this.resourceModeItem);
		}

		/// <summary>
		/// Instance changes rebuild the instance combo (DoUpdateUI) and refresh the title.
		/// </summary>
		void presenter_InstancesChanged(object sender, InstanceChangedEventArgs e)
		{
			DoUpdateUI(true);
			UpdateTitle();
		}

        /// <summary>
        /// Only reacts while the type view is shown; the type combo is then updated to the
        /// presenter's type before the instance list is rebuilt.
        /// </summary>
        private void presenter_SelectedTypeChanged( object sender, EventArgs e )
		{
            if (this.cbView.SelectedIndex == 0)
            {
                this.SelectType(this.typePresenter.ManagedType);
                DoUpdateUI(true);
            }
		}

        /// <summary>
        /// A new resource instance refreshes the instance combo and the title in the same way as
        /// presenter_InstancesChanged.
        /// </summary>
        void selection_InstanceChanged( object sender, EventArgs e )
		{
			DoUpdateUI(true);
			UpdateTitle();
		}

        /// <summary>
        /// Only reacts in resource mode. The type combo is synced to the compared entry for the new
        /// resource with the flag raised, so cbType_SelectedIndexChanged does not select an
        /// instance again.
        /// </summary>
        void selection_ResourceChanged( object sender, EventArgs e )
        {
            if (this.CurrentMode == ToolbarMode.Active)
            {
                this.updatingControls = true;
                if (this.resourceSelection.SelectedResource != null)
                {
                    this.cbType.SelectedItem = base.SessionComparer.GetComparedResource(this.resourceSelection.SelectedResource);
                }
                else
                {
                    this.cbType.SelectedItem = null;
                }
                this.updatingControls = false;
                DoUpdateUI(true);
            }
        }

        /// <summary>
        /// Recomputes both navigator positions from the currently shown instances, then refreshes
        /// the navigator buttons so First/Prev/Next/Last match the new positions. An instance
        /// missing from its list leaves its index at -1.
        /// </summary>
        private void InvalidateNavigator()
        {
            this.typeInstanceIndex = -1;
            TypeInstance typeInstance = this.typePresenter.Instance;
            if (typeInstance != null)
            {
                TypeInstanceId id = typeInstance.InstanceId;
                this.typeInstanceIndex = this.typeInstanceIds.IndexOf( id );
            }

            this.resourceInstanceIndex = -1;
            ResourceInstanceBase resourceInstance = this.resourceSelection.SelectedInstance;
            if (resourceInstance != null)
            {
                ResourceInstanceId id = resourceInstance.InstanceId;
                this.resourceInstanceIndex = this.resourceInstanceIds.IndexOf( id );
            }

            this.rightNavigator.Buttons.UpdateButtonsState();
        }

        /// <summary>
        /// Tab activation and dock showing can change whether the header is present, so the layout
        /// is recomputed each time.
        /// </summary>
        protected override void OnTabActivated( EventArgs e )
        {
            base.OnTabActivated( e );
            UpdateControlLayout();
        }

        protected override void OnDockShown( EventArgs e )
        {
            base.OnDockShown( e );
            UpdateControlLayout();
        }

        /// <summary>
        /// With a header, cbView is shown and cbType starts after it. Without one, the "Type:"
        /// label is shown instead and the view is forced back to type mode with the flag raised.
        /// cbType is then moved to the new left edge and its sub views and items are refreshed.
        /// </summary>
        private void UpdateControlLayout()
        {
            int leftEdge;
            if (this.HasHeader)
            {
                this.cbView.Visible = true;
                this.lType.Visible = false;
                leftEdge = cbView.Right + this.instanceControlOffset;
            }
            else
            {
                this.cbView.Visible = false;
                this.lType.Visible = true;
                this.updatingControls = true;
                this.cbView.SelectedIndex = 0;
                this.updatingControls = false;
                leftEdge = lType.Right + this.instanceControlOffset;
            }

            // Only the left edge moves: the width grows by the distance moved left, so the right
            // edge stays. Example: Left 86 and new edge 34 (label right 32 plus offset 2) gives
            // width + 52 and X 34.
            if (this.cbType.Left != leftEdge)
            {
                Rectangle iBounds = this.cbType.Bounds;
                iBounds.Width += (iBounds.Left - leftEdge);
                iBounds.X = leftEdge;
                this.cbType.Bounds = iBounds;
            }
            
            UpdateSubView();
            UpdateUI();
        }

		/// <summary>
		/// Type mode is reported as Idle and resource mode as Active. Setting the property changes
		/// cbView without raising updatingControls, so typeOrResourceChanged runs and switches the
		/// sub view. Setting the current mode again does nothing, and any other value throws
		/// ArgumentException.
		/// </summary>
		internal ToolbarMode CurrentMode
		{
			get
			{
                if (this.cbView.SelectedIndex != TypeViewIndex)
                {
                    return ToolbarMode.Active;
                }
                else
                {
                    return ToolbarMode.Idle;
                }
			}
            set
            {
                if (value != this.CurrentMode)
                {
                    switch (value)
                    {
                        case ToolbarMode.Active:
                            this.cbView.SelectedIndex = ResourceViewIndex;
                            break;
                        case ToolbarMode.Idle:
                            this.cbView.SelectedIndex = TypeViewIndex;
                            break;
                        default:
                            throw new ArgumentException("value");
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the mode items created in OnContextChanged; both are null until a context has
        /// been set.
        /// </summary>
        internal ContextArgs TypeMode
        {
            get { return this.typeModeItem; }
        }

        internal ContextArgs ResourceMode
        {
            get { return this.resourceModeItem; }
        }

		/// <summary>
		/// Refreshes cbInstance for the current mode. If the presenter or selection now holds a
		/// different list object, the cache is replaced and the matching selected type or resource
		/// is cleared, which forces a full rebuild. If the same type or resource is still listed,
		/// only the selection is moved and the method returns early. The finally block still
		/// recomputes the navigator positions and ends the combo update.
		/// </summary>
		private void DoUpdateUI(bool updateType)
		{
            if (!object.ReferenceEquals(this.resourceSelection.InstanceIds, this.resourceInstanceIds))
            {
                this.resourceInstanceIds = this.resourceSelection.InstanceIds;
                this.selectedResource = null;
            }
            if (!object.ReferenceEquals(this.typePresenter.SelectedInstanceIds, this.typeInstanceIds))
            {
                this.typeInstanceIds = this.typePresenter.SelectedInstanceIds;
                this.selectedType = null;
            }

            updateType = false;
            bool typeMode = this.CurrentMode == ToolbarMode.Idle;
            // Exactly one of managedType and resource can be non-null, chosen by the current mode;
            // when both are null the combo is only cleared.
            ManagedType managedType = typeMode ? this.typePresenter.ManagedType : null;
            UnmanagedResource resource = !typeMode ? this.resourceSelection.SelectedResource : null;

            updatingControls = true;
            this.cbInstance.Properties.BeginUpdate();
			try
			{
                if (typeMode)
                {
                    // The early return only happens when the same type object is already listed,
                    // and selectedType is cleared whenever the cached id list is replaced.
                    if (managedType != null && this.selectedType == managedType)
                    {
                        if (this.typePresenter.Instance != null)
                        {
                            this.cbInstance.SelectedItem = this.typePresenter.Instance.InstanceId;
                        }
                        else
                        {
                            this.cbInstance.SelectedIndex = -1;
                        }
                        return;
                    }
                }
                else if (resource != null && this.selectedResource == resource)
                {
                    if (this.resourceSelection.SelectedInstance != null)
                    {
                        this.cbInstance.SelectedItem = this.resourceSelection.SelectedInstance.InstanceId;
                    }
                    else
                    {
                        this.cbInstance.SelectedIndex = -1;
                    }
                    return;
                }
                // From here the list is rebuilt from scratch, so both remembered selections are
                // reset until the new list is filled.
                this.cbInstance.Properties.Items.Clear();

                this.instancesDeferred = false;
                this.selectedType = null;
                this.selectedResource = null;

                if (managedType != null)
                {
                    if (updateType)
                    {
                        if (this.typePresenter.Instance != null)
                        {
                            this.cbInstance.Properties.Items.Add(this.typePresenter.Instance.InstanceId);
                            this.cbInstance.SelectedIndex = 0;
                        }
                        else
                        {
                            this.cbInstance.SelectedIndex = -1;
                        }

                        this.instancesDeferred = true;
                    }
                    else
                    {
                        // Full build for a type: up to MaxNumberOfInstances instances are fetched,
                        // with the current instance id passed along. If the cached navigation list
                        // is empty, the fetched array becomes the navigation list, so the
                        // navigator can still step through something.
                        RetrievedInstances instances;
                        TypeInstanceId currentInstanceId = this.typePresenter.Instance != null ? this.typePresenter.Instance.InstanceId : TypeInstanceId.Empty;
                        TypeInstanceId[] typeInstances = base.SessionComparer.GetTypeInstances( managedType, true, MaxNumberOfInstances, currentInstanceId, out instances );
                        if (this.typeInstanceIds.Count == 0)
                            this.typeInstanceIds = new InstanceIdList( typeInstances );

                        // The navigation ids are listed first, in their own order, followed by
                        // fetched ids not already listed, and only that tail is sorted. Example:
                        // cached [7, 3] and fetched [3, 9, 5] give [7, 3, 9, 5], then [7, 3, 5,
                        // 9]. The tail entries are the ones cbInstance_DrawItem greys.
                        UniqueSet<TypeInstanceId> listedInstances = new UniqueSet<TypeInstanceId>();
				
						ArrayList sortedArray = new ArrayList(typeInstances.Length) ;

                        for (int i = 0; i < this.typeInstanceIds.Count; i++)
                        {
                            TypeInstanceId id = this.typeInstanceIds[i];
                            sortedArray.Add(id);
                            listedInstances.Add(id);
                        }

                        for (int i = 0; i < typeInstances.Length; i++)
                        {
                            TypeInstanceId id = typeInstances[i];
                            if (!listedInstances.Contains(id))
                            {
                                sortedArray.Add(id);
                                listedInstances.Add( id );
                            }
                        }
                        int start = this.typeInstanceIds.Count;
                        // A null comparer makes ArrayList sort with the default comparer, so the
                        // id type has to be comparable.
                        sortedArray.Sort(start, sortedArray.Count - start, null );
                        this.cbInstance.Properties.Items.AddRange( sortedArray );

                        // Remembering the type lets the next call with the same type take the
                        // early-return path.
                        this.selectedType = managedType;
                        
                        if (this.typePresenter.Instance != null)
                        {
                            this.cbInstance.SelectedItem = this.typePresenter.Instance.InstanceId;
                        }
                        else
                        {
                            this.cbInstance.SelectedItem = null;
                        }
                    }
                }
                else if (resource != null)
                {
                    if (updateType)
                    {
                        if (this.resourceSelection.SelectedInstance != null)
                        {
                            this.cbInstance.Properties.Items.Add( this.resourceSelection.SelectedInstance.InstanceId );
                            this.cbInstance.SelectedIndex = 0;
                        }

                        this.instancesDeferred = true;
                    }
                    else
                    {
                        // Resource counterpart of the type branch: the navigation ids come first
                        // in their order, then the fetched ids not yet listed, sorted. An empty
                        // cached list is replaced by the fetched array first.
                        RetrievedInstances instances;
                        ResourceInstanceId currentInstanceId = this.resourceSelection.SelectedInstance != null ? this.resourceSelection.SelectedInstance.InstanceId : ResourceInstanceId.Empty;
                        ResourceInstanceId[] resourceInstances = base.SessionComparer.GetResourceInstances(resource, MaxNumberOfInstances, currentInstanceId, out instances );
                        if (this.resourceInstanceIds.Count == 0)
                            this.resourceInstanceIds = new ResourceInstanceIdList( resourceInstances );

                        UniqueSet<ResourceInstanceId> listedInstances = new UniqueSet<ResourceInstanceId>();
				
                        ArrayList sortedArray = new ArrayList(resourceInstances.Length) ;

                        for (int i = 0; i < this.resourceInstanceIds.Count; i++)
                        {
                            sortedArray.Add(this.resourceInstanceIds[i]);
                            listedInstances.Add(this.resourceInstanceIds[i]);
                        }

                        for (int i = 0; i < resourceInstances.Length; i++)
                        {
                            ResourceInstanceId id = resourceInstances[i];
                            if (!listedInstances.Contains(id))
                            {
                                listedInstances.Add(id);
                                sortedArray.Add(id);
                            }
                        }
                        int start = this.resourceInstanceIds.Count;
                        sortedArray.Sort(start, sortedArray.Count - start, null );
                        this.cbInstance.Properties.Items.AddRange( sortedArray );

                        this.selectedResource = resource;

                        // The selection comes from the id captured before fetching, so an empty id
                        // leaves nothing selected.
                        if (currentInstanceId != ResourceInstanceId.Empty)
                        {
                            this.cbInstance.SelectedItem = currentInstanceId;
                        }
                        else
                        {
                            this.cbInstance.SelectedItem = null;
                        }
                    }
                }
			}
            finally
            {
                // The navigator positions depend on the list just built, so they are recomputed
                // before the flag drops and the combo update ends.
                this.InvalidateNavigator();
                this.updatingControls = false;
                this.cbInstance.Properties.EndUpdate();
            }
		}
		
		/// <summary>
		/// Refills cbType for the current mode and shows the matching sub view. Types are wrapped
		/// in TypeItem2 with their full names and sorted by that text. Resources are sorted with
		/// ResourceInfoComparer and the compared entry for the current resource is selected. The
		/// instance combo is refreshed last.
		/// </summary>
		private void UpdateUI()
		{
            this.updatingControls = true;
            this.cbType.Properties.BeginUpdate();
            this.cbType.Properties.Items.Clear();
			
            if (this.CurrentMode == ToolbarMode.Idle)
            {
				ManagedType currentType = this.typePresenter.ManagedType;
				NameProvider nameProvider = this.TypeNames;
				
				ComparedSingleTypeInfo[] comparedTypes = base.SessionComparer.GetComparedTypes();
				TypeItem2[] typeItems = Array.ConvertAll<ComparedSingleTypeInfo, TypeItem2>(comparedTypes,
					comparedType => new TypeItem2(comparedType.TypeInfo, nameProvider.GetFullName(comparedType.TypeInfo)));
				Array.Sort<TypeItem2>(typeItems, (x, y) => x.ToString().CompareTo(y.ToString()));
                this.cbType.Properties.Items.AddRange(typeItems);

				// SelectType adds the presenter's type if it is not among the compared types, so
				// the current type is always shown in the combo.
				SelectType(currentType);
                this.typeView.Visible = true;
                this.resourceView.Visible = false;
			}
            else
            {
                UnmanagedResource currentResource = this.resourceSelection.SelectedResource;

                ComparedResourceInfo[] comparedResources = base.SessionComparer.GetComparedResources();
                Array.Sort(comparedResources, new ResourceInfoComparer());
                this.cbType.Properties.Items.AddRange(comparedResources);

                this.cbType.SelectedItem = base.SessionComparer.GetComparedResource(currentResource);

                this.resourceView.Visible = true;
                this.typeView.Visible = false;
			}
            this.cbType.Properties.EndUpdate();
			this.updatingControls = false;
			DoUpdateUI(true);
		}

        /// <summary>
        /// Only acts in type mode. TypeItem2 equality compares the managed type alone, so a new
        /// item matches an existing combo entry for the same type, and Contains and SelectedItem
        /// find that entry. A null type clears the selection.
        /// </summary>
        private void SelectType(ManagedType newSelectedType)
		{
            if (this.CurrentMode == ToolbarMode.Idle)
			{
                this.updatingControls = true;
				
				TypeItem2 selectedTypeItem = 
					newSelectedType != null ? new TypeItem2(newSelectedType, this.TypeNames.GetFullName( newSelectedType )) : null;
				
                if (newSelectedType != null && !this.cbType.Properties.Items.Contains(selectedTypeItem))
					this.cbType.Properties.Items.Add(selectedTypeItem);
				
				this.cbType.SelectedItem = selectedTypeItem;
				this.updatingControls = false;
			}
		}

		/// <summary>
		/// Builds the tab title from the shown instance and its type or resource name, cutting
		/// names longer than 30 characters. Example: a 45-character name becomes its first 30
		/// characters plus "...", 33 characters in all. With no instance in the current mode, the
		/// generic "Instance details" title is used.
		/// </summary>
		private void UpdateTitle()
		{
            bool titleUpdated = false;
            
            if (this.CurrentMode == ToolbarMode.Idle)
            {
                TypeInstance typeInstance = this.typePresenter.Instance;
                if (typeInstance != null)
                {
                    string tShortName = this.TypeNames.GetNestedName(typeInstance.ManagedType);
                    if (tShortName.Length > MaxShortNameLength)
                    {
                        tShortName = tShortName.Substring(0, MaxShortNameLength) + "...";
                    }
                    this.ShortTitleText = string.Format(CultureHelper.FormatCulture,
                        "Type instance details - {0} ({1})", typeInstance.InstanceId, tShortName );
                    titleUpdated = true;
                }
            }
            else
            {
                ResourceInstanceBase resourceInstance = this.resourceSelection.SelectedInstance;
                if (resourceInstance != null)
                {
                    string tShortName = resourceInstance.Resource.ResourceName;
                    if (tShortName.Length > MaxShortNameLength)
                    {
                        tShortName = tShortName.Substring(0, MaxShortNameLength) + "...";
                    }
                    this.ShortTitleText = string.Format(CultureHelper.FormatCulture,
                        "Resource instance details - {0} ({1})", resourceInstance.ToString(),
                        tShortName);
                    titleUpdated = true;
                }
            }
            if (!titleUpdated)
            {
                this.ShortTitleText = "Instance details";
            }
        }

        /// <summary>
        /// A user pick in cbInstance is sent to the browser together with the current navigation
        /// list. The item's runtime type decides whether the type or the resource instance view is
        /// opened.
        /// </summary>
        private void comboBrowsing_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.updatingControls)
                return;

            if (this.cbInstance.SelectedItem is TypeInstanceId)
            {
                TypeInstanceId instanceId =
                    (TypeInstanceId) this.cbInstance.SelectedItem;

                this.Browser.ShowTypeInstanceView( instanceId, this.typeInstanceIds, false, true );
            }
            else if (this.cbInstance.SelectedItem is ResourceInstanceId)
            {
                ResourceInstanceId id =
                    (ResourceInstanceId) this.cbInstance.SelectedItem;

                this.Browser.ShowResourceInstanceView( id, this.resourceInstanceIds, false, true );
            }
        }

		/// <summary>
		/// A user pick in cbType selects the first instance of the chosen type or resource. If it
		/// has none, the presenter or selection is given the type or resource directly and an empty
		/// instance is selected, so the view still shows the choice. Clearing the combo selects an
		/// empty instance.
		/// </summary>
		private void cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.updatingControls)
				return;

            if (this.CurrentMode == ToolbarMode.Idle)
            {
                TypeItem2 typeItem = this.cbType.SelectedItem as TypeItem2;
                if (typeItem != null)
                {
                    TypeInstanceId[] typeInstances = base.SessionComparer.GetTypeInstances(typeItem.managedType, true);
                    if (typeInstances.Length > 0)
                    {
                        base.Host.SelectTypeInstance(typeInstances[0], false, true);
                    }
                    else
                    {
                        this.typePresenter.ManagedType = typeItem.managedType;
                        base.Host.SelectTypeInstance(TypeInstanceId.Empty, false, true);
                    }
                }
                else
                {
                    base.Host.SelectTypeInstance(TypeInstanceId.Empty, false, true);
                }
            }
            else
            {
                ComparedResourceInfo resourceInfo = this.cbType.SelectedItem as ComparedResourceInfo;
                if (resourceInfo != null)
                {
                    ResourceInstanceId[] resourceInstances = base.SessionComparer.GetResourceInstances(resourceInfo.Resource);
                    if (resourceInstances.Length > 0)
                    {
                        base.Host.SelectResourceInstance(resourceInstances[0], false, true);
                    }
                    else
                    {
                        this.resourceSelection.SelectedResource = resourceInfo.Resource;
                        base.Host.SelectResourceInstance(ResourceInstanceId.Empty, false, true);
                    }
                }
                else
                {
                    base.Host.SelectResourceInstance(ResourceInstanceId.Empty, false, true);
                }
            }
        }

        /// <summary>
        /// When the combo holds only the current instance, the full instance list is built the
        /// first time it gets focus.
        /// </summary>
        private void comboBrowsing_Enter(object sender, EventArgs e)
        {
            if (this.instancesDeferred)
            {
                this.DoUpdateUI(false);
            }
        }
        
        /// <summary>
        /// Applies the header rule from UpdateControlLayout but leaves cbType where it is. Going
        /// back to type mode is done with the flag raised, so typeOrResourceChanged does not run
        /// and UpdateUI rebuilds the combos instead.
        /// </summary>
        protected override void OnRefreshEnabledState( EventArgs e )
        {
            base.OnRefreshEnabledState( e );

            bool hasHeader = this.HasHeader;

            this.updatingControls = true;

			if (hasHeader)
			{
                this.cbView.Visible = true;
                this.lType.Visible = false;
			}
			else
			{
                this.cbView.Visible = false;
                this.lType.Visible = true;
                this.cbView.SelectedIndex = 0;
			}

            this.updatingControls = false;

            this.UpdateUI();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the rest is left to the base class.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new System.Windows.Forms.Label();
            this.lType = new System.Windows.Forms.Label();
            this.typeView = new ProfilerUi.TypeInstanceDetailsControl();
            this.resourceView = new ProfilerUi.InstanceDetailsView();
            this.rightNavigator = new InstanceNavigator();
            this.cbInstance = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cbType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cbView = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.cbInstance.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbView.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Location = new System.Drawing.Point(660, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 16);
            this.label3.TabIndex = 3;
            this.label3.Text = "Instance:";
            // 
            // lType
            // 
            this.lType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lType.Location = new System.Drawing.Point(0, 4);
            this.lType.Name = "lType";
            this.lType.Size = new System.Drawing.Size(32, 14);
            this.lType.TabIndex = 0;
            this.lType.Text = "Type:";
            // 
            // typeView
            // 
            this.typeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.typeView.Location = new System.Drawing.Point(0, 22);
            this.typeView.Name = "typeView";
            this.typeView.Size = new System.Drawing.Size(900, 506);
            this.typeView.TabIndex = 1;
            // 
            // resourceView
            // 
            this.resourceView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resourceView.Location = new System.Drawing.Point(0, 22);
            this.resourceView.Name = "resourceView";
            this.resourceView.Size = new System.Drawing.Size(900, 506);
            this.resourceView.TabIndex = 2;
            // 
            // rightNavigator
            // 
            this.rightNavigator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rightNavigator.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.rightNavigator.Buttons.Append.Visible = false;
            this.rightNavigator.Buttons.CancelEdit.Visible = false;
            this.rightNavigator.Buttons.Edit.Visible = false;
            this.rightNavigator.Buttons.EndEdit.Visible = false;
            this.rightNavigator.Buttons.NextPage.Visible = false;
            this.rightNavigator.Buttons.PrevPage.Visible = false;
            this.rightNavigator.Buttons.Remove.Visible = false;
            this.rightNavigator.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            this.rightNavigator.Location = new System.Drawing.Point(832, 0);
            this.rightNavigator.Name = "rightNavigator";
            this.rightNavigator.Size = new System.Drawing.Size(68, 20);
            this.rightNavigator.TabIndex = 9;
            this.rightNavigator.Text = "rightNavigator";
            // 
            // cbInstance
            // 
            this.cbInstance.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbInstance.Location = new System.Drawing.Point(712, 0);
            this.cbInstance.Name = "cbInstance";
            this.cbInstance.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbInstance.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbInstance.Size = new System.Drawing.Size(120, 20);
            this.cbInstance.TabIndex = 10;
            this.cbInstance.SelectedIndexChanged += new System.EventHandler(this.comboBrowsing_SelectedIndexChanged);
            this.cbInstance.Enter += new System.EventHandler(this.comboBrowsing_Enter);
            // 
            // cbType
            // 
            this.cbType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbType.Location = new System.Drawing.Point(86, 0);
            this.cbType.Name = "cbType";
            this.cbType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbType.Size = new System.Drawing.Size(566, 20);
            this.cbType.TabIndex = 11;
            this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // cbView
            // 
            this.cbView.Location = new System.Drawing.Point(0, 0);
            this.cbView.Name = "cbView";
            this.cbView.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbView.Properties.Items.AddRange(new object[] {
            "Type:",
            "Resource:"});
            this.cbView.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbView.Size = new System.Drawing.Size(84, 20);
            this.cbView.TabIndex = 12;
            this.cbView.SelectedIndexChanged += new System.EventHandler(this.typeOrResourceChanged);
            // 
            // InstanceComparisonView
            // 
            this.Controls.Add(this.typeView);
            this.Controls.Add(this.rightNavigator);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lType);
            this.Controls.Add(this.resourceView);
            this.Controls.Add(this.cbInstance);
            this.Controls.Add(this.cbType);
            this.Controls.Add(this.cbView);
            this.Name = "InstanceComparisonView";
            this.Size = new System.Drawing.Size(900, 528);
            ((System.ComponentModel.ISupportInitialize)(this.cbInstance.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbView.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Runs when the user switches cbView, or when CurrentMode is set without the flag. It
        /// swaps the visible sub view, refills both combos for the new mode, calls RemoveRef on any
        /// mode item already created and refreshes the title.
        /// </summary>
        private void typeOrResourceChanged(object sender, EventArgs e)
        {
            if (this.updatingControls)
                return;

            UpdateSubView();
            UpdateUI();

            if ( this.typeModeItem != null)
            {
                this.typeModeItem.RemoveRef();
            }

            if (this.resourceModeItem != null)
            {
                this.resourceModeItem.RemoveRef();
            }

            UpdateTitle();
        }

        /// <summary>
        /// Shows the sub view that matches CurrentMode and hides the other; the flag is reset in
        /// finally even if the mode is not recognised.
        /// </summary>
        private void UpdateSubView()
        {
            this.updatingControls = true;
            try
            {
                switch (this.CurrentMode)
                {
                    case ToolbarMode.Active:
                        this.resourceView.Visible = true;
                        this.typeView.Visible = false;
                        break;
                    case ToolbarMode.Idle:
                        this.resourceView.Visible = false;
                        this.typeView.Visible = true;
                        break;
                    default:
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.CurrentCulture, "Unexpected subview '{0}'.", CurrentMode));
                }
            }
            finally
            {
                this.updatingControls = false;
            }
        }

        /// <summary>
        /// Lets the navigator step through the cached id list of the current mode, reading the
        /// count and position from the view and writing a new position back before opening the
        /// instance.
        /// </summary>
        private sealed class NavigatorAdapter : DevExpress.XtraEditors.INavigatableControl
        {
            private InstanceComparisonView details;

            internal NavigatorAdapter( InstanceComparisonView details )
            {
                this.details = details;
            }
            
            #region INavigatableControl Members

            public int Count
            {
                get 
                {
                    if (this.details.CurrentMode == ToolbarMode.Idle)
                    {
                        return this.details.typeInstanceIds.Count;
                    }
                    else
                    {
                        return this.details.resourceInstanceIds.Count;
                    }
                }
            }

            int DevExpress.XtraEditors.INavigatableControl.RecordCount
            {
                get { return Count; }
            }

            /// <summary>
            /// Navigator registration is not tracked, so both add and remove do nothing.
            /// </summary>
            public void RemoveNavigator(DevExpress.XtraEditors.INavigatorOwner navigatorOwner)
            {
            }

            /// <summary>
            /// First and Prev need a position above 0, while Next and Last need a position before
            /// the end. With position -1 (current instance not in the list), only Next and Last are
            /// enabled, and only if the list is not empty. Other buttons are always disabled.
            /// </summary>
            public bool IsActionEnabled(DevExpress.XtraEditors.NavigatorButtonType buttonType)
            {
                switch (buttonType)
                {
                    case NavigatorButtonType.First:
                    case NavigatorButtonType.Prev:
                        return CurrentIndex > 0;
                    case NavigatorButtonType.Next:
                    case NavigatorButtonType.Last:
                        return CurrentIndex + 1 < Count;
                }

                return false;
            }

            public void AddNavigator(DevExpress.XtraEditors.INavigatorOwner navigatorOwner)
            {
            }
            
            public int CurrentIndex
            {
                get
                {
                    if (this.details.CurrentMode == ToolbarMode.Idle)
                    {
                        return this.details.typeInstanceIndex;
                    }
                    else
                    {
                        return this.details.resourceInstanceIndex;
                    }
                }
            }

            int DevExpress.XtraEditors.INavigatableControl.Position
            {
                get { return CurrentIndex; }
            }

            /// <summary>
            /// Works out the target index, stores it as the new position and opens that instance
            /// with the whole list. Example: position 2 of 5 gives 3 for Next, 4 for Last, 1 for
            /// Prev and 0 for First. A button that is not allowed leaves the index at -1, so
            /// nothing happens.
            /// </summary>
            public void DoAction(DevExpress.XtraEditors.NavigatorButtonType buttonType)
            {
                int newIndex = -1;
                switch (buttonType)
                {
                    case NavigatorButtonType.First:
                        newIndex = 0;
                        break;
                    case NavigatorButtonType.Prev:
                        if (CurrentIndex > 0)
                            newIndex = CurrentIndex - 1;
                        break;
                    case NavigatorButtonType.Next:
                        if (CurrentIndex + 1 < Count)
                            newIndex = CurrentIndex + 1;
                        break;
                    case NavigatorButtonType.Last:
                        if (CurrentIndex + 1 < Count)
                            newIndex = Count - 1;
                        break;
                }

                if (newIndex >= 0)
                {
                    if (this.details.CurrentMode == ToolbarMode.Idle)
                    {
                        this.details.typeInstanceIndex = newIndex;
                        TypeInstanceId id = this.details.typeInstanceIds[newIndex];
                        this.details.Browser.ShowTypeInstanceView( id, this.details.typeInstanceIds, 
                            true, true );
                    }
                    else
                    {
                        this.details.resourceInstanceIndex = newIndex;
                        ResourceInstanceId id = this.details.resourceInstanceIds[newIndex];
                        this.details.Browser.ShowResourceInstanceView( id, this.details.resourceInstanceIds, 
                            true, true );
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Toolbar item bound to one view mode: running it switches the view to that mode, and it
        /// shows as checked only while the view is in that mode.
        /// </summary>
        private sealed class ViewModeItem : ModeItemBase
        {
            private InstanceComparisonView view;
            private ToolbarMode mode;

            internal ViewModeItem( InstanceComparisonView view, ToolbarMode mode, ContextArgs args )
                : base( args )
            {
                this.view = view;
                this.mode = mode;
            }

            public override void Execute()
            {
                base.Execute();
                this.view.CurrentMode = this.mode;
            }

            public override bool IsChecked
            {
                get { return base.IsChecked && this.view.CurrentMode == this.mode; }
            }
        }
        
        #region Nested ComboBoxItem class
        /// <summary>
        /// Type combo entry that displays the full name but compares and hashes by the managed
        /// type, so two entries for the same type count as equal whatever their names.
        /// </summary>
        private sealed class TypeItem2 : IEquatable<TypeItem2>
        {
            internal readonly ManagedType managedType;
            internal readonly string fullName;

            internal TypeItem2( ManagedType managedType, string fullName )
            {
                this.managedType = managedType;
                this.fullName = fullName;
            }

            public override string ToString()
            {
                return fullName;
            }

            public bool Equals(TypeItem2 other)
            {
                return other != null && this.managedType.Equals(other.managedType);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as TypeItem2);
            }

            public override int GetHashCode()
            {
                return this.managedType.GetHashCode();
            }
        }
        #endregion
    }
}

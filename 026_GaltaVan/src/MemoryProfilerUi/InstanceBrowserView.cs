/*
 * Displays the details of one managed type instance or one unmanaged resource instance. A mode
 * combo switches between them: index 0 selects types and any other index selects resources. A
 * filter combo picks the type or resource, an instance combo lists its instances, and a navigator
 * steps through the current navigation list. User picks go through History or Navigator, and the
 * navigation handlers refresh the combos through UpdateInstances and UpdateTitle. The isUpdating
 * flag is set around programmatic combo changes so the selection handlers don't treat them as user
 * navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

using i;
using s;

namespace MemoryProfilerUi
{
	/// <summary>
	/// Shows the details of a single type instance or resource instance.
	/// </summary>
	public class InstanceBrowserView : ProfilerViewBase
	{
		/// <summary>
		/// Longest type or resource name kept in the title. UpdateTitle cuts longer names to this
		/// many characters and appends "...", so a 42-character name becomes 33 characters.
		/// </summary>
		private const int TYPE_NAME_MAX_LENGTH = 30;
		/// <summary>
		/// Passed as the item count to the surface retrieval calls that fill the instance combo.
		/// </summary>
		private const int MAX_FILLED_TCS_ITEMS = 5000;
		/// <summary>
		/// Indexes into the items of _viewTypeCB. The Mode getter treats any index other than
		/// TypeViewIndex, including -1, as resource mode.
		/// </summary>
		private const int TypeViewIndex = 0;
		private const int ResourceViewIndex = 1;

		Label resourceLabel;
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// True while this class changes combo selections itself. The three SelectedIndexChanged
		/// handlers do nothing while it is set, so programmatic changes don't start a navigation or
		/// a refill.
		/// </summary>
		private bool isUpdating;
		private bool instancesPartiallyFilled;

		/// <summary>
		/// Both detail controls share the same bounds; UpdateSubviewVisibility and FillFilterCombo
		/// show one of them according to Mode.
		/// </summary>
		internal TypeInstanceDetailsControl typeView;
		internal ResourceInstanceView resourceView;
		
		Label typeLabel;

		/// <summary>Managed type for which type instances are showing. Can be null.</summary>
		ManagedType _lastTypeReq;

		/// <summary>Resource for which resource instances are showing. Can be null.</summary>
		UnmanagedResource _lastResReq;

		private DevExpress.XtraEditors.ComboBoxEdit _instanceCB;
		private global::InstanceNavigator _instanceNav;
		private DevExpress.XtraEditors.ComboBoxEdit _filterCB;
		private DevExpress.XtraEditors.ComboBoxEdit _viewTypeCB;

		/// <summary>
		/// Gap between the mode combo's right edge and the filter combo's left edge, taken from the
		/// designer layout so FixTopLayout can keep it when the label replaces the combo.
		/// </summary>
		int spaceBetweenFilterAndType;

		private SubviewToggle typeSubviewToggle;
		private SubviewToggle resourceSubviewToggle;

		/// <summary>
		/// Navigation lists that the instance navigator steps through. UpdateInstances takes them
		/// from the navigation services, or from freshly retrieved ids when that list is empty.
		/// Each index is the current instance's position in its list, or -1 when there is none or
		/// it isn't listed.
		/// </summary>
		private TypeInstanceList typeInstances = TypeInstanceList.Empty;
		private int currentTypeIndex = -1;
		private ResourceInstanceList resourceInstances = ResourceInstanceList.Empty;
		private int currentResourceIndex = -1;

		public InstanceBrowserView()
		{

			// The spacing below reads designer positions, so it must follow InitializeComponent.
			// Selecting the type view under isUpdating keeps _view_ValueChanged from refilling the
			// combos and notifying toggles during construction.
			InitializeComponent();

			// Calculate space between type combobox and filter combobox (assume combo boxes middle aligned)
			this.spaceBetweenFilterAndType = _filterCB.Left - _viewTypeCB.Right;

			// Start with the type view
			this.isUpdating = true;
			this._viewTypeCB.SelectedIndex = TypeViewIndex;
			this.isUpdating = false;

			this._instanceCB.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.OnInstanceItemsDrawItem);
			// The nested InstanceNavigator adapter, not the global navigator control it is
			// assigned to, supplies the buttons with the count and position of the current mode's
			// list.
			this._instanceNav.NavigatableControl = new InstanceNavigator(this);
		}

		/// <summary>
		/// Greys out combo items whose index is at or past the current mode's list count; these are
		/// ids that UpdateInstances appended from the surface query. With 3 listed instances and 5
		/// combo items, items 3 and 4 are dimmed; an empty list dims nothing.
		/// </summary>
		private void OnInstanceItemsDrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
		{
			int count;
			if (this.Mode == ViewMode.Type)
			{
				count = this.typeInstances.Count;
			}
			else
			{
				count = this.resourceInstances.Count;
			}
			if (count > 0 && e.Index >= count)
			{
				e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDark;
			}
			else
			{
				e.Appearance.ForeColor = System.Drawing.SystemColors.WindowText;
			}
		}

		/// <summary>
		/// Hands the router and tooltip controller to the type details control only; the resource
		/// view gets nothing here.
		/// </summary>
		internal void ShowToolTip(CommandRouter router, DevExpress.Utils.ToolTipController controller)
		{
			this.typeView.SetReportSource(router, controller);
		}

		/// <summary>
		/// Creates one toggle per mode from the same load arguments and gives each to its detail
		/// control. _view_ValueChanged later notifies both when the mode changes.
		/// </summary>
		public override void BindSubviewStates(ControlLoadArgs args)
		{
			this.typeSubviewToggle = new SubviewToggle(this, ViewMode.Type, args);
			this.typeView.OnAnalysisChanged(this.typeSubviewToggle);

			this.resourceSubviewToggle = new SubviewToggle(this, ViewMode.ResourceInstancesType, args);
			this.resourceView.OnLoadData(this.resourceSubviewToggle);
		}

		/// <summary>
		/// Refreshes the instance combo first, then the title, which reads the new current
		/// instance.
		/// </summary>
		private void OnInstancesNavigated(object sender, ViewModeEventArgs e)
		{
			this.UpdateInstances(true);
			this.UpdateTitle();
		}

		/// <summary>
		/// Reacts only in type mode: reselects the filter entry for the current type, then
		/// refreshes the instance combo.
		/// </summary>
		private void OnTypeValueChanged(object sender, EventArgs e)
		{
			if (this._viewTypeCB.SelectedIndex == TypeViewIndex)
			{
				this.SelectTypeFilter(this.TypeNavigation.CurrentType);

				this.UpdateInstances(true);
			}
		}

		private void TypeChanged(object sender, EventArgs e)
		{
			this.UpdateInstances(true);
			this.UpdateTitle();
		}

		/// <summary>
		/// In resource mode, mirrors the current resource into the filter combo under isUpdating so
		/// the filter handler doesn't navigate again, then refreshes the instances. A null resource
		/// clears the filter selection.
		/// </summary>
		private void NavigateRequested(object sender, EventArgs e)
		{
			if (this.Mode == ViewMode.ResourceInstancesType)
			{
				this.isUpdating = true;
				if (this.ResourceNavigation.CurrentResource != null)
				{
					this._filterCB.SelectedItem = this.surface.GetComparedResource(this.ResourceNavigation.CurrentResource);
				}
				else
				{
					this._filterCB.SelectedItem = null;
				}
				this.isUpdating = false;

				this.UpdateInstances(true);
			}
		}

		/// <summary>
		/// Looks up each navigation's current instance id in the matching list, so a missing
		/// current instance gives -1. The navigator buttons then reread their enablement through
		/// InstanceNavigator.
		/// </summary>
		private void UpdateInstanceButtonsState()
		{
			this.currentTypeIndex = -1;

			TypeInstance typeInstance = this.TypeNavigation.CurrentInstance;
			if (typeInstance != null)
			{
				TypeInstanceId typeInstanceId = typeInstance.InstanceId;

				this.currentTypeIndex = this.typeInstances.IndexOf(typeInstanceId);
			}
			this.currentResourceIndex = -1;
			ResourceInstanceBase resourceInstance = this.ResourceNavigation.CurrentInstance;
			if (resourceInstance != null)
			{
				ResourceInstanceId ri = resourceInstance.InstanceId;

				this.currentResourceIndex = this.resourceInstances.IndexOf(ri);
			}

			this._instanceNav.Buttons.UpdateButtonsState();
		}

		/// <summary>
		/// Both layout hooks realign the top row, which also refills the filter combo and the
		/// instance list.
		/// </summary>
		protected override void OnVisibleLayout(EventArgs e)
		{
			base.OnVisibleLayout (e);

			FixTopLayout ();
		}

		protected override void OnHandleLayout(EventArgs e)
		{
			base.OnHandleLayout(e);

			this.FixTopLayout();
		}

		/// <summary>
		/// Align controls located in the top right corner.
		/// </summary>
		private void FixTopLayout ()
		{
			int navigateToButtonLeft;

			// Without resources, the mode combo is replaced by the static label and the view is
			// forced back to type mode under isUpdating. FillFilterCombo at the end refreshes for
			// that mode anyway.
			if (base.ResourcesAvailable)
			{
				this._viewTypeCB.Visible = true;
				this.typeLabel.Visible = false;
				navigateToButtonLeft = this._viewTypeCB.Right + this.spaceBetweenFilterAndType;
			}
			else
			{
				this._viewTypeCB.Visible = false;
				this.typeLabel.Visible = true;

				isUpdating = true;
				this._viewTypeCB.SelectedIndex = TypeViewIndex;
				isUpdating = false;

				navigateToButtonLeft = this.typeLabel.Right + this.spaceBetweenFilterAndType;
			}

			// Moves the filter combo's left edge to just past the visible control and widens it by
			// the same amount, so its right edge stays put. With the designer layout the gap is 86
			// - 84 = 2. When the label (right edge 32) shows, the new left is 34 and the width
			// grows by 52 to 618, keeping the right edge at 652.
			if (this._filterCB.Left != navigateToButtonLeft)
			{
				Rectangle rectangle = this._filterCB.Bounds;
				rectangle.Width += rectangle.Left - navigateToButtonLeft;
				rectangle.X = navigateToButtonLeft;
				this._filterCB.Bounds = rectangle;
			}

			this.UpdateSubviewVisibility();
			this.FillFilterCombo();
		}

		/// <summary>
		/// Derived from the mode combo, not stored.
		/// </summary>
		internal ViewMode Mode
		{
			get
			{
				if (_viewTypeCB.SelectedIndex != TypeViewIndex)
				{
					return ViewMode.ResourceInstancesType;
				}
				else
				{
					return ViewMode.Type;
				}
			}
			// Changes the combo without isUpdating, so _view_ValueChanged runs and refreshes the
			// filter, subviews, toggles and title. Setting the current mode does nothing; any
			// other value than the two modes throws.
			set
			{
				if (value != Mode)
				{
					switch (value)
					{
						case ViewMode.ResourceInstancesType:
							_viewTypeCB.SelectedIndex = ResourceViewIndex;
							break;

						case ViewMode.Type:
							_viewTypeCB.SelectedIndex = TypeViewIndex;
							break;

						default:
							throw new ArgumentException("value");
					}
				}
			}
		}

		/// <summary>
		/// Exposes the toggles as their base load arguments; null until BindSubviewStates has run.
		/// </summary>
		internal ControlLoadArgs TypeSubview
		{
			get
			{
				return typeSubviewToggle;
			}
		}

		internal ControlLoadArgs ResourceSubview
		{
			get
			{
				return resourceSubviewToggle;
			}
		}

		/// <summary>
		/// Rebuilds or reselects the instance combo for the current mode's type or resource. A
		/// changed navigation list clears the cached request so the combo is rebuilt. If the same
		/// target as the last fill is current, only the selection is restored and the method
		/// returns early; the finally block still updates the buttons and ends the combo update.
		/// </summary>
		private void UpdateInstances(bool p_UpdateControls)
		{
			if (this.ResourceNavigation.Instances != this.resourceInstances)
			{
				this.resourceInstances = this.ResourceNavigation.Instances;
				this._lastResReq = null;
			}

			if (this.TypeNavigation.Instances != this.typeInstances)
			{
				this.typeInstances = this.TypeNavigation.Instances;
				this._lastTypeReq = null;
			}

			p_UpdateControls = false;

			// Only the current mode's target is set and the other stays null, so at most one
			// branch below runs.
			bool isTypeView = Mode == ViewMode.Type;

			ManagedType newmt = isTypeView ? this.TypeNavigation.CurrentType : null;
			UnmanagedResource newri = !isTypeView ? this.ResourceNavigation.CurrentResource : null;

			this.isUpdating = true;
			this._instanceCB.Properties.BeginUpdate();
			try
			{
				if (isTypeView)
				{
					if (newmt != null && this._lastTypeReq == newmt)
					{
						// Instances already requested
						if (this.TypeNavigation.CurrentInstance != null)
						{
							this._instanceCB.SelectedItem = this.TypeNavigation.CurrentInstance.InstanceId;
						}
						else
						{
							this._instanceCB.SelectedIndex = -1;
						}
						return;
					}
				}
				else if (newri != null && this._lastResReq == newri)
				{
					// Instances already requested
					if (this.ResourceNavigation.CurrentInstance != null)
					{
						_instanceCB.SelectedItem = this.ResourceNavigation.CurrentInstance.InstanceId;
					}
					else
					{
						_instanceCB.SelectedIndex = -1;
					}
					return;
				}
				// Recreate instances view
				this._instanceCB.Properties.Items.Clear();
				// Reached when the target changed or nothing is cached: both caches are cleared
				// and set again only after a full fill.
				this.instancesPartiallyFilled = false;
				this._lastTypeReq = null;
				this._lastResReq = null;

				if (newmt != null)
				{
					// Type loaded instances
					if (p_UpdateControls)
					{
						if (this.TypeNavigation.CurrentInstance != null)
						{
							this._instanceCB.Properties.Items.Add(this.TypeNavigation.CurrentInstance.InstanceId);
							this._instanceCB.SelectedIndex = 0;
						}
						else
						{
							this._instanceCB.SelectedIndex = -1;
						}

						this.instancesPartiallyFilled = true;
					}
					else
					{
						// Fill with top first remote instances.
						RetrievedInstances wInstances;
						TypeInstanceId currentInstance = this.TypeNavigation.CurrentInstance != null ? this.TypeNavigation.CurrentInstance.InstanceId : TypeInstanceId.Empty;
						// Asks the surface for the type's instances, passing the fill count and
						// the current instance id, or Empty when there is none.
						TypeInstanceId[] wTypesId = this.surface.GetTypeInstances(newmt, true, MAX_FILLED_TCS_ITEMS, currentInstance, out wInstances);
							
						// Use the retrieved instances if no instance list is available
						if (this.typeInstances.Count == 0)
						{
							// When navigation supplies no list, the retrieved ids become the list,
							// so the navigator buttons and the dimming in OnInstanceItemsDrawItem
							// use them.
							this.typeInstances = new TypeInstanceList(wTypesId);
						}

						{
							// Merges the navigation list with the retrieved ids: listed ids come
							// first in their order, and retrieved ids not yet seen are appended
							// once each.
							InstanceSet2<TypeInstanceId> listed = new InstanceSet2<TypeInstanceId>();
							ArrayList list = new ArrayList(wTypesId.Length);

							for (int i = 0; i < typeInstances.Count; ++i)
							{
								TypeInstanceId ti = typeInstances[i];
								list.Add(ti);
								listed.Add(ti);
							}

							for (int i = 0; i < wTypesId.Length; ++i)
							{
								TypeInstanceId ti = wTypesId[i];
								if (!listed.Contains(ti))
								{
									list.Add(ti);
									listed.Add(ti);
								}
							}

							// We need to sort ONLY new portion of data.
							// Old part was sorted already.
							int len = typeInstances.Count;
							// Sorts only the appended part with the default comparer. List [5, 2]
							// and retrieved [3, 2, 1] give [5, 2, 3, 1], and sorting from index 2
							// yields [5, 2, 1, 3]. When the list was just replaced by the
							// retrieved ids, the appended part is empty and retrieval order is
							// kept.
							list.Sort(len, list.Count - len, null);

							this._instanceCB.Properties.Items.AddRange(list);
						}

						// Remember the type for which instances are listed.
						this._lastTypeReq = newmt;

						// Restore selected item
						if (this.TypeNavigation.CurrentInstance != null)
						{
							// Restored while isUpdating is still set, so the selection change
							// doesn't trigger a JumpTo.
							this._instanceCB.SelectedItem = this.TypeNavigation.CurrentInstance.InstanceId;
						}
						else
						{
							this._instanceCB.SelectedItem = null;
						}
					}
				}
				else if (newri != null)
				{
					// Resource loaded instances
					if (p_UpdateControls)
					{
						if (this.ResourceNavigation.CurrentInstance != null)
						{
							this._instanceCB.Properties.Items.Add(this.ResourceNavigation.CurrentInstance.InstanceId);
							this._instanceCB.SelectedIndex = 0;
						}
						this.instancesPartiallyFilled = true;
					}
					else
					{
						// Fill with top first remote instances.
						RetrievedInstances wInstances;
						ResourceInstanceId currentInstance = this.ResourceNavigation.CurrentInstance != null ? this.ResourceNavigation.CurrentInstance.InstanceId : ResourceInstanceId.Empty;
						// Same retrieval and merge as the type branch, using the resource list and
						// resource ids.
						ResourceInstanceId[] wResourcesId = this.surface.GetResourceInstances(newri, MAX_FILLED_TCS_ITEMS, currentInstance, out wInstances);

						// Use the retrieved instances if no instance list is available
						if (this.resourceInstances.Count == 0)
						{
							this.resourceInstances = new ResourceInstanceList(wResourcesId);
						}

						{
							InstanceSet2<ResourceInstanceId> listed = new InstanceSet2<ResourceInstanceId>();
							ArrayList list = new ArrayList(wResourcesId.Length);

							for (int i = 0; i < this.resourceInstances.Count; ++i)
							{
								listed.Add(this.resourceInstances[i]);
								list.Add(this.resourceInstances[i]);
							}

							for (int i = 0; i < wResourcesId.Length; ++i)
							{
								ResourceInstanceId ti = wResourcesId[i];
								if (!listed.Contains(ti))
								{
									listed.Add(ti);
									list.Add(ti);
								}
							}

							// We need to sort ONLY new portion of data.
							// Old part was sorted already.
							int len = this.resourceInstances.Count;
							list.Sort(len, list.Count - len, null);

							this._instanceCB.Properties.Items.AddRange(list);
						}

						// Remember the resource for which instances are listed.
						this._lastResReq = newri;

						// Restore selected item
						if (currentInstance != ResourceInstanceId.Empty)
						{
							// Unlike the type branch, the selection comes from the id captured
							// before the query; an Empty id clears it.
							this._instanceCB.SelectedItem = currentInstance;
						}
						else
						{
							this._instanceCB.SelectedItem = null;
						}
					}
				}
			}
			finally
			{
				// After any changes in instances list we need renew navigator buttons state.
				this.UpdateInstanceButtonsState();

				this.isUpdating = false;
				this._instanceCB.Properties.EndUpdate();
			}
		}

		/// <summary>
		/// Rebuilds the filter combo for the current mode, shows the matching detail control, then
		/// refreshes the instance combo. Items are added and selected under isUpdating so no
		/// navigation starts.
		/// </summary>
		private void FillFilterCombo()
		{
			this.isUpdating = true;
			this._filterCB.Properties.BeginUpdate();

			this._filterCB.Properties.Items.Clear();
			if (this.Mode == ViewMode.Type)
			{
				ManagedType mt = this.TypeNavigation.CurrentType;
				NameProvider provider = this.NameProvider;
				ComparedSingleTypeInfo[] comparedTypes = this.surface.GetComparedTypes();
				// Wraps each compared type with its full name and sorts by that text using
				// string.CompareTo, which compares culture-sensitively.
				TypeItem2[] types = Array.ConvertAll(comparedTypes, type => new TypeItem2(type.TypeInfo, provider.GetFullName(type.TypeInfo)));
				Array.Sort(types, (first, second) => first.ToString().CompareTo(second.ToString()));
				this._filterCB.Properties.Items.AddRange(types);

				// The current type may be absent from the compared types; SelectTypeFilter adds it
				// in that case.
				this.SelectTypeFilter(mt);

				this.typeView.Visible = true;
				this.resourceView.Visible = false;
			}
			else
			{
				UnmanagedResource res = this.ResourceNavigation.CurrentResource;
				ComparedResourceInfo[] cris = this.surface.GetComparedResources();
				// Resource entries are sorted by ResourceFullNameComparer, and the surface's
				// compared entry for the current resource is selected.
				Array.Sort(cris, new ResourceFullNameComparer());
				this._filterCB.Properties.Items.AddRange(cris);
				this._filterCB.SelectedItem = this.surface.GetComparedResource(res);

				this.resourceView.Visible = true;
				this.typeView.Visible = false;
			}
			this._filterCB.Properties.EndUpdate();
			this.isUpdating = false;

			this.UpdateInstances(true);
		}

		private void SelectTypeFilter(ManagedType type)
		{
			// Does nothing outside type mode. TypeItem2 equality compares only ManagedType, so the
			// Contains check finds an entry for the same type whatever its name. A null type
			// clears the selection.
			if (this.Mode == ViewMode.Type)
			{
				this.isUpdating = true;
				TypeItem2 filter = type != null ? new TypeItem2(type, this.NameProvider.GetFullName(type)) : null;
				if (type != null && !this._filterCB.Properties.Items.Contains(filter))
				{
					this._filterCB.Properties.Items.Add(filter);
				}

				this._filterCB.SelectedItem = filter;
				this.isUpdating = false;
			}
		}

		private void UpdateTitle()
		{
			bool gotName = false;

			// Falls back to the generic title when the current mode has no current instance.
			if (this.Mode == ViewMode.Type)
			{
				TypeInstance ti = this.TypeNavigation.CurrentInstance;
				if (ti != null)
				{
					string tiName = this.NameProvider.GetNestedName(ti.ManagedType);
					if (tiName.Length > TYPE_NAME_MAX_LENGTH)
						tiName = tiName.Substring(0, TYPE_NAME_MAX_LENGTH) + "...";
					base.Title = string.Format(Localization.Culture, "Type instance details - {0} ({1})", ti.InstanceId, tiName);
					gotName = true;
				}
			}
			else
			{
				ResourceInstanceBase ri = this.ResourceNavigation.CurrentInstance;

				if (ri != null)
				{
					string resName = ri.Resource.ResourceName;
					if (resName.Length > TYPE_NAME_MAX_LENGTH)
						resName = resName.Substring(0, TYPE_NAME_MAX_LENGTH) + "...";
					base.Title = string.Format(Localization.Culture, "Resource instance details - {0} ({1})", ri.ToString(), resName);
					gotName = true;
				}
			}
			if (!gotName)
				base.Title = "Instance details";
		}

		private void _typeInstnceCB_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// Picks the list by the selected item's runtime id type, not by Mode; a null selection
			// matches neither and does nothing.
			if (this._instanceCB.SelectedItem is TypeInstanceId)
			{
				TypeInstanceId sel = (TypeInstanceId)this._instanceCB.SelectedItem;

				this.Navigator.JumpTo(sel, this.typeInstances, false, true);
			}
			else if (this._instanceCB.SelectedItem is ResourceInstanceId)
			{
				ResourceInstanceId sel = (ResourceInstanceId)this._instanceCB.SelectedItem;

				this.Navigator.JumpTo(sel, this.resourceInstances, false, true);
			}
		}

		private void _filterCB_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// Navigates to the first instance of the chosen type or resource. If it has none, the
			// current type or resource is set first and Empty is navigated to, so the view still
			// targets the choice. A cleared selection navigates to Empty.
			if (this.Mode == ViewMode.Type)
			{
				TypeItem2 comboValue = this._filterCB.SelectedItem as TypeItem2;

				if (comboValue != null)
				{
					TypeInstanceId[] ids = this.surface.GetTypeInstances(comboValue.ManagedType, true);

					if (ids.Length > 0)
					{
						this.History.NavigateTo(ids[0], false, true);
					}
					else
					{
						this.TypeNavigation.CurrentType = comboValue.ManagedType;
						this.History.NavigateTo(TypeInstanceId.Empty, false, true);
					}
				}
				else
				{
					this.History.NavigateTo(TypeInstanceId.Empty, false, true);
				}
			}
			else
			{
				ComparedResourceInfo comboValue = this._filterCB.SelectedItem as ComparedResourceInfo;

				if (comboValue != null)
				{
					ResourceInstanceId[] ids = this.surface.GetResourceInstances(comboValue.Resource);

					if (ids.Length > 0)
					{
						this.History.NavigateTo(ids[0], false, true);
					}
					else
					{
						this.ResourceNavigation.CurrentResource = comboValue.Resource;
						this.History.NavigateTo(ResourceInstanceId.Empty, false, true);
					}
				}
				else
				{
					this.History.NavigateTo(ResourceInstanceId.Empty, false, true);
				}
			}
		}

		private void _instanceCB_Enter(object sender, EventArgs e)
		{
			if (this.instancesPartiallyFilled)
			{
				this.UpdateInstances(false);
			}
		}

		/// <summary>
		/// Same visibility rule as FixTopLayout without moving the filter combo. Without resources
		/// the mode is forced to type view under isUpdating, then the filter and instance combos
		/// are rebuilt.
		/// </summary>
		protected override void ApplyVisibilityOnLoad(EventArgs e)
		{
			base.ApplyVisibilityOnLoad(e);

			bool resourcesAvailable = base.ResourcesAvailable;
			this.isUpdating = true;
			if (resourcesAvailable)
			{
				this._viewTypeCB.Visible = true;
				this.typeLabel.Visible = false;
			}
			else
			{
				this._viewTypeCB.Visible = false;
				this.typeLabel.Visible = true;
				this._viewTypeCB.SelectedIndex = TypeViewIndex;
			}
			this.isUpdating = false;

			this.FillFilterCombo();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if (components != null)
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
			this.resourceLabel = new System.Windows.Forms.Label();
			this.typeLabel = new System.Windows.Forms.Label();
			this.typeView = new TypeInstanceDetailsControl();
			this.resourceView = new ResourceInstanceView();
			this._instanceNav = new global::InstanceNavigator();
			this._instanceCB = new DevExpress.XtraEditors.ComboBoxEdit();
			this._filterCB = new DevExpress.XtraEditors.ComboBoxEdit();
			this._viewTypeCB = new DevExpress.XtraEditors.ComboBoxEdit();
			((System.ComponentModel.ISupportInitialize)(this._instanceCB.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._filterCB.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._viewTypeCB.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// resourceLabel
			// 
			this.resourceLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.resourceLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.resourceLabel.Location = new System.Drawing.Point(660, 4);
			this.resourceLabel.Name = "resourceLabel";
			this.resourceLabel.Size = new System.Drawing.Size(48, 16);
			this.resourceLabel.TabIndex = 3;
			this.resourceLabel.Text = "Instance:";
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
			// typeView
			// 
			this.typeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.typeView.Location = new System.Drawing.Point(0, 22);
			this.typeView.Name = "typeView";
			this.typeView.Size = new System.Drawing.Size(900, 506);
			this.typeView.TabIndex = 1;
			// 
			// resourceView
			// 
			this.resourceView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.resourceView.Location = new System.Drawing.Point(0, 22);
			this.resourceView.Name = "resourceView";
			this.resourceView.Size = new System.Drawing.Size(900, 506);
			this.resourceView.TabIndex = 2;
			// 
			// _instanceNav
			// 
			this._instanceNav.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._instanceNav.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this._instanceNav.Buttons.Append.Visible = false;
			this._instanceNav.Buttons.CancelEdit.Visible = false;
			this._instanceNav.Buttons.Edit.Visible = false;
			this._instanceNav.Buttons.EndEdit.Visible = false;
			this._instanceNav.Buttons.NextPage.Visible = false;
			this._instanceNav.Buttons.PrevPage.Visible = false;
			this._instanceNav.Buttons.Remove.Visible = false;
			this._instanceNav.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
			this._instanceNav.Location = new System.Drawing.Point(832, 0);
			this._instanceNav.Name = "_instanceNav";
			this._instanceNav.Size = new System.Drawing.Size(68, 20);
			this._instanceNav.TabIndex = 9;
			this._instanceNav.Text = "rightNavigator";
			// 
			// _instanceCB
			// 
			this._instanceCB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._instanceCB.Location = new System.Drawing.Point(712, 0);
			this._instanceCB.Name = "_instanceCB";
			this._instanceCB.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this._instanceCB.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this._instanceCB.Size = new System.Drawing.Size(120, 20);
			this._instanceCB.TabIndex = 10;
			this._instanceCB.SelectedIndexChanged += new System.EventHandler(this._typeInstnceCB_SelectedIndexChanged);
			this._instanceCB.Enter += new System.EventHandler(this._instanceCB_Enter);
			// 
			// _filterCB
			// 
			this._filterCB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._filterCB.Location = new System.Drawing.Point(86, 0);
			this._filterCB.Name = "_filterCB";
			this._filterCB.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this._filterCB.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this._filterCB.Size = new System.Drawing.Size(566, 20);
			this._filterCB.TabIndex = 11;
			this._filterCB.SelectedIndexChanged += new System.EventHandler(this._filterCB_SelectedIndexChanged);
			// 
			// _viewTypeCB
			// 
			this._viewTypeCB.Location = new System.Drawing.Point(0, 0);
			this._viewTypeCB.Name = "_viewTypeCB";
			this._viewTypeCB.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this._viewTypeCB.Properties.Items.AddRange(new object[] {
            "Type:",
            "Resource:"});
			this._viewTypeCB.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this._viewTypeCB.Size = new System.Drawing.Size(84, 20);
			this._viewTypeCB.TabIndex = 12;
			this._viewTypeCB.SelectedIndexChanged += new System.EventHandler(this._view_ValueChanged);
			// 
			// InstanceBrowserView
			// 
			this.Controls.Add(this.typeView);
			this.Controls.Add(this._instanceNav);
			this.Controls.Add(this.resourceLabel);
			this.Controls.Add(this.typeLabel);
			this.Controls.Add(this.resourceView);
			this.Controls.Add(this._instanceCB);
			this.Controls.Add(this._filterCB);
			this.Controls.Add(this._viewTypeCB);
			this.Name = "InstanceBrowserView";
			this.Size = new System.Drawing.Size(900, 528);
			((System.ComponentModel.ISupportInitialize)(this._instanceCB.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._filterCB.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._viewTypeCB.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs when the user or the Mode setter changes the mode combo. It swaps the visible
		/// subview, rebuilds the filter and instance combos, lets each toggle recheck
		/// IsCurrentMode, and retitles. The toggles are null until BindSubviewStates has run.
		/// </summary>
		private void _view_ValueChanged(object sender, EventArgs e)
		{
			if (!this.isUpdating)
			{
				this.UpdateSubviewVisibility();
				this.FillFilterCombo();

				// Notify the subview toggles about the mode change.
				if (this.typeSubviewToggle != null)
				{
					this.typeSubviewToggle.NotifyStateChanged();
				}
				if (this.resourceSubviewToggle != null)
				{
					this.resourceSubviewToggle.NotifyStateChanged();
				}

				this.UpdateTitle();
			}
		}

		private void UpdateSubviewVisibility()
		{
			// Shows only the current mode's detail control; the flag is reset in finally even if
			// the switch throws.
			this.isUpdating = true;
			try
			{
				switch (this.Mode)
				{
					case ViewMode.ResourceInstancesType:
						this.resourceView.Visible = true;
						this.typeView.Visible = false;
						break;

					case ViewMode.Type:
						this.resourceView.Visible = false;
						this.typeView.Visible = true;
						break;

					default:
						throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unexpected subview '{0}'.", this.Mode));
				}
			}
			finally
			{
				this.isUpdating = false;
			}
		}

		/// <summary>
		/// Adapter that gives the DevExpress navigator the record count and position of the current
		/// mode's list. DoAction turns a button press into a JumpTo on the owner's navigator.
		/// </summary>
		private sealed class InstanceNavigator : DevExpress.XtraEditors.INavigatableControl
		{
			private InstanceBrowserView owner;

			internal InstanceNavigator(InstanceBrowserView owner)
			{
				this.owner = owner;
			}

			public int InstanceCount
			{
				get
				{
					if (this.owner.Mode == ViewMode.Type)
					{
						return this.owner.typeInstances.Count;
					}
					return this.owner.resourceInstances.Count;
				}
			}

			public int CurrentIndex
			{
				get
				{
					if (this.owner.Mode == ViewMode.Type)
					{
						return this.owner.currentTypeIndex;
					}
					return this.owner.currentResourceIndex;
				}
			}

			/// <summary>
			/// The interface members map to the properties above.
			/// </summary>
			int DevExpress.XtraEditors.INavigatableControl.RecordCount
			{
				get { return this.InstanceCount; }
			}

			int DevExpress.XtraEditors.INavigatableControl.Position
			{
				get { return this.CurrentIndex; }
			}

			/// <summary>
			/// Registration requests are ignored; the owner refreshes the buttons itself in
			/// UpdateInstanceButtonsState.
			/// </summary>
			public void AddNavigator(DevExpress.XtraEditors.INavigatorOwner owner)
			{
			}

			public void RemoveNavigator(DevExpress.XtraEditors.INavigatorOwner owner)
			{
			}

			public bool IsActionEnabled(DevExpress.XtraEditors.NavigatorButtonType type)
			{
				// First and Prev need a position above 0; Next and Last need a position before the
				// last. With 4 instances at position 3, only First and Prev are enabled. At -1,
				// Next and Last are enabled if any instance exists; other button types are
				// disabled.
				switch (type)
				{
					case DevExpress.XtraEditors.NavigatorButtonType.First:
					case DevExpress.XtraEditors.NavigatorButtonType.Prev:
						return this.CurrentIndex > 0;

					case DevExpress.XtraEditors.NavigatorButtonType.Next:
					case DevExpress.XtraEditors.NavigatorButtonType.Last:
						return this.CurrentIndex + 1 < this.InstanceCount;

					default:
						return false;
				}
			}

			public void DoAction(DevExpress.XtraEditors.NavigatorButtonType type)
			{
				// -1 means no move, left for disallowed moves and unhandled buttons. From -1, Next
				// goes to 0 and Last to count - 1.
				int index = -1;
				switch (type)
				{
					case DevExpress.XtraEditors.NavigatorButtonType.First:
						index = 0;
						break;

					case DevExpress.XtraEditors.NavigatorButtonType.Prev:
						if (this.CurrentIndex > 0)
						{
							index = this.CurrentIndex - 1;
						}
						break;

					case DevExpress.XtraEditors.NavigatorButtonType.Next:
						if (this.CurrentIndex + 1 < this.InstanceCount)
						{
							index = this.CurrentIndex + 1;
						}
						break;

					case DevExpress.XtraEditors.NavigatorButtonType.Last:
						if (this.CurrentIndex + 1 < this.InstanceCount)
						{
							index = this.InstanceCount - 1;
						}
						break;
				}

				// The owner's index is stored before JumpTo so Position reports the new place
				// right away.
				if (index >= 0)
				{
					if (this.owner.Mode == ViewMode.Type)
					{
						this.owner.currentTypeIndex = index;
						TypeInstanceId typeInstanceId = this.owner.typeInstances[index];
						this.owner.Navigator.JumpTo(typeInstanceId, this.owner.typeInstances, true, true);
					}
					else
					{
						this.owner.currentResourceIndex = index;
						ResourceInstanceId resourceInstanceId = this.owner.resourceInstances[index];
						this.owner.Navigator.JumpTo(resourceInstanceId, this.owner.resourceInstances, true, true);
					}
				}
			}
		}

		/// <summary>
		/// Binds a load toggle to one mode. Activating it sets the owner's Mode, which switches the
		/// whole view through the combo handler. It reports current only when the base toggle is
		/// current and the owner is in its mode.
		/// </summary>
		private sealed class SubviewToggle : SubviewToggleBase
		{
			private InstanceBrowserView owner;
			private ViewMode mode;

			internal SubviewToggle(InstanceBrowserView owner, ViewMode mode, ControlLoadArgs args)
				: base(args)
			{
				this.owner = owner;
				this.mode = mode;
			}

			public override void ActivateMode()
			{
				base.ActivateMode();
				this.owner.Mode = this.mode;
			}

			public override bool IsCurrentMode
			{
				get
				{
					return base.IsCurrentMode && this.owner.Mode == this.mode;
				}
			}
		}

		/// <summary>
		/// Filter combo entry pairing a type with its display name. Equality and hash use only
		/// ManagedType, so two entries for the same type with different names are equal.
		/// </summary>
		private sealed class TypeItem2 : IEquatable<TypeItem2>
		{
			internal readonly ManagedType ManagedType;
			internal readonly string DisplayName;

			internal TypeItem2(ManagedType managedType, string displayName)
			{
				this.ManagedType = managedType;
				this.DisplayName = displayName;
			}

			public override string ToString()
			{
				return this.DisplayName;
			}

			public bool Equals(TypeItem2 other)
			{
				return other != null && this.ManagedType.Equals(other.ManagedType);
			}

			public override bool Equals(object obj)
			{
				return this.Equals(obj as TypeItem2);
			}

			public override int GetHashCode()
			{
				return this.ManagedType.GetHashCode();
			}
		}

		private sealed class FullNameComparer : IComparer
		{
			/// <summary>
			/// Orders ManagedType objects by FullName; a pair where either side isn't a ManagedType
			/// compares equal.
			/// </summary>
			public int Compare(object x, object y)
			{
				ManagedType first = x as ManagedType;
				ManagedType second = y as ManagedType;
				if (first != null && second != null)
				{
					return first.FullName.CompareTo(second.FullName);
				}
				return 0;
			}
		}
	}
}

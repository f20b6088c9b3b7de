/*
 * Lets the user browse the instances of one profiled managed type or one unmanaged resource,
 * switching between the two with a subview combo and hosting a detail control for each.
 * BindInstance must run first: it stores both models, subscribes to their change events and fills
 * the combos. Model events flow into UpdateResourceList, UpdateTypeList and UpdateInstancesList,
 * which rebuild the type/resource combo and the instance combo and then recompute navigator
 * positions. User picks in the combos and navigator buttons go out through notificationController
 * clicks instead of changing the models directly. The shared updatingResources flag stops
 * programmatic combo changes from re-entering the selection handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Drawing;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

using DevExpress.Utils;
using DevExpress.XtraEditors;

using Framework;
using Support;

namespace App.Inspector
{
    /// <summary>
    /// A control that allows displaying detailed information about individual instances, either type instances (for managed code) or resource instances (for unmanaged code).
    /// </summary>
    public class ProfilerInstanceView : ProfilerViewBase
    {
        /// <summary>
        /// Names longer than this many characters are cut in the window text, e.g. a 45-character
        /// name keeps its first 30 characters followed by "...".
        /// </summary>
        private const int MaxNameLength = 30;
        /// <summary>
        /// Passed as the result cap to GetTypeInstances and GetResourceInstances when the instance
        /// combo is filled.
        /// </summary>
        private const int MaxResults = 5000;
        private const int SubViewType = 0;
        private const int SubViewResource = 1;

        private Label label1;

        private IContainer components;

        /// <summary>
        /// Set while code changes combo selections or items itself; every SelectedIndexChanged
        /// handler returns early while it is true, so only user actions trigger clicks and
        /// refreshes.
        /// </summary>
        private bool updatingResources;
        /// <summary>
        /// True when the instance combo holds only the current selection; entering the combo then
        /// runs a full enumeration.
        /// </summary>
        private bool enumeratingInstances;
        internal TypeInstanceDetailsControl TypeControl;
        internal ResourceControlView ResourceControl;
        private Label lblType;
        /// <summary>
        /// Type whose instances the instance combo currently lists; null forces UpdateInstancesList
        /// to rebuild the combo.
        /// </summary>
        private ManagedType displayedType;
        /// <summary>
        /// Resource whose instances the instance combo currently lists; null forces a rebuild, like
        /// displayedType.
        /// </summary>
        private UnmanagedResource displayedResource;
        private ComboBoxEdit cbInstances;
        private NavigatorControl rightNavigator;
        private ComboBoxEdit cbTypes;
        private ComboBoxEdit cbSubView;
        /// <summary>
        /// Horizontal gap kept between the left combo or label and cbTypes; with the designer
        /// values it is 86 - 84 = 2.
        /// </summary>
        private int dropDownButtonsWidth;
        private ProfilerInstanceView.SubviewWrapper typeSubRegistration;
        private ProfilerInstanceView.SubviewWrapper resRegistration;
        /// <summary>
        /// Instance list last taken from the model; combo entries beyond its count are drawn
        /// greyed, and the navigator steps through it.
        /// </summary>
        private InstanceIdList displayedInstances = InstanceIdList.Empty;
        /// <summary>
        /// Index of the selected type instance in displayedInstances, or -1 when nothing is
        /// selected or the id is not listed.
        /// </summary>
        private int displayedInstancesPos = -1;
        private ResourceIdList displayedResInstances = ResourceIdList.Empty;
        /// <summary>
        /// Index of the selected resource instance in displayedResInstances, or -1, kept the same
        /// way as displayedInstancesPos.
        /// </summary>
        private int displayedResInstancesPos = -1;

        /// <summary>
        /// Constructs an instance of the control.
        /// </summary>
        public ProfilerInstanceView()
        {
            // The gap must be measured right after the designer layout, before UpdateLayout moves
            // cbTypes.
            InitializeComponent();
            dropDownButtonsWidth = cbTypes.Left - cbSubView.Right;
            // Selecting index 0 fires cbSubView_SelectedIndexChanged; the flag keeps that handler
            // from refreshing lists before BindInstance has supplied the models.
            this.updatingResources = true;
            this.cbSubView.SelectedIndex = 0;
            this.updatingResources = false;

            cbInstances.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(cbInstances_DrawItem);

            // The navigator reads counts and positions from this control and sends its button
            // actions back through it.
            this.rightNavigator.NavigatableControl = new InstanceNavigator(this);
        }

        /// <summary>
        /// Greys the entries that were appended from the latest fetch and are not part of the
        /// displayed instance list.
        /// </summary>
        private void cbInstances_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            int count;
            // Ascending stands for the type subview and Descending for the resource subview
            // throughout this class.
            if (this.Subview == SortOrder.Ascending)
                count = this.displayedInstances.Count;
            else
                count = displayedResInstances.Count;

            // Example: with 3 displayed ids and 5 items in the combo, items 3 and 4 are drawn
            // ControlDark. With an empty displayed list nothing is greyed.
            if (count > 0 && e.Index >= count)
            {
                e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDark;
            }
            else
                e.Appearance.ForeColor = System.Drawing.SystemColors.WindowText;
        }

        /// <summary>
        /// Profiler must be initialised before anything else, because UpdateLayout goes on to query
        /// it for types, resources and instances.
        /// </summary>
        internal void BindInstance(InstanceModel memoryProfilerModel, InstanceNode visualizationModel)
        {
            base.Initialize(memoryProfilerModel.Profiler);

            this.TypeControl.BindModel(memoryProfilerModel);
            this.ResourceControl.SetModel(visualizationModel);

            this.model = memoryProfilerModel;
            // Both models raise events that are routed into the list-update methods below; the
            // subscriptions are never removed here.
            memoryProfilerModel.SelectedTypeChanged += new EventHandler(model_SelectedTypeChanged);
            memoryProfilerModel.SelectedTypeInstancesChanged += new InstanceChangedHandler(model_SelectedTypeInstancesChanged);

            this.visualizationModel = visualizationModel;
            visualizationModel.SelectedResourceChanged += new EventHandler(visualizationModel_SelectedResourceChanged);
            visualizationModel.ResourceInstancesChanged += new EventHandler(visualizationModel_ResourceInstancesChanged);

            // Texts and layout are refreshed last, once both models are stored; UpdateLayout also
            // fills the type/resource and instance combos.
            this.UpdateTexts();

            this.UpdateLayout();
        }

        internal void AttachToolTips(SelectionModel2 selectionModel, DevExpress.Utils.ToolTipController toolTipController)
        {
            // Only the type detail control receives the selection model and tooltip controller.
            this.TypeControl.ApplySelection(selectionModel, toolTipController);
        }

        /// <summary>
        /// Registers the type and resource subviews, based on another subview.
        /// </summary>
        /// <param name="inheritedControl"></param>
        public override void InitializeSubviews(Subview inheritedControl)
        {
            // Two wrappers share the inherited subview; the Ascending one drives the type control
            // and the Descending one the resource control.
            this.typeSubRegistration = new ProfilerInstanceView.SubviewWrapper(this, SortOrder.Ascending, inheritedControl);
            this.TypeControl.ApplyViewState(typeSubRegistration);
            this.resRegistration = new ProfilerInstanceView.SubviewWrapper(this, SortOrder.Descending, inheritedControl);
            this.ResourceControl.InitializeSubviews(resRegistration);
        }

        /// <summary>
        /// A new instance list for the selected type refreshes the instance combo and the window
        /// text.
        /// </summary>
        private void model_SelectedTypeInstancesChanged(object sender, InstanceChangedEventArgs e)
        {
            this.UpdateInstancesList(true);

            this.UpdateTexts();
        }

        void model_SelectedTypeChanged(object sender, EventArgs e)
        {
            // Only reacts in the type subview; same test as Subview == SortOrder.Ascending.
            if (this.cbSubView.SelectedIndex == 0)
            {
                // Selects the new type in cbTypes, adding it if it was not listed, and then
                // rebuilds the instance combo.
                this.UpdateTypeList(this.model.SelectedType);

                this.UpdateInstancesList(true);
            }
        }

        private void visualizationModel_ResourceInstancesChanged(object sender, EventArgs e)
        {
            this.UpdateInstancesList(true);

            this.UpdateTexts();
        }

        /// <summary>
        /// Keeps cbTypes in step with the resource chosen elsewhere, but only when the resource
        /// subview is shown.
        /// </summary>
        private void visualizationModel_SelectedResourceChanged(object sender, EventArgs e)
        {
            if (this.Subview == SortOrder.Descending)
            {
                // Without the flag, setting SelectedItem would run cbTypes_SelectedIndexChanged
                // and click the resource's first instance, overriding the model's selection.
                this.updatingResources = true;

                if (this.visualizationModel.SelectedResource != null)
                    this.cbTypes.SelectedItem = this.Profiler.GetComparedResource(this.visualizationModel.SelectedResource);
                else
                    this.cbTypes.SelectedItem = null;

                this.updatingResources = false;

                this.UpdateInstancesList(true);
            }
        }

        /// <summary>
        /// Looks up the selected type and resource instances in the displayed lists so the
        /// navigator knows where it stands, then refreshes its button states.
        /// </summary>
        private void UpdateNavigatorPositions()
        {
            // Reset first so a missing selection leaves the position at -1, which enables Next but
            // not First or Prev.
            this.displayedInstancesPos = -1;
            TypeInstance selectedInstance = this.model.SelectedInstance;
            if (selectedInstance != null)
            {
                TypeInstanceId id = selectedInstance.InstanceId;
                this.displayedInstancesPos = this.displayedInstances.IndexOf(id);
            }

            this.displayedResInstancesPos = -1;
            ResourceInstanceBase selectedResourceInstance = this.visualizationModel.SelectedResourceInstance;
            if (selectedResourceInstance != null)
            {
                ResourceInstanceId id = selectedResourceInstance.InstanceId;
                this.displayedResInstancesPos = this.displayedResInstances.IndexOf(id);
            }

            this.rightNavigator.Buttons.UpdateButtonsState();
        }

        protected override void OnSizeChangedLayout(EventArgs e)
        {
            base.OnSizeChangedLayout(e);
            this.UpdateLayout();
        }

        protected override void OnLoadLayout(EventArgs e)
        {
            base.OnLoadLayout(e);
            this.UpdateLayout();
        }

        /// <summary>
        /// Embedded, the subview combo is shown; standalone, a plain "Type:" label replaces it and
        /// the view is forced to the type subview. cbTypes is then shifted so it starts just right
        /// of whichever is visible.
        /// </summary>
        private void UpdateLayout()
        {
            int typesLeft;
            if (this.IsEmbedded)
            {
                this.cbSubView.Visible = true;
                this.lblType.Visible = false;
                typesLeft = this.cbSubView.Right + this.dropDownButtonsWidth;
            }
            else
            {
                this.cbSubView.Visible = false;
                this.lblType.Visible = true;

                this.updatingResources = true;
                // A standalone view can only show types, so the index is reset under the flag
                // without running the change handler.
                this.cbSubView.SelectedIndex = 0;
                this.updatingResources = false;

                typesLeft = this.lblType.Right + this.dropDownButtonsWidth;
            }

            if (this.cbTypes.Left != typesLeft)
            {
                Rectangle bounds = this.cbTypes.Bounds;
                // Moves the left edge but keeps the right edge. Example: Left 86, Width 566, new
                // left 34 gives Width 618, so the right edge stays at 652.
                bounds.Width += bounds.Left - typesLeft;
                bounds.X = typesLeft;
                this.cbTypes.Bounds = bounds;
            }

            // Refreshes visibility and then the combo contents, since both depend on the subview
            // that may have just been reset.
            this.UpdateView();
            this.UpdateResourceList();
        }

        /// <summary>
        /// Puts the selected instance and its truncated type or resource name into Text, falling
        /// back to a generic title when the active subview has no selection.
        /// </summary>
        private void UpdateTexts()
        {
            bool textSet = false;
            if (Subview == SortOrder.Ascending)
            {
                TypeInstance selectedInstance = this.model.SelectedInstance;
                if (selectedInstance != null)
                {
                    string name = this.DocumentationProvider.GetNestedName(selectedInstance.ManagedType);
                    if (name.Length > MaxNameLength)
                        name = name.Substring(0, MaxNameLength) + "...";
                    this.Text = String.Format(CultureInfo.InvariantCulture, "Type instance details - {0} ({1})", selectedInstance.InstanceId, name);
                    textSet = true;
                }
            }
            else
            {
                ResourceInstanceBase selectedResource = this.visualizationModel.SelectedResourceInstance;
                if (selectedResource != null)
                {
                    string name = selectedResource.Resource.ResourceName;
                    if (name.Length > MaxNameLength)
                        name = name.Substring(0, MaxNameLength) + "...";
                    // Here {0} is the resource instance object's own string form, not its id.
                    this.Text = String.Format(CultureInfo.InvariantCulture, "Resource instance details - {0} ({1})", selectedResource, name);
                    textSet = true;
                }
            }

            if (!textSet)
                this.Text = "Instance details";
        }

        /// <summary>
        /// A user pick in the instance combo is forwarded as a click together with the whole
        /// displayed list. Items are either type ids or resource ids depending on the subview.
        /// </summary>
        private void cbInstances_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.updatingResources)
                return;

            if (this.cbInstances.SelectedItem is TypeInstanceId)
            {
                TypeInstanceId id = (TypeInstanceId)this.cbInstances.SelectedItem;
                this.notificationController.ClickType(id, this.displayedInstances, false, true);
            }
            else if(this.cbInstances.SelectedItem is ResourceInstanceId)
            {
                ResourceInstanceId id = (ResourceInstanceId)this.cbInstances.SelectedItem;
                this.notificationController.ClickResource(id, this.displayedResInstances, false, true);
            }
        }

        /// <summary>
        /// Picking a type or resource selects its first instance; when there are none, the model is
        /// pointed at the type or resource directly and an empty instance is clicked.
        /// </summary>
        private void cbTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.updatingResources)
                return;

            if (this.Subview == SortOrder.Ascending)
            {
                TypeItem wrapper = this.cbTypes.SelectedItem as TypeItem;
                if (wrapper != null)
                {
                    TypeInstanceId[] instances = this.Profiler.GetTypeInstances(wrapper.Type, true);
                    if (instances.Length > 0)
                    {
                        this.notificationController.ClickType(instances[0], false, true);
                    }
                    else
                    {
                        // With no instances to click, setting SelectedType is what keeps the
                        // picked type selected.
                        this.model.SelectedType = wrapper.Type;
                        this.notificationController.ClickType(TypeInstanceId.Empty, false, true);
                    }
                }
                else
                {
                    // A cleared selection clicks the empty id so the detail view shows nothing.
                    this.notificationController.ClickType(TypeInstanceId.Empty, false, true);
                }
            }
            else
            {
                ComparedResourceInfo wrapper = this.cbTypes.SelectedItem as ComparedResourceInfo;
                if (wrapper != null)
                {
                    ResourceInstanceId[] instances = this.Profiler.GetResourceInstances(wrapper.Resource);
                    if (instances.Length > 0)
                    {
                        this.notificationController.ClickResource(instances[0], false, true);
                    }
                    else
                    {
                        this.visualizationModel.SelectedResource = wrapper.Resource;
                        this.notificationController.ClickResource(ResourceInstanceId.Empty, false, true);
                    }
                }
                else
                {
                    this.notificationController.ClickResource(ResourceInstanceId.Empty, false, true);
                }
            }
        }

        /// <summary>
        /// When the last update put only the current selection into the list, focusing the combo
        /// runs the full enumeration so the drop-down shows every instance.
        /// </summary>
        private void cbInstances_Enter(object sender, EventArgs e)
        {
            if (this.enumeratingInstances)
                this.UpdateInstancesList(false);
        }

        protected override void OnVisibleSubviewChanged(EventArgs e)
        {
            base.OnVisibleSubviewChanged(e);
            // Does the same visibility swap as UpdateLayout, without moving cbTypes.
            bool parentSet = this.IsEmbedded;

            this.updatingResources = true;

            if (parentSet)
            {
                this.cbSubView.Visible = true;
                this.lblType.Visible = false;
            }
            else
            {
                this.cbSubView.Visible = false;
                this.lblType.Visible = true;

                // Standalone mode can only show types; the flag keeps this reset from running
                // cbSubView_SelectedIndexChanged.
                this.cbSubView.SelectedIndex = 0;
            }

            this.updatingResources = false;

            // Called after the flag is cleared, so the rebuilt lists can update the instance combo
            // normally.
            this.UpdateResourceList();
        }

        protected override void Dispose(bool disposing)
        {
            // components holds designer-created components and may be null; child controls are
            // disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.TypeControl = new App.Inspector.TypeInstanceDetailsControl();
            this.ResourceControl = new ResourceControlView();
            this.rightNavigator = new NavigatorControl();
            this.cbInstances = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cbTypes = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cbSubView = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.cbInstances.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypes.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSubView.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(660, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "Instance:";
            // 
            // lblType
            // 
            this.lblType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblType.Location = new System.Drawing.Point(0, 4);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(32, 14);
            this.lblType.TabIndex = 0;
            this.lblType.Text = "Type:";
            // 
            // TypeControl
            // 
            this.TypeControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TypeControl.Location = new System.Drawing.Point(0, 22);
            this.TypeControl.Name = "TypeControl";
            this.TypeControl.Size = new System.Drawing.Size(900, 506);
            this.TypeControl.TabIndex = 1;
            // 
            // ResourceControl
            // 
            this.ResourceControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ResourceControl.Location = new System.Drawing.Point(0, 22);
            this.ResourceControl.Name = "ResourceControl";
            this.ResourceControl.Size = new System.Drawing.Size(900, 506);
            this.ResourceControl.TabIndex = 2;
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
            // cbInstances
            // 
            this.cbInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbInstances.Location = new System.Drawing.Point(712, 0);
            this.cbInstances.Name = "cbInstances";
            this.cbInstances.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbInstances.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbInstances.Size = new System.Drawing.Size(120, 20);
            this.cbInstances.TabIndex = 10;
            this.cbInstances.SelectedIndexChanged += new System.EventHandler(this.cbInstances_SelectedIndexChanged);
            this.cbInstances.Enter += new System.EventHandler(this.cbInstances_Enter);
            // 
            // cbTypes
            // 
            this.cbTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbTypes.Location = new System.Drawing.Point(86, 0);
            this.cbTypes.Name = "cbTypes";
            this.cbTypes.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbTypes.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbTypes.Size = new System.Drawing.Size(566, 20);
            this.cbTypes.TabIndex = 11;
            this.cbTypes.SelectedIndexChanged += new System.EventHandler(this.cbTypes_SelectedIndexChanged);
            // 
            // cbSubView
            // 
            this.cbSubView.Location = new System.Drawing.Point(0, 0);
            this.cbSubView.Name = "cbSubView";
            this.cbSubView.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbSubView.Properties.Items.AddRange(new object[] {
            "Type:",
            "Resource:"});
            this.cbSubView.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbSubView.Size = new System.Drawing.Size(84, 20);
            this.cbSubView.TabIndex = 12;
            this.cbSubView.SelectedIndexChanged += new System.EventHandler(this.cbSubView_SelectedIndexChanged);
            // 
            // ProfilerInstanceView
            // 
            this.Controls.Add(this.TypeControl);
            this.Controls.Add(this.rightNavigator);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.ResourceControl);
            this.Controls.Add(this.cbInstances);
            this.Controls.Add(this.cbTypes);
            this.Controls.Add(this.cbSubView);
            this.Name = "ProfilerInstanceView";
            this.Size = new System.Drawing.Size(900, 528);
            ((System.ComponentModel.ISupportInitialize)(this.cbInstances.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypes.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSubView.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The order matters: swap the detail controls, rebuild the combos for the new subview, let
        /// both wrappers report the change, then refresh the title for the new selection.
        /// </summary>
        private void cbSubView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.updatingResources)
            {
                this.UpdateView();
                this.UpdateResourceList();

                // Wrappers exist only after InitializeSubviews, so a switch made before then skips
                // the notifications.
                if (this.typeSubRegistration != null)
                {
                    typeSubRegistration.OnViewChanged();
                }

                if (this.resRegistration != null)
                {
                    resRegistration.OnViewChanged();
                }

                this.UpdateTexts();
            }
        }

        /// <summary>
        /// Shows the detail control that matches the current subview and hides the other one.
        /// </summary>
        private void UpdateView()
        {
            this.updatingResources = true;

            try
            {
                switch (this.Subview)
                {
                    case SortOrder.Descending:
                        this.ResourceControl.Visible = true;
                        this.TypeControl.Visible = false;
                        break;
                    case SortOrder.Ascending:
                        this.ResourceControl.Visible = false;
                        this.TypeControl.Visible = true;
                        break;
                    default:
                        // Subview only yields Ascending or Descending, so this arm guards against
                        // any other SortOrder.
                        throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Unexpected subview '{0}'.", this.Subview));
                }
            }
            finally
            {
                this.updatingResources = false;
            }
        }

        /// <summary>
        /// Refills cbTypes for the current subview and then rebuilds the instance combo.
        /// BeginUpdate/EndUpdate batch the item changes, and the flag keeps the handlers quiet
        /// while items and selection change.
        /// </summary>
        private void UpdateResourceList()
        {
            this.updatingResources = true;

            this.cbTypes.Properties.BeginUpdate();
            this.cbTypes.Properties.Items.Clear();

            if (this.Subview == SortOrder.Ascending)
            {
                ManagedType selectedType = this.model.SelectedType;
                NameProvider nameProvider = this.DocumentationProvider;
                ComparedSingleTypeInfo[] comparedTypes = this.Profiler.GetComparedTypes();
                // Each compared type is wrapped with its full name, which becomes both the
                // displayed text and the sort key.
                TypeItem[] typeItems = Array.ConvertAll<ComparedSingleTypeInfo, TypeItem>(comparedTypes, info => new TypeItem(info.TypeInfo, nameProvider.GetFullName(info.TypeInfo)));
                // Sorts by display name with culture-sensitive string comparison.
                Array.Sort<TypeItem>(typeItems, (x, y) => x.ToString().CompareTo(y.ToString()));

                this.cbTypes.Properties.Items.AddRange(typeItems);

                // Reselects the model's type; it is added to the list if the compared types did
                // not include it.
                UpdateTypeList(selectedType);

                this.TypeControl.Visible = true;
                this.ResourceControl.Visible = false;
            }
            else
            {
                UnmanagedResource currentResource = this.visualizationModel.SelectedResource;
                ComparedResourceInfo[] comparedResources = this.Profiler.GetComparedResources();
                Array.Sort(comparedResources, new ResourceInfoComparer());

                this.cbTypes.Properties.Items.AddRange(comparedResources);
                // The model's resource is mapped to its compared-resource entry so the matching
                // combo item is selected.
                this.cbTypes.SelectedItem = this.Profiler.GetComparedResource(currentResource);

                this.ResourceControl.Visible = true;
                this.TypeControl.Visible = false;
            }

            this.cbTypes.Properties.EndUpdate();

            // The flag must be cleared before UpdateInstancesList, which sets and clears it again
            // itself.
            this.updatingResources = false;

            this.UpdateInstancesList(true);
        }

        /// <summary>
        /// Does nothing in the resource subview. TypeItem equality compares only the wrapped type,
        /// so a freshly built wrapper still matches an existing item.
        /// </summary>
        private void UpdateTypeList(ManagedType selectedType)
        {
            if (this.Subview == SortOrder.Ascending)
            {
                this.updatingResources = true;

                TypeItem selectedWrapper = selectedType != null ? new TypeItem(selectedType, this.DocumentationProvider.GetFullName(selectedType)) : null;

                // A type missing from the compared list is added so it can still be shown as
                // selected; a null type clears the selection.
                if (selectedType != null && !this.cbTypes.Properties.Items.Contains(selectedWrapper))
                    this.cbTypes.Properties.Items.Add(selectedWrapper);

                this.cbTypes.SelectedItem = selectedWrapper;
                
                this.updatingResources = false;
            }
        }

        /// <summary>
        /// Refreshes the instance combo for the current subview. If the combo already lists the
        /// selected type or resource, only its selection is changed; otherwise it is refilled from
        /// the profiler.
        /// </summary>
        private void UpdateInstancesList(bool forceInitialFetch)
        {
            // A different list from the model replaces the displayed one and clears
            // displayedResource, so the combo is rebuilt below.
            if (this.visualizationModel.ResourceInstances != this.displayedResInstances)
            {
                this.displayedResInstances = this.visualizationModel.ResourceInstances;
                displayedResource = null;
            }

            if (this.model.SelectedTypeInstances != this.displayedInstances)
            {
                this.displayedInstances = this.model.SelectedTypeInstances;
                displayedType = null;
            }

            forceInitialFetch = false;
            // Only one of selectedType and currentResource can be non-null, which picks the branch
            // below.
            bool typeView = this.Subview == SortOrder.Ascending;
            ManagedType selectedType = typeView ? this.model.SelectedType : null;
            UnmanagedResource currentResource = !typeView ? this.visualizationModel.SelectedResource : null;

            this.updatingResources = true;
            this.cbInstances.Properties.BeginUpdate();

            try
            {
                if (typeView)
                {
                    // Early exit when the same type is still listed; the finally block still
                    // refreshes navigator positions and ends the update.
                    if (selectedType != null && displayedType == selectedType)
                    {
                        if (this.model.SelectedInstance != null)
                            this.cbInstances.SelectedItem = this.model.SelectedInstance.InstanceId;
                        else
                            this.cbInstances.SelectedIndex = -1;

                        return;
                    }
                }
                else if (currentResource != null && displayedResource == currentResource)
                {
                    if (this.visualizationModel.SelectedResourceInstance != null)
                        this.cbInstances.SelectedItem = this.visualizationModel.SelectedResourceInstance.InstanceId;
                    else
                        this.cbInstances.SelectedIndex = -1;

                    return;
                }

                // From here on the combo is rebuilt from scratch; the displayed markers are
                // cleared and set again only after a successful fill.
                this.cbInstances.Properties.Items.Clear();
                this.enumeratingInstances = false;
                displayedType = null;
                displayedResource = null;

                if (selectedType != null)
                {
                    if (forceInitialFetch)
                    {
                        if (this.model.SelectedInstance != null)
                        {
                            this.cbInstances.Properties.Items.Add(this.model.SelectedInstance.InstanceId);
                            this.cbInstances.SelectedIndex = 0;
                        }
                        else
                        {
                            this.cbInstances.SelectedIndex = -1;
                        }

                        this.enumeratingInstances = true;
                    }
                    else
                    {
                        RetrievedInstances retrieveInfo;
                        TypeInstanceId currentInstance = this.model.SelectedInstance != null ? this.model.SelectedInstance.InstanceId : TypeInstanceId.Empty;
                        // Fetches up to MaxResults ids, passing the current instance so the
                        // profiler can take it into account.
                        TypeInstanceId[] instances = this.Profiler.GetTypeInstances(selectedType, true, MaxResults, currentInstance, out retrieveInfo);
                        
                        // With nothing displayed yet, the fetched ids become the displayed list,
                        // so none of them are greyed when drawn.
                        if (this.displayedInstances.Count == 0)
                        {
                            this.displayedInstances = new InstanceIdList(instances);
                        }
                        
                        // The displayed type instances might have been grabbed before a
                        // garbage collection, so the instance list might already contain
                        // some instances and garbage. We can't just clear it, since the
                        // detailed information (or instance document Treeview selections
                        // will be lost. So we first figure out what's new, and then
                        // append the new instance id's only.
                        UniqueList<TypeInstanceId> existingInstances = new UniqueList<TypeInstanceId>();
                        // Displayed ids come first in their original order, followed by fetched
                        // ids not already present. The UniqueList makes the duplicate check and
                        // keeps each id once.
                        ArrayList existingIdList = new ArrayList(instances.Length);
                        for (int i = 0; i < this.displayedInstances.Count; i++)
                        {
                            TypeInstanceId id = this.displayedInstances[i];
                            existingIdList.Add(id);
                            existingInstances.Add(id);
                        }

                        for (int i = 0; i < instances.Length; i++)
                        {
                            TypeInstanceId id = instances[i];
                            if (!existingInstances.Contains(id))
                            {
                                existingIdList.Add(id);
                                existingInstances.Add(id);
                            }
                        }

                        int insertPos = this.displayedInstances.Count;
                        // Sorts only the appended tail. Example: displayed [7, 3] and fetched [3,
                        // 9, 5] give [7, 3, 9, 5], and the tail sort yields [7, 3, 5, 9].
                        existingIdList.Sort(insertPos, existingIdList.Count - insertPos, null);

                        this.cbInstances.Properties.Items.AddRange(existingIdList);

                        // Marks the combo as filled for this type, so the next update for the same
                        // type takes the early exit above.
                        displayedType = selectedType;

                        if (this.model.SelectedInstance != null)
                            this.cbInstances.SelectedItem = this.model.SelectedInstance.InstanceId;
                        else
                            this.cbInstances.SelectedItem = null;
                    }
                }
                else if (currentResource != null)
                {
                    if (forceInitialFetch)
                    {
                        if (this.visualizationModel.SelectedResourceInstance != null)
                        {
                            this.cbInstances.Properties.Items.Add(this.visualizationModel.SelectedResourceInstance.InstanceId);
                            this.cbInstances.SelectedIndex = 0;
                        }

                        this.enumeratingInstances = true;
                    }
                    else
                    {
                        RetrievedInstances retrieveInfo;
                        ResourceInstanceId currentInstance = this.visualizationModel.SelectedResourceInstance != null ? this.visualizationModel.SelectedResourceInstance.InstanceId : ResourceInstanceId.Empty;
                        // Resource counterpart of the type fetch, capped by MaxResults in the same
                        // way.
                        ResourceInstanceId[] instances = this.Profiler.GetResourceInstances(currentResource, MaxResults, currentInstance, out retrieveInfo);
                        if (this.displayedResInstances.Count == 0)
                        {
                            this.displayedResInstances = new ResourceIdList(instances);
                        }

                        // The displayed resource instances might have been grabbed before a
                        // garbage collection, so the instance list might already contain
                        // some instances and garbage. We can't just clear it, since the
                        // detailed information (or instance document Treeview selections
                        // will be lost. So we first figure out what's new, and then
                        // append the new instance id's only.
                        UniqueList<ResourceInstanceId> existingInstances = new UniqueList<ResourceInstanceId>();
                        ArrayList existingIdList = new ArrayList(instances.Length);
                        for (int i = 0; i < this.displayedResInstances.Count; i++)
                        {
                            existingIdList.Add(this.displayedResInstances[i]);
                            existingInstances.Add(this.displayedResInstances[i]);
                        }

                        for (int i = 0; i < instances.Length; i++)
                        {
                            ResourceInstanceId id = instances[i];
                            if (!existingInstances.Contains(id))
                            {
                                existingInstances.Add(id);
                                existingIdList.Add(id);
                            }
                        }

                        // Same tail sort as the type branch; the displayed prefix keeps its order
                        // so the greyed indexes line up with the draw handler.
                        int insertPos = this.displayedResInstances.Count;
                        existingIdList.Sort(insertPos, existingIdList.Count - insertPos, null);

                        this.cbInstances.Properties.Items.AddRange(existingIdList);

                        displayedResource = currentResource;

                        // Reselects the instance captured before the fetch, or clears the
                        // selection when there was none.
                        if (currentInstance != ResourceInstanceId.Empty)
                            this.cbInstances.SelectedItem = currentInstance;
                        else
                            this.cbInstances.SelectedItem = null;
                    }
                }
            }
            finally
            {
                // Runs on every path, including the early returns, so navigator positions always
                // match the current lists before the flag is cleared.
                this.UpdateNavigatorPositions();
                this.updatingResources = false;
                this.cbInstances.Properties.EndUpdate();
            }
        }

        /// <summary>
        /// Index 0 of cbSubView means types (Ascending); any other index, including -1, means
        /// resources (Descending).
        /// </summary>
        internal SortOrder Subview
        {
            get 
            {
                if (this.cbSubView.SelectedIndex != 0)
                    return SortOrder.Descending;
                else
                    return SortOrder.Ascending;
            }

            set
            {
                // Only a real change assigns the index, which fires cbSubView_SelectedIndexChanged
                // and refreshes the whole view.
                if (value != Subview)
                {
                    switch (value)
                    {
                        case SortOrder.Descending:
                            this.cbSubView.SelectedIndex = 1;
                            break;
                        case SortOrder.Ascending:
                            this.cbSubView.SelectedIndex = 0;
                            break;
                        default:
                            // Any SortOrder other than Ascending or Descending, such as None, is
                            // rejected.
                            throw new ArgumentException("value");
                    }
                }
            }
        }

        /// <summary>
        /// Null until InitializeSubviews has run; the same holds for ResourceSubview.
        /// </summary>
        internal Subview TypeSubview
        {
            get { return this.typeSubRegistration; }
        }

        internal Subview ResourceSubview
        {
            get { return this.resRegistration; }
        }

        /// <summary>
        /// Connects the navigator buttons to the displayed instance list of whichever subview is
        /// active.
        /// </summary>
        private sealed class InstanceNavigator : INavigatableControl
        {
            ProfilerInstanceView outer;
            internal InstanceNavigator(ProfilerInstanceView outer)
            {
                this.outer = outer;
            }

            /// <summary>
            /// Count of the displayed list for the active subview, not of the combo items, so
            /// greyed entries are never navigated to.
            /// </summary>
            public int ItemCount
            {
                get 
                {
                    if (this.outer.Subview == SortOrder.Ascending)
                    {
                        return this.outer.displayedInstances.Count;
                    }
                    else
                    {
                        return this.outer.displayedResInstances.Count;
                    }
                    
                }
            }

            int INavigatableControl.RecordCount
            {
                get { return this.ItemCount; }
            }

            /// <summary>
            /// Navigator registration needs no bookkeeping here; this and AddNavigator are empty.
            /// </summary>
            public void RemoveNavigator(INavigatorOwner element)
            {
            }

            /// <summary>
            /// Example with 4 items: at position -1 only Next and Last are enabled; at position 3
            /// only First and Prev are enabled.
            /// </summary>
            public bool IsActionEnabled(NavigatorButtonType button)
            {
                switch (button)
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

            public void AddNavigator(INavigatorOwner element)
            {
            }

            /// <summary>
            /// Stored position for the active subview, kept current by UpdateNavigatorPositions and
            /// DoAction.
            /// </summary>
            public int CurrentIndex
            {
                get
                {
                    if (this.outer.Subview == SortOrder.Ascending)
                    {
                        return this.outer.displayedInstancesPos;
                    }
                    else
                    {
                        return this.outer.displayedResInstancesPos;
                    }
                }
            }

            int INavigatableControl.Position
            {
                get { return this.CurrentIndex; }
            }

            /// <summary>
            /// Computes the target index, stores it as the new position and clicks the id at that
            /// index with the full displayed list. newPos stays -1 when the move is not possible,
            /// e.g. Prev at index 0.
            /// </summary>
            public void DoAction(NavigatorButtonType button)
            {
                int newPos = -1;
                switch (button)
                {
                    case NavigatorButtonType.First:
                        newPos = 0;
                        break;
                    case NavigatorButtonType.Prev:
                        if (this.CurrentIndex > 0)                    
                            newPos = this.CurrentIndex - 1;
                        break;
                    case NavigatorButtonType.Next:
                        if (this.CurrentIndex + 1 < this.ItemCount)
                            newPos = this.CurrentIndex + 1;
                        break;
                    case NavigatorButtonType.Last:
                    // Example: at index 1 of 4, Last moves to 3; at index 3 nothing happens.
                    if (this.CurrentIndex + 1 < this.ItemCount)
                        newPos = this.ItemCount - 1;
                        break;
                    default:
                        break;
                }

                if (newPos >= 0)
                {
                    if (this.outer.Subview == SortOrder.Ascending)
                    {
                        this.outer.displayedInstancesPos = newPos;
                    
                        TypeInstanceId id = this.outer.displayedInstances[newPos];
                        this.outer.notificationController.ClickType(id, this.outer.displayedInstances, true, true);
                    }
                    else
                    {
                        this.outer.displayedResInstancesPos = newPos;

                        ResourceInstanceId id = this.outer.displayedResInstances[newPos];
                        this.outer.notificationController.ClickResource(id, this.outer.displayedResInstances, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Ties a registered subview to one of the owner's two modes, so activating it switches the
        /// owner's view.
        /// </summary>
        private sealed class SubviewWrapper : SubviewBase
        {
            private ProfilerInstanceView owner;
            private SortOrder subView;

            internal SubviewWrapper(ProfilerInstanceView control, SortOrder subView, Subview inherited)
                : base(inherited)
            {
                this.owner = control;
                this.subView = subView;
            }

            public override void ActivateSubview()
            {
                base.ActivateSubview();
                // Setting Subview switches cbSubView, which runs the owner's refresh.
                this.owner.Subview = this.subView;
            }

            public override bool IsActive
            {
                get
                {
                    // Counts as active only when the base reports active and the owner is
                    // currently showing this wrapper's mode.
                    return base.IsActive && this.owner.Subview == this.subView;
                }
            }
        }

        /// <summary>
        /// cbTypes entry pairing a managed type with its display name; ToString supplies the combo
        /// text and the sort key.
        /// </summary>
        private sealed class TypeItem : IEquatable<TypeItem>
        {
            internal readonly ManagedType Type;
            internal readonly string DisplayName;
 
            internal TypeItem(ManagedType type, string fullName)
            {
                this.Type = type;
                this.DisplayName = fullName;
            }

            public override string ToString()
            {
                return DisplayName;
            }

            #region IEquatable<TypeItem> Members

            /// <summary>
            /// Equality and hash code use only Type, so two wrappers with different display names
            /// for the same type are equal.
            /// </summary>
            public bool Equals(TypeItem other)
            {
                return other != null && this.Type.Equals(other.Type);
            }

            #endregion

            public override bool Equals(object obj)
            {
                return this.Equals(obj as TypeItem);
            }

            public override int GetHashCode()
            {
                return this.Type.GetHashCode();
            }
        }

        /// <summary>
        /// Orders managed types by full name; if either argument is not a ManagedType the pair
        /// compares as equal.
        /// </summary>
        private sealed class TypeNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                ManagedType t1 = x as ManagedType;
                ManagedType t2 = y as ManagedType;

                if (t1 != null && t2 != null)
                    return t1.FullName.CompareTo(t2.FullName);
                else return 0;
            }
        }
	}
}

/*
 * Shows the details of one unmanaged resource instance picked in a profiler snapshot: a header
 * label with its identifier, size and creation context, its creation call stack, the recorded
 * arguments of the function that created it, its root paths, the wrappers around it and its nested
 * and outer resource instances. UpdateSelectedInfo is the hub: a selection change runs it, and it
 * feeds each panel through UpdateRootPathInfo, UpdateFunctionInfo, UpdateWrapperInfo and
 * UpdateRelatedInstanceInfo, or resets them all through ClearSelectedInfo when nothing is
 * selected. The "only include identified roots" checkbox is state shared by the wrapper view and
 * the save and restore path, and OnSnapshotLoaded switches it off under suppressSettingChanged.
 * SaveViewState and RestoreViewState record and reapply the selection, the view data, the root
 * path index and the checkbox.
 */
namespace App.Memory.Presenters
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Native;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.ResourceTracker;

    public partial class ResourceInstanceView : ProfilerViewBase
    {
        private TextBox functionInfoTextBox;
        private IContainer components;
        /// <summary>
        /// Root paths of the selected instance as returned by profilingData.GetRootPaths, or null
        /// when nothing is selected; each update and each clear hands the current value to
        /// pathIntersectionEx.
        /// </summary>
        private InstanceRootPath[] rootPaths;

        private DevExpress.XtraGrid.Columns.GridColumn isAssociatedMemory;
        private DevExpress.XtraGrid.Columns.GridColumn gcRelatedType;

        private DevExpress.XtraGrid.Columns.GridColumn gcRelatedResource;
        private DevExpress.XtraGrid.Columns.GridColumn gcRelatedInstance;
        private DevExpress.XtraGrid.Columns.GridColumn gcRelatedInstanceNo;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl4;
        private GridControlBase relatedInstancesControl;
        private GridViewBase relatedInstancesView;
        private TabControl tabControl1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private TabControl tabControl2;
        private TabPage tabPage4;
        private TabPage tabPage5;
        private InfoLabel instanceInfoLabel;
        private GridControlBase wrapperControl;
        private GridViewBase wrapperGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private CheckBox cbOnlyIncludeRoots;
        private CallStackListBox callStackPathListBox;
        private GroupBox allRootPathsGroupBox;
        private Panel rootPathsPanel;
        private GridControlBase rootPathsControl;
        private GridViewBase rootPathsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathFieldOrMethod;
        private RootPathNavigator instanceDataNavigator;
        private CallStackSource callStackBrowser;
        private WrapperTreeView contentSwitchControl;
        /// <summary>
        /// Set while the code itself changes cbOnlyIncludeRoots, so
        /// cbOnlyIncludeRoots_CheckedChanged returns at once instead of recomputing.
        /// </summary>
        private bool suppressSettingChanged;

        public ResourceInstanceView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// One read-only row of the related instances grid. Its property names are the FieldName
        /// values of that grid's columns, so renaming a property breaks the column bound to it.
        /// </summary>
        private sealed class RelatedInstanceEntry
        {
            private bool isNested;
            private String system;
            private String resource;
            private ResourceInstanceId instanceNo;
            private bool isAssociatedMemory;

            internal RelatedInstanceEntry(bool isNested, String system, String resource, ResourceInstanceId instanceNo, bool isAssociatedMemory)
            {
                this.isNested = isNested;
                this.system = system;
                this.resource = resource;
                this.instanceNo = instanceNo;
                this.isAssociatedMemory = isAssociatedMemory;
            }

            /// <summary>
            /// The grid groups and sorts ascending by this column, so these two strings are the
            /// group headers, and "Nested instances" sorts before "Outer instance".
            /// </summary>
            public string InstanceType
            {
                get
                {
                    if (!this.isNested)
                        return "Outer instance";
                    else
                        return "Nested instances";
                }
            }

            public string System
            {
                get { return this.system; }
            }

            public string Resource
            {
                get { return this.resource; }
            }

            public ResourceInstanceId InstanceNo
            {
                get { return this.instanceNo; }
            }

            /// <summary>
            /// Rows where this is true are drawn in GrayText by the format condition on the
            /// isAssociatedMemory column.
            /// </summary>
            public bool IsAssociatedMemory
            {
                get { return this.isAssociatedMemory; }
            }
        }

        /// <summary>
        /// Row shape whose Namespace, Name and InstanceNo match the wrapper grid columns;
        /// wrapperGridcontrol_Command reads the focused row as this type.
        /// </summary>
        private sealed class WrapperInstanceEntry
        {
            private String namespaceName;
            private String name;
            private TypeInstanceId instanceNo;

            internal WrapperInstanceEntry(String namespaceName, String name, TypeInstanceId instanceNo)
            {
                this.namespaceName = namespaceName;
                this.name = name;
                this.instanceNo = instanceNo;
            }

            public string Namespace
            {
                get { return this.namespaceName; }
            }

            public string Name
            {
                get { return this.name; }
            }

            public TypeInstanceId InstanceNo
            {
                get { return this.instanceNo; }
            }
        }

        /// <summary>
        /// Holds what RestoreViewState needs; Instance is looked up again by its InstanceId on
        /// restore rather than reused directly.
        /// </summary>
        private sealed class ViewState : t.ViewStateBase
        {
            internal ResourceInstanceBase Instance;
            internal t.SnapshotData ViewData;
            internal int SelectedIndex;
            internal bool OnlyIdentifiedRoots;
        }

        public override void ApplyData(t.DataArgs data)
        {
            // The base view gets the data first, then the wrapper tree gets the same arguments.
            base.ApplyData(data);
            ((IWrapperTree)this.contentSwitchControl).ApplyData(data);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnSnapshotLoaded(EventArgs e)
        {
            base.OnSnapshotLoaded(e);
            // Only a loaded snapshot, one whose header is not SnapshotHeader.Empty, changes the
            // checkbox.
            if (this.snapshotHeader != SnapshotHeader.Empty)
            {
                // Without identified roots the filter cannot apply, so the box is forced off and
                // disabled. The flag stops that forced change from triggering a recompute.
                if (!this.profilingData.HasIdentifiedRoots)
                {
                    suppressSettingChanged = true;
                    this.cbOnlyIncludeRoots.Enabled = false;
                    this.cbOnlyIncludeRoots.Checked = false;
                    suppressSettingChanged = false;
                }
                else
                    cbOnlyIncludeRoots.Enabled = true;
            }
        }

        /// <summary>
        /// Reads one value of the given base type from the reader's current position and advances
        /// past it, so callers must request parameters in the order they were packed. Every known
        /// case formats with the invariant culture; an unknown type reads nothing and returns
        /// "Unknown".
        /// </summary>
        private static String GetNativeValue(NativeBaseType type, BinaryReader data)
        {
            switch (type)
            {
                case NativeBaseType.bool_type:
                    return data.ReadBoolean().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.BOOL_type:
                    // BOOL takes four bytes and prints True for any nonzero value, for example 2
                    // gives "True".
                    return (data.ReadInt32() != 0).ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.BYTE_type:
                    return data.ReadByte().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.CHAR_type:
                    // CHAR is read as a signed byte and printed as a number, so 0xFF shows as -1.
                    return data.ReadSByte().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.SHORT_type:
                    return data.ReadInt16().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.WORD_type:
                    return data.ReadUInt16().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.int_type:
                    return data.ReadInt32().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.uint_type:
                    return data.ReadUInt32().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.__int64_type:
                    return data.ReadInt64().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.__unit64_type:
                    return data.ReadUInt64().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.float_type:
                    return data.ReadSingle().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.double_type:
                    return data.ReadDouble().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.INT_type:
                    return data.ReadInt32().ToString(FormatSettings.InvariantCulture);
                case NativeBaseType.HANDLE_type:
                    // Four bytes printed as lowercase hex, for example 255 gives "0xff".
                    return "0x"+data.ReadInt32().ToString("x", FormatSettings.InvariantCulture);
                case NativeBaseType.char_type:
                case NativeBaseType.wchar_t_type:
                    // The reader's encoding decides how many bytes a char takes;
                    // UpdateFunctionInfo builds the reader with Encoding.Unicode, so this reads
                    // two bytes.
                    return "'" + data.ReadChar() + "'";
                case NativeBaseType.LPSTR_type:
                case NativeBaseType.LPWSTR_type:
                    // Strings carry a signed 16-bit length in characters; a negative length means
                    // the pointer was null and no characters follow. For example, length 3 reads
                    // three chars, "abc", and returns the text quoted, while length 0 gives a pair
                    // of quotes.
                    int length = data.ReadInt16();
                    if (length < 0)
                        return "NULL";
                    return "\"" + new String(data.ReadChars(length)) + "\"";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Writes "Name:" followed by one tab-indented "param: value" line per parameter marked
        /// StoreWithResource, decoding each from the argument blob in declaration order.
        /// instanceInfo is read only when creationFunction is non-null, which lets
        /// ClearSelectedInfo pass null for both.
        /// </summary>
        private void UpdateFunctionInfo(NativeFunction creationFunction, ResourceInstanceBase instanceInfo)
        {
            StringBuilder text = new StringBuilder();

            if (creationFunction != null)
            {
                text.Append(creationFunction.Name);
                text.Append(":");

                NativeParameterInfo[] parameters = creationFunction.GetParameters();
                byte[] arguments = instanceInfo.GetArgumentData();

                // If the function declares no parameters or the instance stored no argument bytes,
                // a placeholder line is shown instead of reading anything.
                if (parameters.Length > 0 && arguments.Length > 0)
                {
                    // Unicode here makes ReadChar and ReadChars in GetNativeValue consume two
                    // bytes per character.
                    BinaryReader br = new BinaryReader(new System.IO.MemoryStream(arguments), Encoding.Unicode);
                    foreach (NativeParameterInfo paramInfo in parameters)
                    {
                        // Parameters not stored with the resource have no bytes in the blob and
                        // are skipped without advancing the reader.
                        if (paramInfo.StoreWithResource)
                        {
                            text.Append(Environment.NewLine);
                            text.Append("\t");
                            text.Append(paramInfo.Name);
                            text.Append(": ");
                            text.Append(GetNativeValue(paramInfo.ParameterType.BaseType, br));
                        }
                    }
                }
                else
                {
                    text.Append(Environment.NewLine);
                    text.Append("\t(no argument information available)");
                }
                
            }
            else
            {
                text.Append("(no creation function information available)");
            }

            functionInfoTextBox.Text = text.ToString();
        }

        void adapter_SelectedInstanceChanged(object sender, EventArgs e)
        {
            UpdateSelectedInfo();
        }

        private void UpdateSelectedInfo()
        {
            UnmanagedResource selectedResource = this.HierarchyContentSwitch.SelectedResource;
            ResourceInstanceBase instanceInfo = this.HierarchyContentSwitch.SelectedInstance;
          
            if (instanceInfo != null)
            {
                CallStack creationCallStack = instanceInfo.CallStack;
                // Root paths are refreshed before the other panels, straight from the current
                // selection.
                UpdateRootPathInfo();

                NativeFunction creationFunction = null;
                if (callStackBrowser != null)
                {
                    callStackBrowser.CallStack = creationCallStack;
                }
                
                if (creationCallStack != null)
                {
                    // The first frame resolved from the creation call stack is taken as the
                    // creating function; if it is not a NativeFunction the "as" cast yields null
                    // and the Function tab shows the no-information message.
                    CallStackFrame[] frames = this.processor.GetCallStackFunctions(creationCallStack);
                    if (frames.Length > 0)
                        creationFunction = frames[0].Function as NativeFunction;
                }
                UpdateFunctionInfo(creationFunction, instanceInfo);

                CallStack callStack = instanceInfo.CallStack;
                UpdateWrapperInfo(instanceInfo);
                UpdateRelatedInstanceInfo(instanceInfo);

                TextBuilder info = new TextBuilder();
                if (instanceInfo.IsNew)
                    info.AddItem("NewInstance.png", "New instance");

                // Any other CallContext value adds no creation-context item.
                if (callStack != null)
                {
                    switch(callStack.CallContext)
                    {
                        case CallContext.UnmanagedInterop:
                            info.AddItem("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                            break;
                        case CallContext.ManagedRuntime:
                            info.AddItem("ManagedClass.png", "Creation context: Managed runtime");
                            break;
                        case CallContext.OtherUnmanaged:
                            info.AddItem("OtherUnmanaged.png", "Creation context: Other unmanaged");
                            break;
                    }
                }

                // One of three header formats is used: memory resources always show their size;
                // other resources show an "associated" size only when it is positive and the
                // setting is on; otherwise only the identifier appears. For example, identifier
                // 255 and size 1024 on a memory resource give "Identifier: 0xff; Size: 1024".
                if (selectedResource.IsMemoryResource)
                {
                    info.SetSubHeader(String.Format(FormatSettings.InvariantCulture, "Identifier: 0x{0:x}; Size: {1}",
                        instanceInfo.UnmanagedInstanceId, instanceInfo.Size));
                    instanceInfoLabel.FormattedText = GaltaVan.Presenters.FormattedText.FromHtml(info.ToString());
                    instanceInfoLabel.PlainText = String.Format(FormatSettings.CurrentCulture, "Identifier: 0x{0:x}; Size: {1}",
                        instanceInfo.UnmanagedInstanceId, instanceInfo.Size);
                }
                else if(instanceInfo.Size > 0 && Settings.GetShowAssociatedMemory())
                {
                    // The formatted header uses N0 with the invariant culture, for example
                    // "1,024", while the plain text below uses {1} without a format, for example
                    // "1024".
                    info.SetSubHeader(String.Format(FormatSettings.InvariantCulture, "Identifier: 0x{0:x}; Size (associated): {1:N0}",
                        instanceInfo.UnmanagedInstanceId, instanceInfo.Size));
                    instanceInfoLabel.FormattedText = GaltaVan.Presenters.FormattedText.FromHtml(info.ToString());
                    instanceInfoLabel.PlainText = String.Format(FormatSettings.CurrentCulture, "Identifier: 0x{0:x}; Size (associated): {1}",
                        instanceInfo.UnmanagedInstanceId, instanceInfo.Size);
                }
                else
                {
                    info.SetSubHeader(String.Format(FormatSettings.InvariantCulture, "Identifier: 0x{0:x}",
                         instanceInfo.UnmanagedInstanceId));
                    instanceInfoLabel.FormattedText = GaltaVan.Presenters.FormattedText.FromHtml(info.ToString());
                    instanceInfoLabel.PlainText = String.Format(FormatSettings.CurrentCulture, "Identifier: 0x{0:x}",
                         instanceInfo.UnmanagedInstanceId);
                }
                return;
            }
            // Reached only when no instance is selected.
            ClearSelectedInfo();
            return;
        }

        /// <summary>
        /// Fetches the root paths of the selected instance, or clears them if none is selected, and
        /// pushes them to pathIntersectionEx.
        /// </summary>
        private void UpdateRootPathInfo()
        {
            ResourceInstanceBase instance = this.HierarchyContentSwitch.SelectedInstance;
            if (instance != null)
            {
                this.rootPaths = this.profilingData.GetRootPaths(instance.InstanceId, false, true);
                
            }
            else
            {
                this.rootPaths = null;
            }

            // The filter checkbox is not passed here; it only filters the wrapper view.
            this.pathIntersectionEx.UpdateRootPaths(this.rootPaths, null, TypeInstanceId.Empty);
        }

        /// <summary>
        /// Resets every panel that UpdateSelectedInfo fills, with "?" placeholders in the header
        /// label.
        /// </summary>
        private void ClearSelectedInfo()
        {
            if (callStackBrowser != null)
            {
                callStackBrowser.CallStack = null;
            }
            instanceInfoLabel.Text = "Identifier: ?; Size: ?";
            this.rootPaths = null;

            this.pathIntersectionEx.UpdateRootPaths(this.rootPaths, null, TypeInstanceId.Empty);
            UpdateFunctionInfo(null, null);
            UpdateWrapperInfo(null);
            UpdateRelatedInstanceInfo(null);
        }

        /// <summary>
        /// The checkbox value is passed here, so the wrapper view is the panel that follows the
        /// identified-roots filter.
        /// </summary>
        private void UpdateWrapperInfo(ResourceInstanceBase instance)
        {
            this.wrapperPresenter.ShowInstance(instance, this.cbOnlyIncludeRoots.Checked);
        }

        /// <summary>
        /// Builds the related-instances grid rows: one row per nested id that resolves to an
        /// instance, then at most one outer row. Ids that no longer resolve are skipped, and a null
        /// instance binds an empty array, clearing the grid.
        /// </summary>
        private void UpdateRelatedInstanceInfo(ResourceInstanceBase instance)
        {
            System.Collections.ArrayList relatedInfos = new System.Collections.ArrayList();
            if (instance != null)
            {
                ResourceInstanceId[] nestedIds = instance.GetNestedInstances();
                if (nestedIds != null)
                {
                    for (int i = 0; i < nestedIds.Length; i++)
                    {
                        ResourceInstanceBase nestedInstance = this.profilingData.GetResourceInstance(nestedIds[i]);
                        if (nestedInstance != null)
                        {
                            UnmanagedResource nestedResource = nestedInstance.Resource;
                            // A nested row is shown greyed out only when the associated-memory
                            // setting is on and the nested instance is memory.
                            bool associated = Settings.GetShowAssociatedMemory() && nestedInstance is MemoryResourceInstance;
                            relatedInfos.Add(new RelatedInstanceEntry(true, nestedResource.SystemName, nestedResource.ResourceName, nestedInstance.InstanceId, associated));
                        }
                    }
                }

                // ResourceInstanceId.Empty marks an instance with no outer instance; an outer row
                // is never marked as associated memory.
                if (instance.OuterInstanceId != ResourceInstanceId.Empty)
                {
                    ResourceInstanceBase outerInstance = this.profilingData.GetResourceInstance(instance.OuterInstanceId);
                    if (outerInstance != null)
                    {
                        UnmanagedResource outerResource = outerInstance.Resource;
                        relatedInfos.Add(new RelatedInstanceEntry(false, outerResource.SystemName, outerResource.ResourceName, outerInstance.InstanceId, false));
                    }
                }
            }

            // A typed array keeps the grid bound to RelatedInstanceEntry properties even when the
            // list is empty.
            relatedInstancesControl.DataSource = relatedInfos.ToArray(typeof(RelatedInstanceEntry));

            // Rebinding regroups the rows by InstanceType; expanding every group keeps the rows
            // visible under both headers.
            relatedInstancesView.ExpandAllGroups();
        }

        /// <summary>
        /// Captures the selection, its view data, the selected root path index and the checkbox,
        /// for RestoreViewState to reapply later.
        /// </summary>
        internal t.ViewStateBase SaveViewState()
        {
            ViewState state = new ViewState();
            state.Instance = this.HierarchyContentSwitch.SelectedInstance;
            state.ViewData = this.HierarchyContentSwitch.ViewData;
            state.SelectedIndex = this.pathIntersectionEx.SelectedIndex;
            state.OnlyIdentifiedRoots = this.cbOnlyIncludeRoots.Checked;
            return state;
        }

        internal void RestoreViewState(t.ViewStateBase viewState)
        {
            // Only a state made by SaveViewState is accepted; anything else, null included,
            // throws.
            ViewState state = viewState as ViewState;
            if (state == null)
            {
                throw new InvalidOperationException("Invalid viewstate");
            }

            // The saved instance is looked up again by id in the current profiling data. A missing
            // saved instance searches with the Empty id, and an id that does not resolve clears
            // the selection.
            ResourceInstanceBase selectedInstance = this.profilingData.GetResourceInstance(state.Instance != null ? state.Instance.InstanceId : ResourceInstanceId.Empty);
            if (selectedInstance != null)
            {
                this.HierarchyContentSwitch.ChangeSelectedInstance(selectedInstance, state.ViewData);
            }
            else
            {
                this.HierarchyContentSwitch.ChangeSelectedInstance(null, null);
            }
            
            // The checkbox is set after the selection, so a change here can recompute the root
            // paths and wrappers of the restored instance. The root path index is applied last,
            // after those recomputes.
            this.cbOnlyIncludeRoots.Checked = state.OnlyIdentifiedRoots;
            this.pathIntersectionEx.SelectedIndex = state.SelectedIndex;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // callStackBrowser is disposed on its own, alongside the components container.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (callStackBrowser != null)
                {
                    callStackBrowser.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.isAssociatedMemory = new DevExpress.XtraGrid.Columns.GridColumn();
            this.relatedInstancesControl = new GridControlBase();
            this.relatedInstancesView = new GridViewBase();
            this.gcRelatedType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRelatedResource = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRelatedInstance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRelatedInstanceNo = new DevExpress.XtraGrid.Columns.GridColumn();
            this.functionInfoTextBox = new System.Windows.Forms.TextBox();
            this.callStackPathListBox = new CallStackListBox();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.contentSwitchControl = new WrapperTreeView();
            this.wrapperControl = new GridControlBase();
            this.wrapperGridView = new GridViewBase();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.splitContainerControl4 = new DevExpress.XtraEditors.SplitContainerControl();
            this.cbOnlyIncludeRoots = new System.Windows.Forms.CheckBox();
            this.instanceDataNavigator = new RootPathNavigator();
            this.allRootPathsGroupBox = new System.Windows.Forms.GroupBox();
            this.rootPathsPanel = new System.Windows.Forms.Panel();
            this.rootPathsControl = new GridControlBase();
            this.rootPathsGridView = new GridViewBase();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.instanceInfoLabel = new InfoLabel();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackPathListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).BeginInit();
            this.splitContainerControl4.SuspendLayout();
            this.allRootPathsGroupBox.SuspendLayout();
            this.rootPathsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            this.tabControl2.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.SuspendLayout();
            // 
            // isAssociatedMemory
            // 
            this.isAssociatedMemory.Caption = "IsAssociatedMemory";
            this.isAssociatedMemory.FieldName = "IsAssociatedMemory";
            this.isAssociatedMemory.Name = "gcIsAssociatedMemory";
            // 
            // relatedInstancesControl
            // 
            this.relatedInstancesControl.AutoSaveLayout = false;
            this.relatedInstancesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.relatedInstancesControl.Location = new System.Drawing.Point(8, 8);
            this.relatedInstancesControl.MainView = this.relatedInstancesView;
            this.relatedInstancesControl.Name = "relatedInstancesControl";
            this.relatedInstancesControl.Size = new System.Drawing.Size(356, 372);
            this.relatedInstancesControl.TabIndex = 2;
            this.relatedInstancesControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.relatedInstancesView});
            this.relatedInstancesControl.CommandContextMenu = null;
            // 
            // relatedInstancesView
            // 
            this.relatedInstancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcRelatedType,
            this.gcRelatedResource,
            this.gcRelatedInstance,
            this.gcRelatedInstanceNo,
            this.isAssociatedMemory});
            this.relatedInstancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            styleFormatCondition1.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.isAssociatedMemory;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.relatedInstancesView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.relatedInstancesView.GridControl = this.relatedInstancesControl;
            this.relatedInstancesView.GroupCount = 1;
            this.relatedInstancesView.GroupFormat = "{1}";
            this.relatedInstancesView.Name = "relatedInstancesView";
            this.relatedInstancesView.OptionsBehavior.Editable = false;
            this.relatedInstancesView.OptionsCustomization.AllowColumnMoving = false;
            this.relatedInstancesView.OptionsCustomization.AllowFilter = false;
            this.relatedInstancesView.OptionsCustomization.AllowGroup = false;
            this.relatedInstancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.relatedInstancesView.OptionsView.ShowDetailButtons = false;
            this.relatedInstancesView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.relatedInstancesView.OptionsView.ShowGroupPanel = false;
            this.relatedInstancesView.OptionsView.ShowIndicator = false;
            this.relatedInstancesView.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gcRelatedType, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // gcRelatedType
            // 
            this.gcRelatedType.Caption = "InstanceType";
            this.gcRelatedType.FieldName = "InstanceType";
            this.gcRelatedType.Name = "gridColumn1";
            // 
            // gcRelatedResource
            // 
            this.gcRelatedResource.Caption = "System";
            this.gcRelatedResource.FieldName = "System";
            this.gcRelatedResource.Name = "gridColumn2";
            this.gcRelatedResource.Visible = true;
            this.gcRelatedResource.VisibleIndex = 0;
            this.gcRelatedResource.Width = 112;
            // 
            // gcRelatedInstance
            // 
            this.gcRelatedInstance.Caption = "Resource";
            this.gcRelatedInstance.FieldName = "Resource";
            this.gcRelatedInstance.Name = "gridColumn3";
            this.gcRelatedInstance.Visible = true;
            this.gcRelatedInstance.VisibleIndex = 1;
            this.gcRelatedInstance.Width = 138;
            // 
            // gcRelatedInstanceNo
            // 
            this.gcRelatedInstanceNo.Caption = "Instance";
            this.gcRelatedInstanceNo.FieldName = "InstanceNo";
            this.gcRelatedInstanceNo.Name = "gridColumn4";
            this.gcRelatedInstanceNo.Visible = true;
            this.gcRelatedInstanceNo.VisibleIndex = 2;
            this.gcRelatedInstanceNo.Width = 88;
            // 
            // functionInfoTextBox
            // 
            this.functionInfoTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.functionInfoTextBox.Location = new System.Drawing.Point(6, 6);
            this.functionInfoTextBox.Multiline = true;
            this.functionInfoTextBox.Name = "functionInfoTextBox";
            this.functionInfoTextBox.ReadOnly = true;
            this.functionInfoTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.functionInfoTextBox.Size = new System.Drawing.Size(428, 185);
            this.functionInfoTextBox.TabIndex = 4;
            this.functionInfoTextBox.Text = "CreateWindowExW:\r\n\tlpClassName: \"EDIT\"\r\n\tlpWindowName: \"Test\"\r\n\tx: 10\r\n\ty: 20\r\n\tnWidth" +
                ": 30\r\n\tnHeight: 40\r\n\t";
            this.functionInfoTextBox.WordWrap = false;
            // 
            // callStackPathListBox
            // 
            this.callStackPathListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackPathListBox.ShowPathContextMenu = false;
            this.callStackPathListBox.HorizontalScrollbar = true;
            this.callStackPathListBox.Location = new System.Drawing.Point(6, 8);
            this.callStackPathListBox.Name = "callStackPathListBox";
            this.callStackPathListBox.PathCompareFunc = null;
            this.callStackPathListBox.Size = new System.Drawing.Size(428, 183);
            this.callStackPathListBox.TabIndex = 0;
            // 
            // splitContainerControl3
            // 
            this.splitContainerControl3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl3.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl3.Location = new System.Drawing.Point(0, 26);
            this.splitContainerControl3.Name = "splitContainerControl3";
            // 
            // splitContainerControl3.Panel1
            // 
            this.splitContainerControl3.Panel1.Controls.Add(this.tabControl1);
            this.splitContainerControl3.Panel1.Text = "splitContainerControl3_Panel1";
            // 
            // splitContainerControl3.Panel2
            // 
            this.splitContainerControl3.Panel2.Controls.Add(this.splitContainerControl4);
            this.splitContainerControl3.Panel2.Text = "splitContainerControl3_Panel2";
            this.splitContainerControl3.Size = new System.Drawing.Size(832, 414);
            this.splitContainerControl3.SplitterPosition = 380;
            this.splitContainerControl3.TabIndex = 14;
            this.splitContainerControl3.Text = "splitContainerControl3";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(380, 414);
            this.tabControl1.TabIndex = 10;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.contentSwitchControl);
            this.tabPage2.Controls.Add(this.wrapperControl);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(8);
            this.tabPage2.Size = new System.Drawing.Size(372, 388);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Wrapped by";
            // 
            // contentSwitchControl
            // 
            this.contentSwitchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentSwitchControl.Location = new System.Drawing.Point(8, 8);
            this.contentSwitchControl.Name = "contentSwitchControl";
            this.contentSwitchControl.Size = new System.Drawing.Size(356, 372);
            this.contentSwitchControl.TabIndex = 4;
            // 
            // wrapperControl
            // 
            this.wrapperControl.AutoSaveLayout = false;
            this.wrapperControl.Location = new System.Drawing.Point(8, 169);
            this.wrapperControl.MainView = this.wrapperGridView;
            this.wrapperControl.Name = "wrapperControl";
            this.wrapperControl.Size = new System.Drawing.Size(356, 211);
            this.wrapperControl.TabIndex = 3;
            this.wrapperControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.wrapperGridView});
            this.wrapperControl.CommandContextMenu = null;
            // 
            // wrapperGridView
            // 
            this.wrapperGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn7,
            this.gridColumn8,
            this.gridColumn9});
            this.wrapperGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.wrapperGridView.GridControl = this.wrapperControl;
            this.wrapperGridView.GroupFormat = "{1}";
            this.wrapperGridView.Name = "wrapperGridView";
            this.wrapperGridView.OptionsBehavior.Editable = false;
            this.wrapperGridView.OptionsCustomization.AllowColumnMoving = false;
            this.wrapperGridView.OptionsCustomization.AllowFilter = false;
            this.wrapperGridView.OptionsCustomization.AllowGroup = false;
            this.wrapperGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.wrapperGridView.OptionsView.ShowDetailButtons = false;
            this.wrapperGridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.wrapperGridView.OptionsView.ShowGroupPanel = false;
            this.wrapperGridView.OptionsView.ShowIndicator = false;
            // 
            // gridColumn7
            // 
            this.gridColumn7.Caption = "Namespace";
            this.gridColumn7.FieldName = "Namespace";
            this.gridColumn7.Name = "gridColumn7";
            this.gridColumn7.Visible = true;
            this.gridColumn7.VisibleIndex = 0;
            this.gridColumn7.Width = 112;
            // 
            // gridColumn8
            // 
            this.gridColumn8.Caption = "Name";
            this.gridColumn8.FieldName = "Name";
            this.gridColumn8.Name = "gridColumn8";
            this.gridColumn8.Visible = true;
            this.gridColumn8.VisibleIndex = 1;
            this.gridColumn8.Width = 132;
            // 
            // gridColumn9
            // 
            this.gridColumn9.Caption = "Instance";
            this.gridColumn9.FieldName = "InstanceNo";
            this.gridColumn9.Name = "gridColumn9";
            this.gridColumn9.Visible = true;
            this.gridColumn9.VisibleIndex = 2;
            this.gridColumn9.Width = 94;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.relatedInstancesControl);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(8);
            this.tabPage3.Size = new System.Drawing.Size(372, 388);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Related resource instances";
            // 
            // splitContainerControl4
            // 
            this.splitContainerControl4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl4.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl4.Horizontal = false;
            this.splitContainerControl4.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl4.Name = "splitContainerControl4";
            // 
            // splitContainerControl4.Panel1
            // 
            this.splitContainerControl4.Panel1.Controls.Add(this.cbOnlyIncludeRoots);
            this.splitContainerControl4.Panel1.Controls.Add(this.instanceDataNavigator);
            this.splitContainerControl4.Panel1.Controls.Add(this.allRootPathsGroupBox);
            this.splitContainerControl4.Panel1.Text = "splitContainerControl4_Panel1";
            // 
            // splitContainerControl4.Panel2
            // 
            this.splitContainerControl4.Panel2.Controls.Add(this.tabControl2);
            this.splitContainerControl4.Panel2.ShowCaption = true;
            this.splitContainerControl4.Panel2.Text = "Instance creation";
            this.splitContainerControl4.Size = new System.Drawing.Size(448, 414);
            this.splitContainerControl4.SplitterPosition = 187;
            this.splitContainerControl4.TabIndex = 0;
            this.splitContainerControl4.Text = "splitContainerControl4";
            // 
            // cbOnlyIncludeRoots
            // 
            this.cbOnlyIncludeRoots.Checked = true;
            this.cbOnlyIncludeRoots.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbOnlyIncludeRoots.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbOnlyIncludeRoots.Location = new System.Drawing.Point(283, 7);
            this.cbOnlyIncludeRoots.Name = "cbOnlyIncludeRoots";
            this.cbOnlyIncludeRoots.Size = new System.Drawing.Size(156, 16);
            this.cbOnlyIncludeRoots.TabIndex = 6;
            this.cbOnlyIncludeRoots.Text = "Only include identified roots";
            this.cbOnlyIncludeRoots.CheckedChanged += new System.EventHandler(this.cbOnlyIncludeRoots_CheckedChanged);
            // 
            // instanceDataNavigator
            // 
            this.instanceDataNavigator.Buttons.Append.Visible = false;
            this.instanceDataNavigator.Buttons.CancelEdit.Visible = false;
            this.instanceDataNavigator.Buttons.Edit.Visible = false;
            this.instanceDataNavigator.Buttons.EndEdit.Visible = false;
            this.instanceDataNavigator.Buttons.NextPage.Visible = false;
            this.instanceDataNavigator.Buttons.PrevPage.Visible = false;
            this.instanceDataNavigator.Buttons.Remove.Visible = false;
            this.instanceDataNavigator.Location = new System.Drawing.Point(72, 4);
            this.instanceDataNavigator.Name = "instanceDataNavigator";
            this.instanceDataNavigator.Size = new System.Drawing.Size(204, 20);
            this.instanceDataNavigator.TabIndex = 8;
            this.instanceDataNavigator.TabStop = true;
            this.instanceDataNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.instanceDataNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // allRootPathsGroupBox
            // 
            this.allRootPathsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.allRootPathsGroupBox.Controls.Add(this.rootPathsPanel);
            this.allRootPathsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.allRootPathsGroupBox.Location = new System.Drawing.Point(5, 7);
            this.allRootPathsGroupBox.Name = "allRootPathsGroupBox";
            this.allRootPathsGroupBox.Size = new System.Drawing.Size(437, 177);
            this.allRootPathsGroupBox.TabIndex = 7;
            this.allRootPathsGroupBox.TabStop = false;
            this.allRootPathsGroupBox.Text = "Root path:";
            // 
            // rootPathsPanel
            // 
            this.rootPathsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathsPanel.Controls.Add(this.rootPathsControl);
            this.rootPathsPanel.Location = new System.Drawing.Point(4, 20);
            this.rootPathsPanel.Name = "rootPathsPanel";
            this.rootPathsPanel.Size = new System.Drawing.Size(427, 151);
            this.rootPathsPanel.TabIndex = 10;
            // 
            // rootPathsControl
            // 
            this.rootPathsControl.AutoSaveLayout = false;
            this.rootPathsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsControl.Location = new System.Drawing.Point(0, 0);
            this.rootPathsControl.MainView = this.rootPathsGridView;
            this.rootPathsControl.Name = "rootPathsControl";
            this.rootPathsControl.Size = new System.Drawing.Size(427, 151);
            this.rootPathsControl.TabIndex = 0;
            this.rootPathsControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            this.rootPathsControl.CommandContextMenu = null;
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.rootPathsGridView.GridControl = this.rootPathsControl;
            this.rootPathsGridView.Name = "rootPathsGridView";
            this.rootPathsGridView.OptionsBehavior.AutoPopulateColumns = false;
            this.rootPathsGridView.OptionsBehavior.Editable = false;
            this.rootPathsGridView.OptionsCustomization.AllowColumnMoving = false;
            this.rootPathsGridView.OptionsCustomization.AllowFilter = false;
            this.rootPathsGridView.OptionsCustomization.AllowGroup = false;
            this.rootPathsGridView.OptionsCustomization.AllowSort = false;
            this.rootPathsGridView.OptionsMenu.EnableColumnMenu = false;
            this.rootPathsGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.rootPathsGridView.OptionsView.ShowGroupPanel = false;
            this.rootPathsGridView.OptionsView.ShowHorzLines = false;
            this.rootPathsGridView.OptionsView.ShowIndicator = false;
            this.rootPathsGridView.OptionsView.ShowVertLines = false;
            // 
            // gcRootPathNamespace
            // 
            this.gcRootPathNamespace.Caption = "Namespace";
            this.gcRootPathNamespace.FieldName = "Namespace";
            this.gcRootPathNamespace.Name = "gcRootPathNamespace";
            this.gcRootPathNamespace.Visible = true;
            this.gcRootPathNamespace.VisibleIndex = 0;
            // 
            // gcRootPathTypeName
            // 
            this.gcRootPathTypeName.Caption = "Name";
            this.gcRootPathTypeName.FieldName = "Name";
            this.gcRootPathTypeName.Name = "gcRootPathTypeName";
            this.gcRootPathTypeName.Visible = true;
            this.gcRootPathTypeName.VisibleIndex = 1;
            // 
            // gcRootPathFieldOrMethod
            // 
            this.gcRootPathFieldOrMethod.Caption = "Field/Method";
            this.gcRootPathFieldOrMethod.FieldName = "Field";
            this.gcRootPathFieldOrMethod.Name = "gcRootPathFieldOrMethod";
            this.gcRootPathFieldOrMethod.Visible = true;
            this.gcRootPathFieldOrMethod.VisibleIndex = 2;
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPage4);
            this.tabControl2.Controls.Add(this.tabPage5);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(0, 0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(448, 223);
            this.tabControl2.TabIndex = 1;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.callStackPathListBox);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(440, 197);
            this.tabPage4.TabIndex = 0;
            this.tabPage4.Text = "Call stack";
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.functionInfoTextBox);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(440, 197);
            this.tabPage5.TabIndex = 1;
            this.tabPage5.Text = "Function";
            // 
            // instanceInfoLabel
            // 
            this.instanceInfoLabel.BackColor = System.Drawing.SystemColors.Info;
            this.instanceInfoLabel.HeaderImageName = "";
            this.instanceInfoLabel.PlainText = "Total instances: 123 etc.";
            this.instanceInfoLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.instanceInfoLabel.ImageSize = 16;
            this.instanceInfoLabel.ForeColor = System.Drawing.SystemColors.InfoText;
            this.instanceInfoLabel.AutoHeight = false;
            this.instanceInfoLabel.ContentPadding = new System.Windows.Forms.Padding(1);
            this.instanceInfoLabel.Location = new System.Drawing.Point(0, 0);
            this.instanceInfoLabel.MaxTextWidth = int.MaxValue;
            this.instanceInfoLabel.Name = "instanceInfoLabel";
            this.instanceInfoLabel.Size = new System.Drawing.Size(832, 26);
            this.instanceInfoLabel.TabIndex = 15;
            this.instanceInfoLabel.Text = "Total instances: 123 etc.";
            this.instanceInfoLabel.ItemPadding = new System.Windows.Forms.Padding(4);
            // 
            // ResourceInstanceView
            // 
            this.Controls.Add(this.splitContainerControl3);
            this.Controls.Add(this.instanceInfoLabel);
            this.Name = "ResourceInstanceView";
            this.Size = new System.Drawing.Size(832, 440);
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackPathListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.wrapperControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).EndInit();
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).EndInit();
            this.splitContainerControl4.ResumeLayout(false);
            this.allRootPathsGroupBox.ResumeLayout(false);
            this.rootPathsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            this.tabControl2.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.ResumeLayout(false);

        }

        private void instanceDataNavigator_PositionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// GotoSelectedItem on the related grid navigates to the focused row's instance. The
        /// command is marked handled even when no row is focused or there is no tool window
        /// manager.
        /// </summary>
        private void allBrowsersBarManager_Command(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.GotoSelectedItem)
            {
                e.Handled = true;
                RelatedInstanceEntry entry = relatedInstancesControl.FocusedRowObject as RelatedInstanceEntry;

                if (this.toolWindowManager != null && entry != null)
                    this.toolWindowManager.GotoInstance(entry.InstanceNo,true,true);
            }
        }

        /// <summary>
        /// Same handling for the wrapper grid, but it navigates with GotoType using the wrapper
        /// row's TypeInstanceId.
        /// </summary>
        private void wrapperGridcontrol_Command(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.GotoSelectedItem)
            {
                e.Handled = true;
                WrapperInstanceEntry entry = wrapperControl.FocusedRowObject as WrapperInstanceEntry;

                if (this.toolWindowManager != null && entry != null)
                    this.toolWindowManager.GotoType(entry.InstanceNo, true, true);
            }
        }

        /// <summary>
        /// GotoSelectedItem on the root path grid is handed to GotoSelectedRootPath after being
        /// marked handled.
        /// </summary>
        private void rootPathsGridView_Command(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.GotoSelectedItem)
            {
                e.Handled = true;
                GotoSelectedRootPath();
            }
        }

        /// <summary>
        /// Only recomputes the root paths and the wrapper view, which reads the checkbox, when an
        /// instance is selected. Changes made while suppressSettingChanged is set are ignored.
        /// </summary>
        private void cbOnlyIncludeRoots_CheckedChanged(object sender, EventArgs e)
        {
            if (suppressSettingChanged)
                return;
            if (this.HierarchyContentSwitch.SelectedInstance != null)
            {
                UpdateRootPathInfo();
                UpdateWrapperInfo(this.HierarchyContentSwitch.SelectedInstance);
            }
        }

        #endregion
    }
}

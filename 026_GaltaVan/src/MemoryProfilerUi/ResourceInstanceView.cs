/*
 * Shows details for the selected unmanaged resource instance: the arguments of the function that
 * created it, decoded from stored bytes, its root paths, the instances that wrap it, its nested
 * and outer instances, and a header with its identifier and size. A selection change runs
 * ShowCreateFunction, which reads ResourceSelection and fills each pane through FillRootPath,
 * ShowFunctionArguments, ShowWrapperInstances and ShowRelatedInstances, or calls
 * ClearCreateFunction when no instance is selected. The identified-roots check box is shared
 * state. OnSnapshotChanged can force it off under internalChangeState so that
 * IdentifiedRootsStateChanged ignores the change, and a user toggle refreshes the root paths and
 * wrappers. CaptureViewState and RestoreViewState save the selection and find it again by instance
 * id.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
#endregion

namespace MemoryProfilerUi
{
    public partial class ResourceInstanceView : ProfilerViewBase
	{
        private CallStackListBox callStackControl;
        private System.Windows.Forms.TextBox textBox1;
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Root paths of the selected instance as last fetched by FillRootPath; null when nothing
        /// is selected or after ClearCreateFunction.
        /// </summary>
        private InstanceRootPath[] rootPaths;

        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl4;
        private GridHost relatedInstancesGrid;
        private ColumnGridView relatedInstancesGridView;
        private GridColumn gridColumn1;
        private GridColumn gridColumn2;
        private GridColumn gridColumn3;
        private GridColumn gridColumn4;
        private TabControl tabControl1;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private TabControl tabControl2;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private GridColumn gcIsAssociatedMemory;
        private InfoControl totalInstancesPanel1;
        private GridHost wrapperGrid;
        private ColumnGridView wrapperGridView;
        private GridColumn gridColumn7;
        private GridColumn gridColumn8;
        private GridColumn gridColumn9;
        private CheckBox checkIdentifiedRootsBox;
        private InstanceNavigator instanceNavigator;
        private GroupBox rootPathGroup;
        private Panel panel1;
        private GridHost rootPathsGrid;
        private ColumnGridView rootPathsGridView;
        private GridColumn gcRootPathNamespace;
        private GridColumn gcRootPathTypeName;
        private GridColumn gcRootPathFieldOrMethod;
        /// <summary>
        /// Receives the selected instance's call stack, or null on clear, and is disposed with this
        /// view; every use checks it for null first.
        /// </summary>
        private RootPathsPresenter rootPathsPresenter;
        private ReferenceGraphView referenceGraphView;
        /// <summary>
        /// True only while OnSnapshotChanged sets the check box itself, so
        /// IdentifiedRootsStateChanged returns early instead of refetching.
        /// </summary>
        private bool internalChangeState;

        public ResourceInstanceView()
        {
            InitializeComponent();
        }

        #region Overriden methods

        /// <summary>
        /// Hands the same load arguments to the reference graph after the base class has processed
        /// them.
        /// </summary>
        public override void OnLoadData(s.ControlLoadArgs args)
        {
            base.OnLoadData(args);

            referenceGraphView.LoadData(args);
        }

        protected override void OnAfterLoad(EventArgs e)
        {
            base.OnAfterLoad(e);
        }

        /// <summary>
        /// For a real snapshot, the check box follows Session.HasIdentifiedRoots. Without
        /// identified roots it is disabled and unchecked. With them it is only re-enabled, and its
        /// checked state stays as it was. An empty snapshot header changes nothing.
        /// </summary>
        protected override void OnSnapshotChanged( EventArgs e )
        {
            base.OnSnapshotChanged( e );

            if (CurrentSnapshotHeader != SnapshotHeader.Empty)
            {
                if (!Session.HasIdentifiedRoots)
                {
                    // Must be set before Checked changes, because setting Checked raises
                    // CheckedChanged synchronously.
                    internalChangeState = true;
                    checkIdentifiedRootsBox.Enabled = false;
                    checkIdentifiedRootsBox.Checked = false;
                    internalChangeState = false;
                }
                else
                    checkIdentifiedRootsBox.Enabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Reads one value of the given base type at the reader's position, advancing past its
        /// bytes, so parameters must be read in stored order. Numbers are formatted with
        /// Localization.Culture. HRESULT shows as lowercase hex, so -1 becomes 0xffffffff. A base
        /// type that is not listed returns "Unknown" and consumes no bytes, so the next read starts
        /// where this value began.
        /// </summary>
        private static string ReadPrimitive(NativeBaseType baseType, BinaryReader reader)
        {
            switch (baseType)
            {
                case NativeBaseType.Boolean:
                    bool b = reader.ReadBoolean();
                    return b.ToString(Localization.Culture);
                case NativeBaseType.Bool32:
                    // Bool32 is read here as four bytes; any nonzero value shows as True.
                    return (reader.ReadInt32() != 0).ToString(Localization.Culture);
                case NativeBaseType.Int8:
                    return reader.ReadSByte().ToString(Localization.Culture);
                case NativeBaseType.UInt8:
                    return reader.ReadByte().ToString(Localization.Culture);
                case NativeBaseType.Int16:
                    return reader.ReadInt16().ToString(Localization.Culture);
                case NativeBaseType.UInt16:
                    return reader.ReadUInt16().ToString(Localization.Culture);
                case NativeBaseType.Int32:
                    int i32 = reader.ReadInt32();
                    return i32.ToString(Localization.Culture);
                case NativeBaseType.UInt32:
                    return reader.ReadUInt32().ToString(Localization.Culture);
                case NativeBaseType.Int64:
                    return reader.ReadInt64().ToString(Localization.Culture);
                case NativeBaseType.UInt64:
                    return reader.ReadUInt64().ToString(Localization.Culture);
                case NativeBaseType.Float:
                    return reader.ReadSingle().ToString(Localization.Culture);
                case NativeBaseType.Double:
                    return reader.ReadDouble().ToString(Localization.Culture);
                case NativeBaseType.LongPtr:
                    int i2 = reader.ReadInt32();
                    return i2.ToString(Localization.Culture);
                case NativeBaseType.HRESULT:
                    return "0x" + reader.ReadInt32().ToString("x", Localization.Culture);
                case NativeBaseType.Char:
                case NativeBaseType.WChar:
                    return "'" + reader.ReadChar() + "'";
                case NativeBaseType.String:
                case NativeBaseType.WString:
                    // A 16-bit length in characters comes first. A negative length shows NULL and
                    // reads nothing more, and 0 gives an empty quoted string. With the Unicode
                    // reader, ReadChar and ReadChars decode UTF-16, so a length of 4 normally
                    // consumes 8 bytes.
                    int len = reader.ReadInt16();
                    if (len < 0)
                        return "NULL";
                    
                    return "\"" + new string(reader.ReadChars(len)) + "\"";
            }
            return "Unknown";
        }

        /// <summary>
        /// Builds the Function tab text: the function name, then one tab-indented "name: value"
        /// line for each parameter flagged StoreWithResource, read in declaration order. Unflagged
        /// parameters are skipped without reading, so the code expects the argument bytes to hold
        /// only stored values, back to back. For example, a stored int a = 3 gives "F:" then "\ta:
        /// 3" on a new line. A null function never touches instance, which lets ClearCreateFunction
        /// pass null for both.
        /// </summary>
        private void ShowFunctionArguments(NativeFunction function, ResourceInstanceBase instance)
        {
            StringBuilder argText = new StringBuilder();
            if (function != null)
            {
                argText.Append(function.Name);
                argText.Append(":");
                NativeParameterInfo[] parameters = function.GetParameters();
                byte[] argData = instance.GetArgumentData();
                if (parameters.Length > 0 && argData.Length > 0)
                {
                    // Encoding.Unicode makes the char and string reads in ReadPrimitive decode
                    // UTF-16.
                    BinaryReader reader = new BinaryReader(new MemoryStream(argData), Encoding.Unicode);
                    foreach (NativeParameterInfo param in parameters)
                    {
                        if (param.StoreWithResource)
                        {
                            argText.Append(Environment.NewLine);
                            argText.Append("\t");
                            argText.Append(param.Name);
                            argText.Append(": ");
                            argText.Append(ReadPrimitive(param.ParameterType.BaseType, reader));
                        }
                    }
                }
                else
                {
                    argText.Append(Environment.NewLine);
                    argText.Append("\t(no argument information available)");
                }
            }
            else
                argText.Append("(no creation function information available)");

            textBox1.Text = argText.ToString();
        }

        /// <summary>
        /// Ignores its arguments and redraws every pane from ResourceSelection.
        /// </summary>
        private void stackTraces_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.ShowCreateFunction();
        }

        /// <summary>
        /// The creating function is taken as frame 0 of the call stack. It stays null when there is
        /// no stack, no frames, or the frame's function is not a NativeFunction, and
        /// ShowFunctionArguments then prints its placeholder.
        /// </summary>
        private void ShowCreateFunction()
        {
            UnmanagedResource resource = ResourceSelection.UnmanagedResource;
            ResourceInstanceBase instance = ResourceSelection.ResourceInstance;
            
            if (instance != null)
            {
                CallStack callStack = instance.CallStack;
                this.FillRootPath();
                
                NativeFunction createFunction = null;
                if (rootPathsPresenter != null)
                    rootPathsPresenter.CallStack = callStack;

                if (callStack != null)
                {
                    CallStackFrame[] functions = Profiler.GetCallStackFunctions(callStack);
                    if (functions.Length > 0)
                        createFunction = functions[0].Function as NativeFunction;
                }
                
                this.ShowFunctionArguments(createFunction, instance);
                CallStack cs = instance.CallStack;
                this.ShowWrapperInstances(instance);

                this.ShowRelatedInstances(instance);

                // The header is HTML: a badge for a new instance and one for the creation context,
                // then the identifier text. A context outside the three cases adds no badge.
                HtmlFormatter formatter = new HtmlFormatter();
                if (instance.IsNew)
                    formatter.AppendImage("NewInstance.png", "New instance");

                if (cs != null)
                {
                    CallContext context = cs.CallContext;
                    switch (context)
                    {
                        case CallContext.Unmanaged:
                            formatter.AppendImage("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                            break;
                        case CallContext.Managed:
                            formatter.AppendImage("ManagedClass.png", "Creation context: Managed runtime");
                            break;
                        case CallContext.OtherUnmanaged:
                            formatter.AppendImage("OtherUnmanaged.png", "Creation context: Other unmanaged");
                            break;
                    }
                }

                // There are three header forms. Memory resources show identifier and raw size.
                // Other resources show an associated size only when the size is positive and the
                // options associate sizes. Otherwise only the identifier is shown. For id 255 and
                // size 4096 in the associated case, MainText reads "Identifier: 0xff; Size
                // (associated): 4,096" in an en-US culture, while the invariant PlainText reads
                // "4096" because it has no N0.
                if (resource.IsMemoryResource)
                {
                    formatter.AppendText(string.Format(Localization.Culture,
                        "Identifier: 0x{0:x}; Size: {1}", instance.UnmanagedInstanceId, instance.Size));
                    totalInstancesPanel1.MainText = FormattedText.FromHtml(formatter.ToString());
                    totalInstancesPanel1.PlainText = string.Format(Localization.InvariantCulture,
                        "Identifier: 0x{0:x}; Size: {1}", instance.UnmanagedInstanceId, instance.Size);
                }
                else if (instance.Size > 0 && ProfilerOptions.AreResourceSizesAssociated())
                {
                    formatter.AppendText(string.Format(Localization.Culture,
                        "Identifier: 0x{0:x}; Size (associated): {1:N0}", instance.UnmanagedInstanceId, instance.Size));
                    totalInstancesPanel1.MainText = FormattedText.FromHtml(formatter.ToString());
                    totalInstancesPanel1.PlainText = string.Format(Localization.InvariantCulture,
                        "Identifier: 0x{0:x}; Size (associated): {1}", instance.UnmanagedInstanceId, instance.Size);
                }
                else
                {
                    formatter.AppendText(string.Format(Localization.Culture,
                        "Identifier: 0x{0:x}", instance.UnmanagedInstanceId));
                    totalInstancesPanel1.MainText = FormattedText.FromHtml(formatter.ToString());
                    totalInstancesPanel1.PlainText = string.Format(Localization.InvariantCulture,
                        "Identifier: 0x{0:x}", instance.UnmanagedInstanceId);
                }
            }
            else
                this.ClearCreateFunction();

        }

        /// <summary>
        /// Fetches root paths by instance id, or uses null when nothing is selected, then keeps
        /// them in rootPaths and hands them to rootPathGridController with a null second argument
        /// and an empty type instance id.
        /// </summary>
        private void FillRootPath()
        {
            ResourceInstanceBase instance = ResourceSelection.ResourceInstance;
            if (instance != null)
                rootPaths = Session.GetRootPaths(instance.InstanceId, false, true);
            else
                rootPaths = null;

            rootPathGridController.UpdateRootPaths(rootPaths, null, TypeInstanceId.Empty);
        }

        /// <summary>
        /// Resets every pane to its empty state: presenter stack, a header with question marks,
        /// root paths, the function text through the null-function branch, and both grids.
        /// </summary>
        private void ClearCreateFunction()
        {
            if (rootPathsPresenter != null)
                rootPathsPresenter.CallStack = null;

            totalInstancesPanel1.Text = "Identifier: ?; Size: ?";

            rootPaths = null;
            rootPathGridController.UpdateRootPaths(rootPaths, null, TypeInstanceId.Empty);

            ShowFunctionArguments(null, null);
            ShowWrapperInstances(null);
            ShowRelatedInstances(null);
        }

        /// <summary>
        /// The wrapper rows depend on the check box, so this must run again whenever the box
        /// changes, as IdentifiedRootsStateChanged does.
        /// </summary>
        private void ShowWrapperInstances( ResourceInstanceBase instance )
        {
            wrapperInstancesController.PopulateWrapperInstances(instance, checkIdentifiedRootsBox.Checked);
        }

        /// <summary>
        /// Lists the nested instances, then the outer instance if there is one, in a new array
        /// bound to the grid. Ids that Session cannot resolve are skipped, and a null instance
        /// binds an empty array, which clears the grid. Rows are grouped by the hidden InstanceType
        /// column, so both kinds get their own heading, and ExpandAllGroups reopens the groups
        /// after every rebind.
        /// </summary>
        private void ShowRelatedInstances(ResourceInstanceBase instance)
        {
            ArrayList gridEntries = new ArrayList();

            if (instance != null)
            {
                ResourceInstanceId[] nestedInstanceIds = instance.GetNestedInstances();
                if (nestedInstanceIds != null)
                {
                    foreach (ResourceInstanceId nestedInstanceId in nestedInstanceIds)
                    {
                        ResourceInstanceBase nestedInstance = Session.GetResourceInstance(nestedInstanceId);
                        if (nestedInstance != null)
                        {
                            UnmanagedResource nestedResource = nestedInstance.Resource;
                            // Only nested memory instances can be flagged, and only when sizes are
                            // associated. The grid's format condition then draws the whole row in
                            // GrayText.
                            bool isAssociatedMemory = ProfilerOptions.AreResourceSizesAssociated()
                                && nestedInstance is MemoryResourceInstance;
                            gridEntries.Add(new RelatedInstanceEntry(
                                true, nestedResource.SystemName, nestedResource.ResourceName, nestedInstance.InstanceId, isAssociatedMemory));
                        }
                    }
                }

                if (instance.OuterInstanceId != ResourceInstanceId.Empty)
                {
                    ResourceInstanceBase outerInstance = Session.GetResourceInstance(instance.OuterInstanceId);
                    if (outerInstance != null)
                    {
                        UnmanagedResource outerResource = outerInstance.Resource;
                        gridEntries.Add(new RelatedInstanceEntry(
                            false, outerResource.SystemName, outerResource.ResourceName, outerInstance.InstanceId, false));
                    }
                }
            }

            relatedInstancesGrid.DataSource = gridEntries.ToArray(typeof(RelatedInstanceEntry));
            relatedInstancesGridView.ExpandAllGroups();
        }

        #region ViewState members

        /// <summary>
        /// Saves the instance object itself, the display selection, the root path grid index and
        /// the check box state.
        /// </summary>
        internal s.IReferenceSnapshot CaptureViewState()
        {
            ViewState viewState = new ViewState();
            viewState.Instance = ResourceSelection.ResourceInstance;
            viewState.Selection = ResourceSelection.ResourceDisplayInfo;
            viewState.SelectedIndex = rootPathGridController.SelectedIndex;
            viewState.IdentifiedRootsOnly = checkIdentifiedRootsBox.Checked;

            return viewState;
        }

        /// <summary>
        /// Throws InvalidOperationException for anything that is not a ViewState, including null.
        /// The instance is looked up again by id in the current Session, and the selection is
        /// cleared when no instance has that id. The check box is set before the root path index,
        /// so the index is applied after any refill that setting Checked triggers.
        /// </summary>
        internal void RestoreViewState(s.IReferenceSnapshot state)
        {
            ViewState viewState = state as ViewState;

            if (viewState == null)
                throw new InvalidOperationException("Invalid viewstate");

            // Find the new resource instance for this profiler session
            ResourceInstanceBase newResourceInstance = Session.GetResourceInstance(
                viewState.Instance != null ? viewState.Instance.InstanceId : ResourceInstanceId.Empty);
            if (newResourceInstance != null)
                ResourceSelection.SetResource(newResourceInstance, viewState.Selection);
            else
                ResourceSelection.SetResource(null, null);

            checkIdentifiedRootsBox.Checked = viewState.IdentifiedRootsOnly;
            rootPathGridController.SelectedIndex = viewState.SelectedIndex;
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Disposes the designer components and the presenter only when disposing is true. The
            // base class is called in both cases.
            if( disposing )
            {
                if (components != null)
                    components.Dispose();

                if (rootPathsPresenter != null)
                    rootPathsPresenter.Dispose();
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
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.gcIsAssociatedMemory = new DevExpress.XtraGrid.Columns.GridColumn();
            this.relatedInstancesGrid = new GridHost();
            this.relatedInstancesGridView = new ColumnGridView();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.callStackControl = new CallStackListBox();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.referenceGraphView = new ReferenceGraphView();
            this.wrapperGrid = new GridHost();
            this.wrapperGridView = new ColumnGridView();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.splitContainerControl4 = new DevExpress.XtraEditors.SplitContainerControl();
            this.checkIdentifiedRootsBox = new System.Windows.Forms.CheckBox();
            this.instanceNavigator = new InstanceNavigator();
            this.rootPathGroup = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rootPathsGrid = new GridHost();
            this.rootPathsGridView = new ColumnGridView();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.totalInstancesPanel1 = new InfoControl();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).BeginInit();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).BeginInit();
            this.splitContainerControl4.SuspendLayout();
            this.rootPathGroup.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            this.tabControl2.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gcIsAssociatedMemory
            // 
            this.gcIsAssociatedMemory.Caption = "IsAssociatedMemory";
            this.gcIsAssociatedMemory.FieldName = "IsAssociatedMemory";
            this.gcIsAssociatedMemory.Name = "gcIsAssociatedMemory";
            // 
            // relatedInstancesGrid
            // 
            this.relatedInstancesGrid.AllowCustomization = false;
            this.relatedInstancesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.relatedInstancesGrid.Location = new System.Drawing.Point(8, 8);
            this.relatedInstancesGrid.MainView = this.relatedInstancesGridView;
            this.relatedInstancesGrid.Name = "relatedInstancesGrid";
            this.relatedInstancesGrid.Size = new System.Drawing.Size(356, 372);
            this.relatedInstancesGrid.TabIndex = 2;
            this.relatedInstancesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.relatedInstancesGridView});
            this.relatedInstancesGrid.ShowAtNamespaceCommand = null;
            // 
            // relatedInstancesGridView
            // 
            this.relatedInstancesGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn1,
            this.gridColumn2,
            this.gridColumn3,
            this.gridColumn4,
            this.gcIsAssociatedMemory});
            this.relatedInstancesGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            styleFormatCondition1.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.gcIsAssociatedMemory;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.relatedInstancesGridView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.relatedInstancesGridView.GridControl = this.relatedInstancesGrid;
            this.relatedInstancesGridView.GroupCount = 1;
            this.relatedInstancesGridView.GroupFormat = "{1}";
            this.relatedInstancesGridView.Name = "relatedInstancesView";
            this.relatedInstancesGridView.OptionsBehavior.Editable = false;
            this.relatedInstancesGridView.OptionsCustomization.AllowColumnMoving = false;
            this.relatedInstancesGridView.OptionsCustomization.AllowFilter = false;
            this.relatedInstancesGridView.OptionsCustomization.AllowGroup = false;
            this.relatedInstancesGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.relatedInstancesGridView.OptionsView.ShowDetailButtons = false;
            this.relatedInstancesGridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.relatedInstancesGridView.OptionsView.ShowGroupPanel = false;
            this.relatedInstancesGridView.OptionsView.ShowIndicator = false;
            this.relatedInstancesGridView.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn1, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // gridColumn1
            // 
            this.gridColumn1.Caption = "InstanceType";
            this.gridColumn1.FieldName = "InstanceType";
            this.gridColumn1.Name = "gridColumn1";
            // 
            // gridColumn2
            // 
            this.gridColumn2.Caption = "System";
            this.gridColumn2.FieldName = "System";
            this.gridColumn2.Name = "gridColumn2";
            this.gridColumn2.Visible = true;
            this.gridColumn2.VisibleIndex = 0;
            this.gridColumn2.Width = 112;
            // 
            // gridColumn3
            // 
            this.gridColumn3.Caption = "Resource";
            this.gridColumn3.FieldName = "Resource";
            this.gridColumn3.Name = "gridColumn3";
            this.gridColumn3.Visible = true;
            this.gridColumn3.VisibleIndex = 1;
            this.gridColumn3.Width = 138;
            // 
            // gridColumn4
            // 
            this.gridColumn4.Caption = "Instance";
            this.gridColumn4.FieldName = "InstanceNo";
            this.gridColumn4.Name = "gridColumn4";
            this.gridColumn4.Visible = true;
            this.gridColumn4.VisibleIndex = 2;
            this.gridColumn4.Width = 88;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(6, 6);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(428, 185);
            this.textBox1.TabIndex = 4;
            this.textBox1.Text = "CreateWindowExW:\r\n\tlpClassName: \"EDIT\"\r\n\tlpWindowName: \"Test\"\r\n\tx: 10\r\n\ty: 20\r\n\tnWidth:" +
                " 30\r\n\tnHeight: 40\r\n\t";
            this.textBox1.WordWrap = false;
            // 
            // callStackControl
            // 
            this.callStackControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackControl.AutoResizeColumns = false;
            this.callStackControl.HorizontalScrollbar = true;
            this.callStackControl.Location = new System.Drawing.Point(6, 8);
            this.callStackControl.Name = "callStackControl";
            this.callStackControl.ShowAtNamespaceCommand = null;
            this.callStackControl.Size = new System.Drawing.Size(428, 183);
            this.callStackControl.TabIndex = 0;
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
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(380, 414);
            this.tabControl1.TabIndex = 10;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.referenceGraphView);
            this.tabPage3.Controls.Add(this.wrapperGrid);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(8);
            this.tabPage3.Size = new System.Drawing.Size(372, 388);
            this.tabPage3.TabIndex = 1;
            this.tabPage3.Text = "Wrapped by";
            // 
            // referenceGraphView
            // 
            this.referenceGraphView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.referenceGraphView.Location = new System.Drawing.Point(8, 8);
            this.referenceGraphView.Name = "referenceGraphView";
            this.referenceGraphView.Size = new System.Drawing.Size(356, 372);
            this.referenceGraphView.TabIndex = 4;
            // 
            // wrapperGrid
            // 
            this.wrapperGrid.AllowCustomization = false;
            this.wrapperGrid.Location = new System.Drawing.Point(8, 169);
            this.wrapperGrid.MainView = this.wrapperGridView;
            this.wrapperGrid.Name = "wrapperGrid";
            this.wrapperGrid.Size = new System.Drawing.Size(356, 211);
            this.wrapperGrid.TabIndex = 3;
            this.wrapperGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.wrapperGridView});
            this.wrapperGrid.ShowAtNamespaceCommand = null;
            // 
            // wrapperGridView
            // 
            this.wrapperGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn7,
            this.gridColumn8,
            this.gridColumn9});
            this.wrapperGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.wrapperGridView.GridControl = this.wrapperGrid;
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
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.relatedInstancesGrid);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(8);
            this.tabPage4.Size = new System.Drawing.Size(372, 388);
            this.tabPage4.TabIndex = 2;
            this.tabPage4.Text = "Related resource instances";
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
            this.splitContainerControl4.Panel1.Controls.Add(this.checkIdentifiedRootsBox);
            this.splitContainerControl4.Panel1.Controls.Add(this.instanceNavigator);
            this.splitContainerControl4.Panel1.Controls.Add(this.rootPathGroup);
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
            // checkIdentifiedRootsBox
            // 
            this.checkIdentifiedRootsBox.Checked = true;
            this.checkIdentifiedRootsBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkIdentifiedRootsBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkIdentifiedRootsBox.Location = new System.Drawing.Point(283, 7);
            this.checkIdentifiedRootsBox.Name = "checkIdentifiedRootsBox";
            this.checkIdentifiedRootsBox.Size = new System.Drawing.Size(156, 16);
            this.checkIdentifiedRootsBox.TabIndex = 6;
            this.checkIdentifiedRootsBox.Text = "Only include identified roots";
            this.checkIdentifiedRootsBox.CheckedChanged += new System.EventHandler(this.IdentifiedRootsStateChanged);
            // 
            // instanceNavigator
            // 
            this.instanceNavigator.Buttons.Append.Visible = false;
            this.instanceNavigator.Buttons.CancelEdit.Visible = false;
            this.instanceNavigator.Buttons.Edit.Visible = false;
            this.instanceNavigator.Buttons.EndEdit.Visible = false;
            this.instanceNavigator.Buttons.NextPage.Visible = false;
            this.instanceNavigator.Buttons.PrevPage.Visible = false;
            this.instanceNavigator.Buttons.Remove.Visible = false;
            this.instanceNavigator.Location = new System.Drawing.Point(72, 4);
            this.instanceNavigator.Name = "instanceNavigator";
            this.instanceNavigator.Size = new System.Drawing.Size(204, 20);
            this.instanceNavigator.TabIndex = 8;
            this.instanceNavigator.TabStop = true;
            this.instanceNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.instanceNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // rootPathGroup
            // 
            this.rootPathGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathGroup.Controls.Add(this.panel1);
            this.rootPathGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rootPathGroup.Location = new System.Drawing.Point(5, 7);
            this.rootPathGroup.Name = "rootPathGroup";
            this.rootPathGroup.Size = new System.Drawing.Size(437, 177);
            this.rootPathGroup.TabIndex = 7;
            this.rootPathGroup.TabStop = false;
            this.rootPathGroup.Text = "Root path:";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.rootPathsGrid);
            this.panel1.Location = new System.Drawing.Point(4, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(427, 151);
            this.panel1.TabIndex = 10;
            // 
            // rootPathsGrid
            // 
            this.rootPathsGrid.AllowCustomization = false;
            this.rootPathsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsGrid.Location = new System.Drawing.Point(0, 0);
            this.rootPathsGrid.MainView = this.rootPathsGridView;
            this.rootPathsGrid.Name = "rootPathsGrid";
            this.rootPathsGrid.Size = new System.Drawing.Size(427, 151);
            this.rootPathsGrid.TabIndex = 0;
            this.rootPathsGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            this.rootPathsGrid.ShowAtNamespaceCommand = null;
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.rootPathsGridView.GridControl = this.rootPathsGrid;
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
            this.tabControl2.Controls.Add(this.tabPage1);
            this.tabControl2.Controls.Add(this.tabPage2);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(0, 0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(448, 223);
            this.tabControl2.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.callStackControl);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(440, 197);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Call stack";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.textBox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(440, 197);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Function";
            // 
            // totalInstancesPanel1
            // 
            this.totalInstancesPanel1.BackColor = System.Drawing.SystemColors.Info;
            this.totalInstancesPanel1.BodyPlainText = "";
            this.totalInstancesPanel1.PlainText = "Total instances: 123 etc.";
            this.totalInstancesPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.totalInstancesPanel1.VerticalOffset = 16;
            this.totalInstancesPanel1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.totalInstancesPanel1.AutoHide = false;
            this.totalInstancesPanel1.ContentPadding = new System.Windows.Forms.Padding(1);
            this.totalInstancesPanel1.Location = new System.Drawing.Point(0, 0);
            this.totalInstancesPanel1.MaxHeight = int.MaxValue;
            this.totalInstancesPanel1.Name = "totalInstancesPanel1";
            this.totalInstancesPanel1.Size = new System.Drawing.Size(832, 26);
            this.totalInstancesPanel1.TabIndex = 15;
            this.totalInstancesPanel1.Text = "Total instances: 123 etc.";
            this.totalInstancesPanel1.HtmlMargin = new System.Windows.Forms.Padding(4);
            // 
            // ResourceInstanceView
            // 
            this.Controls.Add(this.splitContainerControl3);
            this.Controls.Add(this.totalInstancesPanel1);
            this.Name = "ResourceInstanceView";
            this.Size = new System.Drawing.Size(832, 440);
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).EndInit();
            this.tabPage4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).EndInit();
            this.splitContainerControl4.ResumeLayout(false);
            this.rootPathGroup.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            this.tabControl2.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private void OnNotImplemented(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles only ShowDetails, and marks it handled even when no row is selected or
        /// profilerForm is null. The selected row's ResourceInstanceId goes to ShowInstance.
        /// </summary>
        private void OnRelatedGridShowMenu(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.ShowDetails)
            {
                e.Handled = true;
                RelatedInstanceEntry selection = relatedInstancesGrid.Selection as RelatedInstanceEntry;
                if ((profilerForm != null) && (selection != null))
                    profilerForm.ShowInstance(selection.InstanceNo, true, true);
            }
        }

        /// <summary>
        /// Same pattern as the related grid, but the wrapper row's TypeInstanceId goes to ShowType.
        /// </summary>
        private void OnWrapperGridShowMenu(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.ShowDetails)
            {
                e.Handled = true;
                WrapperInstanceEntry selection = wrapperGrid.Selection as WrapperInstanceEntry;
                if ((profilerForm != null) && (selection != null))
                    profilerForm.ShowType(selection.InstanceNo, true, true);
            }
        }

        /// <summary>
        /// ShowDetails on the call stack opens the chosen function's IL. Other commands are left
        /// unhandled.
        /// </summary>
        private void OnCallStackShowMenu(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.ShowDetails)
            {
                e.Handled = true;
                this.ShowCallStackFunctionIL();
            }
        }

        /// <summary>
        /// Skips changes made under internalChangeState and changes made with no selected instance.
        /// Otherwise it refetches the root paths and rebuilds the wrapper rows.
        /// </summary>
        private void IdentifiedRootsStateChanged(object sender, EventArgs e)
        {
            if (internalChangeState)
                return;

            if (ResourceSelection.ResourceInstance != null)
            {
                this.FillRootPath();
                this.ShowWrapperInstances(ResourceSelection.ResourceInstance);
            }
        }

        /// <summary>
        /// Read-only row for the related grid. Its property names must match the columns' FieldName
        /// values, or the columns show nothing.
        /// </summary>
        private sealed class RelatedInstanceEntry
        {
            bool isNested;
            string system;
            string resource;
            ResourceInstanceId instanceNo;
            bool isAssociatedMemory;

            internal RelatedInstanceEntry(bool isNested, string system, string resource, ResourceInstanceId instanceNo, bool isAssociatedMemory)
            {
                this.isNested = isNested;
                this.system = system;
                this.resource = resource;
                this.instanceNo = instanceNo;
                this.isAssociatedMemory = isAssociatedMemory;
            }

            /// <summary>
            /// Group key. Under the grid's ascending sort, "Nested instances" comes before "Outer
            /// instance".
            /// </summary>
            public string InstanceType
            {
                get
                {
                    if (isNested)
                        return "Nested instances";
                    else
                        return "Outer instance";
                }
            }

            public string System
            {
                get { return system; }

            }

            public string Resource
            {
                get { return resource; }
            }
            public ResourceInstanceId InstanceNo
            {
                get { return instanceNo; }
            }

            public bool IsAssociatedMemory
            {
                get { return isAssociatedMemory; }
            }
        }

        /// <summary>
        /// Row for the wrapper grid, bound through the Namespace, Name and InstanceNo columns.
        /// </summary>
        private sealed class WrapperInstanceEntry
        {
            string namespaceName;
            string name;
            TypeInstanceId instanceNo;

            internal WrapperInstanceEntry(string namespaceName, string name, TypeInstanceId instanceNo)
            {
                this.namespaceName = namespaceName;
                this.name = name;
                this.instanceNo = instanceNo;
            }

            public string Namespace
            {
                get { return namespaceName; }
            }

            public string Name
            {
                get { return name; }
            }
            public TypeInstanceId InstanceNo
            {
                get { return instanceNo; }
            }
        }

        /// <summary>
        /// Holder filled by CaptureViewState and read by RestoreViewState. Instance is null when
        /// nothing was selected, and RestoreViewState turns that into an empty id.
        /// </summary>
        private sealed class ViewState : s.IReferenceSnapshot
        {
            internal ResourceInstanceBase Instance;
            internal s.ResourceInstanceList Selection;
            internal int SelectedIndex;
            internal bool IdentifiedRootsOnly;
        }
    }
}

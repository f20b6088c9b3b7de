/*
 * Shows one selected unmanaged resource instance from a profiler snapshot: a header with its
 * identifier and size, its creation call stack and decoded creation arguments, its root paths, the
 * managed wrappers that hold it, and its nested and outer instances. FocusedRowChanged is the hub:
 * it reads InstanceSelection and refreshes each panel in turn, or calls ClearInstanceRoots when
 * nothing is selected. The identified-roots checkbox filters the wrappers; OnSnapshotChanged may
 * disable and uncheck it, with initializingOnlyIncludeRoots suppressing the refresh its handler
 * would otherwise run. GetProjectViewState and SetProjectViewState save and restore the selection,
 * root path index and checkbox through MethodFrameworkViewState.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Presenters;
using Metadata = GaltaVan.Metadata;

namespace NetMemProfiler
{
    public partial class WrapperView : View
    {
        private CallStackListBox callStackListBox;
        private TextBox funcSignatureTextBox;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Root paths last fetched for the selected instance; null when no instance is selected.
        /// </summary>
        private InstanceRootPath[] instanceRoots;
        private DevExpress.XtraGrid.Columns.GridColumn isAssociatedMemoryCol;
        private DevExpress.XtraGrid.Columns.GridColumn instanceTypeCol;
        private DevExpress.XtraGrid.Columns.GridColumn systemCol;
        private DevExpress.XtraGrid.Columns.GridColumn resourceCol;
        private DevExpress.XtraGrid.Columns.GridColumn instanceCol;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl4;
        private ToolStripGridControl relatedInstancesGridControl;
        private ToolStripGridView relatedInstancesGridView;
        private TabControl dataTabControl1;
        private TabPage wrappersTab;
        private TabPage relatedInstancesTab;
        private TabControl instanceCreationTabControl;
        private TabPage callStackTab;
        private TabPage functionTab;
        private ToolStripGridControl wrapperGridControl;
        private ToolStripGridView wrapperGridView;
        private DevExpress.XtraGrid.Columns.GridColumn namespaceCol1;
        private DevExpress.XtraGrid.Columns.GridColumn nameCol;
        private DevExpress.XtraGrid.Columns.GridColumn instanceCol1;
        private CheckBox onlyIdentifiedRootsBox;
        private NavigatorControl splitRootNavigator;
        private GroupBox groupBox1;
        private Panel panel1;
        private ToolStripGridControl rootPathsGrid;
        private ToolStripGridView rootPathsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn rootNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn rootTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn rootField;
        private HtmlMessagePanel messagePanel;
        private CallStackPresenter callStackPresenter;
        private WrapperInstancesView wrapperInstancesView;
        /// <summary>
        /// True only while OnSnapshotChanged unchecks the box itself, so
        /// onlyIdentifiedRootsBox_CheckedChanged returns without recomputing anything.
        /// </summary>
        private bool initializingOnlyIncludeRoots;



        public WrapperView()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The base handles the context first, then the embedded wrapperInstancesView gets the same
        /// context.
        /// </summary>
        public override void OnViewContextChanged( Presentation.ViewContext context )
        {
            base.OnViewContextChanged( context );

            this.wrapperInstancesView.SetViewContext( context );
        }

        protected override void OnSessionChanged( EventArgs e )
        {
            base.OnSessionChanged( e );
        }

        /// <summary>
        /// Runs only for a real snapshot. Without identified roots, the filter cannot apply, so the
        /// box is disabled and unchecked. With them it is re-enabled, and its checked state is left
        /// as the user set it.
        /// </summary>
        protected override void OnSnapshotChanged( EventArgs e )
        {
            base.OnSnapshotChanged( e );
            if( this.SnapshotHeader != SnapshotHeader.Empty )
            {
                if( !this.SnapshotData.HasIdentifiedRoots )
                {
                    // Set before Checked changes, because the assignment raises CheckedChanged at
                    // once; reset right after so user clicks are handled normally.
                    this.initializingOnlyIncludeRoots = true;
                    this.onlyIdentifiedRootsBox.Enabled = false;
                    this.onlyIdentifiedRootsBox.Checked = false;
                    this.initializingOnlyIncludeRoots = false;
                }
                else
                {
                    this.onlyIdentifiedRootsBox.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Writes the creation function's name, then one tab-indented line per parameter stored
        /// with the resource, with values read in order from the instance's argument bytes. For a
        /// function F with a stored I32 parameter n holding 5, the text is "F:", a new line, then a
        /// tab and "n: 5". With a null creationApi, inst is never read, which lets
        /// ClearInstanceRoots pass null for both.
        /// </summary>
        private void UpdateFunctionInfo( Metadata.Native.NativeFunction creationApi,
            ResourceInstanceBase inst )
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if( creationApi != null )
            {
                sb.Append(creationApi.Name);
                sb.Append(":");
                Metadata.Native.NativeParameterInfo[] parameters = creationApi.GetParameters();
                byte[] argumentData = inst.GetArgumentData();
                // If either the parameter list or the argument buffer is empty, a placeholder line
                // replaces the values. If neither is empty but no parameter is stored, only
                // "Name:" is shown.
                if (parameters.Length > 0 && argumentData.Length > 0)
                {
                    // Unicode encoding makes ReadChar and ReadChars in ReadIndividualArg decode
                    // UTF-16 code units.
                    System.IO.BinaryReader argReader = new System.IO.BinaryReader(new System.IO.MemoryStream(argumentData), System.Text.Encoding.Unicode);

                    foreach (Metadata.Native.NativeParameterInfo param in parameters)
                    {
                        // Parameters that are not stored consume no bytes, so the buffer holds
                        // only stored values, packed in declaration order.
                        if (param.StoreWithResource)
                        {
                            sb.Append(Environment.NewLine);
                            sb.Append("\t");
                            sb.Append(param.Name);
                            sb.Append(": ");
                            sb.Append(ReadIndividualArg(param.ParameterType.BaseType, argReader));
                        }

                    }
                }
                else
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("\t(no argument information available)");
                }

            }
            else
            {
                sb.Append("(no creation function information available)");
            }
            this.funcSignatureTextBox.Text = sb.ToString();
        }

        /// <summary>
        /// Reads one value of argType at the reader's current position, advances past it and
        /// returns it as an invariant-culture string. Each case must consume exactly the bytes
        /// written for that type, or every later parameter is misread. The default case consumes
        /// nothing and returns "Unknown". A buffer that ends too soon makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        private static string ReadIndividualArg(Metadata.Native.NativeBaseType argType, System.IO.BinaryReader reader)
        {
            switch (argType)
            {
                case Metadata.Native.NativeBaseType.Boolean:
                    {
                        bool b = reader.ReadBoolean();
                        return b.ToString(Trace.FormatInvariant);
                    }
                case Metadata.Native.NativeBaseType.Char:
                    return (reader.ReadInt16() != 0).ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.U8:
                    return reader.ReadByte().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.I8:
                    return reader.ReadSByte().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.I16:
                    return reader.ReadInt16().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.U16:
                    return reader.ReadUInt16().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.I32:
                    int intVal = reader.ReadInt32();
                    return intVal.ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.U32:
                    return reader.ReadUInt32().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.I64:
                    return reader.ReadInt64().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.U64:
                    return reader.ReadUInt64().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.R32:
                    return reader.ReadSingle().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.R64:
                    return reader.ReadDouble().ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.CInt:
                    int cintVal = reader.ReadInt32();
                    return cintVal.ToString(Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.UCInt:
                    // The value is read as a signed Int32 and shown in hex. Hex formatting shows
                    // the raw bit pattern, so the bytes of -1 display as "0xffffffff".
                    return "0x" + reader.ReadInt32().ToString("x", Trace.FormatInvariant);
                case Metadata.Native.NativeBaseType.CChar:
                case Metadata.Native.NativeBaseType.WChar:
                    // One character, decoded as UTF-16 by the reader's encoding, is shown in
                    // single quotes, e.g. 'A'.
                    return "'" + reader.ReadChar() + "'";
                case Metadata.Native.NativeBaseType.CCharPtr:
                case Metadata.Native.NativeBaseType.WCharPtr:
                    {
                        // An Int16 prefix gives the string's length in characters. A negative
                        // prefix marks a null pointer and yields "NULL". A prefix of 4 followed by
                        // EDIT yields "EDIT" in double quotes, and a prefix of 0 yields two
                        // quotes.
                        int length = reader.ReadInt16();
                        if (length < 0)
                        {
                            return "NULL";
                        }
                        else
                        {
                            return "\"" + new string(reader.ReadChars(length)) + "\"";
                        }
                    }
                default:
                    return "Unknown";
            }
        }

        private void gridView1_FocusedRowChanged(object sender, EventArgs e)
        {
            FocusedRowChanged();
        }

        /// <summary>
        /// Refreshes every panel for the current selection. The order is root paths, call stack,
        /// creation function, wrappers, related instances, then the header panel.
        /// </summary>
        private void FocusedRowChanged()
        {
            UnmanagedResource selResource = this.InstanceSelection.SelectedResource;
            ResourceInstanceBase selInstance = this.InstanceSelection.SelectedInstance;
            if (selInstance != null)
            {
                CallStack cs = selInstance.CallStack;

                UpdateInstanceRoots();

                NativeFunction creationApi = null;
                if (this.callStackPresenter != null)
                    this.callStackPresenter.CallStack = cs;

                if (cs != null)
                {
                    // The first resolved frame counts as the creation function only if it is a
                    // NativeFunction. A managed frame or an empty stack leaves creationApi null,
                    // so the Function tab shows the no-information text.
                    CallStackFrame[] functions = base.CallStackResolver.GetCallStackFunctions(cs);
                    if (functions.Length > 0)
                    {
                        creationApi = functions[0].Function as NativeFunction;
                    }
                }
                UpdateFunctionInfo(creationApi, selInstance);

                CallStack cs2 = selInstance.CallStack;

                UpdateWrappersView(selInstance);
                UpdateRelatedInstancesView(selInstance);

                // The header starts with optional icons: one for a new instance, and one for the
                // creation context of the call stack. Any other CallContext adds no icon.
                HtmlStringBuilder instanceDesc = new HtmlStringBuilder();
                if (selInstance.IsNew)
                {
                    instanceDesc.AppendIconHtml("NewInstance.png", "New instance");
                }
                if (cs2 != null)
                {
                    switch (cs2.CallContext)
                    {
                        case CallContext.UnmanagedInterop:
                            instanceDesc.AppendIconHtml("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                            break;
                        case CallContext.ManagedClass:
                            instanceDesc.AppendIconHtml("ManagedClass.png", "Creation context: Managed runtime");
                            break;
                        case CallContext.OtherUnmanaged:
                            instanceDesc.AppendIconHtml("OtherUnmanaged.png", "Creation context: Other unmanaged");
                            break;
                    }
                }

                
                // There are three header forms. A memory resource shows its size. Another resource
                // shows its size as associated size only when the size is positive and the data
                // node tracks memory usage. Otherwise only the identifier appears. The HTML uses
                // the invariant culture, and the tooltip uses the current culture. For example, id
                // 0x1a2b with size 4096 gives "Identifier: 0x1a2b; Size (associated): 4,096" in
                // the second form.
                if( selResource.IsMemoryResource )
                {
                    instanceDesc.AppendTextHtmlLine(
                        string.Format( Trace.FormatInvariant,
                        "Identifier: 0x{0:x}; Size: {1}", selInstance.UnmanagedInstanceId,
                        selInstance.Size ) );
                    messagePanel.FormattedText = FormattedText.FromHtml( instanceDesc.ToString() );
                    messagePanel.ToolTip = string.Format( Trace.FormatCurrent,
                        "Identifier: 0x{0:x}; Size: {1}", selInstance.UnmanagedInstanceId,
                        selInstance.Size );
                }
                else if( selInstance.Size > 0 && base.DataNode.IsMemoryUsageNode() )
                {
                    instanceDesc.AppendTextHtmlLine(
                        string.Format( Trace.FormatInvariant,
                        "Identifier: 0x{0:x}; Size (associated): {1:N0}", selInstance.UnmanagedInstanceId,
                        selInstance.Size ) );
                    messagePanel.FormattedText = FormattedText.FromHtml( instanceDesc.ToString() );
                    messagePanel.ToolTip = string.Format( Trace.FormatCurrent,
                        "Identifier: 0x{0:x}; Size (associated): {1}", selInstance.UnmanagedInstanceId,
                        selInstance.Size );
                }
                else
                {
                    instanceDesc.AppendTextHtmlLine(string.Format( Trace.FormatInvariant,
                        "Identifier: 0x{0:x}", selInstance.UnmanagedInstanceId) );
                    messagePanel.FormattedText = FormattedText.FromHtml( instanceDesc.ToString() );
                    messagePanel.ToolTip = string.Format( Trace.FormatCurrent,
                        "Identifier: 0x{0:x}", selInstance.UnmanagedInstanceId);
                }
            }
            else
            {
                // No selection: every panel is reset, not just the root paths.
                ClearInstanceRoots();
            }
        }

        /// <summary>
        /// Root paths are fetched for the selected instance's id and sent to rootPathsControl. A
        /// null result from the selection also resets the control.
        /// </summary>
        private void UpdateInstanceRoots()
        {
            ResourceInstanceBase selectedInstance = this.InstanceSelection.SelectedInstance;
            if( selectedInstance != null )
            {
                // The instance id is passed with fixed flags; the identified-roots checkbox is not
                // passed here, it filters the wrappers view.
                this.instanceRoots = this.SnapshotData.GetRootPaths(selectedInstance.InstanceId, false, true);
            }
            else
            {
                this.instanceRoots = null;
            }
            this.rootPathsControl.UpdateRootPaths(this.instanceRoots, null, TypeInstanceId.Empty);
        }

        /// <summary>
        /// Resets the call stack, header, root paths, function text, wrappers and related-instance
        /// grid. The null arguments send each update method down its empty branch.
        /// </summary>
        private void ClearInstanceRoots()
        {
            if (this.callStackPresenter != null)
                this.callStackPresenter.CallStack = null;
            // Placeholder header text until an instance is selected again.
            this.messagePanel.Text = "Identifier: ?; Size: ?";
            this.instanceRoots = null;
            this.rootPathsControl.UpdateRootPaths(this.instanceRoots, null, TypeInstanceId.Empty);

            this.UpdateFunctionInfo(null, null);
            this.UpdateWrappersView(null);
            this.UpdateRelatedInstancesView(null);
        }

        /// <summary>
        /// The checkbox state is read at call time, which is why its CheckedChanged handler calls
        /// this again.
        /// </summary>
        private void UpdateWrappersView(ResourceInstanceBase selectedInstance)
        {
            this.wrappersPresenter.UpdateWrappers(selectedInstance, this.onlyIdentifiedRootsBox.Checked);
        }

        /// <summary>
        /// Builds one row per resolvable nested instance, plus one for the outer instance if it
        /// resolves. Ids that do not resolve in the snapshot are skipped. The grid groups and sorts
        /// by InstanceType, so rows fall under "Nested instances" and "Outer instance". A null
        /// selection binds an empty array, which clears the grid.
        /// </summary>
        private void UpdateRelatedInstancesView(ResourceInstanceBase selectedInstance)
        {
            System.Collections.ArrayList entries  = new System.Collections.ArrayList();
            if (selectedInstance != null)
            {
                ResourceInstanceId[] nested = selectedInstance.GetNestedInstances();

                if (nested != null)
                {
                    for (int i = 0; i < nested.Length; i++)
                    {
                        ResourceInstanceBase nestedInstance =
                            this.SnapshotData.GetResourceInstance(nested[i]);
                        if (nestedInstance != null)
                        {
                            UnmanagedResource nestedResource = nestedInstance.Resource;
                            // Flags the row as associated memory only for a memory instance shown
                            // under a memory-usage data node. The grid's format condition draws
                            // such rows in gray.
                            bool assocMem = (base.DataNode.IsMemoryUsageNode() &&
                                nestedInstance is MemoryResourceInstance);
                            entries.Add(new RelatedInstanceEntry(true, nestedResource.SystemName, nestedResource.ResourceName, nestedInstance.InstanceId, assocMem));
                        }
                    }
                }

                // The outer instance is never flagged as associated memory.
                if (selectedInstance.OuterInstanceId != ResourceInstanceId.Empty)
                {
                    ResourceInstanceBase outerInst = this.SnapshotData.GetResourceInstance(selectedInstance.OuterInstanceId);
                    if (outerInst != null )
                    {
                        UnmanagedResource outerResource = outerInst.Resource;
                        entries.Add(new RelatedInstanceEntry(false, outerResource.SystemName, outerResource.ResourceName, outerInst.InstanceId, false));
                    }
                }

            }

            // ExpandAllGroups runs after the new data source is bound, so the freshly built groups
            // open expanded.
            this.relatedInstancesGridControl.DataSource =
                entries.ToArray(typeof(RelatedInstanceEntry));
            this.relatedInstancesGridView.ExpandAllGroups();


        }

        /// <summary>
        /// Captures what SetProjectViewState needs to rebuild this view: the selected instance, its
        /// root path state, the focused root path row and the checkbox.
        /// </summary>
        internal Presentation.ProjectViewState GetProjectViewState()
        {
            MethodFrameworkViewState view = new MethodFrameworkViewState();
            view.selectedInstance = this.InstanceSelection.SelectedInstance;
            view.rootPathState = this.InstanceSelection.RootPathState;
            view.rootPathIndex = this.rootPathsControl.SelectedIndex;
            view.onlyIncludeRoots= this.onlyIdentifiedRootsBox.Checked;
            return view;
        }
        /// <summary>
        /// Accepts only MethodFrameworkViewState and throws InvalidOperationException for any other
        /// type. The saved instance is looked up again by id in the current snapshot; if it is
        /// missing, the selection is cleared. The root path index is set after the checkbox, whose
        /// CheckedChanged handler may refresh the root paths.
        /// </summary>
        internal void SetProjectViewState(Presentation.ProjectViewState viewState)
        {
            MethodFrameworkViewState view = viewState as MethodFrameworkViewState;
            if( view == null )
                throw new InvalidOperationException("Invalid viewstate");
            ResourceInstanceBase inst = this.SnapshotData.GetResourceInstance(
                view.selectedInstance != null ? view.selectedInstance.InstanceId : ResourceInstanceId.Empty);
            if (inst != null)
            {
                this.InstanceSelection.SetSelectedInstance(inst, view.rootPathState);
            }
            else
            {
                this.InstanceSelection.SetSelectedInstance(null, null);
            }

            this.onlyIdentifiedRootsBox.Checked = view.onlyIncludeRoots;
            this.rootPathsControl.SelectedIndex = view.rootPathIndex;
        }

        /// <summary>
        /// Only on explicit disposal are the designer components and the call stack presenter
        /// disposed, before the base releases the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (callStackPresenter != null)
                {
                    callStackPresenter.Dispose();
                }
            }
            base.Dispose(disposing);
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
            this.isAssociatedMemoryCol = new DevExpress.XtraGrid.Columns.GridColumn();
            this.relatedInstancesGridControl = new ToolStripGridControl();
            this.relatedInstancesGridView = new ToolStripGridView();
            this.instanceTypeCol = new DevExpress.XtraGrid.Columns.GridColumn();
            this.systemCol = new DevExpress.XtraGrid.Columns.GridColumn();
            this.resourceCol = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instanceCol = new DevExpress.XtraGrid.Columns.GridColumn();
            this.funcSignatureTextBox = new System.Windows.Forms.TextBox();
            this.callStackListBox = new CallStackListBox();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.dataTabControl1 = new System.Windows.Forms.TabControl();
            this.wrappersTab = new System.Windows.Forms.TabPage();
            this.wrapperInstancesView = new WrapperInstancesView();
            this.wrapperGridControl = new ToolStripGridControl();
            this.wrapperGridView = new ToolStripGridView();
            this.namespaceCol1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.nameCol = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instanceCol1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.relatedInstancesTab = new System.Windows.Forms.TabPage();
            this.splitContainerControl4 = new DevExpress.XtraEditors.SplitContainerControl();
            this.onlyIdentifiedRootsBox = new System.Windows.Forms.CheckBox();
            this.splitRootNavigator = new NavigatorControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rootPathsGrid = new ToolStripGridControl();
            this.rootPathsGridView = new ToolStripGridView();
            this.rootNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootField = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instanceCreationTabControl = new System.Windows.Forms.TabControl();
            this.callStackTab = new System.Windows.Forms.TabPage();
            this.functionTab = new System.Windows.Forms.TabPage();
            this.messagePanel = new HtmlMessagePanel();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            this.dataTabControl1.SuspendLayout();
            this.wrappersTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).BeginInit();
            this.relatedInstancesTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).BeginInit();
            this.splitContainerControl4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            this.instanceCreationTabControl.SuspendLayout();
            this.callStackTab.SuspendLayout();
            this.functionTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // isAssociatedMemoryCol
            // 
            this.isAssociatedMemoryCol.Caption = "IsAssociatedMemory";
            this.isAssociatedMemoryCol.FieldName = "IsAssociatedMemory";
            this.isAssociatedMemoryCol.Name = "gcIsAssociatedMemory";
            // 
            // relatedInstancesGridControl
            // 
            this.relatedInstancesGridControl.ShowToolStrip = false;
            this.relatedInstancesGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.relatedInstancesGridControl.Location = new System.Drawing.Point(8, 8);
            this.relatedInstancesGridControl.MainView = this.relatedInstancesGridView;
            this.relatedInstancesGridControl.Name = "relatedInstancesGridControl";
            this.relatedInstancesGridControl.Size = new System.Drawing.Size(356, 372);
            this.relatedInstancesGridControl.TabIndex = 2;
            this.relatedInstancesGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.relatedInstancesGridView});
            this.relatedInstancesGridControl.CommandController = null;
            // 
            // relatedInstancesGridView
            // 
            this.relatedInstancesGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.instanceTypeCol,
            this.systemCol,
            this.resourceCol,
            this.instanceCol,
            this.isAssociatedMemoryCol});
            this.relatedInstancesGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            styleFormatCondition1.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.isAssociatedMemoryCol;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.relatedInstancesGridView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.relatedInstancesGridView.GridControl = this.relatedInstancesGridControl;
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
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.instanceTypeCol, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // instanceTypeCol
            // 
            this.instanceTypeCol.Caption = "InstanceType";
            this.instanceTypeCol.FieldName = "InstanceType";
            this.instanceTypeCol.Name = "gridColumn1";
            // 
            // systemCol
            // 
            this.systemCol.Caption = "System";
            this.systemCol.FieldName = "System";
            this.systemCol.Name = "gridColumn2";
            this.systemCol.Visible = true;
            this.systemCol.VisibleIndex = 0;
            this.systemCol.Width = 112;
            // 
            // resourceCol
            // 
            this.resourceCol.Caption = "Resource";
            this.resourceCol.FieldName = "Resource";
            this.resourceCol.Name = "gridColumn3";
            this.resourceCol.Visible = true;
            this.resourceCol.VisibleIndex = 1;
            this.resourceCol.Width = 138;
            // 
            // instanceCol
            // 
            this.instanceCol.Caption = "Instance";
            this.instanceCol.FieldName = "InstanceNo";
            this.instanceCol.Name = "gridColumn4";
            this.instanceCol.Visible = true;
            this.instanceCol.VisibleIndex = 2;
            this.instanceCol.Width = 88;
            // 
            // funcSignatureTextBox
            // 
            this.funcSignatureTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.funcSignatureTextBox.Location = new System.Drawing.Point(6, 6);
            this.funcSignatureTextBox.Multiline = true;
            this.funcSignatureTextBox.Name = "funcSignatureTextBox";
            this.funcSignatureTextBox.ReadOnly = true;
            this.funcSignatureTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.funcSignatureTextBox.Size = new System.Drawing.Size(428, 185);
            this.funcSignatureTextBox.TabIndex = 4;
            this.funcSignatureTextBox.Text = "CreateWindowExW:\r\n\tlpClassName: \"EDIT\"\r\n\tlpWindowName: \"Test\"\r\n\tx: 10\r\n\ty: 20\r\n\tnWi" +
                "dth: 30\r\n\tnHeight: 40\r\n\t";
            this.funcSignatureTextBox.WordWrap = false;
            // 
            // callStackListBox
            // 
            this.callStackListBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.callStackListBox.DisplayFullSignatures = false;
            this.callStackListBox.HorizontalScrollbar = true;
            this.callStackListBox.Location = new System.Drawing.Point(6, 8);
            this.callStackListBox.Name = "callStackListBox";
            this.callStackListBox.Presenter = null;
            this.callStackListBox.Size = new System.Drawing.Size(428, 183);
            this.callStackListBox.TabIndex = 0;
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
            this.splitContainerControl3.Panel1.Controls.Add(this.dataTabControl1);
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
            // dataTabControl1
            // 
            this.dataTabControl1.Controls.Add(this.wrappersTab);
            this.dataTabControl1.Controls.Add(this.relatedInstancesTab);
            this.dataTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataTabControl1.Location = new System.Drawing.Point(0, 0);
            this.dataTabControl1.Name = "dataTabControl1";
            this.dataTabControl1.SelectedIndex = 0;
            this.dataTabControl1.Size = new System.Drawing.Size(380, 414);
            this.dataTabControl1.TabIndex = 10;
            // 
            // wrappersTab
            // 
            this.wrappersTab.Controls.Add(this.wrapperInstancesView);
            this.wrappersTab.Controls.Add(this.wrapperGridControl);
            this.wrappersTab.Location = new System.Drawing.Point(4, 22);
            this.wrappersTab.Name = "wrappersTab";
            this.wrappersTab.Padding = new System.Windows.Forms.Padding(8);
            this.wrappersTab.Size = new System.Drawing.Size(372, 388);
            this.wrappersTab.TabIndex = 1;
            this.wrappersTab.Text = "Wrapped by";
            // 
            // wrapperInstancesView
            // 
            this.wrapperInstancesView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wrapperInstancesView.Location = new System.Drawing.Point(8, 8);
            this.wrapperInstancesView.Name = "wrapperInstancesView";
            this.wrapperInstancesView.Size = new System.Drawing.Size(356, 372);
            this.wrapperInstancesView.TabIndex = 4;
            // 
            // wrapperGridControl
            // 
            this.wrapperGridControl.ShowToolStrip = false;
            this.wrapperGridControl.Location = new System.Drawing.Point(8, 169);
            this.wrapperGridControl.MainView = this.wrapperGridView;
            this.wrapperGridControl.Name = "wrapperGridControl";
            this.wrapperGridControl.Size = new System.Drawing.Size(356, 211);
            this.wrapperGridControl.TabIndex = 3;
            this.wrapperGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.wrapperGridView});
            this.wrapperGridControl.CommandController = null;
            // 
            // wrapperGridView
            // 
            this.wrapperGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.namespaceCol1,
            this.nameCol,
            this.instanceCol1});
            this.wrapperGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.wrapperGridView.GridControl = this.wrapperGridControl;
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
            // namespaceCol1
            // 
            this.namespaceCol1.Caption = "Namespace";
            this.namespaceCol1.FieldName = "Namespace";
            this.namespaceCol1.Name = "gridColumn7";
            this.namespaceCol1.Visible = true;
            this.namespaceCol1.VisibleIndex = 0;
            this.namespaceCol1.Width = 112;
            // 
            // nameCol
            // 
            this.nameCol.Caption = "Name";
            this.nameCol.FieldName = "Name";
            this.nameCol.Name = "gridColumn8";
            this.nameCol.Visible = true;
            this.nameCol.VisibleIndex = 1;
            this.nameCol.Width = 132;
            // 
            // instanceCol1
            // 
            this.instanceCol1.Caption = "Instance";
            this.instanceCol1.FieldName = "InstanceNo";
            this.instanceCol1.Name = "gridColumn9";
            this.instanceCol1.Visible = true;
            this.instanceCol1.VisibleIndex = 2;
            this.instanceCol1.Width = 94;
            // 
            // relatedInstancesTab
            // 
            this.relatedInstancesTab.Controls.Add(this.relatedInstancesGridControl);
            this.relatedInstancesTab.Location = new System.Drawing.Point(4, 22);
            this.relatedInstancesTab.Name = "relatedInstancesTab";
            this.relatedInstancesTab.Padding = new System.Windows.Forms.Padding(8);
            this.relatedInstancesTab.Size = new System.Drawing.Size(372, 388);
            this.relatedInstancesTab.TabIndex = 2;
            this.relatedInstancesTab.Text = "Related resource instances";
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
            this.splitContainerControl4.Panel1.Controls.Add(this.onlyIdentifiedRootsBox);
            this.splitContainerControl4.Panel1.Controls.Add(this.splitRootNavigator);
            this.splitContainerControl4.Panel1.Controls.Add(this.groupBox1);
            this.splitContainerControl4.Panel1.Text = "splitContainerControl4_Panel1";
            // 
            // splitContainerControl4.Panel2
            // 
            this.splitContainerControl4.Panel2.Controls.Add(this.instanceCreationTabControl);
            this.splitContainerControl4.Panel2.ShowCaption = true;
            this.splitContainerControl4.Panel2.Text = "Instance creation";
            this.splitContainerControl4.Size = new System.Drawing.Size(448, 414);
            this.splitContainerControl4.SplitterPosition = 187;
            this.splitContainerControl4.TabIndex = 0;
            this.splitContainerControl4.Text = "splitContainerControl4";
            // 
            // onlyIdentifiedRootsBox
            // 
            this.onlyIdentifiedRootsBox.Checked = true;
            this.onlyIdentifiedRootsBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.onlyIdentifiedRootsBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.onlyIdentifiedRootsBox.Location = new System.Drawing.Point(283, 7);
            this.onlyIdentifiedRootsBox.Name = "onlyIdentifiedRootsBox";
            this.onlyIdentifiedRootsBox.Size = new System.Drawing.Size(156, 16);
            this.onlyIdentifiedRootsBox.TabIndex = 6;
            this.onlyIdentifiedRootsBox.Text = "Only include identified roots";
            this.onlyIdentifiedRootsBox.CheckedChanged += new System.EventHandler(this.onlyIdentifiedRootsBox_CheckedChanged);
            // 
            // splitRootNavigator
            // 
            this.splitRootNavigator.Buttons.Append.Visible = false;
            this.splitRootNavigator.Buttons.CancelEdit.Visible = false;
            this.splitRootNavigator.Buttons.Edit.Visible = false;
            this.splitRootNavigator.Buttons.EndEdit.Visible = false;
            this.splitRootNavigator.Buttons.NextPage.Visible = false;
            this.splitRootNavigator.Buttons.PrevPage.Visible = false;
            this.splitRootNavigator.Buttons.Remove.Visible = false;
            this.splitRootNavigator.Location = new System.Drawing.Point(72, 4);
            this.splitRootNavigator.Name = "splitRootNavigator";
            this.splitRootNavigator.Size = new System.Drawing.Size(204, 20);
            this.splitRootNavigator.TabIndex = 8;
            this.splitRootNavigator.TabStop = true;
            this.splitRootNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.splitRootNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(5, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(437, 177);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Root path:";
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
            this.rootPathsGrid.ShowToolStrip = false;
            this.rootPathsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsGrid.Location = new System.Drawing.Point(0, 0);
            this.rootPathsGrid.MainView = this.rootPathsGridView;
            this.rootPathsGrid.Name = "rootPathsGrid";
            this.rootPathsGrid.Size = new System.Drawing.Size(427, 151);
            this.rootPathsGrid.TabIndex = 0;
            this.rootPathsGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            this.rootPathsGrid.CommandController = null;
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.rootNamespace,
            this.rootTypeName,
            this.rootField});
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
            // rootNamespace
            // 
            this.rootNamespace.Caption = "Namespace";
            this.rootNamespace.FieldName = "Namespace";
            this.rootNamespace.Name = "gcRootPathNamespace";
            this.rootNamespace.Visible = true;
            this.rootNamespace.VisibleIndex = 0;
            // 
            // rootTypeName
            // 
            this.rootTypeName.Caption = "Name";
            this.rootTypeName.FieldName = "Name";
            this.rootTypeName.Name = "gcRootPathTypeName";
            this.rootTypeName.Visible = true;
            this.rootTypeName.VisibleIndex = 1;
            // 
            // rootField
            // 
            this.rootField.Caption = "Field/Method";
            this.rootField.FieldName = "Field";
            this.rootField.Name = "gcRootPathFieldOrMethod";
            this.rootField.Visible = true;
            this.rootField.VisibleIndex = 2;
            // 
            // instanceCreationTabControl
            // 
            this.instanceCreationTabControl.Controls.Add(this.callStackTab);
            this.instanceCreationTabControl.Controls.Add(this.functionTab);
            this.instanceCreationTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceCreationTabControl.Location = new System.Drawing.Point(0, 0);
            this.instanceCreationTabControl.Name = "instanceCreationTabControl";
            this.instanceCreationTabControl.SelectedIndex = 0;
            this.instanceCreationTabControl.Size = new System.Drawing.Size(448, 223);
            this.instanceCreationTabControl.TabIndex = 1;
            // 
            // callStackTab
            // 
            this.callStackTab.Controls.Add(this.callStackListBox);
            this.callStackTab.Location = new System.Drawing.Point(4, 22);
            this.callStackTab.Name = "callStackTab";
            this.callStackTab.Size = new System.Drawing.Size(440, 197);
            this.callStackTab.TabIndex = 0;
            this.callStackTab.Text = "Call stack";
            // 
            // functionTab
            // 
            this.functionTab.Controls.Add(this.funcSignatureTextBox);
            this.functionTab.Location = new System.Drawing.Point(4, 22);
            this.functionTab.Name = "functionTab";
            this.functionTab.Size = new System.Drawing.Size(440, 197);
            this.functionTab.TabIndex = 1;
            this.functionTab.Text = "Function";
            // 
            // messagePanel
            // 
            this.messagePanel.BackColor = System.Drawing.SystemColors.Info;
            this.messagePanel.Icon = "";
            this.messagePanel.ToolTip = "Total instances: 123 etc.";
            this.messagePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.messagePanel.IconMaxHeight = 16;
            this.messagePanel.ForeColor = System.Drawing.SystemColors.InfoText;
            this.messagePanel.IconHasText = false;
            this.messagePanel.ContentPadding = new System.Windows.Forms.Padding(1);
            this.messagePanel.Location = new System.Drawing.Point(0, 0);
            this.messagePanel.PreferredWidth = 2147483647;
            this.messagePanel.Name = "messagePanel";
            this.messagePanel.Size = new System.Drawing.Size(832, 26);
            this.messagePanel.TabIndex = 15;
            this.messagePanel.Text = "Total instances: 123 etc.";
            this.messagePanel.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // WrapperView
            // 
            this.Controls.Add(this.splitContainerControl3);
            this.Controls.Add(this.messagePanel);
            this.Name = "WrapperView";
            this.Size = new System.Drawing.Size(832, 440);
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            this.dataTabControl1.ResumeLayout(false);
            this.wrappersTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).EndInit();
            this.relatedInstancesTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).EndInit();
            this.splitContainerControl4.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            this.instanceCreationTabControl.ResumeLayout(false);
            this.callStackTab.ResumeLayout(false);
            this.functionTab.ResumeLayout(false);
            this.functionTab.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void gridRootPathControl1_FocusedRowChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// For ShowDetails, the command is marked handled even when no row or Receiver exists. When
        /// both exist, the selected related instance is opened by its id. Other commands pass
        /// through unhandled.
        /// </summary>
        private void relatedInstancesController_ProcessCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerCommands.ShowDetails)
            {
                e.Handled = true;
                RelatedInstanceEntry entry = this.relatedInstancesGridControl.SelectedEntry as RelatedInstanceEntry;
                if (this.Receiver != null && entry != null)
                {
                    this.Receiver.ShowResourceInstance(entry.InstanceNo, true, true);
                }
            }
        }

        /// <summary>
        /// Same pattern as for related instances, but the wrapper's type instance is opened.
        /// </summary>
        private void wrapperController_ProcessCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerCommands.ShowDetails)
            {
                e.Handled = true;
                WrapperInstanceEntry entry = this.wrapperGridControl.SelectedEntry as WrapperInstanceEntry;
                if (this.Receiver != null && entry != null)
                {
                    this.Receiver.ShowWrapperTypeInstance(entry.InstanceNo, true, true);
                }
            }
        }

        /// <summary>
        /// ShowDetails from the root path grid shows the selected root path; other commands stay
        /// unhandled.
        /// </summary>
        private void controller_ProcessCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerCommands.ShowDetails)
            {
                e.Handled = true;
                ShowSelectedRootPath();
            }
        }

        /// <summary>
        /// Programmatic changes are ignored. A user change recomputes roots and wrappers only when
        /// an instance is selected, because with no selection both are already empty.
        /// </summary>
        private void onlyIdentifiedRootsBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.initializingOnlyIncludeRoots)
            {
                return;
            }
            if (this.InstanceSelection.SelectedInstance != null)
            {
                this.UpdateInstanceRoots();
                this.UpdateWrappersView(this.InstanceSelection.SelectedInstance);
            }
        }

        /// <summary>
        /// Read-only row for the related-instances grid. Its property names must match the grid
        /// columns' FieldName strings (InstanceType, System, Resource, InstanceNo,
        /// IsAssociatedMemory), or the cells stay blank.
        /// </summary>
        private sealed class RelatedInstanceEntry
        {
            private bool isNested;
            private string system;
            private string resource;
            private ResourceInstanceId instanceNo;
            private bool isAssociatedMemory;

            internal RelatedInstanceEntry(bool isNested, string system, string resource, ResourceInstanceId instanceNo, bool isAssociatedMemory)
            {
                this.isNested = isNested;
                this.system = system;
                this.resource = resource;
                this.instanceNo = instanceNo;
                this.isAssociatedMemory = isAssociatedMemory;
            }

            /// <summary>
            /// Group label: because the grid groups on this value, nested and outer rows appear
            /// under separate headers.
            /// </summary>
            public string InstanceType
            {
                get
                {
                    if (!isNested)
                    {
                        return "Outer instance";
                    }
                    else
                    {
                        return "Nested instances";
                    }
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
        /// Read-only row for the wrapper grid. Namespace, Name and InstanceNo match its column
        /// field names, and wrapperController_ProcessCommand casts the selected entry back to this
        /// type.
        /// </summary>
        private sealed class WrapperInstanceEntry
        {
            private string namespaceName;
            private string name;
            private TypeInstanceId instanceNo;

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
        /// Holds saved view state. Only selectedInstance's InstanceId is used on restore; the
        /// instance itself is looked up again in the current snapshot.
        /// </summary>
        private sealed class MethodFrameworkViewState : Presentation.ProjectViewState
        {
            internal ResourceInstanceBase selectedInstance;
            internal Presentation.RootPathViewState rootPathState;
            internal int rootPathIndex;
            internal bool onlyIncludeRoots;
        }
    }
}

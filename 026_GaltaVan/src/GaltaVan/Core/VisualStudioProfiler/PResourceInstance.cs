/*
 * Shows the details of one selected unmanaged resource instance: its creation call stack, the
 * decoded arguments of the function that created it, the root paths that keep it reachable, and
 * the nested and outer instances related to it. Selection changes from resourceController flow
 * into UpdateUI, which loads root paths, finds the creating function from the first call-stack
 * frame, decodes the stored argument bytes, rebuilds the related-instance grid and composes the
 * header text. When no instance is active it clears these views instead. pathCache holds the root
 * paths of the active instance and is replaced on each update, while initializingUI lets snapshot
 * header changes set the identified-roots checkbox without reloading paths. View state can be
 * captured and later restored, with the saved instance looked up again by its id.
 */
namespace GaltaVan.Core.VisualStudioProfiler
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Security;
	using System.Windows.Forms;

	using GaltaVan;
	using GaltaVan.UI;
	using GaltaVan.Profiler;
	using GaltaVan.Profiler.Controls;
    using GaltaVan.Profiler.Emitter;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Plugins;
    using GaltaVan.Metadata;
    using GaltaVan.Profiler.Data;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraBars;
    using GaltaVan.Diagnostics;
    using GaltaVan.Presenters;
    using DevExpress.XtraGrid.Views.Layout;
    using GaltaVan.Metadata.Native;
    using System.ServiceProcess;

    using GaltaVan.Profiler.Services;
    using GaltaVan.Profiler.Dataset;
    using System.Xml.XPath;
    using GaltaVan.Profiler.Memory.XmlReport;
    using System.Web.Services.Configuration;
    using System.Text;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using DevExpress.Utils;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraEditors;
    using GaltaVan.Profiler.General;
    using GaltaVan.Presenters.WinForms;


    /// <summary>
	/// Summary description for PResourceInstance.
	/// </summary>
	public partial class PResourceInstance : ProfilerControl
	{
		private GaltaVan.Profiler.Controls.InstanceCallStack callStack;
		private System.Windows.Forms.TextBox tbArgInfo;
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Root paths fetched for the active instance; set in UpdateRootPaths, set to null when no
        /// instance is active, and passed to rootPathController in both cases.
        /// </summary>
        private GaltaVan.Profiler.Memory.InstanceRootPath[] pathCache;
        /// <summary>
        /// Hidden grid column bound to IsAssociatedMemory; a format condition in
        /// InitializeComponent greys any row where it is true.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn isAssociatedMemoryColumn;
        /// <summary>
        /// Bound to InstanceType; the related-instance view groups by it (GroupCount 1) and sorts
        /// it ascending, so rows split into nested and outer groups.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn col1RelatedInstanceType;
        private DevExpress.XtraGrid.Columns.GridColumn col1System;
        private DevExpress.XtraGrid.Columns.GridColumn col1Resource;
        private DevExpress.XtraGrid.Columns.GridColumn col1Instance;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl2;
        /// <summary>
        /// Grid whose data source is replaced with a RelatedInstanceEntry array on every call to
        /// UpdateRelatedInstances.
        /// </summary>
        private ProfilerDevExpressGridControl relatedInstancesControl;
        private DevExpress.XtraGrid.Views.Grid.GridView relatedInstanceGridView;
        private System.Windows.Forms.TabControl myTabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabControl myTabControl1;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        /// <summary>
        /// Header strip showing the instance identifier and size; UpdateUI fills it with HTML text
        /// plus a plain accessible version.
        /// </summary>
        private PresenterText instancePresenter;
        private WrapperControl wrapperControl;
        private ProfilerDevExpressGridControl wrapperGrid;
        /// <summary>
        /// When checked, root paths are limited to identified roots; it is forced off and disabled
        /// when the profiler reports no identified roots.
        /// </summary>
        private System.Windows.Forms.CheckBox cbOnlyInIdentifiedRoots;
        private GaltaVan.Profiler.Controls.ProfilerNavigator rootPathNavigator;
        private System.Windows.Forms.GroupBox gbRootPath;
        private System.Windows.Forms.Panel panelRootPathCtrl;
        private ProfilerDevExpressGridControl instanceRootPaths;
        private DevExpress.XtraGrid.Views.Grid.GridView rootPathGridView;
        private DevExpress.XtraGrid.Views.Grid.GridView wrapperGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
        /// <summary>
        /// Receives the active instance's call stack; it may be null, so each use checks it first,
        /// and Dispose disposes it.
        /// </summary>
        private CallStackController callStackController;
        /// <summary>
        /// True while code sets the identified-roots checkbox, so
        /// cbOnlyInIdentifiedRoots_CheckedChanged returns early instead of reloading root paths.
        /// </summary>
        private bool initializingUI;

		public PResourceInstance()
		{       
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


        /// <summary>
        /// Passes the snapshot to the base control first, then to the wrapper control shown on the
        /// "Wrapped by" tab.
        /// </summary>
        public override void RefreshData( Snapshot sn )
        {
            base.RefreshData(sn);
            wrapperControl.RefreshData(sn);
        }

        protected override void HandleSnapshotAvailable(EventArgs e)
        {
            base.HandleSnapshotAvailable(e);
        }


        /// <summary>
        /// After the base class updates SnapshotHeader, matches the identified-roots checkbox to
        /// whether the profiler has identified roots; an empty header leaves the checkbox
        /// unchanged.
        /// </summary>
        protected override void HandleSnapshotHeaderChanged(EventArgs e)
        {
            base.HandleSnapshotHeaderChanged(e);
            if (SnapshotHeader != SnapshotHeader.Empty)
            {
                if (!Profiler.HasIdentifiedRoots)
                {
                    // The guard keeps the Checked change below from reaching the CheckedChanged
                    // handler's root path reload.
                    initializingUI = true;
                    cbOnlyInIdentifiedRoots.Enabled = false;
                    cbOnlyInIdentifiedRoots.Checked = false;
                    initializingUI = false;
                }
                else
                {
                    // Only re-enabled here; Checked keeps its previous value, so a box cleared for
                    // an earlier snapshot stays cleared.
                    cbOnlyInIdentifiedRoots.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Reads one value of the given native type from the reader's current position and formats
        /// it for display, advancing the reader by that value's size, so calls must follow the
        /// order in which values were stored. For example I4 reads four bytes and returns a decimal
        /// string, while UINT reads four bytes and returns "0x" plus lowercase hex, so 255 becomes
        /// "0xff". Types not listed return "Unknown" and read no bytes.
        /// </summary>
        static private string DecodePrimitiveParameterValue(GaltaVan.Metadata.Native.NativeBaseType paramTypeVal, BinaryReader reader)
        {
            switch (paramTypeVal )
            {
                case NativeBaseType.Boolean:
                    bool boolVal = reader.ReadBoolean();
                    return boolVal.ToString(SR.CurrentCulture);
                case NativeBaseType.VARIANT_BOOL:
                    // VARIANT_BOOL is stored as a 16-bit value; any non-zero value is shown as
                    // True.
                    return (reader.ReadInt16() != 0).ToString(SR.CurrentCulture);
                case NativeBaseType.UI1:
                    return (reader.ReadByte()).ToString(SR.CurrentCulture);
                case NativeBaseType.I1:
                    return (reader.ReadSByte()).ToString(SR.CurrentCulture);
                case NativeBaseType.I2:
                    return (reader.ReadInt16()).ToString(SR.CurrentCulture);
                case NativeBaseType.UI2:
                    return (reader.ReadUInt16()).ToString(SR.CurrentCulture);
                case NativeBaseType.I4:
                    int intVal = reader.ReadInt32();
                    return intVal.ToString(SR.CurrentCulture);
                case NativeBaseType.UI4:
                    return reader.ReadUInt32().ToString(SR.CurrentCulture);
                case NativeBaseType.I8:
                    return (reader.ReadInt64()).ToString(SR.CurrentCulture);
                case NativeBaseType.UI8:
                    return (reader.ReadUInt64()).ToString(SR.CurrentCulture);
                case NativeBaseType.R4:
                    return (reader.ReadSingle()).ToString(SR.CurrentCulture);
                case NativeBaseType.R8:
                    return (reader.ReadDouble()).ToString(SR.CurrentCulture);
                case NativeBaseType.INT:
                    int int2Val = reader.ReadInt32();
                    return int2Val.ToString(SR.CurrentCulture);
                case NativeBaseType.UINT:
                    return "0x" + (reader.ReadInt32()).ToString("x", SR.CurrentCulture);
                case NativeBaseType.CHAR8:
                case NativeBaseType.CHAR16:
                    // Both character types go through ReadChar, so how many bytes are consumed
                    // depends on the reader's encoding, which UpdateArgumentInformation sets to
                    // Unicode.
                    return "'" + reader.ReadChar() + "'";
                case NativeBaseType.LPSTR:
                case NativeBaseType.LPWSTR:
                    // Strings are stored as a 16-bit character count followed by the characters; a
                    // negative count marks a null pointer and nothing more is read. For example a
                    // count of 4 followed by abcd yields "abcd" with the quotes included.
                    int length = reader.ReadInt16();
                    if (length < 0)
                    {
                        return "NULL";
                    }
                    char[] chars = reader.ReadChars((int)length);
                    return "\"" + new String(chars) + "\"";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Builds the text for the Function tab: the creating function's name, then one
        /// tab-indented "name: value" line per parameter stored with the resource, decoded in order
        /// from the instance's argument bytes. A null function gives a fixed message without
        /// touching ri, which is why CurrentInstanceChanged can pass null for both. If the function
        /// has no parameters or the instance has no argument bytes, a no-information line follows
        /// the name instead.
        /// </summary>
        private void UpdateArgumentInformation(NativeFunction nf, ResourceInstanceBase ri)
        {
            StringBuilder text = new StringBuilder();
            if (nf != null)
            {
                text.Append(nf.Name);
                text.Append(":");
                NativeParameterInfo[] parameters = nf.GetParameters();
                byte[] argData = ri.GetArgumentData();
                if (parameters.Length > 0 && argData.Length > 0)
                {
                    // Parameters not stored with the resource are skipped without reading, so
                    // argData is read as the stored parameters back to back; the Unicode encoding
                    // governs how character and string values are read.
                    BinaryReader reader = new BinaryReader(new MemoryStream(argData), System.Text.Encoding.Unicode);
                    foreach( NativeParameterInfo par in parameters)
                    {
                        if (par.StoreWithResource)
                        {
                            text.Append(Environment.NewLine);
                            text.Append("\t");
                            text.Append(par.Name);
                            text.Append(": ");
                            text.Append(DecodePrimitiveParameterValue(par.ParameterType.BaseType, reader));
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
            tbArgInfo.Text = text.ToString();
        }

        /// <summary>
        /// Handler that rebuilds the whole detail view whenever the resource selection changes.
        /// </summary>
        private void ResourceController_ResourceSelectionChanged(object sender, System.EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Refreshes every detail pane from resourceController's active instance, or clears them
        /// through CurrentInstanceChanged when there is none. Root paths are loaded before the
        /// display mode is applied. The creating function is the first frame returned by
        /// GetCallStackFunctions when that frame's function is a NativeFunction; with no call
        /// stack, no frames or another function type, the Function tab shows the no-function
        /// message.
        /// </summary>
        private void UpdateUI()
        {
            UnmanagedResource res = resourceController.ActiveResource;
            ResourceInstanceBase resInstance = resourceController.ActiveInstance;
            if (resInstance != null)
            {
                CallStack cs = resInstance.CallStack;
                UpdateRootPaths();
                NativeFunction createFunc = null;
                if (callStackController != null)
                    callStackController.CallStack = cs;
                if (cs != null)
                {
                    CallStackFrame[] stackFuncs = profiler.GetCallStackFunctions(cs);
                    if (stackFuncs.Length > 0)
                        createFunc = stackFuncs[0].Function as NativeFunction;
                }
                UpdateArgumentInformation(createFunc, resInstance);
                CallStack instanceCallStack = resInstance.CallStack;

                UpdateRootPathDisplayMode(resInstance);
                UpdateRelatedInstances(resInstance);

                // The header is built as HTML, optional icons first and then the identifier text,
                // and converted with FormattedText.FromHtml; a plain-text version goes to
                // PresenterAccessibleText.
                PresenterListBuilder builder = new PresenterListBuilder();

                if (resInstance.IsNew)
                    builder.AppendPresenterIcon("NewInstance.png", "New instance");

                // Only these three call contexts add a creation-context icon; any other value adds
                // none.
                if (instanceCallStack != null)
                {
                    switch( instanceCallStack.CallContext )
                    {
                        case CallContext.UnmanagedInterop:
                            builder.AppendPresenterIcon("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                            break;
                        case CallContext.InternalCall:
                            builder.AppendPresenterIcon("ManagedClass.png", "Creation context: Managed runtime");
                            break;
                        case CallContext.OtherUnmanaged:
                            builder.AppendPresenterIcon("OtherUnmanaged.png", "Creation context: Other unmanaged");
                            break;
                    }
                }

                // Non-memory resources show a size only when it is positive and the snapshot
                // records associated memory, labelled as associated; memory resources always show
                // their size. For example identifier 4096 with size 1500 and associated memory
                // gives "Identifier: 0x1000; Size (associated): 1,500" in a culture using comma
                // separators, while the accessible text shows the size unformatted as 1500.
                if (!res.IsMemoryResource)
                {
                    if( resInstance.Size > 0 && Profiler.SnapshotHeader.HasAssociatedMemory)
                    {
                        builder.AppendText( String.Format(SR.CurrentCulture,"Identifier: 0x{0:x}; Size (associated): {1:N0}", resInstance.UnmanagedInstanceId, resInstance.Size) );
                        instancePresenter.PresenterText = FormattedText.FromHtml(builder.ToString());
                        instancePresenter.PresenterAccessibleText = String.Format(SR.AccessibilityCulture,"Identifier: 0x{0:x}; Size (associated): {1}", resInstance.UnmanagedInstanceId, resInstance.Size);
                    }
                    else
                    {
                        builder.AppendText( String.Format(SR.CurrentCulture,"Identifier: 0x{0:x}", resInstance.UnmanagedInstanceId) );
                        instancePresenter.PresenterText = FormattedText.FromHtml(builder.ToString());
                        instancePresenter.PresenterAccessibleText = String.Format(SR.AccessibilityCulture,"Identifier: 0x{0:x}", resInstance.UnmanagedInstanceId);
                    }
                }
                else
                {
                    builder.AppendText( String.Format(SR.CurrentCulture,"Identifier: 0x{0:x}; Size: {1}", resInstance.UnmanagedInstanceId, resInstance.Size) );
                    instancePresenter.PresenterText = FormattedText.FromHtml(builder.ToString());
                    instancePresenter.PresenterAccessibleText = String.Format(SR.AccessibilityCulture,"Identifier: 0x{0:x}; Size: {1}", resInstance.UnmanagedInstanceId, resInstance.Size);
                }
            }
            else
            {
                CurrentInstanceChanged();
            }
        }

        /// <summary>
        /// Fetches root paths for the active instance from the profiler into pathCache, or clears
        /// it, and hands the result to rootPathController with an empty type instance id. It runs
        /// on each selection change and each checkbox change, so the cache follows the current
        /// instance.
        /// </summary>
        private void UpdateRootPaths()
        {
            ResourceInstanceBase resInstance = resourceController.ActiveInstance;
            if( resInstance !=null )
            {
                pathCache = this.Profiler.GetRootPaths(resInstance.InstanceId, false, true);
            }
            else
            {
                pathCache = null;
            }
            rootPathController.UpdateRootPaths(pathCache, null, TypeInstanceId.Empty);
        }

        /// <summary>
        /// Resets the panes to their empty state: call stack cleared, header set to question marks,
        /// root paths emptied, and the Function tab showing the no-creation-function message.
        /// </summary>
        private void CurrentInstanceChanged() 
        {
            if (callStackController != null)
                callStackController.CallStack = null;
            instancePresenter.Text = "Identifier: ?; Size: ?";
            pathCache = null;
            rootPathController.UpdateRootPaths(pathCache, null, TypeInstanceId.Empty);
            UpdateArgumentInformation(null, null);
        }


        /// <summary>
        /// Passes the checkbox state so the root path control can restrict its display to
        /// identified roots for this instance.
        /// </summary>
        private void UpdateRootPathDisplayMode( ResourceInstanceBase ri )
        {
            instanceRootPathsControl.UpdateIdentifiedRoots( ri, cbOnlyInIdentifiedRoots.Checked );
        }

        /// <summary>
        /// Rebuilds the related-instances grid from ri: one nested entry per nested id that
        /// resolves to an instance, then the outer instance if ri has one that resolves. Ids the
        /// profiler cannot resolve are skipped. A null ri, or one with no relations, yields an
        /// empty array, which still replaces the previous rows.
        /// </summary>
        private void UpdateRelatedInstances( ResourceInstanceBase ri )
        {
            ArrayList entries = new ArrayList();
            if (ri != null)
            {
                ResourceInstanceId[] nestedIds = ri.GetNestedInstances();
                if (nestedIds != null)
                {
                    for (int i = 0; i < nestedIds.Length; i++)
                    {
                        ResourceInstanceBase nested = Profiler.GetResourceInstance(nestedIds[i]);
                        if (nested != null)
                        {
                            UnmanagedResource nestedRes = nested.Resource;
                            // A nested instance is flagged as associated memory only if the
                            // snapshot has associated memory and the instance is a
                            // MemoryResourceInstance; the grid greys such rows. The outer entry is
                            // always passed false.
                            bool isAssociatedMemory = Profiler.SnapshotHeader.HasAssociatedMemory && nested is MemoryResourceInstance;
                            entries.Add(new RelatedInstanceEntry(true, nestedRes.SystemName, nestedRes.ResourceName, nested.InstanceId, isAssociatedMemory));
                        }
                    }
                }
                if (ri.OuterInstanceId != ResourceInstanceId.Empty)
                {
                    ResourceInstanceBase outer = Profiler.GetResourceInstance(ri.OuterInstanceId);
                    if (outer != null)
                    {
                        UnmanagedResource outerRes = outer.Resource;
                        entries.Add(new RelatedInstanceEntry(false, outerRes.SystemName, outerRes.ResourceName, outer.InstanceId, false));
                    }
                }
            }
            relatedInstancesControl.DataSource = entries.ToArray(typeof(RelatedInstanceEntry));
            // Grouping by InstanceType is set in the designer; expanding keeps the groups open
            // after each rebind.
            relatedInstanceGridView.ExpandAllGroups();
        }

        /// <summary>
        /// Disposes the designer components and the call stack controller only on explicit
        /// disposal, then lets the base control dispose itself.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (callStackController != null)
				{
					callStackController.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.isAssociatedMemoryColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.relatedInstancesControl = new GaltaVan.Profiler.Controls.ProfilerDevExpressGridControl();
            this.relatedInstanceGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.col1RelatedInstanceType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.col1System = new DevExpress.XtraGrid.Columns.GridColumn();
            this.col1Resource = new DevExpress.XtraGrid.Columns.GridColumn();
            this.col1Instance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tbArgInfo = new System.Windows.Forms.TextBox();
            this.callStack = new GaltaVan.Profiler.Controls.InstanceCallStack();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.myTabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.wrapperControl = new GaltaVan.Profiler.Controls.WrapperControl();
            this.wrapperGrid = new GaltaVan.Profiler.Controls.ProfilerDevExpressGridControl();
            this.wrapperGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.splitContainerControl2 = new DevExpress.XtraEditors.SplitContainerControl();
            this.cbOnlyInIdentifiedRoots = new System.Windows.Forms.CheckBox();
            this.rootPathNavigator = new GaltaVan.Profiler.Controls.ProfilerNavigator();
            this.gbRootPath = new System.Windows.Forms.GroupBox();
            this.panelRootPathCtrl = new System.Windows.Forms.Panel();
            this.instanceRootPaths = new GaltaVan.Profiler.Controls.ProfilerDevExpressGridControl();
            this.rootPathGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.myTabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.instancePresenter = new GaltaVan.Profiler.Controls.PresenterText();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstanceGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            this.myTabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl2)).BeginInit();
            this.splitContainerControl2.SuspendLayout();
            this.gbRootPath.SuspendLayout();
            this.panelRootPathCtrl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.instanceRootPaths)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathGridView)).BeginInit();
            this.myTabControl1.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.SuspendLayout();
            // 
            // isAssociatedMemoryColumn
            // 
            this.isAssociatedMemoryColumn.Caption = "IsAssociatedMemory";
            this.isAssociatedMemoryColumn.FieldName = "IsAssociatedMemory";
            this.isAssociatedMemoryColumn.Name = "gcIsAssociatedMemory";
            // 
            // relatedInstancesControl
            // 
            this.relatedInstancesControl.ShowFocusRect = false;
            this.relatedInstancesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.relatedInstancesControl.Location = new System.Drawing.Point(8, 8);
            this.relatedInstancesControl.MainView = this.relatedInstanceGridView;
            this.relatedInstancesControl.Name = "relatedInstancesControl";
            this.relatedInstancesControl.Size = new System.Drawing.Size(356, 372);
            this.relatedInstancesControl.TabIndex = 2;
            this.relatedInstancesControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.relatedInstanceGridView});
            this.relatedInstancesControl.WorkspaceManager = null;
            // 
            // relatedInstanceGridView
            // 
            this.relatedInstanceGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.col1RelatedInstanceType,
            this.col1System,
            this.col1Resource,
            this.col1Instance,
            this.isAssociatedMemoryColumn});
            this.relatedInstanceGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            styleFormatCondition1.Appearance.ForeColor = SystemColors.GrayText;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.isAssociatedMemoryColumn;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.relatedInstanceGridView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.relatedInstanceGridView.GridControl = this.relatedInstancesControl;
            this.relatedInstanceGridView.GroupCount = 1;
            this.relatedInstanceGridView.GroupFormat = "{1}";
            this.relatedInstanceGridView.Name = "relatedInstancesView";
            this.relatedInstanceGridView.OptionsBehavior.Editable = false;
            this.relatedInstanceGridView.OptionsCustomization.AllowColumnMoving = false;
            this.relatedInstanceGridView.OptionsCustomization.AllowFilter = false;
            this.relatedInstanceGridView.OptionsCustomization.AllowGroup = false;
            this.relatedInstanceGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.relatedInstanceGridView.OptionsView.ShowDetailButtons = false;
            this.relatedInstanceGridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.relatedInstanceGridView.OptionsView.ShowGroupPanel = false;
            this.relatedInstanceGridView.OptionsView.ShowIndicator = false;
            this.relatedInstanceGridView.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.col1RelatedInstanceType, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // col1RelatedInstanceType
            // 
            this.col1RelatedInstanceType.Caption = "InstanceType";
            this.col1RelatedInstanceType.FieldName = "InstanceType";
            this.col1RelatedInstanceType.Name = "gridColumn1";
            // 
            // col1System
            // 
            this.col1System.Caption = "System";
            this.col1System.FieldName = "System";
            this.col1System.Name = "gridColumn2";
            this.col1System.Visible = true;
            this.col1System.VisibleIndex = 0;
            this.col1System.Width = 112;
            // 
            // col1Resource
            // 
            this.col1Resource.Caption = "Resource";
            this.col1Resource.FieldName = "Resource";
            this.col1Resource.Name = "gridColumn3";
            this.col1Resource.Visible = true;
            this.col1Resource.VisibleIndex = 1;
            this.col1Resource.Width = 138;
            // 
            // col1Instance
            // 
            this.col1Instance.Caption = "Instance";
            this.col1Instance.FieldName = "InstanceNo";
            this.col1Instance.Name = "gridColumn4";
            this.col1Instance.Visible = true;
            this.col1Instance.VisibleIndex = 2;
            this.col1Instance.Width = 88;
            // 
            // tbArgInfo
            // 
            this.tbArgInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbArgInfo.Location = new System.Drawing.Point(6, 6);
            this.tbArgInfo.Multiline = true;
            this.tbArgInfo.Name = "tbArgInfo";
            this.tbArgInfo.ReadOnly = true;
            this.tbArgInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbArgInfo.Size = new System.Drawing.Size(428, 185);
            this.tbArgInfo.TabIndex = 4;
            this.tbArgInfo.Text = "CreateWindowExW:\r\n\tlpClassName: \"EDIT\"\r\n\tlpWindowName: \"Test\"\r\n\tx: 10\r\n\ty: 20\r\n\tnWi" +
                "dth: 30\r\n\tnHeight: 40\r\n\t";
            this.tbArgInfo.WordWrap = false;
            // 
            // callStack
            // 
            this.callStack.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.callStack.ShowModuleNames = false;
            this.callStack.HorizontalScrollbar = true;
            this.callStack.Location = new System.Drawing.Point(6, 8);
            this.callStack.Name = "callStack";
            this.callStack.ProcessRef = null;
            this.callStack.Size = new System.Drawing.Size(428, 183);
            this.callStack.TabIndex = 0;
            // 
            // splitContainerControl3
            // 
            this.splitContainerControl3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl3.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl3.Location = new System.Drawing.Point(0, 26);
            this.splitContainerControl3.Name = "splitContainerControl3";
            this.splitContainerControl3.Panel1.Controls.Add(this.myTabControl);
            this.splitContainerControl3.Panel1.Text = "splitContainerControl3_Panel1";
            this.splitContainerControl3.Panel2.Controls.Add(this.splitContainerControl2);
            this.splitContainerControl3.Panel2.Text = "splitContainerControl3_Panel2";
            this.splitContainerControl3.Size = new System.Drawing.Size(832, 414);
            this.splitContainerControl3.SplitterPosition = 380;
            this.splitContainerControl3.TabIndex = 14;
            this.splitContainerControl3.Text = "splitContainerControl3";
            // 
            // myTabControl
            // 
            this.myTabControl.Controls.Add(this.tabPage1);
            this.myTabControl.Controls.Add(this.tabPage3);
            this.myTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myTabControl.Location = new System.Drawing.Point(0, 0);
            this.myTabControl.Name = "myTabControl";
            this.myTabControl.SelectedIndex = 0;
            this.myTabControl.Size = new System.Drawing.Size(380, 414);
            this.myTabControl.TabIndex = 10;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.wrapperControl);
            this.tabPage1.Controls.Add(this.wrapperGrid);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(8);
            this.tabPage1.Size = new System.Drawing.Size(372, 388);
            this.tabPage1.TabIndex = 1;
            this.tabPage1.Text = "Wrapped by";
            // 
            // wrapperControl
            // 
            this.wrapperControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wrapperControl.Location = new System.Drawing.Point(8, 8);
            this.wrapperControl.Name = "wrapperControl";
            this.wrapperControl.Size = new System.Drawing.Size(356, 372);
            this.wrapperControl.TabIndex = 4;
            // 
            // wrapperGrid
            // 
            this.wrapperGrid.ShowFocusRect = false;
            this.wrapperGrid.Location = new System.Drawing.Point(8, 169);
            this.wrapperGrid.MainView = this.wrapperGridView;
            this.wrapperGrid.Name = "wrapperGrid";
            this.wrapperGrid.Size = new System.Drawing.Size(356, 211);
            this.wrapperGrid.TabIndex = 3;
            this.wrapperGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.wrapperGridView});
            this.wrapperGrid.WorkspaceManager = null;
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
            // splitContainerControl2
            // 
            this.splitContainerControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl2.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl2.Horizontal = false;
            this.splitContainerControl2.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl2.Name = "splitContainerControl2";
            this.splitContainerControl2.Panel1.Controls.Add(this.cbOnlyInIdentifiedRoots);
            this.splitContainerControl2.Panel1.Controls.Add(this.rootPathNavigator);
            this.splitContainerControl2.Panel1.Controls.Add(this.gbRootPath);
            this.splitContainerControl2.Panel1.Text = "splitContainerControl4_Panel1";
            this.splitContainerControl2.Panel2.Controls.Add(this.myTabControl1);
            this.splitContainerControl2.Panel2.ShowCaption = true;
            this.splitContainerControl2.Panel2.Text = "Instance creation";
            this.splitContainerControl2.Size = new System.Drawing.Size(448, 414);
            this.splitContainerControl2.SplitterPosition = 187;
            this.splitContainerControl2.TabIndex = 0;
            this.splitContainerControl2.Text = "splitContainerControl4";
            // 
            // cbOnlyInIdentifiedRoots
            // 
            this.cbOnlyInIdentifiedRoots.Checked = true;
            this.cbOnlyInIdentifiedRoots.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbOnlyInIdentifiedRoots.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbOnlyInIdentifiedRoots.Location = new System.Drawing.Point(283, 7);
            this.cbOnlyInIdentifiedRoots.Name = "cbOnlyInIdentifiedRoots";
            this.cbOnlyInIdentifiedRoots.Size = new System.Drawing.Size(156, 16);
            this.cbOnlyInIdentifiedRoots.TabIndex = 6;
            this.cbOnlyInIdentifiedRoots.Text = "Only include identified roots";
            this.cbOnlyInIdentifiedRoots.CheckedChanged += new System.EventHandler(this.cbOnlyInIdentifiedRoots_CheckedChanged);
            // 
            // rootPathNavigator
            // 
            this.rootPathNavigator.Buttons.Append.Visible = false;
            this.rootPathNavigator.Buttons.CancelEdit.Visible = false;
            this.rootPathNavigator.Buttons.Edit.Visible = false;
            this.rootPathNavigator.Buttons.EndEdit.Visible = false;
            this.rootPathNavigator.Buttons.NextPage.Visible = false;
            this.rootPathNavigator.Buttons.PrevPage.Visible = false;
            this.rootPathNavigator.Buttons.Remove.Visible = false;
            this.rootPathNavigator.Location = new System.Drawing.Point(72, 4);
            this.rootPathNavigator.Name = "rootPathNavigator";
            this.rootPathNavigator.Size = new System.Drawing.Size(204, 20);
            this.rootPathNavigator.TabIndex = 8;
            this.rootPathNavigator.TabStop = true;
            this.rootPathNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.Center;
            this.rootPathNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // gbRootPath
            // 
            this.gbRootPath.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbRootPath.Controls.Add(this.panelRootPathCtrl);
            this.gbRootPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbRootPath.Location = new System.Drawing.Point(5, 7);
            this.gbRootPath.Name = "gbRootPath";
            this.gbRootPath.Size = new System.Drawing.Size(437, 177);
            this.gbRootPath.TabIndex = 7;
            this.gbRootPath.TabStop = false;
            this.gbRootPath.Text = "Root path:";
            // 
            // panelRootPathCtrl
            // 
            this.panelRootPathCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRootPathCtrl.Controls.Add(this.instanceRootPaths);
            this.panelRootPathCtrl.Location = new System.Drawing.Point(4, 20);
            this.panelRootPathCtrl.Name = "panelRootPathCtrl";
            this.panelRootPathCtrl.Size = new System.Drawing.Size(427, 151);
            this.panelRootPathCtrl.TabIndex = 10;
            // 
            // instanceRootPaths
            // 
            this.instanceRootPaths.ShowFocusRect = false;
            this.instanceRootPaths.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceRootPaths.Location = new System.Drawing.Point(0, 0);
            this.instanceRootPaths.MainView = this.rootPathGridView;
            this.instanceRootPaths.Name = "instanceRootPaths";
            this.instanceRootPaths.Size = new System.Drawing.Size(427, 151);
            this.instanceRootPaths.TabIndex = 0;
            this.instanceRootPaths.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathGridView});
            this.instanceRootPaths.WorkspaceManager = null;
            // 
            // rootPathGridView
            // 
            this.rootPathGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn2,
            this.gridColumn3,
            this.gridColumn4});
            this.rootPathGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.rootPathGridView.GridControl = this.instanceRootPaths;
            this.rootPathGridView.Name = "rootPathsGridView";
            this.rootPathGridView.OptionsBehavior.AutoPopulateColumns = false;
            this.rootPathGridView.OptionsBehavior.Editable = false;
            this.rootPathGridView.OptionsCustomization.AllowColumnMoving = false;
            this.rootPathGridView.OptionsCustomization.AllowFilter = false;
            this.rootPathGridView.OptionsCustomization.AllowGroup = false;
            this.rootPathGridView.OptionsCustomization.AllowSort = false;
            this.rootPathGridView.OptionsMenu.EnableColumnMenu = false;
            this.rootPathGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.rootPathGridView.OptionsView.ShowGroupPanel = false;
            this.rootPathGridView.OptionsView.ShowHorzLines = false;
            this.rootPathGridView.OptionsView.ShowIndicator = false;
            this.rootPathGridView.OptionsView.ShowVertLines = false;
            // 
            // gridColumn2
            // 
            this.gridColumn2.Caption = "Namespace";
            this.gridColumn2.FieldName = "Namespace";
            this.gridColumn2.Name = "gcRootPathNamespace";
            this.gridColumn2.Visible = true;
            this.gridColumn2.VisibleIndex = 0;
            // 
            // gridColumn3
            // 
            this.gridColumn3.Caption = "Name";
            this.gridColumn3.FieldName = "Name";
            this.gridColumn3.Name = "gcRootPathTypeName";
            this.gridColumn3.Visible = true;
            this.gridColumn3.VisibleIndex = 1;
            // 
            // gridColumn4
            // 
            this.gridColumn4.Caption = "Field/Method";
            this.gridColumn4.FieldName = "Field";
            this.gridColumn4.Name = "gcRootPathFieldOrMethod";
            this.gridColumn4.Visible = true;
            this.gridColumn4.VisibleIndex = 2;
            // 
            // myTabControl1
            // 
            this.myTabControl1.Controls.Add(this.tabPage4);
            this.myTabControl1.Controls.Add(this.tabPage5);
            this.myTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myTabControl1.Location = new System.Drawing.Point(0, 0);
            this.myTabControl1.Name = "myTabControl1";
            this.myTabControl1.SelectedIndex = 0;
            this.myTabControl1.Size = new System.Drawing.Size(448, 223);
            this.myTabControl1.TabIndex = 1;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.callStack);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(440, 197);
            this.tabPage4.TabIndex = 0;
            this.tabPage4.Text = "Call stack";
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.tbArgInfo);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(440, 197);
            this.tabPage5.TabIndex = 1;
            this.tabPage5.Text = "Function";
            // 
            // instancePresenter
            // 
            this.instancePresenter.BackColor = System.Drawing.SystemColors.Info;
            this.instancePresenter.WorkstateName = "";
            this.instancePresenter.PresenterAccessibleText = "Total instances: 123 etc.";
            this.instancePresenter.Dock = System.Windows.Forms.DockStyle.Top;
            this.instancePresenter.MinimumPresenterHeight = 16;
            this.instancePresenter.ForeColor = System.Drawing.SystemColors.InfoText;
            this.instancePresenter.ShowFocusRect = false;
            this.instancePresenter.PresenterMargin = new System.Windows.Forms.Padding(1);
            this.instancePresenter.Location = new System.Drawing.Point(0, 0);
            this.instancePresenter.MaximumPresenterHeight = int.MaxValue;
            this.instancePresenter.Name = "instancePresenter";
            this.instancePresenter.Size = new System.Drawing.Size(832, 26);
            this.instancePresenter.TabIndex = 15;
            this.instancePresenter.Text = "Total instances: 123 etc.";
            this.instancePresenter.PresenterPadding = new System.Windows.Forms.Padding(4);
            // 
            // PResourceInstance
            // 
            this.Controls.Add(this.splitContainerControl3);
            this.Controls.Add(this.instancePresenter);
            this.Name = "PResourceInstance";
            this.Size = new System.Drawing.Size(832, 440);
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstanceGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            this.myTabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).EndInit();
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl2)).EndInit();
            this.splitContainerControl2.ResumeLayout(false);
            this.gbRootPath.ResumeLayout(false);
            this.panelRootPathCtrl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.instanceRootPaths)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathGridView)).EndInit();
            this.myTabControl1.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Commands

        /// <summary>
        /// Ignored while initializingUI is set; otherwise reloads root paths and reapplies the
        /// display mode for the active instance, and does nothing when no instance is selected.
        /// </summary>
        private void cbOnlyInIdentifiedRoots_CheckedChanged(object sender, System.EventArgs e)
        {
            if( initializingUI )
                return;
            if (resourceController.ActiveInstance != null)
            {
                UpdateRootPaths();
                UpdateRootPathDisplayMode(resourceController.ActiveInstance);
            }
        }

        private void resourceController_DetailsClick(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// On ViewDetails, marks the command handled even when no row is focused, then asks the
        /// main form to select the focused related resource instance.
        /// </summary>
        private void ControllerCommandPerformed(object sender, ProcessUICommandEventArgs e)
        {
            if( e.Command == ProfilerRoutedUICommands.ViewDetails )
            {
                e.Handled = true;
                RelatedInstanceEntry riEntry = relatedInstancesControl.FocusedRow as RelatedInstanceEntry;
                if( MainForm != null && riEntry != null )
                    MainForm.SelectResourceInstance(riEntry.InstanceNo, true, true );
            }
        }

        /// <summary>
        /// Works like ControllerCommandPerformed but for the "Wrapped by" grid, asking the main
        /// form to select a type instance rather than a resource instance.
        /// </summary>
        private void PendingController_CommandPerformed(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerRoutedUICommands.ViewDetails)
            {
                e.Handled = true;
                WrapperInstanceEntry wrapperEntry = wrapperGrid.FocusedRow as WrapperInstanceEntry;
                if( MainForm != null && wrapperEntry != null )
                    MainForm.SelectTypeInstance(wrapperEntry.InstanceNo, true, true );
            }
        }
        /// <summary>
        /// Marks ViewDetails handled and delegates to ViewRootPathsDetails.
        /// </summary>
        private void InstanceControl_CommandPerformed(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerRoutedUICommands.ViewDetails)
            {
                e.Handled = true;
                ViewRootPathsDetails();
            }
        }

        #endregion

        /// <summary>
        /// Row object for the related-instances grid; its property names match the columns'
        /// FieldName values, so renaming a property breaks that column's binding.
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
            /// Grouping key, whose text becomes the group heading because GroupFormat shows only
            /// the value; the ascending sort puts "Nested instances" before "Outer instance".
            /// </summary>
            public string InstanceType
            {
                get
                {
                    if( isNested )
                        return "Nested instances";
                    else
                        return "Outer instance";
                }
            }
            public string System
            {
                get 
                {
                    return system;
                }
            }
            public string Resource
            {
                get 
                {
                    return resource;
                }
            }

            public ResourceInstanceId InstanceNo
            {
                get
                {
                    return instanceNo;
                }
            }

            public bool IsAssociatedMemory
            {
                get
                {
                    return isAssociatedMemory;
                }
            }
        }

        /// <summary>
        /// Row object for the "Wrapped by" grid, bound through Namespace, Name and InstanceNo;
        /// InstanceNo is the type instance id that PendingController_CommandPerformed selects.
        /// </summary>
        private sealed class WrapperInstanceEntry
        {
            private string namespaceName;
            private string name;
            private GaltaVan.Profiler.Memory.TypeInstanceId instanceNo;

            internal WrapperInstanceEntry(string namespaceName, string name, GaltaVan.Profiler.Memory.TypeInstanceId instanceNo)
            {
                this.namespaceName = namespaceName;
                this.name = name;
                this.instanceNo = instanceNo;
            }
            public string Namespace
            {
                get 
                {
                    return namespaceName;
                }
            }
            public string Name
            {
                get 
                {
                    return name;
                }
            }

            public GaltaVan.Profiler.Memory.TypeInstanceId InstanceNo 
            {
                get
                {
                    return instanceNo;
                }
            }
        }

        /// <summary>
        /// Holds what this view shows so it can be restored later; it keeps the instance object
        /// itself, and only its id is used on restore.
        /// </summary>
        private sealed class XPathViewState : ControlViewState
        {
            internal ResourceInstanceBase currentInstance;
            internal ResourceInstanceContext instanceContext;
            internal int selectedRootPath;
            internal bool onlyIdentifiedRootPaths;

            public XPathViewState()
            {
            }
        }

        #region ViewState
        /// <summary>
        /// Captures the active instance, its context, the selected root path index and the
        /// identified-roots checkbox state.
        /// </summary>
        internal ControlViewState CreateControlViewState()
        {
            XPathViewState viewState = new XPathViewState();
            viewState.currentInstance = resourceController.ActiveInstance;
            viewState.instanceContext = resourceController.ActiveInstanceContext;
            viewState.selectedRootPath = rootPathController.SelectedIndex;
            viewState.onlyIdentifiedRootPaths = cbOnlyInIdentifiedRoots.Checked;
            return viewState;
        }


        /// <summary>
        /// Restores a state made by CreateControlViewState; any other ControlViewState type throws
        /// InvalidOperationException. The instance is looked up again by id in the current profiler
        /// data, and if it cannot be found the selection is cleared. The checkbox is set after the
        /// instance, so any reload its change triggers uses the restored instance, and the root
        /// path index is applied last, after that reload.
        /// </summary>
        internal void RestoreControlViewState(ControlViewState viewState)
        {
            XPathViewState xPathState = viewState as XPathViewState;
            if (xPathState == null)
                throw new InvalidOperationException("Invalid viewstate");

            // An empty id is passed when the saved instance was null.
            ResourceInstanceBase resInstance = Profiler.GetResourceInstance(
                xPathState.currentInstance != null ? xPathState.currentInstance.InstanceId : ResourceInstanceId.Empty);
            if (resInstance != null)
                resourceController.SetActiveInstance(resInstance, xPathState.instanceContext);
            else
                resourceController.SetActiveInstance(null, null);

            cbOnlyInIdentifiedRoots.Checked = xPathState.onlyIdentifiedRootPaths;
            rootPathController.SelectedIndex = xPathState.selectedRootPath;
        }
        #endregion // View

    }
}

/*
 * Displays the details of one selected resource instance from a snapshot: a header with its
 * identifier and size, root paths computed in the background, the creation call stack, decoded
 * creation-function arguments, referers, and nested or outer related instances. AttachViewer wires
 * the grids and presenters and subscribes to the selection's InstanceChanged event. Each change
 * runs UpdateInstanceInfo, which fans out to the per-panel update methods, or to ClearInstanceInfo
 * when nothing is selected. Root paths arrive from an asynchronous operation whose result is
 * applied only while it is still the current one. The identified-roots check box and
 * GetViewState/SetViewState act on the same selection object and re-run these updates.
 */
namespace ProfilerUi
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	using DevExpress.XtraEditors;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraGrid.Views.Grid;

	using GaltaVan;
	using GaltaVan.Drawing;
	using GaltaVan.Metadata.Native;
	using GaltaVan.NetMemProfiler;
	using GaltaVan.NetMemProfiler.Presenters;
	using GaltaVan.Presenters;
	using GaltaVan.Profiler;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Profiler.Memory.ResourceTracker;
	using GaltaVan.Threading;
	using GaltaVan.UI;

	public partial class InstanceDetailsView : DetailsViewBase
	{
		private CallStackListBox lstCallStack;
		private System.Windows.Forms.TextBox txtFunctionArguments;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Root paths last received for the selected instance. It is null while a calculation is
		/// pending and when nothing is selected.
		/// </summary>
		private GaltaVan.Profiler.Memory.InstanceRootPath[] rootPaths;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl4;
		private ClassGridControlBase LstRelatedInstances;
		private InstanceGridView relatedInstancesView;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabWrappedBy;
		private System.Windows.Forms.TabPage tabRelatedInstances;
		private System.Windows.Forms.TabControl tabControl2;
		private System.Windows.Forms.TabPage tabCallStack;
		private System.Windows.Forms.TabPage tabFunction;
		private DevExpress.XtraGrid.Columns.GridColumn gcIsAssociatedMemory;
		private InfoControl infoControl;
		private ClassGridControlBase LstWrapper;
		private InstanceGridView wrapperGridView;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
		private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private System.Windows.Forms.CheckBox chkOnlyIdentifiedRoots;
        private InstanceNavigator rootPathNavigator;
        private System.Windows.Forms.GroupBox grpRootPath;
        private System.Windows.Forms.Panel pnlRootPath;
        private ClassGridControlBase gridRootPaths;
        private InstanceGridView rootPathsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathFieldOrMethod;
        private CallStackPresenter callStackPresenter;
        private WrapperPanel wrapperPanel;
        private DevExpress.XtraEditors.MarqueeProgressBarControl progressBar;
        private System.Windows.Forms.LinkLabel lnkCalculateNow;
        private DevExpress.XtraEditors.LabelControl lblCalculating;
        /// <summary>
        /// Set while OnRefreshEnabledState changes the check box in code, so that
        /// ShowRelatedMemoryIdentified_CheckedChanged ignores that change and does not start a
        /// reload.
        /// </summary>
        private bool updatingCheckState = false;
        private ProgressIndicator progressIndicator;
        private RootPathsLoader rootPathsLoader;
        /// <summary>
        /// The pending root-path calculation. UpdateRootPaths replaces it, and
        /// RootPathsOp_Completed compares the sender against it to drop results from operations
        /// that have been superseded.
        /// </summary>
        private AsyncOp<GaltaVan.Profiler.Memory.InstanceRootPath[]> rootPathsOp;

		public InstanceDetailsView()
		{
            this.InitializeComponent();
            // This runs after InitializeComponent because the indicator is built from the
            // designer-created progress bar, label and link, which are null before that call.
            this.progressIndicator = new ProgressIndicator(null, this.progressBar, this.lblCalculating, this.lnkCalculateNow);
            this.rootPathsLoader = new RootPathsLoader(this.progressIndicator, false);
		}

        /// <summary>
        /// The base services and the selection must be set before the grids are initialized,
        /// because InstanceDatabase, Database and Navigator come from them. The browser and
        /// presenters are created before the final UpdateInstanceInfo, which uses all of them.
        /// </summary>
        internal void AttachViewer(ResourceInstanceSelection selection)
		{
            base.Initialize(selection.Services);
            this.instanceSelection = selection;
			this.LstRelatedInstances.Initialize(
				this.relatedInstancesView,
				this.InstanceDatabase);
			this.LstRelatedInstances.ContextMenuCommand +=
				new ProcessUICommandEventHandler(this.LstRelatedInstances_ContextMenuCommand);

            // Each grid starts with an empty typed array rather than null, so it shows no rows
            // until data arrives.
            this.LstRelatedInstances.DataSource = new RelatedInstanceEntry[0];
			this.LstWrapper.Initialize(
				this.wrapperGridView, 
				this.InstanceDatabase);
			this.LstWrapper.ContextMenuCommand +=
				new ProcessUICommandEventHandler(this.LstWrapper_ContextMenuCommand);
            this.LstWrapper.DataSource = new WrapperInstanceEntry[0];
			
			selection.InstanceChanged +=
				new EventHandler(this.CurrentInstanceState_CurrentInstanceChanged);
			this.rootPathsBrowser = new InstanceRootPathsBrowser(this.Services, 
				new GridEntryList<GaltaVan.Profiler.Memory.TypeInstanceId>(this.gridRootPaths, this.rootPathNavigator));
			this.callStackPresenter = new CallStackPresenter(this.Database, this.Navigator, this.lstCallStack);
			this.referersPresenter = new ReferersPresenter(this.Services,
				this.wrapperPanel);

            // Fills every panel for whatever instance the selection already holds, since
            // InstanceChanged only reports later changes.
            this.UpdateInstanceInfo();
		}

        /// <summary>
        /// Forwards the new context to the wrapper panel after the base class has processed it.
        /// </summary>
        public override void OnContextChanged(j.ContextArgs context)
        {
            base.OnContextChanged(context);
            this.wrapperPanel.SetContext(context);
        }

        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        /// <summary>
        /// When a snapshot is loaded that has no identified roots, the filter check box is forced
        /// off and disabled; the guard flag keeps that programmatic change from reloading root
        /// paths and referers.
        /// </summary>
        protected override void OnRefreshEnabledState(EventArgs e)
        {
            base.OnRefreshEnabledState(e);
            if (DataSource != SnapshotHeader.Empty)
            {
                if (!this.Database.HasIdentifiedRoots)
                {
                    this.updatingCheckState = true;
                    chkOnlyIdentifiedRoots.Enabled = false;
                    chkOnlyIdentifiedRoots.Checked = false;
                    this.updatingCheckState = false;
                }
                else
                    this.chkOnlyIdentifiedRoots.Enabled = true;
            }
        }

		/// <summary>
		/// Reads one value of the given native type from the current reader position and formats it
		/// with the format culture. Each call advances the reader by the size of that type, so the
		/// order of calls must match the order of the stored values.
		/// </summary>
		private static string GetConstantText(NativeBaseType type, BinaryReader reader)
		{
			switch (type)
			{
				case NativeBaseType.Boolean:
					bool boolValue = reader.ReadBoolean();
					return boolValue.ToString(CultureHelper.FormatCulture);
				case NativeBaseType.VariantBool:
					// A variant boolean takes two bytes; any non-zero value is shown as true.
					return (reader.ReadInt16() != 0).ToString(CultureHelper.FormatCulture);
				case NativeBaseType.U1:
					return reader.ReadByte().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.S1:
					return reader.ReadSByte().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.S2:
					return reader.ReadInt16().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.U2:
					return reader.ReadUInt16().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.S4:
					int intValue = reader.ReadInt32();
					return intValue.ToString(CultureHelper.FormatCulture);
				case NativeBaseType.U4:
					return reader.ReadUInt32().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.S8:
					return reader.ReadInt64().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.U8:
					return reader.ReadUInt64().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.R4:
					return reader.ReadSingle().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.R8:
					return reader.ReadDouble().ToString(CultureHelper.FormatCulture);
				case NativeBaseType.Enum:
					int enumValue = reader.ReadInt32();
					return enumValue.ToString(CultureHelper.FormatCulture);
				case NativeBaseType.HRESULT:
					// Shown as lowercase hex with a 0x prefix: 255 becomes "0xff", and a negative
					// value such as -1 becomes "0xffffffff" because the hex format prints the
					// two's-complement bits.
					return "0x" + reader.ReadInt32().ToString("x", CultureHelper.FormatCulture);
				case NativeBaseType.WChar:
				case NativeBaseType.Char16:
					// With the Unicode encoding set by UpdateFunctionArguments, ReadChar consumes
					// one two-byte UTF-16 unit.
					return "'" + reader.ReadChar() + "'";
				case NativeBaseType.BSTR:
				case NativeBaseType.LSZ:
					// Strings are stored as a 16-bit character count followed by the characters. A
					// negative count means a null string and reads nothing more. A count of 3
					// followed by "abc" reads 6 more bytes and returns "\"abc\"".
					int length = reader.ReadInt16();
					if (length < 0)
						return "NULL";
					return "\"" + new String(reader.ReadChars(length)) + "\"";
				default:
					// Types not listed here consume no bytes from the reader.
					return "Unknown";
			}
		}

        /// <summary>
        /// Builds the Function tab text: the function name, then one "name: value" line for each
        /// parameter flagged StoreWithResource. Those values are read in order from the instance's
        /// argument bytes. When the function is null, the instance is never read, which is what
        /// lets ClearInstanceInfo pass null for both.
        /// </summary>
        private void UpdateFunctionArguments(NativeFunction function, ResourceInstanceBase instance)
        {
            StringBuilder text = new StringBuilder();

            if (function != null)
            {
                text.Append(function.Name);
                text.Append(":");
                NativeParameterInfo[] paramInfo = function.GetParameters();
                byte[] paramData = instance.GetArgumentData();
                // Both a parameter list and stored bytes are required; if either is empty, a
                // placeholder line is shown instead of any values.
                if ((paramInfo.Length > 0) && (paramData.Length > 0))
                {
                    BinaryReader reader = new BinaryReader(
                        new MemoryStream(paramData), Encoding.Unicode);
                    foreach (NativeParameterInfo param in paramInfo)
                    {
                        // Only parameters flagged StoreWithResource have bytes in the argument
                        // data, so skipped parameters must not advance the reader.
                        if (param.StoreWithResource)
                        {
                            text.Append(Environment.NewLine);
                            text.Append("\t");
                            text.Append(param.Name);
                            text.Append(": ");
                            text.Append(GetConstantText(param.ParameterType.BaseType, reader));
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
            txtFunctionArguments.Text = text.ToString();
        }

		private void CurrentInstanceState_CurrentInstanceChanged(object sender, EventArgs e)
		{
            this.UpdateInstanceInfo();
		}

        /// <summary>
        /// Refreshes every panel for the current selection. The creation function is taken from the
        /// first frame of the call stack, and it stays null when that frame is not a
        /// NativeFunction, which makes the Function tab show its placeholder.
        /// </summary>
        private void UpdateInstanceInfo()
        {
            UnmanagedResource resource = this.instanceSelection.SelectedResource;
            ResourceInstanceBase instance = this.instanceSelection.SelectedInstance;
            if (instance != null)
            {
                CallStack stack = instance.CallStack;
                // Root paths are requested first, so the background calculation starts while the
                // rest of the panels are filled.
                this.UpdateRootPaths();

                NativeFunction creationFunction = null;
                // The presenter is created in AttachViewer, so it is checked here in case this
                // runs before that.
                if (this.callStackPresenter != null)
                    this.callStackPresenter.CallStack = stack;
                if (stack != null)
                {
                    GaltaVan.Metadata.CallStackFrame[] funcs = this.CurrentSymbols.GetCallStackFunctions(stack);
                    if (funcs.Length > 0)
                        creationFunction = funcs[0].Function as NativeFunction;
                }
                this.UpdateFunctionArguments(creationFunction, instance);

                CallStack callStack = instance.CallStack;
                this.UpdateRelatedMemory(instance);
                this.UpdateRelatedResourceInstances(instance);
                // The header is built as formatted text with icons for the HTML content, while
                // PlainContent receives the same values without icons and formatted with the
                // original culture.
                FormattedTextWriter label = new FormattedTextWriter();
                if (instance.IsNew)
                    label.AppendIcon("NewInstance.png", "New instance");
                if (callStack != null)
                {
                    switch (callStack.CallContext)
                    {
                        case GaltaVan.Profiler.CallContext.Native:
                            label.AppendIcon("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                            break;
                        case GaltaVan.Profiler.CallContext.Managed:
                            label.AppendIcon("ManagedClass.png", "Creation context: Managed runtime");
                            break;
                        case GaltaVan.Profiler.CallContext.Other:
                            label.AppendIcon("OtherUnmanaged.png", "Creation context: Other unmanaged");
                            break;
                    }
                }
                // Memory resources always show their size. Other resources show a size only when
                // it is positive and the database tracks associated memory; otherwise only the
                // identifier is shown.
                if (resource.IsMemoryResource)
                {
                    label.Append(String.Format(CultureHelper.FormatCulture,
                        "Identifier: 0x{0:x}; Size: {1}", 
                        instance.UnmanagedInstanceId, instance.Size));
                    this.infoControl.ContentText = FormattedText.FromHtml(label.ToString());
                    this.infoControl.PlainContent = String.Format(
                        CultureHelper.OriginalCulture,
                        "Identifier: 0x{0:x}; Size: {1}",
                        instance.UnmanagedInstanceId, instance.Size);
                }
                else
                {
                    if ((instance.Size > 0) && this.InstanceDatabase.HasAssociatedMemory())
                    {
                        // Only the display text groups digits with N0. For an identifier of 255
                        // and a size of 1024, a culture that groups with commas shows "Identifier:
                        // 0xff; Size (associated): 1,024", while the plain content reads "...:
                        // 1024".
                        label.Append(String.Format(CultureHelper.FormatCulture,
                            "Identifier: 0x{0:x}; Size (associated): {1:N0}", 
                            instance.UnmanagedInstanceId, instance.Size));
                        this.infoControl.ContentText = FormattedText.FromHtml(label.ToString());
                        this.infoControl.PlainContent = String.Format(CultureHelper.OriginalCulture, 
                            "Identifier: 0x{0:x}; Size (associated): {1}", 
                            instance.UnmanagedInstanceId, instance.Size);
                    }
                    else
                    {
                        label.Append(String.Format(CultureHelper.FormatCulture,
                            "Identifier: 0x{0:x}", 
                            instance.UnmanagedInstanceId));
                        this.infoControl.ContentText = FormattedText.FromHtml(label.ToString());
                        this.infoControl.PlainContent = String.Format(CultureHelper.OriginalCulture,
                            "Identifier: 0x{0:x}", 
                            instance.UnmanagedInstanceId);
                    }
                }
            }
            else
            {
                this.ClearInstanceInfo();
            }
        }

		/// <summary>
		/// Cancels any earlier root-path operation before starting a new one, so a slow earlier
		/// result can no longer reach the grid. The browser is cleared right away, and the loader
		/// is given the new operation, or null, to drive the progress indicator until
		/// RootPathsOp_Completed fills the grid.
		/// </summary>
		private void UpdateRootPaths()
		{
			ResourceInstanceBase instance = this.instanceSelection.SelectedInstance;

            if (this.rootPathsOp != null)
            {
                this.rootPathsOp.Cancel();
                this.rootPathsOp = null;
            }
			if (instance != null)
			{
                this.rootPathsOp = this.Database.GetRootPathsAsync(
                    instance.InstanceId, false, true, null);
                this.rootPathsOp.Completed += RootPathsOp_Completed;
				this.rootPaths = null;
			}
			else
			{
				this.rootPaths = null;
			}
            this.rootPathsLoader.AsyncOp = this.rootPathsOp;
			this.rootPathsBrowser.UpdateRootPaths(this.rootPaths, null, TypeInstanceId.Empty);
		}

        void RootPathsOp_Completed(object sender, OperationCompletedEventArgs<InstanceRootPath[]> e)
        {
            // The sender check discards completions from operations already replaced by a newer
            // UpdateRootPaths call; only results that actually carry a value are shown.
            if ((sender == this.rootPathsOp) && e.HasResult)
            {
                this.rootPaths = e.Result;
                this.rootPathsBrowser.UpdateRootPaths(this.rootPaths, null, TypeInstanceId.Empty);
            }
        }

		/// <summary>
		/// Resets every panel when no instance is selected. The related-memory presenter is given a
		/// null instance so that it clears its own view.
		/// </summary>
		private void ClearInstanceInfo()
		{
            if (this.callStackPresenter != null)
                this.callStackPresenter.CallStack = null;

			this.infoControl.Text = "Identifier: ?; Size: ?"; 
			this.rootPaths = null;
            this.rootPathsBrowser.UpdateRootPaths(this.rootPaths, null, TypeInstanceId.Empty);
            this.UpdateFunctionArguments(null, null);
            this.UpdateRelatedMemory(null);
            this.UpdateRelatedResourceInstances(null);
		}

        /// <summary>
        /// The check box state is passed along so the referers shown follow the identified-roots
        /// filter.
        /// </summary>
        private void UpdateRelatedMemory(ResourceInstanceBase instance)
        {
            this.referersPresenter.SetResourceInstance(instance, 
                this.chkOnlyIdentifiedRoots.Checked);
        }

        /// <summary>
        /// Collects the nested instances first and then the outer instance. Ids that no longer
        /// resolve in the database are skipped. With no instance, the grid receives an empty array.
        /// </summary>
        private void UpdateRelatedResourceInstances(ResourceInstanceBase instance)
		{
			ArrayList relatedInstances = new ArrayList();
			if (instance != null)
			{
				ResourceInstanceId[] nestedInstances = instance.GetNestedInstances();
				if (nestedInstances != null)
				{
					for (int i = 0; nestedInstances.Length > i; i++)
					{
						ResourceInstanceBase nested = this.Database.GetResourceInstance(
                            nestedInstances[i]);
						if (nested != null)
						{
							UnmanagedResource nestedResource = nested.Resource;
							// A nested entry is marked as associated memory only when the database
							// tracks associated memory and the entry is a memory instance; the
							// grid's format condition greys out such rows.
							bool isMemoryAsociated = this.InstanceDatabase.HasAssociatedMemory() &&
								nested is MemoryResourceInstance;

							relatedInstances.Add(new RelatedInstanceEntry(true, nestedResource.SystemName, nestedResource.ResourceName,
								nested.InstanceId, isMemoryAsociated));
						}
					}
				}
				// An Empty outer id means the instance has no outer instance. The outer entry is
				// never marked as associated memory.
				if (instance.OuterInstanceId != ResourceInstanceId.Empty)
				{
					ResourceInstanceBase outer = this.Database.GetResourceInstance(instance.OuterInstanceId);
					if (outer != null)
					{
						UnmanagedResource outerResource = outer.Resource;
						relatedInstances.Add(new RelatedInstanceEntry(false, outerResource.SystemName, outerResource.ResourceName,
							outer.InstanceId, false));
					}
				}
			}
			this.LstRelatedInstances.DataSource = relatedInstances.ToArray(typeof(RelatedInstanceEntry));
            // The grid groups by InstanceType, so the groups are expanded after each data change
            // so that no rows are hidden.
            this.relatedInstancesView.ExpandAllGroups();

		}

		/// <summary>
		/// Captures what is needed to restore this view: the instance, the selection's instance id
		/// list, the selected root-path index and the filter check box.
		/// </summary>
		internal j.ViewState GetViewState()
		{
			InstanceDetailsView.ViewStateData v = new InstanceDetailsView.ViewStateData();
			v.resourceInstance = this.instanceSelection.SelectedInstance;					
			v.stackContext = this.instanceSelection.InstanceIds;
			v.selectedRootIndex = this.rootPathsBrowser.SelectedIndex;
			v.onlyIdentifiedRoots = this.chkOnlyIdentifiedRoots.Checked;
			return v;
		}

		/// <summary>
		/// Only state produced by GetViewState is accepted. The saved instance is looked up again
		/// by its id in the current database; if it no longer resolves, the selection is cleared.
		/// The check box is set before the root-path index, and changing the check box can trigger
		/// a root-path reload.
		/// </summary>
		internal void SetViewState(j.ViewState state)
		{
			InstanceDetailsView.ViewStateData viewState = state as InstanceDetailsView.ViewStateData;
			if (viewState == null)
				throw new InvalidOperationException("Invalid viewstate");
			ResourceInstanceBase i = this.Database.GetResourceInstance(viewState.resourceInstance != null ?
				viewState.resourceInstance.InstanceId : ResourceInstanceId.Empty);

			if (i != null)
                this.instanceSelection.SetSelectedInstance(i, viewState.stackContext);
			else
                this.instanceSelection.SetSelectedInstance(null, null);

			this.chkOnlyIdentifiedRoots.Checked = viewState.onlyIdentifiedRoots;
			this.rootPathsBrowser.SelectedIndex = viewState.selectedRootIndex;
		}

		/// <summary>
		/// Disposes the call stack presenter along with the designer components, but only on an
		/// explicit dispose.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
                if (this.callStackPresenter != null)
                {
                    this.callStackPresenter.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer-generated layout. The related-instances view groups and sorts by InstanceType
		/// and greys rows whose IsAssociatedMemory is true. The root-path progress bar, label and
		/// link sit in the same panel as the root-path grid.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.gcIsAssociatedMemory = new DevExpress.XtraGrid.Columns.GridColumn();
            this.LstRelatedInstances = new ClassGridControlBase();
            this.relatedInstancesView = new InstanceGridView();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.txtFunctionArguments = new System.Windows.Forms.TextBox();
            this.lstCallStack = new CallStackListBox();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabWrappedBy = new System.Windows.Forms.TabPage();
            this.wrapperPanel = new WrapperPanel();
            this.LstWrapper = new ClassGridControlBase();
            this.wrapperGridView = new InstanceGridView();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabRelatedInstances = new System.Windows.Forms.TabPage();
            this.splitContainerControl4 = new DevExpress.XtraEditors.SplitContainerControl();
            this.chkOnlyIdentifiedRoots = new System.Windows.Forms.CheckBox();
            this.rootPathNavigator = new InstanceNavigator();
            this.grpRootPath = new System.Windows.Forms.GroupBox();
            this.pnlRootPath = new System.Windows.Forms.Panel();
            this.gridRootPaths = new ClassGridControlBase();
            this.rootPathsGridView = new InstanceGridView();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabCallStack = new System.Windows.Forms.TabPage();
            this.tabFunction = new System.Windows.Forms.TabPage();
            this.infoControl = new InfoControl();
            this.progressBar = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            this.lnkCalculateNow = new System.Windows.Forms.LinkLabel();
            this.lblCalculating = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.LstRelatedInstances)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lstCallStack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabWrappedBy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LstWrapper)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).BeginInit();
            this.tabRelatedInstances.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).BeginInit();
            this.splitContainerControl4.SuspendLayout();
            this.grpRootPath.SuspendLayout();
            this.pnlRootPath.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridRootPaths)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            this.tabControl2.SuspendLayout();
            this.tabCallStack.SuspendLayout();
            this.tabFunction.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gcIsAssociatedMemory
            // 
            this.gcIsAssociatedMemory.Caption = "IsAssociatedMemory";
            this.gcIsAssociatedMemory.FieldName = "IsAssociatedMemory";
            this.gcIsAssociatedMemory.Name = "gcIsAssociatedMemory";
            // 
            // LstRelatedInstances
            // 
            this.LstRelatedInstances.AutoSaveLayout = false;
            this.LstRelatedInstances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LstRelatedInstances.LayoutKey = null;
            this.LstRelatedInstances.Location = new System.Drawing.Point(8, 8);
            this.LstRelatedInstances.MainView = this.relatedInstancesView;
            this.LstRelatedInstances.Name = "LstRelatedInstances";
            this.LstRelatedInstances.Size = new System.Drawing.Size(356, 372);
            this.LstRelatedInstances.TabIndex = 2;
            this.LstRelatedInstances.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.relatedInstancesView});
            // 
            // relatedInstancesView
            // 
            this.relatedInstancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn1,
            this.gridColumn2,
            this.gridColumn3,
            this.gridColumn4,
            this.gcIsAssociatedMemory});
            this.relatedInstancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            styleFormatCondition1.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.gcIsAssociatedMemory;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.relatedInstancesView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.relatedInstancesView.GridControl = this.LstRelatedInstances;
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
            // txtFunctionArguments
            // 
            this.txtFunctionArguments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFunctionArguments.Location = new System.Drawing.Point(6, 6);
            this.txtFunctionArguments.Multiline = true;
            this.txtFunctionArguments.Name = "txtFunctionArguments";
            this.txtFunctionArguments.ReadOnly = true;
            this.txtFunctionArguments.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtFunctionArguments.Size = new System.Drawing.Size(427, 184);
            this.txtFunctionArguments.TabIndex = 4;
            this.txtFunctionArguments.Text = "CreateWindowExW:\r\n\tlpClassName: \"EDIT\"\r\n\tlpWindowName: \"Test\"\r\n\tx: 10\r\n\ty: 20\r\n\tnWidth: 30\r\n\tnHeight: 40\r\n\t";
            this.txtFunctionArguments.WordWrap = false;
            // 
            // lstCallStack
            // 
            this.lstCallStack.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstCallStack.ShowLineNumbers = false;
            this.lstCallStack.HorizontalScrollbar = true;
            this.lstCallStack.Location = new System.Drawing.Point(6, 8);
            this.lstCallStack.Name = "lstCallStack";
            this.lstCallStack.CallStack = null;
            this.lstCallStack.Size = new System.Drawing.Size(427, 182);
            this.lstCallStack.TabIndex = 0;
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
            this.tabControl1.Controls.Add(this.tabWrappedBy);
            this.tabControl1.Controls.Add(this.tabRelatedInstances);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(380, 414);
            this.tabControl1.TabIndex = 10;
            // 
            // tabWrappedBy
            // 
            this.tabWrappedBy.Controls.Add(this.wrapperPanel);
            this.tabWrappedBy.Controls.Add(this.LstWrapper);
            this.tabWrappedBy.Location = new System.Drawing.Point(4, 22);
            this.tabWrappedBy.Name = "tabWrappedBy";
            this.tabWrappedBy.Padding = new System.Windows.Forms.Padding(8);
            this.tabWrappedBy.Size = new System.Drawing.Size(372, 388);
            this.tabWrappedBy.TabIndex = 1;
            this.tabWrappedBy.Text = "Wrapped by";
            // 
            // wrapperPanel
            // 
            this.wrapperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wrapperPanel.Location = new System.Drawing.Point(8, 8);
            this.wrapperPanel.Name = "wrapperPanel";
            this.wrapperPanel.Size = new System.Drawing.Size(356, 372);
            this.wrapperPanel.TabIndex = 4;
            // 
            // LstWrapper
            // 
            this.LstWrapper.AutoSaveLayout = false;
            this.LstWrapper.LayoutKey = null;
            this.LstWrapper.Location = new System.Drawing.Point(8, 169);
            this.LstWrapper.MainView = this.wrapperGridView;
            this.LstWrapper.Name = "LstWrapper";
            this.LstWrapper.Size = new System.Drawing.Size(356, 211);
            this.LstWrapper.TabIndex = 3;
            this.LstWrapper.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.wrapperGridView});
            // 
            // wrapperGridView
            // 
            this.wrapperGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn7,
            this.gridColumn8,
            this.gridColumn9});
            this.wrapperGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.wrapperGridView.GridControl = this.LstWrapper;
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
            // tabRelatedInstances
            // 
            this.tabRelatedInstances.Controls.Add(this.LstRelatedInstances);
            this.tabRelatedInstances.Location = new System.Drawing.Point(4, 22);
            this.tabRelatedInstances.Name = "tabRelatedInstances";
            this.tabRelatedInstances.Padding = new System.Windows.Forms.Padding(8);
            this.tabRelatedInstances.Size = new System.Drawing.Size(372, 388);
            this.tabRelatedInstances.TabIndex = 2;
            this.tabRelatedInstances.Text = "Related resource instances";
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
            this.splitContainerControl4.Panel1.Controls.Add(this.chkOnlyIdentifiedRoots);
            this.splitContainerControl4.Panel1.Controls.Add(this.rootPathNavigator);
            this.splitContainerControl4.Panel1.Controls.Add(this.grpRootPath);
            this.splitContainerControl4.Panel1.Text = "splitContainerControl4_Panel1";
            // 
            // splitContainerControl4.Panel2
            // 
            this.splitContainerControl4.Panel2.Controls.Add(this.tabControl2);
            this.splitContainerControl4.Panel2.ShowCaption = true;
            this.splitContainerControl4.Panel2.Text = "Instance creation";
            this.splitContainerControl4.Size = new System.Drawing.Size(447, 414);
            this.splitContainerControl4.SplitterPosition = 187;
            this.splitContainerControl4.TabIndex = 0;
            this.splitContainerControl4.Text = "splitContainerControl4";
            // 
            // chkOnlyIdentifiedRoots
            // 
            this.chkOnlyIdentifiedRoots.Checked = true;
            this.chkOnlyIdentifiedRoots.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOnlyIdentifiedRoots.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chkOnlyIdentifiedRoots.Location = new System.Drawing.Point(283, 7);
            this.chkOnlyIdentifiedRoots.Name = "chkOnlyIdentifiedRoots";
            this.chkOnlyIdentifiedRoots.Size = new System.Drawing.Size(156, 16);
            this.chkOnlyIdentifiedRoots.TabIndex = 6;
            this.chkOnlyIdentifiedRoots.Text = "Only include identified roots";
            this.chkOnlyIdentifiedRoots.CheckedChanged += new System.EventHandler(this.ShowRelatedMemoryIdentified_CheckedChanged);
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
            this.rootPathNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.rootPathNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // grpRootPath
            // 
            this.grpRootPath.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpRootPath.Controls.Add(this.pnlRootPath);
            this.grpRootPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grpRootPath.Location = new System.Drawing.Point(5, 7);
            this.grpRootPath.Name = "grpRootPath";
            this.grpRootPath.Size = new System.Drawing.Size(436, 177);
            this.grpRootPath.TabIndex = 7;
            this.grpRootPath.TabStop = false;
            this.grpRootPath.Text = "Root path:";
            // 
            // pnlRootPath
            // 
            this.pnlRootPath.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlRootPath.Controls.Add(this.progressBar);
            this.pnlRootPath.Controls.Add(this.lnkCalculateNow);
            this.pnlRootPath.Controls.Add(this.lblCalculating);
            this.pnlRootPath.Controls.Add(this.gridRootPaths);
            this.pnlRootPath.Location = new System.Drawing.Point(4, 20);
            this.pnlRootPath.Name = "pnlRootPath";
            this.pnlRootPath.Size = new System.Drawing.Size(426, 151);
            this.pnlRootPath.TabIndex = 10;
            // 
            // gridRootPaths
            // 
            this.gridRootPaths.AutoSaveLayout = false;
            this.gridRootPaths.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridRootPaths.LayoutKey = null;
            this.gridRootPaths.Location = new System.Drawing.Point(0, 0);
            this.gridRootPaths.MainView = this.rootPathsGridView;
            this.gridRootPaths.Name = "gridRootPaths";
            this.gridRootPaths.Size = new System.Drawing.Size(426, 151);
            this.gridRootPaths.TabIndex = 0;
            this.gridRootPaths.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.rootPathsGridView.GridControl = this.gridRootPaths;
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
            this.tabControl2.Controls.Add(this.tabCallStack);
            this.tabControl2.Controls.Add(this.tabFunction);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(0, 0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(447, 222);
            this.tabControl2.TabIndex = 1;
            // 
            // tabCallStack
            // 
            this.tabCallStack.Controls.Add(this.lstCallStack);
            this.tabCallStack.Location = new System.Drawing.Point(4, 22);
            this.tabCallStack.Name = "tabCallStack";
            this.tabCallStack.Size = new System.Drawing.Size(439, 196);
            this.tabCallStack.TabIndex = 0;
            this.tabCallStack.Text = "Call stack";
            // 
            // tabFunction
            // 
            this.tabFunction.Controls.Add(this.txtFunctionArguments);
            this.tabFunction.Location = new System.Drawing.Point(4, 22);
            this.tabFunction.Name = "tabFunction";
            this.tabFunction.Size = new System.Drawing.Size(439, 196);
            this.tabFunction.TabIndex = 1;
            this.tabFunction.Text = "Function";
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.PlainHeader = "";
            this.infoControl.PlainContent = "Total instances: 123 etc.";
            this.infoControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl.Indent = 16;
            this.infoControl.ForeColor = System.Drawing.SystemColors.InfoText;
            this.infoControl.Active = false;
            this.infoControl.OuterPadding = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 0);
            this.infoControl.MaxHeight = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new System.Drawing.Size(832, 26);
            this.infoControl.TabIndex = 15;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.InnerPadding = new System.Windows.Forms.Padding(4);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBar.Location = new System.Drawing.Point(165, 73);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(100, 18);
            this.progressBar.TabIndex = 8;
            // 
            // lnkCalculateNow
            // 
            this.lnkCalculateNow.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lnkCalculateNow.AutoSize = true;
            this.lnkCalculateNow.BackColor = System.Drawing.SystemColors.Window;
            this.lnkCalculateNow.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.lnkCalculateNow.Location = new System.Drawing.Point(41, 75);
            this.lnkCalculateNow.Name = "lnkCalculateNow";
            this.lnkCalculateNow.Size = new System.Drawing.Size(345, 18);
            this.lnkCalculateNow.TabIndex = 9;
            this.lnkCalculateNow.TabStop = true;
            this.lnkCalculateNow.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.lnkCalculateNow.UseCompatibleTextRendering = true;
            this.lnkCalculateNow.Visible = false;
            // 
            // lblCalculating
            // 
            this.lblCalculating.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCalculating.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.lblCalculating.Location = new System.Drawing.Point(135, 58);
            this.lblCalculating.Name = "lblCalculating";
            this.lblCalculating.Size = new System.Drawing.Size(160, 13);
            this.lblCalculating.TabIndex = 7;
            this.lblCalculating.Text = "Calculating shortest root paths...";
            // 
            // InstanceDetailsView
            // 
            this.Controls.Add(this.splitContainerControl3);
            this.Controls.Add(this.infoControl);
            this.Name = "InstanceDetailsView";
            this.Size = new System.Drawing.Size(832, 440);
            ((System.ComponentModel.ISupportInitialize)(this.LstRelatedInstances)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.relatedInstancesView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lstCallStack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabWrappedBy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.LstWrapper)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperGridView)).EndInit();
            this.tabRelatedInstances.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl4)).EndInit();
            this.splitContainerControl4.ResumeLayout(false);
            this.grpRootPath.ResumeLayout(false);
            this.pnlRootPath.ResumeLayout(false);
            this.pnlRootPath.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridRootPaths)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            this.tabControl2.ResumeLayout(false);
            this.tabCallStack.ResumeLayout(false);
            this.tabFunction.ResumeLayout(false);
            this.tabFunction.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion	

		#region Event handlers
		/// <summary>
		/// Handles only the show-details command. It marks the command handled even when there is
		/// no navigator or no selected row, and it opens the chosen entry as a resource instance.
		/// </summary>
		private void LstRelatedInstances_ContextMenuCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
		{
			if (e.Command == ProfilerCommands.ShowDetailsCommand)
			{
				e.Handled = true;
                RelatedInstanceEntry selection = this.LstRelatedInstances.CurrentSelection as RelatedInstanceEntry;
                if ((this.Navigator != null) && (selection != null))
                    this.Navigator.ShowResourceInstance(selection.InstanceNo, true, true);
			}
		}

		/// <summary>
		/// Same pattern as the related-instances handler, but the wrapper entry's id is a type
		/// instance id, so navigation goes to ShowTypeInstance.
		/// </summary>
		private void LstWrapper_ContextMenuCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
		{
			if (e.Command == ProfilerCommands.ShowDetailsCommand)
			{
				e.Handled = true;
                WrapperInstanceEntry selection = this.LstWrapper.CurrentSelection as WrapperInstanceEntry;
                if ((this.Navigator != null) && (selection != null))
                    this.Navigator.ShowTypeInstance(selection.InstanceNo, true, true);
			}
		}

        private void ShowRelatedMemoryIdentified_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.updatingCheckState)
                return;
            // Both root paths and referers depend on the filter, so both are reloaded, but only
            // when an instance is selected.
            if (this.instanceSelection.SelectedInstance != null)
            {
                this.UpdateRootPaths();
                this.UpdateRelatedMemory(this.instanceSelection.SelectedInstance);
            }
        }

        /// <summary>
        /// A row in the related-instances grid. Its property names match the grid column field
        /// names, so renaming a property breaks the column binding.
        /// </summary>
        private sealed class RelatedInstanceEntry
        {
            private bool isNested;
            private string system;
            private string resource;
            private GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo;
            private bool isAssociatedMemory;
            internal RelatedInstanceEntry(bool isNested, string system, string resource, GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo, bool isAssociatedMemory)
            {
                this.isNested = isNested;
                this.system = system;
                this.resource = resource;
                this.instanceNo = instanceNo;
                this.isAssociatedMemory = isAssociatedMemory;
            }
            /// <summary>
            /// Used as the grouping column. Sorted ascending, "Nested instances" comes before
            /// "Outer instance", so nested rows are listed first.
            /// </summary>
            public string InstanceType
            {
                get
                {
                    if (!this.isNested)
                        return "Outer instance";
                    return "Nested instances";
                }
            }
            public string System
            {
                get
                {
                    return this.system;
                }
            }
            public string Resource
            {
                get
                {
                    return this.resource;
                }
            }
            public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId InstanceNo
            {
                get
                {
                    return this.instanceNo;
                }
            }
            public bool IsAssociatedMemory
            {
                get
                {
                    return this.isAssociatedMemory;
                }
            }
        }

		/// <summary>
		/// A row in the wrapper grid; Namespace, Name and InstanceNo match that grid's column field
		/// names.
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
					return this.namespaceName;
				}
			}
			public string Name
			{
				get
				{
					return this.name;
				}
			}
			public GaltaVan.Profiler.Memory.TypeInstanceId InstanceNo
			{
				get
				{
					return this.instanceNo;
				}
			}
        }

        /// <summary>
        /// Holds the values captured by GetViewState. SetViewState rejects any other state type.
        /// </summary>
        private sealed class ViewStateData : j.ViewState
        {
            /// <summary>
            /// Kept as an object, but on restore only its InstanceId is used, to look the instance
            /// up again.
            /// </summary>
            internal GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase resourceInstance;
            internal j.ResourceInstanceIdList stackContext;
            internal int selectedRootIndex;
            internal bool onlyIdentifiedRoots;
            public ViewStateData()
            {
            }
        }
		#endregion
	}
}

/*
 * Shows the objects that refer to an instance as a lazily expanded DevExpress tree. SetReferers
 * installs a root RefNode wrapping the presenter list; each RefNode supplies cell values and
 * builds child RefNodes on demand from its presenter. Tree events choose state and select images,
 * bold fonts, tooltips and a custom sort order. Structure and focus changes are re-raised as
 * FilterChanged and SelectedRefererChanged, and UI commands go to ProcessUICommand and
 * UpdateUICommand subscribers. A checkbox is bound through bindingSource1 to the
 * OnlyIncludeRootReferers flag of whatever FilterSettings object is assigned.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;



using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

using GaltaVan;
using GaltaVan.Drawing;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;

using GaltaVan.UI.ComponentModel;

using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;

using NetMemProfilerBase.Properties;
using GaltaVan.NetMemProfiler.Properties;

#endregion

namespace NetMemProfilerBase
{
    /// <summary>
    /// Implements IUICommandListener so that UI commands routed to this view reach whoever
    /// subscribes to its command events.
    /// </summary>
    internal sealed class ReferersControl : ViewUserControl, IReferersView, IDesignLayoutControl,
        GaltaVan.UI.IUICommandListener
    {
        #region Fields

        /// <summary>
        /// Created lazily from the font of the first cell drawn bold and reused for all later
        /// cells; it is disposed in Dispose.
        /// </summary>
        private Font mBoldNodeFont;

        private EventHandler mFilterChanged;
        private EventHandler mSelectedRefererChanged;

        /// <summary>
        /// Controller taken from the ViewContext; it is kept only so that Dispose can unsubscribe
        /// the tooltip handler.
        /// </summary>
        private ToolTipController mToolTipController;

        private GaltaVan.UI.ProcessUICommandEventHandler mProcessUICommand;
        private GaltaVan.UI.UpdateUICommandEventHandler mUpdateUICommand;

        private System.ComponentModel.IContainer components;
        private ReferersTreeList mTreeList;

        private DevExpress.XtraTreeList.Columns.TreeListColumn mTypeColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn mInstanceColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn mFieldOrMethodCol;

        /// <summary>
        /// Bound through bindingSource1 to OnlyIncludeRootReferers with OnPropertyChanged, so the
        /// settings object is updated as soon as the box is toggled.
        /// </summary>
        private CheckBox mOnlyIncludeROotReferersCheckBox;
        private BindingSource bindingSource1;
        private ImageCollection stateImageList;
        private ImageCollection selectedImageCollection;

        #endregion Fields

        #region Constructors

        public ReferersControl()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent so the tree list and its columns exist when it is
            // handed to the workspace-scoped settings manager.
            this.mTreeList.AddToParent(SettingsManager.Default, GaltaVan.NetMemProfiler.Properties.SettingsScope.Workspace);
        }

        #endregion Constructors

        #region Public Events

        public event EventHandler FilterChanged
        {
            add
            {
                // Lock-free subscribe: the combine is retried until no other thread has changed
                // the field between the read and the swap.
                EventHandler oldHandler = mFilterChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mFilterChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
            remove
            {
                EventHandler oldHandler = mFilterChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mFilterChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
        }

        public event EventHandler SelectedRefererChanged
        {
            add
            {
                EventHandler oldHandler = mSelectedRefererChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mSelectedRefererChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
            remove
            {
                EventHandler oldHandler = mSelectedRefererChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mSelectedRefererChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must be called before object and base-type tooltips appear; until then
        /// mToolTipController is null and Dispose skips the unsubscribe.
        /// </summary>
        internal void SetupToolTipController(ViewContext context)
        {
            // Tooltips on the instance column resolve their object through GetObjectRef, which
            // yields null for rows without an instance.
            context.SetupObjectToolTip(this.mInstanceColumn, new ObjectRefGetter(GetObjectRef));

            mToolTipController = context.ToolTipController;
            this.mToolTipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler(this.mToolTipController_GetActiveObjectInfo);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (mBoldNodeFont != null)
                    mBoldNodeFont.Dispose();
                // Unsubscribing with a new delegate works because delegates to the same method and
                // target compare equal.
                if (mToolTipController != null)
                    this.mToolTipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler(this.mToolTipController_GetActiveObjectInfo);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the whole tree with a fresh root built from referers. When selectCurrent is
        /// true, the current tree state is captured first and then reapplied to the new nodes
        /// through RestoreFromTree.
        /// </summary>
        public void SetReferers(IList<RefdInstancePresenter> referers, bool selectCurrent)
        {
            ReferersTree currentTree = null;
            if (selectCurrent)
                currentTree = this.mTreeList.GetReferersTree();

            // A null list becomes an empty array, so the root RefNode always has a list and
            // reports no children.
            this.mTreeList.RootNode = new RefNode(this, referers ?? ArrayUtilities<RefdInstancePresenter>.Empty);

            if (currentTree != null)
                this.mTreeList.RestoreFromTree(currentTree);
        }

        /// <summary>
        /// Creates one RefNode per presenter, in list order; RefNode.GetChildRefNodes calls it each
        /// time children are requested.
        /// </summary>
        private RefNode[] CreateRefNodes(IList<RefdInstancePresenter> referers)
        {
            RefNode[] nodes = new RefNode[referers.Count];
            int i = 0;
            foreach (RefdInstancePresenter r in referers)
                nodes[i++] = new RefNode(this, r);

            return nodes;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ReferersPresenterSettings FilterSettings
        {
            get
            {
                // Returns null while the source holds only the type placeholder.
                return this.bindingSource1.DataSource as ReferersPresenterSettings;
            }
            set
            {
                // A null value is replaced by the settings type, so the BindingSource keeps a
                // schema and the checkbox binding to OnlyIncludeRootReferers stays valid.
                this.bindingSource1.DataSource = value ?? (object)typeof(ReferersPresenterSettings);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public RefdInstancePresenter SelectedReferer
        {
            get
            {
                // Only a single-node selection yields a referer; zero or several selected nodes
                // return null.
                TreeListMultiSelection selection = this.mTreeList.Selection;

                if (selection.Count == 1)
                {
                    RefNode node = this.mTreeList.GetRefNode(selection[0]) as RefNode;
                    if (node != null)
                        return node.Referer;
                }
                return null;
            }
        }

        public RefdInstancePresenter[] GetReferers()
        {
            TreeListNode[] nodes = this.mTreeList.GetNodeList();

            // Each node's Tag is cast directly to RefNode, so every node returned by GetNodeList
            // must carry one.
            return Array.ConvertAll<TreeListNode, RefdInstancePresenter>(
                nodes,
                delegate(TreeListNode node) { return ((RefNode)node.Tag).Referer; });
        }

        /// <summary>
        /// Wraps the current tree state so a caller can later hand it back to RestoreState.
        /// </summary>
        public ReferersTreeState CreateState()
        {
            return new ReferersTreeState(this.mTreeList.GetReferersTree());
        }

        public void RestoreState(ReferersTreeState state)
        {
            // A null state is ignored and the tree is left as it is.
            if (state != null)
                this.mTreeList.RestoreFromTree(state.Tree);
        }

        #endregion

        #region Event Handlers

        private void mTreeList_GetSelectImage(object sender, GetSelectImageEventArgs e)
        {
            // Non-root referers get select image 0, the only image in selectedImageCollection;
            // root referers and non-RefNode nodes get -1.
            RefNode selectedNode = this.mTreeList.GetRefNode(e.Node) as RefNode;

            if (selectedNode != null && !selectedNode.Referer.IsRoot)
                e.NodeImageIndex = 0;
            else
                e.NodeImageIndex = -1;
        }

        /// <summary>
        /// Image 11 is set for method roots, but a non-null field found afterwards overrides it;
        /// any other node without a field gets the generic image 1.
        /// </summary>
        private void mTreeList_GetStateImage(object sender, GetStateImageEventArgs e)
        {
            RefNode selectedNode = this.mTreeList.GetRefNode(e.Node) as RefNode;

            if (selectedNode != null && !selectedNode.Referer.IsRoot)
            {
                GaltaVan.Metadata.Managed.TypeField field = null;

                GaltaVan.Profiler.Memory.RootReferrer root = selectedNode.Referer.Root;
                if (root != null)
                {

                    if (root is GaltaVan.Profiler.Memory.MethodRootReferrer)
                        e.NodeImageIndex = 11;
                    if (root is GaltaVan.Profiler.Memory.StaticRootReferrer)
                        field = ((GaltaVan.Profiler.Memory.StaticRootReferrer)root).Field;
                }
                else
                {
                    // For a referer that is not a root, only the first structured field is used,
                    // and within it the most nested field decides the icon.
                    ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> structFields = selectedNode.Referer.StructFields;
                    if (structFields != null && structFields.Count > 0)
                        field = structFields[0].MostNestedField;
                }

                if (field != null)
                    e.NodeImageIndex = ProfilerImages.GetImageIndex(field);
                else if (!(root is GaltaVan.Profiler.Memory.MethodRootReferrer))
                    e.NodeImageIndex = 1;
            }
            else
                e.NodeImageIndex = -1;
        }

        private void mTreeList_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            // Rows whose referer has no instance are drawn in bold.
            RefNode node = this.mTreeList.GetRefNode(e.Node) as RefNode;
            if (node != null)
            {
                if (node.Referer.Instance == null)
                {
                    if (this.mBoldNodeFont == null)
                        this.mBoldNodeFont = new Font(e.Appearance.Font, FontStyle.Bold);
                    e.Appearance.Font = this.mBoldNodeFont;
                }
            }
        }

        private void mTreeList_CompareNodeValues(object sender, CompareNodeValuesEventArgs e)
        {
            RefNode node1 = this.mTreeList.GetRefNode(e.Node1) as RefNode;
            RefNode node2 = this.mTreeList.GetRefNode(e.Node2) as RefNode;
            // If the first node is not a RefNode, the result is left as supplied; a RefNode
            // against a non-RefNode always gets -1.
            if (node1 != null)
            {
                if (node2 == null)
                {
                    e.Result = -1;
                    return;
                }

                RefdInstancePresenter r1 = node1.Referer;
                RefdInstancePresenter r2 = node2.Referer;

                // An "Other" row against a regular row gets -1 in ascending order and 1 in
                // descending order; for example, with Other as r1 and an instance row as r2 in
                // ascending order, e.Result is -1.
                if (r1.IsOther && !r2.IsOther)
                {
                    e.Result = e.SortOrder == SortOrder.Ascending ? -1 : 1;
                }
                else if (r2.IsOther && !r1.IsOther)
                {
                    e.Result = e.SortOrder == SortOrder.Ascending ? 1 : -1;
                }
                else if (r1.IsRoot || r2.IsRoot)
                {
                    // bool.CompareTo orders false before true, so a root against a non-root gives
                    // true.CompareTo(false) = 1, which is negated to -1 in descending order.
                    e.Result = r1.IsRoot.CompareTo(r2.IsRoot);
                    if (e.SortOrder == SortOrder.Descending)
                        e.Result = -e.Result;
                }
                else if (e.Column.FieldName == "Instance" && r1.Instance != null)
                {
                    // Only the Instance column with an instance on r1 compares by instance id, and
                    // equal ids fall back to comparing the cell text; every other case leaves
                    // e.Result as supplied.
                    e.Result = r1.Instance.InstanceId.CompareTo(r2.Instance.InstanceId);
                    if (e.Result == 0)
                        e.Result = StringUtilities.Compare(e.NodeValue1 as string, e.NodeValue2 as string);
                }

            }
        }

        /// <summary>
        /// Static so that it can be passed as an ObjectRefGetter. It returns an ObjectRef carrying
        /// only the instance id, or null for non-RefNode objects and for referers without an
        /// instance.
        /// </summary>
        private static ObjectRef GetObjectRef(object obj)
        {
            RefNode refNode = obj as RefNode;
            RefdInstancePresenter r = refNode != null ? refNode.Referer : null;

            if (r != null && r.Instance != null)
                return new ObjectRef() { InstanceId = refNode.Referer.Instance.InstanceId };

            return null;
        }

        private void mToolTipController_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            // Events for other controls that share this controller are ignored here.
            if (e.SelectedControl == this.mTreeList)
            {
                TreeListHitInfo info = this.mTreeList.CalcHitInfo(e.ControlMousePosition);
                if (info != null && info.Node != null && info.Column != null)
                {
                    RefNode refNode = this.mTreeList.GetRefNode(info.Node) as RefNode;
                    if (refNode != null)
                    {
                        RefdInstancePresenter r = refNode.Referer;

                        // A tooltip is set only over the Type column of a non-root row whose base
                        // type name differs from its type name; it shows the base type name, keyed
                        // by the referer object.
                        if (info.Column.FieldName == "Type" && !r.IsRoot)
                        {
                            string baseType = r.BaseTypeName;
                            string type = r.TypeName;
                            if (baseType != type)
                            {
                                e.Info = new ToolTipControlInfo(refNode.Referer, baseType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fired by the tree's StructChanged event, which InitializeComponent wires up; it is
        /// raised with empty args.
        /// </summary>
        private void OnFilterChanged(object sender, EventArgs e)
        {
            if (mFilterChanged != null)
                mFilterChanged(this, EventArgs.Empty);
        }

        private void OnSelectionChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            // The focus-change args are passed on unchanged, so subscribers receive a
            // FocusedNodeChangedEventArgs typed as EventArgs.
            if (mSelectedRefererChanged != null)
                mSelectedRefererChanged(this, e);
        }

        #endregion Event Handlers

        #region IUICommandListener impl

        public event GaltaVan.UI.ProcessUICommandEventHandler ProcessUICommand
        {
            add
            {
                GaltaVan.UI.ProcessUICommandEventHandler oldHandler = mProcessUICommand;
                GaltaVan.UI.ProcessUICommandEventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    GaltaVan.UI.ProcessUICommandEventHandler newHandler =
                        (GaltaVan.UI.ProcessUICommandEventHandler)Delegate.Combine(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mProcessUICommand, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
            remove
            {
                GaltaVan.UI.ProcessUICommandEventHandler oldHandler = mProcessUICommand;
                GaltaVan.UI.ProcessUICommandEventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    GaltaVan.UI.ProcessUICommandEventHandler newHandler =
                        (GaltaVan.UI.ProcessUICommandEventHandler)Delegate.Remove(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mProcessUICommand, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
        }

        public event GaltaVan.UI.UpdateUICommandEventHandler UpdateUICommand
        {
            add
            {
                GaltaVan.UI.UpdateUICommandEventHandler oldHandler = mUpdateUICommand;
                GaltaVan.UI.UpdateUICommandEventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    GaltaVan.UI.UpdateUICommandEventHandler newHandler =
                        (GaltaVan.UI.UpdateUICommandEventHandler)Delegate.Combine(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mUpdateUICommand, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
            remove
            {
                GaltaVan.UI.UpdateUICommandEventHandler oldHandler = mUpdateUICommand;
                GaltaVan.UI.UpdateUICommandEventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    GaltaVan.UI.UpdateUICommandEventHandler newHandler =
                        (GaltaVan.UI.UpdateUICommandEventHandler)Delegate.Remove(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mUpdateUICommand, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
        }

        /// <summary>
        /// Forwards the command to ProcessUICommand subscribers and returns their Handled flag;
        /// with no subscribers the command counts as unhandled.
        /// </summary>
        bool GaltaVan.UI.IUICommandListener.ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
        {
            if (mProcessUICommand != null)
            {
                GaltaVan.UI.ProcessUICommandEventArgs e = new GaltaVan.UI.ProcessUICommandEventArgs(command, state);
                mProcessUICommand(this, e);
                return e.Handled;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the Handled flag set by UpdateUICommand subscribers, or false when there are
        /// none.
        /// </summary>
        bool GaltaVan.UI.IUICommandListener.UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
        {
            if (mUpdateUICommand != null)
            {
                GaltaVan.UI.UpdateUICommandEventArgs e = new GaltaVan.UI.UpdateUICommandEventArgs(command, updater);
                mUpdateUICommand(this, e);
                return e.Handled;
            }
            return false;
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReferersControl));
            this.mTreeList = new ReferersTreeList();
            this.mTypeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.mInstanceColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.mFieldOrMethodCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.selectedImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.stateImageList = new DevExpress.Utils.ImageCollection(this.components);
            this.mOnlyIncludeROotReferersCheckBox = new System.Windows.Forms.CheckBox();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mTreeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectedImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stateImageList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // mTreeList
            // 
            this.mTreeList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.mTreeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.mTypeColumn,
            this.mInstanceColumn,
            this.mFieldOrMethodCol});
            this.mTreeList.HeaderPanelBackColor = System.Drawing.SystemColors.Control;
            this.mTreeList.HeaderPanelBorderColor = System.Drawing.SystemColors.ControlDark;
            this.mTreeList.Location = new System.Drawing.Point(0, 22);
            this.mTreeList.Name = "mTreeList";
            this.mTreeList.OptionsBehavior.AllowExpandOnDblClick = false;
            this.mTreeList.OptionsBehavior.Editable = false;
            this.mTreeList.OptionsBehavior.PopulateServiceColumns = true;
            this.mTreeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.mTreeList.OptionsView.ShowIndicator = false;
            this.mTreeList.SelectImageList = this.selectedImageCollection;
            this.mTreeList.ShowBeforeCheckBoxes = true;
            this.mTreeList.Size = new System.Drawing.Size(371, 304);
            this.mTreeList.StateImageList = this.stateImageList;
            this.mTreeList.TabIndex = 6;
            this.mTreeList.StateSettings = null;
            this.mTreeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.OnSelectionChanged);
            this.mTreeList.GetStateImage += new DevExpress.XtraTreeList.GetStateImageEventHandler(this.mTreeList_GetStateImage);
            this.mTreeList.GetSelectImage += new DevExpress.XtraTreeList.GetSelectImageEventHandler(this.mTreeList_GetSelectImage);
            this.mTreeList.CompareNodeValues += new DevExpress.XtraTreeList.CompareNodeValuesEventHandler(this.mTreeList_CompareNodeValues);
            this.mTreeList.StructChanged += new System.EventHandler(this.OnFilterChanged);
            this.mTreeList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.mTreeList_CustomDrawNodeCell);
            // 
            // mTypeColumn
            // 
            this.mTypeColumn.Caption = "Instance/Field/Method";
            this.mTypeColumn.FieldName = "FieldOrMethod";
            this.mTypeColumn.MinWidth = 71;
            this.mTypeColumn.Name = "tcRefererFieldOrMethod";
            this.mTypeColumn.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.mTypeColumn.Visible = true;
            this.mTypeColumn.VisibleIndex = 1;
            this.mTypeColumn.Width = 125;
            // 
            // mInstanceColumn
            // 
            this.mInstanceColumn.Caption = "Instance";
            this.mInstanceColumn.FieldName = "Instance";
            this.mInstanceColumn.Name = "tcRefererInstance";
            this.mInstanceColumn.Width = 136;
            // 
            // mFieldOrMethodCol
            // 
            this.mFieldOrMethodCol.Caption = "Type";
            this.mFieldOrMethodCol.FieldName = "Type";
            this.mFieldOrMethodCol.MinWidth = 38;
            this.mFieldOrMethodCol.Name = "tcRefererType";
            this.mFieldOrMethodCol.Visible = true;
            this.mFieldOrMethodCol.VisibleIndex = 0;
            this.mFieldOrMethodCol.Width = 242;
            // 
            // selectedImageCollection
            // 
            this.selectedImageCollection.ImageSize = new System.Drawing.Size(12, 14);
            this.selectedImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("selectedImageCollection.ImageStream")));
            this.selectedImageCollection.TransparentColor = System.Drawing.Color.Magenta;
            this.selectedImageCollection.Images.SetKeyName(0, "ReferencedBy-12x14.png");
            // 
            // stateImageList
            // 
            this.stateImageList.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("stateImageList.ImageStream")));
            this.stateImageList.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // mOnlyIncludeROotReferersCheckBox
            // 
            this.mOnlyIncludeROotReferersCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource1, "OnlyIncludeRootReferers", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.mOnlyIncludeROotReferersCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.mOnlyIncludeROotReferersCheckBox.Location = new System.Drawing.Point(0, 0);
            this.mOnlyIncludeROotReferersCheckBox.Name = "mOnlyIncludeROotReferersCheckBox";
            this.mOnlyIncludeROotReferersCheckBox.Size = new System.Drawing.Size(252, 16);
            this.mOnlyIncludeROotReferersCheckBox.TabIndex = 5;
            this.mOnlyIncludeROotReferersCheckBox.Text = "Only show instances included in root paths";
            // 
            // bindingSource1
            // 
            this.bindingSource1.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.ReferersPresenterSettings);
            // 
            // ReferersControl
            // 
            this.Controls.Add(this.mTreeList);
            this.Controls.Add(this.mOnlyIncludeROotReferersCheckBox);
            this.Name = "ReferersControl";
            this.Size = new System.Drawing.Size(371, 326);
            ((System.ComponentModel.ISupportInitialize)(this.mTreeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectedImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stateImageList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Tree list whose persisted settings are stored under the fixed name "ReferrersTree" and
        /// whose nodes are identified by the referer's NodeId object.
        /// </summary>
        private sealed class ReferersTreeList : SettingsTreeList
        {
            internal ReferersTreeList()
            {
            }

            public override string GetSettingsName(SettingsContext context)
            {
                return "ReferrersTree";
            }

            protected override object GetNodeId(TreeListNode node)
            {
                // Nodes without a RefNode have no id and return null.
                RefNode refNode = GetRefNode(node) as RefNode;
                if (refNode != null)
                    return refNode.Referer.NodeId;

                return null;
            }

            protected override string GetColumnCaption(string fieldName)
            {
                // Captions are looked up by field name in ColumnCaptions.
                return ColumnCaptions.GetCaption(fieldName);
            }

            protected override SettingsTreeList.NodeIdMode IdMode
            {
                get
                {
                    return SettingsTreeList.NodeIdMode.Object;
                }
            }
        }

        /// <summary>
        /// Tree node model. The root is built from a presenter list and has no Referer, while each
        /// child wraps one presenter and loads its own children from it on first request.
        /// </summary>
        private sealed class RefNode : IRefNode
        {
            private ReferersControl mOwner;

            internal RefdInstancePresenter Referer;

            /// <summary>
            /// For the root, this is the list given at construction; for other nodes it is null
            /// until GetChildRefNodes first creates the child presenters, and is cached after that.
            /// </summary>
            private IList<RefdInstancePresenter> mReferers;

            internal RefNode(ReferersControl owner, RefdInstancePresenter referer)
            {
                mOwner = owner;
                Referer = referer;
            }

            internal RefNode(ReferersControl owner, IList<RefdInstancePresenter> referers)
            {
                mOwner = owner;
                mReferers = referers;
            }

            public object GetColumnValue(string colName)
            {
                // The list-based root has no Referer and therefore no cell values.
                if (Referer == null)
                    return null;

                object value = null;
                // "Other" rows with an OtherRef show its type and text with an empty Instance
                // cell; without one, only the Instance cell shows the multiple-references text.
                if (Referer.IsOther)
                {
                    ReferersPresenter.OtherRef otherRef = Referer.OtherRef;
                    if (otherRef != null)
                    {
                        switch (colName)
                        {
                            case "Type":
                                value = otherRef.Type;
                                break;
                            case "Instance":
                                value = string.Empty;
                                break;
                            case "FieldOrMethod":
                                value = otherRef.Text;
                                break;
                        }
                    }
                    else if (colName == "Instance")
                        value = Resources.ReferersMultipleReferences;
                }
                else if (Referer.IsRoot)
                {
                    // Root referers show only the root type text; every other column stays null.
                    if (colName == "Type")
                        value = Resources.ReferersRootType;
                }
                else
                {
                    switch (colName)
                    {
                        case "Type":
                            value = Referer.TypeName;
                            break;
                        case "Instance":
                            value = Referer.Instance.InstanceId;
                            break;
                        case "FieldOrMethod":
                            // Builds the text as the invariant-culture instance id followed
                            // directly by FieldOrMethodName; for example, id 42 gives "42"
                            // followed by the name, with no separator added here.
                            value = Referer.Instance.InstanceId.ToString(null, CultureInfo.InvariantCulture) +
                                Referer.FieldOrMethodName;
                            break;
                    }
                }

                return value;
            }

            public IList<IRefNode> GetChildRefNodes()
            {
                // Child presenters are created once and cached, but new RefNode wrappers are built
                // on every call.
                if (mReferers == null)
                    mReferers = Referer.CreateChildRefPresenters();

                return mOwner.CreateRefNodes(mReferers);
            }

            public bool HasChildren()
            {
                // Before children are created, the answer comes from HasCachedRefs, so no child
                // presenters need to be built just to answer; afterwards it is the actual child
                // count.
                if (mReferers != null)
                    return mReferers.Count > 0;
                else
                    return Referer.HasCachedRefs;
            }
        }
    }
}

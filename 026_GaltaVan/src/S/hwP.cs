/*
 * A Windows Forms control that shows a tree of references in a DevExpress tree list, with columns
 * for field, type, instance, size, and held and reachable counts. Data comes in through p, which
 * stores the size tables and gives the tree a root ReferenceItem that wraps the given list. Each
 * ReferenceItem loads its child references lazily through NQ and wraps them through CreateItems
 * when the tree asks for them. Events from the inner tree (invalidation, focus change, layout
 * update) are raised again as this control's own events M, N and E. UI commands are passed to the
 * LP and U subscribers, and their Handled flag is returned. Selection can be saved and restored
 * with Oj and OM, and custom cell drawing dims, strikes out or adds an icon to rows based on
 * properties of each reference.
 */
namespace S
{
    using GaltaVan.Profiler.Memory;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.Data;
    using DevExpress.Utils;
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraEditors.ViewInfo;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Columns;
    using DevExpress.XtraTreeList.Nodes;
    using DevExpress.XtraTreeList.StyleFormatConditions;
    using GaltaVan;
    using GaltaVan.Collections;
    using GaltaVan.Drawing;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.UI;
    using System.Drawing;

    internal sealed partial class hwP : DK, hwr, Df, Q.Ku, IUICommandListener
    {
        private IDictionary<TypeInstanceId, ExtendedSize> instanceSizes;
        private M.Il<TypeInstanceId, ExtendedSize> sizeLookup;
        private bool optionFlag;
        /// <summary>
        /// Backing field for f; also read during cell drawing to decide whether the Instance column
        /// gets an icon.
        /// </summary>
        private bool showWraps;
        private ToolTipController toolTipController;
        /// <summary>
        /// Created on first use by StrikeoutFont and reused for every struck-out cell after that.
        /// </summary>
        private Font strikeoutFont;
        /// <summary>
        /// Backing delegate for event M; it is invoked when the inner tree raises its L event.
        /// </summary>
        private EventHandler treeChangedHandler;
        /// <summary>
        /// Backing delegate for event N; it receives the inner tree's focus-change arguments
        /// unchanged.
        /// </summary>
        private EventHandler focusedNodeChangedHandler;
        /// <summary>
        /// Backing delegate for event E; it is invoked from the inner tree's LayoutUpdated event.
        /// </summary>
        private EventHandler layoutUpdatedHandler;
        private ProcessUICommandEventHandler processCommandHandler;
        private UpdateUICommandEventHandler updateCommandHandler;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbxIncludeHeldOnly;
        private ReferencesTreeList treeRefs;
        private DevExpress.XtraTreeList.Columns.TreeListColumn FieldCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn TypeInstanceCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn TypeCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn SizeCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn HeldSizeCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn HeldCountCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn ReachableCountCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn ReachableSizeCol;
        private DevExpress.Utils.ImageCollection TreeImages;
        private DevExpress.Utils.ImageCollection SelectImages;
        private System.Windows.Forms.BindingSource bsSettings;
        /// <summary>
        /// Static, so it is built once on first use and shared by every instance of this control.
        /// </summary>
        private static Converter<TreeListNode, hNq> nodeToReference;
        /// <summary>
        /// Static tooltip key provider, built on the first yd call and shared by all instances.
        /// </summary>
        private static Dz instanceKeyProvider;

        /// <summary>
        /// InitializeComponent must run first because it creates treeRefs, which the next two calls
        /// configure.
        /// </summary>
        public hwP()
        {
            InitializeComponent();
            this.treeRefs.IX(hrM.M, hCz.H);
            this.treeRefs.Ok(hrM.Y);
        }

        /// <summary>
        /// Besides disposing designer components, this unhooks yL from the tooltip controller
        /// obtained in yd, so the controller no longer holds a delegate pointing at this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (this.toolTipController != null)
                {
                    this.toolTipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler(this.yL);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Built from the control's Font at first access and cached, so later changes to Font do
        /// not reach the struck-out cells.
        /// </summary>
        private Font StrikeoutFont
        {
            get
            {
                if (this.strikeoutFont == null)
                {
                    this.strikeoutFont = new Font(this.Font, FontStyle.Strikeout);
                }

                return this.strikeoutFont;
            }
        }

        /// <summary>
        /// The add and remove accessors update the delegate without a lock: they combine or remove
        /// against a snapshot and retry if CompareExchange finds that another thread replaced the
        /// field in the meantime.
        /// </summary>
        public event EventHandler M
        {
            add
            {
                EventHandler eventHandler = this.treeChangedHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.treeChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = this.treeChangedHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.treeChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
        }

        /// <summary>
        /// Same lock-free add and remove pattern as M; it is raised from
        /// treeRefs_FocusedNodeChanged.
        /// </summary>
        public event EventHandler N
        {
            add
            {
                EventHandler eventHandler = this.focusedNodeChangedHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.focusedNodeChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = this.focusedNodeChangedHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.focusedNodeChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
        }

        /// <summary>
        /// Loads a new set of references into the tree. With keepSelection, the current selection
        /// is read before the root is replaced and applied again afterwards, so it can outlast the
        /// reload. A null list becomes an empty array, which means the root always has a non-null
        /// child list and aX reports false for it instead of touching its null Reference. Example:
        /// three references with keepSelection true give a saved selection, a root whose aO wraps
        /// three items, and then the saved selection restored.
        /// </summary>
        public void p(IList<hNq> references, IDictionary<TypeInstanceId, ExtendedSize> sizes, M.Il<TypeInstanceId, ExtendedSize> lookup, bool keepSelection)
        {
            hfq selection = null;
            if (keepSelection)
            {
                selection = this.treeRefs.Oj();
            }

            this.sizeLookup = lookup;
            this.instanceSizes = sizes;
            ((hoz)this.treeRefs).r = new ReferenceItem(this, references ?? ArrayUtilities<hNq>.Empty);
            if (selection != null)
            {
                this.treeRefs.OM(selection);
            }
        }

        /// <summary>
        /// Maps the nodes returned by Hj to their references. Each node's Tag is cast directly to
        /// ReferenceItem, so every node in that set is expected to carry one.
        /// </summary>
        public hNq[] aM()
        {
            TreeListNode[] nodes = this.treeRefs.Hj();
            if (nodeToReference == null)
            {
                nodeToReference = new Converter<TreeListNode, hNq>(GetReference);
            }
            return Array.ConvertAll(
                nodes,
                nodeToReference);
        }

        private static hNq GetReference(TreeListNode node)
        {
            return ((ReferenceItem)node.Tag).Reference;
        }

        /// <summary>
        /// Supplies the tooltip key for a row. It returns a key only when the tag is a
        /// ReferenceItem whose Reference and its V are both non-null; the root item has a null
        /// Reference, so it yields null.
        /// </summary>
        private static hhN GetInstanceKey(object tag)
        {
            ReferenceItem item = tag as ReferenceItem;
            hNq reference = item != null ? item.Reference : null;
            if (reference != null && reference.V != null)
            {
                return new hhN { F = item.Reference.V.InstanceId };
            }

            return null;
        }

        /// <summary>
        /// Plain stored flag; the getter and setter do nothing else with it.
        /// </summary>
        public bool b
        {
            get
            {
                return this.optionFlag;
            }

            set
            {
                this.optionFlag = value;
            }
        }

        /// <summary>
        /// True when at least one of the held columns is visible. Both held columns start hidden
        /// because InitializeComponent never sets them Visible.
        /// </summary>
        public bool k
        {
            get
            {
                return this.HeldCountCol.Visible || this.HeldSizeCol.Visible;
            }
        }

        /// <summary>
        /// True when at least one of the reachable columns is visible; both start hidden as well.
        /// </summary>
        public bool d
        {
            get
            {
                return this.ReachableCountCol.Visible || this.ReachableSizeCol.Visible;
            }
        }

        UICommandBindingCollection hwr.a
        {
            get { return UICommandManager.GetCommandBindings(this); }
        }

        public event EventHandler E
        {
            add
            {
                EventHandler eventHandler = this.layoutUpdatedHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.layoutUpdatedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = this.layoutUpdatedHandler;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.layoutUpdatedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
        }

        public void aG()
        {
            this.treeRefs.aw();
        }

        /// <summary>
        /// Sizes the array from Count and fills it in enumeration order, giving each wrapper this
        /// control as its owner. An empty list yields an empty array, and a new array is built on
        /// every call.
        /// </summary>
        private ReferenceItem[] CreateItems(IList<hNq> references)
        {
            ReferenceItem[] items = new ReferenceItem[references.Count];
            int index = 0;
            foreach (hNq reference in references)
            {
                items[index++] = new ReferenceItem(this, reference);
            }

            return items;
        }

        /// <summary>
        /// The getter uses "as", so when the binding source holds a Type instead of a settings
        /// object, as it does after assigning null or before any assignment, it returns null.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ReferencesPresenterSettings s
        {
            get
            {
                return this.bsSettings.DataSource as ReferencesPresenterSettings;
            }

            set
            {
                this.bsSettings.DataSource = (object)value ?? typeof(ReferersPresenterSettings);
            }
        }

        /// <summary>
        /// Returns the reference behind the focused row, or null when no row has focus or the row's
        /// tag is not a ReferenceItem.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public hNq g
        {
            get
            {
                TreeListNode node = this.treeRefs.FocusedNode;
                if (node != null)
                {
                    ReferenceItem item = node.Tag as ReferenceItem;
                    if (item != null)
                    {
                        return item.Reference;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Acts only when the value actually changes. It switches the caption text and invalidates
        /// the tree so cell drawing runs again with or without the Instance-column icons.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool f
        {
            get
            {
                return this.showWraps;
            }

            set
            {
                if (this.showWraps != value)
                {
                    this.showWraps = value;

                    if (this.showWraps)
                    {
                        this.Text = "References/Wraps";
                        this.TypeCol.Caption = "Type/Resource";
                    }
                    else
                    {
                        this.Text = "References";
                        this.TypeCol.Caption = "Type";
                    }

                    this.treeRefs.Invalidate();
                }
            }
        }

        /// <summary>
        /// Changing the value sets the tree's showField and calls aV. showField also picks the
        /// layout key that qp returns.
        /// </summary>
        public bool l
        {
            get
            {
                return this.treeRefs.showField;
            }

            set
            {
                if (this.treeRefs.showField != value)
                {
                    this.treeRefs.showField = value;
                    this.treeRefs.aV();
                }
            }
        }

        /// <summary>
        /// Designer-generated setup. A format condition strikes out Field cells whose Hidden value
        /// is true, and the checkbox's Checked property is bound to OnlyIncludeHeldInstances with
        /// updates on every property change. The held and reachable columns are added but left
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition styleFormatCondition = new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(hwP));
            this.FieldCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.cbxIncludeHeldOnly = new System.Windows.Forms.CheckBox();
            this.bsSettings = new System.Windows.Forms.BindingSource(this.components);
            this.treeRefs = new ReferencesTreeList();
            this.TypeInstanceCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.TypeCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.SizeCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.HeldSizeCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.HeldCountCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.ReachableCountCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.ReachableSizeCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.SelectImages = new DevExpress.Utils.ImageCollection(this.components);
            this.TreeImages = new DevExpress.Utils.ImageCollection(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.bsSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeRefs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SelectImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TreeImages)).BeginInit();
            this.SuspendLayout();
            // 
            // FieldCol
            // 
            this.FieldCol.Caption = "Field";
            this.FieldCol.FieldName = "Field";
            this.FieldCol.Fixed = DevExpress.XtraTreeList.Columns.FixedStyle.Left;
            this.FieldCol.MinWidth = 71;
            this.FieldCol.Name = "gcReferencesField";
            this.FieldCol.Visible = true;
            this.FieldCol.VisibleIndex = 0;
            this.FieldCol.Width = 162;
            // 
            // cbxIncludeHeldOnly
            // 
            this.cbxIncludeHeldOnly.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bsSettings, "OnlyIncludeHeldInstances", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.cbxIncludeHeldOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbxIncludeHeldOnly.Location = new System.Drawing.Point(0, 0);
            this.cbxIncludeHeldOnly.Name = "cbxIncludeHeldOnly";
            this.cbxIncludeHeldOnly.Size = new System.Drawing.Size(280, 21);
            this.cbxIncludeHeldOnly.TabIndex = 8;
            this.cbxIncludeHeldOnly.Text = "Only include held instances";
            // 
            // bsSettings
            // 
            this.bsSettings.DataSource = typeof(ReferencesPresenterSettings);
            // 
            // treeRefs
            // 
            this.treeRefs.d = true;
            this.treeRefs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.treeRefs.ColumnPanelRowHeight = 36;
            this.treeRefs.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.FieldCol,
            this.TypeInstanceCol,
            this.TypeCol,
            this.SizeCol,
            this.HeldSizeCol,
            this.HeldCountCol,
            this.ReachableCountCol,
            this.ReachableSizeCol});
            this.treeRefs.FixedLineWidth = 1;
            styleFormatCondition.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Strikeout);
            styleFormatCondition.Appearance.Options.UseFont = true;
            styleFormatCondition.Column = this.FieldCol;
            styleFormatCondition.Expression = "[Hidden] == True";
            this.treeRefs.FormatConditions.AddRange(new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition[] {
            styleFormatCondition});
            this.treeRefs.m = System.Drawing.SystemColors.Control;
            this.treeRefs.x = System.Drawing.SystemColors.ControlDark;
            this.treeRefs.Location = new System.Drawing.Point(0, 22);
            this.treeRefs.Name = "treeRefs";
            this.treeRefs.OptionsBehavior.AllowExpandOnDblClick = false;
            this.treeRefs.OptionsBehavior.Editable = false;
            this.treeRefs.OptionsBehavior.PopulateServiceColumns = true;
            this.treeRefs.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.treeRefs.OptionsView.ShowIndicator = false;
            this.treeRefs.SelectImageList = this.SelectImages;
            this.treeRefs.c = true;
            this.treeRefs.Size = new System.Drawing.Size(371, 304);
            this.treeRefs.StateImageList = this.TreeImages;
            this.treeRefs.TabIndex = 7;
            this.treeRefs.b = null;
            this.treeRefs.L += new System.EventHandler(this.treeRefs_Invalidated);
            this.treeRefs.GetStateImage += new DevExpress.XtraTreeList.GetStateImageEventHandler(this.yc);
            this.treeRefs.GetSelectImage += new DevExpress.XtraTreeList.GetSelectImageEventHandler(this.yo);
            this.treeRefs.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeRefs_FocusedNodeChanged);
            this.treeRefs.CompareNodeValues += new DevExpress.XtraTreeList.CompareNodeValuesEventHandler(this.yE);
            this.treeRefs.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.treeRefs_CustomDrawNodeCell);
            this.treeRefs.LayoutUpdated += new System.EventHandler(this.treeRefs_LayoutUpdated);
            // 
            // TypeInstanceCol
            // 
            this.TypeInstanceCol.Caption = "Instance";
            this.TypeInstanceCol.FieldName = "Instance";
            this.TypeInstanceCol.Name = "gcReferencesInstance";
            this.TypeInstanceCol.Visible = true;
            this.TypeInstanceCol.VisibleIndex = 2;
            this.TypeInstanceCol.Width = 58;
            // 
            // TypeCol
            // 
            this.TypeCol.Caption = "Type";
            this.TypeCol.FieldName = "Type";
            this.TypeCol.Name = "gcReferencesType";
            this.TypeCol.Visible = true;
            this.TypeCol.VisibleIndex = 1;
            this.TypeCol.Width = 49;
            // 
            // SizeCol
            // 
            this.SizeCol.AppearanceCell.Options.UseTextOptions = true;
            this.SizeCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.SizeCol.AppearanceHeader.Options.UseTextOptions = true;
            this.SizeCol.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.SizeCol.Caption = "Instance bytes";
            this.SizeCol.FieldName = "Size";
            this.SizeCol.Format.FormatString = "N0";
            this.SizeCol.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.SizeCol.Name = "gcReferencesSize";
            this.SizeCol.Visible = true;
            this.SizeCol.VisibleIndex = 3;
            this.SizeCol.Width = 63;
            // 
            // HeldSizeCol
            // 
            this.HeldSizeCol.AppearanceCell.Options.UseTextOptions = true;
            this.HeldSizeCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.HeldSizeCol.AppearanceHeader.Options.UseTextOptions = true;
            this.HeldSizeCol.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.HeldSizeCol.Caption = "Held bytes";
            this.HeldSizeCol.FieldName = "HeldBytesCount";
            this.HeldSizeCol.Format.FormatString = "N0";
            this.HeldSizeCol.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.HeldSizeCol.Name = "gcReferencesHeldBytes";
            this.HeldSizeCol.Visible = true;
            this.HeldSizeCol.VisibleIndex = 4;
            this.HeldSizeCol.Width = 57;
            // 
            // HeldCountCol
            // 
            this.HeldCountCol.AppearanceCell.Options.UseTextOptions = true;
            this.HeldCountCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.HeldCountCol.AppearanceHeader.Options.UseTextOptions = true;
            this.HeldCountCol.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.HeldCountCol.Caption = "Held instances";
            this.HeldCountCol.FieldName = "HeldInstancesCount";
            this.HeldCountCol.Format.FormatString = "N0";
            this.HeldCountCol.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.HeldCountCol.Name = "gcReferencesHeldInstances";
            this.HeldCountCol.Width = 40;
            // 
            // ReachableCountCol
            // 
            this.ReachableCountCol.AppearanceCell.Options.UseTextOptions = true;
            this.ReachableCountCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.ReachableCountCol.AppearanceHeader.Options.UseTextOptions = true;
            this.ReachableCountCol.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.ReachableCountCol.Caption = "Reachable instances";
            this.ReachableCountCol.FieldName = "ReachableInstancesCount";
            this.ReachableCountCol.Format.FormatString = "N0";
            this.ReachableCountCol.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.ReachableCountCol.Name = "gcReferencesReachableInstances";
            this.ReachableCountCol.Width = 41;
            // 
            // ReachableSizeCol
            // 
            this.ReachableSizeCol.AppearanceCell.Options.UseTextOptions = true;
            this.ReachableSizeCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.ReachableSizeCol.AppearanceHeader.Options.UseTextOptions = true;
            this.ReachableSizeCol.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.ReachableSizeCol.Caption = "Reachable bytes";
            this.ReachableSizeCol.FieldName = "ReachableBytesCount";
            this.ReachableSizeCol.Format.FormatString = "N0";
            this.ReachableSizeCol.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.ReachableSizeCol.Name = "gcReferencesReachableBytes";
            this.ReachableSizeCol.Width = 42;
            // 
            // SelectImages
            // 
            this.SelectImages.ImageSize = new System.Drawing.Size(12, 14);
            this.SelectImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("KP.ImageStream")));
            this.SelectImages.TransparentColor = System.Drawing.Color.Magenta;
            this.SelectImages.Images.SetKeyName(0, "References-12x14.png");
            // 
            // TreeImages
            // 
            this.TreeImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("KB.ImageStream")));
            this.TreeImages.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // hwP
            // 
            this.Controls.Add(this.cbxIncludeHeldOnly);
            this.Controls.Add(this.treeRefs);
            this.Name = "hwP";
            this.Size = new System.Drawing.Size(371, 326);
            ((System.ComponentModel.ISupportInitialize)(this.bsSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeRefs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SelectImages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TreeImages)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A null selection is ignored; otherwise the inner state S saved by aK is applied to the
        /// tree.
        /// </summary>
        public void MC(hNe selection)
        {
            if (selection != null)
            {
                this.treeRefs.OM(selection.S);
            }
        }

        /// <summary>
        /// Captures the tree's current selection so a later MC call can restore it.
        /// </summary>
        public hNe aK()
        {
            return new hNe(this.treeRefs.Oj());
        }

        /// <summary>
        /// Registers GetInstanceKey as the tooltip key source for the Instance column and keeps the
        /// controller, so Dispose can detach the yL handler added here.
        /// </summary>
        internal void yd(DJ toolTips)
        {
            if (instanceKeyProvider == null)
            {
                instanceKeyProvider = new Dz(GetInstanceKey);
            }

            toolTips.mI(this.TypeInstanceCol, instanceKeyProvider);
            this.toolTipController = toolTips.a;
            this.toolTipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler(this.yL);
        }

        /// <summary>
        /// Cell colour is set to ControlDark only when the cell is neither disabled nor selected
        /// and its node is not focused, so highlight colours stay intact. A reference whose B is
        /// true is always struck out. With wraps shown, the Instance cell gets an icon chosen by
        /// whether V is set, and the text is drawn to its right. Example: bounds Left 100 and Width
        /// 80 with a 16-pixel-wide image give text starting at 119 with width 61. Setting Handled
        /// stops the default drawing; a null image leaves the default drawing in place.
        /// </summary>
        private void treeRefs_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            ReferenceItem item = e.Node.Tag as ReferenceItem;
            if (item != null)
            {
                hNq reference = item.Reference;
                ObjectState state = e.EditViewInfo.State;
                if (reference.R != null && (state & (ObjectState.Disabled | ObjectState.Selected)) == 0 && !e.Node.Focused)
                {
                    e.Appearance.ForeColor = SystemColors.ControlDark;
                }

                if (reference.B)
                {
                    e.Appearance.Font = this.StrikeoutFont;

                    if ((state & (ObjectState.Disabled | ObjectState.Selected)) == 0 && !e.Node.Focused)
                    {
                        e.Appearance.ForeColor = SystemColors.ControlDark;
                    }
                }

                if (this.showWraps && e.Column == this.TypeInstanceCol)
                {
                    Bitmap image = null;
                    if (item.Reference.V != null)
                    {
                        image = hPP.o;
                    }
                    else
                    {
                        image = hPP.I;
                    }

                    if (image != null)
                    {
                        StringFormat format = e.Appearance.TextOptions.GetStringFormat();
                        format.Trimming = StringTrimming.EllipsisCharacter;
                        e.Graphics.DrawImageUnscaled(image, e.Bounds.Left + 1, e.Bounds.Top + 1);
                        e.Cache.DrawString(e.CellText, e.Appearance.Font, e.Appearance.GetForeBrush(e.Cache), new Rectangle(e.Bounds.Left + image.Width + 3, e.Bounds.Top, e.Bounds.Width - image.Width - 3, e.Bounds.Height), format);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Lock-free add and remove, as in M; its subscribers receive commands through
        /// IUICommandListener.ProcessCommand.
        /// </summary>
        public event ProcessUICommandEventHandler LP
        {
            add
            {
                ProcessUICommandEventHandler processUICommandEventHandler = this.processCommandHandler;
                ProcessUICommandEventHandler processUICommandEventHandler2;
                do
                {
                    processUICommandEventHandler2 = processUICommandEventHandler;
                    ProcessUICommandEventHandler value2 = (ProcessUICommandEventHandler)System.Delegate.Combine(processUICommandEventHandler2, value);
                    processUICommandEventHandler = System.Threading.Interlocked.CompareExchange(ref this.processCommandHandler, value2, processUICommandEventHandler2);
                }
                while ((object)processUICommandEventHandler != (object)processUICommandEventHandler2);
            }
            remove
            {
                ProcessUICommandEventHandler processUICommandEventHandler = this.processCommandHandler;
                ProcessUICommandEventHandler processUICommandEventHandler2;
                do
                {
                    processUICommandEventHandler2 = processUICommandEventHandler;
                    ProcessUICommandEventHandler value2 = (ProcessUICommandEventHandler)System.Delegate.Remove(processUICommandEventHandler2, value);
                    processUICommandEventHandler = System.Threading.Interlocked.CompareExchange(ref this.processCommandHandler, value2, processUICommandEventHandler2);
                }
                while ((object)processUICommandEventHandler != (object)processUICommandEventHandler2);
            }
        }

        /// <summary>
        /// Lock-free add and remove, as in M; its subscribers receive update requests through
        /// IUICommandListener.UpdateCommand.
        /// </summary>
        public event UpdateUICommandEventHandler U
        {
            add
            {
                UpdateUICommandEventHandler updateUICommandEventHandler = this.updateCommandHandler;
                UpdateUICommandEventHandler updateUICommandEventHandler2;
                do
                {
                    updateUICommandEventHandler2 = updateUICommandEventHandler;
                    UpdateUICommandEventHandler value2 = (UpdateUICommandEventHandler)System.Delegate.Combine(updateUICommandEventHandler2, value);
                    updateUICommandEventHandler = System.Threading.Interlocked.CompareExchange(ref this.updateCommandHandler, value2, updateUICommandEventHandler2);
                }
                while ((object)updateUICommandEventHandler != (object)updateUICommandEventHandler2);
            }
            remove
            {
                UpdateUICommandEventHandler updateUICommandEventHandler = this.updateCommandHandler;
                UpdateUICommandEventHandler updateUICommandEventHandler2;
                do
                {
                    updateUICommandEventHandler2 = updateUICommandEventHandler;
                    UpdateUICommandEventHandler value2 = (UpdateUICommandEventHandler)System.Delegate.Remove(updateUICommandEventHandler2, value);
                    updateUICommandEventHandler = System.Threading.Interlocked.CompareExchange(ref this.updateCommandHandler, value2, updateUICommandEventHandler2);
                }
                while ((object)updateUICommandEventHandler != (object)updateUICommandEventHandler2);
            }
        }

        /// <summary>
        /// With no subscribers this returns false, meaning not handled; otherwise it returns
        /// whatever Handled value the subscribers leave in the arguments.
        /// </summary>
        bool IUICommandListener.ProcessCommand(UICommand command, CommandState state)
        {
            if (this.processCommandHandler != null)
            {
                ProcessUICommandEventArgs args = new ProcessUICommandEventArgs(command, state);
                this.processCommandHandler(this, args);
                return args.Handled;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as ProcessCommand: false without subscribers, otherwise the Handled flag
        /// the subscribers set.
        /// </summary>
        bool IUICommandListener.UpdateCommand(UICommand command, CommandUpdater updater)
        {
            if (this.updateCommandHandler != null)
            {
                UpdateUICommandEventArgs args = new UpdateUICommandEventArgs(command, updater);
                this.updateCommandHandler(this, args);
                return args.Handled;
            }
            return false;
        }

        /// <summary>
        /// Raises E again with this control as sender, so listeners never see the inner tree.
        /// </summary>
        private void treeRefs_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.layoutUpdatedHandler != null)
            {
                this.layoutUpdatedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises M again with this control as sender whenever the inner tree raises L.
        /// </summary>
        private void treeRefs_Invalidated(object sender, EventArgs e)
        {
            if (this.treeChangedHandler != null)
            {
                this.treeChangedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passes the tree's own focus-change arguments on to N, but with this control as sender.
        /// </summary>
        private void treeRefs_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (this.focusedNodeChangedHandler != null)
            {
                this.focusedNodeChangedHandler(this, e);
            }
        }

        /// <summary>
        /// Tree list specialised for reference items. It creates ReferenceNode rows, sorts the
        /// numeric columns largest first by default, and picks a layout key based on whether the
        /// Field column is shown.
        /// </summary>
        private sealed class ReferencesTreeList : hoz
        {
            internal bool showField = true;

            /// <summary>
            /// Gives the tree the L value of the node's reference, or null for nodes without a
            /// ReferenceItem tag.
            /// </summary>
            protected override object qX(TreeListNode node)
            {
                ReferenceItem item = node.Tag as ReferenceItem;
                if (item != null)
                {
                    return item.Reference.L;
                }

                return null;
            }

            protected override hoz.ixt V
            {
                get
                {
                    return hoz.ixt.L;
                }
            }

            /// <summary>
            /// The five numeric field names start in descending order so the largest values come
            /// first; any other field uses the base default.
            /// </summary>
            protected internal override ColumnSortOrder SC(string fieldName)
            {
                if (fieldName == "Size" || fieldName == "HeldBytesCount" || fieldName == "HeldInstancesCount" || fieldName == "ReachableInstancesCount" || fieldName == "ReachableBytesCount")
                {
                    return ColumnSortOrder.Descending;
                }

                return base.SC(fieldName);
            }

            protected override string SD(string fieldName)
            {
                return xg.uu(fieldName);
            }

            /// <summary>
            /// Returns one of two layout keys, chosen only by showField.
            /// </summary>
            public override string qp(u.GL context)
            {
                if (!this.showField)
                {
                    return "ReferencesTreeNoField";
                }

                return "ReferencesTree";
            }

            /// <summary>
            /// Every node the tree creates is a ReferenceNode, which stores the tag it is given.
            /// </summary>
            protected override TreeListNode CreateNode(int nodeId, TreeListNodes owner, object tag)
            {
                return new ReferenceNode(nodeId, owner, tag);
            }
        }

        private sealed class ReferenceNode : TreeListNode
        {
            internal ReferenceNode(int nodeId, TreeListNodes owner, object tag)
                : base(nodeId, owner)
            {
                this.Tag = tag;
            }

            public override string GetDisplayText(object columnId)
            {
                return base.GetDisplayText(columnId);
            }
        }

        /// <summary>
        /// Adapter between hNq and the tree. A root item is built from a ready list and has a null
        /// Reference. A child item is built from one reference and fetches its own children on
        /// first demand.
        /// </summary>
        private sealed class ReferenceItem : hwt
        {
            /// <summary>
            /// Used only to call CreateItems, so child wrappers share the same owner.
            /// </summary>
            private hwP owner;
            internal hNq Reference;
            private IList<hNq> children;

            internal ReferenceItem(hwP owner, hNq reference)
            {
                this.owner = owner;
                this.Reference = reference;
            }

            internal ReferenceItem(hwP owner, IList<hNq> children)
            {
                this.owner = owner;
                this.children = children;
            }

            /// <summary>
            /// The first call on a child item fetches NQ and caches the list. Every call then
            /// builds a fresh wrapper array from that cached list.
            /// </summary>
            public IList<hwt> aO()
            {
                if (this.children == null)
                {
                    this.children = this.Reference.NQ();
                }

                return this.owner.CreateItems(this.children);
            }

            /// <summary>
            /// Once the children are known, the answer comes from their count, so an empty root
            /// gives false. Before that, it asks the reference's T, which avoids fetching the
            /// children just to draw an expand button.
            /// </summary>
            public bool aX()
            {
                if (this.children != null)
                {
                    return this.children.Count > 0;
                }

                return this.Reference.T;
            }
        }
    }
}

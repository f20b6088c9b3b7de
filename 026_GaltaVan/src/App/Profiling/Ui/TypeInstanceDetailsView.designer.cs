namespace App.Profiling.Ui
{
    partial class TypeInstanceDetailsView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraBars.Docking.ControlContainer fillDockPanel1_Container;
            DockPanelBase dockPanel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeInstanceDetailsView));
            this.instanceDetailsView = new GraphView();
            this.fieldsDockPanel = new DockPanelBase();
            this.fieldsDockPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.fieldValuesTree = new FieldValuesTree();
            this.namespaceColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.valueColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.typeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.showHexCheckBox = new System.Windows.Forms.CheckBox();
            this.referencesPanel = new DockPanelBase();
            this.rbPanel = new DockPanelBase();
            this.rbPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rbPresenter = new ReferencesView();
            this.cPanel = new DockPanelBase();
            this.cPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.cPresenter = new CallStackList();
            this.infoControl = new InfoControl();
            this.rootPathNavigator = new InstanceNavigator();
            this.rootPathGroupBox = new System.Windows.Forms.GroupBox();
            this.rootPathPanel = new System.Windows.Forms.Panel();
            this.rootPathProgress = new DevExpress.XtraEditors.ProgressBarControl();
            this.rootPathProgressLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPathProgressLink = new System.Windows.Forms.LinkLabel();
            this.rootPathGridControl = new RootPathsGrid();
            this.rootPathGridView = new GridViewBase();
            this.gcNavLeft = new DevExpress.XtraGrid.Columns.GridColumn();
            this.leftNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcNavRight = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rightNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.noNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.panelsFill = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.dockingController1 = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.controlContainer3 = new DevExpress.XtraEditors.XtraUserControl();
            this.panelContainer1 = new DockPanelBase();
            this.instanceGraphPanel = new DockPanelBase();
            this.instanceGraphPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.instanceGraphLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPanel = new DockPanelBase();
            this.rootPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.panelContainer3 = new DockPanelBase();
            fillDockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            dockPanel1 = new DockPanelBase();
            fillDockPanel1_Container.SuspendLayout();
            dockPanel1.SuspendLayout();
            this.fieldsDockPanel.SuspendLayout();
            this.fieldsDockPanel_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            this.referencesPanel.SuspendLayout();
            this.rbPanel.SuspendLayout();
            this.rbPanel_Container.SuspendLayout();
            this.cPanel.SuspendLayout();
            this.cPanel_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cPresenter)).BeginInit();
            this.rootPathGroupBox.SuspendLayout();
            this.rootPathPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathProgress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelsFill)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockingController1)).BeginInit();
            this.controlContainer3.SuspendLayout();
            this.panelContainer1.SuspendLayout();
            this.instanceGraphPanel.SuspendLayout();
            this.instanceGraphPanel_Container.SuspendLayout();
            this.rootPanel.SuspendLayout();
            this.rootPanel_Container.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillDockPanel1_Container
            // 
            fillDockPanel1_Container.Controls.Add(this.instanceDetailsView);
            fillDockPanel1_Container.Location = new System.Drawing.Point(0, 0);
            fillDockPanel1_Container.Name = "fillDockPanel1_Container";
            fillDockPanel1_Container.Padding = new System.Windows.Forms.Padding(8);
            fillDockPanel1_Container.Size = new System.Drawing.Size(635, 594);
            fillDockPanel1_Container.TabIndex = 0;
            // 
            // instanceDetailsView
            // 
            this.instanceDetailsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceDetailsView.Location = new System.Drawing.Point(8, 8);
            this.instanceDetailsView.Name = "instanceDetailsView";
            this.instanceDetailsView.Size = new System.Drawing.Size(619, 578);
            this.instanceDetailsView.TabIndex = 8;
            // 
            // dockPanel1
            // 
            dockPanel1.ActiveChild = this.fieldsDockPanel;
            dockPanel1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            dockPanel1.Appearance.Options.UseBackColor = true;
            dockPanel1.Controls.Add(this.referencesPanel);
            dockPanel1.Controls.Add(this.rbPanel);
            dockPanel1.Controls.Add(this.fieldsDockPanel);
            dockPanel1.Controls.Add(this.cPanel);
            dockPanel1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            dockPanel1.FloatVertical = true;
            dockPanel1.ID = new System.Guid("02f3633f-6085-477c-84d1-90639aabc1c7");
            dockPanel1.Location = new System.Drawing.Point(669, 0);
            dockPanel1.Name = "panelContainer1";
            dockPanel1.OriginalSize = new System.Drawing.Size(641, 200);
            dockPanel1.Size = new System.Drawing.Size(641, 639);
            dockPanel1.Tabbed = true;
            // 
            // fieldsDockPanel
            // 
            this.fieldsDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.fieldsDockPanel.Appearance.Options.UseBackColor = true;
            this.fieldsDockPanel.Controls.Add(this.fieldsDockPanel_Container);
            this.fieldsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.fieldsDockPanel.ID = new System.Guid("9809151a-0f05-4edb-b94b-cd4d15f6d05f");
            this.fieldsDockPanel.Location = new System.Drawing.Point(3, 21);
            this.fieldsDockPanel.Name = "fieldsDockPanel";
            this.fieldsDockPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.fieldsDockPanel.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.fieldsDockPanel.SavedIndex = 2;
            this.fieldsDockPanel.SavedTabbed = true;
            this.fieldsDockPanel.Size = new System.Drawing.Size(635, 594);
            this.fieldsDockPanel.Text = "Field values";
            // 
            // fieldsDockPanel_Container
            // 
            this.fieldsDockPanel_Container.Controls.Add(this.fieldValuesTree);
            this.fieldsDockPanel_Container.Controls.Add(this.showHexCheckBox);
            this.fieldsDockPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.fieldsDockPanel_Container.Name = "fieldsDockPanel_Container";
            this.fieldsDockPanel_Container.Padding = new System.Windows.Forms.Padding(8);
            this.fieldsDockPanel_Container.Size = new System.Drawing.Size(635, 594);
            this.fieldsDockPanel_Container.TabIndex = 0;
            // 
            // fieldValuesTree
            // 
            this.fieldValuesTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fieldValuesTree.CanShowHexValues = false;
            this.fieldValuesTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.namespaceColumn,
            this.valueColumn,
            this.typeColumn});
            this.fieldValuesTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fieldValuesTree.HideSelection = true;
            this.fieldValuesTree.FocusBorderStyle = AppServices.FocusBorderStyle.None;
            this.fieldValuesTree.LastFocusedNodeBackColor = System.Drawing.SystemColors.Control;
            this.fieldValuesTree.LastFocusedNodeBorderColor = System.Drawing.SystemColors.ControlDark;
            this.fieldValuesTree.HotTrackFocusColors = true;
            this.fieldValuesTree.Location = new System.Drawing.Point(8, 8);
            this.fieldValuesTree.Name = "fieldValuesTree";
            this.fieldValuesTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.fieldValuesTree.OptionsBehavior.Editable = false;
            this.fieldValuesTree.OptionsMenu.EnableFooterMenu = false;
            this.fieldValuesTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.fieldValuesTree.OptionsView.ShowIndicator = false;
            this.fieldValuesTree.SelectImageList = this.imageCollection1;
            this.fieldValuesTree.Size = new System.Drawing.Size(619, 560);
            this.fieldValuesTree.TabIndex = 5;
            this.fieldValuesTree.TreeViewSorter = null;
            // 
            // namespaceColumn
            // 
            this.namespaceColumn.Caption = "Name";
            this.namespaceColumn.FieldName = "Name";
            this.namespaceColumn.MinWidth = 63;
            this.namespaceColumn.Name = "treeListColumn1";
            this.namespaceColumn.OptionsColumn.AllowMove = false;
            this.namespaceColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.namespaceColumn.OptionsColumn.AllowSort = false;
            this.namespaceColumn.Visible = true;
            this.namespaceColumn.VisibleIndex = 0;
            // 
            // valueColumn
            // 
            this.valueColumn.Caption = "Value";
            this.valueColumn.FieldName = "Value";
            this.valueColumn.Name = "treeListColumn2";
            this.valueColumn.OptionsColumn.AllowMove = false;
            this.valueColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.valueColumn.OptionsColumn.AllowSort = false;
            this.valueColumn.Visible = true;
            this.valueColumn.VisibleIndex = 1;
            // 
            // typeColumn
            // 
            this.typeColumn.Caption = "Type";
            this.typeColumn.FieldName = "Type";
            this.typeColumn.Name = "treeListColumn3";
            this.typeColumn.OptionsColumn.AllowMove = false;
            this.typeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.typeColumn.OptionsColumn.AllowSort = false;
            this.typeColumn.Visible = true;
            this.typeColumn.VisibleIndex = 2;
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            this.imageCollection1.TransparentColor = System.Drawing.Color.Magenta;
            this.imageCollection1.Images.SetKeyName(13, "static.png");
            // 
            // showHexCheckBox
            // 
            this.showHexCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.showHexCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showHexCheckBox.Location = new System.Drawing.Point(8, 568);
            this.showHexCheckBox.Name = "showHexCheckBox";
            this.showHexCheckBox.Size = new System.Drawing.Size(619, 18);
            this.showHexCheckBox.TabIndex = 4;
            this.showHexCheckBox.Text = "Show hexadecimal values";
            this.showHexCheckBox.CheckedChanged += new System.EventHandler(this.fieldListView_CheckedChanged);
            // 
            // referencesPanel
            // 
            this.referencesPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencesPanel.Appearance.Options.UseBackColor = true;
            this.referencesPanel.Controls.Add(fillDockPanel1_Container);
            this.referencesPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.referencesPanel.FloatVertical = true;
            this.referencesPanel.ID = new System.Guid("da857fca-4807-4ce2-a0d0-7749fd076410");
            this.referencesPanel.Location = new System.Drawing.Point(3, 21);
            this.referencesPanel.Name = "referencesPanel";
            this.referencesPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencesPanel.Size = new System.Drawing.Size(635, 594);
            this.referencesPanel.Text = "Referenced by";
            // 
            // rbPanel
            // 
            this.rbPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.rbPanel.Appearance.Options.UseBackColor = true;
            this.rbPanel.Controls.Add(this.rbPanel_Container);
            this.rbPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rbPanel.ID = new System.Guid("a3786b77-b6a3-4337-aa11-9456b1845e1b");
            this.rbPanel.Location = new System.Drawing.Point(3, 21);
            this.rbPanel.Name = "rbPanel";
            this.rbPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.rbPanel.Size = new System.Drawing.Size(635, 594);
            this.rbPanel.Text = "References";
            this.rbPanel.Click += new System.EventHandler(this.rbPanel_Click);
            // 
            // rbPanel_Container
            // 
            this.rbPanel_Container.Controls.Add(this.rbPresenter);
            this.rbPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.rbPanel_Container.Name = "rbPanel_Container";
            this.rbPanel_Container.Padding = new System.Windows.Forms.Padding(8);
            this.rbPanel_Container.Size = new System.Drawing.Size(635, 594);
            this.rbPanel_Container.TabIndex = 0;
            // 
            // rbPresenter
            // 
            this.rbPresenter.AutoSelectReference = false;
            this.rbPresenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbPresenter.HideSelection = true;
            this.rbPresenter.Location = new System.Drawing.Point(8, 8);
            this.rbPresenter.Name = "rbPresenter";
            this.rbPresenter.Size = new System.Drawing.Size(619, 578);
            this.rbPresenter.TabIndex = 8;
            // 
            // cPanel
            // 
            this.cPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.cPanel.Appearance.Options.UseBackColor = true;
            this.cPanel.Controls.Add(this.cPanel_Container);
            this.cPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.cPanel.FloatVertical = true;
            this.cPanel.ID = new System.Guid("6fccf197-af47-4520-b5eb-f40ff41cb732");
            this.cPanel.Location = new System.Drawing.Point(3, 21);
            this.cPanel.Name = "cPanel";
            this.cPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.cPanel.Size = new System.Drawing.Size(635, 594);
            this.cPanel.Text = "Allocation call stack";
            // 
            // cPanel_Container
            // 
            this.cPanel_Container.Controls.Add(this.cPresenter);
            this.cPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.cPanel_Container.Name = "cPanel_Container";
            this.cPanel_Container.Padding = new System.Windows.Forms.Padding(8);
            this.cPanel_Container.Size = new System.Drawing.Size(635, 594);
            this.cPanel_Container.TabIndex = 0;
            // 
            // cPresenter
            // 
            this.cPresenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cPresenter.AutoSelectReference = false;
            this.cPresenter.HorizontalScrollbar = true;
            this.cPresenter.Location = new System.Drawing.Point(8, 8);
            this.cPresenter.Name = "cPresenter";
            this.cPresenter.Session = null;
            this.cPresenter.Size = new System.Drawing.Size(619, 578);
            this.cPresenter.TabIndex = 0;
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.Caption = "";
            this.infoControl.DefaultText = "Total instances: 123 etc.";
            this.infoControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl.ShowBorder = false;
            this.infoControl.BorderPadding = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 0);
            this.infoControl.MaxTextLength = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new System.Drawing.Size(1310, 26);
            this.infoControl.TabIndex = 5;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.TextPadding = new System.Windows.Forms.Padding(4);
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
            this.rootPathNavigator.Location = new System.Drawing.Point(69, 8);
            this.rootPathNavigator.Name = "rootPathNavigator";
            this.rootPathNavigator.Size = new System.Drawing.Size(180, 20);
            this.rootPathNavigator.TabIndex = 5;
            this.rootPathNavigator.TabStop = true;
            this.rootPathNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.rootPathNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // rootPathGroupBox
            // 
            this.rootPathGroupBox.Controls.Add(this.rootPathPanel);
            this.rootPathGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rootPathGroupBox.Location = new System.Drawing.Point(8, 10);
            this.rootPathGroupBox.Name = "rootPathGroupBox";
            this.rootPathGroupBox.Size = new System.Drawing.Size(647, 576);
            this.rootPathGroupBox.TabIndex = 4;
            this.rootPathGroupBox.TabStop = false;
            this.rootPathGroupBox.Text = "Root path:";
            // 
            // rootPathPanel
            // 
            this.rootPathPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathPanel.Controls.Add(this.rootPathProgress);
            this.rootPathPanel.Controls.Add(this.rootPathProgressLabel);
            this.rootPathPanel.Controls.Add(this.rootPathProgressLink);
            this.rootPathPanel.Controls.Add(this.rootPathGridControl);
            this.rootPathPanel.Location = new System.Drawing.Point(4, 20);
            this.rootPathPanel.Name = "rootPathPanel";
            this.rootPathPanel.Size = new System.Drawing.Size(637, 550);
            this.rootPathPanel.TabIndex = 10;
            // 
            // rootPathProgress
            // 
            this.rootPathProgress.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathProgress.Location = new System.Drawing.Point(270, 273);
            this.rootPathProgress.Name = "rootPathProgress";
            this.rootPathProgress.Size = new System.Drawing.Size(100, 18);
            this.rootPathProgress.TabIndex = 8;
            // 
            // rootPathProgressLabel
            // 
            this.rootPathProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathProgressLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.rootPathProgressLabel.Location = new System.Drawing.Point(240, 258);
            this.rootPathProgressLabel.Name = "rootPathProgressLabel";
            this.rootPathProgressLabel.Size = new System.Drawing.Size(160, 13);
            this.rootPathProgressLabel.TabIndex = 7;
            this.rootPathProgressLabel.Text = "Calculating shortest root paths...";
            // 
            // rootPathProgressLink
            // 
            this.rootPathProgressLink.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathProgressLink.AutoSize = true;
            this.rootPathProgressLink.BackColor = System.Drawing.SystemColors.Window;
            this.rootPathProgressLink.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.rootPathProgressLink.Location = new System.Drawing.Point(146, 275);
            this.rootPathProgressLink.Name = "rootPathProgressLink";
            this.rootPathProgressLink.Size = new System.Drawing.Size(345, 18);
            this.rootPathProgressLink.TabIndex = 9;
            this.rootPathProgressLink.TabStop = true;
            this.rootPathProgressLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.rootPathProgressLink.UseCompatibleTextRendering = true;
            this.rootPathProgressLink.Visible = false;
            // 
            // rootPathGridControl
            // 
            this.rootPathGridControl.CommandsEnabled = false;
            this.rootPathGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathGridControl.Source = null;
            this.rootPathGridControl.Location = new System.Drawing.Point(0, 0);
            this.rootPathGridControl.MainView = this.rootPathGridView;
            this.rootPathGridControl.Name = "rootPathGridControl";
            this.rootPathGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.leftNavEditItem,
            this.rightNavEditItem,
            this.noNavEditItem});
            this.rootPathGridControl.Size = new System.Drawing.Size(637, 550);
            this.rootPathGridControl.TabIndex = 0;
            this.rootPathGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathGridView});
            // 
            // rootPathGridView
            // 
            this.rootPathGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcNavLeft,
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod,
            this.gcNavRight});
            this.rootPathGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.rootPathGridView.GridControl = this.rootPathGridControl;
            this.rootPathGridView.Name = "rootPathsGridView";
            this.rootPathGridView.OptionsBehavior.AutoPopulateColumns = false;
            this.rootPathGridView.OptionsCustomization.AllowColumnMoving = false;
            this.rootPathGridView.OptionsCustomization.AllowFilter = false;
            this.rootPathGridView.OptionsCustomization.AllowGroup = false;
            this.rootPathGridView.OptionsCustomization.AllowSort = false;
            this.rootPathGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.rootPathGridView.OptionsView.ShowGroupPanel = false;
            this.rootPathGridView.OptionsView.ShowHorzLines = false;
            this.rootPathGridView.OptionsView.ShowIndicator = false;
            this.rootPathGridView.OptionsView.ShowVertLines = false;
            this.rootPathGridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.rootPathGridView_CustomRowCellEdit);
            this.rootPathGridView.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.rootPathGridView_ShowingEditor);
            this.rootPathGridView.ShownEditor += new System.EventHandler(this.rootPathGridView_ShownEditor);
            // 
            // gcNavLeft
            // 
            this.gcNavLeft.ColumnEdit = this.leftNavEditItem;
            this.gcNavLeft.FieldName = "gcNavLeft";
            this.gcNavLeft.MaxWidth = 20;
            this.gcNavLeft.Name = "gcNavLeft";
            this.gcNavLeft.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNavLeft.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gcNavLeft.OptionsColumn.AllowMove = false;
            this.gcNavLeft.OptionsColumn.AllowShowHide = false;
            this.gcNavLeft.OptionsColumn.AllowSize = false;
            this.gcNavLeft.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gcNavLeft.OptionsColumn.FixedWidth = true;
            this.gcNavLeft.OptionsColumn.ShowCaption = false;
            this.gcNavLeft.OptionsColumn.ShowInCustomizationForm = false;
            this.gcNavLeft.OptionsFilter.AllowAutoFilter = false;
            this.gcNavLeft.OptionsFilter.AllowFilter = false;
            this.gcNavLeft.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
            this.gcNavLeft.Visible = true;
            this.gcNavLeft.VisibleIndex = 0;
            this.gcNavLeft.Width = 20;
            // 
            // leftNavEditItem
            // 
            this.leftNavEditItem.AutoHeight = false;
            this.leftNavEditItem.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Plus)});
            this.leftNavEditItem.Name = "leftNavEditItem";
            this.leftNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // gcRootPathNamespace
            // 
            this.gcRootPathNamespace.Caption = "Namespace";
            this.gcRootPathNamespace.FieldName = "Namespace";
            this.gcRootPathNamespace.Name = "gcRootPathNamespace";
            this.gcRootPathNamespace.OptionsColumn.AllowEdit = false;
            this.gcRootPathNamespace.Visible = true;
            this.gcRootPathNamespace.VisibleIndex = 1;
            this.gcRootPathNamespace.Width = 175;
            // 
            // gcRootPathTypeName
            // 
            this.gcRootPathTypeName.Caption = "Name";
            this.gcRootPathTypeName.FieldName = "Name";
            this.gcRootPathTypeName.Name = "gcRootPathTypeName";
            this.gcRootPathTypeName.OptionsColumn.AllowEdit = false;
            this.gcRootPathTypeName.Visible = true;
            this.gcRootPathTypeName.VisibleIndex = 2;
            this.gcRootPathTypeName.Width = 175;
            // 
            // gcRootPathFieldOrMethod
            // 
            this.gcRootPathFieldOrMethod.Caption = "Instance/Field/Method";
            this.gcRootPathFieldOrMethod.FieldName = "Field";
            this.gcRootPathFieldOrMethod.Name = "gcRootPathFieldOrMethod";
            this.gcRootPathFieldOrMethod.OptionsColumn.AllowEdit = false;
            this.gcRootPathFieldOrMethod.Visible = true;
            this.gcRootPathFieldOrMethod.VisibleIndex = 3;
            this.gcRootPathFieldOrMethod.Width = 180;
            // 
            // gcNavRight
            // 
            this.gcNavRight.ColumnEdit = this.rightNavEditItem;
            this.gcNavRight.MaxWidth = 20;
            this.gcNavRight.Name = "gcNavRight";
            this.gcNavRight.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNavRight.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gcNavRight.OptionsColumn.AllowMove = false;
            this.gcNavRight.OptionsColumn.AllowShowHide = false;
            this.gcNavRight.OptionsColumn.AllowSize = false;
            this.gcNavRight.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gcNavRight.OptionsColumn.FixedWidth = true;
            this.gcNavRight.OptionsColumn.ShowCaption = false;
            this.gcNavRight.OptionsColumn.ShowInCustomizationForm = false;
            this.gcNavRight.OptionsFilter.AllowAutoFilter = false;
            this.gcNavRight.OptionsFilter.AllowFilter = false;
            this.gcNavRight.Visible = true;
            this.gcNavRight.VisibleIndex = 4;
            this.gcNavRight.Width = 20;
            // 
            // rightNavEditItem
            // 
            this.rightNavEditItem.AutoHeight = false;
            this.rightNavEditItem.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Minus)});
            this.rightNavEditItem.Name = "rightNavEditItem";
            this.rightNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // noNavEditItem
            // 
            this.noNavEditItem.AutoHeight = false;
            this.noNavEditItem.Name = "noNavEditItem";
            this.noNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // panelsFill
            // 
            this.panelsFill.BaseLayoutName = null;
            this.panelsFill.Controller = this.dockingController1;
            this.panelsFill.DockingOptions.ShowAutoHideButton = false;
            this.panelsFill.DockingOptions.ShowCloseButton = false;
            this.panelsFill.Form = this.controlContainer3;
            this.panelsFill.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.panelContainer1,
            dockPanel1});
            this.panelsFill.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // dockingController1
            // 
            this.dockingController1.AppearancesDocking.Panel.BackColor = System.Drawing.SystemColors.Control;
            this.dockingController1.AppearancesDocking.Panel.Options.UseBackColor = true;
            this.dockingController1.AppearancesDocking.PanelCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dockingController1.AppearancesDocking.PanelCaption.Options.UseFont = true;
            this.dockingController1.AppearancesDocking.PanelCaptionActive.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.dockingController1.AppearancesDocking.PanelCaptionActive.Options.UseFont = true;
            this.dockingController1.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.dockingController1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.dockingController1.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // controlContainer3
            // 
            this.controlContainer3.Controls.Add(dockPanel1);
            this.controlContainer3.Controls.Add(this.panelContainer1);
            this.controlContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlContainer3.Location = new System.Drawing.Point(0, 26);
            this.controlContainer3.Name = "controlContainer3";
            this.controlContainer3.Size = new System.Drawing.Size(1310, 639);
            this.controlContainer3.TabIndex = 8;
            // 
            // panelContainer1
            // 
            this.panelContainer1.ActiveChild = this.instanceGraphPanel;
            this.panelContainer1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer1.Appearance.Options.UseBackColor = true;
            this.panelContainer1.Controls.Add(this.instanceGraphPanel);
            this.panelContainer1.Controls.Add(this.rootPanel);
            this.panelContainer1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.panelContainer1.ID = new System.Guid("9c4111df-0697-414b-880a-986bac1092d8");
            this.panelContainer1.Location = new System.Drawing.Point(0, 0);
            this.panelContainer1.Name = "panelContainer1";
            this.panelContainer1.OriginalSize = new System.Drawing.Size(669, 200);
            this.panelContainer1.Size = new System.Drawing.Size(669, 639);
            this.panelContainer1.Tabbed = true;
            this.panelContainer1.Text = "panelContainer2";
            // 
            // instanceGraphPanel
            // 
            this.instanceGraphPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.instanceGraphPanel.Appearance.Options.UseBackColor = true;
            this.instanceGraphPanel.Controls.Add(this.instanceGraphPanel_Container);
            this.instanceGraphPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.instanceGraphPanel.ID = new System.Guid("18d288b2-54cf-442f-a8a2-efa4c229502d");
            this.instanceGraphPanel.Location = new System.Drawing.Point(3, 21);
            this.instanceGraphPanel.Name = "instanceGraphPanel";
            this.instanceGraphPanel.OriginalSize = new System.Drawing.Size(440, 293);
            this.instanceGraphPanel.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphPanel.Text = "Instance graph";
            // 
            // instanceGraphPanel_Container
            // 
            this.instanceGraphPanel_Container.Controls.Add(this.instanceGraphLabel);
            this.instanceGraphPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphPanel_Container.Name = "instanceGraphPanel_Container";
            this.instanceGraphPanel_Container.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphPanel_Container.TabIndex = 0;
            // 
            // instanceGraphLabel
            // 
            this.instanceGraphLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.instanceGraphLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.instanceGraphLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.instanceGraphLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceGraphLabel.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphLabel.Name = "instanceGraphLabel";
            this.instanceGraphLabel.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphLabel.TabIndex = 0;
            this.instanceGraphLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // rootPanel
            // 
            this.rootPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.rootPanel.Appearance.Options.UseBackColor = true;
            this.rootPanel.Controls.Add(this.rootPanel_Container);
            this.rootPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rootPanel.FloatVertical = true;
            this.rootPanel.ID = new System.Guid("14331b2c-fccf-48c8-ad5e-1d82d5d638ee");
            this.rootPanel.Location = new System.Drawing.Point(3, 21);
            this.rootPanel.Name = "rootPanel";
            this.rootPanel.OriginalSize = new System.Drawing.Size(440, 293);
            this.rootPanel.Size = new System.Drawing.Size(663, 594);
            this.rootPanel.Text = "Root paths";
            // 
            // rootPanel_Container
            // 
            this.rootPanel_Container.Controls.Add(this.rootPathNavigator);
            this.rootPanel_Container.Controls.Add(this.rootPathGroupBox);
            this.rootPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.rootPanel_Container.Name = "rootPanel_Container";
            this.rootPanel_Container.Padding = new System.Windows.Forms.Padding(8, 10, 8, 8);
            this.rootPanel_Container.Size = new System.Drawing.Size(663, 594);
            this.rootPanel_Container.TabIndex = 0;
            // 
            // panelContainer3
            // 
            this.panelContainer3.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer3.Appearance.Options.UseBackColor = true;
            this.panelContainer3.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.panelContainer3.ID = new System.Guid("f5d65a04-8a44-4a27-9304-94643dab8de7");
            this.panelContainer3.Location = new System.Drawing.Point(519, 0);
            this.panelContainer3.Name = "panelContainer3";
            this.panelContainer3.OriginalSize = new System.Drawing.Size(629, 200);
            this.panelContainer3.Size = new System.Drawing.Size(698, 627);
            this.panelContainer3.Text = "panelContainer3";
            // 
            // TypeInstanceDetailsView
            // 
            this.Controls.Add(this.controlContainer3);
            this.Controls.Add(this.infoControl);
            this.Name = "TypeInstanceDetailsView";
            this.Size = new System.Drawing.Size(1310, 665);
            fillDockPanel1_Container.ResumeLayout(false);
            dockPanel1.ResumeLayout(false);
            this.fieldsDockPanel.ResumeLayout(false);
            this.fieldsDockPanel_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            this.referencesPanel.ResumeLayout(false);
            this.rbPanel.ResumeLayout(false);
            this.rbPanel_Container.ResumeLayout(false);
            this.cPanel.ResumeLayout(false);
            this.cPanel_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cPresenter)).EndInit();
            this.rootPathGroupBox.ResumeLayout(false);
            this.rootPathPanel.ResumeLayout(false);
            this.rootPathPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathProgress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelsFill)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockingController1)).EndInit();
            this.controlContainer3.ResumeLayout(false);
            this.panelContainer1.ResumeLayout(false);
            this.instanceGraphPanel.ResumeLayout(false);
            this.instanceGraphPanel_Container.ResumeLayout(false);
            this.rootPanel.ResumeLayout(false);
            this.rootPanel_Container.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private InfoControl infoControl;
        private CallStackList cPresenter;
        private InstanceNavigator rootPathNavigator;
        private System.Windows.Forms.GroupBox rootPathGroupBox;
        private System.Windows.Forms.Panel rootPathPanel;
        private GridViewBase rootPathGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathFieldOrMethod;
        private GaltaVan.NetMemProfiler.Controls.FillDockManager panelsFill;
        private DockPanelBase rbPanel;
        private DevExpress.XtraBars.Docking.ControlContainer rbPanel_Container;
        private DockPanelBase referencesPanel;
        private DockPanelBase panelContainer3;
        private DockPanelBase panelContainer1;
        private DockPanelBase rootPanel;
        private DevExpress.XtraBars.Docking.ControlContainer rootPanel_Container;
        private DockPanelBase cPanel;
        private DevExpress.XtraBars.Docking.ControlContainer cPanel_Container;
        private DockPanelBase fieldsDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer fieldsDockPanel_Container;
        internal GraphView instanceDetailsView;
        private ReferencesView rbPresenter;
        internal FieldValuesTree fieldValuesTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn namespaceColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn valueColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn typeColumn;
        private System.Windows.Forms.CheckBox showHexCheckBox;
        private DevExpress.XtraBars.BarAndDockingController dockingController1;
        private DevExpress.XtraEditors.XtraUserControl controlContainer3;
        private DockPanelBase instanceGraphPanel;
        private DevExpress.XtraBars.Docking.ControlContainer instanceGraphPanel_Container;
        private RootPathsGrid rootPathGridControl;
        private DevExpress.XtraEditors.LabelControl instanceGraphLabel;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private DevExpress.XtraGrid.Columns.GridColumn gcNavLeft;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit leftNavEditItem;
        private DevExpress.XtraGrid.Columns.GridColumn gcNavRight;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit rightNavEditItem;
        private DevExpress.XtraEditors.ProgressBarControl rootPathProgress;
        private DevExpress.XtraEditors.LabelControl rootPathProgressLabel;
        private System.Windows.Forms.LinkLabel rootPathProgressLink;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit noNavEditItem;
    }
}

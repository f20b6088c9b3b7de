namespace GaltaVan.NetMemProfiler
{
    using System;
    using System.Windows.Forms;

    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Presenters;

    partial class TypeInstanceDetailsControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (instanceGraphPresenter != null)
                    instanceGraphPresenter.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraBars.Docking.ControlContainer fillDockPanel1_Container;
            FillDockPanel panelContainer1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeInstanceDetailsControl));
            this.referencedByControl = new ReferencedByControl();
            this.fieldValuesDockPanel = new FillDockPanel();
            this.fieldValuesDockPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.fieldValuesTreeList = new FieldValuesTreeList();
            this.tlcTypeInstanceName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.tlcTypeInstanceValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.tlcTypeInstanceType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.fieldImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.hexCheckBox = new System.Windows.Forms.CheckBox();
            this.referencedByDockPanel = new FillDockPanel();
            this.referencesDockPanel = new FillDockPanel();
            this.referencesDockPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.referencesControl = new ReferencesControl();
            this.allocCallStackDockPanel = new FillDockPanel();
            this.allocCallStackDockPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.allocCallStackListBox = new CallStackListBox();
            this.infoHeader = new InfoHeaderControl();
            this.rootPathsNavigator = new RootPathsNavigator();
            this.rootPathGroupBox = new System.Windows.Forms.GroupBox();
            this.rootPathsPanel = new System.Windows.Forms.Panel();
            this.rootPathsProgressBarControl = new DevExpress.XtraEditors.ProgressBarControl();
            this.rootPathsProgressLabel = new DevExpress.XtraEditors.LabelControl();
            this.calculateNowLinkLabel = new System.Windows.Forms.LinkLabel();
            this.rootPathsGridControl = new ProfilerGridControl();
            this.rootPathsGridView = new ProfilerGridView();
            this.gcNavLeft = new DevExpress.XtraGrid.Columns.GridColumn();
            this.leftNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcNavRight = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rightNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.noNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.fillDockManager1 = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.barAndDockingController = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.dockManager1_Fill_Container = new DevExpress.XtraEditors.XtraUserControl();
            this.panelContainer2 = new FillDockPanel();
            this.instanceGraphDockPanel = new FillDockPanel();
            this.instanceGraphDockPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.graphNotAvailableLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPathsDockPanel = new FillDockPanel();
            this.rootPathsDockPanel_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.panelContainer3 = new FillDockPanel();
            fillDockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            panelContainer1 = new FillDockPanel();
            fillDockPanel1_Container.SuspendLayout();
            panelContainer1.SuspendLayout();
            this.fieldValuesDockPanel.SuspendLayout();
            this.fieldValuesDockPanel_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesTreeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldImageCollection)).BeginInit();
            this.referencedByDockPanel.SuspendLayout();
            this.referencesDockPanel.SuspendLayout();
            this.referencesDockPanel_Container.SuspendLayout();
            this.allocCallStackDockPanel.SuspendLayout();
            this.allocCallStackDockPanel_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.allocCallStackListBox)).BeginInit();
            this.rootPathGroupBox.SuspendLayout();
            this.rootPathsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsProgressBarControl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fillDockManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).BeginInit();
            this.dockManager1_Fill_Container.SuspendLayout();
            this.panelContainer2.SuspendLayout();
            this.instanceGraphDockPanel.SuspendLayout();
            this.instanceGraphDockPanel_Container.SuspendLayout();
            this.rootPathsDockPanel.SuspendLayout();
            this.rootPathsDockPanel_Container.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillDockPanel1_Container
            // 
            fillDockPanel1_Container.Controls.Add(this.referencedByControl);
            fillDockPanel1_Container.Location = new System.Drawing.Point(0, 0);
            fillDockPanel1_Container.Name = "fillDockPanel1_Container";
            fillDockPanel1_Container.Padding = new System.Windows.Forms.Padding(8);
            fillDockPanel1_Container.Size = new System.Drawing.Size(635, 594);
            fillDockPanel1_Container.TabIndex = 0;
            // 
            // referencedByControl
            // 
            this.referencedByControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.referencedByControl.Location = new System.Drawing.Point(8, 8);
            this.referencedByControl.Name = "referencedByControl";
            this.referencedByControl.Size = new System.Drawing.Size(619, 578);
            this.referencedByControl.TabIndex = 8;
            // 
            // panelContainer1
            // 
            panelContainer1.ActiveChild = this.fieldValuesDockPanel;
            panelContainer1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            panelContainer1.Appearance.Options.UseBackColor = true;
            panelContainer1.Controls.Add(this.referencedByDockPanel);
            panelContainer1.Controls.Add(this.referencesDockPanel);
            panelContainer1.Controls.Add(this.fieldValuesDockPanel);
            panelContainer1.Controls.Add(this.allocCallStackDockPanel);
            panelContainer1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            panelContainer1.FloatVertical = true;
            panelContainer1.ID = new System.Guid("02f3633f-6085-477c-84d1-90639aabc1c7");
            panelContainer1.Location = new System.Drawing.Point(669, 0);
            panelContainer1.Name = "panelContainer1";
            panelContainer1.OriginalSize = new System.Drawing.Size(641, 200);
            panelContainer1.Size = new System.Drawing.Size(641, 639);
            panelContainer1.Tabbed = true;
            // 
            // fieldValuesDockPanel
            // 
            this.fieldValuesDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.fieldValuesDockPanel.Appearance.Options.UseBackColor = true;
            this.fieldValuesDockPanel.Controls.Add(this.fieldValuesDockPanel_Container);
            this.fieldValuesDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.fieldValuesDockPanel.ID = new System.Guid("9809151a-0f05-4edb-b94b-cd4d15f6d05f");
            this.fieldValuesDockPanel.Location = new System.Drawing.Point(3, 21);
            this.fieldValuesDockPanel.Name = "fieldValuesDockPanel";
            this.fieldValuesDockPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.fieldValuesDockPanel.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.fieldValuesDockPanel.SavedIndex = 2;
            this.fieldValuesDockPanel.SavedTabbed = true;
            this.fieldValuesDockPanel.Size = new System.Drawing.Size(635, 594);
            this.fieldValuesDockPanel.Text = "Field values";
            // 
            // fieldValuesDockPanel_Container
            // 
            this.fieldValuesDockPanel_Container.Controls.Add(this.fieldValuesTreeList);
            this.fieldValuesDockPanel_Container.Controls.Add(this.hexCheckBox);
            this.fieldValuesDockPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.fieldValuesDockPanel_Container.Name = "fieldValuesDockPanel_Container";
            this.fieldValuesDockPanel_Container.Padding = new System.Windows.Forms.Padding(8);
            this.fieldValuesDockPanel_Container.Size = new System.Drawing.Size(635, 594);
            this.fieldValuesDockPanel_Container.TabIndex = 0;
            // 
            // fieldValuesTreeList
            // 
            this.fieldValuesTreeList.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fieldValuesTreeList.AutoExpandRoot = false;
            this.fieldValuesTreeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.tlcTypeInstanceName,
            this.tlcTypeInstanceValue,
            this.tlcTypeInstanceType});
            this.fieldValuesTreeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fieldValuesTreeList.ShowStaticFields = true;
            this.fieldValuesTreeList.ValueDisplayMode = FieldValueDisplayMode.Default;
            this.fieldValuesTreeList.GroupBackColor = System.Drawing.SystemColors.Control;
            this.fieldValuesTreeList.GroupLineColor = System.Drawing.SystemColors.ControlDark;
            this.fieldValuesTreeList.ShowGroupLines = true;
            this.fieldValuesTreeList.Location = new System.Drawing.Point(8, 8);
            this.fieldValuesTreeList.Name = "fieldValuesTreeList";
            this.fieldValuesTreeList.OptionsBehavior.AllowExpandOnDblClick = false;
            this.fieldValuesTreeList.OptionsBehavior.Editable = false;
            this.fieldValuesTreeList.OptionsMenu.EnableFooterMenu = false;
            this.fieldValuesTreeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.fieldValuesTreeList.OptionsView.ShowIndicator = false;
            this.fieldValuesTreeList.SelectImageList = this.fieldImageCollection;
            this.fieldValuesTreeList.Size = new System.Drawing.Size(619, 560);
            this.fieldValuesTreeList.TabIndex = 5;
            this.fieldValuesTreeList.DataModel = null;
            // 
            // tlcTypeInstanceName
            // 
            this.tlcTypeInstanceName.Caption = "Name";
            this.tlcTypeInstanceName.FieldName = "Name";
            this.tlcTypeInstanceName.MinWidth = 63;
            this.tlcTypeInstanceName.Name = "treeListColumn1";
            this.tlcTypeInstanceName.OptionsColumn.AllowMove = false;
            this.tlcTypeInstanceName.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.tlcTypeInstanceName.OptionsColumn.AllowSort = false;
            this.tlcTypeInstanceName.Visible = true;
            this.tlcTypeInstanceName.VisibleIndex = 0;
            // 
            // tlcTypeInstanceValue
            // 
            this.tlcTypeInstanceValue.Caption = "Value";
            this.tlcTypeInstanceValue.FieldName = "Value";
            this.tlcTypeInstanceValue.Name = "treeListColumn2";
            this.tlcTypeInstanceValue.OptionsColumn.AllowMove = false;
            this.tlcTypeInstanceValue.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.tlcTypeInstanceValue.OptionsColumn.AllowSort = false;
            this.tlcTypeInstanceValue.Visible = true;
            this.tlcTypeInstanceValue.VisibleIndex = 1;
            // 
            // tlcTypeInstanceType
            // 
            this.tlcTypeInstanceType.Caption = "Type";
            this.tlcTypeInstanceType.FieldName = "Type";
            this.tlcTypeInstanceType.Name = "treeListColumn3";
            this.tlcTypeInstanceType.OptionsColumn.AllowMove = false;
            this.tlcTypeInstanceType.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.tlcTypeInstanceType.OptionsColumn.AllowSort = false;
            this.tlcTypeInstanceType.Visible = true;
            this.tlcTypeInstanceType.VisibleIndex = 2;
            // 
            // fieldImageCollection
            // 
            this.fieldImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("kO.ImageStream")));
            this.fieldImageCollection.TransparentColor = System.Drawing.Color.Magenta;
            this.fieldImageCollection.Images.SetKeyName(13, "static.png");
            // 
            // hexCheckBox
            // 
            this.hexCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hexCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hexCheckBox.Location = new System.Drawing.Point(8, 568);
            this.hexCheckBox.Name = "hexCheckBox";
            this.hexCheckBox.Size = new System.Drawing.Size(619, 18);
            this.hexCheckBox.TabIndex = 4;
            this.hexCheckBox.Text = "Show hexadecimal values";
            this.hexCheckBox.CheckedChanged += new System.EventHandler(this.hexCheckBox_CheckedChanged);
            // 
            // referencedByDockPanel
            // 
            this.referencedByDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencedByDockPanel.Appearance.Options.UseBackColor = true;
            this.referencedByDockPanel.Controls.Add(fillDockPanel1_Container);
            this.referencedByDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.referencedByDockPanel.FloatVertical = true;
            this.referencedByDockPanel.ID = new System.Guid("da857fca-4807-4ce2-a0d0-7749fd076410");
            this.referencedByDockPanel.Location = new System.Drawing.Point(3, 21);
            this.referencedByDockPanel.Name = "referencedByDockPanel";
            this.referencedByDockPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencedByDockPanel.Size = new System.Drawing.Size(635, 594);
            this.referencedByDockPanel.Text = "Referenced by";
            // 
            // referencesDockPanel
            // 
            this.referencesDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencesDockPanel.Appearance.Options.UseBackColor = true;
            this.referencesDockPanel.Controls.Add(this.referencesDockPanel_Container);
            this.referencesDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.referencesDockPanel.ID = new System.Guid("a3786b77-b6a3-4337-aa11-9456b1845e1b");
            this.referencesDockPanel.Location = new System.Drawing.Point(3, 21);
            this.referencesDockPanel.Name = "referencesDockPanel";
            this.referencesDockPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencesDockPanel.Size = new System.Drawing.Size(635, 594);
            this.referencesDockPanel.Text = "References";
            this.referencesDockPanel.Click += new System.EventHandler(this.referencesDockPanel_Click);
            // 
            // referencesDockPanel_Container
            // 
            this.referencesDockPanel_Container.Controls.Add(this.referencesControl);
            this.referencesDockPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.referencesDockPanel_Container.Name = "referencesDockPanel_Container";
            this.referencesDockPanel_Container.Padding = new System.Windows.Forms.Padding(8);
            this.referencesDockPanel_Container.Size = new System.Drawing.Size(635, 594);
            this.referencesDockPanel_Container.TabIndex = 0;
            // 
            // referencesControl
            // 
            this.referencesControl.ShowNavigator = false;
            this.referencesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.referencesControl.AutoCalculate = true;
            this.referencesControl.Location = new System.Drawing.Point(8, 8);
            this.referencesControl.Name = "referencesControl";
            this.referencesControl.Size = new System.Drawing.Size(619, 578);
            this.referencesControl.TabIndex = 8;
            // 
            // allocCallStackDockPanel
            // 
            this.allocCallStackDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.allocCallStackDockPanel.Appearance.Options.UseBackColor = true;
            this.allocCallStackDockPanel.Controls.Add(this.allocCallStackDockPanel_Container);
            this.allocCallStackDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.allocCallStackDockPanel.FloatVertical = true;
            this.allocCallStackDockPanel.ID = new System.Guid("6fccf197-af47-4520-b5eb-f40ff41cb732");
            this.allocCallStackDockPanel.Location = new System.Drawing.Point(3, 21);
            this.allocCallStackDockPanel.Name = "allocCallStackDockPanel";
            this.allocCallStackDockPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.allocCallStackDockPanel.Size = new System.Drawing.Size(635, 594);
            this.allocCallStackDockPanel.Text = "Allocation call stack";
            // 
            // allocCallStackDockPanel_Container
            // 
            this.allocCallStackDockPanel_Container.Controls.Add(this.allocCallStackListBox);
            this.allocCallStackDockPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.allocCallStackDockPanel_Container.Name = "allocCallStackDockPanel_Container";
            this.allocCallStackDockPanel_Container.Padding = new System.Windows.Forms.Padding(8);
            this.allocCallStackDockPanel_Container.Size = new System.Drawing.Size(635, 594);
            this.allocCallStackDockPanel_Container.TabIndex = 0;
            // 
            // allocCallStackListBox
            // 
            this.allocCallStackListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.allocCallStackListBox.ShowSourceLinks = false;
            this.allocCallStackListBox.HorizontalScrollbar = true;
            this.allocCallStackListBox.Location = new System.Drawing.Point(8, 8);
            this.allocCallStackListBox.Name = "allocCallStackListBox";
            this.allocCallStackListBox.CallStack = null;
            this.allocCallStackListBox.Size = new System.Drawing.Size(619, 578);
            this.allocCallStackListBox.TabIndex = 0;
            // 
            // infoHeader
            // 
            this.infoHeader.BackColor = System.Drawing.SystemColors.Info;
            this.infoHeader.Caption = "";
            this.infoHeader.InfoText = "Total instances: 123 etc.";
            this.infoHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoHeader.ShowIcon = false;
            this.infoHeader.BorderPadding = new System.Windows.Forms.Padding(1);
            this.infoHeader.Location = new System.Drawing.Point(0, 0);
            this.infoHeader.MaxTextLength = int.MaxValue;
            this.infoHeader.Name = "infoHeader";
            this.infoHeader.Size = new System.Drawing.Size(1310, 26);
            this.infoHeader.TabIndex = 5;
            this.infoHeader.Text = "Total instances: 123 etc.";
            this.infoHeader.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // rootPathsNavigator
            // 
            this.rootPathsNavigator.Buttons.Append.Visible = false;
            this.rootPathsNavigator.Buttons.CancelEdit.Visible = false;
            this.rootPathsNavigator.Buttons.Edit.Visible = false;
            this.rootPathsNavigator.Buttons.EndEdit.Visible = false;
            this.rootPathsNavigator.Buttons.NextPage.Visible = false;
            this.rootPathsNavigator.Buttons.PrevPage.Visible = false;
            this.rootPathsNavigator.Buttons.Remove.Visible = false;
            this.rootPathsNavigator.Location = new System.Drawing.Point(69, 8);
            this.rootPathsNavigator.Name = "rootPathsNavigator";
            this.rootPathsNavigator.Size = new System.Drawing.Size(180, 20);
            this.rootPathsNavigator.TabIndex = 5;
            this.rootPathsNavigator.TabStop = true;
            this.rootPathsNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.rootPathsNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // rootPathGroupBox
            // 
            this.rootPathGroupBox.Controls.Add(this.rootPathsPanel);
            this.rootPathGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rootPathGroupBox.Location = new System.Drawing.Point(8, 10);
            this.rootPathGroupBox.Name = "rootPathGroupBox";
            this.rootPathGroupBox.Size = new System.Drawing.Size(647, 576);
            this.rootPathGroupBox.TabIndex = 4;
            this.rootPathGroupBox.TabStop = false;
            this.rootPathGroupBox.Text = "Root path:";
            // 
            // rootPathsPanel
            // 
            this.rootPathsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathsPanel.Controls.Add(this.rootPathsProgressBarControl);
            this.rootPathsPanel.Controls.Add(this.rootPathsProgressLabel);
            this.rootPathsPanel.Controls.Add(this.calculateNowLinkLabel);
            this.rootPathsPanel.Controls.Add(this.rootPathsGridControl);
            this.rootPathsPanel.Location = new System.Drawing.Point(4, 20);
            this.rootPathsPanel.Name = "rootPathsPanel";
            this.rootPathsPanel.Size = new System.Drawing.Size(637, 550);
            this.rootPathsPanel.TabIndex = 10;
            // 
            // rootPathsProgressBarControl
            // 
            this.rootPathsProgressBarControl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathsProgressBarControl.Location = new System.Drawing.Point(270, 273);
            this.rootPathsProgressBarControl.Name = "rootPathsProgressBarControl";
            this.rootPathsProgressBarControl.Size = new System.Drawing.Size(100, 18);
            this.rootPathsProgressBarControl.TabIndex = 8;
            // 
            // rootPathsProgressLabel
            // 
            this.rootPathsProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathsProgressLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.rootPathsProgressLabel.Location = new System.Drawing.Point(240, 258);
            this.rootPathsProgressLabel.Name = "rootPathsProgressLabel";
            this.rootPathsProgressLabel.Size = new System.Drawing.Size(160, 13);
            this.rootPathsProgressLabel.TabIndex = 7;
            this.rootPathsProgressLabel.Text = "Calculating shortest root paths...";
            // 
            // calculateNowLinkLabel
            // 
            this.calculateNowLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.calculateNowLinkLabel.AutoSize = true;
            this.calculateNowLinkLabel.BackColor = System.Drawing.SystemColors.Window;
            this.calculateNowLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.calculateNowLinkLabel.Location = new System.Drawing.Point(146, 275);
            this.calculateNowLinkLabel.Name = "calculateNowLinkLabel";
            this.calculateNowLinkLabel.Size = new System.Drawing.Size(345, 18);
            this.calculateNowLinkLabel.TabIndex = 9;
            this.calculateNowLinkLabel.TabStop = true;
            this.calculateNowLinkLabel.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.calculateNowLinkLabel.UseCompatibleTextRendering = true;
            this.calculateNowLinkLabel.Visible = false;
            // 
            // rootPathsGridControl
            // 
            this.rootPathsGridControl.EnableUICommands = false;
            this.rootPathsGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsGridControl.DataModel = null;
            this.rootPathsGridControl.Location = new System.Drawing.Point(0, 0);
            this.rootPathsGridControl.MainView = this.rootPathsGridView;
            this.rootPathsGridControl.Name = "rootPathsGridControl";
            this.rootPathsGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.leftNavEditItem,
            this.rightNavEditItem,
            this.noNavEditItem});
            this.rootPathsGridControl.Size = new System.Drawing.Size(637, 550);
            this.rootPathsGridControl.TabIndex = 0;
            this.rootPathsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcNavLeft,
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod,
            this.gcNavRight});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.rootPathsGridView.GridControl = this.rootPathsGridControl;
            this.rootPathsGridView.Name = "rootPathsGridView";
            this.rootPathsGridView.OptionsBehavior.AutoPopulateColumns = false;
            this.rootPathsGridView.OptionsCustomization.AllowColumnMoving = false;
            this.rootPathsGridView.OptionsCustomization.AllowFilter = false;
            this.rootPathsGridView.OptionsCustomization.AllowGroup = false;
            this.rootPathsGridView.OptionsCustomization.AllowSort = false;
            this.rootPathsGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.rootPathsGridView.OptionsView.ShowGroupPanel = false;
            this.rootPathsGridView.OptionsView.ShowHorzLines = false;
            this.rootPathsGridView.OptionsView.ShowIndicator = false;
            this.rootPathsGridView.OptionsView.ShowVertLines = false;
            this.rootPathsGridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.rootPathsGridView_CustomRowCellEdit);
            this.rootPathsGridView.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.rootPathsGridView_ShowingEditor);
            this.rootPathsGridView.ShownEditor += new System.EventHandler(this.rootPathsGridView_ShownEditor);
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
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Left)});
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
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Right)});
            this.rightNavEditItem.Name = "rightNavEditItem";
            this.rightNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // noNavEditItem
            // 
            this.noNavEditItem.AutoHeight = false;
            this.noNavEditItem.Name = "noNavEditItem";
            this.noNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // fillDockManager1
            // 
            this.fillDockManager1.BaseLayoutName = null;
            this.fillDockManager1.Controller = this.barAndDockingController;
            this.fillDockManager1.DockingOptions.ShowAutoHideButton = false;
            this.fillDockManager1.DockingOptions.ShowCloseButton = false;
            this.fillDockManager1.Form = this.dockManager1_Fill_Container;
            this.fillDockManager1.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.panelContainer2,
            panelContainer1});
            this.fillDockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // barAndDockingController
            // 
            this.barAndDockingController.AppearancesDocking.Panel.BackColor = System.Drawing.SystemColors.Control;
            this.barAndDockingController.AppearancesDocking.Panel.Options.UseBackColor = true;
            this.barAndDockingController.AppearancesDocking.PanelCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.barAndDockingController.AppearancesDocking.PanelCaption.Options.UseFont = true;
            this.barAndDockingController.AppearancesDocking.PanelCaptionActive.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.barAndDockingController.AppearancesDocking.PanelCaptionActive.Options.UseFont = true;
            this.barAndDockingController.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.barAndDockingController.LookAndFeel.UseDefaultLookAndFeel = false;
            this.barAndDockingController.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // dockManager1_Fill_Container
            // 
            this.dockManager1_Fill_Container.Controls.Add(panelContainer1);
            this.dockManager1_Fill_Container.Controls.Add(this.panelContainer2);
            this.dockManager1_Fill_Container.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockManager1_Fill_Container.Location = new System.Drawing.Point(0, 26);
            this.dockManager1_Fill_Container.Name = "dockManager1_Fill_Container";
            this.dockManager1_Fill_Container.Size = new System.Drawing.Size(1310, 639);
            this.dockManager1_Fill_Container.TabIndex = 8;
            // 
            // panelContainer2
            // 
            this.panelContainer2.ActiveChild = this.instanceGraphDockPanel;
            this.panelContainer2.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer2.Appearance.Options.UseBackColor = true;
            this.panelContainer2.Controls.Add(this.instanceGraphDockPanel);
            this.panelContainer2.Controls.Add(this.rootPathsDockPanel);
            this.panelContainer2.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.panelContainer2.ID = new System.Guid("9c4111df-0697-414b-880a-986bac1092d8");
            this.panelContainer2.Location = new System.Drawing.Point(0, 0);
            this.panelContainer2.Name = "panelContainer2";
            this.panelContainer2.OriginalSize = new System.Drawing.Size(669, 200);
            this.panelContainer2.Size = new System.Drawing.Size(669, 639);
            this.panelContainer2.Tabbed = true;
            this.panelContainer2.Text = "panelContainer2";
            // 
            // instanceGraphDockPanel
            // 
            this.instanceGraphDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.instanceGraphDockPanel.Appearance.Options.UseBackColor = true;
            this.instanceGraphDockPanel.Controls.Add(this.instanceGraphDockPanel_Container);
            this.instanceGraphDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.instanceGraphDockPanel.ID = new System.Guid("18d288b2-54cf-442f-a8a2-efa4c229502d");
            this.instanceGraphDockPanel.Location = new System.Drawing.Point(3, 21);
            this.instanceGraphDockPanel.Name = "instanceGraphDockPanel";
            this.instanceGraphDockPanel.OriginalSize = new System.Drawing.Size(440, 293);
            this.instanceGraphDockPanel.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphDockPanel.Text = "Instance graph";
            // 
            // instanceGraphDockPanel_Container
            // 
            this.instanceGraphDockPanel_Container.Controls.Add(this.graphNotAvailableLabel);
            this.instanceGraphDockPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphDockPanel_Container.Name = "instanceGraphDockPanel_Container";
            this.instanceGraphDockPanel_Container.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphDockPanel_Container.TabIndex = 0;
            // 
            // graphNotAvailableLabel
            // 
            this.graphNotAvailableLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.graphNotAvailableLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.graphNotAvailableLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.graphNotAvailableLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphNotAvailableLabel.Location = new System.Drawing.Point(0, 0);
            this.graphNotAvailableLabel.Name = "graphNotAvailableLabel";
            this.graphNotAvailableLabel.Size = new System.Drawing.Size(663, 594);
            this.graphNotAvailableLabel.TabIndex = 0;
            this.graphNotAvailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // rootPathsDockPanel
            // 
            this.rootPathsDockPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.rootPathsDockPanel.Appearance.Options.UseBackColor = true;
            this.rootPathsDockPanel.Controls.Add(this.rootPathsDockPanel_Container);
            this.rootPathsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rootPathsDockPanel.FloatVertical = true;
            this.rootPathsDockPanel.ID = new System.Guid("14331b2c-fccf-48c8-ad5e-1d82d5d638ee");
            this.rootPathsDockPanel.Location = new System.Drawing.Point(3, 21);
            this.rootPathsDockPanel.Name = "rootPathsDockPanel";
            this.rootPathsDockPanel.OriginalSize = new System.Drawing.Size(440, 293);
            this.rootPathsDockPanel.Size = new System.Drawing.Size(663, 594);
            this.rootPathsDockPanel.Text = "Root paths";
            // 
            // rootPathsDockPanel_Container
            // 
            this.rootPathsDockPanel_Container.Controls.Add(this.rootPathsNavigator);
            this.rootPathsDockPanel_Container.Controls.Add(this.rootPathGroupBox);
            this.rootPathsDockPanel_Container.Location = new System.Drawing.Point(0, 0);
            this.rootPathsDockPanel_Container.Name = "rootPathsDockPanel_Container";
            this.rootPathsDockPanel_Container.Padding = new System.Windows.Forms.Padding(8, 10, 8, 8);
            this.rootPathsDockPanel_Container.Size = new System.Drawing.Size(663, 594);
            this.rootPathsDockPanel_Container.TabIndex = 0;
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
            // TypeInstanceDetailsControl
            // 
            this.Controls.Add(this.dockManager1_Fill_Container);
            this.Controls.Add(this.infoHeader);
            this.Name = "TypeInstanceDetailsControl";
            this.Size = new System.Drawing.Size(1310, 665);
            fillDockPanel1_Container.ResumeLayout(false);
            panelContainer1.ResumeLayout(false);
            this.fieldValuesDockPanel.ResumeLayout(false);
            this.fieldValuesDockPanel_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesTreeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldImageCollection)).EndInit();
            this.referencedByDockPanel.ResumeLayout(false);
            this.referencesDockPanel.ResumeLayout(false);
            this.referencesDockPanel_Container.ResumeLayout(false);
            this.allocCallStackDockPanel.ResumeLayout(false);
            this.allocCallStackDockPanel_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.allocCallStackListBox)).EndInit();
            this.rootPathGroupBox.ResumeLayout(false);
            this.rootPathsPanel.ResumeLayout(false);
            this.rootPathsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsProgressBarControl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fillDockManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).EndInit();
            this.dockManager1_Fill_Container.ResumeLayout(false);
            this.panelContainer2.ResumeLayout(false);
            this.instanceGraphDockPanel.ResumeLayout(false);
            this.instanceGraphDockPanel_Container.ResumeLayout(false);
            this.rootPathsDockPanel.ResumeLayout(false);
            this.rootPathsDockPanel_Container.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private InfoHeaderControl infoHeader;
        private CallStackListBox allocCallStackListBox;
        private RootPathsNavigator rootPathsNavigator;
        private System.Windows.Forms.GroupBox rootPathGroupBox;
        private System.Windows.Forms.Panel rootPathsPanel;
        private ProfilerGridView rootPathsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathFieldOrMethod;
        private GaltaVan.NetMemProfiler.Controls.FillDockManager fillDockManager1;
        private FillDockPanel referencesDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer referencesDockPanel_Container;
        private FillDockPanel referencedByDockPanel;
        private FillDockPanel panelContainer3;
        private FillDockPanel panelContainer2;
        private FillDockPanel rootPathsDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer rootPathsDockPanel_Container;
        private FillDockPanel allocCallStackDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer allocCallStackDockPanel_Container;
        private FillDockPanel fieldValuesDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer fieldValuesDockPanel_Container;
        internal ReferencedByControl referencedByControl;
        private ReferencesControl referencesControl;
        internal FieldValuesTreeList fieldValuesTreeList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn tlcTypeInstanceName;
        private DevExpress.XtraTreeList.Columns.TreeListColumn tlcTypeInstanceValue;
        private DevExpress.XtraTreeList.Columns.TreeListColumn tlcTypeInstanceType;
        private System.Windows.Forms.CheckBox hexCheckBox;
        private DevExpress.XtraBars.BarAndDockingController barAndDockingController;
        private DevExpress.XtraEditors.XtraUserControl dockManager1_Fill_Container;
        private FillDockPanel instanceGraphDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer instanceGraphDockPanel_Container;
        private ProfilerGridControl rootPathsGridControl;
        private DevExpress.XtraEditors.LabelControl graphNotAvailableLabel;
        private DevExpress.Utils.ImageCollection fieldImageCollection;
        private DevExpress.XtraGrid.Columns.GridColumn gcNavLeft;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit leftNavEditItem;
        private DevExpress.XtraGrid.Columns.GridColumn gcNavRight;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit rightNavEditItem;
        private DevExpress.XtraEditors.ProgressBarControl rootPathsProgressBarControl;
        private DevExpress.XtraEditors.LabelControl rootPathsProgressLabel;
        private System.Windows.Forms.LinkLabel calculateNowLinkLabel;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit noNavEditItem;
    }
}

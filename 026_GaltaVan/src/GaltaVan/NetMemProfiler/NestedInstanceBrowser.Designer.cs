using System;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler
{
    partial class NestedInstanceBrowser
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
                if( creationContext != null )
                    creationContext.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.gcIsAssociatedMemory = new DevExpress.XtraGrid.Columns.GridColumn();
            this.nestedInstancesGrid = new GridControlProxy();
            this.nestedInstancesView = new GridViewProxy();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.functionTextBox = new System.Windows.Forms.TextBox();
            this.callStackListBox = new CallStackListBox();
            this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
            this.tabInstances = new System.Windows.Forms.TabControl();
            this.tabWrapperInstances = new System.Windows.Forms.TabPage();
            this.wrapperInstancesControl = new WrapperInstancesControl();
            this.wrapperInstancesGrid = new GridControlProxy();
            this.wrapperInstancesView = new GridViewProxy();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabRelatedInstances = new System.Windows.Forms.TabPage();
            this.splitConextControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.checkIdentifiedRoots = new System.Windows.Forms.CheckBox();
            this.rootPathsNavigator = new RootPathNavigator();
            this.rootPathsGroupBox = new System.Windows.Forms.GroupBox();
            this.rootPathsPanel = new System.Windows.Forms.Panel();
            this.rootPathsGrid = new GridControlProxy();
            this.rootPathsGridView = new GridViewProxy();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.statusLabel = new FormattedTextLabel();
            ((System.ComponentModel.ISupportInitialize)(this.nestedInstancesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nestedInstancesView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
            this.splitContainerControl3.SuspendLayout();
            this.tabInstances.SuspendLayout();
            this.tabWrapperInstances.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperInstancesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperInstancesView)).BeginInit();
            this.tabRelatedInstances.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitConextControl)).BeginInit();
            this.splitConextControl.SuspendLayout();
            this.rootPathsGroupBox.SuspendLayout();
            this.rootPathsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            this.tabControl1.SuspendLayout();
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
            // nestedInstancesGrid
            // 
            this.nestedInstancesGrid.EnableDefaultCommands = false;
            this.nestedInstancesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nestedInstancesGrid.Location = new System.Drawing.Point(8, 8);
            this.nestedInstancesGrid.MainView = this.nestedInstancesView;
            this.nestedInstancesGrid.Name = "nestedInstancesGrid";
            this.nestedInstancesGrid.Size = new System.Drawing.Size(356, 372);
            this.nestedInstancesGrid.TabIndex = 2;
            this.nestedInstancesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.nestedInstancesView});
            this.nestedInstancesGrid.CommandTarget = null;
            // 
            // nestedInstancesView
            // 
            this.nestedInstancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn1,
            this.gridColumn2,
            this.gridColumn3,
            this.gridColumn4,
            this.gcIsAssociatedMemory});
            this.nestedInstancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            styleFormatCondition1.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.gcIsAssociatedMemory;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.nestedInstancesView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.nestedInstancesView.GridControl = this.nestedInstancesGrid;
            this.nestedInstancesView.GroupCount = 1;
            this.nestedInstancesView.GroupFormat = "{1}";
            this.nestedInstancesView.Name = "relatedInstancesView";
            this.nestedInstancesView.OptionsBehavior.Editable = false;
            this.nestedInstancesView.OptionsCustomization.AllowColumnMoving = false;
            this.nestedInstancesView.OptionsCustomization.AllowFilter = false;
            this.nestedInstancesView.OptionsCustomization.AllowGroup = false;
            this.nestedInstancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.nestedInstancesView.OptionsView.ShowDetailButtons = false;
            this.nestedInstancesView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.nestedInstancesView.OptionsView.ShowGroupPanel = false;
            this.nestedInstancesView.OptionsView.ShowIndicator = false;
            this.nestedInstancesView.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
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
            // functionTextBox
            // 
            this.functionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.functionTextBox.Location = new System.Drawing.Point(6, 6);
            this.functionTextBox.Multiline = true;
            this.functionTextBox.Name = "functionTextBox";
            this.functionTextBox.ReadOnly = true;
            this.functionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.functionTextBox.Size = new System.Drawing.Size(428, 185);
            this.functionTextBox.TabIndex = 4;
            this.functionTextBox.Text = "CreateWindowExW:\r\n\tlpClassName: \"EDIT\"\r\n\tlpWindowName: \"Test\"\r\n\tx: 10\r\n\ty: 20\r\n\tnWi" +
                "dth: 30\r\n\tnHeight: 40\r\n\t";
            this.functionTextBox.WordWrap = false;
            // 
            // callStackListBox
            // 
            this.callStackListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackListBox.ShowSourceLocation = false;
            this.callStackListBox.HorizontalScrollbar = true;
            this.callStackListBox.Location = new System.Drawing.Point(6, 8);
            this.callStackListBox.Name = "callStackListBox";
            this.callStackListBox.Frames = null;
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
            this.splitContainerControl3.Panel1.Controls.Add(this.tabInstances);
            this.splitContainerControl3.Panel1.Text = "splitContainerControl3_Panel1";
            // 
            // splitContainerControl3.Panel2
            // 
            this.splitContainerControl3.Panel2.Controls.Add(this.splitConextControl);
            this.splitContainerControl3.Panel2.Text = "splitContainerControl3_Panel2";
            this.splitContainerControl3.Size = new System.Drawing.Size(832, 414);
            this.splitContainerControl3.SplitterPosition = 380;
            this.splitContainerControl3.TabIndex = 14;
            this.splitContainerControl3.Text = "splitContainerControl3";
            // 
            // tabInstances
            // 
            this.tabInstances.Controls.Add(this.tabWrapperInstances);
            this.tabInstances.Controls.Add(this.tabRelatedInstances);
            this.tabInstances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabInstances.Location = new System.Drawing.Point(0, 0);
            this.tabInstances.Name = "tabInstances";
            this.tabInstances.SelectedIndex = 0;
            this.tabInstances.Size = new System.Drawing.Size(380, 414);
            this.tabInstances.TabIndex = 10;
            // 
            // tabWrapperInstances
            // 
            this.tabWrapperInstances.Controls.Add(this.wrapperInstancesControl);
            this.tabWrapperInstances.Controls.Add(this.wrapperInstancesGrid);
            this.tabWrapperInstances.Location = new System.Drawing.Point(4, 22);
            this.tabWrapperInstances.Name = "tabWrapperInstances";
            this.tabWrapperInstances.Padding = new System.Windows.Forms.Padding(8);
            this.tabWrapperInstances.Size = new System.Drawing.Size(372, 388);
            this.tabWrapperInstances.TabIndex = 1;
            this.tabWrapperInstances.Text = "Wrapped by";
            // 
            // wrapperInstancesControl
            // 
            this.wrapperInstancesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wrapperInstancesControl.Location = new System.Drawing.Point(8, 8);
            this.wrapperInstancesControl.Name = "wrapperInstancesControl";
            this.wrapperInstancesControl.Size = new System.Drawing.Size(356, 372);
            this.wrapperInstancesControl.TabIndex = 4;
            // 
            // wrapperInstancesGrid
            // 
            this.wrapperInstancesGrid.EnableDefaultCommands = false;
            this.wrapperInstancesGrid.Location = new System.Drawing.Point(8, 169);
            this.wrapperInstancesGrid.MainView = this.wrapperInstancesView;
            this.wrapperInstancesGrid.Name = "wrapperInstancesGrid";
            this.wrapperInstancesGrid.Size = new System.Drawing.Size(356, 211);
            this.wrapperInstancesGrid.TabIndex = 3;
            this.wrapperInstancesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.wrapperInstancesView});
            this.wrapperInstancesGrid.CommandTarget = null;
            // 
            // wrapperInstancesView
            // 
            this.wrapperInstancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn7,
            this.gridColumn8,
            this.gridColumn9});
            this.wrapperInstancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.wrapperInstancesView.GridControl = this.wrapperInstancesGrid;
            this.wrapperInstancesView.GroupFormat = "{1}";
            this.wrapperInstancesView.Name = "wrapperGridView";
            this.wrapperInstancesView.OptionsBehavior.Editable = false;
            this.wrapperInstancesView.OptionsCustomization.AllowColumnMoving = false;
            this.wrapperInstancesView.OptionsCustomization.AllowFilter = false;
            this.wrapperInstancesView.OptionsCustomization.AllowGroup = false;
            this.wrapperInstancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.wrapperInstancesView.OptionsView.ShowDetailButtons = false;
            this.wrapperInstancesView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.wrapperInstancesView.OptionsView.ShowGroupPanel = false;
            this.wrapperInstancesView.OptionsView.ShowIndicator = false;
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
            this.tabRelatedInstances.Controls.Add(this.nestedInstancesGrid);
            this.tabRelatedInstances.Location = new System.Drawing.Point(4, 22);
            this.tabRelatedInstances.Name = "tabRelatedInstances";
            this.tabRelatedInstances.Padding = new System.Windows.Forms.Padding(8);
            this.tabRelatedInstances.Size = new System.Drawing.Size(372, 388);
            this.tabRelatedInstances.TabIndex = 2;
            this.tabRelatedInstances.Text = "Related resource instances";
            // 
            // splitConextControl
            // 
            this.splitConextControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitConextControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitConextControl.Horizontal = false;
            this.splitConextControl.Location = new System.Drawing.Point(0, 0);
            this.splitConextControl.Name = "splitConextControl";
            // 
            // splitConextControl.Panel1
            // 
            this.splitConextControl.Panel1.Controls.Add(this.checkIdentifiedRoots);
            this.splitConextControl.Panel1.Controls.Add(this.rootPathsNavigator);
            this.splitConextControl.Panel1.Controls.Add(this.rootPathsGroupBox);
            this.splitConextControl.Panel1.Text = "splitContainerControl4_Panel1";
            // 
            // splitConextControl.Panel2
            // 
            this.splitConextControl.Panel2.Controls.Add(this.tabControl1);
            this.splitConextControl.Panel2.ShowCaption = true;
            this.splitConextControl.Panel2.Text = "Instance creation";
            this.splitConextControl.Size = new System.Drawing.Size(448, 414);
            this.splitConextControl.SplitterPosition = 187;
            this.splitConextControl.TabIndex = 0;
            this.splitConextControl.Text = "splitContainerControl4";
            // 
            // checkIdentifiedRoots
            // 
            this.checkIdentifiedRoots.Checked = true;
            this.checkIdentifiedRoots.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkIdentifiedRoots.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkIdentifiedRoots.Location = new System.Drawing.Point(283, 7);
            this.checkIdentifiedRoots.Name = "checkIdentifiedRoots";
            this.checkIdentifiedRoots.Size = new System.Drawing.Size(156, 16);
            this.checkIdentifiedRoots.TabIndex = 6;
            this.checkIdentifiedRoots.Text = "Only include identified roots";
            this.checkIdentifiedRoots.CheckedChanged += new System.EventHandler(this.checkIdentifiedRoots_CheckedChanged);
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
            this.rootPathsNavigator.Location = new System.Drawing.Point(72, 4);
            this.rootPathsNavigator.Name = "rootPathsNavigator";
            this.rootPathsNavigator.Size = new System.Drawing.Size(204, 20);
            this.rootPathsNavigator.TabIndex = 8;
            this.rootPathsNavigator.TabStop = true;
            this.rootPathsNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.rootPathsNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // rootPathsGroupBox
            // 
            this.rootPathsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathsGroupBox.Controls.Add(this.rootPathsPanel);
            this.rootPathsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rootPathsGroupBox.Location = new System.Drawing.Point(5, 7);
            this.rootPathsGroupBox.Name = "rootPathsGroupBox";
            this.rootPathsGroupBox.Size = new System.Drawing.Size(437, 177);
            this.rootPathsGroupBox.TabIndex = 7;
            this.rootPathsGroupBox.TabStop = false;
            this.rootPathsGroupBox.Text = "Root path:";
            // 
            // rootPathsPanel
            // 
            this.rootPathsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathsPanel.Controls.Add(this.rootPathsGrid);
            this.rootPathsPanel.Location = new System.Drawing.Point(4, 20);
            this.rootPathsPanel.Name = "rootPathsPanel";
            this.rootPathsPanel.Size = new System.Drawing.Size(427, 151);
            this.rootPathsPanel.TabIndex = 10;
            // 
            // rootPathsGrid
            // 
            this.rootPathsGrid.EnableDefaultCommands = false;
            this.rootPathsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsGrid.Location = new System.Drawing.Point(0, 0);
            this.rootPathsGrid.MainView = this.rootPathsGridView;
            this.rootPathsGrid.Name = "rootPathsGrid";
            this.rootPathsGrid.Size = new System.Drawing.Size(427, 151);
            this.rootPathsGrid.TabIndex = 0;
            this.rootPathsGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            this.rootPathsGrid.CommandTarget = null;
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
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(448, 223);
            this.tabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.callStackListBox);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(440, 197);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Call stack";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.functionTextBox);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(440, 197);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Function";
            // 
            // statusLabel
            // 
            this.statusLabel.BackColor = System.Drawing.SystemColors.Info;
            this.statusLabel.Caption = "";
            this.statusLabel.LabelText = "Total instances: 123 etc.";
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusLabel.MaximumHeight = 16;
            this.statusLabel.ForeColor = System.Drawing.SystemColors.InfoText;
            this.statusLabel.WordWrap = false;
            this.statusLabel.ContentMargin = new System.Windows.Forms.Padding(1);
            this.statusLabel.Location = new System.Drawing.Point(0, 0);
            this.statusLabel.MaxLines = int.MaxValue;
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(832, 26);
            this.statusLabel.TabIndex = 15;
            this.statusLabel.Text = "Total instances: 123 etc.";
            this.statusLabel.ContentPadding = new System.Windows.Forms.Padding(4);
            // 
            // NestedInstanceBrowser
            // 
            this.Controls.Add(this.splitContainerControl3);
            this.Controls.Add(this.statusLabel);
            this.Name = "NestedInstanceBrowser";
            this.Size = new System.Drawing.Size(832, 440);
            ((System.ComponentModel.ISupportInitialize)(this.nestedInstancesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nestedInstancesView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
            this.splitContainerControl3.ResumeLayout(false);
            this.tabInstances.ResumeLayout(false);
            this.tabWrapperInstances.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.wrapperInstancesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wrapperInstancesView)).EndInit();
            this.tabRelatedInstances.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitConextControl)).EndInit();
            this.splitConextControl.ResumeLayout(false);
            this.rootPathsGroupBox.ResumeLayout(false);
            this.rootPathsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        private void nestedInstancesView_ProcessUICommand( object sender,
             ProcessUICommandEventArgs e)
        {
            if( e.Command == BrowserCommands.ShowInstances)
            {
                e.Handled = true;

                RelatedInstanceEntry relatedInstance = nestedInstancesGrid.CurrentRow as RelatedInstanceEntry;
                if( this.Navigator != null && relatedInstance != null )
                {
                    this.Navigator.ShowResourceInstance( relatedInstance.InstanceNo, true, true );
                }
            }
        }

        private void wrapperInstancesView_ProcessUICommand(object sender,
             ProcessUICommandEventArgs e)
        {
            if (e.Command == BrowserCommands.ShowInstances)
            {
                e.Handled = true;

                WrapperInstanceEntry relatedInstance = wrapperInstancesGrid.CurrentRow as WrapperInstanceEntry;
                if (this.Navigator != null && relatedInstance != null)
                {
                    this.Navigator.ShowTypeInstance(relatedInstance.InstanceNo, true, true);
                }
            }
        }

        private void checkIdentifiedRoots_CheckedChanged( object sender, EventArgs e)
        {
            if( this.ignoreGridEvents )
                return;

            if( this.viewHandler.SelectedInstance != null )
            {
                UpdateCreationInstancePaths();
                UpdateWrapperInstances( this.viewHandler.SelectedInstance );
            }
        }

        private DevExpress.XtraGrid.Columns.GridColumn gcIsAssociatedMemory;
        private GridControlProxy nestedInstancesGrid;
        private GridViewProxy nestedInstancesView;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
        private System.Windows.Forms.TextBox functionTextBox;
        private CallStackListBox callStackListBox;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
        private System.Windows.Forms.TabControl tabInstances;
        private System.Windows.Forms.TabPage tabRelatedInstances;
        private DevExpress.XtraEditors.SplitContainerControl splitConextControl;
        private WrapperInstancesControl wrapperInstancesControl;
        private GridControlProxy wrapperInstancesGrid;
        private System.Windows.Forms.TabPage tabWrapperInstances;
        private GridViewProxy wrapperInstancesView;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private System.Windows.Forms.CheckBox checkIdentifiedRoots;
        private RootPathNavigator rootPathsNavigator;
        private System.Windows.Forms.GroupBox rootPathsGroupBox;
        private System.Windows.Forms.Panel rootPathsPanel;
        private GridControlProxy rootPathsGrid;
        private GridViewProxy rootPathsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathFieldOrMethod;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private FormattedTextLabel statusLabel;
    }
}

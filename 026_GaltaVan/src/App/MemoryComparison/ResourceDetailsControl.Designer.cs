namespace App.MemoryComparison
{
    partial class ResourceDetailsControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        /// <summary>
        /// Required method for designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceDetailsControl));
            this.infoControl1 = new InfoControl();
            this.sortHideZeroValues = new System.Windows.Forms.CheckBox();
            this.lblSortField = new System.Windows.Forms.Label();
            this.lblInlineDepth = new System.Windows.Forms.Label();
            this.allocCallStacksGroup = new System.Windows.Forms.GroupBox();
            this.panelAllocationStacks = new System.Windows.Forms.Panel();
            this.progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            this.label5 = new DevExpress.XtraEditors.LabelControl();
            this.sortLabel = new DevExpress.XtraEditors.LabelControl();
            this.gridControlCallStackAllocationStacks = new ResourceList();
            this.labelInfo = new InfoControl();
            this.gridControlInstances = new ResourceGridBehavior();
            this.gridViewInstances = new ResourceGridView();
            this.colInstanceIsNew = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckNewInstance = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.colInstanceCreationKind = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riComboCreationContext = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollectionMain = new DevExpress.Utils.ImageCollection(this.components);
            this.colInstanceId = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colWrappedBy = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colIdentifier = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colSize = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.splitContainerControlInstances = new DevExpress.XtraEditors.SplitContainerControl();
            this.labelListInfo = new DevExpress.XtraEditors.LabelControl();
            this.sortComboBoxEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.sortDepthComboBoxEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.gridNavigator = new NavigatorControl();
            this.allocCallStacksGroup.SuspendLayout();
            this.panelAllocationStacks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlCallStackAllocationStacks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlInstances)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInstances)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControlInstances)).BeginInit();
            this.splitContainerControlInstances.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sortComboBoxEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sortDepthComboBoxEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // infoControl1
            // 
            this.infoControl1.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl1.LabelText = "";
            this.infoControl1.RightText = "Total instances: 123 etc.";
            this.infoControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl1.HasMaximumHeight = false;
            this.infoControl1.VerticalPadding = new System.Windows.Forms.Padding(1);
            this.infoControl1.Location = new System.Drawing.Point(0, 0);
            this.infoControl1.MaximumHeight = 2147483647;
            this.infoControl1.Name = "infoControl1";
            this.infoControl1.Size = new System.Drawing.Size(946, 26);
            this.infoControl1.TabIndex = 4;
            this.infoControl1.Text = "Total instances: 123 etc.";
            this.infoControl1.HorizontalPadding = new System.Windows.Forms.Padding(3);
            // 
            // sortHideZeroValues
            // 
            this.sortHideZeroValues.Checked = true;
            this.sortHideZeroValues.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sortHideZeroValues.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.sortHideZeroValues.Location = new System.Drawing.Point(311, 1);
            this.sortHideZeroValues.Name = "sortHideZeroValues";
            this.sortHideZeroValues.Size = new System.Drawing.Size(182, 24);
            this.sortHideZeroValues.TabIndex = 2;
            this.sortHideZeroValues.Text = "Hide stacks with zero sort value";
            // 
            // lblSortField
            // 
            this.lblSortField.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSortField.Location = new System.Drawing.Point(3, 6);
            this.lblSortField.Name = "lblSortField";
            this.lblSortField.Size = new System.Drawing.Size(86, 18);
            this.lblSortField.TabIndex = 0;
            this.lblSortField.Text = "Sort stacks by:";
            // 
            // lblInlineDepth
            // 
            this.lblInlineDepth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblInlineDepth.Location = new System.Drawing.Point(3, 37);
            this.lblInlineDepth.Name = "lblInlineDepth";
            this.lblInlineDepth.Size = new System.Drawing.Size(100, 14);
            this.lblInlineDepth.TabIndex = 3;
            this.lblInlineDepth.Text = "Stack depth:";
            // 
            // allocCallStacksGroup
            // 
            this.allocCallStacksGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.allocCallStacksGroup.Controls.Add(this.panelAllocationStacks);
            this.allocCallStacksGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.allocCallStacksGroup.Location = new System.Drawing.Point(6, 58);
            this.allocCallStacksGroup.Name = "allocCallStacksGroup";
            this.allocCallStacksGroup.Padding = new System.Windows.Forms.Padding(6);
            this.allocCallStacksGroup.Size = new System.Drawing.Size(479, 426);
            this.allocCallStacksGroup.TabIndex = 5;
            this.allocCallStacksGroup.TabStop = false;
            this.allocCallStacksGroup.Text = "Call stack:";
            // 
            // panelAllocationStacks
            // 
            this.panelAllocationStacks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelAllocationStacks.Controls.Add(this.progressBarControl1);
            this.panelAllocationStacks.Controls.Add(this.label5);
            this.panelAllocationStacks.Controls.Add(this.sortLabel);
            this.panelAllocationStacks.Controls.Add(this.gridControlCallStackAllocationStacks);
            this.panelAllocationStacks.Controls.Add(this.labelInfo);
            this.panelAllocationStacks.Location = new System.Drawing.Point(7, 27);
            this.panelAllocationStacks.Name = "panelAllocationStacks";
            this.panelAllocationStacks.Size = new System.Drawing.Size(463, 394);
            this.panelAllocationStacks.TabIndex = 10;
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBarControl1.Location = new System.Drawing.Point(185, 156);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(100, 18);
            this.progressBarControl1.TabIndex = 6;
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label5.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.label5.Appearance.Options.UseBackColor = true;
            this.label5.Location = new System.Drawing.Point(159, 141);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(142, 13);
            this.label5.TabIndex = 5;
            this.label5.Text = "Retrieving allocation stacks...";
            // 
            // sortLabel
            // 
            this.sortLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.sortLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.sortLabel.Appearance.Options.UseBackColor = true;
            this.sortLabel.Appearance.Options.UseTextOptions = true;
            this.sortLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.sortLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.sortLabel.Location = new System.Drawing.Point(58, 169);
            this.sortLabel.Name = "sortLabel";
            this.sortLabel.Size = new System.Drawing.Size(354, 27);
            this.sortLabel.TabIndex = 2;
            this.sortLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.sortLabel.Visible = false;
            // 
            // gridControlCallStackAllocationStacks
            // 
            this.gridControlCallStackAllocationStacks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlCallStackAllocationStacks.HideZeroSortStacks = false;
            this.gridControlCallStackAllocationStacks.HorizontalScrollbar = true;
            this.gridControlCallStackAllocationStacks.Location = new System.Drawing.Point(0, 0);
            this.gridControlCallStackAllocationStacks.Name = "gridControlCallStackAllocationStacks";
            this.gridControlCallStackAllocationStacks.Resource = null;
            this.gridControlCallStackAllocationStacks.Size = new System.Drawing.Size(463, 372);
            this.gridControlCallStackAllocationStacks.TabIndex = 0;
            // 
            // labelInfo
            // 
            this.labelInfo.BackColor = System.Drawing.SystemColors.Info;
            this.labelInfo.LabelText = "";
            this.labelInfo.RightText = "infoControl1 in allocation stacks";
            this.labelInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelInfo.HasMaximumHeight = false;
            this.labelInfo.VerticalPadding = new System.Windows.Forms.Padding(1);
            this.labelInfo.Location = new System.Drawing.Point(0, 372);
            this.labelInfo.MaximumHeight = 2147483647;
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(463, 22);
            this.labelInfo.TabIndex = 1;
            this.labelInfo.Text = "infoControl1 in allocation stacks";
            this.labelInfo.HorizontalPadding = new System.Windows.Forms.Padding(3);
            // 
            // gridControlInstances
            // 
            this.gridControlInstances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlInstances.Location = new System.Drawing.Point(3, 2);
            this.gridControlInstances.MainView = this.gridViewInstances;
            this.gridControlInstances.Name = "gridControlInstances";
            this.gridControlInstances.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.riCheckNewInstance,
            this.repositoryItemCheckEdit2,
            this.riComboCreationContext});
            this.gridControlInstances.Size = new System.Drawing.Size(448, 469);
            this.gridControlInstances.TabIndex = 4;
            this.gridControlInstances.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewInstances});
            this.gridControlInstances.PopupMenu = null;
            // 
            // gridViewInstances
            // 
            this.gridViewInstances.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colInstanceIsNew,
            this.colInstanceCreationKind,
            this.colInstanceId,
            this.colWrappedBy,
            this.colIdentifier,
            this.colSize});
            this.gridViewInstances.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridViewInstances.GridControl = this.gridControlInstances;
            this.gridViewInstances.Images = this.imageCollectionMain;
            this.gridViewInstances.Name = "gridView";
            this.gridViewInstances.OptionsBehavior.Editable = false;
            this.gridViewInstances.OptionsCustomization.AllowColumnMoving = false;
            this.gridViewInstances.OptionsCustomization.AllowGroup = false;
            this.gridViewInstances.OptionsFilter.AllowColumnMRUFilterList = false;
            this.gridViewInstances.OptionsFilter.AllowMRUFilterList = false;
            this.gridViewInstances.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewInstances.OptionsSelection.MultiSelect = true;
            this.gridViewInstances.OptionsView.ShowAutoFilterRow = true;
            this.gridViewInstances.OptionsView.ShowGroupPanel = false;
            this.gridViewInstances.OptionsView.ShowIndicator = false;
            this.gridViewInstances.RowHeight = 12;
            this.gridViewInstances.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.OnInstanceGridCustomColumDisplayText);
            this.gridViewInstances.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.OnCallStackStyleQuery);
            // 
            // colInstanceIsNew
            // 
            this.colInstanceIsNew.Caption = "New";
            this.colInstanceIsNew.ColumnEdit = this.riCheckNewInstance;
            this.colInstanceIsNew.FieldName = "IsNew";
            this.colInstanceIsNew.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.colInstanceIsNew.ImageIndex = 6;
            this.colInstanceIsNew.MinWidth = 26;
            this.colInstanceIsNew.Name = "gcIsNew";
            this.colInstanceIsNew.OptionsColumn.AllowMove = false;
            this.colInstanceIsNew.OptionsColumn.AllowSize = false;
            this.colInstanceIsNew.OptionsColumn.FixedWidth = true;
            this.colInstanceIsNew.OptionsColumn.ShowCaption = false;
            this.colInstanceIsNew.OptionsFilter.AllowFilter = false;
            this.colInstanceIsNew.ToolTip = "New instance";
            this.colInstanceIsNew.Visible = true;
            this.colInstanceIsNew.VisibleIndex = 0;
            this.colInstanceIsNew.Width = 26;
            // 
            // riCheckNewInstance
            // 
            this.riCheckNewInstance.AutoHeight = false;
            this.riCheckNewInstance.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckNewInstance.Name = "riCheckNewInstance";
            this.riCheckNewInstance.PictureChecked = ((System.Drawing.Image)(resources.GetObject("riCheckNewInstance.PictureChecked")));
            this.riCheckNewInstance.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("riCheckNewInstance.PictureGrayed")));
            this.riCheckNewInstance.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("riCheckNewInstance.PictureUnchecked")));
            this.riCheckNewInstance.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnInstanceIsNewEditValueChanging);
            // 
            // colInstanceCreationKind
            // 
            this.colInstanceCreationKind.Caption = "Creation context";
            this.colInstanceCreationKind.ColumnEdit = this.riComboCreationContext;
            this.colInstanceCreationKind.FieldName = "CreationContext";
            this.colInstanceCreationKind.MinWidth = 22;
            this.colInstanceCreationKind.Name = "gcCreationContext";
            this.colInstanceCreationKind.OptionsColumn.AllowMove = false;
            this.colInstanceCreationKind.OptionsColumn.AllowSize = false;
            this.colInstanceCreationKind.OptionsColumn.FixedWidth = true;
            this.colInstanceCreationKind.OptionsColumn.ShowCaption = false;
            this.colInstanceCreationKind.OptionsFilter.AllowFilter = false;
            this.colInstanceCreationKind.ToolTip = "Creation context";
            this.colInstanceCreationKind.Visible = true;
            this.colInstanceCreationKind.VisibleIndex = 1;
            this.colInstanceCreationKind.Width = 22;
            // 
            // riComboCreationContext
            // 
            this.riComboCreationContext.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.riComboCreationContext.AutoHeight = false;
            this.riComboCreationContext.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Unmanaged interop", (int)GaltaVan.Profiler.CallContext.Unmanaged, 3),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Managed runtime", (int)GaltaVan.Profiler.CallContext.Managed, 5),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Other unmanaged", (int)GaltaVan.Profiler.CallContext.OtherUnmanaged, 1)});
            this.riComboCreationContext.Name = "riComboCreationContext";
            this.riComboCreationContext.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
            this.riComboCreationContext.SmallImages = this.imageCollectionMain;
            this.riComboCreationContext.Click += new System.EventHandler(this.OnCreationContextClicked);
            // 
            // imageCollectionMain
            // 
            this.imageCollectionMain.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollectionMain.ImageStream")));
            // 
            // colInstanceId
            // 
            this.colInstanceId.Caption = "Instance";
            this.colInstanceId.DisplayFormat.FormatString = "\'#\'#,#";
            this.colInstanceId.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colInstanceId.FieldName = "InstanceNo";
            this.colInstanceId.Name = "gcInstance";
            this.colInstanceId.OptionsFilter.AllowAutoFilter = false;
            this.colInstanceId.OptionsFilter.AllowFilter = false;
            this.colInstanceId.Visible = true;
            this.colInstanceId.VisibleIndex = 2;
            this.colInstanceId.Width = 81;
            // 
            // colWrappedBy
            // 
            this.colWrappedBy.AppearanceHeader.Options.UseTextOptions = true;
            this.colWrappedBy.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.colWrappedBy.Caption = "Wrapped by (count)";
            this.colWrappedBy.FieldName = "WrappedByCount";
            this.colWrappedBy.Name = "gcWrappedBy";
            this.colWrappedBy.OptionsFilter.AllowAutoFilter = false;
            this.colWrappedBy.OptionsFilter.AllowFilter = false;
            this.colWrappedBy.Visible = true;
            this.colWrappedBy.VisibleIndex = 3;
            this.colWrappedBy.Width = 114;
            // 
            // colIdentifier
            // 
            this.colIdentifier.Caption = "Identifier";
            this.colIdentifier.DisplayFormat.FormatString = "\"0x\"x";
            this.colIdentifier.FieldName = "Identifier";
            this.colIdentifier.GroupFormat.FormatString = "\'0x\'x";
            this.colIdentifier.GroupFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colIdentifier.Name = "gcIdentifier";
            this.colIdentifier.OptionsFilter.AllowAutoFilter = false;
            this.colIdentifier.OptionsFilter.AllowFilter = false;
            this.colIdentifier.Visible = true;
            this.colIdentifier.VisibleIndex = 4;
            this.colIdentifier.Width = 87;
            // 
            // colSize
            // 
            this.colSize.Caption = "Size";
            this.colSize.DisplayFormat.FormatString = "N0";
            this.colSize.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colSize.FieldName = "Size";
            this.colSize.Name = "gcSize";
            this.colSize.OptionsFilter.AllowAutoFilter = false;
            this.colSize.OptionsFilter.AllowFilter = false;
            this.colSize.Visible = true;
            this.colSize.VisibleIndex = 5;
            this.colSize.Width = 76;
            // 
            // repositoryItemCheckEdit2
            // 
            this.repositoryItemCheckEdit2.AutoHeight = false;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            // 
            // splitContainerControlInstances
            // 
            this.splitContainerControlInstances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControlInstances.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControlInstances.Location = new System.Drawing.Point(0, 26);
            this.splitContainerControlInstances.Name = "splitContainerControlInstances";
            // 
            // splitContainerControlInstances.Panel1
            // 
            this.splitContainerControlInstances.Panel1.Controls.Add(this.gridControlInstances);
            this.splitContainerControlInstances.Panel1.Controls.Add(this.labelListInfo);
            this.splitContainerControlInstances.Panel1.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainerControlInstances.Panel1.ShowCaption = true;
            this.splitContainerControlInstances.Panel1.Text = "Resource instances";
            // 
            // splitContainerControlInstances.Panel2
            // 
            this.splitContainerControlInstances.Panel2.Controls.Add(this.sortComboBoxEdit);
            this.splitContainerControlInstances.Panel2.Controls.Add(this.sortDepthComboBoxEdit);
            this.splitContainerControlInstances.Panel2.Controls.Add(this.gridNavigator);
            this.splitContainerControlInstances.Panel2.Controls.Add(this.lblSortField);
            this.splitContainerControlInstances.Panel2.Controls.Add(this.lblInlineDepth);
            this.splitContainerControlInstances.Panel2.Controls.Add(this.allocCallStacksGroup);
            this.splitContainerControlInstances.Panel2.Controls.Add(this.sortHideZeroValues);
            this.splitContainerControlInstances.Panel2.ShowCaption = true;
            this.splitContainerControlInstances.Panel2.Text = "Allocation stacks";
            this.splitContainerControlInstances.Size = new System.Drawing.Size(946, 487);
            this.splitContainerControlInstances.SplitterPosition = 454;
            this.splitContainerControlInstances.TabIndex = 11;
            this.splitContainerControlInstances.Text = "splitContainerControl1";
            // 
            // labelListInfo
            // 
            this.labelListInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelListInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelListInfo.Location = new System.Drawing.Point(3, 471);
            this.labelListInfo.Name = "labelListInfo";
            this.labelListInfo.Size = new System.Drawing.Size(448, 13);
            this.labelListInfo.TabIndex = 5;
            this.labelListInfo.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // sortComboBoxEdit
            // 
            this.sortComboBoxEdit.Location = new System.Drawing.Point(106, 30);
            this.sortComboBoxEdit.Name = "sortComboBoxEdit";
            this.sortComboBoxEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.sortComboBoxEdit.Size = new System.Drawing.Size(202, 20);
            this.sortComboBoxEdit.TabIndex = 13;
            // 
            // sortDepthComboBoxEdit
            // 
            this.sortDepthComboBoxEdit.Location = new System.Drawing.Point(106, 3);
            this.sortDepthComboBoxEdit.Name = "sortDepthComboBoxEdit";
            this.sortDepthComboBoxEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.sortDepthComboBoxEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.sortDepthComboBoxEdit.Size = new System.Drawing.Size(202, 20);
            this.sortDepthComboBoxEdit.TabIndex = 12;
            // 
            // gridNavigator
            // 
            this.gridNavigator.Buttons.Append.Visible = false;
            this.gridNavigator.Buttons.CancelEdit.Visible = false;
            this.gridNavigator.Buttons.Edit.Visible = false;
            this.gridNavigator.Buttons.EndEdit.Visible = false;
            this.gridNavigator.Buttons.NextPage.Visible = false;
            this.gridNavigator.Buttons.PrevPage.Visible = false;
            this.gridNavigator.Buttons.Remove.Visible = false;
            this.gridNavigator.Location = new System.Drawing.Point(106, 57);
            this.gridNavigator.Name = "gridNavigator";
            this.gridNavigator.Size = new System.Drawing.Size(202, 20);
            this.gridNavigator.TabIndex = 11;
            this.gridNavigator.TabStop = true;
            this.gridNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.gridNavigator.TextStringFormat = "N/A of 12,345";
            // 
            // ResourceDetailsControl
            // 
            this.Controls.Add(this.splitContainerControlInstances);
            this.Controls.Add(this.infoControl1);
            this.Name = "ResourceDetailsControl";
            this.Size = new System.Drawing.Size(946, 513);
            this.allocCallStacksGroup.ResumeLayout(false);
            this.panelAllocationStacks.ResumeLayout(false);
            this.panelAllocationStacks.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlCallStackAllocationStacks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlInstances)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInstances)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControlInstances)).EndInit();
            this.splitContainerControlInstances.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sortComboBoxEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sortDepthComboBoxEdit.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblSortField;
        private System.Windows.Forms.Label lblInlineDepth;
        private System.Windows.Forms.GroupBox allocCallStacksGroup;
        private System.Windows.Forms.Panel panelAllocationStacks;
        private DevExpress.XtraEditors.LabelControl sortLabel;
        private InfoControl labelInfo;
        private ResourceList gridControlCallStackAllocationStacks;
        private System.Windows.Forms.CheckBox sortHideZeroValues;
        private InfoControl infoControl1;

        private ResourceGridBehavior gridControlInstances;
        private DevExpress.XtraGrid.Columns.GridColumn colInstanceIsNew;
        private DevExpress.XtraGrid.Columns.GridColumn colInstanceId;
        private DevExpress.XtraGrid.Columns.GridColumn colWrappedBy;
        private DevExpress.XtraGrid.Columns.GridColumn colIdentifier;
        private DevExpress.XtraGrid.Columns.GridColumn colSize;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControlInstances;
        private DevExpress.XtraGrid.Columns.GridColumn colInstanceCreationKind;
        private ResourceGridView gridViewInstances;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit riCheckNewInstance;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox riComboCreationContext;
        private DevExpress.Utils.ImageCollection imageCollectionMain;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
        private DevExpress.XtraEditors.LabelControl label5;
        private DevExpress.XtraEditors.LabelControl labelListInfo;
        private NavigatorControl gridNavigator;
        private DevExpress.XtraEditors.ComboBoxEdit sortComboBoxEdit;
        private DevExpress.XtraEditors.ComboBoxEdit sortDepthComboBoxEdit;
    }
}

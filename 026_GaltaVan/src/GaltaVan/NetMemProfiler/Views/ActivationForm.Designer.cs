namespace GaltaVan.NetMemProfiler.Views
{
    partial class ActivationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            this.passwordEdit = new DevExpress.XtraEditors.TextEdit();
            this.activationFormDataBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.loginIdEdit = new DevExpress.XtraEditors.TextEdit();
            this.lblPassword = new DevExpress.XtraEditors.LabelControl();
            this.lblLicensee = new DevExpress.XtraEditors.LabelControl();
            this.lblLoginId = new DevExpress.XtraEditors.LabelControl();
            this.groupActivation = new DevExpress.XtraEditors.GroupControl();
            this.saveButton = new DevExpress.XtraEditors.SimpleButton();
            this.lblLicenseHeader = new DevExpress.XtraEditors.LabelControl();
            this.openButton = new DevExpress.XtraEditors.SimpleButton();
            this.lblMaintenance = new DevExpress.XtraEditors.LabelControl();
            this.lblMaintenanceCaption = new DevExpress.XtraEditors.LabelControl();
            this.lblLicenseType = new DevExpress.XtraEditors.LabelControl();
            this.lblLicenseTypeCaption = new DevExpress.XtraEditors.LabelControl();
            this.lblLicenseeCaption = new DevExpress.XtraEditors.LabelControl();
            this.renewButton = new DevExpress.XtraEditors.SimpleButton();
            this.statusTextBox = new DevExpress.XtraEditors.MemoEdit();
            this.groupInformation = new DevExpress.XtraEditors.GroupControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.lblStatus = new DevExpress.XtraEditors.LabelControl();
            this.lblLoginHeader = new DevExpress.XtraEditors.LabelControl();
            this.offlineInfoLinkLabel = new System.Windows.Forms.LinkLabel();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.activateButton = new DevExpress.XtraEditors.SimpleButton();
            this.panelInteraction = new DevExpress.XtraEditors.PanelControl();
            this.lblStatusMessage = new DevExpress.XtraEditors.LabelControl();
            this.lblIntro = new DevExpress.XtraEditors.LabelControl();
            this.userLoginIdEdit = new DevExpress.XtraEditors.TextEdit();
            this.userPasswordEdit = new DevExpress.XtraEditors.TextEdit();
            this.lblUserPassword = new DevExpress.XtraEditors.LabelControl();
            this.gridUsers = new DevExpress.XtraGrid.GridControl();
            this.gridViewUsers = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnLoginId = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnFullName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.lblUsers = new DevExpress.XtraEditors.LabelControl();
            this.lblUserLoginId = new DevExpress.XtraEditors.LabelControl();
            this.renewWithoutInternetLinkLabel = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.passwordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.activationFormDataBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loginIdEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupActivation)).BeginInit();
            this.groupActivation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupInformation)).BeginInit();
            this.groupInformation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelInteraction)).BeginInit();
            this.panelInteraction.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userLoginIdEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userPasswordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridUsers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewUsers)).BeginInit();
            this.SuspendLayout();
            // 
            // passwordEdit
            // 
            this.passwordEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.activationFormDataBindingSource, "Password", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.passwordEdit.Location = new System.Drawing.Point(114, 146);
            this.passwordEdit.Name = "passwordEdit";
            this.passwordEdit.Size = new System.Drawing.Size(260, 20);
            this.passwordEdit.TabIndex = 16;
            // 
            // activationFormDataBindingSource
            // 
            this.activationFormDataBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Licensing.ActivationFormData);
            // 
            // loginIdEdit
            // 
            this.loginIdEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.activationFormDataBindingSource, "LoginID", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.loginIdEdit.Location = new System.Drawing.Point(114, 120);
            this.loginIdEdit.Name = "loginIdEdit";
            this.loginIdEdit.Size = new System.Drawing.Size(260, 20);
            this.loginIdEdit.TabIndex = 14;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(15, 149);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(57, 13);
            this.lblPassword.TabIndex = 15;
            this.lblPassword.Text = "&Password:";
            // 
            // lblLicensee
            // 
            this.lblLicensee.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblLicensee.Location = new System.Drawing.Point(182, 42);
            this.lblLicensee.Name = "lblLicensee";
            this.lblLicensee.Size = new System.Drawing.Size(197, 13);
            this.lblLicensee.TabIndex = 19;
            // 
            // lblLoginId
            // 
            this.lblLoginId.Location = new System.Drawing.Point(15, 123);
            this.lblLoginId.Name = "lblLoginId";
            this.lblLoginId.Size = new System.Drawing.Size(55, 13);
            this.lblLoginId.TabIndex = 13;
            this.lblLoginId.Text = "&Login ID:";
            // 
            // groupActivation
            // 
            this.groupActivation.Controls.Add(this.saveButton);
            this.groupActivation.Controls.Add(this.lblLicensee);
            this.groupActivation.Controls.Add(this.lblLicenseHeader);
            this.groupActivation.Controls.Add(this.openButton);
            this.groupActivation.Controls.Add(this.lblMaintenance);
            this.groupActivation.Controls.Add(this.lblMaintenanceCaption);
            this.groupActivation.Controls.Add(this.lblLicenseType);
            this.groupActivation.Controls.Add(this.lblLicenseTypeCaption);
            this.groupActivation.Controls.Add(this.lblLicenseeCaption);
            this.groupActivation.Location = new System.Drawing.Point(10, 7);
            this.groupActivation.Name = "groupActivation";
            this.groupActivation.Size = new System.Drawing.Size(451, 107);
            this.groupActivation.TabIndex = 34;
            this.groupActivation.Text = "Activation";
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(385, 32);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(59, 23);
            this.saveButton.TabIndex = 20;
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // lblLicenseHeader
            // 
            this.lblLicenseHeader.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblLicenseHeader.Location = new System.Drawing.Point(7, 23);
            this.lblLicenseHeader.Name = "lblLicenseHeader";
            this.lblLicenseHeader.Size = new System.Drawing.Size(117, 13);
            this.lblLicenseHeader.TabIndex = 18;
            this.lblLicenseHeader.Text = "Current License";
            // 
            // openButton
            // 
            this.openButton.Location = new System.Drawing.Point(385, 70);
            this.openButton.Name = "openButton";
            this.openButton.Size = new System.Drawing.Size(59, 23);
            this.openButton.TabIndex = 16;
            this.openButton.Text = "Open";
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // lblMaintenance
            // 
            this.lblMaintenance.Location = new System.Drawing.Point(182, 80);
            this.lblMaintenance.Name = "lblMaintenance";
            this.lblMaintenance.Size = new System.Drawing.Size(0, 13);
            this.lblMaintenance.TabIndex = 17;
            // 
            // lblMaintenanceCaption
            // 
            this.lblMaintenanceCaption.Location = new System.Drawing.Point(7, 80);
            this.lblMaintenanceCaption.Name = "lblMaintenanceCaption";
            this.lblMaintenanceCaption.Size = new System.Drawing.Size(169, 13);
            this.lblMaintenanceCaption.TabIndex = 16;
            this.lblMaintenanceCaption.Text = "Maintenance expires:";
            // 
            // lblLicenseType
            // 
            this.lblLicenseType.Location = new System.Drawing.Point(182, 61);
            this.lblLicenseType.Name = "lblLicenseType";
            this.lblLicenseType.Size = new System.Drawing.Size(0, 13);
            this.lblLicenseType.TabIndex = 15;
            // 
            // lblLicenseTypeCaption
            // 
            this.lblLicenseTypeCaption.Location = new System.Drawing.Point(7, 61);
            this.lblLicenseTypeCaption.Name = "lblLicenseTypeCaption";
            this.lblLicenseTypeCaption.Size = new System.Drawing.Size(94, 13);
            this.lblLicenseTypeCaption.TabIndex = 14;
            this.lblLicenseTypeCaption.Text = "License type:";
            // 
            // lblLicenseeCaption
            // 
            this.lblLicenseeCaption.Location = new System.Drawing.Point(7, 42);
            this.lblLicenseeCaption.Name = "lblLicenseeCaption";
            this.lblLicenseeCaption.Size = new System.Drawing.Size(91, 13);
            this.lblLicenseeCaption.TabIndex = 1;
            this.lblLicenseeCaption.Text = "Licensed to:";
            // 
            // renewButton
            // 
            this.renewButton.Location = new System.Drawing.Point(236, 172);
            this.renewButton.Name = "renewButton";
            this.renewButton.Size = new System.Drawing.Size(138, 23);
            this.renewButton.TabIndex = 22;
            this.renewButton.Text = "&Request Access";
            this.renewButton.Click += new System.EventHandler(this.renewButton_Click);
            // 
            // statusTextBox
            // 
            this.statusTextBox.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.activationFormDataBindingSource, "Status", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.statusTextBox.EditValue = "ddd";
            this.statusTextBox.Location = new System.Drawing.Point(15, 220);
            this.statusTextBox.Name = "statusTextBox";
            this.statusTextBox.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.statusTextBox.Size = new System.Drawing.Size(362, 30);
            this.statusTextBox.TabIndex = 21;
            // 
            // groupInformation
            // 
            this.groupInformation.Controls.Add(this.labelControl1);
            this.groupInformation.Controls.Add(this.renewButton);
            this.groupInformation.Controls.Add(this.statusTextBox);
            this.groupInformation.Controls.Add(this.lblStatus);
            this.groupInformation.Controls.Add(this.lblLoginHeader);
            this.groupInformation.Controls.Add(this.passwordEdit);
            this.groupInformation.Controls.Add(this.loginIdEdit);
            this.groupInformation.Controls.Add(this.lblPassword);
            this.groupInformation.Controls.Add(this.lblLoginId);
            this.groupInformation.Location = new System.Drawing.Point(10, 122);
            this.groupInformation.Name = "groupInformation";
            this.groupInformation.ShowCaption = false;
            this.groupInformation.Size = new System.Drawing.Size(451, 292);
            this.groupInformation.TabIndex = 36;
            this.groupInformation.Text = "groupControl1";
            // 
            // labelControl1
            // 
            this.labelControl1.AllowHtmlString = true;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(9, 26);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(418, 70);
            this.labelControl1.TabIndex = 40;
            this.labelControl1.Text = resources.GetString("labelControl1.Text");
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(15, 201);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(96, 13);
            this.lblStatus.TabIndex = 20;
            this.lblStatus.Text = "Status:";
            // 
            // lblLoginHeader
            // 
            this.lblLoginHeader.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblLoginHeader.Location = new System.Drawing.Point(9, 7);
            this.lblLoginHeader.Name = "lblLoginHeader";
            this.lblLoginHeader.Size = new System.Drawing.Size(175, 13);
            this.lblLoginHeader.TabIndex = 19;
            this.lblLoginHeader.Text = "Login";
            // 
            // offlineInfoLinkLabel
            // 
            this.offlineInfoLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.offlineInfoLinkLabel.AutoSize = true;
            this.offlineInfoLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
            this.offlineInfoLinkLabel.Location = new System.Drawing.Point(3, 567);
            this.offlineInfoLinkLabel.Name = "offlineInfoLinkLabel";
            this.offlineInfoLinkLabel.Size = new System.Drawing.Size(372, 17);
            this.offlineInfoLinkLabel.TabIndex = 37;
            this.offlineInfoLinkLabel.TabStop = true;
            this.offlineInfoLinkLabel.Text = "See <a href=\"http://www.galtavan.se/support/kb/memprofserial\">this</a> for more in" +
    "fo.";
            this.offlineInfoLinkLabel.UseCompatibleTextRendering = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(355, 420);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(106, 23);
            this.cancelButton.TabIndex = 29;
            this.cancelButton.Text = "Cancel";
            // 
            // activateButton
            // 
            this.activateButton.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.activateButton.Appearance.Options.UseFont = true;
            this.activateButton.Location = new System.Drawing.Point(182, 420);
            this.activateButton.Name = "activateButton";
            this.activateButton.Size = new System.Drawing.Size(167, 23);
            this.activateButton.TabIndex = 28;
            this.activateButton.Text = "Activate";
            this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
            // 
            // panelInteraction
            // 
            this.panelInteraction.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelInteraction.Controls.Add(this.lblStatusMessage);
            this.panelInteraction.Controls.Add(this.lblIntro);
            this.panelInteraction.Controls.Add(this.userLoginIdEdit);
            this.panelInteraction.Controls.Add(this.userPasswordEdit);
            this.panelInteraction.Controls.Add(this.lblUserPassword);
            this.panelInteraction.Controls.Add(this.gridUsers);
            this.panelInteraction.Controls.Add(this.lblUsers);
            this.panelInteraction.Controls.Add(this.lblUserLoginId);
            this.panelInteraction.Location = new System.Drawing.Point(10, 122);
            this.panelInteraction.Name = "panelInteraction";
            this.panelInteraction.Size = new System.Drawing.Size(451, 292);
            this.panelInteraction.TabIndex = 38;
            // 
            // lblStatusMessage
            // 
            this.lblStatusMessage.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
            this.lblStatusMessage.Location = new System.Drawing.Point(11, 275);
            this.lblStatusMessage.Name = "lblStatusMessage";
            this.lblStatusMessage.Size = new System.Drawing.Size(329, 13);
            this.lblStatusMessage.TabIndex = 43;
            this.lblStatusMessage.Text = "NetUserProfiler _";
            // 
            // lblIntro
            // 
            this.lblIntro.AllowHtmlString = true;
            this.lblIntro.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblIntro.Location = new System.Drawing.Point(7, 0);
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.Size = new System.Drawing.Size(437, 28);
            this.lblIntro.TabIndex = 42;
            this.lblIntro.Text = @"License plastified ... flaffled";
            // 
            // userLoginIdEdit
            // 
            this.userLoginIdEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.activationFormDataBindingSource, "LoginID", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.userLoginIdEdit.EditValue = "ddd";
            this.userLoginIdEdit.Location = new System.Drawing.Point(81, 227);
            this.userLoginIdEdit.Name = "userLoginIdEdit";
            this.userLoginIdEdit.Size = new System.Drawing.Size(363, 20);
            this.userLoginIdEdit.TabIndex = 39;
            this.userLoginIdEdit.EditValueChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // userPasswordEdit
            // 
            this.userPasswordEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.activationFormDataBindingSource, "Password", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.userPasswordEdit.EditValue = "ddd";
            this.userPasswordEdit.Location = new System.Drawing.Point(81, 253);
            this.userPasswordEdit.Name = "userPasswordEdit";
            this.userPasswordEdit.Size = new System.Drawing.Size(363, 20);
            this.userPasswordEdit.TabIndex = 41;
            this.userPasswordEdit.EditValueChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // lblUserPassword
            // 
            this.lblUserPassword.Location = new System.Drawing.Point(11, 256);
            this.lblUserPassword.Name = "lblUserPassword";
            this.lblUserPassword.Size = new System.Drawing.Size(57, 13);
            this.lblUserPassword.TabIndex = 40;
            this.lblUserPassword.Text = "&Password:";
            // 
            // gridUsers
            // 
            this.gridUsers.DataSource = this.activationFormDataBindingSource;
            this.gridUsers.Location = new System.Drawing.Point(9, 53);
            this.gridUsers.MainView = this.gridViewUsers;
            this.gridUsers.Name = "gridUsers";
            this.gridUsers.Size = new System.Drawing.Size(435, 168);
            this.gridUsers.TabIndex = 37;
            this.gridUsers.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewUsers});
            this.gridUsers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridUsers_MouseDown);
            // 
            // gridViewUsers
            // 
            this.gridViewUsers.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnLoginId,
            this.gridColumnFullName});
            this.gridViewUsers.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridViewUsers.GridControl = this.gridUsers;
            this.gridViewUsers.Name = "gridViewUsers";
            this.gridViewUsers.OptionsBehavior.AllowIncrementalSearch = true;
            this.gridViewUsers.OptionsBehavior.Editable = false;
            this.gridViewUsers.OptionsBehavior.ReadOnly = true;
            this.gridViewUsers.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewUsers.OptionsSelection.MultiSelect = true;
            this.gridViewUsers.OptionsView.ShowGroupPanel = false;
            this.gridViewUsers.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumnLoginId, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewUsers.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridViewUsers_SelectionChanged);
            this.gridViewUsers.CustomDrawEmptyForeground += new DevExpress.XtraGrid.Views.Base.CustomDrawEventHandler(this.gridViewUsers_CustomDrawEmptyForeground);
            this.gridViewUsers.DoubleClick += new System.EventHandler(this.activationUsersGridPanel_DoubleClick);
            // 
            // gridColumnLoginId
            // 
            this.gridColumnLoginId.Caption = "Login ID";
            this.gridColumnLoginId.FieldName = "LoginId";
            this.gridColumnLoginId.Name = "gridColumnLoginId";
            this.gridColumnLoginId.Visible = true;
            this.gridColumnLoginId.VisibleIndex = 0;
            // 
            // gridColumnFullName
            // 
            this.gridColumnFullName.Caption = "Full Name";
            this.gridColumnFullName.FieldName = "FullName";
            this.gridColumnFullName.Name = "gridColumnFullName";
            this.gridColumnFullName.Visible = true;
            this.gridColumnFullName.VisibleIndex = 1;
            // 
            // lblUsers
            // 
            this.lblUsers.Location = new System.Drawing.Point(11, 34);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new System.Drawing.Size(85, 13);
            this.lblUsers.TabIndex = 36;
            this.lblUsers.Text = "Users:";
            // 
            // lblUserLoginId
            // 
            this.lblUserLoginId.Location = new System.Drawing.Point(11, 230);
            this.lblUserLoginId.Name = "lblUserLoginId";
            this.lblUserLoginId.Size = new System.Drawing.Size(55, 13);
            this.lblUserLoginId.TabIndex = 38;
            this.lblUserLoginId.Text = "&Login ID:";
            // 
            // renewWithoutInternetLinkLabel
            // 
            this.renewWithoutInternetLinkLabel.AutoSize = true;
            this.renewWithoutInternetLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
            this.renewWithoutInternetLinkLabel.Location = new System.Drawing.Point(12, 450);
            this.renewWithoutInternetLinkLabel.Name = "renewWithoutInternetLinkLabel";
            this.renewWithoutInternetLinkLabel.Size = new System.Drawing.Size(372, 17);
            this.renewWithoutInternetLinkLabel.TabIndex = 40;
            this.renewWithoutInternetLinkLabel.TabStop = true;
            this.renewWithoutInternetLinkLabel.Text = "See <a href=\"http://www.galtavan.se/support/kb/memprofrenewal\">this</a> for more i" +
    "nfo.";
            this.renewWithoutInternetLinkLabel.UseCompatibleTextRendering = true;
            this.renewWithoutInternetLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.renewWithoutInternetLinkLabel_LinkClicked);
            // 
            // ActivationForm
            // 
            this.AcceptButton = this.activateButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(473, 470);
            this.Controls.Add(this.panelInteraction);
            this.Controls.Add(this.renewWithoutInternetLinkLabel);
            this.Controls.Add(this.groupActivation);
            this.Controls.Add(this.offlineInfoLinkLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.activateButton);
            this.Controls.Add(this.groupInformation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MemProfiler Activation";
            ((System.ComponentModel.ISupportInitialize)(this.passwordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.activationFormDataBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loginIdEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupActivation)).EndInit();
            this.groupActivation.ResumeLayout(false);
            this.groupActivation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupInformation)).EndInit();
            this.groupInformation.ResumeLayout(false);
            this.groupInformation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelInteraction)).EndInit();
            this.panelInteraction.ResumeLayout(false);
            this.panelInteraction.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userLoginIdEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userPasswordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridUsers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewUsers)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraEditors.TextEdit passwordEdit;
        private DevExpress.XtraEditors.TextEdit loginIdEdit;
        private DevExpress.XtraEditors.LabelControl lblPassword;
        private DevExpress.XtraEditors.LabelControl lblLicensee;
        private DevExpress.XtraEditors.LabelControl lblLoginId;
        private DevExpress.XtraEditors.GroupControl groupActivation;
        private DevExpress.XtraEditors.SimpleButton saveButton;
        private DevExpress.XtraEditors.LabelControl lblLicenseHeader;
        private DevExpress.XtraEditors.SimpleButton openButton;
        private DevExpress.XtraEditors.LabelControl lblMaintenance;
        private DevExpress.XtraEditors.LabelControl lblMaintenanceCaption;
        private DevExpress.XtraEditors.LabelControl lblLicenseType;
        private DevExpress.XtraEditors.LabelControl lblLicenseTypeCaption;
        private DevExpress.XtraEditors.LabelControl lblLicenseeCaption;
        private DevExpress.XtraEditors.SimpleButton renewButton;
        private DevExpress.XtraEditors.MemoEdit statusTextBox;
        private DevExpress.XtraEditors.GroupControl groupInformation;
        private DevExpress.XtraEditors.LabelControl lblStatus;
        private DevExpress.XtraEditors.LabelControl lblLoginHeader;
        private System.Windows.Forms.LinkLabel offlineInfoLinkLabel;
        private System.Windows.Forms.BindingSource activationFormDataBindingSource;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.SimpleButton activateButton;
        private DevExpress.XtraEditors.PanelControl panelInteraction;
        private DevExpress.XtraEditors.TextEdit userLoginIdEdit;
        private DevExpress.XtraEditors.TextEdit userPasswordEdit;
        private DevExpress.XtraEditors.LabelControl lblUserPassword;
        private DevExpress.XtraGrid.GridControl gridUsers;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewUsers;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnLoginId;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnFullName;
        private DevExpress.XtraEditors.LabelControl lblUsers;
        private DevExpress.XtraEditors.LabelControl lblUserLoginId;
        private System.Windows.Forms.LinkLabel renewWithoutInternetLinkLabel;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl lblIntro;
        private DevExpress.XtraEditors.LabelControl lblStatusMessage;

    }
}

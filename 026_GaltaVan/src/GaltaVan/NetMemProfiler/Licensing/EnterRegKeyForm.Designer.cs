namespace GaltaVan.NetMemProfiler.Licensing
{
    partial class EnterRegKeyForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.LabelControl label2;
		private DevExpress.XtraEditors.MemoEdit keyEdit;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		private DevExpress.XtraEditors.TextEdit nameEdit;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.LabelControl labelControl4;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
		private DevExpress.XtraEditors.LabelControl errorLabel;
        private System.Windows.Forms.LinkLabel onlineLink;
		private DevExpress.XtraEditors.MemoEdit upgradeRegKeyEdit;
		private DevExpress.XtraEditors.LabelControl labelControl5;
		private DevExpress.XtraEditors.TextEdit upgradeRegNameEdit;
		private DevExpress.XtraEditors.LabelControl labelControl6;
		private DevExpress.XtraEditors.LabelControl updatedLicensesLabel;
		private DevExpress.XtraEditors.SimpleButton addUpgradeButton;
		private DevExpress.XtraEditors.GroupControl upgradeGroup;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterRegKeyForm));
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.label2 = new DevExpress.XtraEditors.LabelControl();
			this.keyEdit = new DevExpress.XtraEditors.MemoEdit();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.nameEdit = new DevExpress.XtraEditors.TextEdit();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.errorLabel = new DevExpress.XtraEditors.LabelControl();
			this.onlineLink = new System.Windows.Forms.LinkLabel();
			this.upgradeRegKeyEdit = new DevExpress.XtraEditors.MemoEdit();
			this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
			this.upgradeRegNameEdit = new DevExpress.XtraEditors.TextEdit();
			this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
			this.updatedLicensesLabel = new DevExpress.XtraEditors.LabelControl();
			this.addUpgradeButton = new DevExpress.XtraEditors.SimpleButton();
			this.upgradeGroup = new DevExpress.XtraEditors.GroupControl();
			((System.ComponentModel.ISupportInitialize)(this.keyEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nameEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.upgradeRegKeyEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.upgradeRegNameEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.upgradeGroup)).BeginInit();
			this.upgradeGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelControl3
			// 
			this.labelControl3.AllowHtmlString = true;
			this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl3.Location = new System.Drawing.Point(12, 88);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(449, 28);
			this.labelControl3.TabIndex = 2;
			this.labelControl3.Text = "You can copy the text from the confirmation e-mail and paste it into any field, t" +
    "he registration name and key will be automatically extracted.\r\n\r\n";
			this.labelControl3.Visible = false;
			// 
			// label2
			// 
			this.label2.AllowHtmlString = true;
			this.label2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.label2.Location = new System.Drawing.Point(12, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(449, 42);
			this.label2.TabIndex = 1;
			this.label2.Text = resources.GetString("label2.Text");
			// 
			// keyEdit
			// 
			this.keyEdit.EditValue = "";
			this.keyEdit.Location = new System.Drawing.Point(12, 183);
			this.keyEdit.Name = "keyEdit";
			this.keyEdit.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.keyEdit.Size = new System.Drawing.Size(449, 44);
			this.keyEdit.TabIndex = 6;
			this.keyEdit.EditValueChanged += new System.EventHandler(this.edit_EditValueChanged);
			this.keyEdit.TextChanged += new System.EventHandler(this.nameEdit_TextChanged);
			// 
			// labelControl2
			// 
			this.labelControl2.Location = new System.Drawing.Point(12, 165);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(82, 13);
			this.labelControl2.TabIndex = 5;
			this.labelControl2.Text = "Registration key:";
			// 
			// nameEdit
			// 
			this.nameEdit.EditValue = "";
			this.nameEdit.Location = new System.Drawing.Point(12, 139);
			this.nameEdit.Name = "nameEdit";
			this.nameEdit.Size = new System.Drawing.Size(449, 20);
			this.nameEdit.TabIndex = 4;
			this.nameEdit.EditValueChanged += new System.EventHandler(this.edit_EditValueChanged);
			this.nameEdit.TextChanged += new System.EventHandler(this.nameEdit_TextChanged);
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(12, 120);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(91, 13);
			this.labelControl1.TabIndex = 3;
			this.labelControl1.Text = "Registration name:";
			// 
			// labelControl4
			// 
			this.labelControl4.AllowHtmlString = true;
			this.labelControl4.Location = new System.Drawing.Point(12, 12);
			this.labelControl4.Name = "labelControl4";
			this.labelControl4.Size = new System.Drawing.Size(253, 14);
			this.labelControl4.TabIndex = 0;
			this.labelControl4.Text = "<b>Enter registration name and registration key</b>";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(390, 300);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 10;
			this.cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(309, 300);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 9;
			this.okButton.Text = "Next >";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// errorLabel
			// 
			this.errorLabel.AllowHtmlString = true;
			this.errorLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.errorLabel.Location = new System.Drawing.Point(12, 232);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(449, 28);
			this.errorLabel.TabIndex = 7;
			this.errorLabel.Text = "The entered registration key is an upgrade key, please enter registration informa" +
    "tion for the previous version below:";
			// 
			// onlineLink
			// 
			this.onlineLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.onlineLink.AutoSize = true;
			this.onlineLink.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
			this.onlineLink.Location = new System.Drawing.Point(12, 330);
			this.onlineLink.Name = "onlineLink";
			this.onlineLink.Size = new System.Drawing.Size(372, 17);
			this.onlineLink.TabIndex = 11;
			this.onlineLink.TabStop = true;
			this.onlineLink.Text = "Manage your licenses online at https://licensing.example/LicenseManager";
			this.onlineLink.UseCompatibleTextRendering = true;
			this.onlineLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.onlineLink_LinkClicked);
			// 
			// upgradeRegKeyEdit
			// 
			this.upgradeRegKeyEdit.EditValue = "";
			this.upgradeRegKeyEdit.Location = new System.Drawing.Point(7, 71);
			this.upgradeRegKeyEdit.Name = "upgradeRegKeyEdit";
			this.upgradeRegKeyEdit.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.upgradeRegKeyEdit.Size = new System.Drawing.Size(438, 44);
			this.upgradeRegKeyEdit.TabIndex = 3;
			// 
			// labelControl5
			// 
			this.labelControl5.Location = new System.Drawing.Point(7, 52);
			this.labelControl5.Name = "labelControl5";
			this.labelControl5.Size = new System.Drawing.Size(225, 13);
			this.labelControl5.TabIndex = 2;
			this.labelControl5.Text = "Registration key (for previous version/edition):";
			// 
			// upgradeRegNameEdit
			// 
			this.upgradeRegNameEdit.EditValue = "";
			this.upgradeRegNameEdit.Location = new System.Drawing.Point(7, 26);
			this.upgradeRegNameEdit.Name = "upgradeRegNameEdit";
			this.upgradeRegNameEdit.Size = new System.Drawing.Size(438, 20);
			this.upgradeRegNameEdit.TabIndex = 1;
			// 
			// labelControl6
			// 
			this.labelControl6.Location = new System.Drawing.Point(7, 7);
			this.labelControl6.Name = "labelControl6";
			this.labelControl6.Size = new System.Drawing.Size(234, 13);
			this.labelControl6.TabIndex = 0;
			this.labelControl6.Text = "Registration name (for previous version/edition):";
			// 
			// updatedLicensesLabel
			// 
			this.updatedLicensesLabel.Location = new System.Drawing.Point(7, 125);
			this.updatedLicensesLabel.Name = "updatedLicensesLabel";
			this.updatedLicensesLabel.Size = new System.Drawing.Size(182, 13);
			this.updatedLicensesLabel.TabIndex = 4;
			this.updatedLicensesLabel.Text = "Number of upgraded licenses: 0 (of 5)";
			// 
			// addUpgradeButton
			// 
			this.addUpgradeButton.Location = new System.Drawing.Point(293, 121);
			this.addUpgradeButton.Name = "addUpgradeButton";
			this.addUpgradeButton.Size = new System.Drawing.Size(152, 23);
			this.addUpgradeButton.TabIndex = 5;
			this.addUpgradeButton.Text = "Add registration information";
			this.addUpgradeButton.Click += new System.EventHandler(this.addUpgradeButton_Click);
			// 
			// upgradeGroup
			// 
			this.upgradeGroup.Controls.Add(this.labelControl6);
			this.upgradeGroup.Controls.Add(this.addUpgradeButton);
			this.upgradeGroup.Controls.Add(this.upgradeRegNameEdit);
			this.upgradeGroup.Controls.Add(this.updatedLicensesLabel);
			this.upgradeGroup.Controls.Add(this.labelControl5);
			this.upgradeGroup.Controls.Add(this.upgradeRegKeyEdit);
			this.upgradeGroup.Location = new System.Drawing.Point(9, 260);
			this.upgradeGroup.Name = "upgradeGroup";
			this.upgradeGroup.ShowCaption = false;
			this.upgradeGroup.Size = new System.Drawing.Size(452, 155);
			this.upgradeGroup.TabIndex = 8;
			this.upgradeGroup.Visible = false;
			// 
			// EnterRegKeyForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(473, 350);
			this.Controls.Add(this.upgradeGroup);
			this.Controls.Add(this.onlineLink);
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.labelControl4);
			this.Controls.Add(this.keyEdit);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.nameEdit);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.labelControl3);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnterRegKeyForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Register .NET Memory Profiler";
			((System.ComponentModel.ISupportInitialize)(this.keyEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nameEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.upgradeRegKeyEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.upgradeRegNameEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.upgradeGroup)).EndInit();
			this.upgradeGroup.ResumeLayout(false);
			this.upgradeGroup.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
    }
}

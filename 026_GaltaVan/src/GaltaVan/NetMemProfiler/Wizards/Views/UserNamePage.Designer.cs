namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    partial class UserNamePage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.GroupControl groupToken;
        private DevExpress.XtraEditors.SimpleButton buttonClearToken;
        private DevExpress.XtraEditors.TextEdit textLicenseId;
        private DevExpress.XtraEditors.MemoEdit memoLicenseInfo;
        private DevExpress.XtraEditors.LabelControl labelLicenseInfo;
        private DevExpress.XtraEditors.SimpleButton buttonSetToken;
        private DevExpress.XtraEditors.LabelControl labelToken;
        private DevExpress.XtraEditors.SimpleButton buttonFind;
        private DevExpress.XtraEditors.LabelControl labelReqServerVersion;
        private DevExpress.XtraEditors.LabelControl labelServerVersion;
        private DevExpress.XtraEditors.LabelControl labelCount;
        private DevExpress.XtraEditors.LabelControl labelLicenseUseCount;
        private DevExpress.XtraEditors.LabelControl labelLicenseId;
        private DevExpress.XtraEditors.GroupControl groupUser;
        private DevExpress.XtraEditors.SimpleButton buttonChangeLicense;
        private DevExpress.XtraEditors.LabelControl labelName;
        private DevExpress.XtraEditors.LabelControl labelEMailAddress;
        private DevExpress.XtraEditors.LabelControl labelEMail;
        private DevExpress.XtraEditors.LabelControl labelUser;
        private System.Windows.Forms.LinkLabel labelLICENSE;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserNamePage));
            this.groupToken = new DevExpress.XtraEditors.GroupControl();
            this.buttonClearToken = new DevExpress.XtraEditors.SimpleButton();
            this.textLicenseId = new DevExpress.XtraEditors.TextEdit();
            this.memoLicenseInfo = new DevExpress.XtraEditors.MemoEdit();
            this.labelLicenseInfo = new DevExpress.XtraEditors.LabelControl();
            this.buttonSetToken = new DevExpress.XtraEditors.SimpleButton();
            this.labelToken = new DevExpress.XtraEditors.LabelControl();
            this.buttonFind = new DevExpress.XtraEditors.SimpleButton();
            this.labelReqServerVersion = new DevExpress.XtraEditors.LabelControl();
            this.labelServerVersion = new DevExpress.XtraEditors.LabelControl();
            this.labelCount = new DevExpress.XtraEditors.LabelControl();
            this.labelLicenseUseCount = new DevExpress.XtraEditors.LabelControl();
            this.labelLicenseId = new DevExpress.XtraEditors.LabelControl();
            this.groupUser = new DevExpress.XtraEditors.GroupControl();
            this.buttonChangeLicense = new DevExpress.XtraEditors.SimpleButton();
            this.labelName = new DevExpress.XtraEditors.LabelControl();
            this.labelEMailAddress = new DevExpress.XtraEditors.LabelControl();
            this.labelEMail = new DevExpress.XtraEditors.LabelControl();
            this.labelUser = new DevExpress.XtraEditors.LabelControl();
            this.labelLICENSE = new System.Windows.Forms.LinkLabel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.groupToken)).BeginInit();
            this.groupToken.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textLicenseId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoLicenseInfo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupUser)).BeginInit();
            this.groupUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupToken
            // 
            this.groupToken.Controls.Add(this.buttonClearToken);
            this.groupToken.Controls.Add(this.textLicenseId);
            this.groupToken.Controls.Add(this.memoLicenseInfo);
            this.groupToken.Controls.Add(this.labelLicenseInfo);
            this.groupToken.Controls.Add(this.buttonSetToken);
            this.groupToken.Controls.Add(this.labelToken);
            this.groupToken.Controls.Add(this.buttonFind);
            this.groupToken.Controls.Add(this.labelReqServerVersion);
            this.groupToken.Controls.Add(this.labelServerVersion);
            this.groupToken.Controls.Add(this.labelCount);
            this.groupToken.Controls.Add(this.labelLicenseUseCount);
            this.groupToken.Controls.Add(this.labelLicenseId);
            this.groupToken.Location = new System.Drawing.Point(12, 12);
            this.groupToken.Name = "groupToken";
            this.groupToken.Size = new System.Drawing.Size(462, 152);
            this.groupToken.TabIndex = 2;
            this.groupToken.Text = "Licensing";
            // 
            // buttonClearToken
            // 
            this.buttonClearToken.Location = new System.Drawing.Point(398, 61);
            this.buttonClearToken.Name = "buttonClearToken";
            this.buttonClearToken.Size = new System.Drawing.Size(59, 23);
            this.buttonClearToken.TabIndex = 10;
            this.buttonClearToken.Text = "Clear";
            this.buttonClearToken.Click += new System.EventHandler(this.buttonClearToken_Click);
            // 
            // textLicenseId
            // 
            this.textLicenseId.Location = new System.Drawing.Point(104, 42);
            this.textLicenseId.Name = "textLicenseId";
            this.textLicenseId.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.textLicenseId.Properties.Appearance.Options.UseBackColor = true;
            this.textLicenseId.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.textLicenseId.Properties.ReadOnly = true;
            this.textLicenseId.Size = new System.Drawing.Size(275, 18);
            this.textLicenseId.TabIndex = 2;
            // 
            // memoLicenseInfo
            // 
            this.memoLicenseInfo.Location = new System.Drawing.Point(104, 61);
            this.memoLicenseInfo.Name = "memoLicenseInfo";
            this.memoLicenseInfo.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.memoLicenseInfo.Properties.Appearance.Options.UseBackColor = true;
            this.memoLicenseInfo.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.memoLicenseInfo.Properties.ReadOnly = true;
            this.memoLicenseInfo.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.memoLicenseInfo.Size = new System.Drawing.Size(296, 30);
            this.memoLicenseInfo.TabIndex = 4;
            // 
            // labelLicenseInfo
            // 
            this.labelLicenseInfo.Location = new System.Drawing.Point(7, 63);
            this.labelLicenseInfo.Name = "labelLicenseInfo";
            this.labelLicenseInfo.Size = new System.Drawing.Size(82, 13);
            this.labelLicenseInfo.TabIndex = 3;
            this.labelLicenseInfo.Text = "License Info:";
            // 
            // buttonSetToken
            // 
            this.buttonSetToken.Location = new System.Drawing.Point(398, 37);
            this.buttonSetToken.Name = "buttonSetToken";
            this.buttonSetToken.Size = new System.Drawing.Size(59, 23);
            this.buttonSetToken.TabIndex = 9;
            this.buttonSetToken.Text = "Set";
            this.buttonSetToken.Click += new System.EventHandler(this.buttonSetToken_Click);
            // 
            // labelToken
            // 
            this.labelToken.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelToken.Location = new System.Drawing.Point(7, 23);
            this.labelToken.Name = "labelToken";
            this.labelToken.Size = new System.Drawing.Size(117, 13);
            this.labelToken.TabIndex = 0;
            this.labelToken.Text = "License ID Valid:";
            // 
            // buttonFind
            // 
            this.buttonFind.Location = new System.Drawing.Point(396, 124);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(59, 23);
            this.buttonFind.TabIndex = 11;
            this.buttonFind.Text = "Find...";
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // labelReqServerVersion
            // 
            this.labelReqServerVersion.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelReqServerVersion.Location = new System.Drawing.Point(182, 129);
            this.labelReqServerVersion.Name = "labelReqServerVersion";
            this.labelReqServerVersion.Size = new System.Drawing.Size(197, 13);
            this.labelReqServerVersion.TabIndex = 8;
            // 
            // labelServerVersion
            // 
            this.labelServerVersion.Location = new System.Drawing.Point(7, 129);
            this.labelServerVersion.Name = "labelServerVersion";
            this.labelServerVersion.Size = new System.Drawing.Size(169, 13);
            this.labelServerVersion.TabIndex = 7;
            this.labelServerVersion.Text = "Server Version:";
            // 
            // labelCount
            // 
            this.labelCount.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelCount.Location = new System.Drawing.Point(182, 110);
            this.labelCount.Name = "labelCount";
            this.labelCount.Size = new System.Drawing.Size(197, 13);
            this.labelCount.TabIndex = 6;
            // 
            // labelLicenseUseCount
            // 
            this.labelLicenseUseCount.Location = new System.Drawing.Point(7, 110);
            this.labelLicenseUseCount.Name = "labelLicenseUseCount";
            this.labelLicenseUseCount.Size = new System.Drawing.Size(94, 13);
            this.labelLicenseUseCount.TabIndex = 5;
            this.labelLicenseUseCount.Text = "Count:";
            // 
            // labelLicenseId
            // 
            this.labelLicenseId.Location = new System.Drawing.Point(7, 42);
            this.labelLicenseId.Name = "labelLicenseId";
            this.labelLicenseId.Size = new System.Drawing.Size(91, 13);
            this.labelLicenseId.TabIndex = 1;
            this.labelLicenseId.Text = "License ID:";
            // 
            // groupUser
            // 
            this.groupUser.Controls.Add(this.buttonChangeLicense);
            this.groupUser.Controls.Add(this.labelName);
            this.groupUser.Controls.Add(this.labelEMailAddress);
            this.groupUser.Controls.Add(this.labelEMail);
            this.groupUser.Controls.Add(this.labelUser);
            this.groupUser.Location = new System.Drawing.Point(12, 170);
            this.groupUser.Name = "groupUser";
            this.groupUser.Size = new System.Drawing.Size(462, 119);
            this.groupUser.TabIndex = 3;
            this.groupUser.Text = "User";
            // 
            // buttonChangeLicense
            // 
            this.buttonChangeLicense.Location = new System.Drawing.Point(329, 84);
            this.buttonChangeLicense.Name = "buttonChangeLicense";
            this.buttonChangeLicense.Size = new System.Drawing.Size(126, 23);
            this.buttonChangeLicense.TabIndex = 4;
            this.buttonChangeLicense.Text = "Change License...";
            this.buttonChangeLicense.Click += new System.EventHandler(this.buttonChangeLicense_Click);
            // 
            // labelName
            // 
            this.labelName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelName.Location = new System.Drawing.Point(104, 33);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(340, 13);
            this.labelName.TabIndex = 1;
            // 
            // labelEMailAddress
            // 
            this.labelEMailAddress.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelEMailAddress.Location = new System.Drawing.Point(104, 52);
            this.labelEMailAddress.Name = "labelEMailAddress";
            this.labelEMailAddress.Size = new System.Drawing.Size(340, 13);
            this.labelEMailAddress.TabIndex = 3;
            // 
            // labelEMail
            // 
            this.labelEMail.Location = new System.Drawing.Point(7, 52);
            this.labelEMail.Name = "labelEMail";
            this.labelEMail.Size = new System.Drawing.Size(57, 13);
            this.labelEMail.TabIndex = 2;
            this.labelEMail.Text = "EMail:";
            // 
            // labelUser
            // 
            this.labelUser.Location = new System.Drawing.Point(7, 33);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(55, 13);
            this.labelUser.TabIndex = 0;
            this.labelUser.Text = "User:";
            // 
            // labelLICENSE
            // 
            this.labelLICENSE.AutoSize = true;
            this.labelLICENSE.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
            this.labelLICENSE.Location = new System.Drawing.Point(12, 324);
            this.labelLICENSE.Name = "labelLICENSE";
            this.labelLICENSE.Size = new System.Drawing.Size(372, 17);
            this.labelLICENSE.TabIndex = 1;
            this.labelLICENSE.TabStop = true;
            this.labelLICENSE.Text = "This software is licensed under a dual licensing scheme. See LICENSE for more inf" +
                "ormation.";
            this.labelLICENSE.UseCompatibleTextRendering = true;
            this.labelLICENSE.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.labelLICENSE_LinkClicked);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(368, 295);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(106, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            // 
            // UserNamePage
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(484, 344);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.labelLICENSE);
            this.Controls.Add(this.groupUser);
            this.Controls.Add(this.groupToken);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserNamePage";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License Information";
            ((System.ComponentModel.ISupportInitialize)(this.groupToken)).EndInit();
            this.groupToken.ResumeLayout(false);
            this.groupToken.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textLicenseId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoLicenseInfo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupUser)).EndInit();
            this.groupUser.ResumeLayout(false);
            this.groupUser.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

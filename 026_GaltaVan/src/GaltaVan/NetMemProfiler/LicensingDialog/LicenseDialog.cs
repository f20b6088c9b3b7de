/*
 * A fixed-size dialog built from DevExpress controls that shows license details and the active
 * user. Each string property reads and writes the text of its label or read-only box directly, so
 * a getter returns whatever is on screen. The buttons raise events with the dialog as sender,
 * leaving each decision to whatever subscribed. DialogShown and CloseDialog are exposed only
 * through the ILicenseDialog interface.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Licensing;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.LicensingDialog
{
	public class LicenseDialog : Form, ILicenseDialog, IGetNamedUserDialog
	{
		#region Public Events

		/// <summary>
		/// Raised by the Change button; with no subscriber the click does nothing.
		/// </summary>
		public event EventHandler ChangeActivationEvent;

		public event EventHandler RenewEvent;

        public event EventHandler ChangeActiveUserEvent;

		public event EventHandler UnregisterEvent;
		#endregion

        /// <summary>
        /// Backing field for ActiveUser; null means no active user, and both user labels are then
        /// blank.
        /// </summary>
        private UserInfo activeUser = null;

        private System.ComponentModel.IContainer components = null;
        private GroupControl licenseGroup;
        private SimpleButton changeButton;
        private LabelControl productNameLabel;
        private SimpleButton renewButton;
        private LabelControl supportExpiryDateLabel;
        private LabelControl supportExpiryDateCaptionLabel;
        private LabelControl licenseCountLabel;
        private LabelControl licenseCountCaptionLabel;
        private LabelControl registrationNameCaptionLabel;
        private GroupControl activeUserGroup;
        private SimpleButton changeActiveUserButton;
        private LabelControl activeUserLabel;
        private LabelControl activeUserEMailLabel;
        private LabelControl userEMailCaptionLabel;
        private LabelControl userNameCaptionLabel;
        private LinkLabel licenseManagerLink;
        private SimpleButton closeButton;
        private LabelControl registrationKeyCaptionLabel;
        private MemoEdit registrationKeyBox;
        private TextEdit registrationNameBox;
        private SimpleButton unregisterButton;

		public LicenseDialog()
		{
			this.InitializeComponent();
		}

        #region ILicenseDialog Members

        /// <summary>
        /// No separate field backs this property: the label text is the stored value.
        /// </summary>
        public string LicensedProduct
        {
            get
            {
                return this.productNameLabel.Text;
            }
            set
            {
                this.productNameLabel.Text = value;
            }
        }

        public string LicenseCount
        {
            get
            {
                return this.licenseCountLabel.Text;
            }
            set
            {
                this.licenseCountLabel.Text = value;
            }
        }

        public string SupportExpiryDate
        {
            get
            {
                return this.supportExpiryDateLabel.Text;
            }
            set
            {
                this.supportExpiryDateLabel.Text = value;
            }
        }

        /// <summary>
        /// The box is read-only, so this setter is the only way its text changes.
        /// </summary>
        public string RegistrationName
        {
            get
            {
                return this.registrationNameBox.Text;
            }
            set
            {
                this.registrationNameBox.Text = value;
            }
        }

        public string RegistrationKey
        {
            get
            {
                return this.registrationKeyBox.Text;
            }
            set
            {
                this.registrationKeyBox.Text = value;
            }
        }

        /// <summary>
        /// The active user of .NET Memory Profiler.
        /// </summary>
        public UserInfo ActiveUser
        {
            get
            {
                return this.activeUser;
            }
            set
            {
                // When the new value compares equal to the current one, the labels are left as
                // they are. Otherwise a null user clears both labels and a non-null user copies in
                // its Name and EMail.
                if (this.activeUser != value)
                {
                    this.activeUser = value;
                    if (this.activeUser != null)
                    {
                        this.activeUserLabel.Text = this.activeUser.Name;
                        this.activeUserEMailLabel.Text = this.activeUser.EMail;
                    }
                    else
                    {
                        this.activeUserLabel.Text = "";
                        this.activeUserEMailLabel.Text = "";
                    }
                }
            }
        }

        #endregion

		/// <summary>
		/// Only the component container is disposed here, and only when disposing is true; the
		/// controls themselves are released by the base Form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Event Handlers

		/// <summary>
		/// Ignores which part of the link was clicked and delegates entirely to EmailUtils.
		/// </summary>
		void LicenseManagerLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			EmailUtils.LaunchDefaultApplication();
		}

        private void ChangeButtonClicked(object sender, EventArgs e)
        {
            // The null check covers the case where no handler is attached, since raising a null
            // event would throw.
            if (this.ChangeActivationEvent != null)
            {
                this.ChangeActivationEvent(this, EventArgs.Empty);
            }
        }

		private void renewButton_Click(object sender, EventArgs e)
		{
			if (this.RenewEvent != null)
			{
				this.RenewEvent(this, EventArgs.Empty);
			}
		}

        private void ActiveUserButtonClicked(object sender, EventArgs e)
        {
            if (this.ChangeActiveUserEvent != null)
            {
                this.ChangeActiveUserEvent(this, EventArgs.Empty);
            }
        }

        private void unregisterButton_Click(object sender, EventArgs e)
        {
            if (this.UnregisterEvent != null)
            {
                this.UnregisterEvent(this, EventArgs.Empty);
            }
        }
		#endregion

        /// <summary>
        /// The BeginInit and SuspendLayout calls at the start are matched by EndInit and
        /// ResumeLayout at the end, so properties take effect together instead of forcing layout
        /// after each assignment. The close button sets DialogResult.Cancel and serves as both
        /// AcceptButton and CancelButton, so Enter and Esc both close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseDialog));
            this.licenseGroup = new GroupControl();
            this.unregisterButton = new SimpleButton();
            this.registrationNameBox = new TextEdit();
            this.registrationKeyBox = new MemoEdit();
            this.registrationKeyCaptionLabel = new LabelControl();
            this.changeButton = new SimpleButton();
            this.productNameLabel = new LabelControl();
            this.renewButton = new SimpleButton();
            this.supportExpiryDateLabel = new LabelControl();
            this.supportExpiryDateCaptionLabel = new LabelControl();
            this.licenseCountLabel = new LabelControl();
            this.licenseCountCaptionLabel = new LabelControl();
            this.registrationNameCaptionLabel = new LabelControl();
            this.activeUserGroup = new GroupControl();
            this.changeActiveUserButton = new SimpleButton();
            this.activeUserLabel = new LabelControl();
            this.activeUserEMailLabel = new LabelControl();
            this.userEMailCaptionLabel = new LabelControl();
            this.userNameCaptionLabel = new LabelControl();
            this.licenseManagerLink = new LinkLabel();
            this.closeButton = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.licenseGroup)).BeginInit();
            this.licenseGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.registrationNameBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.registrationKeyBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.activeUserGroup)).BeginInit();
            this.activeUserGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // licenseGroup
            // 
            this.licenseGroup.Controls.Add(this.unregisterButton);
            this.licenseGroup.Controls.Add(this.registrationNameBox);
            this.licenseGroup.Controls.Add(this.registrationKeyBox);
            this.licenseGroup.Controls.Add(this.registrationKeyCaptionLabel);
            this.licenseGroup.Controls.Add(this.changeButton);
            this.licenseGroup.Controls.Add(this.productNameLabel);
            this.licenseGroup.Controls.Add(this.renewButton);
            this.licenseGroup.Controls.Add(this.supportExpiryDateLabel);
            this.licenseGroup.Controls.Add(this.supportExpiryDateCaptionLabel);
            this.licenseGroup.Controls.Add(this.licenseCountLabel);
            this.licenseGroup.Controls.Add(this.licenseCountCaptionLabel);
            this.licenseGroup.Controls.Add(this.registrationNameCaptionLabel);
            this.licenseGroup.Location = new Point(12, 12);
            this.licenseGroup.Name = "licenseGroup";
            this.licenseGroup.Size = new Size(462, 152);
            this.licenseGroup.TabIndex = 2;
            this.licenseGroup.Text = "License information";
            // 
            // unregisterButton
            // 
            this.unregisterButton.Location = new Point(398, 61);
            this.unregisterButton.Name = "unregisterButton";
            this.unregisterButton.Size = new Size(59, 23);
            this.unregisterButton.TabIndex = 10;
            this.unregisterButton.Text = "Unregister";
            this.unregisterButton.Click += new EventHandler(this.unregisterButton_Click);
            // 
            // registrationNameBox
            // 
            this.registrationNameBox.Location = new Point(104, 42);
            this.registrationNameBox.Name = "registrationNameBox";
            this.registrationNameBox.Properties.Appearance.BackColor = SystemColors.Control;
            this.registrationNameBox.Properties.Appearance.Options.UseBackColor = true;
            this.registrationNameBox.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.registrationNameBox.Properties.ReadOnly = true;
            this.registrationNameBox.Size = new Size(275, 18);
            this.registrationNameBox.TabIndex = 2;
            // 
            // registrationKeyBox
            // 
            this.registrationKeyBox.Location = new Point(104, 61);
            this.registrationKeyBox.Name = "registrationKeyBox";
            this.registrationKeyBox.Properties.Appearance.BackColor = SystemColors.Control;
            this.registrationKeyBox.Properties.Appearance.Options.UseBackColor = true;
            this.registrationKeyBox.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.registrationKeyBox.Properties.ReadOnly = true;
            this.registrationKeyBox.Properties.ScrollBars = ScrollBars.None;
            this.registrationKeyBox.Size = new Size(296, 30);
            this.registrationKeyBox.TabIndex = 4;
            // 
            // registrationKeyCaptionLabel
            // 
            this.registrationKeyCaptionLabel.Location = new Point(7, 63);
            this.registrationKeyCaptionLabel.Name = "registrationKeyCaptionLabel";
            this.registrationKeyCaptionLabel.Size = new Size(82, 13);
            this.registrationKeyCaptionLabel.TabIndex = 3;
            this.registrationKeyCaptionLabel.Text = "Registration key:";
            // 
            // changeButton
            // 
            this.changeButton.Location = new Point(398, 37);
            this.changeButton.Name = "changeButton";
            this.changeButton.Size = new Size(59, 23);
            this.changeButton.TabIndex = 9;
            this.changeButton.Text = "Change";
            this.changeButton.Click += new EventHandler(this.ChangeButtonClicked);
            // 
            // productNameLabel
            // 
            this.productNameLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.productNameLabel.Location = new Point(7, 23);
            this.productNameLabel.Name = "productNameLabel";
            this.productNameLabel.Size = new Size(117, 13);
            this.productNameLabel.TabIndex = 0;
            this.productNameLabel.Text = ".NET Memory Profiler";
            // 
            // renewButton
            // 
            this.renewButton.Location = new Point(396, 124);
            this.renewButton.Name = "renewButton";
            this.renewButton.Size = new Size(59, 23);
            this.renewButton.TabIndex = 11;
            this.renewButton.Text = "Renew";
            this.renewButton.Click += new EventHandler(this.renewButton_Click);
            // 
            // supportExpiryDateLabel
            // 
            this.supportExpiryDateLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.supportExpiryDateLabel.Location = new Point(182, 129);
            this.supportExpiryDateLabel.Name = "supportExpiryDateLabel";
            this.supportExpiryDateLabel.Size = new Size(197, 13);
            this.supportExpiryDateLabel.TabIndex = 8;
            // 
            // supportExpiryDateCaptionLabel
            // 
            this.supportExpiryDateCaptionLabel.Location = new Point(7, 129);
            this.supportExpiryDateCaptionLabel.Name = "supportExpiryDateCaptionLabel";
            this.supportExpiryDateCaptionLabel.Size = new Size(169, 13);
            this.supportExpiryDateCaptionLabel.TabIndex = 7;
            this.supportExpiryDateCaptionLabel.Text = "Support and upgrades expiry date:";
            // 
            // licenseCountLabel
            // 
            this.licenseCountLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.licenseCountLabel.Location = new Point(182, 110);
            this.licenseCountLabel.Name = "licenseCountLabel";
            this.licenseCountLabel.Size = new Size(197, 13);
            this.licenseCountLabel.TabIndex = 6;
            // 
            // licenseCountCaptionLabel
            // 
            this.licenseCountCaptionLabel.Location = new Point(7, 110);
            this.licenseCountCaptionLabel.Name = "licenseCountCaptionLabel";
            this.licenseCountCaptionLabel.Size = new Size(94, 13);
            this.licenseCountCaptionLabel.TabIndex = 5;
            this.licenseCountCaptionLabel.Text = "Number of licenses:";
            // 
            // registrationNameCaptionLabel
            // 
            this.registrationNameCaptionLabel.Location = new Point(7, 42);
            this.registrationNameCaptionLabel.Name = "registrationNameCaptionLabel";
            this.registrationNameCaptionLabel.Size = new Size(91, 13);
            this.registrationNameCaptionLabel.TabIndex = 1;
            this.registrationNameCaptionLabel.Text = "Registration name:";
            // 
            // activeUserGroup
            // 
            this.activeUserGroup.Controls.Add(this.changeActiveUserButton);
            this.activeUserGroup.Controls.Add(this.activeUserLabel);
            this.activeUserGroup.Controls.Add(this.activeUserEMailLabel);
            this.activeUserGroup.Controls.Add(this.userEMailCaptionLabel);
            this.activeUserGroup.Controls.Add(this.userNameCaptionLabel);
            this.activeUserGroup.Location = new Point(12, 170);
            this.activeUserGroup.Name = "activeUserGroup";
            this.activeUserGroup.Size = new Size(462, 119);
            this.activeUserGroup.TabIndex = 3;
            this.activeUserGroup.Text = "Active user";
            // 
            // changeActiveUserButton
            // 
            this.changeActiveUserButton.Location = new Point(329, 84);
            this.changeActiveUserButton.Name = "changeActiveUserButton";
            this.changeActiveUserButton.Size = new Size(126, 23);
            this.changeActiveUserButton.TabIndex = 4;
            this.changeActiveUserButton.Text = "Change active user";
            this.changeActiveUserButton.Click += new EventHandler(this.ActiveUserButtonClicked);
            // 
            // activeUserLabel
            // 
            this.activeUserLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.activeUserLabel.Location = new Point(104, 33);
            this.activeUserLabel.Name = "activeUserLabel";
            this.activeUserLabel.Size = new Size(340, 13);
            this.activeUserLabel.TabIndex = 1;
            // 
            // activeUserEMailLabel
            // 
            this.activeUserEMailLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.activeUserEMailLabel.Location = new Point(104, 52);
            this.activeUserEMailLabel.Name = "activeUserEMailLabel";
            this.activeUserEMailLabel.Size = new Size(340, 13);
            this.activeUserEMailLabel.TabIndex = 3;
            // 
            // userEMailCaptionLabel
            // 
            this.userEMailCaptionLabel.Location = new Point(7, 52);
            this.userEMailCaptionLabel.Name = "userEMailCaptionLabel";
            this.userEMailCaptionLabel.Size = new Size(57, 13);
            this.userEMailCaptionLabel.TabIndex = 2;
            this.userEMailCaptionLabel.Text = "User e-mail:";
            // 
            // userNameCaptionLabel
            // 
            this.userNameCaptionLabel.Location = new Point(7, 33);
            this.userNameCaptionLabel.Name = "userNameCaptionLabel";
            this.userNameCaptionLabel.Size = new Size(55, 13);
            this.userNameCaptionLabel.TabIndex = 0;
            this.userNameCaptionLabel.Text = "User name:";
            // 
            // licenseManagerLink
            // 
            this.licenseManagerLink.AutoSize = true;
            this.licenseManagerLink.LinkArea = new LinkArea(31, 40);
            this.licenseManagerLink.Location = new Point(12, 324);
            this.licenseManagerLink.Name = "licenseManagerLink";
            this.licenseManagerLink.Size = new Size(372, 17);
            this.licenseManagerLink.TabIndex = 1;
            this.licenseManagerLink.TabStop = true;
            this.licenseManagerLink.Text = "Manage your licenses online at https://licensing.example/LicenseManager";
            this.licenseManagerLink.UseCompatibleTextRendering = true;
            this.licenseManagerLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LicenseManagerLinkClicked);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Location = new Point(368, 295);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(106, 23);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Close";
            // 
            // LicenseDialog
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(484, 344);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.licenseManagerLink);
            this.Controls.Add(this.activeUserGroup);
            this.Controls.Add(this.licenseGroup);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler License Information";
            ((System.ComponentModel.ISupportInitialize)(this.licenseGroup)).EndInit();
            this.licenseGroup.ResumeLayout(false);
            this.licenseGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.registrationNameBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.registrationKeyBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.activeUserGroup)).EndInit();
            this.activeUserGroup.ResumeLayout(false);
            this.activeUserGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region ILicenseDialog Members

        /// <summary>
        /// An explicit interface implementation, so it can only be called through an ILicenseDialog
        /// reference.
        /// </summary>
        void ILicenseDialog.CloseDialog()
        {
            this.Close();
        }

        /// <summary>
        /// Forwards add and remove to Form.Shown, so handlers run after the form has been
        /// displayed.
        /// </summary>
        event EventHandler ILicenseDialog.DialogShown
        {
            add
            {
                Shown += value;
            }
            remove
            {
                Shown -= value;
            }
        }

        #endregion

	}
}

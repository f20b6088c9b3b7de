/*
 * Shows a dialog for an expired support subscription and lets the user pick a renewal path through
 * a group of radio options, exposed as an IRenewLicenseView. A caller sets the expiry date and the
 * enable flags, then reads Selection, SkipRenewal and ExtensionKey back. The OK button raises
 * NextClick so a handler can validate the choice and keep the dialog open by cancelling. The
 * two-year purchase option appears only after SetExpirationDate sees a lapse of more than 30 days.
 */
using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.Profiler.Presenters;
using System;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Licensing
{
	public class SubscriptionExpiredForm : Form, IRenewLicenseView
	{
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private System.Windows.Forms.Button okButton;
		private DevExpress.XtraEditors.CheckEdit purchaseRadio;
		private DevExpress.XtraEditors.CheckEdit extensionKeyRadio;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		private DevExpress.XtraEditors.LabelControl expirationLabel;
		private System.Windows.Forms.LinkLabel onlineLink;
		private DevExpress.XtraEditors.LabelControl labelControl4;
		private DevExpress.XtraEditors.TextEdit extensionKeyEdit;
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.CheckEdit noRenewalRadio;
		private DevExpress.XtraEditors.CheckEdit remindCheck;
		private DevExpress.XtraEditors.PanelControl panelControl1;
		private DevExpress.XtraEditors.LabelControl labelControl5;
		private DevExpress.XtraEditors.CheckEdit regKeyRadio;
		private DevExpress.XtraEditors.LabelControl twoYearLabel;
		private DevExpress.XtraEditors.CheckEdit purchaseTwoYearCheck;

		public SubscriptionExpiredForm()
		{
			InitializeComponent();
		}

        public void SetExpirationDate(DateTime? value)
        {
            // With no date, the generic text is shown and the two-year controls stay hidden, so
            // Selection can never return the two-year choice.
            if (value.HasValue)
            {
                expirationLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture,
                    "Your support and upgrades subscription expired on <b>{0:MMM d, yyyy}</b>. To continue to get support and version upgrades, you need to renew the subscription.",
                    value);

                if ((DateTime.Now - value.Value) > TimeSpan.FromDays(30))
                {
                    // The two-year end is the expiry date plus 730 days, but never less than a
                    // year from now. Lapsed 400 days: expiry+730 is now+330, so it becomes
                    // now+365. Lapsed 40 days: now+690 is kept.
                    DateTime twoYearDate = value.Value + TimeSpan.FromDays(365 + 365);
                    if(twoYearDate < DateTime.Now + TimeSpan.FromDays(365))
                    {
                        twoYearDate = DateTime.Now + TimeSpan.FromDays(365);
                    }

                    // The single-year date is expiry+365 with no floor, so after a long lapse it
                    // can be earlier than today.
                    twoYearLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture,
                        "<b>NOTE!</b> A single year renewal will extend the subscription until <b>{0:MMM d, yyyy}</b>.\r\n" +
                        "A two year renewal will extend the subscription until <b>{1:MMM d, yyyy}</b>.",
                        value.Value + TimeSpan.FromDays(365), twoYearDate);

                    twoYearLabel.Visible = true;
                    purchaseTwoYearCheck.Visible = true;
                }
            }
            else
            {
                expirationLabel.Text = "Your support and upgrades subscription has expired. To continue to get support and version upgrades, you need to renew the subscription.";
            }
        }

        public RenewSelection Selection
        {
            get
            {
                if (purchaseRadio.Checked)
                {
                    // Visible is checked because purchaseTwoYearCheck starts checked even while it
                    // is hidden.
                    if (purchaseTwoYearCheck.Visible && purchaseTwoYearCheck.Checked)
                    {
                        return RenewSelection.PurchaseTwoYearRenewal;
                    }

                    return RenewSelection.PurchaseRenewal;
                }

                if (extensionKeyRadio.Checked)
                    return RenewSelection.EnterExtension;
                if (regKeyRadio.Checked)
                    return RenewSelection.EnterRegistrationKey;

                // Reached when noRenewalRadio is checked or when no radio is checked at all.
                return RenewSelection.NoRenewal;
            }
            set
            {
                switch (value)
                {
                    case RenewSelection.PurchaseRenewal:
                    // Only the purchase radio is set here. The two-year checkbox keeps its own
                    // state, so it decides between the two purchase choices.
                    case RenewSelection.PurchaseTwoYearRenewal:
                        purchaseRadio.Checked = true;
                        break;
                    case RenewSelection.EnterExtension:
                        extensionKeyRadio.Checked = true;
                        break;
                    case RenewSelection.EnterRegistrationKey:
                        regKeyRadio.Checked = true;
                        break;
                    case RenewSelection.NoRenewal:
                        noRenewalRadio.Checked = true;
                        // Any other value changes nothing.
                        break;
                }
            }
        }

        public bool SkipRenewal
        {
            // Returns false only when the user chose not to renew and also ticked "Remind me
            // later".
            get { return (Selection != RenewSelection.NoRenewal) || remindCheck.Checked == false; }
            // The setter writes only the checkbox, so reading the value back can differ when a
            // renewal option is selected.
            set { remindCheck.Checked = !value; }
        }

        public bool EnableEvaluation
        {
            // Evaluation is never offered in this view, so the setter ignores its value.
            get { return false; }
            set { }
        }

        public bool EnableEnterExtension
        {
            // The getter reads only the radio. The setter keeps the key box in step with it.
            get { return extensionKeyRadio.Enabled; }
            set
            {
                extensionKeyRadio.Enabled = value;
                extensionKeyEdit.Enabled = value;
            }
        }

        public string ExtensionKey
        {
            get { return extensionKeyEdit.Text; }
            set { extensionKeyEdit.Text = value; }
        }

        public event System.ComponentModel.CancelEventHandler NextClick;

        private void okButton_Click(object sender, EventArgs e)
        {
            var arg = new System.ComponentModel.CancelEventArgs();
            // A handler can set Cancel, for example after a bad key, to keep the dialog open.
            if (NextClick != null)
                NextClick(this, arg);
            if (arg.Cancel == false)
                DialogResult = DialogResult.OK;
        }

        private void onlineLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Utilities.LicenseManagerLink_LinkClicked();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubscriptionExpiredForm));
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.okButton = new System.Windows.Forms.Button();
            this.purchaseRadio = new DevExpress.XtraEditors.CheckEdit();
            this.extensionKeyRadio = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.expirationLabel = new DevExpress.XtraEditors.LabelControl();
            this.onlineLink = new System.Windows.Forms.LinkLabel();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.extensionKeyEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.noRenewalRadio = new DevExpress.XtraEditors.CheckEdit();
            this.remindCheck = new DevExpress.XtraEditors.CheckEdit();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.regKeyRadio = new DevExpress.XtraEditors.CheckEdit();
            this.twoYearLabel = new DevExpress.XtraEditors.LabelControl();
            this.purchaseTwoYearCheck = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.purchaseRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.extensionKeyRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.extensionKeyEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noRenewalRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.remindCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.regKeyRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.purchaseTwoYearCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(30, 131);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(365, 13);
            this.labelControl1.TabIndex = 3;
            this.labelControl1.Text = "Use this option to open the online order page for .NET Memory Profiler.";
            // 
            // okButton
            // 
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(380, 15);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // purchaseRadio
            // 
            this.purchaseRadio.EditValue = true;
            this.purchaseRadio.Location = new System.Drawing.Point(12, 114);
            this.purchaseRadio.Name = "purchaseRadio";
            this.purchaseRadio.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.purchaseRadio.Properties.Appearance.Options.UseFont = true;
            this.purchaseRadio.Properties.Caption = "Purchase subscription renewal";
            this.purchaseRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio1;
            this.purchaseRadio.Properties.RadioGroupIndex = 0;
            this.purchaseRadio.Size = new System.Drawing.Size(231, 19);
            this.purchaseRadio.TabIndex = 2;
            // 
            // extensionKeyRadio
            // 
            this.extensionKeyRadio.Location = new System.Drawing.Point(12, 197);
            this.extensionKeyRadio.Name = "extensionKeyRadio";
            this.extensionKeyRadio.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.extensionKeyRadio.Properties.Appearance.Options.UseFont = true;
            this.extensionKeyRadio.Properties.Caption = "Enter support and upgrades renewal key";
            this.extensionKeyRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio1;
            this.extensionKeyRadio.Properties.RadioGroupIndex = 0;
            this.extensionKeyRadio.Size = new System.Drawing.Size(287, 19);
            this.extensionKeyRadio.TabIndex = 4;
            this.extensionKeyRadio.TabStop = false;
            // 
            // labelControl2
            // 
            this.labelControl2.AllowHtmlString = true;
            this.labelControl2.Location = new System.Drawing.Point(14, 12);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(292, 15);
            this.labelControl2.TabIndex = 0;
            this.labelControl2.Text = "<size=+1><b>Support and upgrades subscription has expired</b></size>";
            // 
            // expirationLabel
            // 
            this.expirationLabel.AllowHtmlString = true;
            this.expirationLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.expirationLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.expirationLabel.Location = new System.Drawing.Point(14, 32);
            this.expirationLabel.Name = "expirationLabel";
            this.expirationLabel.Size = new System.Drawing.Size(441, 28);
            this.expirationLabel.TabIndex = 1;
            this.expirationLabel.Text = "The support and upgrades subscription has expired on {0:MMM d, yyyy}. To continue" +
    " to get support and version upgrades, you need to renew the subscription. ";
            // 
            // onlineLink
            // 
            this.onlineLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.onlineLink.AutoSize = true;
            this.onlineLink.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
            this.onlineLink.Location = new System.Drawing.Point(10, 42);
            this.onlineLink.Name = "onlineLink";
            this.onlineLink.Size = new System.Drawing.Size(372, 17);
            this.onlineLink.TabIndex = 13;
            this.onlineLink.TabStop = true;
            this.onlineLink.Text = "Manage your licenses online at https://vendorweb.example/LicenseManager";
            this.onlineLink.UseCompatibleTextRendering = true;
            this.onlineLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.onlineLink_LinkClicked);
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl4.Location = new System.Drawing.Point(30, 215);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(365, 13);
            this.labelControl4.TabIndex = 5;
            this.labelControl4.Text = "Use this option if you have a subscription renewal key.";
            // 
            // extensionKeyEdit
            // 
            this.extensionKeyEdit.Location = new System.Drawing.Point(28, 233);
            this.extensionKeyEdit.Name = "extensionKeyEdit";
            this.extensionKeyEdit.Properties.Mask.EditMask = "[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}";
            this.extensionKeyEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.extensionKeyEdit.Properties.Mask.ShowPlaceHolders = false;
            this.extensionKeyEdit.Size = new System.Drawing.Size(255, 20);
            this.extensionKeyEdit.TabIndex = 6;
            // 
            // labelControl3
            // 
            this.labelControl3.AllowHtmlString = true;
            this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl3.Location = new System.Drawing.Point(14, 66);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(441, 42);
            this.labelControl3.TabIndex = 14;
            this.labelControl3.Text = resources.GetString("labelControl3.Text");
            // 
            // noRenewalRadio
            // 
            this.noRenewalRadio.Location = new System.Drawing.Point(12, 325);
            this.noRenewalRadio.Name = "noRenewalRadio";
            this.noRenewalRadio.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.noRenewalRadio.Properties.Appearance.Options.UseFont = true;
            this.noRenewalRadio.Properties.Caption = "Continue without renewing";
            this.noRenewalRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio1;
            this.noRenewalRadio.Properties.RadioGroupIndex = 0;
            this.noRenewalRadio.Size = new System.Drawing.Size(395, 19);
            this.noRenewalRadio.TabIndex = 15;
            this.noRenewalRadio.TabStop = false;
            // 
            // remindCheck
            // 
            this.remindCheck.Location = new System.Drawing.Point(27, 344);
            this.remindCheck.Name = "remindCheck";
            this.remindCheck.Properties.Caption = "Remind me later";
            this.remindCheck.Size = new System.Drawing.Size(271, 19);
            this.remindCheck.TabIndex = 16;
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.okButton);
            this.panelControl1.Controls.Add(this.onlineLink);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl1.Location = new System.Drawing.Point(0, 384);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(477, 60);
            this.panelControl1.TabIndex = 17;
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelControl5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl5.Location = new System.Drawing.Point(30, 285);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(365, 33);
            this.labelControl5.TabIndex = 19;
            this.labelControl5.Text = "Use this option if you have a new license registration key, or if you have an eva" +
    "luation extension key.";
            // 
            // regKeyRadio
            // 
            this.regKeyRadio.Location = new System.Drawing.Point(12, 266);
            this.regKeyRadio.Name = "regKeyRadio";
            this.regKeyRadio.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.regKeyRadio.Properties.Appearance.Options.UseFont = true;
            this.regKeyRadio.Properties.Caption = "Enter registration key";
            this.regKeyRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio1;
            this.regKeyRadio.Properties.RadioGroupIndex = 0;
            this.regKeyRadio.Size = new System.Drawing.Size(200, 19);
            this.regKeyRadio.TabIndex = 18;
            this.regKeyRadio.TabStop = false;
            // 
            // twoYearLabel
            // 
            this.twoYearLabel.AllowHtmlString = true;
            this.twoYearLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.twoYearLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.twoYearLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.twoYearLabel.Location = new System.Drawing.Point(30, 146);
            this.twoYearLabel.Name = "twoYearLabel";
            this.twoYearLabel.Size = new System.Drawing.Size(425, 28);
            this.twoYearLabel.TabIndex = 20;
            this.twoYearLabel.Text = "<b>NOTE!</b> A single year renewal will extend the subscription until Jan 23, 201" +
    "3. A two year renewal will extend the subscription until April 8, 2015.";
            this.twoYearLabel.Visible = false;
            // 
            // purchaseTwoYearCheck
            // 
            this.purchaseTwoYearCheck.EditValue = true;
            this.purchaseTwoYearCheck.Location = new System.Drawing.Point(27, 175);
            this.purchaseTwoYearCheck.Name = "purchaseTwoYearCheck";
            this.purchaseTwoYearCheck.Properties.Caption = "Purchase a two-year subscription renewal";
            this.purchaseTwoYearCheck.Size = new System.Drawing.Size(271, 19);
            this.purchaseTwoYearCheck.TabIndex = 21;
            this.purchaseTwoYearCheck.Visible = false;
            // 
            // SubscriptionExpiredForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(477, 444);
            this.Controls.Add(this.purchaseTwoYearCheck);
            this.Controls.Add(this.twoYearLabel);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.regKeyRadio);
            this.Controls.Add(this.remindCheck);
            this.Controls.Add(this.noRenewalRadio);
            this.Controls.Add(this.labelControl3);
            this.Controls.Add(this.extensionKeyEdit);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.expirationLabel);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.purchaseRadio);
            this.Controls.Add(this.extensionKeyRadio);
            this.Controls.Add(this.panelControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SubscriptionExpiredForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler";
            ((System.ComponentModel.ISupportInitialize)(this.purchaseRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.extensionKeyRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.extensionKeyEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noRenewalRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.remindCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.regKeyRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.purchaseTwoYearCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

		/// <summary>
		/// The explicit interface implementation lets a caller holding only IRenewLicenseView close
		/// the form through the inherited Form.Close.
		/// </summary>
		void IRenewLicenseView.Close()
		{
			this.Close();
		}
	}
}

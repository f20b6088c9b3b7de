/*
 * A registration dialog that collects a registration name and key, plus an optional name and key
 * for a previous version, and exposes them through IRegKeyView so that outside code can read, fill
 * and validate them. Edits to the name or key field raise KeyChanged, the upgrade button raises
 * AddUpgradeKeyClick, and the Next button raises a cancelable NextClick before the dialog closes
 * with OK. UpgradesVisible shows or hides the upgrade group and switches the form between a
 * compact size and a full size, and ScaleControl keeps both sizes in step with form scaling.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Licensing
{
    public partial class EnterRegKeyForm : Form, IRegKeyView
    {
        /// <summary>
        /// Compact size without the upgrade group; taken after InitializeComponent and taken again
        /// after each scaling pass.
        /// </summary>
        Size m_orgSize;
        /// <summary>
        /// Size used when the upgrade group is shown, given in unscaled units until ScaleControl
        /// multiplies it.
        /// </summary>
        Size m_fullSize = new Size(479, 498);

        public EnterRegKeyForm()
        {
            this.InitializeComponent();
            this.m_orgSize = this.Size;
        }

        /// <summary>
        /// Each call multiplies m_fullSize again, so repeated scaling compounds; with factor 1.25,
        /// 479x498 becomes 599x622, since Math.Round rounds 622.5 to the even 622.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            this.m_orgSize = this.Size;
            this.m_fullSize = new Size((int)Math.Round(this.m_fullSize.Width * factor.Width),
                (int)Math.Round( this.m_fullSize.Height * factor.Height));
        }
        #region IRegKeyView Members

        public string RegName
        {
            get { return this.nameEdit.Text; }
            set { this.nameEdit.Text = value; }
        }

        public string RegKey
        {
            get { return this.keyEdit.Text; }
            set { this.keyEdit.Text = value; }
        }

        public string UpgradeRegName
        {
            get { return this.upgradeRegNameEdit.Text; }
            set { this.upgradeRegNameEdit.Text = value; }
        }

        public string UpgradeRegKey
        {
            get { return this.upgradeRegKeyEdit.Text; }
            set { this.upgradeRegKeyEdit.Text = value; }
        }

        public string RegKeyError
        {
            get { return this.errorLabel.Text; }
            set { this.errorLabel.Text = value; }
        }

        public bool EnableNext
        {
            get { return this.okButton.Enabled; }
            set { this.okButton.Enabled = value; }
        }

        public bool UpgradesVisible
        {
            get { return this.upgradeGroup.Visible; }
            set
            {
                // The form size changes along with visibility so that the group at y=260 is not
                // clipped by the compact height of 350.
                if (value)
                {
                    this.Size = this.m_fullSize;
                    this.upgradeGroup.Visible = true;
                }
                else
                {
                    this.Size = this.m_orgSize;
                    this.upgradeGroup.Visible = false;
                }
            }
        }

        public string UpdatedLicensesLabel
        {
            get { return this.updatedLicensesLabel.Text; }
            set { this.updatedLicensesLabel.Text = value; }
        }

        public event EventHandler KeyChanged;

        public event System.EventHandler CheckRegistrationClick;

        #endregion

        private void checkKeyButton_Click(object sender, EventArgs e)
        {
            if (this.CheckRegistrationClick != null)
                this.CheckRegistrationClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Wired to both nameEdit and keyEdit, for EditValueChanged as well as TextChanged, so
        /// listeners may get several KeyChanged calls for one edit.
        /// </summary>
        private void edit_EditValueChanged(object sender, EventArgs e)
        {
            if (this.KeyChanged != null)
                this.KeyChanged(this, EventArgs.Empty);
        }

        private void nameEdit_TextChanged(object sender, EventArgs e)
        {
            if (this.KeyChanged != null)
                this.KeyChanged(this, EventArgs.Empty);
        }

        public event EventHandler AddUpgradeKeyClick;

        private void addUpgradeButton_Click(object sender, EventArgs e)
        {
            if (this.AddUpgradeKeyClick != null)
                this.AddUpgradeKeyClick(this, EventArgs.Empty);
        }
        
        public event CancelEventHandler NextClick;

        /// <summary>
        /// A NextClick handler sets Cancel to keep the dialog open, for example on an invalid key;
        /// with no subscriber the dialog closes with OK at once.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (this.NextClick != null)
            {
                CancelEventArgs ce = new CancelEventArgs();
                this.NextClick(this, ce);
                if (ce.Cancel)
                    return;
            }

            this.DialogResult = DialogResult.OK;
        }

        private void onlineLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LicenseLinks.OpenLicenseManager();
        }

       
    }
}

/*
 * Shows license and user details in a fixed dialog, and hands every button click on to its
 * subscribers instead of acting on it. The license status, count, required server version, license
 * id and license info are plain string properties, each read and written straight through one
 * designer control. The user name and email come from the User property. The Set, Find, Change
 * License and Clear buttons each raise a parameterless event of their own. IDialogView lets
 * callers close the form and hear when it is shown.
 */
using System;
using System.Windows.Forms;

using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.NetMemProfiler.Views;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    public partial class UserNamePage : Form, ILicenseInfoView, IDialogView
    {
        /// <summary>
        /// Backing field for User; null is a valid state and means no user, which User shows as
        /// blank name and email labels.
        /// </summary>
        private UserInfo userInfo;

        public event EventHandler ChangeLicenseClicked;

        public event EventHandler ClearTokenClicked;

        public UserNamePage()
        {
            InitializeComponent();
        }

        public string LicenseStatus
        {
            get { return this.labelToken.Text; }
            set { this.labelToken.Text = value; }
        }

        public string LicenseCount
        {
            get { return this.labelCount.Text; }
            set { this.labelCount.Text = value; }
        }

        public string RequiredServerVersion
        {
            get { return this.labelReqServerVersion.Text; }
            set { this.labelReqServerVersion.Text = value; }
        }

        public string LicenseId
        {
            get { return this.textLicenseId.Text; }
            set { this.textLicenseId.Text = value; }
        }

        public string LicenseInfo
        {
            get { return this.memoLicenseInfo.Text; }
            set { this.memoLicenseInfo.Text = value; }
        }

        public event EventHandler SetTokenClicked;

        public event EventHandler FindClicked;

        public UserInfo User
        {
            get
            {
                return this.userInfo;
            }
            set
            {
                // Assigning the value already held leaves both labels untouched.
                if (this.userInfo != value)
                {
                    this.userInfo = value;
                    if (this.userInfo != null)
                    {
                        this.labelName.Text = this.userInfo.Name;
                        this.labelEMailAddress.Text = this.userInfo.EMail;
                    }
                    else
                    {
                        this.labelName.Text = String.Empty;
                        this.labelEMailAddress.Text = String.Empty;
                    }
                }
            }
        }

        private void buttonSetToken_Click(object sender, EventArgs e)
        {
            // With no subscriber the click does nothing, so the null check keeps it from throwing.
            if (SetTokenClicked != null)
                SetTokenClicked(this, EventArgs.Empty);
        }

        private void buttonFind_Click(object sender, System.EventArgs e)
        {
            if (FindClicked != null)
                FindClicked(this, EventArgs.Empty);
        }

        private void buttonChangeLicense_Click(object sender, EventArgs e)
        {
            if (ChangeLicenseClicked != null)
                ChangeLicenseClicked(this, EventArgs.Empty);
        }

        private void labelLICENSE_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any click on the link area calls WinShellView, and the event args are never read.
            WinShellView.ShowLicenseAsync();
        }

        private void buttonClearToken_Click(object sender, EventArgs e)
        {
            EventHandler handler = ClearTokenClicked;
            if (handler != null)
                ClearTokenClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Explicit implementation, so CloseView is reachable only through an IDialogView
        /// reference.
        /// </summary>
        void IDialogView.CloseView()
        {
            Close();
        }

        event EventHandler IDialogView.ViewShown
        {
            // ViewShown adds and removes handlers directly on the form's Shown event.
            add { Shown += value; }
            remove { Shown -= value; }
        }
    }
}

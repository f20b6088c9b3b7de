/*
 * Runs the license activation screen, which can be a dialog, a wizard page or both. The
 * constructor subscribes to whichever view events exist, shares one form-data object with the
 * view, and loads licensing information. Each button handler records an ActivateLicenseAction and
 * closes the view, so the caller reads Action afterwards to decide what to do next. Picking a user
 * in the dialog and editing the name or e-mail are kept in step in both directions. A flag stops
 * that two-way sync from feeding back on itself.
 */
using GaltaVan.NetMemProfiler.LicensingService;
using System;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Licensing;

namespace GaltaVan.NetMemProfiler.Licensing
{
	sealed partial class ActivateLicensePresenter
    {
        /// <summary>
        /// The same view object is cast to the dialog and wizard interfaces; either field is null
        /// when the view does not implement that interface.
        /// </summary>
        private IActivateLicenseView view;
        private IActivateLicenseDialogView dialogView;
        private IActivateLicenseWizardView wizardView;
        private ILicenseApplication application;

        private GaltaVan.NetMemProfiler.LicensingService.LicensePackInfo licensePackInfo;
        private GaltaVan.NetMemProfiler.LicensingService.LicensingStatus licenseStatus;
        /// <summary>
        /// When this is null, editing the form data does not try to reselect a user in the dialog.
        /// </summary>
        private GaltaVan.NetMemProfiler.LicensingService.UserInfo[] localUsers;

        /// <summary>
        /// Stays None unless a handler sets it before closing the view.
        /// </summary>
        private ActivateLicenseAction currentAction = ActivateLicenseAction.None;

        /// <summary>
        /// One instance is handed to the dialog view and to the options presenter, so edits from
        /// either end up in the same object.
        /// </summary>
        private GaltaVan.NetMemProfiler.Licensing.ActivationFormData data = new GaltaVan.NetMemProfiler.Licensing.ActivationFormData();
        private GaltaVan.NetMemProfiler.IAsyncOpWaiter opWaiter;

        /// <summary>
        /// True only while HandleSelectedUserChanged is writing both fields; it keeps those writes
        /// from reselecting a user.
        /// </summary>
        private bool updatingUserData;

        internal ActivateLicensePresenter( IActivateLicenseView view, GaltaVan.NetMemProfiler.IAsyncOpWaiter opWaiter )
        {
            this.view = view;
            dialogView = view as IActivateLicenseDialogView;
            wizardView = view as IActivateLicenseWizardView;
            if( dialogView != null )
            {
                dialogView.Closing += this.HandleClosing;
                dialogView.SelectedUserChanged += this.HandleSelectedUserChanged;
                dialogView.OptionsButtonClicked += this.HandleOptionsButtonClicked;
                dialogView.Data = this.data;
            }
            if( wizardView != null )
            {
                wizardView.GotoCreateNewLicense += this.HandleGotoCreateNewLicense;
                wizardView.SupportButtonClicked += this.HandleSupportButtonClicked;
            }
            this.opWaiter = opWaiter;
            // The data handler is attached before the first refresh, so data changes made while
            // loading still update the view.
            this.view.ActivateRequested += this.HandleActivateRequested;
            this.view.NotificationAvailable += this.HandleNotificationAvailable;
            this.data.PropertyChanged += this.HandleDataPropertyChanged;
            this.application = LicenseManager.GetApplication();
            RefreshLicensingInfo();

            // Attached only after the initial load, so refresh requests are handled only once
            // construction has finished the first load.
            this.view.RefreshRequested += this.HandleRefreshRequested;
        }

        private void HandleRefreshRequested(object sender, EventArgs e)
        {
            RefreshStatus();
        }

        /// <summary>
        /// Clears the waiting state before reloading the licensing information.
        /// </summary>
        private void RefreshStatus()
        {
            this.SetWaiting( false );
            RefreshLicensingInfo();
        }


        /// <summary>
        /// Read by the caller after the view has closed.
        /// </summary>
        public ActivateLicenseAction Action
        {
            get { return currentAction; }
        }

        /// <summary>
        /// Copies the user selected in the dialog into the form data.
        /// </summary>
        void HandleSelectedUserChanged( object sender, EventArgs e )
        {
            GaltaVan.NetMemProfiler.LicensingService.UserInfo selUser = dialogView.SelectedUser;
            if( selUser != null )
            {
                // Without the flag, the first write would run HandleDataPropertyChanged while the
                // e-mail is still stale. Array.Find would then match no user and clear the
                // selection midway.
                updatingUserData = true;
                data.UserName = selUser.Name;
                data.UserEMail = selUser.EMail;
                updatingUserData = false;
            }
            else
            {
                // Clearing the selection empties both fields.
                updatingUserData = true;
                data.UserName = string.Empty;
                data.UserEMail = string.Empty;
                updatingUserData = false;
            }

            UpdateView();
        }

        void HandleDataPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if( updatingUserData ) return;

            // Array.Find returns the first local user whose name and e-mail both equal the form
            // data, or null, which clears the dialog's selection.
            if( dialogView != null && localUsers != null )
                dialogView.SelectedUser = Array.Find( localUsers, IsMatchingUser );

            UpdateView();
        }

        void HandleGotoCreateNewLicense( object sender, EventArgs e )
        {
            currentAction = ActivateLicenseAction.GotoCreateNewLicense;
            view.Close();
        }

        void HandleSupportButtonClicked( object sender, EventArgs e )
        {
            // Only a Yes answer sets the Support action and closes the view; any other answer
            // leaves the view open and the action unchanged.
            DialogResult result = MessageBox.Show( string.Empty, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation );
            if( result != DialogResult.Yes ) return;

            currentAction = ActivateLicenseAction.Support;
            view.Close();
        }

		/// <summary>
		/// Shows the status text that belongs to the validation method.
		/// </summary>
        void UpdateStatusText( LicenseValidationMethod validationMethod, bool showDialog )
        {
            // Views without the dialog interface have no status text, so nothing is done.
            if( dialogView == null ) return;

            // Online and OnlineWithProxy take the same branch; every other method takes the
            // default one.
            switch( validationMethod )
            {
                case LicenseValidationMethod.Online:
                case LicenseValidationMethod.OnlineWithProxy:
                    if( showDialog )
                        dialogView.StatusText = string.Empty;
                    else
                        dialogView.StatusText = string.Empty;
                    break;
                default:
                    if( showDialog )
                        dialogView.StatusText = string.Empty;
                    else
                        dialogView.StatusText = string.Empty;
                    break;
            }

            return;
        }

		/// <summary>
		/// Occurs when data that needs to be validated (the user has pressed the
		/// Submit or Use this license buttons.
		/// </summary>
        void HandleActivateRequested( object sender, EventArgs e )
        {
            // No validation happens here; the caller reads the Activate action once the view is
            // closed.
            currentAction = ActivateLicenseAction.Activate;
            view.Close();
        }

        void HandleNotificationAvailable( object sender, EventArgs e )
        {
            currentAction = ActivateLicenseAction.Notification;
            view.Close();
        }

        /// <summary>
        /// Displays an information message.
        /// </summary>
        private void ShowInformation( string s )
        {
            MessageBox.Show( s, null, MessageBoxButtons.OK, MessageBoxIcon.Information );
        }

		/// <summary>
		/// Displays a warning message.
		/// </summary>
        private void ShowWarning( string s )
        {
            MessageBox.Show( s, "Activate License", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        }


		/// <summary>
		/// Handles events occurred when the user clicks on the Options button in the dialog.
		/// The parameter is ignored 
		/// </summary>
		private void HandleOptionsButtonClicked( object sender, EventArgs e )
		{
            // The options form is modal. Its presenter edits the shared data and application, and
            // it is disposed before the form is.
            using( GaltaVan.NetMemProfiler.ActivationOptionsForm tmpform = new GaltaVan.NetMemProfiler.ActivationOptionsForm() )
			{
                using( GaltaVan.NetMemProfiler.ActivationOptionsFormPresenter optsPresenter = new GaltaVan.NetMemProfiler.ActivationOptionsFormPresenter( application, data, tmpform ) )
                {
				    tmpform.ShowDialog();
                }
			}
		}

        /// <summary>
        /// Both fields must match exactly, using ordinal, case-sensitive string equality.
        /// </summary>
        private bool IsMatchingUser(GaltaVan.NetMemProfiler.LicensingService.UserInfo user)
        {
            return user.Name == this.data.UserName && user.EMail == this.data.UserEMail;
        }


        public bool NeedsActivation
        {
            // False while no status has been loaded, and for the Valid and Internal codes; true
            // for any other error code.
            get { return ( licenseStatus != null && licenseStatus.ErrorCode != LicensingErrorCode.Valid && licenseStatus.ErrorCode != LicensingErrorCode.Internal ); }
        }


        /// <summary>
        /// A new instance starts with Succeeded false and Error null.
        /// </summary>
        sealed class ActivationResult
        {
            public Boolean Succeeded;

            public LicenseActivationException Error;
        }

		/// <summary>
		/// Gathers the inputs for one activation so that Execute can run without arguments.
		/// </summary>
		private sealed class ActivationRequest
		{
			public ActivateLicensePresenter.ActivationResult Result;
			public String LicenseKey;
			public String ActivationCode;
			public LicensingService.UserInfo User;
			public String Name;
			public String EMail;
			public void Execute()
			{
				// Result must be assigned before Execute runs. An activation error is stored in
				// Result, an abort is swallowed and leaves Result unchanged, and any other
				// exception propagates.
				try
				{
					// With no User, the key, code, name and e-mail go to Activate; otherwise the
					// call is ActivateUser with the user's Id.
					Result.Succeeded = User == null ? LicenseManager.Activate(LicenseKey, this.ActivationCode, Name, EMail)
						: LicenseManager.ActivateUser(LicenseKey, this.ActivationCode, User.Id, Name, EMail);
				}
				catch (LicenseActivationException pt)
				{
					// The exception is kept for the caller rather than rethrown, and Succeeded
					// stays false.
					Result.Error = pt;
				}
				catch (LicensingAbortedException)
				{
				}
			}
		}
    }
}

/*
 * Drives a license dialog and records the user's choice in Response for the caller to read after
 * the dialog closes. The constructor checks the dialog for the optional renew and named-user
 * interfaces and subscribes only to those it implements. For LicenseDialog, which implements
 * IGetNamedUserDialog but not ILicenseRenewDialog, only the change-user and unregister handlers
 * are added. A single ActivationFormData instance is shared with the renew dialog, so edits there
 * come back through PropertyChanged. Activation runs inside a CancelEventArgs handler: setting
 * Cancel keeps the dialog open after a validation error or a failed activation.
 */
using System;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Licensing;
using System.ComponentModel;
using GaltaVan.Diagnostics;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Licensing.Internal;

namespace GaltaVan.NetMemProfiler.LicensingDialog
{
	internal sealed partial class LicenseDialogController
	{
        private ILicenseDialog dialog;
        private ILicenseRenewDialog renewDialog;
        private IUserLicenseClient licenseClient;
        private LicenseInfo licenseInfo;
        private LicensePackInfo licensePack;
        private LicensingStatus licensingStatus;
        /// <summary>
        /// Users offered for selection; OnPropertyChanged checks it for null before searching it.
        /// </summary>
        private UserInfo[] users;

        /// <summary>
        /// Stays None until a button handler or a successful activation sets it.
        /// </summary>
        private DialogResponse response = DialogResponse.None;
        /// <summary>
        /// Edits to this same instance in the renew dialog reach OnPropertyChanged here.
        /// </summary>
        private ActivationFormData activationFormData = new ActivationFormData();

        /// <summary>
        /// Used to avoid triggering a property changed loop.
        /// </summary>
        private bool updatingActivationFormData;

        private IGetNamedUserDialog getUserDialog;

		/// <summary>
		/// Events are subscribed and licenseInfo is loaded before UpdateData runs. DialogShown is
		/// subscribed last, so Refresh runs on each display rather than during construction.
		/// </summary>
		internal LicenseDialogController(ILicenseDialog dialog, IUserLicenseClient licenseClient)
		{
            this.dialog = dialog;
            // Each as-cast gives null when the dialog lacks that interface, and every use of these
            // fields checks for null first.
            this.renewDialog = dialog as ILicenseRenewDialog;
            this.getUserDialog = this.dialog as IGetNamedUserDialog;

			this.licenseClient = licenseClient;

            if (this.renewDialog != null)
            {
                this.renewDialog.ValidateRegistrationKey += ValidateRegistrationKeyHandler;
                this.renewDialog.SelectedUserChanged += SelectedUserChangedHandler;
                this.renewDialog.AddNamedUserEvent += ( AddNamedUserEventHandler);
                this.renewDialog.ActivationFormData = this.activationFormData;
            }

            if (this.getUserDialog != null)
            {
                getUserDialog.ChangeActiveUserEvent += ChangeUserEventHandler;
                getUserDialog.UnregisterEvent += new EventHandler(UnregisterEventHandler);
            }

            this.dialog.ChangeActivationEvent += new EventHandler(ChangeActivationEventHandler);
            this.dialog.RenewEvent += new EventHandler(RenewEventHandler);
            this.activationFormData.PropertyChanged += new PropertyChangedEventHandler(this.OnPropertyChanged);

            this.licenseInfo = SoftwareLicensing.GetLicenseInfo();

            UpdateData();

            this.dialog.DialogShown += DialogShownEventHandler;
		}

        void DialogShownEventHandler(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            Reset(false);
            UpdateData();
        }

		public DialogResponse Response
		{
			get
			{
				return this.response;
			}
		}

        /// <summary>
        /// The flag stays set across both assignments so OnPropertyChanged skips its user lookup.
        /// Without it, the first assignment could find no match for the new name with the old
        /// e-mail and clear the selection that was just made.
        /// </summary>
        private void SelectedUserChangedHandler(object sender, EventArgs e)
        {
            UserInfo selectedUser = this.renewDialog.SelectedUser;
            if (selectedUser != null)
            {
                this.updatingActivationFormData = true;
                this.activationFormData.UserName = selectedUser.Name;
                this.activationFormData.UserEMail = selectedUser.EMail;
                this.updatingActivationFormData = false;
            }
            else
            {
                this.updatingActivationFormData = true;
                this.activationFormData.UserName = "";
                this.activationFormData.UserEMail = "";
                this.updatingActivationFormData = false;
            }
            UpdateControls();
        }

        /// <summary>
        /// Typing into the form reselects a user only when both name and e-mail match a listed
        /// user. For example, with a user named "a" with e-mail "x", typing "a" and "x" selects
        /// that user, while changing the e-mail to "y" makes Array.Find return null and clears the
        /// selection.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.updatingActivationFormData)
            {
                if (this.users != null && this.renewDialog != null)
                {
                    this.renewDialog.SelectedUser = Array.Find<UserInfo>(this.users, IsMatchingUser);
                }
                UpdateControls();
            }
        }

        private void AddNamedUserEventHandler(object sender, EventArgs e)
        {
            // The SaveActivationData scope wraps ShowDialog, so its disposal runs only after the
            // add-user dialog has closed.
            using (AddNamedUserDialog addUserDialog = new AddNamedUserDialog())
            {
                using( new SaveActivationData(licenseInfo, this.activationFormData, addUserDialog))
                {
                    addUserDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Login has failed.
        /// </summary>
        public bool IsLoginFailure
        {
            get
            {
                // A null status counts as no failure. Success and Internal are both excluded, so
                // only other error codes report a login failure.
                return this.licensingStatus != null && this.licensingStatus.ErrorCode != LicensingErrorCode.Success && this.licensingStatus.ErrorCode != LicensingErrorCode.Internal;
            }
        }

        /// <summary>
        /// Check if the user identity matches the one for the active user.
        /// </summary>
        /// <param name="userInfo">The user info.</param>
        /// <returns></returns>
        private bool IsUser(UserInfo userInfo)
        {
            return userInfo.Id.Value == this.licenseInfo.ActiveUserId;
        }

        private bool IsMatchingUser(UserInfo userInfo)
        {
            // Uses ordinal, case-sensitive string equality on both fields.
            return userInfo.Name == this.activationFormData.UserName && userInfo.EMail == this.activationFormData.UserEMail;
        }

        private bool IsActiveUser(UserInfo userInfo)
        {
            return userInfo.Id.Value == this.licenseInfo.ActiveUserId;
        }

        /// <summary>
        /// Checks run in order: a user name is required, and an e-mail may be empty but must be
        /// valid if given. After that, either online or offline activation runs. Every failing path
        /// sets e.Cancel.
        /// </summary>
        private void ValidateRegistrationKeyHandler(object sender, CancelEventArgs e)
        {
            bool isValid = false;
            if (this.activationFormData.UserName.Length == 0)
            {
                ShowActivationError("User name must be specified.");
                e.Cancel = true;
                return;
            }
            else
            {
               if (this.activationFormData.UserEMail.Length > 0 && !StringUtil.IsEMailString(this.activationFormData.UserEMail))
               {
                   ShowActivationError("User e-mail is not valid.");
                   e.Cancel = true;
                   return;
               }
            }

            LicensingException activationError = null;
            // The online path needs both online activation and a last status of Success. A null
            // status or any error falls through to the offline key path.
            if (SoftwareLicensing.IsOnlineActivation && this.licensingStatus != null && this.licensingStatus.ErrorCode == LicensingErrorCode.Success)
            {
                // Values are copied into locals so the delegate captures fixed values rather than
                // reading the form and dialog from another thread.
                string productNameAndEdition = licenseInfo.ProductNameAndEdition;
                string version = licenseInfo.Version;
                UserInfo selectedUser = this.renewDialog.SelectedUser;
                string userName = this.activationFormData.UserName;
                string userEMail = this.activationFormData.UserEMail;
                AsyncOp op = AsyncWorkerBase.ExecuteAsync(new AsyncMethodInvoker(delegate
                {
                    try
                    {
                        // A selected user activates that user by Id; otherwise a new user is
                        // activated from the typed name and e-mail.
                        if (selectedUser != null)
                        {
                            isValid = SoftwareLicensing.ActivateSoftwareUser(
                                productNameAndEdition,
                                version,
                                selectedUser.Id,
                                userName,
                                userEMail);
                        }
                        else
                        {
                            isValid = SoftwareLicensing.ActivateSoftware(
                                productNameAndEdition,
                                version,
                                userName,
                                userEMail);
                        }
                    }
                    catch (LicensingException ex)
                    {
                        activationError = ex;
                    }
                    catch (LicensingCancelledException)
                    {
                    }
                }));
                this.licenseClient.NotifyIfAsyncOpFails(op, null);
            }
            else
            {
                // The offline path requires a non-empty activation key before anything is
                // attempted.
                if (this.activationFormData.OfflineActivationKey.Length == 0)
                {
                    ShowActivationError("Activation key must be specified.");
                    e.Cancel = true;
                    return;
                }

                ActivationKey key = new ActivationKey() { Value = StringUtil.BruteDecrypt(this.activationFormData.OfflineActivationKey) };

                isValid = SoftwareLicensing.ActivateSoftwareOffline(
                    licenseInfo.ProductNameAndEdition,
                    licenseInfo.Version,
                    this.activationFormData.UserName,
                    this.activationFormData.UserEMail,
                    key);
            }

            // On success e.Cancel is left false, so the dialog may close, and Response becomes
            // Renewed.
            if (isValid)
            {
                ShowActivationMessage(String.Format("User '{0}' successfully activated.", this.activationFormData.UserName));
                this.response = DialogResponse.Renewed;
            }
            else
            {
                // Internal errors get the generic retry text instead of the exception message,
                // matching how IsLoginFailure treats Internal separately.
                if (activationError != null && activationError.ErrorCode != LicensingErrorCode.Internal)
                {
                    ShowActivationMessage(String.Format("Failed to activate user '{0}'. {1}.", this.activationFormData.UserName, activationError.Message));
                }
                else
                {
                    ShowActivationMessage(String.Format("Failed to activate user '{0}', please try again. If the problem persists, contact GaltaVan Software at licensing@licensing.example ", this.activationFormData.UserName));
                }
                // Data is reset and reloaded before cancelling, so the still-open dialog shows
                // current state.
                Reset(true);
                UpdateData();

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Response is set before CloseDialog so the caller reads the choice once the dialog has
        /// closed.
        /// </summary>
        private void ChangeActivationEventHandler(object sender, EventArgs e)
        {
            this.response = DialogResponse.Change;
            this.dialog.CloseDialog();
        }

        private void RenewEventHandler(object sender, EventArgs e)
        {
            this.response = DialogResponse.Renew;
            this.dialog.CloseDialog();
        }

        private void ChangeUserEventHandler(object sender, EventArgs e)
        {
            this.response = DialogResponse.ChangeUser;
            this.dialog.CloseDialog();
        }

        private void UnregisterEventHandler(object sender, EventArgs e)
        {
            // Only a Yes answer records Unregister and closes the dialog; No changes nothing.
            DialogResult result = MessageBox.Show("This will remove the current registration information and .NET Memory Profiler will run in evaluation mode instead.\r\nAre you sure you want to unregister .NET Memory Profiler?", ".NET Memory Profiler Activation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                this.response = DialogResponse.Unregister;
                this.dialog.CloseDialog();
            }
        }

        /// <summary>
        /// Shows an informational message box about the activation.
        /// </summary>
        /// <param name="message">The message to display in the message box.</param>
        private void ShowActivationMessage(string message)
        {
            MessageBox.Show(message, ".NET Memory Profiler Activation", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows a message box informing the user that .NET memory profiler could not be activated.
        /// </summary>
        /// <param name="message">The message to display in the message box.</param>
        private void ShowActivationError(string message)
        {
            MessageBox.Show(message, ".NET Memory Profiler Activation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Example with online activation and AllowClientAddUser: for a ServerUser pack with
        /// Quantity 5 and 5 users, enableAdd becomes false and the button reads "Activate user
        /// now". With 4 users and no selection, the button offers adding a user, and the user box
        /// stays enabled. Without a pack, the user box stays enabled and only
        /// ActivationFlags.Required decides whether the later button reads "Activate later".
        /// </summary>
        private void UpdateControls()
        {
            if (renewDialog == null)
                return;

            bool showLater = false;
            bool enableAdd = false;
            bool enableUserBox = true;
            if (licensePack != null)
            {
                showLater = licensePack.RequiresActivation;

                if (SoftwareLicensing.IsOnlineActivation)
                {
                    enableAdd = licensePack.AllowClientAddUser;
                    if (licensePack.LicenseType == GaltaVan.NetMemProfiler.LicensingService.LicenseType.ServerUser && users.Length >= licensePack.Quantity)
                        enableAdd = false;
                    enableUserBox = renewDialog.SelectedUser != null;
                }
            }
            else if ((this.licenseInfo.ActivationFlags & ActivationFlags.Required) != 0)
            {
                showLater = true;
            }

            if (enableUserBox || !enableAdd)
            {
                renewDialog.RenewButtonText = "Activate user now";
                renewDialog.UserBoxEnabled = enableUserBox;
            }
            else
            {
                renewDialog.RenewButtonText = "Add user and activate now";
                renewDialog.UserBoxEnabled = true;
            }

            if (showLater)
            {
                renewDialog.RenewLaterButtonText = "Activate later";
            }
            else
            {
                renewDialog.RenewLaterButtonText = "Do not activate";
            }
        }

        /// <summary>
        /// Evaluated and Trial states share one text, and other states add a per-named-user
        /// sentence. When isActivated is false, the text marks the user as optional.
        /// </summary>
        private void ChangeRenewWarning(LicenseState licenseState, bool isActivated)
        {
            if (this.renewDialog == null)
                return;

            LicenseState state = licenseState;
            switch (state)
            {
                case LicenseState.Evaluated:
                case LicenseState.Trial:
                    if (!isActivated)
                    {
                        this.renewDialog.Warning = "To activate this installation, please select or add the user that will be using the software on this machine (optional).";
                    }
                    else
                    {
                        this.renewDialog.Warning = "To activate this installation, please select or add the user that will be using the software on this machine.";
                    }
                    break;
                default:
                    if (!isActivated)
                    {
                        this.renewDialog.Warning = ".NET Memory Profiler is licensed per named user. To activate this installation, please select or add the user that will be using the software on this machine (optional).";
                    }
                    else
                    {
                        this.renewDialog.Warning = ".NET Memory Profiler is licensed per named user. To activate this installation, please select or add the user that will be using the software on this machine.";
                    }
                    break;
            }
        }
    }
}

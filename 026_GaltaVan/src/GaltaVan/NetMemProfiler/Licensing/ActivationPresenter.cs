using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using GaltaVan.Licensing;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Drives the activation dialogs (ActivationViewModel for a licence that is not activated yet,
    /// ActivationInfoViewModel for an activated one). Result tells DependencyConfig which step
    /// follows; it stays InProgress while the dialog is to be shown.
    /// </summary>
    class ActivationPresenter
    {
        readonly ActivationBaseViewModel m_view;
        readonly IAsyncOpWaiter m_opWaiter;
        readonly LicensingHelper licensingHelper;
        readonly IDialogServices dialogServices;

        internal ActivationPresenter(ActivationBaseViewModel view, IAsyncOpWaiter opWaiter, LicensingHelper licensingHelper, IDialogServices dialogServices)
        {
            m_view = view;
            m_opWaiter = opWaiter;
            this.licensingHelper = licensingHelper;
            this.dialogServices = dialogServices;

            view.ChangeCommand = new DelegateCommand(() => Close(ActivationResult.ChangeKeyRequested));
            view.RenewCommand = new DelegateCommand(() => Close(ActivationResult.RenewRequested));
            view.CloseCommand = new DelegateCommand(() => Close(ActivationResult.Cancelled));

            if (view is ActivationViewModel activationView)
            {
                activationView.ActivateCommand = new DelegateCommand(Activate);
            }
            else if (view is ActivationInfoViewModel infoView)
            {
                infoView.ChangeUserCommand = new DelegateCommand(() => Close(ActivationResult.ChangeUserRequested));
                infoView.UnregisterUserCommand = new DelegateCommand(() => Close(ActivationResult.UnregisterUserRequested));
            }
        }

        internal ActivationResult Result { get; private set; }

        /// <summary>
        /// Settles the result when there is nothing to show: a client that is no longer registered
        /// goes back to key entry, and an activated licence needs no activation.
        /// </summary>
        internal void Init()
        {
            LicenseInfo license = LicenseService.GetCurrentLicense();
            if (!license.ClientRegistered)
            {
                Result = ActivationResult.InvalidRegistrationKey;
                return;
            }

            LicensingState regState = NetMemLicensing.GetRegState();
            m_view.ProductName = LicensingHelper.ProductName;
            m_view.RegistrationName = regState.RegistrationName;
            m_view.RegistrationKey = RegistrationTextHelper.FormatInChunks(regState.RegistrationKey, 10, 2, 0, Environment.NewLine);
            m_view.LicensesCountText = regState.Quantity.ToString(CultureInfo.CurrentCulture);
            m_view.ExpiryDateText = regState.ExpirationDate != null ? string.Format("{0:MMM d, yyyy}", regState.ExpirationDate) : "";

            if (m_view is ActivationViewModel activationView)
            {
                if (license.ActivationState == ActivationState.Activated)
                {
                    Result = ActivationResult.Activated;
                    return;
                }
                activationView.ActivateEnabled = true;
            }

            Result = ActivationResult.InProgress;
        }

        /// <summary>
        /// Asks the license service for the activation; the dialog closes only when the refreshed
        /// licence reads as activated.
        /// </summary>
        void Activate()
        {
            LicenseInfo license = null;
            var task = Task.Run(() => { license = LicenseService.UpdateLicenseInfo(true); });
            m_opWaiter.WaitForOperation(new AsyncOp(task));

            if (task.Status == TaskStatus.RanToCompletion && license.ActivationState == ActivationState.Activated)
            {
                Close(ActivationResult.Activated);
                return;
            }

            dialogServices.ShowMessage("The license could not be activated, since the license service cannot be reached.",
                LicensingHelper.ProductName + " Licensing Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        void Close(ActivationResult result)
        {
            Result = result;
            m_view.DialogResult = true;
        }
    }
}

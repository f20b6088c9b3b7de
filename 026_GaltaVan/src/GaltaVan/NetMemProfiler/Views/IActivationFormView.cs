using System;
using System.ComponentModel;

using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.LicensingService;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// The licence activation form as its presenter sees it (the members ActivationForm implements
    /// for it).
    /// </summary>
    public interface IActivationFormView
    {
        string LicenseHeaderText { get; set; }
        string LicenseTypeText { get; set; }
        string MaintenanceText { get; set; }
        string LicenseeText { get; set; }
        string ActivationKey { get; set; }
        string IntroText { get; set; }
        string CancelButtonText { get; set; }
        /// <summary>
        /// Hides or shows the form's interaction group as a whole.
        /// </summary>
        bool InteractionGroupVisible { get; set; }
        /// <summary>
        /// Fills the form's user choice; the picked entry is read back through SelectedUser.
        /// </summary>
        void SetMultiUserLicense(UserInfo[] loginIds);
        UserInfo SelectedUser { get; set; }
        ActivationFormData FormData { get; set; }
        string UserLoginId { get; set; }
        string UserPassword { get; set; }
        string LoginId { get; set; }
        string Password { get; set; }
        string Status { get; set; }
        string ActivateButtonText { get; set; }
        string UsersCaptionText { get; set; }
        bool ActivationButtonEnabled { get; set; }
        /// <summary>
        /// The handler gets a CancelEventArgs, so it can set Cancel to tell the form the activation
        /// was stopped.
        /// </summary>
        event CancelEventHandler ActivateButtonClicked;
        event EventHandler SaveButtonClicked;
        event EventHandler OpenButtonClicked;
        event EventHandler SelectionChanged;
        event EventHandler LoginTextChanged;
        event EventHandler RenewButtonClicked;
    }
}

/*
 * Declares the view contracts the licensing dialogs expose to their presenters: registration-key
 * entry, activation in a base, an info and a user-choosing form, licence renewal, and key
 * requests. Each view exposes editable state as get/set properties and user actions as events. A
 * presenter fills in the properties, subscribes to the events and reads the values back when an
 * event fires. IActivationInfoView and IActivationView both extend IActivationBaseView, so code
 * written against the base can drive either one. RenewSelection carries the choice made in the
 * renew view.
 */
using System;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Renewal choices read and set through IRenewLicenseView.Selection. The values are implicit, 0
    /// through 7 in declaration order, so inserting or reordering members changes the number behind
    /// any stored or cast value.
    /// </summary>
    public enum RenewSelection
    {
        PurchaseRenewal,
        PurchaseTwoYearRenewal,
        EnterExtension,
        EvaluateEnterprise,
        EvaluateProfessional,
        EvaluateStandard,
        EnterRegistrationKey,
        NoRenewal,
    }

    internal interface IRegKeyView
    {
        string RegName { get; set; }
        string RegKey { get; set; }
        string RegKeyError { get; set; }
        bool EnableNext { get; set; }

        /// <summary>
        /// Handlers receive CancelEventArgs, so a handler can set Cancel to ask that the Next step
        /// not go ahead.
        /// </summary>
        event CancelEventHandler NextClick;

        bool UpgradesVisible { get; set; }
        string UpdatedLicensesLabel { get; set; }
        string UpgradeRegName { get; set; }
        string UpgradeRegKey { get; set; }

        event EventHandler AddUpgradeKeyClick;

        event EventHandler KeyChanged;

        event EventHandler CheckRegistrationClick;
    }

    internal interface IActivationBaseView
    {
        string ProductName { get; set; }
        string LicensesCountText { get; set; }
        string ExpiryDateText { get; set; }
        string RegistrationName { get; set; }
        string RegistrationKey { get; set; }
        void Close();

        event EventHandler ChangeClick;

        event EventHandler RenewClick;

        event EventHandler Shown;
    }

    internal interface IActivationInfoView : IActivationBaseView
    {
        LicensingService.UserInfo ActivatedUser { get; set; }

        event EventHandler ChangeUserClick;

        event EventHandler UnregisterUserClick;
    }

    internal interface IActivationView : IActivationBaseView
    {
        /// <summary>
        /// Fills the list the user picks from; the pick comes back through SelectedUser and the
        /// UserSelected event.
        /// </summary>
        void SetUsers(LicensingService.UserInfo[] m_users);
        string RegisteredUsersLabel { get; set; }
        LicensingService.UserInfo SelectedUser { get; set; }
        ActivationFormData ActivationData { get; set; }
        string SkipActivationText { get; set; }
        string LicenseText { get; set; }
        bool ActivateEnabled { get; set; }
        string ActivateLabel { get; set; }
        bool ShowOnlinePanel { get; set; }

        event EventHandler UserSelected;

        event CancelEventHandler ActivateClick;

        event EventHandler RequestKeyClick;
    }

    internal interface IRenewLicenseView
    {
        /// <summary>
        /// Takes a nullable value, so a view can be given no expiry date at all.
        /// </summary>
        void SetExpirationDate(DateTime? value);

        RenewSelection Selection { get; set; }
        bool EnableEvaluation { get; set; }
        bool EnableEnterExtension { get; set; }
        bool SkipRenewal { get; set; }
        string ExtensionKey { get; set; }
        void Close();

        event CancelEventHandler NextClick;
    }

    internal interface IRequestKeyView
    {
        event EventHandler ManagerRequestClick;

        event EventHandler EMailRequestClick;
        ActivationFormData ActivationData { get; set; }

        bool EnableRequest { get; set; }

        string RegistrationMessage { get; set; }
    }
}

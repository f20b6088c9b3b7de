/*
 * Declares the view contract for an activation dialog, along with two enums. The dialog exposes
 * properties that are read and written from outside, a setter for the user list, and three events.
 * The enums' explicit values fix the numbering of license states and dialog pages.
 */
using System;
using System.ComponentModel;

using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.LicensingService;

namespace GaltaVan.NetMemProfiler.BaseUI {
    internal interface IActivationView : IDialogView {
        void SetUsers( UserInfo[] users );

        string SerialNumber { get; set; }

        UserInfo SelectedUser { get; set; }

        ActivationFormData ActivationData { get; set; }

        string UserName { get; set; }

        string Company { get; set; }

        bool IsOnlineActivation { get; set; }

        string ActivationCode { get; set; }

        bool ShowManualActivation { get; set; }

        event EventHandler ActivateClick;

        /// <summary>
        /// CancelEventHandler gives each subscriber a Cancel flag it can set while the dialog is
        /// closing.
        /// </summary>
        event CancelEventHandler Closing;

        event EventHandler SelectedUserChanged;
    }

    internal enum LicenseStatus {
        Unknown = 0,
        Valid = 1,
        Expired = 2,
        Invalid = 3,
        Revoked = 4,
        NotActivated = 5,
        TooManyActivations = 6,
        CommunicationError = 7,
        ServerError = 8,
        Cancelled = 9,
    }

    public enum LicenseViewPage {
        Welcome = 0,
        SerialNumber = 1,
        UserSelection = 2,
        Activation = 3,
        ManualActivation = 4,
        Completed = 5,
        Failed = 6,
    }
}

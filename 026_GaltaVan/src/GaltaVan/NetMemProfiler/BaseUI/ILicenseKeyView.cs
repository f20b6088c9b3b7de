/*
 * Declares a license key input view with validity, product name, message and key kind, plus an
 * event raised when the key changes.
 */
using System;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public enum LicenseKeyKind {
        Standard = 0,
        Trial = 1,
        Subscription = 2,
    }

    internal interface ILicenseKeyView {
        bool IsValid { get; set; }

        string LicenseKey { get; set; }

        string ProductName { get; set; }

        string Message { get; set; }

        LicenseKeyKind KeyKind { get; set; }

        event EventHandler LicenseKeyChanged;
    }
}

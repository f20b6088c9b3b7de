using System;

using GaltaVan.NetMemProfiler.LicensingService;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// The view that shows the licence held by the user (the members UserNamePage implements for
    /// it).
    /// </summary>
    public interface ILicenseInfoView
    {
        string LicenseStatus { get; set; }
        string LicenseCount { get; set; }
        string RequiredServerVersion { get; set; }
        string LicenseId { get; set; }
        string LicenseInfo { get; set; }
        UserInfo User { get; set; }
        event EventHandler SetTokenClicked;
        event EventHandler FindClicked;
        event EventHandler ChangeLicenseClicked;
        event EventHandler ClearTokenClicked;
    }
}

using System.CodeDom.Compiler;

namespace GaltaVan.NetMemProfiler.LicensingService
{
    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ActivateUserCompletedEventHandler(object sender, ActivateUserCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddAndActivateUserCompletedEventHandler(object sender, AddAndActivateUserCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddExtensionKeyCompletedEventHandler(object sender, AddExtensionKeyCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddExtensionKeyWithLicenseMatchCompletedEventHandler(object sender, AddExtensionKeyWithLicenseMatchCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddUpgradeInfoCompletedEventHandler(object sender, AddUpgradeInfoCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddUserCompletedEventHandler(object sender, AddUserCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void CanRemoveUserCompletedEventHandler(object sender, CanRemoveUserCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetLicensePackInfoCompletedEventHandler(object sender, GetLicensePackInfoCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetUpgradeInfoCompletedEventHandler(object sender, GetUpgradeInfoCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetUsersCompletedEventHandler(object sender, GetUsersCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void RemoveUserCompletedEventHandler(object sender, RemoveUserCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void SplitLicensePackCompletedEventHandler(object sender, SplitLicensePackCompletedEventArgs e);
}

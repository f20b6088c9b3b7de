/*
 * Subclass of RenewLicenseViewModel whose constructor presets an expiration two months ago, runs
 * the change handler and enables both purchase options.
 */
using System;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels.Design
{
    public class DesignRenewLicenseViewModel : RenewLicenseViewModel
    {
        public DesignRenewLicenseViewModel()
        {
            ExpirationDate = DateTime.Now.AddMonths(-2);
            OnExpirationDateChanged();
            IncludePurchaseUpgrade = true;
            IncludePurchaseRenewal = true;
        }
    }
}

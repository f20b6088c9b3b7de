// Stand-in for the licence server client, which can't be had here: it always refuses. The licence
// is unregistered, no trial is started, an update changes nothing and no key is accepted.
using System;

namespace GaltaVan.NetMemProfiler.Licensing
{
    public static class LicenseService
    {
        public static LicenseInfo GetCurrentLicense()
        {
            return LicenseInfo.Unregistered;
        }

        public static LicenseInfo GetCachedLicense()
        {
            return LicenseInfo.Unregistered;
        }

        /// <summary>
        /// No server answers, so the licence stays unregistered.
        /// </summary>
        public static LicenseInfo UpdateLicenseInfo(bool noTrial)
        {
            return LicenseInfo.Unregistered;
        }

        /// <summary>
        /// Takes the caller's edition enum; no evaluation is started.
        /// </summary>
        public static void SetEvaluationEdition(Enum edition)
        {
        }

        /// <summary>
        /// No user is registered, so there is nothing to unregister.
        /// </summary>
        public static void UnregisterUser()
        {
        }

        /// <summary>
        /// There is no subscription, so there is no expiry message to disable.
        /// </summary>
        public static void DisableSubscriptionExpiryMessage()
        {
        }
    }
}

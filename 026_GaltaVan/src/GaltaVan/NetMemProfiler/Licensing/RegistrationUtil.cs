using GaltaVan.Licensing;
using GaltaVan.NetMemProfiler.LicensingService;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Checks and submits the registration keys entered in the registration key dialog. The key
    /// checks and the license service calls are in no file here (A.LicenseController holds an
    /// older form, which does not build), so this part refuses: no key is known and none is
    /// registered.
    /// </summary>
    internal static class RegistrationUtil
    {
        /// <summary>
        /// The license service has never answered, so its availability is not known.
        /// </summary>
        internal static bool LicenseServiceAvailablilityKnown
        {
            get { return false; }
        }

        internal static RegistrationKeyResult SubmitRegistrationKey(FullRegistrationKey key, FullRegistrationKey[] upgradeKeys)
        {
            return RegistrationKeyResult.UnknownKey;
        }

        internal static RegistrationKeyInfo GetRegistrationKeyInfo(FullRegistrationKey key, FullRegistrationKey[] upgradeKeys, bool useLicenseService)
        {
            return new RegistrationKeyInfo(RegistrationKeyResult.UnknownKey) { UpdateKeys = new MatchedUpgradeKey[0] };
        }

        internal static LicensingState GetRegistrationService()
        {
            return NetMemLicensing.GetRegState();
        }
    }
}

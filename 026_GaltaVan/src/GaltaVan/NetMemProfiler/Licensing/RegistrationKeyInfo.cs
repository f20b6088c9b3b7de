/*
 * Result of checking a registration key. LicensesCount, RequiredUpdateLicensesCount and UpdateKeys
 * are filled only for some results, and UpdateKeys only when the service matched upgrade keys.
 */
namespace GaltaVan.NetMemProfiler.Licensing
{
  using GaltaVan.NetMemProfiler.LicensingService;

  internal class RegistrationKeyInfo
  {
    internal RegistrationKeyInfo( RegistrationKeyResult result )
    {
      Result = result;
    }

    internal RegistrationKeyResult Result { get; set; }

    internal MatchedUpgradeKey[] UpdateKeys { get; set; }

    internal int LicensesCount { get; set; }

    internal int RequiredUpdateLicensesCount { get; set; }
  }
}

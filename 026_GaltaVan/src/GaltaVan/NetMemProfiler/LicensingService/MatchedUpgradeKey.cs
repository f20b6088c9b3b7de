namespace GaltaVan.NetMemProfiler.LicensingService
{
    /// <summary>
    /// The license service's answer for one key entered for an upgrade: whether it can be used and
    /// how many of its licenses it covers.
    /// </summary>
    public class MatchedUpgradeKey
    {
        public UpgradeResult Result { get; set; }

        public string RegistrationName { get; set; }

        public string RegistrationKey { get; set; }

        public int UsedLicensesCount { get; set; }
    }
}

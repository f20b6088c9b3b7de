/*
 * Holds the result of one registration check: a status from Fhg, and for the online and upgrade
 * paths the licence count, the number still to upgrade and the matched upgrade keys. Values are
 * set after construction.
 */
namespace l
{
    using GaltaVan.NetMemProfiler.LicensingService;

    internal sealed class LicenseCheckResult
    {
        private Fhg status;
        /// <summary>
        /// Left null unless the online upgrade path assigns it.
        /// </summary>
        private MatchedUpgradeKey[] upgradeKeys;
        private int licenseCount;
        private int licensesToUpgrade;

        internal LicenseCheckResult(Fhg A_0)
        {
            this.Status = A_0;
        }

        internal Fhg Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        internal MatchedUpgradeKey[] UpgradeKeys
        {
            get
            {
                return this.upgradeKeys;
            }
            set
            {
                this.upgradeKeys = value;
            }
        }

        internal int LicenseCount
        {
            get
            {
                return this.licenseCount;
            }
            set
            {
                this.licenseCount = value;
            }
        }

        /// <summary>
        /// Stays 0 unless set. For online packs it is the required upgrade count minus the licences
        /// already covered by matched keys.
        /// </summary>
        internal int LicensesToUpgrade
        {
            get
            {
                return this.licensesToUpgrade;
            }
            set
            {
                this.licensesToUpgrade = value;
            }
        }
    }
}

// Stand-in for the licence server client: the one licence it knows, unregistered, with no trial,
// no activation and no subscription. Nothing in it can be set.
namespace GaltaVan.NetMemProfiler.Licensing
{
    public sealed class LicenseInfo
    {
        internal static readonly LicenseInfo Unregistered = new LicenseInfo();

        private LicenseInfo()
        {
        }

        public NetMemProfilerState State => NetMemProfilerState.UnregisteredLicense;

        public ActivationState ActivationState => ActivationState.Unknown;

        public bool ClientRegistered => false;

        public bool EvalTimeLeft => false;

        public bool RegistrationExpired => false;

        public bool RegistrationRevoked => false;

        public bool SubscriptionExpired => false;

        public bool SuppressSubscriptionExpiryMessage => false;
    }
}

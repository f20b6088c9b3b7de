// Stand-in for the licence server client: the current unlock key is none; it covers no release
// and validates nothing.
using System;

namespace GaltaVan.NetMemProfiler.Licensing
{
    public sealed class UnlockKey
    {
        private static readonly UnlockKey None = new UnlockKey();

        private UnlockKey()
        {
        }

        /// <summary>
        /// With no key there is no subscription, so its end lies before every release.
        /// </summary>
        public DateTime? ExpirationDate => DateTime.MinValue;

        public static UnlockKey GetCurrent()
        {
            return None;
        }
    }
}

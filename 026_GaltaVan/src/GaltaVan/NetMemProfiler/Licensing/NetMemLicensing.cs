using System;
using GaltaVan.Licensing;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.Profiler;
using NetMemProfilerBase.Licensing;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// The registration state the licence dialogs read and change. The registration store, its key
    /// checks and the license service calls behind it are in no file here (A.LicenseController
    /// holds an older form, which does not build), so this part refuses: no registration is
    /// read, no evaluation is left or started, and no renewal key is accepted.
    /// </summary>
    internal static class NetMemLicensing
    {
        /// <summary>
        /// Renewal keys can't be entered, since none is accepted.
        /// </summary>
        internal static bool LicenseRenewal
        {
            get { return false; }
        }

        /// <summary>
        /// Returns an expired evaluation with no registration and no usage days left.
        /// </summary>
        internal static LicensingState GetRegState(bool update = false)
        {
            LicensingState state = new LicensingState(LicensingRegistry.DefaultData);
            state.SetExpired();
            state.UsageDaysLeft = 0;
            return state;
        }

        /// <summary>
        /// No evaluation of the edition is started.
        /// </summary>
        internal static void SetLicenseCookie(ProfilerEdition edition)
        {
        }

        /// <summary>
        /// There is no registration to renew, so nothing changes.
        /// </summary>
        internal static void ReRegister()
        {
        }

        /// <summary>
        /// Always fails: the license service can't be reached, so no extension key is registered.
        /// </summary>
        internal static LicensePackInfo RegisterLicenseExtension(string registrationName, string registrationKey, string extensionKey, bool matchLicenses)
        {
            throw new LicensingException(LicensingErrorCode.Internal, "The license service cannot be reached.");
        }
    }
}

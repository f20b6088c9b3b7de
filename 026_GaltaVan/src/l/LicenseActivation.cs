/*
 * Checks product registration keys and talks to the licensing web service to read license packs,
 * activate users and add extension keys. CheckRegistration asks the service first when it can, and
 * uses the local key decoder (Fnu.P via DecodeKey) when it can't. Every service call goes through
 * the same steps: EnsureServiceAvailable, the call inside try/catch, then ThrowIfFailed on the
 * returned status. The static serviceAvailable flag is shared by all these calls. After the first
 * service exception it turns false, and nothing here sets it back to true, so later calls skip the
 * service or throw Fnz at once.
 */
namespace l
{
    using GaltaVan.Collections;
    using GaltaVan.NetMemProfiler.LicensingService;
    using GaltaVan.NetMemProfiler.RealTime.Presenters;
    using GaltaVan.NetMemProfiler.ViewModels;
    using GaltaVan.NetMemProfiler.Visualization;
    using GaltaVan.WinInterop.Kernel;
    using System;
    using System.Security.Cryptography;
    using System.Text;

    internal static partial class LicenseActivation
    {
        internal const int FullKeyLength = 80;
        /// <summary>
        /// Keys of this length (24 characters) are the only ones CheckRegistration sends to the
        /// online service; keys of FullKeyLength go only through the local decoder.
        /// </summary>
        internal const int OnlineKeyLength = 0x18;
        private static readonly GaltaVan.Diagnostics.ILogger Log;
        internal static readonly Fnu Validator;
        /// <summary>
        /// Starts true in the static constructor and is cleared by OnServiceError.
        /// </summary>
        private static bool serviceAvailable;
        /// <summary>
        /// Cached licensing state read through the properties below; SaveSettings with clearCache
        /// resets all three to null.
        /// </summary>
        private static LicensePackInfo licensePackInfo;
        private static UserInfo[] users;
        private static LicensingStatus licensingStatus;
        private static readonly Fpr store;

        static LicenseActivation()
        {
            Log = GaltaVan.Diagnostics.LoggerManager.GetLogger(TypeGcPlotter.M(1142505522, 6, 1));
            Validator = new Fnu();
            serviceAvailable = true;
            store = FpK.I;
        }

        internal static LicensePackInfo LicensePack
        {
            get
            {
                return licensePackInfo;
            }
        }

        internal static UserInfo[] Users
        {
            get
            {
                // A null cache gives a shared empty array, so callers can enumerate without a null
                // check.
                return users ?? ArrayUtilities<UserInfo>.Empty;
            }
        }

        internal static LicensingStatus LastLicensingStatus
        {
            get
            {
                return licensingStatus;
            }
        }

        /// <summary>
        /// Only a key whose normalized form is OnlineKeyLength long can reach the online path, and
        /// only if checkOnline is set and the service hasn't failed yet. If the service throws, the
        /// flag is cleared and the method falls through to the offline checks below, so the caller
        /// still gets a result.
        /// </summary>
        internal static LicenseCheckResult CheckRegistration(FullRegistrationKey key, FullRegistrationKey[] upgradeKeys, bool checkOnline)
        {
            string normalizedKey = Fpz.m(key.Key);
            LicensePackInfo packInfo = null;
            // Rejected with Fhg.R before any decoding or network call.
            if (normalizedKey.Length != FullKeyLength && normalizedKey.Length != OnlineKeyLength)
            {
                return new LicenseCheckResult(Fhg.R);
            }

            FnY keyInfo = DecodeKey(key);
            if (normalizedKey.Length == OnlineKeyLength && checkOnline && serviceAvailable)
            {
                try
                {
                    LicenseManagerService service = new LicenseManagerService();
                    LicensingStatus status = service.GetLicensePackInfo(key, out packInfo);
                    if (status.ErrorCode != LicensingErrorCode.Success)
                    {
                        return new LicenseCheckResult(ToCheckStatus(status.ErrorCode));
                    }

                    // The pack must be registered to exactly the name given with the key; the
                    // string comparison is ordinal and case-sensitive.
                    if (packInfo.RegistrationName != key.Name)
                    {
                        return new LicenseCheckResult(Fhg.f);
                    }

                    if (packInfo.IsRevoked)
                    {
                        return new LicenseCheckResult(Fhg.d);
                    }

                    // A pack that needs no upgrade licenses is reported with its full quantity and
                    // no upgrade data.
                    if (packInfo.RequiredUpdateLicensesCount <= 0)
                    {
                        return new LicenseCheckResult(Fhg.j) { 
                            LicenseCount=packInfo.Quantity
                        };
                    }

                    int usedCount = 0;
                    MatchedUpgradeKey[] matchedKeys = ArrayUtilities<MatchedUpgradeKey>.Empty;
                    if (upgradeKeys != null && upgradeKeys.Length > 0)
                    {
                        LicensingStatus upgradeStatus = service.GetUpgradeInfo(key, upgradeKeys, out matchedKeys);
                        if (upgradeStatus.ErrorCode != LicensingErrorCode.Success)
                        {
                            return new LicenseCheckResult(ToCheckStatus(upgradeStatus.ErrorCode));
                        }

                        // Only matched keys whose Result is 0 count. For example, if 5 upgrade
                        // licenses are required and two matched keys with Result 0 used 2 and 1,
                        // LicensesToUpgrade comes out as 5 - 3 = 2.
                        foreach (MatchedUpgradeKey matchedKey in matchedKeys)
                        {
                            if (matchedKey.Result == 0)
                            {
                                usedCount += matchedKey.UsedLicensesCount;
                            }
                        }
                    }

                    LicenseCheckResult result = new LicenseCheckResult(Fhg.G);
                    result.LicensesToUpgrade = packInfo.RequiredUpdateLicensesCount - usedCount;
                    result.LicenseCount = packInfo.Quantity;
                    result.UpgradeKeys = matchedKeys;
                    return result;
                }
                catch (Exception ex)
                {
                    // rethrow is false, so the exception is logged and swallowed, and the offline
                    // checks below run with serviceAvailable now false.
                    OnServiceError(ex, false);
                }
            }

            // The key didn't decode locally. A 24-character key that couldn't be checked online
            // gets Fhg.W instead of Fhg.R. This covers the case where an exception above has just
            // turned the service off.
            if (keyInfo == null)
            {
                if ((!checkOnline || !serviceAvailable) && normalizedKey.Length == OnlineKeyLength)
                {
                    return new LicenseCheckResult(Fhg.W);
                }
                return new LicenseCheckResult(Fhg.R);
            }

            // When bit 8 of X is set, the decoded key is treated as an upgrade key. The status
            // depends on checkOnline, and every licence it carries is counted as still to upgrade.
            if (((byte)keyInfo.X & 8) != 0)
            {
                LicenseCheckResult upgradeResult = new LicenseCheckResult(checkOnline ? Fhg.UpgradeUnverified : Fhg.U);
                upgradeResult.LicenseCount = keyInfo.U;
                upgradeResult.LicensesToUpgrade = keyInfo.U;
                return upgradeResult;
            }

            return new LicenseCheckResult(Fhg.j) { 
                LicenseCount=keyInfo.U
            };
        }

        /// <summary>
        /// Maps a service error code to a check status. Any code not listed, including future ones,
        /// becomes Fhg.h.
        /// </summary>
        private static Fhg ToCheckStatus(LicensingErrorCode errorCode)
        {
            switch (errorCode)
            {
                case LicensingErrorCode.Success:
                    return Fhg.j;

                case LicensingErrorCode.InvalidRegistrationName:
                    return Fhg.f;

                case LicensingErrorCode.InvalidRegistrationKey:
                    return Fhg.R;

                case LicensingErrorCode.Revoked:
                    return Fhg.d;

                default:
                    return Fhg.h;
            }
        }

        /// <summary>
        /// Imports the DSA public key from a CSP blob and checks the signature over data. Any
        /// CryptographicException, from a malformed blob or a failed check, gives false instead of
        /// an exception.
        /// </summary>
        private static bool VerifySignature(byte[] data, byte[] signature, byte[] publicKeyBlob)
        {
            try
            {
                using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
                {
                    dsa.ImportCspBlob(publicKeyBlob);
                    return dsa.VerifyData(data, signature);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null without any network call when the key doesn't decode locally. Otherwise it
        /// throws Fnz if the service is already marked down or throws during the call, and throws
        /// Fng when the service returns a failing status.
        /// </summary>
        internal static LicensePackInfo GetLicensePackInfo(FullRegistrationKey key)
        {
            LicensePackInfo packInfo;
            LicensingStatus status;
            if (DecodeKey(key) == null)
            {
                return null;
            }
            EnsureServiceAvailable();
            packInfo = null;
            status = null;
            try
            {
                LicenseManagerService service = new LicenseManagerService();
                status = service.GetLicensePackInfo(key, out packInfo);
            }
            catch (Exception ex)
            {
                HandleServiceError(ex);
            }
            ThrowIfFailed(status);
            return packInfo;
        }

        private static FnY DecodeKey(FullRegistrationKey key)
        {
            if (key == null)
            {
                return null;
            }
            return Fnu.P(key.Name, key.Key);
        }

        /// <summary>
        /// A null status means no status object came back. It is let through, and the caller then
        /// returns whatever its out value holds.
        /// </summary>
        private static void ThrowIfFailed(LicensingStatus status)
        {
            if (status == null)
            {
                return;
            }
            if (status.ErrorCode != LicensingErrorCode.Success)
            {
                // Carries the service's own error code and message to the caller.
                throw new Fng(status.ErrorCode, status.Message);
            }
        }

        private static void EnsureServiceAvailable()
        {
            if (!serviceAvailable)
            {
                throw new Fnz(EdgeAppearance.R(null, 696939413, 2));
            }
        }

        private static void HandleServiceError(Exception ex)
        {
            OnServiceError(ex, true);
        }

        /// <summary>
        /// Any service exception disables the service for all later calls in this process. With
        /// rethrow set, it is wrapped in Fnz together with the original exception.
        /// </summary>
        private static void OnServiceError(Exception ex, bool rethrow)
        {
            serviceAvailable = false;
            Log.Warn(ReferrersNode.NodeKey.o(600316080, 0x17, null, 7), ex);
            if (rethrow)
            {
                throw new Fnz(EdgeAppearance.R(null, 696939412, 3), ex);
            }
        }

        internal static bool IsServiceAvailable
        {
            get
            {
                return serviceAvailable;
            }
        }

        /// <summary>
        /// The machine id is computed before the call. The same value is sent to the service and
        /// passed to M with the returned activation key.
        /// </summary>
        internal static bool AddAndActivateUser(string name, string key, string userName, string userEmail)
        {
            LicenseManagerService service;
            int machineId;
            LicensingStatus status;
            ActivationKey activationKey;
            EnsureServiceAvailable();
            machineId = GetMachineId();
            status = null;
            activationKey = null;
            try
            {
                service = new LicenseManagerService();
                FullRegistrationKey registrationKey = new FullRegistrationKey();
                registrationKey.Name = name;
                registrationKey.Key = key;
                status = service.AddAndActivateUser(registrationKey, userName, userEmail, machineId, out activationKey);
            }
            catch (Exception ex)
            {
                HandleServiceError(ex);
            }
            ThrowIfFailed(status);
            return M(name, key, userName, userEmail, machineId, activationKey);
        }

        /// <summary>
        /// Same sequence as AddAndActivateUser, but for a user the service already knows by userId.
        /// </summary>
        internal static bool ActivateUser(string name, string key, UserId userId, string userName, string userEmail)
        {
            LicenseManagerService service;
            int machineId;
            LicensingStatus status;
            ActivationKey activationKey;
            EnsureServiceAvailable();
            machineId = GetMachineId();
            status = null;
            activationKey = null;
            try
            {
                service = new LicenseManagerService();
                status = service.ActivateUser(new FullRegistrationKey { Name = name, Key = key }, userId, machineId, out activationKey);
            }
            catch (Exception ex)
            {
                HandleServiceError(ex);
            }
            ThrowIfFailed(status);
            return M(name, key, userName, userEmail, machineId, activationKey);
        }

        /// <summary>
        /// Makes no service call and skips the availability check, so an activation key obtained
        /// another way can be applied offline.
        /// </summary>
        internal static bool ApplyActivation(string name, string key, string userName, string userEmail, ActivationKey activationKey)
        {
            return M(name, key, userName, userEmail, GetMachineId(), activationKey);
        }

        /// <summary>
        /// Hashes the serial number of the volume returned by GetVolumeInformation and takes the
        /// first four bytes of the digest as an int. If the call fails, the serial is taken as 0,
        /// so every machine where it fails gets the same id.
        /// </summary>
        internal static int GetMachineId()
        {
            byte[] data;
            int serialNumber;
            int maxComponentLength;
            int fileSystemFlags;
            // Buffers of 261 characters, with their capacity passed as the size limit to the
            // native call; only the serial number is used.
            StringBuilder volumeName = new StringBuilder(0x105);
            StringBuilder fileSystemName = new StringBuilder(0x105);
            if (UnsafeNativeMethods.GetVolumeInformation(SortableProfilerBrowserViewModel.f(13, 4, '\u0008', 976198241), volumeName, volumeName.Capacity, out serialNumber, out maxComponentLength, out fileSystemFlags, fileSystemName, fileSystemName.Capacity))
            {
                data = BitConverter.GetBytes(serialNumber);
            }
            else
            {
                data = BitConverter.GetBytes(0);
            }
            using (Fnq hash = new Fnq())
            {
                return BitConverter.ToInt32(hash.ComputeHash(data), 0);
            }
        }

        /// <summary>
        /// matchLicense picks which of the two service methods adds the extension key; the error
        /// handling is the same for both.
        /// </summary>
        internal static LicensePackInfo AddExtensionKey(string name, string key, string extensionKey, bool matchLicense)
        {
            LicenseManagerService service;
            LicensingStatus status;
            LicensePackInfo packInfo;
            EnsureServiceAvailable();
            status = null;
            packInfo = null;
            try
            {
                service = new LicenseManagerService();
                if (matchLicense)
                {
                    status = service.AddExtensionKeyWithLicenseMatch(new FullRegistrationKey { Name = name, Key = key }, extensionKey, out packInfo);
                }
                else
                {
                    status = service.AddExtensionKey(new FullRegistrationKey { Name = name, Key = key }, extensionKey, out packInfo);
                }
            }
            catch (Exception ex)
            {
                HandleServiceError(ex);
            }
            ThrowIfFailed(status);
            return packInfo;
        }

        /// <summary>
        /// Reads the settings from store through Fnu.J and passes them to wj before returning them.
        /// </summary>
        internal static Fnc LoadSettings()
        {
            Fnc settings = Fnu.J(store, FpK.u, true);
            wj(settings);
            return settings;
        }

        /// <summary>
        /// Writes the settings through Fnu.Q. With clearCache set, it also drops the cached pack,
        /// users and status, so LicensePack and LastLicensingStatus return null and Users returns
        /// an empty array.
        /// </summary>
        private static void SaveSettings(Fnc settings, bool clearCache)
        {
            Fnu.Q(settings, FpK.t);
            if (clearCache)
            {
                licensePackInfo = null;
                users = null;
                licensingStatus = null;
            }
        }

        /// <summary>
        /// Loads the current settings, calls KT on them with store, then saves them and clears the
        /// cached licensing state.
        /// </summary>
        internal static void ClearRegistration()
        {
            Fnc settings = LoadSettings();
            settings.KT(store);
            SaveSettings(settings, true);
        }
    }
}

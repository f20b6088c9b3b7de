/*
 * Collects registry key paths and the single shared DefaultLicensingData used by licensing.
 * Several paths exist in a native form and a Wow6432Node form, and the properties choose between
 * them by the process pointer size. StateKeys and LegacyStateKeys gather the current,
 * previous-version and class-id paths into arrays.
 */
namespace GaltaVan.Licensing
{
    internal static class LicensingRegistry
    {
        private const string ComClsidKey57 = @"Software\Classes\CLSID\{D63D7C97-B975-4454-9E4F-8F6CE8F01A38}";
        private const string ComClsidWow64Key57 = @"Software\Classes\Wow6432Node\CLSID\{D63D7C97-B975-4454-9E4F-8F6CE8F01A38}";
        private const string ComClsidKey5 = @"Software\Classes\CLSID\{7C4A7E4B-4925-4D47-8E73-AF769FB7481A}";
        private const string ComClsidWow64Key5 = @"Software\Classes\Wow6432Node\CLSID\{7C4A7E4B-4925-4D47-8E73-AF769FB7481A}";

        private const string SharedKey = @"Software\GaltaVan\MemProfiler5";
        private const string Wow64SharedKey = @"Software\Wow6432Node\GaltaVan\MemProfiler5";
        internal const string PreviousVersionKey = @"Software\GaltaVan\MemProfiler4";
        internal const string CurrentKey = @"Software\GaltaVan\MemProfiler5";

        /// <summary>
        /// Static fields are initialized in text order, but ComClsidKey and PreviousComClsidKey are
        /// properties over const strings, so every array entry already has its value when these
        /// arrays are built.
        /// </summary>
        internal static readonly string[] StateKeys = { CurrentKey, PreviousVersionKey, ComClsidKey };
        internal static readonly string[] LegacyStateKeys = { CurrentKey, PreviousComClsidKey };

        /// <summary>
        /// SetLicensingState, Update and ResetRegistration in LicensingState read this object's day
        /// count, version, release date and initial state whenever it is passed to them.
        /// </summary>
        internal static readonly DefaultLicensingData DefaultData = new DefaultLicensingData(
            // Evaluation days
            7,
            // Current product version wih breaking changes
            new System.Version(5, 7),
            // Release date for current product version
            new System.DateTime(2020, 12, 11),
            // Initial state if no previous evaluation
            HJ.W);

        internal static string StateKey
        {
            get
            {
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this checks the
                // bitness of the process and not of the operating system.
                if (8 != System.IntPtr.Size)
                {
                    // 32-bit  
                    return CurrentKey;
                }
                else
                {
                    // 64-bit
                    return Wow64SharedKey;
                }
            }
        }

        internal static string ComClsidKey
        {
            get
            {
                // Chooses the class-id path by process bitness, using the same pointer-size test
                // as StateKey.
                if (8 != System.IntPtr.Size)
                {
                    // 32-bit  
                    return ComClsidKey57;
                }
                else
                {
                    // 64-bit
                    return ComClsidWow64Key57;
                }
            }
        }

        internal static string PreviousComClsidKey
        {
            get
            {
                // Chooses between the two older class-id paths with the same pointer-size test.
                if (8 != System.IntPtr.Size)
                {
                    // 32-bit  
                    return ComClsidKey5;
                }
                else
                {
                    // 64-bit
                    return ComClsidWow64Key5;
                }
            }
        }
    }
}

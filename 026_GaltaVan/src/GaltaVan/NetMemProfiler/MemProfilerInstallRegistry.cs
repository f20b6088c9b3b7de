/*
 * Holds the registry key paths for the profiler's COM classes and its software settings, plus the
 * fixed install info for version 5. Each key has a plain form and a Wow6432Node form. The Current
 * properties choose between them from IntPtr.Size, so the choice follows the bitness of the
 * running process.
 */
using System;

namespace GaltaVan.NetMemProfiler {
    internal static class MemProfilerInstallRegistry {
        // Used for COM registration of the profiler.
        private const string cProfilerCOMKeyName = @"Software\Classes\CLSID\{D63D7C97-B975-4454-9E4F-8F6CE8F01A38}";
        private const string cProfilerCOMKeyWow6432Name = @"Software\Classes\Wow6432Node\CLSID\{D63D7C97-B975-4454-9E4F-8F6CE8F01A38}";

        private const string cSoftwareKeyProviderName = @"Software\Classes\CLSID\{7C4A7E4B-4925-4D47-8E73-AF769FB7481A}";
        private const string cSoftwareKeyProviderWow6432Name = @"Software\Classes\Wow6432Node\CLSID\{7C4A7E4B-4925-4D47-8E73-AF769FB7481A}";

        private const string cMemProfiler5SoftwareKeyName = @"Software\GaltaVan\MemProfiler5";
        private const string cMemProfiler5SoftwareKeyWow6432Name = @"Software\Wow6432Node\GaltaVan\MemProfiler5";

        /// <summary>
        /// The MemProfiler registry key used by version 4.
        /// </summary>
        internal const string MemProfilerRegistryKey4 = @"Software\GaltaVan\MemProfiler4";
        internal const string MemProfilerRegistryKey5 = cMemProfiler5SoftwareKeyName;

        /// <summary>
        /// The third entry is chosen at run time. In a 64-bit process it equals the Wow6432Node
        /// entry, and in a 32-bit process it repeats the first, so the array always has three
        /// entries but may hold one path twice.
        /// </summary>
        internal static readonly string[] ProfilerCOMKeys = new string[] {
            cProfilerCOMKeyName,
            cProfilerCOMKeyWow6432Name,
            CurrentProfilerCOMKeyName
        };

        /// <summary>
        /// As with ProfilerCOMKeys, the second entry repeats the first in a 32-bit process.
        /// </summary>
        internal static readonly string[] SoftwareKeyProviderCOMKeys = new string[] {
            cSoftwareKeyProviderName,
            CurrentSoftwareKeyProviderName
        };

        internal static readonly MemProfilerInstallInfo MemProfilerVersion5 = new MemProfilerInstallInfo(
                7, new Version(5, 0), new DateTime(2014, 11, 26),
                MemProfilerInstallRequirements.Default);

        internal static string CurrentMemProfilerSoftwareKeyName {
            // IntPtr.Size is 8 only in a 64-bit process, which then gets the Wow6432Node path; a
            // 32-bit process gets the plain path.
            get { return IntPtr.Size == 8 ? cMemProfiler5SoftwareKeyWow6432Name : cMemProfiler5SoftwareKeyName; }
        }

        internal static string CurrentProfilerCOMKeyName {
            get { return IntPtr.Size == 8 ? cProfilerCOMKeyWow6432Name : cProfilerCOMKeyName; }
        }

        internal static string CurrentSoftwareKeyProviderName {
            get { return IntPtr.Size == 8 ? cSoftwareKeyProviderWow6432Name : cSoftwareKeyProviderName; }
        }
    }
}

/*
 * Holds the registry subkey paths for the product and its two COM class entries, plus the current
 * release record. The three computed properties choose between a plain path and its Wow6432Node
 * counterpart by pointer size. The two key path arrays capture those choices once, when the class
 * is first initialised.
 */
namespace A
{
    internal static class RegistryPaths
    {
        private const string ComponentClsidKey = "Software\\Classes\\CLSID\\{D63D7C97-B975-4454-9E4F-8F6CE8F01A38}";

        private const string ComponentClsidWowKey = "Software\\Classes\\Wow6432Node\\CLSID\\{D63D7C97-B975-4454-9E4F-8F6CE8F01A38}";

        private const string ProductClsidKey = "Software\\Classes\\CLSID\\{7C4A7E4B-4925-4D47-8E73-AF769FB7481A}";

        private const string ProductClsidWowKey = "Software\\Classes\\Wow6432Node\\CLSID\\{7C4A7E4B-4925-4D47-8E73-AF769FB7481A}";

        private const string ProductKey = "Software\\GaltaVan\\MemProfiler5";

        private const string ProductWowKey = "Software\\Wow6432Node\\GaltaVan\\MemProfiler5";

        internal const string Version4Key = "Software\\GaltaVan\\MemProfiler4";

        internal const string Version5Key = "Software\\GaltaVan\\MemProfiler5";

        /// <summary>
        /// Lists the current version path, then the older one, then the CLSID path; the last
        /// element is read from the property during type initialisation, so the array keeps the
        /// choice made for the process bitness at that moment.
        /// </summary>
        internal static readonly string[] ComponentKeyPaths = new string[]
        {
            "Software\\GaltaVan\\MemProfiler5",
            "Software\\GaltaVan\\MemProfiler4",
            ComponentClsidRegistryKey
        };

        internal static readonly string[] ProductKeyPaths = new string[]
        {
            "Software\\GaltaVan\\MemProfiler5",
            ProductClsidRegistryKey
        };

        /// <summary>
        /// Release record built from seven evaluation days, the version, the release date and SV.K
        /// as its initial state.
        /// </summary>
        internal static readonly ReleaseInfo CurrentRelease = new ReleaseInfo(7, new System.Version(5, 7), new System.DateTime(2020, 12, 11), SV.K);

        /// <summary>
        /// An 8-byte IntPtr means a 64-bit process, which gets the Wow6432Node path; a 32-bit
        /// process gets the plain path, the same string as ProductKey.
        /// </summary>
        internal static string ProductRegistryKey
        {
            get
            {
                if (8 != System.IntPtr.Size)
                {
                    return "Software\\GaltaVan\\MemProfiler5";
                }
                else
                {
                    return ProductWowKey;
                }
            }
        }

        internal static string ComponentClsidRegistryKey
        {
            get
            {
                if (8 != System.IntPtr.Size)
                {
                    return ComponentClsidKey;
                }
                else
                {
                    return ComponentClsidWowKey;
                }
            }
        }

        internal static string ProductClsidRegistryKey
        {
            get
            {
                if (8 != System.IntPtr.Size)
                {
                    return ProductClsidKey;
                }
                else
                {
                    return ProductClsidWowKey;
                }
            }
        }
    }
}

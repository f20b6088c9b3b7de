using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Finds installed Windows Store apps through the Store's package retriever
    /// (IWinStorePackageRetriever), a Windows 8 component that this build does not include: with
    /// no retriever, no app is found.
    /// </summary>
    public class WinStoreHelper
    {
        private static WinStoreHelper defaultHelper;

        private readonly string executablePath;
        private readonly IWinStorePackageRetriever retriever;

        public WinStoreHelper(string executablePath)
        {
            this.executablePath = executablePath;
        }

        /// <summary>
        /// The helper for the profiler's own executable folder.
        /// </summary>
        public static WinStoreHelper Default
        {
            get { return defaultHelper ?? (defaultHelper = new WinStoreHelper(ProfilerFolders.ExecutablePath)); }
        }

        /// <summary>
        /// The app with the given user model id in the package with the given id; null when either
        /// is not installed.
        /// </summary>
        public WinStoreApp GetAppFromId(string packageId, string userModelId)
        {
            if (this.retriever == null || string.IsNullOrEmpty(packageId))
                return null;

            return this.retriever.GetPackageFromId(packageId)?.Apps
                .FirstOrDefault(a => string.Equals(a.UserModelId, userModelId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The first app of the package installed in the given folder; null when there is none.
        /// </summary>
        public WinStoreApp GetAppFromFolder(string path)
        {
            if (this.retriever == null || string.IsNullOrEmpty(path))
                return null;

            return this.retriever.GetPackageFromFolder(path)?.Apps.FirstOrDefault();
        }

        /// <summary>
        /// The apps of all installed packages.
        /// </summary>
        public static WinStoreApp[] GetLaunchableApps(bool extractIconData)
        {
            ICollection<WinStorePackage> packages = Default.retriever?.GetWinStorePackages(extractIconData);
            if (packages == null)
                return new WinStoreApp[0];

            return packages.SelectMany(p => p.Apps).ToArray();
        }
    }
}

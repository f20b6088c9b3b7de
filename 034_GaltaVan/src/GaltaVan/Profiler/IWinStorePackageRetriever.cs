/*
 * Contract for checking whether the Windows Store is available and for getting packages by folder,
 * by id, or as a collection.
 */
namespace GaltaVan.Profiler
{
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Hides the interface from IDE code completion.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWinStorePackageRetriever
    {
        bool IsWinStoreAvailable { get; }

        WinStorePackage GetPackageFromFolder(string path);

        WinStorePackage GetPackageFromId(string packageId);

        ICollection<WinStorePackage> GetWinStorePackages();
    }
}

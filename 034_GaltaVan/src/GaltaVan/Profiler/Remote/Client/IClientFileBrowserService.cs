/*
 * Task-based client view of a file browser: root items, a directory listing filtered by a search
 * pattern, and existence checks for files and directories, all cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    public interface IClientFileBrowserService
    {
        Task<FileBrowserItem[]> GetRootItemsAsync(CancellationToken cancellationToken);

        Task<FileBrowserItem[]> GetDirectoryItems(
            string path,
            string searchPattern,
            CancellationToken cancellationToken);

        Task<bool> FileExistsAsync(string path, CancellationToken cancellationToken);

        Task<bool> DirectoryExistsAsync(string path, CancellationToken cancellationToken);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The file browser service of this machine, used when no remote agent is selected. Items are
    /// named by their name only; a search pattern may hold several patterns separated by ';'.
    /// </summary>
    class LocalFileBrowserService : IClientFileBrowserService
    {
        /// <summary>
        /// Each drive is marked as having children without looking inside it. A drive that is not
        /// ready would fail that check.
        /// </summary>
        public Task<FileBrowserItem[]> GetRootItemsAsync(CancellationToken cancellationToken)
        {
            // The token only stops the task before it starts; a listing under way runs to the end.
            return Task.Run(() =>
            {
                var items = new List<FileBrowserItem>();
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    items.Add(new FileBrowserItem(drive.Name, FileBrowserItemType.Drive, true));
                return items.ToArray();
            }, cancellationToken);
        }

        public Task<FileBrowserItem[]> GetDirectoryItems(string path, string searchPattern, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var items = new List<FileBrowserItem>();
                var dir = new DirectoryInfo(path);
                // Directories come first and are not filtered by the search pattern.
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                    items.Add(new FileBrowserItem(subDir.Name, FileBrowserItemType.Directory, HasSubFolders(subDir)));

                // Ignoring case, a file matched by several patterns, such as "*.exe;a*", is listed
                // once.
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // A null or empty pattern lists all files.
                string[] patterns = string.IsNullOrEmpty(searchPattern) ? new[] { "*" } : searchPattern.Split(';');
                foreach (string pattern in patterns)
                {
                    // Trimming allows spaces after the ';', as in "*.exe; *.dll".
                    foreach (FileInfo file in dir.GetFiles(pattern.Trim()))
                    {
                        if (names.Add(file.Name))
                            items.Add(new FileBrowserItem(file.Name, FileBrowserItemType.File, false));
                    }
                }
                return items.ToArray();
            }, cancellationToken);
        }

        public Task<bool> FileExistsAsync(string path, CancellationToken cancellationToken)
        {
            return Task.Run(() => File.Exists(path), cancellationToken);
        }

        public Task<bool> DirectoryExistsAsync(string path, CancellationToken cancellationToken)
        {
            return Task.Run(() => Directory.Exists(path), cancellationToken);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A folder that cannot be read counts as having no subfolders instead of failing the whole
        /// listing.
        /// </summary>
        private static bool HasSubFolders(DirectoryInfo dir)
        {
            try
            {
                return dir.GetDirectories().Length > 0;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}

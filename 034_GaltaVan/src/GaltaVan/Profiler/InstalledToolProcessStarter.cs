/*
 * Finds the executable of an installed tool for a profiling run, and lists files in matching
 * folders under a Visual Studio "packages" folder. Derived starters call GetBestVersion with
 * Windows Installer component GUIDs and path patterns, and a ToolPath already set in the start
 * info wins outright. Otherwise each GUID is resolved by GetInstallerComponentPath and each
 * pattern is expanded by the recursive Search, with the existing files pooled in one set. The
 * private overload then reads each file's version and returns the newest path, or an empty string.
 * GetFoldersInPackages works apart from that chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.Profiler
{
    internal abstract class InstalledToolProcessStarter : ProcessStarter
    {
        internal InstalledToolProcessStarter(ProfileProcessStartInfo startInfo) : base(startInfo)
        {
        }

        /// <summary>
        /// Static, so every instance shares this one logger for info, warning and error messages
        /// from these helpers.
        /// </summary>
        private static ILogger sLog = LoggerManager.GetLogger("-GaltaVan.Profiler.UnitTestStarter");

        /// <summary>
        /// Holds both the primary and the alternate directory separator, so Search splits patterns
        /// written with either slash.
        /// </summary>
        private static readonly char[] sWildCardChars = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        /// <summary>
        /// Returns the path Windows Installer reports for the component, or an empty string when
        /// the component is not present locally or at source, or when a non-fatal exception occurs.
        /// The "B" format gives the braced GUID form.
        /// </summary>
        protected string GetInstallerComponentPath(Guid compourentGuid)
        {
            sLog.Info("GetInstallerComponentPath");
            try
            {
                // 260 characters is the buffer size; its capacity is passed by reference as the
                // size the native call may fill.
                var sb = new StringBuilder(260);
                int capacity = sb.Capacity;
                INSTALLSTATE status = MsiNativeMethods.MsiProvideComponent(compourentGuid.ToString("B"), sb, ref capacity);
                // Only these two states count as found; any other status falls through to the
                // empty result.
                if (status == INSTALLSTATE.INSTALLSTATE_LOCAL ||
                    status == INSTALLSTATE.INSTALLSTATE_SOURCE)
                {
                    sLog.Info(string.Format("Component found {0}", compourentGuid));
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                // Fatal exceptions are rethrown; any other failure is logged and treated as "not
                // found".
                if (ExceptionManager.IsFatalException(ex))
                    throw;

                sLog.Warn(string.Format("Exception caught in GetInstallerComponentPath {0}.", compourentGuid), ex);
            }

            sLog.Info(string.Format("Failed to locate component {0}", compourentGuid));
            return string.Empty;
        }

        protected List<string> GetFoldersInPackages(string packageFolderName, string searchPattern)
        {
            var result = new List<string>();
            try
            {
                DirectoryInfo packagesRootFolder = null;

                // The root comes from the parent of the extensions folder if that is set, else
                // from the grandparent of the packages folder.
                if (!string.IsNullOrEmpty(ProfilerFolders.VisualStudioExtensionsFolder))
                {
                    // Get installed packages folder.
                    packagesRootFolder = new DirectoryInfo(ProfilerFolders.VisualStudioExtensionsFolder)?.Parent;
                }

                if (packagesRootFolder == null && !string.IsNullOrEmpty(ProfilerFolders.VisualStudioPackagesFolder))
                {
                    packagesRootFolder = new DirectoryInfo(ProfilerFolders.VisualStudioPackagesFolder)?.Parent?.Parent;
                }

                if (packagesRootFolder != null)
                {
                    var mayBeInPackages = false;
                    // If the root is not itself named "packages", the code steps up one level, and
                    // mayBeInPackages records that the parent matched.
                    if (!string.Equals(packagesRootFolder.Name, "packages", StringComparison.InvariantCultureIgnoreCase))
                    {
                        packagesRootFolder = packagesRootFolder.Parent;
                        if (packagesRootFolder != null && string.Equals(packagesRootFolder.Name, "packages", StringComparison.InvariantCultureIgnoreCase))
                            mayBeInPackages = true;
                    }

                    // When no folder named "packages" is reached after that one step, the search
                    // is skipped and an empty list is returned.
                    if (packagesRootFolder != null && string.Equals(packagesRootFolder.Name, "packages", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bool found = false;
                        var tryVenusPackages = mayBeInPackages;
                        // At most two passes run. The first uses the pattern chosen by
                        // mayBeInPackages; e.g. with it false, "name.*" runs first and, only if
                        // nothing matched, "name\*" runs second.
                        while (true)
                        {
                            string searchString;
                            if (tryVenusPackages)
                                searchString = packageFolderName + "\\*";
                            else
                                searchString = packageFolderName + ".*";
                            // Search for package folder using wildcard.
                            try
                            {
                                var folders = packagesRootFolder.GetDirectories(searchString);
                                if (folders != null)
                                {
                                    // Search for each folder
                                    foreach (var folderInfo in folders)
                                    {
                                        // If not empty add the matching files.
                                        var files = folderInfo.GetFiles(searchPattern);
                                        // Only folders containing at least one file that matches
                                        // searchPattern count, and any such folder stops the
                                        // second pass.
                                        if (files != null && files.Length != 0)
                                        {
                                            found = true;
                                            foreach (var file in files)
                                            {
                                                result.Add(file.FullName);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore exception and assume our target was not found.
                            }

                            // After the first pass the flag equals mayBeInPackages; after the
                            // toggle below it differs, so the second pass always ends the loop.
                            if (found || tryVenusPackages != mayBeInPackages)
                                break;

                            tryVenusPackages = !mayBeInPackages;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore exception and assume our target was not found.
            }

            return result;
        }

        protected string GetBestVersion(IEnumerable<Guid> guids, IEnumerable<string> versionLimits)
        {
            // An explicit tool path skips all discovery, even if that file does not exist.
            if (!string.IsNullOrEmpty(StartInfo.ToolPath))
                return StartInfo.ToolPath;

            // The case-insensitive set keeps a path found through both a GUID and a pattern from
            // being versioned twice.
            var versions = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            if (guids != null)
            {
                foreach (var guid in guids)
                {
                    var path = GetInstallerComponentPath(guid);
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        versions.Add(path);
                    }
                }
            }

            string pf86, pf;
            // On a 32-bit OS both placeholders resolve to the same Program Files folder.
            if (ProcessInfo.Is64BitOS)
            {
                pf86 = FolderUtility.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                pf86 = FolderUtility.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            pf = FolderUtility.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            if (versionLimits != null)
            {
                foreach (var versionPath in versionLimits)
                {
                    // The placeholder replacement is case-sensitive; patterns are then
                    // wildcard-expanded, and only files that exist are kept.
                    foreach (var path in Search(versionPath.Replace("%PROGRAMFILES(x86)%", pf86).Replace("%PROGRAMFILES%", pf)))
                    {
                        if (File.Exists(path))
                        {
                            versions.Add(path);
                        }
                    }
                }
            }

            return GetBestVersion(versions);
        }

        /// <summary>
        /// Expands one wildcard segment at a time. For "C:\P\Tool*\bin\x.exe", the root is "C:\P",
        /// the directory pattern is "Tool*" and the remainder is "bin\x.exe", so each match such as
        /// "C:\P\Tool1" recurses into "C:\P\Tool1\bin\x.exe", which has no wildcard and is yielded
        /// as is. A final wildcard segment such as "C:\P\*.exe" becomes a file enumeration. A
        /// pattern with no wildcard, or one only at position 0, is yielded unchanged. A missing
        /// root yields nothing.
        /// </summary>
        private static IEnumerable<string> Search(string search)
        {
            int wildcardIndex = search.IndexOfAny(new[] { '*', '?' });

            if (wildcardIndex > 0)
            {
                int rootEnd = search.LastIndexOfAny(sWildCardChars, wildcardIndex);
                // Because this is an iterator, this exception surfaces only when the caller starts
                // enumerating.
                if (rootEnd <= 0)
                    throw new ArgumentException("Cannot start with a wild card.");

                var root = search.Substring(0, rootEnd);
                if (Directory.Exists(root))
                {
                    int nextSeparator = search.IndexOfAny(sWildCardChars, wildcardIndex);
                    if (nextSeparator > 0)
                    {
                        var directoryPattern = search.Substring(rootEnd + 1, nextSeparator - rootEnd - 1);
                        var remainder = search.Substring(nextSeparator + 1);
                        foreach (var directory in Directory.EnumerateDirectories(root, directoryPattern))
                        {
                            foreach (var file in Search(Path.Combine(directory, remainder)))
                            {
                                yield return file;
                            }
                        }
                    }
                    else
                    {
                        foreach (var file in Directory.EnumerateFiles(root, search.Substring(rootEnd + 1)))
                        {
                            yield return file;
                        }
                    }
                }
            }
            else
            {
                yield return search;
            }
        }

        /// <summary>
        /// Files with an empty FileVersion are skipped. Because the comparison is strict, an equal
        /// version never replaces the path already chosen. Returns "" when no file gives a version.
        /// </summary>
        private string GetBestVersion(IEnumerable<string> paths)
        {
            Version bestVersion = null;
            string bestVersionFile = null;
            foreach (var path in paths)
            {
                try
                {
                    var fileInfo = FileVersionInfo.GetVersionInfo(path);
                    if (!string.IsNullOrEmpty(fileInfo.FileVersion))
                    {
                        // The version is built from the numeric parts rather than by parsing the
                        // FileVersion string, which may carry extra text.
                        Version fileVersion = new Version(fileInfo.FileMajorPart, fileInfo.FileMinorPart, fileInfo.FileBuildPart, fileInfo.FilePrivatePart);
                        if (bestVersion == null || fileVersion > bestVersion)
                        {
                            bestVersion = fileVersion;
                            bestVersionFile = path;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Fatal exceptions propagate; any other failure is logged and only drops that
                    // one file from the comparison.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;

                    sLog.Error("Failed to retrieve file version for file '" + path + "'.", ex);
                }
            }

            return bestVersionFile ?? "";
        }
    }
}

/*
 * Records temporary files and folders in two multi-string values, "TemporaryFiles" and
 * "TemporaryFolders", under a per-user registry key, so paths left over from one run can be
 * deleted at the next start. The creation methods append a path to the matching list. The removal
 * methods delete the path from disk and drop its entry only if nothing failed.
 * CleanupLeftOverFiles deletes every listed path still on disk and keeps only those it could not
 * delete. CreateTemporaryFileStream does not use the registry and relies on delete-on-close
 * instead.
 */
#region Using Directives

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using GaltaVan.Collections;
using GaltaVan.WinInterop.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Class that keeps track of temporary files, and cleans them up during startup, in case
    /// the application crashed during the last launch.
    /// </summary>
    /// <remarks>
    /// Must only contain temporary files that can safely be deleted.
    /// </remarks>
    internal static class TemporaryFileManager
    {
        #region Fields

        /// <summary>
        /// Opened under HKEY_CURRENT_USER, so each Windows user has separate lists.
        /// </summary>
        private const string TemporaryFilesKey = @"Software\GaltaVan\MemProfiler4";

        #endregion Fields

        #region Methods

        /// <summary>
        /// Cleans up temporary files created in last execution.
        /// This method should only be called when we are sure that no process is looking at the
        /// temporary files, e.g. during start up.
        /// </summary>
        public static void CleanupLeftOverFiles()
        {
            // OpenSubKey returns null when the key was never created, meaning nothing was ever
            // registered, and then the method does nothing.
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(TemporaryFilesKey, true))
            {
                if (rk != null)
                {
                    // Delete temporary files
                    string[] tempFiles = (string[])rk.GetValue("TemporaryFiles", new string[0]);
                    // Collects the paths that must be retried at the next startup.
                    var remainingFiles = new List<string>();

                    // Paths that no longer exist are not copied to remainingFiles, so they drop
                    // out of the list. Example: for [a, b, c] where a is gone, b deletes and c is
                    // locked, the stored list becomes [c].
                    foreach (string fileName in tempFiles)
                    {
                        if (File.Exists(fileName))
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (Exception)
                            {
                                // A file that cannot be deleted, for example because it is still
                                // open, stays registered.
                                remainingFiles.Add(fileName);
                            }
                        }
                    }

                    // Writes back only the survivors, or removes the value when none remain;
                    // DeleteValue with false does not throw if the value is already absent.
                    if (remainingFiles.Count > 0)
                        rk.SetValue("TemporaryFiles", remainingFiles.ToArray());
                    else
                        rk.DeleteValue("TemporaryFiles", false);

                    // Then delete temporary folders
                    string[] tempFolders = (string[])rk.GetValue("TemporaryFolders", new string[0]);
                    var remainingFolders = new List<string>();
                    // Same pass for folders; Directory.Delete with true also removes their
                    // contents.
                    foreach (string folderName in tempFolders)
                    {
                        if (Directory.Exists(folderName))
                        {
                            try
                            {
                                Directory.Delete(folderName, true);
                            }
                            catch (Exception)
                            {
                                remainingFolders.Add(folderName);
                            }
                        }
                    }

                    if (remainingFolders.Count > 0)
                        rk.SetValue("TemporaryFolders", remainingFolders.ToArray());
                    else
                        rk.DeleteValue("TemporaryFolders", false);
                }
            }
        }

        /// <summary>
        /// Registers a temporary file, the file will automatically be deleted
        /// if the application is closed normally.
        /// </summary>
        /// <param name="fileName">The file to create.</param>
        public static void AddTemporaryFile(string fileName)
        {
            // CreateSubKey opens or creates the key, so the first registration works even when the
            // key does not exist yet.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
            {
                string[] tempFiles = (string[])rk.GetValue("TemporaryFiles", new string[0]);

                // Appends by copying into an array one element longer. Example: ["x"] plus "y"
                // gives ["x", "y"]. Only the name is recorded, nothing is created, and duplicates
                // are not checked.
                string[] newTempFiles = new string[tempFiles.Length + 1];
                tempFiles.CopyTo(newTempFiles, 0);
                newTempFiles[tempFiles.Length] = fileName;

                rk.SetValue("TemporaryFiles", newTempFiles);
            }
        }

        /// <summary>
        /// Remove the tracking for a temporary file, it will not be deleted when the
        /// application shuts down, or is restarted.
        /// </summary>
        /// <param name="fileName">The file that should be removed from the list.</param>
        public static void RemoveTemporaryFile(string fileName)
        {
            // Set when deletion fails; the registry entry is then kept so that cleanup at the next
            // startup retries. A file that is already gone is still unregistered.
            bool remain = false;
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception)
                {
                    remain = true;
                }
            }

            if (!remain)
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
                {
                    string[] tempFiles = (string[])rk.GetValue("TemporaryFiles", new string[0]);

                    // Removal runs only when the list is non-empty; an empty result deletes the
                    // value instead of storing an empty array.
                    if (tempFiles.Length > 0)
                    {
                        ArrayUtilities.Remove(ref tempFiles, fileName);
                    }

                    if (tempFiles.Length > 0)
                        rk.SetValue("TemporaryFiles", tempFiles);
                    else
                        rk.DeleteValue("TemporaryFiles", false);
                }
            }
        }

        internal static string CreateTemporaryFolder(string basePath)
        {
            // The name is "TFM." plus a new GUID under basePath. CreateDirectory also creates
            // missing parent folders, and the full path is recorded so cleanup does not depend on
            // the current directory.
            DirectoryInfo di = Directory.CreateDirectory(Path.Combine(basePath, "TFM." + Guid.NewGuid().ToString()));

            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
            {
                string[] tempFolders = (string[])rk.GetValue("TemporaryFolders", new string[0]);

                string[] newTempFolders = new string[tempFolders.Length + 1];
                tempFolders.CopyTo(newTempFolders, 0);
                newTempFolders[tempFolders.Length] = di.FullName;

                rk.SetValue("TemporaryFolders", newTempFolders);
            }

            return di.FullName;
        }

        /// <summary>
        /// Uses the user's temp folder as the base path.
        /// </summary>
        internal static string CreateTemporaryFolder()
        {
            return CreateTemporaryFolder(Path.GetTempPath());
        }

        internal static void RemoveTemporaryFolder(string folder)
        {
            // Same pattern as RemoveTemporaryFile, but with recursive folder deletion and the
            // TemporaryFolders value.
            bool remain = false;
            if (Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception)
                {
                    remain = true;
                }
            }

            if (!remain)
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
                {
                    string[] tempFiles = (string[])rk.GetValue("TemporaryFolders", new string[0]);

                    if (tempFiles.Length > 0)
                    {
                        ArrayUtilities.Remove(ref tempFiles, folder);
                    }

                    if (tempFiles.Length > 0)
                        rk.SetValue("TemporaryFolders", tempFiles);
                    else
                        rk.DeleteValue("TemporaryFolders", false);
                }
            }
        }

        /// <summary>
        /// Creates a randomly named file in the temp folder, with the flags noted inline. Because
        /// of delete-on-close the operating system removes the file when its last handle closes, so
        /// it is never registered. Other handles may read or delete the file but not write to it.
        /// filePath is returned for callers that need the name.
        /// </summary>
        internal static Stream CreateTemporaryFileStream(out string filePath)
        {
            string tempPath = System.IO.Path.GetTempPath();
            string fileName = System.IO.Path.GetRandomFileName();
            filePath = Path.Combine(tempPath, fileName);
            var safeHandle = UnsafeNativeMethods.CreateFile(
                filePath,
                unchecked((int)0xC0000000), // GENERIC_READ | GENERIC_WRITE
                5, // FILE_SHARE_READ | FILE_SHARE_DELETE
                IntPtr.Zero,
                2, // CREATE_ALWAYS
                0x04000000, // FILE_FLAG_DELETE_ON_CLOSE
                IntPtr.Zero);
            // The Win32 error code is not included in the exception.
            if (safeHandle.IsInvalid)
                throw new System.IO.IOException("Failed to create temporary file stream.");
            // The FileStream owns the handle; disposing the stream closes it, and that closing
            // deletes the file.
            return new FileStream(safeHandle, FileAccess.ReadWrite);
        }

        internal static Stream CreateTemporaryFileStream()
        {
            // Discards the path for callers that only need the stream.
            return CreateTemporaryFileStream(out _);
        }

        #endregion Methods
    }
}

/*
 * Tracks temporary files and folders in two multi-string values, TemporaryFiles and
 * TemporaryFolders, under one current-user registry key, so that leftovers from earlier runs can
 * be removed. Creating or adding an item appends its entry. Removing an item deletes it from disk
 * and drops its entry only when the delete did not throw. CleanupTemporaryFolders deletes every
 * listed item and keeps only the ones that failed. CreateTemporaryFile is not recorded, since the
 * OS deletes that file when its handle closes.
 */
using System.IO;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using GaltaVan.Collections;
using GaltaVan.IO;
using GaltaVan.WinInterop.Kernel;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;

namespace A
{
    internal static class TemporaryFileManager
    {
        /// <summary>
        /// Every method reads and writes both values under this current-user key.
        /// </summary>
        const string cMemProfilerUserKeyName = @"Software\GaltaVan\MemProfiler4";

        /// <summary>
        /// Cleans up temporary files and temporary folders stored in the user's application data registry.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions ignored during cleanup.")]
        public static void CleanupTemporaryFolders()
        {
            // Unlike the other methods, this opens the key without creating it. A missing key
            // means there is nothing to clean.
            using (RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(cMemProfilerUserKeyName, true))
            {
                if (settingsKey != null)
                {
                    // Files first, then folders.
                    string[] tempFiles = (string[])settingsKey.GetValue("TemporaryFiles", new string[0]);
                    // Despite its name, this list collects the files whose delete threw, and they
                    // stay recorded for the next cleanup. Entries for files that no longer exist
                    // are dropped. For example, [a deleted, b locked, c missing] becomes [b].
                    var removedTempFiles = new System.Collections.Generic.List<string>();
                    foreach (string tempFile in tempFiles)
                    {
                        if (File.Exists(tempFile))
                        {
                            try
                            {
                                File.Delete(tempFile);
                            }
                            catch (Exception)
                            {
                                removedTempFiles.Add(tempFile);
                            }
                        }
                    }

                    // Passing false stops DeleteValue from throwing when the value is already
                    // gone. The value is removed instead of being stored as an empty array.
                    if (removedTempFiles.Count == 0)
                        settingsKey.DeleteValue("TemporaryFiles", false);
                    else
                        settingsKey.SetValue("TemporaryFiles", removedTempFiles.ToArray());

                    // Then folders.
                    string[] tempFolders = (string[])settingsKey.GetValue("TemporaryFolders", new string[0]);
                    var removedTempFolders = new System.Collections.Generic.List<string>();
                    foreach (string tempFolder in tempFolders)
                    {
                        if (Directory.Exists(tempFolder))
                        {
                            try
                            {
                                // The delete is recursive, so the folder's contents go with it.
                                Directory.Delete(tempFolder, true);
                            }
                            catch (Exception)
                            {
                                removedTempFolders.Add(tempFolder);
                            }
                        }
                    }

                    if (removedTempFolders.Count == 0)
                        settingsKey.DeleteValue("TemporaryFolders", false);
                    else
                        settingsKey.SetValue("TemporaryFolders", removedTempFolders.ToArray());
                }
            }
        }

        /// <summary>
        /// CreateSubKey creates the key if needed. The name is appended without a check, so the
        /// same file can be listed twice.
        /// </summary>
        public static void AddTemporaryFile(string fileName)
        {
            using (RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(cMemProfilerUserKeyName))
            {
                string[] tempFiles = (string[])settingsKey.GetValue("TemporaryFiles", new string[0]);
                var newTempFiles = new string[tempFiles.Length + 1];
                tempFiles.CopyTo(newTempFiles, 0);
                newTempFiles[tempFiles.Length] = fileName;
                settingsKey.SetValue("TemporaryFiles", newTempFiles);
            }
        }

        /// <summary>
        /// The entry is removed when the file is missing or was deleted. If the delete throws, the
        /// entry is kept so a later cleanup can retry.
        /// </summary>
        public static void RemoveTemporaryFile(string fileName)
        {
            bool deleteFailed = false;
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception)
                {
                    deleteFailed = true;
                }
            }

            if (!deleteFailed)
            {
                using (RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(cMemProfilerUserKeyName))
                {
                    var tempFiles = (string[])settingsKey.GetValue("TemporaryFiles", new string[0]);

                    if (tempFiles.Length != 0)
                        ArrayUtilities.Remove(ref tempFiles, fileName);

                    // As in cleanup, an empty list removes the value instead of storing an empty
                    // array.
                    if (tempFiles.Length == 0)
                        settingsKey.DeleteValue("TemporaryFiles", false);
                    else
                        settingsKey.SetValue("TemporaryFiles", tempFiles);
                }
            }
        }

        /// <summary>
        /// Creates a uniquely named "TFM." plus GUID folder under userTempPath and records its
        /// absolute FullName. The same string is returned, so passing it back to
        /// RemoveTemporaryFolder refers to the recorded entry.
        /// </summary>
        internal static string CreateTemporaryFolder(string userTempPath)
        {
            string tempFolder = Path.Combine(userTempPath, "TFM." + Guid.NewGuid());
            DirectoryInfo info = Directory.CreateDirectory(tempFolder);

            using (RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(cMemProfilerUserKeyName))
            {
                string[] tempFolders = (string[])settingsKey.GetValue("TemporaryFolders", new string[0]);
                var newTempFolders = new string[tempFolders.Length + 1];
                tempFolders.CopyTo(newTempFolders, 0);
                newTempFolders[tempFolders.Length] = info.FullName;
                settingsKey.SetValue("TemporaryFolders", newTempFolders);
            }

            return info.FullName;
        }

        internal static string CreateTemporaryFolder()
        {
            return CreateTemporaryFolder(Path.GetTempPath());
        }

        /// <summary>
        /// Mirrors RemoveTemporaryFile for folders. A folder that fails to delete stays recorded
        /// for CleanupTemporaryFolders.
        /// </summary>
        internal static void RemoveTemporaryFolder(string tempFolderPath)
        {
            bool deleteFailed = false;
            if (Directory.Exists(tempFolderPath))
            {
                try
                {
                    Directory.Delete(tempFolderPath, true);
                }
                catch (Exception)
                {
                    deleteFailed = true;
                }
            }

            if (!deleteFailed)
            {
                using (RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(cMemProfilerUserKeyName))
                {
                    var tempFolders = (string[])settingsKey.GetValue("TemporaryFolders", new string[0]);

                    if (tempFolders.Length != 0)
                        ArrayUtilities.Remove(ref tempFolders, tempFolderPath);

                    if (tempFolders.Length == 0)
                        settingsKey.DeleteValue("TemporaryFolders", false);
                    else
                        settingsKey.SetValue("TemporaryFolders", tempFolders);
                }
            }
        }

        internal static Stream CreateTemporaryFile(out string tempFilePath)
        {
            string tempPath = Path.GetTempPath();
            string tempFile = Path.GetRandomFileName();

            tempFilePath = Path.Combine(tempPath, tempFile);

            // These are the Win32 CreateFile values for read and write access, read and delete
            // sharing, always creating the file, and delete on close.
            const int genericReadWrite = unchecked((int)0xC0000000);
            const int fileShareReadDelete = 0x1 | 0x4;
            const int createAlways = 2;
            const int fileFlagDeleteOnClose = 0x04000000;

            // Create the file with the 'DeleteOnClose' flag to minimize the chance
            // of leaving orphaned temporary files.
            SafeFileHandle fileHandle = UnsafeNativeMethods.CreateFile(tempFilePath,
                genericReadWrite,
                fileShareReadDelete,
                IntPtr.Zero,
                createAlways,
                fileFlagDeleteOnClose,
                IntPtr.Zero);

            if (fileHandle.IsInvalid)
                throw new System.IO.IOException("Failed to create temporary file stream.");

            // The FileStream takes the handle. Disposing the stream closes it, and the OS then
            // deletes the file, so the returned path is only informational.
            return new FileStream(fileHandle, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Same as the overload above, with the path discarded.
        /// </summary>
        internal static Stream CreateTemporaryFile()
        {
            return CreateTemporaryFile(out _);
        }
    }
}

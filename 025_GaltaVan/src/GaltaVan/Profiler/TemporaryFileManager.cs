/*
 * Tracks temporary files and folders in two string-array values under a per-user registry key, so
 * that anything which could not be deleted can be removed on a later run. AddTemporaryFile and
 * CreateTemporaryFolder register paths, the Remove methods delete a path and drop it from the
 * list, and CleanupLeftOverFiles sweeps whatever is still listed. Every change reads the whole
 * array, edits it in memory and writes it back. When a list becomes empty, its value is removed
 * instead of being stored empty. CreateTemporaryFileStream stands apart: it opens a stream on a
 * random temp path and never registers it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Security;
using Microsoft.Win32;

using GaltaVan.Collections;

namespace GaltaVan.Profiler
{
    static class TemporaryFileManager
    {
        /// <summary>
        /// Opened under HKEY_CURRENT_USER, so each user has separate lists, "TemporaryFiles" and
        /// "TemporaryFolders".
        /// </summary>
        const string TemporaryFilesKey = @"Software\GaltaVan\MemProfiler4";
        /// <summary>
        /// Paths that no longer exist are dropped, and only paths whose delete threw are written
        /// back; for example, with [a, b, c] where a is gone, b deletes and c is locked, the list
        /// becomes [c].
        /// </summary>
        public static void CleanupLeftOverFiles()
        {
            // OpenSubKey returns null when the key does not exist yet, meaning nothing was ever
            // registered, so the method does nothing.
            using( RegistryKey key = Registry.CurrentUser.OpenSubKey(TemporaryFilesKey, true) )
            {
                if( key != null )
                {
                    string[] files = (string[])key.GetValue("TemporaryFiles", new string[0]);
                    List<string> undeletedFiles = new List<string>();
                    foreach( string fileName in files )
                    {
                        if( File.Exists(fileName) )
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (Exception )
                            {
                                undeletedFiles.Add(fileName);
                            }
                        }
                    }

                    // Passing false makes DeleteValue a no-op instead of throwing when the value
                    // is already absent.
                    if( undeletedFiles.Count == 0 )
                    {
                        key.DeleteValue("TemporaryFiles", false);
                    }
                    else
                    {
                        key.SetValue("TemporaryFiles", undeletedFiles.ToArray() );
                    }

                    string[] folders = (string[])key.GetValue("TemporaryFolders", new string[0]);
                    List<string> undeletedFolders = new List<string>();
                    foreach (string folder in folders)
                    {
                        if (Directory.Exists(folder))
                        {
                            try
                            {
                                // Recursive, so a folder that still holds files is removed with
                                // its contents.
                                Directory.Delete(folder,true);
                            }
                            catch (Exception )
                            {
                                undeletedFolders.Add(folder);
                            }
                        }
                    }

                    if (undeletedFolders.Count == 0)
                    {
                        key.DeleteValue("TemporaryFolders", false);
                    }
                    else
                    {
                        key.SetValue("TemporaryFolders", undeletedFolders.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Only records the path and does not create the file; CreateSubKey creates the key on
        /// first use, and a path already on the list is appended again.
        /// </summary>
        public static void AddTemporaryFile( string fileName )
        {
            using( RegistryKey key = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey) )
            {
                string[] oldTemporaryFiles = (string[])key.GetValue("TemporaryFiles", new string[0]);
                // The array grows by exactly one; for example, two stored paths give a
                // three-element array with the new path last.
                string[] newTemporaryFiles = new string[oldTemporaryFiles.Length + 1];
                oldTemporaryFiles.CopyTo(newTemporaryFiles, 0);
                newTemporaryFiles[oldTemporaryFiles.Length] = fileName;
                key.SetValue("TemporaryFiles", newTemporaryFiles);

            }
        }

        /// <summary>
        /// Deletes the file if it exists, then drops it from the list; when the delete throws, the
        /// entry is kept so CleanupLeftOverFiles can try again later.
        /// </summary>
        public static void RemoveTemporaryFile(string fileName)
        {
            bool undeleted = false;
            if( File.Exists(fileName) )
            {
                try
                {
                    File.Delete(fileName);
                }
                catch( Exception )
                {
                    undeleted = true;
                }
            }
            
            // Also reached when the file was already gone, which still removes its stale entry.
            if( !undeleted )
            {
                using( RegistryKey key = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey) )
                {
                    string[] oldTemporaryFiles = (string[])key.GetValue("TemporaryFiles", new string[0]);
                    if( oldTemporaryFiles.Length != 0 )
                    {
                        // Passed by ref so the helper can hand back a replacement array.
                        GaltaVan.Internal.Collections.ArrayUtilities.RemoveItem(ref oldTemporaryFiles, fileName);
                    }
                    // Checked again after removal because the list may now be empty.
                    if( oldTemporaryFiles.Length != 0 )
                    {
                        key.SetValue("TemporaryFiles", oldTemporaryFiles);
                    }
                    else
                    {
                        key.DeleteValue("TemporaryFiles", false);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a folder named "TFM." plus a new GUID under basePath, registers its full path,
        /// and returns that same path.
        /// </summary>
        internal static string CreateTemporaryFolder(string basePath)
        {
            // CreateDirectory also creates any missing parent folders of basePath.
            DirectoryInfo info = Directory.CreateDirectory(Path.Combine( basePath, "TFM."+Guid.NewGuid().ToString() ));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
            {
                string[] oldTemporaryFolders = (string[])key.GetValue("TemporaryFolders", new string[0]);
                string[] newTemporaryFolders = new string[oldTemporaryFolders.Length + 1];
                oldTemporaryFolders.CopyTo(newTemporaryFolders, 0);
                newTemporaryFolders[oldTemporaryFolders.Length] = info.FullName;
                key.SetValue("TemporaryFolders", newTemporaryFolders);
            }

            return info.FullName;
        }

        /// <summary>
        /// Uses the current user's temporary folder as the base.
        /// </summary>
        internal static string CreateTemporaryFolder()
        {
            return CreateTemporaryFolder(Path.GetTempPath());
        }

        /// <summary>
        /// Mirrors RemoveTemporaryFile for folders; callers should pass the string returned by
        /// CreateTemporaryFolder, because that full path is what the list stores.
        /// </summary>
        internal static void RemoveTemporaryFolder(string folder)
        {
            bool undeleted = false;
            if (Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception)
                {
                    undeleted = true;
                }
            }

            if (!undeleted)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
                {
                    string[] oldTemporaryFolders = (string[])key.GetValue("TemporaryFolders", new string[0]);
                    if (oldTemporaryFolders.Length != 0)
                    {
                        GaltaVan.Internal.Collections.ArrayUtilities.RemoveItem(ref oldTemporaryFolders, folder);
                    }
                    if (oldTemporaryFolders.Length != 0)
                    {
                        key.SetValue("TemporaryFolders", oldTemporaryFolders);
                    }
                    else
                    {
                        key.DeleteValue("TemporaryFolders", false);
                    }
                }
            }
        }

        /// <summary>
        /// The random path is returned through filePath and is not added to the registry list.
        /// </summary>
        internal static Stream CreateTemporaryFileStream(out string filePath)
        {
            string tempPath = Path.GetTempPath();
            string tempFileName = Path.GetRandomFileName();
            filePath = Path.Combine(tempPath, tempFileName);

            Microsoft.Win32.SafeHandles.SafeFileHandle fileHandle =
                GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CreateFile(
                    filePath, unchecked((int)0xC0000000), 5, IntPtr.Zero, 2, 0x04000000, IntPtr.Zero);

            // The exception carries no Win32 error code.
            if( fileHandle.IsInvalid )
            {
                throw new IOException("Failed to create temporary file stream.");
            }

            // The FileStream takes ownership of the handle, so disposing the stream closes it.
            return new FileStream(fileHandle, FileAccess.ReadWrite);
        }

        /// <summary>
        /// For callers that need only the stream; the generated path is discarded.
        /// </summary>
        internal static Stream CreateTemporaryFileStream()
        {
            string tempFileName;
            return CreateTemporaryFileStream(out tempFileName);
        }
    }
}

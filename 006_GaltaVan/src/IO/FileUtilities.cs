using System;
using System.Globalization;
using System.IO;
using GaltaVan.Diagnostics;
using GaltaVan.WinInterop.Shell;

namespace GaltaVan.IO
{
    /// <summary>
    /// Checks and builds the paths of files that the profiler writes, and writes and deletes
    /// them safely.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// True when the text is a well-formed path.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;

            try
            {
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Returns the folder path when the folder exists, or has been created when create is
        /// set; else null.
        /// </summary>
        public static string ValidateFolderPath(string folderPath, bool create)
        {
            if (!IsValidPath(folderPath))
                return null;

            try
            {
                if (!Directory.Exists(folderPath))
                {
                    if (!create)
                        return null;
                    Directory.CreateDirectory(folderPath);
                }
                return folderPath;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
                return null;
            }
        }

        /// <summary>
        /// Returns the file path when its folder exists, or has been created when create is set;
        /// else null.
        /// </summary>
        public static string ValidateFilePath(string filePath, bool create)
        {
            if (!IsValidPath(filePath))
                return null;

            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            return ValidateFolderPath(folder, create) != null ? filePath : null;
        }

        /// <summary>
        /// Replaces the characters that a file name cannot hold, separators included.
        /// </summary>
        public static string MakeValidFileName(string fileName, char replacement)
        {
            return Replace(fileName, Path.GetInvalidFileNameChars(), replacement);
        }

        /// <summary>
        /// Replaces the characters that a path cannot hold; separators and a drive's colon stay.
        /// </summary>
        public static string MakeValidFilePath(string filePath, char replacement)
        {
            string root = Path.IsPathRooted(filePath) ? Path.GetPathRoot(filePath) : "";
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = filePath.Substring(root.Length).ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] != Path.DirectorySeparatorChar && chars[i] != Path.AltDirectorySeparatorChar && Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = replacement;
            }
            return root + new string(chars);
        }

        /// <summary>
        /// Returns the path, or when a file already stands there, the first free path with
        /// " (2)", " (3)", ... before the extension.
        /// </summary>
        public static string CreateUniqueFilePath(string filePath)
        {
            string folder = Path.GetDirectoryName(filePath);
            string name = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);
            string uniquePath = filePath;
            for (int i = 2; File.Exists(uniquePath); i++)
                uniquePath = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", name, i, extension));
            return uniquePath;
        }

        /// <summary>
        /// Writes the file through a temporary file beside it, so that a failed write leaves
        /// the old file in place.
        /// </summary>
        public static void SafeWriteFile(string filePath, Action<Stream> write)
        {
            string tempPath = filePath + ".tmp";
            using (FileStream stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
            {
                write(stream);
            }

            if (File.Exists(filePath))
                File.Delete(filePath);
            File.Move(tempPath, filePath);
        }

        /// <summary>
        /// Moves the file to the recycle bin.
        /// </summary>
        public static void recycledFileDelete(IntPtr hwnd, string filePath)
        {
            SHFILEOPSTRUCT fileOp = new SHFILEOPSTRUCT();
            fileOp.hwnd = hwnd;
            fileOp.wFunc = FILEOP.FO_DELETE;
            fileOp.pFrom = filePath + "\0\0";
            fileOp.fFlags = FILEOP_FLAGS.FOF_ALLOWUNDO | FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_SILENT;
            int result = UnsafeNativeMethods.SHFileOperation(fileOp);
            if (result != 0)
                throw new IOException(string.Format(CultureInfo.CurrentCulture, "Failed to delete '{0}' (error {1}).", filePath, result));
        }

        private static string Replace(string text, char[] invalid, char replacement)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = replacement;
            }
            return new string(chars);
        }
    }
}

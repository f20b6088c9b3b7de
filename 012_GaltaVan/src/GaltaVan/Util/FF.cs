using System.IO;

namespace GaltaVan.Util
{
	/// <summary>
	/// File and folder functions.
	/// </summary>
	internal static class FF
	{
		internal static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		internal static void FileDelete(string path)
		{
			File.Delete(path);
		}

		/// <summary>
		/// The folder part of a file path.
		/// </summary>
		internal static string GetFilePath(string path)
		{
			return Path.GetDirectoryName(path);
		}

		/// <summary>
		/// Creates the folder, with the folders above it, unless it exists.
		/// </summary>
		internal static void DirCreate(string path)
		{
			if (!string.IsNullOrEmpty(path))
				Directory.CreateDirectory(path);
		}
	}
}

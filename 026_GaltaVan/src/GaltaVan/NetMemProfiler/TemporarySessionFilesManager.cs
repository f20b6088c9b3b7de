using System;
using System.IO;
using System.Linq;

using Microsoft.Win32;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Records the temporary session files of a run under the current user's key of
	/// TemporaryFileManager (multi-string value "TemporarySessionFiles"). A file that is still
	/// recorded when the next run starts was left behind by a run that ended abnormally, and is
	/// offered to the user instead of being deleted silently.
	/// </summary>
	public class TemporarySessionFilesManager
	{
		private const string TemporaryFilesKey = @"Software\GaltaVan\MemProfiler4";
		private const string TemporarySessionFilesValue = "TemporarySessionFiles";

		private readonly object syncRoot = new object();
		private readonly string[] abandonedSessionFiles;

		/// <summary>
		/// Reads the record before this run adds any file of its own, so every file listed was
		/// left by an earlier run. Entries whose file is gone are dropped from the record.
		/// </summary>
		public TemporarySessionFilesManager()
		{
			lock (this.syncRoot)
			{
				string[] recorded = ReadSessionFiles();
				this.abandonedSessionFiles = recorded.Where(File.Exists).ToArray();
				if (this.abandonedSessionFiles.Length != recorded.Length)
					WriteSessionFiles(this.abandonedSessionFiles);
			}
		}

		/// <summary>
		/// The session files that earlier runs recorded and never removed, and that still exist.
		/// </summary>
		public string[] GetAbandonedSessionFiles()
		{
			return this.abandonedSessionFiles.Where(File.Exists).ToArray();
		}

		public void AddTemporarySessionFile(string fileName)
		{
			lock (this.syncRoot)
			{
				string[] files = ReadSessionFiles();
				if (!files.Contains(fileName, StringComparer.OrdinalIgnoreCase))
					WriteSessionFiles(files.Concat(new[] { fileName }).ToArray());
			}
		}

		/// <summary>
		/// Forgets the file (saved elsewhere, deleted or closed normally); the file itself is left
		/// as it is.
		/// </summary>
		public void RemoveTemporarySessionFile(string fileName)
		{
			lock (this.syncRoot)
			{
				string[] files = ReadSessionFiles();
				WriteSessionFiles(files.Where(f => !string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase)).ToArray());
			}
		}

		private static string[] ReadSessionFiles()
		{
			using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(TemporaryFilesKey))
			{
				return rk != null ? (string[])rk.GetValue(TemporarySessionFilesValue, new string[0]) : new string[0];
			}
		}

		/// <summary>
		/// The value is deleted rather than stored empty, as TemporaryFileManager does.
		/// </summary>
		private static void WriteSessionFiles(string[] files)
		{
			using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(TemporaryFilesKey))
			{
				if (files.Length > 0)
					rk.SetValue(TemporarySessionFilesValue, files);
				else
					rk.DeleteValue(TemporarySessionFilesValue, false);
			}
		}
	}
}

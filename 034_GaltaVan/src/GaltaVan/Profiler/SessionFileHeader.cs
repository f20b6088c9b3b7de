using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// A session file known to the profiler, by its full path.
	/// </summary>
	public class SessionFileHeader
	{
		public SessionFileHeader(string filePath)
		{
			this.FilePath = Path.GetFullPath(filePath);
		}

		public string FilePath { get; }

		public string NameWithoutExtension
		{
			get { return Path.GetFileNameWithoutExtension(this.FilePath); }
		}

		/// <summary>
		/// Set for a file that a session writes while it runs and that is deleted unless saved.
		/// </summary>
		public bool IsTemporaryFile { get; internal set; }

		private ProfilerSession headers;

		/// <summary>
		/// Raised when the snapshots of the file have changed.
		/// </summary>
		public event EventHandler SnapshotsChanged;

		/// <summary>
		/// The snapshots kept in the file, read from its index without loading their instances;
		/// none when the file can't be read.
		/// </summary>
		public SnapshotHeader[] GetSnapshotHeaders()
		{
			ProfilerSession session = this.ReadHeaders();
			return session != null ? session.SessionFile.GetSnapshotHeaders() : new SnapshotHeader[0];
		}

		/// <summary>
		/// The processes kept in the file; none when the file can't be read.
		/// </summary>
		public ReadOnlyCollection<ProcessHeader> ProcessHeaders
		{
			get
			{
				ProfilerSession session = this.ReadHeaders();
				return (session != null ? session.GetProfiledProcesses().Select(p => p.Header).ToList() : new System.Collections.Generic.List<ProcessHeader>()).AsReadOnly();
			}
		}

		private ProfilerSession ReadHeaders()
		{
			if (this.headers == null && File.Exists(this.FilePath))
			{
				try
				{
					this.headers = SessionFileReader.ReadHeaders(this);
				}
				catch (ProfilerException)
				{
				}
			}
			return this.headers;
		}
	}
}

using System.IO;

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
	}
}

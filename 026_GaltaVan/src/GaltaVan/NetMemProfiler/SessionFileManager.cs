using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Profiler;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// The application's register of session files and of the sessions that are running.
	/// </summary>
	public class SessionFileManager : ISessionFileTracker, ISessionFileManager
	{
		private static SessionFileManager current;

		private readonly object syncRoot = new object();
		private readonly List<ActiveSession> activeSessions = new List<ActiveSession>();
		private readonly Dictionary<string, SessionFileHeader> sessionFiles = new Dictionary<string, SessionFileHeader>(StringComparer.OrdinalIgnoreCase);
		private readonly TemporarySessionFilesManager temporarySessionFiles;

		/// <summary>
		/// The manager created last is the application's, reached through Current.
		/// </summary>
		public SessionFileManager()
		{
			current = this;
		}

		/// <summary>
		/// Temporary session files are also recorded in temporarySessionFiles, so that a run that
		/// ends abnormally leaves them to be offered to the next run.
		/// </summary>
		public SessionFileManager(TemporarySessionFilesManager temporarySessionFiles)
			: this()
		{
			this.temporarySessionFiles = temporarySessionFiles;
		}

		public static SessionFileManager Current => current;

		public event EventHandler ActiveSessionsChanged;

		public ActiveSession GetActiveSession(SessionId sessionId)
		{
			lock (this.syncRoot)
				return this.activeSessions.FirstOrDefault(s => s.Id.Equals(sessionId));
		}

		public ActiveSession[] GetActiveSessions()
		{
			lock (this.syncRoot)
				return this.activeSessions.ToArray();
		}

		public void AddActiveSession(ActiveSession activeSession)
		{
			lock (this.syncRoot)
			{
				if (this.activeSessions.Contains(activeSession))
					return;

				this.activeSessions.Add(activeSession);
			}

			this.ActiveSessionsChanged?.Invoke(this, EventArgs.Empty);
		}

		public void RemoveActiveSession(ActiveSession activeSession)
		{
			lock (this.syncRoot)
			{
				if (!this.activeSessions.Remove(activeSession))
					return;
			}

			this.ActiveSessionsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns the header already registered for the same path, else registers file.
		/// </summary>
		public SessionFileHeader RegisterSessionFile(SessionFileHeader file)
		{
			lock (this.syncRoot)
			{
				SessionFileHeader registered;
				if (this.sessionFiles.TryGetValue(file.FilePath, out registered))
					return registered;

				this.sessionFiles.Add(file.FilePath, file);
				return file;
			}
		}

		public SessionFileHeader LookupSessionFile(string sessionFilePath)
		{
			return this.RegisterSessionFile(new SessionFileHeader(sessionFilePath));
		}

		public void AddTemporarySessionFile(string fileName)
		{
			this.LookupSessionFile(fileName).IsTemporaryFile = true;
			this.temporarySessionFiles?.AddTemporarySessionFile(fileName);
		}

		public void RemoveTemporarySessionFile(string fileName)
		{
			this.LookupSessionFile(fileName).IsTemporaryFile = false;
			this.temporarySessionFiles?.RemoveTemporarySessionFile(fileName);
		}

		/// <summary>
		/// The session loaded from sessionReference, or null when it is not loaded. Loaded
		/// sessions are not kept here, so each LoadSession reads the file again.
		/// </summary>
		public ProfilerSession LookupSession(SessionFileHeader sessionReference)
		{
			return null;
		}

		public ProfilerSession LoadSession(SessionFileHeader sessionFile)
		{
			return SessionFileReader.Read(sessionFile);
		}

		public Task<ProfilerSession> LoadSessionAsync(SessionFileHeader sessionFile, OpInfoToken opInfo)
		{
			return Task.Run(() =>
			{
				opInfo.CheckCancelled();
				return this.LoadSession(sessionFile);
			});
		}

		public void ReleaseSession(ProfilerSession releaseSession)
		{
		}
	}
}

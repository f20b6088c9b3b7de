/*
 * Lookup side of session file handling. A file path resolves to a SessionFileHeader, which
 * LoadSession or LoadSessionAsync turns into a ProfilerSession. Active sessions are listed or
 * fetched by id, and ActiveSessionsChanged signals changes.
 */
using System;
using System.Threading.Tasks;

using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    public interface ISessionFileManager
    {
        event EventHandler ActiveSessionsChanged;

        ActiveSession GetActiveSession(SessionId sessionId);

        ActiveSession[] GetActiveSessions();

        ProfilerSession LoadSession(SessionFileHeader sessionFile);

        Task<ProfilerSession> LoadSessionAsync(SessionFileHeader sessionFile, OpInfoToken opInfo);

        SessionFileHeader LookupSessionFile(string sessionFilePath);

        ProfilerSession LookupSession(SessionFileHeader sessionReference);
    }
}

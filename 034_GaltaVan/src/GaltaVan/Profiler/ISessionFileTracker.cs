/*
 * Adds the mutating side to ISessionFileManager: registering session files, releasing sessions,
 * adding or removing active sessions, and tracking temporary session file names.
 */
namespace GaltaVan.Profiler
{
    public interface ISessionFileTracker : ISessionFileManager
    {
        SessionFileHeader RegisterSessionFile(SessionFileHeader file);

        void ReleaseSession(ProfilerSession releaseSession);

        void AddActiveSession(ActiveSession activeSession);

        void RemoveActiveSession(ActiveSession activeSession);

        void AddTemporarySessionFile(string fileName);
        void RemoveTemporarySessionFile(string fileName);
    }
}

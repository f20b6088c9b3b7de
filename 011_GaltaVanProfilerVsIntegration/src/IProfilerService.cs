/*
 * Contract for profiler sessions: check availability, create a session that returns its id and
 * environment variables, then stop it by that id.
 */
using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration
{
    public interface IProfilerService
    {
        bool IsProfilerAvailable { get; }

        bool CanCreateSession { get; }

        Task<SessionInformation> CreateSessionAsync(string title, SessionCreateAction documentCreateAction);

        bool IsSessionAvailable(SessionId sessionId);

        Task StopSessionAsync(SessionId sessionId, SessionCloseAction documentCloseAction);
    }
}

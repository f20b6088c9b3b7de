using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration
{
    public interface IProfilerService
    {
        /// <summary>
        /// Whether a memory profiler can be used at all in this environment.
        /// </summary>
        bool IsProfilerAvailable { get; }

        /// <summary>
        /// Whether a new session may be started now; check this before calling CreateSessionAsync.
        /// </summary>
        bool CanCreateSession { get; }

        /// <summary>
        /// Creates a new profiling session.
        /// </summary>
        /// <param name="title">The title of the session.</param>
        /// <param name="documentCreateAction">Document window action when creating the session.</param>
        Task<SessionInformation> CreateSessionAsync(string title, SessionCreateAction documentCreateAction);

        /// <summary>
        /// Lets callers check that a session still exists before stopping it.
        /// </summary>
        bool IsSessionAvailable(SessionId sessionId);

        /// <summary>
        /// Stops the specified session.
        /// </summary>
        /// <param name="documentCloseAction">The view related action to perform when stopping the 
        /// session.</param>
        Task StopSessionAsync(SessionId sessionId, SessionCloseAction documentCloseAction);
    }
}

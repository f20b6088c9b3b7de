/*
 * Result of CreateSessionAsync: the new session's id and environment variables, set once by an
 * internal constructor and read-only after that.
 */
using System.Collections.Generic;

namespace GaltaVan.Profiler.VsIntegration
{
    public class SessionInformation
    {
        internal SessionInformation(SessionId sessionId, IReadOnlyDictionary<string, string> envVars)
        {
            this.Id = sessionId;
            // The dictionary reference is stored as given, with no copy made.
            this.EnvironmentVariables = envVars;
        }

        public SessionId Id
        {
            get;
        }

        public IReadOnlyDictionary<string, string> EnvironmentVariables
        {
            get;
        }
    }
}

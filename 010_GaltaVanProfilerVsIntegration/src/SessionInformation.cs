/*
 * Pairs a session identifier with its environment variables; both are set once here.
 */
using System.Collections.Generic;

namespace GaltaVan.Profiler.VsIntegration
{
    public class SessionInformation
    {
        public SessionInformation(SessionId sessionId, IReadOnlyDictionary<string, string> envVars)
        {
            this.Id = sessionId;
            // A null dictionary is stored unchanged.
            this.EnvironmentVariables = envVars;
        }

        public SessionId Id { get; }
        public IReadOnlyDictionary<string, string> EnvironmentVariables { get; }
    }
}

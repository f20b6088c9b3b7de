using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The kinds of remote connection the profiler knows and the connections made through them;
    /// a connection to the same server through the same kind and credentials provider is made
    /// once and shared.
    /// </summary>
    public class RemoteProfilingManager
    {
        private readonly ISessionFileManager sessionFileManager;
        private readonly ReadOnlyCollection<RemoteProfilingConnectionType> connectionTypes;
        private readonly List<RemoteProfilingConnection> connections = new List<RemoteProfilingConnection>();

        public RemoteProfilingManager(ISessionFileManager sessionFileManager, IEnumerable<RemoteProfilingConnectionType> connectionTypes)
        {
            if (sessionFileManager == null)
                throw new ArgumentNullException(nameof(sessionFileManager));

            this.sessionFileManager = sessionFileManager;
            this.connectionTypes = new ReadOnlyCollection<RemoteProfilingConnectionType>(connectionTypes.ToList());
        }

        public ReadOnlyCollection<RemoteProfilingConnectionType> ConnectionTypes
        {
            get { return this.connectionTypes; }
        }

        /// <summary>
        /// The connection of the given type to the server that the settings name; an existing one
        /// when a connection of that type already reaches the same server with the same
        /// credentials provider.
        /// </summary>
        public RemoteProfilingConnection CreateConnection(RemoteProfilingConnectionType connectionType, RemoteProfilingConnectionSettings settings, IRemoteProfilingCredentialsProvider credentialsProvider)
        {
            if (connectionType == null)
                throw new ArgumentNullException(nameof(connectionType));

            RemoteProfilingConnection connection = connectionType.CreateConnection(settings, credentialsProvider, this.sessionFileManager);
            lock (this.connections)
            {
                RemoteProfilingConnection existing = this.connections.FirstOrDefault(
                    c => c.ConnectionType == connectionType && c.Name == connection.Name && c.CredentialsProvider == credentialsProvider);
                if (existing != null)
                    return existing;

                this.connections.Add(connection);
                return connection;
            }
        }
    }
}

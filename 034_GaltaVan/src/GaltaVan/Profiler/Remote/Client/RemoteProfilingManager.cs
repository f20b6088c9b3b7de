using GaltaVan.Threading;
using System;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// One kind of remote connection. It creates connections, discoverers and settings, and its
    /// display text is its Name.
    /// </summary>
    public abstract class RemoteProfilingConnectionType
    {
        /// <summary>
        /// Creates a new connection.
        /// </summary>
        /// <param name="settings">The connection settings.</param>
        /// <param name="credentialsProvider">The credentials provider used by the connection.</param>
        public abstract RemoteProfilingConnection CreateConnection(RemoteProfilingConnectionSettings settings, IRemoteProfilingCredentialsProvider credentialsProvider, ISessionFileManager sessionFileManager);

        public abstract RemoteProfilingConnectionDiscoverer CreateDiscoverer(RemoteProfilingManager connectionManager);

        public abstract string Name { get; }

        /// <summary>
        /// Parses settings from a string whose format is defined by each concrete type.
        /// </summary>
        public abstract RemoteProfilingConnectionSettings CreateConnectionSettings(string settingsString);

        public override string ToString()
        {
            return Name;
        }
    }

    public abstract class RemoteProfilingConnectionDiscoverer
    {
        public abstract void Start();

        /// <summary>
        /// Stops the discoverer and waits (blocking) for it to complete.
        /// </summary>
        public abstract void Stop();

        public abstract RemoteProfilingConnection[] GetConnections();

        /// <summary>Raises the connections changed event.</summary>
        protected void RaiseConnectionsChanged()
        {
            EventHandler handler = this.ConnectionsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler ConnectionsChanged;
    }
}

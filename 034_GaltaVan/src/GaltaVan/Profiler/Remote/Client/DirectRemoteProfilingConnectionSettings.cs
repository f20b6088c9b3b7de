using System;
using System.Globalization;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The server (host name and port) of a direct connection to a remote profiling agent.
    /// </summary>
    public sealed class DirectRemoteProfilingConnectionSettings : RemoteProfilingConnectionSettings
    {
        // The port the agent listens on unless told otherwise.
        private const int DefaultServerPort = 35650;

        public DirectRemoteProfilingConnectionSettings(string serverName, int serverPort)
        {
            if (string.IsNullOrEmpty(serverName))
                throw new ArgumentException("A server name is required.", nameof(serverName));

            this.ServerName = serverName;
            this.ServerPort = serverPort;
        }

        /// <summary>
        /// Parses "host" or "host:port"; without a port the agent's default port is used.
        /// </summary>
        public DirectRemoteProfilingConnectionSettings(string settingsString)
        {
            if (string.IsNullOrWhiteSpace(settingsString))
                throw new ArgumentException("A server name is required.", nameof(settingsString));

            string serverName = settingsString.Trim();
            int serverPort = DefaultServerPort;
            int colon = serverName.LastIndexOf(':');
            if (colon >= 0)
            {
                if (!int.TryParse(serverName.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out serverPort) ||
                    serverPort <= 0 || serverPort > 65535)
                {
                    throw new FormatException("Invalid port in '" + settingsString + "'.");
                }

                serverName = serverName.Substring(0, colon);
            }

            if (serverName.Length == 0)
                throw new FormatException("Missing server name in '" + settingsString + "'.");

            this.ServerName = serverName;
            this.ServerPort = serverPort;
        }

        public string ServerName { get; }

        public int ServerPort { get; }
    }
}

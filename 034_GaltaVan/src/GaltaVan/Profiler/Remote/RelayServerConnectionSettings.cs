/*
 * Abstract base for relay server connection settings that holds a server name and an agent Guid,
 * both readable and writable through plain properties.
 */
using System;

namespace GaltaVan.Profiler.Remote
{
    public abstract class RelayServerConnectionSettings
    {
        /// <summary>
        /// Stays null until ServerName is assigned.
        /// </summary>
        private string serverName;

        private Guid agentId;

        protected RelayServerConnectionSettings()
        {
        }

        public string ServerName
        {
            get
            {
                return serverName;
            }
            set
            {
                serverName = value;
            }
        }

        public Guid AgentId
        {
            get { return this.agentId; }
            set { this.agentId = value; }
        }
    }
}

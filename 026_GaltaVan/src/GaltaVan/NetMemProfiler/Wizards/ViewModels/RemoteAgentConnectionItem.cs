/*
 * Represents one connection entry in a wizard list, built from either a connection string or a
 * RemoteAgentConnectionInfo; each constructor sets only one of the two. The text shown for it and
 * its equality both derive from those two fields.
 */
using System;
using System.Windows;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.NetMemProfiler.Core.Serialization;
namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public sealed class RemoteAgentConnectionItem : IEquatable<RemoteAgentConnectionItem>
    {
        private string connectionString;
        private RemoteAgentConnectionInfo connectionInfo;

        internal RemoteAgentConnectionItem( string connectionString)
        {
            this.connectionString = connectionString;
        }

        internal RemoteAgentConnectionItem(RemoteAgentConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
        }

        public RemoteAgentConnectionInfo ConnectionInfo
        {
            get
            {
                return connectionInfo;
            }
        }

        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
        }

        public override string ToString()
        {
            // An item holding neither value displays as "(local)"; the connection info's text
            // takes priority over the string.
            if (connectionInfo == null)
            {
                if (connectionString == null)
                    return "(local)";
                else
                    return connectionString;
            }

            return connectionInfo.ToString();
        }

        public bool Equals(RemoteAgentConnectionItem other)
        {
            // Two items are equal only when both fields match, and connectionInfo is compared with
            // ==.
            return other != null && this.connectionInfo == other.connectionInfo &&
                connectionString == other.connectionString;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RemoteAgentConnectionItem);
        }

        public override int GetHashCode()
        {
            // Equal items share the same connectionString, so hashing that string alone keeps
            // equal items on equal hashes. Items built from connection info have a null string and
            // all hash to 0.
            if (connectionString == null)
                return 0;

            return connectionString.GetHashCode();
        }
    }
}

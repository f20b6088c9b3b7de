/*
 * Immutable key for a remote agent connection, identified by either a connection string or a
 * RemoteAgentConnectionInfo. An item with neither stands for the local machine.
 */
using GaltaVan.Profiler.Remote.Client;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;
using System;

namespace GaltaVan.Profiler.Settings.ViewModels
{
	public sealed class RemoteAgentConnectionItem : IEquatable<RemoteAgentConnectionItem>
	{
		private readonly string connectionString;
		private readonly RemoteAgentConnectionInfo connectionInfo;

		internal RemoteAgentConnectionItem( string connectionString )
		{
			this.connectionString = connectionString;
		}

		internal RemoteAgentConnectionItem( RemoteAgentConnectionInfo connectionInfo )
		{
			this.connectionInfo = connectionInfo;
		}

		public RemoteAgentConnectionInfo ConnectionInfo
		{
			get => this.connectionInfo;
		}

		public string ConnectionString
		{
			get => this.connectionString;
		}

		public override string ToString()
		{
			// Connection info takes precedence, then the connection string, and finally "(local)"
			// when both are null.
			return this.connectionInfo == null ? this.connectionString == null ? "(local)" : this.connectionString : this.connectionInfo.ToString();
		}

		public bool Equals( RemoteAgentConnectionItem other )
		{
			// Both fields are compared with ==, so two items match only when their info and their
			// string both agree.
			return other != null && this.connectionInfo == other.connectionInfo && this.connectionString == other.connectionString;
		}

		public override bool Equals( object obj ) => Equals( obj as RemoteAgentConnectionItem );

		public override int GetHashCode()
		{
			// Only the string feeds the hash, so every item built from connection info hashes to
			// 0. This stays consistent with Equals, because equal items always have equal strings.
			return this.connectionString == null ? 0 : this.connectionString.GetHashCode();
		}
	}
}

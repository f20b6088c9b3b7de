/*
 * Holds a connection's state, error kind and message as a value that can't change after
 * construction, since every setter is private. Equality and hashing use state, error and message
 * only, so ConnectionId never affects whether two instances are equal.
 */
using System;

namespace GaltaVan.Profiler.Remote.Client
{
    public sealed class RemoteConnectionStateAndError : IEquatable<RemoteConnectionStateAndError>
    {
        private RemoteConnectionState state;
        private RemoteConnectionErrorType error;
        private string message;
        private object connectionId;

        public RemoteConnectionState State
        {
            get { return this.state; }
            private set { this.state = value; }
        }
        public RemoteConnectionErrorType Error
        {
            get { return error; }
            private set { error = value; }
        }
        public string Message
        {
            get { return message; }
            private set { message = value; }
        }

        internal object ConnectionId
        {
            get { return this.connectionId; }
            private set { this.connectionId = value; }
        }

        /// <summary>
        /// Used for error-free states: the error is None and the message is empty. This is the only
        /// constructor that sets ConnectionId.
        /// </summary>
        internal RemoteConnectionStateAndError(RemoteConnectionState state, object connectionId = null)
            : this(state, RemoteConnectionErrorType.None, null)
        {
            this.ConnectionId = connectionId;
        }
        internal RemoteConnectionStateAndError(RemoteConnectionState state, RemoteConnectionErrorType error, string message)
        {
            this.State = state;
            this.Error = error;
            // Null becomes an empty string, so a null message and an empty message compare equal,
            // and GetHashCode never calls through a null Message.
            this.Message = message ?? "";
        }

        public bool Equals(RemoteConnectionStateAndError other)
        {
            return other != null &&
                    this.State == other.State &&
                    this.Error == other.Error &&
                    this.Message == other.Message;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RemoteConnectionStateAndError);
        }

        public override int GetHashCode()
        {
            // Summing the three hashes keeps equal instances hashing alike; in the default
            // unchecked context the addition wraps on overflow.
            return this.State.GetHashCode() + this.Error.GetHashCode() + this.Message.GetHashCode();
        }
    }
}

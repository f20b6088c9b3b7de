using System;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Identifies a profiler session, also across the remote services; Empty means no session.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public struct SessionId : IEquatable<SessionId>
    {
        /// <summary>
        /// Left at its default, so Empty equals new SessionId() and any SessionId field never
        /// assigned.
        /// </summary>
        public static readonly SessionId Empty;

        /// <summary>
        /// The serialized member takes its name from the field, so renaming id changes the contract
        /// shared with the remote services.
        /// </summary>
        [DataMember]
        private Guid id;

        public SessionId(Guid id)
        {
            this.id = id;
        }

        public SessionId(string idAsString)
        {
            // Throws when idAsString is null or not in a Guid format.
            this.id = new Guid(idAsString);
        }

        public static SessionId NewId()
        {
            return new SessionId(Guid.NewGuid());
        }

        public Guid ToGuid()
        {
            return id;
        }

        public override string ToString()
        {
            return id.ToString();
        }

        public bool Equals(SessionId other)
        {
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is SessionId && Equals((SessionId)obj);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public static bool operator ==(SessionId x, SessionId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(SessionId x, SessionId y)
        {
            return x.id != y.id;
        }
    }
}

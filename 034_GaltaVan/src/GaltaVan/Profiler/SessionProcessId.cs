using System;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Number of a profiled process within its session; Empty (zero) stands for every process.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public struct SessionProcessId : IEquatable<SessionProcessId>
    {
        /// <summary>
        /// Left at its default, so Empty is process number zero and equals new SessionProcessId(0).
        /// </summary>
        public static readonly SessionProcessId Empty;

        /// <summary>
        /// The serialized member takes its name from the field, so renaming processNo changes the
        /// data contract.
        /// </summary>
        [DataMember]
        private int processNo;

        public SessionProcessId(int processNo)
        {
            this.processNo = processNo;
        }

        public int ToValue()
        {
            return processNo;
        }

        public override string ToString()
        {
            // Invariant culture keeps the text, a minus sign included, the same whatever the
            // user's culture.
            return processNo.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool Equals(SessionProcessId other)
        {
            return processNo == other.processNo;
        }

        public override bool Equals(object obj)
        {
            return obj is SessionProcessId && Equals((SessionProcessId)obj);
        }

        public override int GetHashCode()
        {
            return processNo;
        }

        public static bool operator ==(SessionProcessId x, SessionProcessId y)
        {
            return x.processNo == y.processNo;
        }

        public static bool operator !=(SessionProcessId x, SessionProcessId y)
        {
            return x.processNo != y.processNo;
        }
    }
}

using System;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.Runtime
{
    /// <summary>
    /// The app domain (and with it the thread) that static field values belong to, or that
    /// real-time data is asked for. <see cref="Empty"/> stands for none.
    /// </summary>
    [DataContract]
    public struct AppDomainThreadId : IEquatable<AppDomainThreadId>
    {
        public static readonly AppDomainThreadId Empty;

        [DataMember]
        private uint appDomainId;

        public AppDomainThreadId(uint appDomainId)
        {
            this.appDomainId = appDomainId;
        }

        public uint AppDomainId
        {
            get { return this.appDomainId; }
        }

        public bool Equals(AppDomainThreadId other)
        {
            return this.appDomainId == other.appDomainId;
        }

        public override bool Equals(object obj)
        {
            return obj is AppDomainThreadId && this.Equals((AppDomainThreadId)obj);
        }

        public override int GetHashCode()
        {
            return (int)this.appDomainId;
        }
    }
}

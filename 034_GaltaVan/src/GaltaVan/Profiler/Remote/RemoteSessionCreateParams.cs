namespace GaltaVan.Profiler.Remote
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the client asks the remote session service to create a profiling session with.
    /// </summary>
    [DataContract]
    public class RemoteSessionCreateParams
    {
        /// <summary>
        /// The settings the session is to profile with.
        /// </summary>
        [DataMember]
        public GaltaVan.NetMemProfiler.Core.Serialization.SessionSettings Settings { get; set; }

        /// <summary>
        /// How the processes the session profiles are started; the first is the primary one.
        /// </summary>
        [DataMember]
        public GaltaVan.NetMemProfiler.Core.Serialization.ProfileProcessStartInfo[] StartInfos { get; set; }
    }
}

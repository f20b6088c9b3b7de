/*
 * Data contract pairing an integer id with an environment-variable dictionary. The setters are
 * private, so in code only the constructor assigns them, and deserialization restores them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [DataContract]
    public sealed class OutOfProcStartProcessContext
    {
        public OutOfProcStartProcessContext( int id, IDictionary<string, string> profilerEnvironment )
        {
            Id = id;
            ProfilerEnvironment = profilerEnvironment;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public IDictionary<string, string> ProfilerEnvironment { get; private set; }
    }
}

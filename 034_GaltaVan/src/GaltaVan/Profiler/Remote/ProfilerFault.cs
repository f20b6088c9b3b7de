/*
 * Defines fault payloads for profiler service errors: a base type with a message, and an
 * attach-specific subtype that also carries an ApiAttachError.
 */
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.Remote
{
    [DataContract]
    public class ProfilerFault
    {
        public ProfilerFault(string message)
        {
            this.Message = message;
        }

        [DataMember]
        public string Message { get; private set; }
    }


    [DataContract]
    public class ProfilerAttachFault : ProfilerFault
    {
        /// <summary>
        /// The message goes to the base class, and this subtype stores only the attach error code
        /// alongside it.
        /// </summary>
        public ProfilerAttachFault(string message, ApiAttachError error)
            : base(message)
        {
            this.Error = error;
        }


        [DataMember]
        public ApiAttachError Error { get; private set; }
    }
}

using System;
using System.Runtime.Serialization;
using GaltaVan.Profiler.Remote;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Attaching the profiler to a running process failed; Error tells why.
    /// </summary>
    [Serializable]
    public class ProfilerAttachException : ProfilerException
    {
        private readonly ApiAttachError error;

        public ProfilerAttachException(string message, ApiAttachError error)
            : base(message)
        {
            this.error = error;
        }

        /// <summary>
        /// This constructor reads "Error" as the int that GetObjectData writes. The key and the int
        /// form must stay the same in both places.
        /// </summary>
        protected ProfilerAttachException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.error = (ApiAttachError)info.GetInt32("Error");
        }

        public ApiAttachError Error
        {
            get { return this.error; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The enum is stored as its number and cast back on read.
            info.AddValue("Error", (int)this.error);
        }

        internal override ProfilerFault ToFault()
        {
            // The fault keeps both the message and Error.
            return new ProfilerAttachFault(this.Message, this.error);
        }
    }
}

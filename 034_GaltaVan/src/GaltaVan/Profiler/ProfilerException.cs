using System;
using System.Runtime.Serialization;
using GaltaVan.Profiler.Remote;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A profiler error with a message meant for the user. Between a remote agent and its client
    /// it travels as a <see cref="ProfilerFault"/>.
    /// </summary>
    [Serializable]
    public partial class ProfilerException
    {
        protected ProfilerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal static ProfilerException FromFault(ProfilerFault fault)
        {
            if (fault is ProfilerAttachFault attachFault)
                return new ProfilerAttachException(attachFault.Message, attachFault.Error);

            return new ProfilerException(fault.Message);
        }

        internal virtual ProfilerFault ToFault()
        {
            return new ProfilerFault(this.Message);
        }
    }
}

using System.IO;

namespace ProfilerSessions
{
    /// <summary>
    /// What the agent of a starting process tells the session as it connects: the runtime that
    /// runs the process.
    /// </summary>
    internal sealed class ProcessStartRequest
    {
        internal ProcessStartRequest(string runtimeVersion)
        {
            this.RuntimeVersion = runtimeVersion ?? string.Empty;
        }

        internal string RuntimeVersion { get; }

        internal static ProcessStartRequest Read(BinaryReader reader)
        {
            return new ProcessStartRequest(reader.ReadString());
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(this.RuntimeVersion);
        }
    }
}

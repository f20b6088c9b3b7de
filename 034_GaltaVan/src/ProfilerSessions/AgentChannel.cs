using System;
using System.IO;

namespace ProfilerSessions
{
    /// <summary>
    /// One connection between a session and a process's agent: messages (AgentMessage) as frames of
    /// the message byte, the payload length and the payload. Sends from several threads go out one
    /// at a time; one thread receives.
    /// </summary>
    internal sealed class AgentChannel : IDisposable
    {
        private readonly Stream stream;
        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;
        private readonly object sendLock = new object();

        internal AgentChannel(Stream stream)
        {
            this.stream = stream;
            this.reader = new BinaryReader(stream);
            this.writer = new BinaryWriter(stream);
        }

        internal void Send(AgentMessage message, Action<BinaryWriter> writePayload)
        {
            byte[] payload;
            using (var data = new MemoryStream())
            {
                if (writePayload != null)
                {
                    using (var payloadWriter = new BinaryWriter(data))
                        writePayload(payloadWriter);
                }
                payload = data.ToArray();
            }

            lock (this.sendLock)
            {
                this.writer.Write((byte)message);
                this.writer.Write(payload.Length);
                this.writer.Write(payload);
                this.writer.Flush();
            }
        }

        /// <summary>
        /// Waits for the next message; false when the other side has closed the connection.
        /// </summary>
        internal bool TryReceive(out AgentMessage message, out byte[] payload)
        {
            message = 0;
            payload = null;
            int kind = this.stream.ReadByte();
            if (kind < 0)
                return false;
            try
            {
                int length = this.reader.ReadInt32();
                payload = this.reader.ReadBytes(length);
                if (payload.Length < length)
                    return false;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
            message = (AgentMessage)kind;
            return true;
        }

        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}

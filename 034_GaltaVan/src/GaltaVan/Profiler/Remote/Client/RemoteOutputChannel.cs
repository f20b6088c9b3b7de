using System;
using System.IO;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// A write-only stream that hands the data received from the agent on to the output stream
    /// it was made for. The output stream stays open when the channel is closed.
    /// </summary>
    internal class RemoteOutputChannel : Stream
    {
        private readonly Stream outputStream;

        internal RemoteOutputChannel(Stream outputStream)
        {
            this.outputStream = outputStream ?? throw new ArgumentNullException(nameof(outputStream));
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return this.outputStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return this.outputStream.Length; }
        }

        public override long Position
        {
            get { return this.outputStream.Position; }
            set { this.outputStream.Position = value; }
        }

        public override void Flush()
        {
            this.outputStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.outputStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.outputStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.outputStream.Write(buffer, offset, count);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return this.outputStream.BeginWrite(buffer, offset, count, callback, state);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            this.outputStream.EndWrite(asyncResult);
        }
    }
}

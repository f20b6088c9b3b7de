/*
 * Pass-through stream whose every member forwards to an inner stream, so a subclass can override
 * only the members whose behaviour it changes. Subclasses can swap the inner stream with
 * ReplaceStream, which closes the old stream first, and BaseStream always returns the current one.
 * Close closes the inner stream too, so closing or disposing the wrapper ends use of the inner
 * stream.
 */
namespace ProfilerSessions
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    internal class WrappedStream : Stream
    {
        /// <summary>
        /// The stream every call goes to; changed only through ReplaceStream.
        /// </summary>
        private Stream baseStream;

        public WrappedStream(Stream stream)
        {
            this.baseStream = stream;
        }
        public Stream BaseStream
        {
            get
            {
                return this.baseStream;
            }
        }
        public override bool CanRead
        {
            get
            {
                return this.baseStream.CanRead;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return this.baseStream.CanSeek;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return this.baseStream.CanWrite;
            }
        }
        public override long Length
        {
            get
            {
                return this.baseStream.Length;
            }
        }
        public override long Position
        {
            get
            {
                return this.baseStream.Position;
            }
            set
            {
                this.baseStream.Position = value;
            }
        }
        /// <summary>
        /// Closing the wrapper closes the inner stream, so the wrapper owns it; a caller that still
        /// needs the inner stream must not close the wrapper.
        /// </summary>
        public override void Close()
        {
            this.baseStream.Close();
        }
        /// <summary>
        /// The async calls go straight to the inner stream, so the IAsyncResult from BeginRead or
        /// BeginWrite can be ended through this wrapper or the inner stream with the same effect.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, System.AsyncCallback callback, object state)
        {
            return this.baseStream.BeginRead(buffer, offset, count, callback, state);
        }
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, System.AsyncCallback callback, object state)
        {
            return this.baseStream.BeginWrite(buffer, offset, count, callback, state);
        }
        public override int EndRead(IAsyncResult asyncResult)
        {
            return this.baseStream.EndRead(asyncResult);
        }
        public override void EndWrite(IAsyncResult asyncResult)
        {
            this.baseStream.EndWrite(asyncResult);
        }
        public override void Flush()
        {
            this.baseStream.Flush();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.baseStream.Read(buffer, offset, count);
        }
        public override int ReadByte()
        {
            return this.baseStream.ReadByte();
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return this.baseStream.Seek(offset, origin);
        }
        public override void SetLength(long value)
        {
            this.baseStream.SetLength(value);
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.baseStream.Write(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            this.baseStream.WriteByte(value);
        }
        /// <summary>
        /// Closes the current stream before switching, so passing the stream already wrapped leaves
        /// a closed stream in place; a null current stream is skipped.
        /// </summary>
        protected void ReplaceStream(Stream stream)
        {
            if (this.baseStream != null)
            {
                this.baseStream.Close();
            }
            this.baseStream = stream;
        }
    }
}

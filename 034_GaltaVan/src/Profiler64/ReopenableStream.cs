/*
 * Wraps a Stream and forwards every read, write, seek, flush and close to whichever inner stream
 * it currently holds. A derived class can call SetBaseStream to close that stream and install
 * another, so code holding the wrapper keeps the same object while the stream underneath changes.
 */
using System;
using System.IO;

namespace Profiler64
{
    /// <summary>
    /// A stream that can be reopened. After a Close the stream can be reopened.
    /// </summary>
    class ReopenableStream : Stream
    {
        /// <summary>
        /// The current inner stream; only SetBaseStream replaces it.
        /// </summary>
        private Stream stream;

        public ReopenableStream( Stream stream )
        {
            this.stream = stream;
        }

        /// <summary>
        /// Returns the stream current at the time of the call, which changes after SetBaseStream,
        /// so callers should not keep it.
        /// </summary>
        public Stream BaseStream
        {
            get { return stream; }
        }

        public override bool CanRead
        {
            get { return stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return stream.CanWrite; }
        }

        public override long Length
        {
            get { return stream.Length; }
        }

        public override long Position
        {
            get
            {
                return stream.Position;
            }
            set
            {
                stream.Position = value;
            }
        }

        /// <summary>
        /// Closes only the inner stream, leaving the wrapper ready for a new one. Since
        /// Stream.Dispose calls Close, disposing the wrapper also closes the inner stream.
        /// </summary>
        public override void Close()
        {
            stream.Close();
        }

        /// <summary>
        /// The IAsyncResult belongs to the inner stream, so EndRead must be called before the
        /// stream is swapped.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return stream.BeginRead(buffer, offset, count, callback, state);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return stream.BeginWrite(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return stream.EndRead(asyncResult);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            stream.EndWrite(asyncResult);
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return stream.ReadByte();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.stream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            stream.WriteByte(value);
        }

        /// <summary>
        /// Use with care, for reopening. Will close the old stream
        /// </summary>
        /// <param name="newStream"></param>
        protected void SetBaseStream(Stream newStream)
        {
            // The old stream is closed before the field is overwritten, so its handle does not
            // stay open. A null current stream is simply replaced.
            if (stream != null)
                stream.Close();

            stream = newStream;
        }
    }
}

using System;
using System.IO;

namespace MemoryAnalysis.Internal
{
    /// <summary>
    /// A stream that forwards all calls to the wrapped inner stream.
    /// </summary>
    internal class WrappingStream : Stream
    {
        /// <summary>
        /// Only ReplaceInnerStream reassigns this field, so every override below reaches whichever
        /// stream was installed last.
        /// </summary>
        Stream source;

        /// <summary>
        /// Initializes a new instance of the <see cref="WrappingStream"/> class, 
        /// wrapping the specified stream.
        /// </summary>
        /// <param name="source"></param>
        public WrappingStream(Stream source)
        {
            // The constructor does not check for null; with a null source every forwarding member
            // throws when first used.
            this.source = source;
        }

        /// <summary>
        /// Gets the underlying inner stream.
        /// </summary>
        public Stream InnerStream { get { return this.source; } }

        /// <summary>
        /// Gets a value indicating whether the stream supports reading.
        /// </summary>
        public override bool CanRead { get { return this.source.CanRead; } }

        /// <summary>
        /// Gets a value indicating whether the stream supports seeking.
        /// </summary>
        public override bool CanSeek { get { return this.source.CanSeek; } }

        /// <summary>
        /// Gets a value indicating whether the stream supports writing.
        /// </summary>
        public override bool CanWrite { get { return this.source.CanWrite; } }

        /// <summary>
        /// Gets the length in bytes of the stream.
        /// </summary>
        public override long Length { get { return this.source.Length; } }

        /// <summary>
        /// Gets the position of the stream.
        /// </summary>
        public override long Position
        {
            get { return this.source.Position; }
            set { this.source.Position = value; }
        }

        /// <summary>
        /// Calls <see cref="Close"/> of the inner stream.
        /// </summary>
        public override void Close()
        {
            // Closing the wrapper always closes the inner stream, so callers must not go on using
            // that stream afterwards.
            this.source.Close();
        }

        /// <summary>
        /// Calls <see cref="BeginRead"/> of the inner stream.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return this.source.BeginRead(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Calls <see cref="BeginWrite"/> of the inner stream.
        /// </summary>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return this.source.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Calls <see cref="EndRead"/> of the inner stream.
        /// </summary>
        public override int EndRead(IAsyncResult asyncResult)
        {
            return this.source.EndRead(asyncResult);
        }

        /// <summary>
        /// Calls <see cref="EndWrite"/> of the inner stream.
        /// </summary>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            this.source.EndWrite(asyncResult);
        }

        /// <summary>
        /// Calls <see cref="Flush"/> of the inner stream.
        /// </summary>
        public override void Flush()
        {
            this.source.Flush();
        }

        /// <summary>
        /// Calls <see cref="Read"/> of the inner stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.source.Read(buffer, offset, count);
        }

        /// <summary>
        /// Calls <see cref="ReadByte"/> of the inner stream.
        /// </summary>
        public override int ReadByte()
        {
            return this.source.ReadByte();
        }

        /// <summary>
        /// Calls <see cref="Seek"/> of the inner stream.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.source.Seek(offset, origin);
        }

        /// <summary>
        /// Calls <see cref="SetLength"/> of the inner stream.
        /// </summary>
        public override void SetLength(long value)
        {
            this.source.SetLength(value);
        }

        /// <summary>
        /// Calls <see cref="Write"/> of the inner stream.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.source.Write(buffer, offset, count);
        }

        /// <summary>
        /// Calls <see cref="WriteByte"/> of the inner stream.
        /// </summary>
        public override void WriteByte(byte value)
        {
            this.source.WriteByte(value);
        }

        /// <summary>
        /// Closes the current inner stream and replaces it with the specified stream.
        /// </summary>
        protected void ReplaceInnerStream(Stream stream)
        {
            // The null check lets this run on a wrapper whose source was null, closing nothing
            // before the new stream is installed.
            if (this.source != null)
            {
                this.source.Close();
            }

            // From here on all forwarded calls, including Close, reach the new stream; the old one
            // has already been closed.
            this.source = stream;
        }
    }
}

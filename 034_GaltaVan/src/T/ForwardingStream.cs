/*
 * Wraps another stream and forwards every Stream member to it, so a subclass overrides only the
 * calls it needs to intercept and inherits plain pass-through for the rest. The wrapper keeps no
 * state of its own apart from the inner stream reference. Position, length and capability flags
 * come from the inner stream, and ProfilerSupport can swap in a new inner stream at any time.
 */
using System;
using System.IO;

namespace T
{
    /// <summary>
    /// A <see cref="Stream"/> wrapper that directs all calls to the wrapped Stream implementation.
    /// Useful for overriding only a few method of a <see cref="Stream"/>.
    /// </summary>
    internal class ForwardingStream : Stream
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ForwardingStream class.
        /// </summary>
        /// <param name="stream">The stream to wrap.</param>
        public ForwardingStream(Stream stream)
        {
            // No null check is made here; ProfilerSupport tolerates a null inner stream when it
            // later replaces it.
            innerStream = stream;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the wrapped stream.
        /// </summary>
        public Stream Inner
        {
            // Returns whichever stream is current, so after ProfilerSupport it returns the
            // replacement.
            get { return innerStream; }
        }

        #endregion

        #region Overrides of Stream

        public override bool CanRead
        {
            get { return innerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return innerStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return innerStream.CanWrite; }
        }

        public override long Length
        {
            get { return innerStream.Length; }
        }

        /// <summary>
        /// The wrapper keeps no position of its own, so calls made through Inner and through the
        /// wrapper move the same position.
        /// </summary>
        public override long Position
        {
            get
            {
                return innerStream.Position;
            }
            set
            {
                innerStream.Position = value;
            }
        }

        /// <summary>
        /// Stream.Dispose calls Close, so disposing the wrapper also closes the wrapped stream.
        /// </summary>
        public override void Close()
        {
            innerStream.Close();
        }

        /// <summary>
        /// The IAsyncResult comes from the inner stream, so it must be passed to this wrapper's
        /// EndRead, which hands it back to that same stream.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return innerStream.BeginRead(buffer, offset, count, callback, state);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return innerStream.BeginWrite(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return innerStream.EndRead(asyncResult);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            innerStream.EndWrite(asyncResult);
        }

        public override void Flush()
        {
            innerStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return innerStream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return innerStream.ReadByte();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            innerStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            innerStream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            innerStream.WriteByte(value);
        }

        #endregion

        /// <summary>
        /// The current inner stream is closed before the swap, so the wrapper owns it; the new
        /// stream stays open and receives all later calls.
        /// </summary>
        protected void ProfilerSupport(Stream stream)
        {
            if (innerStream != null)
                innerStream.Close();
            innerStream = stream;
        }

        /// <summary>
        /// Not readonly because ProfilerSupport reassigns it.
        /// </summary>
        private Stream innerStream;
    }
}

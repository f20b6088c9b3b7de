/*
 * Two Stream subclasses. HashingStream accepts writes only and feeds every byte written into a
 * HashBuilder, so code that writes to a Stream can get a 128-bit hash without the bytes being
 * kept. StreamWrapper forwards each Stream member to an inner stream. It lets subclasses swap that
 * stream through ReplaceBaseStream, which closes the old stream first.
 */
#region Using Directives

using System;

using GaltaVan.IO;

#endregion Using Directives

namespace ProfilerInternals
{
    /// <summary>
    /// A stream that is write-only, and calculates a 128-bit hash on all data written.
    /// </summary>
    internal class HashingStream : System.IO.Stream
    {
        #region Fields

        private readonly HashBuilder hashBuilder;

        #endregion Fields

        #region Constructors

        public HashingStream(int expectedHashCount)
        {
            // expectedHashCount is handed straight to HashBuilder.
            this.hashBuilder = new HashBuilder(expectedHashCount);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns the hash built from the data appended through Write and WriteByte, the only
        /// members that feed hashBuilder.
        /// </summary>
        public Hash128 ComputeHash()
        {
            return hashBuilder.GetHash128Code();
        }

        #endregion Methods

        #region Properties

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Empty because each write goes straight into hashBuilder and the stream itself holds
        /// nothing.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Length
        {
            // No length or position is tracked. These members, like Read, Seek and SetLength,
            // throw InvalidOperationException instead of returning a value.
            get { throw new InvalidOperationException(); }
        }

        public override long Position
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        #endregion Properties

        #region Methods

        public override int Read(byte[] buffer, int index, int count)
        {
            throw new InvalidOperationException();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new InvalidOperationException();
        }

        public override void SetLength(long value)
        {
            throw new InvalidOperationException();
        }

        public override void Write(byte[] buffer, int index, int count)
        {
            // Appends the count bytes starting at index; no bounds check is made in this method.
            hashBuilder.Append(buffer, index, count);
        }

        public override void WriteByte(byte value)
        {
            hashBuilder.Append(value);
        }

        #endregion Methods
    }

    /// <summary>
    /// Stream that wraps another (closable) stream.
    /// </summary>
    internal class StreamWrapper : System.IO.Stream
    {
        #region Fields

        /// <summary>
        /// Not readonly because ReplaceBaseStream can swap it; every member reads it at call time,
        /// so calls after a swap reach the new stream.
        /// </summary>
        private System.IO.Stream innerStream;

        #endregion Fields

        #region Constructors

        public StreamWrapper(System.IO.Stream stream)
        {
            this.innerStream = stream;
        }

        #endregion Constructors

        #region Properties

        public System.IO.Stream BaseStream
        {
            get { return innerStream; }
        }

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

        public override long Position
        {
            get { return innerStream.Position; }
            set { innerStream.Position = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Closing the wrapper closes the inner stream too.
        /// </summary>
        public override void Close()
        {
            innerStream.Close();
        }

        /// <summary>
        /// The async pair is forwarded so that the inner stream's own BeginRead and BeginWrite run
        /// instead of the defaults inherited from Stream.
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

        public override long Seek(long offset, System.IO.SeekOrigin origin)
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

        /// <summary>
        /// Closes the current inner stream, if there is one, before storing the new one, so the
        /// wrapper never holds two open streams.
        /// </summary>
        protected void ReplaceBaseStream(System.IO.Stream newStream)
        {
            if (innerStream != null)
                innerStream.Close();

            this.innerStream = newStream;
        }

        #endregion Methods
    }
}

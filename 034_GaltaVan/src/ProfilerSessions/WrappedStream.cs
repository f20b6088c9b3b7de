namespace ProfilerSessions
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Stream that forwards every call to an inner stream, which a subclass can swap out through
    /// ReplaceStream. Callers keep holding this same object while the source underneath changes.
    /// </summary>
    internal class WrappedStream : Stream
    {
        private Stream baseStream;

        public WrappedStream(Stream a)
        {
            // A null stream is accepted here, but every forwarding member would then throw until
            // ReplaceStream sets one.
            this.baseStream = a;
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
        /// Closing the wrapper closes the current inner stream. Any stream passed to ReplaceStream
        /// later is not closed by this call.
        /// </summary>
        public override void Close()
        {
            this.baseStream.Close();
        }
        /// <summary>
        /// The async calls go straight to the inner stream, so the IAsyncResult must be ended on
        /// the same wrapper before ReplaceStream is called.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] a, int b, int c, System.AsyncCallback e, object g)
        {
            return this.baseStream.BeginRead(a, b, c, e, g);
        }
        public override IAsyncResult BeginWrite(byte[] a, int b, int c, System.AsyncCallback e, object g)
        {
            return this.baseStream.BeginWrite(a, b, c, e, g);
        }
        public override int EndRead(IAsyncResult a)
        {
            return this.baseStream.EndRead(a);
        }
        public override void EndWrite(IAsyncResult a)
        {
            this.baseStream.EndWrite(a);
        }
        public override void Flush()
        {
            this.baseStream.Flush();
        }
        public override int Read(byte[] a, int b, int c)
        {
            return this.baseStream.Read(a, b, c);
        }
        public override int ReadByte()
        {
            return this.baseStream.ReadByte();
        }
        public override long Seek(long a, System.IO.SeekOrigin b)
        {
            return this.baseStream.Seek(a, b);
        }
        public override void SetLength(long a)
        {
            this.baseStream.SetLength(a);
        }
        public override void Write(byte[] a, int b, int c)
        {
            this.baseStream.Write(a, b, c);
        }
        public override void WriteByte(byte a)
        {
            this.baseStream.WriteByte(a);
        }
        /// <summary>
        /// The wrapper owns its inner stream, so the old one is closed before being replaced.
        /// Callers must not keep using the old stream after this call.
        /// </summary>
        protected void ReplaceStream(Stream a)
        {
            if (this.baseStream != null)
            {
                this.baseStream.Close();
            }
            this.baseStream = a;
        }
    }
}

namespace ProfilerSessions
{
    using GaltaVan.IO;
    using System;
    using System.IO;
    /// <summary>
    /// Write-only stream that sends every byte written to it into a HashBuilder, so serialized data
    /// can be hashed without being kept in memory.
    /// </summary>
    internal class HashStream : Stream
    {
        private GaltaVan.IO.HashBuilder hashBuilder;

        /// <summary>
        /// a is passed to HashBuilder unchanged.
        /// </summary>
        public HashStream(int a)
        {
            this.hashBuilder = new GaltaVan.IO.HashBuilder(a);
        }
        /// <summary>
        /// This can be read at any point and reflects all bytes written so far.
        /// </summary>
        public GaltaVan.IO.Hash128 GetHash()
        {
            return this.hashBuilder.GetHash128Code();
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override void Flush()
        {
        }
        public override long Length
        {
            get
            {
                // The stream does not keep its bytes, so it has no length or position to report.
                throw new InvalidOperationException();
            }
        }
        public override long Position
        {
            get
            {
                throw new InvalidOperationException();
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
        public override int Read(byte[] a, int b, int c)
        {
            throw new InvalidOperationException();
        }
        public override long Seek(long a, System.IO.SeekOrigin b)
        {
            throw new InvalidOperationException();
        }
        public override void SetLength(long a)
        {
            throw new InvalidOperationException();
        }
        public override void Write(byte[] a, int b, int c)
        {
            this.hashBuilder.Append(a, b, c);
        }
        public override void WriteByte(byte a)
        {
            this.hashBuilder.Append(a);
        }
    }
}

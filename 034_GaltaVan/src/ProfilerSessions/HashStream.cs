/*
 * Write-only stream that feeds every byte written to it into a GaltaVan.IO.HashBuilder, so any
 * code that writes to a Stream can produce a hash without the bytes being stored. Write and
 * WriteByte append to the builder made in the constructor, and GetHash asks that same builder for
 * its Hash128 result, so callers write all data first and then read the hash. Reading, seeking,
 * Length and Position all throw InvalidOperationException.
 */
namespace ProfilerSessions
{
    using GaltaVan.IO;
    using System;
    using System.IO;
    internal class HashStream : Stream
    {
        /// <summary>
        /// The only state; it collects every byte passed to Write and WriteByte, and GetHash reads
        /// from it.
        /// </summary>
        private GaltaVan.IO.HashBuilder hashBuilder;

        /// <summary>
        /// seed is passed to HashBuilder unchanged.
        /// </summary>
        public HashStream(int seed)
        {
            this.hashBuilder = new GaltaVan.IO.HashBuilder(seed);
        }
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
        /// <summary>
        /// Each write goes straight to the builder and nothing is buffered here, so there is
        /// nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }
        public override long Length
        {
            get
            {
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
        public override int Read(byte[] buffer, int offset, int count)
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
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.hashBuilder.Append(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            this.hashBuilder.Append(value);
        }
    }
}

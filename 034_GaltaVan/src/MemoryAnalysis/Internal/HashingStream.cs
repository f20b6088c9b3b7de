using GaltaVan.IO;
using System;
using System.IO;

namespace MemoryAnalysis.Internal
{
    /// <summary>
    /// Provides a write-only, non-seekable stream
    /// that produces a 128-bit hash of the written bytes.
    /// </summary>
    class HashingStream : Stream
    {
        /// <summary>
        /// The builder holds everything written so far; there is no way to clear it, so a new hash
        /// needs a new stream.
        /// </summary>
        HashBuilder hashBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="HashingStream"/> class.
        /// </summary>
        public HashingStream(int bufferSize)
        {
            // The buffer size is passed straight to the builder, and this stream adds no buffering
            // of its own.
            this.hashBuilder = new HashBuilder(bufferSize);
        }

        /// <summary>
        /// Computes the hash for the written bytes.
        /// </summary>
        /// <returns></returns>
        public Hash128 ComputeHash()
        {
            // This returns the hash of every byte written up to now, and writing may continue
            // after the call.
            return hashBuilder.GetHash128Code();
        }

        /// <summary>
        /// Returns false.
        /// </summary>
        public override bool CanRead { get { return false; } }

        /// <summary>
        /// Returns false.
        /// </summary>
        public override bool CanSeek { get { return false; } }

        /// <summary>
        /// Returns true.
        /// </summary>
        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Has no effect.
        /// </summary>
        public override void Flush()
        {
            // Nothing to do
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>.
        /// </summary>
        public override long Length
        {
            // There is no byte count to report, because written data is fed to the hash and never
            // stored.
            get { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>.
        /// </summary>
        public override long Position
        {
            // Position is not tracked, which keeps this stream write-only and forward-only, in
            // line with CanSeek returning false.
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Throws InvalidOperationException.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException();
        }

        /// <summary> 
        /// Throws <see cref="InvalidOperationException"/>.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>.
        /// </summary>
        public override void SetLength(long value)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Writes the specified data.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Bytes go straight into the hash, so the order of the writes changes the result.
            this.hashBuilder.Append(buffer, offset, count);
        }

        /// <summary>
        /// Writes the byte to the hash.
        /// </summary>
        public override void WriteByte(byte value)
        {
            this.hashBuilder.Append(value);
        }
    }
}

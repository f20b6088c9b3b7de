/*
 * Write-only stream that passes every byte written to it into a HashBuilder, so code that writes
 * to any Stream can produce a 128-bit hash of its output without this stream keeping the bytes;
 * GetHash returns the builder's result. Reading, seeking, Length and Position are not supported
 * and throw InvalidOperationException, and Flush does nothing because no bytes are held.
 */
using System;
using System.IO;
using GaltaVan.IO;

namespace SessionFiles
{
    internal class HashingStream : Stream
    {
        private readonly HashBuilder hashBuilder;

        /// <summary>
        /// hashType is passed unchanged to the HashBuilder, which decides what it means.
        /// </summary>
        public HashingStream( int hashType )
        {
            hashBuilder = new HashBuilder( hashType );
        }

        #region Public methods

        public Hash128 GetHash()
        {
            return hashBuilder.GetHash128Code();
        }

        #endregion

        #region Stream members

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

        public override void Flush()
        {
        }

        public override long Length
        {
            get { throw new InvalidOperationException(); }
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

        public override int Read( byte[] buffer, int offset, int count )
        {
            throw new InvalidOperationException();
        }

        public override long Seek( long offset, SeekOrigin origin )
        {
            throw new InvalidOperationException();
        }

        public override void SetLength( long value )
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Only the given slice of buffer is appended, in the order the writes arrive.
        /// </summary>
        public override void Write( byte[] buffer, int offset, int count )
        {
            hashBuilder.Append( buffer, offset, count );
        }

        public override void WriteByte( byte value )
        {
            hashBuilder.Append( value );
        }

        #endregion

    }
}

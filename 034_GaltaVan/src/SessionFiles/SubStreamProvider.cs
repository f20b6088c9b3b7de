/*
 * Provides SubStream, a stream limited to the bytes from offset up to offset plus length of an
 * inner stream, with positions reported relative to the range start. A SubStream can own the inner
 * stream and a read lock. Closing it closes the inner stream if owned, then reports to the
 * provider through ReleaseExternalStream and disposes the lock.
 */
using System;
using System.IO;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

namespace SessionFiles
{
    internal abstract partial class SubStreamProvider : IDisposable
    {
        #region Inner classes
        private class SubStream : Stream
        {
            private readonly SubStreamProvider owner;
            private readonly Stream innerStream;
            private readonly bool ownsInnerStream;
            private bool ownsLock;
            /// <summary>
            /// Start of the range in inner-stream positions; in methods whose offset parameter
            /// hides this field, it is written as this.offset.
            /// </summary>
            private readonly long offset;
            private readonly long length;
            /// <summary>
            /// Bytes read so far; reads are bounded by it only when the inner stream cannot seek.
            /// </summary>
            private long consumed;
            private GaltaVan.Threading.AcquiredSlimReadLock acquiredLock;

            internal SubStream( SubStreamProvider owner, Stream innerStream, long offset, long length, bool ownsInnerStream, bool ownsLock, GaltaVan.Threading.AcquiredSlimReadLock acquiredLock )
            {
                this.owner = owner;
                this.innerStream = innerStream;
                this.ownsInnerStream = ownsInnerStream;
                this.ownsLock = ownsLock;
                this.offset = offset;
                this.length = length;
                this.acquiredLock = acquiredLock;

                // Make sure that we start at the specified offset.
                if( innerStream.CanSeek )
                {
                    // A non-seekable inner stream is read from wherever it currently stands.
                    innerStream.Seek( offset, SeekOrigin.Begin );
                }
            }
            #region Stream members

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
                get { return length; }
            }

            public override long Position
            {
                get
                {
                    // Example: with offset 100, an inner position of 130 reads as 30.
                    return innerStream.Position - offset;
                }
                set
                {
                    innerStream.Position = value + offset;
                }
            }

            public override void Flush()
            {
                innerStream.Flush();
            }

            public override int Read( byte[] buffer, int offset, int count )
            {
                // Remaining bytes come from the inner position when the stream can seek, otherwise
                // from length minus consumed. Example: offset 100, length 50 and inner position
                // 130 leave 20, so a request for 64 bytes is cut to 20; at 150 or beyond, Read
                // returns 0 as end of stream.
                long rem = innerStream.CanSeek ? ( this.offset + length ) - innerStream.Position : length - consumed;

                if( rem <= 0 )
                {
                    return 0;
                }
                if( rem < count )
                {
                    count = (int)rem;
                }

                int read = innerStream.Read( buffer, offset, count );
                consumed += read;
                return read;
            }

            public override long Seek( long offset, SeekOrigin origin )
            {
                switch( origin )
                {
                    case SeekOrigin.Begin:
                        return innerStream.Seek( offset + this.offset, SeekOrigin.Begin ) - this.offset;
                    case SeekOrigin.Current:
                        // Current moves the inner stream directly; only the returned position is
                        // rebased.
                        return innerStream.Seek( offset, SeekOrigin.Current ) - this.offset;
                    case SeekOrigin.End:
                        // End is turned into an absolute Begin seek. Example: offset 100, length
                        // 50, Seek(-10, End) moves the inner stream to 140 and returns 40.
                        return innerStream.Seek( offset + length + this.offset, SeekOrigin.Begin ) - this.offset;
                    default:
                        throw new ArgumentException( "Invalid origin", "origin" );
                }
            }

            public override void SetLength( long value )
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Writes are limited to the range; one that would go past offset + length is refused.
            /// </summary>
            public override void Write( byte[] buffer, int offset, int count )
            {
                // Needs a readable inner Position. Example: with the range ending at 150 and the
                // inner stream at 140, writing 10 bytes is allowed, while 11 throws IOException
                // and nothing is written.
                if( count > this.offset + length - innerStream.Position )
                {
                    throw new IOException( "Cannot write beyond the end of the range." );
                }

                innerStream.Write( buffer, offset, count );
            }

            public override void Close()
            {
                base.Close();
                if( ownsInnerStream )
                {
                    innerStream.Close();
                }

                // Cleanup in owner, unless it has already been performed.
                if( ownsLock )
                {
                    // ownsLock is cleared after the release, so a second Close or Dispose does not
                    // notify the owner or release the lock again; an owned inner stream is still
                    // closed on each call.
                    owner.ReleaseExternalStream( this );
                    acquiredLock.Dispose();
                    ownsLock = false;
                }
            }

            #endregion

        }

        #endregion

    }
}

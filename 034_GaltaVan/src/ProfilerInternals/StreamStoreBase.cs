/*
 * Exposes a window of length bytes, starting at startOffset in a base stream, as a stream of its
 * own, with positions measured from the start of the window. Reads are clipped to the window: by
 * the base position when the base can seek, and by the consumed count when it cannot. Closing can
 * also close the base stream. It then hands the segment back to the store's t and releases the
 * read lock the segment was given.
 */
using System;
using System.IO;
using GaltaVan.Profiler;
using GaltaVan.Threading;

namespace ProfilerInternals
{
    internal abstract partial class StreamStoreBase : IDisposable
    {
        private partial class SegmentStream : Stream
        {
            /// <summary>
            /// Counts the bytes returned by Read so far, and bounds reads only when the base stream
            /// cannot seek.
            /// </summary>
            private long consumed;

            internal SegmentStream(StreamStoreBase owningStore, Stream stream, long offset, long segmentLength, bool closeBaseStream, bool ownsLock, AcquiredSlimReadLock acquiredLock)
            {
                this.store = owningStore;
                this.baseStream = stream;
                this.leaveOpen = closeBaseStream;
                this.releaseLock = ownsLock;
                this.startOffset = offset;
                this.length = segmentLength;
                this.readLock = acquiredLock;

                // Placing the base at the start of the window makes Position 0 on a fresh segment.
                if (baseStream.CanSeek)
                    baseStream.Seek(startOffset, SeekOrigin.Begin);
            }

            public override bool CanRead { get { return baseStream.CanRead; } }
            public override bool CanSeek { get { return baseStream.CanSeek; } }
            public override bool CanWrite { get { return baseStream.CanWrite; } }
            public override long Length { get { return length; } }
            public override long Position { get { return baseStream.Position - startOffset; } set { baseStream.Position = value + startOffset; } }

            public override void Flush()
            {
                baseStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                long end = startOffset + length;
                // For example, startOffset 100, length 50, a base position of 140 and a count of
                // 20 give an end of 150 and an available 10, so only 10 bytes are requested.
                long available = baseStream.CanSeek ? end - baseStream.Position : length - consumed;

                if (available <= 0)
                    return 0;

                if (available < count)
                    count = (int)available;

                int read = baseStream.Read(buffer, offset, count);
                consumed += read;
                return read;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        return baseStream.Seek(offset + startOffset, SeekOrigin.Begin) - startOffset;
                    case SeekOrigin.Current:
                        return baseStream.Seek(offset, SeekOrigin.Current) - startOffset;
                    case SeekOrigin.End:
                        // End is converted to an absolute position: Seek(-10, End) with
                        // startOffset 100 and length 50 moves the base to 140 and returns 40.
                        return baseStream.Seek(offset + length + startOffset, SeekOrigin.Begin) - startOffset;
                    default:
                        throw new ArgumentException("Invalid origin", "origin");
                }
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                baseStream.Write(buffer, offset, count);
            }

            public override void Close()
            {
                base.Close();
                // Despite its name, leaveOpen holds the closeBaseStream argument, and the base
                // stream is closed only when it is true.
                if (leaveOpen)
                    baseStream.Close();

                if (releaseLock)
                {
                    store.t(this);
                    readLock.Dispose();
                    // Clearing the flag keeps a second Close from calling t or disposing the lock
                    // again.
                    releaseLock = false;
                }
            }
        }
    }
}

/*
 * Exposes a window of a shared store stream as a separate stream. It shifts positions by a fixed
 * offset and caps reads and writes at the end of the window. A RangeStream is built from the host,
 * the underlying stream, the window's offset and length, two ownership flags and an acquired read
 * lock. On Close it closes the underlying stream only if it owns it. When it owns its
 * registration, it also unregisters from the host and releases the lock, and a repeated Close does
 * neither again.
 */
namespace SessionDownloads
{
    using System;
    using System.IO;
    using GaltaVan.Threading;

    /// <summary>
    ///   Hosts streams that work on ranges of an underlying store stream.
    /// </summary>
    internal abstract partial class RangedStreamHost : IDisposable
    {
        #region Private Class - RangeStream

        /// <summary>
        ///   A substream that wraps the parent stream to be able to have
        ///   multiple streams working on the underlying store stream.
        /// </summary>
        private class RangeStream : Stream
        {
            /// <summary>
            /// Read lock held for the lifetime of the view; it is released in Close only when
            /// ownStore is set.
            /// </summary>
            private readonly AcquiredSlimReadLock readLock;
            private readonly Stream baseStream;
            private readonly long length;
            private readonly long offset;
            /// <summary>
            /// Counts the bytes returned by Read so far. It bounds reads only when the underlying
            /// stream cannot seek, because its position then cannot be compared with the end of the
            /// range.
            /// </summary>
            private long consumed;

            private readonly bool ownStream;

            /// <summary>
            /// Not readonly because Close clears it after unregistering.
            /// </summary>
            private bool ownStore;
            private readonly RangedStreamHost store;

            /// <summary>Initializes a new instance of the RangeStream
            ///   class.</summary>
            internal RangeStream(
                RangedStreamHost store,
                Stream actualStream,
                long offset,
                long length,
                bool ownStream,
                bool ownStore,
                AcquiredSlimReadLock readLock)
            {
                this.store = store;
                baseStream = actualStream;
                this.ownStream = ownStream;
                this.ownStore = ownStore;
                this.offset = offset;
                this.length = length;
                this.readLock = readLock;

                // Places the underlying stream at the start of the range, so a new view begins at
                // its own position 0. A stream that cannot seek is used from wherever it stands.
                if (baseStream.CanSeek)
                {
                    _ = baseStream.Seek(offset, SeekOrigin.Begin);
                }
            }

            public override bool CanRead
            {
                get { return baseStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return baseStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return baseStream.CanWrite; }
            }

            public override long Length
            {
                get { return length; }
            }

            public override long Position
            {
                // Position is relative to the range. With offset 100 and an underlying position of
                // 130 this returns 30, and setting 30 moves the underlying stream to 130.
                get { return baseStream.Position - offset; }

                set { baseStream.Position = value + offset; }
            }

            public override void Flush()
            {
                baseStream.Flush();
            }

            public override int Read(byte[] buffer, int outputStart, int count)
            {
                long endPos = offset + length;
                // Bytes left in the range. For example, offset 100, length 50 and an underlying
                // position of 130 give 150 - 130 = 20. Without seeking, length minus the bytes
                // already read is used instead.
                long readableLength = baseStream.CanSeek ? endPos - baseStream.Position : length - consumed;

                if (readableLength <= 0)
                {
                    return 0; // At the end of the range
                }

                // Shrinks the request so the read stops at the end of the range. The cast fits in
                // an int because readableLength is below count here.
                if (readableLength < count)
                {
                    count = (int)readableLength;
                }

                int read = baseStream.Read(buffer, outputStart, count);
                consumed += read;
                return read;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        return baseStream.Seek(offset + this.offset, SeekOrigin.Begin) - this.offset;
                    case SeekOrigin.Current:
                        return baseStream.Seek(offset, SeekOrigin.Current) - this.offset;
                    case SeekOrigin.End:
                        // End is turned into an absolute Begin seek on the underlying stream, so
                        // seeking 0 from End lands at offset + length. The result is turned back
                        // into a position relative to the range.
                        return baseStream.Seek(offset + length + this.offset, SeekOrigin.Begin) - this.offset;
                    default:
                        throw new ArgumentException("Invalid origin", nameof(origin));
                }
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int sourceIndex, int count)
            {
                // Rejects any write that would pass offset + length. With 20 bytes left, a 21-byte
                // write throws and nothing is written.
                if (count > offset + length - baseStream.Position)
                {
                    throw new IOException("Cannot write beyond the end of the range.");
                }

                baseStream.Write(buffer, sourceIndex, count);
            }

            public override void Close()
            {
                base.Close();
                // Unless this view owns it, the underlying stream is left open for other users.
                if (ownStream)
                {
                    baseStream.Close();
                }

                if (ownStore)
                {
                    // Removes this view from the host before releasing the read lock it held.
                    store.UnregisterView(this);
                    readLock.Dispose();
                    ownStore = false; // Make sure that we don't call the UnregisterView again.
                }
            }
        }

        #endregion
    }
}

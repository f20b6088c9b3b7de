/*
 * Exposes a fixed window of an underlying stream as a stream of its own, with positions counted
 * from the window's start. Reads stop at the window's end. That end is found from the base
 * stream's position when the base can seek, and from a count of bytes read when it cannot. Closing
 * can also close the base stream and tell the owning StreamSourceBase through OnSubStreamClosed.
 */
using System;
using System.IO;

namespace ProfilerSessions
{
    internal abstract partial class StreamSourceBase : IDisposable
    {
        #region Nested Types

        /// <summary>
        /// Stream that exposes a section of an underlying stream.
        /// </summary>
        private class SubStream : Stream
        {
            #region Construction

            internal SubStream(StreamSourceBase owner, Stream baseStream, long offset, long length, bool closeBaseStream, bool notifyOwner)
            {
                this.owner = owner;
                this.baseStream = baseStream;
                this.closeBaseStream = closeBaseStream;
                this.notifyOwner = notifyOwner;
                this.offset = offset;
                this.length = length;
                // A seekable base is moved to the window's start here; a non-seekable one must
                // already be there, since reads are counted from this point.
                if (this.baseStream.CanSeek)
                {
                    this.baseStream.Seek(offset, SeekOrigin.Begin);
                }
            }

            #endregion

            #region Properties

            public override bool CanRead
            {
                get { return this.baseStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return this.baseStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return this.baseStream.CanWrite; }
            }

            public override long Length
            {
                get { return this.length; }
            }

            public override long Position
            {
                // Translates between window-relative and base positions. Example: with offset 100
                // and the base at 130, Position is 30.
                get { return this.baseStream.Position - this.offset; }
                set { this.baseStream.Position = value + this.offset; }
            }

            #endregion

            #region Methods

            public override void Flush()
            {
                this.baseStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                long end = this.offset + this.length;
                // Example: with offset 100 and length 50, a base at 140 leaves 10 bytes, so a
                // request for 32 reads only 10; at 150 or beyond, Read returns 0.
                long remaining = this.baseStream.CanSeek ? end - this.baseStream.Position : this.length - this.consumed;
                if (remaining <= 0L)
                {
                    return 0;
                }

                if (remaining < count)
                {
                    // The cast cannot overflow because remaining is below count, which is an int.
                    count = (int)remaining;
                }

                int read = this.baseStream.Read(buffer, offset, count);
                // consumed is used only when the base cannot seek.
                this.consumed += read;
                return read;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        // Every case returns the new position relative to the window.
                        return this.baseStream.Seek(offset + this.offset, SeekOrigin.Begin) - this.offset;
                    case SeekOrigin.Current:
                        // A relative move is the same in both frames, so the offset passes through
                        // unchanged.
                        return this.baseStream.Seek(offset, SeekOrigin.Current) - this.offset;
                    case SeekOrigin.End:
                        // End is measured from the window's end. Example: with offset 100 and
                        // length 50, Seek(-10, End) moves the base to 140 and returns 40.
                        return this.baseStream.Seek(offset + this.length + this.offset, SeekOrigin.Begin) - this.offset;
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
                this.baseStream.Write(buffer, offset, count);
            }

            public override void Close()
            {
                // base.Close runs first. The base stream is closed only when closeBaseStream was
                // set, and the owner is notified last.
                base.Close();
                if (this.closeBaseStream)
                {
                    this.baseStream.Close();
                }

                if (this.notifyOwner)
                {
                    this.owner.OnSubStreamClosed(this);
                }
            }

            #endregion

            #region Fields

            private readonly StreamSourceBase owner;
            private readonly Stream baseStream;
            private readonly bool closeBaseStream;
            private readonly bool notifyOwner;
            private readonly long offset;
            private readonly long length;
            private long consumed;

            #endregion
        }

        #endregion
    }
}

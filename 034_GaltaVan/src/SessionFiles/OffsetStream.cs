/*
 * Presents a read-only window onto another stream. The window begins at the base stream's position
 * when the window is created. Position, Length and Seek are relative to that start, and an
 * optional declared length caps reads and anchors End seeks. Writing and SetLength throw.
 */
namespace SessionFiles
{
    using System;
    using System.IO;

    internal class OffsetStream : Stream, IDisposable
    {
        /// <summary>
        /// The start is taken from the base stream's current position, so the base must already sit
        /// at the window's first byte.
        /// </summary>
        public OffsetStream(Stream stream, long? length)
        {
            this.startOffset = stream.Position;
            this.baseStream = stream;
            this.declaredLength = length;
        }

        public OffsetStream(Stream stream) : this(stream, null)
        {
        }

        /// <summary>
        /// With a declared length, count is cut to the bytes left. For example, length 100,
        /// Position 90 and count 32 read at most 10, and at Position 100 the bound is 0.
        /// </summary>
        public override int Read(byte[] array, int offset, int count)
        {
            if (this.declaredLength.HasValue)
            {
                int boundedCount = (int)Math.Min((this.declaredLength.Value - this.Position), (long)count);
                return this.baseStream.Read(array, offset, boundedCount);
            }
            return this.baseStream.Read(array, offset, count);
        }

        /// <summary>
        /// Applies the same bound as Read before starting the asynchronous read.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] array, int offset, int count, AsyncCallback callback, object state)
        {
            if (this.declaredLength.HasValue)
            {
                int boundedCount = (int)Math.Min((this.declaredLength.Value - this.Position), (long)count);
                return this.baseStream.BeginRead(array, offset, boundedCount, callback, state);
            }
            return this.baseStream.BeginRead(array, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return this.baseStream.EndRead(asyncResult);
        }

        public override void Write(byte[] array, int offset, int count)
        {
            throw new NotSupportedException();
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
                return false;
            }
        }

        public override void Flush()
        {
            this.baseStream.Flush();
        }

        /// <summary>
        /// Without a declared length, the base length minus the start is used; for example, base
        /// length 500 and start 120 give 380.
        /// </summary>
        public override long Length
        {
            get
            {
                long? length = this.declaredLength;
                if (!length.HasValue)
                {
                    return (this.baseStream.Length - this.startOffset);
                }
                return length.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Both directions shift by the start, so setting 0 puts the base stream back at the
        /// window's first byte.
        /// </summary>
        public override long Position
        {
            get
            {
                return (this.baseStream.Position - this.startOffset);
            }
            set
            {
                this.baseStream.Position = this.startOffset + value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Begin)
            {
                // Begin offsets are shifted by the start. Current is passed through, End is measured
                // from the declared length when there is one, and every result is converted back to a
                // relative position.
                return (this.baseStream.Seek(this.startOffset + offset, origin) - this.startOffset);
            }
            // For example, start 120 and declared length 100 make Seek(-10, End) seek the base
            // stream to 210 and return 90.
            if (origin == SeekOrigin.End && this.declaredLength.HasValue)
            {
                return (this.baseStream.Seek(this.startOffset + this.declaredLength.Value + offset, SeekOrigin.Begin) - this.startOffset);
            }
            return (this.baseStream.Seek(offset, origin) - this.startOffset);
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing here closes baseStream, so whoever supplied it still owns it.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Close();
        }

        public override void Close()
        {
            base.Close();
        }

        Stream baseStream;
        long? declaredLength;
        long startOffset;
    }
}

/*
 * Forwards every stream operation to an inner stream while counting the bytes that pass through
 * this wrapper. ReadCount counts bytes actually read. AbsolutePosition adds the bytes written to
 * the inner stream's position at construction, so seeks made later do not change it.
 * RetractWritten lowers the write count here and in a directly wrapped CountingStream.
 */
namespace SessionDownloads
{
	using System;
	using System.IO;

	internal class CountingStream : System.IO.Stream
    {
        private readonly Stream _baseStream;
        private readonly long _baseStreamStart;
        private long _writeCount;
        private long _readCount;

        public CountingStream(Stream baseStream)
        {
            _baseStream = baseStream;
            // Reading Position throws on a stream that cannot seek; any failure here makes the
            // start 0.
            try
            {
                _baseStreamStart = this._baseStream.Position;
            }
            catch
            {
                _baseStreamStart = 0;
            }
        }

        public Stream InnerStream
        {
            get
            {
                return _baseStream;
            }
        }

        public long WrittenCount
        {
            get
            {
                return _writeCount;
            }
        }

        public long ReadCount
        {
            get
            {
                return _readCount;
            }
        }

        /// <summary>
        /// Lowers the written count, for example from 100 to 70 for a count of 30, and throws
        /// InvalidOperationException if the result is negative. An inner CountingStream is
        /// retracted by the same amount, and that call continues down any further CountingStream
        /// layers.
        /// </summary>
        public void RetractWritten(long count)
        {
            _writeCount -= count;
            if (_writeCount<0)
            {
                throw new System.InvalidOperationException();
            }

            if (_baseStream is CountingStream)
            {
                ((CountingStream)_baseStream).RetractWritten(count);
            }
        }

        public override int Read(byte[] buffer,int offset,int count)
        {
            // Adds the number of bytes actually returned, which can be fewer than requested.
            int num=this._baseStream.Read(buffer,offset,count);
            this._readCount += num;
            return num;
        }

        public override void Write(byte[] buffer,int offset,int count)
        {
            // A zero-length write returns before reaching the inner stream.
            if (count == 0)
            {
                return;
            }

            this._baseStream.Write(buffer,offset,count);
            _writeCount += count;
        }

        public override bool CanRead
        {
            get
            {
                return this._baseStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return this._baseStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return this._baseStream.CanWrite;
            }
        }

        public override void Flush()
        {
            this._baseStream.Flush();
        }

        public override long Length
        {
            get
            {
                return _baseStream.Length;
            }
        }

        /// <summary>
        /// With a start of 10 and 25 bytes written, this returns 35.
        /// </summary>
        public long AbsolutePosition
        {
            get
            {
                return _baseStreamStart + _writeCount;
            }
        }

        public override long Position
        {
            get
            {
                return this._baseStream.Position;
            }
            set
            {
                this._baseStream.Seek(value,System.IO.SeekOrigin.Begin);
            }
        }

        public override long Seek(long offset,System.IO.SeekOrigin seekOrigin)
        {
            return this._baseStream.Seek(offset,seekOrigin);
        }

        public override void SetLength(long value)
        {
            this._baseStream.SetLength(value);
        }
    }
}

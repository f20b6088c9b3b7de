/*
 * Gives a read-only view of another stream that starts at the position the stream had when it was
 * wrapped and can be capped at _c4MAXLEN bytes. Position, Seek and Length are rebased so the
 * starting point reads as 0, and reads are shortened to the remaining allowance when a cap is set.
 * Write and SetLength throw NotSupportedException.
 */
namespace SessionDownloads
{
    using System;
    using System.IO;

	internal class BoundedStream : System.IO.Stream, System.IDisposable
	{
		private readonly long _baseStreamStart;
		private readonly System.IO.Stream _baseStream;
		private readonly long? _c4MAXLEN;

		public BoundedStream(System.IO.Stream stream, long? c4MAXLEN)
		{
			// The start is captured once; moving the wrapped stream elsewhere shifts this view's
			// Position by the same amount.
			_baseStreamStart=stream.Position;
			_baseStream=stream;
			_c4MAXLEN=c4MAXLEN;
		}

		public BoundedStream(System.IO.Stream stream) : this(stream,new long?())
		{
		}

		public override int Read(byte[] buffer,int offset,int count)
		{
			if (_c4MAXLEN.HasValue)
			{
				// With a cap of 100, a Position of 90 and count 50, at most 10 bytes are requested
				// from the wrapped stream.
				long remaining=_c4MAXLEN.Value-this.Position;
				int boundedCount=(int)System.Math.Min(remaining,(long)count);
				return _baseStream.Read(buffer,offset,boundedCount);
			}
			return _baseStream.Read(buffer,offset,count);
		}

		public override System.IAsyncResult BeginRead(byte[] buffer,int offset,int count,System.AsyncCallback callback,object state)
		{
			if (_c4MAXLEN.HasValue)
			{
				long remaining=_c4MAXLEN.Value-this.Position;
				int boundedCount=(int)System.Math.Min(remaining,(long)count);
				// Applies the same cap to the asynchronous read; EndRead returns whatever the
				// wrapped stream read.
				return _baseStream.BeginRead(buffer,offset,boundedCount,callback,state);
			}
			return _baseStream.BeginRead(buffer,offset,count,callback,state);
		}

		public override int EndRead(System.IAsyncResult asyncResult)
		{
			return _baseStream.EndRead(asyncResult);
		}

		public override void Write(byte[] buffer,int offset,int count)
		{
			throw new System.NotSupportedException();
		}

		public override bool CanRead
		{
			get
			{
				return _baseStream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return _baseStream.CanSeek;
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
			_baseStream.Flush();
		}

		public override long Length
		{
			get
			{
				long? c4MAXLEN=_c4MAXLEN;
				// Without a cap, the length is what remains of the wrapped stream from the start
				// point; with one, it is the cap itself.
				if (!c4MAXLEN.HasValue)
				{
					return _baseStream.Length-_baseStreamStart;
				}
				return c4MAXLEN.GetValueOrDefault();
			}
		}

		public override long Position
		{
			get
			{
				return _baseStream.Position-_baseStreamStart;
			}
			set
			{
				_baseStream.Position=_baseStreamStart+value;
			}
		}

		public override long Seek(long offset,System.IO.SeekOrigin seekOrigin)
		{
			// Only Begin offsets are shifted by the start point, while Current and End pass
			// through unchanged; every result is rebased. With a start of 20, Seek(5, Begin) moves
			// the wrapped stream to 25 and returns 5.
			if (seekOrigin==System.IO.SeekOrigin.Begin)
			{
				return _baseStream.Seek(_baseStreamStart+offset,seekOrigin)-_baseStreamStart;
			}
			return _baseStream.Seek(offset,seekOrigin)-_baseStreamStart;
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		void System.IDisposable.Dispose()
		{
			this.Close();
		}

		public override void Close()
		{
			base.Close();
		}
	}
}

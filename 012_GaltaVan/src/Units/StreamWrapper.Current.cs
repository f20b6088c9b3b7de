/*
 * Wraps a stream and forwards every read, write, seek, flush and close call, along with every
 * property, to the inner stream. Subclasses can swap the inner stream with ReplaceInner, which
 * closes the previous one first.
 */
using System;
using System.IO;

namespace Units
{
	/// <summary>Stream that passes every call through to an inner stream.</summary>
	public partial class StreamWrapper : Stream
	{
		private Stream dest;

		public StreamWrapper(Stream d)
		{
			dest = d;
		}

		public Stream InnerStream
		{
			get { return dest; }
		}

		// interrogative methods of Stream		
		public override bool CanRead
		{
			get { return dest.CanRead; }
		}

		public override bool CanSeek
		{
			get { return dest.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return dest.CanWrite; }
		}

		public override long Length
		{
			get { return dest.Length; }
		}

		public override long Position
		{
			get { return dest.Position; }
			set { dest.Position = value; }
		}

		// passthrough methods of Stream
		public override void Close()
		{
			// Closing the wrapper closes the inner stream too, so the wrapper owns it.
			dest.Close();
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return dest.BeginRead(buffer, offset, count, callback, state);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return dest.BeginWrite(buffer, offset, count, callback, state);
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			return dest.EndRead(asyncResult);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			dest.EndWrite(asyncResult);
		}

		public override void Flush()
		{
			dest.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return dest.Read(buffer, offset, count);
		}

		public override int ReadByte()
		{
			return dest.ReadByte();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return dest.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			dest.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			dest.Write(buffer, offset, count);
		}

		public override void WriteByte(byte val)
		{
			dest.WriteByte(val);
		}

		protected void ReplaceInner(Stream s)
		{
			// The old stream is closed before the new one is stored; a null inner stream is
			// skipped.
			if (dest != null)
				dest.Close();
			dest = s;
		}
	}
}

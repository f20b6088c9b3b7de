using System;
using System.IO;

using GaltaVan.IO;

namespace FileStorage
{
	/// <summary>
	/// Base class for wrapper streams.
	/// </summary>
	internal class StreamWrapper : Stream
	{
		/// <summary>
		/// Creates a wrapper stream with the specified
		/// base stream.
		/// </summary>
		public StreamWrapper(Stream baseStream)
		{
			// The wrapper takes ownership: Close and ReplaceStream both close this stream, so
			// callers should not close it separately.
			m_baseStream = baseStream;
		}

		/// <summary>
		/// Gets the base stream.
		/// </summary>
		/// <remarks>
		/// Derived classes can replace this value. The base stream is
		/// closed automatically if necessary.
		/// </remarks>
		public Stream InnerStream
		{
			get { return m_baseStream; }
		}

		/// <summary>
		/// Every member forwards to the current base stream, so capabilities and position always
		/// reflect whatever ReplaceStream last installed.
		/// </summary>
		public override bool CanRead
		{
			get { return m_baseStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return m_baseStream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return m_baseStream.CanWrite; }
		}

		public override long Length
		{
			get { return m_baseStream.Length; }
		}

		public override long Position
		{
			get { return m_baseStream.Position; }
			set { m_baseStream.Position = value; }
		}

		/// <summary>
		/// Closes only the base stream; base Stream.Close is not called, so Dispose(bool) overrides
		/// in derived classes are not reached through this path.
		/// </summary>
		public override void Close()
		{
			m_baseStream.Close();
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return m_baseStream.BeginRead(buffer, offset, count, callback, state);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return m_baseStream.BeginWrite(buffer, offset, count, callback, state);
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			return m_baseStream.EndRead(asyncResult);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			m_baseStream.EndWrite(asyncResult);
		}

		public override void Flush()
		{
			m_baseStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return m_baseStream.Read(buffer, offset, count);
		}

		public override int ReadByte()
		{
			return m_baseStream.ReadByte();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return m_baseStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			m_baseStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			m_baseStream.Write(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			m_baseStream.WriteByte(value);
		}

		/// <summary>
		/// Sets the base stream.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The base stream is closed automatically if necessary.
		/// </para>
		/// </remarks>
		protected void ReplaceStream(Stream baseStream)
		{
			// The previous stream is closed before the swap, so a replaced stream must not be used
			// afterwards. A null argument leaves the wrapper with no base stream and later calls
			// will fail.
			if (m_baseStream != null)
				m_baseStream.Close();
			m_baseStream = baseStream;
		}

		private Stream m_baseStream;
	}

	/// <summary>
	/// Stream that calculates a hash code of the data written to it.
	/// </summary>
	internal class HashingStream : Stream
	{
		/// <summary>
		/// Creates a hash calculating stream.
		/// </summary>
		public HashingStream(int hashStreamSize)
		{
			// hashStreamSize is handed to HashBuilder unchanged; the stream itself never counts or
			// limits the bytes written.
			m_hashBuilder = new HashBuilder(hashStreamSize);
		}

		/// <summary>
		/// Can be called at any time; it reports the hash of all bytes written so far.
		/// </summary>
		public Hash128 GetHash()
		{
			return m_hashBuilder.GetHash128Code();
		}

		/// <summary>
		/// Returns false.
		/// </summary>
		public override bool CanRead
		{
			get { return false; }
		}

		/// <summary>
		/// Returns false.
		/// </summary>
		public override bool CanSeek
		{
			get { return false; }
		}

		/// <summary>
		/// Returns true.
		/// </summary>
		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// Nothing is buffered here, so flushing has no work to do.
		/// </summary>
		public override void Flush()
		{
		}

		/// <summary>
		/// Not supported; throws an <see cref="InvalidOperationException"/>.
		/// </summary>
		public override long Length
		{
			get { throw new InvalidOperationException(); }
		}

		/// <summary>
		/// Not supported; throws an <see cref="InvalidOperationException"/>.
		/// </summary>
		public override long Position
		{
			get { throw new InvalidOperationException(); }
			set { throw new InvalidOperationException(); }
		}

		/// <summary>
		/// Will throw an <see cref="InvalidOperationException"/>.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Will throw an <see cref="InvalidOperationException"/>.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Will throw an <see cref="InvalidOperationException"/>.
		/// </summary>
		public override void SetLength(long value)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Bytes go straight into the hash builder; nothing is stored, which is why reading and
		/// seeking are unsupported.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			m_hashBuilder.Append(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			m_hashBuilder.Append(value);
		}

		private HashBuilder m_hashBuilder;
	}
}

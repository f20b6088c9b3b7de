/*
 * Exposes one entry of a larger stream as a stream of its own, translating positions so they are
 * relative to the entry and limiting reads to the entry's byte window.
 */
using System;
using System.IO;

namespace FileStorage
{
	internal abstract partial class SessionSource : IDisposable
	{
		private class SegmentStream : Stream
		{
			internal SegmentStream(SessionSource dataFile, Stream bufferStream, long entryStart, long entryLength, bool disposeDataFile, bool trackLoadedData)
			{
				m_dataFile = dataFile;
				m_bufferStream = bufferStream;
				m_disposeDataFile = disposeDataFile;
				m_trackLoadedData = trackLoadedData;
				m_entryStart = entryStart;
				m_entryLength = entryLength;

				// A non-seekable stream is not moved, and Read then bounds the entry by counting
				// consumed bytes instead of using Position.
				if (m_bufferStream.CanSeek)
				{
					m_bufferStream.Seek(entryStart, SeekOrigin.Begin);
				}
			}

			public override bool CanRead
			{
				get { return m_bufferStream.CanRead; }
			}

			public override bool CanSeek
			{
				get { return m_bufferStream.CanSeek; }
			}

			public override bool CanWrite
			{
				get { return m_bufferStream.CanWrite; }
			}

			public override long Length
			{
				get { return m_entryLength;  }
			}

			public override long Position
			{
				// Positions are relative to the entry: with entryStart 100, an underlying position
				// of 130 reads as 30, and setting 30 moves it back to 130.
				get { return m_bufferStream.Position - m_entryStart; }
				set { m_bufferStream.Position = value + m_entryStart; }
			}

			public override void Flush()
			{
				m_bufferStream.Flush();
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Shortens count to what is left in the window. With start 100, length 50,
				// underlying position 140 and count 32, 10 bytes remain, so at most 10 are read;
				// at or past the end it returns 0.
				long maxPos = m_entryStart + m_entryLength;
				long availableLength = m_bufferStream.CanSeek ? maxPos - m_bufferStream.Position : m_entryLength - m_consumed;

				if (availableLength <= 0)
					return 0;

				if (availableLength < count)
					count = (int)availableLength;

				int read = m_bufferStream.Read(buffer, offset, count);
				m_consumed += read;
				return read;
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				// Each case returns a position relative to entryStart, and End is measured from
				// the entry's end, not the underlying stream's. No case limits the result to the
				// window.
				switch (origin)
				{
					case SeekOrigin.Begin:
						return m_bufferStream.Seek(offset + m_entryStart, SeekOrigin.Begin) - m_entryStart;
					case SeekOrigin.Current:
						return m_bufferStream.Seek(offset, SeekOrigin.Current) - m_entryStart;
					case SeekOrigin.End:
						return m_bufferStream.Seek(offset + m_entryLength + m_entryStart, SeekOrigin.Begin) - m_entryStart;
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
				m_bufferStream.Write(buffer, offset, count);
			}

			public override void Close()
			{
				// The underlying stream is closed only when this segment owns it, and tracked
				// segments deregister from the owning source.
				base.Close();

				if (m_disposeDataFile)
				{
					m_bufferStream.Close();
				}

				if (m_trackLoadedData)
				{
					m_dataFile.RemoveWriteableBuffer(this);
				}
			}

			private long m_entryStart;
			private long m_entryLength;
			private long m_consumed;
			private SessionSource m_dataFile;
			private bool m_disposeDataFile;
			private bool m_trackLoadedData;

			private Stream m_bufferStream;
		}
	}
}

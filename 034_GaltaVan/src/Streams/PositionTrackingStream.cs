/*
 * Forwards reads, writes and seeks to a base stream while counting bytes read and written. It
 * reports AbsolutePosition as the base stream's starting position plus bytes written, so seeks and
 * reads do not change that figure. UndoWrite lowers the write count and passes the same amount
 * down when the base stream is itself a tracker, so nested trackers stay in step.
 */
using System;
using System.IO;

namespace Streams
{
    /// <summary>
    /// A stream that counts the number of bytes written to and read from an underlying stream.
    /// </summary>
    class PositionTrackingStream : Stream
    {
        private Stream m_BaseStream;
        private long m_StartPosition;
        private long m_BytesWritten;
        private long m_BytesRead;

        public PositionTrackingStream(Stream a_Stream)
        {
            m_BaseStream = a_Stream;
            try {
	            m_StartPosition = m_BaseStream.Position; // May throw an exception if the stream isn't seekable. 
            } catch {
                // A non-seekable base makes AbsolutePosition count from 0.
                m_StartPosition = 0;
            }
        }

        public long BytesWritten // Bytes actually written to stream
        {
            get
            {
                return m_BytesWritten;
            }
        }

        public long BytesRead // Bytes actually read from stream
        {
            get
            {
                return m_BytesRead;
            }
        }

        public Stream BaseStream
        {
            get
            {
                return m_BaseStream;
            }
        }

        /// <summary>
        /// The count is lowered before the check, so an undo larger than the count throws with the
        /// counter left negative and no nested tracker adjusted.
        /// </summary>
        public void UndoWrite(long a_Count)
        {
            m_BytesWritten -= a_Count;
            if (m_BytesWritten < 0)
                throw new InvalidOperationException();

            if (m_BaseStream is PositionTrackingStream)
                ((PositionTrackingStream)m_BaseStream).UndoWrite(a_Count);
        }



        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = m_BaseStream.Read(buffer, offset, count);
            // Adds the bytes actually returned, which may be fewer than requested, or zero at end
            // of stream.
            m_BytesRead += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count == 0)
                return;

            m_BaseStream.Write(buffer, offset, count);

            // Counted only after the base write returns, so a write that throws is not counted;
            // the full requested count is added.
            m_BytesWritten += count;
        }

        public override bool CanRead => m_BaseStream.CanRead;

        public override bool CanSeek => m_BaseStream.CanSeek;

        public override bool CanWrite => m_BaseStream.CanWrite;

        public override void Flush()
        {
            m_BaseStream.Flush();
        }

        public override long Length => m_BaseStream.Length;

        public long AbsolutePosition => m_StartPosition + m_BytesWritten;

        public override long Position { get => m_BaseStream.Position; set => m_BaseStream.Seek(value, SeekOrigin.Begin); }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_BaseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            m_BaseStream.SetLength(value);
        }
    }
}

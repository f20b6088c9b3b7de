/*
 * Presents a read-only view of a source stream that starts at the source's position when the view
 * is created and, when a length is given, stops reading after that many bytes. Position, Length
 * and Seek are translated between view and source coordinates using the stored start position.
 * Closing or disposing the view leaves the source stream open.
 */
using System;
using System.IO;

namespace Streams
{
    class LimitedStream : Stream, IDisposable
    {
        private long m_StartPosition;
        private Stream m_Stream;
        private long? m_Length;

        public LimitedStream(Stream a_Stream, long? a_StreamLength)
        {
            m_StartPosition = a_Stream.Position;
            m_Stream = a_Stream;
            m_Length = a_StreamLength;
        }

        public LimitedStream(Stream a_Stream) : this(a_Stream, null)
        {

        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if(m_Length != null)
            {
                // Clamps the request to the bytes left before the limit, e.g. length 100, position
                // 90 and count 32 read at most 10 bytes.
                var l_CorCount = (int)Math.Min(m_Length.Value - Position, count);
                return m_Stream.Read(buffer, offset, l_CorCount);
            }

            return m_Stream.Read(buffer, offset, count);
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if(m_Length != null)
            {
                var l_CorCount = (int)Math.Min(m_Length.Value - Position, count);
                return m_Stream.BeginRead(buffer, offset, l_CorCount, callback, state);
            }

            return m_Stream.BeginRead(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return m_Stream.EndRead(asyncResult);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead => m_Stream.CanRead;

        public override bool CanSeek => m_Stream.CanSeek;

        public override bool CanWrite => false;

        public override void Flush()
        {
            m_Stream.Flush();
        }

        /// <summary>
        /// Without an explicit length, the view spans from the start position to the source's
        /// current end.
        /// </summary>
        public override long Length => m_Length ?? (m_Stream.Length - m_StartPosition);

        public override long Position { get => m_Stream.Position - m_StartPosition; set => m_Stream.Position = (m_StartPosition + value); }

        /// <summary>
        /// For example, with a start of 50, Seek(10, Begin) moves the source to 60 and returns 10.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Offsets from the beginning are shifted; offsets from the end use the explicit length
            // when one is given; other offsets use source coordinates directly.
            if (origin == SeekOrigin.Begin)
                return m_Stream.Seek(m_StartPosition + offset, origin) - m_StartPosition;
            else if (origin == SeekOrigin.End && m_Length != null)
                return m_Stream.Seek(m_StartPosition + m_Length.Value + offset, SeekOrigin.Begin) - m_StartPosition;
            else
                return m_Stream.Seek(offset, origin) - m_StartPosition;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Explicit Dispose calls Close, so disposing also leaves the source stream open.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }

        public override void Close()
        {
            // Unlike normal streams, we'll not close the source stream
            base.Close();
        }

    }
}

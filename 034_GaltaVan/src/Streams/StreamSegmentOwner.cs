/*
 * Exposes a window of a source stream, from a start offset for a fixed length, as a stream whose
 * positions count from the window start. Reads stop at the window end. That end is tracked by the
 * source position when the source can seek, and by a consumed-byte count when it cannot. Depending
 * on two flags given at construction, closing the segment can also close the source and can call
 * back to the owner's d.
 */
using System;
using System.IO;

namespace Streams
{
    abstract partial class StreamSegmentOwner : IDisposable
    {
        private class StreamSegment : Stream
        {
            private StreamSegmentOwner m_Owner;
            private Stream m_Stream;
            private bool m_CloseSourceStream;
            private bool m_DisposeSession;
            private long m_Start;
            private long m_Length;
            private long m_Consumed;

            internal StreamSegment(StreamSegmentOwner a_Owner, Stream a_Stream, long a_Start, long a_Length, bool a_CloseSourceStream, bool a_DisposeSession)
            {
                m_Owner = a_Owner;
                m_Stream = a_Stream;
                m_CloseSourceStream = a_CloseSourceStream;
                m_DisposeSession = a_DisposeSession;
                m_Start = a_Start;
                m_Length = a_Length;

                // A non-seekable source is not moved and is read from wherever it currently is.
                if (m_Stream.CanSeek)
                    m_Stream.Seek(a_Start, SeekOrigin.Begin);
            }
            public override bool CanRead
            {
                get
                {
                    return m_Stream.CanRead;
                }
            }

            public override bool CanSeek
            {
                get
                {
                    return m_Stream.CanSeek;
                }
            }

            public override bool CanWrite
            {
                get
                {
                    return m_Stream.CanWrite;
                }
            }

            public override long Length
            {
                get
                {
                    return m_Length;
                }
            }

            public override long Position
            {
                get
                {
                    return m_Stream.Position - m_Start;
                }
                set
                {
                    m_Stream.Position = value + m_Start;
                }
            }

            public override void Flush()
            {
                m_Stream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // For example, a start of 100, length 50 and source position 140 leave 10 bytes,
                // so a request for 32 is cut to 10; when the source cannot seek, the consumed
                // count is the only measure.
                long remainingLength = m_Stream.CanSeek ? (m_Start + m_Length) - m_Stream.Position : m_Length - m_Consumed;
                if (remainingLength <= 0)
                    // End of stream
                    return 0;

                if (remainingLength < count)
                    count = (int)remainingLength;

                int read = m_Stream.Read(buffer, offset, count);
                // Updated on every read, including reads from seekable sources, though only the
                // non-seekable path uses it.
                m_Consumed += read;
                return read;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        return m_Stream.Seek(offset + m_Start, SeekOrigin.Begin) - m_Start;
                    case SeekOrigin.Current:
                        return m_Stream.Seek(offset, SeekOrigin.Current) - m_Start;
                    case SeekOrigin.End:
                        // End offsets become an absolute source position, e.g. start 100, length
                        // 50 and offset -5 seek to 145 and return 45.
                        return (m_Stream.Seek(offset + m_Length + m_Start, SeekOrigin.Begin)) - m_Start;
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
                // Writes go straight to the source with no window check.
                m_Stream.Write(buffer, offset, count);
            }

            public override void Close()
            {
                base.Close();
                if (m_CloseSourceStream)
                    m_Stream.Close();

                // The owner callback comes last, after the source has been closed when that flag
                // is set.
                if (m_DisposeSession)
                    m_Owner.d(this);
            }
        }
    }
}

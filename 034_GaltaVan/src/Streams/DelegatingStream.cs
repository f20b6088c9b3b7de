/*
 * Wraps another stream and forwards each Stream member it overrides straight to it, so subclasses
 * can override only the calls they change. Every member reads the one wrapped-stream field.
 * Subclasses can swap that stream with ReplaceBaseStream, which closes the previous stream first.
 * Close is forwarded too, so closing or disposing the wrapper closes the wrapped stream unless a
 * subclass overrides Close.
 */
using System;
using System.IO;

namespace Streams
{
    class DelegatingStream : System.IO.Stream
    {
        /// <summary>
        /// Target of every forwarded call; the constructor does not check it for null, so a null
        /// stream fails on first use.
        /// </summary>
        private System.IO.Stream m_BaseStream;

        public DelegatingStream(Stream a_Stream)
        {
            m_BaseStream = a_Stream;
        }

        public System.IO.Stream BaseStream => m_BaseStream;

        public override bool CanRead => m_BaseStream.CanRead;

        public override bool CanSeek => m_BaseStream.CanSeek;

        public override bool CanWrite => m_BaseStream.CanWrite;

        public override long Length => m_BaseStream.Length;

        public override long Position
        {
            get
            {
                return m_BaseStream.Position;
            }
            set
            {
                m_BaseStream.Position = value;
            }
        }

        /// <summary>
        /// Forwarding Close means Dispose, which goes through Close in the base Stream class, also
        /// closes the wrapped stream.
        /// </summary>
        public override void Close()
        {
            m_BaseStream.Close();
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return m_BaseStream.BeginRead(buffer, offset, count, callback, state);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return m_BaseStream.BeginWrite(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return m_BaseStream.EndRead(asyncResult);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            m_BaseStream.EndWrite(asyncResult);
        }

        public override void Flush()
        {
            m_BaseStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return m_BaseStream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return m_BaseStream.ReadByte();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return m_BaseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            m_BaseStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_BaseStream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            m_BaseStream.WriteByte(value);
        }


        /// <summary>
        /// Closes the current stream before replacing it, so the wrapper holds one stream at a
        /// time; the null check lets a wrapper built around null take its first stream here.
        /// </summary>
        protected void ReplaceBaseStream(Stream a_Stream)
        {
            if (m_BaseStream != null)
                m_BaseStream.Close();

            m_BaseStream = a_Stream;
        }



    }
}

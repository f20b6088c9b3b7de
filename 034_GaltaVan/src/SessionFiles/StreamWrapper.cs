/*
 * Base for streams that forward every Stream member to an inner stream, so subclasses such as
 * ThroughputStream override only what they change. The wrapper takes ownership of the inner
 * stream: Close closes it, and SetBaseStream closes the old one before swapping in the new one.
 */
using System;
using System.IO;

namespace SessionFiles
{
    internal class StreamWrapper : Stream
    {
        private Stream innerStream;

        public StreamWrapper( Stream innerStream )
        {
            this.innerStream = innerStream;
        }

        #region Public/protected methods/properties
        /// <summary>
        /// Returns the inner stream itself; closing it here also closes what the wrapper forwards
        /// to.
        /// </summary>
        public Stream BaseStream
        {
            get { return innerStream; }
        }

        /// <summary>
        /// The current inner stream, if any, is closed before it is replaced, so callers must not
        /// keep using the old stream after the swap.
        /// </summary>
        protected void SetBaseStream( Stream newInnerStream )
        {
            if( innerStream != null )
            {
                innerStream.Close();
            }

            innerStream = newInnerStream;
        }

        #endregion

        #region Stream members

        public override bool CanRead
        {
            get { return innerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return innerStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return innerStream.CanWrite; }
        }

        public override long Length
        {
            get { return innerStream.Length; }
        }

        public override long Position
        {
            get
            {
                return innerStream.Position;
            }
            set
            {
                innerStream.Position = value;
            }
        }
        /// <summary>
        /// Disposing the wrapper also ends up here, because Stream.Dispose calls Close, so a using
        /// block closes the inner stream.
        /// </summary>
        public override void Close()
        {
            innerStream.Close();
        }

        /// <summary>
        /// Begin and End calls are forwarded as pairs, so the IAsyncResult comes from the inner
        /// stream and EndRead or EndWrite hands it back there.
        /// </summary>
        public override IAsyncResult BeginRead( byte[] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            return innerStream.BeginRead( buffer, offset, count, callback, state );
        }

        public override IAsyncResult BeginWrite( byte[] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            return innerStream.BeginWrite( buffer, offset, count, callback, state );
        }

        public override int EndRead( IAsyncResult asyncResult )
        {
            return innerStream.EndRead( asyncResult );
        }

        public override void EndWrite( IAsyncResult asyncResult )
        {
            innerStream.EndWrite( asyncResult );
        }

        public override void Flush()
        {
            innerStream.Flush();
        }

        public override int Read( byte[] buffer, int offset, int count )
        {
            return innerStream.Read( buffer, offset, count );
        }

        public override int ReadByte()
        {
            return innerStream.ReadByte();
        }

        public override long Seek( long offset, SeekOrigin origin )
        {
            return innerStream.Seek( offset, origin );
        }

        public override void SetLength( long value )
        {
            innerStream.SetLength( value );
        }

        public override void Write( byte[] buffer, int offset, int count )
        {
            innerStream.Write( buffer, offset, count );
        }

        public override void WriteByte( byte value )
        {
            innerStream.WriteByte( value );
        }

        #endregion

    }
}

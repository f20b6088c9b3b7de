using System;
using System.IO;
using System.Runtime.InteropServices;

using GaltaVan.Util;

namespace Units
{
	/// <summary>
	///	Stream that forwards all calls to an underlying stream and
	/// notifies listeners after it has been closed.
	/// </summary>
	public class NotifyingStream : System.IO.Stream
	{
        /// <summary>
        /// Every member forwards to this stream, so none of them can be used once it is null.
        /// </summary>
        private Stream baseStream;
        private EventDispatcher<EventArgs> events;

        /// <summary>
        /// Gets the handlers that are called after the stream has been closed.
        /// </summary>
        public EventHandlerCollection<EventArgs> ClosedHandlers
        {
            get
            {
                return events.Collection;
            }
        }

		/// <summary>
        /// Creates the stream and associates an underlying stream with it.
		/// </summary>
		/// <param name="stream">The underlying stream.</param>
		public NotifyingStream(Stream stream)
		{
            events = new EventDispatcher<EventArgs>();
            baseStream = stream;
		}

        /// <summary>
        /// Gets the underlying stream.
        /// </summary>
        public System.IO.Stream stream
        {
            get
            {
                return baseStream;
            }
        }

        /// <summary>
        /// Changes the underlying stream to the given stream and closes
        /// the old stream.
        /// </summary>
        protected void ReplaceBaseStream(Stream stream)
        {
            // The old stream is closed before the new one is swapped in; no closed notification is
            // raised.
            if (baseStream != null)
            {
                baseStream.Close();
            }
            baseStream = stream;
        }

        /// <summary>
        /// Signals to any listeners that the stream has been closed.
        /// </summary>
        protected virtual void OnClosed()
        {
            events.Invoke(this, EventArgs.Empty);
        }

		/// <summary>
		/// Overriden to close underlying stream.
		/// </summary>
		public override void Close()
		{
            // The base Stream close path is bypassed here, so Dispose(bool) is never invoked by
            // this Close.
            baseStream.Close();
			OnClosed();
		}		
		
		/// <summary>
		/// Overriden to call the underlying BeginRead
		/// </summary>
		public override System.IAsyncResult BeginRead(byte[] buffer, int offset, int size, 
			System.AsyncCallback cb, object state)
		{
            return baseStream.BeginRead(buffer, offset, size, cb, state);
		}
		
		/// <summary>
		/// Overriden to call the underlying BeginWrite.
		/// </summary>
		public override System.IAsyncResult BeginWrite(byte[] buffer, int offset, int size, 
			System.AsyncCallback cb, object state) 
		{
            return baseStream.BeginWrite(buffer, offset, size, cb, state);
		}

		/// <summary>
		/// Overriden to call the underlying CanRead.
		/// </summary>
		public override bool CanRead 
		{
			get 
			{
                return baseStream.CanRead;
			}
		}

		/// <summary>
		/// Overriden to call the underlying CanSeek.
		/// </summary>
		public override bool CanSeek 
		{
			get 
			{
                return baseStream.CanSeek;
			}
		}
		
		/// <summary>
		/// Overriden to call the underlying CanWrite.
		/// </summary>
		public override bool CanWrite 
		{
			get 
			{
                return baseStream.CanWrite;
			}
		}
		/// <summary>
		/// Overriden to call the underlying EndRead.
		/// </summary>
		public override int EndRead(System.IAsyncResult async)
		{
			return baseStream.EndRead(async);
		}

		/// <summary>
		/// Overriden to call the underlying EndWrite.
		/// </summary>
		public override void EndWrite(System.IAsyncResult async)
		{
			baseStream.EndWrite(async);
		}

		/// <summary>
		/// Overriden to call the underlying Flush.
		/// </summary>
		public override void Flush()
		{
			baseStream.Flush();
		}

		/// <summary>
		/// Overriden to call the underlying Length.
		/// </summary>
		public override long Length 
		{
			get 
			{
				return baseStream.Length;
			}
		}

		/// <summary>
		/// Overriden to call the underlying Position.
		/// </summary>
		public override long Position 
		{
			get 
			{
				return baseStream.Position;
			}

			set 
			{
				baseStream.Position = value;
			}
		}		

		/// <summary>
		/// Overriden to call the underlying Read.
		/// </summary>
		public override int Read([In, Out] byte[] buffer, 
			int offset, int count)
		{
			return baseStream.Read(buffer, offset, count);
		}

		/// <summary>
		/// Overriden to call the underlying ReadByte.
		/// </summary>
		public override int ReadByte()
        {
            return baseStream.ReadByte();
		}

		/// <summary>
		/// Overriden to call the underlying Seek.
		/// </summary>
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			return baseStream.Seek(offset, origin);
		}

		/// <summary>
		/// Overriden to call the underlying SetLength.
		/// </summary>
		public override void SetLength(long value) 
		{
            baseStream.SetLength(value);
		}

		/// <summary>
		/// Overriden to call the underlying Write.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count) 
		{
			baseStream.Write(buffer, offset, count);
		}
	
		/// <summary>
		/// Overriden to call the underlying WriteByte.
		/// </summary>
		public override void WriteByte(byte value) 
		{
			baseStream.WriteByte(value);
		}
	}
}

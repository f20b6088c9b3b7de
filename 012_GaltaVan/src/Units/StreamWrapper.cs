using System;
using System.IO;

namespace Units
{
    public partial class StreamWrapper : global::System.IO.Stream
    {
        /// <summary>
        /// The wrapper does not check the stream; a null stream fails on first use.
        /// </summary>
        public StreamWrapper(global::System.IO.Stream stream)
        {
            P = stream;
        }

        public global::System.IO.Stream BaseStream
        {
            get { return this.P; }
        }

        public override bool CanRead
        {
            get { return this.P.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.P.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.P.CanWrite; }
        }

        public override long Length
        {
            get { return this.P.Length; }
        }

        public override long Position
        {
            get
            {
                return this.P.Position;
            }
            set
            {
                this.P.Position = value;
            }
        }

        /// <summary>
        /// Closing the wrapper closes the inner stream.
        /// </summary>
        public override void Close()
        {
            this.P.Close();
        }

        public override global::System.IAsyncResult BeginRead(byte[] buffer, int offset, int count, global::System.AsyncCallback callback, object state)
        {
            return this.P.BeginRead(buffer, offset, count, callback, state);
        }

        //
        // Summary:
        //     Begins an asynchronous write operation.
        //
        // Parameters:
        //   buffer:
        //     The buffer to write data from.
        //
        //   offset:
        //     The byte offset in buffer from which to begin writing.
        //
        //   count:
        //     The maximum number of bytes to write.
        //
        //   callback:
        //     An optional asynchronous callback, to be called when the write is complete.
        //
        //   state:
        //     A user-provided object that distinguishes this particular asynchronous write
        //     request from other requests.
        //
        // Returns:
        //     An IAsyncResult that represents the asynchronous write, which could still be
        //     pending.
        //
        // Exceptions:
        //   System.IO.IOException:
        //     The asynchronous write failed.
        //
        //   System.NotSupportedException:
        //     The current System.IO.Stream implementation does not support the write operation.
        public override global::System.IAsyncResult BeginWrite(byte[] buffer, int offset, int count, global::System.AsyncCallback callback, object state)
        {
            return this.P.BeginWrite(buffer, offset, count, callback, state);
        }

        //
        // Summary:
        //     Waits for the pending asynchronous read to complete.
        //
        // Parameters:
        //   asyncResult:
        //     The reference to the pending asynchronous request to finish.
        //
        // Returns:
        //     The number of bytes read from the stream, between zero (0) and the number
        //     of bytes you requested. Streams return zero (0) only at the end of the stream,
        //     otherwise, they should block until at least one byte is available.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     asyncResult is null.
        //
        //   System.ArgumentException:
        //     A handle that was not returned from this stream was passed to the method.
        //
        //   System.IO.IOException:
        //     The stream is closed or an internal error has occurred.
        public override int EndRead(global::System.IAsyncResult asyncResult)
        {
            return this.P.EndRead(asyncResult);
        }

        //
        // Summary:
        //     Handles the end of an asynchronous write operation.
        //
        // Parameters:
        //   asyncResult:
        //     The reference to the pending asynchronous request to finish.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     asyncResult is null.
        //
        //   System.ArgumentException:
        //     A handle that was not returned from this stream was passed to the method.
        //
        //   System.IO.IOException:
        //     The stream is closed or internal error.
        public override void EndWrite(global::System.IAsyncResult asyncResult)
        {
            this.P.EndWrite(asyncResult);
        }

        //
        // Summary:
        //     Clears all buffers for this stream and causes any buffered data to be written
        //     to the underlying device.
        public override void Flush()
        {
            this.P.Flush();
        }

        //
        // Summary:
        //     Reads a sequence of bytes from the current stream and advances the position
        //     within the stream by the number of bytes read.
        //
        // Parameters:
        //   buffer:
        //     An array of bytes. When this method returns, the buffer contains the specified
        //     byte array with the values between offset and (offset + count - 1) replaced
        //     by the bytes read from the current source.
        //
        //   offset:
        //     The zero-based byte offset in buffer at which to begin storing the data read
        //     from the current stream.
        //
        //   count:
        //     The maximum number of bytes to be read from the current stream.
        //
        // Returns:
        //     The total number of bytes read into the buffer. This can be less than the number
        //     of bytes requested if that many bytes are not currently available, or zero
        //     (0) if the end of the stream has been reached.
        //
        // Exceptions:
        //   System.ArgumentException:
        //     The sum of offset and count is larger than the buffer length.
        //
        //   System.ArgumentNullException:
        //     buffer is null.
        //
        //   System.ArgumentOutOfRangeException:
        //     offset or count is negative.
        //
        //   System.IO.IOException:
        //     An I/O error occurs.
        //
        //   System.NotSupportedException:
        //     The stream does not support reading.
        //
        //   System.ObjectDisposedException:
        //     Methods were called after the stream was closed.
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.P.Read(buffer, offset, count);
        }

        //
        // Summary:
        //     Reads a byte from the stream and advances the position within the stream by
        //     one byte, or returns -1 if at the end of the stream.
        //
        // Returns:
        //     The unsigned byte cast to an Int32, or -1 if at the end of the stream.
        //
        // Exceptions:
        //   System.NotSupportedException:
        //     The stream does not support reading.
        //
        //   System.ObjectDisposedException:
        //     Methods were called after the stream was closed.
        public override int ReadByte()
        {
            return this.P.ReadByte();
        }

        //
        // Summary:
        //     Sets the position within the current stream.
        //
        // Parameters:
        //   offset:
        //     A byte offset relative to the origin parameter.
        //
        //   origin:
        //     A value of type System.IO.SeekOrigin indicating the reference point used to
        //     obtain the new position.
        //
        // Returns:
        //     The new position within the current stream.
        //
        // Exceptions:
        //   System.ArgumentException:
        //     The seek reference is not a valid System.IO.SeekOrigin value.
        //
        //   System.IO.IOException:
        //     An I/O error occurs.
        //
        //   System.NotSupportedException:
        //     The stream does not support seeking, such as if the stream is constructed from
        //     a pipe or console output.
        //
        //   System.ObjectDisposedException:
        //     Methods were called after the stream was closed.
        public override long Seek(long offset, global::System.IO.SeekOrigin origin)
        {
            return this.P.Seek(offset, origin);
        }

        //
        // Summary:
        //     Sets the length of the current stream.
        //
        // Parameters:
        //   value:
        //     The desired length of the current stream in bytes.
        //
        // Exceptions:
        //   System.IO.IOException:
        //     An I/O error occurs.
        //
        //   System.NotSupportedException:
        //     The stream does not support both writing and seeking, such as if the stream
        //     is constructed from a pipe or console output.
        //
        //   System.ObjectDisposedException:
        //     Methods were called after the stream was closed.
        public override void SetLength(long value)
        {
            this.P.SetLength(value);
        }

        //
        // Summary:
        //     Writes a sequence of bytes to the current stream and advances the current position
        //     within this stream by the number of bytes written.
        //
        // Parameters:
        //   buffer:
        //     An array of bytes. This method copies count bytes from buffer to the current
        //     stream.
        //
        //   offset:
        //     The zero-based byte offset in buffer at which to begin copying bytes to the
        //     current stream.
        //
        //   count:
        //     The number of bytes to be written to the current stream.
        //
        // Exceptions:
        //   System.ArgumentException:
        //     The sum of offset and count is greater than the buffer length.
        //
        //   System.ArgumentNullException:
        //     buffer is null.
        //
        //   System.ArgumentOutOfRangeException:
        //     offset or count is negative.
        //
        //   System.IO.IOException:
        //     An I/O error occurred, such as the specified file cannot be found.
        //
        //   System.NotSupportedException:
        //     The stream does not support writing.
        //
        //   System.ObjectDisposedException:
        //     Write(System.Byte[],System.Int32,System.Int32) was called after the stream
        //     was closed.
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.P.Write(buffer, offset, count);
        }

        //
        // Summary:
        //     Writes a byte to the current position in the stream and advances the position
        //     within the stream by one byte.
        //
        // Parameters:
        //   value:
        //     The byte to write to the stream.
        //
        // Exceptions:
        //   System.IO.IOException:
        //     An I/O error occurs.
        //
        //   System.NotSupportedException:
        //     The stream does not support writing, or the stream is already closed.
        //
        //   System.ObjectDisposedException:
        //     Methods were called after the stream was closed.
        public override void WriteByte(byte value)
        {
            this.P.WriteByte(value);
        }

        /// <summary>
        /// The old inner stream is closed before the new one takes its place, so the caller must
        /// not still need it. Passing null leaves the wrapper without a stream, and later calls
        /// will throw.
        /// </summary>
        protected void ReplaceStream(Stream stream)
        {
            if (this.P != null)
            {
                this.P.Close();
            }
            this.P = stream;
        }
    }
}

using System;
using System.IO;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Service;
using GaltaVan.Util;

namespace T
{
  /// <summary>
  /// Provides streams that expose slices of a backing stream.
  /// </summary>
  internal abstract partial class SlicedStreamSource : IDisposable
  {
    #region Nested Types

    /// <summary>
    /// A stream that exposes a slice of an underlying backing stream.
    /// Only used internally.
    /// </summary>
    private class StreamSlice : Stream
    {
      /// <summary>
      /// Takes ownership of ownedLock; it is released only when the stream is closed with
      /// upgradeSharedLockOnDispose set.
      /// </summary>
      internal StreamSlice(SlicedStreamSource analyserManager, Stream destinationStream, long offset, long length, bool closeBackingStreamOnClose, 
          bool upgradeSharedLockOnDispose, GaltaVan.Threading.AcquiredSlimReadLock ownedLock)
      {
        s_analyserManager = analyserManager;
        s_backingStream = destinationStream;
        this.closeBackingStreamOnClose = closeBackingStreamOnClose;
        this.upgradeSharedLockOnDispose = upgradeSharedLockOnDispose;
        startOffset = offset;
        sliceLength = length;
        this.ownedLock = ownedLock;

        // Positions the backing stream at the start of the slice, so Position starts at 0. A
        // non-seekable backing stream must already be at the slice start.
        if (s_backingStream.CanSeek)
          s_backingStream.Seek(offset, SeekOrigin.Begin);
      }

      #region Overrides of Stream

      /// <summary>
      /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
      /// </summary>
      /// <returns>true if the stream supports reading; otherwise, false.</returns>
      public override bool CanRead
      {
        get
        {
          return s_backingStream.CanRead;
        }
      }

      /// <summary>
      /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
      /// </summary>
      /// <returns>true if the stream supports seeking; otherwise, false.</returns>
      public override bool CanSeek
      {
        get
        {
          return s_backingStream.CanSeek;
        }
      }

      /// <summary>
      /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
      /// </summary>
      /// <returns>true if the stream supports writing; otherwise, false.</returns>
      public override bool CanWrite
      {
        get
        {
          return s_backingStream.CanWrite; 
        }
      }

      /// <summary>
      /// When overridden in a derived class, gets the length in bytes of the stream.
      /// </summary>
      /// <returns>A long value representing the length of the stream in bytes.</returns>
      public override long Length
      {
        get
        {
          return this.sliceLength;
        }
      }

      /// <summary>
      /// When overridden in a derived class, gets or sets the position within the current stream.
      /// </summary>
      /// <returns>
      /// The current position within the stream.
      /// </returns>
      /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
      /// <exception cref="T:System.NotSupportedException">The stream does not support seeking.</exception>
      /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
      public override long Position
      {
        get
        {
          // Slice positions are relative to startOffset. For example, with startOffset 100 and
          // backing position 130, Position is 30.
          return s_backingStream.Position - this.startOffset;
        }
        set
        {
          s_backingStream.Position = value + this.startOffset;
        }
      }

      /// <summary>
      /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
      /// </summary>
      /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
      public override void Flush()
      {
        s_backingStream.Flush();
      }

      /// <summary>
      /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
      /// </summary>
      /// <returns>
      /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
      /// </returns>
      /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source. </param>
      /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream. </param>
      /// <param name="count">The maximum number of bytes to be read from the current stream. </param>
      /// <exception cref="T:System.ArgumentException">The sum of offset and count is larger than the buffer length. </exception>
      /// <exception cref="T:System.ArgumentNullException">buffer is null.</exception>
      /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative.</exception>
      /// <exception cref="T:System.IO.IOException">An I/O error occurs, such as the specified file cannot be found.</exception>
      /// <exception cref="T:System.NotSupportedException">The stream does not support reading.</exception>
      /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
      public override int Read(byte[] buffer, int offset, int count)
      {
        // Check if EOF
        long length = this.startOffset + this.sliceLength;

        // Reads stop at startOffset + sliceLength. For example, with start 100, length 50,
        // position 140 and count 20, count becomes 10.
        var remaining = s_backingStream.CanSeek ? length - s_backingStream.Position : this.sliceLength - this.consumed;
        // A position past the end gives remaining <= 0, so no bytes are read and no exception is
        // thrown.
        if (remaining <= 0)
          return 0;

        if (remaining < count)
          count = (int)remaining;

        int read = s_backingStream.Read(buffer, offset, count);
        this.consumed += read;
        return read;
      }

      /// <summary>
      /// When overridden in a derived class, sets the position within the current stream.
      /// </summary>
      /// <returns>
      /// The new position within the current stream.
      /// </returns>
      /// <param name="offset">A byte offset relative to the origin parameter. </param>
      /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position. </param>
      /// <exception cref="T:System.ArgumentException">The origin is invalid.</exception>
      /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
      /// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output.</exception>
      /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
      public override long Seek(long offset, SeekOrigin origin)
      {
        switch (origin)
        {
          case SeekOrigin.Begin:
            return s_backingStream.Seek(offset + this.startOffset, SeekOrigin.Begin) - this.startOffset;
          case SeekOrigin.Current:
            return s_backingStream.Seek(offset, SeekOrigin.Current) - this.startOffset;
          case SeekOrigin.End:
            // End is turned into an absolute Begin seek. For example, with offset -10, length 50
            // and start 100, the backing stream seeks to 140 and the result is 40.
            return s_backingStream.Seek(offset + this.sliceLength + this.startOffset, SeekOrigin.Begin) - this.startOffset;
          default:
            throw new ArgumentException("Invalid origin", "origin");
        }
      }

      /// <summary>
      /// When overridden in a derived class, sets the length of the current stream.
      /// </summary>
      /// <param name="value">The desired length of the current stream in bytes. </param>
      /// <exception cref="T:System.NotSupportedException">Always thrown.</exception>
      public override void SetLength(long value)
      {
        throw new NotSupportedException();
      }

      /// <summary>
      /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
      /// </summary>
      /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
      /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
      /// <param name="count">The number of bytes to be written to the current stream. </param>
      /// <exception cref="T:System.ArgumentException">The sum of offset and count is greater than the buffer length. </exception>
      /// <exception cref="T:System.ArgumentNullException">buffer is null.</exception>
      /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative.</exception>
      /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
      /// <exception cref="T:System.NotSupportedException">The stream does not support writing.</exception>
      /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
      public override void Write(byte[] buffer, int offset, int count)
      {
        // Writes are limited to the slice; one that would go past sliceLength is refused.
        if (count > this.startOffset + this.sliceLength - s_backingStream.Position)
          throw new IOException("Cannot write beyond the end of the slice.");

        s_backingStream.Write(buffer, offset, count);
      }

      /// <summary>
      /// Closes the stream.
      /// </summary>
      public override void Close()
      {
        // base.Close runs first, then the backing stream is closed, and only after that are the
        // manager notified and the lock released.
        base.Close();

        if (closeBackingStreamOnClose)
          s_backingStream.Close();

        if (upgradeSharedLockOnDispose)
        {
          s_analyserManager.sJ(this);
          ownedLock.Dispose();
          // The flag is cleared so a second Close does not notify the manager or dispose the lock
          // again.
          upgradeSharedLockOnDispose = false;
        }
      }

      #endregion

      private readonly SlicedStreamSource s_analyserManager;

      private readonly Stream s_backingStream;

      private readonly bool closeBackingStreamOnClose;

      private bool upgradeSharedLockOnDispose;

      private readonly long startOffset;

      private readonly long sliceLength;

      private long consumed;

      private GaltaVan.Threading.AcquiredSlimReadLock ownedLock;
    }
    #endregion
  }
}

using System;
using System.IO;
using GaltaVan.IO;

namespace T
{
  /// <summary>
  /// A stream that always computes a hash value of the stream.
  /// </summary>
  internal class HashingStream : Stream
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HashingStream"/> class.
    /// </summary>
    /// <param name="hashLength">Length of the hash.</param>
    public HashingStream(int hashLength)
    {
      // hashLength is passed to HashBuilder unchanged.
      hashBuilder = new HashBuilder(hashLength);
    }

    /// <summary>
    /// Gets the hash code computed from the stream.
    /// </summary>
    /// <returns>The hash.</returns>
    public Hash128 ComputeHash()
    {
      return this.hashBuilder.GetHash128Code();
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
        // Reading, seeking and length queries all throw, so callers must check CanRead and CanSeek
        // first.
        return false;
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
        return false;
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
        return true;
      }
    }

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    public override void Flush()
    {
    }

    /// <summary>
    /// When overridden in a derived class, gets the length in bytes of the stream.
    /// </summary>
    /// <returns>A long value representing the length of the stream in bytes.</returns>
    /// <exception cref="InvalidOperationException">Always thrown.</exception>
    public override long Length
    {
      get
      {
        throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// When overridden in a derived class, gets or sets the position within the current stream.
    /// </summary>
    /// <returns>The current position within the stream.</returns>
    /// <exception cref="InvalidOperationException">Always thrown.</exception>
    public override long Position
    {
      get
      {
        throw new InvalidOperationException();
      }
      set
      {
        throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
    /// </summary>
    /// <returns>
    /// The total number of bytes read into the buffer. 
    /// If at the end of the stream that the number of bytes less than the requested value, or zero, is returned.
    /// </returns>
    /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source. </param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream. </param>
    /// <param name="count">The maximum number of bytes to be read from the current stream. </param>
    /// <exception cref="InvalidOperationException">Always thrown.</exception>
    public override int Read(byte[] buffer, int offset, int count)
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// When overridden in a derived class, sets the position within the current stream.
    /// </summary>
    /// <returns>
    /// The new position within the current stream.
    /// </returns>
    /// <param name="offset">A byte offset relative to the origin parameter. </param>
    /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position. </param>
    /// <exception cref="InvalidOperationException">Always thrown.</exception>
    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// When overridden in a derived class, sets the length of the current stream.
    /// </summary>
    /// <param name="value">The desired length of the current stream in bytes. </param>
    /// <exception cref="InvalidOperationException">Always thrown.</exception>
    public override void SetLength(long value)
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream. </param>
    public override void Write(byte[] buffer, int offset, int count)
    {
      // offset and count are passed straight to HashBuilder.Append, which does any bounds
      // checking.
      hashBuilder.Append(buffer, offset, count);
    }

    /// <summary>
    /// Writes a byte to the current position in the stream and advances the position within the stream by one byte.
    /// </summary>
    /// <param name="value">The byte to write to the stream. </param>
    public override void WriteByte(byte value)
    {
      // A single byte goes into the same hash as buffered writes.
      hashBuilder.Append(value);
    }
    #endregion // Overrides of Stream

    private HashBuilder hashBuilder;
  }
}

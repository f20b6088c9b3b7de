using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using GaltaVan.Diagnostics;

namespace GaltaVan.IO
{
    /// <summary>
    /// This class wraps a base stream and provides methods to read native formatted data from 
    /// the stream. 
    /// </summary>
    /// <remarks> 
    /// <para>
    /// BufferReader is an adapted version of the <see cref="BinaryReader"/>. The main
    /// reason for the creation of the BufferReader is that the source for the stream reading 
    /// is too small. Profiling files can be extremly large (GBs) and try to keeping them in memory, as a byte[]
    /// isn't a feasable solution, therefore a memory mapped view is read instead. The problem with reading 
    /// from a FileView is then that each Read method call needs to do a Win32 API method call. When the 
    /// amount of data is in GBs when having a low prefetch buffer size, like 128, then we easily have 
    /// millions if not billions of API calls, which kills the performance of the snapshot loading.
    /// BinaryReader then adds its own buffer of 128 kbs, which we then also found not enough, therefore
    /// we had to create our own class.
    /// </para>
    /// <para>
    /// BufferReader doesn't currently implement any methods to use for culture dependent strings,
    /// decimal values or encoding (either in a string, like in Hebrew, or in a ulong/double).
    /// </para>
    /// </remarks>
    internal class BufferReader : IDisposable
    {
        /// <summary>
        /// Bytes decoded per chunk by ReadString; the char buffer is sized from it by the encoding.
        /// </summary>
        private const int StringByteBufferSize = 256;

        /// <summary>
        /// Headroom in front of the buffer where FillBuffer moves leftover bytes, so a value split
        /// across a refill is still read from one contiguous place.
        /// </summary>
        private const int MaxPreBytes = 8;
        /// <summary>
        /// Eight bytes of headroom cover the largest value read at once, an 8-byte long or double.
        /// </summary>
        private const int BufferSize = 4096;

        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-GaltaVan.IO.BufferReader");

        private Stream m_stream;
        private bool m_ownsStream;

        private unsafe byte* m_pReadPos;
        private unsafe byte* m_pBufferStart;
        private unsafe byte* m_pBufferEnd;

        private byte[] m_buffer;
        private GCHandle m_bufferHandle;

        // Make sure to update this member when adding methods that are reading data, which doesn't 
        // flow through through the read bytes method
        private long m_nBytesRead;

        /// <summary>
        /// Offset of this reader's data in the base stream; Position and Seek(Begin) are relative
        /// to it.
        /// </summary>
        private long baseStreamPosition;

        private byte[] m_charBytes;
        private char[] m_charBuffer;
        private int m_stringCharBufferSize;

        private System.Text.Decoder m_decoder;
        private bool m_isUnicode;

        private char[] singleChar;

        private bool m_endReached;

        public unsafe BufferReader(Stream stream, bool ownsStream, Encoding encoding)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            m_stream = stream;
            m_ownsStream = ownsStream;

            m_decoder = encoding.GetDecoder();
            m_stringCharBufferSize = encoding.GetMaxCharCount(StringByteBufferSize);
            m_isUnicode = encoding is UnicodeEncoding;

            m_buffer = new byte[BufferSize + MaxPreBytes];
            // Pinned so the raw pointers below stay valid until the handle is freed in Dispose or
            // the finalizer.
            m_bufferHandle = GCHandle.Alloc(m_buffer, GCHandleType.Pinned);
            // Points MaxPreBytes into the array, leaving the headroom in front.
            m_pBufferStart = (byte*)((IntPtr)m_bufferHandle.AddrOfPinnedObject()).ToPointer() + MaxPreBytes;
            m_pBufferEnd = m_pBufferStart;
            m_pReadPos = m_pBufferStart;
        }

        public BufferReader(Stream stream, bool ownsStream)
            : this(stream, ownsStream, Encoding.UTF8)
        {
        }

        public Stream BaseStream
        {
            get
            {
                return m_stream;
            }
        }

        // Should not be exposed publicly, as it is writable
        internal long BaseStreamPosition
        {
            get => this.baseStreamPosition;
            set => this.baseStreamPosition = value;
        }

        public unsafe int ReadInt32()
        {
            int val;

            // Values are read straight from the buffer in machine byte order, with no alignment
            // check.
            if (m_pBufferEnd - m_pReadPos < 4)
                this.FillBuffer(4);

            val = *(int*)m_pReadPos;
            m_pReadPos = m_pReadPos + 4;
            m_nBytesRead = m_nBytesRead + 4;

            return val;
        }

        private int Read7BitEncodedInt()
        {
            int count = 0;
            int shift = 0;
            byte b;
            do
            {
                // After five 7-bit groups (shift 35) the value can no longer be an Int32.
                if (shift > 31)
                {
                    throw new IOException("Invalid 7Bit Int32");
                }
                b = ReadByte();
                // Little-endian groups: bytes 0xAC 0x02 give 0x2C + (2 << 7) = 300.
                count |= ((int)b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return count;
        }

        public string ReadString()
        {
            int stringByteCount = this.Read7BitEncodedInt();

            if (stringByteCount == 0)
                return String.Empty;

            if (this.m_charBytes == null)
                m_charBytes = new byte[BufferReader.StringByteBufferSize];

            if (this.m_charBuffer == null)
                m_charBuffer = new char[this.m_stringCharBufferSize];

            StringBuilder sb = null;
            int byteCount = 0;
            bool hasDecodingException = false;
            do
            {
                // The last chunk is shorter, so a 300-byte string reads 256 bytes and then 44.
                int readSize = Math.Min(BufferReader.StringByteBufferSize, stringByteCount - byteCount);
                int bytesRead = this.Read(m_charBytes, 0, readSize);

                if (bytesRead == 0)
                    throw new EndOfStreamException();

                if (!hasDecodingException)
                {
                    try
                    {
                        int charsRead = m_decoder.GetChars(m_charBytes, 0, bytesRead, m_charBuffer, 0);

                        // Fast path: a string that fits in one chunk skips the StringBuilder.
                        if ((byteCount == 0) && (bytesRead == stringByteCount))
                            return new String(m_charBuffer, 0, charsRead);

                        if (sb == null)
                            sb = new StringBuilder(stringByteCount);

                        sb.Append(m_charBuffer, 0, charsRead);
                    }
                    catch (Exception x)
                    {
                        dbgLogger.Error("Failed to GetChars, bytesRead: " + bytesRead + ", sb: " + (sb is null ? "" : sb.ToString()), x);
                        // After a decode failure the rest of the string's bytes are still
                        // consumed, keeping the stream aligned, and only the text decoded before
                        // the failure is returned.
                        hasDecodingException = true;
                        this.m_decoder.Reset();
                        // Skip this string
                    }
                }

                byteCount += bytesRead;
            } while (byteCount < stringByteCount);

            if (sb is null)
                return "";

            return sb.ToString();
        }

        public unsafe long ReadInt64()
        {
            long val;

            if (m_pBufferEnd - m_pReadPos < 8)
                this.FillBuffer(8);

            val = *(long*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 8;
            m_pReadPos += 8;

            return val;
        }

        public unsafe byte ReadByte()
        {
            byte val;

            if (m_pBufferEnd - m_pReadPos < 1)
                this.FillBuffer(1);

            val = *m_pReadPos;
            m_nBytesRead = m_nBytesRead + 1;
            m_pReadPos += 1;

            return val;
        }

        public unsafe sbyte ReadSByte()
        {
            sbyte val;

            if (m_pBufferEnd - m_pReadPos < 1)
                this.FillBuffer(1);

            val = *(sbyte*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 1;
            m_pReadPos += 1;

            return val;
        }

        public char ReadChar()
        {
            if (this.m_charBytes == null)
                m_charBytes = new byte[BufferReader.StringByteBufferSize];

            if (this.singleChar == null)
                this.singleChar = new char[1];

            int charsRead = 0;

            // Block until the char is read
            while (charsRead == 0)
            {
                // Would specifying that the return type is char instead of utf-8 encoded help? The problem is that
                // the read is buffered, so if we need to decode by char, the cost of that shouldn't be much
                int numBytes = this.m_isUnicode ? 2 : 1;

                // Can't just reset if this is unicode, since read could start at bad point
                m_charBytes[0] = this.ReadByte();
                if (this.m_isUnicode)
                    m_charBytes[1] = this.ReadByte();

                try
                {
                    charsRead = m_decoder.GetChars(this.m_charBytes, 0, numBytes, this.singleChar, 0);
                }
                catch (Exception x)
                {
                    if (this.m_isUnicode)
                    {
                        // Ok, as decode will fail a time or two if we start in the middle of a stream. 
                        // Should instead set the start and keep track if we have started.
                        dbgLogger.Error("Failed to GetChars in ReadChar", x);
                        this.m_decoder.Reset();
                    }
                    else
                        throw;
                }
                // A two-byte read that yields no char (half a surrogate pair, for example) returns
                // '\0' instead of blocking.
                if (charsRead != 1)
                {
                    if (this.m_isUnicode)
                    {
                        dbgLogger.Error("Failed to read single Unicode char ReadChar");
                        this.m_decoder.Reset();
                        return (char)0;
                    }
                    Debug.Assert(false, "Failed to read char");
                }
            }

            return this.singleChar[0];
        }

        public unsafe short ReadInt16()
        {
            short val;

            if (m_pBufferEnd - m_pReadPos < 2)
                this.FillBuffer(2);

            val = *(short*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 2;
            m_pReadPos += 2;

            return val;
        }

        public unsafe ushort ReadUInt16()
        {
            ushort val;

            if (m_pBufferEnd - m_pReadPos < 2)
                this.FillBuffer(2);

            val = *(ushort*)m_pReadPos;
            m_nBytesRead += 2;
            m_pReadPos += 2;
            return val;
        }

        public unsafe uint ReadUInt32()
        {
            uint val;

            if (m_pBufferEnd - m_pReadPos < 4)
                this.FillBuffer(4);

            val = *(uint*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 4;
            m_pReadPos += 4;

            return val;
        }

        public unsafe float ReadSingle()
        {
            float val;

            if (m_pBufferEnd - m_pReadPos < 4)
                this.FillBuffer(4);

            val = *(float*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 4;
            m_pReadPos += 4;

            return val;
        }

        public unsafe double ReadDouble()
        {
            double val;

            if (m_pBufferEnd - m_pReadPos < 8)
                this.FillBuffer(8);

            val = *(double*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 8;
            m_pReadPos = m_pReadPos + 8;

            return val;
        }

        public unsafe ulong ReadUInt64()
        {
            long val;

            if (m_pBufferEnd - m_pReadPos < 8)
                this.FillBuffer(8);

            val = *(long*)m_pReadPos;
            m_nBytesRead = m_nBytesRead + 8;
            m_pReadPos = m_pReadPos + 8;

            return (ulong)val;
        }

        public unsafe bool ReadBoolean()
        {
            bool val;

            if (m_pBufferEnd - m_pReadPos < 1)
                this.FillBuffer(1);

            val = *m_pReadPos != 0;
            m_nBytesRead = m_nBytesRead + 1;
            m_pReadPos = m_pReadPos + 1;

            return val;
        }

        public byte[] ReadBytes(int count)
        {
            byte[] res = new byte[count];
            int bytesToRead = count;
            int index = 0;

            while (bytesToRead > 0)
            {
                int numBytes = this.Read(res, index, bytesToRead);
                if (numBytes == 0)
                    throw new EndOfStreamException();

                index += numBytes;
                bytesToRead -= numBytes;
            }

            return res;
        }

        public unsafe int Read(byte[] buffer, int index, int count)
        {
            int bytesToRead = count;
            // Uses buffered bytes first, then reads large parts straight into the caller's array,
            // then refills the buffer for the remainder.
            int bytesInBuffer = (int)(m_pBufferEnd - m_pReadPos);
            int bufferIndex = index;

            if (bytesInBuffer > 0)
            {
                int bytesRead = Math.Min(bytesInBuffer, bytesToRead);
                // The source offset works out to the array index of m_pReadPos.
                System.Buffer.BlockCopy(m_buffer,
                    (int)(m_pBufferEnd - m_pBufferStart - bytesInBuffer) + MaxPreBytes,
                    buffer, index, bytesRead);
                bufferIndex += bytesRead;
                bytesToRead -= bytesRead;
                m_pReadPos += bytesRead;
            }


            // Holds true when the buffer was empty or the stream has not yet hit its end, so the
            // stream is not read again after a short read.
            bool endReached = (bytesInBuffer == 0) || !this.m_endReached;
            if ((bytesToRead > BufferSize) && endReached)
            {
                // Reads through a multiple of BufferSize in one read
                int prefix = (bytesToRead / BufferSize) * BufferSize;
                int readCount = m_stream.Read(buffer, bufferIndex, prefix);
                this.m_endReached = readCount < prefix;
                bufferIndex += readCount;
                bytesToRead -= readCount;

                if (this.m_endReached)
                    endReached = false;
            }


            if ((bytesToRead > 0) && endReached)
            {
                int bytesRead = m_stream.Read(m_buffer, MaxPreBytes, BufferSize);

                this.m_endReached = bytesRead < BufferSize;

                int copySize = Math.Min(bytesRead, bytesToRead);
                System.Buffer.BlockCopy(m_buffer, MaxPreBytes, buffer, bufferIndex, copySize);

                m_pReadPos = m_pBufferStart + copySize;
                m_pBufferEnd = m_pBufferStart + bytesRead;
                // bytesToRead may go negative here; the readSize line below treats that as a full
                // read.
                bytesToRead -= bytesRead; // We don't want to include pre-read bytes
            }

            // A positive remainder means the stream ran short, so only the bytes actually copied
            // are reported.
            int readSize = bytesToRead > 0 ? count - bytesToRead : count;
            m_nBytesRead += readSize;
            return readSize;
        }
        /// <summary>
        /// Skips nBytes in the stream.
        /// </summary>
        /// <param name="nBytes">The number of bytes to skip. This value can't be negative</param>
        public unsafe void SkipBytes(long nBytes)
        {
            m_nBytesRead += nBytes;

            long bytesInBuffer = m_pBufferEnd - m_pReadPos;
            // Equal is not enough: skipping exactly the buffered bytes takes the refill path
            // below.
            if (nBytes < bytesInBuffer)
            {
                m_pReadPos += nBytes;
                return;
            }


            // Now counts the bytes beyond the buffer.
            nBytes -= (int)bytesInBuffer;


            if (nBytes > BufferSize)
            {
                if (this.m_stream.CanSeek)
                {
                    // Only seek in multiple of the buffer size
                    long seekOffset = nBytes / BufferSize;
                    // Seeks whole buffers only; the remainder under BufferSize is read below so
                    // that the buffer ends up filled.
                    m_stream.Seek(seekOffset * BufferSize, SeekOrigin.Current);
                    nBytes -= seekOffset * BufferSize;
                }
                else
                {
                    do
                    {
                        int readSize = (int)Math.Min(BufferSize, nBytes);
                        int readCount = this.m_stream.Read(this.m_buffer, MaxPreBytes, readSize);

                        this.m_endReached = readCount < readSize;

                        if (readCount == 0)
                            throw new EndOfStreamException();

                        nBytes -= readCount;
                    }
                    while (nBytes > 0);
                }
            }

            int firstBufferedReadCount = 0;

            // Leaves the read position past the skipped remainder within the newly filled buffer.
            m_pReadPos = m_pBufferStart + nBytes;
            while (nBytes > 0)
            {
                int readSize = BufferSize - firstBufferedReadCount;
                int readCount = this.m_stream.Read(m_buffer, firstBufferedReadCount + MaxPreBytes, readSize);

                this.m_endReached = readCount < readSize;

                if (readCount == 0)
                    throw new EndOfStreamException();

                nBytes -= readCount;
                firstBufferedReadCount += readCount;
            }
            m_pBufferEnd = m_pBufferStart + firstBufferedReadCount;
        }

        /// <summary>
        /// Skips all buffered data in the BufferReader
        /// </summary>
        public unsafe void SkipBufferedData()
        {
            long bytesInBuffer = m_pBufferEnd - m_pReadPos;
            m_nBytesRead += bytesInBuffer;
            m_pReadPos = m_pBufferEnd;
        }

        /// <summary>
        /// Gets the number of bytes read from the base stream
        /// </summary>
        public long BytesReadCount
        {
            get { return m_nBytesRead; }
        }

        public unsafe long Position
        {
            get
            {
                // Bytes already read from the stream but not consumed are subtracted to give the
                // logical position.
                long stride = this.m_pBufferEnd - this.m_pReadPos;
                return this.BaseStream.Position - this.baseStreamPosition - stride;
            }
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        private unsafe void FillBuffer(int size)
        {
            int bytesInBuffer = (int)(this.m_pBufferEnd - this.m_pReadPos);
            if (bytesInBuffer >= size)
                return;

            // Leftover bytes go into the headroom just in front of m_pBufferStart, so they join
            // the new data without a gap.
            if (bytesInBuffer > 0)
            {
                Buffer.BlockCopy(m_buffer,
                    (int)(this.m_pBufferEnd - this.m_pBufferStart - bytesInBuffer) + MaxPreBytes,
                    this.m_buffer, MaxPreBytes - bytesInBuffer, bytesInBuffer);
            }

            int remainingBytes = size - bytesInBuffer;
            int offset = 0;
            // Keeps reading until at least size bytes are available; a stream with no more data
            // throws instead of leaving a partial value.
            while (remainingBytes > 0)
            {
                int readSize = BufferSize - offset;
                int bytesRead = this.m_stream.Read(this.m_buffer, offset + MaxPreBytes, readSize);

                this.m_endReached = bytesRead < readSize;

                if (bytesRead == 0)
                    throw new EndOfStreamException();

                remainingBytes -= bytesRead;
                offset += bytesRead;
            }

            this.m_pBufferEnd = m_pBufferStart + offset;
            // Point read pos to after bytes in buffer
            this.m_pReadPos = this.m_pBufferStart - bytesInBuffer;
        }

        /// <summary>
        /// Frees only the pin; the stream is not touched from the finalizer.
        /// </summary>
        ~BufferReader()
        {
            if (m_bufferHandle.IsAllocated)
                m_bufferHandle.Free();
        }

        public unsafe void Dispose()
        {
            if (m_stream != null)
            {
                if (m_ownsStream)
                    m_stream.Dispose();
                else
                {
                    // To avoid inconsistent positions most be reset if not all bytes are read!
                    int unreadBytes = (int)(this.m_pBufferEnd - m_pReadPos);
                    if (unreadBytes != 0)
                    {
                        if (this.m_stream.CanSeek)
                            m_stream.Seek(-unreadBytes, SeekOrigin.Current);
                        else
                            throw new InvalidOperationException("Unowned and unseekable stream has read additional data. Use SkipBufferedData before disposing.");
                    }
                }
                m_stream = null;
            }

            if (m_bufferHandle.IsAllocated)
                m_bufferHandle.Free();

            GC.SuppressFinalize(this);
        }

        public void Close()
        {
            this.Dispose();
        }

        public unsafe void Seek(long offset, SeekOrigin origin)
        {
            // Each case drops the buffered bytes by moving the read position to the buffer end, so
            // the next read refills from the new stream position.
            switch (origin)
            {
                default:
                    return;
                case SeekOrigin.Begin:
                    offset += this.baseStreamPosition;
                    this.m_stream.Seek(offset, origin);
                    this.m_pReadPos = this.m_pBufferEnd;
                    return;
                case SeekOrigin.End:
                    this.m_stream.Seek(offset, origin);
                    this.m_pReadPos = this.m_pBufferEnd;
                    return;
                case SeekOrigin.Current:
                    if (offset > 0)
                    {
                        // A forward move within the buffer needs no stream seek; only the part
                        // beyond the buffer end is sought in the stream.
                        this.m_pReadPos += offset;
                        if (this.m_pReadPos > this.m_pBufferEnd)
                        {
                            this.m_stream.Seek((this.m_pReadPos - this.m_pBufferEnd), SeekOrigin.Current);
                            this.m_pReadPos = this.m_pBufferEnd;
                        }
                    }
                    else
                    {
                        // The stream is ahead of the logical position by the unread bytes, so they
                        // are added to the backward offset.
                        long stepsBack = (this.m_pBufferEnd - this.m_pReadPos);
                        offset -= stepsBack;
                        m_stream.Seek(offset, SeekOrigin.Current);
                        this.m_pReadPos = this.m_pBufferEnd;
                    }
                    return;
            }
        }
    }
}

using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using GaltaVan.Diagnostics;

namespace GaltaVan.IO
{
    /*
     *  Highly optimized version of .NET Frameworks BinaryReader, contains only the needed functions.
     */
    internal class BufferReader : IDisposable
    {
        /// <summary>
        /// This is the number of bytes ReadString decodes per chunk. The char buffer is sized from
        /// it by the encoding's maximum char count.
        /// </summary>
        const int StringByteBufferSize = 256;

        /// <summary>
        /// These spare bytes before the buffer start let FillBuffer move up to 8 leftover bytes in
        /// front of the new data, so a value split across a refill stays contiguous.
        /// </summary>
        private const int MaxPreBytes = 8;

        private const int BufferSize = 4096;

        private Stream m_stream;

        private bool m_ownsStream;

        /// <summary>
        /// The read position may point before m_pBufferStart, by up to MaxPreBytes, after
        /// FillBuffer.
        /// </summary>
        private unsafe byte* m_pReadPos;

        private unsafe byte* m_pBufferStart;

        private unsafe byte* m_pBufferEnd;

        private byte[] m_buffer;

        private GCHandle m_bufferHandle;

        private long m_nBytesRead;

        /// <summary>
        /// This offset in the base stream counts as position zero for Position and for Seek from
        /// Begin.
        /// </summary>
        private long baseStreamPosition;

        private byte[] m_charBytes;

        private char[] m_charBuffer;

        private int m_stringCharBufferSize;

        private Decoder m_decoder;

        private bool m_isUnicode;

        private char[] singleChar;

        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-GaltaVan.IO.BufferReader");

        private bool m_endReached;

        #region Construction/Initialization
        /// <summary>
        /// Constructor for optimized binary reader.
        /// </summary>
        /// <param name="stream">Stream that reads the data</param>
        /// <param name="ownsStream">Should the stream be closed when finished</param>
        /// <param name="encoding"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public unsafe BufferReader(Stream stream, bool ownsStream, Encoding encoding) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }

            this.m_stream = stream;
            this.m_ownsStream = ownsStream;

            this.m_decoder = encoding.GetDecoder();
            this.m_stringCharBufferSize = encoding.GetMaxCharCount(StringByteBufferSize);
            this.m_isUnicode = encoding is UnicodeEncoding;
            // The array is pinned for the reader's lifetime, so the raw pointers stay valid until
            // Dispose or the finalizer frees the handle.
            this.m_buffer = new byte[BufferSize + MaxPreBytes];
            this.m_bufferHandle = GCHandle.Alloc(this.m_buffer, GCHandleType.Pinned);
            // This pointer skips the MaxPreBytes prefix. Example: with the array at address A,
            // buffer data starts at A+8 and may run to A+8+4096.
            this.m_pBufferStart = (byte*)(this.m_bufferHandle.AddrOfPinnedObject() + MaxPreBytes);
            this.m_pBufferEnd = this.m_pBufferStart;
            this.m_pReadPos = this.m_pBufferStart;
        }

        /// <summary>
        /// Constructor for optimized binary reader using UTF8 encoding
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="ownsStream"></param>
        public BufferReader(Stream stream, bool ownsStream) : this(stream, ownsStream, Encoding.UTF8)
        {

        }
        #endregion

        /// <summary>
        /// The underlying base stream.
        /// </summary>
        public Stream BaseStream
        {
            get
            {
                return this.m_stream;
            }
        }

        internal long BaseStreamPosition
        {
            get { return this.baseStreamPosition; }
            set { this.baseStreamPosition = value; }
        }

        /// <summary>
        /// Reads an int from the data stream.
        /// </summary>
        /// <returns>The value of the next int in the data stream.</returns>
        public unsafe int ReadInt32() {

            if (this.m_pBufferEnd - this.m_pReadPos < 4) {
                FillBuffer(4);
            }

            // The value is read by unaligned native pointer, so the byte order follows the host
            // CPU, which is little-endian on the supported platforms.
            int res = *((int*)this.m_pReadPos);
            this.m_pReadPos += 4;
            this.m_nBytesRead += 4;
            return res;
        }

        /// <summary>
        /// Reads a 7-bit encoded integer from the data stream.
        /// </summary>
        /// <returns>The value of the next encoded 7-bit integer from the data stream.</returns>
        /// <exception cref="IOException">The 7-bit integer is greater than 31 bits.</exception>
        private int Read7BitEncodedInt() {
            int res = 0;
            int shift = 0;
            byte by;

            do {
                // Bytes are taken at shifts 0, 7, 14, 21 and 28, at most five of them. A sixth
                // byte with its continuation bit set throws.
                if (shift > 31) {
                    throw new IOException("Invalid 7Bit Int32");
                }

                by = this.ReadByte();
                // Example: bytes 0x96 0x01 give 0x16 | (1 << 7) = 150.
                res |= (by & 0x7f) << shift;
                shift += 7;
            }
            while ((by & 0x80) != 0);

            return res;
        }

        /// <summary>
        /// Reads a string from the data stream.
        /// </summary>
        /// <returns>The string value.</returns>
        public String ReadString() {
            int len = this.Read7BitEncodedInt();
            // A zero length returns before any buffers are allocated.
            if (len == 0) {
                return String.Empty;
            }

            if (this.m_charBytes == null) {
                this.m_charBytes = new byte[StringByteBufferSize];
            }

            if (this.m_charBuffer == null) {
                this.m_charBuffer = new char[this.m_stringCharBufferSize];
            }

            StringBuilder strBuf = null;

            int dataRead = 0;

            bool hadDecodeFailures = false;
            do {
                // The string is read in chunks of at most 256 bytes. Example: len 600 gives chunks
                // of 256, 256 and 88.
                int n = Math.Min(StringByteBufferSize, len - dataRead);
                int bytesRead = this.Read(this.m_charBytes, 0, n);

                if (bytesRead == 0) {
                    throw new EndOfStreamException();
                }

                if (!hadDecodeFailures) {
                    try {
                        int nChars = this.m_decoder.GetChars(this.m_charBytes, 0, bytesRead, this.m_charBuffer, 0);

                        // When the whole string fits in one chunk, it is returned directly without
                        // a StringBuilder.
                        if (dataRead == 0 && bytesRead == len) {
                            return new String(this.m_charBuffer, 0, nChars);
                        }

                        if (strBuf == null) {
                            strBuf = new StringBuilder(len);
                        }

                        strBuf.Append(this.m_charBuffer, 0, nChars);
                    }
                    catch (Exception ex) {
                        // We had an issue when this happened for some Linux traces.
                        // Trying to fake an end of string if there was a malformed UTF-8 sequence
                        // Corrupted traces were anyway discarded, so we might as well terminate early
                        // if the sequences are invalid
                        dbgLogger.Error("Failed to GetChars, bytesRead: " + bytesRead + ", sb: " + (strBuf != null ? strBuf.ToString() : ""), ex);

                        // Skip the rest but read all the bytes (dataRead is incremented below)
                        // Fallback in case we need to read the string
                        hadDecodeFailures = true;
                        // See https://stackoverflow.com/questions/500291/how-to-handle-invalid-utf8-characters-in-utf-8
                        this.m_decoder.Reset();
                    }
                }

                // Bytes are still counted after a decode failure, so the stream stays positioned
                // past the whole string.
                dataRead += bytesRead;
            }
            while (dataRead < len);

            // A decode failure in the first chunk leaves no builder, and an empty string is
            // returned.
            return strBuf != null ? strBuf.ToString() : "";
        }

        /// <summary>
        /// Reads a 64-bit integer from the data stream.
        /// </summary>
        /// <returns>A 64-bit integer value read from the data stream.</returns>
        public unsafe Int64 ReadInt64() {
            if (this.m_pBufferEnd - this.m_pReadPos < 8) {
                FillBuffer(8);
            }

            Int64 res = *((Int64*)this.m_pReadPos);
            this.m_nBytesRead += 8;
            this.m_pReadPos += 8;

            return res;
        }

        /// <summary>
        /// Reads a 1-byte unsigned integer from the data stream.
        /// </summary>
        /// <returns>An 1-byte unsigned integer value read from the data stream.</returns>
        public unsafe byte ReadByte() {
            if (this.m_pBufferEnd - this.m_pReadPos < 1) {
                FillBuffer(1);
            }

            byte res = *this.m_pReadPos;
            this.m_nBytesRead++;
            this.m_pReadPos++;

            return res;
        }

        /// <summary>
        /// Reads a 1-byte signed integer from the data stream.
        /// </summary>
        /// <returns>A 1-byte signed integer value read from the data stream.</returns>
        public unsafe SByte ReadSByte() {
            if (this.m_pBufferEnd - this.m_pReadPos < 1) {
                FillBuffer(1);
            }

            SByte res = *((SByte*)this.m_pReadPos);
            this.m_nBytesRead++;
            this.m_pReadPos++;

            return res;
        }

        /// <summary>
        /// Reads a character from the data stream. The encoding is used to determine how many bytes to read from the stream.
        /// </summary>
        /// <returns>A character value read from the data stream.</returns>
        public Char ReadChar() {
            if (this.m_charBytes == null) {
                this.m_charBytes = new byte[StringByteBufferSize];
            }

            if (this.singleChar == null) {
                this.singleChar = new char[1];
            }

            int nRead = 0;

            while (nRead == 0) {
                // UnicodeEncoding reads two bytes per attempt. Other encodings read one byte at a
                // time until the decoder yields a char.
                int n = this.m_isUnicode ? 2 : 1;

                this.m_charBytes[0] = this.ReadByte();

                if (this.m_isUnicode) {
                    this.m_charBytes[1] = this.ReadByte();
                }

                try {
                    nRead = this.m_decoder.GetChars(this.m_charBytes, 0, n, this.singleChar, 0);
                }
                catch (Exception ex) {
                    // We had an issue when this happened for some Linux traces.
                    // Trying to fake an end of string if there was a malformed UTF-8 sequence
                    // Corrupted traces were anyway discarded, so we might as well terminate early
                    // if the sequences are invalid
                    if (this.m_isUnicode) {
                        dbgLogger.Error("Failed to GetChars in ReadChar", ex);

                        // See https://stackoverflow.com/questions/500291/how-to-handle-invalid-utf8-characters-in-utf-8
                        this.m_decoder.Reset();
                    }
                    else {
                        // No Haven't seen this happen, but keep the existing behavior
                        throw;
                    }
                }

                // For Unicode, a pair that does not give exactly one char resets the decoder and
                // returns '\0' rather than looping.
                if (nRead != 1 && this.m_isUnicode) {
                    dbgLogger.Error("Failed to read single Unicode char ReadChar");

                    // See https://stackoverflow.com/questions/500291/how-to-handle-invalid-utf8-characters-in-utf-8
                    this.m_decoder.Reset();
                    return '\0';
                }
            }

            return this.singleChar[0];
        }

        /// <summary>
        /// Reads a 2-byte signed integer from the current stream.
        /// </summary>
        /// <returns>A 2-byte signed integer read from the current stream.</returns>
        public unsafe Int16 ReadInt16() {
            if (this.m_pBufferEnd - this.m_pReadPos < 2) {
                FillBuffer(2);
            }

            Int16 res = *((Int16*)this.m_pReadPos);
            this.m_nBytesRead += 2;
            this.m_pReadPos += 2;

            return res;
        }

        /// <summary>
        /// Reads a 2-byte unsigned integer from the current stream using little-endian encoding.
        /// </summary>
        /// <returns>A 2-byte unsigned integer value read from the current stream.</returns>
        public unsafe UInt16 ReadUInt16() {
            if (this.m_pBufferEnd - this.m_pReadPos < 2) {
                FillBuffer(2);
            }

            UInt16 res = *((UInt16*)this.m_pReadPos);
            this.m_nBytesRead += 2;
            this.m_pReadPos += 2;

            return res;
        }

        /// <summary>
        /// Reads a 4-byte unsigned integer from the current stream using little-endian encoding.
        /// </summary>
        /// <returns>A 4-byte unsigned integer value read from the current stream.</returns>
        public unsafe UInt32 ReadUInt32() {
            if (this.m_pBufferEnd - this.m_pReadPos < 4) {
                FillBuffer(4);
            }

            UInt32 res = *((UInt32*)this.m_pReadPos);
            this.m_nBytesRead += 4;
            this.m_pReadPos += 4;

            return res;
        }

        /// <summary>
        /// Reads a float from the current stream.
        /// </summary>
        /// <returns>A 4-byte float value read from the current stream.</returns>
        public unsafe float ReadSingle() {
            if (this.m_pBufferEnd - this.m_pReadPos < 4) {
                FillBuffer(4);
            }

            float res = *((float*)this.m_pReadPos);
            this.m_nBytesRead += 4;
            this.m_pReadPos += 4;

            return res;
        }

        /// <summary>
        /// Reads a double from the current stream.
        /// </summary>
        /// <returns>A 8-byte double value read from the current stream.</returns>
        public unsafe double ReadDouble() {
            if (this.m_pBufferEnd - this.m_pReadPos < 8) {
                FillBuffer(8);
            }

            double res = *((double*)this.m_pReadPos);
            this.m_nBytesRead += 8;
            this.m_pReadPos += 8;

            return res;
        }

        /// <summary>
        /// Reads a 8-byte unsigned integer from the current stream using little-endian encoding.
        /// </summary>
        /// <returns>A 8-byte unsigned integer value read from the current stream.</returns>
        public unsafe UInt64 ReadUInt64() {
            if (this.m_pBufferEnd - this.m_pReadPos < 8) {
                FillBuffer(8);
            }

            // The bytes are reinterpreted as signed and then cast, which keeps the bit pattern
            // unchanged.
            Int64 res = *((Int64*)this.m_pReadPos);
            this.m_nBytesRead += 8;
            this.m_pReadPos += 8;

            return (UInt64)res;
        }

        /// <summary>
        /// Reads a boolean from the current stream.
        /// </summary>
        /// <returns>A boolean value read from the current stream.</returns>
        public unsafe bool ReadBoolean() {
            if (this.m_pBufferEnd - this.m_pReadPos < 1) {
                FillBuffer(1);
            }

            bool res = *this.m_pReadPos != 0;
            this.m_nBytesRead++;
            this.m_pReadPos++;

            return res;
        }

        /// <summary>
        /// Reads a specified number of bytes from the current stream.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>A byte array containing data read from the underlying stream.</returns>
        public byte[] ReadBytes(int count) {
            // A short stream throws EndOfStreamException, so the returned array is always
            // completely filled.
            byte[] result = new byte[count];
            int remaining = count;
            int readOff = 0;

            while (remaining > 0) {
                int nRead = this.Read(result, readOff, remaining);

                if (nRead == 0) {
                    throw new EndOfStreamException();
                }

                readOff += nRead;
                remaining -= nRead;
            }

            return result;
        }

        /// <summary>
        /// Reads the specified number of bytes from the current stream into a byte array and advances the current position by that number of bytes.
        /// </summary>
        /// <param name="buffer">Destination array.</param>
        /// <param name="index">Position in array where the read should start.</param>
        /// <param name="count">Number of bytes to transfer.</param>
        /// <returns>The number of bytes read.</returns>
        public unsafe int Read(byte[] buffer, int index, int count) {
            // Returns fewer than count bytes only at end of stream. Data is taken from the buffer
            // first, then in whole-buffer reads straight from the stream, and the tail is refilled
            // through the buffer.
            int n = count;

            int nAvailable = (int)(this.m_pBufferEnd - this.m_pReadPos);

            int bufferWriteStart = index;

            if (nAvailable > 0) {
                int n2 = Math.Min(nAvailable, n);

                // This is the index of m_pReadPos in the array: the bytes used so far plus the
                // MaxPreBytes prefix.
                Buffer.BlockCopy(this.m_buffer, (int)(this.m_pBufferEnd - this.m_pBufferStart - nAvailable) + MaxPreBytes, buffer, index, n2);

                bufferWriteStart += n2;
                n -= n2;

                this.m_pReadPos += n2;
            }

            // Once the stream has been seen to end, it is not read again while buffered bytes
            // remain.
            bool readData = nAvailable == 0 || !this.m_endReached;

            if (n > BufferSize && readData) {
                // This statement tries to read an integer number of buffers
                // Eg if we want to read 7.5 buffers.
                // If the stream is Buffered inside, then the stream will handle this directly 
                // from it's internal buffer, so the code is still OK.
                int nReadFromBaseStream = (n / BufferSize) * BufferSize;

                int bytesRead = m_stream.Read(buffer, bufferWriteStart, nReadFromBaseStream);

                this.m_endReached = bytesRead < nReadFromBaseStream;

                bufferWriteStart += bytesRead;
                n -= bytesRead;

                // If we reached end of stream when answering a previous request, then 
                // no reason to continue now.
                if (this.m_endReached) {
                    readData = false;
                }
            }

            if (n > 0 && readData) {
                // The refill always asks for a full buffer, and bytes beyond the request stay
                // buffered for later reads.
                int nRead = m_stream.Read(this.m_buffer, MaxPreBytes, BufferSize);

                this.m_endReached = nRead < BufferSize;

                int finalBytes = Math.Min(nRead, n);

                Buffer.BlockCopy(this.m_buffer, MaxPreBytes, buffer, bufferWriteStart, finalBytes);

                this.m_pReadPos = this.m_pBufferStart + finalBytes;
                this.m_pBufferEnd = this.m_pBufferStart + nRead;

                // A negative n means the refill exceeded the request, and the count below then
                // reports the full count.
                n -= nRead;
            }

            int nRet = n > 0 ? count - n : count;
            this.m_nBytesRead += nRet;
            return nRet;
        }

        /// <summary>
        /// Skips the specified number of bytes, filling the buffer as needed.
        /// </summary>
        /// <param name="nBytes">Number of bytes to skip.</param>
        public unsafe void SkipBytes(long nBytes) {
            // The count is advanced by the full amount up front, even if the skip later throws at
            // end of stream.
            this.m_nBytesRead += nBytes;

            int nAvailable = (int)(this.m_pBufferEnd - this.m_pReadPos);

            // Skips that end inside the buffer only move the pointer.
            if (nBytes < nAvailable) {
                this.m_pReadPos += nBytes;
            }
            else {
                long remain = nBytes - nAvailable;
                if (remain > BufferSize) {
                    if (m_stream.CanSeek) {
                        // Only whole buffers are skipped by seeking. The remainder is read into
                        // the buffer, so that the read pointer lands inside the loaded data.
                        long n = remain / BufferSize;
                        this.m_stream.Seek(n * BufferSize, SeekOrigin.Current);
                        remain -= n * BufferSize;
                    }
                    else {
                        while (remain > 0) {
                            int n = (int)Math.Min(BufferSize, remain);
                            int nRead = this.m_stream.Read(this.m_buffer, MaxPreBytes, n);

                            this.m_endReached = nRead < n;

                            if (nRead == 0) {
                                throw new EndOfStreamException();
                            }

                            remain -= nRead;
                        }
                    }
                }

                int nCopied = 0;
                // The pointer is set ahead of the refill and becomes valid once nCopied is at
                // least the remaining skip.
                this.m_pReadPos = this.m_pBufferStart + remain;
                while (remain > 0) {
                    int n = BufferSize - nCopied;
                    int nRead = this.m_stream.Read(this.m_buffer, nCopied + MaxPreBytes, n);

                    this.m_endReached = nRead < n;

                    if (nRead == 0) {
                        throw new EndOfStreamException();
                    }

                    remain -= nRead;
                    nCopied += nRead;
                }

                this.m_pBufferEnd = this.m_pBufferStart + nCopied;

            }
        }

        /// <summary>
        /// Discards buffered bytes so that Dispose on an unowned, unseekable stream does not throw.
        /// </summary>
        public unsafe void SkipBufferedData()
        {
            int nAvailable = (int)(this.m_pBufferEnd - this.m_pReadPos);
            this.m_nBytesRead += nAvailable;
            this.m_pReadPos = this.m_pBufferEnd;
        }

        /// <summary>
        /// Returns the number of bytes read on this reader.
        /// </summary>
        public long BytesReadCount
        {
            get
            {
                return this.m_nBytesRead;
            }
        }

        /// <summary>
        /// Implementes Position for the stream. Takes the location of the base stream position into account.
        /// </summary>
        public unsafe long Position {
            get {
                long n = this.m_pBufferEnd - this.m_pReadPos;
                // The logical position is the stream position minus the bytes still unread in the
                // buffer, relative to baseStreamPosition.
                long pos = this.BaseStream.Position - this.baseStreamPosition - n;
                return pos;
            }

            set {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Fills the buffer with available bytes from the stream. Make sure there is
        /// at least "size" bytes in the buffer, "moving" data from the old
        /// buffer if size is available.
        /// </summary>
        /// <param name="size">Required bytes to read.</param>
        private unsafe void FillBuffer(int size) {
            // Ensures that at least size contiguous bytes, size being 8 or less, are available
            // from m_pReadPos.
            int remain = (int)(this.m_pBufferEnd - this.m_pReadPos);

            if (remain >= size) {
                return;
            }

            if (remain > 0) {
                // Unread bytes are moved just before m_pBufferStart, into the prefix. Example: 3
                // leftover bytes go to array indices 5 to 7, and new data starts at index 8.
                Buffer.BlockCopy(this.m_buffer, (int)(this.m_pBufferEnd - this.m_pBufferStart - remain) + MaxPreBytes, this.m_buffer, MaxPreBytes - remain, remain);
            }

            int n = size - remain;
            int nCopied = 0;

            // Reading continues until the shortfall is covered. End of stream before that throws.
            while (n > 0) {
                int n2 = BufferSize - nCopied;
                int nRead = this.m_stream.Read(this.m_buffer, nCopied + MaxPreBytes, n2);

                this.m_endReached = nRead < n2;

                if (nRead == 0) {
                    throw new EndOfStreamException();
                }

                n -= nRead;
                nCopied += nRead;
            }

            this.m_pBufferEnd = this.m_pBufferStart + nCopied;
            // The read position moves back over the moved bytes, so the leftover bytes and the new
            // data read as one run.
            this.m_pReadPos = this.m_pBufferStart - remain;
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~BufferReader() {
            // The finalizer only unpins the buffer and never touches the stream.
            if (m_bufferHandle.IsAllocated) {
                this.m_bufferHandle.Free();
            }
        }

        /// <summary>
        /// Closes the underlying stream and releases any resources associated with the reader.
        /// </summary>
        public unsafe void Dispose() {
            if (this.m_stream != null) {
                if (this.m_ownsStream) {
                    this.m_stream.Dispose();
                }
                else {
                    // If this stream is unowned and unseekable we don't want to seek as this 
                    // would lose the additional bytes we have read in the buffer. This could
                    // be the case if passed in as a 'System.Net.Sockets.NetworkStream'
                    // Otherwise we can still perform the necessary seek operation

                    // Offset the remaining buffer.
                    int nRemaining = (int)(this.m_pBufferEnd - this.m_pReadPos);

                    if (nRemaining != 0) {
                        if (this.m_stream.CanSeek) {
                            this.m_stream.Seek(-nRemaining, SeekOrigin.Current);
                        }
                        else {
                            throw new System.InvalidOperationException("Unowned and unseekable stream has read additional data. Use SkipBufferedData before disposing.");
                        }
                    }
                }

                this.m_stream = null;
            }

            if (this.m_bufferHandle.IsAllocated) {
                this.m_bufferHandle.Free();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the underlying stream and releases any resources associated with the reader.
        /// </summary>
        public void Close() {
            Dispose();
        }

        /// <summary>
        /// Sets the position in the stream from which to read. Behaves like Stream.Seek(), except that it takes the underlying reader's buffer into account, and it takes into account the baseStreamPosition (if any).
        /// </summary>
        /// <param name="offset">Position to seek to.</param>
        /// <param name="origin">Determines what the position should be relative to.</param>
        public unsafe void Seek(long offset, SeekOrigin origin) {
            switch (origin) {
                case SeekOrigin.Begin:
                    offset += this.baseStreamPosition;
                    this.m_stream.Seek(offset, origin);
                    // Moving the read position to the end empties the buffer, so the next read
                    // refills from the new stream position.
                    this.m_pReadPos = this.m_pBufferEnd; // Flush buffer.
                    break;

                case SeekOrigin.End:
                    this.m_stream.Seek(offset, origin);
                    this.m_pReadPos = this.m_pBufferEnd; // Flush buffer.
                    break;

                case SeekOrigin.Current:
                    if (offset > 0)  // moving forward
                    {
                        // A forward seek inside the buffer needs no stream I/O. Only the overshoot
                        // past m_pBufferEnd is sought on the stream.
                        this.m_pReadPos += offset;      // Implicitly takes care of baseStreamPosition

                        // Was read position inside buffer ?
                        if (this.m_pReadPos > this.m_pBufferEnd) {
                            this.m_stream.Seek(this.m_pReadPos - this.m_pBufferEnd, SeekOrigin.Current);
                            this.m_pReadPos = this.m_pBufferEnd;
                        }
                    }
                    else {
                        long n = this.m_pBufferEnd - this.m_pReadPos;
                        // For a backward seek, the unread buffered bytes are subtracted, because
                        // the stream sits ahead of the logical position by that amount.
                        offset -= n;                    // handles baseStreamPosition

                        this.m_stream.Seek(offset, SeekOrigin.Current);
                        this.m_pReadPos = this.m_pBufferEnd; // Flush buffer.
                    }
                    break;
            }
        }
    }
}

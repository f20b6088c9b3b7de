/*
 * Reads primitive values, length-prefixed strings and raw byte runs from a stream through a pinned
 * 4096-byte buffer, reading values straight from memory through raw pointers. Each fixed-size read
 * checks how many unread bytes lie between readPtr and bufferEnd, and calls FillBuffer when too
 * few remain. FillBuffer moves those leftover bytes into an 8-byte prefix ahead of bufferStart, so
 * a value split across two stream reads is still contiguous. Read, Skip and Seek share the
 * readPtr, bufferEnd and lastReadShort state, keeping bytesRead and Position in step with what
 * callers have consumed. Dispose rewinds an unowned stream by any unread buffered bytes so the
 * stream ends at the logical position.
 */
using GaltaVan.Diagnostics;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
namespace GaltaVan.IO
{
    // Similar to BinaryReader, but buffers data in a large buffer.
    // Uses unsafe code for optimized reading.
    internal class BufferReader : IDisposable
    {
        private static readonly GaltaVan.Diagnostics.ILogger log = GaltaVan.Diagnostics.LoggerManager.GetLogger("-GaltaVan.IO.BufferReader");
        public Stream BaseStream => stream;

        /// <summary>
        /// Origin for positions: Position subtracts it from the stream position, and Seek with
        /// SeekOrigin.Begin adds it.
        /// </summary>
        private long baseOffset;
        internal long BaseOffset { get { return baseOffset; } set { baseOffset = value; } }

        /// <summary>
        /// Running count of bytes consumed by callers, skipped bytes included; Seek does not change
        /// it.
        /// </summary>
        long bytesRead;
        Stream stream;
        bool ownsStream;
        private const int StringChunkSize = 256;
        /// <summary>
        /// readPtr marks the next unread byte and bufferEnd the end of valid data. After
        /// FillBuffer, readPtr may sit up to 7 bytes before bufferStart, inside the prefix.
        /// </summary>
        unsafe byte* readPtr, bufferStart, bufferEnd;
        byte[] buffer;
        /// <summary>
        /// Pins buffer for the reader's lifetime so the raw pointers stay valid; Dispose or the
        /// finalizer frees it.
        /// </summary>
        System.Runtime.InteropServices.GCHandle bufferHandle;
        const int BufferOffset = 8;    // Extra offset to avoid memory buffer underflow when subtracting ptrs
        const int BufferSize = 4096;
        System.Text.Decoder decoder;

        private byte[] charBytes;
        private char[] charBuffer;
        private int maxCharCount;
        private bool isUnicode;
        private char[] singleChar;
        /// <summary>
        /// Set when the last stream read returned fewer bytes than requested; Read then avoids
        /// another stream read while bytes are still buffered.
        /// </summary>
        private bool lastReadShort;
        public unsafe BufferReader(Stream stream, bool ownsStream, System.Text.Encoding encoding)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            this.stream = stream;
            this.ownsStream = ownsStream;
            decoder = encoding.GetDecoder();
            // Sizes charBuffer so the characters decoded from one 256-byte chunk in ReadString
            // always fit.
            maxCharCount = encoding.GetMaxCharCount(256);
            isUnicode = encoding is System.Text.UnicodeEncoding;
            // 4104 is BufferSize plus the BufferOffset prefix, which FillBuffer uses to hold up to
            // 7 leftover bytes in front of new data.
            buffer = new byte[4104];
            bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            // Note that reading two bytes, does not guarantee that the first one is aligned, e.g. read 10 bytes, then read 2
            bufferStart = (byte*)bufferHandle.AddrOfPinnedObject() + BufferOffset;
            bufferEnd = bufferStart;
            // The buffer starts empty, so the first read goes to the stream.
            readPtr = bufferStart;
        }
        public BufferReader(Stream stream, bool ownsStream) : this(stream, ownsStream, System.Text.Encoding.UTF8) { }
        public unsafe int ReadInt32()
        {
            // The value is read through a possibly unaligned pointer in the machine's byte order;
            // FillBuffer guarantees enough contiguous bytes at readPtr.
            if ((bufferEnd - readPtr) < sizeof(int))
                FillBuffer(sizeof(int));

            int value = *((int*)readPtr);
            readPtr += sizeof(int);
            bytesRead += sizeof(int);
            return value;
        }
        /// <summary>
        /// Each byte carries 7 value bits, low group first. For example, bytes 0xAC 0x02 give 0x2C
        /// | (2 &lt;&lt; 7) = 300.
        /// </summary>
        private int Read7BitEncodedInt()
        {
            // Copied from BinaryReader Read7BitEncodedInt.
            int count = 0;
            int shift = 0;
            byte b;

            // Read out an Int32 7 bits at a time.  The high bit
            // of the byte when on means to continue reading more bytes.
            do
            {
                // Throws when a sixth byte would be needed, because shift has then reached 35.
                if (shift > 31) throw new IOException("Invalid 7Bit Int32");

                // ReadByte handles end of stream cases for us.
                b = ReadByte();
                count |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);

            return count;
        }
        public string ReadString()
        {
            // The prefix counts encoded bytes, not characters.
            int length = Read7BitEncodedInt();
            if (length == 0)
                return string.Empty;

            if (charBytes == null)
                charBytes = new byte[256];
            if (charBuffer == null)
                charBuffer = new char[maxCharCount];
            StringBuilder sb = null;
            int totalRead = 0;
            bool failed = false;
            do
            {
                int chunkSize = Math.Min(256, length - totalRead);
                // Goes through Read, so bytes already buffered are used first and the pointer
                // state stays consistent.
                int read = Read(charBytes, 0, chunkSize);
                if (read == 0) throw new EndOfStreamException();
                if (!failed)
                {
                    try
                    {
                        // The decoder keeps state, so a multi-byte character split across two
                        // chunks is completed on the next call.
                        int charCount = decoder.GetChars(charBytes, 0, read, charBuffer, 0);
                        // Fast path: the whole string arrived in the first chunk, so no
                        // StringBuilder is needed.
                        if (totalRead == 0 && read == length) return new string(charBuffer, 0, charCount);
                        if (sb == null) sb = new StringBuilder(length);
                        sb.Append(charBuffer, 0, charCount);
                    }
                    catch (Exception ex)
                    {
                        // After a failure the loop keeps consuming the string's bytes without
                        // decoding them, so the reader still ends right after the string. Only
                        // text decoded before the failure is returned.
                        log.Error($"Failed to GetChars, bytesRead: {read.ToString()}, sb: {(sb?.ToString() ?? "")}", ex);
                        failed = true;
                        decoder.Reset();
                    }
                }
                totalRead += read;

            } while (totalRead < length);
            // Reached when the first chunk already failed to decode.
            if (sb == null) return "";
            return sb.ToString();
        }
        public unsafe long ReadInt64()
        {
            if ((bufferEnd - readPtr) < sizeof(long))
                FillBuffer(sizeof(long));

            long value = *((long*)readPtr);
            bytesRead += sizeof(long);
            readPtr += sizeof(long);
            return value;
        }
        public unsafe byte ReadByte()
        {
            if ((bufferEnd - readPtr) < sizeof(byte))
                FillBuffer(sizeof(byte));

            byte value = (*readPtr);
            bytesRead += sizeof(byte);
            readPtr += sizeof(byte);
            return value;
        }
        public unsafe sbyte ReadSByte()
        {
            if ((bufferEnd - readPtr) < sizeof(sbyte))
                FillBuffer(sizeof(sbyte));

            sbyte value = (*((sbyte*)readPtr));
            bytesRead += sizeof(sbyte);
            readPtr += sizeof(sbyte);
            return value;
        }
        public char ReadChar()
        {
            if (charBytes == null)
                charBytes = new byte[256];
            if (singleChar == null)
                singleChar = new char[1];

            int charCount = 0;

            // Variable-width encodings (e.g., UTF-8) will produce different sized characters, which also differ from how utf-16 is stored.
            while (charCount == 0)
            {
                // UTF-16 needs two bytes per code unit. Other encodings feed one byte at a time
                // until the decoder has a full character, so a 3-byte UTF-8 character takes three
                // passes.
                int byteCount = this.isUnicode ? 2 : 1;
                charBytes[0] = ReadByte();
                if (this.isUnicode)
                    charBytes[1] = ReadByte();

                try { charCount = decoder.GetChars(charBytes, 0, byteCount, singleChar, 0); }
                catch (Exception ex)
                {
                    // Only UTF-16 decode errors are logged and swallowed; others propagate to the
                    // caller.
                    if (isUnicode)
                    {
                        log.Error("Failed to GetChars in ReadChar", ex);
                        decoder.Reset();
                    }
                    else
                        throw;
                }
                // A UTF-16 pair that yields no character, such as a lone high surrogate, ends with
                // '\0' and a reset decoder instead of reading further.
                if (charCount != 1 && isUnicode)
                {
                    log.Error("Failed to read single Unicode char ReadChar");
                    decoder.Reset();
                    return '\0';
                }
            }
            return singleChar[0];
        }
        public unsafe short ReadInt16()
        {
            if ((bufferEnd - readPtr) < sizeof(short))
                FillBuffer(sizeof(short));

            short value = *((short*)readPtr);
            bytesRead += sizeof(short);
            readPtr += sizeof(short);
            return value;
        }
        public unsafe ushort ReadUInt16()
        {
            if ((bufferEnd - readPtr) < sizeof(ushort))
                FillBuffer(sizeof(ushort));

            ushort value = *((ushort*)readPtr);
            bytesRead += sizeof(ushort);
            readPtr += sizeof(ushort);
            return value;
        }
        public unsafe uint ReadUInt32()
        {
            if ((bufferEnd - readPtr) < sizeof(uint))
                FillBuffer(sizeof(uint));

            uint value = *((uint*)readPtr);
            bytesRead += sizeof(uint);
            readPtr += sizeof(uint);
            return value;
        }
        public unsafe float ReadSingle()
        {
            if ((bufferEnd - readPtr) < sizeof(float))
                FillBuffer(sizeof(float));

            float value = *((float*)readPtr);
            bytesRead += sizeof(float);
            readPtr += sizeof(float);
            return value;
        }
        public unsafe double ReadDouble()
        {
            if ((bufferEnd - readPtr) < sizeof(double))
                FillBuffer(sizeof(double));

            double value = *((double*)readPtr);
            bytesRead += sizeof(double);
            readPtr += sizeof(double);
            return value;
        }
        public unsafe ulong ReadUInt64()
        {
            if ((bufferEnd - readPtr) < sizeof(ulong))
                FillBuffer(sizeof(ulong));

            // Reinterprets the same 8 bytes; the cast to ulong keeps the bit pattern.
            ulong value = (ulong)*((long*)readPtr);
            bytesRead += sizeof(long);
            readPtr += sizeof(long);
            return value;
        }
        public unsafe bool ReadBoolean()
        {
            if ((bufferEnd - readPtr) < sizeof(bool))
                FillBuffer(sizeof(bool));

            // Any nonzero byte reads as true.
            bool value = (*readPtr) != 0;
            bytesRead += sizeof(bool);
            readPtr += sizeof(bool);
            return value;
        }
        /// <summary>
        /// Loops because Read may return fewer bytes than asked; a return of 0 means the stream
        /// ended early.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            var result = new byte[count];
            int remaining = count;
            var offset = 0;
            while (remaining > 0)
            {
                int read = Read(result, offset, remaining);
                if (read == 0) throw new EndOfStreamException();
                offset += read;
                remaining -= read;
            }
            return result;
        }
        public unsafe int Read(byte[] target, int offset, int count)
        {
            // Details: If more than BufferSize bytes of data are requested,
            // whole multiples of BufferSize bytes are read directly into the
            // target without passing through the buffer.
            // Otherwise data will be copied into the buffer and
            // buffered reads will be used.
            int remaining = count;
            int buffered = (int)(bufferEnd - readPtr);
            int destOffset = offset;
            bool canBuffer;
            int result;
            if (buffered > 0)
            {
                int copied = Math.Min(buffered, remaining);
                // The source index is readPtr's index in the array, including the prefix when
                // readPtr is before bufferStart.
                System.Buffer.BlockCopy(buffer, (int)((bufferEnd - bufferStart) - buffered) + BufferOffset, target, offset, copied);
                destOffset += copied;
                remaining -= copied;
                readPtr += copied;
            }
            // Note: If the previous read did not produce all requested data, then we must be at the end of the input data
            canBuffer = buffered == 0 || !lastReadShort;
            // Read a big enough chunk from the underlying stream.
            if (remaining > 4096 && canBuffer)
            {
                // Only whole multiples of 4096 go directly to the target. For example, 10000
                // remaining reads 8192 directly and leaves 1808 for the buffered path.
                int chunkSize = remaining / 4096 * 4096;
                int read = stream.Read(target, destOffset, chunkSize);
                lastReadShort = read < chunkSize;
                destOffset += read;
                remaining -= read;
                if (lastReadShort)
                    canBuffer = false;
            }
            // Implementation detail: Only ok to buffer read if we expect to hit end of source buffer, otherwise we will get
            // errors when registering the unused chunks of the buffer
            if (remaining > 0 && canBuffer)
            {
                // Fills the whole buffer; bytes beyond what was requested stay buffered for later
                // reads.
                int read = stream.Read(buffer, 8, 4096);
                lastReadShort = read < 4096;
                int copied = Math.Min(read, remaining);
                System.Buffer.BlockCopy(buffer, 8, target, destOffset, copied);
                readPtr = bufferStart + copied;
                bufferEnd = bufferStart + read;
                // remaining goes negative when more was read than needed, and the result is then
                // the full count.
                remaining -= read;
            }
            // A positive remaining means the stream ended first, so only the bytes actually
            // delivered are reported.
            result = remaining > 0 ? count - remaining : count;
            bytesRead += result;
            return result;
        }
        public unsafe void Skip(long count)
        {
            // The full count is added up front, even when the stream later throws
            // EndOfStreamException.
            bytesRead += count;
            int buffered = (int)(bufferEnd - readPtr);
            // Fast path: the skip ends inside the buffered data.
            if (count < buffered)
            {
                readPtr += count;
                return;
            }
            long remaining = count - buffered;
            if (remaining > 4096L)
            {
                // Whole 4096-byte blocks are skipped by seeking; the final partial block is read
                // into the buffer below.
                if (stream.CanSeek)
                {
                    long blocks = remaining / 4096L;
                    stream.Seek(blocks * 4096L, SeekOrigin.Current);
                    remaining -= blocks * 4096L;
                }
                else
                {
                    // Without seeking, every remaining byte is read and discarded here, so the
                    // loop below reads nothing.
                    while (remaining > 0L)
                    {
                        int toRead = (int)Math.Min(4096L, remaining);
                        int read = stream.Read(buffer, 8, toRead);
                        lastReadShort = read < toRead;
                        if (read == 0)
                            throw new EndOfStreamException();
                        remaining -= read;
                    }
                }
            }
            int filled = 0;
            // readPtr lands remaining bytes into the refilled buffer. For example, with 10
            // buffered and a skip of 5000 on a seekable stream, 4096 are seeked, 894 remain, and
            // readPtr is set to bufferStart + 894.
            readPtr = bufferStart + remaining;
            while (remaining > 0L)
            {
                int toRead = 4096 - filled;
                int read = stream.Read(buffer, filled + 8, toRead);
                lastReadShort = read < toRead;
                if (read == 0)
                    throw new EndOfStreamException();
                remaining -= read;
                filled += read;
            }
            // When the skip ends exactly at the end of the buffered data, bufferEnd equals
            // bufferStart and the buffer is empty.
            bufferEnd = bufferStart + filled;
        }
        public unsafe void SkipBufferedData()
        {
            // Counts every unread buffered byte as consumed, so Dispose has nothing to rewind on
            // an unowned stream.
            int buffered = (int)(bufferEnd - readPtr);
            bytesRead += buffered;
            readPtr = bufferEnd;
        }
        public long BytesRead
        {
            get { return bytesRead; }
        }
        public unsafe long Position
        {
            get
            {
                // Unread buffered bytes have already left the stream, so they are subtracted. For
                // example, a stream at 4096 with 4086 bytes unread gives 10 when baseOffset is 0.
                long buffered = bufferEnd - readPtr;
                return BaseStream.Position - baseOffset - buffered;
            }
            set
            {
                this.Seek(value, System.IO.SeekOrigin.Begin);
            }
        }
        unsafe void FillBuffer(int minBytes)
        {
            int buffered = (int)(bufferEnd - readPtr);
            // Returns early when enough unread bytes are already buffered.
            if (buffered >= minBytes) return;
            // Leftover bytes move to just before bufferStart. For example, 3 leftover bytes for an
            // 8-byte read go to indices 5 to 7, and new data starts at index 8.
            if (buffered > 0)
                System.Buffer.BlockCopy(buffer,
                    (int)((bufferEnd - bufferStart) - buffered) + 8, buffer, 8 - buffered, buffered);
            int remaining = minBytes - buffered;
            int filled = 0;
            // Keeps reading until at least the missing bytes arrived; a read of 0 means the stream
            // ended before the value was complete.
            while (remaining > 0)
            {
                int toRead = 4096 - filled;
                int read = this.stream.Read(buffer, filled + 8, toRead);
                lastReadShort = read < toRead;
                if (read == 0)
                    throw new EndOfStreamException();
                remaining -= read;
                filled += read;
            }
            this.bufferEnd = bufferStart + filled;
            // Points at the first leftover byte in the prefix, so the value reads contiguously
            // across the old and new data.
            this.readPtr = bufferStart - buffered;
        }
        ~BufferReader()
        {
            if (bufferHandle.IsAllocated) bufferHandle.Free();
        }
        public unsafe void Dispose()
        {
            if (stream != null)
            {
                if (ownsStream) stream.Dispose();
                else
                {
                    // The stream has moved past the logical position by the unread buffered bytes;
                    // seeking back by that amount leaves it where the caller expects.
                    int unusedBytes = (int)(bufferEnd - readPtr);
                    if (unusedBytes != 0)
                    {
                        if (stream.CanSeek)
                            stream.Seek(-unusedBytes, SeekOrigin.Current);
                        else
                            throw new InvalidOperationException("Unowned and unseekable stream has read additional data. Use SkipBufferedData before disposing.");
                    }
                }
                stream = null;
            }
            // Freed here and the finalizer suppressed, so the pin is released only once.
            if (bufferHandle.IsAllocated) bufferHandle.Free();
            GC.SuppressFinalize(this);

        }
        // Just forwarded to Dispose
        public void Close()
        {
            Dispose();
        }
        // Implements seek possible on the underlying stream using relative positions... It handles the implications with respect to the buffer, to prevent inconsisent buffer state.
        // Supports seek and tell ala C++ streams for other parsing purposes (array lengths etc.)
        public unsafe void Seek(long offset, System.IO.SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    {
                        // Begin is relative to baseOffset, while End uses the stream's own end.
                        offset += baseOffset;
                        stream.Seek(offset, origin);
                        // Setting readPtr to bufferEnd discards the buffered data, so the next
                        // read goes to the stream at the new position.
                        readPtr = bufferEnd;
                        break;
                    }
                case System.IO.SeekOrigin.End:
                    {
                        stream.Seek(offset, origin);
                        readPtr = bufferEnd;
                        break;
                    }
                case System.IO.SeekOrigin.Current:
                    {
                        if (offset > 0)
                        {
                            // A forward seek inside the buffer only moves the pointer; any excess
                            // past bufferEnd is seeked on the stream.
                            readPtr += offset;
                            if (readPtr > bufferEnd)
                            {
                                stream.Seek(readPtr - bufferEnd, System.IO.SeekOrigin.Current);
                                readPtr = bufferEnd;
                            }
                        }
                        else
                        {
                            // The stream sits past the unread buffered bytes, so they are included
                            // in the backward seek. For example, with 100 buffered and an offset
                            // of -10, the stream seeks -110. A zero offset also comes here and
                            // just drops the buffer.
                            long buffered = bufferEnd - readPtr;
                            offset -= buffered;
                            stream.Seek(offset, System.IO.SeekOrigin.Current);
                            readPtr = bufferEnd;
                        }
                        break;
                    }
            }
        }
    }
}

/*
 * Gives read-only and read-write access to stored session streams, along with the stream wrappers
 * they hand out. SessionFileProvider parses one legacy file when it is constructed. It collects
 * section boundaries from the file header and the snapshot table, then answers name-based queries
 * against them. FileStreamProvider checks arguments and writability, then passes each operation to
 * a CompoundFile. LimitedStream and SegmentStream expose a window of a base stream with positions
 * relative to the window start, NonClosingStream ignores Close, and PositionTrackingStream counts
 * the bytes read and written through it. SegmentStream tells its owning StreamProviderBase when it
 * is closed, through OnStreamClosed.
 */
using GaltaVan.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Windows;
using GaltaVan.Profiler.Resources;

namespace SessionStorage
{
    /// <summary>
    /// Represents an open stream and can be disposed independently of a session.
    /// </summary>
    internal class LimitedStream : Stream, IDisposable
    {
        /// <summary>
        /// Base-stream position captured at construction. Every position, length and seek result
        /// this stream reports is relative to it.
        /// </summary>
        private readonly long startPosition;
        private readonly Stream baseStream;
        /// <summary>
        /// Maximum number of bytes exposed from startPosition. Null means the window runs to the
        /// end of the base stream.
        /// </summary>
        private readonly long? limit;

        /// <summary>
        /// The window starts at the base stream's current position, so the stream must be
        /// positioned before it is wrapped.
        /// </summary>
        public LimitedStream(Stream stream, long? limit)
        {
            this.startPosition = stream.Position;
            this.baseStream = stream;
            this.limit = limit;
        }

        public LimitedStream(Stream stream)
            : this(stream, default(long?))
        {
        }

        /// <summary>
        /// With a limit, the request is cut to the bytes left before the limit. With a limit of 50,
        /// a relative Position of 30 and a count of 64, Min(20, 64) gives 20 bytes. Without a limit
        /// the call passes straight through.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.limit.HasValue)
            {
                int limitedCount = (int)Math.Min(this.limit.Value - Position, (long)count);
                return this.baseStream.Read(buffer, offset, limitedCount);
            }
            return this.baseStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Trims the count the same way as Read before it starts the asynchronous read on the base
        /// stream.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (this.limit.HasValue)
            {
                int limitedCount = (int)Math.Min(this.limit.Value - Position, (long)count);
                IAsyncResult result = this.baseStream.BeginRead(buffer, offset, limitedCount, callback, state);
                return result;
            }
            return this.baseStream.BeginRead(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return this.baseStream.EndRead(asyncResult);
        }

        /// <summary>
        /// Writing is refused, and CanWrite reports false to match.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get { return this.baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.baseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            this.baseStream.Flush();
        }

        /// <summary>
        /// With a limit set, Length is the limit. Otherwise it is the base length past the start,
        /// so a base length of 1000 with a start of 100 gives 900.
        /// </summary>
        public override long Length
        {
            get
            {
                long? currentLimit = this.limit;
                if (!currentLimit.HasValue)
                {
                    return this.baseStream.Length - this.startPosition;
                }
                return currentLimit.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Converts between relative and base positions: setting 40 with a start of 100 moves the
        /// base stream to 140.
        /// </summary>
        public override long Position
        {
            get { return this.baseStream.Position - this.startPosition; }
            set { this.baseStream.Position = this.startPosition + value; }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Begin)
            {
                // Begin is shifted by the start offset; Current goes to the base stream unchanged,
                // End is measured from the limit when there is one, and only the result is made
                // relative.
                return this.baseStream.Seek(this.startPosition + offset, origin) - this.startPosition;
            }
            // With a limit, End means startPosition plus limit. With a start of 100, a limit of 50
            // and an offset of -10, the base is moved to 140 and 40 is returned.
            if (origin == SeekOrigin.End && this.limit.HasValue)
            {
                return this.baseStream.Seek(this.startPosition + this.limit.Value + offset, SeekOrigin.Begin) - this.startPosition;
            }
            return this.baseStream.Seek(offset, origin) - this.startPosition;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The explicit IDisposable.Dispose goes through Close.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }

        /// <summary>
        /// Calls only Stream.Close. Because Dispose(bool) is not overridden, the base stream stays
        /// open after this wrapper is closed.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }
    }

    /// <summary>
    /// Represents an open stream and can be disposed independently of a session.
    /// </summary>
    internal class NonClosingStream : StreamWrapper
    {
        public NonClosingStream(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Empty, so closing this wrapper through Close leaves the wrapped stream open.
        /// </summary>
        public override void Close()
        {
        }
    }

    /// <summary>
    /// Component providing access to the legacy session file format.
    /// </summary>
    internal partial class SessionFileProvider : StreamProviderBase
    {
        /// <summary>
        /// Start positions of the known sections, filled by ReadHeader and ReadSnapshotEntries and
        /// then sorted. GetSectionLength finds where a section ends by looking in this list.
        /// </summary>
        private readonly List<long> sectionOffsets;
        private FileStream fileStream;
        /// <summary>
        /// Version number read after the file signature. It decides which optional fields
        /// FileHeader and ReadSnapshotEntries read.
        /// </summary>
        private int fileVersion;
        private FileHeader header;
        /// <summary>
        /// One entry per snapshot record in the data section, in file order.
        /// </summary>
        private SectionEntry[] snapshots;

        /// <summary>
        /// Opens the file and parses everything up front. If ReadHeader throws, the finally block
        /// closes the file so no handle stays open, and the exception still propagates.
        /// </summary>
        internal SessionFileProvider(string path)
        {
            this.sectionOffsets = new List<long>();
            bool success = false;
            try
            {
                this.fileStream = File.OpenRead(path);
                ReadHeader();
                success = true;
            }
            finally
            {
                if (!success && this.fileStream != null)
                {
                    this.fileStream.Close();
                    this.fileStream = null;
                }
            }
        }

        public override bool IsAvailable
        {
            get { return true; }
        }

        public override bool IsWritable
        {
            get { return false; }
        }

        /// <summary>
        /// The first int must be one of two signature values, otherwise an IOException is thrown.
        /// Next come the version, two ignored ints and the header. The data and index offsets are
        /// recorded as boundaries unconditionally; the options and filters offsets only when
        /// non-zero, since zero marks them absent.
        /// </summary>
        private void ReadHeader()
        {
            using (BinaryStreamReader reader = new BinaryStreamReader(this.fileStream, false))
            {
                switch (reader.ReadInt32())
                {
                    case 1605480260:
                    case 2048035004:
                        this.fileVersion = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt32();
                        this.header = new FileHeader(reader, this.fileVersion);
                        if (!this.header.IsValid)
                        {
                            throw new IOException("Invalid session file.");
                        }
                        this.sectionOffsets.Add((long)this.header.DataOffset);
                        this.sectionOffsets.Add((long)this.header.IndexOffset);
                        if (this.header.OptionsOffset > 0u)
                        {
                            this.sectionOffsets.Add((long)this.header.OptionsOffset);
                        }
                        if (this.header.FiltersOffset > 0u)
                        {
                            this.sectionOffsets.Add((long)this.header.FiltersOffset);
                        }
                        reader.Finish();
                        break;
                    default:
                        throw new IOException("Invalid file format");
                }
            }

            // Snapshot records add boundaries of their own, so the list is sorted only after both
            // sources are collected. GetSectionLength depends on the ascending order.
            ReadSnapshotEntries();
            this.sectionOffsets.Sort();
        }

        /// <summary>
        /// Returns the distance from offset to the first boundary above it, or to the end of the
        /// file when there is none. With boundaries [100, 400, 900] and a file length of 1200,
        /// offset 400 gives 500 and offset 900 gives 300.
        /// </summary>
        private long GetSectionLength(long offset)
        {
            long nextOffset = this.fileStream.Length;
            for (int i = 0; i < this.sectionOffsets.Count; i++)
            {
                if (this.sectionOffsets[i] > offset)
                {
                    nextOffset = this.sectionOffsets[i];
                    break;
                }
            }
            return nextOffset - offset;
        }

        /// <summary>
        /// Reads the snapshot table at DataOffset. It holds a count, then for each record two
        /// skipped strings, the kind, offset and size, and then fields that depend on fileVersion.
        /// </summary>
        private void ReadSnapshotEntries()
        {
            this.fileStream.Seek((long)this.header.DataOffset, SeekOrigin.Begin);
            // This reader is not disposed, which keeps fileStream open. Disposing a BinaryReader
            // created this way would close its stream.
            BinaryReader reader = new BinaryReader(this.fileStream);
            int count = reader.ReadInt32();
            this.snapshots = new SectionEntry[count];
            for (int i = 0; i < count; i++)
            {
                reader.ReadString();
                reader.ReadString();
                int kind = reader.ReadInt32();
                uint offset = reader.ReadUInt32();
                uint size = reader.ReadUInt32();
                uint extent = 0u;
                // From version 857 on, an int that may hold a collection kind follows. If it
                // matches none of the accepted values, the reader steps back four bytes so the
                // same int is read again as the next field.
                if (this.fileVersion >= 857)
                {
                    SnapshotCollection collection = (SnapshotCollection)reader.ReadInt32();
                    if (collection != SnapshotCollection.FullGC && collection != SnapshotCollection.Gen0GC && collection != SnapshotCollection.None && collection != default(SnapshotCollection) && collection != SnapshotCollection.Peak)
                    {
                        collection = SnapshotCollection.Undefined;
                        reader.BaseStream.Seek(-4L, SeekOrigin.Current);
                    }
                }
                // For files before version 656, extent stays 0.
                if (this.fileVersion >= 656)
                {
                    extent = reader.ReadUInt32();
                }
                reader.ReadInt32();
                if (this.fileVersion >= 592)
                {
                    reader.ReadInt32();
                }
                // From version 1032 on, a flag is read, and when it is true two more booleans
                // follow. All three values are skipped.
                if (this.fileVersion >= 1032)
                {
                    if (reader.ReadBoolean())
                    {
                        reader.ReadBoolean();
                        reader.ReadBoolean();
                    }
                }
                SectionEntry entry = new SectionEntry(kind, offset, size, extent);
                this.snapshots[i] = entry;
                // Each of these values joins the boundary list that GetSectionLength searches.
                this.sectionOffsets.Add((long)offset);
                this.sectionOffsets.Add((long)size);
                if (extent >= 0u)
                {
                    this.sectionOffsets.Add((long)extent);
                }
            }
        }

        /// <summary>
        /// Returns null for every name, so callers get no size in advance from this provider.
        /// </summary>
        public override long? GetStreamSize(string streamName)
        {
            return default(long?);
        }

        /// <summary>
        /// Returns 1 or 0. The index and data names always give 1, while options and filters depend
        /// on non-zero header offsets. Any other name is treated as a path: its directory part
        /// picks a snapshot through FindSnapshot, and its file name picks the section.
        /// </summary>
        public override int GetStreamAvailability(string streamName)
        {
            switch (streamName)
            {
                case "oldindex.bin":
                case "oldsessiondata.bin":
                    return 1;
                case "oldignoredissues.xml":
                    if (this.header.OptionsOffset == 0u)
                    {
                        return 0;
                    }
                    return 1;
                case "oldfilters.xml":
                    if (this.header.FiltersOffset != 0u)
                    {
                        return 1;
                    }
                    return 0;
            }

            string directoryName = Path.GetDirectoryName(streamName);
            if (!string.IsNullOrEmpty(directoryName))
            {
                SectionEntry snapshot = FindSnapshot(directoryName);
                if (snapshot != null)
                {
                    switch (Path.GetFileName(streamName))
                    {
                        case "oldinstanceheap.bin":
                        case "snapshotdata.bin":
                            return 1;
                        // Counts as present only when the snapshot has a positive extent, which
                        // files before version 656 leave at zero.
                        case "resourceinstances.bin":
                            if (snapshot.Extent <= 0L)
                            {
                                return 0;
                            }
                            return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Only version 0 or below is served; any positive version returns null.
        /// </summary>
        public override Stream OpenStream(string streamName, int version)
        {
            if (version <= 0)
            {
                return OpenSection(streamName, true);
            }
            return null;
        }

        /// <summary>
        /// Raw access and every member from here up to Dispose throw NotSupportedException.
        /// </summary>
        public override Stream OpenRawStream(string streamName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does the same lookup as OpenStream, but passes false as the second argument and has no
        /// version check.
        /// </summary>
        public override Stream OpenTempStream(string streamName)
        {
            return OpenSection(streamName, false);
        }

        /// <summary>
        /// Accepts five fixed top-level names. It also accepts oldinstanceheap.bin and
        /// snapshotdata.bin under a directory that names a known snapshot.
        /// </summary>
        public override bool HasStream(string streamName)
        {
            if (streamName == "oldindex.bin" || streamName == "oldsnapshotheaders.bin" || streamName == "oldsessiondata.bin" || streamName == "oldignoredissues.xml" || streamName == "oldfilters.xml")
            {
                return true;
            }

            string directoryName = Path.GetDirectoryName(streamName);
            if (!string.IsNullOrEmpty(directoryName))
            {
                SectionEntry snapshot = FindSnapshot(directoryName);
                if (snapshot != null)
                {
                    string fileName = Path.GetFileName(streamName);
                    if (fileName == "oldinstanceheap.bin" || fileName == "snapshotdata.bin")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void WriteWithCallback(string streamName, StreamWriteAction callback)
        {
            throw new NotSupportedException();
        }

        public override void OpenWithCallbacks(string streamName, StreamOpenFunc openCallback, StreamCloseAction closeCallback)
        {
            throw new NotSupportedException();
        }

        public override void ReadWithCallback(string streamName, StreamOpenFunc openCallback)
        {
            throw new NotSupportedException();
        }

        public override void StoreStream(string streamName, Stream stream)
        {
            throw new NotSupportedException();
        }

        public override void WriteWithBinaryCallback(string streamName, BinaryWriteAction callback)
        {
            throw new NotSupportedException();
        }

        public override void WriteRawStream(string streamName, Stream rawStream)
        {
            throw new NotSupportedException();
        }

        public override void ClearStreams()
        {
            throw new NotSupportedException();
        }

        public override void DeleteStream(string streamName)
        {
            throw new NotSupportedException();
        }

        public override void RemoveStream(string streamName)
        {
            throw new NotSupportedException();
        }

        public override void CopyStreamFrom(StreamProviderBase source, string sourceStreamName, string streamName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears the field after disposing it, so a second call skips the file and only reaches
        /// base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (this.fileStream != null)
            {
                this.fileStream.Dispose();
                this.fileStream = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Offsets of the top-level sections. Fields that older versions lack stay 0, which the
        /// provider reads as no such section.
        /// </summary>
        private class FileHeader
        {
            private readonly uint indexOffset;
            private readonly uint dataOffset;
            private readonly uint optionsOffset;
            private readonly uint filtersOffset;

            /// <summary>
            /// Reads the index offset, then the data offset. The options offset is read from
            /// version 855 on and the filters offset from 1030 on.
            /// </summary>
            internal FileHeader(BinaryStreamReader reader, int version)
            {
                this.indexOffset = reader.ReadUInt32();
                this.dataOffset = reader.ReadUInt32();
                if (version >= 855)
                {
                    this.optionsOffset = reader.ReadUInt32();
                }
                if (version >= 1030)
                {
                    this.filtersOffset = reader.ReadUInt32();
                }
            }

            internal FileHeader(uint indexOffset, uint dataOffset, uint optionsOffset, uint filtersOffset)
            {
                this.indexOffset = indexOffset;
                this.dataOffset = dataOffset;
                this.optionsOffset = optionsOffset;
                this.filtersOffset = filtersOffset;
            }

            internal uint IndexOffset
            {
                get { return this.indexOffset; }
            }

            internal uint DataOffset
            {
                get { return this.dataOffset; }
            }

            internal uint OptionsOffset
            {
                get { return this.optionsOffset; }
            }

            internal uint FiltersOffset
            {
                get { return this.filtersOffset; }
            }

            /// <summary>
            /// Requires non-zero index and data offsets; otherwise ReadHeader rejects the file.
            /// </summary>
            internal bool IsValid
            {
                get { return this.indexOffset > 0u && this.dataOffset != 0u; }
            }
        }

        /// <summary>
        /// Record of one snapshot entry. Extent is 0 when the file version stores none.
        /// </summary>
        private class SectionEntry
        {
            private readonly int kind;
            private readonly long offset;
            private readonly long size;
            private readonly long extent;

            internal SectionEntry(int kind, long offset, long size, long extent)
            {
                this.kind = kind;
                this.offset = offset;
                this.size = size;
                this.extent = extent;
            }

            internal int Kind
            {
                get { return this.kind; }
            }

            internal long Offset
            {
                get { return this.offset; }
            }

            internal long Size
            {
                get { return this.size; }
            }

            internal long Extent
            {
                get { return this.extent; }
            }
        }
    }

    internal partial class FileStreamProvider : StreamProviderBase
    {
        /// <summary>
        /// Compound file that holds all named streams; the operations below go through it.
        /// </summary>
        private CompoundFile file;

        /// <summary>
        /// Chains to a constructor that takes a stream and a null path.
        /// </summary>
        public FileStreamProvider(Stream stream, FileMode mode, StreamProviderOptions options)
            : this(stream, (string)null, mode, options)
        {
        }

        /// <summary>
        /// Open reads an existing compound file. Create and CreateNew first create the file through
        /// FileStream, which truncates an existing file for Create and throws for CreateNew if the
        /// file exists, and only then build a CompoundFile on the path. Any other mode throws
        /// ArgumentException before Initialize runs.
        /// </summary>
        public FileStreamProvider(string path, FileMode mode, StreamProviderOptions options)
        {
            switch (mode)
            {
                case FileMode.Open:
                    this.file = CompoundFile.Open(path);
                    break;
                case FileMode.CreateNew:
                case FileMode.Create:
                    using (new FileStream(path, mode, FileAccess.ReadWrite))
                    {
                    }
                    this.file = new CompoundFile(path);
                    break;
                default:
                    throw new ArgumentException("mode must be FileMode.Open, FileMode.Create, or FileMode.CreateNew", "mode");
            }
            Initialize(options);
        }

        public override bool IsAvailable
        {
            get { return true; }
        }

        public override bool IsWritable
        {
            get { return true; }
        }

        /// <summary>
        /// Returns 1 when an entry with the name exists, otherwise 0.
        /// </summary>
        public override int GetStreamAvailability(string streamName)
        {
            CompoundFileEntry entry = this.file.FindEntry(streamName);
            if (entry == null)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Positive versions return null. For version 0 or lower, the entry's stream is passed
        /// through WrapStream, and a missing entry returns null.
        /// </summary>
        public override Stream OpenStream(string streamName, int version)
        {
            if (version > 0)
            {
                return null;
            }
            CheckNotDisposed();
            CompoundFileEntry entry = this.file.FindEntry(streamName);
            if (entry != null)
            {
                Stream stream = entry.OpenStream();
                return WrapStream(stream, 0L, true, true);
            }
            return null;
        }

        /// <summary>
        /// Copies the entry into a new file in the temp folder, opened with DeleteOnClose so the
        /// copy is removed when the returned stream is closed. The stream is rewound to 0 for the
        /// caller. If the copy fails, the stream is disposed, which deletes the file, and the
        /// exception propagates.
        /// </summary>
        public override Stream OpenTempStream(string streamName)
        {
            CheckNotDisposed();
            CompoundFileEntry entry = this.file.FindEntry(streamName);
            if (entry != null)
            {
                string tempPath = Path.GetTempPath();
                tempPath += Path.GetRandomFileName();
                Stream tempStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                try
                {
                    entry.ExtractTo(tempStream);
                    tempStream.Seek(0L, SeekOrigin.Begin);
                }
                catch
                {
                    tempStream.Dispose();
                    throw;
                }
                return tempStream;
            }
            return null;
        }

        public override Stream OpenRawStream(string streamName)
        {
            CompoundFileEntry entry = this.file.FindEntry(streamName);
            if (entry != null)
            {
                return entry.OpenRawStream();
            }
            return null;
        }

        /// <summary>
        /// Checks the arguments and writability before handing the write to the compound file. The
        /// callback receives only the stream, not the name.
        /// </summary>
        public override void WriteWithCallback(string streamName, StreamWriteAction callback)
        {
            ArgumentCheck.NotNullOrEmpty(streamName, "streamName");
            ArgumentCheck.NotNull(callback, "callback");
            CheckWritable();
            this.file.WriteStream(streamName, (name, stream) => callback(stream));
        }

        public override void OpenWithCallbacks(string streamName, StreamOpenFunc openCallback, StreamCloseAction closeCallback)
        {
            ArgumentCheck.NotNullOrEmpty(streamName, "streamName");
            ArgumentCheck.NotNull(openCallback, "openCallback");
            ArgumentCheck.NotNull(closeCallback, "closeCallback");
            CheckWritable();
            // The compound file gets an open function that ignores the name and a close function
            // that passes the stream on to closeCallback.
            this.file.AddStream(streamName, name => openCallback(), (name, stream) => closeCallback(stream));
        }

        public override void ReadWithCallback(string streamName, StreamOpenFunc openCallback)
        {
            ArgumentCheck.NotNullOrEmpty(streamName, "streamName");
            ArgumentCheck.NotNull(openCallback, "openCallback");
            CheckWritable();
            // Like OpenWithCallbacks, except that the close step simply closes the stream.
            this.file.AddStream(streamName, name => openCallback(), (name, stream) => stream.Close());
        }

        public override void StoreStream(string streamName, Stream stream)
        {
            ArgumentCheck.NotNullOrEmpty(streamName, "streamName");
            ArgumentCheck.NotNull(stream, "stream");
            CheckWritable();
            this.file.StoreStream(streamName, stream);
        }

        public override void WriteWithBinaryCallback(string streamName, BinaryWriteAction callback)
        {
            ArgumentCheck.NotNullOrEmpty(streamName, "streamName");
            ArgumentCheck.NotNull(callback, "callback");
            CheckWritable();
            this.file.WriteStream(streamName, (name, stream) =>
            {
                // The writer is not disposed; disposing a BinaryWriter would close the stream the
                // compound file passed in.
                BinaryWriter writer = new BinaryWriter(stream);
                callback(writer);
            });
        }

        /// <summary>
        /// Checks the arguments, then throws NotSupportedException for every input.
        /// </summary>
        public override void WriteRawStream(string streamName, Stream rawStream)
        {
            ArgumentCheck.NotNullOrEmpty(streamName, "streamName");
            ArgumentCheck.NotNull(rawStream, "rawStream");
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs the writability check first, then ignores a name that has no entry.
        /// </summary>
        public override void DeleteStream(string streamName)
        {
            CheckWritable();
            CompoundFileEntry entry = this.file.FindEntry(streamName);
            if (entry != null)
            {
                this.file.DeleteEntry(entry);
            }
        }

        public override bool HasStream(string streamName)
        {
            return this.file.ContainsEntry(streamName);
        }

        public override void CopyStreamFrom(StreamProviderBase source, string sourceStreamName, string streamName)
        {
            CheckWritable();
            // Registers the target name with an open function that opens sourceStreamName on
            // source and a close function that closes that stream.
            this.file.AddStream(streamName, name => source.OpenStream(sourceStreamName), (name, stream) => stream.Close());
        }

        /// <summary>
        /// Base disposal runs before the compound file is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.file.Dispose();
        }
    }

    /// <summary>
    /// Counts the bytes passing through a base stream. AbsolutePosition is the start position plus
    /// the bytes written, so seeking does not change it.
    /// </summary>
    internal class PositionTrackingStream : Stream
    {
        private readonly Stream baseStream;
        private readonly long startPosition;
        private long bytesWritten;
        private long bytesRead;

        /// <summary>
        /// Reading Position can throw on a non-seekable stream; the start then falls back to 0.
        /// </summary>
        public PositionTrackingStream(Stream stream)
        {
            this.baseStream = stream;
            try
            {
                this.startPosition = this.baseStream.Position;
            }
            catch
            {
                this.startPosition = 0L;
            }
        }

        public Stream BaseStream
        {
            get { return this.baseStream; }
        }

        public long BytesWritten
        {
            get { return this.bytesWritten; }
        }

        public long BytesRead
        {
            get { return this.bytesRead; }
        }

        /// <summary>
        /// Takes count back off the written total without moving the base stream, and does the same
        /// on a nested PositionTrackingStream so chained counters agree. With a start of 200 and 50
        /// bytes written, Rewind(20) lowers AbsolutePosition from 250 to 230, and Rewind(60) throws
        /// InvalidOperationException.
        /// </summary>
        public void Rewind(long count)
        {
            this.bytesWritten -= count;
            if (this.bytesWritten < 0L)
            {
                throw new InvalidOperationException();
            }
            PositionTrackingStream trackingStream = this.baseStream as PositionTrackingStream;
            if (trackingStream != null)
            {
                trackingStream.Rewind(count);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = this.baseStream.Read(buffer, offset, count);
            this.bytesRead += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Zero-length writes return early and never reach the base stream.
            if (count == 0)
            {
                return;
            }
            this.baseStream.Write(buffer, offset, count);
            this.bytesWritten += count;
        }

        public override bool CanRead
        {
            get { return this.baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.baseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.baseStream.CanWrite; }
        }

        public override void Flush()
        {
            this.baseStream.Flush();
        }

        public override long Length
        {
            get { return this.baseStream.Length; }
        }

        public long AbsolutePosition
        {
            get { return this.startPosition + this.bytesWritten; }
        }

        /// <summary>
        /// Reads and sets the base stream's position directly, without adding the start position
        /// the way AbsolutePosition does.
        /// </summary>
        public override long Position
        {
            get { return this.baseStream.Position; }
            set { this.baseStream.Seek(value, SeekOrigin.Begin); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.baseStream.SetLength(value);
        }
    }

    internal abstract partial class StreamProviderBase : IDisposable
    {
        /// <summary>
        /// A window of length bytes starting at offset in a base stream, with Position and Seek
        /// relative to offset. On Close it can also close the base stream, and it can report the
        /// closing to the owning provider through OnStreamClosed.
        /// </summary>
        private class SegmentStream : Stream
        {
            private readonly StreamProviderBase owner;
            private readonly Stream baseStream;
            private readonly bool closeBaseStream;
            private readonly bool notifyOwner;
            private readonly long offset;
            private readonly long length;
            /// <summary>
            /// Bytes read so far. It sets the read limit only when the base stream cannot seek.
            /// </summary>
            private long consumed;

            internal SegmentStream(StreamProviderBase owner, Stream baseStream, long offset, long length, bool closeBaseStream, bool notifyOwner)
            {
                this.owner = owner;
                this.baseStream = baseStream;
                this.closeBaseStream = closeBaseStream;
                this.notifyOwner = notifyOwner;
                this.offset = offset;
                this.length = length;
                // Only a seekable base is moved to the window start; a non-seekable base is read
                // from wherever it currently is.
                if (this.baseStream.CanSeek)
                {
                    this.baseStream.Seek(offset, SeekOrigin.Begin);
                }
            }

            public override bool CanRead
            {
                get { return this.baseStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return this.baseStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return this.baseStream.CanWrite; }
            }

            public override long Length
            {
                get { return this.length; }
            }

            public override long Position
            {
                get { return this.baseStream.Position - this.offset; }
                set { this.baseStream.Position = value + this.offset; }
            }

            public override void Flush()
            {
                this.baseStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                long end = this.offset + this.length;
                // For a seekable base stream the remaining count comes from its actual position, so
                // other users moving that stream change what this window reads.
                long remaining = this.baseStream.CanSeek ? end - this.baseStream.Position : this.length - this.consumed;
                if (remaining <= 0L)
                {
                    return 0;
                }
                // With offset 100, length 50 and the base at 130, remaining is 20, so a request
                // for 64 bytes is cut to 20.
                if (remaining < count)
                {
                    count = (int)remaining;
                }
                int read = this.baseStream.Read(buffer, offset, count);
                this.consumed += read;
                return read;
            }

            /// <summary>
            /// End seeks are measured from the window end: with offset 100 and length 50, End -10
            /// moves the base to 140 and returns 40. Unknown origins throw ArgumentException.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        return this.baseStream.Seek(offset + this.offset, SeekOrigin.Begin) - this.offset;
                    case SeekOrigin.Current:
                        return this.baseStream.Seek(offset, SeekOrigin.Current) - this.offset;
                    case SeekOrigin.End:
                        return this.baseStream.Seek(offset + this.length + this.offset, SeekOrigin.Begin) - this.offset;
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
                // Writes go straight to the base stream with no check against length.
                this.baseStream.Write(buffer, offset, count);
            }

            /// <summary>
            /// Stream.Close runs first. The base stream is then closed if requested, and the owner
            /// is notified last.
            /// </summary>
            public override void Close()
            {
                base.Close();
                if (this.closeBaseStream)
                {
                    this.baseStream.Close();
                }
                if (this.notifyOwner)
                {
                    this.owner.OnStreamClosed(this);
                }
            }
        }
    }
}

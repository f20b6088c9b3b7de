/*
 * Gives read-only access to a session stored as a single file, presenting sections of that file as
 * named entries: top-level names such as oldindex.bin and oldsessiondata.bin, and per-snapshot
 * files under folders named snapshot_N. The constructor opens the file and parses its header and
 * snapshot table, collecting every section's start offset into one sorted list. Each later open
 * request maps an entry name to an offset, and GetSectionLength turns that offset into a length by
 * finding the next section start. Every returned stream is cut from the one shared file stream by
 * GetStream while a read lock is held, and every write-style operation throws
 * NotSupportedException.
 */
using GaltaVan.Profiler;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.IO;

namespace SessionFiles
{
    /// <summary>
    /// Read-only access to session files stored in the older single-file format.
    /// </summary>
    internal class SessionArchive : SubStreamProvider
    {
        /// <summary>
        /// Start offsets of all sections found in the header and snapshot table. The list is sorted
        /// once loading finishes, and GetSectionLength depends on that order.
        /// </summary>
        private readonly List<long> sections;
        /// <summary>
        /// The one open file that every entry stream is cut from. It is set to null when
        /// construction fails and on Dispose.
        /// </summary>
        private Stream snapshotStream;
        /// <summary>
        /// Version read from the header. It decides which optional fields the header and snapshot
        /// records contain.
        /// </summary>
        private int fileFormatVersion;
        private SessionHeader fileHeader;
        /// <summary>
        /// One record per snapshot table entry, in file order, searched by GetSnapshotHeader.
        /// </summary>
        private SnapshotEntry[] snapshotHeaders;

        internal SessionArchive( string sessionFilePath )
        {
            sections = new List<long>();

            // The flag stays false if opening or parsing throws, so the finally block closes the
            // file before the exception leaves the constructor.
            bool success = false;
            try
            {
                snapshotStream = File.OpenRead(sessionFilePath);
                LoadHeaderFile();
                success = true;
            }
            finally
            {
                if (!success)
                {
                    if (snapshotStream != null)
                    {
                        snapshotStream.Close();
                        snapshotStream = null;
                    }
                }
            }
        }

        public override bool IsReadOnly => true;

        public override bool SupportsWriting => false;

        /// <summary>
        /// Parses the fixed header, records the top-level section offsets, then reads the snapshot
        /// table and sorts the collected offsets.
        /// </summary>
        private void LoadHeaderFile()
        {
            using (SessionReader headerReader = new SessionReader(snapshotStream, false))
            {
                // The first Int32 must be one of two accepted signature values, so any other file
                // is rejected before its offsets are trusted.
                switch (headerReader.ReadInt32())
                {
                    case 1605480260:
                    case 2048035004:
                        break;
                    default:
                        throw new IOException("Invalid file format");
                }

                this.fileFormatVersion = headerReader.ReadInt32();
                // These two Int32 fields are read only to move past them.
                headerReader.ReadInt32();
                headerReader.ReadInt32();

                this.fileHeader = new SessionHeader(headerReader, this.fileFormatVersion);
                if( !this.fileHeader.IsValid )
                    throw new IOException("Invalid session file.");

                // The snapshot table and session data are always present, so their offsets go in
                // unconditionally, and IsValid has already ruled out zero.
                this.sections.Add((long)this.fileHeader.SnapshotTableOffset);
                this.sections.Add((long)this.fileHeader.SessionDataOffset);

                // A zero offset means the section is absent, which is also the value left by older
                // versions that never stored the field. Adding it would create a false boundary at
                // offset 0.
                if (this.fileHeader.IgnoredIssuesOffset > 0)
                    this.sections.Add((long)this.fileHeader.IgnoredIssuesOffset);
                if (this.fileHeader.FiltersOffset > 0)
                    this.sections.Add((long)this.fileHeader.FiltersOffset);

                headerReader.SkipOffsetMapping();
            }

            // Runs after the header reader is disposed and seeks the stream to the table on its
            // own, so the header reader's position does not matter.
            LoadSnapshotHeadersFile();
            // Snapshot offsets arrive in table order, and they are mixed with the header offsets.
            // Sorting here is what lets GetSectionLength take the first larger value as the end of
            // a section.
            this.sections.Sort();
        }

        /// <summary>
        /// Measures a section as the distance from its start to the next larger section start, or
        /// to the end of the file. For example, with sections {100, 400, 900} and a 1200-byte file,
        /// offset 400 gives 900 - 400 = 500, and offset 900 gives 1200 - 900 = 300.
        /// </summary>
        private long GetSectionLength(long offset)
        {
            long length = this.snapshotStream.Length;  // Default to entire file.
            for (int i = 0; i < this.sections.Count; ++i)
            {
                if (sections[i] > offset)
                {
                    length = sections[i];
                    break;
                }
            }

            return length - offset;
        }

        /// <summary>
        /// Top-level section offsets from the file header, stored as unsigned 32-bit values, so
        /// sections can start only within the first 4 GB.
        /// </summary>
        private class SessionHeader
        {
            private readonly uint sessionDataOffset;
            private readonly uint snapshotTableOffset;
            private readonly uint ignoredIssuesOffset;
            private readonly uint filtersOffset;

            internal SessionHeader( SessionReader reader, int fileFormatVersion )
            {
                this.sessionDataOffset = reader.ReadUInt32();
                this.snapshotTableOffset = reader.ReadUInt32();
                // The ignored-issues offset exists only from version 855 and the filters offset
                // only from 1030. In older files they stay 0, which callers read as "section
                // absent".
                if (fileFormatVersion >= 855)
                {
                    this.ignoredIssuesOffset = reader.ReadUInt32();
                }

                if (fileFormatVersion >= 1030)
                {
                    this.filtersOffset = reader.ReadUInt32();
                }
            }

            /// <summary>
            /// Builds a header from given offsets without reading a stream.
            /// </summary>
            internal SessionHeader( uint sessionDataOffset,
                                    uint snapshotTableOffset,
                                    uint ignoredIssuesOffset,
                                    uint filtersOffset )
            {
                this.sessionDataOffset = sessionDataOffset;
                this.snapshotTableOffset = snapshotTableOffset;
                this.ignoredIssuesOffset = ignoredIssuesOffset;
                this.filtersOffset = filtersOffset;
            }

            internal uint SessionDataOffset => this.sessionDataOffset;
            internal uint SnapshotTableOffset => this.snapshotTableOffset;
            internal uint IgnoredIssuesOffset => this.ignoredIssuesOffset;
            internal uint FiltersOffset => this.filtersOffset;

            /// <summary>
            /// Both the session data and snapshot table offsets must be nonzero for the file to be
            /// accepted.
            /// </summary>
            internal bool IsValid
            {
                get { return this.sessionDataOffset > 0 && this.snapshotTableOffset != 0; }
            }
        }

        /// <summary>
        /// Location of one snapshot's data, heap and resource sections. Index is the number used in
        /// the snapshot_N folder name, not the position in the table.
        /// </summary>
        private class SnapshotEntry
        {
            private readonly int index;
            private readonly long dataOffset;
            private readonly long heapOffset;
            private readonly long resourceOffset;

            internal SnapshotEntry( int index, long dataOffset, long heapOffset, long resourceOffset )
            {
                this.index = index;
                this.dataOffset = dataOffset;
                this.heapOffset = heapOffset;
                this.resourceOffset = resourceOffset;
            }

            internal int Index => this.index;
            internal long DataOffset => this.dataOffset;
            internal long HeapOffset => this.heapOffset;
            internal long ResourceOffset => this.resourceOffset;
        }

        /// <summary>
        /// Reads the snapshot table at SnapshotTableOffset. Each record becomes a SnapshotEntry,
        /// and its offsets are added to sections.
        /// </summary>
        private void LoadSnapshotHeadersFile()
        {
            this.snapshotStream.Seek((long)this.fileHeader.SnapshotTableOffset, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(this.snapshotStream);
            int snapshotCount = reader.ReadInt32();
            // Rejects negative counts and counts larger than the bytes left in the file, so a
            // corrupt count cannot size an enormous array.
            long remainingBytes = this.snapshotStream.Length - this.snapshotStream.Position;
            if (snapshotCount < 0 || snapshotCount > remainingBytes)
                throw new IOException("Invalid session file.");
            this.snapshotHeaders = new SnapshotEntry[snapshotCount];

            for (int i = 0; i < snapshotCount; ++i)
            {
                // The comment and time strings are read only to advance past them.
                string comment = reader.ReadString();
                string time = reader.ReadString();

                int index = reader.ReadInt32();
                uint heapDataOffset = reader.ReadUInt32();
                uint instanceOffset = reader.ReadUInt32();
                uint resourcesDataOffset = 0;
                if (fileFormatVersion >= 857)
                {
                    // From version 857 a collection kind may follow the two offsets. If the value
                    // read is not one of the recognized kinds, the field is treated as missing.
                    SnapshotCollection collection = (SnapshotCollection)reader.ReadInt32();
                    if (collection != SnapshotCollection.FullGC &&
                        collection != SnapshotCollection.Gen0GC &&
                        collection != SnapshotCollection.None &&
                        collection != 0 &&
                        collection != SnapshotCollection.Peak)
                    {
                        // Stepping back 4 bytes lets the next read treat those same bytes as the
                        // resource offset, or as the following field, instead of losing them.
                        reader.BaseStream.Seek(-4L, SeekOrigin.Current);
                    }
                }

                if (fileFormatVersion >= 656)
                    resourcesDataOffset = reader.ReadUInt32();

                // One Int32 is always skipped here, and a second is skipped from version 592.
                reader.ReadInt32();
                if (fileFormatVersion >= 592)
                {
                    reader.ReadInt32();
                }

                // From version 1032 a flag follows, and when it is true two more booleans follow.
                // They are all read only to keep the stream aligned for the next record.
                if (this.fileFormatVersion >= 1032)
                {
                    // Read dummy values
                    bool thread = reader.ReadBoolean();
                    if (thread)
                    {
                        reader.ReadBoolean();
                        reader.ReadBoolean();
                    }
                }

                SnapshotEntry file = new SnapshotEntry(
                                                    index: index,
                                                    dataOffset: (long)heapDataOffset,
                                                    heapOffset: (long)instanceOffset,
                                                    resourceOffset: (long)resourcesDataOffset );
                this.snapshotHeaders[i] = file;

                // Recording the heap, data and resource starts as boundaries keeps
                // GetSectionLength from letting one snapshot's section run into the next.
                this.sections.Add((long)heapDataOffset);
                this.sections.Add((long)instanceOffset);
                if (resourcesDataOffset >= 0)
                    this.sections.Add((long)resourcesDataOffset);
            } // for
        }


        /// <summary>
        /// Entry lengths are not reported up front.
        /// </summary>
        public override long? GetEntryLength( string filePath )
        {
            return null;
        }

        /// <summary>
        /// Returns 1 when the named entry has data in this file and 0 otherwise. Paths under a
        /// matching snapshot_N folder are checked first, then bare top-level names.
        /// </summary>
        public override int ClassifyFile( string filePath )
        {
            string folder = Path.GetDirectoryName(filePath);

            if (!string.IsNullOrEmpty(folder))
            {
                SnapshotEntry sh = GetSnapshotHeader(folder);
                if( sh != null )
                {
                    string fileName = Path.GetFileName(filePath);
                    switch(fileName)
                    {
                        case "oldinstanceheap.bin":
                        case "snapshotdata.bin":
                            return 1;
                        case "resourceinstances.bin":
                            // The resource section is optional, so a zero offset reports it as
                            // absent.
                            return sh.ResourceOffset > 0 ? 1 : 0;
                    }
                }
            }

            // Paths with a folder never equal these bare names, so only top-level paths can match
            // here.
            switch (filePath)
            {
                case "oldindex.bin":
                case "oldsessiondata.bin":
                    return 1;
                case "oldignoredissues.xml":
                    return fileHeader.IgnoredIssuesOffset == 0 ? 0 : 1;
                case "oldfilters.xml":
                    return fileHeader.FiltersOffset == 0 ? 0 : 1;
                default:
                    return 0; // File doesn't exist in file
            }
        }

        /// <summary>
        /// Parses "snapshot_7" into index 7 and returns the record with that Index. A missing
        /// prefix, a non-numeric suffix or no matching record gives null.
        /// </summary>
        private SnapshotEntry GetSnapshotHeader( string filePath )
        {
            if( filePath.StartsWith( "snapshot_" ))
            {
                if( Int32.TryParse( filePath.Substring( "snapshot_".Length ), out int index ))
                {
                    // Could use binary search here, but the number of file-objects is likely too small to matter.
                    for( int i = 0; i < this.snapshotHeaders.Length; ++i)
                    {
                        if (this.snapshotHeaders[i].Index == index)
                            return this.snapshotHeaders[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Mode 0 or below opens the entry with the second OpenSessionFile argument set to true,
        /// and any other mode returns null.
        /// </summary>
        public override Stream OpenEntryStream( string filePath, int mode )
        {
            if (mode <= 0)
                return OpenSessionFile(filePath, true);

            return null;
        }

        public override Stream OpenRawStream( string filePath )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens with the second argument false, so the read lock is always released before this
        /// returns.
        /// </summary>
        public override Stream OpenEntry( string filePath )
        {
            return OpenSessionFile(filePath, false);
        }

        /// <summary>
        /// Reports fixed top-level names plus the heap and data files of known snapshot folders.
        /// </summary>
        public override bool HasEntry( string filePath )
        {
            switch( filePath )
            {
                case "oldindex.bin":
                case "oldsnapshotheaders.bin":
                case "oldsessiondata.bin":
                case "oldignoredissues.xml":
                case "oldfilters.xml":
                    return true;
                default:
                    break;
            }

            string folder = Path.GetDirectoryName(filePath);

            if (!string.IsNullOrEmpty(folder))
            {
                SnapshotEntry sh = GetSnapshotHeader(folder);
                if( sh != null )
                {
                    string fileName = Path.GetFileName(filePath);
                    switch (fileName)
                    {
                        case "oldinstanceheap.bin":
                        case "snapshotdata.bin":
                            return true;
                        default:
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// All mutating operations throw, matching IsReadOnly and SupportsWriting above.
        /// </summary>
        public override void WriteEntry( string fileName, EntryDescriptor data )
        {
            throw new NotSupportedException();
        }

        public override void WriteWithProgress( string fileName, StreamDescriptor descriptor, ProgressReporter progress )
        {
            throw new NotSupportedException();
        }

        public override void WriteStreamInfo( string fileName, StreamDescriptor descriptor )
        {
            throw new NotSupportedException();
        }

        public override void WriteStream( string filePath, Stream stream )
        {
            throw new NotSupportedException();
        }

        public override void WriteObjectInfo( string fileName, ObjectDescriptor descriptor )
        {
            throw new NotSupportedException();
        }

        public override void ReplaceStream( string filePath, Stream stream )
        {
            throw new NotSupportedException();
        }

        public override void SaveChanges()
        {
            throw new NotSupportedException();
        }

        public override void DeleteEntry( string filePath )
        {
            throw new NotSupportedException();
        }

        public override void CreateEntry( string filePath )
        {
            throw new NotSupportedException();
        }

        public override void ImportEntry( SubStreamProvider source, string sourcePath, string destPath )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps an entry name to a window over snapshotStream and returns null for unknown names or
        /// absent optional sections. The read lock taken here is passed to GetStream with each
        /// window.
        /// </summary>
        private Stream OpenSessionFile( string filePath, bool writeAccess )
        {
            Stream file = null;

            // Taken before the switch, so every path, including null results, passes through the
            // finally block that decides whether to release it.
            AcquiredSlimReadLock slck = EnterReadLock();

            try
            {
                switch (filePath)
                {
                    case "oldindex.bin":
                        // The index window starts at 0 and uses the GetStream overload with no
                        // length argument.
                        file = GetStream( snapshotStream,
                                          0, // Offset
                                          false,
                                          writeAccess,
                                          slck);
                        return file;
                    case "oldsessiondata.bin":
                        file = GetStream( snapshotStream,
                                          fileHeader.SessionDataOffset, // Offset
                                          GetSectionLength(fileHeader.SessionDataOffset), // Length
                                          false,
                                          writeAccess,
                                          slck);
                        return file;
                    case "oldignoredissues.xml":
                        // An absent optional section yields null rather than an empty stream.
                        if (fileHeader.IgnoredIssuesOffset != 0)
                        {
                            file = GetStream( snapshotStream,
                                              fileHeader.IgnoredIssuesOffset, // Offset
                                              GetSectionLength(fileHeader.IgnoredIssuesOffset), // Length
                                              false,
                                              writeAccess,
                                              slck);
                            return file;
                        }
                        else
                            return null;
                    case "oldfilters.xml":
                        if (fileHeader.FiltersOffset != 0)
                        {
                            file = GetStream( snapshotStream,
                                              fileHeader.FiltersOffset, // Offset
                                              GetSectionLength(fileHeader.FiltersOffset), // Length
                                              false,
                                              writeAccess,
                                              slck);
                            return file;
                        }
                        else
                            return null;

                    default:
                        break;
                }

                // Snapshot entries are addressed as snapshot_N/fileName, so the folder selects the
                // record and the file name selects the section.
                string folder = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    SnapshotEntry sh = GetSnapshotHeader(folder);
                    if (sh != null)
                    {
                        string fileName = Path.GetFileName(filePath);
                        switch (fileName)
                        {
                            case "oldinstanceheap.bin":
                                if (this.fileFormatVersion < 848) // No delta compression
                                {
                                    // Before version 848 the heap is opened over the file from
                                    // offset 0 and positioned at HeapOffset, rather than being cut
                                    // to a measured length.
                                    file = GetStream( snapshotStream,
                                                      0, // Offset
                                                      false,
                                                      writeAccess,
                                                      slck);
                                    file.Seek( sh.HeapOffset, SeekOrigin.Begin );
                                    return file;
                                }
                                file = GetStream( snapshotStream,
                                                  sh.HeapOffset, // Offset
                                                  GetSectionLength(sh.HeapOffset), // Length
                                                  false,
                                                  writeAccess,
                                                  slck);
                                return file;
                            case "snapshotdata.bin":
                                file = GetStream( snapshotStream,
                                                  sh.DataOffset, // Offset
                                                  GetSectionLength(sh.DataOffset), // Length
                                                  false,
                                                  writeAccess,
                                                  slck);
                                return file;
                            case "resourceinstances.bin":
                            {
                                long resourceDataOffset = sh.ResourceOffset;
                                // The resource section is optional, and an offset of 0 means it is
                                // absent.
                                if( resourceDataOffset > 0 )
                                {
                                    file = GetStream( snapshotStream,
                                                      resourceDataOffset, // Offset
                                                      GetSectionLength(resourceDataOffset), // Length
                                                      false,
                                                      writeAccess,
                                                      slck);
                                    return file;
                                }
                                else
                                    return null;
                            }
                            default:
                                break;
                        }
                    }
                }
            }
            finally
            {
                // With the second argument true and a stream returned, the lock is left held
                // alongside the returned stream. In every other case it is released here.
                if (!writeAccess || file == null )
                    slck.Dispose();
            }

            // Reached for names that match no top-level case and no known snapshot folder or file.
            return null; // Unknown subfile.
        }


        /// <summary>
        /// Nulls the stream after disposing it, so a second Dispose call skips it before base
        /// cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            if (this.snapshotStream != null)
            {
                this.snapshotStream.Dispose();
                this.snapshotStream = null;
            }

            base.Dispose();
        }
    }
}

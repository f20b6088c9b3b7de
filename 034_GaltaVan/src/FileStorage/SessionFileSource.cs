/*
 * Exposes one session file, opened read-only, as a set of named entries, each a byte range of that
 * file. The constructor checks the signature and reads a version-dependent header and snapshot
 * index, recording each section start they name in m_extents and then sorting it. Entry lookups
 * map a fixed name, or a snapshot_N directory plus file name, to a start offset, and GetMaxPos
 * turns that start into a length by finding the next recorded start. The write and mutation
 * members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GaltaVan.Profiler;

namespace FileStorage
{
    internal class SessionFileSource : SessionSource
    {
        internal SessionFileSource(string fileName)
        {
            m_extents = new List<long>();

            // fileOK is set only after ReadDataFileHeader returns, so if opening or parsing
            // throws, the finally block closes the file before the exception leaves the
            // constructor.
            bool fileOK = false;
            try
            {
                m_FileStream = File.OpenRead(fileName);
                ReadDataFileHeader();

                fileOK = true;
            }
            finally
            {
                if (!fileOK && m_FileStream != null)
                {
                    m_FileStream.Close();
                    m_FileStream = null;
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

        private void ReadDataFileHeader()
        {
            using (SessionReader reader = new SessionReader(m_FileStream, false))
            {
                // Only two signature values are accepted; any other leading value rejects the file
                // with IOException.
                switch (reader.ReadInt32())
                {
                    case 0x5FB1AF44:
                    case 0x7A1288BC:
                        break;

                    default:
                        throw new IOException("Invalid file format");
                }

                // This version decides which optional fields FileHeader and
                // InvalidateCountsAndExtents read. The two ints after it are read only to move
                // past them.
                m_version = reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();

                dataFileHeader = new FileHeader(reader, m_version);

                // IsValid requires a non-zero start offset and a non-zero index offset.
                if (!dataFileHeader.IsValid)
                    throw new IOException("Invalid session file.");

                // The start offsets of sections named in the header become extents. An optional
                // section is recorded only when its offset is non-zero, since zero marks it
                // absent.
                m_extents.Add(dataFileHeader.IndexOffset);
                m_extents.Add(dataFileHeader.StartOffset);
                if (dataFileHeader.IgnoredIssuesOffset > 0)
                    m_extents.Add(dataFileHeader.IgnoredIssuesOffset);
                if (dataFileHeader.FiltersOffset > 0)
                    m_extents.Add(dataFileHeader.FiltersOffset);

                reader.Align();
            }

            // Reads the snapshot index and adds each snapshot's positions to m_extents. Sorting
            // must follow this, because GetMaxPos scans in ascending order and stops at the first
            // value past a start.
            InvalidateCountsAndExtents();
            m_extents.Sort();
        }

        /// <summary>
        /// Returns the bytes from nextPos to the next recorded start above it, or to the end of the
        /// file when none is larger. With extents {100, 400, 900}, nextPos 400 gives 900 - 400 =
        /// 500, and nextPos 900 gives the file length - 900. Only strictly greater values end a
        /// section, so an extent equal to nextPos is skipped.
        /// </summary>
        private long GetMaxPos(long nextPos)
        {
            long maxPos = m_FileStream.Length;

            for (int i = 0; i < m_extents.Count; ++i)
            {
                if (m_extents[i] > nextPos)
                {
                    maxPos = m_extents[i];
                    break;
                }
            }

            return maxPos - nextPos;
        }

        /// <summary>
        /// Reads the index at IndexOffset: an entry count, then, for each snapshot, two discarded
        /// strings, an id, two positions and fields that depend on m_version. Fills m_snapshots in
        /// index order and appends each snapshot's three positions to m_extents.
        /// </summary>
        private void InvalidateCountsAndExtents()
        {
            m_FileStream.Seek(dataFileHeader.IndexOffset, SeekOrigin.Begin);
            // This reader is never disposed. Disposing a BinaryReader closes its underlying
            // stream, and m_FileStream must stay open for later entry reads.
            BinaryReader reader = new BinaryReader(m_FileStream);
            int count = reader.ReadInt32();
            m_snapshots = new SnapshotEntry[count];
            for (int i = 0; i < count; i++)
            {
                reader.ReadString();
                reader.ReadString();
                int snapshotId = reader.ReadInt32();
                uint oldSessionDataPos = reader.ReadUInt32();
                uint oldSnapshotDataPos = reader.ReadUInt32();
                uint oldResourceInstancesPos = 0;
                SnapshotCollection snapshotCollection;
                // From version 857 a collection kind follows. An unrecognised value is treated as
                // absent, and the reader steps back 4 bytes so those bytes are read again as the
                // next field.
                if (m_version >= 857)
                {
                    snapshotCollection = (SnapshotCollection)reader.ReadInt32();
                    switch (snapshotCollection)
                    {
                        case SnapshotCollection.Intermediate:
                        case SnapshotCollection.FullGC:
                        case SnapshotCollection.Gen0GC:
                        case SnapshotCollection.None:
                        case SnapshotCollection.Peak:
                            break;

                        default:
                            snapshotCollection = SnapshotCollection.Undefined;
                            reader.BaseStream.Seek(-4, SeekOrigin.Current);
                            break;
                    }
                }

                // Fields are read in file order, each gated by the version that introduced it: the
                // resource position from 656, one int always, another int from 592, and from 1032
                // a flag followed by two more flags only when it is true.
                if (m_version >= 656)
                {
                    oldResourceInstancesPos = reader.ReadUInt32();
                }
                reader.ReadInt32();
                if (m_version >= 592)
                {
                    reader.ReadInt32();
                }
                if (m_version >= 1032)
                {
                    bool hasIntermediates = reader.ReadBoolean();
                    if (hasIntermediates)
                    {
                        reader.ReadBoolean();
                        reader.ReadBoolean();
                    }
                }

                // The three positions are stored in read order as SnapshotOffset, HeapLength and
                // ResourceLength, and OpenStreamSection uses each of them as a section start.
                SnapshotEntry header = new SnapshotEntry(snapshotId, oldSessionDataPos, oldSnapshotDataPos, oldResourceInstancesPos);
                m_snapshots[i] = header;

                m_extents.Add(oldSessionDataPos);
                m_extents.Add(oldSnapshotDataPos);
                if (oldResourceInstancesPos >= 0)
                    m_extents.Add(oldResourceInstancesPos);
            }
        }

        /// <summary>
        /// No entry size is known here; an empty nullable is returned for every name.
        /// </summary>
        public override long? GetEntrySize(string entryName)
        {
            return new long?();
        }

        /// <summary>
        /// Returns 1 for a name whose data this file holds and 0 otherwise. The optional XML
        /// sections and resourceinstances.bin report 1 only when their offset is above zero.
        /// </summary>
        public override int GetEntryFlags(string entryName)
        {
            switch (entryName)
            {
                case "oldindex.bin":
                case "oldsessiondata.bin":
                    return 1;

                case "oldignoredissues.xml":
                    if (dataFileHeader.IgnoredIssuesOffset == 0)
                        return 0;
                    return 1;

                case "oldfilters.xml":
                    if (dataFileHeader.FiltersOffset != 0)
                        return 1;
                    return 0;
            }

            // Other names are read as snapshot_N/file: snapshot_3/snapshotdata.bin gives the
            // directory snapshot_3, which FindSnapshot resolves to the entry numbered 3.
            string dir = Path.GetDirectoryName(entryName);
            if (!string.IsNullOrEmpty(dir))
            {
                SnapshotEntry snapshot = FindSnapshot(dir);
                if (snapshot != null)
                {
                    switch (Path.GetFileName(entryName))
                    {
                        case "oldinstanceheap.bin":
                        case "snapshotdata.bin":
                            return 1;

                        case "resourceinstances.bin":
                            if (snapshot.ResourceLength <= 0)
                                return 0;
                            return 1;
                    }
                }
            }

            return 0;
        }

        public override Stream OpenEntry(string entryName, int mode)
        {
            // Only modes of zero or below open a section, with loaded-data tracking on; any
            // positive mode yields null.
            if (mode <= 0)
                return OpenStreamSection(entryName, true);

            return null;
        }

        public override Stream OpenWrite(string entryName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses the number after the snapshot_ prefix and searches m_snapshots linearly. A
        /// missing prefix, a non-integer suffix or an unknown number returns null, and with
        /// duplicate numbers the first in index order wins.
        /// </summary>
        private SnapshotEntry FindSnapshot(string dir)
        {
            int id;
            if (dir.StartsWith("snapshot_") && int.TryParse(dir.Substring("snapshot_".Length), out id))
            {
                for (int i = 0; i < m_snapshots.Length; i++)
                {
                    if (m_snapshots[i].Number == id)
                        return m_snapshots[i];
                }
            }
            return null;
        }

        public override Stream OpenStream(string entryName)
        {
            // Unlike OpenEntry, this opens the section with tracking off.
            return OpenStreamSection(entryName, false);
        }

        public override bool EntryExists(string entryName)
        {
            // The five fixed names are reported present regardless of header offsets, while
            // GetEntryFlags and OpenStreamSection check those offsets. oldsnapshotheaders.bin is
            // recognised only here. Snapshot files count only for oldinstanceheap.bin and
            // snapshotdata.bin.
            switch (entryName)
            {
                case "oldindex.bin":
                case "oldsnapshotheaders.bin":
                case "oldsessiondata.bin":
                case "oldignoredissues.xml":
                case "oldfilters.xml":
                    return true;
            }

            string dir = Path.GetDirectoryName(entryName);
            if (!string.IsNullOrEmpty(dir))
            {
                SnapshotEntry snapshot = FindSnapshot(dir);
                if (snapshot != null)
                {
                    string file = Path.GetFileName(entryName);
                    if (file == "oldinstanceheap.bin" || file == "snapshotdata.bin")
                        return true;
                }
            }

            return false;
        }

        public override void WriteIndex(string path, StreamCallback callback)
        {
            throw new NotSupportedException();
        }

        public override void WriteEntry(string path, HeaderWriter writer, StreamCloseCallback closeCallback)
        {
            throw new NotSupportedException();
        }

        public override void WriteHeader(string path, HeaderWriter writer)
        {
            throw new NotSupportedException();
        }

        public override void WriteStream(string path, Stream stream)
        {
            throw new NotSupportedException();
        }

        public override void WriteTable(string path, BinaryWriterCallback callback)
        {
            throw new NotSupportedException();
        }

        public override void WriteData(string path, Stream stream)
        {
            throw new NotSupportedException();
        }

        public override void Commit()
        {
            throw new NotSupportedException();
        }

        public override void Delete(string path)
        {
            throw new NotSupportedException();
        }

        public override void Remove(string path)
        {
            throw new NotSupportedException();
        }

        public override void CopyTo(SessionSource target, string sourcePath, string targetPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps an entry name to a byte range of m_FileStream. Returns null for unknown names and
        /// for optional sections that are absent. Ranged sections take their length from GetMaxPos,
        /// so each ends at the next recorded start or at the end of the file.
        /// </summary>
        private Stream OpenStreamSection(string entryName, bool trackLoadedData)
        {
            switch (entryName)
            {
                case "oldindex.bin":
                    // The index entry uses the overload without a length and starts at byte 0.
                    return OpenStreamSection(m_FileStream, 0, false, trackLoadedData);

                case "oldsessiondata.bin":
                    return OpenStreamSection(m_FileStream, dataFileHeader.StartOffset, GetMaxPos(dataFileHeader.StartOffset), false, trackLoadedData);

                case "oldignoredissues.xml":
                    if (dataFileHeader.IgnoredIssuesOffset != 0)
                        return OpenStreamSection(m_FileStream, dataFileHeader.IgnoredIssuesOffset, GetMaxPos(dataFileHeader.IgnoredIssuesOffset), false, trackLoadedData);
                    return null;

                case "oldfilters.xml":
                    if (dataFileHeader.FiltersOffset == 0)
                        return null;
                    return OpenStreamSection(m_FileStream, dataFileHeader.FiltersOffset, GetMaxPos(dataFileHeader.FiltersOffset), false, trackLoadedData);
            }

            string dir = Path.GetDirectoryName(entryName);
            if (!string.IsNullOrEmpty(dir))
            {
                SnapshotEntry snapshot = FindSnapshot(dir);
                if (snapshot != null)
                {
                    switch (Path.GetFileName(entryName))
                    {
                        case "oldinstanceheap.bin":
                            // Before version 848 the heap entry is the whole file stream,
                            // positioned at HeapLength, rather than a section bounded by the next
                            // extent.
                            if (m_version < 848)
                            {
                                Stream stream = OpenStreamSection(m_FileStream, 0, false, trackLoadedData);
                                stream.Seek(snapshot.HeapLength, SeekOrigin.Begin);
                                return stream;
                            }
                            return OpenStreamSection(m_FileStream, snapshot.HeapLength, GetMaxPos(snapshot.HeapLength), false, trackLoadedData);

                        case "snapshotdata.bin":
                            return OpenStreamSection(m_FileStream, snapshot.SnapshotOffset, GetMaxPos(snapshot.SnapshotOffset), false, trackLoadedData);

                        case "resourceinstances.bin":
                            if (snapshot.ResourceLength <= 0)
                                return null;
                            return OpenStreamSection(m_FileStream, snapshot.ResourceLength, GetMaxPos(snapshot.ResourceLength), false, trackLoadedData);
                    }
                }
            }

            return null;
        }

        public override void Dispose()
        {
            // Releases the file handle once; a later call finds it null and goes straight to the
            // base Dispose.
            if (m_FileStream != null)
            {
                m_FileStream.Dispose();
                m_FileStream = null;
            }
            base.Dispose();
        }

        private List<long> m_extents;
        private FileStream m_FileStream;
        private FileHeader dataFileHeader;
        private int m_version;
        private SnapshotEntry[] m_snapshots;

        /// <summary>
        /// Holds the section start offsets read after the version. Fields absent in older versions
        /// stay 0, which callers treat as a missing section.
        /// </summary>
        private class FileHeader
        {
            internal FileHeader(SessionReader reader, int majorVersion)
            {
                m_startOffset = reader.ReadUInt32();
                m_indexOffset = reader.ReadUInt32();

                // The ignored-issues offset exists from version 855 and the filters offset from
                // version 1030.
                if (majorVersion >= 855)
                {
                    m_ignoredIssuesOffset = reader.ReadUInt32();
                }
                if (majorVersion >= 1030)
                {
                    m_filtersOffset = reader.ReadUInt32();
                }
            }

            internal FileHeader(uint startOffset, uint indexOffset, uint ignoredIssuesOffset, uint filtersOffset)
            {
                m_startOffset = startOffset;
                m_indexOffset = indexOffset;
                m_ignoredIssuesOffset = ignoredIssuesOffset;
                m_filtersOffset = filtersOffset;
            }

            internal uint StartOffset
            {
                get { return m_startOffset; }
            }

            internal uint IndexOffset
            {
                get { return m_indexOffset; }
            }

            internal uint IgnoredIssuesOffset
            {
                get { return m_ignoredIssuesOffset; }
            }

            internal uint FiltersOffset
            {
                get { return m_filtersOffset; }
            }

            internal bool IsValid
            {
                get { return m_startOffset > 0 && m_indexOffset != 0; }
            }

            private uint m_startOffset;
            private uint m_indexOffset;
            private uint m_ignoredIssuesOffset;
            private uint m_filtersOffset;
        }

        /// <summary>
        /// Per-snapshot record from the index: its id and three file offsets, kept in the order
        /// they were read.
        /// </summary>
        private class SnapshotEntry
        {
            internal SnapshotEntry(int number, long snapshotOffset, long heapLength, long resourceLength)
            {
                m_number = number;
                m_snapshotOffset = snapshotOffset;
                m_heapLength = heapLength;
                m_resourceLength = resourceLength;
            }

            internal int Number
            {
                get { return m_number; }
            }

            internal long SnapshotOffset
            {
                get { return m_snapshotOffset; }
            }

            internal long HeapLength
            {
                get { return m_heapLength; }
            }

            internal long ResourceLength
            {
                get { return m_resourceLength; }
            }

            private int m_number;
            private long m_snapshotOffset;
            private long m_heapLength;
            private long m_resourceLength;
        }
    }
}

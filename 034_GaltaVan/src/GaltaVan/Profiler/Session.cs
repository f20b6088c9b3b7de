/*
 * Reads a single-file legacy profiler session and exposes its regions as read-only virtual files,
 * named by the relative paths defined in FilePaths. Opening checks a leading format marker, reads
 * a session header and a table of snapshot headers, and collects every recorded byte offset into
 * one sorted list. Each read request maps a relative path to a start offset in the file. The
 * region's length is the distance to the next larger recorded offset, or to the end of the file.
 * Write, append, flush and delete operations throw NotSupportedException. FilePaths also builds
 * the snapshot directory and per-process paths used to name such files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    internal class OldSessionAccessor : SessionFileAccessor
    {
        private const string SnapshotPrefix = "snapshot_";

        /// <summary>
        /// The open session file, passed to every doMapFile call and held until Dispose.
        /// </summary>
        private Stream stream;

        private OldSessionHeader sessionHeader;
        private OldSnapshotHeader[] snapshotHeaders;
        /// <summary>
        /// Format version read from the file; it selects which optional fields the session and
        /// snapshot headers contain.
        /// </summary>
        private int version;
        /// <summary>
        /// Start offsets of every known region. The list is sorted once opening finishes so
        /// GetEndPosition can find the next boundary.
        /// </summary>
        private List<Int64> endPositions = new List<long>();

        internal OldSessionAccessor(string path)
        {
            // If DoOpen throws, the finally block closes the file so a failed construction does
            // not keep it open. success is set only after the whole header and snapshot table have
            // been read.
            bool success = false;
            try
            {
                this.stream = File.OpenRead(path);
                this.DoOpen();
                success = true;
            }
            finally
            {
                if (!success && this.stream != null)
                {
                    this.stream.Close();
                    this.stream = null;
                }
            }
        }

        public override bool IsOldVersion
        {
            get { return true; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        private void DoOpen()
        {
            using (BinaryContentReader reader = new BinaryContentReader(this.stream, false))
            {
                // The first four bytes must be one of the two accepted markers; any other value is
                // rejected as an unknown format.
                switch (reader.ReadInt32())
                {
                    case 0x5FB1AF44:
                    case 0x7A1288BC:
                        this.doOpenOld(reader);
                        break;

                    default:
                        throw new IOException("Invalid file format");
                }
            }

            // Snapshot headers are read after the session header because their table starts at
            // SnapshotHeadersPosition. Sorting must come last so offsets from both sources end up
            // ordered together.
            this.doReadSnapshotHeaders();
            this.endPositions.Sort();
        }

        void doOpenOld(BinaryContentReader reader)
        {
            // Two 32-bit values after the version are read and discarded, then the session header
            // follows.
            this.version = reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();

            this.sessionHeader = new OldSessionHeader(reader, this.version);
            if (!this.sessionHeader.IsValid)
                throw new IOException("Invalid session file.");

            // Optional positions are recorded only when nonzero. Zero means the region is absent,
            // which is also how GetPartCount and doOpenRead treat it.
            this.endPositions.Add(this.sessionHeader.SnapshotHeadersPosition);
            this.endPositions.Add(this.sessionHeader.SessionDataPosition);
            if (this.sessionHeader.IgnoredIssuesPosition > 0)
                this.endPositions.Add(this.sessionHeader.IgnoredIssuesPosition);
            if (this.sessionHeader.FiltersPosition > 0)
                this.endPositions.Add(this.sessionHeader.FiltersPosition);

            // One string value after the header is read and discarded.
            reader.ReadStringValue();
        }

        /// <summary>
        /// Returns a length, not a position: the distance from position to the first recorded
        /// offset strictly greater than it, or to the end of the file. With sorted offsets 100,
        /// 500, 900, position 500 yields 900 - 500 = 400, while position 900 yields stream.Length -
        /// 900. The strict comparison skips the region's own start, which is itself in the list.
        /// </summary>
        long GetEndPosition(long position)
        {
            long endPosition = stream.Length;
            for (int i = 0; i < this.endPositions.Count; i++)
            {
                if (endPositions[i] > position)
                {
                    endPosition = endPositions[i];
                    break;
                }
            }

            return endPosition - position;
        }


        void doReadSnapshotHeaders()
        {
            // The snapshot table starts at the offset given by the session header, read with a
            // plain BinaryReader.
            this.stream.Seek((long)this.sessionHeader.SnapshotHeadersPosition, SeekOrigin.Begin);

            // The reader is left undisposed: disposing a BinaryReader built this way would also
            // close this.stream, which later reads still map.
            BinaryReader reader = new BinaryReader(this.stream);

            int count = reader.ReadInt32();
            this.snapshotHeaders = new OldSnapshotHeader[count];
            for (int i = 0; i < count; i++)
            {
                // Each record begins with two strings that are read and skipped.
                reader.ReadString();
                reader.ReadString();

                int snapshotNumber = reader.ReadInt32();
                uint sessionDataPosition = reader.ReadUInt32();
                uint metaDataPosition = reader.ReadUInt32();

                uint mappingPosition = 0;

                // From version 0x359 a collection reason may follow. If the value read is not one
                // of the listed reasons, the reader steps back four bytes so those bytes are read
                // again as the next field. The reason itself is not kept either way.
                if (this.version >= 0x359)
                {
                    SnapshotCollection collReason = (SnapshotCollection)reader.ReadInt32();
                    if (collReason != SnapshotCollection.FullGC
                        && collReason != SnapshotCollection.Gen0GC
                        && collReason != SnapshotCollection.None
                        && collReason != default(SnapshotCollection)
                        && collReason != SnapshotCollection.Peak)
                    {
                        collReason = SnapshotCollection.Undefined;
                        reader.BaseStream.Seek(-4, SeekOrigin.Current);
                    }
                }

                // The mapping position is present only from version 0x290. Otherwise it stays 0,
                // which GetPartCount and doOpenRead treat as having no resource instances.
                if (this.version >= 0x290)
                {
                    mappingPosition = reader.ReadUInt32();
                }

                // One int is always skipped and a second from version 0x250. From 0x408 a flag
                // follows, and when it is true two more booleans come after it.
                reader.ReadInt32();
                if (this.version >= 0x250)
                {
                    reader.ReadInt32();
                }

                if (this.version >= 0x408)
                {
                    if (reader.ReadBoolean())
                    {
                        reader.ReadBoolean();
                        reader.ReadBoolean();
                    }
                }

                // The metadata position is stored as the header's HeaderPosition, which doOpenRead
                // uses for the instance heap file.
                var headerData = new OldSnapshotHeader(snapshotNumber,
                    sessionDataPosition, metaDataPosition, mappingPosition);

                snapshotHeaders[i] = headerData;
                // Every snapshot's offsets join the boundary list, so a neighbouring region ends
                // where the next one starts.
                this.endPositions.Add((long)sessionDataPosition);
                this.endPositions.Add((long)metaDataPosition);
                if (mappingPosition >= 0)
                    this.endPositions.Add((long)mappingPosition);
            }
        }

        /// <summary>
        /// Lengths are not known up front; null is returned for every path.
        /// </summary>
        public override long? GetLength(string relativePath)
        {
            return null;
        }

        /// <summary>
        /// Fixed session paths report one part, or zero when their optional position is 0. Other
        /// paths are resolved as "snapshot_N\\file": snapshot data and instance heap have one part,
        /// and resource instances has one only when a mapping position was read. Anything else,
        /// including OldSnapshotHeadersPath, reports zero.
        /// </summary>
        public override int GetPartCount(string relativePath)
        {
            switch (relativePath)
            {
                case FilePaths.OldSessionIndexPath:
                case FilePaths.OldSessionDataPath:
                    return 1;
                case FilePaths.OldIgnoredIssuesPath:
                    if (this.sessionHeader.IgnoredIssuesPosition == 0)
                        return 0;
                    else
                        return 1;
                case FilePaths.OldFiltersPath:
                    if (this.sessionHeader.FiltersPosition == 0)
                        return 0;
                    else
                        return 1;
            }

            string dir = Path.GetDirectoryName(relativePath);
            if (!string.IsNullOrEmpty(dir))
            {
                OldSnapshotHeader entry = this.GetSnapshotEntry(dir);
                if (entry != null)
                {
                    string file = Path.GetFileName(relativePath);
                    switch (file)
                    {
                        case FilePaths.OldInstanceHeapPath:
                        case FilePaths.SnapshotDataPath:
                            return 1;
                        case FilePaths.ResourceInstancesPath:
                            return entry.MappingPosition > 0 ? 1 : 0;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Only part 0 exists. The returned stream keeps the read lock, unlike OpenRead.
        /// </summary>
        public override Stream OpenReadPart(string relativePath, int part)
        {
            if (part > 0)
                return null;
            return this.doOpenRead(relativePath, true);
        }

        public override Stream OpenReadStreamPart(string relativePath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses the number after the "snapshot_" prefix, so "snapshot_7" finds the header whose
        /// number is 7. Returns null when the prefix is missing, the rest is not an int, or no
        /// header matches. When numbers repeat, the first in file order wins.
        /// </summary>
        OldSnapshotHeader GetSnapshotEntry(string dirName)
        {
            int number;
            if (dirName.StartsWith(SnapshotPrefix)
                && int.TryParse(dirName.Substring(SnapshotPrefix.Length), out number))
            {
                for (int i = 0; i < snapshotHeaders.Length; i++)
                {
                    if (snapshotHeaders[i].SnapShotNumber == number)
                        return snapshotHeaders[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Opens without keeping the read lock: doOpenRead releases it before returning.
        /// </summary>
        public override Stream OpenRead(string relativePath)
        {
            return this.doOpenRead(relativePath, false);
        }

        /// <summary>
        /// The five fixed names are reported as existing even when the header recorded no position
        /// for them. In a snapshot directory only the instance heap and snapshot data count;
        /// resource instances is not reported here.
        /// </summary>
        public override bool Exists(string relativePath)
        {
            switch (relativePath)
            {
                case FilePaths.OldSessionIndexPath:
                case FilePaths.OldSnapshotHeadersPath:
                case FilePaths.OldSessionDataPath:
                case FilePaths.OldIgnoredIssuesPath:
                case FilePaths.OldFiltersPath:
                    return true;
            }

            string dir = Path.GetDirectoryName(relativePath);
            if (!string.IsNullOrEmpty(dir))
            {
                OldSnapshotHeader entry = this.GetSnapshotEntry(dir);
                if (entry != null)
                {
                    string file = Path.GetFileName(relativePath);
                    if (file == FilePaths.OldInstanceHeapPath || file == FilePaths.SnapshotDataPath)
                        return true;
                }
            }

            return false;
        }

        public override void OpenWrite(string relativePath, SerializeDelegate del)
        {
            throw new NotSupportedException();
        }

        public override void OpenWrite(string relativePath, SerializeDelegateWithHeader del, SessionFileAccessor.HeaderSerializeDelegate headerSerializer)
        {
            throw new NotSupportedException();
        }

        public override void OpenWrite(string relativePath, SerializeDelegateWithHeader del)
        {
            throw new NotSupportedException();
        }

        public override void OpenWrite(string relativePath, Stream data)
        {
            throw new NotSupportedException();
        }

        public override void OpenAppend(string relativePath, SerializeDelegateAppend del)
        {
            throw new NotSupportedException();
        }

        public override void OpenAppend(string relativePath, Stream data)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override void Delete(string path)
        {
            throw new NotSupportedException();
        }

        public override void DeleteDir(string path)
        {
            throw new NotSupportedException();
        }

        public override void Append(SessionFileAccessor fromSession, string fromRelativePath, string toRelativePath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Acquires a read lock, maps the requested region of the file and returns the mapped
        /// stream. It returns null when the path is unknown or its optional region is absent. The
        /// finally block releases the lock unless keepLockOnSuccess is set and a stream was
        /// produced; in that case the lock was handed to doMapFile along with the stream. Each
        /// return assigns stream so the finally block can see whether mapping succeeded.
        /// </summary>
        private Stream doOpenRead(string relativePath, bool keepLockOnSuccess)
        {
            Stream stream = null;

            AcquiredSlimReadLock readLock = this.AcquireLock();
            try
            {
                switch (relativePath)
                {
                    case FilePaths.OldSessionIndexPath:
                        // The index path maps from offset 0 using the overload without an explicit
                        // length.
                        return stream = doMapFile(this.stream, 0, false, keepLockOnSuccess, readLock);
                    case FilePaths.OldSessionDataPath:
                        // The region's length comes from GetEndPosition, the span up to the next
                        // recorded boundary.
                        return stream = doMapFile(this.stream, (long)this.sessionHeader.SessionDataPosition, GetEndPosition(this.sessionHeader.SessionDataPosition), false, keepLockOnSuccess, readLock);
                    case FilePaths.OldIgnoredIssuesPath:
                        if (this.sessionHeader.IgnoredIssuesPosition != 0)
                            return stream = doMapFile(this.stream, (long)this.sessionHeader.IgnoredIssuesPosition, GetEndPosition(this.sessionHeader.IgnoredIssuesPosition), false, keepLockOnSuccess, readLock);
                        break;
                    case FilePaths.OldFiltersPath:
                        if (this.sessionHeader.FiltersPosition == 0)
                            break;
                        return stream = doMapFile(this.stream, (long)this.sessionHeader.FiltersPosition, GetEndPosition(this.sessionHeader.FiltersPosition), false, keepLockOnSuccess, readLock);
                }

                string dir = Path.GetDirectoryName(relativePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    OldSnapshotHeader entry = this.GetSnapshotEntry(dir);
                    if (entry != null)
                    {
                        string file = Path.GetFileName(relativePath);
                        switch (file)
                        {
                            case FilePaths.OldInstanceHeapPath:
                                // Below version 0x350 the instance heap is mapped from the start
                                // of the file and then positioned at the header offset. Later
                                // versions map only the region beginning at that offset.
                                if (this.version < 0x350)
                                {
                                    stream = doMapFile(this.stream, 0, false, keepLockOnSuccess, readLock);
                                    stream.Seek(entry.HeaderPosition, SeekOrigin.Begin);
                                    return stream;
                                }
                                else
                                    return stream = doMapFile(this.stream, (long)entry.HeaderPosition, GetEndPosition(entry.HeaderPosition), false, keepLockOnSuccess, readLock);
                            case FilePaths.SnapshotDataPath:
                                return stream = doMapFile(this.stream, (long)entry.SessionDataPosition, GetEndPosition(entry.SessionDataPosition), false, keepLockOnSuccess, readLock);
                            case FilePaths.ResourceInstancesPath:
                                if (entry.MappingPosition > 0)
                                    return stream = doMapFile(this.stream, (long)entry.MappingPosition, GetEndPosition(entry.MappingPosition), false, keepLockOnSuccess, readLock);
                                else
                                {
                                    return null;
                                }
                        }
                    }
                }

                return null;
            }
            finally
            {
                if (!keepLockOnSuccess || stream == null)
                    readLock.Dispose();
            }
        }

        /// <summary>
        /// Closes the file and clears the field so a repeated call skips it here, then lets the
        /// base class release its own resources.
        /// </summary>
        public override void Dispose()
        {
            if (this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Offsets of the session's top-level regions, read from the file in a version-dependent
        /// layout.
        /// </summary>
        private class OldSessionHeader
        {
            private uint sessionDataPostion;
            private uint headersPos;
            private uint ignoredIssuesPos;
            private uint filtersPos;

            /// <summary>
            /// Reads the session data and snapshot table offsets, then ignored issues from version
            /// 0x357 and filters from 0x406. A field absent in the file's version stays 0.
            /// </summary>
            internal OldSessionHeader(BinaryContentReader reader, int version)
            {
                this.sessionDataPostion = reader.ReadUInt32();
                this.headersPos = reader.ReadUInt32();
                if (version >= 0x357)
                    this.ignoredIssuesPos = reader.ReadUInt32();
                if (version >= 0x406)
                    this.filtersPos = reader.ReadUInt32();
            }

            internal OldSessionHeader(uint sessionDataPostion, uint headersPos, uint ignoredIssuesPos, uint filtersPos)
            {
                this.sessionDataPostion = sessionDataPostion;
                this.headersPos = headersPos;
                this.ignoredIssuesPos = ignoredIssuesPos;
                this.filtersPos = filtersPos;
            }

            internal uint SessionDataPosition
            {
                get { return sessionDataPostion; }
            }

            internal uint SnapshotHeadersPosition
            {
                get { return headersPos; }
            }

            internal uint IgnoredIssuesPosition
            {
                get { return ignoredIssuesPos; }
            }

            internal uint FiltersPosition
            {
                get { return filtersPos; }
            }

            /// <summary>
            /// A header is usable only when both the session data and the snapshot table offsets
            /// are nonzero.
            /// </summary>
            internal bool IsValid
            {
                get
                {
                    return this.sessionDataPostion > 0 && this.headersPos != 0;
                }
            }

        }

        /// <summary>
        /// Location of one snapshot's regions; the 32-bit offsets read from the file are held as
        /// long.
        /// </summary>
        private class OldSnapshotHeader
        {
            private int snapshotNumber;

            private long sessionDataPosition;
            private long headerPosition;
            private long theMappingPosition;

            public OldSnapshotHeader(int snapshotNumber,
                long sessionDataPosition, long headerPosition, long mappingPosition)
            {
                this.snapshotNumber = snapshotNumber;
                this.sessionDataPosition = sessionDataPosition;
                this.headerPosition = headerPosition;
                this.theMappingPosition = mappingPosition;
            }

            public long SessionDataPosition
            {
                get { return sessionDataPosition; }
            }

            public long HeaderPosition
            {
                get { return headerPosition; }
            }

            public long MappingPosition
            {
                get { return theMappingPosition; }
            }

            public int SnapShotNumber
            {
                get { return snapshotNumber; }
            }

        }
    }

    /// <summary>
    /// Relative names of the virtual files a session holds, plus helpers that build snapshot
    /// directories and per-process paths.
    /// </summary>
    internal static class FilePaths
    {
        #region Common files

        internal const string SessionIndexPath = "index.xml";

        #endregion Common files

        #region Live mode files

        #region Session files

        /// <summary>
        /// File path for meta data.
        /// </summary>
        private const string MetadataPath = "metadata.bin";
        /// <summary>
        /// File path format for meta data (process part). 
        /// </summary>
        private const string MetadataProcessDirFormat = "process_{0}\\metadata.bin";

        internal const string RealtimeLayoutPath = "realtimelayout.xml";
        private const string RealtimeDataPath = "realtimedata.bin";
        private const string RealtimeDataProcessDirFormat = "process_{0}\\realtimedata.bin";

        internal const string CollectedPerfCountersPath = "collectedperfcounters.xml";

        internal const string PerfCounterBuffersPath = "perfcounterbuffers.bin";

        /// <summary>
        /// File path for heap utilization storage.
        /// </summary>
        private const string HeapUtilizationPath = "heaputilization.bin";
        /// <summary>
        /// File path for heap utilization storage.
        /// </summary>
        private const string HeapUtilizationProcessDirFormat = "process_{0}\\heaputilization.bin";

        /// <summary>
        /// File path for memory leak detection.
        /// </summary>
        private const string MemoryLeaksPath = "memoryleaks.bin";
        /// <summary>
        /// File path for memory leak detection.
        /// </summary>
        private const string MemoryLeaksProcessDirFormat = "process_{0}\\memoryleaks.bin";

        #endregion Session files

        #region Snapshot files

        internal const string IgnoredIssuesPath = "ignoredissues.xml";
        internal const string FiltersPath = "filters.xml";

        internal const string TypesPresentationDataPath = "typespresentationdata.xml";

        internal const string SnapshotDataPath = "snapshotdata.bin";

        internal const string CompactInstanceHeapPath = "compactinstanceheap.bin";
        internal const string InstanceIdsPath = "instanceids.bin";
        internal const string CorrectedGenerationsPath = "correctedgenerations.bin";

        internal const string PeakInstancesPath = "peakinstances.bin";
        internal const string DuplicatesPath = "duplicates.bin";
        internal const string Duplicates2Path = "duplicates2.bin";
        internal const string DuplicatesSizesPath = "duplicatessizes.bin";
        internal const string TypesHeldSizesFormat = "typesheldsizes-{0}-{1}.bin";
        internal const string CachedHeldSizesFormat = "cachedheldsizes-{0}-{1}.bin";

        internal const string StaticFieldValuesPath = "staticfieldvalues.bin";
        internal const string RootsAndReferencesPath = "rootsandreferences.bin";
        internal const string VeryLargeInstancesPath = "verylargeinstances.bin";
        internal const string DelegateMethodsPath = "delegatemethods.bin";

        internal const string InstanceDataPath = "instancedata.bin";

        internal const string ResourceInstancesPath = "resourceinstances.bin";
        #endregion Snapshot files

        #endregion Live files

        #region Old session files

        internal const string OldSessionIndexPath = "oldindex.bin";
        internal const string OldSnapshotHeadersPath = "oldsnapshotheaders.bin";
        internal const string OldSessionDataPath = "oldsessiondata.bin";
        internal const string OldIgnoredIssuesPath = "oldignoredissues.xml";
        internal const string OldFiltersPath = "oldfilters.xml";
        internal const string OldInstanceHeapPath = "oldinstanceheap.bin";

        #endregion Old session files


        internal static string SnapshotDirFormat(ProcessSnapshotData data)
        {
            return SnapshotDirFormat(data.Header);
        }

        /// <summary>
        /// From session version 1280 snapshots are split per process, so snapshot 3 of process id
        /// value 2 gives "snapshot_3\\process_2\\". Earlier versions have one directory per
        /// snapshot, such as "snapshot_3\\", and accept only the main process; any other process id
        /// throws IOException.
        /// </summary>
        internal static string SnapshotDirFormat(ProcessSnapshotHeader data)
        {
            if (data.Snapshot.SessionFile.VersionNo >= 1280)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "snapshot_{0}\\process_{1}\\",
                    data.Snapshot.SnapShotNumber, data.ProcessId.ToValue());
            else if (data.ProcessId != ProfilerSession.MainProcessId)
                throw new IOException("Invalid session file.");
            else
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "snapshot_{0}\\",
                    data.Snapshot.SnapShotNumber);
        }

        /// <summary>
        /// Builds the same directory as SnapshotDirFormat and appends fileName. For a pre-1280
        /// session, snapshot 3 and SnapshotDataPath give "snapshot_3\\snapshotdata.bin", the form
        /// OldSessionAccessor resolves through its snapshot prefix.
        /// </summary>
        internal static string GetFilePath(ProcessSnapshotHeader header, string fileName)
        {
            string dirBase;

            if (header.Snapshot.SessionFile.VersionNo >= 1280)
                dirBase = string.Format(System.Globalization.CultureInfo.InvariantCulture, "snapshot_{0}\\process_{1}\\",
                    header.Snapshot.SnapShotNumber, header.ProcessId.ToValue());
            else if (header.ProcessId != ProfilerSession.MainProcessId)
                throw new IOException("Invalid session file.");
            else
                dirBase = string.Format(System.Globalization.CultureInfo.InvariantCulture, "snapshot_{0}\\",
                    header.Snapshot.SnapShotNumber);

            return dirBase + fileName;
        }

        /// <summary>
        /// In a multi-process session each process gets its own subdirectory, so process id value 4
        /// gives "process_4\\metadata.bin"; otherwise the single root file is used. The three
        /// helpers below follow the same rule.
        /// </summary>
        internal static string MetadataPart(SessionProcessId processId, bool multiProcess)
        {
            if (multiProcess)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, MetadataProcessDirFormat, processId.ToValue());
            else
                return MetadataPath;
        }

        internal static string RealtimeDataPart(SessionProcessId processId, bool multiProcess)
        {
            if (multiProcess)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, RealtimeDataProcessDirFormat, processId.ToValue());
            else
                return RealtimeDataPath;
        }

        internal static string HeapUtilizationPart(SessionProcessId processId, bool multiProcess)
        {
            if (multiProcess)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, HeapUtilizationProcessDirFormat, processId.ToValue());
            else
                return HeapUtilizationPath;
        }

        internal static string MemoryLeaksPart(SessionProcessId processId, bool multiProcess)
        {
            if (multiProcess)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, MemoryLeaksProcessDirFormat, processId.ToValue());
            else
                return MemoryLeaksPath;
        }
    }
}

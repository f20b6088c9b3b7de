/*
 * Describes the data streams of a profiling session in three serializable groups: full streams
 * with unique names, incremental streams grouped by name, and snapshot streams grouped by snapshot
 * number and split into full and delta lists. Every Add method stamps the new stream descriptor
 * with the instance's current SyncChangeCount. Merge combines two descriptions into a new instance
 * that takes the other side's change count, and GetFromChangeCount extracts only the streams
 * stamped at or after a given count. The group lists stay null until something is added, and every
 * reader checks for null before walking them.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote
{
    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.profilervendor.example/memprofiler")]
    public class SessionSyncStreamsInfo
    {
        /// <summary>
        /// The count is applied to every stream added afterwards, so set it before calling the Add
        /// methods.
        /// </summary>
        public SessionSyncStreamsInfo(int syncChangeCount)
        {
            this.SyncChangeCount = syncChangeCount;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null list is left out of the serialized data, which is
        /// why the lists are created only on first use.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public List<SessionStreamInfo> FullStreams { get; set; }

        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public List<IncrementalStreamInfo> IncrementalStreams { get; set; }

        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public List<SnapshotStreamsInfo> SnapshotStreams { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SyncChangeCount { get; set; }

        public void AddSnapshotStream(int snapshotNo, string name, bool isDelta)
        {
            if (this.SnapshotStreams == null)
                this.SnapshotStreams = new List<SnapshotStreamsInfo>();

            // Streams for one snapshot number share a single group; a second call with the same
            // number adds to the existing group.
            SnapshotStreamsInfo snapshotStream = SnapshotStreams.Find(ss => ss.SnapshotNo == snapshotNo);
            if (snapshotStream == null)
            {
                snapshotStream = new SnapshotStreamsInfo { SnapshotNo = snapshotNo };
                SnapshotStreams.Add(snapshotStream);
            }

            // Snapshot streams are never flagged as real-time.
            snapshotStream.AddStream(new SessionStreamInfo(name, this.SyncChangeCount, false), isDelta);
        }
        public void AddIncrementalStream(string name)
        {
            if (this.IncrementalStreams == null)
                this.IncrementalStreams = new List<IncrementalStreamInfo>();

            // Incremental streams with the same name accumulate in one group, one descriptor per
            // call, and duplicates are not checked.
            IncrementalStreamInfo inc = IncrementalStreams.Find(si => si.Name == name);
            if (inc == null)
            {
                inc = new IncrementalStreamInfo(name);
                IncrementalStreams.Add(inc);
            }

            inc.AddStream(new SessionStreamInfo(name, this.SyncChangeCount, false));
        }

        public void AddFullStream(string name, bool isRealTime)
        {
            if (this.FullStreams == null)
                this.FullStreams = new List<SessionStreamInfo>();

            // Full stream names must be unique within this instance; a repeated name throws rather
            // than replacing the first entry.
            SessionStreamInfo fs = FullStreams.Find(s => s.Name == name);
            if(fs != null )
                throw new ArgumentException("A full stream with the same name has already been addded.");

            this.FullStreams.Add(new SessionStreamInfo(name, this.SyncChangeCount, isRealTime));
        }

        /// <summary>
        /// A lazy iterator that flattens all three groups in this order: full streams, then
        /// incremental streams group by group, then each snapshot's full streams followed by its
        /// delta streams. Null lists at any level are skipped.
        /// </summary>
        public IEnumerable<SessionStreamInfo> AllStreams
        {
            get
            {
                if( this.FullStreams != null )
                {
                    foreach( var stream in this.FullStreams )
                    {
                        yield return stream;
                    }
                }

                if (this.IncrementalStreams != null)
                {
                    foreach (var incStreams in this.IncrementalStreams)
                    {
                        if (incStreams.IncrementalStreams != null)
                        {
                            foreach (var stream in incStreams.IncrementalStreams)
                            {
                                yield return stream;
                            }
                        }
                    }
                }

                if (this.SnapshotStreams != null)
                {
                    foreach (var snapshotStreams in this.SnapshotStreams)
                    {
                        if (snapshotStreams.FullStreams != null)
                        {
                            foreach (var stream in snapshotStreams.FullStreams)
                            {
                                yield return stream;
                            }
                        }

                        if (snapshotStreams.DeltaStreams != null)
                        {
                            foreach (var stream in snapshotStreams.DeltaStreams)
                            {
                                yield return stream;
                            }
                        }
                    }
                }
            }
        }

        public SessionSyncStreamsInfo Merge(SessionSyncStreamsInfo other, ILogger logger)
        {
            // A null argument returns this same instance, not a copy.
            if (other == null)
                return this;

            // A full stream may be replaced by a newer version.
            var fullStreams = MergeFullStreams(this.FullStreams, other.FullStreams, logger);

            // We can only add incremental streams.
            // A reset will be implemented using new snapshots.
            List<IncrementalStreamInfo> incrementalStreams = 
                this.IncrementalStreams != null
                ? new List<IncrementalStreamInfo>(this.IncrementalStreams)
                : new List<IncrementalStreamInfo>();

            // A snapshot stream may be replaced by a newer version.
            List<SnapshotStreamsInfo> snapshotStreams
                = this.SnapshotStreams != null
                ? new List<SnapshotStreamsInfo>(this.SnapshotStreams)
                : new List<SnapshotStreamsInfo>();

            if (other.IncrementalStreams != null)
            {
                foreach (IncrementalStreamInfo incrementalStream in other.IncrementalStreams)
                {
                    int index = incrementalStreams.FindIndex(incStream => incStream.Name == incrementalStream.Name);
                    if (index < 0)
                    {
                        // An unknown name gets an empty group appended, so the merge below runs
                        // the same way for new and existing names.
                        index = incrementalStreams.Count;
                        incrementalStreams.Add(new IncrementalStreamInfo(incrementalStream.Name));
                    }

                    var currIncrementalStreams = incrementalStreams[index];
                    var newIncrementalStreams = new IncrementalStreamInfo(currIncrementalStreams.Name);
                    newIncrementalStreams.IncrementalStreams = MergeIncrementalStreams(
                        currIncrementalStreams.IncrementalStreams,
                        incrementalStream.IncrementalStreams, logger);

                    // The group is swapped for a new object instead of changing the shared one, so
                    // the IncrementalStreamInfo still held by this instance keeps its old list.
                    incrementalStreams[index] = newIncrementalStreams;
                }
            }

            if (other.SnapshotStreams != null)
            {
                foreach (SnapshotStreamsInfo snapshotStreamsInfo in other.SnapshotStreams)
                {
                    // Snapshot groups are matched by SnapshotNo only; a new number gets an empty
                    // group first, like the incremental case above.
                    int index = snapshotStreams.FindIndex(ss => ss.SnapshotNo == snapshotStreamsInfo.SnapshotNo);
                    if (index < 0)
                    {
                        index = snapshotStreams.Count;
                        snapshotStreams.Add(new SnapshotStreamsInfo { SnapshotNo = snapshotStreamsInfo.SnapshotNo });
                    }

                    var currSnapshotStreams = snapshotStreams[index];
                    var newSnapshotStreams = new SnapshotStreamsInfo
                    {
                        SnapshotNo = currSnapshotStreams.SnapshotNo,
                        FullStreams = MergeFullStreams(currSnapshotStreams.FullStreams, snapshotStreamsInfo.FullStreams, logger),
                        DeltaStreams = MergeFullStreams(currSnapshotStreams.DeltaStreams, snapshotStreamsInfo.DeltaStreams, logger)
                    };

                    snapshotStreams[index] = newSnapshotStreams;
                }
            }

            // The result takes the other side's change count instead of the larger of the two: if
            // this is 10 and other is 12, the result is 12, and if other is 8, the result is 8.
            return new SessionSyncStreamsInfo(other.SyncChangeCount)
            {
                FullStreams = fullStreams,
                IncrementalStreams = incrementalStreams,
                SnapshotStreams = snapshotStreams
            };
        }

        /// <summary>
        /// Starts from a copy of the current list and matches incoming streams by name: a match is
        /// replaced in place, and anything else is appended. For example, current [A(id1), B]
        /// merged with new [A(id2), C] gives [A(id2), B, C]. Either argument may be null.
        /// </summary>
        static List<SessionStreamInfo> MergeFullStreams(IList<SessionStreamInfo> currStreams, IList<SessionStreamInfo> newStreams, ILogger logger)
        {
            var fullStreams = new List<SessionStreamInfo>();

            if( currStreams != null )
                fullStreams.AddRange(currStreams);

            if (newStreams != null)
            {
                foreach (var newStream in newStreams)
                {
                    int index = fullStreams.FindIndex(fs => fs.Name == newStream.Name);
                    if (index >= 0)
                    {
                        // A stream with the same name is replaced even when its Id is unchanged;
                        // only a changed Id gets logged.
                        if (fullStreams[index].Id != newStream.Id)
                            logger?.Info($"Full stream replace in MergeFullStreams: ({newStream}), ({fullStreams[index]}).");

                        // Replace
                        fullStreams[index] = newStream;
                    }
                    else
                    {
                        logger?.Info($"Full stream added in MergeFullStreams: ({newStream}).");
                        fullStreams.Add(newStream);
                    }
                }
            }
            return fullStreams;
        }

        /// <summary>
        /// Matches incoming streams by SyncChangeCount instead of by name, because all streams in
        /// one group share a name. An unmatched stream is appended, and a match must carry the same
        /// Id or the merge throws. The result is sorted by change count: current [3, 7] merged with
        /// new [5, 7 (same Id)] gives [3, 5, 7].
        /// </summary>
        static List<SessionStreamInfo> MergeIncrementalStreams(List<SessionStreamInfo> currStreams,
            List<SessionStreamInfo> newStreams, ILogger logger)
        {
            var incrementalStreams = new List<SessionStreamInfo>();

            if (currStreams != null)
                incrementalStreams.AddRange(currStreams);

            if (newStreams != null)
            {
                foreach (var newStream in newStreams)
                {
                    var currStream = incrementalStreams.Find(s => s.SyncChangeCount == newStream.SyncChangeCount);
                    if (currStream == null)
                    {
                        logger?.Info($"Incremental stream added in MergeIncrementalStreams: ({newStream}).");
                        incrementalStreams.Add(newStream);
                    }
                    else
                    {
                        if (currStream.Id != newStream.Id)
                            throw new InvalidOperationException("An incremental stream cannot be replaced.");

                        // If the snapshot was uploaded later the available flag is updated.
                        if (!currStream.IsAvailable && newStream.IsAvailable)
                        {
                            logger?.Info($"Stream made available in MergeIncrementalStreams ({currStream})");
                            // The flag is set on the existing descriptor object, which the source
                            // instance's list also references, so that list sees the change too.
                            currStream.IsAvailable = true;
                        }
                    }
                }
            }

            // Sorting keeps each group in change-count order regardless of the order in which
            // streams arrived.
            incrementalStreams.Sort((s1, s2) => s1.SyncChangeCount.CompareTo(s2.SyncChangeCount));

            return incrementalStreams;
        }

        /// <summary>
        /// Returns a new instance with the same change count that holds only the descriptors whose
        /// SyncChangeCount is at or above knownChangeCount. With knownChangeCount 5, streams
        /// stamped 5 and 7 are kept and one stamped 4 is dropped. The descriptor objects are shared
        /// with this instance, not copied. Empty groups and lists stay null, so they are left out
        /// when serialized.
        /// </summary>
        public SessionSyncStreamsInfo GetFromChangeCount(int knownChangeCount)
        {
            SessionSyncStreamsInfo result = new SessionSyncStreamsInfo(this.SyncChangeCount);
            if (this.FullStreams != null)
            {
                // Full streams are sent if changed, even though the changeCount is smaller. 
                var newStreams = new List<SessionStreamInfo>();
                foreach (var stream in this.FullStreams)
                {
                    // A full stream replaced by Merge carries the count it was stamped with, so
                    // the test is on that stamp and not on when the name first appeared.
                    if (stream.SyncChangeCount >= knownChangeCount)
                        newStreams.Add(stream);
                }

                if (newStreams.Count > 0)
                    result.FullStreams = newStreams;
            }

            if (this.SnapshotStreams != null)
            {
                // Snapshot streams are sent only if newer that changeCount
                var newStreams = new List<SnapshotStreamsInfo>();
                foreach (var stream in this.SnapshotStreams)
                {
                    var full = new List<SessionStreamInfo>();
                    if (stream.FullStreams != null)
                    {
                        foreach( var subStream in stream.FullStreams )
                        {
                            if (subStream.SyncChangeCount >= knownChangeCount)
                                full.Add(subStream);
                        }
                    }

                    var delta = new List<SessionStreamInfo>();
                    if (stream.DeltaStreams != null)
                    {
                        foreach (var subStream in stream.DeltaStreams)
                        {
                            if (subStream.SyncChangeCount >= knownChangeCount)
                                delta.Add(subStream);
                        }
                    }

                    // A snapshot is included only if at least one of its full or delta streams
                    // passes the filter, and any list left empty stays null in the copy.
                    if( full.Count > 0 || delta.Count > 0)
                    {
                        var newStream = new SnapshotStreamsInfo();
                        newStream.SnapshotNo = stream.SnapshotNo;
                        if( full.Count > 0 )
                            newStream.FullStreams = full;
                        if( delta.Count > 0)
                            newStream.DeltaStreams = delta;
                        
                        newStreams.Add(newStream);
                    }
                }

                if (newStreams.Count > 0)
                    result.SnapshotStreams = newStreams;
            }

            if (this.IncrementalStreams != null)
            {
                var incrementalStreams = new List<IncrementalStreamInfo>();

                foreach (var stream in this.IncrementalStreams)
                {
                    var newStreams = new List<SessionStreamInfo>();
                    foreach (var innerStream in stream.IncrementalStreams)
                    {
                        if (innerStream.SyncChangeCount >= knownChangeCount)
                        {
                            newStreams.Add(innerStream);
                        }
                    }

                    // Groups with no stream at or above the count are dropped entirely.
                    if (newStreams.Count > 0)
                    {
                        var newIncrementalStream = new IncrementalStreamInfo(stream.Name);
                        newIncrementalStream.IncrementalStreams = newStreams;
                        incrementalStreams.Add(newIncrementalStream);
                    }
                }

                if (incrementalStreams.Count > 0)
                    result.IncrementalStreams = incrementalStreams;

            }
            return result;
        }
    }

    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.profilervendor.example/memprofiler")]
    public class IncrementalStreamInfo
    {
        /// <summary>
        /// The stream list stays null until AddStream or a merge fills it.
        /// </summary>
        public IncrementalStreamInfo(string name)
        {
            this.Name = name;
        }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<SessionStreamInfo> IncrementalStreams { get; set; }

        /// <summary>
        /// Appends without checking for duplicates; Merge's MergeIncrementalStreams is where
        /// duplicate change counts are detected.
        /// </summary>
        internal void AddStream( SessionStreamInfo sessionStreamInfo)
        {
            if (this.IncrementalStreams == null)
                this.IncrementalStreams = new List<SessionStreamInfo>();

            this.IncrementalStreams.Add(sessionStreamInfo);
        }
    }

    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.profilervendor.example/memprofiler")]
    public class SnapshotStreamsInfo
    {
        public SnapshotStreamsInfo()
        {
        }

        [System.Runtime.Serialization.DataMember]
        public int SnapshotNo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<SessionStreamInfo> FullStreams { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<SessionStreamInfo> DeltaStreams { get; set; }

        /// <summary>
        /// isDelta chooses the list, and each list is created on its first use.
        /// </summary>
        public void AddStream( SessionStreamInfo streamInfo, bool isDelta)
        {
            if( isDelta)
            {
                if (this.DeltaStreams == null)
                    this.DeltaStreams = new List<SessionStreamInfo>();

                this.DeltaStreams.Add(streamInfo);
            }
            else
            {
                if (this.FullStreams == null)
                    this.FullStreams = new List<SessionStreamInfo>();

                this.FullStreams.Add(streamInfo);
            }
        }
    }

    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.profilervendor.example/memprofiler")]
    public class SessionStreamInfo
    {
        /// <summary>
        /// Every construction gets a new Guid, so two descriptors with equal name and change count
        /// still differ by Id, which the merge methods compare. The data contract serializer does
        /// not run this constructor, so a deserialized instance takes its Id from the serialized
        /// data.
        /// </summary>
        public SessionStreamInfo(string name, int syncChangeCount, bool isRealTime)
        {
            this.Id = Guid.NewGuid();
            this.Name = name;
            this.SyncChangeCount = syncChangeCount;
            this.IsRealTime = isRealTime;
        }

        [System.Runtime.Serialization.DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Starts false; MergeIncrementalStreams can later raise it to true but never lowers it.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsAvailable { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SyncChangeCount { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long StreamSize { get; set; }

        [System.Runtime.Serialization.DataMember]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsRealTime { get; set; }

        public override string ToString()
        {
            // The log messages in the merge methods use this text to identify a stream.
            return $"Id: {this.Id.ToString()}, {this.Name}, cc: {this.SyncChangeCount}, s: {this.StreamSize}, a: {this.IsAvailable}, rt: {this.IsRealTime}";
        }
    }
}

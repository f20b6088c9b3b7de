/*
 * Defines the data-contract types passed to and from a remote profiling agent: agent info, async
 * operation tokens, service ids, credentials, session state, and session sync data. RemoteAsyncOp
 * and ServiceId take their identity from a random Guid that is serialized with them, so equality
 * compares that Guid. StandardCredentialsProvider holds one fixed set of credentials and declines
 * to return it again once it is reported as failed. SessionSyncData keeps a change count beside
 * each part. Merge folds a newer instance into an older one part by part, and GetFromChangeCount
 * copies out only the parts whose count reaches a given value.
 */
using System;

namespace GaltaVan.Profiler.Remote
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler.Remote.Client;
    using System.Runtime.Serialization;

    /// <summary>
    /// Setters are private, so after construction only the serializer assigns these members when
    /// reading a serialized instance.
    /// </summary>
    [DataContract]
    public class RemoteAgentInfo
    {
        public RemoteAgentInfo(Guid agentId, string name)
        {
            this.AgentId = agentId;
            this.Name = name;
        }

        [DataMember]
        public Guid AgentId { get; private set; }

        [DataMember]
        public string Name { get; private set; }
    }

    [DataContract]
    public class RemoteAsyncOp : IEquatable<RemoteAsyncOp>
    {
        /// <summary>
        /// The id is fixed when the object is created and serialized as a member, so a deserialized
        /// copy carries the same id and compares equal to the instance it came from.
        /// </summary>
        [DataMember]
        private readonly Guid id = Guid.NewGuid();

        public RemoteAsyncOp()
        {
        }

        /// <summary>
        /// Equality uses only the id. A null argument, or an object that is not a RemoteAsyncOp,
        /// gives false.
        /// </summary>
        public bool Equals(RemoteAsyncOp? other)
        {
            return other != null && this.id == other.id;
        }

        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as RemoteAsyncOp);
        }
    }

    /// <summary>
    /// Adds no members of its own. KnownType registers SessionSyncData with the serializer for this
    /// contract.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Profiler.Remote.SessionSyncData))]
    public class RemoteAsyncOp<TResult> : RemoteAsyncOp
    {
        public RemoteAsyncOp()
        {
        }
    }

    public class StandardCredentialsProvider : IRemoteProfilingCredentialsProvider
    {
        private readonly RemoteProfilingCredentials? credentials;

        public StandardCredentialsProvider(RemoteProfilingCredentials credentials)
        {
            this.credentials = credentials;
        }

        public RemoteProfilingCredentials? Credentials => this.credentials;

        /// <summary>
        /// False when there are no credentials or the user name is empty, as it is for credentials
        /// built with the type-only constructor.
        /// </summary>
        public bool HasCredentials => !string.IsNullOrEmpty(this.Credentials?.UserName);

        /// <summary>
        /// Compares references, not values. When the failed object is the stored one, null is
        /// returned because there is nothing else to offer. Any other value, including null, gets
        /// the stored credentials back.
        /// </summary>
        public RemoteProfilingCredentials? GetCredentials(RemoteProfilingCredentials? failedCredentials, RemoteConnectionErrorType failedCredentialsError)
        {
            if (!ReferenceEquals(failedCredentials, this.Credentials))
                return this.Credentials;

            return null;
        }
    }

    public class RemoteProfilingCredentials
    {
        private RemoteCredentialsType type;
        private string? userName;
        private string password;

        /// <summary>
        /// User name and password are both set to empty strings, so neither is null after this
        /// constructor.
        /// </summary>
        public RemoteProfilingCredentials(RemoteCredentialsType type)
        {
            this.Type = type;
            this.UserName = string.Empty;
            this.Password = string.Empty;
        }

        /// <summary>
        /// Null arguments are replaced with empty strings, so both properties stay non-null after
        /// this constructor as well.
        /// </summary>
        public RemoteProfilingCredentials(string userName, string password)
        {
            this.Type = RemoteCredentialsType.UserName;

            this.UserName = userName ?? string.Empty;
            this.Password = password ?? string.Empty;
        }

        public RemoteCredentialsType Type { get => this.type; private set => this.type = value; }

        public string? UserName { get => this.userName; private set => this.userName = value; }

        public string? Password { get => this.password; private set => this.password = value; }
    }

    /// <summary>
    /// Equals, both operators and GetHashCode all use only the wrapped Guid. NewId is the only
    /// shown way to create a fresh value.
    /// </summary>
    [DataContract]
    public struct ServiceId : IEquatable<ServiceId>
    {
        [DataMember]
        private Guid id;

        private ServiceId(Guid id)
        {
            this.id = id;
        }

        internal static ServiceId NewId()
        {
            return new ServiceId(Guid.NewGuid());
        }

        public bool Equals(ServiceId other)
        {
            return this.id == other.id;
        }

        public static bool operator ==(ServiceId op1, ServiceId op2)
        {
            return op1.id == op2.id;
        }

        public static bool operator !=(ServiceId op1, ServiceId op2)
        {
            return op1.id != op2.id;
        }

        public override bool Equals(object? obj)
        {
            // A null or boxed value of another type gives false before the unboxing cast runs.
            return obj is ServiceId && this.Equals((ServiceId)obj);
        }

        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

    }

    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class SessionStateInfo
    {
        public SessionStateInfo()
        {
        }

        /// <summary>
        /// With EmitDefaultValue false, a member holding its default value is left out of the
        /// serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.NetMemProfiler.Core.Serialization.ActiveSessionState State { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.NetMemProfiler.Core.Serialization.ProcessInfo? ProfiledProcess { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.NetMemProfiler.Core.Serialization.ProfilerStopReason StopReason { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string? StopMessage { get; set; }
    }

    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class SessionSyncData
    {
        /// <summary>
        /// Only the session and overall count are set here. Every part starts null with a change
        /// count of zero until assigned.
        /// </summary>
        public SessionSyncData(SessionId sessionId, int syncChangeCount)
        {
            SessionId = sessionId;
            this.SyncChangeCount = syncChangeCount;
        }

        [DataMember]
        public SessionId SessionId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.NetMemProfiler.Core.Serialization.SessionFileHeader? Header { get; set; }

        /// <summary>
        /// Paired with Header. Merge and GetFromChangeCount read it to decide whether Header is
        /// carried over.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int HeaderChangeCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public SessionStateInfo? StateInfo { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int StateInfoChangeCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.NetMemProfiler.Core.Serialization.ProfileProcessStartInfo[]? StartInfos { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int StartInfoChangeCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.NetMemProfiler.Core.Serialization.SessionSettings? Settings { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int SettingsChangeCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public SessionSyncStreamsInfo? StreamsInfo { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public PeakSnapshotInfo[]? PeakSnapshots { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int PeakSnapshotChangeCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GaltaVan.Profiler.RealTime.PerfCounters.CollectedPerformanceCounterData? CollectedPerfCounters { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int PerfCountersChangeCount { get; set; }

        /// <summary>
        /// Gets the latest change count.
        /// </summary>
        [DataMember]
        public int SyncChangeCount { get; set; }

        /// <summary>
        /// Returns this unchanged when other is not newer. Otherwise it returns a new instance with
        /// other's session and count. Header, StateInfo, StartInfos and Settings come from other
        /// whenever other has them, along with their counts, and otherwise stay as they are here.
        /// Peak snapshots and perf counters instead follow the higher change count, and a tie keeps
        /// this side. For example, if this is at 5 and other at 3, this side's snapshots and 5 are
        /// kept.
        /// </summary>
        public SessionSyncData Merge(SessionSyncData other, ILogger logger)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // Merging data from two different sessions throws.
            if (this.SessionId != other.SessionId)
                throw new InvalidOperationException();

            // Equal counts are also ignored. For example, if both are at 7, this instance is
            // returned as is.
            if (this.SyncChangeCount >= other.SyncChangeCount)
            {
                logger?.Info("Merge with old data ignored.");
                return this;
            }

            logger?.Info("Merging (" + this + ") with (" + other + ").");

            // This changes the current instance, not just the result: it gets an empty StreamsInfo
            // with count 0. The next step therefore merges through SessionSyncStreamsInfo.Merge
            // even when other.StreamsInfo is null.
            if (this.StreamsInfo == null)
                this.StreamsInfo = new SessionSyncStreamsInfo(0);

            var streams = this.StreamsInfo != null ? this.StreamsInfo.Merge(other.StreamsInfo, logger) : other.StreamsInfo;

            return new SessionSyncData(other.SessionId, other.SyncChangeCount)
            {
                Header = other.Header ?? this.Header,
                HeaderChangeCount = other.Header != null ? other.HeaderChangeCount : this.HeaderChangeCount,
                StateInfo = other.StateInfo ?? this.StateInfo,
                StateInfoChangeCount = other.StateInfo != null ? other.StateInfoChangeCount : this.StateInfoChangeCount,
                StartInfos = other.StartInfos ?? this.StartInfos,
                StartInfoChangeCount = other.StartInfos != null ? other.StartInfoChangeCount : this.StartInfoChangeCount,
                Settings = other.Settings ?? this.Settings,
                SettingsChangeCount = other.Settings != null ? other.SettingsChangeCount : this.SettingsChangeCount,

                StreamsInfo = streams,

                PeakSnapshotChangeCount = Math.Max(other.PeakSnapshotChangeCount, this.PeakSnapshotChangeCount),
                PeakSnapshots = other.PeakSnapshotChangeCount > this.PeakSnapshotChangeCount ? other.PeakSnapshots : this.PeakSnapshots,

                PerfCountersChangeCount = Math.Max(other.PerfCountersChangeCount, this.PerfCountersChangeCount),
                CollectedPerfCounters = other.PerfCountersChangeCount > this.PerfCountersChangeCount ? other.CollectedPerfCounters : this.CollectedPerfCounters,
            };
        }

        /// <summary>
        /// The result keeps the session and overall count. Each of the first four parts is copied
        /// with its count only when it is non-null and its count is at or above knownChangeCount.
        /// For example, with knownChangeCount 4, a Header at 4 is included and one at 3 is not.
        /// </summary>
        public SessionSyncData GetFromChangeCount(int knownChangeCount)
        {
            var syncData = new SessionSyncData(this.SessionId, this.SyncChangeCount);

            if (this.Header != null && this.HeaderChangeCount >= knownChangeCount)
            {
                syncData.Header = this.Header;
                syncData.HeaderChangeCount = this.HeaderChangeCount;
            }

            if (this.StateInfo != null && this.StateInfoChangeCount >= knownChangeCount)
            {
                syncData.StateInfo = this.StateInfo;
                syncData.StateInfoChangeCount = this.StateInfoChangeCount;
            }

            if (this.StartInfos != null && this.StartInfoChangeCount >= knownChangeCount)
            {
                syncData.StartInfos = this.StartInfos;
                syncData.StartInfoChangeCount = this.StartInfoChangeCount;
            }

            if (this.Settings != null && this.SettingsChangeCount >= knownChangeCount)
            {
                syncData.Settings = this.Settings;
                syncData.SettingsChangeCount = this.SettingsChangeCount;
            }

            // Unlike the parts above, this test and the perf counters one are strict and do not
            // check for null, so these parts at exactly knownChangeCount are left out, while a
            // higher count is sent even with null data.
            if (this.PeakSnapshotChangeCount > knownChangeCount)
            {
                syncData.PeakSnapshots = this.PeakSnapshots;
                syncData.PeakSnapshotChangeCount = this.PeakSnapshotChangeCount;
            }

            if (this.PerfCountersChangeCount > knownChangeCount)
            {
                syncData.CollectedPerfCounters = this.CollectedPerfCounters;
                syncData.PerfCountersChangeCount = this.PerfCountersChangeCount;
            }

            // Streams have no count test here. When present, the filtering is left to
            // SessionSyncStreamsInfo.GetFromChangeCount with the same known count.
            if (this.StreamsInfo != null)
            {
                syncData.StreamsInfo = this.StreamsInfo.GetFromChangeCount(knownChangeCount);
            }

            return syncData;
        }

        /// <summary>
        /// Merge calls this to describe both instances in its log message.
        /// </summary>
        public override string ToString()
        {
            return "SessionSyncData, session: " + this.SessionId.ToString() + ", changeCount: " + this.SyncChangeCount;
        }
    }
}

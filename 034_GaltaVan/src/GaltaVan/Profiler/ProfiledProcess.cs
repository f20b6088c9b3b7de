using System;
using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A process profiled in a session, known by its header. It tracks the process' pending peak
    /// snapshot: set when the peak memory grows, collected once, reset when the peak is reset.
    /// </summary>
    public partial class ProfiledProcess
    {
        public ProfiledProcess(ProfilerSession session, ProcessHeader header)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            if (header == null)
                throw new ArgumentNullException(nameof(header));
            this.Session = session;
            this.Header = header;
        }

        public event EventHandler RealTimeDataChanged;

        public ProfilerSession Session { get; }

        public ProcessHeader Header { get; }

        public SessionProcessId Id
        {
            get { return this.Header.ProcessId; }
        }

        public PeakSnapshotInfo PeakSnapshot { get; set; }

        /// <summary>
        /// True once the collection of the current peak snapshot has begun.
        /// </summary>
        public bool IsPeakSnapshotCollected { get; private set; }

        public void BeginPeakSnapshotCollection()
        {
            this.IsPeakSnapshotCollected = true;
        }

        public void ResetPeakSnapshot(PeakSnapshotInfo peakSnapshot)
        {
            this.PeakSnapshot = peakSnapshot;
            this.IsPeakSnapshotCollected = false;
        }

        private readonly Dictionary<uint, GaltaVan.Profiler.Runtime.ManagedAppDomain> appDomains = new Dictionary<uint, GaltaVan.Profiler.Runtime.ManagedAppDomain>();

        /// <summary>
        /// The AppDomain of the process that an instance's AppDomain id stands for; one not met
        /// before is added, known only by its id, so that the same id always gives the same AppDomain.
        /// </summary>
        internal GaltaVan.Profiler.Runtime.ManagedAppDomain RetrieveAppDomainIndex(uint appDomainId)
        {
            lock (this.appDomains)
            {
                GaltaVan.Profiler.Runtime.ManagedAppDomain appDomain;
                if (!this.appDomains.TryGetValue(appDomainId, out appDomain))
                {
                    appDomain = new GaltaVan.Profiler.Runtime.ManagedAppDomain(appDomainId, null);
                    this.appDomains.Add(appDomainId, appDomain);
                }
                return appDomain;
            }
        }

        private readonly List<GaltaVan.Profiler.Memory.MemoryLeak> memoryLeaks = new List<GaltaVan.Profiler.Memory.MemoryLeak>();

        /// <summary>
        /// The resource tracker follows the process when its session was started with it.
        /// </summary>
        public bool ResourceTrackerEnabled
        {
            get { return this.Session.ResourceTrackerEnabled; }
        }

        /// <summary>
        /// True once the process has reported a failed memory leak assertion.
        /// </summary>
        public bool HasMemoryLeaks
        {
            get { lock (this.memoryLeaks) return this.memoryLeaks.Count > 0; }
        }

        /// <summary>
        /// Keeps the failed memory leak assertions that the process reports.
        /// </summary>
        internal void AddMemoryLeaks(GaltaVan.Profiler.Memory.MemoryLeak[] leaks)
        {
            lock (this.memoryLeaks)
                this.memoryLeaks.AddRange(leaks);
        }

        public GaltaVan.Profiler.Memory.MemoryLeak[] GetAllMemoryLeaks()
        {
            lock (this.memoryLeaks)
                return this.memoryLeaks.ToArray();
        }

        /// <summary>
        /// The failed assertions that name the instance.
        /// </summary>
        public GaltaVan.Profiler.Memory.MemoryLeak[] GetMemoryLeaksForInstance(GaltaVan.Profiler.Memory.TypeInstanceId instanceId)
        {
            lock (this.memoryLeaks)
                return this.memoryLeaks.FindAll(leak => Array.Exists(leak.GetInstances(), p => p.InstanceId == instanceId)).ToArray();
        }

        /// <summary>
        /// Set in the field index of a custom field: such an index is resolved through GetCustomField instead of
        /// the field table of a type.
        /// </summary>
        private const uint CustomFieldFlag = 0x40000000;

        private readonly List<StructuredField> customFields = new List<StructuredField>();
        private readonly Dictionary<Tuple<RuntimeType, RuntimeType, string>, StructuredField> customFieldsByKey =
            new Dictionary<Tuple<RuntimeType, RuntimeType, string>, StructuredField>();

        /// <summary>
        /// A pseudo field of <paramref name="ownerType"/> added by the analysers (e.g. for a dependency
        /// property value), created on first request; later requests get the same field. Its id is
        /// its index in this process with the custom field flag set.
        /// </summary>
        internal StructuredField GetOrAddCustomField(RuntimeType ownerType, RuntimeType fieldType, string name, FieldAttributes attributes)
        {
            var key = Tuple.Create(ownerType, fieldType, name);
            lock (this.customFields)
            {
                StructuredField field;
                if (!this.customFieldsByKey.TryGetValue(key, out field))
                {
                    uint id = (uint)this.customFields.Count | CustomFieldFlag;
                    CorElementType elementType = fieldType != null ? fieldType.CorElementType : CorElementType.CLASS;
                    field = new StructuredField(new TypeField(id, ownerType, name, attributes, 0, elementType, fieldType, true, false), null);
                    this.customFields.Add(field);
                    this.customFieldsByKey.Add(key, field);
                }
                return field;
            }
        }

        /// <summary>
        /// The custom field of the given id (see GetOrAddCustomField); null for an unknown id.
        /// </summary>
        internal StructuredField GetCustomField(uint id)
        {
            int index = (int)(id & ~CustomFieldFlag);
            lock (this.customFields)
            {
                return index < this.customFields.Count ? this.customFields[index] : null;
            }
        }

        protected virtual void OnRealTimeDataChanged()
        {
            this.RealTimeDataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

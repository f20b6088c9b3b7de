/*
 * Presents one heap instance from a profiler comparison as a row of bindable properties, each
 * recomputed on every read from the instance id and a shared DataProvider. Most getters that read
 * the instance graph first call TryEnterRead on the session with the version captured by the
 * provider. When that fails they return a neutral value (0, false, null or empty) instead of
 * reading the graph. DataProvider is shared by the entries of one view: it holds the session,
 * reference filters, held and reachable statistics, and caches of formatted and numeric values
 * guarded by its own reader-writer lock. GetAdditionalFieldColumns must fill the column slots
 * before GetNumericField and GetOtherField can return anything but null. After Dispose the
 * cached-value methods throw ObjectDisposedException.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;
using ArrayUsage = GaltaVan.Metadata.Managed.ArrayUsage;

#endregion

namespace GaltaVan.Profiler.Memory.Presenters
{
    /// <summary>
    /// Holds only the instance id and the shared provider, so creating an entry does no work; every
    /// property goes back to the provider or the session when it is read.
    /// </summary>
    public class InstanceEntry
    {
        /// <summary>
        /// Sizes addFieldColumnsByIndex and matches the eight NumericField and OtherField property
        /// pairs, so an AdditionalFieldPath.FieldIndex must lie in 0..7.
        /// </summary>
        public const int MaxAdditionalFields = 8;

        /// <summary>
        /// Cap for otherValueCache, typeInstanceValuesCache and typeInstanceNumericCache; once a
        /// cache holds this many entries, new values are still computed and returned but no longer
        /// stored.
        /// </summary>
        internal const int MaxValuesCached = 50000;
        /// <summary>
        /// Cap for numericValueCache alone, which can therefore grow four times larger than the
        /// other value caches.
        /// </summary>
        internal const int MaxNumbersCached = 200000;

        private readonly DataProvider dataProvider;

        private readonly TypeInstanceId instanceId;

        internal InstanceEntry(TypeInstanceId instanceId, DataProvider dataProvider)
        {
            this.instanceId = instanceId;
            this.dataProvider = dataProvider;
        }

        /// <summary>
        /// Display texts built once from the ToString of the predefined RootKindItem values.
        /// </summary>
        public static string NormalText = RootKindItem.Normal.ToString();

        public static string PinnedRefCountedText = RootKindItem.PinnedRefCounted.ToString();

        public static string PinnedText = RootKindItem.Pinned.ToString();

        public static string PinnedWeakText = RootKindItem.PinnedWeak.ToString();

        public static string RefCountedText = RootKindItem.RefCounted.ToString();

        public static string WeakRefCountedText = RootKindItem.WeakRefCounted.ToString();

        public static string WeakText = RootKindItem.Weak.ToString();

        /// <summary>
        /// Asks the TypeInstance for its age relative to the current GC count of the runtime that
        /// owns it; yields 0 when the session lock cannot be entered or the graph has no instance
        /// for the id.
        /// </summary>
        public int Age
        {
            get
            {
                // TryEnterRead is checked against the version captured when the provider was
                // built; on false the graph is not touched, and the finally block pairs each
                // successful entry with exactly one LeaveRead.
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstance instance = instanceGraph.GetTypeInstance(instanceId);

                        return instance != null ? instance.GetAge(this.dataProvider.Session.GetGcCount(instance.Runtime)) : 0;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the analysis issue for the instance.
        /// </summary>
        [TypeConverter]
        public AnalysisInfoLevel? AnalysisIssue
        {
            // Yields null both when no issue dictionary has been applied yet and when the applied
            // dictionary has no entry for this instance.
            get =>
                this.dataProvider.InstanceIssues != null &&
                this.dataProvider.InstanceIssues.TryGetValue(this.instanceId, out AnalysisInfoLevel level) ?
                    (AnalysisInfoLevel?)level : null;
            set
            {
            }
        }

        /// <summary>
        /// Null whenever ArrayUsage is null, including when the session lock cannot be entered.
        /// </summary>
        public int? ArrayComponentsCount => this.ArrayUsage?.ComponentsCount;

        /// <summary>
        /// Returns whatever usage the graph accessor reports, or null when the session lock cannot
        /// be entered.
        /// </summary>
        public ArrayUsage? ArrayUsage
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        ArrayUsage? usage = runtimeInstanceId.GetArrayUsage();
                        return usage;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A null or zero ComponentsCount makes the lifted comparison false and gives null, so the
        /// division never runs on zero; with 10 components and 4 used the fraction is 4 / 10.0 =
        /// 0.4. Each use of ArrayUsage re-enters the session lock and reads again.
        /// </summary>
        public double? ArrayUsageFraction => this.ArrayUsage?.ComponentsCount > 0 ?
            this.ArrayUsage.GetValueOrDefault().UsedComponentsCount /
            (double)this.ArrayUsage.GetValueOrDefault().ComponentsCount :
            (double?)null;

        /// <summary>
        /// Empty when Type is null, which includes the case where the lock failed and TypeId was
        /// RuntimeTypeId.Empty.
        /// </summary>
        public string FullTypeName
        {
            get
            {
                ManagedType type = this.Type;
                return type != null ? this.dataProvider.NameRetriever.GetFullNameWithAssembly(type) : string.Empty;
            }
        }

        /// <summary>
        /// The three Held properties look up the same session dictionary without taking the session
        /// lock and yield null when the instance has no entry.
        /// </summary>
        public long? HeldBytesCount => this.dataProvider.HeldInstances.TryGetValue(this.instanceId, out ExtendedSize stat)
                    ? (long?)stat.BytesCount
                    : null;

        public ExtendedSize? HeldInstances => this.dataProvider.HeldInstances.TryGetValue(this.instanceId, out ExtendedSize stat)
                    ? (ExtendedSize?)stat
                    : null;

        public int? HeldInstancesCount => this.dataProvider.HeldInstances.TryGetValue(this.instanceId, out ExtendedSize stat)
                    ? (int?)stat.InstancesCount
                    : null;

        /// <summary>
        /// The AddressesIncluded test comes first and short-circuits, so no lock is taken when the
        /// primary session recorded no addresses.
        /// </summary>
        public ulong? InstanceAddress
        {
            get
            {
                if (this.dataProvider.AddressesIncluded && dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return runtimeInstanceId.GetAddress();
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        ///     Gets the instance ID.
        /// </summary>
        /// <value>
        ///     The instance ID.
        /// </value>
        public TypeInstanceId InstanceId => this.instanceId;

        /// <summary>
        ///     Gets the  instance number.
        /// </summary>
        /// <value>
        ///     The instance number.
        /// </value>
        public TypeInstanceId InstanceNo => this.instanceId;

        /// <summary>
        /// IsDisposed, IsMemoryLeak, IsNew and IsReachable each test one bit of the accessor's
        /// State and report false when the session lock cannot be entered.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return (runtimeInstanceId.State & InstanceState.Disposed) != 0;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty string when the flag is clear; IsMemoryLeakToolTip and
        /// IsNewToolTip follow the same rule.
        /// </summary>
        public string IsDisposedToolTip
        {
            get
            {
                if (this.IsDisposed)
                {
                    return "Disposed instance";
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsMemoryLeak
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return (runtimeInstanceId.State & InstanceState.MemoryLeak) != 0;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public string IsMemoryLeakToolTip
        {
            get
            {
                if (this.IsMemoryLeak)
                {
                    return "Instance has been marked as a potential memory leak";
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsNew
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return (runtimeInstanceId.State & InstanceState.New) != 0;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public string IsNewToolTip
        {
            get
            {
                if (this.IsNew)
                {
                    return "New instance";
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsReachable
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return (runtimeInstanceId.State & InstanceState.Reachable) != 0;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike the other tool tips it yields text in both cases, so a failed lock also reads as
        /// "Unreachable instance".
        /// </summary>
        public string IsReachableToolTip
        {
            get
            {
                if (this.IsReachable)
                {
                    return "Reachable instance";
                }
                else
                {
                    return "Unreachable instance";
                }
            }
        }

        /// <summary>
        /// Because IsReachable returns false when the lock cannot be entered, this reports true in
        /// that case.
        /// </summary>
        public bool IsUnreachable => !this.IsReachable;

        /// <summary>
        /// Each NumericFieldN reads column slot N of the provider; a slot that is empty or not
        /// numeric yields null.
        /// </summary>
        public double? NumericField0 => this.dataProvider.GetNumericField(this.instanceId, 0);

        public double? NumericField1 => this.dataProvider.GetNumericField(this.instanceId, 1);

        public double? NumericField2 => this.dataProvider.GetNumericField(this.instanceId, 2);

        public double? NumericField3 => this.dataProvider.GetNumericField(this.instanceId, 3);

        public double? NumericField4 => this.dataProvider.GetNumericField(this.instanceId, 4);

        public double? NumericField5 => this.dataProvider.GetNumericField(this.instanceId, 5);

        public double? NumericField6 => this.dataProvider.GetNumericField(this.instanceId, 6);

        public double? NumericField7 => this.dataProvider.GetNumericField(this.instanceId, 7);

        /// <summary>
        /// Each OtherFieldN reads column slot N; a slot that is empty or numeric yields null, while
        /// an unresolved field path yields an empty string.
        /// </summary>
        public string OtherField0 => this.dataProvider.GetOtherField(this.instanceId, 0);

        public string OtherField1 => this.dataProvider.GetOtherField(this.instanceId, 1);

        public string OtherField2 => this.dataProvider.GetOtherField(this.instanceId, 2);

        public string OtherField3 => this.dataProvider.GetOtherField(this.instanceId, 3);

        public string OtherField4 => this.dataProvider.GetOtherField(this.instanceId, 4);

        public string OtherField5 => this.dataProvider.GetOtherField(this.instanceId, 5);

        public string OtherField6 => this.dataProvider.GetOtherField(this.instanceId, 6);

        public string OtherField7 => this.dataProvider.GetOtherField(this.instanceId, 7);

        /// <summary>
        /// Exposes the id as its raw value through RawInstanceIdConverter; assignments through the
        /// setter are ignored.
        /// </summary>
        [TypeConverter(typeof(RawInstanceIdConverter))]
        public uint RawInstanceId
        {
            get => this.instanceId.ToValue();
            set
            {
            }
        }

        /// <summary>
        /// The three Reachable properties read the session's reachable-instance statistics the same
        /// way the Held ones do, without the session lock.
        /// </summary>
        public long? ReachableBytesCount => this.dataProvider.ReachableInstances.TryGetValue(this.instanceId, out ExtendedSize stat)
                    ? (long?)stat.BytesCount
                    : null;

        public ExtendedSize? ReachableInstances => this.dataProvider.ReachableInstances.TryGetValue(this.instanceId, out ExtendedSize stat)
                    ? (ExtendedSize?)stat
                    : null;

        public int? ReachableInstancesCount => this.dataProvider.ReachableInstances.TryGetValue(this.instanceId, out ExtendedSize stat)
                    ? (int?)stat.InstancesCount
                    : null;

        /// <summary>
        /// Adds the referrers that pass the filter chosen by referencesOption to the count kept in
        /// the other-references index under the raw id value; with 3 filtered referrers and 2 other
        /// references the result is 5.
        /// </summary>
        public int ReferencedByCount
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        int branchesCount = instanceGraph.GetTypeInstanceAccessor(this.instanceId)
                            .GetReferrers(this.dataProvider.ReferencesFilter).Count();

                        return branchesCount + this.dataProvider.OtherReferences.GetOtherReferencesCount(instanceId.ToValue());
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Only instances whose runtime type is the GC handle pseudo type get a kind; all other
        /// instances, and a failed lock, yield null.
        /// </summary>
        public RootKindItem RootKind
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        RuntimeType type = this.dataProvider.Runtime.GetRuntimeType(this.TypeId);
                        if (type?.IsGCHandlePseudoType == true)
                        {
                            // A handle with no root referrer falls back to RootFlags.None, so such
                            // a handle still gets a kind.
                            GCHandleRootReferrer gcHandleRoot = this.dataProvider.Session.GetRootFromGCHandle(this.instanceId);
                            RootFlags flags = gcHandleRoot?.RootFlags ?? RootFlags.None;

                            // The pool hands out one shared RootKindItem per distinct set of
                            // flags; it is locked because entries read from different threads
                            // share the same provider.
                            lock (this.dataProvider.cachedRootKindItems)
                                return this.dataProvider.cachedRootKindItems.Intern(new RootKindItem(flags));
                        }
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Empty when RootKind is null, so non-handle instances show blank text.
        /// </summary>
        public string RootKindText
        {
            get
            {
                var kind = this.RootKind;
                return kind != null ? kind.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Uses TypeId, which takes the session lock itself; after a failed lock this looks up
        /// RuntimeTypeId.Empty.
        /// </summary>
        public RuntimeType RuntimeType => this.dataProvider.Runtime.GetRuntimeType(this.TypeId);

        /// <summary>
        /// Size as reported by the accessor, or 0 when the session lock cannot be entered.
        /// </summary>
        public long Size
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return runtimeInstanceId.Size;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The default value has no flag bits set, so a failed lock looks like an instance with no
        /// state flags.
        /// </summary>
        public InstanceState State
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;
                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return runtimeInstanceId.State;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return default(InstanceState);
                }
            }
        }

        /// <summary>
        /// Like RuntimeType, resolved through TypeId and therefore through its own lock entry.
        /// </summary>
        public ManagedType Type => this.dataProvider.Runtime.GetManagedType(this.TypeId);

        /// <summary>
        /// RuntimeTypeId.Empty stands for a failed lock; Type, RuntimeType and the name properties
        /// then look up that empty id.
        /// </summary>
        public RuntimeTypeId TypeId
        {
            get
            {
                if (dataProvider.Lock.TryEnterRead(dataProvider.Version))
                {
                    try
                    {
                        ProfilerComparison instanceGraph = this.dataProvider.InstanceGraph;

                        TypeInstanceAccessor runtimeInstanceId = instanceGraph.GetTypeInstanceAccessor(instanceId);
                        return runtimeInstanceId.TypeId;
                    }
                    finally
                    {
                        dataProvider.Lock.LeaveRead();
                    }
                }
                else
                {
                    return RuntimeTypeId.Empty;
                }
            }
        }

        /// <summary>
        /// Gives the nested type name, whereas FullTypeName also includes the assembly.
        /// </summary>
        public string TypeName
        {
            get
            {
                ManagedType type = this.Type;

                return type != null ? this.dataProvider.NameRetriever.GetNestedName(type) : string.Empty;
            }
        }

        /// <summary>
        /// With 10 components and 4 used this yields 10 - 4 = 6; the getter reads ArrayUsage up to
        /// three times, each under a separate lock entry.
        /// </summary>
        public int? UnusedArrayComponentsCount => this.ArrayUsage != null ? (int?)(this.ArrayUsage.Value.ComponentsCount
            - this.ArrayUsage.Value.UsedComponentsCount) : null;

        public int? UsedArrayComponentsCount => this.ArrayUsage?.UsedComponentsCount;

        /// <summary>
        /// Non-null only for instances of numeric types whose value converts to double.
        /// </summary>
        public double? NumericValue => this.dataProvider.GetNumericValue(this.instanceId);

        /// <summary>
        /// Non-null only for primitive or value-type instances.
        /// </summary>
        public string Value => this.dataProvider.GetValue(this.instanceId);

        /// <summary>
        /// Shared context for all entries of one view: session handles captured at construction,
        /// reference filters, statistics, the additional-field column layout, and value caches. The
        /// caches and column slots are read under the read lock of rwLock and changed only under
        /// its write lock.
        /// </summary>
        internal sealed class DataProvider : IDisposable
        {
            /// <summary>
            /// Session, Lock and InstanceGraph are all set to the same comparison object in the
            /// constructor and are named by the role each call site uses.
            /// </summary>
            internal readonly ProfilerComparison Session;

            internal readonly ProfilerComparison Lock;

            internal readonly bool AddressesIncluded;

            internal readonly ProfilerComparison InstanceGraph;

            /// <summary>
            /// Held and reachable statistics are keyed by instance id and read without any lock by
            /// the entry properties.
            /// </summary>
            internal readonly CachedCountDictionary HeldInstances;

            internal readonly NameProvider NameRetriever;

            internal readonly ProfiledProcess Runtime;

            internal readonly CachedCountDictionary ReachableInstances;

            internal readonly ReferencesFilter ReferencesFilter;

            /// <summary>
            /// Kept alongside the filter it selected; ReferencesFilter is obtained from the session
            /// with this option.
            /// </summary>
            internal readonly ReferencesOption ReferencesOption;

            internal readonly ProfilerSession PrimarySession;

            /// <summary>
            /// Captured once in the constructor; every TryEnterRead in this file passes it, so
            /// later reads depend on the session still matching it.
            /// </summary>
            internal readonly object Version;

            /// <summary>
            /// The only session-derived field that is not readonly.
            /// </summary>
            internal OtherReferencesIndex OtherReferences;

            private readonly FieldTextProvider TextProvider;

            /// <summary>
            /// Shared by all entries and guarded by locking the pool object itself in RootKind.
            /// </summary>
            internal readonly InterningPool<RootKindItem> cachedRootKindItems = new InterningPool<RootKindItem>(null);

            /// <summary>
            /// The session's own filter, used by GetRetrievedField to find references by token;
            /// unlike ReferencesFilter, it does not depend on referencesOption.
            /// </summary>
            private readonly ReferencesFilter ReferencesReader;

            private InstanceDataRetriever dataRetriever;

            /// <summary>
            /// Replaced as a whole by ApplyAnalysisResult and never changed in place here.
            /// </summary>
            private IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssues;
            /// <summary>
            /// Depth limit passed to GetTransformedFields when a field must be read from the
            /// process.
            /// </summary>
            private int valueMaxDepth = 100;
            /// <summary>
            /// Column slots indexed by AdditionalFieldPath.FieldIndex; an empty slot makes the
            /// matching field property return null.
            /// </summary>
            private readonly AdditionalFieldColumnInfo[] addFieldColumnsByIndex = new AdditionalFieldColumnInfo[MaxAdditionalFields];
            /// <summary>
            /// Keyed by instance and slot index; cleared whenever the column layout is rebuilt,
            /// because the slot meanings change.
            /// </summary>
            private readonly Dictionary<NumericKey, double?> numericValueCache = new Dictionary<NumericKey, double?>();
            private readonly Dictionary<NumericKey, string> otherValueCache = new Dictionary<NumericKey, string>();
            /// <summary>
            /// Keyed by instance only and left intact when columns are rebuilt, because Value and
            /// NumericValue do not depend on columns.
            /// </summary>
            private readonly Dictionary<TypeInstanceId, string> typeInstanceValuesCache = new Dictionary<TypeInstanceId, string>();
            private readonly Dictionary<TypeInstanceId, double?> typeInstanceNumericCache = new Dictionary<TypeInstanceId, double?>();
            /// <summary>
            /// Field lookup caches keyed by runtime type reference and name; they are filled from
            /// RetrieveField under the write lock and cleared with the columns.
            /// </summary>
            private readonly Dictionary<NestedFieldKey, TypeField> nestedFieldsCache = new Dictionary<NestedFieldKey, TypeField>();
            private readonly Dictionary<NestedFieldKey, TypeField> nestedStructuredFieldsCache = new Dictionary<NestedFieldKey, TypeField>();
            /// <summary>
            /// Set to null by Dispose; EnterReadLock and EnterWriteLock read it with Volatile.Read
            /// and throw once it is gone.
            /// </summary>
            private ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

            /// <summary>
            /// Takes every session-derived value once; AddressesIncluded is false when the session
            /// has no primary session.
            /// </summary>
            internal DataProvider(ProfilerComparison session,
                ReferencesOption referencesOption,
                FieldTextProvider textProvider,
                IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssues)
            {
                this.InstanceGraph = session;
                this.Session = session;
                this.ReferencesReader = session.ReferencesFilter;
                this.Lock = session;
                this.Version = session.Version;
                this.PrimarySession = session.PrimarySession;
                this.Runtime = session.PrimaryProcess;
                this.OtherReferences = session.OtherReferences;
                this.ReferencesFilter = session.GetReferencesFilter(referencesOption);
                this.ReferencesOption = referencesOption;
                this.TextProvider = textProvider;
                this.NameRetriever = textProvider.NameProvider;
                this.AddressesIncluded = this.PrimarySession != null ? this.PrimarySession.InstanceAddressesIncluded : false;
                this.HeldInstances = session.HeldInstances;
                this.ReachableInstances = session.ReachableInstances;
                this.dataRetriever = new InstanceDataRetriever(this.Session);
                this.instanceIssues = instanceIssues;
            }

            /// <summary>
            /// Formatting used for additional text columns: id, type and value type all included.
            /// </summary>
            private static readonly ReferenceNodeNameOptions ValueNameOptions = new ReferenceNodeNameOptions { IncludeId = true, IncludeType = true, IncludeValueType = true };

            internal IDictionary<TypeInstanceId, AnalysisInfoLevel> InstanceIssues
            {
                get => this.instanceIssues;
                private set => this.instanceIssues = value;
            }

            /// <summary>
            /// CompareExchange makes sure that only the caller who actually swaps the lock for null
            /// disposes it, so concurrent Dispose calls dispose it once.
            /// </summary>
            public void Dispose()
            {
                var currentLock = Volatile.Read(ref this.rwLock);
                if (currentLock != null)
                {
                    var originalLock = Interlocked.CompareExchange(ref this.rwLock, null, currentLock);
                    // Entering and leaving the write lock makes Dispose wait until readers already
                    // inside the read lock have left before the lock object is destroyed.
                    if (originalLock == currentLock)
                    {
                        // Acquire write lock to wait for all active readers to complete
                        using (originalLock.EnterWrite())
                        {
                        }

                        originalLock.Dispose();
                    }
                }
            }

            /// <summary>
            /// Readers in AnalysisIssue see either the previous dictionary or the new one, never a
            /// partly updated one, since the dictionary is only swapped and never changed in place.
            /// </summary>
            internal void ApplyAnalysisResult(IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssues)
            {
                // This method is thread safe because it simply sets a property to a new value.
                this.InstanceIssues = instanceIssues;
            }

            /// <summary>
            /// Checks the cache under the read lock first, then computes under the session read
            /// lock plus the write lock. Null results from an empty slot, a non-numeric column or a
            /// failed session lock are not cached, so those cases are retried on every call.
            /// </summary>
            internal double? GetNumericField(TypeInstanceId instanceId, int fieldIndex)
            {
                AdditionalFieldColumnInfo columnInfo;
                using (AcquiredSlimReadLock lk = this.EnterReadLock())
                {
                    // A cached null is returned as well, because TryGetValue separates a missing
                    // key from a stored null.
                    if (this.numericValueCache.TryGetValue(new NumericKey(instanceId, fieldIndex), out double? cachedValue))
                        return cachedValue;

                    // The slot is read while the read lock is still held, so it cannot race with
                    // GetAdditionalFieldColumns rebuilding the array.
                    columnInfo = this.addFieldColumnsByIndex[fieldIndex];
                }

                if (columnInfo != null && columnInfo.IsNumeric && this.Lock.TryEnterRead(this.Version))
                {
                    try
                    {
                        // The write lock covers the retrieval, because RetrieveField fills
                        // nestedFieldsCache and nestedStructuredFieldsCache, which are plain
                        // dictionaries.
                        using (this.EnterWriteLock())
                        {
                            var r = this.RetrieveField(instanceId, columnInfo);
                            var val = default(double?);
                            if (r?.Value != null)
                            {
                                try
                                {
                                    val = Convert.ToDouble(r.Value);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Past MaxNumbersCached the value is returned without being stored.
                            if (this.numericValueCache.Count < MaxNumbersCached)
                                this.numericValueCache[new NumericKey(instanceId, fieldIndex)] = val;
                            return val;
                        }
                    }
                    finally
                    {
                        this.Lock.LeaveRead();
                    }
                }
                else
                    return null;
            }

            /// <summary>
            /// Counterpart of GetNumericField for non-numeric columns. An unresolved path gives
            /// null field data, which is stored and returned as an empty string, not null, so it
            /// too is not retried.
            /// </summary>
            internal string GetOtherField(TypeInstanceId instanceId, int fieldIndex)
            {
                AdditionalFieldColumnInfo columnInfo;
                using (AcquiredSlimReadLock lk = this.EnterReadLock())
                {
                    if (this.otherValueCache.TryGetValue(new NumericKey(instanceId, fieldIndex), out string cachedValue))
                        return cachedValue;

                    columnInfo = this.addFieldColumnsByIndex[fieldIndex];
                }

                if (columnInfo != null && !columnInfo.IsNumeric && this.Lock.TryEnterRead(this.Version))
                {
                    try
                    {
                        using (this.EnterWriteLock())
                        {
                            var r = this.RetrieveField(instanceId, columnInfo);
                            string s = null;
                            if (r != null)
                            {
                                var formattedValue = this.TextProvider.GetFormattedValue(r, ValueNameOptions);
                                // Null text or the literal "null" triggers exactly one more
                                // retrieve-and-format; the second result is kept whatever it is,
                                // even if it is null again.
                                if (formattedValue.ValueText == null || formattedValue.ValueText == "null")
                                {
                                    // Reread field
                                    r = this.RetrieveField(instanceId, columnInfo);
                                    formattedValue = this.TextProvider.GetFormattedValue(r, ValueNameOptions);
                                }
                                s = formattedValue.ValueText;
                            }
                            else
                                s = "";

                            // Past MaxValuesCached the text is returned without being stored.
                            if (this.otherValueCache.Count < MaxValuesCached)
                                this.otherValueCache[new NumericKey(instanceId, fieldIndex)] = s;
                            return s;
                        }
                    }
                    finally
                    {
                        this.Lock.LeaveRead();
                    }
                }
                else
                    return null;
            }

            /// <summary>
            /// Finds one field of parentData. Reference fields are first looked up among the
            /// references that the references filter holds for it, matched by metadata token. Otherwise the transformed
            /// fields are fetched from the process, which is slower. Returns null if neither source
            /// has the token.
            /// </summary>
            internal RetrievedFieldData GetRetrievedField(TypeField field, RetrievedInstanceData parentData)
            {
                // Fields are matched by metadata token in both lookups, not by name.
                uint fieldMD = field.FieldDefinitionToken;

                // Check if the data already is in the data graph (which should be faster than to loop thru the
                // transformed fields).
                if (parentData.InstanceId != TypeInstanceId.Empty)
                {
                    // Only tried when the parent refers to a heap instance; inline data with an
                    // empty id goes straight to the process read.
                    var referencedItems = this.ReferencesReader.GetAdditionalReferences(parentData.InstanceId);

                    int childCount = referencedItems.Count;
                    for (int i = 0; i < childCount; i++)
                    {
                        if (referencedItems[i].InternalId == fieldMD)
                        {
                            // Only the referenced instance and its runtime type are recorded; the
                            // two trailing nulls mean no value data is carried.
                            TypeInstanceId referencedInstanceId = referencedItems[i].ReferencingInstanceId;
                            var runtimeType = this.GetRuntimeType(referencedInstanceId);
                            return new RetrievedFieldData(field, runtimeType, referencedInstanceId, null, null);
                        }
                    }
                }

                // Othewise, get the field data the potentially more expensive way - by retrieving the data from the
                // target process.
                RetrievedFieldDataCollection fields = this.TextProvider.GetTransformedFields(parentData, false, this.valueMaxDepth);
                // A null collection means the fields could not be read, and the method then
                // returns null just as when no token matches.
                if (fields != null)
                {
                    for (int i = 0; i < fields.Count; i++)
                    {
                        if (fields[i].Field.FieldDefinitionToken == fieldMD)
                            return fields[i];
                    }
                }

                return null;
            }

            /// <summary>
            /// Takes no lock itself; within this class it is reached from RetrieveField, whose
            /// callers hold the session read lock.
            /// </summary>
            internal RuntimeType GetRuntimeType(TypeInstanceId typeInstanceId)
            {
                return this.Runtime.GetRuntimeType(this.InstanceGraph.GetTypeInstanceAccessor(typeInstanceId).TypeId);
            }

            /// <summary>
            /// Only primitive and value types are formatted. Reference types fall through to null
            /// without being cached, so each call for them re-enters the session lock and checks
            /// the type again.
            /// </summary>
            internal string GetValue(TypeInstanceId instanceId)
            {
                using (AcquiredSlimReadLock lk = this.EnterReadLock())
                {
                    if (this.typeInstanceValuesCache.TryGetValue(instanceId, out var val))
                        return val;
                }

                if (this.Lock.TryEnterRead(this.Version))
                {
                    try
                    {
                        TypeInstanceAccessor instance = this.Session.GetTypeInstanceAccessor(instanceId);
                        ManagedType type = this.Runtime.GetManagedType(instance.TypeId);
                        if (type.IsPrimitive || type.IsValueType)
                        {
                            TypeInstance rawInstanceData = this.Session.GetTypeInstance(instanceId);

                            // The write lock covers formatting and the cache write; the cache key
                            // is taken from the raw instance, which carries the same id that was
                            // requested.
                            using (this.EnterWriteLock())
                            {
                                var s = this.TextProvider.GetReferenceNodeName(rawInstanceData, new ReferenceNodeNameOptions { IncludeValueType = true });
                                if (this.typeInstanceValuesCache.Count < MaxValuesCached)
                                    this.typeInstanceValuesCache[rawInstanceData.InstanceId] = s.ValueText;
                                return s.ValueText;
                            }
                        }
                    }
                    finally
                    {
                        this.Lock.LeaveRead();
                    }
                }

                return null;
            }

            /// <summary>
            /// Only types that ManagedType reports as numeric are read; other instances get null,
            /// which is returned without being cached.
            /// </summary>
            internal double? GetNumericValue(TypeInstanceId instanceId)
            {
                using (AcquiredSlimReadLock lk = this.EnterReadLock())
                {
                    if (this.typeInstanceNumericCache.TryGetValue(instanceId, out var val))
                        return val;
                }

                if (this.Lock.TryEnterRead(this.Version))
                {
                    try
                    {
                        double? val = default(double?);
                        TypeInstanceAccessor instance = this.Session.GetTypeInstanceAccessor(instanceId);
                        ManagedType type = this.Runtime.GetManagedType(instance.TypeId);
                        if (type.IsNumeric)
                        {
                            this.Session.GetTypeInstance(instanceId);

                            using (this.EnterWriteLock())
                            {
                                RetrievedInstanceData r = this.dataRetriever.RetrieveFields(instanceId, 2147483647);
                                if (r?.Value != null)
                                {
                                    try
                                    {
                                        val = Convert.ToDouble(r.Value);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                // Uses MaxValuesCached rather than MaxNumbersCached; a null from a
                                // failed conversion is cached like any other result.
                                if (this.typeInstanceNumericCache.Count < MaxValuesCached)
                                    this.typeInstanceNumericCache[instanceId] = val;
                            }
                        }

                        return val;
                    }
                    finally
                    {
                        this.Lock.LeaveRead();
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Rebuilds the column layout for a type: clears all slots, the field lookup caches and
            /// both field value caches, then builds one column per path. A path is numeric only if
            /// every runtime type of the managed type resolves it to a numeric element type.
            /// </summary>
            internal IReadOnlyList<AdditionalFieldColumnInfo> GetAdditionalFieldColumns(ManagedType type, IEnumerable<AdditionalFieldPath> paths)
            {
                using (this.EnterWriteLock())
                {
                    // Clear lookups
                    Array.Clear(this.addFieldColumnsByIndex, 0, this.addFieldColumnsByIndex.Length);
                    this.nestedFieldsCache.Clear();
                    this.nestedStructuredFieldsCache.Clear();
                    this.numericValueCache.Clear();
                    this.otherValueCache.Clear();
                    var fields = new List<AdditionalFieldColumnInfo>();
                    // A later path with the same FieldIndex replaces the earlier one in its slot,
                    // although both stay in the returned list.
                    foreach (var path in paths)
                    {
                        var parsedPath = this.NameRetriever.ParseFieldPath(path.FieldPath);
                        bool numeric = false;
                        // Without a primary session, and for a type with no runtime types, numeric
                        // stays false and the column is treated as text.
                        if (this.PrimarySession != null)
                        {
                            using (this.PrimarySession.EnterRead())
                            {
                                foreach (var t in type.RuntimeTypes)
                                {
                                    // If a type has two runtime types and the path is numeric in
                                    // the first but not the second, the break leaves numeric
                                    // false.
                                    if (this.IsNumericFieldPath(t, parsedPath, this.NameRetriever))
                                    {
                                        numeric = true;
                                        continue;
                                    }

                                    numeric = false;
                                    break;
                                }
                            }
                        }

                        var columnInfo = new AdditionalFieldColumnInfo(path, parsedPath, numeric);
                        fields.Add(columnInfo);
                        this.addFieldColumnsByIndex[path.FieldIndex] = columnInfo;
                    }

                    return fields;
                }
            }

            /// <summary>
            /// Throws ObjectDisposedException once Dispose has cleared the lock, instead of
            /// entering a disposed lock.
            /// </summary>
            private AcquiredSlimReadLock EnterReadLock()
            {
                var osLock = Volatile.Read(ref this.rwLock);
                if (osLock != null)
                {
                    return osLock.EnterRead();
                }
                else
                {
                    throw new ObjectDisposedException("InstanceEntry.DataProvider");
                }
            }
            private AcquiredSlimWriteLock EnterWriteLock()
            {
                var osLock = Volatile.Read(ref this.rwLock);
                if (osLock != null)
                {
                    return osLock.EnterWrite();
                }
                else
                {
                    throw new ObjectDisposedException("InstanceEntry.DataProvider");
                }
            }
            /// <summary>
            /// Walks the parsed path one part at a time, each step feeding its result in as the
            /// next parent, and stops at the first null. The result is the data of the last part,
            /// or null if any step failed.
            /// </summary>
            private RetrievedFieldData RetrieveField(TypeInstanceId instanceId, AdditionalFieldColumnInfo columnInfo)
            {
                var parts = columnInfo.FieldPathParts;
                RuntimeType type = this.GetRuntimeType(instanceId);
                RetrievedInstanceData startData = new RetrievedInstanceData(type, instanceId);

                RetrievedFieldData data = null;
                for (int i = 0; i < parts.Count; i++)
                {
                    var p = parts[i];
                    bool found = false;
                    RetrievedFieldData f2 = null;
                    // Parents that already carry retrieved fields, such as inline structs, are
                    // matched by display name.
                    if (startData.Fields != null)
                    {
                        var fs = startData.Fields;
                        for (int j = 0; j < fs.Count; j++)
                        {
                            if (p.FieldName == this.NameRetriever.GetName(fs[j].Field))
                            {
                                f2 = fs[j];
                                found = true;
                                break;
                            }
                        }
                    }
                    else if (startData.InstanceId != TypeInstanceId.Empty)
                    {
                        RuntimeType parentType = startData.Type;
                        // Named parts on a non-array instance use the cached field lookup; on an
                        // array the part's internal indices select the components instead.
                        if (!parentType.IsArray)
                        {
                            var field = this.FindField(parentType, p.FieldName);
                            if (field != null)
                            {
                                f2 = this.dataRetriever.RetrieveField(field, parentType, startData.InstanceId);
                                found = true;
                            }
                        }
                        else
                        {
                            f2 = this.dataRetriever.RetrieveArrayComponents(parentType, startData.InstanceId,
                                p.InternalArrayIndices);
                            found = true;
                        }
                    }
                    else
                    {
                        // A parent with neither fields nor an instance ends the path; found stays
                        // true so the structured fallback is skipped.
                        f2 = null;
                        found = true;
                    }

                    // Names not matched above fall back to structured pseudo-fields, which are
                    // then resolved through GetRetrievedField.
                    if (!found)
                    {
                        var field = this.FindStructuredField(startData.Type, p.FieldName);
                        if (field != null)
                            f2 = this.GetRetrievedField(field, startData);
                    }

                    data = f2;
                    // This assignment compiles, so RetrievedFieldData is a kind of
                    // RetrievedInstanceData and can act as the next parent.
                    startData = f2;

                    if (startData == null)
                        break;
                }

                return data;
            }

            /// <summary>
            /// Misses are cached as null too, so a name absent from a type is looked up only once;
            /// the lookup before Add keeps the key unique.
            /// </summary>
            private TypeField FindField(RuntimeType type, string name)
            {
                NestedFieldKey key = new NestedFieldKey(type, name);
                if (this.nestedFieldsCache.TryGetValue(key, out TypeField field))
                    return field;

                TypeField newField = this.dataRetriever.RetrieveNestedField(type, name, this.NameRetriever);

                this.nestedFieldsCache.Add(key, newField);

                return newField;
            }

            /// <summary>
            /// Takes the first pseudo-field whose display name matches; if that one has a nested
            /// structured field, the result is null. Null results are cached.
            /// </summary>
            private TypeField FindStructuredField(RuntimeType type, string name)
            {
                NestedFieldKey key = new NestedFieldKey(type, name);
                if (this.nestedStructuredFieldsCache.TryGetValue(key, out TypeField field))
                    return field;

                TypeField newField = null;

                foreach (StructuredField f in this.Runtime.EnumPseudoFields(type,
                     BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (name == this.NameRetriever.GetName(f.Field))
                    {
                        if (f.NestedStructuredField != null)
                            break;
                        newField = f.Field;
                        break;
                    }
                }

                this.nestedStructuredFieldsCache.Add(key, newField);

                return newField;
            }

            /// <summary>
            /// Follows the path through types only, without reading any instance: array parts step
            /// to the element type and named parts step to the field's type. The path is numeric if
            /// a final type exists, the last field found is not a weak pseudo-field, and its
            /// element type is numeric.
            /// </summary>
            private bool IsNumericFieldPath(RuntimeType parentType,
                IReadOnlyList<ParsedFieldPathPart> parsedPath,
                NameProvider nameRetriever)
            {
                var startType = parentType;
                bool weakPath = false;
                for (int i = 0; i < parsedPath.Count; i++)
                {
                    if (startType == null)
                        break;


                    var p = parsedPath[i];
                    if (p.IsArray)
                    {
                        startType = startType.ElementType;
                    }
                    else
                    {
                        // Raw-name parts compare the metadata name; other parts compare the
                        // display name from the name provider.
                        var field = startType.EnumFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                            .FirstOrDefault(f2 => p.IsRawName ? f2.Name == parsedPath[i].FieldName : nameRetriever.GetName(f2) == parsedPath[i].FieldName);

                        // Only display-name parts fall back to pseudo-fields, and only to those
                        // without a nested structured field.
                        if (field == null && !p.IsRawName)
                        {
                            var sfield = this.Runtime.EnumPseudoFields(startType,
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(f2 => nameRetriever.GetName(f2.Field) == parsedPath[i].FieldName);

                            if (sfield != null && sfield.NestedStructuredField == null)
                                field = sfield.Field;
                        }

                        if (field != null)
                        {
                            startType = field.FieldType;
                            // Array parts leave weakPath unchanged, so it reflects the last named
                            // field on the path.
                            weakPath = field.IsWeakPseudoField;
                        }
                        else
                            startType = null;
                    }
                }

                return startType != null && !weakPath && ManagedType.IsElementTypeNumeric(startType.CorElementType);
            }

            /// <summary>
            /// Dictionary key for a pair of instance and column slot index.
            /// </summary>
            private struct NumericKey : IEquatable<NumericKey>
            {
                private readonly TypeInstanceId instanceId;

                private readonly int fieldIndex;

                internal NumericKey(TypeInstanceId instanceId, int fieldIndex)
                {
                    this.instanceId = instanceId;
                    this.fieldIndex = fieldIndex;
                }

                public bool Equals(NumericKey other)
                {
                    return this.instanceId == other.instanceId && this.fieldIndex == other.fieldIndex;
                }

                public override bool Equals(object obj)
                {
                    if (obj is NumericKey)
                    {
                        var key = (NumericKey)obj;
                        return this.Equals(key);
                    }

                    return false;
                }

                public override int GetHashCode()
                {
                    // Different pairs can share a hash: an instance hash of 5 with slot 1 and a
                    // hash of 6 with slot 0 both give (6) << 4 = 96, and Equals then tells them
                    // apart.
                    return (this.instanceId.GetHashCode() + this.fieldIndex) << 4;
                }
            }

            /// <summary>
            /// Key for field lookups: the runtime type is compared by reference, and the name by
            /// string equality.
            /// </summary>
            private struct NestedFieldKey : IEquatable<NestedFieldKey> //IEquatable is used by the dictionaries
            {
                private readonly RuntimeType type;

                private readonly string name;

                internal NestedFieldKey(RuntimeType type, string name)
                {
                    this.type = type;
                    this.name = name;
                }

                //IEquatable is used by the dictionaries
                public bool Equals(NestedFieldKey other)
                {
                    return ReferenceEquals(this.type, other.type) && this.name == other.name;
                }

                //IEquatable is used by the dictionaries
                public override bool Equals(object obj)
                {
                    if (obj is NestedFieldKey key)
                    {
                        return this.Equals(key);
                    }

                    return false;
                }

                public override int GetHashCode()
                {
                    // Sums the type's hash and the name's hash; Equals settles keys whose sums
                    // collide.
                    return this.type.GetHashCode() + this.name.GetHashCode();
                }
            }
        }
    }
}

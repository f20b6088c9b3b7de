using System;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using ProfilerUi;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Describes a logical entry (an object instance added to the managed heap).
    /// </summary>
    internal sealed class InstanceEntry
    {
        GaltaVan.Metadata.NameProvider nameProvider;
        bool isNew;
        bool isDisposed;
        bool isMemoryLeak;

        ManagedType m_type;
        TypeInstanceId m_instanceId;
        string m_value;
        int refereeCount;
        long size;
        ulong? m_instanceAddress;
        ExtendedSize? m_reachableInstances;
        ExtendedSize? m_heldInstances;
        internal ArrayUsage? m_arrayUsage;
        internal ObjectRootKind m_rootKind;
        int age;
        internal GaltaVan.Profiler.Memory.Analysis.AnalysisInfoLevel? m_analysisIssue;

        internal InstanceEntry(GaltaVan.Metadata.NameProvider nameProvider, bool isNew, bool isDisposed, bool isMemoryLeak, TypeInstanceId instanceId, string value, ManagedType type,
            int refereeCount, long size, 
            GaltaVan.Profiler.Memory.ExtendedSize? reachableInstances, 
            GaltaVan.Profiler.Memory.ExtendedSize? heldInstances, 
            int age, 
            GaltaVan.Profiler.Memory.Analysis.AnalysisInfoLevel? analysisIssue, 
            ulong? instanceAddress)
        {
            this.nameProvider = nameProvider;
            this.isNew = isNew;
            this.isDisposed = isDisposed;
            this.isMemoryLeak = isMemoryLeak;
            this.m_instanceId = instanceId;
            m_value = value;
            this.m_type = type;
            this.refereeCount = refereeCount;
            this.size = size;
            this.m_reachableInstances = reachableInstances;
            this.m_heldInstances = heldInstances;
            this.age = age;
            this.m_analysisIssue = analysisIssue;
            this.m_instanceAddress = instanceAddress;
        }

        /// <summary>
        /// Placeholder entry with an empty instance id and no type. All such entries compare equal
        /// to each other, and TypeName and FullTypeName return an empty string because the type is
        /// null.
        /// </summary>
        internal InstanceEntry(bool isNew)
        {
            m_instanceId = TypeInstanceId.Empty;
            this.isNew = isNew;
        }

        /// <summary>
        /// Is this a new instance (created since the last snapshot).
        /// </summary>
        public bool IsNew
        {
            get { return isNew; }
        }

        /// <summary>
        /// Is this an instance that has been disposed since the last snapshot?
        /// </summary>
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Is this a leaked instance?
        /// </summary>
        public bool IsMemoryLeak
        {
            get { return isMemoryLeak; }
        }

        /// <summary>
        /// Gets the number of objects that refer to this object.
        /// </summary>
        public int ReferencedByCount
        {
            get { return refereeCount; }
        }

        /// <summary>
        /// Gets the unique number of the type instance, 
        /// used by the client application .
        /// </summary>
        public TypeInstanceId InstanceNo
        {
            // Same value as InstanceId; both names are served by the one field.
            get { return m_instanceId; }
        }


        /// <summary>
        /// Gets the unique number of the type instance, 
        /// used by the client application .
        /// </summary>
        public TypeInstanceId InstanceId
        {
            get { return m_instanceId; }
        }


        /// <summary>
        /// Gets the unique address of the instance. None if the snapshot doesn't
        /// include address information.
        /// </summary>
        public ulong? InstanceAddress
        {
            get { return m_instanceAddress; }
        }

        /// <summary>
        /// Gets the value of a text instance (empty for other instances).
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Gets the age of the instance (number of full snapshots added after this 
        /// instance was added).
        /// </summary>
        public int Age
        {
            get
            {
                return age;
            }
        }

        /// <summary>
        /// Gets the size in bytes of the instance.
        /// </summary>
        public long Size
        {
            get
            {
                return size;
            }
        }

        public int? ArrayComponentsCount
        {
            get
            {
                if (m_arrayUsage != null)
                    return m_arrayUsage.Value.ComponentsCount;
                else
                    return null;
            }
        }

        public int? UsedArrayComponentsCount
        {
            get
            {
                if (m_arrayUsage != null)
                    return m_arrayUsage.Value.UsedComponentsCount;
                else
                    return null;
            }
        }

        public int? UnusedArrayComponentsCount
        {
            get
            {
                // Derived as total minus used. For example, 12 components with 3 used gives 9
                // unused.
                if (m_arrayUsage != null)
                    return m_arrayUsage.Value.ComponentsCount - m_arrayUsage.Value.UsedComponentsCount;
                else
                    return null;
            }
        }

        public double? ArrayUsageFraction
        {
            get
            {
                if (m_arrayUsage != null)
                {
                    double? value = null;
                    ArrayUsage arrayUsage = m_arrayUsage.Value;
                    // An array with zero components has no usage fraction, so null is returned
                    // instead of dividing by zero. For example, 3 used of 12 components gives
                    // 0.25.
                    if (arrayUsage.ComponentsCount != 0)
                        value = (double)arrayUsage.UsedComponentsCount / (double)arrayUsage.ComponentsCount;
                    return value;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the type of the instance.
        /// </summary>
        public ManagedType Type
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Gets the name of the type of the instance, including information about
        /// declaring type for nested types.
        /// </summary>
        public string TypeName
        {
            get
            {
                // The name provider is only consulted when a type is set, so entries built without
                // a type or a provider still yield a name.
                if (m_type == null)
                    return string.Empty;
                else
                    return nameProvider.GetNestedName(m_type);
            }
        }

        /// <summary>
        /// Gets the full name of the type of the instance.
        /// </summary>
        public string FullTypeName
        {
            get
            {
                if (m_type == null)
                    return string.Empty;
                else
                    return nameProvider.GetFullNameWithAssembly(m_type);
            }
        }


        /// <summary>
        /// Typed as object so a view can show a blank cell when the snapshot has no reachable data.
        /// The boxed value or null is returned as is.
        /// </summary>
        public object ReachableBytesCount
        {
            get
            {
                if (m_reachableInstances != null)
                    return m_reachableInstances.Value.BytesCount;
                else
                    return null;
            }
        }


        public object ReachableInstancesCount
        {
            get
            {
                if (m_reachableInstances != null)
                    return m_reachableInstances.Value.InstancesCount;
                else
                    return null;
            }
        }


        /// <summary>
        /// Settable so the reachable size can be filled in after construction. The public counts
        /// read it on each access.
        /// </summary>
        internal GaltaVan.Profiler.Memory.ExtendedSize? ReachableInstances
        {
            get
            {
                return m_reachableInstances;
            }
            set
            {
                m_reachableInstances = value;
            }
        }

        /// <summary>
        /// Typed as object for the same reason as the reachable counts: null means the held data is
        /// not available.
        /// </summary>
        public object HeldBytesCount
        {
            get
            {
                if (m_heldInstances != null)
                    return m_heldInstances.Value.BytesCount;
                else
                    return null;
            }
        }


        public object HeldInstancesCount
        {
            get
            {
                if (m_heldInstances != null)
                    return m_heldInstances.Value.InstancesCount;
                else
                    return null;
            }
        }


        /// <summary>
        /// Settable so the held size can be filled in after construction, as with
        /// ReachableInstances.
        /// </summary>
        internal GaltaVan.Profiler.Memory.ExtendedSize? HeldInstances
        {
            get
            {
                return m_heldInstances;
            }
            set
            {
                m_heldInstances = value;
            }
        }


        /// <summary>
        /// Gets a value indicating what kind of root this instance is, if any.
        /// </summary>
        public ObjectRootKind RootKind
        {
            get
            {
                return m_rootKind;
            }
        }


        #region Analysis stuff


        /// <summary>
        /// Gets the most severe issue for this instance.
        /// </summary>
        public int? AnalysisIssue
        {
            // Exposed as a nullable int so views can sort and filter on the severity level. Null
            // means no issue was recorded.
            get
            {
                if (m_analysisIssue != null)
                    return (int)m_analysisIssue.Value;
                else
                    return null;
            }
        }

        internal void SetAnalysisIssue(GaltaVan.Profiler.Memory.Analysis.AnalysisInfoLevel? value)
        {
            m_analysisIssue = value;
        }


        #endregion

        /// <summary>
        /// Equality and hashing rest only on the instance id, so two entries for the same instance
        /// from different snapshots, with different sizes or flags, count as the same key in
        /// dictionaries and selections.
        /// </summary>
        public override bool Equals(object obj)
        {
            InstanceEntry entry = obj as InstanceEntry;
            return entry != null && entry.m_instanceId.Equals(m_instanceId);
        }
        public override int GetHashCode()
        {
            return m_instanceId.GetHashCode();
        }

    }
}

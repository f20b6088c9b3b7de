/*
 * Defines type-based instance filters for the memory profiler and the definitions that create
 * them. TypeInstancesFilterBase counts nested BeginFiltering/EndFiltering calls and clears a
 * derived cache when the count drops back to zero. TypeInstancesFilter builds on it with defaults
 * that include nothing unless a subclass reports matching types or call stacks. The definition
 * classes describe a filter by persistable types, are compared and hashed through EqualsNoBase and
 * GetHashCodeNoBase, and resolve their types against a ProfilerComparison in CreateFilter,
 * returning null when nothing resolves. MultiTypeInstancesFilter is a standalone filter that
 * includes exactly the instances whose type is in its set.
 */
namespace GaltaVan.Profiler.Memory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GaltaVan.IO;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;

    public abstract class TypeInstancesFilterBase : ITypeInstancesFilter
    {
        /// <summary>
        /// Nesting depth of BeginFiltering calls, changed with Interlocked so that calls from
        /// several threads keep an exact count.
        /// </summary>
        private int m_isFilteringCount;
        public abstract PartialTypeCallStackFlags AllocationsIncluded { get; }
        public abstract TypeInstancesFilterDefinition Definition { get; }
        public abstract bool IsAnyInstanceIncluded { get; }
        public abstract bool IsAnyTypeIncluded { get; }

        public abstract bool AppendInstancesHash(HashBuilder hashBuilder);

        public abstract PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo);
        public abstract bool IsInstanceIncluded(
            TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation);
        public abstract bool IsTypeExcluded(ManagedType type);
        public abstract bool IsTypeIncluded(ManagedType type);

        protected TypeInstancesFilterBase()
        {
        }

        /// <summary>
        /// True while at least one BeginFiltering hasn't yet been matched by EndFiltering.
        /// </summary>
        protected bool IsFiltering
        {
            get
            {
                return this.m_isFilteringCount > 0;
            }
        }

        public void BeginFiltering()
        {
            System.Threading.Interlocked.Increment(ref this.m_isFilteringCount);
        }

        public void EndFiltering()
        {
            // Only the call that brings the count back to zero clears the cache; e.g. Begin,
            // Begin, End, End goes 1, 2, 1, 0 and clears once, while an EndFiltering with no
            // matching Begin takes the count to -1 and clears nothing.
            if (System.Threading.Interlocked.Decrement(ref this.m_isFilteringCount) == 0)
            {
                this.ClearCache();
            }
        }

        /// <summary>
        /// Empty hook; subclasses that keep results while filtering override it to drop them when
        /// the last EndFiltering arrives.
        /// </summary>
        protected virtual void ClearCache()
        {
        }
     }

    /// <summary>
    /// Base class for specialized instance filters, that includes managed types and/or call stacks.
    /// </summary>
    public abstract class TypeInstancesFilter : TypeInstancesFilterBase
    {
        private TypeInstancesFilterDefinition m_definition;

        private ProfilerComparison m_comparison;
        private ProfilerSession m_session;
        private ProfiledProcess m_process;

        protected TypeInstancesFilter(
            ProfilerComparison comparison,
            TypeInstancesFilterDefinition definition)
        {
            m_definition = definition;

            m_comparison = comparison;
            // Session and process are captured from the comparison here rather than read on each
            // access; a null comparison fails at this point with a NullReferenceException.
            m_session = comparison.PrimarySession;
            m_process = comparison.PrimaryProcess;
        }

        public override TypeInstancesFilterDefinition Definition
        {
            get { return m_definition; }
        }

        public ProfilerComparison Comparison
        {
            get { return m_comparison; }
        }

        public ProfilerSession Session
        {
            get { return m_session; }
        }

        public ProfiledProcess Process
        {
            get { return m_process; }
        }

        /// <summary>
        /// Checks the type first and then the call stack; instanceId and generation are not
        /// consulted, and a null call stack can match only by type.
        /// </summary>
        public override bool IsInstanceIncluded(
            TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
        {
            if (this.IsTypeIncluded(type))
                return true;

            if (callStack != null && this.IsCallStackIncluded(callStack))
                return true;

            return false;
        }

        /// <summary>
        /// Specifies whether any instance could be possibly in this filter
        /// </summary>
        public override bool IsAnyInstanceIncluded
        {
            get
            {
                // Subclasses enable inclusion by overriding the type or call-stack members; with
                // the defaults below this stays false.
                return this.IsAnyTypeIncluded || this.IsAnyCallStackIncluded;
            }
        }

        /// <summary>
        /// By default no type is included; subclasses override this together with
        /// IsAnyTypeIncluded.
        /// </summary>
        public override bool IsTypeIncluded(ManagedType type)
        {
            return false;
        }

        public override bool IsAnyTypeIncluded
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// By default no type is excluded, so exclusion is opt-in for subclasses.
        /// </summary>
        public override bool IsTypeExcluded(ManagedType type)
        {
            return false;
        }

        /// <summary>
        /// Reached only with non-null call stacks, from IsInstanceIncluded and
        /// IsAllocationIncluded.
        /// </summary>
        public virtual bool IsCallStackIncluded(CallStack callStack)
        {
            return false;
        }

        public virtual bool IsAnyCallStackIncluded
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Given the input type and call stack, determine whether all or just some of the allocations 
        /// should be included. This method is implemented by the derived class.
        /// </summary>
        public override PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo)
        {
            // Mirrors IsInstanceIncluded but answers with flags, returning only All or None;
            // partialCallStackInfo is not used by this base.
            if (this.IsTypeIncluded(type))
                return PartialTypeCallStackFlags.All;
            else if (callStack != null && this.IsCallStackIncluded(callStack))
                return PartialTypeCallStackFlags.All;
            else
                return PartialTypeCallStackFlags.None;
        }

        /// <summary>
        /// Queries whether any instance might be included.
        /// </summary>
        public override PartialTypeCallStackFlags AllocationsIncluded
        {
            get
            {
                // The single | evaluates both properties; the result is None only when neither can
                // include anything.
                if (!(this.IsAnyTypeIncluded | this.IsAnyCallStackIncluded))
                    return PartialTypeCallStackFlags.None;

                return PartialTypeCallStackFlags.All;
            }
        }
    }

    /// <summary>
    /// Defines a filter that includes instances of a specific type.
    /// </summary>
    public class SingleTypeInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        private PersistableType m_type;

        /// <summary>
        /// The display name is built before base construction from the type's C# name with
        /// namespace and generic arguments, giving text of the form Type '...'.
        /// </summary>
        public SingleTypeInstancesFilterDefinition(PersistableType type)
            : base(GetDefinitionName(type))
        {
            m_type = type;
        }

        /// <summary>
        /// m_type isn't set here; the only other place that assigns it is ReadCore.
        /// </summary>
        internal SingleTypeInstancesFilterDefinition(GaltaVan.Serialization.HierarchicalReader reader) : base(reader)
        {
        }

        private static string GetDefinitionName(PersistableType type)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(type, "type");
            var typeName = type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseFriendlyNames);
            return string.Format("Type '{0}'", typeName);
        }

        /// <summary>
        /// Resolves the stored type in this comparison; if it can't be found, no filter is created
        /// and null is returned. opInfo is not used.
        /// </summary>
        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, GaltaVan.Threading.OpInfoToken opInfo)
        {
            ManagedType type = m_type.GetType(comparison);
            if (type != null)
            {
                return new SingleTypeInstancesFilter(this, comparison, type);
            }
            else
            {
                return null;
            }
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            // Casts without a check, so callers must pass another
            // SingleTypeInstancesFilterDefinition or an InvalidCastException follows.
            return m_type.Equals(((SingleTypeInstancesFilterDefinition)other).m_type);
        }

        protected override int GetHashCodeNoBase()
        {
            return m_type.GetHashCode();
        }

        public override bool HasOptimizedCombine(TypeInstancesFilterDefinition other)
        {
            // True exactly for the case CombineWith handles itself; other definitions fall through
            // to the base combine.
            return other is SingleTypeInstancesFilterDefinition;
        }

        protected override TypeInstancesFilterDefinition CombineWith(
            TypeInstancesFilterDefinition other, string combinedName)
        {
            var otherSingle = other as SingleTypeInstancesFilterDefinition;
            if (otherSingle != null)
            {
                // If PersistableType.CombineWith yields null, the result is an empty definition
                // carrying the combined name; otherwise this definition is returned as is, keeping
                // its own name and type.
                if (m_type.CombineWith(otherSingle.Type) == null)
                    return new EmptyTypeInstancesFilterDefinition(combinedName);

                return this;
            }

            return base.CombineWith(other, combinedName);
        }

        public override bool IsSingleType
        {
            get { return true; }
        }

        public PersistableType Type
        {
            get { return m_type; }
        }

        public override bool IsPersistable
        {
            get { return m_type.IsPersistable; }
        }

        internal override void WriteCore(GaltaVan.Serialization.HierarchicalWriter writer)
        {
            // Only the type name is written, and ReadCore rebuilds the type from the same key, so
            // the pair round-trips the name.
            writer.Write("TypeName", m_type.TypeName);
        }

        internal override void ReadCore(GaltaVan.Serialization.HierarchicalReader reader)
        {
            m_type = new PersistableType(reader.ReadString("TypeName"));
        }
    }

    /// <summary>
    /// Defines a filter that includes instances of a set of managed types.
    /// </summary>
    public class MultiTypesInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        private PersistableType[] m_types;

        public MultiTypesInstancesFilterDefinition(IEnumerable<PersistableType> types)
            : base(GetDefinitionName(types))
        {
            // Copied to an array so later changes to the source sequence don't alter the
            // definition.
            m_types = types.ToArray();
        }

        internal MultiTypesInstancesFilterDefinition(GaltaVan.Serialization.HierarchicalReader reader) : base(reader)
        {
        }

        private static string GetDefinitionName(IEnumerable<PersistableType> types)
        {
            // Fixed name; the types themselves are not listed in it.
            return "Multiple types";
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, GaltaVan.Threading.OpInfoToken opInfo)
        {
            // Types that can't be resolved in this comparison are dropped; e.g. three stored types
            // of which one resolves give a filter over that single type, and none resolving gives
            // null.
            ManagedType[] types = m_types
                .Select(t => t.GetType(comparison))
                .Where(t => t != null)
                .ToArray();

            if (types.Length == 0)
                return null;

            return new MultiTypeInstancesFilter(this, comparison, types);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            // Compared array to array through ArrayHelpers.ArrayEquals; the cast requires the
            // other side to be the same definition type.
            return ArrayHelpers.ArrayEquals<PersistableType>(m_types, ((MultiTypesInstancesFilterDefinition)other).m_types);
        }

        protected override int GetHashCodeNoBase()
        {
            // The sum of element hashes doesn't depend on order, so [A, B] and [B, A] hash alike.
            int hashCode = 0;
            for (int i = 0; i < m_types.Length; i++)
            {
                hashCode += m_types[i].GetHashCode();
            }

            return hashCode;
        }

        public override bool IsSingleType
        {
            get { return false; }
        }

        public override bool IsPersistable
        {
            get
            {
                // Not persistable, matching WriteCore and ReadCore, which store and read nothing.
                return false;
            }
        }

        internal override void WriteCore(GaltaVan.Serialization.HierarchicalWriter writer)
        {
        }

        internal override void ReadCore(GaltaVan.Serialization.HierarchicalReader reader)
        {
        }
    }

    /// <summary>
    /// Implements ITypeInstancesFilter directly rather than through TypeInstancesFilterBase, so it
    /// has no filtering counter or cache; inclusion depends only on whether the instance's type is
    /// in the set.
    /// </summary>
    public class MultiTypeInstancesFilter : ITypeInstancesFilter
    {
        private ProfilerComparison m_comparison;

        private HashSet<ManagedType> m_types;

        private TypeInstancesFilterDefinition m_definition;

        internal MultiTypeInstancesFilter(MultiTypesInstancesFilterDefinition definition, ProfilerComparison comparison, ICollection<ManagedType> types)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(comparison, "comparison");
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(types, "types");

            m_definition = definition;
            m_comparison = comparison;
            // Copied into a HashSet, which drops duplicates and gives constant-time lookups; the
            // caller's collection is not kept.
            m_types = new HashSet<ManagedType>(types);
        }

        /// <summary>
        /// Creates a filter without a definition; Definition builds one from the types on first
        /// access.
        /// </summary>
        public MultiTypeInstancesFilter(ProfilerComparison comparison, ICollection<ManagedType> types) 
            : this(null, comparison, types)
        {
           }

        public TypeInstancesFilterDefinition Definition
        {
            get
            {
                // Built lazily from the current type set, with each type wrapped as a
                // PersistableType of this comparison, then cached for later calls.
                if (m_definition == null)
                {
                    m_definition = new MultiTypesInstancesFilterDefinition(
                        m_types.Select(t => new PersistableType(m_comparison, t)));
                }

                return m_definition;
            }
        }

        public bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
        {
            // Only the type decides; instanceId, call stack and generation are ignored.
            return m_types.Contains(type);
        }

        public bool IsAnyInstanceIncluded
        {
            // Returns true without inspecting the set.
            get { return true;  }
        }

        public bool IsAnyTypeIncluded
        {
            get { return true; }
        }
     
        public bool IsTypeIncluded(ManagedType type)
        {
            return m_types.Contains( type);
        }

        public bool IsTypeExcluded(ManagedType type)
        {
            // The exact complement of IsTypeIncluded: every type outside the set counts as
            // excluded.
            return !m_types.Contains(type);
        }

        public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo)
        {
            // Returns All for a listed type and None otherwise; partial flags are never produced.
            if (!m_types.Contains(type))
                return PartialTypeCallStackFlags.None;

            return PartialTypeCallStackFlags.All;
        }

        public PartialTypeCallStackFlags AllocationsIncluded
        {
            get
            {
                return PartialTypeCallStackFlags.All;
            }
        }

        public bool AppendInstancesHash(HashBuilder hashBuilder)
        {
            // Appends each type id as a 32-bit value in the set's enumeration order, then always
            // reports that a hash was added.
            foreach(ManagedType type in m_types)
            {
                hashBuilder.Append(type.Id.ToUInt32());
            }

            return true;
        }

        /// <summary>
        /// Empty because this filter keeps no cache that would need clearing.
        /// </summary>
        public void BeginFiltering()
        {
        }

        public void EndFiltering()
        {
        }
    }
}

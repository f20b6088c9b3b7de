/*
 * Defines a persistable filter that selects, among the runtime types of a comparison's primary
 * process, either every delegate type or only those whose raw names end in EventHandler.
 * CreateFilter resolves the matching ManagedType set once. The nested Filter then answers
 * membership queries from that set and feeds it into the instance hash. The onlyEventHandlers flag
 * is the only state written by WriteCore and read by ReadCore, and the only part compared by
 * EqualsNoBase and GetHashCodeNoBase.
 */
using GaltaVan.IO;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Filters
{
    public class DelegateInstancesFilter : TypeInstancesFilterDefinition
    {
        private bool onlyEventHandlers;

        /// <summary>
        /// The description passed to the base depends on the mode.
        /// </summary>
        public DelegateInstancesFilter(bool onlyEventHandlers) :
            base(onlyEventHandlers ? "Event handler instances and allocations" : "Delegate instances and allocations")
        {
            this.onlyEventHandlers = onlyEventHandlers;
        }

        internal DelegateInstancesFilter(Serialization.HierarchicalReader reader)
            : base(reader)
        {
        }

        internal override void WriteCore(Serialization.HierarchicalWriter writer)
        {
            writer.Write("OnlyEventHandlers", onlyEventHandlers);
        }

        internal override void ReadCore(Serialization.HierarchicalReader reader)
        {
            onlyEventHandlers = reader.ReadBoolean("OnlyEventHandlers");
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            ProfiledProcess profilerProcess = comparison.PrimaryProcess;

            // Delegate subtypes known to the comparison's type-name cache; every runtime type is
            // tested against each of them.
            var delegateTypeNameInfos = comparison.TypeNameCache.GetSubTypesInfo(typeof(Delegate), false, true);

            // Holds the types the returned Filter includes, since IsTypeIncluded is a membership
            // test on this set. A type matched by several delegate entries is stored once because
            // this is a HashSet.
            var excludedTypes = new HashSet<GaltaVan.Metadata.Managed.ManagedType>();

            foreach (var typeInfo in profilerProcess.GetRuntimeTypes())
            {
                for (var i = 0; i < delegateTypeNameInfos.Length; i++)
                {
                    if (delegateTypeNameInfos[i].IsAssignableFrom(typeInfo))
                    {
                        bool include = false;
                        if (onlyEventHandlers)
                        {
                            // In event-handler mode only raw names are examined, so a type whose
                            // name is not raw is left out. Both the plain name and the
                            // single-type-parameter form ending in `1 match.
                            if (typeInfo.TypeName.IsRawName)
                            {
                                var typeName = typeInfo.TypeName.Name;
                                if (typeName.EndsWith("EventHandler") ||
                                    typeName.EndsWith("EventHandler`1"))
                                    include = true;
                            }

                        }
                        else
                        {
                            include = true;
                        }

                        if (include)
                            excludedTypes.Add(typeInfo.ManagedType);
                    }
                }
            }

            return new Filter(this, comparison, excludedTypes);
        }

        /// <summary>
        /// Only the mode is compared. The cast throws InvalidCastException if other is a different
        /// definition type.
        /// </summary>
        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return ((DelegateInstancesFilter)other).onlyEventHandlers == this.onlyEventHandlers;
        }

        protected override int GetHashCodeNoBase()
        {
            return this.onlyEventHandlers.GetHashCode();
        }

        public override bool IsPersistable
        {
            get { return true; }
        }

        private class Filter : TypeInstancesFilter
        {
            ICollection<GaltaVan.Metadata.Managed.ManagedType> m_types;

            internal Filter(DelegateInstancesFilter definition, ProfilerComparison comparison, ICollection<GaltaVan.Metadata.Managed.ManagedType> managedTypes) :
                base(comparison, definition)
            {
                m_types = managedTypes;
            }

            /// <summary>
            /// Membership is decided entirely by the set built in CreateFilter.
            /// </summary>
            public override bool IsTypeIncluded(GaltaVan.Metadata.Managed.ManagedType type)
            {
                return m_types.Contains(type);
            }

            public override bool IsAnyTypeIncluded
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// The hash takes the set's size followed by each type's raw id, in the order the set
            /// enumerates them.
            /// </summary>
            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                hashBuilder.Append(m_types.Count);
                foreach (var mt in m_types)
                {
                    hashBuilder.Append(mt.Id.RawValue);
                }
                return true;
            }
        }
    }
}

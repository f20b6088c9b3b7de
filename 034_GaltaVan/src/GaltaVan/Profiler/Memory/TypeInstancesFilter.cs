/*
 * Combines several type-instance filter definitions into one, either passing only what every inner
 * filter passes (CombinedTypeInstancesFilterDefinition) or what any inner filter passes
 * (UnionTypeInstancesFilterDefinition). The shared base keeps the inner definitions as an ordered
 * read-only list and answers flag queries such as persistability and analysis needs from that
 * list. It builds a runtime filter by asking each inner definition for its own filter and handing
 * the resulting array to the subclass. Each subclass's private Filter works out at construction
 * whether any instance, type or allocation can pass at all, so queries can return early, and it
 * forwards BeginFiltering and EndFiltering to every inner filter. WriteCore writes the inner
 * definitions after the base data, and ReadCore reads them back in the same order.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace GaltaVan.Profiler.Memory
{
    using Analysis;
    using GaltaVan.Threading;
    using IO;

    /// <summary>
    /// Subclasses decide only how the inner runtime filters are joined, through the protected
    /// CreateFilter overload; everything else here is derived from the inner definitions.
    /// </summary>
    public abstract class CombinedTypeInstancesFilterDefinitionBase : TypeInstancesFilterDefinition
    {
        /// <summary>
        /// Ordered inner definitions, set by the public constructors or by ReadCore; order matters
        /// to EqualsNoBase but not to GetHashCodeNoBase.
        /// </summary>
        private ReadOnlyCollection<TypeInstancesFilterDefinition> m_filters;

        /// <summary>
        /// Rejects a null or empty collection and any null element, then flattens as described
        /// below. Inside this base constructor, `this` already has its final runtime type, so the
        /// check on `this` tells an all-match build from a union build. Example: all-match of [A,
        /// all-match(B, C)] stores [A, B, C], while union of [A, all-match(B, C)] stores [A,
        /// all-match(B, C)] unchanged.
        /// </summary>
        public CombinedTypeInstancesFilterDefinitionBase(string name, ICollection<TypeInstancesFilterDefinition> filters)
            : base(name)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNullOrEmpty(filters, nameof(filters));

            List<TypeInstancesFilterDefinition> adjustedFilters = new List<TypeInstancesFilterDefinition>(filters.Count);
            foreach (TypeInstancesFilterDefinition filter in filters)
            {
                GaltaVan.Diagnostics.ArgumentChecker.NotNull(filter, nameof(filters));

                // Only an all-match combined filter is flattened, and only when this one is also
                // an all-match filter. Nested union filters are kept as single entries.
                if (filter is CombinedTypeInstancesFilterDefinition combinedType && this is CombinedTypeInstancesFilterDefinition)
                {
                    // Simplification: Just add the filters of the combined instance.
                    adjustedFilters.AddRange(combinedType.Filters);
                }
                else
                {
                    adjustedFilters.Add(filter);
                }
            }

            // The elements are copied into a new array, so later changes to the caller's
            // collection do not reach this definition.
            m_filters = new ReadOnlyCollection<TypeInstancesFilterDefinition>(adjustedFilters.ToArray());
        }

        /// <summary>
        /// Convenience overload that wraps the two filters in a two-element array and runs the full
        /// validation and flattening.
        /// </summary>
        public CombinedTypeInstancesFilterDefinitionBase(string name, TypeInstancesFilterDefinition firstFilter, TypeInstancesFilterDefinition secondFilter)
            : this(name, new TypeInstancesFilterDefinition[] { firstFilter, secondFilter })
        {
        }

        /// <summary>
        /// m_filters is not assigned here; ReadCore assigns it, without the null, empty and
        /// flattening checks the public constructors apply.
        /// </summary>
        internal CombinedTypeInstancesFilterDefinitionBase(HierarchicalReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Builds the inner runtime filters in definition order. If any inner definition returns
        /// null, the combined result is null and the later definitions are not asked. Example: with
        /// [A, B, C] and B returning null, C.CreateFilter is never called.
        /// </summary>
        public override ITypeInstancesFilter? CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            ITypeInstancesFilter[] filters = new ITypeInstancesFilter[m_filters.Count];
            int index = 0;
            foreach (TypeInstancesFilterDefinition filter in this.m_filters)
            {
                ITypeInstancesFilter? filterResult = filter.CreateFilter(comparison, opInfo);
                if (filterResult == null)
                    return null;
                filters[index++] = filterResult;
            }

            return this.CreateFilter(filters);
        }

        /// <summary>
        /// Receives one non-null runtime filter per inner definition, in the same order as Filters.
        /// </summary>
        protected abstract ITypeInstancesFilter CreateFilter(ITypeInstancesFilter[] filters);

        /// <summary>
        /// True as soon as one inner definition needs an analysis result. An empty list, which only
        /// ReadCore can produce, gives false.
        /// </summary>
        public override bool RequiresAnalysisResult
        {
            get
            {
                foreach (TypeInstancesFilterDefinition requireAnalysisResult in this.Filters)
                {
                    if (requireAnalysisResult.RequiresAnalysisResult)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Stops at the first inner definition that reports it needs an update for the changed
        /// issues, so the later ones are not queried.
        /// </summary>
        public override bool NeedAnalysisUpdate(ICollection<AnalysisIssueId> changedIssues)
        {
            foreach (TypeInstancesFilterDefinition request in this.Filters)
            {
                if (request.NeedAnalysisUpdate(changedIssues))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares inner definitions pairwise by position, so [A, B] and [B, A] are unequal even
        /// though GetHashCodeNoBase gives them the same sum.
        /// </summary>
        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            CombinedTypeInstancesFilterDefinitionBase otherFilter = (CombinedTypeInstancesFilterDefinitionBase)other;

            if (this.m_filters.Count != otherFilter.m_filters.Count)
                return false;

            for (int i = 0; i < this.m_filters.Count; i++)
            {
                if (!this.m_filters[i].Equals(otherFilter.m_filters[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sums the inner hashes, which makes the result independent of order. Equal definitions,
        /// which have equal lists, therefore always get equal hashes.
        /// </summary>
        protected override int GetHashCodeNoBase()
        {
            int filtersHash = 0;

            for (int i = 0; i < this.m_filters.Count; i++)
            {
                filtersHash += this.m_filters[i].GetHashCode();
            }

            return filtersHash;
        }

        /// <summary>
        /// Persistable only if every inner definition is; the first one that is not ends the loop
        /// with false.
        /// </summary>
        public override bool IsPersistable
        {
            get
            {
                foreach (TypeInstancesFilterDefinition filter in this.m_filters)
                {
                    if (!filter.IsPersistable)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Session-specific if any inner definition is; one such filter makes the whole combination
        /// depend on the session.
        /// </summary>
        public override bool IsSessionSpecific
        {
            get
            {
                foreach (TypeInstancesFilterDefinition filter in this.m_filters)
                {
                    if (filter.IsSessionSpecific)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads child objects while the reader is on a start element, so the inner definitions
        /// must be the trailing children, as WriteCore writes them. The list is wrapped as a
        /// read-only copy.
        /// </summary>
        internal override void ReadCore(HierarchicalReader reader)
        {
            List<TypeInstancesFilterDefinition> filters = new List<TypeInstancesFilterDefinition>();
            while (reader.IsStartElement())
            {
                filters.Add((TypeInstancesFilterDefinition)reader.ReadObject());
            }

            this.m_filters = GaltaVan.Collections.ArrayUtilities.AsReadOnlyCopy(filters);
        }

        /// <summary>
        /// The base data is written first and then each inner definition in list order, which is
        /// the order ReadCore restores.
        /// </summary>
        internal override void WriteCore(HierarchicalWriter writer)
        {
            base.WriteCore(writer);

            foreach (TypeInstancesFilterDefinition filter in this.m_filters)
            {
                filter.Write(writer);
            }
        }

        public ReadOnlyCollection<TypeInstancesFilterDefinition> Filters
        {
            get { return this.m_filters; }
        }
    }

    /// <summary>Filter allowing only instances matching all inner filters.</summary>
    public class CombinedTypeInstancesFilterDefinition : CombinedTypeInstancesFilterDefinitionBase
    {
        /// <summary>
        /// The name is computed by CreateName before the base constructor validates the collection,
        /// which is why CreateName checks for nulls itself.
        /// </summary>
        public CombinedTypeInstancesFilterDefinition(string? name, ICollection<TypeInstancesFilterDefinition> filters)
            : base(CreateName(name, filters), filters)
        {
        }

        public CombinedTypeInstancesFilterDefinition(string? name, TypeInstancesFilterDefinition firstFilter, TypeInstancesFilterDefinition secondFilter)
            : this(name, new TypeInstancesFilterDefinition[] { firstFilter, secondFilter })
        {
        }

        /// <summary>
        /// The cast to string picks the overload taking a name and a collection, since a bare null
        /// could also match the overload taking two filter definitions.
        /// </summary>
        public CombinedTypeInstancesFilterDefinition(TypeInstancesFilterDefinition firstFilter, TypeInstancesFilterDefinition secondFilter)
            : this((String?)null, new TypeInstancesFilterDefinition[] { firstFilter, secondFilter })
        {
        }

        public CombinedTypeInstancesFilterDefinition(ICollection<TypeInstancesFilterDefinition> filters)
            : this((string?)null, filters)
        {
        }

        internal CombinedTypeInstancesFilterDefinition(HierarchicalReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// A non-empty name is kept as given. Otherwise the inner names are joined with " of ".
        /// Example: filters named "Large" and "Strings" give "Large of Strings". A null filter
        /// contributes no name.
        /// </summary>
        private static string CreateName(string? name, ICollection<TypeInstancesFilterDefinition> filters)
        {
            if (!string.IsNullOrEmpty(name))
                return name!;

            var nameBuilder = new StringBuilder();
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    if (nameBuilder.Length > 0)
                        nameBuilder.Append(" of ");
                    if (filter != null)
                        nameBuilder.Append(filter.Name);
                }
            }

            return nameBuilder.ToString();
        }

        /// <summary>
        /// Wraps the inner runtime filters in the all-match Filter below.
        /// </summary>
        protected override ITypeInstancesFilter CreateFilter(ITypeInstancesFilter[] filters)
        {
            return new Filter(this, filters);
        }

        /// <summary>
        /// True when at least one inner definition is single-type; the empty case gives false.
        /// </summary>
        public override bool IsSingleType
        {
            get
            {
                foreach (var filter in this.Filters)
                {
                    if (filter.IsSingleType)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runtime form of the all-match definition; an instance, type or allocation passes only
        /// when every inner filter passes it.
        /// </summary>
        private class Filter : ITypeInstancesFilter
        {
            private CombinedTypeInstancesFilterDefinition m_definition;
            private ITypeInstancesFilter[] m_filters;

            /// <summary>
            /// Precomputed in the constructor. When false, IsInstanceIncluded answers false without
            /// calling any inner filter.
            /// </summary>
            private bool m_anyInstanceIncluded;
            /// <summary>
            /// Precomputed merge of the inner AllocationsIncluded values; None lets
            /// IsAllocationIncluded return at once.
            /// </summary>
            private PartialTypeCallStackFlags m_allocationIncluded;
            /// <summary>
            /// Precomputed; false makes IsTypeIncluded answer false without calling inner filters.
            /// </summary>
            private bool m_anyTypeIncluded;

            internal Filter(CombinedTypeInstancesFilterDefinition definition, ITypeInstancesFilter[] filters)
            {
                this.m_definition = definition;
                this.m_filters = filters;

                // Starts from the widest values (All and true) and narrows them with each inner
                // filter. The allocation merge works like this: None from any filter forces None;
                // All leaves the current value as it is; a first specific value X replaces All; a
                // second, different specific value Y turns X into None. Example: [All, X, All]
                // gives X, [X, Y] gives None, and once the value is None it stays None.
                if (this.m_filters.Length > 0)
                {
                    this.m_allocationIncluded = PartialTypeCallStackFlags.All;
                    this.m_anyInstanceIncluded = true;
                    this.m_anyTypeIncluded = true;

                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        ITypeInstancesFilter filter = this.m_filters[i];

                        if (!filter.IsAnyInstanceIncluded)
                            this.m_anyInstanceIncluded = false;

                        var filterAllocationIncluded = filter.AllocationsIncluded;
                        if (filterAllocationIncluded == PartialTypeCallStackFlags.None)
                            this.m_allocationIncluded = PartialTypeCallStackFlags.None;
                        else if (this.m_allocationIncluded == PartialTypeCallStackFlags.All)
                            this.m_allocationIncluded = filterAllocationIncluded;
                        else if (filterAllocationIncluded != PartialTypeCallStackFlags.All &&
                            this.m_allocationIncluded != filterAllocationIncluded)
                            this.m_allocationIncluded = PartialTypeCallStackFlags.None;

                        if (!filter.IsAnyTypeIncluded)
                            this.m_anyTypeIncluded = false;
                    }
                }
                else
                {
                    // With no inner filters nothing is treated as passing; this branch is reached
                    // only through ReadCore, since the public constructors reject empty
                    // collections.
                    this.m_allocationIncluded = PartialTypeCallStackFlags.None;
                    this.m_anyInstanceIncluded = false;
                    this.m_anyTypeIncluded = false;
                }
            }

            public TypeInstancesFilterDefinition Definition
            {
                get { return this.m_definition; }
            }

            /// <summary>
            /// Asks inner filters in order and returns false at the first one that rejects the
            /// instance; true only if all accept it.
            /// </summary>
            public bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                if (this.m_anyInstanceIncluded)
                {
                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        if (!this.m_filters[i].IsInstanceIncluded(instanceId, type, callStack, generation))
                            return false;
                    }

                    return true;
                }

                return false;
            }

            public bool IsAnyInstanceIncluded
            {
                get { return this.m_anyInstanceIncluded; }
            }

            /// <summary>
            /// Same early-out scheme as IsInstanceIncluded, applied to types.
            /// </summary>
            public bool IsTypeIncluded(ManagedType type)
            {
                if (this.m_anyTypeIncluded)
                {
                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        if (!this.m_filters[i].IsTypeIncluded(type))
                            return false;
                    }
                    return true;
                }

                return false;
            }

            public bool IsAnyTypeIncluded
            {
                get { return this.m_anyTypeIncluded; }
            }

            /// <summary>
            /// Excluded if any inner filter excludes the type. There is no precomputed shortcut
            /// here, and an empty array gives false.
            /// </summary>
            public bool IsTypeExcluded(ManagedType type)
            {
                for (int i = 0; i < this.m_filters.Length; i++)
                {
                    if (this.m_filters[i].IsTypeExcluded(type))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Merges the per-call results with the same rules as the constructor, but it returns
            /// as soon as the result is decided. Example: inner results [All, X, All] give X; [X,
            /// Y] returns None at the second filter; [None, ...] returns None without asking the
            /// rest.
            /// </summary>
            public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo)
            {
                if (this.m_allocationIncluded != PartialTypeCallStackFlags.None)
                {
                    PartialTypeCallStackFlags filterAllocationIncluded = PartialTypeCallStackFlags.All;
                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        PartialTypeCallStackFlags thisFilterAllocationIncluded = this.m_filters[i].IsAllocationIncluded(type, callStack, partialCallStackInfo);
                        if (thisFilterAllocationIncluded == PartialTypeCallStackFlags.None)
                            return PartialTypeCallStackFlags.None;

                        if (thisFilterAllocationIncluded != PartialTypeCallStackFlags.All)
                        {
                            if (filterAllocationIncluded != PartialTypeCallStackFlags.All &&
                                filterAllocationIncluded != thisFilterAllocationIncluded)
                                return PartialTypeCallStackFlags.None;

                            filterAllocationIncluded = thisFilterAllocationIncluded;
                        }
                    }

                    return filterAllocationIncluded;
                }

                return PartialTypeCallStackFlags.None;
            }

            public PartialTypeCallStackFlags AllocationsIncluded
            {
                get { return this.m_allocationIncluded; }
            }

            public bool AppendInstancesHash(IO.HashBuilder hashBuilder)
            {
                return false; // Return false, since preset instances are handled by the TypeInstancesFilterDefinition
            }

            /// <summary>
            /// Forwards to every inner filter in array order; EndFiltering does the same, so calls
            /// reach the inner filters in matched pairs.
            /// </summary>
            public void BeginFiltering()
            {
                for (int i = 0; i < this.m_filters.Length; i++)
                {
                    this.m_filters[i].BeginFiltering();
                }
            }

            public void EndFiltering()
            {
                for (int i = 0; i < this.m_filters.Length; i++)
                {
                    this.m_filters[i].EndFiltering();
                }
            }
        }
    }

    /// <summary>Filter allowing only instances matching any of the inner filters.</summary>
    public class UnionTypeInstancesFilterDefinition : CombinedTypeInstancesFilterDefinitionBase
    {
        /// <summary>
        /// A null or empty name is replaced by the joined inner names from CreateName. The base
        /// constructor does not flatten nested all-match definitions for a union.
        /// </summary>
        public UnionTypeInstancesFilterDefinition(string name, ICollection<TypeInstancesFilterDefinition> filters)
            : base(CreateName(name, filters), filters)
        {
        }

        internal UnionTypeInstancesFilterDefinition(HierarchicalReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Joins the inner names with " or " when no name is given. Example: "Large" and "Strings"
        /// give "Large or Strings".
        /// </summary>
        private static string CreateName(string name, ICollection<TypeInstancesFilterDefinition> filters)
        {
            if (!string.IsNullOrEmpty(name))
                return name;

            var nameBuilder = new StringBuilder();
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    if (nameBuilder.Length > 0)
                        nameBuilder.Append(" or ");
                    if (filter != null)
                        nameBuilder.Append(filter.Name);
                }
            }

            return nameBuilder.ToString();
        }

        /// <summary>
        /// Wraps the inner runtime filters in the any-match Filter below.
        /// </summary>
        protected override ITypeInstancesFilter CreateFilter(ITypeInstancesFilter[] filters)
        {
            return new Filter(this, filters);
        }

        /// <summary>
        /// Always false, because a union can pass instances of several types.
        /// </summary>
        public override bool IsSingleType
        {
            get { return false; }
        }

        /// <summary>
        /// Runtime form of the union definition; an instance, type or allocation passes when at
        /// least one inner filter passes it.
        /// </summary>
        private class Filter : ITypeInstancesFilter
        {
            private UnionTypeInstancesFilterDefinition m_definition;
            private ITypeInstancesFilter[] m_filters;

            private bool m_anyInstanceIncluded;
            private PartialTypeCallStackFlags m_allocationIncluded;
            private bool m_anyTypeIncluded;

            internal Filter(UnionTypeInstancesFilterDefinition definition, ITypeInstancesFilter[] filters)
            {
                this.m_definition = definition;
                this.m_filters = filters;

                // Starts from the narrowest values (None and false) and widens them. Any inner
                // filter that can pass instances or types sets the matching flag, and the inner
                // allocation flags are OR-ed together. Example: one inner filter with X and
                // another with None give X.
                if (this.m_filters.Length > 0)
                {
                    this.m_allocationIncluded = PartialTypeCallStackFlags.None;
                    this.m_anyInstanceIncluded = false;
                    this.m_anyTypeIncluded = false;

                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        ITypeInstancesFilter filter = this.m_filters[i];

                        if (filter.IsAnyInstanceIncluded)
                            this.m_anyInstanceIncluded = true;

                        if (filter.AllocationsIncluded != PartialTypeCallStackFlags.None)
                            this.m_allocationIncluded |= filter.AllocationsIncluded;

                        if (filter.IsAnyTypeIncluded)
                            this.m_anyTypeIncluded = true;
                    }
                }
                else
                {
                    this.m_allocationIncluded = PartialTypeCallStackFlags.None;
                    this.m_anyInstanceIncluded = false;
                    this.m_anyTypeIncluded = false;
                }
            }

            public TypeInstancesFilterDefinition Definition
            {
                get { return this.m_definition; }
            }

            /// <summary>
            /// Returns true at the first inner filter that includes the instance; when no inner
            /// filter can include any instance, the loop is skipped entirely.
            /// </summary>
            public bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                if (this.m_anyInstanceIncluded)
                {
                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        if (this.m_filters[i].IsInstanceIncluded(instanceId, type, callStack, generation))
                            return true;
                    }
                }

                return false;
            }

            public bool IsAnyInstanceIncluded
            {
                get { return this.m_anyInstanceIncluded; }
            }

            /// <summary>
            /// Same early-out and first-match scheme as IsInstanceIncluded, applied to types.
            /// </summary>
            public bool IsTypeIncluded(ManagedType type)
            {
                if (this.m_anyTypeIncluded)
                {
                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        if (this.m_filters[i].IsTypeIncluded(type))
                            return true;
                    }
                }

                return false;
            }

            public bool IsAnyTypeIncluded
            {
                get { return this.m_anyTypeIncluded; }
            }

            /// <summary>
            /// A type is excluded only when every inner filter excludes it.
            /// </summary>
            public bool IsTypeExcluded(ManagedType type)
            {
                for (int i = 0; i < this.m_filters.Length; i++)
                {
                    if (!this.m_filters[i].IsTypeExcluded(type))
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Returns All as soon as one inner filter returns All. Otherwise it ORs every inner
            /// result. Example: X, None and Y give X combined with Y.
            /// </summary>
            public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo)
            {
                if (this.m_allocationIncluded != PartialTypeCallStackFlags.None)
                {
                    var filterAllocationIncluded = PartialTypeCallStackFlags.None;
                    for (int i = 0; i < this.m_filters.Length; i++)
                    {
                        var thisAllocationIncluded = this.m_filters[i].IsAllocationIncluded(type, callStack, partialCallStackInfo);
                        if (thisAllocationIncluded == PartialTypeCallStackFlags.All)
                            return PartialTypeCallStackFlags.All;

                        filterAllocationIncluded |= thisAllocationIncluded;
                    }

                    return filterAllocationIncluded;
                }

                return PartialTypeCallStackFlags.None;
            }

            public PartialTypeCallStackFlags AllocationsIncluded
            {
                get { return this.m_allocationIncluded; }
            }

            public bool AppendInstancesHash(IO.HashBuilder hashBuilder)
            {
                return false; // Return false, since preset instances are handled by the TypeInstancesFilterDefinition
            }

            /// <summary>
            /// Forwards to every inner filter in array order, matching EndFiltering.
            /// </summary>
            public void BeginFiltering()
            {
                for (int i = 0; i < this.m_filters.Length; i++)
                {
                    this.m_filters[i].BeginFiltering();
                }
            }

            public void EndFiltering()
            {
                for (int i = 0; i < this.m_filters.Length; i++)
                {
                    this.m_filters[i].EndFiltering();
                }
            }
        }
    }
}

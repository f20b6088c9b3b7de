/*
 * Holds an immutable set of managed types, call stacks and type instance ids that together
 * identify where an analysis issue comes from. Each constructor snapshots its inputs into
 * read-only collections and puts a shared empty collection in place of null or empty input.
 * Combine merges two sources by feeding both through a CombinedIssueSourceBuilder, whose hash sets
 * drop duplicates.
 */
using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public partial class CombinedIssueSource
    {
        private ReadOnlyCollection<ManagedType> types;
        private ReadOnlyCollection<CallStackId> callstacks;
        private ReadOnlyCollection<TypeInstanceId> instances;

        public CombinedIssueSource(ManagedType type, CallStackId callStack, TypeInstanceId instanceId)
        {
            // A null type, or an instance id equal to TypeInstanceId.Empty, gives an empty
            // collection, but the call stack is always stored as one element.
            this.types = type != null ? new ReadOnlyCollection<ManagedType>(new ManagedType[] { type }) : ArrayUtilities<ManagedType>.EmptyCollection;
            this.callstacks = new ReadOnlyCollection<CallStackId>(new CallStackId[] { callStack });
            this.instances = instanceId != TypeInstanceId.Empty ? new ReadOnlyCollection<TypeInstanceId>(new TypeInstanceId[] { instanceId}) : ArrayUtilities<TypeInstanceId>.EmptyCollection;
        }

        public CombinedIssueSource(ICollection<ManagedType> types, ICollection<CallStackId> callStacks, ICollection<TypeInstanceId> instanceIds)
        {
            this.types = asReadOnlyCollection(types);
            this.callstacks = asReadOnlyCollection(callStacks);
            this.instances = asReadOnlyCollection(instanceIds);
        }

        public CombinedIssueSource(ICollection<CallStackId> callStacks)
            : this(null, callStacks, null)
        {
        }
        
        private CombinedIssueSource()
        {
            this.types = ArrayUtilities<ManagedType>.EmptyCollection;
            this.callstacks = ArrayUtilities<CallStackId>.EmptyCollection;
            this.instances = ArrayUtilities<TypeInstanceId>.EmptyCollection;

        }

        /// <summary>
        /// Shared instance whose three collections are all empty.
        /// </summary>
        public static readonly CombinedIssueSource Empty = new CombinedIssueSource();

        /// <summary>
        /// Because of the null-coalescing fallbacks, callers never get null from these properties.
        /// </summary>
        public ReadOnlyCollection<CallStackId> CallStacks => callstacks ?? ArrayUtilities<CallStackId>.EmptyCollection;

        public ReadOnlyCollection<TypeInstanceId> TypeInstanceIds => instances ?? ArrayUtilities<TypeInstanceId>.EmptyCollection;
        public ReadOnlyCollection<ManagedType> Types => types ?? ArrayUtilities<ManagedType>.EmptyCollection;

        private static ReadOnlyCollection<T> asReadOnlyCollection<T>(ICollection<T> items)
        {
            if (items == null || items.Count == 0)
                return ArrayUtilities<T>.EmptyCollection;

            // Copying into a new array keeps the result independent of later changes to the
            // caller's collection, such as the builder's hash sets.
            T[] array = new T[items.Count];
            items.CopyTo(array, 0);
            return new ReadOnlyCollection<T>(array);
        }

        public CombinedIssueSource Combine(CombinedIssueSource other)
        {
            if (other == null)
            {
                return this;
            }
            else
            {
                // With no comparison, the builder does not look up the type or creating call stack
                // of each instance id. With int.MaxValue as the cap, it keeps every id. Duplicates
                // across the two sources collapse into one entry, and the result follows the sets'
                // enumeration order, not input order.
                Memory.Analysis.CombinedIssueSourceBuilder builder = new Memory.Analysis.CombinedIssueSourceBuilder(null, int.MaxValue);
                builder.Append(this);
                builder.Append(other);
                return builder.Build();
            }
        }
    }
}

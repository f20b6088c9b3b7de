/*
 * Wraps a request for one instance's filtered outgoing references as an enumerable value; nothing
 * is computed until enumeration, when the owning TypeInstances builds a fresh enumerator from the
 * stored source id and filter.
 */
using GaltaVan.Collections;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace GaltaVan.Profiler.Memory.Diff
{
    partial class TypeInstances
    {
        internal readonly struct OutgoingRefCollection : IEnumerable<OutgoingReference>
        {
            private readonly TypeInstances owner;
            private readonly TypeInstanceId sourceId;
            private readonly ReferencesFilter filter;

            internal OutgoingRefCollection(TypeInstances owner, TypeInstanceId sourceId, ReferencesFilter filter)
            {
                this.owner = owner;
                this.sourceId = sourceId;
                this.filter = filter;
            }

            /// <summary>
            /// Each call asks the owner again, so enumerating twice runs the lookup twice.
            /// </summary>
            public IEnumerator<OutgoingReference> GetEnumerator()
                => owner.GetOutgoingReferences(sourceId, filter);

            System.Collections.Generic.IEnumerator<OutgoingReference> IEnumerable<OutgoingReference>.GetEnumerator()
                => GetEnumerator();

            /// <summary>
            /// Non-generic callers reach the same owner lookup through the public method.
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                => GetEnumerator();
        }
    }
}

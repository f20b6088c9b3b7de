/*
 * Enumerates the instance ids that one heap instance references, in two phases. MoveNext first
 * decodes the remaining reference values through Fj, starting from the pendingValue that nZ
 * returns for the instance's type node along with their count. It then walks the extra ids that
 * the filter's v supplies for the root. With a filter, decoded values must pass Mv when
 * unreachable instances are excluded and must not be rejected by the filter's k, and extra ids
 * must pass Mg under the same exclusion. Without a filter, every decoded value is returned and
 * there are no extra ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace ProfilerInternals
{
    internal sealed partial class HeapGraph : IDisposable
    {
        internal sealed partial class ReferenceEnumerator : IEnumerator<GaltaVan.Profiler.Memory.TypeInstanceId>
        {
            internal ReferenceEnumerator(HeapGraph graph, GaltaVan.Profiler.Memory.TypeInstanceId instanceId, ReferencesFilter referencesFilter)
            {
                owner = graph;
                filter = referencesFilter;
                Initialize(instanceId);
            }

            public GaltaVan.Profiler.Memory.TypeInstanceId Current
            {
                get
                {
                    // Current is Empty before the first MoveNext and after enumeration ends, so
                    // reading it at those times throws.
                    if (currentId == GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
                    {
                        throw new InvalidOperationException();
                    }
                    return currentId;
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // For example, with remaining at 3 and the filter's k rejecting the second value,
                // successive calls return the first and third values and then move on to the extra
                // entries.
                while (remaining > 0)
                {
                    remaining--;
                    uint referenceValue = Fj(ref pendingValue);
                    if (this.filter != null)
                    {
                        if ((!checkReachable || owner.Mv(referenceValue)) && (!this.filter.k(referenceValue, this.rootValue)))
                        {
                            currentId = new GaltaVan.Profiler.Memory.TypeInstanceId(referenceValue);
                            return true;
                        }
                    }
                    else
                    {
                        currentId = new GaltaVan.Profiler.Memory.TypeInstanceId(referenceValue);
                        return true;
                    }
                }

                while (index < count)
                {
                    GaltaVan.Profiler.Memory.TypeInstanceId entry = entries[index];
                    index++;
                    if (!checkReachable || owner.Mg(entry))
                    {
                        currentId = entry;
                        return true;
                    }
                }

                // Ending sets Current back to Empty, so any later read of Current throws.
                currentId = GaltaVan.Profiler.Memory.TypeInstanceId.Empty;
                return false;
            }

            public void Reset()
            {
                // Restarts from the root saved by Initialize and reloads both phases.
                Initialize(new GaltaVan.Profiler.Memory.TypeInstanceId(rootValue));
            }

            public void Initialize(GaltaVan.Profiler.Memory.TypeInstanceId instanceId)
            {
                currentId = GaltaVan.Profiler.Memory.TypeInstanceId.Empty;

                // The root is saved so that Reset can start over and the filter's k can compare
                // each reference against it.
                this.rootValue = instanceId.ToValue();

                if (instanceId != GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
                {
                    if (instanceId.I)
                    {
                        return;
                    }
                    HeapGraph graph = owner;
                    TypeNode typeNode = graph.Mb(this.rootValue);
                    pendingValue = graph.nZ(typeNode, out remaining);
                    index = 0;

                    if (this.filter != null)
                    {
                        // The filter also controls reachability: unless IncludeUnreachable is set,
                        // both phases skip instances that fail the graph's checks.
                        entries = this.filter.v(instanceId);
                        count = entries.x;
                        checkReachable = !this.filter.IncludeUnreachable;
                    }
                    else
                    {
                        entries.Clear();
                        count = 0;
                        checkReachable = false;
                    }
                }
                else
                {
                    // An Empty id gives an enumerator whose first MoveNext returns false.
                    remaining = 0;
                    count = index = 0;
                    entries.Clear();
                    count = 0;
                    checkReachable = false;
                }
            }

            #endregion
        }
    }
}

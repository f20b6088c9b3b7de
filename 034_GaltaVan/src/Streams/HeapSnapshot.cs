/*
 * Enumerates the references recorded for one type instance in a heap snapshot, yielding
 * HeapReference values of field index and instance id. StartAt loads the per-instance state from
 * the snapshot: a count o, cursors B and U that MoveNext passes on, and an optional list n of
 * supplied references. MoveNext first drains the o counted entries, remapping field indices and
 * applying the filter when there is one, then walks n from T up to S. Reset reruns StartAt with
 * the stored id c.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;

namespace Streams
{
    internal sealed partial class HeapSnapshot : IDisposable
    {
        internal sealed partial class ReferenceEnumerator : System.Collections.Generic.IEnumerator<HeapReference>
        {

            internal ReferenceEnumerator(HeapSnapshot a_Snapshot, TypeInstanceId a_TypeId, ReferencesFilter a_Filter)
            {
                H = a_Snapshot;
                avq = a_Filter;
                D = H.ath;
                // With no D, j is 0, so each non-negative field index in MoveNext takes the
                // subtraction branch unchanged and D is never touched.
                j = D != null ? D.Session.o : 0;

                StartAt(a_TypeId);
            }

            public HeapReference Current
            {
                get
                {
                    if (M.x == TypeInstanceId.Empty) 
                        throw new System.InvalidOperationException();
                    return M;
                }
            }

            public void Dispose()
            {

            }

            object System.Collections.IEnumerator.Current => Current;

            public bool MoveNext()
            {
                while (o > 0)
                {
                    o--;
                    uint instanceId = HeapSnapshot.Bl(ref B);
                    // B and U are passed by reference, so changes the callees make carry into the
                    // next loop pass.
                    int fieldIndex = H.nJ(avr, ref U);

                    // Indices below j are looked up through D and higher ones are shifted down by
                    // j, e.g. with j of 3 an index of 5 becomes 2; negative indices pass through
                    // as they are.
                    if (fieldIndex >= 0)
                    {
                        if (fieldIndex < j)
                            fieldIndex = (int)D.l(q, fieldIndex).Field.C;
                        else
                            fieldIndex -= j;
                    }

                    if (avq != null)
                    {
                        // Need to filter instances
                        if (!(h && !H.Nh(instanceId)) && !avq.A(c, instanceId))
                        {
                            M = new HeapReference(fieldIndex, new TypeInstanceId(instanceId));
                            return true;
                        }
                    }
                    else
                    {
                        M = new HeapReference(fieldIndex, new TypeInstanceId(instanceId));
                        return true;
                    }
                }

                // Yields at most one supplied reference per call; a rejected one is skipped
                // and the next is tried.
                while (T < S)
                {
                    HeapReference reference = n[T];
                    T++;
                    if (!h || H.Nu(reference.x))
                    {
                        M = reference;
                        return true;
                    }
                }

                M = default(HeapReference);
                return false;
            }

            public void Reset()
            {
                StartAt(new TypeInstanceId(c));
            }


            /// <summary>
            /// Clears M and stores the id so Reset can restart; an empty id zeroes both counters
            /// and clears n, so the next MoveNext returns false at once.
            /// </summary>
            public void StartAt(TypeInstanceId a_TypeId)
            {
                M = default(HeapReference);
                c = a_TypeId.ToValue();

                if (a_TypeId != TypeInstanceId.Empty)
                {
                    HeapSnapshot snapshot = H;
                    TypeDescriptor typeDescriptor = snapshot.No(c);

                    avr = HeapSnapshot.Bo(typeDescriptor);
                    q = snapshot.qv(avr, typeDescriptor);
                    B = snapshot.qC(typeDescriptor, out o);
                    U = snapshot.nt(avr, typeDescriptor);
                    T = 0;

                    if (avq != null)
                    {
                        n = avq.H(a_TypeId);
                        S = n.e;
                        // h is true only when the filter's IncludeUnreachable is false and
                        // snapshot.Nu is false for this type; it then gates both loops of
                        // MoveNext.
                        h = !avq.IncludeUnreachable && !snapshot.Nu(a_TypeId);
                    }
                    else
                    {
                        n.Clear();
                        S = 0;
                        h = false;
                    }
                }
                else
                {
                    o = 0;
                    S = 0;
                    T = 0;
                    n.Clear();
                    h = false;
                }
            }
        }
    }
}

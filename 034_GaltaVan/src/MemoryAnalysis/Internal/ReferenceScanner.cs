/*
 * Enumerates the instances referenced by one source instance held in a ReferenceScanner.
 * References come from two places in a fixed order: first a range the scanner returns for the
 * instance, then, when a filter is present, the reference list that filter supplies. LoadInstance
 * sets up both sources and must run before MoveNext. The constructor calls it, and Reset calls it
 * again with the same handle.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;

namespace MemoryAnalysis.Internal
{
    internal sealed partial class ReferenceScanner : IDisposable
    {
        internal sealed class ReferenceEnumerator : IEnumerator<TypeInstanceId>
        {
            ReferenceScanner scanner;
            TypeInstanceReferenceRange currentRange;
            /// <summary>
            /// Entries still to read from currentRange; MoveNext counts it down to 0, including
            /// entries it skips.
            /// </summary>
            uint remainingCount;
            /// <summary>
            /// Source handle, kept so that Reset can reload the same instance.
            /// </summary>
            uint currentInstanceHandle;

            /// <summary>
            /// Empty means there is no current item, either before the first successful MoveNext or
            /// after the end.
            /// </summary>
            TypeInstanceId current;

            ReferenceInfo references;
            int referenceCount;
            int referenceIndex;

            ReferencesFilter referencesFilter;
            /// <summary>
            /// True only with a filter that excludes unreachable instances and a source instance
            /// that fails HM. It makes each yielded reference pass HL or HM first.
            /// </summary>
            bool checkReachability;

            internal ReferenceEnumerator(ReferenceScanner scanner, TypeInstanceId typeInstanceId, ReferencesFilter referencesFilter)
            {
                this.scanner = scanner;
                this.referencesFilter = referencesFilter;
                LoadInstance(typeInstanceId);
            }

            public TypeInstanceId CurrentInstance
            {
                get
                {
                    if (current == TypeInstanceId.Empty)
                        throw new InvalidOperationException();

                    return current; 
                }
            }

            TypeInstanceId IEnumerator<TypeInstanceId>.Current
            {
                get { return CurrentInstance; }
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current
            {
                get { return CurrentInstance; }
            }

            /// <summary>
            /// Drains the range first. With a filter, an entry is yielded only if the filter's x
            /// returns false for the source handle and that entry, and, when checkReachability is
            /// on, HL accepts it. Then the filter's references follow, gated only by HM when
            /// reachability is checked. At the end current goes back to Empty, so CurrentInstance
            /// throws.
            /// </summary>
            public bool MoveNext()
            {
                while (remainingCount > 0)
                {
                    remainingCount--;
                    uint referenceId = ReferenceScanner.un(ref currentRange);

                    if (referencesFilter != null)
                    {
                        if ((!checkReachability || scanner.HL(referenceId)) && !referencesFilter.x(currentInstanceHandle, referenceId))
                        {
                            this.current = new TypeInstanceId(referenceId);
                            return true;
                        }
                    }
                    // No filter, so just return the reference
                    else
                    {
                        this.current = new TypeInstanceId(referenceId);
                        return true;
                    }
                }

                while (this.referenceIndex < referenceCount)
                {
                    IT reference = this.references[this.referenceIndex];
                    this.referenceIndex++;

                    if (!checkReachability || scanner.HM(reference.e))
                    {
                        this.current = reference.e;
                        return true;
                    }
                }

                current = TypeInstanceId.Empty;
                return false;
            }

            /// <summary>
            /// Rebuilds all state from the stored handle, so enumeration restarts from the first
            /// range entry of the same instance.
            /// </summary>
            public void Reset()
            {
                this.LoadInstance(new TypeInstanceId(currentInstanceHandle));
            }

            /// <summary>
            /// Sets the instance to enumerate.
            /// </summary>
            /// <param name="typeInstanceId"></param>
            public void LoadInstance(TypeInstanceId typeInstanceId)
            {
                // Cleared first so that CurrentInstance throws until MoveNext succeeds for the new
                // instance.
                current = TypeInstanceId.Empty;
                currentInstanceHandle = typeInstanceId.ToValue();
                if (typeInstanceId != TypeInstanceId.Empty)
                {
                    ReferenceScanner owner = this.scanner;
                    jS instanceData = owner.Hr(currentInstanceHandle);
                    this.currentRange = owner.nl(instanceData, out remainingCount);

                    this.referenceIndex = 0;

                    // Only a filter provides the second source; without one, the range alone is
                    // enumerated and nothing is checked.
                    if (referencesFilter != null)
                    {
                        this.references = referencesFilter.C(typeInstanceId);
                        this.referenceCount = this.references.A;
                        this.checkReachability = !referencesFilter.IncludeUnreachable && !owner.HM(typeInstanceId);
                        return;
                    }

                    this.references.Clear();
                    this.referenceCount = 0;
                    this.checkReachability = false;
                    return;
                }

                // For an Empty instance both sources are empty, so the first MoveNext returns
                // false.
                this.remainingCount = 0;
                this.referenceCount = 0;
                this.referenceIndex = 0;
                this.references.Clear();
                this.referenceCount = 0;
                this.checkReachability = false;
            }
        }
    }
}

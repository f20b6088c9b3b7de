/*
 * Gives each instance reachable from the comparison's accepted strong roots a set of T values,
 * then totals instance counts and bytes per T over all references. EnsureInitialized walks the
 * reference graph breadth-first from those roots; each instance gets a slot index into _sets,
 * equal sets share one stored entry through _setDict, and freed slots are recycled via
 * _removeList. The T for each root and each reached instance comes from the BCT<T> operation,
 * given whether the comparison's type filter includes that instance. Calculate hands the full data
 * reader callbacks that fill separate partial dictionaries, merges them under a lock, then drops
 * all built state.
 */
using System;
using System.Collections.Generic;
using GaltaVan.IO;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.FullTrackers;
using GaltaVan.Threading;

namespace A
{
    /// <summary>
    /// T must be comparable and equatable; its values are the keys of the result dictionaries.
    /// </summary>
    internal class ReferenceSetsBuilder<T> where T : IComparable<T>, IEquatable<T>
    {
        private readonly ProfilerComparison _comparison;
        private readonly ONT _fullDataReader;
        private readonly ReferencesFilter _filter;
        private readonly ONT.VLT _references;
        private readonly ProfiledProcess _process;
        private readonly OpInfoToken _opInfoToken;


        /// <summary>
        /// Distinct sets by slot; a slot holds null after RemoveExtendedSet until
        /// GetOrAddExtendedSet reuses it.
        /// </summary>
        private List<EXT<T>> _sets;
        /// <summary>
        /// Free slots in _sets, reused last in, first out.
        /// </summary>
        private List<int> _removeList;
        /// <summary>
        /// Maps each stored set to its slot, so equal sets reached from different instances share
        /// one slot.
        /// </summary>
        private Dictionary<EXT<T>, int> _setDict;
        /// <summary>
        /// Instance id to slot in _sets; it doubles as the initialized flag, being null before
        /// EnsureInitialized, after Calculate and after a failed build.
        /// </summary>
        private InstanceDictionary<int> _referencesDict;

        private readonly BCT<T> _referenceSetOperation;

        internal ReferenceSetsBuilder(ProfilerComparison comparison, OpInfoToken opInfoToken, BCT<T> setOperation)
        {
            _comparison = comparison;
            _filter = comparison.ReferencesFilter;
            _process = comparison.PrimaryProcess;
            _fullDataReader = comparison.GO;
            _opInfoToken = opInfoToken;
            _referenceSetOperation = setOperation;

            // One reference enumerator, reused for every dequeued instance in EnsureInitialized.
            _references = _fullDataReader.QX(_filter);
        }

        internal IDictionary<T, ExtendedSize> Calculate()
        {
            ReferenceSizesCalculator calculator = new ReferenceSizesCalculator();

            EnsureInitialized();

            calculator._result = new Dictionary<T, ExtendedSize>();

            try
            {
                // Each partial result made by CalculateInitializeOperation is filled by
                // CalculateGetResultOperation and folded into calculator._result by Merge, whose
                // lock lets several partials be merged concurrently.
                _fullDataReader.OK(CalculateInitializeOperation, CalculateGetResultOperation, calculator.Merge);
            }
            catch (Exception)
            {
                // On failure, CheckCancelled runs before the rethrow, so a cancellation can be
                // reported in place of the original exception.
                _opInfoToken.CheckCancelled();
                throw;
            }

            // Built state is dropped after a successful pass, so a later Calculate or
            // TryGetExtendedSet needs EnsureInitialized to run again.
            _referencesDict = null;
            _setDict = null;
            _sets = null;
            _removeList = null;

            return calculator._result;
        }

        /// <summary>
        /// Returns the slot of a stored set equal to set, or stores the result of set.O() so the
        /// caller's scratch set is never kept. For example, with _removeList holding 3 then 7, the
        /// new set goes into slot 7 and 3 stays free.
        /// </summary>
        private int GetOrAddExtendedSet(EXT<T> set)
        {
            int setIndex;

            if (_setDict.TryGetValue(set, out setIndex))
            {
                _sets[setIndex].S();
                return setIndex;
            }

            EXT<T> newSet = set.O();
            newSet.S();

            int freeIndex = _removeList.Count;
            if (freeIndex > 0)
            {
                setIndex = _removeList[freeIndex - 1];
                _removeList.RemoveAt(freeIndex - 1);
                _sets[setIndex] = newSet;
            }
            else
            {
                setIndex = _sets.Count;
                _sets.Add(newSet);
            }

            _setDict.Add(newSet, setIndex);

            return setIndex;
        }

        /// <summary>
        /// Clears the slot and frees it; _setDict must still find the set by its current contents
        /// for the removal to take effect.
        /// </summary>
        private void RemoveExtendedSet(int index)
        {
            EXT<T> set = _sets[index];
            _sets[index] = null;
            _removeList.Add(index);
            _setDict.Remove(set);
        }

        internal void EnsureInitialized()
        {
            if (_referencesDict != null)
                return;
            _referencesDict = _comparison.CreateInstanceDictionary<Int32>();

            _setDict = new Dictionary<EXT<T>, int>();
            _sets = new List<EXT<T>>();
            _removeList = new List<int>();

            ManagedExecutionContextFilter executionContext = _comparison.ExecutionContextFilter;
            ITypeInstancesFilter instancesFilter = _comparison.ComparisonTypeInstancesFilter;

            if (instancesFilter != null)
                instancesFilter.BeginFiltering();
            try
            {
                // Only strong roots start the walk; instances reachable only through other roots
                // get no set.
                TypeInstanceId[] rootIds = _comparison.GetRootInstances(RootClassification.AllStrong, false);

                InstanceDictionary<int> referencesDict = _referencesDict;
                BCT<T> setOperation = _referenceSetOperation;
                Queue<TypeInstanceId> queue = new Queue<TypeInstanceId>();
                ONT dataData = _fullDataReader;

                referencesDict.Clear();
                queue.Clear();

                // A single scratch set reused for every root and every edge; GetOrAddExtendedSet
                // keeps the result of O() on it, not this object.
                EXT<T> newSet = new EXT<T>();

                CallStack callStackData = new CallStack((FP)_process);

                foreach (TypeInstanceId id in rootIds)
                {
                    TypeInstanceAccessor instance = new TypeInstanceAccessor(dataData, id.ToValue());
                    RuntimeType runtimeType = _process.GetRuntimeType(instance.TypeId);

                    // Roots failing the execution context check are never enqueued, so anything
                    // reachable only from them is absent from the totals in Calculate.
                    if (!executionContext.B(runtimeType.Runtime, instance.B))
                        continue;

                    bool instanceIncluded = true;
                    if (instancesFilter != null)
                    {
                        callStackData.SetCallStackId(instance.N);

                        instanceIncluded = instancesFilter.IsInstanceIncluded(id, runtimeType.ManagedType, callStackData,
                            _comparison.VE(runtimeType.Runtime.B, instance.State, instance.GcCount));
                    }

                    uint instanceValue = id.ToValue();
                    // Each root contributes the T returned for it along with the filter's verdict;
                    // without a filter every instance counts as included.
                    T rootSource = setOperation.Invoke(id, instanceIncluded);
                    newSet.B(rootSource);
                    queue.Enqueue(id);
                    int setIndex = GetOrAddExtendedSet(newSet);
                    referencesDict.A(instanceValue, setIndex, true);
                    newSet.C();
                }

                while (queue.Count > 0)
                {
                    _opInfoToken.CheckCancelled();

                    TypeInstanceId srcId = queue.Dequeue();
                    // The slot is read when the id is dequeued, not when it was enqueued.
                    int setIndex = referencesDict[srcId];
                    EXT<T> sourceSet = _sets[setIndex];

                    _references.P(srcId);
                    while (_references.MoveNext())
                    {
                        TypeInstanceId toId = (TypeInstanceId)_references.Current;
                        if (toId == TypeInstanceId.Empty)
                            continue;

                        bool instanceIncluded = true;
                        if (instancesFilter != null)
                        {
                            TypeInstanceAccessor instance = new TypeInstanceAccessor(dataData, toId.ToValue());
                            RuntimeType runtimeType = _process.GetRuntimeType(instance.TypeId);

                            callStackData.SetCallStackId(instance.N);

                            instanceIncluded = instancesFilter.IsInstanceIncluded(toId, runtimeType.ManagedType, callStackData,
                                _comparison.VE(runtimeType.Runtime.B, instance.State, instance.GcCount));
                        }

                        T object2 = setOperation.Invoke(toId, instanceIncluded);

                        // tmpSet refers to the shared scratch set, not a fresh one.
                        EXT<T> tmpSet = newSet;
                        tmpSet.H(sourceSet, object2);

                        int toStorageIndex;
                        // On a first visit the instance is queued and gets the slot of its derived
                        // set.
                        if (!_referencesDict.TryGetValue(toId, out toStorageIndex))
                        {
                            queue.Enqueue(toId);
                            _referencesDict.A(toId.ToValue(), GetOrAddExtendedSet(tmpSet), true);
                        }
                        else
                        {
                            EXT<T> referencedSet = _sets[toStorageIndex];
                            tmpSet.W(referencedSet);

                            // When this comparison holds, toId is queued again and pointed at the
                            // new slot; the old slot is freed only when L() returns true on the
                            // previous set.
                            if (tmpSet.N < referencedSet.N)
                            {
                                queue.Enqueue(toId);
                                _referencesDict.A(toId.ToValue(), GetOrAddExtendedSet(tmpSet), false);
                                if (referencedSet.L())
                                    RemoveExtendedSet(toStorageIndex);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Clearing the dictionary makes the next EnsureInitialized rebuild from scratch
                // instead of using a half-built walk.
                _referencesDict = null;
                throw;
            }
            finally
            {
                if (instancesFilter != null)
                    instancesFilter.EndFiltering();
            }
        }

        /// <summary>
        /// On a miss, set is EXT&lt;T&gt;.F and false is returned.
        /// </summary>
        internal bool TryGetExtendedSet(TypeInstanceId id, out EXT<T> set)
        {
            int setIndex;
            if (_referencesDict.TryGetValue(id, out setIndex))
            {
                set = _sets[setIndex];
                return true;
            }

            set = EXT<T>.F;
            return false;
        }

        private sealed class ReferenceSizesCalculator
        {
            public Dictionary<T, ExtendedSize> _result;

            public ReferenceSizesCalculator() { }

            /// <summary>
            /// Adds a partial result into _result under a lock on it: an existing 2 instances and
            /// 100 bytes plus a partial 3 and 40 give 5 and 140; a missing key starts from the
            /// default ExtendedSize.
            /// </summary>
            internal void Merge(Tuple<Dictionary<T, ExtendedSize>, OpProgressToken> result)
            {
                lock (_result)
                {
                    foreach (KeyValuePair<T, ExtendedSize> kvp in result.Item1)
                    {
                        ExtendedSize size;
                        _result.TryGetValue(kvp.Key, out size);
                        _result[kvp.Key] = new ExtendedSize(size.InstancesCount + kvp.Value.InstancesCount, size.BytesCount + kvp.Value.BytesCount);
                    }
                }
                // Progress of the partial is applied after the lock is released.
                result.Item2.ApplyProgress();
            }
        }

        private Tuple<Dictionary<T, ExtendedSize>, OpProgressToken> CalculateInitializeOperation()
        {
            // Each partial gets its own dictionary and local progress token, so the per-reference
            // callback writes without locking.
            return Tuple.Create(new Dictionary<T, ExtendedSize>(), _opInfoToken.CreateLocalProgress(_fullDataReader.IX));
        }

        private Tuple<Dictionary<T, ExtendedSize>, OpProgressToken> CalculateGetResultOperation(ONT.WLT reference, Tuple<Dictionary<T, ExtendedSize>, OpProgressToken> result)
        {
            _opInfoToken.CheckCancelled();
            result.Item2.IncreaseProgress();

            int setIndex;
            // The id built from reference.F is looked up, and ids without a set add nothing.
            TypeInstanceId toId = new TypeInstanceId(reference.F);
            if (_referencesDict.TryGetValue(toId, out setIndex))
            {
                TypeInstanceAccessor toInfo = new TypeInstanceAccessor(_fullDataReader, toId.ToValue());
                long size = toInfo.Size;
                // Every instance is stored in one or more references sets

                EXT<T> storedSet = _sets[setIndex];

                int count = storedSet.N;

                // Each T in the instance's set is credited with one instance and its full size, so
                // totals overlap: a 24-byte instance whose set has N of 3 adds 1 and 24 to each of
                // the 3 entries.
                for (int i = 0; i < count; ++i)
                {
                    T source = storedSet[i];
                    ExtendedSize oldSize;
                    result.Item1.TryGetValue(source, out oldSize);
                    result.Item1[source] = new ExtendedSize(oldSize.InstancesCount + 1, oldSize.BytesCount + size);
                }
            }
            return result;
        }
    }
}

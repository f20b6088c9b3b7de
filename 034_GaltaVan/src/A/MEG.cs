/*
 * Walks the instances of a comparison's snapshot and drops the ones a caller should not see. It
 * removes hidden or obscured instances, unreachable ones on request, ones the execution context
 * filter rejects, and ones rejected by the caller's filter combined with the comparison's own
 * instance filter. Each survivor is passed on as an NEG record. FilterInstances does this through
 * the analyzer's NQ call with per-group state and progress; InstancesIds lazily yields only ids;
 * Instances lazily yields records from one reusable NEG. All three get their filter from
 * GetCombinedFilterInstance and choose instance age the same way: from the state alone for
 * full-session snapshots, otherwise from the comparison's AP.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.Threading;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Runtime;

namespace A
{
    /// <summary>
    /// Filters and enumerates the instances of a comparison snapshot.
    /// </summary>
    internal class MEG
    {
        #region Internal types

        /// <summary>
        /// Record of one accepted instance. Instances hands out the same object for every instance
        /// and FilterInstances keeps one per group, so fields are overwritten in place. A caller
        /// that keeps a record past its callback or iteration step must copy the values first.
        /// </summary>
        internal class NEG
        {
            public uint Id;
            public InstanceState State;
            public RuntimeType Type;
            public CallStackId StackId;
            public long Size;
            public bool IsArray;
            /// <summary>
            /// Written only when the instance's type is an array; non-array instances leave this
            /// field as it was.
            /// </summary>
            public ArrayUsage? ArrayUsage;
            /// <summary>
            /// Filled only when age is requested or a combined filter is in use; otherwise it keeps
            /// its previous value.
            /// </summary>
            public int AgeGen;
        }

        /// <summary>
        /// Per-group state for FilterInstances. It holds the accumulated value, a reusable
        /// CallStack and NEG so the per-instance step allocates neither, and a local progress token
        /// created from the operation's token.
        /// </summary>
        class KEG<T>
        {
            internal readonly CallStack stack;
            internal readonly NEG info = new NEG();
            internal KEG(T val, CZ process,
                GaltaVan.Threading.OpProgressToken localProgressToken)
            {
                Val = val;
                ProgressToken = localProgressToken;
                this.stack = new CallStack(process);
            }

            internal T Val;
            internal readonly OpProgressToken ProgressToken;
        }

        #endregion

        #region Private fields

        readonly ProfilerComparison m_Comparison;

        readonly SVG m_Version;
        readonly ProfilerSession m_Session;
        readonly ProfiledProcess m_Process;
        readonly ManagedExecutionContextFilter m_ExecutionContextFilter;
        readonly ITypeInstancesFilter m_ComparisonTypeInstancesFilter;
        readonly IC m_SnapshotAnalysisData;

        /// <summary>
        /// True when the session file's FG flags contain the DC.K bit. It stays false when the
        /// process has no session, so age then always comes from the comparison's AP.
        /// </summary>
        readonly bool m_IsFullSessionSnapshot;

        #endregion

        #region Constructor

        internal MEG(ProfilerComparison comparison)
        {
            this.m_Comparison = comparison;
            this.m_Version = comparison.OK;
            this.m_Process = this.m_Version.DM;
            // Null-conditional: with no process the session is null, and the full-session flag
            // below is never set.
            this.m_Session = this.m_Process?.Session;
            this.m_SnapshotAnalysisData = comparison.BK;
            this.m_ExecutionContextFilter = comparison.ExecutionContextFilter;
            this.m_ComparisonTypeInstancesFilter = comparison.ComparisonTypeInstancesFilter;

            if (this.m_Session != null)
            {
                this.m_IsFullSessionSnapshot =
                    (m_Session.SessionFile.FG & DC.K) != 0;
            }
        } 

        #endregion

        /// <summary>
        /// Generic fold over the filtered instances. initializer seeds one value per group,
        /// operation folds each accepted NEG into it and returns the new value, and finalizer
        /// receives each group's final value. Either initializer or finalizer may be null; a null
        /// initializer gives a seed of default(T).
        /// </summary>
        internal void FilterInstances<T>(ITypeInstancesFilter filter, bool reachableOnly,
            bool includeObject,
            bool includeAge, Func<T> initializer, Func<NEG, T, T> operation,
            Action<T> finalizer,
            OpInfoToken opInfoToken)
        {
            var analyzer = this.m_Version;
            var wrappedFinalizer = finalizer;

            var process  = this.m_Process;
            var comparison = this.m_Comparison;

            // Expected progress is the analyzer's CL. Each visited instance adds one through its
            // group's local token, and when the filter excludes everything the else branch sets
            // progress straight to CL.
            opInfoToken.SetExpectedTotalProgress(analyzer.CL);

            var combinedFilter = this.GetCombinedFilterInstance(filter, opInfoToken);

            // A null filter means no instance filtering at all. A filter that reports no included
            // instance skips the whole walk.
            if (combinedFilter == null || combinedFilter.IsAnyInstanceIncluded)
            {
                // Age is forced on because IsInstanceIncluded takes the instance age as an
                // argument.
                if (combinedFilter != null)
                {
                    // The filter needs the age of each instance.
                    includeAge = true;
                    // BeginFiltering is paired with EndFiltering in the finally block, so the pair
                    // stays balanced even when the walk throws.
                    combinedFilter.BeginFiltering();
                }

                try
                {
                    analyzer.NQ(() =>
                    {
                        // First delegate: builds a group's state from the initializer's seed, or
                        // default(T), and a fresh local progress token.
                        return new KEG<T>(initializer != null ? initializer() : default(T),
                            process, opInfoToken.CreateLocalProgress());
                    },
                    (it, group) =>
                    {
                        // Progress is counted before any rejection, so skipped instances still
                        // move progress toward CL.
                        group.ProgressToken.IncreaseProgress();
                        opInfoToken.CheckCancelled();

                        var accessor = new TypeInstanceAccessor(analyzer, it.G, it.N);

                        var state = accessor.State;

                        // Hidden or obscured instances are always skipped; with reachableOnly an
                        // instance also needs the Reachable flag. Example: a state with Reachable
                        // clear passes only when reachableOnly is false.
                        if ((state & (InstanceState.HiddenOrObscured)) != 0 ||
                            (reachableOnly && (state & (InstanceState.Reachable)) == 0))
                        {
                            return group;
                        }

                        var sourceKind = accessor.R;
                        var typeId = accessor.TypeId;

                        var type = process.GetRuntimeType(typeId);
                        var runtime = type.Runtime;

                        // The execution context filter is given both the runtime of the instance's
                        // type and the accessor's source kind R.
                        if (!m_ExecutionContextFilter.R(runtime, sourceKind))
                            return group;

                        var info = group.info;

                        if (includeAge)
                        {
                            // Full-session snapshots derive age from the state alone through
                            // TypeInstance.V; otherwise the comparison's AP computes it from the
                            // runtime's R, the state and the accessor's GcCount.
                            if (this.m_IsFullSessionSnapshot)
                            {
                                info.AgeGen = TypeInstance.V(state);
                            }
                            else
                            {
                                info.AgeGen = comparison.AP(runtime.R, state, accessor.GcCount);
                            }
                        }

                        if (combinedFilter != null)
                        {
                            // The group's reusable call stack is repointed at this instance's Q
                            // call stack only when a filter will read it.
                            group.stack.SetCallStackId(accessor.Q);
                            var instanceId = new TypeInstanceId(it.G);

                            if (!combinedFilter.IsInstanceIncluded(instanceId, type.ManagedType,
                                group.stack, info.AgeGen))
                                return group;
                        }

                        // Fields are filled only after every check passes, so the record handed to
                        // operation always describes an accepted instance.
                        info.Id = it.G;
                        info.State = state;
                        info.Type = type;
                        info.StackId = accessor.Q;

                        info.Size = accessor.Size;
                        info.IsArray = type.IsArray;

                        if (info.IsArray)
                        {
                            info.ArrayUsage = accessor.GetArrayUsage();
                        }

                        // The returned value replaces the group's accumulator, so operation must
                        // return the updated value rather than rely on side effects.
                        group.Val = operation(info, group.Val);

                        return group;
                    },
                    (group) =>
                    {
                        // Third delegate: the finalizer gets the group's folded value, then the
                        // group's local progress is applied.
                        if (wrappedFinalizer != null)
                            wrappedFinalizer(group.Val);
                        
                        group.ProgressToken.ApplyProgress();
                    });
                }
                finally
                {
                    combinedFilter?.EndFiltering();
                }
            }
            else
            {
                // No object instance included, update progress and return.
                opInfoToken.SetProgress(analyzer.CL);
            }
        }

        /// <summary>
        /// Visits ids only. T is object with no seed, the operation's result is always null, and
        /// the finalizer is empty. Age is not requested, though a filter still forces it on.
        /// </summary>
        public void FilterInstances(ITypeInstancesFilter filter, bool reachableOnly,
            Action<TypeInstanceId> operation, OpInfoToken opInfoToken)
        {
            this.FilterInstances<object>(filter, reachableOnly, false, false, null, (info, _) =>
            {
                operation(new TypeInstanceId(info.Id));
                return null;
            }, (_) => { }, opInfoToken);
        }

        /// <summary>
        /// Lazy sequence of accepted instance ids. It walks analyzer.NF directly, reports no
        /// progress and builds its filter with OpInfoToken.Empty. No work happens until enumeration
        /// starts.
        /// </summary>
        public IEnumerable<TypeInstanceId> InstancesIds(ITypeInstancesFilter filter,
            bool reachableOnly)
        {
            var analyzer = this.m_Version;

            var process = this.m_Process;

            var testingFilter = GetCombinedFilterInstance(filter, OpInfoToken.Empty);

            // A filter that includes nothing ends the sequence before any instance is read.
            if (testingFilter != null && !testingFilter.IsAnyInstanceIncluded)
                yield break;

            // One CallStack is reused for every instance and repointed per item.
            CallStack callStack = new CallStack(process);

            using (var instEnum = analyzer.NF.GetEnumerator())
            {
                while (instEnum.MoveNext())
                {
                    var info = instEnum.Current;

                    var idVal = info.G;

                    var accessor = new TypeInstanceAccessor(analyzer, idVal, info.N);

                    var state = accessor.State;

                    if ((reachableOnly && (state & InstanceState.Reachable) == 0) ||
                        (state & InstanceState.HiddenOrObscured) != 0)
                    {
                        continue;
                    }

                    var sourceKind = accessor.R;

                    // Here the source kind and the runtime are checked in two separate calls, R
                    // first and IsIncluded once the type is known.
                    if (!m_ExecutionContextFilter.R(sourceKind))
                        continue;

                    var id = new TypeInstanceId(idVal);
                    var type = process.GetRuntimeType(accessor.TypeId);
                    var runtiem = type.Runtime;

                    if (!this.m_ExecutionContextFilter.IsIncluded(runtiem))
                    {
                        continue;
                    }

                    var managedType = type.ManagedType;

                    // The call stack in this walk is taken from accessor.M; the other two walks
                    // use Q.
                    callStack.SetCallStackId(accessor.M);

                    int age;
                    // Age is computed for every remaining instance, even without a filter, using
                    // the same rule as FilterInstances.
                    if (!this.m_IsFullSessionSnapshot)
                    {
                        age = this.m_Comparison.AP(runtiem.R, accessor.State, accessor.GcCount);
                    }
                    else
                    {
                        age = TypeInstance.V(accessor.State);
                    }

                    // Check relation to the combined filter.
                    if (testingFilter != null)
                    {
                        if (!testingFilter.IsInstanceIncluded(id, managedType, callStack, age))
                            continue;
                    }

                    yield return id;
                }
            }
        }

        /// <summary>
        /// Lazy counterpart of FilterInstances that yields records one at a time and reports
        /// progress on the given token. Every yielded item is the same NEG object, overwritten for
        /// the next instance.
        /// </summary>
        internal IEnumerable<NEG> Instances(ITypeInstancesFilter filter, bool reachableOnly,
            bool includeAge, OpInfoToken opInfoToken)
        {
            var process = this.m_Process;
            var analyzer = this.m_Version;
            var executionContextFilter = this.m_ExecutionContextFilter;

            var combinedFilter = GetCombinedFilterInstance(filter, opInfoToken);

            // As in FilterInstances, an all-excluding filter ends the sequence early, and any
            // filter forces age on because IsInstanceIncluded needs it.
            if (combinedFilter != null)
            {
                if (!combinedFilter.IsAnyInstanceIncluded)
                    yield break;

                // The filter needs the age of each instance.
                includeAge = true;
            }

            // Created once and reused across iterations, which is why callers must copy values
            // before advancing.
            var info = new NEG();
            var callStack = new CallStack(process);

            opInfoToken.SetExpectedTotalProgress(analyzer.CL);

            foreach (var item in analyzer.NF)
            {
                // Counted before the instance is checked, so rejected instances still advance
                // progress toward CL.
                opInfoToken.IncreaseProgress();
                opInfoToken.CheckCancelled();

                var accessor = new TypeInstanceAccessor(analyzer, item.G, item.N);

                var state = accessor.State;

                if ((state & InstanceState.HiddenOrObscured) != 0 ||
                    (reachableOnly && (state & InstanceState.Reachable) == 0))
                {
                    continue;
                }

                var sourceKind = accessor.R;
                var typeId = accessor.TypeId;

                var type = process.GetRuntimeType(typeId);
                var runtime = type.Runtime;

                if (!executionContextFilter.R(runtime, sourceKind))
                    continue;

                if (includeAge)
                {
                    if (!this.m_IsFullSessionSnapshot)
                    {
                        info.AgeGen = this.m_Comparison.AP(runtime.R, state, accessor.GcCount);
                    }
                    else
                    {
                        info.AgeGen = TypeInstance.V(state);
                    }
                }

                if (combinedFilter != null)
                {
                    callStack.SetCallStackId(accessor.Q);

                    if (!combinedFilter.IsInstanceIncluded(new TypeInstanceId(item.G), type.ManagedType,
                        callStack, info.AgeGen))
                        continue;
                }

                info.Id = item.G;
                info.State = state;
                info.Type = type;
                info.StackId = accessor.Q;

                info.Size = accessor.Size;
                info.IsArray = type.IsArray;

                if (info.IsArray)
                {
                    info.ArrayUsage = accessor.GetArrayUsage();
                }

                yield return info;
            }
        }

        /// <summary>
        /// Chooses the effective filter. It returns the caller's filter when the comparison has
        /// none, and the comparison's filter, possibly null, when the caller passes none. With both
        /// present it builds a filter from the two definitions. Example: caller filter F and
        /// comparison filter C give CreateFilter over Combine(F.Definition, C.Definition).
        /// </summary>
        ITypeInstancesFilter GetCombinedFilterInstance(ITypeInstancesFilter filter, OpInfoToken comparisonProgressToken)
        {
            if (filter != null)
            {
                if (this.m_ComparisonTypeInstancesFilter == null)
                {
                    return filter;
                }
                else
                {
                    // Combining works on definitions, so both filters must carry one; otherwise
                    // InvalidOperationException is thrown.
                    if (filter.Definition == null || m_ComparisonTypeInstancesFilter.Definition == null)
                    {
                        throw new InvalidOperationException(
                            "Both specified filter and the comparison filter must have a definition.");
                    }

                    var combinedDefinition = TypeInstancesFilterDefinition.Combine(
                        filter.Definition, m_ComparisonTypeInstancesFilter.Definition);
                    // The caller's token is passed to CreateFilter; InstancesIds passes
                    // OpInfoToken.Empty here.
                    var combinedFilter = combinedDefinition.CreateFilter(m_Comparison, comparisonProgressToken);

                    return combinedFilter;
                }
            }
            else
            {
                return this.m_ComparisonTypeInstancesFilter;
            }
        }
    }
}

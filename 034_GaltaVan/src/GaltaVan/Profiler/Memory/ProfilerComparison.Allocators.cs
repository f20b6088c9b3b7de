using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The allocations of the compared instances by function, as the methods view reads them: one
    /// allocator per function of the allocation call stacks, the call tree of a function, and the
    /// instances allocated through some functions.
    /// </summary>
    public partial class ProfilerComparison
    {
        /// <summary>
        /// One compared allocator per function seen in the allocation call stacks (frames visible at
        /// <paramref name="framesVisibility"/>) of the live instances that <paramref name="filter"/>
        /// includes: CurrentStatistics counts each instance allocated by the function or its callees
        /// once, RecursiveStatistics those of which it is the top function (the innermost frame
        /// visible at <paramref name="topFunctionVisibility"/>). With <paramref name="hierarchical"/>
        /// the assemblies, namespaces, types and modules of the functions get allocators too.
        /// The instances' own sizes are counted whatever <paramref name="associateMemory"/> is.
        /// </summary>
        public AsyncOp<ComparedAllocatorsData> GetAllComparedAllocatorsAsync(FunctionVisibilityLevel topFunctionVisibility,
            FunctionVisibilityLevel framesVisibility, bool hierarchical, bool associateMemory, TypeAndResourceFilter filter)
        {
            return this.ExecuteReadTask(opInfo => Task.Run(() =>
            {
                var allocators = new Dictionary<object, ComparedAllocator>();
                this.ForEachAllocation(filter, opInfo, (callStack, state, size) =>
                {
                    var seen = new HashSet<object>();
                    bool topFound = false;
                    foreach (FunctionBase function in GetVisibleFunctions(callStack, framesVisibility))
                    {
                        bool isTop = !topFound && ConstructedCallStack.IsVisible(function, topFunctionVisibility);
                        topFound |= isTop;
                        AddAllocation(allocators, function, seen, state, size, isTop);
                        if (hierarchical)
                        {
                            foreach (object key in GetHierarchyKeys(function))
                                AddAllocation(allocators, key, seen, state, size, isTop);
                        }
                    }
                });
                return new ComparedAllocatorsData(allocators);
            }, opInfo.CancellationToken));
        }

        /// <summary>
        /// The callees (down to the allocating frames) and the callers (up to the outermost frames)
        /// of <paramref name="function"/> in the allocation call stacks of the live instances that
        /// <paramref name="filter"/> includes, as trees of allocators linked by SubAllocators. Each
        /// node counts the instances allocated through it; a callee's RecursiveStatistics those it
        /// allocated itself, a caller's those that the function allocated itself. In a recursive
        /// stack the outermost call of the function is taken. <paramref name="state"/> is not read.
        /// </summary>
        public AsyncOp<ComparedCallTree> GetComparedCallTreeAsync(FunctionBase function, FunctionVisibilityLevel framesVisibility,
            TypeAndResourceFilter filter, bool associateMemory, object state)
        {
            return this.ExecuteReadTask(opInfo => Task.Run(() =>
            {
                var callees = new Dictionary<object, ComparedAllocator>();
                var callers = new Dictionary<object, ComparedAllocator>();
                this.ForEachAllocation(filter, opInfo, (callStack, instanceState, size) =>
                {
                    List<FunctionBase> frames = GetVisibleFunctions(callStack, framesVisibility);
                    int index = frames.LastIndexOf(function);
                    if (index < 0)
                        return;

                    var level = callees;
                    for (int i = index - 1; i >= 0; i--)
                        level = AddCallTreeAllocation(level, frames[i], instanceState, size, i == 0);
                    level = callers;
                    for (int i = index + 1; i < frames.Count; i++)
                        level = AddCallTreeAllocation(level, frames[i], instanceState, size, index == 0);
                });
                return new ComparedCallTree(callees.Values.ToArray(), callers.Values.ToArray());
            }, opInfo.CancellationToken));
        }

        /// <summary>
        /// The instances that <paramref name="filter"/> includes whose allocation call stack
        /// <paramref name="callStackPredicate"/> matches, grouped by call stack and type or resource.
        /// </summary>
        public AsyncOp<ReadOnlyCollection<ComparedInstanceSetCallStack>> GetFunctionDetailsAsync(TypeAndResourceFilter filter,
            bool associateMemory, Predicate<CallStack> callStackPredicate)
        {
            return this.ExecuteReadTask(opInfo => Task.Run(() => new ReadOnlyCollection<ComparedInstanceSetCallStack>(
                this.GetComparedCallStacks(filter, 0, FunctionVisibilityLevel.All, opInfo, callStackPredicate)), opInfo.CancellationToken));
        }

        /// <summary>
        /// The instances that <paramref name="filter"/> includes whose allocation call stack runs
        /// through one of the function sequences of <paramref name="stacks"/> or
        /// <paramref name="mergedStacks"/> (see ProfiledProcess.MatchStackFunctions).
        /// <paramref name="topFunction"/> is not read (callers pass null).
        /// </summary>
        public AsyncOp<ReadOnlyCollection<ComparedInstanceSetCallStack>> GetFunctionDetailsAsync(TypeAndResourceFilter filter,
            bool associateMemory, IList<IList<FunctionBase>> stacks, IList<IList<FunctionBase>> mergedStacks,
            FunctionBase topFunction, IncludeAllocations includeAllocations, FunctionVisibilityLevel framesVisibility)
        {
            var allStacks = stacks.Concat(mergedStacks).ToList();
            return this.GetFunctionDetailsAsync(filter, associateMemory, cs => allStacks.Any(s =>
                this.PrimaryProcess.MatchStackFunctions(s, false, cs, includeAllocations, framesVisibility, framesVisibility)));
        }

        /// <summary>
        /// Calls <paramref name="add"/> for each live instance with a call stack that
        /// <paramref name="filter"/> includes: the managed instances, then the resource instances.
        /// </summary>
        private void ForEachAllocation(TypeAndResourceFilter filter, OpInfoToken opInfo, Action<CallStack, InstanceState, long> add)
        {
            ITypeInstancesFilter typeFilter = filter?.TypeFilter;
            IResourceInstancesFilter resourceFilter = filter?.ResourceFilter;
            using (this.EnterRead())
            {
                if (typeFilter == null || typeFilter.IsAnyInstanceIncluded)
                {
                    typeFilter?.BeginFiltering();
                    try
                    {
                        foreach (TypeInstance instance in this.comparedInstances.Values)
                        {
                            opInfo.CancellationToken.ThrowIfCancellationRequested();
                            if (instance.CallStack == null)
                                continue;
                            if (typeFilter != null && !typeFilter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance)))
                                continue;
                            add(instance.CallStack, instance.State, instance.Size);
                        }
                    }
                    finally
                    {
                        typeFilter?.EndFiltering();
                    }
                }

                if (this.primarySnapshot != null && (resourceFilter == null || resourceFilter.IsAnyInstanceIncluded))
                {
                    foreach (ResourceInstanceBase instance in this.primarySnapshot.Instances.ResourceInstances)
                    {
                        opInfo.CancellationToken.ThrowIfCancellationRequested();
                        if (instance.CallStack == null)
                            continue;
                        if (resourceFilter != null && !resourceFilter.IsInstanceIncluded(instance.InstanceId))
                            continue;
                        add(instance.CallStack, InstanceState.Reachable, instance.Size);
                    }
                }
            }
        }

        /// <summary>
        /// The functions of the frames of <paramref name="callStack"/> visible at
        /// <paramref name="visibilityLevel"/>, the innermost one first.
        /// </summary>
        private static List<FunctionBase> GetVisibleFunctions(CallStack callStack, FunctionVisibilityLevel visibilityLevel)
        {
            return callStack.GetCallStackFrames()
                .Where(f => ConstructedCallStack.IsVisible(f.Function, visibilityLevel))
                .Select(f => f.Function)
                .ToList();
        }

        /// <summary>
        /// The keys under which the methods view groups <paramref name="function"/>: its type,
        /// namespace and assembly, or its module (the Missing*Allocator keys when unknown).
        /// </summary>
        private static IEnumerable<object> GetHierarchyKeys(FunctionBase function)
        {
            ManagedType type = null;
            if (function is ManagedMethod method)
                type = method.DeclaringType;
            else if (function is TypeFunction typeFunction)
                type = typeFunction.Type;
            else if (function is ModuleFunction && function.Module is ManagedModule managedModule)
            {
                yield return (object)managedModule.Assembly ?? MissingAssemblyAllocator;
                yield break;
            }
            else if (function.Module is UnmanagedModule unmanagedModule)
            {
                yield return unmanagedModule;
                yield break;
            }
            else
                yield break;

            ManagedType outerType = type;
            while (outerType != null && outerType.DeclaringType != null)
                outerType = outerType.DeclaringType;
            yield return (object)type ?? MissingTypeAllocator;
            yield return new NamespaceAllocator(type?.Assembly, outerType != null ? outerType.Namespace : "");
            yield return (object)type?.Assembly ?? MissingAssemblyAllocator;
        }

        /// <summary>
        /// Counts an instance once a call stack in the allocator of <paramref name="key"/>.
        /// </summary>
        private static void AddAllocation(Dictionary<object, ComparedAllocator> allocators, object key, HashSet<object> seen,
            InstanceState state, long size, bool isDirect)
        {
            ComparedAllocator allocator;
            if (!allocators.TryGetValue(key, out allocator))
            {
                allocator = new ComparedAllocator(key, ComparedObjectFlags.None);
                allocators.Add(key, allocator);
            }
            if (seen.Add(key))
                allocator.CurrentStatistics = allocator.CurrentStatistics.AddInstance(state, size);
            if (isDirect)
                allocator.RecursiveStatistics = allocator.RecursiveStatistics.AddInstance(state, size);
        }

        /// <summary>
        /// Counts an instance in the call tree node of <paramref name="function"/> at
        /// <paramref name="level"/> and returns the level below it.
        /// </summary>
        private static Dictionary<object, ComparedAllocator> AddCallTreeAllocation(Dictionary<object, ComparedAllocator> level,
            FunctionBase function, InstanceState state, long size, bool isDirect)
        {
            ComparedAllocator allocator;
            if (!level.TryGetValue(function, out allocator))
            {
                allocator = new ComparedAllocator(function, ComparedObjectFlags.None);
                level.Add(function, allocator);
            }
            allocator.CurrentStatistics = allocator.CurrentStatistics.AddInstance(state, size);
            if (isDirect)
                allocator.RecursiveStatistics = allocator.RecursiveStatistics.AddInstance(state, size);
            return allocator.SubAllocators;
        }
    }
}

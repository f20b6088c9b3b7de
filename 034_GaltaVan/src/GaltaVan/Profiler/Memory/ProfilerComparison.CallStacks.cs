/*
 * Groups the compared instances and the resource instances of the primary snapshot by their
 * allocation call stack, cut to a depth and visibility level, and by their managed type or
 * unmanaged resource. Each public method reads under the comparison's read lock; the async ones
 * run GetComparedCallStacks on a pool thread that checks the cancellation token once per instance.
 * Each (cut stack, type or resource) key gets one entry, and every matching instance is added to
 * it with its state and size. Type entries are built from comparedInstances and resource entries
 * from primarySnapshot.Instances.ResourceInstances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The allocation call stacks of the compared instances, as the call stack browsers read them.
    /// </summary>
    public partial class ProfilerComparison
    {
        /// <summary>
        /// Whether the live instances of the primary snapshot know the call stack that allocated
        /// them.
        /// </summary>
        public bool HasInstanceCallStacks
        {
            get
            {
                using (this.EnterRead())
                {
                    // Any stops at the first instance that has a call stack, so this is false when
                    // there are no compared instances or none has a stack.
                    return this.comparedInstances.Values.Any(i => i.CallStack != null);
                }
            }
        }

        /// <summary>
        /// The live instances of the primary snapshot that <paramref name="filter"/> includes,
        /// grouped by their allocation call stack (cut at <paramref name="maxDepth"/> frames of
        /// at least <paramref name="visibilityLevel"/>) and by their type or resource: managed
        /// type stacks first, then resource stacks.
        /// </summary>
        public Task<IList<ComparedInstanceSetCallStack>> GetComparedCallStacksAsync(TypeAndResourceFilter filter,
            int maxDepth, FunctionVisibilityLevel visibilityLevel, OpInfoToken opInfo)
        {
            // The token is passed to Task.Run as well, so a cancellation before the task starts
            // means the grouping never runs.
            return Task.Run(() => this.GetComparedCallStacks(filter, maxDepth, visibilityLevel, opInfo), opInfo.CancellationToken);
        }

        /// <summary>
        /// The allocation call stacks of the given instances, cut at <paramref name="maxDepth"/>
        /// frames; instances that the primary snapshot doesn't hold are skipped.
        /// </summary>
        public IList<ComparedInstanceSetCallStack> GetTypeInstancesCallStacks(TypeInstanceId[] instanceIds, int maxDepth)
        {
            // The key pairs the cut stack with the type, so two types allocated at the same stack
            // get separate entries.
            var callStacks = new Dictionary<Tuple<ConstructedCallStack, ManagedType>, ComparedTypeCallStack>();
            using (this.EnterRead())
            {
                foreach (TypeInstanceId instanceId in instanceIds)
                {
                    TypeInstance instance;
                    // Ids that are not compared instances are skipped here, and instances without
                    // a call stack are skipped in AddTypeInstance.
                    if (this.comparedInstances.TryGetValue(instanceId, out instance))
                        AddTypeInstance(callStacks, instance, maxDepth, FunctionVisibilityLevel.All);
                }
            }
            // The values are copied out, so the caller's array does not depend on the dictionary
            // built here.
            return callStacks.Values.ToArray();
        }

        /// <summary>
        /// The details of one call stack of a call stack browser: the live instances whose
        /// allocation call stack, cut as the browser cuts it (<paramref name="maxDepth"/>,
        /// <paramref name="visibilityLevel"/>), is <paramref name="callStack"/>, one entry a type
        /// or resource.
        /// </summary>
        public AsyncOp<ReadOnlyCollection<ComparedInstanceSetCallStack>> GetCallStackDetailsAsync(ConstructedCallStack callStack,
            int maxDepth, FunctionVisibilityLevel visibilityLevel)
        {
            return this.ExecuteReadTask(opInfo => Task.Run(() =>
            {
                // With a null filter every instance that has a stack is grouped. Only entries
                // whose cut stack equals callStack are kept, so a match needs the same maxDepth
                // and visibilityLevel that produced callStack.
                IList<ComparedInstanceSetCallStack> all = this.GetComparedCallStacks(null, maxDepth, visibilityLevel, opInfo);
                return new ReadOnlyCollection<ComparedInstanceSetCallStack>(all.Where(s => s.CallStack.Equals(callStack)).ToList());
            }, opInfo.CancellationToken));
        }

        /// <summary>
        /// The ids of the instances of <paramref name="resource"/> in the primary snapshot.
        /// </summary>
        public ResourceInstanceId[] GetResourceInstances(UnmanagedResource resource)
        {
            using (this.EnterRead())
            {
                // Without a primary snapshot there are no resource instances, so an empty array is
                // returned instead of failing.
                if (this.primarySnapshot == null)
                    return new ResourceInstanceId[0];
                return this.primarySnapshot.Instances.ResourceInstances
                    .Where(i => i.Resource == resource)
                    .Select(i => i.InstanceId)
                    .ToArray();
            }
        }

        /// <summary>
        /// callStackMatch, when given, is tested on the uncut stack before the filter is asked.
        /// </summary>
        private IList<ComparedInstanceSetCallStack> GetComparedCallStacks(TypeAndResourceFilter filter,
            int maxDepth, FunctionVisibilityLevel visibilityLevel, OpInfoToken opInfo, Predicate<CallStack> callStackMatch = null)
        {
            ITypeInstancesFilter typeFilter = filter?.TypeFilter;
            IResourceInstancesFilter resourceFilter = filter?.ResourceFilter;
            var typeCallStacks = new Dictionary<Tuple<ConstructedCallStack, ManagedType>, ComparedTypeCallStack>();
            var resourceCallStacks = new Dictionary<Tuple<ConstructedCallStack, UnmanagedResource>, ComparedResourceCallStack>();

            using (this.EnterRead())
            {
                // When the filter says no instance can be included, the whole type pass is
                // skipped, and BeginFiltering and EndFiltering are never called.
                if (typeFilter == null || typeFilter.IsAnyInstanceIncluded)
                {
                    typeFilter?.BeginFiltering();
                    // EndFiltering is in the finally block, so it is still paired with
                    // BeginFiltering when ThrowIfCancellationRequested or the filter throws.
                    try
                    {
                        foreach (TypeInstance instance in this.comparedInstances.Values)
                        {
                            opInfo.CancellationToken.ThrowIfCancellationRequested();
                            if (instance.CallStack == null || (callStackMatch != null && !callStackMatch(instance.CallStack)))
                                continue;
                            // The generation taken from the instance is passed so that the filter
                            // can also select by generation.
                            if (typeFilter != null && !typeFilter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance)))
                                continue;
                            AddTypeInstance(typeCallStacks, instance, maxDepth, visibilityLevel);
                        }
                    }
                    finally
                    {
                        typeFilter?.EndFiltering();
                    }
                }

                // Only the resource pass checks for a primary snapshot; the type pass reads
                // comparedInstances directly.
                if (this.primarySnapshot != null && (resourceFilter == null || resourceFilter.IsAnyInstanceIncluded))
                {
                    foreach (ResourceInstanceBase instance in this.primarySnapshot.Instances.ResourceInstances)
                    {
                        opInfo.CancellationToken.ThrowIfCancellationRequested();
                        if (instance.CallStack == null || (callStackMatch != null && !callStackMatch(instance.CallStack)))
                            continue;
                        if (resourceFilter != null && !resourceFilter.IsInstanceIncluded(instance.InstanceId))
                            continue;

                        // Two instances whose stacks match up to the cut share one key, so the
                        // entry below is found on the second lookup and AddInstance runs twice on
                        // it.
                        var callStack = ConstructedCallStack.Create(instance.CallStack, maxDepth, visibilityLevel, false);
                        var key = Tuple.Create(callStack, instance.Resource);
                        ComparedResourceCallStack comparedCallStack;
                        if (!resourceCallStacks.TryGetValue(key, out comparedCallStack))
                        {
                            // The call context is taken from the first instance that creates the
                            // entry.
                            comparedCallStack = new ComparedResourceCallStack(callStack, instance.Resource, instance.CallStack.CallContext, ComparedDataFlagSets.BasicSnapshotData);
                            resourceCallStacks.Add(key, comparedCallStack);
                        }
                        // Resource instances are always counted as Reachable, together with their
                        // own size.
                        comparedCallStack.AddInstance(InstanceState.Reachable, instance.Size);
                    }
                }
            }

            // The list is sized to hold both groups: type entries come first, then resource
            // entries.
            var result = new List<ComparedInstanceSetCallStack>(typeCallStacks.Count + resourceCallStacks.Count);
            result.AddRange(typeCallStacks.Values);
            result.AddRange(resourceCallStacks.Values);
            return result;
        }

        private static void AddTypeInstance(Dictionary<Tuple<ConstructedCallStack, ManagedType>, ComparedTypeCallStack> callStacks,
            TypeInstance instance, int maxDepth, FunctionVisibilityLevel visibilityLevel)
        {
            if (instance.CallStack == null)
                return;

            // The stack is cut the same way as in the resource pass. GetTypeInstancesCallStacks
            // passes FunctionVisibilityLevel.All here, so its keys can differ from those of a
            // browser that uses a narrower level.
            var callStack = ConstructedCallStack.Create(instance.CallStack, maxDepth, visibilityLevel, false);
            var key = Tuple.Create(callStack, instance.ManagedType);
            ComparedTypeCallStack comparedCallStack;
            if (!callStacks.TryGetValue(key, out comparedCallStack))
            {
                comparedCallStack = new ComparedTypeCallStack(callStack, instance.ManagedType, ComparedDataFlagSets.BasicSnapshotData);
                callStacks.Add(key, comparedCallStack);
            }
            comparedCallStack.AddInstance(instance.State, instance.Size);
        }
    }
}

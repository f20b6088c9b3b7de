using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A memory leak assertion of the profiled program that failed: the assertion, the types it
    /// named, the call stack that made it and the instances that leaked.
    /// </summary>
    public class MemoryLeak
    {
        private readonly InstanceAndClassPair[] instances;

        public MemoryLeak(string assertionText, string typesText, CallStack callStack, InstanceAndClassPair[] instances)
        {
            this.AssertionText = assertionText;
            this.TypesText = typesText;
            this.CallStack = callStack;
            this.instances = instances ?? new InstanceAndClassPair[0];
        }

        public string AssertionText { get; }

        /// <summary>
        /// The leaked types, one a line.
        /// </summary>
        public string TypesText { get; }

        /// <summary>
        /// The call stack of the failed assertion.
        /// </summary>
        public CallStack CallStack { get; }

        /// <summary>
        /// The leaked instances and their types.
        /// </summary>
        public InstanceAndClassPair[] GetInstances()
        {
            return (InstanceAndClassPair[])this.instances.Clone();
        }

        /// <summary>
        /// The call stacks that allocated the leaked instances, one per call stack and type,
        /// read from the latest snapshot of <paramref name="process"/> that holds each instance.
        /// Instances that no snapshot holds, or that have no call stack, are left out.
        /// </summary>
        public ComparedInstanceSetCallStack[] GetAllocationCallStacks(ProfiledProcess process)
        {
            var callStacks = new Dictionary<Tuple<ConstructedCallStack, ManagedType>, ComparedTypeCallStack>();
            SnapshotHeader[] snapshots = process.Session.SessionFile.GetSnapshotHeaders();
            foreach (InstanceAndClassPair pair in this.instances)
            {
                TypeInstance instance = null;
                for (int i = snapshots.Length - 1; i >= 0 && instance == null; i--)
                {
                    foreach (ProcessSnapshotHeader processSnapshot in snapshots[i].Processes)
                    {
                        if (processSnapshot.ProcessId.Equals(process.Id))
                            instance = processSnapshot.Instances.GetTypeInstance(pair.InstanceId);
                    }
                }
                if (instance == null || instance.CallStack == null)
                    continue;

                var callStack = ConstructedCallStack.Create(instance.CallStack);
                var key = Tuple.Create(callStack, instance.ManagedType);
                ComparedTypeCallStack comparedCallStack;
                if (!callStacks.TryGetValue(key, out comparedCallStack))
                {
                    comparedCallStack = new ComparedTypeCallStack(callStack, instance.ManagedType, ComparedDataFlagSets.BasicSnapshotData);
                    callStacks.Add(key, comparedCallStack);
                }
                comparedCallStack.AddInstance(instance.State, instance.Size);
            }
            return callStacks.Values.ToArray();
        }
    }
}

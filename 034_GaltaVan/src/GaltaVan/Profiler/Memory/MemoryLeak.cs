using System;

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
    }
}

/*
 * Pairs an unsigned counter with a call-stack id as an immutable value, exposing the id to the
 * profiler's interface and giving value equality and hashing.
 */
using GaltaVan.Profiler;
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.NetMemProfiler {

    [StructLayout(LayoutKind.Sequential)]
    internal struct CounterAndOffset : IEquatable<CounterAndOffset>, ICounterAndCallStack
    {
        private readonly uint counter;
        private readonly CallStackId callStackId;

        internal CounterAndOffset(uint counter, CallStackId callStackId)
        {
            this.counter = counter;
            this.callStackId = callStackId;
        }

        internal uint Counter => counter;

        internal CallStackId CallStackId => callStackId;

        CallStackId ICounterAndCallStack.CallStackId => callStackId;

        public override int GetHashCode()
        {
            // Adds the counter to the id's hash as a long, then casts to int; counter 3 with hash
            // 7 gives 10.
            return (int)((long)counter + callStackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            // Null or any other boxed type yields false.
            return (other is CounterAndOffset) && Equals((CounterAndOffset)other);
        }

        public bool Equals(CounterAndOffset other)
        {
            return other.counter == this.counter && other.callStackId == this.callStackId;
        }
    }
}

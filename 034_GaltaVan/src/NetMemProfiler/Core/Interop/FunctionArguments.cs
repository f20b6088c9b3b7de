/*
 * Value type pairing a target object with a flag, comparable by value so it can serve as a
 * dictionary or set key.
 */
using System;

namespace NetMemProfiler.Core.Interop {
    struct FunctionArguments : IEquatable<FunctionArguments> {
        readonly internal object Target;
        readonly internal bool Flag;
        internal FunctionArguments(object target, bool flag) {
            this.Target = target;
            this.Flag = flag;
        }
        public bool Equals(FunctionArguments other) {
            // Target is typed as object, so == compares references: two boxed copies of the same
            // value count as different targets.
            return other.Target == this.Target && other.Flag == this.Flag;
        }
        public override bool Equals(object obj) {
            return (obj is FunctionArguments) && Equals((FunctionArguments)obj);
        }
        public override int GetHashCode() {
            return this.Target.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}

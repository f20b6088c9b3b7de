/*
 * Bundles an object reference with a boolean as one value type that can be compared and hashed.
 */
using System;

namespace NetMemProfiler.Core {
	struct ObjectFlagPair: IEquatable<ObjectFlagPair> {
        internal readonly object Value;
        internal readonly bool Flag;

        internal ObjectFlagPair(object value, bool flag) { Value = value; Flag = flag; }

        /// <summary>
        /// Value is compared with == on object, so this is reference identity, not the object's own
        /// Equals.
        /// </summary>
        public bool Equals(ObjectFlagPair other) { return (other.Value == Value) && (other.Flag == Flag); }
        public override bool Equals(object obj) { return (obj is ObjectFlagPair) && Equals((ObjectFlagPair) obj); }
        /// <summary>
        /// A null Value contributes 0 to the hash.
        /// </summary>
        public override int GetHashCode() { return (this.Value == null ? 0 : this.Value.GetHashCode()) + this.Flag.GetHashCode(); }
    }
}

using System;


namespace GaltaVan.Profiler
{
    /// <summary>
    /// Result from a profiler target run, such as a profiler target process.
    /// </summary>
    internal struct ProfilerTargetResult : IEquatable<ProfilerTargetResult>, ITargetCallStackId
    {
        /// <summary>
        /// Only the constructor assigns these, so a result keeps its hash while used as a key.
        /// </summary>
        private uint runtimeId;
        private CallStackId targetCallStackId;

        internal ProfilerTargetResult(uint runtimeId, CallStackId callstackId)
        {
            this.runtimeId = runtimeId;
            this.targetCallStackId = callstackId;
        }

        /// <summary>
        /// Gets the runtime id associated with run.
        /// </summary>
        internal uint RuntimeId
        {
            get
            {
                return this.runtimeId;
            }
        }

        /// <summary>
        /// Gets the target callstack id associated with run.
        /// </summary>
        internal CallStackId TargetCallStackId
        {
            get
            {
                return this.targetCallStackId;
            }
        }

        CallStackId ITargetCallStackId.TargetCallStackId
        {
            get
            {
                return this.targetCallStackId;
            }
        }

        /// <summary>
        /// Gets the HashCode for the current instance.
        /// </summary>
        /// <returns>A <see cref="Int32"/> representing the HashCode for the current instance.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal results hash alike; swapped values can
            // collide, such as runtime 5 with a stack hashing to 7 versus runtime 7 with one
            // hashing to 5.
            return this.RuntimeId.GetHashCode() + this.TargetCallStackId.GetHashCode();
        }

        /// <summary>
        /// Checks if the current instance equals an unknown object.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>True if the instance has the same runtime id and target callstack id.</returns>
        public override bool Equals(object other)
        {
            // The type test is false for null and for any other boxed type, so the unboxing cast
            // only runs when it cannot fail.
            return other is ProfilerTargetResult && this.Equals((ProfilerTargetResult)other);
        }

        /// <summary>
        /// Checks if this instance equals another instance of <see cref="ProfilerTargetResult"/>.
        /// </summary>
        /// <param name="other">The other <see cref="ProfilerTargetResult"/> instance.</param>
        /// <returns>True if the instance has the same runtime id and target callstack id.</returns>
        public bool Equals(ProfilerTargetResult other)
        {
            // Relies on CallStackId's == agreeing with its GetHashCode.
            return other.runtimeId == this.runtimeId && other.targetCallStackId == this.targetCallStackId;
        }
    }
}

/*
 * Pairs a time value with a call stack id as an immutable value key whose equality and hash both
 * depend on the two fields together.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    using GaltaVan.Profiler;
    using System;

    internal struct GroupTime : IEquatable<GroupTime>, ICallStackHolder
    {
        private uint time;
        private CallStackId callStackId;

        internal GroupTime(uint time, CallStackId callStackId)
        {
            this.time = time;
            this.callStackId = callStackId;
        }

        internal uint Time =>
            this.time;

        internal CallStackId CallStackId =>
            this.callStackId;

        /// <summary>
        /// Explicit implementation so code holding an ICallStackHolder reads the same stored id.
        /// </summary>
        CallStackId ICallStackHolder.CallStackId =>
            this.callStackId;

        /// <summary>
        /// Adds the time, cast to int, to the call stack id's hash; for example, time 5 and stack
        /// hash 10 give 15.
        /// </summary>
        public override int GetHashCode() =>
            ((int) this.time) + ((int) this.callStackId.GetHashCode());

        public override bool Equals(object other) =>
            (other is GroupTime) && this.Equals((GroupTime) other);

        /// <summary>
        /// Two instances match only when both the time and the call stack id are equal.
        /// </summary>
        public bool Equals(GroupTime other) =>
            (other.time == this.time) && (other.callStackId == this.callStackId);
    }
}

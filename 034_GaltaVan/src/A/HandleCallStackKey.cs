/*
 * Immutable value-type key pairing a handle id with a call stack id; two keys are equal only when
 * both parts match, so it can serve as a dictionary key.
 */
using System;
using GaltaVan.Profiler;
namespace A {
	internal struct HandleCallStackKey : IEquatable<HandleCallStackKey>, ICallStackKey {
		private uint handleId;
		private CallStackId callStackId;

		internal HandleCallStackKey(uint handleId, CallStackId callStackId) {
			this.handleId = handleId;
			this.callStackId = callStackId;
		}

		internal uint HandleId { get { return this.handleId; } }
		internal CallStackId CallStackId { get { return this.callStackId; } }
		/// <summary>
		/// The interface view returns the same call stack id as the internal property.
		/// </summary>
		CallStackId ICallStackKey.CallStackId { get { return this.callStackId; } }

		public override int GetHashCode() {
			// The sum is done in 64 bits, so it cannot overflow before the final cast to int;
			// handle 3 with a call stack hash of 5 gives 8.
			return (int)((long)(ulong)this.handleId + this.callStackId.GetHashCode());
		}

		public override bool Equals(object other) {
			return other is HandleCallStackKey && Equals((HandleCallStackKey)other);
		}

		public bool Equals(HandleCallStackKey other) {
			return other.handleId == this.handleId && other.callStackId == this.callStackId;
		}
	}
}

/*
 * Pairs a uint id with a CallStackId as a value key whose equality and hash both depend on the two
 * fields together.
 */
using System;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
	internal struct CallStackKey : IEquatable<CallStackKey>, ICallStackKey
	{
		private uint id;
		private CallStackId callStackId;

		internal CallStackKey(uint id, CallStackId callStackId)
		{
			this.id = id;
			this.callStackId = callStackId;
		}

		internal uint Id
		{
			get
			{
				return this.id;
			}
		}

		internal CallStackId CallStackId
		{
			get
			{
				return this.callStackId;
			}
		}

		CallStackId ICallStackKey.CallStackId
		{
			get
			{
				return this.callStackId;
			}
		}

		public override int GetHashCode()
		{
			// The sum is formed in long, so id 1 plus hash -1 gives 0, then narrowed to int.
			return (int)(this.id + (long)this.callStackId.GetHashCode());
		}

		public override bool Equals(object other)
		{
			// Objects of any other type compare unequal.
			return other is CallStackKey && Equals((CallStackKey)other);
		}

		public bool Equals(CallStackKey other)
		{
			return (other.id == this.id) && (other.callStackId == this.callStackId);
		}
	}
}

/*
 * Keys a call graph node by function and calling context; NodeId and CalledNodes are data carried
 * alongside that key. Equality goes only through the typed Equals, because the object overload
 * throws NotSupportedException.
 */
using System;
using System.Linq;
using GaltaVan.Collections;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// Call graph node, specific for a function and a calling context.
	/// </summary>
	internal sealed class CallGraphCollectry : IEquatable<CallGraphCollectry>
	{
		internal uint FunctionId;
		internal uint NodeId;
		internal CallContext CallContext;
		internal CompactList<CallGraphCollectry> CalledNodes;

		/// <summary>
		/// Copies only the key, so NodeId and CalledNodes stay at their defaults.
		/// </summary>
		internal CallGraphCollectry(CallGraphCollectry copy)
		{
			FunctionId = copy.FunctionId;
			CallContext = copy.CallContext;
		}

		internal CallGraphCollectry()
		{
			CallContext = CallContext.Unknown;
		}

		public bool Equals(CallGraphCollectry other)
		{
			return other.FunctionId == this.FunctionId && other.CallContext == this.CallContext;
		}

		/// <summary>
		/// Adds the two key parts, so FunctionId 7 with a context byte of 1 hashes to 8; nodes that
		/// are equal under the typed Equals always get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)FunctionId + (byte)CallContext;
		}

		public override bool Equals(object obj)
		{
			throw new NotSupportedException();
		}

		public override string ToString()
		{
			return String.Format("FunctionId: {0}, NodeId: {1}, CallContext: {2}, CalledNodesCount: {3}",
				FunctionId, NodeId, CallContext, CalledNodes.Count);

		}
	}
}

/*
 * Key pairing a location id with a call stack id so allocations sharing both can be grouped in
 * hashed collections.
 */
using System;

using GaltaVan;
using GaltaVan.Profiler;

namespace A
{
	/// <summary>
	/// Struct that is used for grouping allocations by code location.
	/// </summary>
	internal struct CodeLocationKey: System.IEquatable<CodeLocationKey>, ICallStackKey
	{
		private uint locationId;
		private CallStackId callStackId;

		internal CodeLocationKey(uint locationId, CallStackId callStackId)
		{
			this.locationId = locationId;
			this.callStackId = callStackId;
		}

		internal uint LocationId { get { return locationId; } }

		internal CallStackId CallStackId { get { return callStackId; } }

		CallStackId ICallStackKey.CallStackId
		{
			get
			{
				return callStackId;
			}
		}

		/// <summary>
		/// Adds both values as a long before narrowing to int, so locationId 5 with a stack hash of
		/// 7 gives 12.
		/// </summary>
		public override int GetHashCode() { return (int)((long)locationId + callStackId.GetHashCode()); }

		/// <summary>
		/// Null or any other type yields false.
		/// </summary>
		public override bool Equals(object other) { return other is CodeLocationKey && Equals((CodeLocationKey)other); }

		public bool Equals(CodeLocationKey other) { return other.locationId == locationId && other.callStackId == callStackId; }
	}
}

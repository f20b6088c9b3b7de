/*
 * Holds two TypeInstanceId values as an ordered pair with value equality, so it can serve as a
 * hash key.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Core
{
	#region Other

	internal struct TypeInstancePair : IEquatable<TypeInstancePair>
	{
		internal readonly TypeInstanceId First;
		internal readonly TypeInstanceId Second;

		internal TypeInstancePair(TypeInstanceId first, TypeInstanceId second)
		{
			this.First = first;
			this.Second = second;
		}

		public bool Equals(TypeInstancePair other)
		{
			return First == other.First && Second == other.Second;
		}

		public override bool Equals(object obj)
		{
			return obj is TypeInstancePair && this.Equals((TypeInstancePair)obj);
		}

		public override int GetHashCode()
		{
			// The sum is the same when the two ids are swapped, but Equals still tells (a,b) from
			// (b,a) because it compares position by position.
			return First.GetHashCode() + Second.GetHashCode();
		}
	}
	#endregion//Other
}

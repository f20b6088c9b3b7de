/*
 * A struct key that pairs an object with a boolean and counts as equal only when both hold the
 * same object instance and the same flag.
 */
using System;

namespace ProfilerCore.Utils
{
	internal struct LRUMappingKey: IEquatable<LRUMappingKey>
	{
		internal readonly object Value;
		internal readonly bool Flag;

		internal LRUMappingKey(object Value, bool Flag)
		{
			this.Value = Value;
			this.Flag = Flag;
		}

		public bool Equals(LRUMappingKey other)
		{
			// Value is typed object, so == compares references and ignores any overridden Equals.
			return other.Value == this.Value && other.Flag == this.Flag;
		}

		public override bool Equals(object obj)
		{
			return obj is LRUMappingKey && Equals((LRUMappingKey)obj);
		}

		public override int GetHashCode()
		{
			return this.Value.GetHashCode() + this.Flag.GetHashCode();
		}
	}
}

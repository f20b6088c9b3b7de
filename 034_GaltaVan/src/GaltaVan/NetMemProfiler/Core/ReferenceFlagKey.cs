/*
 * Pairs an object with a boolean as a value-type key, so equality and hashing cover both parts.
 */
namespace GaltaVan.NetMemProfiler.Core
{
	struct ReferenceFlagKey : System.IEquatable<ReferenceFlagKey>
	{
		internal readonly object Reference;
		internal readonly bool Flag;

		internal ReferenceFlagKey(object reference, bool flag)
		{
			this.Reference = reference;
			this.Flag = flag;
		}

		public bool Equals(ReferenceFlagKey other)
		{
			// Since both operands are typed object, == compares references, so two distinct but
			// value-equal objects give different keys.
			return other.Reference == this.Reference && other.Flag == this.Flag;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ReferenceFlagKey)) return false;

			return Equals((ReferenceFlagKey)obj);
		}

		public override int GetHashCode()
		{
			// A null Reference throws here.
			return this.Reference.GetHashCode() + this.Flag.GetHashCode();
		}
	}
}

/*
 * Identifies a field by its metadata token paired with the managed type that declares it, so equal
 * tokens from different types stay distinct.
 */
namespace GaltaVan.Metadata.Managed
{
	using System;

	internal struct FieldToken : IEquatable<FieldToken>
	{
		internal readonly uint token;
		internal readonly ManagedTypeId declaringType;

		internal FieldToken(ManagedTypeId declaringType, uint token)
		{
			this.declaringType = declaringType;
			this.token = token;
		}

		#region IEquatable<FieldToken> Members

		public bool Equals (FieldToken other)
		{
			return other.token == this.token && other.declaringType == this.declaringType;
		}

		#endregion

	    public override int GetHashCode()
	    {
	        // Adds the two parts, so values that Equals treats as equal always get equal hashes.
	        return declaringType.GetHashCode() + (int) token;
	    }

	}
}

/*
 * Wraps an int in a reference type so that null can mean "no value". Equality and hashing go by
 * the wrapped value, and the conversions to and from IntEx and int? keep null intact.
 */
namespace GaltaVan.Util
{
	public sealed class CInteger {
		private int val;
		public CInteger(int val)
		{
			this.val = val;
		}
		public int intValue() {
			return val;
		}
		/// <summary>
		/// Compares with nulls allowed: two nulls are equal, a single null is unequal, and
		/// otherwise the wrapped ints are compared.
		/// </summary>
		public static bool areEqual(CInteger val1, CInteger val2) {
			if (val1 == null) {
				return val2 == null;
			}
			else if (val2 == null) {
				return false;
			}
			return val1.val == val2.val;
		}
		/// <summary>
		/// A null wrapper becomes IntEx.Undefined, and FromIntEx turns an IntEx without a value
		/// back into null, so absence survives the round trip.
		/// </summary>
		public static IntEx ToIntEx(CInteger val)
		{
			if (val == null)
				return IntEx.Undefined;
			return new IntEx(val.intValue());
		}
		public static CInteger FromIntEx(IntEx val)
		{
			if (val.HasValue)
				return new CInteger(val.Value);
			return null;
		}
		public static int? ToNullable(CInteger val)
		{
			if (val == null)
				return null;
			return val.intValue();
		}
		public static CInteger FromNullable(int? val)
		{
			if (!val.HasValue)
				return null;
			return new CInteger(val.Value);
		}
		public override int GetHashCode()
		{
			return val;
		}
		public override bool Equals(object obj)
		{
			if (!(obj is CInteger))
				return false;
			CInteger cObj=(CInteger)obj;
			return val==cObj.val;
		}
		public override string ToString()
		{
			return val.ToString();
		}
	}	
}

/*
 * Wraps a double in a reference type so that a missing value can be null, with conversions to and
 * from DoubleEx and double? that map null to their undefined forms. Static helpers convert between
 * a double and its 64-bit pattern in a fixed byte order. On first use they check once how
 * BitConverter lays out 1.0, and they reverse the bytes when the layout differs.
 */
using System;

namespace GaltaVan.Util
{
	[Serializable]
	public class CDouble
	{
		double val;
		private const long INTBITS_1 = 4607182418800017408L;
			
		static bool knowEndian;
		static bool isEndianFlipped;

		public CDouble(double val)
		{
			this.val = val;
		}
	
		public double doubleValue()
		{
			return val;
		}

		/// <summary>
		/// Swaps byte order: byte i of the input moves to byte 7-i, so 0x0102030405060708 becomes
		/// 0x0807060504030201. The 0xFF mask drops the sign bits spread by the arithmetic shift.
		/// </summary>
		static long reverseBytes(long intBits)
		{
			long res = 0;
			for( int i = 0; i < 8; i++)
			{
				int d = i << 3;
				res |= ((intBits >> d) & 0xFF) << (56-d);
			}
			return res;
		}

		/// <summary>
		/// Compares the platform bit pattern of 1.0 with INTBITS_1, first directly and then
		/// reversed. If neither matches, it guesses from the low byte and prints a notice.
		/// </summary>
		static void checkEndian()
		{
			long bitsOfOne = BitConverter.DoubleToInt64Bits(1.0);
			if( bitsOfOne == INTBITS_1 )
			{
				isEndianFlipped = false;
			}
			else if( reverseBytes(INTBITS_1) == bitsOfOne )
			{
				isEndianFlipped = true;					
			}
			else
			{
				isEndianFlipped = (bitsOfOne & 0xFF) != 0;

				knowEndian = true;

				Console.WriteLine("The BitConverter is neither big, nor little, endian?");
			}
			knowEndian = true;
		}

		public static long doubleToLongBits( double doubleValue )
		{
			if( ! knowEndian )
				checkEndian();

			long bits = BitConverter.DoubleToInt64Bits( doubleValue );
			if( isEndianFlipped )
				return reverseBytes( bits );
			else
				return bits;
		}

		public static double longBitsToDouble( long longBits )
		{
			if( ! knowEndian )
				checkEndian();

			if( isEndianFlipped )
			{
				longBits = reverseBytes(longBits);
			}
			return (double) BitConverter.Int64BitsToDouble( longBits );
		}

		/// <summary>
		/// Two nulls are equal and a single null is not; otherwise the values are compared with ==.
		/// </summary>
		public static bool areEqual(CDouble val1, CDouble val2)
		{
			if( val1 == null)
				return val2 == null;
			else if( val2 == null)
				return false;
			return val1.val == val2.val;
		}

		public static DoubleEx ToDoubleEx( CDouble val )
		{
			if( val == null )
				return DoubleEx.Undefined;
			else
				return new DoubleEx(val.doubleValue());
		}

		public static CDouble FromDoubleEx( DoubleEx val )
		{
			if( val.Valid )
				return new CDouble( val.Value );
			else
				return null;
		}

		public static double? ToNullable( CDouble val )
		{
			if( val == null )
				return null;
			else
				return new double?(val.doubleValue());
		}

		public static CDouble FromNullable( double? val )
		{
			if( val.HasValue )
				return new CDouble( val.Value );
			else
				return null;
		}

		public override int GetHashCode()
		{
			return val.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if( ! ( obj is CDouble ) )
				return false;
			CDouble other = (CDouble) obj;
			return val == other.val;
		}	

		public override string ToString()
		{
			return val.ToString();
		}
	}
}

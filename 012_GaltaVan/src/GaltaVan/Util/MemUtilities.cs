/*
 * Resizes and duplicates arrays of int, long, float, double, byte, bool and object, always
 * returning a new array and leaving the input untouched. Each overload copies the overlapping
 * elements with Array.Copy when there are more than ARRAYCOPY_BREAKEVEN of them and with a
 * backward loop otherwise, so small and large arrays take different paths but give the same
 * result. The one-argument realloc forms grow to twice the length plus five. The object forms keep
 * the input's runtime element type and can fill new slots through a creator or a parameterless
 * constructor.
 */
using System;

namespace GaltaVan.Util
{
	/// <summary> Summary description for MemUtilities.</summary>
	public class MemUtilities
	{
		/// <summary> Decides if System.Array.Copy is used instead of a for-loop. (The for-loop
		/// is faster for "small" arrays).
		/// 
		/// </summary>
		public const int ARRAYCOPY_BREAKEVEN = 100;
		
		private const bool enableArrayCopy = true;
		
		/// <summary>
		/// Copies the first min(old length, newSize) elements and leaves the rest at the type's
		/// default, so shrinking truncates: a length-3 array reallocated to 2 keeps indexes 0 and
		/// 1, and reallocated to 5 gains two zeros. A negative newSize throws OverflowException
		/// when the new array is created, before the input is read.
		/// </summary>
		public static int[] realloc(int[] array, int newSize)
		{
			int[] newArray = new int[newSize];
			int minLength = (newSize > array.Length)?array.Length:newSize;
			// Strictly more than 100 elements go through Array.Copy; exactly 100 still uses the
			// loop.
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				// Starts at minLength - 1 and stops after index 0; for an empty overlap the body
				// never runs.
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static int[] realloc(int[] array)
		{
			// Growth rule length * 2 + 5: empty becomes 5, 5 becomes 15, 10 becomes 25, so even an
			// empty array grows.
			return realloc(array, array.Length * 2 + 5);
		}
		
		/// <summary>
		/// Returns a new array of equal length with the same elements; an empty input gives a new
		/// empty array.
		/// </summary>
		public static int[] copy(int[] array)
		{
			int length = array.Length;
			int[] newArray = new int[length];
			if (length > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, length);
			else
			{
				for (int index = length; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static long[] realloc(long[] array, int newSize)
		{
			long[] newArray = new long[newSize];
			int minLength = (newSize > array.Length)?array.Length:newSize;
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static long[] realloc(long[] array)
		{
			return realloc(array, array.Length * 2 + 5);
		}
		
		public static long[] copy(long[] array)
		{
			int length = array.Length;
			long[] newArray = new long[length];
			if (length > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, length);
			else
			{
				for (int index = length; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static float[] realloc(float[] array, int newSize)
		{
			float[] newArray = new float[newSize];
			int minLength = (newSize > array.Length)?array.Length:newSize;
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static float[] realloc(float[] array)
		{
			return realloc(array, array.Length * 2 + 5);
		}
		
		public static float[] copy(float[] array)
		{
			int length = array.Length;
			float[] newArray = new float[length];
			if (length > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, length);
			else
			{
				for (int index = length; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static double[] realloc(double[] array, int newSize)
		{
			double[] newArray = new double[newSize];
			int minLength = (newSize > array.Length)?array.Length:newSize;
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static double[] realloc(double[] array)
		{
			return realloc(array, array.Length * 2 + 5);
		}
		
		public static double[] copy(double[] array)
		{
			int length = array.Length;
			double[] newArray = new double[length];
			if (length > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, length);
			else
			{
				for (int index = length; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static byte[] realloc(byte[] array, int newSize)
		{
			byte[] newArray = new byte[newSize];
			int minLength = (newSize > array.Length)?array.Length:newSize;
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static byte[] realloc(byte[] array)
		{
			return realloc(array, array.Length * 2 + 5);
		}
		
		public static byte[] copy(byte[] array)
		{
			int length = array.Length;
			byte[] newArray = new byte[length];
			if (length > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, length);
			else
			{
				for (int index = length; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static bool[] realloc(bool[] array, int newSize)
		{
			bool[] newArray = new bool[newSize];
			int minLength = (newSize > array.Length)?array.Length:newSize;
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static bool[] realloc(bool[] array)
		{
			return realloc(array, array.Length * 2 + 5);
		}
		
		public static bool[] copy(bool[] array)
		{
			int length = array.Length;
			bool[] newArray = new bool[length];
			if (length > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, length);
			else
			{
				for (int index = length; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static object[] realloc(object[] array, int newSize)
		{
			// Builds the new array with the input's actual element type, so a string[] passed as
			// object[] comes back as a string[]; storing an object of another type in it later
			// throws ArrayTypeMismatchException.
			object[] newArray = (object[]) System.Array.CreateInstance(array.GetType().GetElementType(), newSize);
			int minLength = (newSize > array.Length)?array.Length:newSize;
			if (minLength > ARRAYCOPY_BREAKEVEN)
				Array.Copy(array, 0, newArray, 0, minLength);
			else
			{
				for (int index = minLength; --index >= 0; )
					newArray[index] = array[index];
			}
			return newArray;
		}
		
		public static object[] realloc(object[] array)
		{
			return realloc(array, array.Length * 2 + 5);
		}
		
		/// <summary>
		/// Delegates to realloc with the same length, keeping the runtime element type; element
		/// references are shared, not cloned.
		/// </summary>
		public static object[] copy(object[] array)
		{
			return realloc(array, array.Length);
		}
		
		public static object[] realloc(object[] array, int newSize, IObjectCreator objectCreator)
		{
			object[] newArray = realloc(array, newSize);
			// Only slots past the old length are filled, with one new object each: growing 3 to 5
			// calls newInstance for indexes 3 and 4, and shrinking or keeping the size never calls
			// it.
			for (int index = array.Length; index < newSize; index++)
				newArray[index] = objectCreator.newInstance();
			return newArray;
		}
		
		public static object[] realloc(object[] array, int newSize, System.Type componentClass)
		{
			object[] newArray = realloc(array, newSize);
			for (int index = array.Length; index < newSize; index++)
				newArray[index] = componentClass.GetConstructor(System.Type.EmptyTypes).Invoke(null);
			return newArray;
		}
	}
}

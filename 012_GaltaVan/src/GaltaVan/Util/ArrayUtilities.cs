using System;
using System.Collections;

namespace GaltaVan.Util
{
	/// <summary>
	/// Array helpers: arrays are immutable in size, so adding or removing gives a new array.
	/// </summary>
	public static class ArrayUtilities
	{
		/// <summary>
		/// The items of the collection in an array of the given element type.
		/// </summary>
		public static Array toArray(ICollection collection, Type elementType)
		{
			Array array = Array.CreateInstance(elementType, collection.Count);
			collection.CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// A copy of the array with the item appended.
		/// </summary>
		public static Array Add(Array array, object item)
		{
			Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length + 1);
			Array.Copy(array, result, array.Length);
			result.SetValue(item, array.Length);
			return result;
		}

		/// <summary>
		/// A copy of the array with the item inserted at the index.
		/// </summary>
		public static Array Insert(object item, int index, Array array)
		{
			Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length + 1);
			Array.Copy(array, 0, result, 0, index);
			result.SetValue(item, index);
			Array.Copy(array, index, result, index + 1, array.Length - index);
			return result;
		}

		public static bool Contains(Array array, object item)
		{
			return Array.IndexOf(array, item) >= 0;
		}

		/// <summary>
		/// A copy of the array without the first occurrence of the item; the array itself when the
		/// item is not in it.
		/// </summary>
		public static Array Remove(Array array, object item)
		{
			int index = Array.IndexOf(array, item);
			if (index < 0)
				return array;
			Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length - 1);
			Array.Copy(array, 0, result, 0, index);
			Array.Copy(array, index + 1, result, index, array.Length - index - 1);
			return result;
		}
	}
}

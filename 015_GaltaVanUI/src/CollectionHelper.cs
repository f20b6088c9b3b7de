using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Snapshots of enumerable collections as arrays and lists, so the caller may change the source
/// while it works on the copy.
/// </summary>
public static class CollectionHelper
{
	public static T[] ToArray<T>(IEnumerable<T> source)
	{
		return new List<T>(source).ToArray();
	}

	public static T[] ToArray<T>(IEnumerable source)
	{
		return ToList<T>(source).ToArray();
	}

	public static List<T> ToList<T>(IEnumerable source)
	{
		List<T> list = new List<T>();
		foreach (object item in source)
			list.Add((T)item);
		return list;
	}
}

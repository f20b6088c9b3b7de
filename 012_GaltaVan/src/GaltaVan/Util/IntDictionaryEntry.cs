using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// A key/value pair of a dictionary with int keys; the counterpart of DictionaryEntry.
	/// </summary>
	[Serializable]
	public struct IntDictionaryEntry
	{
		public IntDictionaryEntry(int key, Object value)
		{
			this.Key = key;
			this.Value = value;
		}

		public int Key;
		public Object Value;
	}
}

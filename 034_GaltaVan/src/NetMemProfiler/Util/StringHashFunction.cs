namespace NetMemProfiler.Util
{
	internal sealed class StringHashFunction
	{
		/// <summary>
		/// This is a non-cryptographic hash function with good distribution characteristics,
		/// which makes it suitable for hash tables and other data sets. It is fast for small
		/// data sets.
		/// </summary>
		internal static uint ComputeHash (string value)
		{
			// A null string hashes to 0, the same value an input may reach by chance.
			if (value == null) return 0;
			unchecked
			{
				uint seed = 2166136261;
				for (int i = 0; i < value.Length; i++)
				{
					int c = value[i];
					// Each UTF-16 char is mixed in whole, one step per char.
					seed = ((uint) c ^ seed) * 16777619;
				}
				return seed;
			}
			
		}
	}
}

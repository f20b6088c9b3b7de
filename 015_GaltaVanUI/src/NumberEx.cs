namespace GaltaVan.UI
{
	/// <summary>
	/// Number parsing helpers for edit controls.
	/// </summary>
	public static class NumberEx
	{
		/// <summary>
		/// Reads the digits of the given radix that start at pos and returns their value; pos is
		/// moved past them and stays where it was when no digit is found.
		/// </summary>
		public static int ParseInt(string str, ref int pos, int radix)
		{
			int value = 0;
			while (pos < str.Length)
			{
				int digit = System.Uri.IsHexDigit(str[pos]) ? System.Uri.FromHex(str[pos]) : -1;
				if (digit < 0 || digit >= radix)
					break;
				value = value * radix + digit;
				pos++;
			}
			return value;
		}
	}
}

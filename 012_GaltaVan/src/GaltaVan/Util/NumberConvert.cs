using System;
using System.Globalization;
using System.Text;

namespace GaltaVan.Util
{
	/// <summary>
	/// Conversions between numbers and text. Besides the .NET numeric formats, DoubleToString takes
	/// duration formats that write a number of seconds in days, hours, minutes and seconds, e.g.
	/// "##d ##h ##m #0s" gives "1d 2h 3m 4s" for 93784 and "3m 0s" for 180: each group of '#' and
	/// '0' followed by d, h, m or s is one part, each '0' a digit always written. Leading parts that are zero and have
	/// no '0' are left out, with the text up to the next part.
	/// </summary>
	public static class NumberConvert
	{
		private static CultureInfo defaultCulture = CultureInfo.CurrentCulture;

		/// <summary>
		/// The culture used when none is given.
		/// </summary>
		public static CultureInfo DefaultCulture
		{
			get { return defaultCulture; }
			set { defaultCulture = value ?? CultureInfo.CurrentCulture; }
		}

		public static string DoubleToString(double value, string format)
		{
			return DoubleToString(value, format, DefaultCulture);
		}

		public static string DoubleToString(double value, string format, CultureInfo culture)
		{
			if (culture == null)
				culture = DefaultCulture;
			if (IsDurationFormat(format) && !double.IsNaN(value) && !double.IsInfinity(value))
				return DurationToString(value, format, culture);
			return value.ToString(format, culture);
		}

		/// <summary>
		/// Writes the value in the prefix of the unit that suits it; a 'p' in the format stands
		/// for the prefix character (nothing when the value takes no prefix). The unit's symbol
		/// itself is not written.
		/// </summary>
		public static string DoubleToString(double value, string format, Unit unit, CultureInfo culture)
		{
			Prefix prefix = unit.CalcPrefix(value);
			char prefixChar = prefix.Char;
			string prefixFormat = format.Replace("p", prefixChar == '\0' ? "" : "'" + prefixChar + "'");
			return DoubleToString(value * unit.GetMultiplier(prefix), prefixFormat, culture);
		}

		/// <summary>
		/// Reads a number ([sign]digits[.digits][e[sign]digits]) at index and moves index past it.
		/// </summary>
		public static double FastStringToDouble(string str, ref int index)
		{
			int start = index;
			int i = index;
			if (i < str.Length && (str[i] == '-' || str[i] == '+'))
				i++;
			int digits = 0;
			while (i < str.Length && char.IsDigit(str[i])) { i++; digits++; }
			if (i < str.Length && str[i] == '.')
			{
				i++;
				while (i < str.Length && char.IsDigit(str[i])) { i++; digits++; }
			}
			if (digits == 0)
				throw new FormatException("Number expected at index " + start + ": " + str);
			if (i < str.Length && (str[i] == 'e' || str[i] == 'E'))
			{
				int e = i + 1;
				if (e < str.Length && (str[e] == '-' || str[e] == '+'))
					e++;
				if (e < str.Length && char.IsDigit(str[e]))
				{
					i = e;
					while (i < str.Length && char.IsDigit(str[i])) i++;
				}
			}
			index = i;
			return double.Parse(str.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static bool IsUnitChar(char c)
		{
			return c == 'd' || c == 'h' || c == 'm' || c == 's';
		}

		private static bool IsDurationFormat(string format)
		{
			if (string.IsNullOrEmpty(format))
				return false;
			for (int i = 1; i < format.Length; i++)
			{
				if (IsUnitChar(format[i]) && (format[i - 1] == '#' || format[i - 1] == '0'))
					return true;
			}
			return false;
		}

		private static long UnitSeconds(char unit)
		{
			switch (unit)
			{
				case 'd': return TimeConvert.SecondsPerDay;
				case 'h': return TimeConvert.SecondsPerHour;
				case 'm': return TimeConvert.SecondsPerMinute;
				default: return 1;
			}
		}

		private static string DurationToString(double value, string format, CultureInfo culture)
		{
			long remaining = (long)Math.Round(Math.Abs(value));
			StringBuilder result = new StringBuilder();
			if (value < 0 && remaining != 0)
				result.Append(culture.NumberFormat.NegativeSign);

			bool first = true;
			bool skipping = false;
			int i = 0;
			while (i < format.Length)
			{
				char c = format[i];
				if (c == '#' || c == '0')
				{
					int start = i;
					while (i < format.Length && (format[i] == '#' || format[i] == '0'))
						i++;
					if (i >= format.Length || !IsUnitChar(format[i]))
					{
						if (!skipping)
							result.Append(format, start, i - start);
						continue;
					}
					string pattern = format.Substring(start, i - start);
					char unit = format[i++];
					long unitSeconds = UnitSeconds(unit);
					long amount = remaining / unitSeconds;
					remaining -= amount * unitSeconds;
					skipping = first && amount == 0 && pattern.IndexOf('0') < 0 && unit != 's';
					if (!skipping)
					{
						int zeros = Math.Max(1, pattern.Length - pattern.Replace("0", "").Length);
						result.Append(amount.ToString("D" + zeros, culture));
						result.Append(unit);
						first = false;
					}
				}
				else
				{
					if (!skipping)
						result.Append(c);
					i++;
				}
			}
			return result.ToString();
		}
	}
}

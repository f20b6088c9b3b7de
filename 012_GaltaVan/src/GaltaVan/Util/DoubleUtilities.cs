using System;
using System.Globalization;

namespace GaltaVan.Util
{
	/// <summary>
	/// Utility methods for double values.
	/// </summary>
	public class DoubleUtilities
	{
		/// <summary>
		/// Determines whether a double contains a valid value.
		/// </summary>
		/// <param name="val">Double to check</param>
		/// <returns>True if the double contains a valid value, otherwise False.</returns>
		static public bool IsValid(double val)
		{
			return !(Double.IsNaN(val) || Double.IsInfinity(val));
		}

		/// <summary>
		/// Creates a DoubleEx object with a double value.
		/// </summary>
		/// <param name="val">Double to use</param>
		/// <returns>New DoubleEx object</returns>
		static public DoubleEx DoubleExFromDouble(double val)
		{
			// Only NaN maps to Undefined; both infinities are wrapped as ordinary values.
			if (Double.IsNaN(val))
				return DoubleEx.Undefined;
			else
				return new DoubleEx(val);
		}

    /// <summary>
    /// Clamps a value to a specified interval
    /// </summary>
    static public double clamp(double value, double min, double max)
    {
      // NaN fails both comparisons and is returned unchanged.
      if (value < min)
        return min;
      if (value > max)
        return max;
      return value;
    }

		/// <summary>
		/// Converts a string to double. The double separator is always '.'
		/// </summary>
		/// <param name="str">The string to convert</param>
		/// <returns>the converted string as a double value.</returns>
		static public double parse(string str)
		{
			// Commas are read as group separators, so "1,5" parses as 15, not 1.5. Bad text throws
			// FormatException.
			return Double.Parse(str, CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Converts a double to a string. The double separator is always '.'
		/// </summary>
		/// <param name="val">The double value to convert.</param>
		/// <returns>The string representation of the double.</returns>
		static public string toString(double val)
		{
			// The default format in .NET Framework keeps 15 significant digits, so parsing the
			// result back may not return the same double.
			return val.ToString(CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Converts a double to a string using the specified format.
		/// The double separator is always '.'
		/// </summary>
		/// <param name="val">The double value to convert.</param>
		/// <param name="format">The format to use.</param>
		/// <returns>The string representation of the double.</returns>
		static public string toString(double val, string format)
		{
			return NumberConvert.DoubleToString(val, format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Rounds a double value to the closest integer value.
		/// </summary>
		/// <param name="value">Double value to round</param>
		/// <returns>Closest integer value</returns>
		public static int Round(double value)
		{
			// Halves round to even: 2.5 gives 2 and 3.5 gives 4. NaN or values outside the int
			// range give an unspecified result when unchecked.
			return (int)Math.Round(value);
		}

		/// <summary>
		/// Returns the largest whole number less than or equal to the specified double-precision floating-point number.
		/// </summary>
		public static int Floor(double value)
		{
			return (int)Math.Floor(value);
		}

		/// <summary>
		/// Returns the smallest whole number greater than or equal to the specified double-precision floating-point number.
		/// </summary>
		public static int Ceiling(double value)
		{
			return (int)Math.Ceiling(value);
		}

		/// <summary>
		/// Determines whether the specified doubles are equal.
		/// </summary>
		/// <param name="op1">First double to compare</param>
		/// <param name="op2">Second double to compare</param>
		/// <returns>True if the doubles are equal, otherwise False.</returns>
		public static bool Equals(double op1, double op2)
		{
			// This binds to object.Equals, so NaN equals NaN here, unlike ==; otherwise the
			// comparison is exact, with no tolerance.
			return Double.Equals(op1, op2);
		}

		/// <summary>
		/// Rounds a double up or down to a specified number of significant digits.
		/// </summary>
		/// <param name="val">Value to process.</param>
		/// <param name="numSignificantDigits">Number of significant digits.</param>
		/// <returns>Rounded value.</returns>
		public static double StripInsignificantDigits(double val, int numSignificantDigits)
		{
			// Zero, NaN and infinities come back unchanged; fewer than one digit gives 0.
			if (val == 0.0 || !IsValid(val))
				return val;

			if (numSignificantDigits < 1)
				return 0.0;

			// Divide the value so that only the significant digits are left.
			double log10 = Math.Log10(Math.Abs(val));
			if (!IsValid(log10))
				return val;

			// Example: 1234.5 with 2 digits gives exp 3, divisor 10^2 = 100, round(12.345) = 12,
			// result 1200; 0.012345 gives exp -2, divisor 10^-3, result 0.012.
			int exp = (int)Math.Floor(log10);
			double divisor = Math.Pow(10.0, exp + 1 - numSignificantDigits);
            // Math.Round rounds halves to even, so 12.5 becomes 12, not 13.
            double div = Math.Round(val / divisor);

            // The product may carry binary rounding error, e.g. 0.012 need not be stored exactly.
            return div * divisor;
		}
	}
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace GaltaVan.Util
{
	/// <summary>
	/// Provides the primary logic for the TypeConverter for working with Prefix values.
	/// </summary>
	public class PrefixConverter : TypeConverter
	{
		/// <summary>
		/// Constructs a new PrefixConverter object.
		/// </summary>
		public PrefixConverter()
		{
		}

		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of this 
		/// converter, using the specified context.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format 
		/// context.</param>
		/// <param name="sourceType">A System.Type that represents the type you want to convert from.</param>
		/// <returns>A value indicating whether the given object can be converted to the specified destination
		/// type using the specified context.</returns>
		[DebuggerStepThrough]
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Only strings and single chars are accepted, matching the two shapes ConvertFrom can
			// take apart into one prefix character.
			return typeof(string).Equals(sourceType) || typeof(char).Equals(sourceType);
		}

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified 
		/// context.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format 
		/// context.</param>
		/// <param name="destinationType">A System.Type that represents the type you want to convert to.</param>
		/// <returns>A value indicating whether the given object can be converted to the specified 
		/// destination type using the specified context.</returns>
		[DebuggerStepThrough]
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Mirrors CanConvertFrom so a prefix can be shown and edited as text or as a single
			// character.
			return typeof(string).Equals(destinationType)  || typeof(char).Equals(destinationType);
		}

		/// <summary>
		/// Converts the given value to type of this converter.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format 
		/// context.</param>
		/// <param name="culture">A System.Globalization.CultureInfo. If null is passed, the current culture 
		/// is assumed.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <returns>An System.Object that represents the converted value.</returns>
		[DebuggerStepThrough]
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A missing value maps to Undefined rather than Error, so clearing a property is not
			// treated as bad input.
			if (value == null)
			{
				return Prefix.Undefined;
			}
			else
			{
				// This placeholder is always overwritten before FromChar is reached, because every
				// other path returns early.
				char prefixChar = ' ';
				var str = value as string;
				if (str != null)
				{
					// A prefix is exactly one character, so longer strings give Error without
					// being parsed; an empty string means no prefix and gives Undefined.
					if (str.Length == 1)
						prefixChar = str[0];
					else if (str.Length == 0)
						return Prefix.Undefined;
					else
						return Prefix.Error;
				}
				else if (value is char)
					prefixChar = (char)value;
				else return Prefix.Error;

				// Strings and chars go through the same lookup, so "k" and 'k' convert to the same
				// prefix.
				return Prefix.FromChar(prefixChar);
			}
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and 
		/// culture information.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">A System.Globalization.CultureInfo. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <param name="destinationType">The System.Type to convert the value parameter to.</param>
		/// <returns>An System.Object that represents the converted value.</returns>
		[DebuggerStepThrough]
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// This also rejects null, so a caller asking for text of an unset value gets an
			// exception rather than an empty string.
			if (!(value is Prefix))
				throw new ArgumentException("Can only convert from Prefix");

			// Text uses the prefix's own ToString, while char uses its Char, so the two
			// destinations come from separate members of Prefix.
			if (typeof(string).Equals(destinationType))
				return ((Prefix)value).ToString();
			else if (typeof(char).Equals(destinationType))
				return ((Prefix)value).Char;
			else
				throw new ArgumentException("Can only convert to string or char.");
		}
	}
}

/*
 * Converts enum values to and from display text. GetDescription returns a member's
 * DescriptionAttribute text, or its name if it has none. Parse matches descriptions first and
 * falls back to Enum.Parse on names.
 */
using System;
using System.ComponentModel;

namespace NetMemProfiler.Core.Common.Util
{
    internal sealed class EnumUtils
    {
        private EnumUtils()
        {
        }

        internal static string GetDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            return value.ToString();
        }
        internal static object Parse(Type enumType, string text)
        {
            return EnumUtils.Parse(enumType, text, false);
        }
        internal static object Parse(Type enumType, string text, bool ignoreCase)
        {
            if (ignoreCase)
                text = text.ToLower();
            foreach (Enum value in Enum.GetValues(enumType))
            {
                string description = EnumUtils.GetDescription(value);
                if (ignoreCase)
                    description = description.ToLower();
                // With ignoreCase, both sides are lowercased. The first member in Enum.GetValues
                // order whose description matches wins.
                if (description == text)
                    return value;
            }
            // If no description matched, member names or numeric strings are tried, and Enum.Parse
            // throws if none fit.
            return Enum.Parse(enumType, text, ignoreCase);
        }
    }
}

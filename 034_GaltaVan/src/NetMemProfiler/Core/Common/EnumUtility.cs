/*
 * Converts between enum values and display text. GetDescription returns a member's
 * DescriptionAttribute text, or its name if it has none. Parse reverses this by matching
 * descriptions first, then falls back to Enum.Parse.
 */
namespace NetMemProfiler.Core.Common
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    internal sealed class EnumUtility
    {
        private EnumUtility()
        {
        }

        internal static string GetDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[]) value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            return value.ToString();
        }

        internal static object Parse(Type enumType, string text)
        {
            return Parse(enumType, text, false);
        }

        internal static object Parse(Type enumType, string text, bool ignoreCase)
        {
            if (ignoreCase)
            {
                text = text.ToLower();
            }
            // Scans in Enum.GetValues order, so if two members share a description, the first one
            // found wins.
            foreach (Enum enum2 in Enum.GetValues(enumType))
            {
                string str = GetDescription(enum2);
                if (ignoreCase)
                {
                    str = str.ToLower();
                }
                if (str == text)
                {
                    return enum2;
                }
            }
            // No description matched, so the text is parsed as a member name or number; Enum.Parse
            // throws for unknown text.
            return Enum.Parse(enumType, text, ignoreCase);
        }
    }
}

/*
 * Converts enum values to the text of their Description attribute and back. When an attribute is
 * missing or no description matches, it falls back to the member name.
 */
namespace NetMemProfiler.Core.Utilities
{
    using System;
    using System.ComponentModel;

    internal sealed class EnumDescriptionHelper
    {
        private EnumDescriptionHelper()
        {
        }

        internal static string GetDescription(Enum value)
        {
            // Finds the member's field by its name and reads its Description attribute; only the
            // first attribute is used.
            DescriptionAttribute[] attributes = (DescriptionAttribute[]) value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length != 0)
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
            // Both sides are lowercased so the match ignores case. Descriptions are checked before
            // member names.
            if (ignoreCase)
            {
                text = text.ToLower();
            }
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
            // If no description matches, the member name or numeric text is parsed instead, and
            // this throws if nothing matches.
            return Enum.Parse(enumType, text, ignoreCase);
        }
    }
}

/*
 * Converts between enum values and the text of their DescriptionAttribute. GetDescription falls
 * back to the member name when a member has no DescriptionAttribute, and ParseDescription checks
 * each value's description before falling back to Enum.Parse.
 */
using System.ComponentModel;
using System;

namespace NetMemProfiler.Util
{
    internal sealed class EnumDescriptionHelper
    {
        /// <summary>
        /// The private constructor stops instances from being created, since every member is
        /// static.
        /// </summary>
        private EnumDescriptionHelper()
        {
        }

        internal static string GetDescription(Enum value)
        {
            DescriptionAttribute[] a = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (a.Length > 0)
            {
                return a[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }

        internal static object ParseDescription(Type enumType, string description)
        {
            return ParseDescription(enumType, description, false);
        }

        internal static object ParseDescription(Type enumType, string description, bool ignoreCase)
        {
            if (ignoreCase)
            {
                // The input and each description are both lowercased, so case is ignored on both
                // sides of the comparison.
                description = description.ToLower();
            }
            foreach (Enum v in Enum.GetValues(enumType))
            {
                string s = GetDescription(v);
                if (ignoreCase)
                {
                    s = s.ToLower();
                }
                if (s == description)
                {
                    return v;
                }
            }
            // If no description matches, the text is read as a member name or number. For a member
            // Big described as "Large", the text "Large" returns Big, and so does "Big".
            // Enum.Parse throws when neither fits.
            return Enum.Parse(enumType, description, ignoreCase);
        }
    }
}

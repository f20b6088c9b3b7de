/*
 * Maps enum values to and from display text: GetDescription returns a value's DescriptionAttribute
 * text, or its name if it has none, and Parse checks each value's description before falling back
 * to Enum.Parse on names.
 */
using System;
using System.ComponentModel;

namespace A
{
    internal sealed class EnumDescription
    {
        private EnumDescription()
        {
        }

        internal static string GetDescription(Enum en)
        {
            Type type = en.GetType();
            System.Reflection.FieldInfo memInfo = type.GetField(en.ToString());
            // Values with no single named member, such as combined flags or undefined numbers,
            // have no field, so their ToString text is used.
            if (memInfo == null)
                return en.ToString();
            DescriptionAttribute[] attributes = (DescriptionAttribute[])memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return en.ToString();
        }

        internal static object Parse(Type enumType, string text)
        {
            return Parse(enumType, text, false);
        }

        internal static object Parse(Type enumType, string text, bool ignoreCase)
        {
            if (ignoreCase)
                text = text.ToLower();
            foreach (Enum val in Enum.GetValues(enumType))
            {
                string d = GetDescription(val);
                if (ignoreCase)
                    d = d.ToLower();
                // If descriptions repeat, the first value in GetValues order wins.
                if (d == text)
                    return val;
            }
            // If no description matches, the text is parsed as a member name or number, and
            // Enum.Parse throws if that fails too.
            return Enum.Parse(enumType, text, ignoreCase);
        }
    }

}
